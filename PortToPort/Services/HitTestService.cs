/*
 * Holds two static lists of zones, filled only by the Add methods and never cleared here, and
 * reports which zones contain a point; each query turns the point into a geodetic GeoPoint and
 * filters its own list.
 */
using DALRIVIO.Navvie;
using Zalvedor.Core.Geo;
using PortToPort.Model;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PortToPort.Services
{
    internal static class HitTestService
    {

        private static List<Zone> NavvieShapes = new List<Zone>();
        private static List<ZonePortToPort> OtherShapes = new List<ZonePortToPort>();

        public static void AddZoneToNavvieShapes(Zone zone)
        {
            NavvieShapes.Add(zone);
        }

        public static void AddZoneToNonNavvieShapes(ZonePortToPort zone)
        {
            OtherShapes.Add(zone);
        }

        public static List<Zone> FindAnyNavvieShapesContiningPoint(SPoint pt)
        {
            var geoPoint = GeoPoint.FromGeodetic(pt.GeodeticLatDegs, pt.LonDegs);
            return NavvieShapes.Where(s => s.Areas.Any(a => a.Intersects(geoPoint))).ToList();
        }

        public static List<ZonePortToPort> FindAnyNonNavvieShapesContiningPoint(SPoint pt)
        {
            var geoPoint = GeoPoint.FromGeodetic(pt.GeodeticLatDegs, pt.LonDegs);
            // Lines match on their bounding box, so any point inside a segment's box counts, even
            // one off the line itself.
            return OtherShapes.Where(s => s.Areas.Any(a => a.Intersects(geoPoint)) || s.Lines.Any(l => l.BoundingBox.Intersects(geoPoint))).ToList();
        }
    }
}
