using Zalvedor.Core.Geo;
using Zalvedor.Core.Geo.GeoPix;

namespace Annotations
{
    /// <summary>
    /// Cuts the pixel segments of one geographic line to a clip rectangle and adds what is left
    /// to a PolyLineF.
    /// </summary>
    internal class LineClipper
    {
        internal readonly GeoLine line;
        readonly PixelRectF clip;

        internal LineClipper(GeoLine line, PixelRectF clip)
        {
            this.line = line;
            this.clip = clip;
        }

        internal GeoLine SourceLine => line;

        internal void AddSegment(ref PolyLineF pl, PixelPointF a, PixelPointF b)
        {
            if (ClipSegment(ref a, ref b, clip))
            {
                pl.AddSegment(a, b);
            }
        }

        /// <summary>
        /// Liang–Barsky: moves a and b onto the rectangle where the segment leaves it, and returns
        /// false when no part of the segment lies inside.
        /// </summary>
        internal static bool ClipSegment(ref PixelPointF a, ref PixelPointF b, PixelRectF r)
        {
            float dx = b._x - a._x, dy = b._y - a._y, t0 = 0, t1 = 1;
            if (!ClipEdge(-dx, a._x - r._left, ref t0, ref t1) || !ClipEdge(dx, r._right - a._x, ref t0, ref t1)
                || !ClipEdge(-dy, a._y - r._top, ref t0, ref t1) || !ClipEdge(dy, r._bottom - a._y, ref t0, ref t1))
            {
                return false;
            }
            var start = a;
            if (t1 < 1)
            {
                b = new PixelPointF(start._x + t1 * dx, start._y + t1 * dy);
            }
            if (t0 > 0)
            {
                a = new PixelPointF(start._x + t0 * dx, start._y + t0 * dy);
            }
            return true;
        }

        static bool ClipEdge(float p, float q, ref float t0, ref float t1)
        {
            if (p == 0)
            {
                return q >= 0;
            }
            var t = q / p;
            if (p < 0)
            {
                if (t > t1)
                {
                    return false;
                }
                if (t > t0)
                {
                    t0 = t;
                }
            }
            else
            {
                if (t < t0)
                {
                    return false;
                }
                if (t < t1)
                {
                    t1 = t;
                }
            }
            return true;
        }
    }
}
