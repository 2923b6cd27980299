using System;

using Zalvedor.Core.Geo;
using Zalvedor.Core.Geo.GeoPix;

namespace Annotations
{
    partial class GeoPixViewport
    {
        /// <summary>
        /// Outcode against the geographic bounds: 1 north, 2 south, 4 west, 8 east, and 0 inside.
        /// The longitude must be unwrapped about the same centre as the bounds' east and west.
        /// </summary>
        static int OutCodeFor(int lat, long unwrappedLon, ViewBounds bounds)
        {
            var outCode = 0;
            if (lat > bounds.GeoBounds.NorthICU)
            {
                outCode |= 1;
            }
            if (lat < bounds.GeoBounds.SouthICU)
            {
                outCode |= 2;
            }
            if (unwrappedLon < bounds.UnwrappedWest)
            {
                outCode |= 4;
            }
            if (unwrappedLon > bounds.UnwrappedEast)
            {
                outCode |= 8;
            }
            return outCode;
        }

        /// <summary>
        /// Moves the outside end along the segment onto the bounds: north or south first, then east
        /// or west with the outcode of the moved point.
        /// </summary>
        SPoint EdgeIntersection(in ClipPoint inside, in ClipPoint outside, int outCode, in ViewBounds bounds)
        {
            var exit = new ClipPoint(outside);
            if ((outCode & 3) != 0)
            {
                long latDelta = exit.Location().GeodeticLatICU - inside.Location().GeodeticLatICU;
                if (latDelta != 0)
                {
                    var lonDelta = exit.UnwrappedLon() - inside.UnwrappedLon();
                    var edgeLat = (outCode & 1) != 0 ? bounds.GeoBounds.NorthICU : bounds.GeoBounds.SouthICU;
                    var lon = inside.UnwrappedLon() + lonDelta * (edgeLat - inside.Location().GeodeticLatICU) / latDelta;
                    exit = new ClipPoint(edgeLat, lon, centrePoint.LonICU, bounds);
                    outCode = exit.OutCode();
                }
            }
            if ((outCode & 12) != 0)
            {
                var lonDelta = exit.UnwrappedLon() - inside.UnwrappedLon();
                if (lonDelta != 0)
                {
                    var edgeLon = (outCode & 8) != 0 ? bounds.UnwrappedEast : bounds.UnwrappedWest;
                    var lat = inside.Location().GeodeticLatICU + ((long)exit.Location().GeodeticLatICU - inside.Location().GeodeticLatICU) * (edgeLon - inside.UnwrappedLon()) / lonDelta;
                    exit = new ClipPoint((int)lat, edgeLon, centrePoint.LonICU, bounds);
                }
            }
            return exit.Location();
        }

        /// <summary>
        /// Where a segment running the short way across the date line leaves the bounds on the
        /// inside end's side: the outside end is moved by a turn next to the inside one, the
        /// crossing is taken at the west or east bound, and cut back to north or south if it falls
        /// beyond them.
        /// </summary>
        SPoint AntimeridianCrossing(in ClipPoint inside, in ClipPoint outside, ViewBounds bounds)
        {
            var lon1 = outside.UnwrappedLon();
            long lat1 = outside.Location().GeodeticLatICU;
            var lon0 = inside.UnwrappedLon();
            long lat0 = inside.Location().GeodeticLatICU;
            var centreLon = centrePoint.LonICU;
            if (lon0 < centreLon)
            {
                if (lon1 > centreLon)
                {
                    lon1 -= ICU.MaxLonRange;
                }
            }
            else if (lon1 < centreLon)
            {
                lon1 += ICU.MaxLonRange;
            }
            var lonDelta = lon1 - lon0;
            if (lonDelta != 0)
            {
                lon1 = lon0 < centreLon ? bounds.UnwrappedWest : bounds.UnwrappedEast;
                lat1 = lat0 + (lat1 - lat0) * (lon1 - lon0) / lonDelta;
            }
            if (lat1 > bounds.GeoBounds.NorthICU || lat1 < bounds.GeoBounds.SouthICU)
            {
                var latDelta = lat1 - lat0;
                if (latDelta != 0)
                {
                    var edgeLat = lat1 > bounds.GeoBounds.NorthICU ? bounds.GeoBounds.NorthICU : bounds.GeoBounds.SouthICU;
                    lon1 = lon0 + (lon1 - lon0) * (edgeLat - lat0) / latDelta;
                    lat1 = edgeLat;
                }
            }
            return new SPoint((int)lat1, WrapLon(lon1, centreLon));
        }
    }
}
