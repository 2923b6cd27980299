/*
 * Wraps the out-parameter methods of IBoundsOperations<T> as extension methods that return a point
 * or an (x, y) tuple, so points can be built and split inline.
 */
using System.Runtime.InteropServices;

namespace Zalvedor.Core.Geo
{
    public static class BoundsExtensions
    {
        public static (double,double) DeconstructPoint<T>(this IBoundsOperations<T> ops, [In] in T pt) where T : struct
        {
            ops.DeconstructPoint(in pt, out var x, out var y);
            return (x, y);
        }

        public static T CreatePoint<T>(this IBoundsOperations<T> ops, double x, double y) where T : struct
        {
            ops.CreatePoint(x, y, out var pt);
            return pt;
        }
    }
}
