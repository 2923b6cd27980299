/*
 * One segment between two waypoints. Its length and initial bearing are computed once at
 * construction from a rhumb-line or great-circle line. Because the constructor is internal, legs
 * are created inside this assembly, for example by Route.
 */
namespace PortToPort.Model.Rtz
{
    using Zalvedor.Core.Geo;
    using PortToPort.Annotations;

    public class RouteLeg
    {
        public enum LegType
        {
            RhumbLine,
            GreatCircle
        }

        internal RouteLeg([NotNull] WayPoint start, [NotNull] WayPoint end, LegType routeLegType, int legPosition)
        {
            StartPoint = start;
            EndPoint = end;
            LegPosition = legPosition;
            RouteLegType = routeLegType;

            // Both branches read HeadingStart, the bearing at the start point. On a rhumb line
            // that bearing holds along the whole leg; on a great circle it usually changes.
            if (routeLegType == LegType.RhumbLine)
            {
                var geoLine = new GeoLine_Rhumb(StartPoint.Position, EndPoint.Position);
                LegLength = geoLine.Length();
                Bearing = geoLine.HeadingStart;
            }
            else if (routeLegType == LegType.GreatCircle)
            {
                var geoLine = new GeoLine_GreatCircle(StartPoint.Position, EndPoint.Position);
                LegLength = geoLine.Length();
                Bearing = geoLine.HeadingStart;
            }
        }
        [NotNull]
        public WayPoint StartPoint { get; private set; }
        [NotNull]
        public WayPoint EndPoint { get; private set; }
        [NotNull]
        public Distance LegLength { get; private set; }
        [NotNull]
        public Bearing Bearing { get; private set; }        
        public int LegPosition { get; private set; }
        public LegType RouteLegType { get; private set; }
    }
}
