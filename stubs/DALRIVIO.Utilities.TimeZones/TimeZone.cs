// Stand-in for DALRIVIO.Utilities.TimeZones (position-to-time-zone library): not in the source, and no served package maps a position to a zone.
using System;
using System.Linq;

namespace DALRIVIO.Utilities.TimeZones;

/// <summary>
/// Gives the nautical time zone of a position: 15 degrees of longitude to the hour, centred on the
/// Greenwich meridian, with the zone letters used at sea (Z at Greenwich, A to M east, N to Y west).
/// </summary>
public static class TimeZone
{
    private const string EastLetters = "ABCDEFGHIKLM";
    private const string WestLetters = "NOPQRSTUVWXY";

    private static readonly TimeZoneInfo[] Zones = Enumerable.Range(-12, 25).Select(Create).ToArray();

    public static TimeZoneInfo GetTimeZoneAtPoint(double latDegrees, double lonDegrees)
    {
        var lon = Math.IEEERemainder(lonDegrees, 360);
        return Zones[(int)Math.Round(lon / 15, MidpointRounding.AwayFromZero) + 12];
    }

    private static TimeZoneInfo Create(int hours)
    {
        var letter = hours == 0 ? 'Z' : hours > 0 ? EastLetters[hours - 1] : WestLetters[-hours - 1];
        var name = $"Nautical zone {letter} (UTC{hours:+00;-00}:00)";
        return TimeZoneInfo.CreateCustomTimeZone($"Nautical {letter}", TimeSpan.FromHours(hours), name, name);
    }
}
