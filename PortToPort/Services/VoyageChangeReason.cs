namespace PortToPort.Services
{
    /// <summary>
    /// Why the current voyage changed, carried by VoyageChangeArgs.
    /// </summary>
    internal enum VoyageChangeReason
    {
        NewCreated,
        PortsChanged,
        RoutingPointsChanged,
        Calculated,
        VoyageContentChanged = Calculated,
        WeatherChanged
    }
}
