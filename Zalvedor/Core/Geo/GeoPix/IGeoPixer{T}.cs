/*
 * Converts points of type T to float pixels and back, and turns lines and areas of T into pixel
 * polylines and polygons.
 */
using System.Runtime.InteropServices;

namespace Zalvedor.Core.Geo.GeoPix
{
    public interface IGeoPixer<T> : IGeoPix, IGeoPixer
    {
        bool Point(out PixelPointF pft, in T sp);
        bool Point(out T sp, in PixelPointF ptF);
        PixelPointF Point(in T sp);
        bool Line(out PolyLineF pl, IVectorChartLine<T> line);
        bool Area(out PolyAreaF pa, IVectorChartArea<T> area);
    }
}
