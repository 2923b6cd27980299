/*
 * Gives helpers around a routing Engine: building an engine from a primer file, preparing routing
 * controls, running voyage and distance queries, and spotting canal transit waypoints. GetDistance
 * and GetVoyage ask the engine for a voyage, then pass the first leg's waypoints and the voyage's
 * total distance to ReCalculateDistanceIncludingCanalDistance. That method counts Panama and Suez
 * transit waypoints through the two Is...TransitWaypoint checks and returns CanalAwareDistance's
 * DistanceExcludingCanalDistance value. CreateBralalorEngineFromPrimerBin sets anti-piracy link
 * tags and port-opening behaviour on a new engine. GetBralalorDefaultRoutingControlsForDataPrep
 * opens or closes every point in the static DefaultRoutingPoints table on the engine's default
 * controls.
 */
using DALRIVIO.Navvie;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Waypoint = DALRIVIO.Navvie.Waypoint;

namespace DALRIVIO.Bralalor.Calculation
{
    public class Helper
    {
        /// <summary>
        /// A waypoint counts as a canal transit when its code equals one of the exact codes or its
        /// text contains the matching phrase. Both tests are case-sensitive. The same codes also
        /// appear in DefaultRoutingPoints as the codes of two entries.
        /// </summary>
        public const string PanamaCanalDetectionWaypointName = "SP0040";
        public const string PanamaCanalDetectionWaypointAlternativeNameContains = "Panama Canal Transit";
        public const string SuezCanalDetectionWaypointName = "SP0030";
        public const string SuezCanalDetectionWaypointAlternativeNameContains = "Suez Canal Transit";

        /// <summary>
        /// Assigned to each engine built through CreateBralalorEngineFromPrimerBin, so those
        /// engines close links carrying these tags for anti-piracy routing.
        /// </summary>
        public static readonly List<string> LinkTagsToCloseForBralaLorAntiPiracyRouting = new List<string>
        {
            "WS_AP_EXC"
        };

        #region Routing Points

        /// <summary>
        /// Only Id and IsOpen of these entries are read, by
        /// GetBralalorDefaultRoutingControlsForDataPrep. Every Id must match exactly one routing
        /// point in the engine's default controls, or the Single lookup throws
        /// InvalidOperationException. Entries that share a display name, such as Capraia, still
        /// have distinct Ids and are applied separately.
        /// </summary>
        private static List<DefaultRoutingPoint> DefaultRoutingPoints = new List<DefaultRoutingPoint>
        {
            new DefaultRoutingPoint(2, "Great Bardsey Island", "BARDSEY(GREAT)", false, "BARDSEY(GREAT)"),
            new DefaultRoutingPoint(3, "Skomer Island", "SKOMER", false, "SKOMER"),
            new DefaultRoutingPoint(4, "Longship", "LONGSHIP", false, "LONGSHIP"),
            new DefaultRoutingPoint(5, "Landsort", "LANDSORT", false, "LANDSORT"),
            new DefaultRoutingPoint(6, "Tjarno Island", "TJORNOE", false, "TJORNOE"),
            new DefaultRoutingPoint(7, "Navesink River", "NAVESINK RIVER", false, "NAVESINK RIVER"),
            new DefaultRoutingPoint(8, "Point Pedro", "SP0040", true, "POINT PEDRO"),
            new DefaultRoutingPoint(9, "Cape Comorin", "SP0030", true, "CAPE COMORIN"),
            new DefaultRoutingPoint(10, "Lai Chau (Vinh)", "", false, "LAI CHAU (VINH)"),
            new DefaultRoutingPoint(11, "Hwang River", "", false, "HWANG RIVER"),
            new DefaultRoutingPoint(12, "Beirut Point", "", true, "BEIRUT POINT"),
            new DefaultRoutingPoint(13, "Sallum", "SALLUM", true, "SALLUM"),
            new DefaultRoutingPoint(14, "Intl. Date Line", "DATELINE", false, "DATELINE"),
            new DefaultRoutingPoint(15, "Diego Garcia", "", true, "DIEGO GARCIA"),
            new DefaultRoutingPoint(17, "Abas", "", true, "ABAS"),
            new DefaultRoutingPoint(18, "Ascension Island", "ASCENSION", true, "ASCENSION"),
            new DefaultRoutingPoint(19, "Kiritimati", "CHRISTMAS", true, "CHRISTMAS"),
            new DefaultRoutingPoint(20, "Cape St John", "CAPE ST JOHN", false, "CAPE ST JOHN"),
            new DefaultRoutingPoint(21, "Abidjan", "", true, "ABIDJAN"),
            new DefaultRoutingPoint(22, "El Balyana", "", false, "EL BALYANA"),
            new DefaultRoutingPoint(25, "Dundas Strait", "DUNDAS KEYS", true, "DUNDAS KEYS"),
            new DefaultRoutingPoint(26, "Magellan Strait", "MAGELLAN STRAIT", false, "MAGELLAN STRAIT"),
            new DefaultRoutingPoint(30, "Cape Has", "CAPE HAS", false, "CAPE HAS"),
            new DefaultRoutingPoint(31, "Joal", "JOAL", true, "JOAL"),
            new DefaultRoutingPoint(34, "Sunderbans", "SUNDERBANS", false, "SUNDERBANS"),
            new DefaultRoutingPoint(41, "Inhambane", "INHAMBANE", true, "INHAMBANE"),
            new DefaultRoutingPoint(44, "Port Sudan", "PORT SUDAN", true, "PORT SUDAN"),
            new DefaultRoutingPoint(45, "Cape Agulhas", "CAPE AGULHAS", true, "CAPE AGULHAS"),
            new DefaultRoutingPoint(48, "Durban", "Durban", true, "DURBAN"),
            new DefaultRoutingPoint(51, "Eleuthera", "ELEUTHERA ISLAND", true, "ELEUTHERA ISLAND"),
            new DefaultRoutingPoint(60, "Delagoa", "DELAGOA", true, "DELAGOA"),
            new DefaultRoutingPoint(70, "Salem", "SALEM", false, "SALEM"),
            new DefaultRoutingPoint(71, "Cassis Rock", "CASSIS ROCK", false, "CASSIS ROCK"),
            new DefaultRoutingPoint(72, "Corregidor Island", "CORREGIDOR ISLAND", false, "CORREGIDOR ISLAND"),
            new DefaultRoutingPoint(73, "Gerboise Bleue", "", true, "GERBOISE BLEUE"),
            new DefaultRoutingPoint(74, "Nho Trach", "NHO TRACH", true, "NHO TRACH"),
            new DefaultRoutingPoint(80, "Guam (Sumay)", "GUAM", true, "GUAM (SUMAY)"),
            new DefaultRoutingPoint(81, "Kii Channel", "KII CHANNEL", true, "KII CHANNEL"),
            new DefaultRoutingPoint(82, "Minicoy Island", "MINICOY", true, "MINICOY ISLAND"),
            new DefaultRoutingPoint(83, "Nauru", "NAURU", true, "NAURU"),
            new DefaultRoutingPoint(84, "Kii Suido", "KII SUIDO", true, "KII SUIDO"),
            new DefaultRoutingPoint(85, "Holy Loch", "HOLY LOCH", true, "HOLY LOCH"),
            new DefaultRoutingPoint(90, "Cape Bonavista", "CAPE BONAVISTA", true, "CAPE BONAVISTA"),
            new DefaultRoutingPoint(96, "Venado Spit", "VENADO SPIT", true, "VENADO SPIT"),
            new DefaultRoutingPoint(100, "Goreish Island", "GORREE ISLAND", true, "GORREE ISLAND"),
            new DefaultRoutingPoint(101, "Point Blanco", "POINT BLANCO", true, "POINT BLANCO"),
            new DefaultRoutingPoint(102, "Salalah", "SALALAH", true, "SALALAH"),
            new DefaultRoutingPoint(112, "Mutsu Wan", "MUTSU WAN", true, "MUTSU WAN"),
            new DefaultRoutingPoint(113, "Savage Island", "SAVAGE ISLAND", true, "SAVAGE ISLAND"),
            new DefaultRoutingPoint(115, "Latakia", "LATAKIA", false, "LATAKIA"),
            new DefaultRoutingPoint(116, "St. Lawrence", "ST. LAWRENCE", false, "ST. LAWRENCE"),
            new DefaultRoutingPoint(117, "Vauban Channel", "VAUBAN CHANNEL", true, "VAUBAN CHANNEL"),
            new DefaultRoutingPoint(118, "Houlgate", "HOULGATE", false, "HOULGATE"),
            new DefaultRoutingPoint(119, "Hawk Point", "HAWK POINT", true, "HAWK POINT"),
            new DefaultRoutingPoint(120, "Belle Ile Trin", "BELLE ILE TRIN", false, "BELLE ILE TRIN"),
            new DefaultRoutingPoint(121, "Alatau Rock", "ALATAU ROCK", true, "ALATAU ROCK"),
            new DefaultRoutingPoint(122, "Okishiri To", "OKISHIRI TO", true, "OKISHIRI TO"),
            new DefaultRoutingPoint(123, "Lista Light", "LISTA LIGHT", true, "LISTA LIGHT"),
            new DefaultRoutingPoint(124, "Cabo Quirin", "CABO QUIRIN", true, "CABO QUIRIN"),
            new DefaultRoutingPoint(127, "Polaris", "POLARIS", true, "POLARIS"),
            new DefaultRoutingPoint(128, "Kanmon Kachosetto", "KANMON KACHOSETTO LIGHT", true, "KANMON KACHOSETTO LIGHT"),
            new DefaultRoutingPoint(130, "Chengshan", "CHENGSHAN", true, "CHENGSHAN"),
            new DefaultRoutingPoint(131, "Othonoida", "OTHONOIDA", true, "OTHONOIDA"),
            new DefaultRoutingPoint(134, "Thames Head", "ST. OSYTH LIGHT", true, "ST. OYSTH LIGHT"),
            new DefaultRoutingPoint(135, "Martin Point", "MARTIN POINT", true, "MARTIN POINT"),
            new DefaultRoutingPoint(136, "Troudden", "TROUDDEN", true, "TROUDDEN"),
            new DefaultRoutingPoint(137, "Beirut Angle", "BEIRUT ANGLE", true, "BEIRUT ANGLE"),
            new DefaultRoutingPoint(140, "Songkla", "SONGKLA", true, "SONGKLA"),
            new DefaultRoutingPoint(141, "Anholt", "ANHOLT", true, "ANHOLT"),
            new DefaultRoutingPoint(143, "Pointe du Raz", "POINTE DU RAZ", true, "POINTE DU RAZ"),
            new DefaultRoutingPoint(144, "Kap Kullen", "KAP KULLEN", true, "KAP KULLEN"),
            new DefaultRoutingPoint(145, "Hatsushima", "HATSUSHIMA", true, "HATSUSHIMA"),
            new DefaultRoutingPoint(146, "Capraia", "CAPRAIA", true, "CAPRAIA"),
            new DefaultRoutingPoint(151, "Inimica", "INIMICA", true, "INIMICA"),
            new DefaultRoutingPoint(152, "Kapp Mangaberget", "KAPP MANGABERGET", true, "KAPP MANGABERGET"),
            new DefaultRoutingPoint(153, "Hunkjeret", "HUNKJERET", true, "HUNKJERET"),
            new DefaultRoutingPoint(154, "Koliyura", "KOLIYURA", true, "KOLIYURA"),
            new DefaultRoutingPoint(155, "Bylot Island", "BYLOT ISLAND", true, "BYLOT ISLAND"),
            new DefaultRoutingPoint(156, "Farallon Island", "FARALLON ISLAND", false, "FARALLON ISLAND"),
            new DefaultRoutingPoint(157, "Cerro Field", "CERRO FIELD", false, "CERRO FIELD"),
            new DefaultRoutingPoint(158, "Klocheva Pt", "KLOCHEVA POINT", false, "KLOCHEVA POINT"),
            new DefaultRoutingPoint(159, "Wudamen", "WUDAMEN", false, "WUDAMEN"),
            new DefaultRoutingPoint(160, "Platform Enchova", "PLATFORM ENCHOVA", false, "PLATFORM ENCHOVA"),
            new DefaultRoutingPoint(161, "Produccion 1", "PRODUCCION 1", false, "PRODUCCION 1"),
            new DefaultRoutingPoint(162, "Cape Chaglinkoff", "CAPE CHAGLINKOFF", false, "CAPE CHAGLINKOFF"),
            new DefaultRoutingPoint(191, "Puerto Lapice", "PUERTO LAPICE", false, "PUERTO LAPICE"),
            new DefaultRoutingPoint(192, "Altares", "ALTARES", true, "ALTARES"),
            new DefaultRoutingPoint(193, "Sanlucar de Barrameda", "", true, "SANLUCAR DE BARRAMEDA"),
            new DefaultRoutingPoint(194, "Perseus Field", "", true, "PERSEUS FIELD"),
            new DefaultRoutingPoint(195, "Prirazlomnaye", "", false, "PRIRAZLOMNAYE"),
            new DefaultRoutingPoint(196, "Rig No1 Kanowit", "", false, "RIG NO.1 - KANOWIT"),
            new DefaultRoutingPoint(197, "Lulung Waki", "", false, "LULUNG WAKI (123F)"),
            new DefaultRoutingPoint(198, "Mt. Zlatar", "", true, "MONT ZLATAR"),
            new DefaultRoutingPoint(199, "Fulaga Lagoon", "", true, "FULAGA LAGOON"),
            new DefaultRoutingPoint(200, "Linkaoki Zato Lt", "", true, "LINKAOKI ZATO LIGHT"),
            new DefaultRoutingPoint(201, "Fox Island", "", true, "FOX ISLAND"),
            new DefaultRoutingPoint(202, "Ye Siding", "", true, "YE SIDING"),
            new DefaultRoutingPoint(203, "Manta Bay", "", true, "MANTA BAY"),
            new DefaultRoutingPoint(204, "Mehtar Lam", "", true, "MEHTAR LAM"),
            new DefaultRoutingPoint(205, "Bah Birahi", "", true, "BAH BIRAHI"),
            new DefaultRoutingPoint(206, "Capraia", "", true, "CAPRAIA"),
            new DefaultRoutingPoint(207, "Pointe du Raz", "", true, "POINTE DU RAZ"),
            new DefaultRoutingPoint(208, "Formentera", "", true, "FORMENTERA"),
            new DefaultRoutingPoint(209, "Polaris", "", true, "POLARIS"),
            new DefaultRoutingPoint(210, "Okishiri To", "", true, "OKISHIRI TO"),
            new DefaultRoutingPoint(211, "Lista Light", "", true, "LISTA LIGHT"),
            new DefaultRoutingPoint(212, "Cabo Quirin", "", true, "CABO QUIRIN"),
            new DefaultRoutingPoint(213, "Thames Head", "", true, "ST. OSYTH LIGHT"),
            new DefaultRoutingPoint(214, "Troudden", "", true, "TROUDDEN"),
            new DefaultRoutingPoint(215, "Beirut Angle", "", true, "BEIRUT ANGLE"),
            new DefaultRoutingPoint(216, "Songkla", "", true, "SONGKLA"),
            new DefaultRoutingPoint(1188, "Bar Island", "", true, "BAR ISLAND"),
        };

        #endregion Routing Points

        public static bool IsPanamaCanalTransitWaypoint(string wpCodeOrName)
        {
            // Null gives false instead of throwing. The equality test is exact. Contains is an
            // ordinal, case-sensitive substring test, so "Panama Canal Transit (N)" matches but
            // "panama canal transit" does not.
            return wpCodeOrName != null && (wpCodeOrName == PanamaCanalDetectionWaypointName || wpCodeOrName.Contains(PanamaCanalDetectionWaypointAlternativeNameContains));
        }

        public static bool IsSuezCanalTransitWaypoint(string wpCodeOrName)
        {
            // Works the same way as the Panama check, using the Suez code and phrase.
            return wpCodeOrName != null && (wpCodeOrName == SuezCanalDetectionWaypointName || wpCodeOrName.Contains(SuezCanalDetectionWaypointAlternativeNameContains));
        }

        /// <summary>
        /// Returns only the adjusted distance, without the voyage itself.
        /// </summary>
        public static double GetDistance(Engine engine, string startPort, string endPort, RoutingControls routingControls)
        {
            // No voyage options are passed. Only Legs[0] is read below, so the voyage must have at
            // least one leg.
            var voyage = engine.GetVoyage(startPort, endPort, routingControls, null);
            // Canal waypoints are counted from the first leg only, while the distance passed in is
            // the voyage's TotalDistance.
            return ReCalculateDistanceIncludingCanalDistance(voyage.Legs[0].Waypoints, voyage.TotalDistance);
        }

        /// <summary>
        /// voyageOptions defaults to null, which makes this call match GetDistance when the options
        /// are left out.
        /// </summary>
        public static Voyage GetVoyage(Engine engine, string startPort, string endPort, RoutingControls routingControls, VoyageOptions voyageOptions = null)
        {
            var voyage = engine.GetVoyage(startPort, endPort, routingControls, voyageOptions);

            // TotalDistance is set on the new Voyage built from the engine's result. The value is
            // the one GetDistance would return for the same inputs.
            return new Voyage(voyage)
            {
                TotalDistance = ReCalculateDistanceIncludingCanalDistance(voyage.Legs[0].Waypoints, voyage.TotalDistance)
            };
        }

        /// <summary>
        /// Forwards to the engine unchanged. The data-prep variant starts from this result and then
        /// adjusts it.
        /// </summary>
        public static RoutingControls GetBralalorDefaultRoutingControls(Engine engine)
        {
            return engine.GetDefaultRoutingControls();
        }

        /// <summary>
        /// Routing points not listed in DefaultRoutingPoints keep whatever state the engine's
        /// defaults give them.
        /// </summary>
        public static RoutingControls GetBralalorDefaultRoutingControlsForDataPrep(Engine engine)
        {
            var routingControls = GetBralalorDefaultRoutingControls(engine);

            // Entries are applied in list order, and each one sets its point explicitly. The
            // result does not depend on the point's prior state.
            foreach (var defaultRoutingPoint in DefaultRoutingPoints)
            {
                if (defaultRoutingPoint.IsOpen)
                {
                    // Single throws if no routing point, or more than one, has this Id. The
                    // continue skips the Close call below, so an open entry is never closed again.
                    routingControls.RoutingPoints.Single(x => x.Id == defaultRoutingPoint.Id).Open();
                    continue;
                }

                routingControls.RoutingPoints.Single(x => x.Id == defaultRoutingPoint.Id).Close();
            }

            return routingControls;
        }

        public static Engine CreateBralalorEngineFromPrimerBin(string primerFileName)
        {
            // FileMode.Open with read access throws FileNotFoundException if the primer file does
            // not exist. The stream is handed to the Engine constructor and is not disposed here.
            return CreateBralalorEngine(new Engine(new FileStream(primerFileName, FileMode.Open, FileAccess.Read)));
        }

        /// <summary>
        /// Changes the given engine in place and returns that same instance, so the caller receives
        /// the configured engine.
        /// </summary>
        private static Engine CreateBralalorEngine(Engine engine)
        {
            engine.LinkTagsToCloseForAntiPiracyRouting = LinkTagsToCloseForBralaLorAntiPiracyRouting;
            // This setting and the anti-piracy tags are applied only to engines made through
            // CreateBralalorEngineFromPrimerBin.
            engine.TryOpeningAnyRoutingPointsThatHaveBeenDefinedAsPorts_Enabled = false;
            return engine;
        }

        /// <summary>
        /// Each waypoint adds at most one to each counter, because its code and name are combined
        /// with a short-circuit OR. For example, waypoints (code "SP0040", name "Panama Canal
        /// Transit"), (code "A", name "B") and (code "SP0030", name "C") give Panama 1 and Suez 1.
        /// The input distance and the returned value are both in the Nautical unit.
        /// </summary>
        public static double ReCalculateDistanceIncludingCanalDistance(IReadOnlyList<Waypoint> waypointsIncludingCanals, double totalDistanceIncludingCanals)
        {
            // The counters start at zero, so an empty waypoint list passes zero counts for both
            // canals.
            var panamaCanalCount = 0;
            var suezCanalCount = 0;
            foreach (var waypoint in waypointsIncludingCanals)
            {
                // A null code or name is handled by the transit checks, which return false for
                // null.
                if (
                    IsPanamaCanalTransitWaypoint(waypoint.Code) ||
                    IsPanamaCanalTransitWaypoint(waypoint.Name)
                    )
                {
                    panamaCanalCount++;
                }

                // This is a separate if, not an else, so one waypoint could add to both counters
                // if its code or name meets both tests.
                if (
                    IsSuezCanalTransitWaypoint(waypoint.Code) ||
                    IsSuezCanalTransitWaypoint(waypoint.Name)
                    )
                {
                    suezCanalCount++;
                }
            }
            // The raw total is wrapped as a Distance in the Nautical unit so CanalAwareDistance
            // can combine it with the two canal counts.
            var canalAwareDistance = CanalAwareDistance.FromDistanceIncludingCanalDistance(panamaCanalCount, suezCanalCount, new Zalvedor.Core.Geo.Distance(totalDistanceIncludingCanals, Zalvedor.Core.Geo.Distance.Units.Nautical));
            // Reading the value back in the same Nautical unit keeps the returned double in the
            // same unit as the input total.
            return canalAwareDistance.DistanceExcludingCanalDistance.Value(Zalvedor.Core.Geo.Distance.Units.Nautical);
        }

    }
}
