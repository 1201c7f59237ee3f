/*
 * Message handler that runs for every request whose URI does not contain "swagger". It resolves
 * the Site from the request authority and stores it, together with a GeoLocation, in the
 * per-request SiteContext before passing the request on. An unknown site is logged and answered
 * with 403 without calling the inner handler. The location comes from the first Accept-Language
 * entry and falls back to US.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using MelraDex.Core;
using MelraDex.Core.Data.Entities;
using MelraDex.Core.Services;

namespace MelraDex.InternalApi.Handlers
{
    public class ContextHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Swagger requests skip site resolution, so SiteContext.Current stays null for them.
            if (!request.RequestUri.AbsoluteUri.Contains("swagger"))
            {
                // Authority includes the port when it is not the default, so the lookup alias must
                // match host and port together.
                Site site = GetSite(request.RequestUri.Authority);
                if (site == null)
                {
                    Log.Error("Site not found for " + request.RequestUri.Host);
                    var error = new HttpResponseMessage(HttpStatusCode.Forbidden);
                    // A completed TaskCompletionSource returns the 403 straight away, with no call
                    // to base.SendAsync.
                    var task = new TaskCompletionSource<HttpResponseMessage>();
                    task.SetResult(error);
                    return task.Task;
                }
                // Create must run before Location is set, because Current reads the context that
                // Create stores.
                SiteContext.Create(site);
                SiteContext.Current.Location = GetUserLocationFromRequestParameters();
            }
            return base.SendAsync(request, cancellationToken);
        }

        private Site GetSite(string hostUrl)
        {
            Site modelSite = null;

            if (!string.IsNullOrEmpty(hostUrl))
            {
                var siteService = ServiceFactory.CreateService<SiteService>();
                modelSite = siteService.GetSiteByApiAlias(hostUrl);

                // An authority starting with "api." is retried with that prefix removed, so both
                // forms can map to one site.
                if (modelSite == null && hostUrl.StartsWith("api."))
                    modelSite = siteService.GetSiteByApiAlias(hostUrl.Substring("api.".Length));
            }

            return modelSite;
        }

        private GeoLocation GetUserLocationFromRequestParameters()
        {
            // Default used when the browser sends no language or the tag cannot be turned into a
            // region.
            string countryCode = "US";
            string[] userLanguages = HttpContext.Current.Request.UserLanguages;

            if (userLanguages != null && userLanguages.Length > 0 && !string.IsNullOrEmpty(userLanguages[0]))
            {
                try
                {
                    // Invalid or unsupported language tags throw here. The empty catch keeps the
                    // US default in that case.
                    CultureInfo culture = CultureInfo.CreateSpecificCulture(userLanguages[0]);
                    RegionInfo regionInfo = new RegionInfo(culture.LCID);
                    countryCode = regionInfo.TwoLetterISORegionName;
                }
                catch (Exception)
                {
                }
            }

            var locationService = ServiceFactory.CreateService<LocationService>();
            Country country = locationService.GetCountryByIsoCode(countryCode);
            // Builds the location from the country's four flag values, with a fixed zero as the
            // last argument.
            var location = new GeoLocation(country.Flag1, country.Flag2, country.Flag3, country.Flag4, 0);
            return location;
        }
    }
}
