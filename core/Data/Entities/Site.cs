/*
 * A site, which callers can find by its ApiAlias.
 */
namespace MelraDex.Core.Data.Entities
{
    public class Site
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ApiAlias { get; set; }
    }
}
