/*
 * A job for one site and vendor. Order sets its place when the jobs of a state are listed, and an
 * Id of 0 marks an unsaved job, which saving inserts before filling Id, Created and Modified.
 */
using System;

namespace MelraDex.Core.Data.Entities
{
    public class RapidJob
    {
        public int Id { get; set; }
        public int SiteId { get; set; }
        public int VendorId { get; set; }
        public RapidStatus Status { get; set; }
        public RapidState State { get; set; }
        public string DataFileName { get; set; }
        public string Emails { get; set; }
        public int Order { get; set; }
        public string RuleFile { get; set; }
        public bool Enabled { get; set; }
        public bool IsError { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsWarning { get; set; }
        public string WarningMessage { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
    }
}
