/*
 * Immutable axis-aligned box that holds minimum and maximum X and Y values and can return its two
 * corners as coordinates.
 */
namespace Zalvedor.Core.Shp
{
    public class ShapeBoundingBox
    {
        public readonly double Xmin;
        public readonly double Ymin;
        public readonly double Xmax;
        public readonly double Ymax;

        public ShapeBoundingBox(double xmin, double ymin, double xmax, double ymax)
        {
            Xmin = xmin;
            Ymin = ymin;
            Xmax = xmax;
            Ymax = ymax;
        }

        /// <summary>
        /// Each read builds a new corner, and the constructor never checks that min is below max.
        /// </summary>
        public ShapeCoordinate Max => new ShapeCoordinate(Xmax, Ymax);
        public ShapeCoordinate Min => new ShapeCoordinate(Xmin, Ymin);
    }
}
