// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
using Zalvedor.Core.Geo;

namespace DALRIVIO.Navvie;

public class UserWaypoint
{
    public UserWaypoint(bool greatCircleToPrevious, GeoPoint position, string name, bool isUserInput)
    {
        GreatCircleToPrevious = greatCircleToPrevious;
        Position = position;
        Name = name;
        IsUserInput = isUserInput;
    }

    internal bool GreatCircleToPrevious { get; }

    internal GeoPoint Position { get; }

    internal string Name { get; }

    internal bool IsUserInput { get; }
}
