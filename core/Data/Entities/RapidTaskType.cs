/*
 * Kinds of job task, stored as integers in task_type; AddNewRapidJobWithTask creates a DataModal
 * task, and tasks are looked up by job and type.
 */
namespace MelraDex.Core.Data.Entities
{
    public enum RapidTaskType
    {
        DataModal = 1,
        DataImport = 2,
        RecordUpdate = 3,
        DataExport = 4,
        CleanUp = 5,
        DeletedReport = 6,
        InsertedReport = 7,
        UpdatedReport = 8,
        ErrorReport = 9,
        InStockReport = 10,
        GapReport = 11,
        RecordUpdateReport = 12,
        SummaryReport = 13,
        ReEnabledReport = 14,
        ExcludedSearchOptionReport = 15,
        ExcludedInRapidReport = 16
    }
}
