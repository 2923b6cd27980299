using System.Collections.Generic;

namespace DALRIVIO.Utilities.ShapefileLoader
{
    public partial class ShapefileLoader
    {
        /// <summary>
        /// Manifest names of the GeoJSON files embedded from Embedded/.
        /// </summary>
        private static class Resources
        {
            public const string EcaArea = "DALRIVIO.Utilities.ShapefileLoader.Embedded.EcaArea.geojson";
            public const string Piracy = "DALRIVIO.Utilities.ShapefileLoader.Embedded.Piracy.geojson";
            public const string LoadlineZone = "DALRIVIO.Utilities.ShapefileLoader.Embedded.LoadlineZone.geojson";
            public const string Marpol = "DALRIVIO.Utilities.ShapefileLoader.Embedded.Marpol.geojson";
            public const string ShipReportingArea = "DALRIVIO.Utilities.ShapefileLoader.Embedded.ShipReportingArea.geojson";
        }

        /// <summary>
        /// The ECA file also flags PSSA and HELCOM areas, and a feature with neither ECA_SO nor
        /// ECA_NOx set is no emission control area, so it is skipped. The other kinds carry no flag
        /// to filter on and keep every feature.
        /// </summary>
        private bool ShouldIgnoreResourceAttributes(Dictionary<string, string> attributes, AreaKind type)
        {
            if (type == AreaKind.Eca)
                return !bool.Parse(attributes["ECA_SO"]) && !bool.Parse(attributes["ECA_NOx"]);

            return false;
        }
    }
}
