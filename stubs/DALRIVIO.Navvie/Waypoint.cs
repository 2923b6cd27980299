// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
namespace DALRIVIO.Navvie;

/// <summary>
/// One point of a route. DistanceToPrevious, GreatCircleToPrevious and the zones describe the step
/// arriving here; the first point has no step, and its zones are those it lies in.
/// </summary>
public class Waypoint
{
    public string Name { get; internal set; }

    public string Code { get; internal set; }

    public double LatGeodetic { get; internal set; }

    public double Longitude { get; internal set; }

    /// <summary>Nautical miles.</summary>
    public double DistanceToPrevious { get; internal set; }

    public bool GreatCircleToPrevious { get; internal set; }

    public Zone EcaZoneToPrevious { get; internal set; }

    public Zone LoadLineZoneToPrevious { get; internal set; }

    public Zone AntiPiracyZoneToPrevious { get; internal set; }

    public Zone MarpolZoneToPrevious { get; internal set; }

    /// <summary>A port, routing point or user input: the simplifier never drops it.</summary>
    internal bool Keep { get; set; }

    /// <summary>Zones in the order of ZoneType's first four values.</summary>
    internal Zone[] Zones
    {
        get => new[] { EcaZoneToPrevious, LoadLineZoneToPrevious, AntiPiracyZoneToPrevious, MarpolZoneToPrevious };
        set => (EcaZoneToPrevious, LoadLineZoneToPrevious, AntiPiracyZoneToPrevious, MarpolZoneToPrevious) = (value[0], value[1], value[2], value[3]);
    }

    internal Waypoint Copy() => (Waypoint)MemberwiseClone();
}
