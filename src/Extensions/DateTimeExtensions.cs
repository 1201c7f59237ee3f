/*
 * Formats nullable and plain DateTime values with a caller-given format in the invariant culture,
 * so the text does not depend on the server's locale. A null value gives null rather than a
 * formatted string.
 */
using System;
using System.Globalization;

namespace MelraDex.InternalApi.Extensions
{
    public static class DateTimeExtensions
    {
        public static string GetDateTimeString(this DateTime? dateTime, string format)
        {
            if (!dateTime.HasValue)
            {
                return null;
            }
            return dateTime.GetValueOrDefault().ToString(format, CultureInfo.InvariantCulture);
        }

        public static string GetDateTimeString(this DateTime dateTime, string format)
        {
            return dateTime.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
