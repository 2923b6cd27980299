using System.Linq;
using PortToPort.Services;

namespace PortToPort.Model;

/// <summary>
/// A leg routed by the engine through its own copy of the routing points.
/// </summary>
public class EngineVoyageLeg : VoyageLeg
{
    public EngineVoyageLeg(Port fromPort, Port toPort, RoutingPoints voyageRoutingPoints) : base(fromPort, toPort)
    {
        RoutingPoints = voyageRoutingPoints;
    }

    public RoutingPoints RoutingPoints { get; set; }

    /// <summary>
    /// Set once the leg's routing points are edited on their own, apart from the voyage's.
    /// </summary>
    public bool RoutingPointsModified { get; set; }

    public override CalculateResult Calculate()
    {
        // Routed on every call, with no stored result: the routing points are switched in place
        // and a leg is reused when the ports are rebuilt, so an earlier route may no longer hold.
        var engineVoyage = EngineService.CalculateEngineVoyage(this);
        var waypoints = engineVoyage.Legs[0].Waypoints;

        CalculateResult = new CalculateResult(engineVoyage.TotalDistance, engineVoyage.EcaZoneDistances, waypoints);
        FullWaypoints = ConvertWaypoints(waypoints);

        // As for a lookup leg, the leg keeps the simplified points and FullWaypoints every point.
        Clear();
        AddRange(ConvertWaypoints(Simplify(waypoints)));

        return CalculateResult;
    }
}
