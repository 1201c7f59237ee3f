/*
 * Maps task operations onto RapidJobService: it validates and creates tasks, lists a job's tasks
 * with or without record counts, and updates a task's status. Lookups that find nothing throw
 * NullReferenceException, and a duplicate task throws InvalidOperationException. Start and end
 * times become strings in ApplicationConstants.CompletedTabDateTimeFormat, and missing times stay
 * null.
 */
using System.Collections.Generic;
using MelraDex.Core.Data.Collections;
using MelraDex.Core.Data.Entities;
using MelraDex.Core.Services;
using System.Linq;
using MelraDex.Core.Services.Transform;
using MelraDex.InternalApi.DTO;
using MelraDex.InternalApi.DTO.Constants;
using System;
using MelraDex.InternalApi.Extensions;

namespace MelraDex.InternalApi.InternalServices
{
    public class InternalTasksService
    {
        #region Private Variables
        private readonly RapidJobService _rapidJobService;

        #endregion

        #region Public Methods

        public InternalTasksService()
        {
            _rapidJobService = ServiceFactory.CreateService<RapidJobService>();
        }

        public void AddTask(TaskModel task)
        {
            var job = _rapidJobService.GetRapidJob(task.JobId);

            if (job == null)
            {
                // An unknown job is reported as NullReferenceException rather than by a return
                // value.
                throw new NullReferenceException("Invalid Job ID");
            }

            var rapidTask = _rapidJobService.GetRapidTaskByJobIdAndTaskType(task.JobId, task.TaskType);

            // An Id of 0 is read as "no task of this type yet". This method therefore refuses a
            // second task of the same type for a job and names the existing task's Id.
            if (rapidTask.Id != 0)
            {
                throw new InvalidOperationException($" Task exists (Existing TaskID: {rapidTask.Id})");
            }

            // New tasks always start as NotStarted and enabled, whatever status the request
            // carried.
            var newTask = new RapidTask()
            {
                RapidJobId = task.JobId,
                Status = RapidStatus.NotStarted,
                TaskType = task.TaskType,
                Enabled = true
            };

            _rapidJobService.SaveRapidTask(newTask);
        }

        public IEnumerable<TaskModel> GetTasksAndCountsByJobId(int jobId)
        {
            RapidTaskInformationCollection results = _rapidJobService.GetRapidTasksAndCountsByRapidJobId(jobId);
            // An empty result is thrown as NullReferenceException rather than returned as an empty
            // list. Callers therefore get the same error for an unknown job and for a job without
            // tasks.
            if (results.Any() == false)
            {
                throw new NullReferenceException($" No tasks with given Job ID ({jobId})");
            }

            var resultsList = Transformer.CompositeEntityListToDtoList(results);
            var apiModelList = new List<TaskModel>();
            foreach (var r in resultsList)
            {
                // If either time is null, the difference is null and GetValueOrDefault gives zero,
                // so such tasks show "0H 0M".
                var taskDuration = (r.EndTime - r.StartTime).GetValueOrDefault();

                // TaskDuration joins whole total hours with the minutes component. For example, 26
                // h 30 min gives TotalHours 26.5, which is cast to 26, and %m gives 30, so the
                // text is "26H 30M"; seconds are dropped.
                apiModelList.Add(new TaskModel
                {
                    Id = r.RapidTaskId,
                    JobId = r.RapidJobId,
                    TaskType = r.TaskType,
                    Status = r.Status,
                    StartTime = r.StartTime.GetDateTimeString(ApplicationConstants.CompletedTabDateTimeFormat),
                    EndTime = r.EndTime.GetDateTimeString(ApplicationConstants.CompletedTabDateTimeFormat),
                    IsError = r.IsError,
                    ErrorMessage = r.ErrorMessage,
                    InsertedRecords = r.InsertedRecords,
                    UpdatedRecords = r.UpdatedRecords,
                    DeletedRecords = r.DeletedRecords,
                    ErrorRecords = r.ErrorRecords,
                    UnchangedProductCount = r.UnchangedProductCount,
                    ReEnabledProductCount = r.ReEnabledProductCount,
                    IgnoredInRapidProductCount = r.IgnoredInRapidProductCount,
                    IgnoredSearchOptionProductCount = r.IgnoredSearchOptionProductCount,
                    TaskDuration = $"{(int)taskDuration.TotalHours}H {taskDuration:%m}M"
                });
            }

            return apiModelList;
        }

        public IEnumerable<TaskModel> GetTasksByJobId(int jobId)
        {
            // Reads plain tasks without counts, so the record and product counts stay 0 and
            // TaskDuration stays null in these models.
            RapidTaskCollection results = _rapidJobService.GetRapidTasksByRapidJobId(jobId);
            if (results.Any() == false)
            {
                throw new NullReferenceException($" No tasks with given Job ID ({jobId})");
            }

            var apiModelList = new List<TaskModel>();
            foreach (var r in results)
            {
                apiModelList.Add(new TaskModel
                {
                    Id = r.Id,
                    JobId = r.RapidJobId,
                    TaskType = r.TaskType,
                    Status = r.Status,
                    StartTime = r.StartTime.GetDateTimeString(ApplicationConstants.CompletedTabDateTimeFormat),
                    EndTime = r.EndTime.GetDateTimeString(ApplicationConstants.CompletedTabDateTimeFormat),
                    IsError = r.IsError,
                    ErrorMessage = r.ErrorMessage
                });
            }

            return apiModelList;
        }

        public void UpdateStatus(int taskId, RapidStatus status)
        {
            // Forwards straight to RapidJobService without checking that the task exists first.
            _rapidJobService.UpdateTaskStatus(taskId, status);
        }

        #endregion

    }
}
