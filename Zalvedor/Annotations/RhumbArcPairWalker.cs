/*
 * Enumerates candidate pairs of arcs from two rhumb-arc paths, where each arc runs from its own
 * start to the next arc's start and the last arc ends at its path's end point. The constructor
 * picks one strategy from the product of the two arc counts and prepares that strategy's data, and
 * each Advance call then returns the next pair as a WalkStep or null when the walk is exhausted.
 * Small inputs yield every pair. Medium inputs group each path into blocks with union bounding
 * rectangles and pair arcs only within overlapping blocks. Large inputs put the smaller path's
 * segments in a spatial index and query it with each arc of the larger path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalvedor.Core.Geo;

namespace Annotations
{
    internal class RhumbArcPairWalker
    {
        /// <summary>
        /// Done walks all pairs exhaustively, Paired walks pairs of spans, FirstSegmented iterates
        /// first arcs against an index of second-path segments, and SecondSegmented does the
        /// reverse.
        /// </summary>
        private enum WalkState
        {
            Done,
            Paired,
            FirstSegmented,
            SecondSegmented
        }

        /// <summary>
        /// One pair returned by Advance: each arc with the point where it ends, which is the next
        /// arc's start or, for a path's last arc, that path's end point.
        /// </summary>
        internal class WalkStep
        {
            private int firstIndex;
            private ArcPoint_Rhumb firstArc;
            private GeoPoint firstPoint;
            private int secondIndex;
            private ArcPoint_Rhumb secondArc;
            private GeoPoint secondPoint;

            public WalkStep(int firstIndex,
                ArcPoint_Rhumb firstArc, GeoPoint firstPoint,
                int secondIndex,
                ArcPoint_Rhumb secondArc, GeoPoint secondPoint)
            {
                this.firstIndex = firstIndex;
                this.firstArc = firstArc;
                this.firstPoint = firstPoint;
                this.secondIndex = secondIndex;
                this.secondArc = secondArc;
                this.secondPoint = secondPoint;
            }

            public ArcPoint_Rhumb FirstArc
            {
                get { return firstArc; }
            }

            public GeoPoint FirstPoint
            {
                get { return firstPoint; }
            }

            public ArcPoint_Rhumb SecondArc
            {
                get { return secondArc; }
            }

            public GeoPoint SecondPoint
            {
                get { return secondPoint; }
            }
        }

        /// <summary>
        /// A half-open range [Begin, End) of consecutive arc indices with the union of their
        /// bounding boxes; Advance pairs arcs only from two spans whose Rect values intersect,
        /// apart from the first step.
        /// </summary>
        private struct ArcSpan
        {
            private CylRect rect;
            private int begin;
            private int end;

            /// <summary>
            /// Starts empty with End equal to Begin; BuildSpans extends End one arc at a time.
            /// </summary>
            public ArcSpan(int begin) : this()
            {
                Begin = begin;
                End = begin;
            }

            public CylRect Rect
            {
                readonly get { return rect; }
                set { rect = value; }
            }

            public int Begin
            {
                readonly get { return begin; }
                set { begin = value; }
            }

            public int End
            {
                readonly get { return end; }
                set { end = value; }
            }
        }

        /// <summary>
        /// One arc with its end point as stored in the spatial index; the bounding box is computed
        /// once here so index queries reuse it.
        /// </summary>
        private struct ArcSegment : ISpatialObject, IEquatable<ArcSegment>
        {
            private readonly ArcPoint_Rhumb arc;
            private GeoPoint endPoint;
            private readonly CylRect boundingBox;

            public ArcSegment(ArcPoint_Rhumb arc,
                GeoPoint endPoint)
            {
                this.arc = arc;
                this.endPoint = endPoint;
                boundingBox = arc.BoundingBox(
                    endPoint);
            }

            public CylRect BoundingBox
            {
                get { return boundingBox; }
            }

            /// <summary>
            /// Used by List.IndexOf in Advance to recover a candidate's position: the arcs must
            /// match and the end points must not be distinct, both with zero tolerance, and when
            /// two segments are equal IndexOf yields the lower index.
            /// </summary>
            public bool Equals(ArcSegment other)
            {
                if (!arc.MatchesArc(other.arc, Distance.Zero))
                {
                    return false;
                }
                if (endPoint.Distinct(other.endPoint, Distance.Zero))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Fixed by the constructor; Advance branches on it on every call.
        /// </summary>
        private readonly WalkState state;
        private readonly GeoPoint firstEndPoint;
        private readonly GeoPoint secondEndPoint;
        /// <summary>
        /// A value of -1 marks that the walk has not started, so the first pre-increment in the
        /// segmented branches lands on 0.
        /// </summary>
        private int firstIndex;
        private int secondIndex;
        /// <summary>
        /// Span cursors, read only by the Paired branch.
        /// </summary>
        private int firstSpanIndex;
        private int secondSpanIndex;
        /// <summary>
        /// Built only in the segmented states, over whichever path is not iterated; segments holds
        /// the same items in path order so an index hit can be mapped back to its position.
        /// </summary>
        private SpatialIndex<ArcSegment> spatialIndex;
        /// <summary>
        /// Index hits for the current outer arc that are still pending, consumed from the front one
        /// per Advance call.
        /// </summary>
        private List<ArcSegment> candidates;
        private readonly List<ArcPoint_Rhumb> firstArcs;
        private readonly List<ArcPoint_Rhumb> secondArcs;
        private readonly List<ArcSpan> firstSpans;
        private readonly List<ArcSpan> secondSpans;
        private List<ArcSegment> segments;


        internal RhumbArcPairWalker(List<ArcPoint_Rhumb> firstArcs,
            GeoPoint firstEndPoint,
            List<ArcPoint_Rhumb> secondArcs, GeoPoint secondEndPoint)
        {
            this.firstArcs = firstArcs;
            this.firstEndPoint = firstEndPoint;
            this.secondArcs = secondArcs;
            this.secondEndPoint = secondEndPoint;
            firstIndex = -1;
            firstSpanIndex = 0;
            secondIndex = -1;
            secondSpanIndex = 0;
            candidates = null;
            // ChooseState reads the arc counts, so it must run after the lists are stored.
            state = ChooseState(this.firstArcs,
                this.secondArcs);
            switch (state)
            {
                case WalkState.Paired:
                    BuildSpans(ref firstSpans,
                        this.firstArcs, this.firstEndPoint);
                    BuildSpans(ref secondSpans,
                        this.secondArcs, this.secondEndPoint);
                    // If either span list is empty, the walker falls back to exhaustive pairing.
                    if (firstSpans.Count >= 1 && secondSpans.Count >= 1)
                    {
                        return;
                    }
                    state = WalkState.Done;
                    return;
                case WalkState.FirstSegmented:
                    // BuildSpatialIndex sizes the index to the union of all segment boxes but
                    // leaves it empty, so the segments are added here afterwards.
                    BuildSpatialIndex(this.secondArcs,
                        this.secondEndPoint);
                    foreach (ArcSegment segment in segments)
                    {
                        spatialIndex.Add(segment);
                    }
                    return;
                case WalkState.SecondSegmented:
                    BuildSpatialIndex(this.firstArcs,
                        this.firstEndPoint);
                    foreach (ArcSegment segment in segments)
                    {
                        spatialIndex.Add(segment);
                    }
                    return;
                case WalkState.Done:
                    return;
                default:
                    throw new InvalidOperationException(
                        "Internal error: Unexpected condition."
                        );
            }
        }

        /// <summary>
        /// Returns the next pair under the chosen strategy, or null once that strategy has no pairs
        /// left.
        /// </summary>
        internal WalkStep Advance()
        {
            switch (state)
            {
                case WalkState.Done:
                    // Second index varies fastest; for 2 first arcs and 3 second arcs the steps
                    // are (0,0), (0,1), (0,2), (1,0), (1,1), (1,2), then null.
                    if (firstIndex == -1)
                    {
                        firstIndex = 0;
                        secondIndex = 0;
                        return CreateStep();
                    }
                    ++secondIndex;
                    if (secondIndex < secondArcs.Count)
                    {
                        return CreateStep();
                    }
                    ++firstIndex;
                    if (firstIndex < firstArcs.Count)
                    {
                        secondIndex = 0;
                        return CreateStep();
                    }
                    return null;
                case WalkState.Paired:
                    // The first step is the first arc of each path's first span, returned without
                    // comparing span rectangles.
                    if (firstIndex == -1)
                    {
                        firstIndex = 0;
                        secondIndex = 0;
                        firstSpanIndex = 0;
                        secondSpanIndex = 0;
                        return CreateStep();
                    }
                    // Within the current span pair the second index varies fastest and wraps back
                    // to the second span's Begin.
                    ++secondIndex;
                    if (secondIndex < secondSpans[secondSpanIndex].End)
                    {
                        return CreateStep();
                    }
                    ++firstIndex;
                    if (firstIndex < firstSpans[firstSpanIndex].End)
                    {
                        secondIndex = secondSpans[secondSpanIndex].Begin;
                        return CreateStep();
                    }
                    // Moves to the next second span whose rectangle intersects the current first
                    // span's; after the last second span it advances the first span and sets the
                    // second cursor to -1 so the pre-increment restarts it at 0.
                    while (true)
                    {
                        if (++secondSpanIndex < secondSpans.Count)
                        {
                            CylRect firstRect = firstSpans[firstSpanIndex].Rect;
                            CylRect secondRect = secondSpans[secondSpanIndex].Rect;
                            if (firstRect.Intersects(ref secondRect))
                            {
                                firstIndex = firstSpans[firstSpanIndex].Begin;
                                secondIndex = secondSpans[secondSpanIndex].Begin;
                                return CreateStep();
                            }
                        }
                        else
                        {
                            if (++firstSpanIndex >= firstSpans.Count)
                            {
                                break;
                            }
                            secondSpanIndex = -1;
                        }
                    }
                    return null;
                case WalkState.FirstSegmented:
                    // Hits left from the previous query are served before moving on to the next
                    // first arc.
                    if (candidates != null && candidates.Any())
                    {
                        secondIndex = segments.IndexOf(candidates.First());
                        candidates.RemoveAt(0);
                        return CreateStep();
                    }
                    // Each first arc's box is queried against the index of second-path segments;
                    // arcs with no hits are skipped inside this loop, so one call may scan many
                    // arcs.
                    while (++firstIndex < firstArcs.Count)
                    {
                        GeoPoint next = firstIndex == firstArcs.Count - 1
                            ? firstEndPoint
                            : firstArcs[firstIndex + 1].StartPoint;
                        CylRect box = firstArcs[firstIndex].BoundingBox(next);
                        candidates =
                            spatialIndex.PossiblyIntersecting(ref box).ToList();
                        if (candidates.Any())
                        {
                            secondIndex = segments.IndexOf(candidates.First());
                            candidates.RemoveAt(0);
                            return CreateStep();
                        }
                    }
                    return null;
                // Mirrors the FirstSegmented branch with roles swapped: second arcs are iterated
                // and the index holds first-path segments.
                case WalkState.SecondSegmented:
                    if (candidates != null && candidates.Any())
                    {
                        firstIndex = segments.IndexOf(candidates.First());
                        candidates.RemoveAt(0);
                        return CreateStep();
                    }
                    while (++secondIndex < secondArcs.Count)
                    {
                        GeoPoint next = secondIndex == secondArcs.Count - 1
                            ? secondEndPoint
                            : secondArcs[secondIndex + 1].StartPoint;
                        CylRect box = secondArcs[secondIndex].BoundingBox(next);
                        candidates =
                            spatialIndex.PossiblyIntersecting(ref box).ToList();
                        if (candidates.Any())
                        {
                            firstIndex = segments.IndexOf(candidates.First());
                            candidates.RemoveAt(0);
                            return CreateStep();
                        }
                    }
                    return null;
                default:
                    throw new InvalidOperationException(
                        "Internal error: Unexpected condition."
                        );
            }
        }

        /// <summary>
        /// Both indices must already be valid positions in their lists.
        /// </summary>
        private WalkStep CreateStep()
        {
            return new WalkStep(firstIndex,
                firstArcs[firstIndex],
                firstIndex == firstArcs.Count - 1
                    ? firstEndPoint
                    : firstArcs[firstIndex + 1].StartPoint,
                secondIndex,
                secondArcs[secondIndex],
                secondIndex == secondArcs.Count - 1
                    ? secondEndPoint
                    : secondArcs[secondIndex + 1].StartPoint);
        }

        /// <summary>
        /// The pair count is computed in double so large counts cannot overflow int. For example
        /// 100 by 100 arcs gives 1e4 and exhaustive pairing, 2000 by 2000 gives 4e6 and spans, and
        /// 3000 by 2000 gives 6e6 and FirstSegmented, which indexes the 2000-arc second path. The
        /// index covers the path with fewer arcs, or the second path on a tie.
        /// </summary>
        private WalkState ChooseState(List<ArcPoint_Rhumb> first,
            List<ArcPoint_Rhumb> second)
        {
            double pairCount = (double)first.Count *
                                                       second.Count;
            if (pairCount <= 1e4)
            {
                return WalkState.Done;
            }
            if (pairCount <= 4e6)
            {
                return WalkState.Paired;
            }
            if (first.Count < second.Count)
            {
                return WalkState.SecondSegmented;
            }
            return WalkState.FirstSegmented;
        }

        /// <summary>
        /// Cuts a path into consecutive spans of floor(sqrt(count)) + 1 arcs, the last possibly
        /// shorter; for 2500 arcs the size is 51, giving 49 full spans and one span with the last
        /// arc. The final span is added after the loop, so the list is never empty.
        /// </summary>
        private void BuildSpans(ref List<ArcSpan> spans,
            List<ArcPoint_Rhumb> arcs, GeoPoint endPoint)
        {
            int count = arcs.Count;
            int spanSize = (int)Math.Sqrt(count) + 1;
            spans = new List<ArcSpan>();
            int arcsInSpan = 0;
            var span = new ArcSpan(0);
            for (int index = 0; index < count; index += 1)
            {
                if (arcsInSpan >= spanSize)
                {
                    if (index != 0)
                    {
                        spans.Add(span);
                    }
                    span = new ArcSpan(index);
                    arcsInSpan = 0;
                }
                CylRect rect = span.Rect;
                ArcPoint_Rhumb arc = arcs[index];
                GeoPoint next = index == count - 1 ? endPoint : arcs[index + 1].StartPoint;
                CylRect arcBox = arc.BoundingBox(next);
                // Setting End to one past the arc just added keeps the span's range half-open.
                span.Rect = rect.Union(ref arcBox);
                span.End = index + 1;
                ++arcsInSpan;
            }
            spans.Add(span);
        }

        /// <summary>
        /// Fills segments in path order and creates an index whose extent is the union of every
        /// segment box; it adds no segments itself, so the constructor adds them after this
        /// returns.
        /// </summary>
        private void BuildSpatialIndex(List<ArcPoint_Rhumb> arcs,
            GeoPoint endPoint)
        {
            int count = arcs.Count;
            segments = new List<ArcSegment>();

            var bounds = new CylRect();

            for (int index = 0; index < count; index += 1)
            {
                segments.Add(new ArcSegment(
                    arcs[index],
                    index == count - 1
                        ? endPoint
                        : arcs[index + 1].StartPoint));

                CylRect box =
                    segments.Last().BoundingBox;
                bounds = bounds.Union(ref box);
            }

            spatialIndex = new SpatialIndex<ArcSegment>(bounds);

        }
    }
}
