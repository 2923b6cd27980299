using System.Collections.Generic;
using Zalvedor.Core.Geo;

namespace PortToPort.Model;

/// <summary>
/// A named zone of areas and lines. Both lists start empty and only grow.
/// </summary>
public class ZonePortToPort
{
    private readonly List<GeoArea_Rhumb> _areas = new();
    private readonly List<GeoLine_Rhumb> _lines = new();

    public ZonePortToPort(ZonePortToPortType zoneType, string name)
    {
        ZoneType = zoneType;
        Name = name;
    }

    public ZonePortToPortType ZoneType { get; }

    public string Name { get; }

    public IEnumerable<GeoArea_Rhumb> Areas => _areas;

    public IEnumerable<GeoLine_Rhumb> Lines => _lines;

    public void AddArea(GeoArea_Rhumb area)
    {
        _areas.Add(area);
    }

    public void AddLine(GeoLine_Rhumb line)
    {
        _lines.Add(line);
    }
}
