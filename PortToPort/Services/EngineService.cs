/*
 * Wraps one shared routing engine, loaded once from a data file under the common application data
 * folder on first use of the class, and exposes its ports, zones, data version and voyage
 * calculation to the rest of the application. Routing-point lists start from the engine's default
 * controls. Each point gets an open state from the user's saved defaults, and the list is then
 * filtered and ordered by a fixed name list. A voyage calculation applies the leg's open or closed
 * routing points to the default controls and asks the engine for the voyage using the shared
 * VoyageOptions. The IsBralalor configuration flag decides which defaults are used and overrides
 * the routing flags and scan options.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DALRIVIO.Navvie;
using DALRIVIO.Bralalor.Calculation;
using PortToPort.Classes;
using PortToPort.Model;
using Port = DALRIVIO.Navvie.Port;
using RoutingPoint = DALRIVIO.Navvie.RoutingPoint;
using Voyage = DALRIVIO.Navvie.Voyage;
using Waypoint = DALRIVIO.Navvie.Waypoint;

namespace PortToPort.Services
{
    class EngineService
    {
        #region Private Static Fields

        /// <summary>
        /// Single engine instance used by every method; it is assigned only in the static
        /// constructor.
        /// </summary>
        private static readonly Engine Engine;

        #endregion

        #region Internal Static Fields

        /// <summary>
        /// Options passed to every voyage calculation; because this one instance is shared and
        /// mutable, changes made in CalculateEngineVoyage carry over to later calls and to any
        /// other reader.
        /// </summary>
        internal static readonly VoyageOptions VoyageOptions;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once before the class is first used. If the data file is missing or unreadable, the
        /// exception surfaces as a TypeInitializationException, and every later use of the class
        /// throws again for the rest of the process.
        /// </summary>
        static EngineService()
        {
            var programDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            const string baseProgramDataPath = @"CalmeNix\PortToPort\primer.bin";
            var engineFilePath = Path.Combine(programDataPath, baseProgramDataPath);
            // The using block disposes the stream as soon as the Engine constructor returns.
            using (var str = new FileStream(engineFilePath, FileMode.Open, FileAccess.Read))
                Engine = new Engine(str);
            // Starts from the engine's default options and switches ECA and ship reporting area
            // scanning on for calculations that follow.
            VoyageOptions = Engine.GetDefaultVoyageOptions();
            VoyageOptions.EnableEcaScanning = true;
            VoyageOptions.EnableShipReportingAreaScanning = true;
        }

        #endregion

        #region Internal Static Methods

        /// <summary>
        /// This getter and the ones below return the engine's collections directly, with no
        /// filtering or copying here.
        /// </summary>
        internal static IEnumerable<Port> GetPorts()
        {
            return Engine.Ports;
        }

        internal static IEnumerable<NonDistanceTablePort> GetNonDistanceTablePorts()
        {
            return Engine.NonDistanceTablePorts;
        }

        internal static IEnumerable<Zone> GetEcaZones()
        {
            return Engine.EcaZones;
        }

        internal static IEnumerable<Zone> GetLoadLinesZones()
        {
            return Engine.LoadLineZones;
        }

        internal static IEnumerable<Zone> GetPiracyZones()
        {
            return Engine.PiracyZones;
        }

        internal static IEnumerable<Zone> GetMarpolZones()
        {
            return Engine.MarpolZones;
        }

        internal static IEnumerable<BoundaryLineCollection> GetShipReportingAreaLineCollections()
        {
            return Engine.ShipReportingAreaLines;
        }

        static RoutingControls GetBralalorDefaultRoutingControls()
        {
            return Helper.GetBralalorDefaultRoutingControls(Engine);
        }

        internal static RoutingPoints GetDefaultRoutingPoints()
        {
            // Bralalor builds start from the Bralalor default controls, other builds from the
            // engine's defaults. Either way the points are then filtered and ordered below.
            var engineRoutingControls = ProjectConfiguration.IsBralalor ? GetBralalorDefaultRoutingControls() : Engine.GetDefaultRoutingControls();
            var rps = BuildPortToPortRoutingPoints(engineRoutingControls);
            return OrderRoutingPointsFollowing2017Order(rps);
        }

        /// <summary>
        /// Builds a new list holding only the points whose names match an entry in the fixed list,
        /// placed in that list's order. Points not named in the list are dropped, and an empty
        /// input gives an empty result.
        /// </summary>
        static RoutingPoints OrderRoutingPointsFollowing2017Order(RoutingPoints rps)
        {
            var wsRPOrder = new List<string>
            {
                "Bahama Channel",
                "Bonifacio Strait",
                "Dover Strait",
                "Hainan Island",
                "Messina Strait",
                "Singapore West(The Brothers)",
                "Singapore East(Horsborough)",
                "Sunda Strait",
                "North Cape",
                "North Cape - Inshore",
                "Norway - Inshore - Rost",
                "Norway - Inshore - Fugloy Bank",
                "Norway - Inshore - Ingoya",
                "Korsor (Great Belt)",
                "The Sound (Helsingor)",
                "Cape Cod Canal - North",
                "Cape Cod Canal - South",
                "Chesapeake and Delaware Canal - East",
                "Chesapeake and Delaware Canal - West",
                "Corinth Canal",
                "Kiel Canal",
                "Panama Canal",
                "Suez Canal",
                "Lombok Strait",
                "Magellan Strait",
                "Cape Horn",
                "Cape of Good Hope",
                "Chelyuskina",
                "Thursday Island",
                "West of Taiwan",
                "Little Belt",
                "Skaw",
                "West of Gotland",
                "West of Laeso Island",
                "Maas Junction",
                "Steenbank",
                "Terschellinger Bank",
                "Cape Wrath",
                "Fair Isle",
                "Haskier Island (DW Route West Of The Hebridies)",
                "Pentland Firth",
                "Fastnet",
                "Inishtrahull",
                "Tuskar Rock",
                "West Of Ireland",
                "Bishop Rock - South",
                "Bishop Rock - West",
                "Longships",
                "Ushant",
                "Cape Calcanhar",
                "Finisterre",
                "The Bulge Of Africa",
                "Florida Strait",
                "Mona Passage",
                "Providence Channels",
                "Sombrero Passage",
                "Trinidad and Tobago",
                "Virgin Island Passage",
                "Windward Passage",
                "Yucatan Channel",
                "Bosporus",
                "Cape Feto (Routing South Of Sicilia)",
                "Dardanelles",
                "Gibraltar",
                "Isla De Toro (Routing South Of Sardinia)",
                "ASL - Molu Passage",
                "ASL - Romang Passage",
                "ASL - Selat Ombai",
                "ASL - Pasir Layaran",
                "ASL - Selat Gelasha",
                "ASL - Buru Passage",
                "ASL - Dorong",
                "Quoins",
                "Red Sea Southern",
                "Singapore - Sinki Fairway",
                "SW Australia - South of Albany",
                "SW Australia Outer",
                "Balabac Strait",
                "Jomard Passage",
                "Selat Durian",
                "Selat Riau",
                "Selat Sagewin",
                "Vokeo Island (Routing North Of PNG)",
                "Balintang Channel",
                "Akashi Kaikyo Bridge",
                "Bungo = S.W. Entrance Japanese Inland Sea",
                "Kanmon Kaikyo (W. Entrance To Inland Sea)",
                "Misaki - E.Entrance To JIS TSS",
                "Osumi - South Of Kyushu",
                "Tugaru = North And South Japan",
                "Great Barrirer Reef Outer Route",
                "South Cape",
                "Belle Island Strait",
                "Botwood > Seasonal",
                "Cape Race > Seasonal",
                "North of Shetland Islands",
                "St John's > Seasonal",
                "Martin Garcia Channel",
                "Mitre Channel",
                "Amchitka Pass",
                "Amukta Pass",
                "Attu Island",
                "Ostrov Mednyy",
                "Unimak Pass",
                "Bangka Passage",
                "East River - New York"
            };

            var result = new RoutingPoints();
            foreach (var name in wsRPOrder)
            {
                // Names are compared ignoring case, and only the first point with a matching name
                // is taken; for example a point named "suez canal" matches the "Suez Canal" entry
                // and is placed after any matched "Panama Canal" point.
                var rp = rps.FirstOrDefault(x => String.Compare(x.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0);
                if (rp != null)
                    result.Add(rp);
            }
            return result;
        }

        /// <summary>
        /// Maps each engine routing point to a model RoutingPoint, keeping the engine's own IsOpen
        /// and adding the user's default open state as the last argument.
        /// </summary>
        static RoutingPoints BuildPortToPortRoutingPoints(RoutingControls routingControls)
        {
            var routingPoints = new RoutingPoints();
            routingPoints.AddRange(routingControls.RoutingPoints.Select(rp => new Model.RoutingPoint(rp.Id, rp.ShortCode, rp.Name, rp.IsOpen, rp.Information,
                rp.Category, rp.Group, rp.GeoCat, rp.IndicativePointPosition, GetIsOpenUserDefaultValue(rp))));
            return routingPoints;
        }

        /// <summary>
        /// Looks up the saved user defaults by exact, case-sensitive name, and the first match
        /// wins. When no entry matches, the engine point's IsOpen is returned instead.
        /// </summary>
        static Boolean GetIsOpenUserDefaultValue(RoutingPoint rp)
        {
            var p = AppDefaultsService.AppDefaults.RoutingPointDefaults.XmlDefaultRoutingPoints.FirstOrDefault(x => x.Name == rp.Name);
            return p != null ? p.Open : rp.IsOpen;
        }

        internal static string GetDataVersion()
        {
            return Engine.DataVersion;
        }

        internal static DateTime GetDataDate()
        {
            return Engine.DataDate;
        }

        /// <summary>
        /// Matches either the port's own id or any of its alias ids. SingleOrDefault returns null
        /// when nothing matches and throws when more than one port matches.
        /// </summary>
        static Port GetPortById(int portId)
        {
            return Engine.Ports.SingleOrDefault(p => p.Id == portId || p.Aliases.Select(a => a.Id).Contains(portId));
        }

        /// <summary>
        /// Returns true only when both ports are distance-table ports, both ids resolve to engine
        /// ports, and the engine reports no unreviewed voyage legs for that pair.
        /// </summary>
        internal static Boolean CanCalculateDistance(Model.Port fromPort, Model.Port toPort)
        {
            if (!fromPort.IsDtPort)
                return false;

            if (!toPort.IsDtPort)
                return false;

            var from = GetPortById(fromPort.PortId);

            var to = GetPortById(toPort.PortId);

            if (from == null || to == null)
                return false;

            return !Engine.HasUnreviewedVoyageLegs(new List<Port> { from, to });
        }

        /// <summary>
        /// Passes straight through to the engine; modifiedWaypoints receives whatever the engine
        /// writes back.
        /// </summary>
        internal static IReadOnlyList<EcaZoneDistance> ScanUserRouteForEca(IEnumerable<UserWaypoint> userWaypoints, out IReadOnlyList<Waypoint> modifiedWaypoints)
        {
            return Engine.ScanUserRouteForEca(userWaypoints, out modifiedWaypoints);
        }

        /// <summary>
        /// Applies the leg's routing choices on top of default controls and returns the engine's
        /// voyage for the leg's two ports.
        /// </summary>
        internal static Voyage CalculateEngineVoyage (EngineVoyageLeg leg)
        {
            var routingControls = ProjectConfiguration.IsBralalor ? GetBralalorDefaultRoutingControls() : Engine.GetDefaultRoutingControls();
            // Outside Bralalor, the anti-piracy and environmental routing flags follow the
            // current voyage's settings.
            if (!ProjectConfiguration.IsBralalor)
            {
                routingControls.UseAntiPiracyRouting = VoyageService.Voyage.UseAntipiracyRouting;
                routingControls.UseEnvNavRegRouting = VoyageService.Voyage.UseEnvNavRefRouting;
            }

            // Bralalor always forces both routing flags on. It also rewrites the shared
            // VoyageOptions, so ship reporting area scanning stays off for later calls until
            // something sets it again.
            if (ProjectConfiguration.IsBralalor)
            {
                routingControls.UseAntiPiracyRouting = true;
                routingControls.UseEnvNavRegRouting = true;
                VoyageOptions.EnableEcaScanning = true;
                VoyageOptions.EnableShipReportingAreaScanning = false;
            }

            foreach (var rp in leg.RoutingPoints)
            {
                // Only points with a real id are pushed into the engine controls; ids 0 and 187
                // keep whatever the defaults say.
                if (rp.Id != 0 && rp.Id != 187) // Placeholder for user specifiable RPs
                {
                    // Single throws if the leg holds an id that the controls do not contain, or
                    // contain more than once.
                    var rc = routingControls.RoutingPoints.Single(x => x.Id == rp.Id);
                    if (rp.Open)
                        rc.Open();
                    else
                        rc.Close();
                }
            }

            // GetPortById returns null for an unknown id, and that null is handed to the engine
            // unchanged.
            var fromPort = GetPortById(leg.FromPort.PortId);
            var toPort = GetPortById(leg.ToPort.PortId);

            return Engine.GetVoyage(fromPort, toPort, routingControls, VoyageOptions);
        }

        /// <summary>
        /// Fills the two lists with codes for points whose open state differs from the Bralalor
        /// defaults, whatever the project configuration. The short code is used when present,
        /// otherwise the code. Items are appended, so the caller supplies and clears the lists.
        /// </summary>
        internal static void CalculateDifferingRpsFromEngineDefault(RoutingPoints routingPoints, List<string> openedRps, List<string> closedRps)
        {
            var eRoutingControls = GetBralalorDefaultRoutingControls();
            foreach (var rp in routingPoints)
            {
                if (rp.Id != 0 && rp.Id != 187) // Placeholder for user specifiable RPs
                {
                    // As in CalculateEngineVoyage, Single throws when an id is missing from the
                    // default controls or appears in them more than once.
                    var rc = eRoutingControls.RoutingPoints.Single(x => x.Id == rp.Id);
                    var name = !string.IsNullOrEmpty(rc.ShortCode) ? rc.ShortCode : rc.Code;
                    // Example: a point that is open by default and closed by the user adds its
                    // code to closedRps, while a point that matches its default adds nothing to
                    // either list.
                    if (rc.IsOpen != rp.Open)
                    {
                        if (rp.Open)
                            openedRps.Add(name);
                        else
                            closedRps.Add(name);                        
                    }
                }
            }
        }
        #endregion
    }
}
