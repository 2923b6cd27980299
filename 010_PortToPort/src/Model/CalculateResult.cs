using System.Collections.Generic;
using System.Linq;
using DALRIVIO.Bralalor.Calculation;
using DALRIVIO.Navvie;

namespace PortToPort.Model;

/// <summary>
/// The distances (nautical miles) of one calculated leg, counted from its waypoints.
/// </summary>
public class CalculateResult
{
    public CalculateResult(double distance, IReadOnlyList<EcaZoneDistance> ecaZoneDistances, IReadOnlyList<DALRIVIO.Navvie.Waypoint> waypoints)
    {
        Distance = distance;
        EcaZoneDistances = ecaZoneDistances;

        // Each canal-transit waypoint is one transit, and each transit takes its canal's length off
        // the distance.
        var panamaCanalCount = waypoints.Count(wp => Helper.IsPanamaCanalTransitWaypoint(wp.Code) || Helper.IsPanamaCanalTransitWaypoint(wp.Name));
        var suezCanalCount = waypoints.Count(wp => Helper.IsSuezCanalTransitWaypoint(wp.Code) || Helper.IsSuezCanalTransitWaypoint(wp.Name));
        var canalAwareDistance = CanalAwareDistance.FromDistanceIncludingCanalDistance(panamaCanalCount, suezCanalCount, new Zalvedor.Core.Geo.Distance(distance, Zalvedor.Core.Geo.Distance.Units.Nautical));
        DistanceExcludingCanals = canalAwareDistance.DistanceExcludingCanalDistance.Value(Zalvedor.Core.Geo.Distance.Units.Nautical);
    }

    public double Distance { get; }

    public double DistanceExcludingCanals { get; }

    public IEnumerable<EcaZoneDistance> EcaZoneDistances { get; }
}
