// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
using System.Collections.Generic;
using System.Linq;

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
            Reduce(points, fixedPoints[i - 1], fixedPoints[i], tolerance, keep);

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

    private static void Reduce(List<Waypoint> points, int first, int last, double tolerance, bool[] keep)
    {
        var farthest = -1;
        var farthestMetres = tolerance;
        for (var i = first + 1; i < last; i++)
        {
            var metres = SeaMath.OffTrackMetres(points[first], points[last], points[i]);
            if (metres > farthestMetres)
            {
                farthest = i;
                farthestMetres = metres;
            }
        }
        if (farthest < 0)
            return;
        keep[farthest] = true;
        Reduce(points, first, farthest, tolerance, keep);
        Reduce(points, farthest, last, tolerance, keep);
    }
}
