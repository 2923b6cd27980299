using System;

using Zalvedor.Core.Geo;

namespace Zalvedor.Core.Shp
{
    public class ShapeCoordinateTransform
    {
        private Func<ShapeCoordinate, GeoPoint> _coordinateTransformation;
        private Func<ShapeBoundingBox, CylRect> _bboxTransformation;

        /// <summary>
        /// Bounding boxes go through the same point conversion, applied to their two corners.
        /// </summary>
        public ShapeCoordinateTransform(Func<ShapeCoordinate, GeoPoint> coordinateTransformation)
            : this(coordinateTransformation, CreateBoundingBoxTransformer(coordinateTransformation))
        {
        }

        public ShapeCoordinateTransform(Func<ShapeCoordinate, GeoPoint> coordinateTransformation,
                                        Func<ShapeBoundingBox, CylRect> bboxTransformation)
        {
            _coordinateTransformation = coordinateTransformation;
            _bboxTransformation = bboxTransformation;
        }

        /// <summary>
        /// Only the Min and Max corners are converted, and the rectangle is built from those two
        /// points.
        /// </summary>
        private static Func<ShapeBoundingBox, CylRect> CreateBoundingBoxTransformer(Func<ShapeCoordinate, GeoPoint> coordinateTransformation)
            => (bbox) => new CylRect(coordinateTransformation(bbox.Min), coordinateTransformation(bbox.Max));

        /// <summary>
        /// Y is the latitude, limited to plus or minus MaxLatRadians. X is the longitude, limited
        /// to plus or minus MaxLonRadians. Values outside these ranges are limited rather than rejected.
        /// </summary>
        private static readonly ShapeCoordinateTransform _wgs84 = new ShapeCoordinateTransform(coordinate =>
            GeoPoint.FromGeodetic(MathX.Limit(coordinate.Y, -GeoArc.MaxLatRadians, GeoArc.MaxLatRadians), //y: first as is the dimension
                                    MathX.Limit(coordinate.X, -GeoArc.MaxLonRadians, GeoArc.MaxLonRadians), //x: second
                                    AngleUnits.Radians));

        public static ShapeCoordinateTransform WGS84 { get => _wgs84; }

        public GeoPoint Transform(ShapeCoordinate arg) => _coordinateTransformation(arg);
        public CylRect Transform(ShapeBoundingBox arg) => _bboxTransformation(arg);
    }
}
