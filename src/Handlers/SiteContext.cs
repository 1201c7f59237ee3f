/*
 * Per-request holder for the resolved Site and the caller's location. It is kept in
 * HttpContext.Items, so it lasts only for the current request.
 */
using System.Web;
using MelraDex.Core.Data.Entities;

namespace MelraDex.InternalApi.Handlers
{
    public class SiteContext
    {
        private const string SiteContextKey = "InternalApiSiteContext";

        public SiteContext(Site site)
        {
            Site = site;
        }

        public Site Site { get; }
        public GeoLocation Location { get; set; }

        /// <summary>
        /// Returns null when Create has not run for this request, for example for the swagger URLs
        /// that ContextHandler skips.
        /// </summary>
        public static SiteContext Current => (SiteContext)HttpContext.Current.Items[SiteContextKey];

        public static void Create(Site site)
        {
            var context = new SiteContext(site);
            HttpContext.Current.Items[SiteContextKey] = context;
        }
    }
}
