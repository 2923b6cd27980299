/*
 * Unit tests for the geographic value types. They cover parsing and formatting of positions,
 * latitude conversions, distances, bearings and angles, latitude–longitude boxes that may cross
 * the antimeridian, planar bounds, Douglas-Peucker simplification, and the R-tree and geographic
 * spatial indexes. Expected numbers are worked by hand in the comments beside them, so each
 * assertion can be checked without running the code. The tests are independent and share only the
 * invariant culture used for formatting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;
using Zalvedor.Core.Geo;
using Zalvedor.Core.Geo.GeoPix;
using Zalvedor.Core.Geo.SpatialIndexing;

namespace PortToPort.Tests
{
    public class GeoPointTests
    {
        /// <summary>
        /// Formatting uses the invariant culture, so the decimal separator is a point whatever the
        /// machine culture.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        [Fact]
        public void ParsesDegreesMinutesSecondsAndHemispheresAndFormatsThemBack()
        {
            // Degrees, minutes and seconds with hemisphere letters; S and W make the value
            // negative.
            var text = "33\u00B051'54\"S 151\u00B012'36\"E";
            var gp = GeoPoint.Parse(text, null);
            // 33 + 51/60 + 54/3600 = 33.865 south; 151 + 12/60 + 36/3600 = 151.21 east.
            Assert.Equal(-33.865, gp.LatGeodetic.Degrees, 9);
            Assert.Equal(151.21, gp.Lon.Degrees, 9);

            // The seconds format reproduces the parsed text. In MilliMinutes, 54 seconds shows as
            // .900 minutes, and plain ToString gives signed decimal degrees.
            Assert.Equal(text, PositionFormat.Seconds.Format(gp, Inv));
            Assert.Equal("33\u00B051.900'S 151\u00B012.600'E", PositionFormat.MilliMinutes.Format(gp, Inv));
            Assert.Equal("33.8650000\u00B0S 151.2100000\u00B0E", PositionFormat.Degrees.Format(gp, Inv));
            Assert.Equal("-33.865, 151.21", gp.ToString());

            // Decimal minutes, a separator, a leading minus.
            var minutes = GeoPoint.Parse("50\u00B030.5' N, -1\u00B015'", null);
            // A comma separator is accepted, and a leading minus with no letter makes the
            // longitude west: -(1 + 15/60) = -1.25.
            Assert.Equal(50 + 30.5 / 60, minutes.LatGeodetic.Degrees, 9);
            Assert.Equal(-1.25, minutes.Lon.Degrees, 9);
        }

        [Theory]
        [InlineData("95\u00B0N 10\u00B0E")]   // latitude beyond 90
        [InlineData("50\u00B0N 10\u00B0N")]   // latitude letter on the longitude
        [InlineData("50\u00B0E 10\u00B0E")]   // longitude letter on the latitude
        [InlineData("north")]                  // no number at all
        public void RejectsMalformedPositions(string text)
        {
            // On failure TryParse leaves an invalid point, and Parse throws
            // InvalidOperationException rather than FormatException.
            Assert.False(GeoPoint.TryParse(text, out var gp, null));
            Assert.False(gp.IsValid);
            Assert.Throws<InvalidOperationException>(() => GeoPoint.Parse(text, null));
        }

        [Fact]
        public void PositionFormatsCarryRoundingSignAndSpecifiers()
        {
            // 10.9999° is 10° 59.994', which rounds to a whole 60' and carries into the degree.
            Assert.Equal("11\u00B000'N 0\u00B030'W", PositionFormat.Minutes.Format(GeoPoint.FromGeodetic(10.9999, -0.5), Inv));

            var gp = GeoPoint.FromGeodetic(50.5, -1.25);
            // N2 writes signed decimal degrees to two places and M1 writes minutes to one decimal.
            // A null format falls back to whole seconds, and an unknown letter throws
            // FormatException.
            Assert.Equal("+50.50\u00B0 -1.25\u00B0", gp.ToString("N2", Inv));
            Assert.Equal("50\u00B030.0'N 1\u00B015.0'W", ((IFormattable)gp).ToString("M1", Inv));
            Assert.Equal("50\u00B030'00\"N 1\u00B015'00\"W", ((IFormattable)gp).ToString(null, Inv));
            Assert.Throws<FormatException>(() => gp.ToString("Q", Inv));
            // An invalid point formats as the word Invalid instead of throwing.
            Assert.Equal("Invalid", PositionFormat.Degrees.Format(GeoPoint.Invalid, Inv));
        }

        [Fact]
        public void MeridionalLatitudeIsTheIsometricLatitudeAndInvertsBack()
        {
            // asinh(tan 45°) - e·atanh(e·sin 45°) with e² = 0.00669438 is 0.876635 rad = 50.22747°.
            var lat = GeoPoint.FromGeodetic(45, 0).LatMeridional;
            // Only four places are checked, matching the hand-worked value. Converting back
            // through FromMeridional must recover 45° to nine places.
            Assert.Equal(50.22747, lat.Degrees, 4);
            Assert.Equal(45, GeoPoint.FromMeridional(lat, Angle.Zero).LatGeodetic.Degrees, 9);
        }
    }

    public class GeoValueTests
    {
        [Fact]
        public void DistanceConvertsBetweenNauticalMilesMetresAndKilometres()
        {
            // The canal example: a 5000 nm total less one Suez transit of 93 (sea) miles.
            var total = new Distance(5000, Distance.Units.Nautical) - 1 * new Distance(93, Distance.Units.Miles);
            // A distance can be subtracted across units and scaled by a number. Miles is the same
            // unit as Nautical here, so 5000 - 93 = 4907.
            Assert.Equal(4907, total.Value(Distance.Units.Nautical), 9);

            // One nautical mile is 1852 metres, so 2 km is 2000/1852 nm, and Metres and METRES
            // name one unit.
            Assert.Equal(1852, new Distance(1, Distance.Units.Nm).Value(Distance.Units.Metres));
            Assert.Equal(2000 / 1852.0, new Distance(2, Distance.Units.Kilometers).Value(Distance.Units.NauticalMiles), 12);
            Assert.True(new Distance(1852, Distance.Units.Meters) == new Distance(1, Distance.Units.NauticalMiles));
            Assert.Equal(Distance.Units.Metres, Distance.Units.METRES);
            Assert.Equal(Distance.Units.Nautical, Distance.Units.Miles);

            // Invalid compares equal to itself and differs from Zero.
            Assert.True(Distance.Invalid == Distance.Invalid);
            Assert.True(Distance.Invalid != Distance.Zero);
            Assert.False(Distance.Invalid.IsValid);
        }

        [Fact]
        public void BearingsWrapAndAnglesKnowValidity()
        {
            // Abs folds 350° to 10°, Reciprocal turns 270° into 90°, and subtraction wraps 10 - 20
            // to 350. A -90° angle cast through Bearing comes back as 270°.
            Assert.Equal(10, Bearing.FromDegrees(350).Abs().ToDegrees(), 9);
            Assert.Equal(90, Bearing.FromDegrees(270).Reciprocal().ToDegrees(), 9);
            Assert.Equal(350, (Bearing.FromDegrees(10) - Bearing.FromDegrees(20)).ToDegrees(), 9);
            Assert.Equal(180, new Bearing(Math.PI).ToDegrees(), 9);
            Assert.Equal(270, ((Angle)(Bearing)Angle.FromDegrees(-90)).Degrees, 9);

            // default(Angle) is invalid while Angle.Zero is valid, and adding to an invalid angle
            // stays invalid. 30 minutes is half a degree.
            Assert.False(default(Angle).IsValid);
            Assert.True(Angle.Zero.IsValid);
            Assert.False((Angle.Invalid + Angle.Zero).IsValid);
            Assert.Equal(0.5, new Angle(30, AngleUnits.Mins).Degrees, 12);
            Assert.Equal(AngleUnits.Rads, AngleUnits.RADIANS);
        }
    }

    public class CylRectTests
    {
        /// <summary>
        /// Edges are compared as north, south, east, west in degrees, the same order the
        /// constructor takes.
        /// </summary>
        private static void AssertBox(double n, double s, double e, double w, CylRect r)
            => Assert.Equal((n, s, e, w), (r.NorthGeodeticDegrees, r.SouthGeodeticDegrees, r.EastDegrees, r.WestDegrees));

        [Fact]
        public void IntersectsContainsAndUnites()
        {
            var a = new CylRect(10, 0, 20, 0);
            var b = new CylRect(15, 5, 30, 10);
            var inner = new CylRect(8, 2, 15, 5);
            var far = new CylRect(10, 0, 60, 50);

            Assert.True(a.Intersects(ref b));
            // Worked: north min(10,15)=10, south max(0,5)=5, east min(20,30)=20, west
            // max(0,10)=10. Intersection returns a sequence because a box crossing the
            // antimeridian can yield two pieces.
            AssertBox(10, 5, 20, 10, a.Intersection(b).Single());
            AssertBox(15, 0, 30, 0, a.Union(ref b));
            Assert.True(a.Contains(ref inner));
            Assert.False(a.Contains(ref b));
            Assert.False(a.Intersects(ref far));
            Assert.Empty(a.Intersection(far));

            // default is Empty: it intersects nothing and unites to the other operand.
            Assert.True(CylRect.Empty.IsEmpty);
            Assert.False(CylRect.Empty.Intersects(ref a));
            // The point is latitude 1, longitude 2, giving a zero-size box.
            AssertBox(1, 1, 2, 2, CylRect.Empty.Union(new SPoint(1d, 2d)));

            // 60 nautical miles is one degree of latitude; a box reaching the pole takes every longitude.
            var round = new CylRect(new SPoint(0d, 0d), new Distance(60, Distance.Units.Nm));
            Assert.Equal((1.0, -1.0), (round.NorthGeodeticDegrees, round.SouthGeodeticDegrees));
            var polar = new CylRect(new SPoint(89.5, 0d), new Distance(60, Distance.Units.Nm));
            // 89.5 + 1 is clamped to 90 while the south edge is 88.5, and the longitude range
            // becomes the full 360°.
            Assert.Equal((90.0, 88.5, 360.0), (polar.NorthGeodeticDegrees, polar.SouthGeodeticDegrees, polar.LonRange.Degrees));
        }

        [Fact]
        public void BoxAcrossTheAntimeridian()
        {
            // East (-170) below west (170): 20° wide, centred on 180°.
            var x = new CylRect(10, -10, -170, 170);
            // Width runs eastward from west 170 across 180 to east -170: 10 + 10 = 20, centred on
            // 180. So -175 lies inside and 0 lies outside.
            Assert.Equal(20, x.LonRange.Degrees, 9);
            Assert.Equal(180, x.Centre.LonDegs, 9);
            Assert.True(x.Intersects(new SPoint(0d, -175d)));
            Assert.False(x.Intersects(new SPoint(0d, 0d)));

            // A box 350° wide, west -175 to east 175, overlaps x at both ends: two pieces.
            var pieces = x.Intersection(new CylRect(5, -5, 175, -175)).ToList();
            // The piece east of the line comes first, -175 to -170, then 170 to 175; both are
            // clipped to ±5 latitude.
            Assert.Equal(2, pieces.Count);
            AssertBox(5, -5, -170, -175, pieces[0]);
            AssertBox(5, -5, 175, 170, pieces[1]);

            // Taking in 160°W extends x eastward across the line (30° wide), not the long way round.
            AssertBox(10, -10, -160, 170, x.Union(new SPoint(0d, -160d)));
        }
    }

    public class BoundsAndSimplifyTests
    {
        [Fact]
        public void BoundsFromPointsMeasureClampAndExpand()
        {
            var b = new Bounds<ProjectedPointD>(new[] { new ProjectedPointD(2, 4), new ProjectedPointD(10, 8), new ProjectedPointD(6, 1) });
            // Min and Max take the smallest and largest x and y separately, so the corners (2,1)
            // and (10,8) need not be input points.
            Assert.Equal((2.0, 1.0, 10.0, 8.0), (b.Min.x, b.Min.y, b.Max.x, b.Max.y));
            Assert.Equal((8.0, 7.0), (b.Width, b.Height));
            Assert.Equal((6.0, 4.5), (b.Centre.x, b.Centre.y));

            // Clamp keeps the overlap of the two boxes: x 5..10 and y 1..6.
            var clamped = b.Clamp(new Bounds<ProjectedPointD>(new ProjectedPointD(5, -5), new ProjectedPointD(20, 6)));
            Assert.Equal((5.0, 1.0, 10.0, 6.0), (clamped.Min.x, clamped.Min.y, clamped.Max.x, clamped.Max.y));
            Assert.True(b.Within(new ProjectedPointD(3, 3)));
            Assert.False(b.Within(new ProjectedPointD(11, 3)));
            // Touching at the corner (10, 8) counts as intersecting.
            Assert.True(b.Intersects(new Bounds<ProjectedPointD>(new ProjectedPointD(10, 8), new ProjectedPointD(12, 9))));
            // Expand grows each side by the given amount, 1 in x and 1 in y.
            var grown = b.Expand(new ProjectedPointD(1, 1));
            Assert.Equal((1.0, 0.0, 11.0, 9.0), (grown.Min.x, grown.Min.y, grown.Max.x, grown.Max.y));

            // The same generic works for float pixel points, where the negative x becomes Min.
            var p = new Bounds<PixelPointF>(new[] { new PixelPointF(1.5f, 2f), new PixelPointF(-1f, 3f) });
            Assert.Equal((-1f, 2f, 1.5f, 3f), (p.Min._x, p.Min._y, p.Max._x, p.Max._y));
        }

        [Fact]
        public void DouglasPeuckerKeepsPointsBeyondTheTolerance()
        {
            // Against A-E (y = 0) D lies 3 away and is kept. Against A-D, C lies |4·3 - 0·6|/√45 =
            // 1.79 away and is kept; against A-C, B lies 0.5 away and is dropped.
            var names = new Dictionary<PixelPointF, string>
            {
                [new PixelPointF(0, 0)] = "A", [new PixelPointF(2, 0.5f)] = "B", [new PixelPointF(4, 0)] = "C",
                [new PixelPointF(6, 3)] = "D", [new PixelPointF(8, 0)] = "E",
            };
            var output = new List<string>();
            var junk = new List<string>();
            // Kept points go to the first callback in path order and dropped ones to the second.
            // Tolerance 1.0 separates B at 0.5 from C at 1.79.
            DouglasPeucker.Simplify(names.Keys, DouglasPeucker.DistanceMetrics.PixelPoint, 1.0, p => output.Add(names[p]), p => junk.Add(names[p]));
            Assert.Equal("A C D E", string.Join(" ", output));
            Assert.Equal("B", string.Join(" ", junk));

            // A closed ring measures from its shared end point, so both corners stay.
            var ring = new[] { new PixelPointF(0, 0), new PixelPointF(4, 0), new PixelPointF(4, 4), new PixelPointF(0, 0) };
            // The overload without callbacks returns the kept points, here all four points of the
            // ring.
            Assert.Equal(4, DouglasPeucker.Simplify(ring, DouglasPeucker.DistanceMetrics.PixelPoint, 1.0).Count);
        }
    }

    public class SpatialIndexTests
    {
        [Fact]
        public void RTreeSearchReturnsExactlyTheIntersectingEntries()
        {
            // 36 squares force node splits.
            var tree = new RTree<string>();
            for (int i = 0; i < 6; i++)
                for (int j = 0; j < 6; j++)
                    tree.Insert($"{i},{j}", new Envelope(i, j, i + 0.5, j + 0.5));

            // x 1.2..3.1 meets squares 1, 2 and 3; y 2.2..3.6 meets rows 2 and 3.
            var found = tree.Search(new Envelope(1.2, 2.2, 3.1, 3.6)).Select(e => e.Key).OrderBy(k => k);
            Assert.Equal(new[] { "1,2", "1,3", "2,2", "2,3", "3,2", "3,3" }, found);
            // The point overload finds the one square whose envelope holds (4.25, 0.25).
            Assert.Equal("4,0", tree.Search(4.25, 0.25).Single().Key);
        }

        [Fact]
        public void GeographicIndexSplitsAcrossTheAntimeridianAndReturnsEachItemOnce()
        {
            var boxes = new Dictionary<string, CylRect>
            {
                ["fiji"] = new CylRect(-15, -20, -178, 177),
                ["tonga"] = new CylRect(-18, -22, -173, -176),
                ["greenwich"] = new CylRect(52, 51, 1, -1),
                ["wide"] = new CylRect(5, -5, 170, -170),
            };
            // Each item's box comes from the supplied lookup. fiji, with east below west, crosses
            // the antimeridian, while wide, with east 170 and west -170, spans 340° without
            // crossing it.
            var index = new GeographicSpatialIndex<string>(k => boxes[k]);
            index.AddRange(boxes.Keys);

            // 175°E to 175°W: both halves of fiji match, tonga overlaps at 176..175°W.
            var query = new CylRect(0, -30, -175, 175);
            Assert.Equal(new[] { "fiji", "tonga" }, index.Search(query).OrderBy(k => k));
            // greenwich, from 1°W to 1°E, is the only box near the prime meridian.
            Assert.Equal(new[] { "greenwich" }, index.Search(new CylRect(60, 40, 10, -10)));
            // 160°E to 160°W: the unsplit wide box meets both halves of the query and still comes once.
            Assert.Equal(new[] { "fiji", "tonga", "wide" }, index.Search(new CylRect(0, -30, -160, 160)).OrderBy(k => k));

            index.Remove("fiji");
            // After Remove, fiji no longer matches either half of the query.
            Assert.Equal(new[] { "tonga" }, index.Search(query));
        }
    }
}
