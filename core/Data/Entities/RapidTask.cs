/*
 * One task of a job, linked by RapidJobId, where an Id of 0 means unsaved. StartTime and EndTime
 * may be null; UpdateTaskStatus stamps them on InProgress and Completed.
 */
using System;

namespace MelraDex.Core.Data.Entities
{
    public class RapidTask
    {
        public int Id { get; set; }
        public int RapidJobId { get; set; }
        public RapidTaskType TaskType { get; set; }
        public RapidStatus Status { get; set; }
        public bool Enabled { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public bool IsError { get; set; }
        public string ErrorMessage { get; set; }
        public string ReportPath { get; set; }
    }
}
