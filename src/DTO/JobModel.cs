/*
 * Job data exchanged by JobsController. It carries site and vendor identity, RapidStatus and
 * RapidState, the data file's name and path, notification emails, and error and warning flags with
 * messages. Its timing values are already formatted as strings, and it holds the job's TaskModel
 * list.
 */
using System.Collections.Generic;
using MelraDex.Core.Data.Entities;

namespace MelraDex.InternalApi.DTO
{
    public class JobModel
    {
        public int Id { get; set; }
        public int SiteId { get; set; }
        public string SiteName { get; set; }
        public int VendorId { get; set; }
        public string VendorName { get; set; }
        public RapidStatus Status { get; set; }
        public RapidState State { get; set; }
        public string DataFileName { get; set; }
        public string DataFilePath { get; set; }
        /// <summary>
        /// Processing position, changed through the reorder endpoint's ChangePriority call.
        /// </summary>
        public int Order { get; set; }
        public string Emails { get; set; }
        public bool IsError { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsWarning { get; set; }
        public string WarningMessage { get; set; }
        public string CreatedOn { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string TotalDuration { get; set; }
        public string ModifiedTime { get; set; }

        public IEnumerable<TaskModel> Tasks { get; set; }
    }
}
