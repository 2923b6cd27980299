// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
using System.Collections.Generic;

namespace DALRIVIO.Navvie;

public class Leg
{
    internal Leg(IReadOnlyList<Waypoint> waypoints)
    {
        Waypoints = waypoints;
    }

    public IReadOnlyList<Waypoint> Waypoints { get; }
}
