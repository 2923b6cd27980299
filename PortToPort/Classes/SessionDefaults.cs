namespace PortToPort.Classes
{
    /// <summary>
    /// State of the running session.
    /// </summary>
    public class SessionDefaults
    {
        public bool IsDemo { get; set; }
    }
}
