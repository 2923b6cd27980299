using SkiaSharp;

namespace PortToPort.UserControls
{
    /// <summary>
    /// The map colours of the program's own layers: ports, ECA zones, routing points and the voyage.
    /// </summary>
    internal static class PortToPortWvsColorSettings
    {
        public static SKColor PortFill() => new SKColor(200, 0, 0);

        public static SKColor EcaArea() => new SKColor(0, 160, 0, 60);

        public static SKColor EcaEdge() => new SKColor(0, 120, 0);

        public static SKColor OpenRoutingPoint() => new SKColor(0, 200, 0);

        public static SKColor ClosedRoutingPoint() => new SKColor(220, 0, 0);

        public static SKColor GreatCircleLine() => new SKColor(0, 0, 200);

        public static SKColor RhumbLine() => new SKColor(200, 0, 200);

        public static SKColor WaypointFill() => SKColors.White;

        public static SKColor VoyagePortFill() => new SKColor(255, 200, 0);

        public static SKColor WaypointSelectFill() => new SKColor(0, 200, 255);
    }
}
