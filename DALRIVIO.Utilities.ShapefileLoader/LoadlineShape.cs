/*
 * Extends the plain shape with a loadline code string, which is set from the constructor's last
 * argument.
 */
using Zalvedor.Core.Geo;

namespace DALRIVIO.Utilities.ShapefileLoader
{
    public class LoadlineShape : Shape
    {
        public string Code;

        public LoadlineShape(GeoPoint[] coordinates, string shapeName, string description, string loadlineCode) : 
            base(coordinates, shapeName, description)
        {
            Code = loadlineCode;
        }
    }
}
