/*
 * Items held in spatial indexes expose an Envelope, optionally with a typed key.
 */
namespace Zalvedor.Core.Geo.SpatialIndexing
{
    public interface ISpatialData
    {
        Envelope Envelope { get; }
    }

    public interface ISpatialData<TKey> : ISpatialData
    {
        TKey Key { get; }
    }
}
