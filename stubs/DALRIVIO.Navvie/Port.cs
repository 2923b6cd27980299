// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
using System;
using System.Collections.Generic;

namespace DALRIVIO.Navvie;

public class Port
{
    internal Port(int id, string name, string code, string country, string countryCode, TimeZoneInfo timeZone, double latGeodetic, double lon, IReadOnlyList<PortAlias> aliases)
    {
        Id = id;
        Name = name;
        Code = code;
        Country = country;
        CountryCode = countryCode;
        TimeZone = timeZone;
        LatGeodetic = latGeodetic;
        Lon = lon;
        Aliases = aliases;
    }

    public int Id { get; }

    public string Name { get; }

    public string Code { get; }

    public string Country { get; }

    public string CountryCode { get; }

    public TimeZoneInfo TimeZone { get; }

    public double LatGeodetic { get; }

    public double Lon { get; }

    public IEnumerable<PortAlias> Aliases { get; }
}
