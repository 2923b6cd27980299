/*
 * Declares an obsolete contract that converts GeoPoint, SPoint, lines and rhumb areas into pixel
 * shapes, and pixel points back into SPoint; most overloads return a bool and give their result
 * through an out parameter.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Zalvedor.Core.Geo.GeoPix
{
	[System.Obsolete("Don't use this in new code")]
    public interface IGeoPixer
    {
        bool Point(out PixelPointF pft, in GeoPoint gp);
        bool Point(out PixelPointF pft, in SPoint sp);
        bool Point(out SPoint sp, in PixelPointF ptf);
        PixelPointF Point(in SPoint sp);
        bool Line(out PolyLineF pl, GeoLine geoLine);
        bool Line(out PolyLineF pl, IEnumerable<GeoLine> geoLines);
        bool Area(out PolyAreaF paf, GeoArea_Rhumb gar);
        PolyAreaF AreaFromFlattenedPoints(List<SPoint> points);
    }
}
