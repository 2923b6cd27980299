namespace PortToPort.Classes
{
    /// <summary>
    /// The choices of the Application Options window.
    /// </summary>
    public class ApplicationOptionsDefaults
    {
        public bool CheckForUpdatesAtStartup { get; set; } = true;
    }
}
