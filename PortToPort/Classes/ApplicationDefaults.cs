using System.Xml.Serialization;

namespace PortToPort.Classes
{
    /// <summary>
    /// The user's saved settings, the root of the defaults XML file. Every part exists from the
    /// start, because some are read before any file is loaded.
    /// </summary>
    public class ApplicationDefaults
    {
        public InstallationDefaults InstallationDefaults { get; set; } = new InstallationDefaults();

        /// <summary>
        /// Worked out afresh at every start, so not saved.
        /// </summary>
        [XmlIgnore]
        public SessionDefaults SessionDefaults { get; set; } = new SessionDefaults();

        public ApplicationOptionsDefaults ApplicationOptionsDefaults { get; set; } = new ApplicationOptionsDefaults();

        public RoutingPointDefaults RoutingPointDefaults { get; set; } = new RoutingPointDefaults();

        public VoyageBuilderDefaults VoyageBuilderDefaults { get; set; } = new VoyageBuilderDefaults();
    }
}
