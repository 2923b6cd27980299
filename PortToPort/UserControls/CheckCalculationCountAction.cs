namespace PortToPort.UserControls
{
    /// <summary>
    /// What a CheckCalculationCountArgs reports. No code names a member yet.
    /// </summary>
    public enum CheckCalculationCountAction
    {
    }
}
