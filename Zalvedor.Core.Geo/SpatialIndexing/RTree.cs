/*
 * Specialises the generic R-tree with its own Entry struct, which pairs a key with its Envelope,
 * so callers can insert and query with just a key and an envelope.
 */
using System.Collections.Generic;

namespace Zalvedor.Core.Geo.SpatialIndexing
{
    public class RTree<TKey> : GenericRTree<TKey, RTree<TKey>.Entry>
    {
        public RTree() { }
        public RTree(IEqualityComparer<TKey> comparer) : base(comparer) { }

        public void Insert(TKey key, Envelope env)
        {
            Entry item = new Entry(key, env);
            this.Insert(in item);
        }


        /// <summary>
        /// A point query is an envelope search whose envelope is built from x and y repeated, so it
        /// has no extent.
        /// </summary>
        public IEnumerable<Entry> Search(double x, double y) => Search(new Envelope(x, y, x, y));

        public struct Entry : ISpatialData<TKey>
        {
            private readonly TKey _key;
            private readonly Envelope _env;

            public Entry(TKey key, Envelope env)
            {
                _key = key;
                _env = env;
            }

            public TKey Key => _key;
            public Envelope Envelope => _env;
            public override string ToString() => $"{Key.ToString()}, {Envelope}";
        }
    }
}
