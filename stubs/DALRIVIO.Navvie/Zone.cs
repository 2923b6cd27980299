// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
using System.Collections.Generic;
using Zalvedor.Core.Geo;

namespace DALRIVIO.Navvie;

public class Zone
{
    private readonly List<GeoArea_Rhumb> _areas = new();

    internal Zone(ZoneType zoneType, string name, string description)
    {
        ZoneType = zoneType;
        Name = name;
        Description = description;
    }

    public string Name { get; }

    public string Description { get; }

    public ZoneType ZoneType { get; }

    public IEnumerable<GeoArea_Rhumb> Areas => _areas;

    internal void AddArea(GeoArea_Rhumb area) => _areas.Add(area);
}
