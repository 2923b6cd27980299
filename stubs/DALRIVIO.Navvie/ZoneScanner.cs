// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DALRIVIO.Navvie;

/// <summary>
/// Finds the zones each step of a route lies in, one per kind, and splits a step where it crosses
/// from one set of zones to another, so that every step lies in one set only.
/// </summary>
internal static class ZoneScanner
{
    private const double SampleMiles = 5;

    /// <param name="areas">Areas of each kind in data order, null for a kind not scanned.</param>
    /// <param name="ecaDistances">Receives the miles sailed in each ECA zone.</param>
    public static List<Waypoint> Scan(IReadOnlyList<Waypoint> route, List<(double[] Ring, Zone Zone)>[] areas, List<EcaZoneDistance> ecaDistances)
    {
        var result = new List<Waypoint>();
        for (var i = 0; i < route.Count; i++)
        {
            var to = route[i].Copy();
            if (i == 0)
            {
                to.Zones = ZonesAt(areas, to.LatGeodetic, to.Longitude);
                result.Add(to);
                continue;
            }
            var from = route[i - 1];
            var length = to.DistanceToPrevious;
            var samples = Math.Max(1, (int)Math.Ceiling(length / SampleMiles));
            Func<double, Zone[]> zonesAlong = f =>
            {
                var p = SeaMath.Along(from.LatGeodetic, from.Longitude, to.LatGeodetic, to.Longitude, to.GreatCircleToPrevious, f);
                return ZonesAt(areas, p.Lat, p.Lon);
            };
            double start = 0;
            var current = zonesAlong(0.5 / samples);
            for (var k = 1; k < samples; k++)
            {
                var next = zonesAlong((k + 0.5) / samples);
                if (next.SequenceEqual(current))
                    continue;
                double low = (k - 0.5) / samples, high = (k + 0.5) / samples;
                for (var n = 0; n < 20; n++)
                {
                    var middle = (low + high) / 2;
                    if (zonesAlong(middle).SequenceEqual(current)) low = middle;
                    else high = middle;
                }
                var point = SeaMath.Along(from.LatGeodetic, from.Longitude, to.LatGeodetic, to.Longitude, to.GreatCircleToPrevious, low);
                result.Add(Step(new Waypoint { Name = "Zone boundary", Code = "", LatGeodetic = point.Lat, Longitude = point.Lon, GreatCircleToPrevious = to.GreatCircleToPrevious }, (low - start) * length, current, ecaDistances));
                start = low;
                current = next;
            }
            result.Add(Step(to, (1 - start) * length, current, ecaDistances));
        }
        return result;
    }

    private static Waypoint Step(Waypoint waypoint, double miles, Zone[] zones, List<EcaZoneDistance> ecaDistances)
    {
        waypoint.DistanceToPrevious = miles;
        waypoint.Zones = zones;
        if (zones[0] != null)
        {
            var eca = ecaDistances.FirstOrDefault(e => e.Zone == zones[0]);
            if (eca == null)
                ecaDistances.Add(eca = new EcaZoneDistance(zones[0]));
            eca.Distance += miles;
        }
        return waypoint;
    }

    /// <summary>Per kind the zone of the last area holding the point, as that area is drawn on top.</summary>
    private static Zone[] ZonesAt(List<(double[] Ring, Zone Zone)>[] areas, double lat, double lon)
    {
        var zones = new Zone[areas.Length];
        for (var kind = 0; kind < areas.Length; kind++)
            zones[kind] = areas[kind]?.LastOrDefault(a => SeaMath.InPolygon(a.Ring, lat, lon)).Zone;
        return zones;
    }
}
