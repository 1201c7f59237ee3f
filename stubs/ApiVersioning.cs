// Stand-in for the Microsoft.AspNet.WebApi.Versioning package, which the package registry does not
// serve: only what this API calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.Routing;
using Microsoft.Web.Http.Versioning;

namespace Microsoft.Web.Http.Routing
{
    /// <summary>
    /// Matches a route value that reads as an API version.
    /// </summary>
    public class ApiVersionRouteConstraint : IHttpRouteConstraint
    {
        public bool Match(HttpRequestMessage request, IHttpRoute route, string parameterName,
                          IDictionary<string, object> values, HttpRouteDirection routeDirection)
        {
            return values.TryGetValue(parameterName, out var value) && ApiVersion.TryParse(value as string, out _);
        }
    }
}

namespace Microsoft.Web.Http
{
    public static class HttpConfigurationExtensions
    {
        const string SupportedVersionsKey = "api-supported-versions";

        /// <summary>
        /// Takes the requested version from the route's "version" value, or the default where none
        /// is given and that is allowed, and answers 400 when the controller's [ApiVersion] lacks it.
        /// </summary>
        public static void AddApiVersioning(this HttpConfiguration configuration, Action<ApiVersioningOptions> setupAction)
        {
            var options = new ApiVersioningOptions();
            setupAction(options);
            configuration.Services.Replace(typeof(IHttpControllerSelector), new VersionedControllerSelector(configuration, options));
            if (options.ReportApiVersions)
            {
                configuration.MessageHandlers.Add(new ReportApiVersionsHandler());
            }
        }

        class VersionedControllerSelector : DefaultHttpControllerSelector
        {
            readonly ApiVersioningOptions _options;

            public VersionedControllerSelector(HttpConfiguration configuration, ApiVersioningOptions options) : base(configuration)
            {
                _options = options;
            }

            public override HttpControllerDescriptor SelectController(HttpRequestMessage request)
            {
                var controller = base.SelectController(request);
                var supported = controller.GetCustomAttributes<ApiVersionAttribute>().Select(x => x.Version).ToList();
                var routeData = request.GetRouteData();
                var values = routeData.GetSubRoutes()?.FirstOrDefault()?.Values ?? routeData.Values;
                ApiVersion requested = null;
                if (values.TryGetValue("version", out var text))
                {
                    ApiVersion.TryParse(text as string, out requested);
                }
                else if (_options.AssumeDefaultVersionWhenUnspecified)
                {
                    requested = _options.DefaultApiVersion;
                }
                // In this stub a controller with no [ApiVersion] accepts any version, or none. The
                // package instead treats such a controller as serving only DefaultApiVersion.
                if (supported.Count > 0 && !supported.Contains(requested))
                {
                    throw new HttpResponseException(request.CreateErrorResponse(HttpStatusCode.BadRequest,
                        $"The requested API version '{text}' is not supported by the '{controller.ControllerName}' controller."));
                }
                request.Properties[SupportedVersionsKey] = string.Join(", ", supported);
                return controller;
            }
        }

        class ReportApiVersionsHandler : DelegatingHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var response = await base.SendAsync(request, cancellationToken);
                if (request.Properties.TryGetValue(SupportedVersionsKey, out var versions))
                {
                    response.Headers.Add(SupportedVersionsKey, (string)versions);
                }
                return response;
            }
        }
    }
}
