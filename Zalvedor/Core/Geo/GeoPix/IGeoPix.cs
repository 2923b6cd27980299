/*
 * Declares an obsolete view contract that adds to IGeoPixer's conversions the view's geographic
 * bounds, centre, up bearing, display scale, pixel size and margin, along with setters that change
 * the view's position, rotation and scale.
 */
using System;

namespace Zalvedor.Core.Geo.GeoPix
{
	[Obsolete("Don't use this in new code")]
    public interface IGeoPix : IGeoPixer
    {
        CylRect BoundsWithMargin { get; }
        CylRect BoundsWithoutMargin { get; }
        GeoPoint Centre { get; }
        Bearing DirectionOfUp { get; }
        int DisplayScale { get; }
        Distance DistOnePixel { get; set; }
        Distance ErrorAllowed { get; }
        /// <summary>
        /// Warning: only definitive if DirectionOfUp is zero. 
        /// </summary>
        CylRect Extent { get; }
        PixelRect Rect { get; }
        PixelSize ViewSize { get; set; }
        int LineMargin { get; set; }
        CylRect ExtentFor(PixelRect crIn, PixelRect crMargins);
        bool Scroll(PixelSize size, bool bPreserveDirectionOfUp);
        /// <summary>
        /// Each of these three setters also takes a pixel point that is named as invariant for the
        /// change.
        /// </summary>
        void SetCentre(GeoPoint centre, PixelPoint centreInvarient);
        void SetDirectionOfUp(Bearing dir, PixelPoint centreInvarient);
        void SetDisplayScale(int displayScale, PixelPoint displayScaleInvarient);
        void SetPositionAndScale(CylRect gr);
        bool SetRectangleExact(CylRect scr);
    }
}
