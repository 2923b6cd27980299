/*
 * A named route point. Position and leg type are fixed at construction, while Id can be replaced
 * through SetId. Cross-track limits and safe depth are optional and can be assigned later.
 */
namespace PortToPort.Model.Rtz
{
    using Zalvedor.Core.Geo;
    using PortToPort.Annotations;


    public class WayPoint
    {
        public WayPoint([NotNull] string name, [NotNull] string id, GeoPoint position, RouteLeg.LegType legType)
        {
            Name = name;
            Id = id;
            Position = position;
            LegType = legType;
        }

        [NotNull]
        public GeoPoint Position { get; private set; }
        [NotNull]
        public string Name { get; private set; }
        [NotNull]
        public string Id { get; private set; }
        /// <summary>
        /// Both cross-track distances start as Distance.Invalid until assigned. SafeDepth has no
        /// initializer despite its NotNull mark.
        /// </summary>
        [NotNull]
        public Distance PortXte { get; set; } = Distance.Invalid;
        [NotNull]
        public Distance StbXte { get; set; } = Distance.Invalid;
        [NotNull]
        public Distance SafeDepth { get; set; }
        public RouteLeg.LegType LegType { get; private set; }

        public void SetId([NotNull] string id)
        {
            Id = id;
        }
    }

    
}
