namespace PortToPort.Model;

/// <summary>
/// The kinds of zone the program loads itself, apart from the engine's zones.
/// </summary>
public enum ZonePortToPortType
{
    TrafficSeparation,
    ArchipelagicSeaLane,
    AreasToBeAvoided,
    ParticularlySensitiveSeaAreas,
    ShipReportingArea,
    INL,
    JwcPiracy
}
