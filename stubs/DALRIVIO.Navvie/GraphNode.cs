// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
using System.Collections.Generic;

namespace DALRIVIO.Navvie;

/// <summary>A port or sea-lane point of the routing network; RoutingPointId is 0 for none.</summary>
internal sealed class GraphNode(int index, string name, string code, double lat, double lon, int routingPointId)
{
    public int Index { get; } = index;

    public string Name { get; } = name;

    public string Code { get; } = code;

    public double Lat { get; } = lat;

    public double Lon { get; } = lon;

    public int RoutingPointId { get; } = routingPointId;

    public List<GraphLink> Links { get; } = new();
}
