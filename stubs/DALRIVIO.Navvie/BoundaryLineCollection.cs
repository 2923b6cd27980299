// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
using System.Collections.Generic;
using Zalvedor.Core.Geo;

namespace DALRIVIO.Navvie;

public class BoundaryLineCollection
{
    private readonly List<GeoLine_Rhumb> _lines = new();

    internal BoundaryLineCollection(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public IEnumerable<GeoLine_Rhumb> Lines => _lines;

    internal void AddLine(GeoLine_Rhumb line) => _lines.Add(line);
}
