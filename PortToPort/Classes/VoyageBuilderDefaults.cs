namespace PortToPort.Classes
{
    /// <summary>
    /// How the route builder copies a voyage to the clipboard.
    /// </summary>
    public class VoyageBuilderDefaults
    {
        public bool CopyToClipboardIncludePorts { get; set; }

        public bool CopyToClipboardIsFormatted { get; set; }
    }
}
