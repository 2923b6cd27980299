// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
using System.Collections.Generic;

namespace DALRIVIO.Navvie;

public class RoutingControls
{
    internal RoutingControls(IReadOnlyList<RoutingPoint> routingPoints)
    {
        RoutingPoints = routingPoints;
    }

    public IReadOnlyList<RoutingPoint> RoutingPoints { get; }

    /// <summary>Closes the links tagged with Engine.LinkTagsToCloseForAntiPiracyRouting.</summary>
    public bool UseAntiPiracyRouting { get; set; } = true;

    public bool UseEnvNavRegRouting { get; set; } = true;
}
