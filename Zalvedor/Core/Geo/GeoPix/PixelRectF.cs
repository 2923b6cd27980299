/*
 * Holds a float rectangle as four edge values, built from raw edges, from an integer PixelRect or
 * by copy, and grows one by per-edge margins.
 */
namespace Zalvedor.Core.Geo.GeoPix
{
    /// <summary>
    /// A float pixel rectangle, also used as per-edge margins.
    /// </summary>
    public struct PixelRectF
    {
        public float _left, _top, _right, _bottom;

        public PixelRectF(float left, float top, float right, float bottom)
        {
            _left = left;
            _top = top;
            _right = right;
            _bottom = bottom;
        }

        public PixelRectF(PixelRect r) : this(r._left, r._top, r._right, r._bottom)
        {
        }

        public PixelRectF(PixelRectF r) : this(r._left, r._top, r._right, r._bottom)
        {
        }

        /// <summary>
        /// Left and top drop by their margins while right and bottom rise, so positive margins
        /// enlarge it: left 10 with margin 2 gives 8.
        /// </summary>
        public static PixelRectF Inflate(PixelRectF r, PixelRectF margins)
        {
            return new PixelRectF(r._left - margins._left, r._top - margins._top, r._right + margins._right, r._bottom + margins._bottom);
        }
    }
}
