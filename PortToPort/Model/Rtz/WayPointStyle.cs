namespace PortToPort.Model.Rtz
{
    /// <summary>
    /// Whether a waypoint's leg type is that of the leg leaving it or of the leg arriving at it.
    /// </summary>
    public enum WayPointStyle
    {
        RouteLeg,
        PropertiesForPreviousLeg
    }
}
