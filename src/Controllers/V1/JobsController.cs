/*
 * Exposes the versioned jobs endpoints under api/v{version}/jobs, and each action forwards to one
 * InternalJobsService created with the controller. Each action turns service exceptions into HTTP
 * errors on its own. Most catch NullReferenceException and answer 404 with a body such as "404
 * NotFound : message". The upload, download and requeue actions also map other exception types.
 * Successful commands return 200 with a short text body, while queries return the service result
 * for Web API to serialise.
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
    /// <summary>
    /// This class exposes service methods to handle job related features. 
    /// </summary>
    [ApiVersion("1.0")]
    [RoutePrefix("api/v{version:apiVersion}/jobs")]
    public class JobsController : ApiControllerBase
    {
        #region Private Variables
        /// <summary>
        /// Created in the constructor and shared by every action of this controller instance; there
        /// is no constructor parameter for supplying another service.
        /// </summary>
        private readonly InternalJobsService _internalJobService;
        #endregion

        public JobsController()
        {
            _internalJobService = new InternalJobsService();
        }

        /// <summary>
        /// This method is used to add a new job
        /// </summary>
        /// <returns>The created job</returns>
        public JobModel Post([FromBody]JobModel job)
        {
            // Only a NullReferenceException from AddJob is turned into 404 here; any other
            // exception type leaves the action as it was thrown.
            try
            {
                return _internalJobService.AddJob(job);
            }
            catch (NullReferenceException ex)
            {
                // The status is held in one variable so the numeric code and its name in the body
                // always match, giving text like "404 NotFound : <exception message>".
                var statusCode = HttpStatusCode.NotFound;
                throw new HttpResponseException(new HttpResponseMessage(statusCode)
                {
                    Content = new StringContent($"{(int)statusCode} {statusCode} : {ex.Message}")
                });
            }
        }

        /// <summary>
        /// To update job properties
        /// </summary>
        /// <returns>Success message</returns>
        public HttpResponseMessage Put([FromBody]JobModel job)
        {
            try
            {
                // UpdateJob returns nothing, so reaching the next line without an exception is the
                // only sign of success.
                _internalJobService.UpdateJob(job);
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("Success: Job Updated") };
            }
            catch (NullReferenceException ex)
            {
                var statusCode = HttpStatusCode.NotFound;
                throw new HttpResponseException(new HttpResponseMessage(statusCode)
                {
                    Content = new StringContent($"{(int)statusCode} {statusCode} : {ex.Message}")
                });
            }
        }

        /// <summary>
        /// Provides jobs and their tasks for reports.
        /// </summary>
        [HttpGet]
        [Route("report")]
        public IEnumerable<JobModel> GetReportJobsAndTask()
        {
            return _internalJobService.GetReportJobsAndTask();
        }

        /// <summary>
        /// Provides all jobs pending for production push and their tasks.
        /// </summary>
        [HttpGet]
        [Route("productionpush")]
        public IEnumerable<JobModel> GetProductionPushJobandTasks()
        {
            // These list routes take no segment, while "cleanup/{jobId}" below acts on a single
            // job; the extra parameter is what tells the templates apart.
            return _internalJobService.GetProductionPushJobsandTasks();
        }

        /// <summary>
        /// Provides all jobs pending for cleanup and their tasks.
        /// </summary>
        [HttpGet]
        [Route("cleanup")]
        public IEnumerable<JobModel> GetCleanUpJobandTasks()
        {
            return _internalJobService.GetCleanUpJobsAndTasks();
        }

        /// <summary>
        /// Provides paged jobs
        /// </summary>
        [HttpGet]
        [Route("completed")]
        public CollectionModel<JobModel> GetCompletedJobs([FromUri] int start, [FromUri] int end,
                                                          [FromUri] int? site = null, [FromUri] int? vendor = default(int?),
                                                          [FromUri] DateTime? fromDate = null, [FromUri] DateTime? toDate = null)
        {
            // start and end are required query values; site, vendor and the date range may be
            // omitted and then reach the service as null.
            return _internalJobService.GetCompletedJobs(start, end, site, vendor, fromDate, toDate);
        }

        /// <summary>
        /// Only Id and Status are read from the posted body, and no exception is mapped here, so
        /// service failures leave the action unchanged.
        /// </summary>
        [HttpPost]
        [Route("status")]
        public HttpResponseMessage UpdateStatus([FromBody] JobModel job)
        {
            _internalJobService.UpdateStatus(job.Id, job.Status);
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("Success: Status changed") };
        }

        /// <summary>
        /// This method adds clean up tasks to the JobId passed
        /// </summary>
        /// <param name="jobId">ID of the job to be cleaned</param>
        [HttpGet]
        [Route("cleanup/{jobId}")]
        public HttpResponseMessage CleanUpJob(int jobId)
        {
            try
            {
                // Although routed as a GET, this call asks the service to add clean-up tasks for
                // the job. A NullReferenceException from the service becomes 404.
                _internalJobService.CleanUpJob(jobId);
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("Success: Clean up tasks added") };
            }
            catch (NullReferenceException ex)
            {
                var statusCode = HttpStatusCode.NotFound;
                throw new HttpResponseException(new HttpResponseMessage(statusCode)
                {
                    Content = new StringContent($"{(int)statusCode} {statusCode} : {ex.Message}")
                });
            }
        }

        /// <summary>
        /// This method is used to cancel job and its task
        /// </summary>
        [HttpGet]
        [Route("cancel/{jobId}")]
        public HttpResponseMessage CancelJobandTasks(int jobId)
        {
            try
            {
                // Cancels the job and its tasks through the service. As in the other actions, only
                // a NullReferenceException is mapped, and it becomes 404.
                _internalJobService.CancelJobAndTasks(jobId);
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("Success: Job Cancelled") };
            }
            catch (NullReferenceException ex)
            {
                var statusCode = HttpStatusCode.NotFound;
                throw new HttpResponseException(new HttpResponseMessage(statusCode)
                {
                    Content = new StringContent($"{(int)statusCode} {statusCode} : {ex.Message}")
                });
            }
        }

        /// <summary>
        /// This method is used to unschedule job and its task
        /// </summary>
        [HttpGet]
        [Route("unschedule/{jobId}")]
        public HttpResponseMessage UnscheduleJobAndTasks(int jobId)
        {
            // The service reports refusal by returning false instead of throwing. That case is
            // answered with 406 Not Acceptable and a fixed message saying the job is already
            // processing.
            bool success = _internalJobService.UnscheduleJobAndTasks(jobId);
            if (success)
            {
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("Success: Job Unscheduled") };
            }
            var statusCode = HttpStatusCode.NotAcceptable;
            throw new HttpResponseException(new HttpResponseMessage(statusCode)
            {
                Content = new StringContent($"{(int)statusCode} {statusCode} : The job has already moved to the processing state")
            });
        }

        [HttpPost]
        [Route("reorder")]
        public HttpResponseMessage UpdatePriority([FromBody] JobModel job)
        {
            // Only Id and Order are read from the body. Order is the new processing position
            // passed to ChangePriority.
            _internalJobService.ChangePriority(job.Id, job.Order);
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("Success: Changed priority (Processing order updated)") };
        }

        [HttpGet]
        [Route("Sites")]
        public IEnumerable<SiteModel> GetAllSites()
        {
            // Returns the service's site list as it is; the route segment is capitalised here,
            // unlike the other routes.
            return _internalJobService.GetSites();
        }

        [HttpGet]
        [Route("Vendors/{siteId}")]
        public IEnumerable<VendorModel> GetVendors(int siteId)
        {
            return _internalJobService.GetVendors(siteId);
        }

        /// <summary>
        /// Posts job details and returns the UploadURLModel the service builds, holding a presigned
        /// upload URL and a file path.
        /// </summary>
        [HttpPost]
        [Route("upload")]
        public UploadURLModel GetDataUploadUrl([FromBody] JobModel job)
        {
            return _internalJobService.GetPreSignedDataUploadUrl(job);
        }

        /// <summary>
        /// This method returns a PreSigned URL for downloading reports based upon task id request
        /// </summary>
        /// <param name="taskId">task id to download the report of</param>
        [HttpGet]
        [Route("download/{taskId}")]
        public string GetReportDownloadUrl(int taskId)
        {
            // The catch order matters: the NullReferenceException clause must come before the
            // general one. A NullReferenceException therefore gives 404, and any other exception
            // gives 500 with its message.
            try
            {
                return _internalJobService.GetPreSignedReportDownloadUrl(taskId);
            }
            catch (NullReferenceException ex)
            {
                var statusCode = HttpStatusCode.NotFound;
                throw new HttpResponseException(new HttpResponseMessage(statusCode)
                {
                    Content = new StringContent($"{(int)statusCode} {statusCode} : {ex.Message}")
                });
            }
            catch (Exception ex)
            {
                var statusCode = HttpStatusCode.InternalServerError;
                throw new HttpResponseException(new HttpResponseMessage(statusCode)
                {
                    Content = new StringContent($"{(int)statusCode} {statusCode} : {ex.Message}")
                });
            }
        }

        /// <summary>
        /// This method returns the status of the vendor
        /// </summary>
        /// <param name="vendorId">vendor id to get status of</param>
        [HttpGet]
        [Route("status/{vendorId}")]
        public VendorStatusModel GetVendorStatus(int vendorId)
        {
            // Returns the VendorStatusModel from the service unchanged.
            return _internalJobService.GetVendorStatus(vendorId);
        }

        /// <summary>
        /// The current Request is handed to the service so it can read the upload from the request
        /// content. The action is async because that call is awaited.
        /// </summary>
        [HttpPut]
        [Route("rulefile/{vendorId}/upload")]
        public async System.Threading.Tasks.Task<HttpResponseMessage> Upload(int vendorId)
        {
            try
            {
                await _internalJobService.AcceptRuleFileUpload(Request,  vendorId);
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("Success: Rule File Uploaded") };
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException from the service is mapped to 400 Bad Request, and
                // a NullReferenceException to 404 further down.
                var statusCode = HttpStatusCode.BadRequest;
                throw new HttpResponseException(new HttpResponseMessage(statusCode)
                {
                    Content = new StringContent($"{(int)statusCode} {statusCode} : {ex.Message}")
                });
            }
            catch (NullReferenceException ex)
            {
                var statusCode = HttpStatusCode.NotFound;
                throw new HttpResponseException(new HttpResponseMessage(statusCode)
                {
                    Content = new StringContent($"{(int)statusCode} {statusCode} : {ex.Message}")
                });
            }
        }

        [HttpPost]
        [Route("requeuereports/{jobId}")]
        public HttpResponseMessage ReQueueReports(int jobId)
        {
            // Every exception, whatever its type, becomes 400 here, unlike the actions above that
            // single out NullReferenceException.
            try
            {
                _internalJobService.ReQueueReports(jobId);
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("Success: Job Queued") };
            }
            catch (Exception ex)
            {
                var statusCode = HttpStatusCode.BadRequest;
                throw new HttpResponseException(new HttpResponseMessage(statusCode)
                {
                    Content = new StringContent($"{(int)statusCode} {statusCode} : {ex.Message}")
                });
            }
        }
    }
}
