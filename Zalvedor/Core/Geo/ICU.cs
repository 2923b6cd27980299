namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// Internal coordinate units (ICU): the same one millionth of a degree that SPoint and CylRect
    /// store.
    /// </summary>
    internal static class ICU
    {
        public const int PerDegree = SPoint.ICUPerDegree;
        public const int MaxLat = 90 * PerDegree;
        public const int MaxLon = 180 * PerDegree;
        public const int MaxLonRange = 360 * PerDegree;
        public const long MaxLatInt64 = MaxLat;
        public const long MaxLonInt64 = MaxLon;
    }
}
