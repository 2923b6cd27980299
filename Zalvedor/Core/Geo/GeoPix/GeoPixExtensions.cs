/*
 * Moves an IGeoPix view so that a rectangle fits it, and turns a pixel hit point into a small
 * geographic rectangle for hit testing. ZoomTo sets the view's centre and display scale again for
 * each candidate level, so it leaves the view changed even before its final two calls.
 */
namespace Zalvedor.Core.Geo.GeoPix
{
    using System;
    using System.Linq;
    using Zalvedor.Core.Diagnostics;
    using Zalvedor.Core.Geo;

    public static class GeoPixExtensions
    {

        /// <summary>
        /// Centres the view on cylRect and picks a display scale by binary search over the zoom
        /// levels.
        /// </summary>
        public static void ZoomTo(this IGeoPix geoPix, CylRect cylRect)
        {
            var zoomLevelsAscending = DisplayScales.LevelsInRange(DisplayScales.ZoomDirection.ZoomOut);
            var lowerBoundIndex = 0;
            // The search covers the half-open index range [lower, upper), so upper starts one past
            // the last level.
            var upperBoundIndex = zoomLevelsAscending.Length;
            var bestFitZoomLevel = zoomLevelsAscending.First();

            // At the zoomed-in end of the zoom range, an extent may not enclose cylRect at any level. 
            // Consider a cylRect whose size is in between the two smalles zoom levels. The extent 
            // won't ever hold cylRect.

            // Binary search.
            while (lowerBoundIndex < upperBoundIndex)
            {
                // For example, with 8 levels the first probe is index 0 + (8 - 0) / 2 = 4.
                var level = lowerBoundIndex + ((upperBoundIndex - lowerBoundIndex) / 2);
                var levelOfDetail = zoomLevelsAscending[level];
                // If the extent holds cylRect at this level, the search goes on above it;
                // otherwise it goes on below it.
                if (geoPix.ExtentContainsAt(cylRect, levelOfDetail))
                {
                    bestFitZoomLevel = Math.Min(bestFitZoomLevel, levelOfDetail);
                    lowerBoundIndex = level + 1;
                }
                else
                {
                    upperBoundIndex = level;
                }
            }

            // Each probe left the view at the last scale it tried, so the centre and the chosen
            // scale are set again here.
            geoPix.SetCentre(cylRect.Centre.ToGeoPoint(), PixelPoint.CentreOfView);
            geoPix.SetDisplayScale(bestFitZoomLevel, PixelPoint.CentreOfView);
        }

        /// <summary>
        /// Changes the view's centre and scale as a side effect, then tests whether the resulting
        /// extent encloses cylRect.
        /// </summary>
        static bool ExtentContainsAt(this IGeoPix geoPix, CylRect cylRect, int proposedDisplayScale)
        {
            geoPix.SetCentre(cylRect.Centre.ToGeoPoint(), PixelPoint.CentreOfView);
            geoPix.SetDisplayScale(proposedDisplayScale, PixelPoint.CentreOfView);
            return geoPix.Extent.Contains(ref cylRect);
        }


        /// <summary>
        /// Makes a square that reaches pixelExpansion pixels out from hitPoint on each side, then
        /// converts its corners to geographic points; for example, (100,50) with expansion 3 gives
        /// corners (97,47) and (103,53).
        /// </summary>
        public static CylRect GetHitTestCylRect(this IGeoPix geoPix, PixelPointF hitPoint, int pixelExpansion)
        {
            var topLeftBounds = new PixelPointF(hitPoint._x - pixelExpansion, hitPoint._y - pixelExpansion);
            var topLeftValidFlag = geoPix.Point(out var topLeft, ref topLeftBounds);

            var botRightBounds = new PixelPointF(hitPoint._x + pixelExpansion, hitPoint._y + pixelExpansion);
            var botRightValidFlag = geoPix.Point(out var botRight, ref botRightBounds);

            CylRect tempCylRect;

            // Only when both corners convert does the result span them; otherwise the whole view
            // bounds without margin are used.
            if (topLeftValidFlag && botRightValidFlag)
            {
                tempCylRect = CylRect.Empty
                                           .Union(topLeft)
                                           .Union(botRight);
            }
            else
            {
                tempCylRect = geoPix.BoundsWithoutMargin;
            }

            return tempCylRect;
        }
    }
}
