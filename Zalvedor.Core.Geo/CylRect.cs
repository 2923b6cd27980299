using System;
using System.Collections.Generic;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// A latitude/longitude box in ICU. Its longitudes run eastward from West to East, so East
    /// below West means the box crosses the antimeridian; West -180° with East 180° is the whole
    /// way round. default(CylRect) is Empty, the identity of Union, and intersects nothing.
    /// </summary>
    public readonly struct CylRect
    {
        private const int MaxLat = 90 * SPoint.ICUPerDegree;
        private const int MaxLon = 180 * SPoint.ICUPerDegree;
        private const long FullTurn = 360L * SPoint.ICUPerDegree;

        private readonly int north;
        private readonly int south;
        private readonly int east;
        private readonly int west;
        private readonly bool notEmpty;

        private CylRect(int north, int south, int east, int west)
        {
            this.north = north;
            this.south = south;
            this.east = east;
            this.west = west;
            notEmpty = true;
        }

        private CylRect(SPoint p) : this(p.GeodeticLatICU, p.GeodeticLatICU, p.LonICU, p.LonICU) { }

        public CylRect(GeoPoint p) : this(new SPoint(p)) { }

        public CylRect(GeoPoint c1, GeoPoint c2) : this(new SPoint(c1), new SPoint(c2)) { }

        /// <summary>
        /// The box spanned by two corners in either order. Longitude takes the shorter way round,
        /// crossing the antimeridian when that is shorter.
        /// </summary>
        public CylRect(SPoint c1, SPoint c2)
        {
            north = Math.Max(c1.GeodeticLatICU, c2.GeodeticLatICU);
            south = Math.Min(c1.GeodeticLatICU, c2.GeodeticLatICU);
            int lo = Math.Min(c1.LonICU, c2.LonICU);
            int hi = Math.Max(c1.LonICU, c2.LonICU);
            bool direct = (long)hi - lo <= MaxLon;
            west = direct ? lo : hi;
            east = direct ? hi : lo;
            notEmpty = true;
        }

        /// <summary>
        /// A box reaching at least radius from centre every way: a degree of latitude is 60
        /// nautical miles, and longitude widens by the cosine of the latitude furthest from the
        /// equator. A box reaching a pole, or wider than a half turn, takes every longitude.
        /// </summary>
        public CylRect(SPoint centre, Distance radius)
        {
            double dLat = radius.Value(Distance.Units.DEGREES);
            double n = centre.GeodeticLatDegs + dLat;
            double s = centre.GeodeticLatDegs - dLat;
            double dLon = n >= 90.0 || s <= -90.0 ? 180.0
                : Math.Min(180.0, dLat / Math.Cos(MathX.Rad(Math.Max(Math.Abs(n), Math.Abs(s)))));
            this = FromStartAndSpan(ToICU(Math.Min(n, 90.0)), ToICU(Math.Max(s, -90.0)),
                ToICU(centre.LonDegs - dLon), (long)ToICU(2 * dLon));
        }

        /// <summary>
        /// Edges in the order north, south, east, west. East below west crosses the antimeridian.
        /// Edges up to a turn beyond ±180° are brought back into range, and a box a whole turn or
        /// more wide takes every longitude.
        /// </summary>
        public CylRect(double north, double south, double east, double west, AngleUnits units = AngleUnits.Degrees)
        {
            long w = ToICU(Angle.ConvertAngleToDegsFromUnit(units, west));
            long e = ToICU(Angle.ConvertAngleToDegsFromUnit(units, east));
            this = FromStartAndSpan(ToICU(Angle.ConvertAngleToDegsFromUnit(units, north)),
                ToICU(Angle.ConvertAngleToDegsFromUnit(units, south)), w, e >= w ? e - w : e - w + FullTurn);
        }

        private static int ToICU(double degrees) => (int)Math.Round(degrees * SPoint.ICUPerDegree);

        private static double ToDegrees(int icu) => (double)icu / SPoint.ICUPerDegree;

        /// <summary>
        /// Brings a longitude up to one turn outside the range back into [-180°, 180°].
        /// </summary>
        private static int WrapLon(long lon) => (int)(lon > MaxLon ? lon - FullTurn : lon < -MaxLon ? lon + FullTurn : lon);

        /// <summary>
        /// Eastward distance from one longitude to another, in [0, one turn).
        /// </summary>
        private static long Offset(long lon, long from)
        {
            long d = (lon - from) % FullTurn;
            return d < 0 ? d + FullTurn : d;
        }

        private static CylRect FromStartAndSpan(int north, int south, long west, long span)
        {
            if (span >= FullTurn)
                return new CylRect(north, south, MaxLon, -MaxLon);
            return new CylRect(north, south, WrapLon(west + span), WrapLon(west));
        }

        public static CylRect Empty => default;

        public static CylRect World() => new CylRect(MaxLat, -MaxLat, MaxLon, -MaxLon);

        public static CylRect FromICU(int north, int south, int east, int west) => new CylRect(north, south, east, west);

        public bool IsEmpty => !notEmpty;

        public int NorthICU => north;

        public int SouthICU => south;

        public int EastICU => east;

        public int WestICU => west;

        public double NorthGeodeticDegrees => ToDegrees(north);

        public double SouthGeodeticDegrees => ToDegrees(south);

        public double EastDegrees => ToDegrees(east);

        public double WestDegrees => ToDegrees(west);

        public int LonRangeICU => (int)(east >= west ? (long)east - west : (long)east - west + FullTurn);

        public Angle LonRange => Angle.FromDegrees(ToDegrees(LonRangeICU));

        public Angle GeodeticLatRange => Angle.FromDegrees(ToDegrees(north - south));

        public SPoint Centre => new SPoint((int)(((long)north + south) / 2), WrapLon(west + (long)LonRangeICU / 2));

        public SPoint NorthWest => new SPoint(north, west);

        public SPoint NorthEast => new SPoint(north, east);

        public SPoint SouthEast => new SPoint(south, east);

        public SPoint SouthWest => new SPoint(south, west);

        /// <summary>
        /// The outline, clockwise from the north-west corner. Long north and south edges get
        /// points in between, so no edge of the outline spans 90° of longitude or more.
        /// </summary>
        public IEnumerable<GeoPoint> Vertices
        {
            get
            {
                long range = LonRangeICU;
                int steps = (int)(range / (90L * SPoint.ICUPerDegree)) + 1;
                var vertices = new List<GeoPoint>();
                for (int i = 0; i <= steps; i++)
                    vertices.Add(new SPoint(north, WrapLon(west + range * i / steps)).ToGeoPoint());
                for (int i = steps; i >= 0; i--)
                    vertices.Add(new SPoint(south, WrapLon(west + range * i / steps)).ToGeoPoint());
                return vertices;
            }
        }

        private bool LonWithin(long lon) => Offset(lon, west) <= LonRangeICU;

        public bool Intersects(SPoint p)
            => notEmpty && p.GeodeticLatICU <= north && p.GeodeticLatICU >= south && LonWithin(p.LonICU);

        public bool Intersects(GeoPoint p) => Intersects(new SPoint(p));

        /// <summary>
        /// Edges count: boxes that only touch intersect. Two longitude spans meet when either
        /// one's west edge lies in the other.
        /// </summary>
        public bool Intersects(ref CylRect r)
            => notEmpty && r.notEmpty && r.south <= north && r.north >= south && (LonWithin(r.west) || r.LonWithin(west));

        public bool Contains(ref CylRect r)
        {
            if (r.IsEmpty)
                return true;
            return notEmpty && r.north <= north && r.south >= south
                && (LonRangeICU >= FullTurn || Offset(r.west, west) + r.LonRangeICU <= LonRangeICU);
        }

        public CylRect Union(SPoint p)
        {
            var r = new CylRect(p);
            return Union(ref r);
        }

        /// <summary>
        /// The smallest box holding both. Its longitude span starts at one of the two west edges,
        /// whichever gives the shorter span.
        /// </summary>
        public CylRect Union(ref CylRect r)
        {
            if (r.IsEmpty)
                return this;
            if (IsEmpty)
                return r;
            long ra = LonRangeICU;
            long rb = r.LonRangeICU;
            long fromThis = Math.Max(ra, Offset(r.west, west) + rb);
            long fromOther = Math.Max(rb, Offset(west, r.west) + ra);
            return FromStartAndSpan(Math.Max(north, r.north), Math.Min(south, r.south),
                fromThis <= fromOther ? west : r.west, Math.Min(fromThis, fromOther));
        }

        /// <summary>
        /// The common part: none, one box, or two when the spans overlap at both ends (such as a
        /// box across the antimeridian against one reaching nearly round the world).
        /// </summary>
        public IEnumerable<CylRect> Intersection(CylRect r)
        {
            var pieces = new List<CylRect>(2);
            int n = Math.Min(north, r.north);
            int s = Math.Max(south, r.south);
            if (IsEmpty || r.IsEmpty || s > n)
                return pieces;
            long ra = LonRangeICU;
            long rb = r.LonRangeICU;
            if (ra >= FullTurn || rb >= FullTurn)
            {
                pieces.Add(ra >= FullTurn ? FromStartAndSpan(n, s, r.west, rb) : FromStartAndSpan(n, s, west, ra));
                return pieces;
            }
            long offsetOther = Offset(r.west, west);
            if (offsetOther <= ra)
                pieces.Add(FromStartAndSpan(n, s, r.west, Math.Min(rb, ra - offsetOther)));
            long offsetThis = Offset(west, r.west);
            if (offsetThis > 0 && offsetThis <= rb)
                pieces.Add(FromStartAndSpan(n, s, west, Math.Min(ra, rb - offsetThis)));
            return pieces;
        }

        /// <summary>
        /// Grows the box by dLat north and south, stopping at the poles, and by dLon east and
        /// west, up to the whole way round.
        /// </summary>
        public CylRect Inflate_ICU(int dLat, int dLon)
            => FromStartAndSpan((int)Math.Min((long)north + dLat, MaxLat), (int)Math.Max((long)south - dLat, -MaxLat),
                WrapLon((long)west - dLon), LonRangeICU + 2L * dLon);
    }
}
