/*
 * Maps geographic points to screen pixels and back for a view that can pan, zoom and rotate. The
 * inputs are a centre point, a display scale, a bearing of up and a view size, and Recalculate
 * turns them into forward and inverse affine coefficients in ICU units, a geographic extent and
 * three ViewBounds clip regions. The Point overloads apply those coefficients and test visibility
 * against extent, viewRect and excludedRect. The Line and Area methods unwrap longitudes about the
 * centre, clip with outcodes and date-line crossings, and emit PolyLineF or PolyAreaF through
 * LineClipper and AreaBuilder. The setters, SetDisplayScale, SetDirectionOfUp, SetCentre and
 * Scroll recalculate whenever they change state, directly or through MoveToKeepPointAt, because
 * every conversion reads the cached coefficients; SetRectangleExact writes those coefficients
 * itself for a north-up view.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zalvedor.Core.Geo;
using Zalvedor.Core.Geo.GeoPix;

namespace Annotations
{
    partial class GeoPixViewport :
    IGeoPix, IGeoPixer, IGeoPixer<SPoint>
    {
        /// <summary>
        /// Scaling mode that Recalculate and SetRectangleExact pass on to the projection's
        /// GetScaleFactors; the projection receives it unchanged.
        /// </summary>
        readonly ProjectionScaling projectionScaling;
        readonly Projection projection;

        /// <summary>
        /// Geographic box that Recalculate keeps the centre inside through LimitLatitude and
        /// LimitLongitude; the constructor replaces an empty box with CylRect.World().
        /// </summary>
        readonly CylRect limits;

        /// <summary>
        /// Clip regions rebuilt at the end of Recalculate and SetRectangleExact. lineBounds uses
        /// lineMargin and serves lines, and innerBounds uses a resource-read margin and serves
        /// chart areas. marginBounds is a struct copy of lineBounds, used for flattened and rhumb
        /// areas and for BoundsWithMargin.
        /// </summary>
        ViewBounds
            marginBounds, innerBounds, lineBounds;

        /// <summary>
        /// Geographic point drawn at viewCentre; every projection offset is measured from it.
        /// Recalculate replaces it with a copy clamped into limits, so a centre written by a caller
        /// can move.
        /// </summary>
        SPoint centrePoint;
        /// <summary>
        /// Integer form of the forward coefficients. Recalculate lowers fixedShift until the
        /// largest coefficient times the multiplier is below a resource-read ceiling, then rounds
        /// each coefficient times that multiplier.
        /// </summary>
        int fixedScale, fixedShift;
        int fixedXX, fixedXY;
        int fixedYX, fixedYY;
        /// <summary>
        /// Rotation of the view. Its cosine and sine enter all four coefficients of both matrices,
        /// and ExtentFor uses it to choose which pixel corner yields the northern limit.
        /// </summary>
        Bearing directionOfUp;
        /// <summary>
        /// Ground length of one pixel before scaling; multiplied by currentScale it gives the
        /// ground each pixel covers, which Recalculate and SetCentre use, and SetRectangleExact
        /// divides by it to derive currentScale.
        /// </summary>
        Distance distOnePixel;
        /// <summary>
        /// Set from CheckValid at the end of each recalculation.
        /// </summary>
        bool isValid;
        /// <summary>
        /// Pixel rectangle inside the view that the Point overloads test after viewRect; a point
        /// inside it gets a different result from one elsewhere in the view.
        /// </summary>
        PixelRect excludedRect;
        /// <summary>
        /// Geographic box covering the view plus margins. It comes from ExtentFor in Recalculate or
        /// is copied straight from the argument in SetRectangleExact, and the Point overloads test
        /// points against it before any pixel test.
        /// </summary>
        CylRect extent;
        /// <summary>
        /// Forward matrix: maps an ICU longitude offset and an ICU-scaled projected latitude offset
        /// from the centre to a pixel offset from viewCentre.
        /// </summary>
        double toPixelXX, toPixelXY;
        double toPixelYX, toPixelYY;
        /// <summary>
        /// Pixel margin around viewRect used to build lineBounds, and through the copy also
        /// marginBounds.
        /// </summary>
        int lineMargin;
        /// <summary>
        /// Inverse matrix used by PixelToICU: turns a pixel offset from viewCentre into an ICU
        /// longitude offset and a projected latitude offset that is later divided by ICU.PerDegree.
        /// </summary>
        double toLonX, toLonY;
        double toLatX, toLatY;
        /// <summary>
        /// centreProjectedLat is the projected latitude of centrePoint, subtracted from every
        /// point's projected latitude; latScale and lonScale are the projection's scale factors at
        /// the clamped centre latitude.
        /// </summary>
        double centreProjectedLat, latScale;
        double lonScale;
        /// <summary>
        /// Display scale: ground per pixel is distOnePixel times this, and ErrorAllowed grows
        /// linearly with it.
        /// </summary>
        int currentScale;
        /// <summary>
        /// Size derived from the rotation and handed to each AreaBuilder; SetRectangleExact sets it
        /// to fixed resource values because its view has no rotation.
        /// </summary>
        PixelSizeF pixelAspect;
        PixelSize viewSize;
        /// <summary>
        /// Pixel rectangle of the view, which Recalculate and SetRectangleExact lay out around
        /// viewCentre from viewSize.
        /// </summary>
        PixelRect viewRect;
        PixelPoint viewCentre;

        /// <summary>
        /// Seeds every view input and several derived values from the embedded resource table, then
        /// recalculates. The world rectangle replaces empty limits, so the clamping in Recalculate
        /// has a real box to clamp into.
        /// </summary>
        internal GeoPixViewport(Projection projection, CylRect limits)
        {
            this.projection = projection;

            distOnePixel = Distance.FromMetres(EmbeddedResource.ReadDouble(9528));
            this.limits = (limits.IsEmpty ? CylRect.World() : limits);
            projectionScaling = (ProjectionScaling)EmbeddedResource.ReadInt(9536);
            currentScale = EmbeddedResource.ReadInt(9540);
            centrePoint = new SPoint(EmbeddedResource.ReadDouble(9544), EmbeddedResource.ReadDouble(9552), (AngleUnits)EmbeddedResource.ReadInt(9560));
            centreProjectedLat = EmbeddedResource.ReadDouble(9564);
            latScale = EmbeddedResource.ReadDouble(9572);
            lonScale = EmbeddedResource.ReadDouble(9580);
            viewCentre = new PixelPoint(EmbeddedResource.ReadInt(9588), EmbeddedResource.ReadInt(9592));
            viewSize = new PixelSize(EmbeddedResource.ReadInt(9596), EmbeddedResource.ReadInt(9600));
            lineMargin = EmbeddedResource.ReadInt(9604);
            excludedRect = new PixelRect(EmbeddedResource.ReadInt(9608), EmbeddedResource.ReadInt(9612), EmbeddedResource.ReadInt(9616), EmbeddedResource.ReadInt(9620));
            directionOfUp = Bearing.FromDegrees(EmbeddedResource.ReadDouble(9624));
            // Recalculate must come last. It clamps centrePoint into limits and overwrites the
            // centreProjectedLat, latScale and lonScale just read. It also builds viewRect, extent
            // and the bounds that every Point, Line and Area call reads.
            Recalculate();
        }

        /// <summary>
        /// Changing the ground length of a pixel rescales both matrices and the extent, so the
        /// setter recalculates at once.
        /// </summary>
        public Distance DistOnePixel
        {
            get {
                return distOnePixel;
            }
            set {
                distOnePixel = value;
                Recalculate();
            }
        }

        /// <summary>
        /// Only lineBounds and marginBounds depend on the margin, but the setter runs the full
        /// recalculation to rebuild them.
        /// </summary>
        public int LineMargin
        {
            get {
                return lineMargin;
            }
            set {
                lineMargin = value;
                Recalculate();
            }
        }

        public PixelSize ViewSize
        {
            get {
                return viewSize;
            }
            set {
                viewSize = value;
                // viewCentre is recomputed from the new size before Recalculate, which lays
                // viewRect out around it; the offset and divisor applied to width and height come
                // from the resource table.
                viewCentre = new PixelPoint((viewSize._width + EmbeddedResource.ReadInt(7932)) / EmbeddedResource.ReadInt(7936), (viewSize._height + EmbeddedResource.ReadInt(7940)) / EmbeddedResource.ReadInt(7944));
                Recalculate();
            }
        }

        /// <summary>
        /// Fits the view to visibleArea. Each axis yields the display scale at which its span fills
        /// Rect at DistOnePixel, the larger one wins so both axes fit, and
        /// DisplayScales.NextAllowedScale snaps it to an allowed value. The scale is set before the
        /// centre so that SetCentre measures its tolerance with the new scale.
        /// </summary>
        public void SetPositionAndScale(CylRect visibleArea)
        {
            // midProjected combines the two projected latitudes with a resource-read divisor and
            // is converted back with ToGeodeticLat, so the centre latitude is chosen in projected
            // space. Longitude uses the plain degree range because ToPixel treats longitude
            // offsets linearly.
            double
                latSpan = Math.Abs(projection.ToProjectedLat(visibleArea.NorthGeodeticDegrees) -
                projection.ToProjectedLat(visibleArea.SouthGeodeticDegrees)),
                midProjected = (projection.ToProjectedLat(visibleArea.NorthGeodeticDegrees) +
                projection.ToProjectedLat(visibleArea.SouthGeodeticDegrees)) / EmbeddedResource.ReadDouble(7948),
                midLat = projection.ToGeodeticLat(midProjected),
                scaleForLat = latSpan * EmbeddedResource.ReadDouble(7956) * EmbeddedResource.ReadDouble(7964) / (Rect.Height * DistOnePixel.ToMetres()),
                scaleForLon = visibleArea.LonRange.Degrees * EmbeddedResource.ReadDouble(7972) *
                EmbeddedResource.ReadDouble(7980) / (Rect.Width * DistOnePixel.ToMetres());
            int
                minScale = (int)Math.Max(scaleForLat, scaleForLon),
                scale = DisplayScales.NextAllowedScale(minScale, (DisplayScales.ZoomDirection)EmbeddedResource.ReadInt(7988));
            // If snapping put the scale below a resource-read fraction of the needed minimum, the
            // scale is snapped once more in a second resource-chosen direction; only one extra
            // step is taken.
            if (scale < EmbeddedResource.ReadDouble(7992) * minScale)
            {
                scale = DisplayScales.NextAllowedScale(scale, (DisplayScales.ZoomDirection)EmbeddedResource.ReadInt(8000));
            }
            SetDisplayScale(scale, PixelPoint.CentreOfView);
            // The centre uses the latitude found in projected space and the rectangle's own centre
            // longitude.
            SetCentre(GeoPoint.FromGeodetic(midLat, visibleArea.Centre.LonDegs, (AngleUnits)EmbeddedResource.ReadInt(8004)), PixelPoint.CentreOfView);
            extent.Contains(ref visibleArea);
        }

        /// <summary>
        /// Longitude is unwrapped about the centre first, so points just over the date line land
        /// beside it. The projected latitude difference is multiplied by ICU.PerDegree to share dLon's
        /// ICU units before the rotation terms apply.
        /// </summary>
        void ToPixel(out PixelPointF pixel, in SPoint sp)
        {
            double
                dLon =
                UnwrapLon(sp.LonICU, centrePoint.LonICU) -
                centrePoint.LonICU,
                dLat = (LatToProjected(sp.GeodeticLatDegs) - centreProjectedLat) *
                ICU.PerDegree;
            // With directionOfUp at zero, sin is zero, so the XY and YX terms vanish; for example,
            // toPixelXX 0.001 and dLon 20000 ICU put the point 20 pixels right of viewCentre. The
            // sum is cast to float, so very distant points lose sub-pixel precision.
            pixel._x =
                (float)
                (toPixelXX * dLon + toPixelXY * dLat +
                viewCentre._x);
            pixel._y =
                (float)
                (toPixelYX * dLon + toPixelYY * dLat +
                viewCentre._y);
        }

        /// <summary>
        /// Uses the longitude already unwrapped about the view centre when the ClipPoint was built,
        /// rather than calling UnwrapLon again, so area and line vertices keep that unwrap.
        /// </summary>
        PixelPointF ToPixel(in ClipPoint point)
        {
            double
                dLon = point.UnwrappedLon() - centrePoint.LonICU,
                dLat =
                (LatToProjected(point.Location().GeodeticLatDegs) -
                centreProjectedLat) * ICU.PerDegree;
            return new PixelPointF((float)
                                   (toPixelXX * dLon + toPixelXY * dLat +
                                    viewCentre._x),
                                   (float)
                                   (toPixelYX * dLon + toPixelYY * dLat +
                                    viewCentre._y));
        }

        /// <summary>
        /// Converts to SPoint once, so GeoPoint callers get the same visibility rules as the SPoint
        /// overload.
        /// </summary>
        public bool Point(out PixelPointF pixel, in GeoPoint geoPoint)
        {
            SPoint
                sp = new SPoint(geoPoint);
            return Point(out pixel, in sp);
        }

        /// <summary>
        /// The pixel is written whatever the result, so callers can still place off-screen
        /// positions. The returned flag separates points that pass three tests in turn (inside
        /// extent, inside viewRect, outside excludedRect) from all others, and both flags are read
        /// from the resource table.
        /// </summary>
        public bool Point(out PixelPointF pixel, in SPoint sp)
        {
            ToPixel(out pixel, in sp);
            if (extent.Intersects(sp))
            {
                // Pixel coordinates are truncated toward zero for the rectangle tests, so -0.7
                // becomes 0 and 99.9 becomes 99.
                PixelPoint
                    pt = new PixelPoint((int)pixel._x, (int)pixel._y);
                if (viewRect.Contains(pt))
                {
                    if (!excludedRect.Contains(pt))
                    {
                        return EmbeddedResource.ReadInt(8008) != 0;
                    }
                }
            }
            return EmbeddedResource.ReadInt(8012) != 0;
        }

        /// <summary>
        /// Plain projection with no visibility tests, for callers that only need the position.
        /// </summary>
        public PixelPointF Point(in SPoint sp)
        {
            PixelPointF
                pixel;
            ToPixel(out pixel, in sp);
            return pixel;
        }

        /// <summary>
        /// Inverse conversion. PixelToICU overwrites the starting lat and lon values, clamping and
        /// rounding them, and the longitude is then wrapped by at most one MaxLonRange.
        /// </summary>
        public bool Point(out SPoint sp, in PixelPointF pixel)
        {
            long
                lat = EmbeddedResource.ReadInt(8016),
                lon = EmbeddedResource.ReadInt(8020);
            PixelToICU(ref lat, ref lon, in pixel);
            if (lon > ICU.MaxLon)
            {
                lon -= ICU.MaxLonRange;
            }
            else if (lon < -ICU.MaxLon)
            {
                lon += ICU.MaxLonRange;
            }
            // A coordinate still out of range after that gets latitude clamped to ±MaxLat and
            // longitude wrapped until it fits. This yields a well-formed sp, and a separate flag
            // is returned without the visibility tests.
            if (lat < -ICU.MaxLat || lat > ICU.MaxLat || lon < -ICU.MaxLon || lon > ICU.MaxLon)
            {
                lat = MathX.Limit(lat, -ICU.MaxLat, (long)ICU.MaxLat);
                while (lon > ICU.MaxLon)
                {
                    lon -= ICU.MaxLonRange;
                }
                while (lon < -ICU.MaxLon)
                {
                    lon += ICU.MaxLonRange;
                }
                sp = new SPoint((int)lat, (int)lon);
                return EmbeddedResource.ReadInt(8024) != 0;
            }
            else
            {
                sp = new SPoint((int)lat, (int)lon);
                // In-range results go through the same extent, viewRect and excludedRect tests as
                // the forward overload, using the truncated input pixel rather than reprojecting
                // sp.
                if (extent.Intersects(sp))
                {
                    PixelPoint
                        pt = new PixelPoint((int)pixel._x, (int)pixel._y);
                    if (viewRect.Contains(pt))
                    {
                        // Containment in excludedRect is turned into 0 or 1 and compared with a
                        // resource value to produce the result.
                        return ((excludedRect.Contains(pt)) ? 1 : 0) == EmbeddedResource.ReadInt(8028);
                    }
                    else
                    {
                        return (EmbeddedResource.ReadInt(8032) != 0);
                    }
                }
                return (EmbeddedResource.ReadInt(8036) != 0);
            }
        }

        /// <summary>
        /// Every GeoLine is appended to the same PolyLineF, so the whole sequence yields one
        /// polyline, and the using block disposes the enumerator even if a line throws. The result
        /// compares emptiness against a resource value.
        /// </summary>
        public bool Line(out PolyLineF pl, IEnumerable<GeoLine> geoLines)
        {
            pl = default(PolyLineF);
            using (IEnumerator<GeoLine> lines = geoLines.GetEnumerator())
            {
                while (lines.MoveNext())
                {
                    GeoLine
                        line = lines.Current;
                    AddGeoLine(ref pl, line);
                }
            }
            pl.RemoveTrailingRun();
            return (pl.IsEmpty ? 1 : 0) == EmbeddedResource.ReadInt(8040);
        }

        /// <summary>
        /// Single-line form of the same pipeline: start empty, add the line, trim the trailing run,
        /// report emptiness.
        /// </summary>
        public bool Line(out PolyLineF pl, GeoLine geoLine)
        {
            pl = default(PolyLineF);
            AddGeoLine(ref pl, geoLine);
            pl.RemoveTrailingRun();
            return (pl.IsEmpty ? 1 : 0) == EmbeddedResource.ReadInt(8044);
        }

        /// <summary>
        /// Lines whose IsValid is false are skipped. Each endpoint is projected once into a
        /// ViewportPoint and a LineClipper is built on the pixel box of lineBounds.
        /// MaxRecursionDepth then picks one of three tolerance and depth pairs: depth zero, a
        /// resource-read depth, or anything else.
        /// </summary>
        void AddGeoLine(ref PolyLineF pl, GeoLine geoLine)
        {
            if (geoLine.IsValid)
            {
                ViewportPoint start = new ViewportPoint(geoLine.Start, this), end = new ViewportPoint(geoLine.End, this);
                LineClipper clipper = new LineClipper(geoLine, new PixelRectF(lineBounds.PixelBounds));
                int
                    depth = geoLine.MaxRecursionDepth;
                if (depth == 0)
                {
                    SubdivideLine(ref pl, clipper, start, end, EmbeddedResource.ReadDouble(8052), EmbeddedResource.ReadInt(8060));
                }
                else if (depth == EmbeddedResource.ReadInt(8048))
                {
                    SubdivideLine(ref pl, clipper, start, end, EmbeddedResource.ReadDouble(8064), EmbeddedResource.ReadInt(8072));
                }
                else
                {
                    SubdivideLine(ref pl, clipper, start, end, EmbeddedResource.ReadDouble(8076), EmbeddedResource.ReadInt(8084));
                }
            }
        }

        /// <summary>
        /// Flattening tolerance for rhumb areas: a resource-read ground distance times
        /// currentScale, so doubling the scale doubles the tolerance.
        /// </summary>
        public Distance ErrorAllowed
        {
            get {
                return Distance.FromMetres(EmbeddedResource.ReadDouble(8088)) * currentScale;
            }
        }

        /// <summary>
        /// Streams vertices from the chart line, restricted to the geographic box of lineBounds,
        /// and clips them pair by pair. run holds the geographic points of the current visible
        /// piece. AddClippedLineSegment appends to it and flushes it into pl whenever the line
        /// leaves the bounds or crosses the date line, and a final flush handles a piece still open
        /// at the end.
        /// </summary>
        public bool Line(out PolyLineF pl, IVectorChartLine<SPoint> vcl)
        {
            pl = default(PolyLineF);
            using IEnumerator<SPoint>
                points = vcl.GetLine(lineBounds.GeoBounds);
            // A using declaration on a null reference is allowed and skips Dispose, so the null
            // check can follow it; null and an empty sequence each return their own resource flag.
            if (points == null)
            {
                return (EmbeddedResource.ReadInt(8096) != 0);
            }
            if (!(points.MoveNext()))
            {
                return (EmbeddedResource.ReadInt(8100) != 0);
            }
            List<SPoint>
                run = new List<SPoint>();
            ClipPoint previous = new ClipPoint(points.Current, centrePoint.LonICU, lineBounds);
            // The first vertex enters run only when its outcode is zero; an outside start waits
            // for the entry intersection that AddClippedLineSegment computes.
            if (previous.OutCode() == 0)
            {
                run.Add(previous.Location());
            }
            while (points.MoveNext())
            {
                ClipPoint
                    next = new ClipPoint(points.Current, centrePoint.LonICU, lineBounds);
                AddClippedLineSegment(ref pl, run, previous, next, lineBounds);
                previous = next;
            }
            // The last run is flushed only when it has more points than a resource-read count;
            // FlushLinePoints applies its own minimum as well.
            if (run.Count > EmbeddedResource.ReadInt(8104))
            {
                FlushLinePoints(ref pl, run);
            }
            pl.RemoveTrailingRun();
            return (pl.IsEmpty ? 1 : 0) == EmbeddedResource.ReadInt(8108);
        }

        /// <summary>
        /// The explicit IGeoPixer&lt;SPoint&gt; and IGeoPixer members all forward to the public
        /// overloads, so behaviour changes belong in those overloads.
        /// </summary>
        bool IGeoPixer<SPoint>.Point(out PixelPointF pixel, in SPoint sp)
        {
            return Point(out pixel, in sp);
        }

        bool IGeoPixer<SPoint>.Point(out SPoint sp, in PixelPointF pixel)
        {
            return Point(out sp, in pixel);
        }

        PixelPointF IGeoPixer<SPoint>.Point(in SPoint sp)
        {
            return Point(in sp);
        }

        bool IGeoPixer.Point(out PixelPointF pixel, in GeoPoint geoPoint)
        {
            return Point(out pixel, in geoPoint);
        }

        bool IGeoPixer.Point(out PixelPointF pixel, in SPoint sp)
        {
            return Point(out pixel, in sp);
        }

        bool IGeoPixer.Point(out SPoint sp, in PixelPointF pixel)
        {
            return Point(out sp, in pixel);
        }

        PixelPointF IGeoPixer.Point(in SPoint sp)
        {
            return Point(in sp);
        }

        /// <summary>
        /// Builds a filled area from chart vertices clipped against innerBounds; the vertex source
        /// receives Extent plus the inner and margin boxes and may return null. Each consecutive
        /// pair of vertices becomes one edge. When CouldEncloseCylRect is set, the enclosing
        /// variant also inserts corners of the bounds wherever an edge crosses the centre
        /// longitude.
        /// </summary>
        public bool Area(out PolyAreaF pa, IVectorChartArea<SPoint> vca)
        {
            pa = default(PolyAreaF);
            IAreaVertexEnumerator<SPoint>
                vertices = vca.GetArea(Extent, innerBounds.GeoBounds, marginBounds.GeoBounds);
            if (vertices == null)
            {
                return (EmbeddedResource.ReadInt(8112) != 0);
            }
            using IEnumerator<SPoint>
                points = vertices.GetEnumerator();
            if (!(points.MoveNext()))
            {
                return (EmbeddedResource.ReadInt(8116) != 0);
            }
            ClipPoint
                first = new ClipPoint(points.Current, centrePoint.LonICU, innerBounds);
            AreaBuilder builder = new AreaBuilder(innerBounds.PixelBounds, pixelAspect);
            // The builder starts at the first vertex's pixel even when that vertex lies outside
            // innerBounds; the edge helpers restart the builder when a later edge re-enters.
            builder.StartAt(ToPixel(in first));
            ClipPoint
                previous = first;
            if (vertices.CouldEncloseCylRect)
            {
                while (points.MoveNext())
                {
                    ClipPoint
                        next = new ClipPoint(points.Current, centrePoint.LonICU, innerBounds);
                    AddAreaEdgeEnclosing(ref builder, in previous, in next, in innerBounds);
                    previous = next;
                }
                // The loop only pairs consecutive vertices, so this call adds the closing edge
                // from the last vertex back to first.
                AddAreaEdgeEnclosing(ref builder, in previous, in first, in innerBounds);
            }
            else
            {
                while (points.MoveNext())
                {
                    ClipPoint
                        next = new ClipPoint(points.Current, centrePoint.LonICU, innerBounds);
                    AddAreaEdge(ref builder, previous, next, innerBounds);
                    previous = next;
                }
                AddAreaEdge(ref builder, previous, first, innerBounds);
            }
            builder.Build(ref pa, default(PolyLineF));
            return (pa.IsEmpty ? 1 : 0) == EmbeddedResource.ReadInt(8120);
        }

        /// <summary>
        /// Clips the rhumb area to the geographic box of marginBounds, which can yield zero, one or
        /// two pieces. Each piece is flattened with ErrorAllowed and added into the same PolyAreaF.
        /// Any other count from Clip throws ArithmeticException with a message from the string
        /// table.
        /// </summary>
        public bool Area(out PolyAreaF paf, GeoArea_Rhumb gar)
        {
            paf = default(PolyAreaF);
            GeoArea_Rhumb
                first,
                second;
            switch (gar.Clip(out first, out second, marginBounds.GeoBounds))
            {
                // No piece survives clipping, so a resource flag is returned and paf keeps its
                // default.
                case 0:
                    return (EmbeddedResource.ReadInt(8124) != 0);
                case 1:
                    List<SPoint>
                        points = first.Flatten(ErrorAllowed);
                    AddFlattenedArea(ref paf, points);
                    break;
                case 2:
                    List<SPoint>
                        firstPoints = first.Flatten(ErrorAllowed);
                    AddFlattenedArea(ref paf, firstPoints);
                    List<SPoint>
                        secondPoints = second.Flatten(ErrorAllowed);
                    AddFlattenedArea(ref paf, secondPoints);
                    break;
                default:
                    throw new ArithmeticException(EmbeddedStringReader.ReadString(108));
            }
            return (paf.IsEmpty ? 1 : 0) == EmbeddedResource.ReadInt(8128);
        }

        /// <summary>
        /// Public entry for callers that already hold a flattened outline; the result stays default
        /// when fewer points than the minimum are given.
        /// </summary>
        public PolyAreaF AreaFromFlattenedPoints(List<SPoint> points)
        {
            PolyAreaF
                area;
            area = default(PolyAreaF);
            AddFlattenedArea(ref area, points);
            return area;
        }

        /// <summary>
        /// Every edge goes through AddAreaEdgeEnclosing against marginBounds, so flattened outlines
        /// get corner handling. The builder is created already positioned at the first point's
        /// pixel, the loop begins at a resource-read index, and the final call closes the ring back
        /// to first.
        /// </summary>
        void AddFlattenedArea(ref PolyAreaF area, List<SPoint> points)
        {
            // Lists shorter than a resource-read count are ignored and leave area untouched.
            if (points.Count < EmbeddedResource.ReadInt(8152))
            {
                return;
            }
            ClipPoint
                first = new ClipPoint(points.First(), centrePoint.LonICU, marginBounds);
            ClipPoint
                previous = new ClipPoint(first);
            AreaBuilder builder = new AreaBuilder(marginBounds.PixelBounds, pixelAspect, ToPixel(in first));
            for (int
                     index = EmbeddedResource.ReadInt(8156); index < points.Count; index += EmbeddedResource.ReadInt(8160))
            {
                ClipPoint
                    next = new ClipPoint(points[index], centrePoint.LonICU, marginBounds);
                AddAreaEdgeEnclosing(ref builder, in previous, in next, in marginBounds);
                previous = next;
            }
            AddAreaEdgeEnclosing(ref builder, in previous, in first, in marginBounds);
            builder.Build(ref area, default(PolyLineF));
        }

        /// <summary>
        /// Both longitudes are unwrapped about the centre; if they still differ by more than
        /// MaxLon, the segment is treated as running across the date line.
        /// </summary>
        bool CrossesAntimeridian(SPoint first, SPoint second, int centreLon)
        {
            long
                firstLon = UnwrapLon(first.LonICU, centreLon),
                secondLon = UnwrapLon(second.LonICU, centreLon);
            return Math.Abs(firstLon - secondLon) > ICU.MaxLon;
        }

        /// <summary>
        /// Recursively draws a projected geographic line: depth is the remaining budget and
        /// tolerance the allowed bend. Each call emits the segment, drops it, or splits it at the
        /// geographic midpoint from SourceLine.MidpointOf and recurses on the halves. The halves
        /// get new depths found by subtracting or dividing by resource-read amounts, and the
        /// measured deviation becomes their tolerance.
        /// </summary>
        void SubdivideLine(ref PolyLineF pl, LineClipper clipper, ViewportPoint start, ViewportPoint end, double tolerance, int depth)
        {
            // wraps is decided once per call and governs every exit: a wrapping segment is never
            // emitted straight, only split or dropped.
            bool
                wraps = CrossesAntimeridian(start.sp, end.sp, centrePoint.LonICU);
            // Recursion floor: at or below a resource-read depth the straight pixel segment is
            // emitted, unless it wraps.
            if (depth <= EmbeddedResource.ReadInt(8164))
            {
                if (!wraps)
                {
                    clipper.AddSegment(ref pl, start.pixel, end.pixel);
                }
                return;
            }
            double
                x1 = start.pixel._x,
                y1 = start.pixel._y,
                x2 = end.pixel._x,
                y2 = end.pixel._y,
                lengthSquared = (Math.Pow(x2 - x1, EmbeddedResource.ReadDouble(8168)) + Math.Pow(y2 - y1, EmbeddedResource.ReadDouble(8176)));
            // Segments whose pixel length measure is under a resource-read threshold are emitted
            // straight when depth is below another resource-read value, which avoids midpoint work
            // for tiny pieces.
            if (lengthSquared < EmbeddedResource.ReadDouble(8184) && depth < EmbeddedResource.ReadInt(8192))
            {
                if (!wraps)
                {
                    clipper.AddSegment(ref pl, start.pixel, end.pixel);
                }
                return;
            }
            // The midpoint comes from the source line in geographic terms (the cll values), not
            // from the pixel chord, so its pixel position shows how far the projected curve bends
            // away from the chord.
            ViewportPoint
                mid = new ViewportPoint(clipper.SourceLine.MidpointOf(start.cll, end.cll), this);
            double
                chordMidX, chordMidY, midX, midY;
            bool
                drawFirst, drawSecond;
            PixelRectF
                bounds;
            double
                deviation;
            if (wraps)
            {
                // At low remaining depth, a wrapping segment is dropped when its longitude
                // difference is below a resource-read value or above a limit built from
                // ICU.PerDegree and two resource values; other wrapping segments are split in two.
                if (depth < EmbeddedResource.ReadInt(8196))
                {
                    // The difference uses the stored longitudes, not unwrapped ones.
                    uint
                        lonDiff = AbsDifference(start.sp.LonICU, end.sp.LonICU);
                    if (lonDiff < (uint)EmbeddedResource.ReadInt(8200) || lonDiff > (uint)(EmbeddedResource.ReadInt(8204) * ICU.PerDegree - EmbeddedResource.ReadInt(8208)))
                    {
                        return;
                    }
                }
                SubdivideLine(ref pl, clipper, start, mid, tolerance, depth - EmbeddedResource.ReadInt(8212));
                SubdivideLine(ref pl, clipper, mid, end, tolerance, depth - EmbeddedResource.ReadInt(8216));
                return;
            }

            chordMidX = (x1 + x2) / EmbeddedResource.ReadDouble(8220);
            chordMidY = (y1 + y2) / EmbeddedResource.ReadDouble(8228);
            midX = mid.pixel._x;
            midY = mid.pixel._y;
            drawFirst = (EmbeddedResource.ReadInt(8236) != 0);
            drawSecond = (EmbeddedResource.ReadInt(8240) != 0);
            bounds = new PixelRectF(lineBounds.PixelBounds);
            // When the projected midpoint differs from the chord point, the line through those two
            // points divides the plane. Each expression is the cross product of that direction
            // with one corner of lineBounds, and SideFlag classifies it.
            if (midX != chordMidX || midY != chordMidY)
            {
                int
                    sides = EmbeddedResource.ReadInt(8244);
                sides |= SideFlag((bounds._top - chordMidY) * (midX - chordMidX) - (bounds._left - chordMidX) * (midY - chordMidY));
                sides |= SideFlag((bounds._top - chordMidY) * (midX - chordMidX) - (bounds._right - chordMidX) * (midY - chordMidY));
                sides |= SideFlag((bounds._bottom - chordMidY) * (midX - chordMidX) - (bounds._left - chordMidX) * (midY - chordMidY));
                sides |= SideFlag((bounds._bottom - chordMidY) * (midX - chordMidX) - (bounds._right - chordMidX) * (midY - chordMidY));
                // For the two resource-read patterns of combined flags, the start point's side of
                // the same line decides which half is switched off; a side value between the two
                // resource thresholds keeps both halves.
                if (sides == EmbeddedResource.ReadInt(8248))
                {
                    double
                        side = (y1 - chordMidY) * (midX - chordMidX) - (x1 - chordMidX) * (midY - chordMidY);
                    if (side < EmbeddedResource.ReadDouble(8256))
                    {
                        drawSecond = (EmbeddedResource.ReadInt(8264) != 0);
                    }
                    else if (side > EmbeddedResource.ReadDouble(8268))
                    {
                        drawFirst = (EmbeddedResource.ReadInt(8276) != 0);
                    }
                }
                else if (sides == EmbeddedResource.ReadInt(8252))
                {
                    double
                        side = (y1 - chordMidY) * (midX - chordMidX) - (x1 - chordMidX) * (midY - chordMidY);
                    if (side < EmbeddedResource.ReadDouble(8280))
                    {
                        drawFirst = (EmbeddedResource.ReadInt(8288) != 0);
                    }
                    else if (side > EmbeddedResource.ReadDouble(8292))
                    {
                        drawSecond = (EmbeddedResource.ReadInt(8300) != 0);
                    }
                }
            }
            // deviation is the cross product of the midpoint offset with the chord, raised to a
            // resource-read power and divided by the chord length measure, with a resource-read
            // lower bound on the divisor.
            deviation = Math.Pow((midX - chordMidX) * (y1 - y2) - (midY - chordMidY) * (x1 - x2),
                                 EmbeddedResource.ReadDouble(8304)) / Math.Max(lengthSquared, EmbeddedResource.ReadDouble(8312));
            // Once the curve is flat enough, each half is tested against lineBounds inflated by a
            // margin that grows with the square root of deviation. A half whose two endpoints both
            // lie beyond the same edge cannot reach the view and is switched off.
            if (depth < EmbeddedResource.ReadInt(8320) && deviation < tolerance)
            {
                PixelRectF
                    inflated = new PixelRectF(bounds);
                float
                    margin = (float)(Math.Sqrt(deviation) * EmbeddedResource.ReadDouble(8324));
                inflated = PixelRectF.Inflate(inflated, new PixelRectF(margin, margin, margin, margin));
                if (drawFirst)
                {
                    if ((start.pixel._y < inflated._top && mid.pixel._y < inflated._top) ||
                        (start.pixel._x < inflated._left && mid.pixel._x < inflated._left) ||
                        (start.pixel._x > inflated._right && mid.pixel._x > inflated._right) ||
                        (start.pixel._y > inflated._bottom && mid.pixel._y > inflated._bottom))
                    {
                        drawFirst = (EmbeddedResource.ReadInt(8332) != 0);
                    }
                }
                if (drawSecond)
                {
                    if ((end.pixel._y < inflated._top && mid.pixel._y < inflated._top) ||
                        (end.pixel._x < inflated._left && mid.pixel._x < inflated._left) ||
                        (end.pixel._x > inflated._right && mid.pixel._x > inflated._right) ||
                        (end.pixel._y > inflated._bottom && mid.pixel._y > inflated._bottom))
                    {
                        drawSecond = (EmbeddedResource.ReadInt(8336) != 0);
                    }
                }
            }
            // A nearly straight curve with tolerance inside a resource-read band is finished here:
            // the surviving halves are emitted as straight segments through the midpoint.
            if (deviation < EmbeddedResource.ReadDouble(8340))
            {
                if (tolerance < EmbeddedResource.ReadDouble(8348))
                {
                    if (tolerance >= EmbeddedResource.ReadDouble(8356))
                    {
                        if (!wraps)
                        {
                            if (drawFirst)
                            {
                                clipper.AddSegment(ref pl, start.pixel, mid.pixel);
                            }
                            if (drawSecond)
                            {
                                clipper.AddSegment(ref pl, mid.pixel, end.pixel);
                            }
                        }
                        return;
                    }
                }
            }
            // Otherwise recursion continues on the halves still switched on. When both remain, the
            // half whose endpoint is nearer the midpoint, by the same power measure, gets depth
            // divided by a resource value, and the other gets depth reduced by a resource value.
            if (drawFirst)
            {
                if (drawSecond)
                {
                    if (Math.Pow(midX - x1, EmbeddedResource.ReadDouble(8364)) + Math.Pow(midY - y1, EmbeddedResource.ReadDouble(8372)) < Math.Pow(midX - x2, EmbeddedResource.ReadDouble(8380)) + Math.Pow(midY - y2, EmbeddedResource.ReadDouble(8388)))
                    {
                        SubdivideLine(ref pl, clipper, start, mid, deviation, depth / EmbeddedResource.ReadInt(8396));
                        SubdivideLine(ref pl, clipper, mid, end, deviation, depth - EmbeddedResource.ReadInt(8400));
                        return;
                    }
                    SubdivideLine(ref pl, clipper, start, mid, deviation, depth - EmbeddedResource.ReadInt(8404));
                    SubdivideLine(ref pl, clipper, mid, end, deviation, depth / EmbeddedResource.ReadInt(8408));
                    return;
                }
                SubdivideLine(ref pl, clipper, start, mid, deviation, depth - EmbeddedResource.ReadInt(8412));
                return;
            }
            if (drawSecond)
            {
                SubdivideLine(ref pl, clipper, mid, end, deviation, depth - EmbeddedResource.ReadInt(8416));
            }
        }

        /// <summary>
        /// Distance between two ints as a uint. In an unchecked context the int subtraction may
        /// wrap, yet the cast to uint still gives the true gap: for int.MinValue and int.MaxValue
        /// the difference wraps to -1, which casts to 4294967295. For -5 and 3 the result is 8.
        /// </summary>
        static uint AbsDifference(int first, int second)
        {
            if (first < second)
            {
                return (uint)(second - first);
            }
            return (uint)(first - second);
        }

        /// <summary>
        /// Clips one segment of a streamed line and updates run. A longitude jump larger than
        /// MaxLon after unwrapping is taken as a date-line crossing: the piece before it is closed
        /// at AntimeridianCrossing and flushed, and a new run starts at the crossing on the other
        /// side. Otherwise outcodes decide: a shared bit adds nothing, and an outside end is
        /// replaced by its EdgeIntersection point.
        /// </summary>
        void AddClippedLineSegment(ref PolyLineF pl, List<SPoint> run, ClipPoint previous, ClipPoint next, ViewBounds bounds)
        {
            if (Math.Abs(next.UnwrappedLon() - previous.UnwrappedLon()) > ICU.MaxLon)
            {
                // When both ends of a date-line crossing are outside, nothing is added and run is
                // left as it was.
                if (next.OutCode() == 0 || previous.OutCode() == 0)
                {
                    if (previous.OutCode() == 0)
                    {
                        SPoint
                            crossing = AntimeridianCrossing(in previous, in next, bounds);
                        run.Add(crossing);
                        FlushLinePoints(ref pl, run);
                        run.Clear();
                    }
                    if (next.OutCode() == 0)
                    {
                        SPoint
                            crossing = AntimeridianCrossing(in next, in previous, bounds);
                        run.Add(crossing);
                        run.Add(next.Location());
                        return;
                    }
                }
            }
            else if ((next.OutCode() & previous.OutCode()) == 0)
            {
                // Entering from outside, the intersection on the edge named by the previous
                // outcode is kept only if next is inside or the intersection itself classifies as
                // inside, so a segment that only grazes outside a corner adds nothing.
                if (previous.OutCode() != 0)
                {
                    SPoint
                        entry = EdgeIntersection(in next, in previous, previous.OutCode(), in bounds);
                    if (next.OutCode() == 0 || OutCodeFor(entry.GeodeticLatICU, UnwrapLon(entry.LonICU, centrePoint.LonICU), bounds) == 0)
                    {
                        run.Add(entry);
                    }
                }
                if (next.OutCode() != 0)
                {
                    SPoint
                        exit = EdgeIntersection(in previous, in next, next.OutCode(), in bounds);
                    if (previous.OutCode() == 0 || OutCodeFor(exit.GeodeticLatICU, UnwrapLon(exit.LonICU, centrePoint.LonICU), bounds) == 0)
                    {
                        run.Add(exit);
                    }
                    // Leaving: the exit point ends the visible piece, so the run is drawn and
                    // cleared, and the next inside vertex starts a fresh run.
                    FlushLinePoints(ref pl, run);
                    run.Clear();
                    return;
                }
                else
                {
                    // Both ends inside: only next is appended, since previous is already in run.
                    run.Add(next.Location());
                    return;
                }
            }
        }

        /// <summary>
        /// Projects run point by point and adds a segment between each consecutive pair; runs
        /// shorter than a resource-read count are ignored. It does not clear run, so callers clear
        /// it when a piece ends.
        /// </summary>
        void FlushLinePoints(ref PolyLineF pl, List<SPoint> run)
        {
            if (run.Count < EmbeddedResource.ReadInt(8420))
            {
                return;
            }
            pl.EnsureCapacity(run.Count);
            PixelPointF
                previous, next;
            SPoint
                sp = run[EmbeddedResource.ReadInt(8424)];
            ToPixel(out previous, in sp);
            for (int
                     index = EmbeddedResource.ReadInt(8428); index < run.Count; index += EmbeddedResource.ReadInt(8432))
            {
                sp = run[index];
                ToPixel(out next, in sp);
                pl.AddSegment(previous, next);
                previous = next;
            }
        }

        /// <summary>
        /// Edge handler for areas that may enclose the view. A date-line crossing closes the
        /// current run at the crossing and restarts on the other side, as in AddAreaEdge. For
        /// ordinary edges it also watches the centre longitude of the bounds, and when an edge
        /// crosses it, a corner of the bounds is added according to the side of the centre the edge
        /// passes.
        /// </summary>
        void AddAreaEdgeEnclosing(ref AreaBuilder builder, in ClipPoint previous, in ClipPoint next,
            in ViewBounds bounds)
        {
            if (Math.Abs(next.UnwrappedLon() - previous.UnwrappedLon()) > ICU.MaxLon)
            {
                if (next.OutCode() == 0 || previous.OutCode() == 0)
                {
                    SPoint
                        crossing;
                    PixelPointF
                        pixel;
                    if (previous.OutCode() == 0)
                    {
                        crossing = AntimeridianCrossing(in previous, in next, bounds);
                        ToPixel(out pixel, in crossing);
                        builder.AddSegment(pixel);
                        builder.EndRun();
                    }
                    if (next.OutCode() == 0)
                    {
                        crossing = AntimeridianCrossing(in next, in previous, bounds);
                        PixelPointF
                            startPixel;
                        ToPixel(out startPixel, in crossing);
                        builder.StartAt(startPixel);
                        builder.AddSegment(startPixel);
                        crossing = next.Location();
                        PixelPointF
                            nextPixel;
                        ToPixel(out nextPixel, in crossing);
                        builder.AddSegment(nextPixel);
                        return;
                    }
                }
            }
            else
            {
                // Edges with a shared outcode bit add no points but still reach the corner test
                // below, so a ring lying wholly outside can still add corners.
                if ((next.OutCode() & previous.OutCode()) == 0)
                {
                    // An edge entering from outside restarts the builder at its outside end, and
                    // an edge leaving ends the run after its outside end. Points are passed
                    // unclipped; the builder holds the pixel bounds from its constructor.
                    if (previous.OutCode() != 0)
                    {
                        builder.StartAt(ToPixel(in previous));
                    }
                    if (next.OutCode() != 0)
                    {
                        builder.AddSegment(ToPixel(in next));
                        builder.EndRun();
                    }
                    else
                    {
                        builder.AddSegment(ToPixel(in next));
                    }
                }
                // For example, an edge going from west to east of CentreLon with both ends north
                // of CentreLat adds the north-east corner, and with both ends south it adds the
                // south-east one. A latitude equal to CentreLat counts as south because the test
                // is strict.
                if (next.UnwrappedLon() > bounds.CentreLon !=
                    previous.UnwrappedLon() > bounds.CentreLon)
                {
                    bool
                        nextNorth = next.Location().GeodeticLatICU > bounds.CentreLat,
                        previousNorth = previous.Location().GeodeticLatICU > bounds.CentreLat;
                    if (nextNorth == previousNorth)
                    {
                        if (nextNorth)
                        {
                            if (next.UnwrappedLon() > bounds.CentreLon)
                            {
                                builder.AddNorthEastCorner();
                                return;
                            }
                            else
                            {
                                builder.AddNorthWestCorner();
                                return;
                            }
                        }
                        else
                        {
                            if (next.UnwrappedLon() < bounds.CentreLon)
                            {
                                builder.AddSouthWestCorner();
                                return;
                            }
                            else
                            {
                                builder.AddSouthEastCorner();
                                return;
                            }
                        }
                    }
                    else if (nextNorth || previousNorth)
                    {
                        // When the ends lie on opposite sides of CentreLat, PassesAboveCentre
                        // decides whether the northern or southern corner pair is used.
                        if (PassesAboveCentre(in previous, in next, bounds.CentreLat,
                            bounds.CentreLon))
                        {
                            if (next.UnwrappedLon() > bounds.CentreLon)
                            {
                                builder.AddNorthEastCorner();
                                return;
                            }
                            else
                            {
                                builder.AddNorthWestCorner();
                                return;
                            }
                        }
                        else
                        {
                            if (next.UnwrappedLon() < bounds.CentreLon)
                            {
                                builder.AddSouthWestCorner();
                                return;
                            }
                            else
                            {
                                builder.AddSouthEastCorner();
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same handling as AddAreaEdgeEnclosing without the corner step, for areas that cannot
        /// enclose the bounds rectangle; an edge with both ends beyond one side adds nothing.
        /// </summary>
        void AddAreaEdge(ref AreaBuilder builder, ClipPoint previous, ClipPoint next, ViewBounds bounds)
        {
            if (Math.Abs(next.UnwrappedLon() - previous.UnwrappedLon()) > ICU.MaxLon)
            {
                if (next.OutCode() == 0 || previous.OutCode() == 0)
                {
                    PixelPointF
                        pixel;
                    SPoint
                        crossing;
                    if (previous.OutCode() == 0)
                    {
                        crossing = AntimeridianCrossing(in previous, in next, bounds);
                        ToPixel(out pixel, in crossing);
                        builder.AddSegment(pixel);
                        builder.EndRun();
                    }
                    if (next.OutCode() == 0)
                    {
                        crossing = AntimeridianCrossing(in next, in previous, bounds);
                        PixelPointF
                            startPixel;
                        ToPixel(out startPixel, in crossing);
                        builder.StartAt(startPixel);
                        builder.AddSegment(startPixel);
                        crossing = next.Location();
                        PixelPointF
                            nextPixel;
                        ToPixel(out nextPixel, in crossing);
                        builder.AddSegment(nextPixel);
                    }
                }
            }
            else
            {
                if ((next.OutCode() & previous.OutCode()) == 0)
                {
                    if (previous.OutCode() != 0)
                    {
                        builder.StartAt(ToPixel(in previous));
                    }
                    if (next.OutCode() != 0)
                    {
                        builder.AddSegment(ToPixel(in next));
                        builder.EndRun();
                    }
                    else
                    {
                        builder.AddSegment(ToPixel(in next));
                    }
                }
            }
        }

        /// <summary>
        /// cross equals dLon times the edge's latitude at centreLon minus centreLat. For an edge
        /// from (lat 0, lon -10) to (lat 20, lon 10) with centre (5, 0), dLon is 20 and cross is
        /// 20*10 + (0-5)*20 = 100, which is 20 times the 5 units by which the edge passes above.
        /// Multiplying by dLon flips the sign for westward edges, which is why the test branches on
        /// dLon.
        /// </summary>
        static bool PassesAboveCentre(in ClipPoint edgeStart, in ClipPoint edgeEnd, int centreLat, long centreLon)
        {
            long
                dLon = edgeEnd.UnwrappedLon() - edgeStart.UnwrappedLon(),
                cross = (edgeEnd.Location().GeodeticLatICU -
                edgeStart.Location().GeodeticLatICU) * (centreLon - edgeStart.UnwrappedLon()) + (
                                                                      edgeStart.Location().GeodeticLatICU - centreLat) * dLon;
            if (dLon <= EmbeddedResource.ReadInt(8452))
            {
                return (cross > EmbeddedResource.ReadInt(8456) ? 1 : 0) == EmbeddedResource.ReadInt(8460);
            }
            else
            {
                return (cross < EmbeddedResource.ReadInt(8464) ? 1 : 0) == EmbeddedResource.ReadInt(8468);
            }
        }

        /// <summary>
        /// Sorts a cross-product value into three classes using two resource-read thresholds and
        /// returns a resource-read flag for each, so SubdivideLine can OR the four corner results
        /// into one pattern.
        /// </summary>
        int SideFlag(double value)
        {
            if (value < EmbeddedResource.ReadDouble(8472))
            {
                return EmbeddedResource.ReadInt(8480);
            }
            else if (value > EmbeddedResource.ReadDouble(8484))
            {
                return EmbeddedResource.ReadInt(8492);
            }
            else
            {
                return EmbeddedResource.ReadInt(8496);
            }
        }

        /// <summary>
        /// Shifts a longitude by one MaxLonRange plus a resource-read adjustment when the centre is
        /// beyond a resource-read value on one side and the point lies more than MaxLon the other
        /// way, so both sit on one continuous scale. The result may exceed ±MaxLon, hence long, and
        /// the casts make the comparison run in long so that centreLon ± MaxLon cannot overflow
        /// int.
        /// </summary>
        static long UnwrapLon(long lon, int centreLon)
        {
            if (centreLon > EmbeddedResource.ReadInt(8500))
            {
                if (lon < (long)centreLon - (long)ICU.MaxLon)
                {
                    return lon + ICU.MaxLonRange + EmbeddedResource.ReadInt(8504);
                }
            }
            else if (centreLon < EmbeddedResource.ReadInt(8508))
            {
                if (lon > (long)centreLon + (long)ICU.MaxLon)
                {
                    return lon - ICU.MaxLonRange - EmbeddedResource.ReadInt(8512);
                }
            }
            return lon;
        }

        /// <summary>
        /// Reverse of UnwrapLon: a value past ±MaxLon is brought back by one MaxLonRange plus a
        /// resource adjustment, chosen by the centre's side; ClipPoint uses it to store an SPoint
        /// built from an unwrapped longitude.
        /// </summary>
        static int WrapLon(long lon, int centreLon)
        {
            if (centreLon > EmbeddedResource.ReadInt(8516))
            {
                if (lon > ICU.MaxLon)
                {
                    return (int)(lon - ICU.MaxLonRange - EmbeddedResource.ReadInt(8520));
                }
            }
            else if (centreLon < EmbeddedResource.ReadInt(8524))
            {
                if (lon < -ICU.MaxLon)
                {
                    return (int)(lon + ICU.MaxLonRange + EmbeddedResource.ReadInt(8528));
                }
            }
            return (int)lon;
        }

        /// <summary>
        /// Forms the band lat ± span in resource-chosen units, clamps each edge to a resource-read
        /// limit, orders the edges, and returns the cosine of their sum scaled by a resource factor
        /// and passed through MathX.Rad. Ordering makes the result independent of the sign of span.
        /// </summary>
        double MeanLatCosine(Angle lat, Angle span)
        {
            double
                upper = Math.Min(lat.Value((AngleUnits)EmbeddedResource.ReadInt(8532)) + span.Value((AngleUnits)EmbeddedResource.ReadInt(8536)), EmbeddedResource.ReadDouble(8540)),
                lower = Math.Max(lat.Value((AngleUnits)EmbeddedResource.ReadInt(8548)) - span.Value((AngleUnits)EmbeddedResource.ReadInt(8552)), EmbeddedResource.ReadDouble(8556)),
                high = Math.Max(upper, lower),
                low = Math.Min(upper, lower);
            return Math.Cos(MathX.Rad((high + low) * EmbeddedResource.ReadDouble(8564)));
        }

        /// <summary>
        /// Handles one ProjectionScaling value; any other throws ArgumentOutOfRangeException. Above
        /// one resource-read scale the factor is a constant, below another it is MeanLatCosine, and
        /// between them it is linear in displayScale.
        /// </summary>
        double ScaleFactor(ProjectionScaling scaling, Angle lat, Angle span, int displayScale)
        {
            if ((int)scaling == EmbeddedResource.ReadInt(8572))
            {
                if (displayScale > EmbeddedResource.ReadDouble(8576))
                {
                    return EmbeddedResource.ReadDouble(8584);
                }
                double
                    cosine = MeanLatCosine(lat, span);
                if (displayScale < EmbeddedResource.ReadDouble(8592))
                {
                    return cosine;
                }
                return ((EmbeddedResource.ReadDouble(8600) - cosine) * displayScale - EmbeddedResource.ReadDouble(8608) + cosine * EmbeddedResource.ReadDouble(8616)) / EmbeddedResource.ReadDouble(8624);
            }
            throw new ArgumentOutOfRangeException(EmbeddedStringReader.ReadString(1547));
        }

        /// <summary>
        /// The projection computes both factors from the same scaling mode, latitude, span and
        /// scale.
        /// </summary>
        void GetScaleFactors(out double latFactor, out double lonFactor, ProjectionScaling scaling, Angle lat, Angle span, int displayScale)
        {
            projection.GetScaleFactors(out latFactor, out lonFactor, scaling, lat, span, displayScale);
        }

        /// <summary>
        /// Clamps a latitude into bounds shrunk by a margin: the smaller of a resource fraction of
        /// the box height and span, times a resource factor. Both ends are also capped by
        /// resource-read absolute limits. In Recalculate, span is the latitude covered by halfView
        /// pixels, so a larger view holds the centre further inside.
        /// </summary>
        Angle LimitLatitude(Angle lat, Angle span, CylRect bounds)
        {
            double
                north = (double)bounds.NorthICU / ICU.PerDegree,
                south = (double)bounds.SouthICU / ICU.PerDegree,
                margin = Math.Min((north - south) * EmbeddedResource.ReadDouble(8632), span.Value((AngleUnits)EmbeddedResource.ReadInt(8640))) * EmbeddedResource.ReadDouble(8644),
                maxLat = Math.Min(north - margin, EmbeddedResource.ReadDouble(8652)),
                minLat = Math.Max(south + margin, EmbeddedResource.ReadDouble(8660));
            return Angle.FromDegrees(MathX.Limit(lat.Value((AngleUnits)EmbeddedResource.ReadInt(8668)), minLat, maxLat));
        }

        Angle LimitLongitude(Angle lon, Angle span, CylRect bounds)
        {
            // Boxes spanning the full longitude range leave the longitude untouched; narrower
            // boxes clamp it. When east is numerically less than west, the box crosses the date
            // line and a different resource amount is added to its width.
            if (bounds.LonRangeICU < ICU.MaxLonRange)
            {
                double
                    east = (double)bounds.EastICU / ICU.PerDegree,
                    west = (double)bounds.WestICU / ICU.PerDegree,
                    margin = Math.Min((east - west + ((east < west) ? EmbeddedResource.ReadDouble(8680) : EmbeddedResource.ReadDouble(8672))) * EmbeddedResource.ReadDouble(8688), Math.Min(span.Value((AngleUnits)EmbeddedResource.ReadInt(8696)), EmbeddedResource.ReadDouble(8700))) * EmbeddedResource.ReadDouble(8708),
                    maxLon = east - margin,
                    minLon = west + margin,
                    lonDegs = lon.Value((AngleUnits)EmbeddedResource.ReadInt(8716));
                // A longitude farther than a resource-read gap from the box centre is moved by a
                // resource amount before the clamp, down when above a resource value and up
                // otherwise; after clamping it is wrapped back against other resource limits.
                if (Math.Abs(lonDegs - bounds.Centre.LonDegs) > EmbeddedResource.ReadDouble(8720))
                {
                    if (lonDegs > EmbeddedResource.ReadDouble(8728))
                    {
                        lonDegs -= EmbeddedResource.ReadDouble(8736);
                    }
                    else
                    {
                        lonDegs += EmbeddedResource.ReadDouble(8744);
                    }
                }
                lonDegs = MathX.Limit(lonDegs, minLon, maxLon);
                if (lonDegs > EmbeddedResource.ReadDouble(8752))
                {
                    lonDegs -= EmbeddedResource.ReadDouble(8760);
                }
                else if (lonDegs < EmbeddedResource.ReadDouble(8768))
                {
                    lonDegs += EmbeddedResource.ReadDouble(8776);
                }
                return Angle.FromDegrees(lonDegs);
            }
            return lon;
        }

        double LatToProjected(double lat)
        {
            return projection.ToProjectedLat(lat);
        }

        double ProjectedToLat(double lat)
        {
            return projection.ToGeodeticLat(lat);
        }

        /// <summary>
        /// Inverse of ToPixel. The pixel offset from viewCentre goes through the toLon/toLat
        /// matrix, and latitude is rebuilt in projected space, converted back with ProjectedToLat
        /// and scaled to ICU. Both values are clamped to resource-read limits before rounding.
        /// </summary>
        void PixelToICU(ref long lat, ref long lon, in PixelPointF pixel)
        {
            double
                dx = pixel._x - viewCentre._x,
                dy = pixel._y - viewCentre._y,
                lonICU = centrePoint.LonICU + toLonX * dx + toLonY * dy,
                projectedLat =
                centreProjectedLat + (toLatX * dx + toLatY * dy) / ICU.PerDegree,
                latICU = ProjectedToLat(projectedLat) * ICU.PerDegree,
                limitedLon = MathX.Limit(lonICU, EmbeddedResource.ReadDouble(8784), EmbeddedResource.ReadDouble(8792)),
                limitedLat = MathX.Limit(latICU, EmbeddedResource.ReadDouble(8800), EmbeddedResource.ReadDouble(8808));
            // Negative values are negated, offset, truncated and negated again, so rounding acts
            // on the magnitude and gives mirror-image results for x and -x when the two offsets
            // match.
            lon = (limitedLon < EmbeddedResource.ReadDouble(8816) ? -(long)(-limitedLon + EmbeddedResource.ReadDouble(8832)) : (long)(limitedLon + EmbeddedResource.ReadDouble(8824)));
            lat = (limitedLat < EmbeddedResource.ReadDouble(8840) ? -(long)(-limitedLat + EmbeddedResource.ReadDouble(8856)) : (long)(limitedLat + EmbeddedResource.ReadDouble(8848)));
        }

        public CylRect Extent
        {
            get {
                return extent;
            }
        }

        /// <summary>
        /// Geographic box of marginBounds, which Recalculate copies from lineBounds, so it includes
        /// lineMargin.
        /// </summary>
        public CylRect BoundsWithMargin
        {
            get {
                return marginBounds.GeoBounds;
            }
        }

        /// <summary>
        /// Geographic box of innerBounds, whose margin is a resource-read value rather than
        /// lineMargin.
        /// </summary>
        public CylRect BoundsWithoutMargin
        {
            get {
                return innerBounds.GeoBounds;
            }
        }

        /// <summary>
        /// Inflates crIn and viewRect by crMargins and intersects them, then converts the four
        /// corners to ICU through PixelToICU. directionOfUp picks the corner that supplies north,
        /// and the following corners in array order, wrapping round, supply east, south and west.
        /// Longitudes are kept within MaxLonInt64 of the centre, less an adjustment, then wrapped,
        /// so a box across the date line can end with east numerically below west.
        /// </summary>
        public CylRect ExtentFor(PixelRect crIn, PixelRect crMargins)
        {
            PixelRect
                inflated = PixelRect.Inflate(crIn, crMargins);
            PixelRect
                viewInflated = PixelRect.Inflate(viewRect, crMargins);
            PixelRect
                area = PixelRect.Intersect(inflated, viewInflated);
            PixelPointF[]
                corners = new PixelPointF[EmbeddedResource.ReadInt(8880)];
            corners[EmbeddedResource.ReadInt(8884)] = new PixelPointF(area._left, area._top);
            corners[EmbeddedResource.ReadInt(8888)] = new PixelPointF(area._right, area._top);
            corners[EmbeddedResource.ReadInt(8892)] = new PixelPointF(area._right, area._bottom);
            corners[EmbeddedResource.ReadInt(8896)] = new PixelPointF(area._left, area._bottom);
            long[]
                lats = new long[EmbeddedResource.ReadInt(8900)], lons = new long[EmbeddedResource.ReadInt(8904)];
            for (int
                     index = EmbeddedResource.ReadInt(8908); index < EmbeddedResource.ReadInt(8916); index += EmbeddedResource.ReadInt(8912))
            {
                PixelToICU(ref lats[index], ref lons[index], in corners[index]);
            }
            // The starting corner is a resource value minus the bearing divided by a resource
            // step, so rotating the view changes which screen corner supplies north; one result is
            // remapped to another resource value.
            int
                corner = EmbeddedResource.ReadInt(8920) - (int)(directionOfUp.Value((AngleUnits)EmbeddedResource.ReadInt(8924)) / EmbeddedResource.ReadDouble(8928));
            if (corner == EmbeddedResource.ReadInt(8936))
            {
                corner = EmbeddedResource.ReadInt(8940);
            }
            long
                north = lats[corner];
            // Each step moves to the next corner index, jumping from a resource-read last index to
            // a resource-read first one.
            corner = ((corner == EmbeddedResource.ReadInt(8944)) ? EmbeddedResource.ReadInt(8952) : corner + EmbeddedResource.ReadInt(8948));
            long
                east = lons[corner];
            corner = ((corner == EmbeddedResource.ReadInt(8956)) ? EmbeddedResource.ReadInt(8964) : corner + EmbeddedResource.ReadInt(8960));
            long
                south = lats[corner];
            corner = ((corner == EmbeddedResource.ReadInt(8968)) ? EmbeddedResource.ReadInt(8976) : corner + EmbeddedResource.ReadInt(8972));
            // These limits stop a wide view from yielding a box reaching more than MaxLonInt64,
            // less an adjustment, either side of the centre longitude.
            long
                west = lons[corner],
                eastLimit = centrePoint.LonICU + ICU.MaxLonInt64 - EmbeddedResource.ReadInt(8980);
            long
                westLimit = centrePoint.LonICU - ICU.MaxLonInt64 + EmbeddedResource.ReadInt(8984);
            if (east > eastLimit)
            {
                east = eastLimit;
            }
            if (west < westLimit)
            {
                west = westLimit;
            }
            north = MathX.Limit(north, -ICU.MaxLatInt64, ICU.MaxLatInt64);
            south = MathX.Limit(south, -ICU.MaxLatInt64, ICU.MaxLatInt64);
            // Wrapping comes after the clamp because the clamp is relative to the centre and can
            // leave values past ±MaxLonInt64.
            while (east > ICU.MaxLonInt64)
            {
                east -= ICU.MaxLonRange;
            }
            while (east < -ICU.MaxLonInt64)
            {
                east += ICU.MaxLonRange;
            }
            while (west > ICU.MaxLonInt64)
            {
                west -= ICU.MaxLonRange;
            }
            while (west < -ICU.MaxLonInt64)
            {
                west += ICU.MaxLonRange;
            }
            return CylRect.FromICU((int)north, (int)south, (int)east, (int)west);
        }

        /// <summary>
        /// Rebuilds every derived value from viewCentre, viewSize, directionOfUp, distOnePixel,
        /// currentScale and centrePoint, and the order matters. The centre is clamped and the
        /// inverse matrix set before ExtentFor runs, since ExtentFor uses PixelToICU. The forward
        /// matrix and extent are set before the ViewBounds are built, since their constructor calls
        /// ExtentFor and Point on this viewport.
        /// </summary>
        void Recalculate()
        {
            // viewRect is placed around viewCentre with a resource offset and divisor; right and
            // bottom follow from the size, so width and height are exact.
            viewRect._left = viewCentre._x - (viewSize._width + EmbeddedResource.ReadInt(8988)) / EmbeddedResource.ReadInt(8992);
            viewRect._top = viewCentre._y - (viewSize._height + EmbeddedResource.ReadInt(8996)) / EmbeddedResource.ReadInt(9000);
            viewRect._right = viewRect._left + viewSize._width;
            viewRect._bottom = viewRect._top + viewSize._height;
            double
                cos = directionOfUp.Cos();
            double
                sin = directionOfUp.Sin();
            // halfView is a resource fraction of the shorter view side, so the clamp margins below
            // depend on the smaller dimension.
            double
                halfView = Math.Min(viewSize._width, viewSize._height) * EmbeddedResource.ReadDouble(9004);
            Distance
                onePixel = distOnePixel * currentScale;
            // Ground per pixel in resource-chosen units, divided by a resource value to give
            // latitude per pixel before projection scaling; longitude starts from the same figure.
            double
                latPerPixel = onePixel.Value((Distance.Units)EmbeddedResource.ReadInt(9012)) / EmbeddedResource.ReadDouble(9016);
            double
                lonPerPixel = latPerPixel, lonFactor, latFactor, latInverse, lonInverse, maxCoefficient, fixedMultiplier;
            double
                lat = centrePoint.GeodeticLatDegs;
            double
                latScaleHere, lonScaleHere;
            // First pass of scale factors at the unclamped centre with zero span, used only to
            // size the spans for clamping. The second pass after clamping gives latScale and
            // lonScale at the final latitude with the latitude span.
            GetScaleFactors(out latScaleHere, out lonScaleHere, projectionScaling, Angle.FromDegrees(lat), Angle.Zero, currentScale);
            double
                latDegsPerPixel = latPerPixel / latScaleHere;
            double
                lonDegsPerPixel = lonPerPixel / lonScaleHere;
            Angle
                latSpan = Angle.FromDegrees(latDegsPerPixel * halfView);
            Angle
                lonSpan = Angle.FromDegrees(lonDegsPerPixel * halfView);
            Angle
                limitedLat = LimitLatitude(Angle.FromDegrees(lat), latSpan, limits);
            Angle
                limitedLon = LimitLongitude(Angle.FromDegrees(centrePoint.LonDegs), lonSpan, limits);
            GetScaleFactors(out latScale, out lonScale, projectionScaling, limitedLat, latSpan, currentScale);
            // centrePoint is rebuilt from the clamped angles, so a caller-set centre outside
            // limits moves here, and centreProjectedLat follows it.
            centrePoint = new SPoint(limitedLat.Value((AngleUnits)EmbeddedResource.ReadInt(9024)), limitedLon.Value((AngleUnits)EmbeddedResource.ReadInt(9028)), (AngleUnits)EmbeddedResource.ReadInt(9032));
            centreProjectedLat = LatToProjected(limitedLat.Value((AngleUnits)EmbeddedResource.ReadInt(9036)));
            pixelAspect = new PixelSizeF((float)cos * EmbeddedResource.ReadFloat(9040), -(float)sin * EmbeddedResource.ReadFloat(9044));
            lonFactor = lonPerPixel / lonScale;
            latFactor = latPerPixel / latScale;
            // Inverse matrix: pixel x and y are rotated by directionOfUp into ICU longitude and
            // projected latitude. The latitude terms are negated, so with positive factors an
            // increasing y lowers latitude.
            toLonX = lonFactor * cos * ICU.PerDegree;
            toLonY = -lonFactor * sin * ICU.PerDegree;
            toLatX = -latFactor * sin * ICU.PerDegree;
            toLatY = -latFactor * cos * ICU.PerDegree;
            extent = ExtentFor(viewRect, new PixelRect(EmbeddedResource.ReadInt(9048), EmbeddedResource.ReadInt(9052), EmbeddedResource.ReadInt(9056), EmbeddedResource.ReadInt(9060)));
            // Forward matrix built from resource numerators over the factors with the opposite
            // rotation; with positive factors the same sign pattern puts north toward smaller y
            // when directionOfUp is zero.
            latInverse = EmbeddedResource.ReadDouble(9064) / latFactor;
            lonInverse = EmbeddedResource.ReadDouble(9072) / lonFactor;
            toPixelXX = cos * lonInverse / ICU.PerDegree;
            toPixelXY = -sin * latInverse / ICU.PerDegree;
            toPixelYX = -sin * lonInverse / ICU.PerDegree;
            toPixelYY = -cos * latInverse / ICU.PerDegree;
            // The largest absolute forward coefficient limits the fixed-point multiplier.
            // fixedShift starts at a resource value and drops while that coefficient times the
            // multiplier exceeds a resource-read ceiling, then every coefficient is rounded at the
            // final multiplier.
            double[]
                coefficients = new double[EmbeddedResource.ReadInt(9080)];
            coefficients[EmbeddedResource.ReadInt(9084)] = Math.Abs(toPixelXX);
            coefficients[EmbeddedResource.ReadInt(9088)] = Math.Abs(toPixelXY);
            coefficients[EmbeddedResource.ReadInt(9092)] = Math.Abs(toPixelYX);
            coefficients[EmbeddedResource.ReadInt(9096)] = Math.Abs(toPixelYY);
            maxCoefficient = MathX.MaxMany(coefficients);
            fixedShift = EmbeddedResource.ReadInt(9100);
            fixedMultiplier = (long)EmbeddedResource.ReadInt(9104) << (fixedShift & EmbeddedResource.ReadInt(9108));
            while (maxCoefficient * fixedMultiplier > EmbeddedResource.ReadDouble(9124))
            {
                fixedShift -= EmbeddedResource.ReadInt(9112);
                fixedMultiplier *= EmbeddedResource.ReadDouble(9116);
            }
            fixedScale = MathX.RoundToNearest(fixedMultiplier * EmbeddedResource.ReadDouble(9132) - EmbeddedResource.ReadDouble(9140));
            fixedXX = MathX.RoundToNearest(toPixelXX * fixedMultiplier);
            fixedXY = MathX.RoundToNearest(toPixelXY * fixedMultiplier);
            fixedYX = MathX.RoundToNearest(toPixelYX * fixedMultiplier);
            fixedYY = MathX.RoundToNearest(toPixelYY * fixedMultiplier);
            // ViewBounds are built last because their constructor projects geographic corners
            // through the fresh coefficients and extent; marginBounds gets a value copy, not a
            // shared reference.
            lineBounds = new ViewBounds(this, viewRect, lineMargin, centrePoint.LonICU);
            innerBounds = new ViewBounds(this, viewRect, EmbeddedResource.ReadInt(9148), centrePoint.LonICU);
            marginBounds = lineBounds;
            isValid = CheckValid();
        }

        /// <summary>
        /// Shows exactly the given rectangle, north up, without clamping to limits and without
        /// calling Recalculate. The centre is the projected-latitude midpoint and the rectangle's
        /// centre longitude, extent becomes the rectangle itself, and the per-pixel spans are set
        /// so height and width each fill viewSize.
        /// </summary>
        public bool SetRectangleExact(CylRect scr)
        {
            if (scr.IsEmpty)
            {
                // An empty rectangle changes nothing and returns a resource flag.
                return (EmbeddedResource.ReadInt(9152) != 0);
            }
            double
                north = LatToProjected(scr.NorthGeodeticDegrees);
            SPoint
                newCentre;
            double
                latPerPixel, lonPerPixel;
            Distance
                heightOfPixel;
            double
                latInverse, lonInverse, maxCoefficient, fixedMultiplier;
            double
                south = LatToProjected(scr.SouthGeodeticDegrees);
            double
                midProjected = (north + south) * EmbeddedResource.ReadDouble(9156);
            double
                midLat = ProjectedToLat(midProjected);
            SPoint
                rectCentre = scr.Centre;
            newCentre = new SPoint(GeoPoint.FromGeodetic(midLat, rectCentre.LonDegs, (AngleUnits)EmbeddedResource.ReadInt(9164)));
            centrePoint = newCentre;
            centreProjectedLat = LatToProjected(centrePoint.GeodeticLatDegs);
            extent = scr;
            directionOfUp = Bearing.Zero;
            viewRect._left = viewCentre._x - (viewSize._width + EmbeddedResource.ReadInt(9168)) / EmbeddedResource.ReadInt(9172);
            viewRect._top = viewCentre._y - (viewSize._height + EmbeddedResource.ReadInt(9176)) / EmbeddedResource.ReadInt(9180);
            viewRect._right = viewRect._left + viewSize._width;
            viewRect._bottom = viewRect._top + viewSize._height;
            // Latitude per pixel is the projected range over the height, and longitude per pixel
            // is the ICU range in degrees over the width. The two are set independently, so the
            // horizontal and vertical scales need not match.
            latPerPixel = (LatToProjected(extent.NorthGeodeticDegrees) - LatToProjected(extent.SouthGeodeticDegrees)) /
                viewSize._height;
            lonPerPixel = (double)extent.LonRangeICU / ICU.PerDegree / viewSize._width;
            heightOfPixel = new Distance(EmbeddedResource.ReadDouble(9184) * latPerPixel, (Distance.Units)EmbeddedResource.ReadInt(9192));
            Angle
                lat = centrePoint.ToGeoPoint().LatGeodetic;
            double
                latScaleHere, lonScaleHere;
            GetScaleFactors(out latScaleHere, out lonScaleHere, projectionScaling, lat, Angle.Zero, EmbeddedResource.ReadInt(9196));
            // currentScale is derived back from the pixel height's ground distance over
            // distOnePixel, times the latitude scale factor at a resource-read display scale.
            // Convert.ToInt32 rounds half to even and throws OverflowException outside the int
            // range.
            currentScale = Convert.ToInt32(heightOfPixel / distOnePixel * latScaleHere);
            latScale = EmbeddedResource.ReadDouble(9200);
            lonScale = EmbeddedResource.ReadDouble(9208);
            pixelAspect = new PixelSizeF(EmbeddedResource.ReadFloat(9216), EmbeddedResource.ReadFloat(9220));
            // With no rotation, the cross terms are resource values and only the diagonal terms
            // carry the spans; latitude terms keep the negative sign used by Recalculate.
            toLonX = lonPerPixel * ICU.PerDegree;
            toLonY = EmbeddedResource.ReadDouble(9224);
            toLatX = EmbeddedResource.ReadDouble(9232);
            toLatY = -latPerPixel * ICU.PerDegree;
            latInverse = EmbeddedResource.ReadDouble(9240) / latPerPixel;
            lonInverse = EmbeddedResource.ReadDouble(9248) / lonPerPixel;
            toPixelXX = lonInverse / ICU.PerDegree;
            toPixelXY = EmbeddedResource.ReadDouble(9256);
            toPixelYX = EmbeddedResource.ReadDouble(9264);
            toPixelYY = -latInverse / ICU.PerDegree;
            double[]
                coefficients = new double[EmbeddedResource.ReadInt(9272)];
            coefficients[EmbeddedResource.ReadInt(9276)] = Math.Abs(toPixelXX);
            coefficients[EmbeddedResource.ReadInt(9280)] = Math.Abs(toPixelXY);
            coefficients[EmbeddedResource.ReadInt(9284)] = Math.Abs(toPixelYX);
            coefficients[EmbeddedResource.ReadInt(9288)] = Math.Abs(toPixelYY);
            maxCoefficient = MathX.MaxMany(coefficients);
            fixedShift = EmbeddedResource.ReadInt(9292);
            fixedMultiplier = (long)EmbeddedResource.ReadInt(9296) << (fixedShift & EmbeddedResource.ReadInt(9300));
            while (maxCoefficient * fixedMultiplier > EmbeddedResource.ReadDouble(9316))
            {
                fixedShift -= EmbeddedResource.ReadInt(9304);
                fixedMultiplier *= EmbeddedResource.ReadDouble(9308);
            }
            fixedScale = Convert.ToInt32(fixedMultiplier * EmbeddedResource.ReadDouble(9324) - EmbeddedResource.ReadDouble(9332));
            // Unlike Recalculate, rounding here uses Convert.ToInt32, with its half-to-even rule
            // and overflow check.
            fixedXX = Convert.ToInt32(toPixelXX * fixedMultiplier);
            fixedXY = EmbeddedResource.ReadInt(9340);
            fixedYX = EmbeddedResource.ReadInt(9344);
            fixedYY = Convert.ToInt32(toPixelYY * fixedMultiplier);
            // Bounds are rebuilt as in Recalculate, after extent and the coefficients are in
            // place.
            lineBounds = new ViewBounds(this, viewRect, lineMargin, centrePoint.LonICU);
            innerBounds = new ViewBounds(this, viewRect, EmbeddedResource.ReadInt(9348), centrePoint.LonICU);
            marginBounds = lineBounds;
            isValid = CheckValid();
            return (EmbeddedResource.ReadInt(9352) != 0);
        }

        bool CheckValid()
        {
            return (EmbeddedResource.ReadInt(9356) != 0);
        }

        public PixelRect Rect
        {
            get {
                return viewRect;
            }
        }

        public int DisplayScale
        {
            get {
                return currentScale;
            }
        }

        /// <summary>
        /// Changes the scale while keeping one pixel fixed. A resource-read value in either
        /// coordinate of displayScaleInvarient means no fixed pixel, so the scale changes and the
        /// view recalculates about its centre. Otherwise the geographic point under that pixel is
        /// read before the scale changes, since afterwards the pixel maps elsewhere, and
        /// MoveToKeepPointAt brings that point back under it.
        /// </summary>
        public void SetDisplayScale(int displayScale, PixelPoint displayScaleInvarient)
        {
            if (currentScale != displayScale)
            {
                if (displayScaleInvarient._x == EmbeddedResource.ReadInt(9360) || displayScaleInvarient._y == EmbeddedResource.ReadInt(9364))
                {
                    currentScale = displayScale;
                    Recalculate();
                }
                else
                {
                    SPoint
                        fixedPoint;
                    PixelPointF
                        pixel = new PixelPointF(displayScaleInvarient);
                    Point(out fixedPoint, in pixel);
                    currentScale = displayScale;
                    MoveToKeepPointAt(fixedPoint, displayScaleInvarient);
                }
            }
        }

        /// <summary>
        /// Moves the centre to the geographic point currently at viewCentre plus size, then
        /// recalculates; a zero size returns a different resource flag and leaves the view as it
        /// was.
        /// </summary>
        public bool Scroll(PixelSize size, bool bPreserveDirectionOfUp)
        {
            if (size._width != 0 || size._height != 0)
            {
                SPoint
                    newCentre;
                PixelPointF
                    pixel = new PixelPointF(viewCentre._x + size._width, viewCentre._y + size._height);
                Point(out newCentre, in pixel);
                centrePoint = newCentre;
                Recalculate();
                return (EmbeddedResource.ReadInt(9368) != 0);
            }
            return (EmbeddedResource.ReadInt(9372) != 0);
        }

        /// <summary>
        /// Adjusts centrePoint until geoPoint projects onto pixelPoint. Each pass measures the
        /// pixel offset, stops on zero offset or when the error exceeds a resource multiple of the
        /// last, jumps the centre to geoPoint when the error is above a resource threshold, and
        /// otherwise scrolls back by a fraction of the offset. A final step reads which point lands
        /// on pixelPoint and shifts the centre by the remaining difference.
        /// </summary>
        void MoveToKeepPointAt(SPoint geoPoint, PixelPoint pixelPoint)
        {
            Recalculate();
            double
                previousError = EmbeddedResource.ReadDouble(9376);
            SPoint
                landed;
            long
                dLat, dLon, newLat, newLon;
            for (int
                     attempt = EmbeddedResource.ReadInt(9384); attempt < EmbeddedResource.ReadInt(9492); attempt += EmbeddedResource.ReadInt(9488))
            {
                PixelPointF
                    currentPixel;
                Point(out currentPixel, in geoPoint);
                PixelSize
                    offset = new PixelSize(pixelPoint, new PixelPoint(currentPixel));
                // The offset is in whole pixels from truncated coordinates, so a sub-pixel error
                // ends the loop.
                if (offset._width == 0 && offset._height == 0)
                {
                    break;
                }
                double
                    error = Math.Pow(offset._width, EmbeddedResource.ReadDouble(9388)) + Math.Pow(offset._height, EmbeddedResource.ReadDouble(9396));
                // Growing error means the steps overshoot, so the loop stops instead of continuing
                // to move away.
                if (error > EmbeddedResource.ReadDouble(9404) * previousError)
                {
                    break;
                }
                previousError = error;
                if (error > EmbeddedResource.ReadDouble(9412))
                {
                    centrePoint = geoPoint;
                    Recalculate();
                }
                else
                {
                    PixelPointF
                        target = new PixelPointF(pixelPoint);
                    SPoint
                        atTarget;
                    Point(out atTarget, in target);
                    // stretch compares resource values divided by the cosine of the target's
                    // latitude and of geoPoint's latitude. Three resource thresholds on it choose
                    // the step divisor, so larger differences between the two places change how
                    // much of the offset each scroll takes.
                    double
                        stretch = Math.Abs(Math.Abs(EmbeddedResource.ReadDouble(9420) / Math.Cos(atTarget.ToGeoPoint().LatGeodetic.Radians)) - Math.Abs(EmbeddedResource.ReadDouble(9428) / Math.Cos(geoPoint.ToGeoPoint().LatGeodetic.Radians)));
                    int
                        divisor = EmbeddedResource.ReadInt(9436);
                    if (stretch > EmbeddedResource.ReadDouble(9440))
                    {
                        divisor = EmbeddedResource.ReadInt(9448);
                    }
                    else if (stretch > EmbeddedResource.ReadDouble(9452))
                    {
                        divisor = EmbeddedResource.ReadInt(9460);
                    }
                    else if (stretch > EmbeddedResource.ReadDouble(9464))
                    {
                        divisor = EmbeddedResource.ReadInt(9472);
                    }
                    PixelSize
                        step = default(PixelSize);
                    // Integer division truncates toward zero, so the offset is adjusted by the
                    // divisor and a resource value first. A step that comes out zero on both axes
                    // ends the loop, since scrolling by nothing would repeat the same state.
                    step._width = (offset._width + divisor - EmbeddedResource.ReadInt(9476)) / divisor;
                    step._height = (offset._height + divisor - EmbeddedResource.ReadInt(9480)) / divisor;
                    PixelSize
                        back = new PixelSize(-step._width, -step._height);
                    if (back._height == 0 && back._width == 0)
                    {
                        break;
                    }
                    Scroll(back, EmbeddedResource.ReadInt(9484) != 0);
                }
            }
            PixelPointF
                finalPixel = new PixelPointF(pixelPoint);
            Point(out landed, in finalPixel);
            dLat = (long)landed.GeodeticLatICU - (long)geoPoint.GeodeticLatICU;
            // The longitude difference is rescaled by the ratio of the cosines at geoPoint's and
            // the centre's latitude before it moves the centre, and the new longitude is wrapped
            // once by MaxLonRange.
            dLon = (long)(((double)landed.LonICU - (double)geoPoint.LonICU) * Math.Cos(geoPoint.ToGeoPoint().LatGeodetic.Radians) / Math.Cos(centrePoint.ToGeoPoint().LatGeodetic.Radians));
            newLat = centrePoint.GeodeticLatICU - dLat;
            newLat = MathX.Limit(newLat, (long)(-ICU.MaxLat), (long)ICU.MaxLat);
            newLon = centrePoint.LonICU - dLon;
            if (newLon > ICU.MaxLon)
            {
                newLon -= ICU.MaxLonRange;
            }
            else if (newLon < -ICU.MaxLon)
            {
                newLon += ICU.MaxLonRange;
            }
            centrePoint = new SPoint((int)newLat, (int)newLon);
            Recalculate();
        }

        public GeoPoint Centre
        {
            get {
                return centrePoint.ToGeoPoint();
            }
        }

        public Bearing DirectionOfUp
        {
            get {
                return directionOfUp;
            }
        }

        /// <summary>
        /// Same pattern as SetDisplayScale for rotation. With the resource value in either
        /// coordinate the view turns about its centre; otherwise the point under centreInvarient is
        /// captured before the bearing changes and restored by MoveToKeepPointAt.
        /// </summary>
        public void SetDirectionOfUp(Bearing brg, PixelPoint centreInvarient)
        {
            if (directionOfUp != brg)
            {
                if (centreInvarient._x == EmbeddedResource.ReadInt(9496) || centreInvarient._y == EmbeddedResource.ReadInt(9500))
                {
                    directionOfUp = brg;
                    Recalculate();
                }
                else
                {
                    SPoint
                        fixedPoint;
                    PixelPointF
                        pixel = new PixelPointF(centreInvarient._x, centreInvarient._y);
                    Point(out fixedPoint, in pixel);
                    directionOfUp = brg;
                    MoveToKeepPointAt(fixedPoint, centreInvarient);
                }
            }
        }

        /// <summary>
        /// Invalid points are ignored. A move happens only when Distinct, given the ground length
        /// of one scaled pixel times a resource factor, reports the points as distinct. With the
        /// resource value in either coordinate, centrePoint itself is compared and replaced;
        /// otherwise the point under centreInvarient is compared, and MoveToKeepPointAt brings
        /// target under that pixel.
        /// </summary>
        public void SetCentre(GeoPoint centre, PixelPoint centreInvarient)
        {
            if (!centre.IsValid)
            {
                return;
            }
            SPoint
                target = new SPoint(centre);
            Distance
                tolerance = distOnePixel * currentScale;
            if (centreInvarient._x == EmbeddedResource.ReadInt(9504) || centreInvarient._y == EmbeddedResource.ReadInt(9508))
            {
                if (centrePoint.Distinct(target, tolerance * EmbeddedResource.ReadDouble(9512)))
                {
                    centrePoint = target;
                    Recalculate();
                }
            }
            else
            {
                SPoint
                    current;
                PixelPointF
                    pixel = new PixelPointF(centreInvarient._x, centreInvarient._y);
                Point(out current, in pixel);
                if (current.Distinct(target, tolerance * EmbeddedResource.ReadDouble(9520)))
                {
                    MoveToKeepPointAt(target, centreInvarient);
                }
            }
        }

        /// <summary>
        /// Caches a vertex with its longitude unwrapped about the view centre and its outcode
        /// against one ViewBounds, so each vertex is classified once and reused for both edges it
        /// belongs to. The first constructor starts from a stored point. The second starts from an
        /// unwrapped longitude and wraps it back for the stored SPoint, and the third copies
        /// another instance.
        /// </summary>
        class ClipPoint
        {
            SPoint point;
            long unwrappedLon;
            int outCode;
            public ClipPoint(SPoint point, int centreLon, ViewBounds bounds)
            {
                this.point = point;
                unwrappedLon = UnwrapLon(point.LonICU, centreLon);
                outCode = OutCodeFor(point.GeodeticLatICU, unwrappedLon, bounds);
            }

            public ClipPoint(int lat, long unwrappedLon, int centreLon, ViewBounds bounds)
            {
                point = new SPoint(lat, WrapLon(unwrappedLon, centreLon));
                this.unwrappedLon = unwrappedLon;
                outCode = OutCodeFor(lat, this.unwrappedLon, bounds);
            }

            internal ClipPoint(ClipPoint other)
            {
                point = other.point;
                unwrappedLon = other.unwrappedLon;
                outCode = other.outCode;
            }

            public SPoint Location()
            {
                return point;
            }

            public long UnwrappedLon()
            {
                return unwrappedLon;
            }

            public int OutCode()
            {
                return outCode;
            }
        }

        /// <summary>
        /// Pairs a geographic clip box with its pixel box. GeoBounds comes from ExtentFor on rect
        /// inflated by margin plus resource amounts, and the unwrapped east, west and centre values
        /// let outcode and corner tests compare on the same continuous scale as ClipPoint.
        /// </summary>
        struct ViewBounds
        {
            internal PixelRect PixelBounds;
            internal readonly CylRect GeoBounds;
            internal long UnwrappedEast, UnwrappedWest;
            internal int CentreLat;
            internal long CentreLon;
            internal ViewBounds(GeoPixViewport viewport, PixelRect rect, int margin, int centreLon)
            {
                GeoBounds = viewport.ExtentFor(rect, new PixelRect(margin + EmbeddedResource.ReadInt(12336), margin + EmbeddedResource.ReadInt(12340), margin + EmbeddedResource.ReadInt(12344),
                                                                   margin + EmbeddedResource.ReadInt(12348)));
                UnwrappedEast = UnwrapLon(GeoBounds.EastICU, centreLon);
                UnwrappedWest = UnwrapLon(GeoBounds.WestICU, centreLon);

                PixelPointF
                    northWest, northEast, southEast, southWest;
                // Projecting the four geographic corners gives a quadrilateral that is rotated
                // with the view; its axis-aligned hull bounds the pixel box.
                SPoint
                    corner = GeoBounds.Centre;
                CentreLat = corner.GeodeticLatICU;
                corner = GeoBounds.Centre;
                CentreLon = UnwrapLon(corner.LonICU, centreLon);
                corner = GeoBounds.NorthWest;
                viewport.Point(out northWest, in corner);
                corner = GeoBounds.NorthEast;
                viewport.Point(out northEast, in corner);
                corner = GeoBounds.SouthEast;
                viewport.Point(out southEast, in corner);
                corner = GeoBounds.SouthWest;
                viewport.Point(out southWest, in corner);
                float[]
                    leftXs = new float[EmbeddedResource.ReadInt(12352)];
                leftXs[EmbeddedResource.ReadInt(12356)] = northWest._x;
                leftXs[EmbeddedResource.ReadInt(12360)] = northEast._x;
                leftXs[EmbeddedResource.ReadInt(12364)] = southEast._x;
                leftXs[EmbeddedResource.ReadInt(12368)] = southWest._x;
                // Taking the ceiling of the smallest x and the floor of the largest rounds inward,
                // e.g. 10.2 becomes 11 and 99.8 becomes 99, so the pixel box never reaches past
                // the projected corners.
                long
                    left = (long)Math.Ceiling((double)MathX.MinMany(leftXs));
                float[]
                    rightXs = new float[EmbeddedResource.ReadInt(12372)];
                rightXs[EmbeddedResource.ReadInt(12376)] = northWest._x;
                rightXs[EmbeddedResource.ReadInt(12380)] = northEast._x;
                rightXs[EmbeddedResource.ReadInt(12384)] = southEast._x;
                rightXs[EmbeddedResource.ReadInt(12388)] = southWest._x;
                long
                    right = (long)Math.Floor((double)MathX.MaxMany(rightXs));
                float[]
                    topYs = new float[EmbeddedResource.ReadInt(12392)];
                topYs[EmbeddedResource.ReadInt(12396)] = northWest._y;
                topYs[EmbeddedResource.ReadInt(12400)] = northEast._y;
                topYs[EmbeddedResource.ReadInt(12404)] = southEast._y;
                topYs[EmbeddedResource.ReadInt(12408)] = southWest._y;
                long
                    top = (long)Math.Ceiling((double)MathX.MinMany(topYs));
                float[]
                    bottomYs = new float[EmbeddedResource.ReadInt(12412)];
                bottomYs[EmbeddedResource.ReadInt(12416)] = northWest._y;
                bottomYs[EmbeddedResource.ReadInt(12420)] = northEast._y;
                bottomYs[EmbeddedResource.ReadInt(12424)] = southEast._y;
                bottomYs[EmbeddedResource.ReadInt(12428)] = southWest._y;
                long
                    bottom = (long)Math.Floor((double)MathX.MaxMany(bottomYs));
                // The final pixel box is the intersection of rect grown by margin with that
                // inward-rounded hull.
                PixelBounds._left = (int)Math.Max((long)(rect._left - margin), left);
                PixelBounds._right = (int)Math.Min((long)(rect._right + margin), right);
                PixelBounds._top = (int)Math.Max((long)(rect._top - margin), top);
                PixelBounds._bottom = (int)Math.Min((long)(rect._bottom + margin), bottom);
            }
        }
    }
}
