/*
 * Holds a voyage as an ordered port list plus the legs between consecutive ports, and totals their
 * calculated results. Every port edit calls BuildLegs, which rebuilds the legs, reuses old ones
 * whose PortId pair matches, and marks a calculated voyage stale. Calculate runs each leg's own
 * calculation and sums the distances and emission control area distances. It then sets the voyage
 * current, resets speeds, chains arrival times from leg to leg and derives the loadline zone
 * summaries. A private lock guards clearing, calculating and swapping the leg list; edits to Ports
 * run outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DALRIVIO.Navvie;
using Zalvedor.Core.Geo;
using PortToPort.Services;
using Telerik.Windows.Controls;

namespace PortToPort.Model;

public class Voyage : List<VoyageLeg>
{
    public List<Port> Ports { get; private set; } = new();
    public bool UseAntipiracyRouting = true;
    public bool UseEnvNavRefRouting = true;
    /// <summary>
    /// These three summaries are set to "not scanned" at the start of every calculation, and stay
    /// so when the voyage has no legs.
    /// </summary>
    public string InitialLoadlineZone { get; private set; } = "";
    public string GoverningLoadlineZone { get; private set; } = "";
    public string LoadlineZonesCrossed { get; private set; } = "";
    private readonly object _lock = new();
    /// <summary>
    /// Speed written into the voyage's and every leg's duration item on each calculation, replacing
    /// any speed set before it.
    /// </summary>
    private const double DefaultSpeed = 13.5;

    #region State Properties

    /// <summary>
    /// Empty and NoValidVoyage have the same value as Uncalculated, so comparisons and switches
    /// cannot tell the three apart.
    /// </summary>
    public enum VoyageState {
        Uncalculated,
        CalculatedAndCurrent,
        CalculatedButStale,
        // The screens' names for a voyage that holds no calculated route.
        Empty = Uncalculated,
        NoValidVoyage = Uncalculated
    }
    /// <summary>
    /// Calculate moves it to CalculatedAndCurrent, Invalidate to CalculatedButStale, and
    /// ClearVoyage back to Uncalculated.
    /// </summary>
    public VoyageState State { get; private set; }
    public double Distance { get; set; }
    public double DistanceExcludingCanals { get; set; }
    public SecaDistances SecaDistances { get; set; }
    public RoutingPoints RoutingPoints { get; set; }
    public TimeSpan SteamTime { get; set; }
    public double Speed { get; set; }
    public VoyageDurationItem VoyageDurationItem { get; set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Starts from the engine's default routing points; BuildLegs passes RoutingPoints.Copy() to
    /// every newly created leg.
    /// </summary>
    public Voyage() {
        RoutingPoints = EngineService.GetDefaultRoutingPoints();
        VoyageDurationItem = new VoyageDurationItem(this);
    }

    #endregion

    #region Methods

    #region Port management

    public void AddPort(Port port)
    {
        Ports.Add(port);
        BuildLegs();
    }

    /// <summary>
    /// selectedIndex may range from 0 to Ports.Count; the port lands before the one now at that
    /// index.
    /// </summary>
    internal void AddPort(Port port, int selectedIndex) {
        Ports.Insert(selectedIndex, port);
        BuildLegs();
    }

    public void ClearVoyage() {
        lock (_lock) ClearVoyage_Internal();
    }

    /// <summary>
    /// Clears both the legs and the ports directly, so there is nothing for BuildLegs to rebuild.
    /// </summary>
    private void ClearVoyage_Internal() {
        Clear();
        Ports = new List<Port>();
        State = VoyageState.Uncalculated;
        Distance = 0;
        SecaDistances = new SecaDistances();
    }

    /// <summary>
    /// selectedIndex must be at least 1, or the read of the port above throws.
    /// </summary>
    public void MovePortUp(int selectedIndex) {
        var temp = Ports[selectedIndex - 1];
        Ports[selectedIndex - 1] = Ports[selectedIndex];
        Ports[selectedIndex] = temp;
        BuildLegs();
    }

    /// <summary>
    /// selectedIndex must be below Ports.Count - 1, or the read of the port below throws.
    /// </summary>
    public void MovePortDown(int selectedIndex) {
        var temp = Ports[selectedIndex + 1];
        Ports[selectedIndex + 1] = Ports[selectedIndex];
        Ports[selectedIndex] = temp;
        BuildLegs();
    }

    public void DeletePort(int selectedIndex) {
        Ports.RemoveAt(selectedIndex);
        BuildLegs();
    }

    public Port FromPort => Ports.FirstOrDefault();

    /// <summary>
    /// With a single port, FromPort is that port and ToPort is null, so a destination needs at
    /// least two ports.
    /// </summary>
    public Port ToPort => Ports.Count < 2 ? null : Ports.Last();

    /// <summary>
    /// True until two ports exist, and again after any edit that leaves fewer than two.
    /// </summary>
    public bool Legless => Count < 1;

    public List<Waypoint> Waypoints
    {
        get
        {
            // Builds a new list on every get: the first leg's waypoints, then each later leg's
            // waypoints without its first one. Travelled and remaining are recomputed across the
            // whole voyage; with Distance 100 and gaps of 0, 40 and 60, they run 0, 40, 100 and
            // 100, 60, 0.
            if (!this.Any()) return new List<Waypoint>();
            var wpts = this.First().Concat(this.Skip(1).SelectMany(leg => leg.Skip(1))).ToList();
            double wptDistanceTravelled = 0;
            double wptDistanceRemaining = Distance;
            List<Waypoint> result = new List<Waypoint>();
            foreach (var wpt in wpts)
            {
                wptDistanceTravelled += wpt.WptDistanceToPrevious;
                wptDistanceRemaining -= wpt.WptDistanceToPrevious;
                // Copies are made so the voyage-wide travelled and remaining figures do not
                // overwrite each leg's own figures.
                var newWpt = new Waypoint
                {
                    Name = wpt.Name, Position = wpt.Position, GreatCircleToPrevious = wpt.GreatCircleToPrevious,
                    WptDistanceToPrevious = wpt.WptDistanceToPrevious,
                    WptDistanceTravelled = wptDistanceTravelled, WptDistanceRemaining = wptDistanceRemaining,
                    WptSeca = wpt.WptSeca, WptLoadline = wpt.WptLoadline, WptPiracy = wpt.WptPiracy,
                    WptMarpol = wpt.WptMarpol
                };
                result.Add(newWpt);
            }

            return result;
        }
    }

    #endregion

    public void Calculate() {
        lock (_lock) Calculate_Internal();
    }

    private void Calculate_Internal() {
        // Totals are zeroed first so that a repeated calculation does not add onto the previous
        // sums.
        Distance = 0;
        DistanceExcludingCanals = 0;
        SecaDistances = new SecaDistances();

        foreach (var leg in this) {
            CalculateLeg(leg);
            // Each leg gets a new duration item after its own calculation, replacing the one made
            // in its constructor.
            leg.VoyageDurationItem = new VoyageDurationItem(leg);
        }

        // Reached only once every leg has calculated; an unknown ECA zone throws before this point
        // and leaves the state unchanged.
        State = VoyageState.CalculatedAndCurrent;

        this.VoyageDurationItem = new VoyageDurationItem(this);
        ResetVoyageDurationItems();
        CalculateLoadlineZoneInformation();
    }

    /// <summary>
    /// Sums each waypoint's incoming segment distance per loadline zone. The zone with the largest
    /// sum governs, and a tie goes to the zone met first, because OrderByDescending keeps input
    /// order for equal keys.
    /// </summary>
    private void CalculateLoadlineZoneInformation() {
        InitialLoadlineZone = "not scanned";
        GoverningLoadlineZone = "not scanned";
        LoadlineZonesCrossed = "not scanned";
        Dictionary<string, double> zonesAndDistances = new();
        if (!Legless) {
            var initialZone = this[0][0].WptLoadline;
            // A first waypoint with no zone leaves all three summaries as "not scanned".
            if (initialZone == "") return;
            InitialLoadlineZone = initialZone;

            foreach (var leg in this)
            {
                foreach (var wpt in leg)
                {
                    var zone = wpt.WptLoadline;
                    // A boundary waypoint reads "Exit A, Enter B", and its distance is credited to
                    // A. For "Exit Summer, Enter Tropical" the comma is at 11, so Substring(5, 6)
                    // gives "Summer". Text with no name before the comma is kept whole.
                    if (zone.Contains("Exit ") && zone.IndexOf(",", StringComparison.Ordinal) > 5)
                        zone = zone.Substring(5, zone.IndexOf(",", StringComparison.Ordinal) - 5);             
                    if (!zonesAndDistances.ContainsKey(zone)) zonesAndDistances.Add(zone, 0);
                    zonesAndDistances[zone] += wpt.WptDistanceToPrevious;
                }
            }

            GoverningLoadlineZone = zonesAndDistances.OrderByDescending(x => x.Value).First().Key;
            // Every zone met, largest distance first, joined by a comma and a space.
            LoadlineZonesCrossed = string.Join(", ", zonesAndDistances.OrderByDescending(x => x.Value).Select(x => x.Key));
        }
    }

    /// <summary>
    /// False for an uncalculated voyage, which needs a first calculation rather than a
    /// recalculation.
    /// </summary>
    public bool RecalculationRequired => State == VoyageState.CalculatedButStale;

    /// <summary>
    /// Adds the leg's result onto the voyage totals, which Calculate_Internal zeroes beforehand.
    /// </summary>
    private void CalculateLeg(VoyageLeg modelVoyageLeg) {
        CalculateResult calculateResult = modelVoyageLeg.Calculate();
        Distance += calculateResult.Distance;
        DistanceExcludingCanals += calculateResult.DistanceExcludingCanals;
        AddEcaDistancesToVoyage(calculateResult.EcaZoneDistances);
    }

    private void AddEcaDistancesToVoyage(IEnumerable<EcaZoneDistance> ecaZoneDistances) {
        if (ecaZoneDistances == null) return;

        // Only emission control area entries count; other zone types in the result are ignored. An
        // ECA name not listed below throws and stops the calculation.
        foreach (EcaZoneDistance ecaZoneDistance in ecaZoneDistances.Where(zd => zd.Zone.ZoneType == ZoneType.EmissionControlArea)) {
            switch (ecaZoneDistance.Zone.Name) {
                case "Baltic Sea area": SecaDistances.DistanceInBalticZone += ecaZoneDistance.Distance; break;
                case "California": SecaDistances.DistanceInCaliforniaZone += ecaZoneDistance.Distance; break;
                case "North Sea area": SecaDistances.DistanceInNorthSeaZone += ecaZoneDistance.Distance; break;
                case "North American area - East": SecaDistances.DistanceInUsEcaEastZone += ecaZoneDistance.Distance; break;
                case "North American area - West": SecaDistances.DistanceInUsEcaWestZone += ecaZoneDistance.Distance; break;
                case "North American area - Hawaii": SecaDistances.DistanceInUsHawaiiIslandsZone += ecaZoneDistance.Distance; break;
                case "United States Caribbean Sea area": SecaDistances.DistanceInUsIslandsZone += ecaZoneDistance.Distance; break;
                // Both Chinese areas add into the one China total.
                case "Chinese Inland River areas":
                case "Chinese Hainan area":
                    SecaDistances.DistanceInChinaZone += ecaZoneDistance.Distance; break;
                case "Republic of Korea": SecaDistances.DistanceInKoreaZone += ecaZoneDistance.Distance; break;
                default: throw new Exception("Unexpected ECA Zone: " + ecaZoneDistance.Zone.Name);
            }
        }
    }

    public void Invalidate() {
        // Only a current voyage with legs turns stale; an uncalculated voyage stays uncalculated,
        // and a stale one stays stale.
        if (State == VoyageState.CalculatedAndCurrent && !Legless) State = VoyageState.CalculatedButStale;
    }

    /// <summary>
    /// Rebuilds the legs based on the ports. Uses any existing VoyageLeg from the current voyage where the ports match.
    /// </summary>
    private void BuildLegs() {
        // Invalidate runs before and after the rebuild, so Legless is judged on the old legs and
        // then on the new ones: a voyage with legs on either side becomes stale.
        Invalidate();
        List<VoyageLeg> newLegs = new();
        // N ports give N - 1 legs, and zero or one port gives none.
        for (int i = 0; i < Ports.Count - 1; i++) {
            Port fromPort = Ports[i];
            Port toPort = Ports[i + 1];
            // Reusing a leg with the same PortId pair keeps its calculated result and duration
            // item. A leg is reused once, so a pair that occurs twice gets two leg instances.
            VoyageLeg matchingExistingLeg = FindMatchingExistingLeg(fromPort, toPort, newLegs);
            if (matchingExistingLeg != null)
                newLegs.Add(matchingExistingLeg);
            else {
                // CreateVoyageLeg decides whether an engine-routed leg or a lookup leg is built
                // for this pair.
                VoyageLeg newVoyageLeg = VoyageLeg.CreateVoyageLeg(fromPort, toPort, RoutingPoints.Copy());
                newLegs.Add(newVoyageLeg);
            }
        }
        // Only the swap of the leg lists is locked, so Calculate, which takes the same lock, never
        // walks a half-filled voyage.
        lock (_lock) {
            Clear();
            AddRange(newLegs);
        }
        Invalidate();
    }

    /// <summary>
    /// Works on VoyageService.Voyage and its legs: every speed becomes DefaultSpeed, every weather
    /// factor 0 and every port delay zero.
    /// </summary>
    private void ResetVoyageDurationItems() {
        VoyageService.Voyage.VoyageDurationItem.Speed = DefaultSpeed;
        VoyageService.Voyage.VoyageDurationItem.WeatherFactor = 0;
        VoyageService.Voyage.VoyageDurationItem.InPortDelay = TimeSpan.Zero;
        VoyageService.Voyage.VoyageDurationItem.FromPortName = FromPort?.Name;
        VoyageService.Voyage.VoyageDurationItem.FromPosition = FromPort?.Position;
        VoyageService.Voyage.VoyageDurationItem.ToPortName = ToPort?.Name;
        VoyageService.Voyage.VoyageDurationItem.ToPosition = ToPort?.Position;

        VoyageService.Voyage.ForEach(leg => {
            leg.VoyageDurationItem.Speed = DefaultSpeed;
            leg.VoyageDurationItem.WeatherFactor = 0;
            leg.VoyageDurationItem.InPortDelay = TimeSpan.Zero;
        });

        // With no ports, the start time is taken in UTC.
        var timeZone = FromPort?.TimeZone ?? TimeZoneInfo.Utc;
        
        // The first departure is the current time, expressed in the from port's time zone.
        var dtInTimeZone = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.Utc, timeZone);
        VoyageService.Voyage.VoyageDurationItem.FromPortArrival = new DateTimeInTimeZone(dtInTimeZone, timeZone);
        
        // Each leg starts at the previous leg's Eta, expressed in its own from port's time zone,
        // so the legs must be walked in order; with legs A then B, B starts at A's Eta.
        DateTime tempDateTime = VoyageService.Voyage.VoyageDurationItem.FromPortArrival.DateTime;
        foreach (var leg in VoyageService.Voyage)
        {
            leg.VoyageDurationItem.FromPortArrival = new DateTimeInTimeZone(tempDateTime, leg.FromPort.TimeZone);
            tempDateTime = leg.VoyageDurationItem.Eta.DateTime;
        }
    }

    #endregion

    #region Private Methods

    private VoyageLeg FindMatchingExistingLeg(Port fromPort, Port toPort, List<VoyageLeg> legsTaken)
    {
        // Matches both ends by PortId and skips legs already in legsTaken.
        return this.FirstOrDefault(x => x.FromPort.PortId == fromPort.PortId && x.ToPort.PortId == toPort.PortId && !legsTaken.Contains(x));
    }
    #endregion
}
