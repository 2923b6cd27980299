/*
 * Lets an object report its extent as a CylRect bounding box.
 */
namespace Zalvedor.Core.Geo
{
    public interface ISpatialObject
    {
        CylRect BoundingBox { get; }
    }
}
