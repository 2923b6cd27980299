/*
 * Represents an axis-aligned box over a generic point type T by its Min and Max corners, with
 * queries for size, clamping, expanding, clipping, containment and overlap. All point handling
 * goes through one static IBoundsOperations<T>, shared by every Bounds<T> of the same T, which
 * builds points from X/Y doubles and splits them back. Width, Height and Clamp work on those
 * doubles, while the other members hand Min and Max straight to it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Zalvedor.Core.Geo
{
    public readonly struct Bounds<T> where T : struct
    {
        /// <summary>
        /// Shared per closed generic type T, and obtained by casting a BoundsOperations instance to
        /// the interface for T.
        /// </summary>
        private static IBoundsOperations<T> ops = new BoundsOperations() as IBoundsOperations<T>;

        public T Min { get; }

        public T Max { get; }

        public Bounds (T min, T max)
        {
            Min = min;
            Max = max;
        }

        public Bounds (ReadOnlySpan<T> points)
        {
            // The ops instance works out both corners from the span, and the struct only stores
            // what it returns.
            ops.CreateFromPoints (out T min, out T max, points);
            Min = min;
            Max = max;
        }

        public double Width
        {
            get
            {
                var (xmax, _) = DeconstructPoint (Max);
                var (xmin, _) = DeconstructPoint (Min);
                // X of Max minus X of Min, so Min (2,3) and Max (7,9) give 5, and a Min right of
                // Max gives a negative width.
                return xmax - xmin;
            }
        }

        public double Height
        {
            get
            {
                var (_, ymax) = DeconstructPoint (Max);
                var (_, ymin) = DeconstructPoint (Min);
                return ymax - ymin;
            }
        }

        [SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "<Pending>")]
        private static (double, double) DeconstructPoint ([In] in T pt)
        {
            ops.DeconstructPoint (in pt, out var x, out var y);
            return (x, y);
        }

        public Bounds<T> Clamp (Bounds<T> toBounds)
        {
            ops.DeconstructPoint (Min, out var x1, out var y1);
            ops.DeconstructPoint (Max, out var x2, out var y2);
            ops.DeconstructPoint (toBounds.Min, out var x3, out var y3);
            ops.DeconstructPoint (toBounds.Max, out var x4, out var y4);

            // Takes the larger of the two minimums and the smaller of the two maximums on each
            // axis, so (0,0)-(10,10) clamped to (5,-5)-(20,8) gives (5,0)-(10,8), and boxes that
            // don't overlap yield a Min beyond Max.
            var newx1 = Math.Max (x1, x3);
            var newy1 = Math.Max (y1, y3);
            var newx2 = Math.Min (x2, x4);
            var newy2 = Math.Min (y2, y4);
            return new Bounds<T> (ops.CreatePoint (newx1, newy1), ops.CreatePoint (newx2, newy2));
        }

        public Bounds<T> Expand (T diff)
            => ops.Expand (Min, Max, in diff);

        public void Clip (T[] pts) => ops.Clip (Min, Max, pts);

        public void Clip (ref T other) => ops.Clip (Min, Max, ref other);

        public bool Within ([In] in T other) => ops.Within (Min, Max, in other);

        public bool Intersects ([In] in Bounds<T> other)
            => ops.Intersects (Min, Max, other.Min, other.Max);

        public T Centre => ops.Centre (Min, Max);

        public override string ToString()
            => $"({Min}) - ({Max})";

    }

}
