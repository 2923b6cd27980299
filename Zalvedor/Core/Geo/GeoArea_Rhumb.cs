using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// A polygon whose edges are rhumb lines. The ring closes from the last vertex back to the
    /// first, and each edge takes the shorter way in longitude, so a polygon may cross the
    /// antimeridian. The tests work in the plane of longitude and meridional latitude, where rhumb
    /// lines are straight.
    /// </summary>
    public class GeoArea_Rhumb
    {
        /// <summary>
        /// Flatten halves an edge at most this many times.
        /// </summary>
        const int MaxFlattenDepth = 10;

        readonly List<GeoPoint> vertices;

        public GeoArea_Rhumb(IEnumerable<GeoPoint> vertices)
        {
            this.vertices = vertices.ToList();
        }

        public GeoArea_Rhumb(IEnumerable<SPoint> vertices)
            : this(vertices.Select(v => v.ToGeoPoint()))
        {
        }

        public IEnumerable<GeoPoint> Vertices => vertices;

        public static GeoArea_Rhumb ConstructFromCylRect(CylRect rect)
        {
            return new GeoArea_Rhumb(rect.Vertices);
        }

        /// <summary>
        /// Even-odd test with a ray running north from the point. Each edge is placed in a frame
        /// centred on the point's meridian, so edges across the antimeridian count like any other.
        /// </summary>
        public bool Intersects(GeoPoint point)
        {
            var inside = false;
            var y = Y(point);
            for (int i = 0, j = vertices.Count - 1; i < vertices.Count; j = i++)
            {
                var xa = Wrap(vertices[j].Lon.Degrees - point.Lon.Degrees);
                var xb = xa + Wrap(vertices[i].Lon.Degrees - vertices[j].Lon.Degrees);
                if ((xa <= 0) != (xb <= 0))
                {
                    var ya = Y(vertices[j]);
                    var crossing = ya + (Y(vertices[i]) - ya) * -xa / (xb - xa);
                    if (crossing > y)
                        inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// True when the areas share any point: an edge of one crosses an edge of the other, or one
        /// lies wholly inside the other.
        /// </summary>
        public bool Intersects(GeoArea_Rhumb other)
        {
            if (vertices.Count == 0 || other.vertices.Count == 0)
                return false;
            if (Intersects(other.vertices[0]) || other.Intersects(vertices[0]))
                return true;
            for (int i = 0, j = vertices.Count - 1; i < vertices.Count; j = i++)
                for (int k = 0, l = other.vertices.Count - 1; k < other.vertices.Count; l = k++)
                    if (EdgesCross(vertices[j], vertices[i], other.vertices[l], other.vertices[k]))
                        return true;
            return false;
        }

        /// <summary>
        /// Cuts the area to bounds and returns the number of pieces, each with its own copy of the
        /// area's longitudes: one normally, two when the area reaches past the antimeridian into
        /// both sides of bounds.
        /// </summary>
        public int Clip(out GeoArea_Rhumb first, out GeoArea_Rhumb second, CylRect bounds)
        {
            first = second = null;
            var pieces = new List<GeoArea_Rhumb>();
            if (vertices.Count >= 3 && !bounds.IsEmpty)
            {
                var ring = new List<(double x, double y)>();
                var x = vertices[0].Lon.Degrees;
                for (var i = 0; i < vertices.Count; i++)
                {
                    if (i > 0)
                        x += Wrap(vertices[i].Lon.Degrees - vertices[i - 1].Lon.Degrees);
                    ring.Add((x, Y(vertices[i])));
                }
                var west = bounds.WestDegrees;
                var east = west + bounds.LonRange.Degrees;
                var north = Y(GeoPoint.FromGeodetic(bounds.NorthGeodeticDegrees, 0, AngleUnits.Degrees));
                var south = Y(GeoPoint.FromGeodetic(bounds.SouthGeodeticDegrees, 0, AngleUnits.Degrees));
                foreach (var shift in new[] { -360.0, 0.0, 360.0 })
                {
                    var piece = ClipHalfPlane(ring, p => p.x - (west + shift));
                    piece = ClipHalfPlane(piece, p => east + shift - p.x);
                    piece = ClipHalfPlane(piece, p => p.y - south);
                    piece = ClipHalfPlane(piece, p => north - p.y);
                    if (piece.Count >= 3)
                        pieces.Add(new GeoArea_Rhumb(piece.Select(p => GeoPoint.FromMeridional(p.y, Wrap(p.x), AngleUnits.Degrees))));
                }
            }
            first = pieces.ElementAtOrDefault(0);
            second = pieces.ElementAtOrDefault(1);
            return pieces.Count;
        }

        /// <summary>
        /// The vertices with points added along each edge (the closing one too) until a straight
        /// line in geodetic latitude and longitude strays from the rhumb line by no more than
        /// maxError.
        /// </summary>
        public List<SPoint> Flatten(Distance maxError)
        {
            var points = new List<SPoint>();
            for (var i = 0; i < vertices.Count; i++)
            {
                points.Add(new SPoint(vertices[i]));
                AddBetween(points, vertices[i], vertices[(i + 1) % vertices.Count], maxError, MaxFlattenDepth);
            }
            return points;
        }

        static void AddBetween(List<SPoint> points, GeoPoint a, GeoPoint b, Distance maxError, int depth)
        {
            var mid = GeoPoint.FromMeridional((Y(a) + Y(b)) / 2, Wrap(a.Lon.Degrees + Wrap(b.Lon.Degrees - a.Lon.Degrees) / 2), AngleUnits.Degrees);
            // The rhumb midpoint's distance from the straight chord, in degrees of arc.
            var scale = Math.Cos(mid.LatGeodetic.Radians);
            var dx = Wrap(b.Lon.Degrees - a.Lon.Degrees) * scale;
            var dy = b.LatGeodetic.Degrees - a.LatGeodetic.Degrees;
            var chord = Math.Sqrt(dx * dx + dy * dy);
            var error = chord == 0 ? 0 : Math.Abs(Cross(dx, dy, Wrap(mid.Lon.Degrees - a.Lon.Degrees) * scale, mid.LatGeodetic.Degrees - a.LatGeodetic.Degrees)) / chord;
            if (depth == 0 || new Distance(error, Distance.Units.DEGREES) <= maxError)
                return;
            AddBetween(points, a, mid, maxError, depth - 1);
            points.Add(new SPoint(mid));
            AddBetween(points, mid, b, maxError, depth - 1);
        }

        /// <summary>
        /// Sutherland–Hodgman step: keeps the part of the ring where distance is not negative.
        /// </summary>
        static List<(double x, double y)> ClipHalfPlane(List<(double x, double y)> ring, Func<(double x, double y), double> distance)
        {
            var result = new List<(double x, double y)>();
            for (var i = 0; i < ring.Count; i++)
            {
                var a = ring[i == 0 ? ring.Count - 1 : i - 1];
                var b = ring[i];
                double da = distance(a), db = distance(b);
                if ((da >= 0) != (db >= 0))
                {
                    var t = da / (da - db);
                    result.Add((a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t));
                }
                if (db >= 0)
                    result.Add(b);
            }
            return result;
        }

        /// <summary>
        /// Both edges go into a frame starting at a1's meridian; the second is also tried a turn
        /// to either side, since it may lie across the antimeridian from the first.
        /// </summary>
        static bool EdgesCross(GeoPoint a1, GeoPoint a2, GeoPoint b1, GeoPoint b2)
        {
            var ax2 = Wrap(a2.Lon.Degrees - a1.Lon.Degrees);
            var bx1 = Wrap(b1.Lon.Degrees - a1.Lon.Degrees);
            var bx2 = bx1 + Wrap(b2.Lon.Degrees - b1.Lon.Degrees);
            double ay1 = Y(a1), ay2 = Y(a2), by1 = Y(b1), by2 = Y(b2);
            foreach (var shift in new[] { -360.0, 0.0, 360.0 })
            {
                var d1 = Cross(bx2 - bx1, by2 - by1, 0 - bx1 - shift, ay1 - by1);
                var d2 = Cross(bx2 - bx1, by2 - by1, ax2 - bx1 - shift, ay2 - by1);
                var d3 = Cross(ax2, ay2 - ay1, bx1 + shift, by1 - ay1);
                var d4 = Cross(ax2, ay2 - ay1, bx2 + shift, by2 - ay1);
                if ((d1 > 0) != (d2 > 0) && (d3 > 0) != (d4 > 0))
                    return true;
            }
            return false;
        }

        static double Cross(double ux, double uy, double vx, double vy) => ux * vy - uy * vx;

        static double Y(GeoPoint point) => point.LatMeridional.Degrees;

        /// <summary>
        /// A longitude or longitude difference brought into (-180, 180].
        /// </summary>
        static double Wrap(double lon)
        {
            lon %= 360;
            if (lon > 180)
                lon -= 360;
            else if (lon <= -180)
                lon += 360;
            return lon;
        }
    }
}
