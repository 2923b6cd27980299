// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DALRIVIO.Navvie;

/// <summary>
/// Routes voyages over the sea-lane network of the data file (see Primer). All data is read in the
/// constructor and never changed afterwards, so one engine may serve several threads at once.
/// </summary>
public class Engine
{
    private readonly Primer _primer;

    public Engine(Stream primer)
    {
        _primer = new Primer(primer);
    }

    public IEnumerable<Port> Ports => _primer.Ports;

    public IEnumerable<NonDistanceTablePort> NonDistanceTablePorts => _primer.NonDistanceTablePorts;

    public IEnumerable<Zone> EcaZones => _primer.Zones[(int)ZoneType.EmissionControlArea];

    public IEnumerable<Zone> LoadLineZones => _primer.Zones[(int)ZoneType.FreeboardZone];

    public IEnumerable<Zone> PiracyZones => _primer.Zones[(int)ZoneType.PiracyZone];

    public IEnumerable<Zone> MarpolZones => _primer.Zones[(int)ZoneType.SpecialAreaMarpolAnnex1];

    public IEnumerable<BoundaryLineCollection> ShipReportingAreaLines => _primer.ReportingLines;

    public string DataVersion => _primer.Version;

    public DateTime DataDate => _primer.Date;

    /// <summary>Links carrying any of these tags are closed when a voyage uses anti-piracy routing.</summary>
    public List<string> LinkTagsToCloseForAntiPiracyRouting { get; set; } = new List<string> { "AP" };

    /// <summary>When set, a routing point whose code is that of the start or end port stays open.</summary>
    public bool TryOpeningAnyRoutingPointsThatHaveBeenDefinedAsPorts_Enabled { get; set; } = true;

    /// <summary>A fresh copy on every call: opening or closing its points changes nothing else.</summary>
    public RoutingControls GetDefaultRoutingControls() => new RoutingControls(_primer.RoutingPoints.Select(rp => rp.Copy()).ToList());

    public VoyageOptions GetDefaultVoyageOptions() => new VoyageOptions();

    /// <summary>The ports are given by code or by name (a port's own or an alias), ignoring case.</summary>
    public Voyage GetVoyage(string startPort, string endPort, RoutingControls routingControls, VoyageOptions voyageOptions) =>
        GetVoyage(FindPort(startPort), FindPort(endPort), routingControls, voyageOptions);

    /// <summary>
    /// The shortest voyage over the links left open by the controls, as one leg. Without options no
    /// zones are scanned.
    /// </summary>
    public Voyage GetVoyage(Port from, Port to, RoutingControls routingControls, VoyageOptions voyageOptions)
    {
        if (from == null || to == null)
            throw new EngineException("The start and end ports must both be known to the engine.");
        var path = FindPath(from, to, routingControls) ?? throw new EngineException($"There is no open route from {from.Name} to {to.Name} with the routing points and options chosen.");
        var route = path.Select(p => new Waypoint
        {
            Name = p.Node.Name,
            Code = p.Node.Code,
            LatGeodetic = p.Node.Lat,
            Longitude = p.Node.Lon,
            DistanceToPrevious = p.Via?.Distance ?? 0,
            GreatCircleToPrevious = p.Via?.GreatCircle ?? false,
            Keep = p.Node.Code.Length > 0
        }).ToList();
        var options = voyageOptions ?? GetDefaultVoyageOptions();
        var scanned = new[] { options.EnableEcaScanning, options.EnableLoadLineZoneScanning, options.EnableAntipiracyScanning, options.EnableMarpolScanning };
        var ecaDistances = new List<EcaZoneDistance>();
        var waypoints = ZoneScanner.Scan(route, _primer.Areas.Select((areas, kind) => scanned[kind] ? areas : null).ToArray(), ecaDistances);
        return new Voyage(new[] { new Leg(waypoints) }, waypoints.Sum(w => w.DistanceToPrevious), ecaDistances);
    }

    /// <summary>True when the default route between two ports that follow each other uses a link not yet reviewed.</summary>
    public bool HasUnreviewedVoyageLegs(IEnumerable<Port> ports)
    {
        var list = ports.ToList();
        for (var i = 1; i < list.Count; i++)
        {
            if (FindPath(list[i - 1], list[i], GetDefaultRoutingControls())?.Any(p => p.Via?.Unreviewed == true) == true)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Measures a route given point by point and scans it for every zone kind; the waypoints come back
    /// with their steps in nautical miles and with points added where the route crosses a zone boundary.
    /// </summary>
    public IReadOnlyList<EcaZoneDistance> ScanUserRouteForEca(IEnumerable<UserWaypoint> userWaypoints, out IReadOnlyList<Waypoint> modifiedWaypoints)
    {
        var route = new List<Waypoint>();
        foreach (var user in userWaypoints)
        {
            var previous = route.LastOrDefault();
            var waypoint = new Waypoint
            {
                Name = user.Name,
                Code = "",
                LatGeodetic = user.Position.LatGeodetic.Degrees,
                Longitude = user.Position.Lon.Degrees,
                GreatCircleToPrevious = previous != null && user.GreatCircleToPrevious,
                Keep = user.IsUserInput
            };
            if (previous != null)
                waypoint.DistanceToPrevious = SeaMath.Distance(previous.LatGeodetic, previous.Longitude, waypoint.LatGeodetic, waypoint.Longitude, waypoint.GreatCircleToPrevious);
            route.Add(waypoint);
        }
        var ecaDistances = new List<EcaZoneDistance>();
        modifiedWaypoints = ZoneScanner.Scan(route, _primer.Areas, ecaDistances);
        return ecaDistances;
    }

    private Port FindPort(string codeOrName) =>
        _primer.Ports.FirstOrDefault(p => string.Equals(p.Code, codeOrName, StringComparison.OrdinalIgnoreCase))
        ?? _primer.Ports.FirstOrDefault(p => string.Equals(p.Name, codeOrName, StringComparison.OrdinalIgnoreCase) || p.Aliases.Any(a => string.Equals(a.Name, codeOrName, StringComparison.OrdinalIgnoreCase)));

    /// <summary>Dijkstra's shortest path; each node comes with the link that reached it (null at the start).</summary>
    private List<(GraphNode Node, GraphLink Via)> FindPath(Port from, Port to, RoutingControls routingControls)
    {
        var open = new Dictionary<int, bool>();
        foreach (var rp in routingControls.RoutingPoints)
            open[rp.Id] = rp.IsOpen || TryOpeningAnyRoutingPointsThatHaveBeenDefinedAsPorts_Enabled && (rp.Code == from.Code || rp.Code == to.Code);
        var closedTags = routingControls.UseAntiPiracyRouting && LinkTagsToCloseForAntiPiracyRouting != null ? LinkTagsToCloseForAntiPiracyRouting.ToList() : new List<string>();

        var miles = Enumerable.Repeat(double.PositiveInfinity, _primer.Nodes.Count).ToArray();
        var via = new GraphLink[_primer.Nodes.Count];
        var previous = new GraphNode[_primer.Nodes.Count];
        GraphNode start = _primer.PortNodes[from.Id], end = _primer.PortNodes[to.Id];
        var queue = new PriorityQueue<GraphNode, double>();
        miles[start.Index] = 0;
        queue.Enqueue(start, 0);
        while (queue.TryDequeue(out var node, out var sofar) && node != end)
        {
            if (sofar > miles[node.Index])
                continue;
            foreach (var link in node.Links)
            {
                var next = link.To;
                if (next.RoutingPointId != 0 && !open.GetValueOrDefault(next.RoutingPointId, true) || link.Tags.Any(closedTags.Contains) || sofar + link.Distance >= miles[next.Index])
                    continue;
                miles[next.Index] = sofar + link.Distance;
                via[next.Index] = link;
                previous[next.Index] = node;
                queue.Enqueue(next, miles[next.Index]);
            }
        }
        if (double.IsPositiveInfinity(miles[end.Index]))
            return null;
        var path = new List<(GraphNode Node, GraphLink Via)>();
        for (var node = end; node != null; node = previous[node.Index])
            path.Insert(0, (node, via[node.Index]));
        return path;
    }
}
