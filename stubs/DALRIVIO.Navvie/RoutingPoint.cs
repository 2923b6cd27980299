// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
using Zalvedor.Core.Geo;

namespace DALRIVIO.Navvie;

/// <summary>
/// A canal, strait or passage that can be opened or closed. Each RoutingControls holds its own
/// copies, so Open and Close change only the controls they belong to.
/// </summary>
public class RoutingPoint
{
    internal RoutingPoint(int id, string code, string shortCode, string name, string information, string category, string group, string geoCat, GeoPoint indicativePointPosition, bool isOpen)
    {
        Id = id;
        Code = code;
        ShortCode = shortCode;
        Name = name;
        Information = information;
        Category = category;
        Group = group;
        GeoCat = geoCat;
        IndicativePointPosition = indicativePointPosition;
        IsOpen = isOpen;
    }

    public int Id { get; }

    public string Code { get; }

    public string ShortCode { get; }

    public string Name { get; }

    public string Information { get; }

    public string Category { get; }

    public string Group { get; }

    public string GeoCat { get; }

    public GeoPoint IndicativePointPosition { get; }

    public bool IsOpen { get; private set; }

    public void Open() => IsOpen = true;

    public void Close() => IsOpen = false;

    internal RoutingPoint Copy() => (RoutingPoint)MemberwiseClone();
}
