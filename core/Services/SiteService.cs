/*
 * Reads sites and access tokens; the lookups by alias or by token return the first match or null.
 */
using System.Collections.Generic;
using System.Linq;
using MelraDex.Core.Data.Entities;
using MelraDex.Core.Data.Transform;

namespace MelraDex.Core.Services
{
    public class SiteService : ServiceBase
    {
        /// <summary>
        /// The access record of that token and access type, or null.
        /// </summary>
        public SiteAccess AuthenticateAccess(string token, int accessType)
        {
            // A token that matches but is disabled is still returned, so callers must check
            // Enabled.
            return Fill(new List<SiteAccess>(), "SELECT * FROM site_access WHERE token = @p0 AND access_type = @p1",
                        RowReader.ToSiteAccess, token, accessType).FirstOrDefault();
        }

        public Site GetSiteByApiAlias(string apiAlias)
        {
            return Fill(new List<Site>(), "SELECT * FROM sites WHERE api_alias = @p0", RowReader.ToSite, apiAlias).FirstOrDefault();
        }

        /// <summary>
        /// Built from GetSitesSorted, so two sites with one id make ToDictionary throw, and the
        /// name order of the list does not carry over.
        /// </summary>
        public Dictionary<int, Site> GetSitesDictionary()
        {
            return GetSitesSorted().ToDictionary(x => x.Id);
        }

        public List<Site> GetSitesSorted()
        {
            return Fill(new List<Site>(), "SELECT * FROM sites ORDER BY name", RowReader.ToSite);
        }
    }
}
