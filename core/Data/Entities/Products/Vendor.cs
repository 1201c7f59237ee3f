/*
 * A vendor of one site; its InternalName may be null.
 */
namespace MelraDex.Core.Data.Entities.Products
{
    public class Vendor
    {
        public int Id { get; set; }
        public int SiteId { get; set; }
        public string Name { get; set; }
        public string InternalName { get; set; }
    }
}
