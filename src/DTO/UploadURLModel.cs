/*
 * Presigned upload URL and file path returned by the upload endpoint.
 */
namespace MelraDex.InternalApi.DTO
{
    public class UploadURLModel
    {
        public string Url { get; set; }
        public string FilePath { get; set; }
    }
}
