/*
 * Writes a route as an RTZ 1.0 XML document and saves it to a path. Waypoints are numbered from 1
 * in route order. The same counter numbers the optional schedule elements and bounds the list of
 * ids in the vendor extension path. Every element is created under one namespace, so any element
 * added must also use ns.
 */
using Zalvedor.Core.Geo;
using PortToPort.Model.Rtz;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace PortToPort.Services
{
    class RtzExporter
    {
        public const string RtzFileExtension = ".rtz";

        /// <summary>
        /// Per-waypoint schedule data, matched to waypoints by position in the list; WayPointId is
        /// not read by CreateFile.
        /// </summary>
        public class WayPointInfo
        {
            public string WayPointId;
            public DateTime? Eta;
            public Speed Speed;
        }

        public void CreateFile(Route route, string filePath, List<WayPointInfo> wayPointsInfo)
        {
            var doc = new XDocument();
            XNamespace ns = "http://www.cirm.org/RTZ/1/0";
            var routeNode = new XElement(ns + "route");
            routeNode.Add(
                new XAttribute("version", "1.0"),
                new XElement(ns + "routeInfo", new XAttribute("routeName", "Exported route")));

            var waypointsNode = new XElement(ns + "waypoints");
            // Starts at 1 and ends one past the last waypoint id after the loop.
            int wpId = 1;
            foreach (var wp in route.WayPoints)
            {
                var waypoint = new XElement(ns + "waypoint",
                    new XAttribute("id", wpId),
                    new XAttribute("name", wp.Name));
                waypoint.Add(new XElement(ns + "position",
                    new XAttribute("lat", wp.Position.LatGeodetic.Degrees),
                    new XAttribute("lon", wp.Position.Lon.Degrees)));
                var leg = new XElement(ns + "leg",
                    new XAttribute("geometryType", ParseLegType(wp.LegType)));
                // Cross-track distances are written only when set, converted to nautical miles.
                if (wp.PortXte != Distance.Invalid)
                    leg.Add(new XAttribute("portsideXTD", wp.PortXte.Value(Distance.Units.Nautical)));
                if (wp.StbXte != Distance.Invalid)
                    leg.Add(new XAttribute("starboardXTD", wp.StbXte.Value(Distance.Units.Nautical)));
                waypoint.Add(leg);
                waypointsNode.Add(waypoint);
                wpId++;
            }
            routeNode.Add(waypointsNode);

            if (wayPointsInfo != null && wayPointsInfo.Any())
            {
                var schedulesNode = new XElement(ns + "schedules");
                var scheduleNode = new XElement(ns + "schedule",
                    new XAttribute("id", 0),
                    new XAttribute("name", "Base Calculation"));
                var calculatedNode = new XElement(ns + "calculated");
                // This counter is also the bound of the wp_ids loop below, so when schedule info
                // is given the path lists one id per info item.
                wpId = 1;
                foreach (var wpInfo in wayPointsInfo)
                {
                    var scheduleElementNode = new XElement(ns + "scheduleElement",
                        new XAttribute("waypointId", wpId));
                    if(wpInfo.Eta.HasValue)
                        scheduleElementNode.Add(new XAttribute("eta", string.Concat(wpInfo.Eta.Value.ToString("s", CultureInfo.InvariantCulture), "Z")));
                    // Zero or negative speed is omitted; a positive speed is written in knots.
                    if (wpInfo.Speed.MetresPerSec > 0)
                        scheduleElementNode.Add(new XAttribute("speed", wpInfo.Speed.Value(Speed.Units.Knots)));
                    calculatedNode.Add(scheduleElementNode);
                    wpId++;
                }
                scheduleNode.Add(calculatedNode);
                schedulesNode.Add(scheduleNode);
                routeNode.Add(schedulesNode);
            }

            var extensionsNode = new XElement(ns + "extensions");
            var extensionNode = new XElement(ns + "extension",
                    new XAttribute("name", "ActivePath"),
                    new XAttribute("manufacturer", "Transas")
                );
            var wp_ids = new XElement(ns + "wp_ids");
            // Emits ids 1 through wpId - 1; for example, three waypoints and no schedule give wpId
            // 4 and ids 1, 2, 3.
            for (int i = 1; i < wpId; i++)
            {
                wp_ids.Add(new XElement(ns + "wp_id", new XAttribute("value", i)));
            }
            var pathNode = new XElement(ns + "path", wp_ids);

            extensionNode.Add(pathNode);
            extensionsNode.Add(extensionNode);

            routeNode.Add(extensionsNode);

            doc.Add(routeNode);
            // Save overwrites any existing file at filePath.
            doc.Save(filePath);
        }

        /// <summary>
        /// Maps leg types to RTZ geometryType names; any other value throws inside the waypoint
        /// loop, so no file is saved.
        /// </summary>
        private static string ParseLegType(RouteLeg.LegType legType)
        {
            switch (legType)
            {
                case RouteLeg.LegType.RhumbLine:
                    return "Loxodrome";
                case RouteLeg.LegType.GreatCircle:
                    return "Orthodrome";
            }
            throw new NotSupportedException($"Unsupported legtype value ({legType}) in route");
        }
    }
}
