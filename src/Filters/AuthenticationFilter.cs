/*
 * Authorization filter that lets through any action or controller marked AllowAnonymous. Every
 * other request needs an Authorization header whose first value SiteService accepts as an enabled
 * access record.
 */
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Net.Http;
using MelraDex.Core;
using MelraDex.Core.Data.Entities;
using MelraDex.Core.Services;

namespace MelraDex.InternalApi.Filters
{
    public class AuthenticationFilter : AuthorizationFilterAttribute
    {
        private readonly SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        private const string Authorization = "Authorization";
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (SkipAuthorization(actionContext))
                return;

            // A missing header, or one with no values, gives an empty token, which is answered
            // below with 417 Expectation Failed.
            var authToken = actionContext.Request.Headers.Contains(Authorization) && actionContext.Request.Headers.GetValues(Authorization) != null
                            ? actionContext.Request.Headers.GetValues(Authorization).FirstOrDefault()
                            : string.Empty;

            if (!string.IsNullOrEmpty(authToken))
            {
                // The token is checked together with a fixed numeric argument. A null or disabled
                // result short-circuits with 403 Forbidden.
                var access = _siteService.AuthenticateAccess(authToken, 37);
                if (access == null || !access.Enabled)
                {
                    actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Forbidden, "Authorization code mismatch.");
                    return;
                }
            }
            else
            {
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.ExpectationFailed, "Authorization code not found.");
                return;
            }

            // Setting actionContext.Response above ends the request early. Reaching this line
            // means the token passed.
            base.OnAuthorization(actionContext);
        }

        private bool SkipAuthorization(HttpActionContext actionContext)
        {
            return actionContext.ActionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any() ||
                   actionContext.ControllerContext.ControllerDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any();
        }
    }
}
