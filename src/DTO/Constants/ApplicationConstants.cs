/*
 * Shared application constants, including a 12-hour date-time display format.
 */
namespace MelraDex.InternalApi.DTO.Constants
{
    public static class ApplicationConstants
    {
        public const string CompletedTabDateTimeFormat = "dd-MMM-yyyy hh:mm tt";

    }
}
