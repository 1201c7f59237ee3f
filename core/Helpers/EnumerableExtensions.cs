using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraDex.Core.Helpers
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Joins the selected values with commas, for example "3,5,7".
        /// </summary>
        public static string GetCommaSeparatedString<T, TValue>(this IEnumerable<T> items, Func<T, TValue> selector)
        {
            return string.Join(",", items.Select(selector));
        }
    }
}
