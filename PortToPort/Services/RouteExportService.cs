/*
 * Exports the current voyage to an RTZ file. It first checks that the voyage has legs and asks the
 * user for a path. It then flattens every leg's waypoints into exporter waypoints and passes them
 * to RtzExporter with no schedule data.
 */
using Zalvedor.Core.Geo;
using PortToPort.Model;
using PortToPort.Model.Rtz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PortToPort.Services
{
    class RouteExportService
    {
        internal static void ExportRoute()
        {
            if (VoyageService.Voyage.Legless) return;
            if (!PromptForFileName(out var fileName)) return;
            var route = new Route(GetWaypointsForExporter(VoyageService.Voyage), WayPointStyle.PropertiesForPreviousLeg);
            new RtzExporter().CreateFile(route, fileName, null);
        }

        private static IEnumerable<WayPoint> GetWaypointsForExporter(Voyage voyage)
        {
            return voyage.SelectMany(leg => leg.FullWaypoints.Select(Convert));
        }

        private static WayPoint Convert(Waypoint w)
        {
            // The leg type describes the leg arriving at this waypoint, which is why the route is
            // built with WayPointStyle.PropertiesForPreviousLeg.
            return new WayPoint(w.Name, w.Name, w.Position, w.GreatCircleToPrevious ? RouteLeg.LegType.GreatCircle : RouteLeg.LegType.RhumbLine);
        }

        private static bool PromptForFileName(out string fileName)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                FileName = "CalmeNixVoyage",
                DefaultExt = RtzExporter.RtzFileExtension,
                Filter = "rtz files (.rtz)|*.rtz"
            };
            // ShowDialog returns a nullable bool, so only an explicit true counts; cancel or close
            // leaves the name null and returns false.
            if (dialog.ShowDialog() == true)
            {
                fileName = dialog.FileName;
                return true;
            }
            fileName = null;
            return false;
        }
    }
}
