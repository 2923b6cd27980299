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
        /// The closed outline clockwise from the top left, each side in three steps: PolyAreaF
        /// keeps only rings of 10 points or more, so the four corners alone would be dropped.
        /// </summary>
        public List<PixelPoint> Corners
        {
            get
            {
                var corners = new[] { new PixelPoint(_left, _top), new PixelPoint(_right, _top), new PixelPoint(_right, _bottom), new PixelPoint(_left, _bottom) };
                var ring = new List<PixelPoint>();
                for (var i = 0; i < 4; i++)
                {
                    PixelPoint a = corners[i], b = corners[(i + 1) % 4];
                    for (var step = 0; step < 3; step++)
                        ring.Add(new PixelPoint(a._x + (b._x - a._x) * step / 3, a._y + (b._y - a._y) * step / 3));
                }
                ring.Add(corners[0]);
                return ring;
            }
        }
    }
}
