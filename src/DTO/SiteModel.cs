/*
 * Name and Id of a site, as returned by the Sites lookup.
 */
namespace MelraDex.InternalApi.DTO
{
    public class SiteModel
    {
        public string Name { get; set; }
        public int Id { get; set; }
    }
}
