namespace Zalvedor.Core.Shp
{
    /// <summary>
    /// Shape types with their shapefile codes.
    /// </summary>
    public enum ShapeType
    {
        NullShape = 0,
        Point = 1,
        PolyLine = 3,
        Polygon = 5,
        MultiPoint = 8
    }
}
