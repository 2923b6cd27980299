namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// Internal coordinate units (ICU): the same one millionth of a degree that SPoint and CylRect
    /// store.
    /// </summary>
    internal static class COMF
    {
        public const int Value = SPoint.ICUPerDegree;
        public const int MaxLat = 90 * Value;
        public const int MaxLon = 180 * Value;
        public const int MaxLonRange = 360 * Value;
        public const long MaxLatInt64 = MaxLat;
        public const long MaxLonInt64 = MaxLon;
    }
}
