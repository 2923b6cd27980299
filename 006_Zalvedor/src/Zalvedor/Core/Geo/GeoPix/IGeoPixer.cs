using System.Runtime.InteropServices;

namespace Zalvedor.Core.Geo.GeoPix
{
    /// <summary>
    /// Implementers must supply these generic overloads plus every member inherited from IGeoPix
    /// and IGeoPixer.
    /// </summary>
    public interface IGeoPixer<T> : IGeoPix, IGeoPixer
    {
        bool Point(out PixelPointF pft, [In] ref T sp);
        bool Point(out T sp, [In] ref PixelPointF ptF);
        PixelPointF Point([In] ref T sp);
        bool Line(out PolyLineF pl, IVectorChartLine<T> line);
        bool Area(out PolyAreaF pa, IVectorChartArea<T> area);
    }
}
