namespace MelraDex.Core.Data.Entities
{
    /// <summary>
    /// An access token of one access type; only an enabled one lets a caller in.
    /// </summary>
    public class SiteAccess
    {
        public int Id { get; set; }
        public string Token { get; set; }
        public int AccessType { get; set; }
        public bool Enabled { get; set; }
    }
}
