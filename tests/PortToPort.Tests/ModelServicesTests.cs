/*
 * Builds voyages from named ports on the shared engine data and checks leg sums, canal and
 * emission-control-area miles, load line summaries, rerouting around a closed routing point,
 * antipiracy routing, state after port edits and duration chaining. Further tests cover the two
 * port lists, default routing points, zone shape loading, hit testing and time zone conversion.
 * All three test classes join one collection, whose fixture copies the data file into place before
 * any of them runs. The voyage, the defaults and the engine options sit in static services that
 * the tests change, so the collection runs without parallelism, and each changed setting is put
 * back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DALRIVIO.Bralalor.Calculation;
using PortToPort.Model;
using PortToPort.Services;
using Xunit;
using Zalvedor.Core.Geo;

namespace PortToPort.Tests
{
    /// <summary>
    /// Puts the engine's data file where EngineService reads it, once before the collection's tests run.
    /// On Linux the path the program builds with '\' is one file in the common application data folder.
    /// </summary>
    public class EngineDataFile
    {
        /// <summary>
        /// UpdateServiceTests also compares a downloaded data update against this path and restores
        /// the file here after each of those tests.
        /// </summary>
        internal static readonly string Target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"CalmeNix\PortToPort\primer.bin");

        public EngineDataFile()
        {
            // CreateDirectory does nothing when the folder already exists, so the fixture also
            // works on a machine that has it.
            Directory.CreateDirectory(Path.GetDirectoryName(Target));
            Copy();
        }

        internal static void Copy()
        {
            // Overwrite is true, so each call replaces whatever file an update test left at Target
            // with the build-output copy.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "primer.bin"), Target, true);
        }
    }

    /// <summary>
    /// The program keeps one voyage, one set of defaults and one engine for the process, so these
    /// tests run one at a time.
    /// </summary>
    [CollectionDefinition("PortToPort program state", DisableParallelization = true)]
    public class ProgramStateCollection : ICollectionFixture<EngineDataFile>
    {
    }

    [Collection("PortToPort program state")]
    public class VoyageTests
    {
        /// <summary>
        /// The canal length in nautical miles: the amount a leg's canal-excluding distance is
        /// expected to fall short of its full distance for each canal transit.
        /// </summary>
        private static readonly double SuezCanalMiles = CanalAwareDistance.LengthOfSuezCanal.Value(Distance.Units.Nautical);

        /// <summary>Rotterdam - Genoa - Singapore, the second leg through the Suez Canal, uncalculated.</summary>
        private static Voyage NewVoyage()
        {
            // The builder list holds only engine-table ports, as PortsAndRoutingPointsTests
            // checks, so each name used with it must be a table port.
            var ports = PortsService.GetPortsForVoyageBuilder();
            // This is the one voyage held by VoyageService for the whole collection, so it is
            // cleared rather than created anew.
            var voyage = VoyageService.Voyage;
            voyage.ClearVoyage();
            // Three ports give two legs: Rotterdam to Genoa, then Genoa to Singapore.
            foreach (var name in new[] { "Rotterdam", "Genoa", "Singapore" })
                voyage.AddPort(ports.GetPortByName(name));
            return voyage;
        }

        [Fact]
        public void ThreePortVoyageSumsItsLegsTakesOffTheCanalAndCountsEcaMiles()
        {
            var voyage = NewVoyage();
            voyage.Calculate();

            Assert.Equal(Voyage.VoyageState.CalculatedAndCurrent, voyage.State);
            Assert.Equal(2, voyage.Count);
            Assert.All(voyage, leg => Assert.IsType<EngineVoyageLeg>(leg));
            // The voyage distance is the sum of its legs, and a leg's distance equals the running
            // total at its last waypoint.
            Assert.Equal(voyage.Sum(leg => leg.Distance), voyage.Distance, 6);
            Assert.Equal(voyage[0].FullWaypoints.Last().WptDistanceTravelled, voyage[0].Distance, 6);

            // Only the Genoa - Singapore leg passes the Suez Canal transit point.
            Assert.Equal(voyage[0].Distance, voyage[0].DistanceExcludingCanals, 6);
            Assert.Contains(voyage[1].FullWaypoints, w => w.Name == "Suez Canal Transit");
            Assert.Equal(voyage[1].Distance - SuezCanalMiles, voyage[1].DistanceExcludingCanals, 6);
            Assert.Equal(voyage.Distance - SuezCanalMiles, voyage.DistanceExcludingCanals, 6);

            // The North Sea area ends at the boundary point west of the Channel, before Ushant.
            var northSeaMiles = voyage[0].FullWaypoints.TakeWhile(w => w.Name != "Ushant").Sum(w => w.WptDistanceToPrevious);
            Assert.Equal("Exit North Sea area", voyage[0].FullWaypoints.Single(w => w.Name == "Zone boundary").WptSeca);
            // northSeaMiles adds each waypoint's distance from the previous one for every waypoint
            // before Ushant, the boundary waypoint included.
            Assert.Equal(northSeaMiles, voyage.SecaDistances.DistanceInNorthSeaZone, 6);
            // With no Baltic miles, the total emission-control-area distance equals the North Sea
            // figure.
            Assert.Equal(northSeaMiles, voyage.SecaDistances.TotalSecaDistance, 6);
            Assert.Equal(0, voyage.SecaDistances.DistanceInBalticZone);

            // A second calculation starts the totals afresh.
            var distance = voyage.Distance;
            voyage.Calculate();
            Assert.Equal(distance, voyage.Distance, 6);
            // If the zone miles were added onto the previous totals, this would read twice
            // northSeaMiles.
            Assert.Equal(northSeaMiles, voyage.SecaDistances.DistanceInNorthSeaZone, 6);
        }

        [Fact]
        public void LoadLineSummaryNeedsTheLoadLineScan()
        {
            var voyage = NewVoyage();
            voyage.Calculate();
            // Without the scan, all three summary strings read "not scanned".
            Assert.Equal(("not scanned", "not scanned", "not scanned"), (voyage.InitialLoadlineZone, voyage.GoverningLoadlineZone, voyage.LoadlineZonesCrossed));

            // The option sits on the static engine options, so finally turns it off again even if
            // Calculate throws, and the other tests stay unscanned.
            EngineService.VoyageOptions.EnableLoadLineZoneScanning = true;
            try
            {
                voyage.Calculate();
            }
            finally
            {
                EngineService.VoyageOptions.EnableLoadLineZoneScanning = false;
            }

            // The governing zone is the one sailed longest; the crossed zones are listed longest first.
            var milesPerZone = voyage.SelectMany(leg => leg)
                .Select(w => (Zone: w.WptLoadline.StartsWith("Exit ") ? w.WptLoadline.Substring(5, w.WptLoadline.IndexOf(',') - 5) : w.WptLoadline, w.WptDistanceToPrevious))
                .GroupBy(z => z.Zone, z => z.WptDistanceToPrevious).ToDictionary(g => g.Key, g => g.Sum());
            Assert.Equal("North Alantic Winter Seasonal Zone II", voyage.InitialLoadlineZone);
            // milesPerZone credits each waypoint's miles from the previous waypoint to the zone
            // its label names. A label "Exit Z, ..." is read as Z, the text from index 5 up to the
            // first comma.
            Assert.Equal(milesPerZone.OrderByDescending(z => z.Value).First().Key, voyage.GoverningLoadlineZone);
            Assert.Equal("Tropical Zone", voyage.GoverningLoadlineZone);
            // The crossed zones are joined with ", " in descending order of miles, the same order
            // the dictionary sort gives here.
            Assert.Equal(string.Join(", ", milesPerZone.OrderByDescending(z => z.Value).Select(z => z.Key)), voyage.LoadlineZonesCrossed);
            Assert.Contains("Summer Zone/Winter Seasonal Area (Mediterranean Sea)", voyage.LoadlineZonesCrossed);
        }

        [Fact]
        public void ClosingARoutingPointOfALegReroutesItAndReopeningRestoresTheRoute()
        {
            var voyage = NewVoyage();
            voyage.Calculate();
            // The cast gives access to the leg's own routing point list, which is edited here
            // instead of the voyage's list.
            var leg = (EngineVoyageLeg)voyage[1];
            var viaSuez = leg.Distance;

            // As UcRoutingPoints does for one leg: switch the leg's own point in place and recalculate.
            leg.RoutingPointsModified = true;
            var suez = leg.RoutingPoints.First(rp => rp.Name == "Suez Canal");
            suez.Open = false;
            // Invalidate marks the calculated voyage stale, so that the next Calculate recomputes
            // the route.
            voyage.Invalidate();
            voyage.Calculate();

            // With the canal closed the leg goes round the Cape, so it is longer and has no canal
            // miles to subtract.
            Assert.True(leg.Distance > viaSuez);
            Assert.Contains(leg.FullWaypoints, w => w.Name == "Cape of Good Hope");
            Assert.DoesNotContain(leg.FullWaypoints, w => w.Name == "Suez Canal Transit");
            Assert.Equal(leg.Distance, leg.DistanceExcludingCanals, 6);
            // The voyage-wide Suez point stays open; only the leg's own copy was closed.
            Assert.True(voyage.RoutingPoints.Single(rp => rp.Name == "Suez Canal").Open);

            suez.Open = true;
            voyage.Invalidate();
            voyage.Calculate();
            // Reopening the canal gives back the canal route's distance to six places.
            Assert.Equal(viaSuez, leg.Distance, 6);
            Assert.Contains(leg.FullWaypoints, w => w.Name == "Suez Canal Transit");
        }

        [Fact]
        public void AntipiracyRoutingKeepsTheVoyageOffTheTaggedLanes()
        {
            var ports = PortsService.GetPortsForVoyageBuilder();
            var voyage = VoyageService.Voyage;
            voyage.ClearVoyage();
            voyage.AddPort(ports.GetPortByName("Durban"));
            voyage.AddPort(ports.GetPortByName("Ras Laffan"));
            voyage.Calculate();
            var avoiding = voyage.Distance;

            // The setting lives on the shared voyage, and the other tests expect it on, so finally
            // turns it back on.
            voyage.UseAntipiracyRouting = false;
            try
            {
                voyage.Calculate();
            }
            finally
            {
                voyage.UseAntipiracyRouting = true;
            }
            // Leaving the tagged lanes open must give a strictly shorter route.
            Assert.True(voyage.Distance < avoiding);
        }

        [Fact]
        public void InvalidateMarksOnlyACalculatedVoyageAndPortEditsRebuildTheLegs()
        {
            var voyage = NewVoyage();
            var firstLeg = voyage[0];
            // A new voyage already has its legs, uncalculated, and Invalidate on it leaves the
            // state Uncalculated.
            Assert.False(firstLeg.IsCalculated);
            voyage.Invalidate();
            Assert.Equal(Voyage.VoyageState.Uncalculated, voyage.State);

            voyage.Calculate();
            voyage.Invalidate();
            Assert.Equal(Voyage.VoyageState.CalculatedButStale, voyage.State);
            Assert.True(voyage.RecalculationRequired);

            // Deleting the last port keeps the first leg, with its result.
            voyage.Calculate();
            var distance = firstLeg.Distance;
            // DeletePort(2) removes Singapore by index, so the Genoa to Singapore leg goes and
            // only Rotterdam to Genoa stays.
            voyage.DeletePort(2);
            Assert.Equal(Voyage.VoyageState.CalculatedButStale, voyage.State);
            Assert.Same(firstLeg, Assert.Single(voyage));
            Assert.True(firstLeg.IsCalculated);
            Assert.Equal(distance, firstLeg.Distance);

            // Moving a port makes a new leg for the new pair.
            voyage.MovePortDown(0);
            // MovePortDown(0) swaps ports 0 and 1, so Rotterdam, Genoa becomes Genoa, Rotterdam.
            Assert.Equal(new[] { "Genoa", "Rotterdam" }, voyage.Ports.Select(p => p.Name));
            var reversed = Assert.Single(voyage);
            Assert.NotSame(firstLeg, reversed);
            Assert.Equal(("Genoa", "Rotterdam"), (reversed.FromPort.Name, reversed.ToPort.Name));
            // The leg for the new pair starts uncalculated, though the voyage holds a result for
            // the reverse pair.
            Assert.False(reversed.IsCalculated);

            // A pair met twice, as on a repeated round trip, gets a leg of its own, which keeps its own times.
            var ports = PortsService.GetPortsForVoyageBuilder();
            // The ports become Genoa, Rotterdam, Genoa, Rotterdam, so legs 0 and 2 join the same
            // pair.
            voyage.AddPort(ports.GetPortByName("Genoa"));
            voyage.AddPort(ports.GetPortByName("Rotterdam"));
            voyage.Calculate();
            Assert.NotSame(voyage[0], voyage[2]);
            // The whole voyage's start time is the first leg's arrival at its from port.
            Assert.Equal(voyage.VoyageDurationItem.FromPortArrival, voyage[0].VoyageDurationItem.FromPortArrival);

            voyage.ClearVoyage();
            // Clearing leaves no legs, and Invalidate on a legless voyage keeps it Uncalculated.
            Assert.True(voyage.Legless);
            voyage.Invalidate();
            Assert.Equal(Voyage.VoyageState.Uncalculated, voyage.State);
        }

        [Fact]
        public void DurationChainsEachLegFromThePreviousEtaAndGivesTheAverageSpeed()
        {
            var voyage = NewVoyage();
            voyage.Calculate();
            var whole = voyage.VoyageDurationItem;
            // Before any speed is set, each leg carries VoyageService.DefaultSpeed.
            Assert.Equal(VoyageService.DefaultSpeed, voyage[1].VoyageDurationItem.Speed);

            var start = new DateTimeInTimeZone(new DateTime(2025, 6, 2, 8, 0, 0), TimeZoneInfo.Utc);
            // Speed 12 is set on the whole voyage and then pushed to every leg.
            whole.Speed = 12;
            whole.SetAllVoyageLegsToVoyageSpeed();
            // WeatherFactor is a percentage: 10 stretches leg 1's sailing time by a factor of 1.1.
            voyage[1].VoyageDurationItem.WeatherFactor = 10;
            // Leg 0 departs this 6-hour delay after arriving at the first port.
            whole.InPortDelay = TimeSpan.FromHours(6);
            whole.FromPortArrival = start;

            // Minutes are distance over speed, stretched by the weather percentage, rounded half up.
            var minutes0 = Math.Round(voyage[0].Distance / 12 * 60, MidpointRounding.AwayFromZero);
            // For example, a 1000-mile leg at 12 knots with 10 percent weather takes 1000 / 12 *
            // 1.1 * 60 = 5500 minutes.
            var minutes1 = Math.Round(voyage[1].Distance / 12 * 1.1 * 60, MidpointRounding.AwayFromZero);
            var leg0 = voyage[0].VoyageDurationItem;
            var leg1 = voyage[1].VoyageDurationItem;

            Assert.Equal(start, leg0.FromPortArrival);
            Assert.Equal(TimeSpan.FromHours(6), leg0.Etd.Subtract(start));
            Assert.Equal(TimeSpan.FromHours(6) + TimeSpan.FromMinutes(minutes0), leg0.Eta.Subtract(start));
            // Each ETA is given in the time zone at the arrival port: Genoa lies in the zone of UTC+1.
            Assert.Equal(TimeSpan.FromHours(1), leg0.Eta.TimeZone.BaseUtcOffset);
            Assert.Equal(leg0.Eta, leg1.FromPortArrival);
            // Leg 1's ETA is exactly minutes1 after leg 0's, so no in-port delay is added at
            // Genoa.
            Assert.Equal(TimeSpan.FromMinutes(minutes1), leg1.Eta.Subtract(leg0.Eta));
            // The whole voyage's ETA is the last leg's ETA.
            Assert.Equal(leg1.Eta, whole.Eta);

            whole.RecalculateWholeVoyageAverageSpeed();
            // The average speed is total miles over total sailing hours, with the in-port delay
            // left out. For example, 8000 miles in 40000 minutes gives 8000 / (40000 / 60) = 12
            // knots.
            Assert.Equal(voyage.Distance / ((minutes0 + minutes1) / 60), whole.Speed, 9);

            // A leg at no speed has no arrival, and so neither has any leg after it.
            leg0.Speed = 0;
            // The change to leg 0's speed shows in the later ETAs at once, with no Calculate call.
            Assert.Equal(DateTime.MaxValue, leg1.Eta.DateTime);
            Assert.Equal(DateTime.MaxValue, whole.Eta.DateTime);
        }

        [Fact]
        public void NotificationsWithNoListenerDoNothing()
        {
            var voyage = NewVoyage();
            // Setting SelectedLeg also sets SelectedLegIndex to the leg's position in the voyage.
            VoyageService.SelectedLeg = voyage[1];
            Assert.Equal(1, VoyageService.SelectedLegIndex);
            VoyageService.SelectedLeg = null;
            // Each raise below runs with no handler attached and must return without throwing,
            // also for a null selection, a null second argument and empty lists.
            VoyageService.RaiseVoyageSelected();
            VoyageService.RaiseVoyagePanelLegSelected(voyage[0]);
            VoyageService.RaiseVoyageHasChanged(new VoyageChangeArgs(VoyageChangeReason.PortsChanged));
            VoyageService.RaiseWaypointsSelected(voyage.Waypoints, false);
            VoyageService.RaiseRoutingPointMarkerAdded(new List<RoutingPoint>(), null);
            HighlightedPortsService.ChangePortAndPositionMarkers(new List<object>(), PortAndPositionMarkersChangedEventArgs.MarkerChangeReason.Clear);
        }
    }

    [Collection("PortToPort program state")]
    public class PortsAndRoutingPointsTests
    {
        [Fact]
        public void PortsListHasAliasesAndNonTablePortsButNoRoutingPort()
        {
            var all = PortsService.GetPortsForPortsPanel();
            // Names come sorted in the current culture's string order.
            Assert.Equal(all.Select(p => p.Name).OrderBy(n => n, StringComparer.CurrentCulture), all.Select(p => p.Name));
            // Routing-only entries such as "Singapore - Routing" are kept out of both lists.
            Assert.DoesNotContain(all, p => p.Name == "Singapore - Routing");

            var europoort = all.GetPortByName("Europoort");
            // An alias refers to its main port by reference and shares that port's position.
            Assert.True(europoort.Alias);
            Assert.Same(all.GetPortByName("Rotterdam"), europoort.AliasFor);
            Assert.Equal(europoort.AliasFor.Position, europoort.Position);

            var antwerp = all.GetPortByName("Antwerp");
            // A port outside the engine table has IsDtPort false and names its nearest table port,
            // here Rotterdam for Antwerp.
            Assert.False(antwerp.IsDtPort);
            Assert.Same(all.GetPortByName("Rotterdam"), antwerp.NearestDtPort);

            var builder = PortsService.GetPortsForVoyageBuilder();
            // The builder list keeps table ports and aliases only, so looking up Antwerp gives
            // null.
            Assert.All(builder, p => Assert.True(p.IsDtPort));
            Assert.NotNull(builder.GetPortByName("Europoort"));
            Assert.Null(builder.GetPortByName("Antwerp"));
            Assert.DoesNotContain(builder, p => p.Name == "Singapore - Routing");
        }

        [Fact]
        public void DefaultRoutingPointsKeepListedNamesInListOrderAndSavedPointsTakeTheirState()
        {
            // Routing points come back in the order of the listed names, each with its default
            // open state, for example Suez open and Little Belt closed.
            var points = EngineService.GetDefaultRoutingPoints();
            // "Bass Strait" is the engine's first point but not a listed name; the list starts with these.
            Assert.DoesNotContain(points, rp => rp.Name == "Bass Strait");
            Assert.Equal(new[] { "Bahama Channel", "Bonifacio Strait", "Dover Strait" }, points.Take(3).Select(rp => rp.Name));
            Assert.True(points.Single(rp => rp.Name == "Suez Canal").Open);
            Assert.False(points.Single(rp => rp.Name == "Little Belt").Open);

            // A saved default is the mark the open state is compared with (bold in the grid), not the open state.
            var saved = AppDefaultsService.AppDefaults.RoutingPointDefaults.XmlDefaultRoutingPoints;
            // The shared defaults list is cleared in finally, so later calls see no saved points.
            saved.Add(new XmlRoutingPoint { Name = "Suez Canal", Open = false });
            try
            {
                var withSaved = EngineService.GetDefaultRoutingPoints();
                // Suez stays open though it is saved closed, and the order of names does not
                // change.
                Assert.True(withSaved.Single(rp => rp.Name == "Suez Canal").Open);
                Assert.Equal(points.Select(rp => rp.Name), withSaved.Select(rp => rp.Name));
            }
            finally
            {
                saved.Clear();
            }

            // A saved point takes its open state and favourite flag from the file, the rest from the engine.
            var suez = points.Single(rp => rp.Name == "Suez Canal");
            // Name and short code come from the engine point with the same Id, so "renamed" is
            // ignored.
            var restored = new RoutingPoint(new XmlRoutingPoint { Id = suez.Id, Name = "renamed", Open = false, IsFavourite = true });
            Assert.Equal((suez.Name, suez.ShortCode, false, true), (restored.Name, restored.ShortCode, restored.Open, restored.IsFavourite));
            // The entry with Id 1 makes the constructor throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new RoutingPoint(new XmlRoutingPoint { Id = 1, Open = true }));
        }
    }

    [Collection("PortToPort program state")]
    public class ZonesAndTimeZonesTests
    {
        [Fact]
        public void ShapeFilesLoadNamedZonesFromTheEmbeddedFiles()
        {
            var tss = ShapeFileToMapZoneService.LoadTSSZones();
            // Four traffic separation schemes load, each typed TrafficSeparation.
            Assert.Equal(4, tss.Count);
            Assert.All(tss, z => Assert.Equal(ZonePortToPortType.TrafficSeparation, z.ZoneType));
            var singapore = tss.Single(z => z.Name == "In the Singapore Strait");
            // The Singapore scheme is made of lines only: no areas and three lines.
            Assert.Empty(singapore.Areas);
            Assert.Equal(3, singapore.Lines.Count());
            Assert.Equal(2, tss.Single(z => z.Name.StartsWith("Two-Way Route")).Areas.Count());

            // Each loader reads its own embedded file, and the counts and names checked here come
            // from that file.
            Assert.Equal(3, ShapeFileToMapZoneService.LoadArchipelagicSeaLanes().Count);
            Assert.Equal(3, ShapeFileToMapZoneService.LoadAreasToBeAvoided().Count);
            Assert.Contains(ShapeFileToMapZoneService.LoadPSSAZones(), z => z.Name == "Wadden Sea");
            Assert.Contains(ShapeFileToMapZoneService.LoadJwcPiracyZones(), z => z.Name == "Gulf of Guinea" && z.ZoneType == ZonePortToPortType.JwcPiracy);

            // The polar INL areas come from the fixed boxes, which reach to 180 degrees either way.
            var inl = ShapeFileToMapZoneService.LoadINLZones();
            var area1a = inl.Single(z => z.Name == "Area 1a");
            // Area 1a is split into two areas, one holding 80N 100E and the other 80N 100W.
            Assert.Equal(2, area1a.Areas.Count());
            Assert.Contains(area1a.Areas, a => a.Intersects(GeoPoint.FromGeodetic(80, 100)));
            Assert.Contains(area1a.Areas, a => a.Intersects(GeoPoint.FromGeodetic(80, -100)));
            // Area 7 is a southern box that holds 55S 100W.
            Assert.Contains(inl.Single(z => z.Name == "Area 7").Areas, a => a.Intersects(GeoPoint.FromGeodetic(-55, -100)));
        }

        [Fact]
        public void HitTestFindsTheZonesHoldingAPoint()
        {
            // The emission-control-area zones go into the navvie set and the traffic separation
            // zones into the non-navvie set; each finder searches only its own set.
            foreach (var zone in EngineService.GetEcaZones())
                HitTestService.AddZoneToNavvieShapes(zone);
            foreach (var zone in ShapeFileToMapZoneService.LoadTSSZones())
                HitTestService.AddZoneToNonNavvieShapes(zone);

            // SPoint takes latitude then longitude, so 53N 3E lies in the North Sea area.
            Assert.Contains(HitTestService.FindAnyNavvieShapesContiningPoint(new SPoint(53.0, 3.0)), z => z.Name == "North Sea area");
            Assert.Contains(HitTestService.FindAnyNonNavvieShapesContiningPoint(new SPoint(51.0, 1.5)), z => z.Name == "In the Strait of Dover and adjacent waters");
            // A line counts where the point lies in the bounding box of one of its segments.
            Assert.Contains(HitTestService.FindAnyNonNavvieShapesContiningPoint(new SPoint(1.17, 103.7)), z => z.Name == "In the Singapore Strait");
            // The equator at 30W lies in no registered zone of either set.
            Assert.Empty(HitTestService.FindAnyNavvieShapesContiningPoint(new SPoint(0.0, -30.0)));
            Assert.Empty(HitTestService.FindAnyNonNavvieShapesContiningPoint(new SPoint(0.0, -30.0)));
        }

        [Fact]
        public void TimeZoneServiceGivesTheTimeAtAPointAndFormatsOffsets()
        {
            // 45 degrees east lies in the zone of UTC+3.
            Assert.Equal(new DateTime(2025, 1, 1, 15, 0, 0), TimeZoneService.ConvertDatetimeToDatetimeAtPoint(new DateTime(2025, 1, 1, 12, 0, 0), TimeZoneInfo.Utc, GeoPoint.FromGeodetic(0, 45)));

            // 01:30 does not exist in London on 30 March 2025; it steps on to 02:00, which is 01:00 UTC.
            var london = TimeZoneInfo.FindSystemTimeZoneById("Europe/London");
            // The point at 51N 0E lies in the UTC zone, so the result is the UTC time.
            Assert.Equal(new DateTime(2025, 3, 30, 1, 0, 0), TimeZoneService.ConvertDatetimeToDatetimeAtPoint(new DateTime(2025, 3, 30, 1, 30, 0), london, GeoPoint.FromGeodetic(51, 0)));

            // DisplayOffset takes hours as a double and turns the fraction into minutes: 5.5 gives
            // +05:30, and zero carries a plus sign.
            Assert.Equal("+05:30", TimeZoneService.DisplayOffset(5.5));
            Assert.Equal("-03:30", TimeZoneService.DisplayOffset(-3.5));
            Assert.Equal("+00:00", TimeZoneService.DisplayOffset(0));
        }
    }
}
