/*
 * Abstracts two-dimensional bounds arithmetic over a struct point type T, where a box is a pair of
 * min and max corners; implementations supply containment, clipping, intersection, expansion and
 * conversion to and from x/y doubles.
 */
using System;

namespace Zalvedor.Core.Geo
{
    public interface IBoundsOperations<T>
        where T : struct
    {
        bool Within(in T min, in T max, in T pt);
        void Clip(in T min, in T max, ref T pt);
        void Clip(in T min, in T max, T[] pts);
        void DeconstructPoint(in T pt, out double x, out double y);
        void CreateFromPoints(out T pMin, out T pMax, ReadOnlySpan<T> pts);
        T Centre(in T pMin, in T pMax);
        bool Intersects(in T pMin1, in T pMax1, in T pMin2, in T pMax2);
        void OppositeCorners(in T p0, in T p1, out T p2, out T p3);
        Bounds<T> Expand(in T pMin, in T pMax, in T size);
        void CreatePoint(double x, double y, out T point);
    }
}
