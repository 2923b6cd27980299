/*
 * Loads GeoJSON feature collections embedded as assembly resources and turns them into shapes,
 * with one public getter per area kind. Each getter passes a resource name and a kind to
 * GetShapes. GetShapes sends piracy data to a flat-line reader and every other kind to a
 * multipolygon reader. Both readers parse the resource with GetJson, copy each feature's
 * properties into a string dictionary and build descriptions from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Reflection;
using Zalvedor.Core.Geo;
using System.IO;

namespace DALRIVIO.Utilities.ShapefileLoader
{
    public partial class ShapefileLoader
    {
        /// <summary>
        /// The kind selects both the parsing path and the description rule; Marpol has no
        /// description case, so its shapes get an empty string.
        /// </summary>
        private enum AreaKind { Eca, Piracy, LoadlineZone, Marpol, ShipReporting };

        public ShapefileLoader()
        {
        }

        public IEnumerable<Shape> GetEcaShapes()
        {
            return GetShapes(Resources.EcaArea, AreaKind.Eca);
        }

        public IEnumerable<Shape> GetPiracyShapes()
        {
            return GetShapes(Resources.Piracy, AreaKind.Piracy);
        }

        public IEnumerable<Shape> GetLoadlineZoneShapes()
        {
            return GetShapes(Resources.LoadlineZone, AreaKind.LoadlineZone);
        }

        public IEnumerable<Shape> GetMarpolShapes()
        {
            return GetShapes(Resources.Marpol, AreaKind.Marpol);
        }

        public IEnumerable<Shape> GetShipReportingAreaShapes()
        {
            return GetShapes(Resources.ShipReportingArea, AreaKind.ShipReporting);
        }

        private IEnumerable<Shape> GetShapes(string resourcePath, AreaKind type)
        {
            if (type == AreaKind.Piracy)
                return GetShapeForRoute(resourcePath);

            return GetShapesFromResource(resourcePath, type);
        }

        /// <summary>
        /// Reads each feature's geometry as one flat array of [lon, lat] positions and makes one
        /// shape per feature, using the trimmed Name property as both name and description.
        /// </summary>
        private IEnumerable<Shape> GetShapeForRoute(string resourcePath)
        {
            var content = GetJson(resourcePath);
            var shapes = new List<Shape>();

            foreach (var feature in content["features"])
            {
                var attributes = new Dictionary<string, string>();

                foreach (JProperty attribute in feature["properties"])
                {
                    attributes.Add(attribute.Name, attribute.Value.ToString());
                }

                var geometryCoords = feature["geometry"]["coordinates"];
                var coordinates = new GeoPoint[geometryCoords.Count()];

                int i = 0;

                foreach (JToken point in geometryCoords)
                {
                    JArray coordinate = (JArray)point;
                    // GeoJSON positions put longitude first, so index 1 is latitude and index 0 is
                    // longitude, both in degrees.
                    coordinates[i] = GeoPoint.FromGeodetic(
                        latGeodetic: (double)coordinate[1],
                        lon: (double)coordinate[0],
                        u: AngleUnits.Degrees);

                    i++;
                }

                var description = GenerateShapeDescription(attributes);

                shapes.Add(new Shape(coordinates, description, description));
            }

            return shapes;
        }

        /// <summary>
        /// Expects geometry nested as polygons, then rings, then positions, and emits one shape per
        /// ring, so a feature with two polygons of one ring each yields two shapes that share its
        /// attributes.
        /// </summary>
        private IEnumerable<Shape> GetShapesFromResource(string resourcePath, AreaKind type)
        {
            var content = GetJson(resourcePath);
            var shapes = new List<Shape>();

            foreach (var feature in content["features"])
            {
                var attributes = new Dictionary<string, string>();

                foreach (JProperty attribute in feature["properties"])
                {
                    attributes.Add(attribute.Name, attribute.Value.ToString());
                }

                // Features for which the attribute filter returns true produce no shapes.
                if (ShouldIgnoreResourceAttributes(attributes, type))
                    continue;

                foreach (JToken polygon in feature["geometry"]["coordinates"])
                {
                    foreach (JArray polygonItem in polygon)
                    {
                        var coordinates = new GeoPoint[polygonItem.Count()];
                        for (int i = 0; i < polygonItem.Count(); i++)
                        {
                            JArray coordinate = (JArray)polygonItem[i];
                            coordinates[i] = GeoPoint.FromGeodetic(
                                latGeodetic: (double)coordinate[1],
                                lon: (double)coordinate[0],
                                u: AngleUnits.Degrees);
                        }

                        var description = GenerateShapeDescription(attributes, type);

                        // Loadline zones also carry the Code property; a feature missing Name, or
                        // Code here, throws KeyNotFoundException.
                        if (type == AreaKind.LoadlineZone)
                            shapes.Add(new LoadlineShape(coordinates, attributes["Name"], description, attributes["Code"]));
                        else
                            shapes.Add(new Shape(coordinates, attributes["Name"], description));
                    }
                }
            }

            return shapes;
        }

        /// <summary>
        /// Reads the named manifest resource of this assembly fully as text; a missing resource
        /// gives a null stream, which StreamReader rejects, and the text must be a JSON object.
        /// </summary>
        private JObject GetJson(string resourcePath)
        {
            using (Stream stream = typeof(ShapefileLoader).GetTypeInfo().Assembly.GetManifestResourceStream(resourcePath))
            {
                var jsonContent = new StreamReader(stream).ReadToEnd();
                return JObject.Parse(jsonContent);
            }
        }

        #region Description Generation

        private string GenerateShapeDescription(Dictionary<string, string> attributes)
        {
            return attributes["Name"].Trim();
        }

        private string GenerateShapeDescription(Dictionary<string, string> attributes, AreaKind type)
        {
            switch (type)
            {
                case AreaKind.Eca:
                    // Flags are read from the property text, so each must parse as a boolean (True
                    // or False, any case); with PSSA and ECA_NOx true the result is "Area is PSSA
                    // ECA NOx", and with no flag set it stays "Area is".
                    string description = "Area is";
                    if (bool.Parse(attributes["PSSA"]))
                        description += " PSSA";

                    if (bool.Parse(attributes["ECA_SO"]))
                        description += " ECA SOx";

                    if (bool.Parse(attributes["ECA_NOx"]))
                        description += " ECA NOx";

                    if (bool.Parse(attributes["HELCOM"]))
                        description += " HELCOM";

                    return description.TrimEnd(',', ' ');
                case AreaKind.LoadlineZone:
                    // Loadline descriptions are the AbZone value and ship reporting descriptions
                    // are the PortName value, both taken as they are.
                    return attributes["AbZone"];
                case AreaKind.ShipReporting:
                    return attributes["PortName"];
                default:
                    return string.Empty;
            }
        }
        #endregion
    }
}
