// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
using System.Collections.Generic;
using System.Linq;
using Zalvedor.Core.Geo;

namespace DALRIVIO.Navvie;

public static class VoyageSimplifier
{
    /// <summary>
    /// Drops points lying within tolerance metres of the line through the points kept around them
    /// (Douglas-Peucker). Ends, ports, routing points, user input and points where a zone changes are
    /// always kept. The kept points are copies whose DistanceToPrevious includes the dropped steps,
    /// so the distances still add up to the route's length.
    /// </summary>
    public static IEnumerable<Waypoint> Simplify(IEnumerable<Waypoint> waypoints, double tolerance)
    {
        var points = waypoints.ToList();
        var keep = new bool[points.Count];
        for (var i = 0; i < points.Count; i++)
            keep[i] = i == 0 || i == points.Count - 1 || points[i].Keep || !points[i].Zones.SequenceEqual(points[i + 1].Zones);
        var fixedPoints = Enumerable.Range(0, points.Count).Where(i => keep[i]).ToList();
        for (var i = 1; i < fixedPoints.Count; i++)
        {
            int first = fixedPoints[i - 1], last = fixedPoints[i];
            DouglasPeucker.Simplify(Enumerable.Range(first, last - first + 1),
                (q, p0, p1) => SeaMath.OffTrackMetres(points[p0], points[p1], points[q]), tolerance, k => keep[k] = true);
        }

        var result = new List<Waypoint>();
        double miles = 0;
        for (var i = 0; i < points.Count; i++)
        {
            miles += points[i].DistanceToPrevious;
            if (!keep[i])
                continue;
            var kept = points[i].Copy();
            kept.DistanceToPrevious = miles;
            result.Add(kept);
            miles = 0;
        }
        return result;
    }
}
