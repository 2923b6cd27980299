using System.Collections.Generic;

namespace Zalvedor.Core.Shp
{
    /// <summary>
    /// One record of a shapefile as read: its number, its type, its points part by part in the
    /// file's units, and its box (null when the record has none).
    /// </summary>
    public class ShapeRecord
    {
        public ShapeRecord(int recordNumber, ShapeType type, IEnumerable<IEnumerable<ShapeCoordinate>> coordinates, ShapeBoundingBox boundingBox)
        {
            RecordNumber = recordNumber;
            Type = type;
            Coordinates = coordinates;
            BoundingBox = boundingBox;
        }

        public int RecordNumber { get; }
        public ShapeType Type { get; }
        public IEnumerable<IEnumerable<ShapeCoordinate>> Coordinates { get; }
        public ShapeBoundingBox BoundingBox { get; }

        public ShapeFeature AsFeature(ShapeCoordinateTransform transform) => new ShapeFeature(this, transform);
    }
}
