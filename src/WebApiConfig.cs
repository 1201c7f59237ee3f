using System.Web.Http;
using Microsoft.Web.Http;
using Microsoft.Web.Http.Versioning;
using MelraDex.InternalApi.DTO.Constants;

namespace MelraDex.InternalApi
{
    public static class WebApiConfig
    {
        private static void ConfigureApiVersioning(ApiVersioningOptions options)
        {
            // Requests without a version are treated as 1.0, so unversioned callers reach the V1
            // controllers.
            options.AssumeDefaultVersionWhenUnspecified = true;
            options.DefaultApiVersion = new ApiVersion(1, 0);
            // Responses list the supported versions in headers.
            options.ReportApiVersions = true;
        }
    }
}
