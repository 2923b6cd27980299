// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
using System.Collections.Generic;

namespace DALRIVIO.Navvie;

public class Voyage
{
    public Voyage(Voyage voyage)
    {
        Legs = voyage.Legs;
        TotalDistance = voyage.TotalDistance;
        EcaZoneDistances = voyage.EcaZoneDistances;
    }

    internal Voyage(IReadOnlyList<Leg> legs, double totalDistance, IReadOnlyList<EcaZoneDistance> ecaZoneDistances)
    {
        Legs = legs;
        TotalDistance = totalDistance;
        EcaZoneDistances = ecaZoneDistances;
    }

    public IReadOnlyList<Leg> Legs { get; }

    /// <summary>Nautical miles, canal transits included.</summary>
    public double TotalDistance { get; set; }

    /// <summary>Miles per ECA zone crossed, empty unless ECA scanning was enabled.</summary>
    public IReadOnlyList<EcaZoneDistance> EcaZoneDistances { get; }
}
