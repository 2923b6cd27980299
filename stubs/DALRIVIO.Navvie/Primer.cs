// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Zalvedor.Core.Geo;

namespace DALRIVIO.Navvie;

/// <summary>
/// Reads the engine data file (primer.bin). Despite its name it is plain UTF-8 text. Empty lines and
/// lines starting with '#' are skipped; a line "[name]" starts a section, and every other line holds
/// fields separated by '|'. Numbers use '.' as decimal point; positions are geodetic degrees, north
/// and east positive.
/// <code>
/// [version]         version|date                       e.g. 4.6.4|2024-03-01
/// [ports]           id|name|code|country|countryCode|timeZone|lat|lon|aliases
///                   timeZone is a Windows or IANA id; aliases are "id:name" joined by ';' (may be empty).
///                   Ids of ports and aliases are unique together. Each port is a node keyed by its code.
/// [ndtports]        the same fields, then |nearestPortId (a port that has distance tables)
/// [routingpoints]   id|code|shortCode|name|information|category|group|geoCat|lat|lon|open (1 or 0)
/// [nodes]           key|name|code|lat|lon|routingPointId    a sea-lane node; closing its routing point
///                   (id not 0) takes the node out of the network
/// [links]           key|key|G or R|tags|U    a two-way link sailed on a great circle (G) or a rhumb
///                   line (R); tags are joined by ','; U marks a link not yet reviewed
/// [zones]           kind|name|description|lat,lon lat,lon ...   one polygon; kind is ECA, LL (load line),
///                   PIR (piracy) or MARPOL. Lines with the same kind and name add areas to one zone;
///                   where areas of a kind overlap, the later one holds the point.
/// [reportinglines]  name|lat,lon lat,lon ...   a ship-reporting boundary polyline; lines with the same
///                   name make one collection
/// </code>
/// </summary>
internal sealed class Primer
{
    private static readonly string[] ZoneKinds = { "ECA", "LL", "PIR", "MARPOL" };

    public readonly List<Port> Ports = new();
    public readonly List<NonDistanceTablePort> NonDistanceTablePorts = new();
    public readonly List<RoutingPoint> RoutingPoints = new();
    public readonly List<GraphNode> Nodes = new();
    public readonly Dictionary<int, GraphNode> PortNodes = new();
    /// <summary>Zones and their areas per kind, indexed by ZoneType.</summary>
    public readonly List<Zone>[] Zones = { new(), new(), new(), new() };
    public readonly List<(double[] Ring, Zone Zone)>[] Areas = { new(), new(), new(), new() };
    public readonly List<BoundaryLineCollection> ReportingLines = new();
    public string Version;
    public DateTime Date;

    public Primer(Stream stream)
    {
        var nodes = new Dictionary<string, GraphNode>();
        var reader = new StreamReader(stream);
        string section = null, line;
        while ((line = reader.ReadLine()) != null)
        {
            if (line.Length == 0 || line[0] == '#')
                continue;
            if (line[0] == '[')
            {
                section = line.Trim('[', ']');
                continue;
            }
            var f = line.Split('|');
            switch (section)
            {
                case "version":
                    Version = f[0];
                    Date = DateTime.ParseExact(f[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case "ports":
                    var port = new Port(int.Parse(f[0]), f[1], f[2], f[3], f[4], TimeZoneInfo.FindSystemTimeZoneById(f[5]), Number(f[6]), Number(f[7]), Aliases(f[8]));
                    Ports.Add(port);
                    nodes[port.Code] = PortNodes[port.Id] = AddNode(port.Name, port.Code, port.LatGeodetic, port.Lon, 0);
                    break;
                case "ndtports":
                    NonDistanceTablePorts.Add(new NonDistanceTablePort(int.Parse(f[0]), f[1], f[2], f[3], f[4], TimeZoneInfo.FindSystemTimeZoneById(f[5]), Number(f[6]), Number(f[7]), Aliases(f[8]), Ports.Single(p => p.Id == int.Parse(f[9]))));
                    break;
                case "routingpoints":
                    RoutingPoints.Add(new RoutingPoint(int.Parse(f[0]), f[1], f[2], f[3], f[4], f[5], f[6], f[7], GeoPoint.FromGeodetic(Number(f[8]), Number(f[9])), f[10] == "1"));
                    break;
                case "nodes":
                    nodes[f[0]] = AddNode(f[1], f[2], Number(f[3]), Number(f[4]), int.Parse(f[5]));
                    break;
                case "links":
                    GraphNode a = nodes[f[0]], b = nodes[f[1]];
                    var greatCircle = f[2] == "G";
                    var tags = f.Length > 3 ? f[3].Split(',', StringSplitOptions.RemoveEmptyEntries) : Array.Empty<string>();
                    var unreviewed = f.Length > 4 && f[4] == "U";
                    var miles = SeaMath.Distance(a.Lat, a.Lon, b.Lat, b.Lon, greatCircle);
                    a.Links.Add(new GraphLink(b, miles, greatCircle, tags, unreviewed));
                    b.Links.Add(new GraphLink(a, miles, greatCircle, tags, unreviewed));
                    break;
                case "zones":
                    var kind = Array.IndexOf(ZoneKinds, f[0]);
                    var zone = Zones[kind].FirstOrDefault(z => z.Name == f[1]);
                    if (zone == null)
                        Zones[kind].Add(zone = new Zone((ZoneType)kind, f[1], f[2]));
                    var ring = Positions(f[3]);
                    zone.AddArea(new GeoArea_Rhumb(GeoPoints(ring).ToArray()));
                    Areas[kind].Add((ring, zone));
                    break;
                case "reportinglines":
                    var collection = ReportingLines.FirstOrDefault(c => c.Name == f[0]);
                    if (collection == null)
                        ReportingLines.Add(collection = new BoundaryLineCollection(f[0]));
                    var points = GeoPoints(Positions(f[1])).ToList();
                    for (var i = 1; i < points.Count; i++)
                        collection.AddLine(new GeoLine_Rhumb(points[i - 1], points[i]));
                    break;
            }
        }
    }

    private GraphNode AddNode(string name, string code, double lat, double lon, int routingPointId)
    {
        var node = new GraphNode(Nodes.Count, name, code, lat, lon, routingPointId);
        Nodes.Add(node);
        return node;
    }

    private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

    private static List<PortAlias> Aliases(string text) =>
        text.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(a => a.Split(':', 2)).Select(a => new PortAlias(int.Parse(a[0]), a[1])).ToList();

    /// <summary>"lat,lon lat,lon ..." as lat0, lon0, lat1, lon1, ...</summary>
    private static double[] Positions(string text) =>
        text.Split(' ', StringSplitOptions.RemoveEmptyEntries).SelectMany(p => p.Split(',')).Select(Number).ToArray();

    private static IEnumerable<GeoPoint> GeoPoints(double[] positions) =>
        Enumerable.Range(0, positions.Length / 2).Select(i => GeoPoint.FromGeodetic(positions[2 * i], positions[2 * i + 1]));
}
