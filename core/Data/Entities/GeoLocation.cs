/*
 * An unchangeable set of four flags and a radius: the constructor sets every value, and the
 * getter-only properties keep them fixed afterwards.
 */
namespace MelraDex.Core.Data.Entities
{
    public class GeoLocation
    {
        public GeoLocation(bool flag1, bool flag2, bool flag3, bool flag4, int radius)
        {
            Flag1 = flag1;
            Flag2 = flag2;
            Flag3 = flag3;
            Flag4 = flag4;
            Radius = radius;
        }

        public bool Flag1 { get; }
        public bool Flag2 { get; }
        public bool Flag3 { get; }
        public bool Flag4 { get; }
        public int Radius { get; }
    }
}
