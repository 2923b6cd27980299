using System;
using System.Linq;
using Xunit;
using Zalvedor.Core.Geo;
using Zalvedor.Core.Shp;

namespace PortToPort.Tests
{
    public class ZalvedorTests
    {
        static GeoPoint P(double lat, double lon) => GeoPoint.FromGeodetic(lat, lon);

        static GeoArea_Rhumb Box(double south, double north, double west, double east)
            => new GeoArea_Rhumb(new[] { P(south, west), P(north, west), P(north, east), P(south, east) });

        [Fact]
        public void RhumbLineBoundingBoxTakesTheShortWayAlsoAcrossTheAntimeridian()
        {
            var line = new GeoLine_Rhumb(P(10, 20), P(-5, 30));
            Assert.Equal((10.0, -5.0, 20.0, 30.0), (line.BoundingBox.NorthGeodeticDegrees, line.BoundingBox.SouthGeodeticDegrees, line.BoundingBox.WestDegrees, line.BoundingBox.EastDegrees));

            var box = new GeoLine_Rhumb(P(10, 170), P(20, -170)).BoundingBox;
            Assert.Equal((170.0, -170.0), (box.WestDegrees, box.EastDegrees));
            Assert.Equal(20.0, box.LonRange.Degrees, 6);
        }

        [Fact]
        public void RhumbLineLengthNeedsTheHiddenConstantsAndSaysSo()
        {
            var e = Assert.Throws<TypeInitializationException>(() => new GeoLine_Rhumb(P(10, 20), P(-5, 30)).Length());
            Assert.IsType<NotSupportedException>(e.InnerException);
            Assert.Throws<TypeInitializationException>(() => new GeoLine_GreatCircle(P(10, 20), P(-5, 30)));
        }

        [Fact]
        public void AreaTellsInsideFromOutside()
        {
            var area = Box(0, 10, 0, 10);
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
            Assert.False(area.Intersects(P(5, 0)));
        }

        [Fact]
        public void AreasIntersectWhenEdgesCrossOrOneHoldsTheOther()
        {
            var a = Box(0, 10, 0, 10);
            Assert.True(a.Intersects(Box(5, 15, 5, 15)));
            Assert.True(a.Intersects(Box(-5, 15, 4, 6)));
            Assert.True(a.Intersects(Box(2, 3, 2, 3)));
            Assert.True(Box(2, 3, 2, 3).Intersects(a));
            Assert.False(a.Intersects(Box(20, 30, 0, 10)));
            Assert.True(Box(0, 10, 178, -178).Intersects(Box(5, 15, -179, -170)));
            Assert.False(Box(0, 10, 178, -178).Intersects(Box(5, 15, 170, 177)));
        }

        [Fact]
        public void ClipKeepsThePartsWithinBoundsOnEachSideOfTheAntimeridian()
        {
            var area = Box(0, 10, 170, -170);
            Assert.Equal(2, area.Clip(out var west, out var east, CylRect.World()));
            Assert.True(west.Intersects(P(5, 175)) ^ east.Intersects(P(5, 175)));
            Assert.True(west.Intersects(P(5, -175)) ^ east.Intersects(P(5, -175)));

            Assert.Equal(1, Box(0, 10, 0, 10).Clip(out var piece, out var none, new CylRect(5.0, -5.0, 5.0, -5.0)));
            Assert.Null(none);
            Assert.True(piece.Intersects(P(2, 2)));
            Assert.False(piece.Intersects(P(7, 2)));

            Assert.Equal(0, Box(0, 10, 0, 10).Clip(out _, out _, new CylRect(30.0, 20.0, 5.0, -5.0)));
        }

        [Fact]
        public void LinesFromCollectionOfPointsPairsNeighbours()
        {
            Assert.Equal(new[] { (1, 2), (2, 3), (3, 4) }, new[] { 1, 2, 3, 4 }.LinesFromCollectionOfPoints());
            Assert.Empty(new[] { 1 }.LinesFromCollectionOfPoints());
        }

        [Fact]
        public void ShapeRecordsBecomeFeaturesInDegrees()
        {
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
            Assert.Equal((30.0, -60.0, 45.0, 90.0), (box.NorthGeodeticDegrees, box.SouthGeodeticDegrees, box.WestDegrees, box.EastDegrees));

            // Out-of-range radians are limited to the pole and the antimeridian; with no record
            // box the feature's box is its first point.
            var point = features[1].Coordinates[0][0];
            Assert.Equal((90.0, 180.0), (point.LatGeodetic.Degrees, point.Lon.Degrees));
            Assert.Equal((90.0, 90.0), (features[1].BoundingBox.NorthGeodeticDegrees, features[1].BoundingBox.SouthGeodeticDegrees));
        }
    }
}
