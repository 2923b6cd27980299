/*
 * Holds one named ring of geographic points with a description; the constructor stores the array
 * reference as given and checks no argument.
 */
using Zalvedor.Core.Geo;

namespace DALRIVIO.Utilities.ShapefileLoader
{
    public class Shape
    {
        public GeoPoint[] Coordinates;
        public string Name;
        public string Description;

        public Shape(GeoPoint[] coordinates, string shapeName, string description)
        {
            Coordinates = coordinates;
            Name = shapeName;
            Description = description;
        }
    }
}
