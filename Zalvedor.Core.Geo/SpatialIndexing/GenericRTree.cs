/*
 * Keeps entries in a tree of nodes whose cached envelopes cover everything below them. Insert
 * walks down through ChooseSubtree, remembering the path, adds the entry to a leaf, then walks the
 * path back up, widening each envelope and handing overfull nodes to Split, which uses ChooseCut
 * on each axis; a root split adds a level at the top. Search descends with an explicit stack and
 * prunes by envelope. Delete recurses to the matching leaf, recalculates bounds on the way back
 * and collapses the root. The root, Count and the two fill limits are the state these share.
 */
using System;
using System.Collections.Generic;

namespace Zalvedor.Core.Geo.SpatialIndexing
{
    /// <summary>
    /// An R*-tree of entries that carry their own envelope and key. Insertion descends by least
    /// overlap enlargement just above the leaves and least area enlargement higher up; a full
    /// node splits along the axis with the smaller margin sum, at the cut with the least overlap,
    /// then the least area. Delete finds an entry by key and identical envelope.
    /// </summary>
    public class GenericRTree<TKey, TEntry> where TEntry : ISpatialData<TKey>
    {
        /// <summary>
        /// Which of Entries or Children exists is fixed by the constructor, so a node stays a leaf
        /// or an inner node for its whole life.
        /// </summary>
        private sealed class Node
        {
            public readonly List<TEntry> Entries;
            public readonly List<Node> Children;
            public Envelope Envelope = Envelope.EmptyBounds;

            public Node(bool leaf)
            {
                if (leaf)
                    Entries = new List<TEntry>();
                else
                    Children = new List<Node>();
            }

            public bool IsLeaf => Entries != null;

            public int Count => IsLeaf ? Entries.Count : Children.Count;

            public Envelope EnvelopeAt(int i) => IsLeaf ? Entries[i].Envelope : Children[i].Envelope;

            /// <summary>
            /// Rebuilds the envelope from scratch, since Union only grows it and removals or splits
            /// must be able to shrink it.
            /// </summary>
            public void Recalculate()
            {
                Envelope = Envelope.EmptyBounds;
                for (int i = 0; i < Count; i++)
                    Envelope = Envelope.Union(EnvelopeAt(i));
            }
        }

        private readonly int maxEntries;
        private readonly int minEntries;
        private readonly IEqualityComparer<TKey> comparer;
        private Node root = new Node(true);

        public GenericRTree() : this(9, EqualityComparer<TKey>.Default) { }

        public GenericRTree(IEqualityComparer<TKey> comparer) : this(9, comparer) { }

        /// <param name="maxEntries">Entries per node, M in the original paper.</param>
        public GenericRTree(int maxEntries) : this(maxEntries, EqualityComparer<TKey>.Default) { }

        private GenericRTree(int maxEntries, IEqualityComparer<TKey> comparer)
        {
            // Example: 9 gives a minimum of ceil(3.6) = 4; a request of 2 is raised to 4, with a
            // minimum of ceil(1.6) = 2, so a split of 5 still leaves 2 on each side.
            this.maxEntries = Math.Max(4, maxEntries);
            minEntries = Math.Max(2, (int)Math.Ceiling(this.maxEntries * 0.4));
            this.comparer = comparer;
        }

        /// <summary>
        /// Counts entries, not nodes; only Insert, Delete and Clear change it.
        /// </summary>
        public int Count { get; private set; }

        public void Clear()
        {
            root = new Node(true);
            Count = 0;
        }

        /// <summary>
        /// Inserts the items one by one.
        /// </summary>
        public void BulkLoad(TEntry[] items)
        {
            foreach (var item in items)
                Insert(item);
        }

        public void Insert(in TEntry item)
        {
            var envelope = item.Envelope;
            // The root-to-leaf path stands in for parent links on the way back up.
            var path = new List<Node> { root };
            // ChooseSubtree reads Children[0], so every inner node must keep a child; Delete keeps
            // this by dropping emptied children and replacing an empty root.
            while (!path[path.Count - 1].IsLeaf)
                path.Add(ChooseSubtree(path[path.Count - 1], envelope));
            path[path.Count - 1].Entries.Add(item);
            Count++;

            for (int i = path.Count - 1; i >= 0; i--)
            {
                var node = path[i];
                node.Envelope = node.Envelope.Union(envelope);
                // A node holds up to maxEntries and splits at maxEntries + 1.
                if (node.Count <= maxEntries)
                    continue;
                var sibling = Split(node);
                // The parent gains the sibling and is checked for overflow on the next turn, so
                // splits can climb to the root.
                if (i > 0)
                {
                    path[i - 1].Children.Add(sibling);
                }
                else
                {
                    // The tree grows only here, at the top, so all leaves stay at one depth.
                    root = new Node(false);
                    root.Children.Add(node);
                    root.Children.Add(sibling);
                    root.Recalculate();
                }
            }
        }

        private static Node ChooseSubtree(Node node, in Envelope envelope)
        {
            // Every child sits on one level, so the first child tells whether all are leaves.
            bool aboveLeaves = node.Children[0].IsLeaf;
            Node best = null;
            double bestOverlap = double.MaxValue, bestEnlargement = double.MaxValue, bestArea = double.MaxValue;
            foreach (var child in node.Children)
            {
                var enlarged = child.Envelope.Union(envelope);
                double overlap = 0;
                // Sums how much this child's overlap with each sibling would grow if widened;
                // higher up it stays 0, so enlargement and then area decide.
                if (aboveLeaves)
                {
                    foreach (var other in node.Children)
                        if (other != child)
                            overlap += enlarged.IntersectionArea(other.Envelope) - child.Envelope.IntersectionArea(other.Envelope);
                }
                double area = child.Envelope.Area;
                double enlargement = enlarged.Area - area;
                // Full ties keep the earliest child; example, equal overlap growth and
                // enlargements 5 and 3 pick the second.
                if (overlap < bestOverlap
                    || (overlap == bestOverlap && (enlargement < bestEnlargement || (enlargement == bestEnlargement && area < bestArea))))
                {
                    best = child;
                    bestOverlap = overlap;
                    bestEnlargement = enlargement;
                    bestArea = area;
                }
            }
            return best;
        }

        /// <summary>
        /// Moves the upper part of the chosen order into a new sibling and returns it.
        /// </summary>
        private Node Split(Node node)
        {
            int total = node.Count;
            var envelopes = new Envelope[total];
            for (int i = 0; i < total; i++)
                envelopes[i] = node.EnvelopeAt(i);

            // Sorting index arrays lets both orders point into the same envelopes and into the
            // copied entries or children.
            var byX = new int[total];
            var byY = new int[total];
            for (int i = 0; i < total; i++)
                byX[i] = byY[i] = i;
            Array.Sort(byX, (a, b) => envelopes[a].MinX != envelopes[b].MinX ? envelopes[a].MinX.CompareTo(envelopes[b].MinX) : envelopes[a].MaxX.CompareTo(envelopes[b].MaxX));
            Array.Sort(byY, (a, b) => envelopes[a].MinY != envelopes[b].MinY ? envelopes[a].MinY.CompareTo(envelopes[b].MinY) : envelopes[a].MaxY.CompareTo(envelopes[b].MaxY));

            ChooseCut(envelopes, byX, out int cutX, out double marginX);
            ChooseCut(envelopes, byY, out int cutY, out double marginY);
            var order = byX;
            int cut = cutX;
            // Ties keep the X order.
            if (marginY < marginX)
            {
                order = byY;
                cut = cutY;
            }

            var sibling = new Node(node.IsLeaf);
            if (node.IsLeaf)
            {
                // Copied before Clear so the order indices still refer to the old positions.
                var entries = node.Entries.ToArray();
                node.Entries.Clear();
                for (int i = 0; i < total; i++)
                    (i < cut ? node.Entries : sibling.Entries).Add(entries[order[i]]);
            }
            else
            {
                var children = node.Children.ToArray();
                node.Children.Clear();
                for (int i = 0; i < total; i++)
                    (i < cut ? node.Children : sibling.Children).Add(children[order[i]]);
            }
            node.Recalculate();
            sibling.Recalculate();
            return sibling;
        }

        /// <summary>
        /// Over every cut leaving at least minEntries on each side, sums the margins (for the
        /// choice of axis) and picks the cut with the least overlap, then the least area.
        /// </summary>
        private void ChooseCut(Envelope[] envelopes, int[] order, out int bestCut, out double marginSum)
        {
            int total = order.Length;
            // lower[i] bounds the first i + 1 items and upper[i] the items from i on, so each cut
            // costs two lookups.
            var lower = new Envelope[total];
            var upper = new Envelope[total];
            lower[0] = envelopes[order[0]];
            for (int i = 1; i < total; i++)
                lower[i] = lower[i - 1].Union(envelopes[order[i]]);
            upper[total - 1] = envelopes[order[total - 1]];
            for (int i = total - 2; i >= 0; i--)
                upper[i] = upper[i + 1].Union(envelopes[order[i]]);

            marginSum = 0;
            bestCut = minEntries;
            double bestOverlap = double.MaxValue, bestArea = double.MaxValue;
            // Example: 10 items with a minimum of 4 try cuts 4, 5 and 6, leaving 4/6, 5/5 and 6/4.
            for (int cut = minEntries; cut <= total - minEntries; cut++)
            {
                var left = lower[cut - 1];
                var right = upper[cut];
                // The margin sum covers every allowed cut, whichever one wins, and only steers the
                // axis choice in Split.
                marginSum += left.Margin + right.Margin;
                double overlap = left.IntersectionArea(right);
                double area = left.Area + right.Area;
                if (overlap < bestOverlap || (overlap == bestOverlap && area < bestArea))
                {
                    bestCut = cut;
                    bestOverlap = overlap;
                    bestArea = area;
                }
            }
        }

        /// <summary>
        /// Every entry whose envelope intersects the given one; edges that only touch count.
        /// </summary>
        public IEnumerable<TEntry> Search(Envelope envelope)
        {
            // The results are gathered into a list before returning, in stack order rather than
            // any sorted order.
            var found = new List<TEntry>();
            var pending = new Stack<Node>();
            pending.Push(root);
            while (pending.Count > 0)
            {
                var node = pending.Pop();
                // Node envelopes cover their contents, so a missed node cannot hold a match.
                if (!node.Envelope.Intersects(envelope))
                    continue;
                if (node.IsLeaf)
                {
                    foreach (var entry in node.Entries)
                        if (entry.Envelope.Intersects(envelope))
                            found.Add(entry);
                }
                else
                {
                    foreach (var child in node.Children)
                        pending.Push(child);
                }
            }
            return found;
        }

        /// <summary>
        /// Removes one entry with an equal key and the same envelope. Emptied nodes go, bounds
        /// shrink on the way up, and a root left with one child gives way to it.
        /// </summary>
        public bool Delete(TEntry item)
        {
            // Only key and envelope are compared, and at most one matching entry is removed, the
            // first one found.
            if (!Delete(root, item.Key, item.Envelope))
                return false;
            Count--;
            // Each collapse lowers every leaf by one level, so leaves stay at one depth; nodes
            // left below minEntries are kept as they are.
            while (!root.IsLeaf && root.Count == 1)
                root = root.Children[0];
            if (!root.IsLeaf && root.Count == 0)
                root = new Node(true);
            return true;
        }

        private bool Delete(Node node, TKey key, Envelope envelope)
        {
            // An entry with this envelope can only lie below a node whose envelope contains it.
            if (!node.Envelope.Contains(envelope))
                return false;
            bool removed = false;
            if (node.IsLeaf)
            {
                int index = node.Entries.FindIndex(e => comparer.Equals(e.Key, key) && e.Envelope.IsSameAs(envelope));
                if (index >= 0)
                {
                    node.Entries.RemoveAt(index);
                    removed = true;
                }
            }
            else
            {
                // Stops after the first child that removed the entry; an emptied child is dropped
                // at once.
                for (int i = 0; i < node.Children.Count && !removed; i++)
                {
                    if (Delete(node.Children[i], key, envelope))
                    {
                        removed = true;
                        if (node.Children[i].Count == 0)
                            node.Children.RemoveAt(i);
                    }
                }
            }
            // Only nodes on the path of the removal are recalculated, shrinking their bounds from
            // the leaf up.
            if (removed)
                node.Recalculate();
            return removed;
        }
    }
}
