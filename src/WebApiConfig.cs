/*
 * Configures API versioning, routing and the global request pipeline at startup. Versioning
 * defaults to 1.0 and reports supported versions. The "apiVersion" inline constraint is registered
 * so attribute routes resolve. One versioned and one unversioned conventional route follow, then a
 * message handler and two global filters.
 */
using System.Web.Http;
using Microsoft.Web.Http;
using System.Web.Http.Routing;
using Microsoft.Web.Http.Routing;
using Microsoft.Web.Http.Versioning;
using MelraDex.InternalApi.DTO.Constants;
using MelraDex.InternalApi.Filters;
using MelraDex.InternalApi.Handlers;

namespace MelraDex.InternalApi
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.AddApiVersioning(ConfigureApiVersioning);
            var constraintResolver = new DefaultInlineConstraintResolver();
            // This must precede MapHttpAttributeRoutes, because attribute templates such as
            // "{version:apiVersion}" are parsed with this resolver.
            constraintResolver.ConstraintMap.Add("apiVersion", typeof(ApiVersionRouteConstraint));
            config.MapHttpAttributeRoutes(constraintResolver);
            config.Routes.MapHttpRoute("VersionedApi", "api/v{version}/{controller}/{id}",
                                       new { id = RouteParameter.Optional }, new { version = new ApiVersionRouteConstraint() });
            // With AssumeDefaultVersionWhenUnspecified set, a request such as "api/tasks/5" is
            // treated as version 1.0.
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = RouteParameter.Optional });

            config.MessageHandlers.Add(new ContextHandler());
            config.Filters.Add(new AuthenticationFilter());
            config.Filters.Add(new CustomExceptionFilter());
        }

        private static void ConfigureApiVersioning(ApiVersioningOptions options)
        {
            options.AssumeDefaultVersionWhenUnspecified = true;
            options.DefaultApiVersion = new ApiVersion(1, 0);
            options.ReportApiVersions = true;
        }
    }
}
