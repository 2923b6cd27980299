/*
 * Gives axis-aligned box operations for two point types: double-precision projected points and
 * single-precision pixel points. Each operation is written twice with the same logic, once per
 * coordinate type. The pixel versions read the _x/_y fields where the projected ones read x/y.
 * Boxes are passed as a min corner and a max corner, and every method expects min to be no greater
 * than max on each axis. The explicit interface members at the end pass calls made through either
 * interface type on to the public overloads, so both routes give the same results.
 */
using System;

namespace Zalvedor.Core.Geo
{
    public class BoundsOperations : IBoundsOperations<GeoPix.ProjectedPointD>, IBoundsOperations<GeoPix.PixelPointF>
    {
        /// <summary>
        /// Clamps one point in place to the box whose corners are min and max.
        /// </summary>
        public void Clip(in GeoPix.ProjectedPointD min, in GeoPix.ProjectedPointD max, ref GeoPix.ProjectedPointD pt)
            => clip(min.x, max.x, min.y, max.y, ref pt);

        public void Clip(in GeoPix.ProjectedPointD min, in GeoPix.ProjectedPointD max, GeoPix.ProjectedPointD[] pts)
        {
            // Each array element is clamped in place through its ref, so the caller's array holds
            // the results.
            for (int index = 0; index < pts.Length; index++)
                clip(min.x, max.x, min.y, max.y, ref pts[index]);
        }

        /// <summary>
        /// Clamps each axis separately; for example, (-3, 7) in the box (0,0)-(5,5) becomes (0, 5).
        /// A NaN coordinate fails every comparison, so it passes through unchanged.
        /// </summary>
        private void clip(double minMinX, double maxMaxX, double minMinY, double maxMaxY, 
            ref GeoPix.ProjectedPointD target)
        {
            target.x = target.x < minMinX ? minMinX : target.x > maxMaxX ? maxMaxX : target.x;
            target.y = target.y < minMinY ? minMinY : target.y > maxMaxY ? maxMaxY : target.y;

            // Once clamped, a coordinate can only still be infinite if the matching bound is
            // infinite too; this branch swaps it for the bound on the same side.
            if (Double.IsInfinity(target.x))
            {
                target.x = Double.IsPositiveInfinity(target.x) ? maxMaxX : minMinX;
            }

            if (Double.IsInfinity(target.y))
            {
                target.y = Double.IsPositiveInfinity(target.y) ? maxMaxY : minMinY;
            }
        }

        /// <summary>
        /// Edges count as inside, so a point lying exactly on min or max returns true.
        /// </summary>
        public bool Within(in GeoPix.ProjectedPointD min, in GeoPix.ProjectedPointD max, 
            in GeoPix.ProjectedPointD pt) => (pt.x >= min.x && pt.x <= max.x) &&
                                             (pt.y >= min.y && pt.y <= max.y);

        /// <summary>
        /// Folds a new value into a running minimum; expand below does the same for a running
        /// maximum.
        /// </summary>
        private void accommodate(ref double minMin, double otherMin) => minMin = Math.Min(minMin, otherMin);
        private void expand(ref double maxMax, double val) => maxMax = Math.Max(maxMax, val);

        public void CreateFromPoints(out GeoPix.ProjectedPointD pMin, out GeoPix.ProjectedPointD pMax,
            ReadOnlySpan<GeoPix.ProjectedPointD> pts)
        {
            // An empty span leaves min at MaxValue and max at MinValue, an inverted box.
            double minX = Double.MaxValue, minY = Double.MaxValue, maxX = Double.MinValue, maxY = Double.MinValue;
            // A single pass tightens all four extents; for example, (1,5) and (3,2) give min (1,2)
            // and max (3,5).
            foreach (var pt in pts)
            {
                accommodate(ref minX, pt.x);
                accommodate(ref minY, pt.y);
                expand(ref maxX, pt.x);
                expand(ref maxY, pt.y);
            }
            pMin = new GeoPix.ProjectedPointD(minX, minY);
            pMax = new GeoPix.ProjectedPointD(maxX, maxY);
        }

        /// <summary>
        /// Adds half the width and half the height to min; for example, (0,0)-(10,4) gives (5,2).
        /// </summary>
        public GeoPix.ProjectedPointD Centre(in GeoPix.ProjectedPointD pMin, in GeoPix.ProjectedPointD pMax)
        {
            return new GeoPix.ProjectedPointD(pMin.x + ((pMax.x - pMin.x) / 2),
                pMin.y + ((pMax.y - pMin.y) / 2));
        }

        /// <summary>
        /// Single-precision version of the projected-point clamp above, clamping one point in
        /// place.
        /// </summary>
        public void Clip(in GeoPix.PixelPointF min, in GeoPix.PixelPointF max, ref GeoPix.PixelPointF pt)
            => clip(min._x, max._x, min._y, max._y, ref pt);

        public void Clip(in GeoPix.PixelPointF min, in GeoPix.PixelPointF max, GeoPix.PixelPointF[] pts)
        {
            for (int index = 0; index < pts.Length; index++)
                clip(min._x, max._x, min._y, max._y, ref pts[index]);
        }

        /// <summary>
        /// Same clamping as the double version; the float coordinates are widened to double only
        /// for the infinity test.
        /// </summary>
        private void clip(float minMinX, float maxMaxX, float minMinY, float maxMaxY, 
            ref GeoPix.PixelPointF target)
        {
            target._x = target._x < minMinX ? minMinX : target._x > maxMaxX ? maxMaxX : target._x;
            target._y = target._y < minMinY ? minMinY : target._y > maxMaxY ? maxMaxY : target._y;

            if (Double.IsInfinity(target._x))
            {
                target._x = Single.IsPositiveInfinity(target._x) ? maxMaxX : minMinX;
            }

            if (Double.IsInfinity(target._y))
            {
                target._y = Single.IsPositiveInfinity(target._y) ? maxMaxY : minMinY;
            }
        }

        /// <summary>
        /// Pixel-point containment test; like the projected version, it counts edges as inside.
        /// </summary>
        public bool Within(in GeoPix.PixelPointF min, in GeoPix.PixelPointF max,
            in GeoPix.PixelPointF pt) => (pt._x >= min._x && pt._x <= max._x) &&
                                         (pt._y >= min._y && pt._y <= max._y);

        private void accommodate(ref float minMin, float otherMin) => minMin = Math.Min(minMin, otherMin);
        private void expand(ref float maxMax, float val) => maxMax = Math.Max(maxMax, val);

        public void CreateFromPoints(out GeoPix.PixelPointF pMin, out GeoPix.PixelPointF pMax,
            ReadOnlySpan<GeoPix.PixelPointF> pts)
        {
            // An empty span leaves these values inverted too, giving min at Single.MaxValue and
            // max at Single.MinValue.
            float minX = Single.MaxValue, minY = Single.MaxValue, maxX = Single.MinValue, maxY = Single.MinValue;
            foreach (var pt in pts)
            {
                accommodate(ref minX, pt._x);
                accommodate(ref minY, pt._y);
                expand(ref maxX, pt._x);
                expand(ref maxY, pt._y);
            }
            pMin = new GeoPix.PixelPointF(minX, minY);
            pMax = new GeoPix.PixelPointF(maxX, maxY);
        }

        /// <summary>
        /// Averages the two corners instead of adding half the extent to min; for example,
        /// (2,2)-(6,10) gives (4,6).
        /// </summary>
        public GeoPix.PixelPointF Centre(in GeoPix.PixelPointF pMin, in GeoPix.PixelPointF pMax)
        {
            return new GeoPix.PixelPointF((pMin._x + pMax._x) / 2,
                (pMin._y + pMax._y) / 2);
        }

        /// <summary>
        /// Each tuple is a (low, high) range. The result is true when either end of v falls inside
        /// other, or when v spans all of other. Ranges that only touch count as overlapping: (0,5)
        /// against (5,9) is true because 5 lies within 5..9.
        /// </summary>
        private static bool liesInBetween<TAnyNum>((TAnyNum, TAnyNum) v, 
            (TAnyNum, TAnyNum) other) where TAnyNum : struct, IComparable<TAnyNum>
        {
            return (v.Item1.CompareTo(other.Item1) >= 0 && v.Item1.CompareTo(other.Item2) <= 0) ||
                   (v.Item2.CompareTo(other.Item1) >= 0 && v.Item2.CompareTo(other.Item2) <= 0) ||
                   (v.Item1.CompareTo(other.Item1) <= 0 && v.Item2.CompareTo(other.Item2) >= 0);
        }

        /// <summary>
        /// Two boxes intersect only when their x ranges and their y ranges both overlap, and shared
        /// edges count.
        /// </summary>
        public bool Intersects(in GeoPix.ProjectedPointD pMin1, in GeoPix.ProjectedPointD pMax1, 
            in GeoPix.ProjectedPointD pMin2, in GeoPix.ProjectedPointD pMax2)
        {
            return liesInBetween((pMin1.x, pMax1.x), (pMin2.x, pMax2.x))
                   && liesInBetween((pMin1.y, pMax1.y), (pMin2.y, pMax2.y));
        }

        public bool Intersects(in GeoPix.PixelPointF pMin1, in GeoPix.PixelPointF pMax1, 
            in GeoPix.PixelPointF pMin2, in GeoPix.PixelPointF pMax2)
        {
            return liesInBetween((pMin1._x, pMax1._x), (pMin2._x, pMax2._x))
                   && liesInBetween((pMin1._y, pMax1._y), (pMin2._y, pMax2._y));
        }

        /// <summary>
        /// Mixes the coordinates of two points: it pairs v's first value with other's second value,
        /// and other's first value with v's second value.
        /// </summary>
        private void swap<TAnyNum>(in (TAnyNum, TAnyNum) v, in (TAnyNum, TAnyNum) other,
            out (TAnyNum, TAnyNum) corner1, out (TAnyNum, TAnyNum) corner2)
            where TAnyNum : struct
        {
            corner1 = (v.Item1, other.Item2);
            corner2 = (other.Item1, v.Item2);
        }

        /// <summary>
        /// From one pair of diagonal corners, builds the other two corners of the same box; for
        /// example, (0,0) and (4,3) give (0,3) and (4,0).
        /// </summary>
        public void OppositeCorners(in GeoPix.ProjectedPointD p0, in GeoPix.ProjectedPointD p1, 
            out GeoPix.ProjectedPointD p2, out GeoPix.ProjectedPointD p3)
        {
            swap((p0.x, p0.y), (p1.x, p1.y), out var d, out var e);

            p2 = new GeoPix.ProjectedPointD(d.Item1, d.Item2);
            p3 = new GeoPix.ProjectedPointD(e.Item1, e.Item2);
        }

        public void OppositeCorners(in GeoPix.PixelPointF p0, in GeoPix.PixelPointF p1, 
            out GeoPix.PixelPointF p2, out GeoPix.PixelPointF p3)
        {
            swap((p0._x, p0._y), (p1._x, p1._y), out var d, out var e);

            p2 = new GeoPix.PixelPointF(d.Item1, d.Item2);
            p3 = new GeoPix.PixelPointF(e.Item1, e.Item2);
        }

        /// <summary>
        /// Grows the box by moving min down by size and max up by size, using the point type's
        /// subtraction and addition operators.
        /// </summary>
        public Bounds<GeoPix.ProjectedPointD> Expand(in GeoPix.ProjectedPointD pMin, in GeoPix.ProjectedPointD pMax, 
            in GeoPix.ProjectedPointD size)
        {
            return new Bounds<GeoPix.ProjectedPointD>(pMin - size, pMax + size);
        }

        public Bounds<GeoPix.PixelPointF> Expand(in GeoPix.PixelPointF pMin, in GeoPix.PixelPointF pMax,
            in GeoPix.PixelPointF size)
        {
            return new Bounds<GeoPix.PixelPointF>(pMin - size, pMax + size);
        }

        public void DeconstructPoint(in GeoPix.ProjectedPointD pt, out double x, out double y)
        {
            (x, y) = (pt.x, pt.y);
        }

        /// <summary>
        /// The float coordinates are widened to double, so this loses no precision.
        /// </summary>
        public void DeconstructPoint(in GeoPix.PixelPointF pt, out double x, out double y)
        {
            (x, y) = (pt._x, pt._y);
        }

        // This is because generic values are never used polymorphically (forced to use derived class).
        // Therefore, making these wrappers around generic implementations for strong typed use elsewhere
        // gives no performance overhead.

        public void CreatePoint(double x, double y, out GeoPix.ProjectedPointD pp)
        {
            pp = new GeoPix.ProjectedPointD(x, y);
        }

        public void CreatePoint(double x, double y, out GeoPix.PixelPointF pp)
        {
            // Casting to float rounds doubles that have more precision than single precision can
            // hold.
            pp = new GeoPix.PixelPointF((float) x, (float) y);
        }

        // Overide for projected type ⬇
        bool IBoundsOperations<GeoPix.ProjectedPointD>.Within(in GeoPix.ProjectedPointD min, in GeoPix.ProjectedPointD max,
            in GeoPix.ProjectedPointD pt)
            => Within(min, max, pt);

        /// <summary>
        /// Interface calls to the single-point clamp are routed to the public overload.
        /// </summary>
        void IBoundsOperations<GeoPix.ProjectedPointD>.Clip(in GeoPix.ProjectedPointD min, in GeoPix.ProjectedPointD max, 
            ref GeoPix.ProjectedPointD pt)
            => Clip(min, max, ref pt);

        void IBoundsOperations<GeoPix.ProjectedPointD>.Clip(in GeoPix.ProjectedPointD min, in GeoPix.ProjectedPointD max,
            GeoPix.ProjectedPointD[] pts)
            => Clip(min, max, pts);

        void IBoundsOperations<GeoPix.ProjectedPointD>.DeconstructPoint(in GeoPix.ProjectedPointD pt, out double x, 
            out double y)
            => DeconstructPoint(pt, out x, out y);

        GeoPix.ProjectedPointD IBoundsOperations<GeoPix.ProjectedPointD>.Centre(in GeoPix.ProjectedPointD pMin, in GeoPix.ProjectedPointD pMax)
            => Centre(pMin, pMax);

        bool IBoundsOperations<GeoPix.ProjectedPointD>.Intersects(in GeoPix.ProjectedPointD pMin1, in GeoPix.ProjectedPointD pMax1, in GeoPix.ProjectedPointD pMin2, in GeoPix.ProjectedPointD pMax2)
            => Intersects(pMin1, pMax1, pMin2, pMax2);

        void IBoundsOperations<GeoPix.ProjectedPointD>.OppositeCorners(in GeoPix.ProjectedPointD p0, in GeoPix.ProjectedPointD p1,
            out GeoPix.ProjectedPointD p2, out GeoPix.ProjectedPointD p3) => OppositeCorners(p0, p1, out p2, out p3);

        Bounds<GeoPix.ProjectedPointD> IBoundsOperations<GeoPix.ProjectedPointD>.Expand(in GeoPix.ProjectedPointD pMin, 
            in GeoPix.ProjectedPointD pMax, in GeoPix.ProjectedPointD size) => Expand(pMin, pMax, size);

        // Override for canvas type ⬇
        bool IBoundsOperations<GeoPix.PixelPointF>.Within(in GeoPix.PixelPointF min, in GeoPix.PixelPointF max,
            in GeoPix.PixelPointF pt)
            => Within(min, max, pt);

        /// <summary>
        /// Routes calls made through the pixel interface to the public single-point clamp.
        /// </summary>
        void IBoundsOperations<GeoPix.PixelPointF>.Clip(in GeoPix.PixelPointF min, in GeoPix.PixelPointF max,
            ref GeoPix.PixelPointF pt)
            => Clip(min, max, ref pt);

        void IBoundsOperations<GeoPix.PixelPointF>.Clip(in GeoPix.PixelPointF min, in GeoPix.PixelPointF max,
            GeoPix.PixelPointF[] pts)
            => Clip(min, max, pts);

        void IBoundsOperations<GeoPix.PixelPointF>.DeconstructPoint(in GeoPix.PixelPointF pt, out double x,
            out double y)
            => DeconstructPoint(pt, out x, out y);

        GeoPix.PixelPointF IBoundsOperations<GeoPix.PixelPointF>.Centre(in GeoPix.PixelPointF pMin,
            in GeoPix.PixelPointF pMax)
            => Centre(pMin, pMax);

        /// <summary>
        /// Interface intersection calls use the same inclusive overlap test as the public overload.
        /// </summary>
        bool IBoundsOperations<GeoPix.PixelPointF>.Intersects(in GeoPix.PixelPointF pMin1, in GeoPix.PixelPointF pMax1,
            in GeoPix.PixelPointF pMin2, in GeoPix.PixelPointF pMax2)
            => Intersects(pMin1, pMax1, pMin2, pMax2);

        void IBoundsOperations<GeoPix.PixelPointF>.OppositeCorners(in GeoPix.PixelPointF p0, in GeoPix.PixelPointF p1,
            out GeoPix.PixelPointF p2, out GeoPix.PixelPointF p3) => OppositeCorners(p0, p1, out p2, out p3);

        /// <summary>
        /// Expansion through the pixel interface returns the same Bounds as the public method.
        /// </summary>
        Bounds<GeoPix.PixelPointF> IBoundsOperations<GeoPix.PixelPointF>.Expand(in GeoPix.PixelPointF pMin,
            in GeoPix.PixelPointF pMax, in GeoPix.PixelPointF size) => Expand(pMin, pMax, size);
    }
}
