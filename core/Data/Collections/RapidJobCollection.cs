using System.Collections.Generic;
using MelraDex.Core.Data.Entities;

namespace MelraDex.Core.Data.Collections
{
    public class RapidJobCollection : List<RapidJob>
    {
        /// <summary>
        /// Every job that matched, where the list holds only one page of them.
        /// </summary>
        public int TotalCount { get; set; }
    }
}
