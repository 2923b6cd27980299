using Zalvedor.Core.Geo;
using Zalvedor.Core.Geo.GeoPix;

namespace Annotations
{
    /// <summary>
    /// A geographic point together with its SPoint and its pixel in the owner's view.
    /// </summary>
    internal struct ViewportPoint
    {
        internal GeoPoint cll;
        internal SPoint sp;
        internal PixelPointF pixel;

        internal ViewportPoint(GeoPoint cll, GeoPixViewport owner)
        {
            this.cll = cll;
            sp = new SPoint(cll);
            pixel = owner.Point(in sp);
        }
    }
}
