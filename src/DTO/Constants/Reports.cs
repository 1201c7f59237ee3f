/*
 * Holds four string constants naming report kinds: Insert, Update, Delete and Error.
 */
namespace MelraDex.InternalApi.DTO.Constants
{
    public class Reports
    {
        public const string InsertReport = "Insert";
        public const string UpdateReport = "Update";
        public const string DeleteReport = "Delete";
        public const string ErrorReport = "Error";
    }
}
