// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
namespace DALRIVIO.Navvie;

public class EcaZoneDistance
{
    internal EcaZoneDistance(Zone zone)
    {
        Zone = zone;
    }

    public Zone Zone { get; }

    /// <summary>Nautical miles sailed inside the zone.</summary>
    public double Distance { get; internal set; }
}
