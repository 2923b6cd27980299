using System;

namespace PortToPort.Model;

/// <summary>
/// A wall-clock time together with the time zone it is read in.
/// </summary>
public readonly struct DateTimeInTimeZone
{
    public DateTimeInTimeZone(DateTime dateTime, TimeZoneInfo timeZone)
    {
        DateTime = dateTime;
        TimeZone = timeZone;
    }

    public DateTime DateTime { get; }

    public TimeZoneInfo TimeZone { get; }

    /// <summary>
    /// The time elapsed from the other instant to this one, whatever their zones.
    /// </summary>
    public TimeSpan Subtract(DateTimeInTimeZone other)
    {
        return TimeZoneInfo.ConvertTimeToUtc(DateTime, TimeZone) - TimeZoneInfo.ConvertTimeToUtc(other.DateTime, other.TimeZone);
    }
}
