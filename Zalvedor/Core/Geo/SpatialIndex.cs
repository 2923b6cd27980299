using System.Collections.Generic;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// A spatial index of objects by their bounding boxes, on top of GeographicSpatialIndex. The
    /// bounds given at construction are those every added object lies within; the index grows by
    /// itself and needs no more.
    /// </summary>
    internal class SpatialIndex<T> where T : ISpatialObject
    {
        readonly GeographicSpatialIndex<T> index = new GeographicSpatialIndex<T>(item => item.BoundingBox);

        public SpatialIndex(CylRect bounds)
        {
        }

        public void Add(T item)
        {
            index.Add(item);
        }

        public IEnumerable<T> PossiblyIntersecting(ref CylRect box)
        {
            return index.Search(in box);
        }
    }
}
