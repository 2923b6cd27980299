/*
 * Holds one waypoint: its name, position, the zone text for each zone type and its distance
 * figures, with latitude and longitude text built through AsciiPositionService.
 */
using System;
using Zalvedor.Core.Geo;
using PortToPort.Services;

namespace PortToPort.Model;

public class Waypoint
{
    public string Name { get; set; }
    public GeoPoint Position { get; set; }
    /// <summary>
    /// Latitude text followed directly by longitude text with no separator; both read Position,
    /// which must be set.
    /// </summary>
    public string TextPosition => TextLat + TextLon;
    public string TextLat => AsciiPositionService.GetLatAsciiText(Position.LatGeodetic.Degrees);
    public string TextLon => AsciiPositionService.GetLonAsciiText(Position.Lon.Degrees);
    public DateTime Eta { get; set; }
    public string WptSeca { get; set; }
    public string WptLoadline { get; set; }
    public string WptMarpol { get; set; }
    public string WptPiracy { get; set; }
    public double WptDistanceToPrevious { get; set; }
    public double WptDistanceTravelled { get; set; }
    public double WptDistanceRemaining { get; set; }
    public bool GreatCircleToPrevious { get; set; }
}
