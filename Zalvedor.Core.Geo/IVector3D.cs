/*
 * Read-only access to the three components of a vector.
 */
namespace Zalvedor.Core.Geo
{
    public interface IVector3D<T>
    {
        T X { get; }
        T Y { get; }
        T Z { get; }
    }
}
