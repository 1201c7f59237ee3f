/*
 * Holds a task's fields and its record counts side by side, with no nesting. Transformer copies
 * each property to and from a RapidTaskInformation, where the task fields sit in a nested
 * RapidTask.
 */
using System;
using MelraDex.Core.Data.Entities;

namespace MelraDex.Core.Data.Dto.RapidApi
{
    /// <summary>
    /// A task and its counts in one flat object.
    /// </summary>
    public class RapidTaskInformationDto
    {
        /// <summary>
        /// Copied from RapidTask.Id; the other task fields keep their names.
        /// </summary>
        public int RapidTaskId { get; set; }
        public int RapidJobId { get; set; }
        public RapidTaskType TaskType { get; set; }
        public RapidStatus Status { get; set; }
        public bool Enabled { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public bool IsError { get; set; }
        public string ErrorMessage { get; set; }
        public string ReportPath { get; set; }
        /// <summary>
        /// The counts from here down match RapidTaskInformation property for property.
        /// </summary>
        public int InsertedRecords { get; set; }
        public int UpdatedRecords { get; set; }
        public int DeletedRecords { get; set; }
        public int ErrorRecords { get; set; }
        public int UnchangedProductCount { get; set; }
        public int ReEnabledProductCount { get; set; }
        public int IgnoredInRapidProductCount { get; set; }
        public int IgnoredSearchOptionProductCount { get; set; }
    }
}
