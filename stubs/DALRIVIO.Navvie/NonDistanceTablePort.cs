// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
using System;
using System.Collections.Generic;

namespace DALRIVIO.Navvie;

/// <summary>
/// A port without distance tables, reached through its nearest port that has them.
/// </summary>
public class NonDistanceTablePort : Port
{
    internal NonDistanceTablePort(int id, string name, string code, string country, string countryCode, TimeZoneInfo timeZone, double latGeodetic, double lon, IReadOnlyList<PortAlias> aliases, Port nearestPort)
        : base(id, name, code, country, countryCode, timeZone, latGeodetic, lon, aliases)
    {
        NearestPort = nearestPort;
    }

    public Port NearestPort { get; }
}
