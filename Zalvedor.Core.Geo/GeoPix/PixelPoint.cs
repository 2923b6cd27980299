using System;
using System.Globalization;

namespace Zalvedor.Core.Geo.GeoPix
{
    /// <summary>
    /// A whole-pixel position with int coordinates in mutable public fields.
    /// </summary>
    public struct PixelPoint
    {
        public int _x;
        public int _y;

        public PixelPoint(int x, int y)
        {
            _x = x;
            _y = y;
        }

        /// <summary>
        /// Rounds to the nearest pixel.
        /// </summary>
        public PixelPoint(PixelPointF p)
        {
            _x = (int)Math.Round(p._x);
            _y = (int)Math.Round(p._y);
        }

        /// <summary>
        /// (0, 0): a projector reads a zero coordinate as "no anchor given, use the centre of the
        /// view".
        /// </summary>
        public static PixelPoint CentreOfView => default;

        public bool Equals(PixelPoint other) => _x == other._x && _y == other._y;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}, {1}", _x, _y);
    }
}
