/*
 * Name and Id of a vendor, as listed for a site.
 */
namespace MelraDex.InternalApi.DTO
{
    public class VendorModel
    {
        public string Name { get; set; }
        public int Id { get; set; }
    }
}
