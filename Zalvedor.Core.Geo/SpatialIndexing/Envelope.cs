/*
 * Axis-aligned rectangle value type for a STAR-tree spatial index, stored as min and max corners.
 * Union, intersection, containment and overlap tests, along with area and margin, feed the tree's
 * node-choice and split decisions. The three static sentinels seed or bound these computations.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Zalvedor.Core.Geo.SpatialIndexing {
    [StructLayout(LayoutKind.Sequential)]
    public readonly struct Envelope {
        private readonly double _x1;
        private readonly double _y1;
        private readonly double _x2;
        private readonly double _y2;
        
        public Envelope(CylRect bounds)
            :this(bounds.WestDegrees, bounds.SouthGeodeticDegrees, bounds.EastDegrees, bounds.NorthGeodeticDegrees) {
            // The chained constructor has already stored the fields, so this check only decides
            // whether to throw when the range wraps east to west.
            if (bounds.EastICU < bounds.WestICU) 
                throw new ArgumentException("Envelopes cross the antimeridian and must be split prior to construction. See the Split method of CylRect.");
        }
        public Envelope(double x1, double y1, double x2, double y2) {
            _x1 = x1;
            _y1 = y1;
            _x2 = x2;
            _y2 = y2;
        }

        private static readonly Envelope InvalidBounds = new Envelope(double.NaN, double.NaN, double.NaN, double.NaN);
        private static readonly Envelope EntireSpace = new Envelope(double.NegativeInfinity, double.NegativeInfinity, double.PositiveInfinity, double.PositiveInfinity);
        /// <summary>
        /// Min is above max here, so Union with any envelope returns that envelope's corners. For
        /// example, Empty united with (0,0,1,1) gives (0,0,1,1).
        /// </summary>
        private static readonly Envelope VoidBounds = new Envelope(double.MaxValue, double.MaxValue, double.MinValue, double.MinValue);
        public static Envelope Invalid => InvalidBounds; 
        public static Envelope InfiniteBounds => EntireSpace;
        public static Envelope EmptyBounds => VoidBounds;
        /// <summary>
        /// Only MinX is tested, because the Invalid sentinel sets all four coordinates to NaN
        /// together.
        /// </summary>
        public bool IsInvalid => double.IsNaN(MinX);
        public double MinX => _x1;
        public double MinY => _y1;
        public double MaxX => _x2;
        public double MaxY => _y2;
        internal double Area => (_x2 - _x1) * (_y2 - _y1);
        /// <summary>
        /// This is half the perimeter, which is enough for comparing margins.
        /// </summary>
        internal double Margin => ((_x2 - _x1) + (_y2 - _y1));
        public double Width => _x2 - _x1;
        public double Height => _y2 - _y1;
        internal Envelope Union(in Envelope b) {
            // Math.Min and Math.Max return NaN if either input is NaN, so an Invalid seed would
            // otherwise spread NaN into every union that follows.
            if (IsInvalid) return b;

            var x1 = Math.Min(MinX, b.MinX);
            var y1 = Math.Min(MinY, b.MinY);
            var x2 = Math.Max(MaxX, b.MaxX);
            var y2 = Math.Max(MaxY, b.MaxY);

            return new Envelope(x1, y1, x2, y2);
        }
        public override string ToString() {
            var format_str = "{0}, {1}, {2}, {3}";
            return string.Format(CultureInfo.InvariantCulture,
                format_str,
                _x1,
                _y1,
                _x2,
                _y2);
        }

        internal bool Intersects(in Envelope other) {
            // The comparisons are strict, so envelopes that only share an edge or a corner count
            // as intersecting.
            if (other._x1 > _x2 || other._x2 < _x1 || other._y1 > _y2 || other._y2 < _y1)
                return false;
            return true;
        }
        internal bool Contains(in Envelope other) {
            return MinX <= other.MinX && MinY <= other.MinY 
                && other.MaxX <= MaxX && other.MaxY <= MaxY;
        }
        internal bool IsSameAs(in Envelope other) {
            // Exact floating-point equality is used, and NaN never equals itself, so Invalid is
            // never the same as Invalid.
            return MinX == other.MinX && MinY == other.MinY
                && other.MaxX == MaxX && other.MaxY == MaxY;
        }
        #region STAR-tree specific methods
        /// <summary>
        /// Overlap is not checked. Disjoint inputs such as (0,0,1,1) and (2,2,3,3) give (2,2,1,1).
        /// </summary>
        public Envelope Intersection(in Envelope other) {
            return new Envelope(
                Math.Max(MinX, other.MinX),
                Math.Max(MinY, other.MinY),
                Math.Min(MaxX, other.MaxX),
                Math.Min(MaxY, other.MaxY));
        }
        internal double IntersectionArea(in Envelope other) {
            // Without this guard, the (2,2,1,1) case would give width -1 and height -1, for a
            // false area of 1.
            if (MinX > other.MaxX || MaxX < other.MinX || MinY > other.MaxY || MaxY < other.MinY) {
                return 0;
            }
            return Intersection(other).Area;
        }

        /// <summary>
        /// This returns the squared distance between centers with no square root, which is enough
        /// for ordering. Centers at (0,0) and (3,4) give 25.
        /// </summary>
        public double DistanceTo(in Envelope other) {
            double other_centerX = (other.MinX + other.MaxX) / 2.0;
            double other_centerY = (other.MinY + other.MaxY) / 2.0;

            double this_centerX = (MinX + MaxX) / 2.0;
            double this_centerY = (MinY + MaxY) / 2.0;

            double x = other_centerX - this_centerX;
            double y = other_centerY - this_centerY;

            return x * x + y * y;
        }
        #endregion
    }
}
