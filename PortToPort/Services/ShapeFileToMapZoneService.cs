/*
 * Loads zone definitions from GeoJSON resources embedded in the assembly and turns them into
 * ZonePortToPort objects. Each public Load method names one resource and a zone type.
 * ReadGeoJSONFile parses the features, merges those that share a name into one zone, and adds
 * rhumb-line areas or line segments from their geometry. Two INL zones skip their file geometry
 * and use fixed polar areas instead.
 */
using Zalvedor.Core.Geo;
using Newtonsoft.Json.Linq;
using PortToPort.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PortToPort.Services
{
    internal class ShapeFileToMapZoneService
    {

        /// <summary>
        /// Immutable pair whose values are set only by the constructor.
        /// </summary>
        private class NameAndDescription
        {
            internal NameAndDescription(string name, string description)
            {
                Name = name;
                Description = description;
            }

            internal string Name { get; private set; }
            internal string Description { get; private set; }
        }

        /// <summary>
        /// Each loader reads its resource again on every call and returns a new list; nothing is
        /// cached.
        /// </summary>
        public static List<ZonePortToPort> LoadINLZones()
        {
            return ReadGeoJSONFile("PortToPort.INL.geojson", ZonePortToPortType.INL); 
        }

        public static List<ZonePortToPort> LoadJwcPiracyZones()
        {
            return ReadGeoJSONFile("PortToPort.JWC.geojson", ZonePortToPortType.JwcPiracy);
        }

        public static List<ZonePortToPort> LoadTSSZones()
        {
            return ReadGeoJSONFile("PortToPort.TrafficSeparationSchemes.geojson", ZonePortToPortType.TrafficSeparation);
        }

        public static List<ZonePortToPort> LoadArchipelagicSeaLanes()
        {
            return ReadGeoJSONFile("PortToPort.ArchipelagicSeaLanes.geojson", ZonePortToPortType.ArchipelagicSeaLane);
        }

        public static List<ZonePortToPort> LoadAreasToBeAvoided()
        {
            return ReadGeoJSONFile("PortToPort.AreasToBeAvoided.geojson", ZonePortToPortType.AreasToBeAvoided);
        }

        public static List<ZonePortToPort> LoadPSSAZones()
        {
            return ReadGeoJSONFile("PortToPort.ParticularlySensitiveSeaAreas.geojson", ZonePortToPortType.ParticularlySensitiveSeaAreas);
        }

        private static List<ZonePortToPort> ReadGeoJSONFile(string geoJsonName, ZonePortToPortType zoneType)
        {
            var retval = new List<ZonePortToPort>();
            var text = string.Empty;
            // GetManifestResourceStream returns null for an unknown resource name, so a name
            // mismatch makes the StreamReader constructor throw.
            using (Stream stream = typeof(ShapeFileToMapZoneService).GetTypeInfo().Assembly.GetManifestResourceStream(geoJsonName))
            using (StreamReader reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }
            var jData = JObject.Parse(text);
            // Each feature must carry a properties object; values are stored as their JSON text.
            var jFeatures = (JArray)jData["features"];
            foreach (var s in jFeatures)
            {
                var jProps = s["properties"];
                var properties = new Dictionary<string, string>();
                foreach (JProperty prop in jProps)
                {
                    properties.Add(prop.Name, prop.Value.ToString());
                }
                // The dictionary indexer in GetShapeName throws KeyNotFoundException if the
                // expected property is absent.
                var name = GetShapeName(properties, zoneType);

                // Features sharing a name are merged into one zone; because each name is added
                // only once, SingleOrDefault finds at most one match.
                var zone = retval.SingleOrDefault(z => z.ZoneType == zoneType && z.Name == name);
                if (zone == null)
                {
                    zone = new ZonePortToPort(zoneType, name);
                    retval.Add(zone);
                }

                // These two INL names get fixed polygons in place of their file geometry; if
                // several features carry the same name, the fixed areas are added once per
                // feature.
                if (zoneType == ZonePortToPortType.INL && name == "Area 1a")
                {
                    var areas = GetAreasForNorthernmostINLZone();
                    areas.ForEach(area => zone.AddArea(new GeoArea_Rhumb(area)));
                }
                else if (zoneType == ZonePortToPortType.INL && name == "Area 7")
                {
                    var areas = GetAreasForSouthermostINLZone();
                    areas.ForEach(inlArea => zone.AddArea(new GeoArea_Rhumb(inlArea)));
                }
                else
                {
                    // Polygon and MultiPolygon add closed areas, and LineString and
                    // MultiLineString add segments; any other geometry type throws and the whole
                    // load fails.
                    switch (s["geometry"]["type"].ToString())
                    {
                        case "Polygon":
                            AddPolygonToZone(s["geometry"]["coordinates"], zone);
                            break;
                        case "MultiPolygon":
                            foreach (var jPolygon in s["geometry"]["coordinates"])
                            {
                                AddPolygonToZone(jPolygon, zone);
                            };
                            break;
                        case "LineString":
                            AddLineToZone(s["geometry"]["coordinates"], zone);
                            break;
                        case "MultiLineString":
                            foreach (var jLine in s["geometry"]["coordinates"])
                            {
                                AddLineToZone(jLine, zone);
                            };
                            break;
                        default:
                            throw new NotSupportedException("The shape type " + s["geometry"]["type"].ToString() +
                                " is not supported by the shape file extraction process." +
                                " Feature " + s["geometry"]["type"].ToString() + " has this shape type.");
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// A GeoJSON polygon is an array of rings, and each ring, holes included, becomes a
        /// separate area, so holes are not subtracted. Any closing point repeated at the ring's end
        /// is kept as is.
        /// </summary>
        private static void AddPolygonToZone(JToken jPolygon, ZonePortToPort zone)
        {
            foreach (var jPoly in jPolygon)
            {
                var points = new GeoPoint[jPoly.Count()];
                for (int c = 0; c < jPoly.Count(); c++)
                {
                    var jCoord = (JArray)jPoly[c];
                    // GeoJSON stores [lon, lat], so index 1 is latitude.
                    points[c] = GeoPoint.FromGeodetic((double)jCoord[1], (double)jCoord[0]);
                }
                zone.AddArea(new GeoArea_Rhumb(points));
            }
        }

        /// <summary>
        /// Splits a line into consecutive rhumb segments: n points give n - 1 segments, so 4 points
        /// give 3, and fewer than 2 points add nothing.
        /// </summary>
        private static void AddLineToZone(JToken jLine, ZonePortToPort zone)
        {
            for (int c = 0; c < jLine.Count() - 1; c++)
            {
                var jCoordFrom = (JArray)jLine[c];
                var jCoordTo = (JArray)jLine[c + 1];
                var geoPointFrom = GeoPoint.FromGeodetic((double)jCoordFrom[1], (double)jCoordFrom[0]);
                var geoPointTo = GeoPoint.FromGeodetic((double)jCoordTo[1], (double)jCoordTo[0]);
                zone.AddLine(new GeoLine_Rhumb(geoPointFrom, geoPointTo));
            }
        }

        /// <summary>
        /// Each zone type takes its name from a different property; unlisted types get an empty
        /// name, so all their features merge into one zone.
        /// </summary>
        private static string GetShapeName(Dictionary<string, string> properties, ZonePortToPortType type)
        {
            switch (type)
            {
                case ZonePortToPortType.TrafficSeparation:
                case ZonePortToPortType.ArchipelagicSeaLane:
                case ZonePortToPortType.AreasToBeAvoided:
                case ZonePortToPortType.ParticularlySensitiveSeaAreas:
                    return properties["SchemaName"];
                case ZonePortToPortType.INL:
                    return properties["Description"];
                case ZonePortToPortType.JwcPiracy:
                    return properties["JWCAREA"];
                case ZonePortToPortType.ShipReportingArea:
                    return properties["SchemaName"];
            }
            return string.Empty;
        }

        /// <summary>
        /// An ordered list of points that becomes one rhumb area.
        /// </summary>
        private class InlArea : List<SPoint> { }

        /// <summary>
        /// Area 1a is given as two boxes between 70 and 87 degrees latitude, joined at longitude
        /// 17, each with an edge on ±180 so neither crosses the antimeridian; the second box adds
        /// points at -80 on both edges.
        /// </summary>
        private static List<InlArea> GetAreasForNorthernmostINLZone()
        {
            var northernmostAreaOne = new InlArea()
            {
                new SPoint(70d, 180d),
                new SPoint(70d, 17d),
                new SPoint(87d, 17d),
                new SPoint(87d, 180d)
            };
            var northernmostAreaTwo = new InlArea()
            {
                new SPoint(70d, 17d),
                new SPoint(70d, -80d),
                new SPoint(70d, -180d),
                new SPoint(87d, -180d),
                new SPoint(87d, -80d),
                new SPoint(87d, 17d)
            };
            return new List<InlArea> { northernmostAreaOne, northernmostAreaTwo };
        }

        /// <summary>
        /// Area 7 uses the same split between -86 and about -50 degrees; the second box's northern
        /// edge is irregular, dipping to -57 near longitude -67.5 between points at -160 and -50.
        /// </summary>
        private static List<InlArea> GetAreasForSouthermostINLZone()
        {
            var southermostAreaOne = new InlArea()
            {
                new SPoint(-86d, 180d),
                new SPoint(-86d, 17d),
                new SPoint(-50d, 17d),
                new SPoint(-50d, 180d)
            };
            var southermostAreaTwo = new InlArea()
            {
                new SPoint(-86d, 17d),
                new SPoint(-86d, -80d),
                new SPoint(-86d, -180d),
                new SPoint(-50d, -180d),
                new SPoint(-49.9896037, -160d),
                new SPoint(-50d, -160d),
                new SPoint(-57d, -67.5),
                new SPoint(-50d, -50d),
                new SPoint(-49.9325164, -50d),
                new SPoint(-50d, 17d)
            };
            return new List<InlArea> { southermostAreaOne, southermostAreaTwo };
        }
    }
}
