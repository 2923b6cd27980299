/*
 * Tests the geometry library's rhumb-line and area types and its shapefile record conversion. The
 * cases are bounding boxes across the antimeridian, point-in-area and area overlap tests, clipping
 * to rectangles, neighbour pairing and radian-to-degree features. An internal arc pair walker is
 * driven by reflection to check which blocks of arcs from two paths get paired. Points are given
 * in degrees through P, latitude first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;
using Zalvedor.Core.Geo;
using Zalvedor.Core.Shp;

namespace PortToPort.Tests
{
    public class ZalvedorTests
    {
        static GeoPoint P(double lat, double lon) => GeoPoint.FromGeodetic(lat, lon);

        /// <summary>
        /// Corners go south-west, north-west, north-east, south-east; with west greater than east,
        /// as in Box(0, 10, 175, -175), the tests treat the box as crossing the antimeridian.
        /// </summary>
        static GeoArea_Rhumb Box(double south, double north, double west, double east)
            => new GeoArea_Rhumb(new[] { P(south, west), P(north, west), P(north, east), P(south, east) });

        [Fact]
        public void RhumbLineBoundingBoxTakesTheShortWayAlsoAcrossTheAntimeridian()
        {
            var line = new GeoLine_Rhumb(P(10, 20), P(-5, 30));
            // A line from 10N 20E to 5S 30E has a box with north 10, south -5, west 20 and east
            // 30.
            Assert.Equal((10.0, -5.0, 20.0, 30.0), (line.BoundingBox.NorthGeodeticDegrees, line.BoundingBox.SouthGeodeticDegrees, line.BoundingBox.WestDegrees, line.BoundingBox.EastDegrees));

            var box = new GeoLine_Rhumb(P(10, 170), P(20, -170)).BoundingBox;
            // From 170E to 170W the short way crosses 180, so west is 170, east is -170 and the
            // longitude range is 20 degrees, not 340.
            Assert.Equal((170.0, -170.0), (box.WestDegrees, box.EastDegrees));
            Assert.Equal(20.0, box.LonRange.Degrees, 6);
        }

        [Fact]
        public void RhumbLineLengthNeedsTheHiddenConstantsAndSaysSo()
        {
            // Length throws TypeInitializationException with an inner NotSupportedException, and
            // building a great-circle line throws TypeInitializationException too.
            var e = Assert.Throws<TypeInitializationException>(() => new GeoLine_Rhumb(P(10, 20), P(-5, 30)).Length());
            Assert.IsType<NotSupportedException>(e.InnerException);
            Assert.Throws<TypeInitializationException>(() => new GeoLine_GreatCircle(P(10, 20), P(-5, 30)));
        }

        // The pair walker is internal to the Zalvedor assembly, so it is reached by reflection.
        static List<(ArcPoint_Rhumb First, GeoPoint FirstEnd, ArcPoint_Rhumb Second, GeoPoint SecondEnd)> WalkPairs(
            List<ArcPoint_Rhumb> first, GeoPoint firstEnd, List<ArcPoint_Rhumb> second, GeoPoint secondEnd)
        {
            // Passing true makes GetType throw if the type is missing, instead of returning null.
            var type = typeof(ArcPoint_Rhumb).Assembly.GetType("Annotations.RhumbArcPairWalker", true);
            // The constructor is not public, so CreateInstance gets NonPublic binding flags, along
            // with the two arc lists and their end points.
            var walker = Activator.CreateInstance(type, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { first, firstEnd, second, secondEnd }, null);
            var advance = type.GetMethod("Advance", BindingFlags.NonPublic | BindingFlags.Instance);
            var steps = new List<(ArcPoint_Rhumb, GeoPoint, ArcPoint_Rhumb, GeoPoint)>();
            // Advance returns the next pair step, or null once the walk is done, and each step's
            // four properties are read back by name.
            for (var step = advance.Invoke(walker, null); step != null; step = advance.Invoke(walker, null))
            {
                object Get(string name) => step.GetType().GetProperty(name).GetValue(step);
                steps.Add(((ArcPoint_Rhumb)Get("FirstArc"), (GeoPoint)Get("FirstPoint"), (ArcPoint_Rhumb)Get("SecondArc"), (GeoPoint)Get("SecondPoint")));
            }
            return steps;
        }

        // Arcs between the given points; the last point is the path's end point.
        static List<ArcPoint_Rhumb> Arcs(IList<GeoPoint> points)
            => Enumerable.Range(0, points.Count - 1).Select(i => new ArcPoint_Rhumb(points[i], points[i + 1])).ToList();

        [Fact]
        public void ArcPairWalkerEndsTheLastArcAtThePathEndAndPairsEveryMeetingBlock()
        {
            // With one arc on each path, there is one pairing, and its end points are the paths'
            // end points, because each arc is its path's last.
            var step = WalkPairs(Arcs(new[] { P(0, 0), P(0, 10) }), P(0, 10), Arcs(new[] { P(-5, 5), P(5, 5) }), P(5, 5)).Single();
            Assert.Equal((P(0, 10), P(5, 5)), (step.FirstEnd, step.SecondEnd));

            // 101 x 100 arcs are walked in blocks of 11. The first path runs east along the equator,
            // the second north along 15E from 0.4S, so only its first block meets the equator, at
            // the first path's second block.
            var east = Enumerable.Range(0, 102).Select(i => P(0, i)).ToList();
            var north = Enumerable.Range(0, 101).Select(i => P(-0.4 + 0.8 * i, 15)).ToList();
            var steps = WalkPairs(Arcs(east), east.Last(), Arcs(north), north.Last());
            // Arc 15 of the first path starts at 0N 15E and falls in block two (arcs 11 to 21); it
            // must be paired with the second path's first arc, which runs from 0.4S to 0.4N.
            Assert.Contains(steps, s => s.First.StartPoint == P(0, 15) && s.Second.StartPoint == P(-0.4, 15));
        }

        [Fact]
        public void AreaTellsInsideFromOutside()
        {
            var area = Box(0, 10, 0, 10);
            // Points inside the 0 to 10 box count, and points east or south of it do not.
            Assert.True(area.Intersects(P(5, 5)));
            Assert.False(area.Intersects(P(5, 15)));
            Assert.False(area.Intersects(P(-5, 5)));
        }

        [Fact]
        public void AreaAcrossTheAntimeridianTellsInsideFromOutside()
        {
            var area = Box(0, 10, 175, -175);
            Assert.True(area.Intersects(P(5, 179)));
            Assert.True(area.Intersects(P(5, -178)));
            Assert.False(area.Intersects(P(5, 170)));
            Assert.False(area.Intersects(P(5, -170)));
            // 0E lies outside, so the box is not taken the long way round the globe.
            Assert.False(area.Intersects(P(5, 0)));
        }

        [Fact]
        public void AreasIntersectWhenEdgesCrossOrOneHoldsTheOther()
        {
            var a = Box(0, 10, 0, 10);
            // Overlapping corners, a strip crossing the box, and containment either way all count
            // as intersecting.
            Assert.True(a.Intersects(Box(5, 15, 5, 15)));
            Assert.True(a.Intersects(Box(-5, 15, 4, 6)));
            Assert.True(a.Intersects(Box(2, 3, 2, 3)));
            Assert.True(Box(2, 3, 2, 3).Intersects(a));
            Assert.False(a.Intersects(Box(20, 30, 0, 10)));
            // Across the antimeridian, the boxes share 179W to 178W; a box ending at 177E, short
            // of 178E, does not meet the first.
            Assert.True(Box(0, 10, 178, -178).Intersects(Box(5, 15, -179, -170)));
            Assert.False(Box(0, 10, 178, -178).Intersects(Box(5, 15, 170, 177)));
        }

        [Fact]
        public void ClipKeepsThePartsWithinBoundsOnEachSideOfTheAntimeridian()
        {
            var area = Box(0, 10, 170, -170);
            // Clip returns the number of pieces within bounds. A world clip splits the box
            // crossing the antimeridian in two, and each of 175E and 175W lies in exactly one
            // piece.
            Assert.Equal(2, area.Clip(out var west, out var east, CylRect.World()));
            Assert.True(west.Intersects(P(5, 175)) ^ east.Intersects(P(5, 175)));
            Assert.True(west.Intersects(P(5, -175)) ^ east.Intersects(P(5, -175)));

            // One piece lies within a rectangle that keeps 2N 2E but not 7N 2E, and the unused
            // second output is null.
            Assert.Equal(1, Box(0, 10, 0, 10).Clip(out var piece, out var none, new CylRect(5.0, -5.0, 5.0, -5.0)));
            Assert.Null(none);
            Assert.True(piece.Intersects(P(2, 2)));
            Assert.False(piece.Intersects(P(7, 2)));

            // A rectangle the box does not reach gives zero pieces.
            Assert.Equal(0, Box(0, 10, 0, 10).Clip(out _, out _, new CylRect(30.0, 20.0, 5.0, -5.0)));
        }

        [Fact]
        public void LinesFromCollectionOfPointsPairsNeighbours()
        {
            // Each element is paired with the next, so n points give n - 1 pairs and one point
            // gives none.
            Assert.Equal(new[] { (1, 2), (2, 3), (3, 4) }, new[] { 1, 2, 3, 4 }.LinesFromCollectionOfPoints());
            Assert.Empty(new[] { 1 }.LinesFromCollectionOfPoints());
        }

        [Fact]
        public void ShapeRecordsBecomeFeaturesInDegrees()
        {
            // ShapeCoordinate takes longitude then latitude in radians: (PI/2, PI/6) becomes 30N
            // 90E.
            var parts = new[] { new[] { new ShapeCoordinate(Math.PI / 2, Math.PI / 6), new ShapeCoordinate(Math.PI / 4, -Math.PI / 3) } };
            var records = new[]
            {
                new ShapeRecord(7, ShapeType.Polygon, parts, new ShapeBoundingBox(Math.PI / 4, -Math.PI / 3, Math.PI / 2, Math.PI / 6)),
                new ShapeRecord(8, ShapeType.Point, new[] { new[] { new ShapeCoordinate(4.0, 2.0) } }, null)
            };

            var features = records.AsFeatures().ToList();

            Assert.Equal((7, ShapeType.Polygon), (features[0].RecordNumber, features[0].Type));
            var first = features[0].Coordinates[0][0];
            Assert.Equal((30.0, 90.0), (Math.Round(first.LatGeodetic.Degrees, 6), Math.Round(first.Lon.Degrees, 6)));
            var box = features[0].BoundingBox;
            // The record box (PI/4, -PI/3, PI/2, PI/6) becomes west 45, south -60, east 90 and
            // north 30.
            Assert.Equal((30.0, -60.0, 45.0, 90.0), (box.NorthGeodeticDegrees, box.SouthGeodeticDegrees, box.WestDegrees, box.EastDegrees));

            // Out-of-range radians are limited to the pole and the antimeridian; with no record
            // box the feature's box is its first point.
            var point = features[1].Coordinates[0][0];
            // 4 radians of longitude, about 229 degrees, is limited to 180, and 2 radians of
            // latitude, about 115 degrees, is limited to 90.
            Assert.Equal((90.0, 180.0), (point.LatGeodetic.Degrees, point.Lon.Degrees));
            // With a null record box, north and south both read 90, the first point's latitude.
            Assert.Equal((90.0, 90.0), (features[1].BoundingBox.NorthGeodeticDegrees, features[1].BoundingBox.SouthGeodeticDegrees));
        }
    }
}
