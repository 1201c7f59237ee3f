/*
 * A generic result page: Data starts as an empty list, and TotalCount is nullable.
 */
using System.Collections.Generic;

namespace MelraDex.InternalApi.DTO
{
    public class CollectionModel<T>
    {
        public CollectionModel()
        {
            Data = new List<T>();
        }
        public List<T> Data { get; set; }
        public int? TotalCount { get; set; }
    }
}
