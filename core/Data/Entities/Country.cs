/*
 * A country keyed by ISO code with four flags, read by RowReader.ToCountry.
 */
namespace MelraDex.Core.Data.Entities
{
    public class Country
    {
        public string IsoCode { get; set; }
        public bool Flag1 { get; set; }
        public bool Flag2 { get; set; }
        public bool Flag3 { get; set; }
        public bool Flag4 { get; set; }
    }
}
