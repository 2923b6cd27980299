using System;
using System.Collections.Generic;

namespace Zalvedor.Core.Geo.GeoPix
{
    /// <summary>
    /// An integer pixel rectangle, also used as per-edge margins. Right and bottom are exclusive.
    /// </summary>
    public struct PixelRect
    {
        public int _left, _top, _right, _bottom;

        public PixelRect(int left, int top, int right, int bottom)
        {
            _left = left;
            _top = top;
            _right = right;
            _bottom = bottom;
        }

        public int Width => _right - _left;
        public int Height => _bottom - _top;

        /// <summary>
        /// Grows each edge of r outward by the matching margin.
        /// </summary>
        public static PixelRect Inflate(PixelRect r, PixelRect margins)
        {
            return new PixelRect(r._left - margins._left, r._top - margins._top, r._right + margins._right, r._bottom + margins._bottom);
        }

        public static PixelRect Intersect(PixelRect a, PixelRect b)
        {
            return new PixelRect(Math.Max(a._left, b._left), Math.Max(a._top, b._top), Math.Min(a._right, b._right), Math.Min(a._bottom, b._bottom));
        }

        public bool Contains(PixelPoint p)
        {
            return p._x >= _left && p._x < _right && p._y >= _top && p._y < _bottom;
        }

        /// <summary>
        /// The closed outline: top left, top right, bottom right, bottom left and top left again.
        /// </summary>
        public List<PixelPoint> Corners => new List<PixelPoint>
        {
            new PixelPoint(_left, _top),
            new PixelPoint(_right, _top),
            new PixelPoint(_right, _bottom),
            new PixelPoint(_left, _bottom),
            new PixelPoint(_left, _top)
        };
    }
}
