namespace MelraDex.Core.Data.Entities
{
    /// <summary>
    /// A task together with the record counts that the outside worker writes for it.
    /// </summary>
    public class RapidTaskInformation
    {
        public RapidTask RapidTask { get; set; }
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
