using System.Collections.Generic;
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

        DistanceExcludingCanals = Helper.ReCalculateDistanceIncludingCanalDistance(waypoints, distance);
    }

    public double Distance { get; }

    public double DistanceExcludingCanals { get; }

    public IEnumerable<EcaZoneDistance> EcaZoneDistances { get; }
}
