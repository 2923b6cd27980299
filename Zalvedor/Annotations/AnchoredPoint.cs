using Zalvedor.Core.Geo;
using Zalvedor.Core.Geo.GeoPix;

namespace Annotations
{
    /// <summary>
    /// A geographic point together with its projection and its pixel in the owner's view.
    /// </summary>
    internal struct AnchoredPoint
    {
        internal GeoPoint cll;
        internal ProjectedPoint sp;
        internal PixelPointF pixel;

        internal AnchoredPoint(GeoPoint cll, ProjectedPoint sp, ChartProjector owner)
        {
            this.cll = cll;
            this.sp = sp;
            pixel = owner.ToPixel(new SPoint(cll));
        }
    }
}
