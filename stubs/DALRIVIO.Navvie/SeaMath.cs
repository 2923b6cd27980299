// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
using System;
using Zalvedor.Core.Geo;

namespace DALRIVIO.Navvie;

/// <summary>
/// Navigation on a sphere whose minute of arc is one nautical mile. Angles are degrees; longitudes
/// are taken the short way round.
/// </summary>
internal static class SeaMath
{
    public static double Distance(double lat1, double lon1, double lat2, double lon2, bool greatCircle)
    {
        double p1 = MathX.Rad(lat1), p2 = MathX.Rad(lat2), dl = MathX.Rad(Wrap(lon2 - lon1));
        if (greatCircle)
        {
            var h = Math.Pow(Math.Sin((p2 - p1) / 2), 2) + Math.Cos(p1) * Math.Cos(p2) * Math.Pow(Math.Sin(dl / 2), 2);
            return MathX.Deg(2 * Math.Asin(Math.Min(1, Math.Sqrt(h)))) * 60;
        }
        var dPsi = Mercator(p2) - Mercator(p1);
        var q = Math.Abs(dPsi) > 1e-12 ? (p2 - p1) / dPsi : Math.Cos(p1);
        return MathX.Deg(Math.Sqrt((p2 - p1) * (p2 - p1) + q * q * dl * dl)) * 60;
    }

    /// <summary>The point at fraction f of the distance along the great circle or rhumb line.</summary>
    public static (double Lat, double Lon) Along(double lat1, double lon1, double lat2, double lon2, bool greatCircle, double f)
    {
        var dl = Wrap(lon2 - lon1);
        if (greatCircle)
        {
            var d = MathX.Rad(Distance(lat1, lon1, lat2, lon2, true) / 60);
            if (d > 1e-9)
            {
                double a = Math.Sin((1 - f) * d) / Math.Sin(d), b = Math.Sin(f * d) / Math.Sin(d);
                double p1 = MathX.Rad(lat1), p2 = MathX.Rad(lat2), l1 = MathX.Rad(lon1), l2 = MathX.Rad(lon1 + dl);
                var x = a * Math.Cos(p1) * Math.Cos(l1) + b * Math.Cos(p2) * Math.Cos(l2);
                var y = a * Math.Cos(p1) * Math.Sin(l1) + b * Math.Cos(p2) * Math.Sin(l2);
                var z = a * Math.Sin(p1) + b * Math.Sin(p2);
                return (MathX.Deg(Math.Atan2(z, Math.Sqrt(x * x + y * y))), Wrap(MathX.Deg(Math.Atan2(y, x))));
            }
        }
        // On a rhumb line the latitude changes evenly with distance, the longitude with the Mercator latitude.
        var lat = lat1 + f * (lat2 - lat1);
        var dPsi = Mercator(MathX.Rad(lat2)) - Mercator(MathX.Rad(lat1));
        var share = Math.Abs(dPsi) > 1e-12 ? (Mercator(MathX.Rad(lat)) - Mercator(MathX.Rad(lat1))) / dPsi : f;
        return (lat, Wrap(lon1 + share * dl));
    }

    /// <summary>Even-odd test of a point against a ring of lat,lon pairs.</summary>
    public static bool InPolygon(double[] ring, double lat, double lon)
    {
        var inside = false;
        for (int i = 0, j = ring.Length - 2; i < ring.Length; j = i, i += 2)
        {
            if (ring[i] > lat != ring[j] > lat && lon < (ring[j + 1] - ring[i + 1]) * (lat - ring[i]) / (ring[j] - ring[i]) + ring[i + 1])
                inside = !inside;
        }
        return inside;
    }

    /// <summary>Metres from p to the segment a-b, on a plane scaled to the segment's mean latitude.</summary>
    public static double OffTrackMetres(Waypoint a, Waypoint b, Waypoint p)
    {
        var scale = Math.Cos(MathX.Rad((a.LatGeodetic + b.LatGeodetic) / 2));
        double bx = Wrap(b.Longitude - a.Longitude) * scale, by = b.LatGeodetic - a.LatGeodetic;
        double px = Wrap(p.Longitude - a.Longitude) * scale, py = p.LatGeodetic - a.LatGeodetic;
        var t = bx * bx + by * by > 0 ? Math.Clamp((px * bx + py * by) / (bx * bx + by * by), 0, 1) : 0;
        return Math.Sqrt(Math.Pow(px - t * bx, 2) + Math.Pow(py - t * by, 2)) * 60 * 1852;
    }

    private static double Mercator(double phi) => Math.Log(Math.Tan(Math.PI / 4 + phi / 2));

    private static double Wrap(double lon) => lon > 180 ? lon - 360 : lon < -180 ? lon + 360 : lon;
}
