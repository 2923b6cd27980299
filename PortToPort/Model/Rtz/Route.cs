/*
 * Builds a route from ordered waypoints, with one RouteLeg per consecutive pair and a running
 * total of the leg lengths. Legs are derived at construction. AddWayPoint then appends a point
 * together with a leg numbered one past the last leg. WayPointStyle decides whether each leg takes
 * its type from its end or start waypoint.
 */
namespace PortToPort.Model.Rtz
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Zalvedor.Core.Geo;
    using PortToPort.Annotations;

    public class Route
    {
        private WayPointStyle _wayPointStyle;

        public Route(IEnumerable<WayPoint> wayPoints, WayPointStyle wayPointStyle) : this(wayPoints.ToList(), wayPointStyle)
        {            
        }

        public Route(List<WayPoint> wayPoints, WayPointStyle wayPointStyle)
        {
            _wayPointStyle = wayPointStyle;
            // Three waypoints yield legs 0 and 1. With fewer than two there would be no leg, and
            // AddWayPoint relies on RouteLegs.Last().
            if (wayPoints.Count < 2)
            {
                throw new ArgumentException("Route must be created with at least two waypoints");
            }

            Name = "";
            RouteLegs = new List<RouteLeg>();
            TotalDistance = new Distance(0.0, Distance.Units.Meters);
            // The list is stored by reference, so AddWayPoint also grows the list the caller
            // passed in.
            WayPoints = wayPoints;
            CreateRouteLegs();
        }

        public string Name { get; set; }
        [NotNull]
        public Distance TotalDistance { get; private set; }
        [NotNull]
        public List<RouteLeg> RouteLegs { get; private set; }
        [NotNull]
        public List<WayPoint> WayPoints { get; private set; }

        public void AddWayPoint([NotNull] WayPoint wayPoint, RouteLeg.LegType routeLegType)
        {
            var newLeg = new RouteLeg(WayPoints.Last(), wayPoint, routeLegType, RouteLegs.Last().LegPosition + 1);

            RouteLegs.Add(newLeg);
            TotalDistance += newLeg.LegLength;
            WayPoints.Add(wayPoint);
        }

        private void CreateRouteLegs()
        {
            WayPoint previousWayPoint = null;
            var legPosition = 0;
            foreach (var wayPoint in WayPoints)
            {
                if (previousWayPoint != null)
                {
                    // With the RouteLeg style, a leg takes its type from its end waypoint; with
                    // any other style it takes it from its start waypoint.
                    var legType = _wayPointStyle == WayPointStyle.RouteLeg ? wayPoint.LegType : previousWayPoint.LegType;
                    var newLeg = new RouteLeg(previousWayPoint, wayPoint, legType, legPosition);

                    RouteLegs.Add(newLeg);
                    TotalDistance += newLeg.LegLength;
                    ++legPosition;
                }
                previousWayPoint = wayPoint;
            }
        }
    }
}
