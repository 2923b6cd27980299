/*
 * Checks that the loader turns each kind of bundled shape data into named shapes with descriptions
 * and geodetic coordinates: emission control areas, piracy routes, load line zones, MARPOL special
 * areas and ship reporting areas. xUnit makes a new class instance for each test, so every test
 * reads through a fresh loader and the tests share no state.
 */
using System.Linq;
using DALRIVIO.Utilities.ShapefileLoader;
using Xunit;

namespace PortToPort.Tests
{
    public class ShapefileLoaderTests
    {
        private readonly ShapefileLoader _loader = new ShapefileLoader();

        [Fact]
        public void EcaShapesGiveOneShapePerRingDescribeTheirFlagsAndSkipNonEcaAreas()
        {
            var shapes = _loader.GetEcaShapes().ToList();

            // Western European Waters is flagged PSSA only, so it is left out.
            Assert.Equal(new[] { "Baltic Sea Area", "North Sea Area", "North American Area", "North American Area" }, shapes.Select(s => s.Name));
            // The description is "Area is" followed by each flag set, in the order PSSA, ECA SOx,
            // ECA NOx, HELCOM.
            Assert.Equal("Area is PSSA ECA SOx ECA NOx HELCOM", shapes[0].Description);
            Assert.Equal("Area is ECA SOx ECA NOx", shapes[1].Description);
            // GeoJSON positions are [lon, lat]: the Baltic outline starts at 10.0E 54.0N.
            Assert.Equal(54.0, shapes[0].Coordinates[0].LatGeodetic.Degrees, 6);
            Assert.Equal(10.0, shapes[0].Coordinates[0].Lon.Degrees, 6);
        }

        [Fact]
        public void PiracyShapesAreRoutesNamedAndDescribedByName()
        {
            var shapes = _loader.GetPiracyShapes().ToList();

            Assert.Equal(new[] { "IRTC Eastbound", "IRTC Westbound", "High Risk Area" }, shapes.Select(s => s.Name));
            Assert.All(shapes, s => Assert.Equal(s.Name, s.Description));
            // The High Risk Area has four points, and the fourth is 5S 39.2E.
            Assert.Equal(4, shapes[2].Coordinates.Length);
            Assert.Equal(-5.0, shapes[2].Coordinates[3].LatGeodetic.Degrees, 6);
            Assert.Equal(39.2, shapes[2].Coordinates[3].Lon.Degrees, 6);
        }

        [Fact]
        public void LoadlineZoneShapesCarryCodeAndSeasonsAsDescription()
        {
            // The cast works only if every load line shape is a LoadlineShape, which also carries
            // Code.
            var shapes = _loader.GetLoadlineZoneShapes().Cast<LoadlineShape>().ToList();

            Assert.Equal(4, shapes.Count);
            var zoneOne = shapes.Single(s => s.Name == "North Atlantic Winter Seasonal Zone I");
            Assert.Equal("WNA-I", zoneOne.Code);
            // The description joins the winter and summer seasons with a comma.
            Assert.Equal("WINTER: 16 October to 15 April, SUMMER: 16 April to 15 October", zoneOne.Description);
            Assert.Equal(60.0, zoneOne.Coordinates[2].LatGeodetic.Degrees, 6);
            Assert.Equal(-15.0, zoneOne.Coordinates[2].Lon.Degrees, 6);
        }

        [Fact]
        public void MarpolShapesAreTheSpecialAreasWithoutDescription()
        {
            var shapes = _loader.GetMarpolShapes().ToList();

            Assert.Equal(8, shapes.Count);
            Assert.Equal("Mediterranean Sea area", shapes[0].Name);
            Assert.Contains(shapes, s => s.Name == "Red Sea area");
            // The description is the empty string, not null.
            Assert.All(shapes, s => Assert.Equal(string.Empty, s.Description));
        }

        [Fact]
        public void ShipReportingAreaShapesAreDescribedByTheirPort()
        {
            var shapes = _loader.GetShipReportingAreaShapes().ToList();

            Assert.Equal(new[] { "CALDOVREP", "GIBREP", "GOFREP" }, shapes.Select(s => s.Name));
            // Names are the reporting systems, and the descriptions are their ports in the same
            // order.
            Assert.Equal(new[] { "Dover", "Tarifa", "Helsinki" }, shapes.Select(s => s.Description));
        }
    }
}
