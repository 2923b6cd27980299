/*
 * Computes the envelope that encloses every item of a sequence of spatial data.
 */
using System.Collections.Generic;

namespace Zalvedor.Core.Geo.SpatialIndexing
{
    public static class SpatialDataExtensions
    {
        public static Envelope GetMinimumBoundingRect<T>(this IEnumerable<T> items) where T : ISpatialData
        {
            // Each item's envelope is unioned into this, so an empty sequence returns EmptyBounds
            // unchanged.
            Envelope res = Envelope.EmptyBounds;
            foreach (T i in items)
                res = i.Envelope.Union(in res);
            return res;
        }
    }
}
