/*
 * Looks up one country by ISO code with a parameterized query, giving the first match or null when
 * none matches.
 */
using System.Collections.Generic;
using System.Linq;
using MelraDex.Core.Data.Entities;
using MelraDex.Core.Data.Transform;

namespace MelraDex.Core.Services
{
    public class LocationService : ServiceBase
    {
        public Country GetCountryByIsoCode(string isoCode)
        {
            return Fill(new List<Country>(), "SELECT * FROM countries WHERE iso_code = @p0", RowReader.ToCountry, isoCode).FirstOrDefault();
        }
    }
}
