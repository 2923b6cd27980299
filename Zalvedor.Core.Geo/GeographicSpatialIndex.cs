using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Envelope = Zalvedor.Core.Geo.SpatialIndexing.Envelope;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// An implementation of a spatial index on a geographic basis.  Wrapper for <see cref="RTree{T}"/> that handles
    /// some of the other situations one has to deal with in the geospatial realm wherein coordinates can easily
    /// wrap around the planet.
    /// </summary>
    /// <typeparam name="T">The type of objects to be indexed.</typeparam>
    public class GeographicSpatialIndex<T>
    {
        private struct IndexEntry : SpatialIndexing.ISpatialData<T>, IEquatable<IndexEntry>
        {
            public IndexEntry(T item, Envelope envelope, bool wrapped = false)
            {
                Value = item;
                this.envelope = envelope;
                IsSplitPart = wrapped;
            }

            public readonly T Value;

            public readonly bool IsSplitPart;

            #region ISpatialData<T>

            public T Key => Value;

            private readonly Envelope envelope;
            public Envelope Envelope => envelope;

            #endregion

            #region Equality

            public override bool Equals(object obj)
            {
                if (obj is IndexEntry node)
                    return Equals(node);
                return false;
            }

            /// <summary>
            /// Equality and hashing use only Value and IsSplitPart, never the envelope. Remove and
            /// deduplication therefore match entries by item and split flag alone.
            /// </summary>
            public bool Equals(IndexEntry other) => EqualityComparer<T>.Default.Equals(Value, other.Value) && IsSplitPart == other.IsSplitPart;

            public override int GetHashCode() => ((17 * 23 + EqualityComparer<T>.Default.GetHashCode(Value)) * 23) + IsSplitPart.GetHashCode();

            public static bool operator ==(IndexEntry lhs, IndexEntry rhs) => lhs.Equals(rhs);

            public static bool operator !=(IndexEntry lhs, IndexEntry rhs) => !(lhs == rhs);

            #endregion
        }

        private readonly SpatialIndexing.GenericRTree<T, IndexEntry> innerTree;
        private readonly Func<T, CylRect> bounder;

        /// <summary>
        /// Number of items stored as two halves. Search skips deduplication while this is zero.
        /// </summary>
        private int wrappedCount = 0;



        /// <summary>
        /// Instantiates a new instance of the <see cref="GeographicSpatialIndex{T}"/> class.
        /// </summary>
        /// <param name="bounder">A <see cref="Func{T, TResult}"/> that can be used to infer the <see cref="CylRect"/> 
        /// from the items that will be indexed.</param>
        /// <param name="entriesPerNode">The maximum number of entries in each node of the structure.  This
        /// corresponds to <see cref="RTree{T}.ValueCluster"/> that is the number <c>M</c> in the original
        /// paper on the structure.</param>
        public GeographicSpatialIndex(Func<T, CylRect> bounder, int entriesPerNode = 20)
        {
            this.bounder = bounder;
            innerTree = new SpatialIndexing.GenericRTree<T, IndexEntry>(entriesPerNode);
        }

        /// <summary>
        /// Returns how many envelopes describe the bounds. When EastICU is below WestICU, the rect
        /// is treated as crossing the date line and split into two envelopes; otherwise only first
        /// is set.
        /// </summary>
        private int Wrap(in CylRect bounds, out Envelope first, out Envelope second)
        {
            if (bounds.EastICU < bounds.WestICU)
            {
                // For a west edge of 170 and an east edge of -170 degrees, the halves are [-180,
                // -170] and [170, 180].
                first = new Envelope(-180, bounds.SouthGeodeticDegrees, bounds.EastDegrees, bounds.NorthGeodeticDegrees);
                second = new Envelope(bounds.WestDegrees, bounds.SouthGeodeticDegrees, 180, bounds.NorthGeodeticDegrees);

                return 2;
            }

            first = new Envelope(bounds.WestDegrees, bounds.SouthGeodeticDegrees,
                bounds.EastDegrees, bounds.NorthGeodeticDegrees);
            second = default;
            return 1;
        }

        public void AddRange(IEnumerable<T> ts)
        {
            // Bulk loading is used only on an empty tree; otherwise items are inserted one at a
            // time.
            if (innerTree.Count == 0)
                innerTree.BulkLoad(ts.SelectMany(Enlarge).ToArray());
            else
            {
                foreach(T t in ts)
                    Add(t);
            }
        }

        private IEnumerable<IndexEntry> Enlarge(T item)
        {
            CylRect bounds = bounder(item);

            int envelopeCount = Wrap(bounds, out Envelope first, out Envelope second);

            var res = new IndexEntry(item, first, envelopeCount == 2);

            if (envelopeCount == 1)
            {
                yield return res;
            }
            else if (envelopeCount == 2)
            {
                yield return res;

                // This counter only moves as the sequence is enumerated; AddRange forces it with
                // ToArray.
                this.wrappedCount += 1;

                yield return new IndexEntry(item, second, true);
            }
        }

        public void Add(T item)
        {
            CylRect bounds = bounder(item);

            int envelopeCount = Wrap(bounds, out Envelope first, out Envelope second);

            // The first half also carries the split flag, so both halves of a split item are
            // deduplicated in Search.
            var res = new IndexEntry(item, first, envelopeCount == 2);
            innerTree.Insert(res);

            if (envelopeCount == 2)
            {
                var secondary = new IndexEntry(item, second, true);

                innerTree.Insert(secondary);

                this.wrappedCount += 1;
            }
        }

        public void Remove(T item)
        {
            CylRect bounds = bounder(item);

            int envelopeCount = Wrap(bounds, out Envelope first, out Envelope second);

            // The entries are rebuilt from the bounder, so it must return the same bounds as when
            // the item was added.
            var res = new IndexEntry(item, first, envelopeCount == 2);
            innerTree.Delete(res);

            if (envelopeCount == 2)
            {
                res = new IndexEntry(item, second, true);

                innerTree.Delete(res);
                this.wrappedCount -= 1;
            }
        }

        public void Clear()
        {
            innerTree.Clear();
        }

        public IEnumerable<T> Search(in CylRect bounds)
        {
            int envelopeCount = Wrap(bounds, out Envelope first, out Envelope second);

            var res = innerTree.Search(first);

            if (envelopeCount == 2)
                res = res.Concat(innerTree.Search(second));
            else if (this.wrappedCount == 0)
                return res.Select(_ => _.Value);

            // Deduplication is needed when the query is split or any stored item is split, since
            // one item can then come back from more than one envelope.
            return DisambiguateWrappedResults(res, envelopeCount == 2);
        }

        private IEnumerable<T> DisambiguateWrappedResults(IEnumerable<IndexEntry> collection, bool querySplit)
        {
            HashSet<T> seen = null;
            foreach(IndexEntry node in collection)
            {
                // Split parts are tracked in the set, and every entry is when the query is split,
                // since a wide unsplit entry can meet both halves. Other entries are yielded directly.
                if(node.IsSplitPart || querySplit)
                {
                    if (seen == null)
                        seen = new HashSet<T>();

                    bool isNewItem = seen.Add(node.Value);

                    if (!isNewItem)
                        continue;
                }

                yield return node.Value;
            }
        }
    }
}
