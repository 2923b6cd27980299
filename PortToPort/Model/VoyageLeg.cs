/*
 * Base for a leg between two ports. It holds the ports, its own waypoints as the list itself, its
 * calculation result and a duration item, and derives Distance from that result. CreateVoyageLeg
 * picks an engine-routed leg when the engine can calculate between the ports, and a lookup leg
 * otherwise. Subclasses implement Calculate and can use Simplify and ConvertWaypoints to turn
 * engine waypoints into model waypoints that carry zone transition text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALRIVIO.Navvie;
using DALRIVIO.Bralalor.Calculation;
using Zalvedor.Core.Geo;
using PortToPort.Services;
using Waypoint = PortToPort.Model.Waypoint;

namespace PortToPort.Model;

public abstract class VoyageLeg : List<Waypoint>
{
    public abstract CalculateResult Calculate();

    public List<Waypoint> FullWaypoints { get; set; } = new();
    public Port FromPort { get; set; }
    public Port ToPort { get; set; }

    /// <summary>
    /// Both distances read 0 until CalculateResult is set.
    /// </summary>
    public double Distance => CalculateResult?.Distance ?? 0;

    public double DistanceExcludingCanals => CalculateResult?.DistanceExcludingCanals ?? 0;

    public VoyageDurationItem VoyageDurationItem { get; set; }

    public CalculateResult CalculateResult { get; protected set; }

    public bool IsCalculated => CalculateResult != null;

    protected VoyageLeg(Port fromPort, Port toPort)
    {
        FromPort = fromPort;
        ToPort = toPort;
        // A duration item exists from construction; Voyage.Calculate replaces it after the leg
        // calculates.
        VoyageDurationItem = new VoyageDurationItem(this);
    }

    public static VoyageLeg CreateVoyageLeg(Port fromPort, Port toPort, RoutingPoints voyageRoutingPoints) {
        // The engine check runs on every creation, so the same port pair can yield a different leg
        // type if the engine's answer changes.
        return EngineService.CanCalculateDistance(fromPort, toPort) ? new EngineVoyageLeg(fromPort, toPort, voyageRoutingPoints) : new LookupVoyageLeg(fromPort, toPort);
    }

    protected static IEnumerable<DALRIVIO.Navvie.Waypoint> Simplify(IEnumerable<DALRIVIO.Navvie.Waypoint> waypoints) {
        // ToList materializes the simplifier's output once, so callers do not run it again on each
        // enumeration.
        return DALRIVIO.Navvie.VoyageSimplifier.Simplify(waypoints, 50000).ToList();
    }

    protected List<Waypoint> ConvertWaypoints(IEnumerable<DALRIVIO.Navvie.Waypoint> engineWaypoints) {
        List<DALRIVIO.Navvie.Waypoint> wpts = engineWaypoints.ToList();
        double wptDistanceTravelled = 0;
        // Remaining counts down from Distance, so CalculateResult must be set before conversion,
        // or the figures fall below 0.
        double wptDistanceRemaining = Distance;
        List<Waypoint> result = new List<Waypoint>();
        for (int i = 0; i < wpts.Count; i++)
        {
            double wptDistanceToPrevious = wpts[i].DistanceToPrevious;
            wptDistanceTravelled += wptDistanceToPrevious;
            wptDistanceRemaining -= wptDistanceToPrevious;
            // Zone text compares the zone of the segment arriving at this waypoint with that of
            // the segment arriving at the next one. The last waypoint has no next one and reports
            // only its own zone.
            Waypoint newWpt = new Waypoint()
            {
                Name = wpts[i].Name, Position = GeoPoint.FromGeodetic(wpts[i].LatGeodetic, wpts[i].Longitude),
                GreatCircleToPrevious = wpts[i].GreatCircleToPrevious,
                WptSeca = i + 1 == wpts.Count() ? GetWptZoneText(ZoneType.EmissionControlArea, wpts[i]) : GetWptZoneText(ZoneType.EmissionControlArea, wpts[i], wpts[i + 1]),
                WptLoadline = i + 1 == wpts.Count() ? GetWptZoneText(ZoneType.FreeboardZone, wpts[i]) : GetWptZoneText(ZoneType.FreeboardZone, wpts[i], wpts[i + 1]),
                WptPiracy = i + 1 == wpts.Count() ? GetWptZoneText(ZoneType.PiracyZone, wpts[i]) : GetWptZoneText(ZoneType.PiracyZone, wpts[i], wpts[i + 1]),
                WptMarpol = i + 1 == wpts.Count() ? GetWptZoneText(ZoneType.SpecialAreaMarpolAnnex1, wpts[i]) : GetWptZoneText(ZoneType.SpecialAreaMarpolAnnex1, wpts[i], wpts[i + 1]),
                WptDistanceToPrevious = wptDistanceToPrevious, WptDistanceTravelled = wptDistanceTravelled,
                WptDistanceRemaining = wptDistanceRemaining
            };
            result.Add(newWpt);
        }
        return result;
    }

    /// <summary>
    /// Returns the zone name when both segments share it, and an Exit/Enter phrase otherwise. The
    /// comparison is by name, so two null zones count as equal.
    /// </summary>
    private string GetWptZoneText(ZoneType type, DALRIVIO.Navvie.Waypoint currentWp, DALRIVIO.Navvie.Waypoint nextWp = null)
    {
        switch (type)
        {
            case ZoneType.FreeboardZone:
                if (nextWp == null) return currentWp.LoadLineZoneToPrevious?.Name ?? "";
                if (nextWp.LoadLineZoneToPrevious?.Name == currentWp.LoadLineZoneToPrevious?.Name)
                    return currentWp.LoadLineZoneToPrevious?.Name ?? "";
                // Loadline text always has both parts, so leaving a zone into no zone gives "Exit
                // A, Enter " with an empty name.
                return $"Exit {currentWp.LoadLineZoneToPrevious?.Name ?? ""}, Enter {nextWp.LoadLineZoneToPrevious?.Name ?? ""}";

            case ZoneType.EmissionControlArea:
                if (nextWp == null) return currentWp.EcaZoneToPrevious?.Name ?? "";
                if (nextWp.EcaZoneToPrevious?.Name == currentWp.EcaZoneToPrevious?.Name)
                    return currentWp.EcaZoneToPrevious?.Name ?? "";
                if (nextWp.EcaZoneToPrevious == null)
                    return $"Exit {currentWp.EcaZoneToPrevious.Name}";
                if (currentWp.EcaZoneToPrevious == null)
                    return $"Enter {nextWp.EcaZoneToPrevious.Name}";
                return $"Exit {currentWp.EcaZoneToPrevious.Name}, Enter {nextWp.EcaZoneToPrevious.Name}";

            case ZoneType.PiracyZone:
                if (nextWp == null) return currentWp.AntiPiracyZoneToPrevious?.Name ?? "";
                if (nextWp.AntiPiracyZoneToPrevious?.Name == currentWp.AntiPiracyZoneToPrevious?.Name)
                    return currentWp.AntiPiracyZoneToPrevious?.Name ?? "";
                if (nextWp.AntiPiracyZoneToPrevious == null)
                    return $"Exit {currentWp.AntiPiracyZoneToPrevious.Name}";
                // Piracy text has no combined form: from one zone straight into another it gives
                // only "Enter B", the same as from no zone into B.
                return $"Enter {nextWp.AntiPiracyZoneToPrevious.Name}";

            case ZoneType.SpecialAreaMarpolAnnex1:
                if (nextWp == null) return currentWp.MarpolZoneToPrevious?.Name ?? "";
                if (nextWp.MarpolZoneToPrevious?.Name == currentWp.MarpolZoneToPrevious?.Name)
                    return currentWp.MarpolZoneToPrevious?.Name ?? "";
                if (nextWp.MarpolZoneToPrevious == null)
                    return $"Exit {currentWp.MarpolZoneToPrevious.Name}";
                if (currentWp.MarpolZoneToPrevious == null)
                    return $"Enter {nextWp.MarpolZoneToPrevious.Name}";
                return $"Exit {currentWp.MarpolZoneToPrevious.Name}, Enter {nextWp.MarpolZoneToPrevious.Name}";

            default:
                // Only the four zone types above are handled; any other type throws.
                throw new FormatException("The zone type specified to get waypoint zone text for is not supported or the zone type may be null.");
        }
    }

    public bool EngineCanCalculateDistance() {
        return EngineService.CanCalculateDistance(FromPort, ToPort);
    }
}
