using System;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// A compact position: geodetic latitude and longitude as int internal coordinate units
    /// (ICU), one millionth of a degree each. Degree constructors round to the nearest unit, take
    /// latitude first and do not clamp, so a difference of two positions is also an SPoint.
    /// </summary>
    public readonly struct SPoint
    {
        /// <summary>
        /// ICU per degree.
        /// </summary>
        public const int ICUPerDegree = 1_000_000;

        private readonly int latICU;
        private readonly int lonICU;

        public SPoint(int latICU, int lonICU)
        {
            this.latICU = latICU;
            this.lonICU = lonICU;
        }

        public SPoint(double latDeg, double lonDeg)
            : this((int)Math.Round(latDeg * ICUPerDegree), (int)Math.Round(lonDeg * ICUPerDegree)) { }

        public SPoint(double lat, double lon, AngleUnits units)
            : this(Angle.ConvertAngleToDegsFromUnit(units, lat), Angle.ConvertAngleToDegsFromUnit(units, lon)) { }

        public SPoint(GeoPoint p) : this(p.LatGeodetic.Degrees, p.Lon.Degrees) { }

        public static SPoint FromDegs(double lat, double lon) => new SPoint(lat, lon);

        public int LonICU => lonICU;

        public int GeodeticLatICU => latICU;

        public double GeodeticLatDegs => (double)latICU / ICUPerDegree;

        public double LonDegs => (double)lonICU / ICUPerDegree;

        public GeoPoint ToGeoPoint() => GeoPoint.FromGeodetic(GeodeticLatDegs, LonDegs);

        /// <summary>
        /// Same meaning as GeoPoint.Distinct: true when the points lie further apart than the
        /// tolerance.
        /// </summary>
        public bool Distinct(SPoint other, Distance tolerance) => ToGeoPoint().Distinct(other.ToGeoPoint(), tolerance);
    }
}
