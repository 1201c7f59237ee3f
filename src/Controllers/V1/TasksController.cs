/*
 * Exposes task operations over HTTP under the versioned "tasks" prefix and delegates every call to
 * a task service that the controller builds itself. Post and GetTasksByJobId turn some service
 * exceptions into error responses. An InvalidOperationException becomes 400 and a
 * NullReferenceException becomes 404. The body is formatted as "code name : message". UpdateStatus
 * translates nothing and lets failures propagate.
 */
using Microsoft.Web.Http;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using MelraDex.InternalApi.DTO;
using MelraDex.InternalApi.InternalServices;

namespace MelraDex.InternalApi.Controllers.V1
{
    [ApiVersion("1.0")]
    [RoutePrefix("api/v{version:apiVersion}/tasks")]
    public class TasksController : ApiControllerBase
    {
        private readonly InternalTasksService _internalTaskService;

        /// <summary>
        /// Web API creates a controller per request by default, so each request gets its own
        /// service instance.
        /// </summary>
        public TasksController()
        {
            _internalTaskService = new InternalTasksService();
        }

        public HttpResponseMessage Post([FromBody] TaskModel task)
        {
            try
            {
                _internalTaskService.AddTask(task);
                // Reached only when AddTask returns without throwing, so the fixed success text
                // confirms a completed add.
                return new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new StringContent("Success: Task Created")
                };
            }
            catch (InvalidOperationException e)
            {
                var statusCode = HttpStatusCode.BadRequest;
                // For example, an InvalidOperationException with message "bad" yields status 400
                // and body "400 BadRequest : bad".
                throw new HttpResponseException(new HttpResponseMessage(statusCode)
                {
                    Content = new StringContent($"{(int)statusCode} {statusCode} : {e.Message}")
                });
            }
            catch (NullReferenceException e)
            {
                var statusCode = HttpStatusCode.NotFound;
                throw new HttpResponseException(new HttpResponseMessage(statusCode)
                {
                    Content = new StringContent($"{(int)statusCode} {statusCode} : {e.Message}")
                });
            }
        }

        [HttpGet, Route("job/{id}")]
        public IEnumerable<TaskModel> GetTasksByJobId(int id)
        {
            try
            {
                // Only NullReferenceException is mapped here, to 404; any other exception leaves
                // the method unchanged.
                return _internalTaskService.GetTasksAndCountsByJobId(id);
            }
            catch (NullReferenceException e)
            {
                var statusCode = HttpStatusCode.NotFound;
                throw new HttpResponseException(new HttpResponseMessage(statusCode)
                {
                    Content = new StringContent($"{(int)statusCode} {statusCode} : {e.Message}")
                });
            }
        }

        [HttpPost, Route("status")]
        public HttpResponseMessage UpdateStatus([FromBody] TaskModel task)
        {
            // No try block, so exceptions reach the globally registered filters instead of being
            // formatted here.
            _internalTaskService.UpdateStatus(task.Id, task.Status);
            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent("Success: Status changed")
            };
        }
    }
}
