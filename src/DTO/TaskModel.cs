/*
 * One task of a job as the task listings return it. It holds the type, status, formatted start and
 * end times, and an error flag with message. It also carries per-outcome record and product
 * counts, which GetTasksByJobId leaves at zero.
 */
using MelraDex.Core.Data.Entities;


namespace MelraDex.InternalApi.DTO
{
    public class TaskModel
    {
        public int Id { get; set; }
        public int JobId { get; set; }
        public RapidStatus Status { get; set; }
        public RapidTaskType TaskType { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public bool IsError { get; set; }
        public string ErrorMessage { get; set; }
        public int InsertedRecords { get; set; }
        public int UpdatedRecords { get; set; }
        public int DeletedRecords { get; set; }
        public int ErrorRecords { get; set; }
        /// <summary>
        /// Text such as "26H 30M", built by GetTasksAndCountsByJobId.
        /// </summary>
        public string TaskDuration { get; set; }
        public int UnchangedProductCount { get; set; }
        public int ReEnabledProductCount { get; set; }
        public int IgnoredInRapidProductCount { get; set; }
        public int IgnoredSearchOptionProductCount { get; set; }
    }
}
