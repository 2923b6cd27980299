using System;
using System.IO;
using System.Linq;
using DALRIVIO.Bralalor.Calculation;
using DALRIVIO.Navvie;
using Xunit;
using Distance = Zalvedor.Core.Geo.Distance;

namespace PortToPort.Tests
{
    /// <summary>
    /// DALRIVIO.Bralalor's Helper over an engine built from the stand-in data file, which the test project copies
    /// beside the test assembly; Helper opens it by the path it is given.
    /// </summary>
    public class BralalorTests
    {
        private static Engine CreateEngine() =>
            Helper.CreateBralalorEngineFromPrimerBin(Path.Combine(AppContext.BaseDirectory, "primer.bin"));

        private static bool IsOpen(RoutingControls controls, int id) => controls.RoutingPoints.Single(p => p.Id == id).IsOpen;

        [Fact]
        public void GetDistance_TakesTheSuezCanalOutOnlyForAVoyageThroughIt()
        {
            var engine = CreateEngine();
            var controls = Helper.GetBralalorDefaultRoutingControlsForDataPrep(engine);

            var throughSuez = engine.GetVoyage("NLRTM", "SGSIN", controls, null);
            Assert.Contains(throughSuez.Legs[0].Waypoints, w => Helper.IsSuezCanalTransitWaypoint(w.Code));
            Assert.Equal(throughSuez.TotalDistance - CanalAwareDistance.LengthOfSuezCanal.Value(Distance.Units.Nautical),
                Helper.GetDistance(engine, "NLRTM", "SGSIN", controls), 6);

            var acrossTheAtlantic = engine.GetVoyage("NLRTM", "USNYC", controls, null);
            Assert.Equal(acrossTheAtlantic.TotalDistance, Helper.GetDistance(engine, "NLRTM", "USNYC", controls), 6);
        }

        [Fact]
        public void GetVoyage_ReturnsANewVoyageWithThePanamaCanalTakenOut()
        {
            var engine = CreateEngine();
            var controls = Helper.GetBralalorDefaultRoutingControls(engine);

            var engineVoyage = engine.GetVoyage("New York", "Los Angeles", controls, null);
            var voyage = Helper.GetVoyage(engine, "New York", "Los Angeles", controls);

            Assert.Equal(engineVoyage.TotalDistance - CanalAwareDistance.LengthOfPanamaCanal.Value(Distance.Units.Nautical), voyage.TotalDistance, 6);
            Assert.NotSame(engineVoyage, voyage);
        }

        [Fact]
        public void DataPrepControls_OpenAndCloseTheListedPointsAndKeepTheOthers()
        {
            var engine = CreateEngine();
            var defaults = Helper.GetBralalorDefaultRoutingControls(engine);
            var dataPrep = Helper.GetBralalorDefaultRoutingControlsForDataPrep(engine);

            // 119 (St John's > Seasonal) is closed by the engine and listed open.
            Assert.False(IsOpen(defaults, 119));
            Assert.True(IsOpen(dataPrep, 119));
            // 116 (Bahama Channel) is open in the engine and listed closed.
            Assert.True(IsOpen(defaults, 116));
            Assert.False(IsOpen(dataPrep, 116));
            // 1 and 16 are not listed and keep the engine's state.
            Assert.True(IsOpen(dataPrep, 1));
            Assert.False(IsOpen(dataPrep, 16));
            // Opening is by Id and the Suez Canal stays open, so voyages still pass through it.
            Assert.True(IsOpen(dataPrep, 9));
        }
    }
}
