using System.Collections.Generic;
using System.Linq;

using DALRIVIO.Navvie;

using PortToPort.Services;

namespace PortToPort.Model
{
/// <summary>
/// A class extending the standard VoyageLeg where the coordinates are retrieved from a lookup.
/// </summary>
public class LookupVoyageLeg : VoyageLeg
{
  public LookupVoyageLeg(Port fromPort, Port toPort) : base(fromPort, toPort) { }

  public int LookupId { get; set; }

  public override CalculateResult Calculate()
  {
    // While IsCalculated holds, the stored result is returned and the route is not scanned again.
    if (IsCalculated)
      return CalculateResult;

    // The user flag of each point is read from this leg's current waypoints by name, so the scan
    // has to happen before the leg is cleared and refilled below.
    var ecaZoneDistances = EngineService.ScanUserRouteForEca(ConvertToUserWaypoints(), out var waypoints);
    // The total is the sum of each point's distance to the previous one, e.g. 120 and 80 give 200.
    var distance         = waypoints.Sum(wp => wp.DistanceToPrevious);

    CalculateResult = new CalculateResult(distance, ecaZoneDistances, waypoints);
    FullWaypoints   = ConvertWaypoints(waypoints);

    // The leg keeps only the simplified points, while FullWaypoints keeps every point.
    Clear();
    AddRange(ConvertWaypoints(VoyageLeg.Simplify(waypoints)));

    return CalculateResult;
  }

  private IEnumerable<UserWaypoint> ConvertToUserWaypoints()
  {
    foreach (var waypoint in FullWaypoints)
    {
      // Matching is by name, so any point sharing a name with a leg waypoint is flagged.
      var isUserInputed =
          this.Any(w => w.Name == waypoint.Name);

      yield return new UserWaypoint(
          waypoint.GreatCircleToPrevious,
          waypoint.Position,
          waypoint.Name,
          isUserInputed);
    }
  }

  /// <summary>
  /// Load a S124 LookupService, FetchWaypointsForSearchQuery result into a VoyageLeg.
  /// </summary>
  /// <param name="lookupId"></param>
  /// <param name="lookupWaypoints"></param>
  public void LoadFromLookup(int lookupId, List<LookupWaypoint> lookupWaypoints)
  {
    LookupId = lookupId;
    Clear();
    FullWaypoints.Clear();

    // The LookupWaypoint list contain the complete list of waypoints. Only some of those
    //  are userdefined waypoints. Create new waypoints in order to do some clean-up of the
    //  waypoint names.
    foreach (var lookupWaypoint in lookupWaypoints)
    {
      var isUserInputed = false;
      var name          = lookupWaypoint.Name;
      // Only six-character names can be user input; all others stay internal with their lookup
      // name.
      if (lookupWaypoint.Name.Length == 6)
      {
        if (lookupWaypoint.Name.StartsWith("CP") || lookupWaypoint.Name.StartsWith("RP") ||
            lookupWaypoint.Name.StartsWith("SP"))
        {
          // This waypoint is user inputted.
          isUserInputed = true;

          if (!string.IsNullOrEmpty(lookupWaypoint.Remarks))
          {
            name = lookupWaypoint.Remarks;
          }
        }

        // Any six-character name not starting with "WP #" counts as user input, and non-empty
        // Remarks replace the name.
        if (!lookupWaypoint.Name.StartsWith("WP #"))
        {
          isUserInputed = true;

          if (!string.IsNullOrEmpty(lookupWaypoint.Remarks))
          {
            name = lookupWaypoint.Remarks;
          }
        }
      }

      var waypoint = new Waypoint
      {
          Name                = name,
          Position            = lookupWaypoint.Position,
          GreatCircleToPrevious = lookupWaypoint.Flags.IsGC
      };


      // The same instance is placed in both lists.
      if (isUserInputed) Add(waypoint);
      FullWaypoints.Add(waypoint);
    }

    Calculate();
  }
}
}
