/*
 * Status values shared by jobs and tasks, stored as integers.
 */
namespace MelraDex.Core.Data.Entities
{
    public enum RapidStatus
    {
        NotStarted = 0,
        Scheduled = 1,
        Pending = 2,
        InProgress = 3,
        Completed = 4,
        Cancelled = 5
    }
}
