/*
 * A float pixel position with public fields, read-only X and Y, component-wise + and -, a
 * Euclidean distance and an invariant-culture "x, y" text.
 */
using System;
using System.Globalization;

namespace Zalvedor.Core.Geo.GeoPix
{
    /// <summary>
    /// A pixel position with float coordinates in mutable public fields.
    /// </summary>
    public struct PixelPointF
    {
        public float _x;
        public float _y;

        public PixelPointF(float x, float y)
        {
            _x = x;
            _y = y;
        }

        /// <summary>
        /// Widens each int to float, which is exact only up to 2^24 in size.
        /// </summary>
        public PixelPointF(PixelPoint p)
        {
            _x = p._x;
            _y = p._y;
        }

        public float X => _x;

        public float Y => _y;

        /// <summary>
        /// Euclidean distance.
        /// </summary>
        public double DistanceTo(ref PixelPointF other)
        {
            // Each difference is taken in float and only then widened, so it has float precision;
            // the squares and the root are in double.
            double dx = other._x - _x;
            double dy = other._y - _y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static PixelPointF operator +(PixelPointF a, PixelPointF b) => new PixelPointF(a._x + b._x, a._y + b._y);

        public static PixelPointF operator -(PixelPointF a, PixelPointF b) => new PixelPointF(a._x - b._x, a._y - b._y);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}, {1}", _x, _y);
    }
}
