// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
namespace DALRIVIO.Navvie;

/// <summary>Which zone kinds GetVoyage scans; a waypoint's zone of a kind not scanned stays null.</summary>
public class VoyageOptions
{
    public bool EnableEcaScanning { get; set; }

    public bool EnableLoadLineZoneScanning { get; set; }

    public bool EnableAntipiracyScanning { get; set; }

    public bool EnableMarpolScanning { get; set; }

    public bool EnableShipReportingAreaScanning { get; set; }
}
