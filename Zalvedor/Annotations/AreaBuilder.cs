using System;
using System.Collections.Generic;
using System.Linq;
using Zalvedor.Core.Geo.GeoPix;

namespace Annotations
{
    /// <summary>
    /// Builds the visible part of an area outline in pixels. The outline arrives as runs: each
    /// starts where the outline comes towards the clip rectangle and ends where it leaves, and
    /// every segment is cut to the rectangle. The corner calls report each time the outline passes
    /// the view centre's meridian north or south of the centre. On Finish the runs are joined
    /// along the rectangle's edge into one ring, walking the way round that leaves the view centre
    /// inside exactly when the outline passed north of it an odd number of times; with no runs, a
    /// ring round the whole rectangle is added in that case. The corner step (the view's east
    /// direction in pixels) is not needed, since the walk follows the pixel rectangle.
    /// </summary>
    internal struct AreaBuilder
    {
        readonly PixelRectF clip;
        readonly List<List<PixelPointF>> runs;
        List<PixelPointF> run;
        PixelPointF last;
        bool open;
        int northPasses;

        internal AreaBuilder(PixelRect clip, PixelSizeF cornerStep)
        {
            this.clip = new PixelRectF(clip);
            runs = new List<List<PixelPointF>>();
            run = null;
            last = default(PixelPointF);
            open = false;
            northPasses = 0;
        }

        internal AreaBuilder(PixelRect clip, PixelSizeF cornerStep, PixelPointF start) : this(clip, cornerStep)
        {
            StartAt(start);
        }

        internal void StartAt(PixelPointF point)
        {
            EndRun();
            run = new List<PixelPointF>();
            last = point;
            open = true;
        }

        internal void MoveTo(PixelPointF point) => StartAt(point);

        internal void AddSegment(PixelPointF point)
        {
            if (!open)
            {
                StartAt(point);
                return;
            }
            PixelPointF a = last, b = point;
            if (LineClipper.ClipSegment(ref a, ref b, clip))
            {
                if (run.Count == 0 || !Same(run.Last(), a))
                {
                    run.Add(a);
                }
                run.Add(b);
            }
            last = point;
        }

        internal void EndRun()
        {
            if (run != null && run.Count > 0)
            {
                runs.Add(run);
            }
            run = null;
            open = false;
        }

        // A pass south of the centre tells nothing more than the passes north of it.
        internal void AddNorthEastCorner() => northPasses++;
        internal void AddNorthWestCorner() => northPasses++;
        internal void AddSouthEastCorner() { }
        internal void AddSouthWestCorner() { }
        internal void WrapNorthEastward() => AddNorthEastCorner();
        internal void WrapNorthWestward() => AddNorthWestCorner();
        internal void WrapSouthEastward() => AddSouthEastCorner();
        internal void WrapSouthWestward() => AddSouthWestCorner();

        internal void Finish(ref PolyAreaF area, PolyLineF outline) => Build(ref area, outline);

        /// <summary>
        /// A run still open at the end closes the outline; when the first run began inside the
        /// rectangle, the open run leads into it.
        /// </summary>
        internal void Build(ref PolyAreaF area, PolyLineF outline)
        {
            var pieces = runs.ToList();
            if (open && run.Count > 0)
            {
                if (pieces.Count > 0 && !OnEdge(pieces[0][0]))
                {
                    pieces[0] = run.Concat(pieces[0].Skip(Same(run.Last(), pieces[0][0]) ? 1 : 0)).ToList();
                }
                else
                {
                    pieces.Add(run);
                }
            }
            var centreInside = northPasses % 2 == 1;
            if (pieces.Count == 0)
            {
                if (centreInside)
                {
                    area.AddRing(new PixelRect((int)clip._left, (int)clip._top, (int)clip._right, (int)clip._bottom));
                }
                return;
            }
            float clockwiseLength, anticlockwiseLength;
            var clockwise = Join(pieces, true, out clockwiseLength);
            var anticlockwise = Join(pieces, false, out anticlockwiseLength);
            var clockwiseFits = Contains(clockwise, (clip._left + clip._right) / 2, (clip._top + clip._bottom) / 2) == centreInside;
            var anticlockwiseFits = Contains(anticlockwise, (clip._left + clip._right) / 2, (clip._top + clip._bottom) / 2) == centreInside;
            var useClockwise = clockwiseFits == anticlockwiseFits ? clockwiseLength <= anticlockwiseLength : clockwiseFits;
            area.AddRing(useClockwise ? clockwise : anticlockwise);
        }

        /// <summary>
        /// Joins the pieces in order, walking along the rectangle's edge from where one leaves to
        /// where the next enters; length is the total walk.
        /// </summary>
        List<PixelPointF> Join(List<List<PixelPointF>> pieces, bool clockwise, out float length)
        {
            var ring = new List<PixelPointF>();
            length = 0;
            for (var i = 0; i < pieces.Count; i++)
            {
                ring.AddRange(pieces[i]);
                PixelPointF from = pieces[i].Last(), to = pieces[(i + 1) % pieces.Count][0];
                if (OnEdge(from) && OnEdge(to))
                {
                    length += Walk(ring, Position(from), Position(to), clockwise);
                }
            }
            return ring;
        }

        /// <summary>
        /// Adds the rectangle's corners passed on the way from one edge position to another.
        /// </summary>
        float Walk(List<PixelPointF> ring, float from, float to, bool clockwise)
        {
            float w = clip._right - clip._left, h = clip._bottom - clip._top, perimeter = 2 * (w + h);
            var corners = new[] { (0f, new PixelPointF(clip._left, clip._top)), (w, new PixelPointF(clip._right, clip._top)),
                (w + h, new PixelPointF(clip._right, clip._bottom)), (2 * w + h, new PixelPointF(clip._left, clip._bottom)) };
            Func<float, float> offset = p => Mod(clockwise ? p - from : from - p, perimeter);
            var distance = offset(to);
            ring.AddRange(corners.Where(c => offset(c.Item1) > 0 && offset(c.Item1) < distance).OrderBy(c => offset(c.Item1)).Select(c => c.Item2));
            return distance;
        }

        /// <summary>
        /// Distance along the rectangle's edge, clockwise on screen from the top left corner.
        /// </summary>
        float Position(PixelPointF p)
        {
            float w = clip._right - clip._left, h = clip._bottom - clip._top;
            float left = Math.Abs(p._x - clip._left), right = Math.Abs(p._x - clip._right);
            float top = Math.Abs(p._y - clip._top), bottom = Math.Abs(p._y - clip._bottom);
            var nearest = Math.Min(Math.Min(left, right), Math.Min(top, bottom));
            if (nearest == top)
                return Math.Clamp(p._x - clip._left, 0, w);
            if (nearest == right)
                return w + Math.Clamp(p._y - clip._top, 0, h);
            if (nearest == bottom)
                return w + h + Math.Clamp(clip._right - p._x, 0, w);
            return 2 * w + h + Math.Clamp(clip._bottom - p._y, 0, h);
        }

        bool OnEdge(PixelPointF p)
        {
            return Math.Min(Math.Min(Math.Abs(p._x - clip._left), Math.Abs(p._x - clip._right)),
                Math.Min(Math.Abs(p._y - clip._top), Math.Abs(p._y - clip._bottom))) < 0.01f;
        }

        static bool Contains(List<PixelPointF> ring, float x, float y)
        {
            var inside = false;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                if ((ring[i]._y > y) != (ring[j]._y > y)
                    && x < ring[j]._x + (ring[i]._x - ring[j]._x) * (y - ring[j]._y) / (ring[i]._y - ring[j]._y))
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        static bool Same(PixelPointF a, PixelPointF b) => a._x == b._x && a._y == b._y;

        static float Mod(float value, float modulus) => ((value % modulus) + modulus) % modulus;
    }
}
