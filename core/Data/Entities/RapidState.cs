/*
 * Values of a job's State, stored in rapid_jobs.state as integers.
 */
namespace MelraDex.Core.Data.Entities
{
    public enum RapidState
    {
        Pending = 0,
        Processing = 1,
        Report = 2,
        ProductionPush = 3,
        CleanUp = 4,
        Completed = 5,
        Cancelled = 6
    }
}
