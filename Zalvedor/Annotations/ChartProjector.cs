using System;
using System.Linq;
using System.Collections.Generic;


using Zalvedor.Core.Geo;
using Zalvedor.Core.Geo.GeoPix;

namespace Annotations {
	/// <summary>
	/// Serves several IGeoPixer interfaces; the explicit interface members near the end of the
	/// class route to the public methods and the generic clipping helpers.
	/// </summary>
	class ChartProjector : IGeoPixer<SPoint>, IGeoPix, IGeoPixer, IGeoPixer<SPoint_Meridional> {
		/// <summary>
		/// Set to NoScaling in the constructor and passed to every GetScaleFactors call.
		/// </summary>
		readonly ProjectionScaling scaling;
#pragma warning disable IDE0044 // Add readonly modifier
#pragma warning disable IDE0090 // Use 'new(...)'
		private Projection projection = null;
#pragma warning restore IDE0090 // Use 'new(...)'
		/// <summary>
		/// Limit rectangle for the centre, with its north and south edges pushed toward the poles
		/// in the constructor.
		/// </summary>
		private CylRect limits;
#pragma warning restore IDE0044 // Add readonly modifier
		/// <summary>
		/// lineBounds uses lineMargin, boundsWithoutMargin uses margin 0 (2 after
		/// SetRectangleExact), and boundsWithMargin is a struct copy of lineBounds.
		/// </summary>
		ViewBounds boundsWithMargin, boundsWithoutMargin, lineBounds;
		/// <summary>
		/// Geodetic centre of the view; Recalculate replaces it with a copy limited to the limits
		/// rectangle.
		/// </summary>
		SPoint centre;
		Bearing directionOfUp;
		Distance distOnePixel;
		bool isValid;
		/// <summary>
		/// Starts zero-sized; TryToPixel and TryToGeo treat pixels inside it as not visible.
		/// </summary>
		PixelRect excludedRect;
		CylRect extent;
		/// <summary>
		/// Matrix from an (east, north) offset in ICU, measured from the centre, to a pixel offset
		/// from viewCentre.
		/// </summary>
		double toPixelXX, toPixelXY, toPixelYX, toPixelYY;
		int lineMargin;
		/// <summary>
		/// Matrix from a pixel offset to a longitude offset in ICU and a projected latitude offset,
		/// used by PixelToIcu.
		/// </summary>
		double toGeoLonX, toGeoLonY, toGeoLatX, toGeoLatY;
		/// <summary>
		/// Projected latitude of the centre in degrees, the vertical origin of both matrices.
		/// </summary>
		double centreProjectedLat;
		double pixelsPerUnitNorth, pixelsPerUnitWest;
		int displayScale;
		PixelSizeF cornerStep;
		PixelSize viewSize;
		PixelRect viewRect;
		PixelPoint viewCentre;
		/// <summary>
		/// Delegates to the two Project overloads, created once so ClipLine and ClipArea can be
		/// generic over the point type.
		/// </summary>
		Func<SPoint, ProjectedPoint> projectSPoint;
		Func<SPoint_Meridional, ProjectedPoint> projectMeridional;

		/// <summary>
		/// Every field that Recalculate reads gets a value first. The view size is zero until
		/// ViewSize is set, so the view rectangle starts empty.
		/// </summary>
		internal ChartProjector(Projection projection, CylRect limitRect) {
			this.projection = projection;

			projectSPoint = new Func<SPoint, ProjectedPoint>(this.projection.Project);
			projectMeridional = new Func<SPoint_Meridional, ProjectedPoint>(this.projection.Project);

			// Ground distance of one pixel, read from the embedded resource; DistOnePixel can
			// replace it later.
			distOnePixel = Distance.FromMetres(EmbeddedResource.ReadDouble(10976));

			// The north edge is limited to 86..90 degrees and the south edge to -90..-86, keeping
			// the east and west edges as given.
			limits = new CylRect(MathX.Limit(limitRect.NorthGeodeticDegrees, 86, 90), MathX.Limit(limitRect.SouthGeodeticDegrees, -90, -86), limitRect.EastDegrees, limitRect.WestDegrees, AngleUnits.Degrees);

			scaling = ProjectionScaling.NoScaling;
			displayScale = 1;
			// Starting centre only; Recalculate limits it against the limits rectangle.
			centre = new SPoint(53, 1, AngleUnits.Degrees);
			centreProjectedLat = 53;
			pixelsPerUnitNorth = 1;
			pixelsPerUnitWest = 1;
			viewCentre = new PixelPoint(0, 0);
			viewSize = new PixelSize(0, 0);
			lineMargin = 0;
			excludedRect = new PixelRect(0, 0, 0, 0);
			directionOfUp = Bearing.FromDegrees(0);

			Recalculate();
		}

		/// <summary>
		/// Picks the allowed display scale that makes the area's projected latitude span fit the
		/// view height and its longitude span fit the width, whichever needs more. It then centres
		/// on the midpoint in projected latitude, mapped back to geodetic. The scale is set before
		/// the centre because SetCentre's distinctness threshold grows with displayScale.
		/// </summary>
		public void SetPositionAndScale(CylRect visibleArea) {
			// Spans are measured in projected latitude so the fit matches what is drawn, not the
			// geodetic difference.
			var latPlanar = Math.Abs(ToProjectedLat(visibleArea.NorthGeodeticDegrees) - ToProjectedLat(visibleArea.SouthGeodeticDegrees));
			var lat = (ToProjectedLat(visibleArea.NorthGeodeticDegrees) + ToProjectedLat(visibleArea.SouthGeodeticDegrees)) / 2.0;
			var geodeticLat = ToGeodeticLat(lat);

			var neededScaleVert = latPlanar * EmbeddedResource.ReadDouble(9640) * EmbeddedResource.ReadDouble(9648) / (Rect.Height * DistOnePixel.ToMetres());
			var lonPlanar = visibleArea.LonRange.Degrees * EmbeddedResource.ReadDouble(9656);
			var neededScaleHoriz = lonPlanar * EmbeddedResource.ReadDouble(9664) / (Rect.Width * DistOnePixel.ToMetres());
			// The larger demand wins and is truncated, e.g. vertical 3200.7 and horizontal 2100
			// give 3200.
			var neededScale = (int)Math.Max(neededScaleVert, neededScaleHoriz);
			var scale = DisplayScales.NextAllowedScale(neededScale, DisplayScales.ZoomDirection.Down);
			// The step down is kept only if it is not below the needed scale; otherwise the
			// scale steps back up.
			if (scale < neededScale) {
				scale = DisplayScales.NextAllowedScale(scale, DisplayScales.ZoomDirection.Up);
			}

			SetDisplayScale(scale, PixelPoint.CentreOfView);
			SetCentre(GeoPoint.FromGeodetic(geodeticLat, visibleArea.Centre.LonDegs, AngleUnits.Degrees), PixelPoint.CentreOfView);
		}
		/// <summary>
		/// Changing the pixel ground distance changes every derived coefficient, hence the
		/// recalculation.
		/// </summary>
		public Distance DistOnePixel {
			get => distOnePixel;
			set {
				distOnePixel = value;
				Recalculate();
			}
		}
		public int LineMargin {
			get => lineMargin;
			set {
				lineMargin = value;
				Recalculate();
			}
		}
		public PixelSize ViewSize {
			get => viewSize;
			set {
				viewSize = value;
				// The centre rounds up on odd sizes: a width of 801 gives x 401, a width of 800
				// gives 400.
				viewCentre = new PixelPoint((viewSize._width + 1) / 2, (viewSize._height + 1) / 2);
				Recalculate();
			}
		}
		/// <summary>
		/// x is the longitude offset in ICU after unwrapping around the centre meridian. y is the
		/// projected-latitude offset in degrees times ICU.PerDegree, so both are in ICU before the
		/// matrix. With up at 0 degrees the cross terms are zero, and toPixelYY is negative so
		/// points to the north get a smaller y.
		/// </summary>
		void ProjectToPixel(out PixelPointF pixel, in ProjectedPoint projected) {
			double x, y;
			float xScreen, yScreen;

			x = UnwrapLon(projected.LonICU, centre.LonICU) - centre.LonICU;
			y = (projected.Lat - centreProjectedLat) * ICU.PerDegree;

			xScreen = (float)(toPixelXX * x + toPixelXY * y + viewCentre._x);
			yScreen = (float)(toPixelYX * x + toPixelYY * y + viewCentre._y);

			pixel = new PixelPointF(xScreen, yScreen);
		}
		/// <summary>
		/// Same mapping as the ProjectedPoint overload, with the latitude projected here through
		/// ProjectedLat.
		/// </summary>
		void ProjectToPixel(out PixelPointF pixel, in SPoint point) {
			var x = UnwrapLon(point.LonICU, centre.LonICU) - centre.LonICU;
			var y = (ProjectedLat(point) - centreProjectedLat) * ICU.PerDegree;
			var xScreen = (float)(toPixelXX * x + toPixelXY * y + viewCentre._x);
			var yScreen = (float)(toPixelYX * x + toPixelYY * y + viewCentre._y);

			pixel = new PixelPointF(xScreen, yScreen);
		}
		/// <summary>
		/// The vertex longitude is already unwrapped, so it is used directly.
		/// </summary>
		PixelPointF ProjectToPixel(in ProjectedVertex vertex) {
			double x, y;

			x = vertex.GetLon() - centre.LonICU;
			y = (vertex.GetPoint().Lat - centreProjectedLat) * ICU.PerDegree;
			return new PixelPointF(
				(float)(toPixelXX * x + toPixelXY * y + viewCentre._x),
				(float)(toPixelYX * x + toPixelYY * y + viewCentre._y));
		}
		/// <summary>
		/// The pixel is filled in every case. The result is true only when the point meets the
		/// extent and its truncated pixel is inside viewRect and outside excludedRect.
		/// </summary>
		public bool TryToPixel(out PixelPointF pixel, in SPoint point) {
			ProjectToPixel(out pixel, in point);

			if (extent.Intersects(point)) {
				var crVirtualPixel = new PixelPoint((int)pixel._x, (int)pixel._y);
				if (viewRect.Contains(crVirtualPixel)) {
					if (!excludedRect.Contains(crVirtualPixel)) {
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// No visibility test; points off the view still get a pixel.
		/// </summary>
		public PixelPointF ToPixel(in SPoint point) {
			PixelPointF pixel;
			ProjectToPixel(out pixel, in point);
			return pixel;
		}

		/// <summary>
		/// PixelToIcu clamps latitude and longitude to resource limits before this. A first pass
		/// wraps the longitude once; if a value is still out of range, latitude is clamped,
		/// longitude is wrapped in a loop, and the result is true. Otherwise false is returned only
		/// when the point meets the extent and the pixel falls inside both viewRect and
		/// excludedRect; every other path returns true.
		/// </summary>
		public bool TryToGeo(out SPoint point, in PixelPointF pixel) {
			long y, x;
			PixelToIcu(out y, out x, pixel);
			if (x > ICU.MaxLon) {
				x -= ICU.MaxLonRange;
			} else if (x < -ICU.MaxLon) {
				x += ICU.MaxLonRange;
			}
			if (y < -ICU.MaxLat || y > ICU.MaxLat || x < -ICU.MaxLon || x > ICU.MaxLon) {
				y = MathX.Limit(y, -ICU.MaxLat, ICU.MaxLat);
				while (x > ICU.MaxLon) {
					x -= ICU.MaxLonRange;
				}
				while (x < -ICU.MaxLon) {
					x += ICU.MaxLonRange;
				}
				point = new SPoint((int)y, (int)x);
				return true;
			}

			point = new SPoint((int)y, (int)x);
			if (extent.Intersects(point)) {
				var crVirtualPixel = new PixelPoint((int)pixel._x, (int)pixel._y);
				if (viewRect.Contains(crVirtualPixel)) {
					return excludedRect.Contains(crVirtualPixel) == false;
				}
				return true;
			}
			return true;       // otherwise you get these funny lines on the display.
		}
		/// <summary>
		/// Adds every GeoLine to one polyline, then drops the trailing run. The result is true when
		/// anything is left to draw.
		/// </summary>
		public bool Line(out PolyLineF pl, IEnumerable<GeoLine> geoLines) {
			pl = new PolyLineF();
			foreach (var geoLine in geoLines) {
				AddGeoLine(ref pl, geoLine);
			}
			pl.RemoveTrailingRun();
			return pl.IsEmpty == false;
		}
		public bool Line(out PolyLineF pl, GeoLine geoLine) {
			pl = new PolyLineF();
			AddGeoLine(ref pl, geoLine);
			pl.RemoveTrailingRun();
			return pl.IsEmpty == false;
		}
		/// <summary>
		/// Invalid lines add nothing. MaxRecursionDepth maps to a depth of 0, 1 or 2, and any other
		/// value, negative included, takes the default of 2; e.g. 5 gives 2.
		/// </summary>
		void AddGeoLine(ref PolyLineF polyLine, GeoLine geoLine) {
			if (geoLine.IsValid) {
				var start = new AnchoredPoint(geoLine.Start, projection.Project(geoLine.Start), this);
				var end = new AnchoredPoint(geoLine.End, projection.Project(geoLine.End), this);
				// Clipping uses the pixel clip rectangle of lineBounds, which includes lineMargin.
				var clipper = new LineClipper(geoLine, new PixelRectF(lineBounds.clipRect));
				switch (geoLine.MaxRecursionDepth) {
				case 0:
					SubdivideLine(ref polyLine, clipper, start, end, 0, 0);
					return;
				case 1:
					SubdivideLine(ref polyLine, clipper, start, end, 0, 1);
					return;
				default:
					SubdivideLine(ref polyLine, clipper, start, end, 0, 2);
					return;
				}
			}
		}
		/// <summary>
		/// Grows linearly with scale: at display scale 25000 the allowed error is 250 km. It sets
		/// how finely rhumb areas are flattened.
		/// </summary>
		public Distance ErrorAllowed => Distance.FromMetres(10) * displayScale;
		/// <summary>
		/// Walks the source vertices and collects runs of visible projected points in visible; a
		/// run is flushed into the polyline each time the line leaves the bounds. It returns true
		/// when the polyline ends up empty, including when the source yields no vertices.
		/// </summary>
		bool ClipLine<TPoint, TLine>(out PolyLineF polyLine, TLine vectorLine,
			Func<TPoint, ProjectedPoint> project) where TLine : IVectorChartLine<TPoint> {
			polyLine = new PolyLineF();
			// The source is asked only for the part of the line near lineBounds.bounds.
			var toVisit = vectorLine.GetLine(lineBounds.bounds);
			if (toVisit.MoveNext() == false) {
				return true;
			}

			var visible = new List<ProjectedPoint>();
			var previous = new ProjectedVertex(project(toVisit.Current), centre.LonICU, ref lineBounds);
			// The first vertex starts a run only if it lies inside the bounds; otherwise
			// ClipLineSegment adds the entry point later.
			if (previous.GetOutCode() == 0) {
				visible.Add(previous.GetPoint());
			}

			while (toVisit.MoveNext()) {
				var point = new ProjectedVertex(project(toVisit.Current), centre.LonICU, ref lineBounds);
				ClipLineSegment(ref polyLine, visible, previous, point, ref lineBounds);

				previous = point;
			}

			// A run still open at the end is flushed; a single leftover point draws nothing.
			if (visible.Count > 1) {
				FlushVisible(ref polyLine, visible);
			}

			polyLine.RemoveTrailingRun();
			return polyLine.IsEmpty;
		}
		/// <summary>
		/// The first vertex opens the builder with MoveTo, and each later vertex adds an edge from
		/// its predecessor. Areas that could enclose the bounds use AddAreaEdge, which also reports
		/// centre-meridian crossings to the builder; the rest use AddAreaEdgeNoWrap. The ring is
		/// closed back to the first vertex, and the result is true when the area is empty.
		/// </summary>
		bool ClipArea<TPoint, TArea>(out PolyAreaF area, TArea vectorArea,
			Func<TPoint, ProjectedPoint> project) where TArea : IVectorChartArea<TPoint> {
			area = new PolyAreaF();
			var toVisit = vectorArea.GetArea(Extent, boundsWithoutMargin.bounds, boundsWithMargin.bounds);
			bool first = true;
			ProjectedVertex firstVertex = new ProjectedVertex(), previous = new ProjectedVertex();
			var builder = new AreaBuilder(boundsWithoutMargin.clipRect, cornerStep);

			// Read once, so every edge of one area is handled the same way.
			bool encloses = toVisit.CouldEncloseCylRect;
			foreach (var vertex in toVisit) {
				var sp = project(vertex);
				if (first) {
					firstVertex = new ProjectedVertex(sp, centre.LonICU, ref boundsWithoutMargin);
					builder.MoveTo(ProjectToPixel(in firstVertex));
					previous = firstVertex;
					first = false;
				} else {
					if (encloses) {
						var current = new ProjectedVertex(sp, centre.LonICU, ref boundsWithoutMargin);
						AddAreaEdge(ref builder, previous, current, ref boundsWithoutMargin);
						previous = current;
					} else {
						var current = new ProjectedVertex(sp, centre.LonICU, ref boundsWithoutMargin);
						AddAreaEdgeNoWrap(ref builder, previous, current, ref boundsWithoutMargin);
						previous = current;
					}
				}
			}

			// The closing edge is added only if at least one vertex arrived.
			if (first == false) {
				if (encloses) {
					AddAreaEdge(ref builder, previous, firstVertex, ref boundsWithoutMargin);
				} else {
					AddAreaEdgeNoWrap(ref builder, previous, firstVertex, ref boundsWithoutMargin);
				}
			}

			builder.Finish(ref area, new PolyLineF());
			return area.IsEmpty;
		}
		/// <summary>
		/// Clip splits the rhumb area against boundsWithMargin into 0, 1 or 2 pieces, and each
		/// piece is flattened to ErrorAllowed and added. With no pieces the result is true and the
		/// area empty; otherwise it is true when something was added. Any other count throws.
		/// </summary>
		public bool Area(out PolyAreaF paf, GeoArea_Rhumb gar) {
			paf = new PolyAreaF();

			GeoArea_Rhumb geoArea1, geoArea2;
			int nBranches = gar.Clip(out geoArea1, out geoArea2, boundsWithMargin.bounds);

			switch (nBranches) {
			case 0: return true;
			case 1:
				var points = geoArea1.Flatten(ErrorAllowed);
				AddFlattenedArea(ref paf, points);
				break;
			case 2:
				var points1 = geoArea1.Flatten(ErrorAllowed);
				AddFlattenedArea(ref paf, points1);
				var points2 = geoArea2.Flatten(ErrorAllowed);
				AddFlattenedArea(ref paf, points2);
				break;
			default:
				throw new ArithmeticException(EmbeddedStringReader.ReadString(108));
			}
			return paf.IsEmpty == false;
		}
		/// <summary>
		/// Fewer than three points leave the area empty.
		/// </summary>
		public PolyAreaF AreaFromFlattenedPoints(List<SPoint> points) {
			var paf = new PolyAreaF();
			AddFlattenedArea(ref paf, points);
			return paf;
		}

		/// <summary>
		/// Bits: 1 north, 2 south, 4 west, 8 east of the projected bounds. lon must already be
		/// unwrapped around the centre meridian, because eastLon and westLon are. A point north and
		/// east of the bounds gives 9; an inside point gives 0.
		/// </summary>
		static int ComputeOutCode(int lat, long lon, ref ViewBounds bounds) {
			var outFlags = 0;

			if (lat > bounds.projectedBounds.NorthICU) {
				outFlags |= 1;
			}

			if (lat < bounds.projectedBounds.SouthICU) {
				outFlags |= 2;
			}

			if (lon > bounds.eastLon) {
				outFlags |= 8;
			}

			if (lon < bounds.westLon) {
				outFlags |= 4;
			}

			return outFlags;
		}
		/// <summary>
		/// Projects each point against boundsWithMargin and feeds the edges to an AreaBuilder that
		/// starts at the first point's pixel. The ring is closed back to the start. Lists with
		/// fewer than three points leave the area unchanged.
		/// </summary>
		void AddFlattenedArea(ref PolyAreaF area, List<SPoint> points) {
			if (points.Count >= 3) {
				var first = points.First();
				var start = new ProjectedVertex(projection.Project(first), centre.LonICU, ref boundsWithMargin);
				var vertex1 = new ProjectedVertex(start);
				var output = new AreaBuilder(boundsWithMargin.clipRect, cornerStep, ProjectToPixel(in start));
				for (var i = 1; i < points.Count; i += 1) {
					first = points[i];
					var vertex2 = new ProjectedVertex(projection.Project(first), centre.LonICU, ref boundsWithMargin);
					AddAreaEdge(ref output, vertex1, vertex2, ref boundsWithMargin);
					vertex1 = vertex2;
				}
				AddAreaEdge(ref output, vertex1, start, ref boundsWithMargin);
				output.Finish(ref area, new PolyLineF());
			}
		}
		/// <summary>
		/// Each end is unwrapped around the centre meridian; a longitude gap over ICU.MaxLon means
		/// the chord runs the other way round the globe.
		/// </summary>
		static bool CrossesAntimeridian(ProjectedPoint left, ProjectedPoint right, int centreLon) {
			var lonL = UnwrapLon(left.LonICU, centreLon);
			var lonR = UnwrapLon(right.LonICU, centreLon);
			return Math.Abs(lonL - lonR) > ICU.MaxLon;
		}
		/// <summary>
		/// Draws a curved GeoLine by splitting it at its true midpoint until each chord is close
		/// enough to the curve. depth bounds the recursion, and prevDistSq carries the parent's
		/// midpoint deviation. At depth 0 or under one pixel of length the chord goes straight to
		/// the clipper. Halves that cannot reach the view are dropped, and chords across the
		/// antimeridian are only split, never drawn.
		/// </summary>
		void SubdivideLine(ref PolyLineF polyLine, LineClipper clipper, AnchoredPoint start, AnchoredPoint end, double prevDistSq, int depth) {
			bool wraps = CrossesAntimeridian(start.sp, end.sp, centre.LonICU);
			if (depth <= 0) {
				if (wraps == false) {
					clipper.AddSegment(ref polyLine, start.pixel, end.pixel);
				}
				return;
			}
			double xL, yL, xR, yR, lengthSq;
			xL = start.pixel._x;
			yL = start.pixel._y;
			xR = end.pixel._x;
			yR = end.pixel._y;
			// Squared chord length in pixels; under 1 means the chord is shorter than one pixel.
			lengthSq = Math.Pow(xR - xL, 2) + Math.Pow(yR - yL, 2);
			if (lengthSq < 1 && depth < 10) {
				if (wraps == false) {
					clipper.AddSegment(ref polyLine, start.pixel, end.pixel);
				}
				return;
			}
			// The midpoint comes from the line's own MidpointOf, so it lies on the curve, not on
			// the chord.
			var middle = clipper.line.MidpointOf(start.cll, end.cll);
			var mid = new AnchoredPoint(middle, projection.Project(middle), this);
			double x, y, xc, yc;
			bool drawFirst, drawSecond;
			PixelRectF bounds;
			double distCsq;
			// A chord crossing the antimeridian is never emitted as a segment. It is only split
			// further, or dropped when its ends are within 1000 of each other in LonICU, or within
			// 1000 of a full 1000 * ICU.PerDegree span.
			if (wraps) {
				if (depth < 10) {
					var lonDelta = AbsDifference(start.sp.LonICU, end.sp.LonICU);
					if (lonDelta < 1_000 || lonDelta > 1_000 * ICU.PerDegree - 1000) {
						return;
					}
				}
				SubdivideLine(ref polyLine, clipper, start, mid, prevDistSq, depth - 1);
				SubdivideLine(ref polyLine, clipper, mid, end, prevDistSq, depth - 1);
				return;
			}
			// (x, y) is the chord midpoint and (xc, yc) is the curve midpoint in pixels; if they
			// coincide the side test is skipped.
			x = (xL + xR) / 2.0;
			y = (yL + yR) / 2.0;
			xc = mid.pixel._x;
			yc = mid.pixel._y;
			drawFirst = true;
			drawSecond = true;
			bounds = new PixelRectF(lineBounds.clipRect);
			if (xc != x || yc != y) {
				int nrOut = 0;

				// Each term is the cross product of (corner minus chord midpoint) with (curve
				// midpoint minus chord midpoint). SideFlag turns its sign into 1, 16 or 32, so
				// OR-ing all four gives exactly 1 or 16 only when every corner is strictly on one
				// side. One corner on the line makes 33.
				nrOut |= SideFlag((bounds._top - y) * (xc - x) - (bounds._left - x) * (yc - y));
				nrOut |= SideFlag((bounds._top - y) * (xc - x) - (bounds._right - x) * (yc - y));
				nrOut |= SideFlag((bounds._bottom - y) * (xc - x) - (bounds._left - x) * (yc - y));
				nrOut |= SideFlag((bounds._bottom - y) * (xc - x) - (bounds._right - x) * (yc - y));

				// When all corners lie on one side, only the half whose start point is on that
				// side can reach the view, so the other half (drawFirst or drawSecond) is dropped. Any
				// mixed or zero result keeps both halves.
				switch (nrOut) {
				case 1:
					var f0 = (yL - y) * (xc - x) - (xL - x) * (yc - y);
					if (f0 < 0) {
						drawSecond = false;
					} else if (f0 > 0) {
						drawFirst = false;
					}
					break;
				case 16:
					var f = (yL - y) * (xc - x) - (xL - x) * (yc - y);
					if (f < 0) {
						drawFirst = false;
					} else if (f > 0) {
						drawSecond = false;
					}
					break;
				}
			}

			// Squared perpendicular distance of the curve midpoint from the chord; the Max keeps
			// very short chords from dividing by nearly zero. E.g. chord (0,0) to (10,0) with
			// curve midpoint (5,3): (0)(0) - (3)(-10) = 30, squared 900, over 100 gives 9, a
			// 3-pixel deviation.
			distCsq = Math.Pow((xc - x) * (yL - yR) - (yc - y) * (xL - xR), 2) / Math.Max(lengthSq, 1.0);
			// Only when the deviation is shrinking, a half is dropped if both its ends lie beyond
			// the same side of the clip rectangle. The rectangle is grown by the deviation plus 1%
			// so a curve bulging back in is still kept.
			if (depth < 10 && distCsq < prevDistSq) {
				var inflated = new PixelRectF(bounds);
				float grow = (float)(Math.Sqrt(distCsq) * 1.01);
				inflated = PixelRectF.Inflate(inflated, new PixelRectF(grow, grow, grow, grow));     // a bit of fuzz factor to hopefully pick up edges
				if (drawFirst) {
					if ((start.pixel._y < inflated._top && mid.pixel._y < inflated._top)
						|| (start.pixel._x < inflated._left && mid.pixel._x < inflated._left)
						|| (start.pixel._x > inflated._right && mid.pixel._x > inflated._right)
						|| (start.pixel._y > inflated._bottom && mid.pixel._y > inflated._bottom)) {
						drawFirst = false;
					}
				}
				if (drawSecond) {
					if ((end.pixel._y < inflated._top && mid.pixel._y < inflated._top)
						|| (end.pixel._x < inflated._left && mid.pixel._x < inflated._left)
						|| (end.pixel._x > inflated._right && mid.pixel._x > inflated._right)
						|| (end.pixel._y > inflated._bottom && mid.pixel._y > inflated._bottom)) {
						drawSecond = false;
					}
				}
			}

			if (distCsq < 0.5) {    // Means on same line => already accurate enough
				// A nearly straight split is drawn only if the parent's deviation was also below 1
				// pixel and not below the resource threshold; otherwise the code falls through and
				// splits again.
				if (prevDistSq < 1.0 && prevDistSq >= EmbeddedResource.ReadDouble(10044)) {
					if (wraps == false) {
						if (drawFirst) {
							clipper.AddSegment(ref polyLine, start.pixel, mid.pixel);
						}
						if (drawSecond) {
							clipper.AddSegment(ref polyLine, mid.pixel, end.pixel);
						}
					}
					return;
				}
			}

			// The half whose end is nearer the midpoint gets depth / 2 and the other depth - 1.
			// With depth 2 each half gets 1; with depth 1 both get 0. The start half always runs
			// first, so segments reach the clipper in order along the line.
			if (drawFirst) {
				if (drawSecond) {
					if (Math.Pow(xc - xL, 2) + Math.Pow(yc - yL, 2) < Math.Pow(xc - xR, 2) + Math.Pow(yc - yR, 2)) {
						SubdivideLine(ref polyLine, clipper, start, mid, distCsq, depth / 2);
						SubdivideLine(ref polyLine, clipper, mid, end, distCsq, depth - 1);
					} else {
						SubdivideLine(ref polyLine, clipper, start, mid, distCsq, depth - 1);
						SubdivideLine(ref polyLine, clipper, mid, end, distCsq, depth / 2);
					}
				} else {
					SubdivideLine(ref polyLine, clipper, start, mid, distCsq, depth - 1);
				}
			} else {
				if (drawSecond) {
					SubdivideLine(ref polyLine, clipper, mid, end, distCsq, depth - 1);
				}
			}
		}
		/// <summary>
		/// Unsigned absolute difference, used for the longitude gap of a wrapping chord.
		/// </summary>
		static uint AbsDifference(int a, int b) => a < b ? (uint)(b - a) : (uint)(a - b);

		/// <summary>
		/// Handles one segment of a vector line. On an antimeridian jump, a run ending inside gets
		/// its exit point and is flushed, and a run starting inside begins with its entry point; if
		/// both ends are outside, nothing is added. Otherwise segments whose outcodes share a bit
		/// lie wholly off one side and are skipped. The rest are clipped at each outside end.
		/// </summary>
		void ClipLineSegment(ref PolyLineF polyLine, List<ProjectedPoint> visible, ProjectedVertex previous, ProjectedVertex current,
			ref ViewBounds bounds) {

			if (Math.Abs(current.GetLon() - previous.GetLon()) > ICU.MaxLon) {
				if (current.GetOutCode() == 0 || previous.GetOutCode() == 0) {
					if (previous.GetOutCode() == 0) {
						var exit = WrapIntersection(previous, current, ref bounds);
						visible.Add(exit);
						FlushVisible(ref polyLine, visible);
						visible.Clear();
					}

					if (current.GetOutCode() == 0) {
						var enter = WrapIntersection(current, previous, ref bounds);
						visible.Add(enter);
						visible.Add(current.GetPoint());
					}
				}
			} else if ((current.GetOutCode() & previous.GetOutCode()) == 0) {

				if (previous.GetOutCode() != 0) {
					var point1 = ClipToBounds(current, previous, previous.GetOutCode(), ref bounds);
					// Clipping against one edge can land outside another, so the entry point is
					// kept only if current is inside or the clipped point itself has a zero
					// outcode.
					if (current.GetOutCode() == 0 ||
						ComputeOutCode(point1.LatICU, UnwrapLon(point1.LonICU, centre.LonICU), ref bounds) == 0) {
						visible.Add(point1);
					}
				}

				if (current.GetOutCode() != 0) {
					var point2 = ClipToBounds(previous, current, current.GetOutCode(), ref bounds);
					if (previous.GetOutCode() == 0 ||
						ComputeOutCode(point2.LatICU, UnwrapLon(point2.LonICU, centre.LonICU), ref bounds) == 0) {
						visible.Add(point2);
					}
					// The segment leaves the bounds here, so the run ends and the list is cleared
					// for the next one.
					FlushVisible(ref polyLine, visible);

					visible.Clear();
				} else {
					visible.Add(current.GetPoint());
				}
			}
		}

		/// <summary>
		/// Turns a run of projected points into consecutive pixel segments; runs under two points
		/// add nothing. The list is not cleared here, so callers clear it.
		/// </summary>
		void FlushVisible(ref PolyLineF polyLine, List<ProjectedPoint> visible) {
			if (visible.Count >= 2) {
				polyLine.EnsureCapacity(visible.Count);
				PixelPointF previous;
				{
					var first = visible[0];
					ProjectToPixel(out previous, in first);
				}
				for (var i = 1; i < visible.Count; i += 1) {
					var first = visible[i];
					ProjectToPixel(out PixelPointF next, in first);
					polyLine.AddSegment(previous, next);
					previous = next;
				}
			}
		}

		/// <summary>
		/// Moves the outside end along the segment onto the bounds. North or south (mask 3) is
		/// fixed first by interpolating longitude, and the outcode is recomputed. East or west
		/// (mask 12) then interpolates latitude. E.g. inside (lat 0, lon 0), outside (200, 400),
		/// north edge 100: lon = 0 + 400 * 100 / 200 = 200, giving (100, 200). A zero delta skips
		/// that step, and integer division truncates toward zero.
		/// </summary>
		ProjectedPoint ClipToBounds(ProjectedVertex inside, ProjectedVertex outside, int outCode, ref ViewBounds bounds) {
			var exit = new ProjectedVertex(outside);
			if ((outCode & 3) != 0) {
				long latDelta = exit.GetPoint().LatICU - inside.GetPoint().LatICU;
				if (latDelta != 0) {
					long lonDelta = exit.GetLon() - inside.GetLon();
					int latIcuEntryOrExitBoundary = (outCode & 1) != 0 ? bounds.projectedBounds.NorthICU : bounds.projectedBounds.SouthICU;
					var lon = inside.GetLon() + (lonDelta * (latIcuEntryOrExitBoundary -
						inside.GetPoint().LatICU) / latDelta);
					exit = new ProjectedVertex(latIcuEntryOrExitBoundary, lon, centre.LonICU, ref bounds);
					outCode = exit.GetOutCode();
				}
			}
			if ((outCode & 12) != 0) {
				long lonDelta = exit.GetLon() - inside.GetLon();
				if (lonDelta != 0) {
					long lonIcuEntryOrExitBoundary = (outCode & 8) != 0 ? bounds.eastLon : bounds.westLon;
					var lat = inside.GetPoint().LatICU + ((exit.GetPoint().LatICU - inside.GetPoint().LatICU) * (lonIcuEntryOrExitBoundary - inside.GetLon()) / lonDelta);
					exit = new ProjectedVertex((int)lat, lonIcuEntryOrExitBoundary, centre.LonICU, ref bounds);
				}
			}
			return exit.GetPoint();
		}

		/// <summary>
		/// Adds one area edge to the builder. The antimeridian and outcode handling matches
		/// ClipLineSegment, using MoveTo for entry and EndRun for exit. Edges that cross the
		/// bounds' centre longitude also call one of the four Wrap methods, chosen by latitude side
		/// and direction.
		/// </summary>
		void AddAreaEdge(ref AreaBuilder builder, ProjectedVertex previous, ProjectedVertex current, ref ViewBounds bounds) {
			if (Math.Abs(current.GetLon() - previous.GetLon()) > ICU.MaxLon) {
				if (current.GetOutCode() == 0 || previous.GetOutCode() == 0) {
					if (previous.GetOutCode() == 0) {
						var exit = WrapIntersection(previous, current, ref bounds);
						ProjectToPixel(out PixelPointF bf, in exit);
						builder.AddSegment(bf);
						builder.EndRun();
					}

					if (current.GetOutCode() == 0) {
						var enter = WrapIntersection(current, previous, ref bounds);
						ProjectToPixel(out PixelPointF bf, in enter);
						builder.MoveTo(bf);
						builder.AddSegment(bf);
						enter = current.GetPoint();
						ProjectToPixel(out PixelPointF bf2, in enter);
						builder.AddSegment(bf2);
					}
				}
			} else {
				if ((current.GetOutCode() & previous.GetOutCode()) == 0) {
					if (previous.GetOutCode() != 0) {
						builder.MoveTo(ProjectToPixel(in previous));
					}

					if (current.GetOutCode() != 0) {
						builder.AddSegment(ProjectToPixel(in current));
						builder.EndRun();
					} else {
						builder.AddSegment(ProjectToPixel(in current));
					}
				}

				// If both ends lie on the same side of centreLatIcu, that side picks north or
				// south; if they straddle it, PassesAboveCentre decides. The side of centreLon
				// that current lands on then picks east or west.
				if ((current.GetLon() > bounds.centreLon) !=
					(previous.GetLon() > bounds.centreLon)) {
					bool currentNorth = current.GetPoint().LatICU > bounds.centreLatIcu;
					bool previousNorth = previous.GetPoint().LatICU > bounds.centreLatIcu;
					if (currentNorth == previousNorth) {
						if (currentNorth) {
							if (current.GetLon() > bounds.centreLon) {
								builder.WrapNorthEastward();
							} else {
								builder.WrapNorthWestward();
							}
						} else if (current.GetLon() < bounds.centreLon) {
							builder.WrapSouthWestward();
						} else {
							builder.WrapSouthEastward();
						}
					} else {
						if (currentNorth || previousNorth) {
							if (PassesAboveCentre(previous, current, bounds.centreLatIcu, bounds.centreLon)) {
								if (current.GetLon() > bounds.centreLon) {
									builder.WrapNorthEastward();
								} else {
									builder.WrapNorthWestward();
								}
							} else if (current.GetLon() < bounds.centreLon) {
								builder.WrapSouthWestward();
							} else {
								builder.WrapSouthEastward();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Same drawing as AddAreaEdge without the centre-longitude tracking, for areas that cannot
		/// enclose the bounds.
		/// </summary>
		void AddAreaEdgeNoWrap(ref AreaBuilder builder, ProjectedVertex previous, ProjectedVertex current, ref ViewBounds bounds) {

			if (Math.Abs(current.GetLon() - previous.GetLon()) > ICU.MaxLon) {
				if (current.GetOutCode() == 0 || previous.GetOutCode() == 0) {
					PixelPointF bo;
					ProjectedPoint enter;
					if (previous.GetOutCode() == 0) {
						var exit = WrapIntersection(previous, current, ref bounds);
						ProjectToPixel(out bo, in exit);
						builder.AddSegment(bo);
						builder.EndRun();
					}

					if (current.GetOutCode() == 0) {
						enter = WrapIntersection(current, previous, ref bounds);
						ProjectToPixel(out bo, in enter);
						builder.MoveTo(bo);
						builder.AddSegment(bo);
						enter = current.GetPoint();
						ProjectToPixel(out bo, in enter);
						builder.AddSegment(bo);
					}
				}
			} else
			if ((current.GetOutCode() & previous.GetOutCode()) == 0) {
				if (previous.GetOutCode() != 0) {
					builder.MoveTo(ProjectToPixel(in previous));
				}

				if (current.GetOutCode() != 0) {
					builder.AddSegment(ProjectToPixel(in current));
					builder.EndRun();
				} else {
					builder.AddSegment(ProjectToPixel(in current));
				}
			}
		}

		/// <summary>
		/// cross equals (latitude where the edge meets centreLon minus centreLat) times lonDelta.
		/// Its sign together with the direction of travel gives the answer.
		/// </summary>
		static bool PassesAboveCentre(ProjectedVertex from, ProjectedVertex to, int centreLat, long centreLon) {
			// E.g. from (lat 0, lon -10) to (lat 20, lon 10), centre lat 5 and lon 0: lonDelta 20
			// and cross = 20 * 10 + (-5) * 20 = 100. The edge meets lon 0 at lat 10, above 5, so
			// the result is true.
			long lonDelta = to.GetLon() - from.GetLon();
			long cross = (to.GetPoint().LatICU - from.GetPoint().LatICU) * (centreLon - from.GetLon()) + (from.GetPoint().LatICU - centreLat) * lonDelta;
			// When lonDelta is zero or negative, multiplying by it flips the sign, so the test is
			// reversed.
			if (lonDelta <= 0) {
				return cross < 0;
			}
			return (cross < 0) == false;
		}

		/// <summary>
		/// Finds where a segment leaving the view across the antimeridian meets the bounds. The
		/// outside longitude is shifted by a full range onto the inside point's side of the centre
		/// meridian. It is then intersected with the west edge if the inside point is west of
		/// centre, else with the east edge. If that lands north or south of the bounds, it is
		/// intersected with that edge instead. The result is wrapped back into range.
		/// </summary>
		ProjectedPoint WrapIntersection(ProjectedVertex inside, ProjectedVertex outside, ref ViewBounds bounds) {
			var lon1 = outside.GetLon();
			var lat1 = outside.GetPoint().LatICU;
			var lon0 = inside.GetLon();
			var centreMerLon = centre.LonICU;
			if (lon0 < centreMerLon) {
				if (lon1 > centreMerLon) {
					lon1 -= ICU.MaxLonRange;                   // Crossing prime meridian => adjust to make calc not go crazy
				}
			} else if (lon1 < centreMerLon) {
				lon1 += ICU.MaxLonRange;
			}
			{
				var lonDelta = lon1 - lon0;
				if (lonDelta != 0) {
					lon1 = lon0 < centreMerLon ? bounds.westLon : bounds.eastLon;
					lat1 = (int)(inside.GetPoint().LatICU + ((lat1 - inside.GetPoint().LatICU) * (lon1 - lon0)) / lonDelta);
				}
			}
			if (lat1 > bounds.projectedBounds.NorthICU) {
				long lat1Delta = lat1 - inside.GetPoint().LatICU;
				if (lat1Delta != 0) {
					lat1 = bounds.projectedBounds.NorthICU;
					lon1 = lon0 + ((lon1 - lon0) * (lat1 - inside.GetPoint().LatICU)) / lat1Delta;
				}
			} else if (lat1 < bounds.projectedBounds.SouthICU) {
				long lat1Delta = lat1 - inside.GetPoint().LatICU;
				if (lat1Delta != 0) {
					lat1 = bounds.projectedBounds.SouthICU;
					lon1 = lon0 + ((lon1 - lon0) * (lat1 -
						inside.GetPoint().LatICU)) / lat1Delta;
				}
			}
			return new ProjectedPoint((int)lat1, WrapLon(lon1, centre.LonICU));
		}

		/// <summary>
		/// Returns distinct bits (1 negative, 16 positive, 32 zero) so SubdivideLine can OR results
		/// and see which signs occurred.
		/// </summary>
		static int SideFlag(double value) {
			if (value < 0) {
				return 1;
			} else if (value > 0) {
				return 16;
			}
			return 32;
		}

		/// <summary>
		/// Makes longitudes continuous around centreLon. With a positive centre, longitudes more
		/// than ICU.MaxLon west of it get MaxLonRange + 1 added; with a negative centre, those more
		/// than MaxLon east get it subtracted. A centre of exactly 0 leaves every value unchanged,
		/// and results may fall outside the int range of ICU longitudes.
		/// </summary>
		static long UnwrapLon(long lon, int centreLon) {
			if (centreLon > 0) {
				if (lon < centreLon - ICU.MaxLon) {
					return lon + ICU.MaxLonRange + 1;
				}
			} else if (centreLon < 0) {
				if (lon > centreLon + ICU.MaxLon) {
					return lon - ICU.MaxLonRange - 1;
				}
			}
			return lon;
		}

		/// <summary>
		/// Reverses UnwrapLon for values that went past ICU.MaxLon, returning an int longitude in
		/// range.
		/// </summary>
		static int WrapLon(long lon, int centreLon) {
			if (centreLon > 0) {
				if (lon > ICU.MaxLon) {
					return (int)(lon - ICU.MaxLonRange - 1);
				}
			} else if (centreLon < 0) {
				if (lon < -ICU.MaxLon) {
					return (int)(lon + ICU.MaxLonRange + 1);
				}
			}
			return (int)lon;
		}

		void PixelsPerUnit(out double lat, out double lon, ProjectionScaling projectionScaling, Angle latitude, Angle radius, int scale) {
			projection.GetScaleFactors(out lat, out lon, projectionScaling, latitude, radius, scale);
		}
		/// <summary>
		/// Keeps the centre far enough inside the limits: the guard is half of the smaller of half
		/// the latitude span and the radius, and the result never passes ±89.99999. E.g. limits 86
		/// to -86 with radius 10: guard = min(86, 10) / 2 = 5, so the centre lies in -81..81.
		/// </summary>
		static Angle LimitCentreLat(Angle lat, Angle radius, CylRect limitRect) {
			var maxLat = (double)limitRect.NorthICU / ICU.PerDegree;
			var minLat = (double)limitRect.SouthICU / ICU.PerDegree;

			var latHalfVertDist = Math.Min((maxLat - minLat) * 0.5, radius.Value(AngleUnits.Degrees)) / 2;
			var maxLatMinusGuard = Math.Min(maxLat - latHalfVertDist, 89.99999);
			var minLatPlusGuard = Math.Max(minLat + latHalfVertDist, -89.99999);

			return Angle.FromDegrees(MathX.Limit(lat.Value(AngleUnits.Degrees), minLatPlusGuard, maxLatMinusGuard));
		}
		/// <summary>
		/// A limit range covering the full longitude range leaves the centre alone. Otherwise the
		/// guard is half of the smaller of half the span and the radius, capped at 180. The centre
		/// is shifted by 360 if more than 180 degrees from the limit centre, clamped, and rewrapped
		/// to ±180. E.g. east 10, west -10, radius 4 gives a guard of 2 and a range of -8..8.
		/// </summary>
		static Angle LimitCentreLon(Angle centreLon, Angle radius, CylRect limitRect) {
			if (limitRect.LonRangeICU >= ICU.MaxLonRange) {
				return centreLon;
			}
			{ // Cylindrical  - let's not spin round more than twice our longitudinal range.
				var east = (double)limitRect.EastICU / ICU.PerDegree;
				var west = (double)limitRect.WestICU / ICU.PerDegree;

				// Adding 360 when east < west measures a limit range that crosses the
				// antimeridian.
				var halfWidth = Math.Min((east - west + (east < west ? 360 : 0)) / 2, Math.Min(radius.Value(AngleUnits.Degrees), 180.0)) / 2;
				var maxLon = east - halfWidth;
				var minLon = west + halfWidth;

				var lon = centreLon.Value(AngleUnits.Degrees);
				if (Math.Abs(lon - limitRect.Centre.LonDegs) > 180) {
					if (lon > 0) {
						lon -= 360;
					} else {
						lon += 360;
					}
				}
				lon = MathX.Limit(lon, minLon, maxLon);
				if (lon > 180) {
					lon -= 360;
				} else if (lon < -180) {
					lon += 360;
				}
				return Angle.FromDegrees(lon);
			}
		}

		double ProjectedLat(SPoint point) => projection.ProjectedLat(point);
		double ProjectedLat(SPoint_Meridional point) => projection.ProjectedLat(point);
		double ToProjectedLat(double lat) => projection.ToProjectedLat(lat);
		double ToGeodeticLat(double lat) => projection.ToGeodeticLat(lat);
		/// <summary>
		/// The pixel offset from viewCentre goes through the toGeo matrix to an ICU longitude and a
		/// projected latitude in degrees; the latitude is then converted to geodetic ICU. Both are
		/// clamped to resource limits and rounded half away from zero, so 2.5 gives 3 and -2.5
		/// gives -3.
		/// </summary>
		void PixelToIcu(out long lat, out long lon, PixelPointF pixel) {
			var x = pixel._x - viewCentre._x;
			var y = pixel._y - viewCentre._y;
			var mx = centre.LonICU + toGeoLonX * x + toGeoLonY * y;
			var my = centreProjectedLat + (toGeoLatX * x + toGeoLatY * y) / ICU.PerDegree;
			var geodLat = ToGeodeticLat(my) * ICU.PerDegree;
			var lonLimited = MathX.Limit(mx, EmbeddedResource.ReadDouble(10372), EmbeddedResource.ReadDouble(10380));
			var latLimited = MathX.Limit(geodLat, EmbeddedResource.ReadDouble(10388), EmbeddedResource.ReadDouble(10396));
			lon = lonLimited < 0 ? -(long)(-lonLimited + 0.5) : (long)(lonLimited + 0.5);
			lat = latLimited < 0 ? -(long)(-latLimited + 0.5) : (long)(latLimited + 0.5);
		}
		public CylRect Extent => extent;
		public CylRect BoundsWithMargin => boundsWithMargin.bounds;
		public CylRect BoundsWithoutMargin => boundsWithoutMargin.bounds;
		/// <summary>
		/// Inflates the given rectangle and the view rectangle by the margins and intersects them.
		/// It then converts the four corners (top-left, top-right, bottom-right, bottom-left) to
		/// geo, and takes N, W, S and E from consecutive corners.
		/// </summary>
		public CylRect ExtentFor(PixelRect crIn, PixelRect crMargins) {
			var vrIn = PixelRect.Inflate(crIn, crMargins);
			var vrExt = PixelRect.Inflate(viewRect, crMargins);
			var vr = PixelRect.Intersect(vrIn, vrExt);

			var corners = new[] {
				new PixelPointF(vr._left, vr._top),
				new PixelPointF(vr._right, vr._top),
				new PixelPointF(vr._right, vr._bottom),
				new PixelPointF(vr._left, vr._bottom)
			};
			var latIcu = new long[4];
			var lonIcu = new long[4];
			for (var i = 0; i < 4; i += 1) {
				PixelToIcu(out latIcu[i], out lonIcu[i], corners[i]);
			}
			// The starting corner steps back one for each full 90 degrees of up: 0 gives 0, 90
			// gives 3, 180 gives 2, 270 gives 1, and 45 rounds down to 0.
			var x = 4 - (int)(directionOfUp.Value(AngleUnits.Degrees) / 90.0);
			if (x == 4) {
				x = 0;
			}

			var N = latIcu[x];
			x += 1;
			x = x == 4 ? 0 : x;
			var W = lonIcu[x];

			x += 1;
			x = x == 4 ? 0 : x;
			var S = latIcu[x];
			x += 1;
			x = x == 4 ? 0 : x;
			var E = lonIcu[x];

			// W and E are clamped to within ICU.MaxLonInt64 - 1000 of the centre longitude before
			// being wrapped into range.
			var icu90 = centre.LonICU + ICU.MaxLonInt64 - 1000;
			var icuM90 = centre.LonICU - ICU.MaxLonInt64 + 1000;
			if (W > icu90) {
				W = icu90;
			}
			if (E < icuM90) {
				E = icuM90;
			}

			N = MathX.Limit(N, -ICU.MaxLatInt64, ICU.MaxLatInt64);
			S = MathX.Limit(S, -ICU.MaxLatInt64, ICU.MaxLatInt64);
			while (W > ICU.MaxLonInt64) {
				W -= ICU.MaxLonRange;
			}

			while (W < -ICU.MaxLonInt64) {
				W += ICU.MaxLonRange;
			}
			while (E > ICU.MaxLonInt64) {
				E -= ICU.MaxLonRange;
			}

			while (E < -ICU.MaxLonInt64) {
				E += ICU.MaxLonRange;
			}
			return CylRect.FromICU((int)N, (int)S, (int)W, (int)E);
		}

		/// <summary>
		/// Order matters. The view rectangle comes first, then the scale factors at the current
		/// latitude to size the radii, then the limited centre and the scale factors there. Next
		/// come the geo matrix, then the extent, since ExtentFor uses the geo matrix through
		/// PixelToIcu, then the pixel matrix. The ViewBounds come last, since they call ExtentFor
		/// and TryToPixel.
		/// </summary>
		void Recalculate() {
			// The rectangle is centred on viewCentre: width 800 with centre 400 gives left 0 and
			// right 800.
			viewRect._left = viewCentre._x - (viewSize._width + 1) / 2;
			viewRect._top = viewCentre._y - (viewSize._height + 1) / 2;
			viewRect._right = viewRect._left + viewSize._width;
			viewRect._bottom = viewRect._top + viewSize._height;

			var cosBrg = directionOfUp.Cos();
			var sinBrg = directionOfUp.Sin();
			var screenBoundsRadius = Math.Min(viewSize._width, viewSize._height) / 2.0;

			// Ground distance of one pixel at the current scale, converted to units through a
			// resource divisor.
			var margin = distOnePixel * displayScale;
			var cylToIcuNorthUnits = margin.ToMetres() / EmbeddedResource.ReadDouble(10588);
			var cylToIcuEastUnits = cylToIcuNorthUnits;

			double latAtCylO = centre.GeodeticLatDegs;
			// This first call uses the unlimited latitude and a zero radius, only to size the
			// radii used for limiting the centre.
			PixelsPerUnit(out double nPixelOneUnitNorth, out double nPixelOneUnitWest, scaling, Angle.FromDegrees(latAtCylO), Angle.Zero, displayScale);

			var cylRadiusEastMargin = cylToIcuEastUnits / nPixelOneUnitWest;
			var cylRadiusNorthMargin = cylToIcuNorthUnits / nPixelOneUnitNorth;

			var radiusEast = Angle.FromDegrees(cylRadiusEastMargin * screenBoundsRadius);
			var radiusNorth = Angle.FromDegrees(cylRadiusNorthMargin * screenBoundsRadius);

			var limitedLat = LimitCentreLat(Angle.FromDegrees(latAtCylO), radiusNorth, limits);
			var limitedLon = LimitCentreLon(Angle.FromDegrees(centre.LonDegs), radiusEast, limits);

			// Recomputed at the limited latitude, with radiusNorth, to give the factors the
			// matrices use.
			PixelsPerUnit(out pixelsPerUnitNorth, out pixelsPerUnitWest, scaling, limitedLat, radiusNorth, displayScale);

			centre = new SPoint(limitedLat.Value(AngleUnits.Degrees), limitedLon.Value(AngleUnits.Degrees), AngleUnits.Degrees);
			centreProjectedLat = ToProjectedLat(limitedLat.Value(AngleUnits.Degrees));

			cornerStep = new PixelSizeF((float)cosBrg * EmbeddedResource.ReadFloat(10612), -(float)sinBrg * EmbeddedResource.ReadFloat(10616));

			// scaleNorth feeds the longitude coefficients and scaleEast the latitude ones.
			var scaleNorth = cylToIcuEastUnits / pixelsPerUnitWest;
			var scaleEast = cylToIcuNorthUnits / pixelsPerUnitNorth;

			// Rotates the pixel offset by the direction of up. At 0 degrees, longitude grows with
			// x and latitude falls as y grows down the screen.
			toGeoLonX = scaleNorth * cosBrg * ICU.PerDegree;
			toGeoLonY = -scaleNorth * sinBrg * ICU.PerDegree;
			toGeoLatX = -scaleEast * sinBrg * ICU.PerDegree;
			toGeoLatY = -scaleEast * cosBrg * ICU.PerDegree;

			extent = ExtentFor(viewRect, new PixelRect(0, 0, 0, 0));

			// The pixel matrix uses the same bearing with the transposed sign pattern and
			// reciprocal scales, 1000 over each scale, divided by ICU.PerDegree.
			var nIcuOne = 1000 / scaleEast;
			var ncOne = 1000 / scaleNorth;
			toPixelXX = cosBrg * ncOne / ICU.PerDegree;
			toPixelXY = -sinBrg * nIcuOne / ICU.PerDegree;
			toPixelYX = -sinBrg * ncOne / ICU.PerDegree;
			toPixelYY = -cosBrg * nIcuOne / ICU.PerDegree;


			// The ViewBounds call TryToPixel, so they must come after both matrices and the
			// extent.
			lineBounds = new ViewBounds(this, viewRect, lineMargin, centre.LonICU);
			boundsWithoutMargin = new ViewBounds(this, viewRect, 0, centre.LonICU);
			boundsWithMargin = lineBounds;
			isValid = CheckValid();
		}

		/// <summary>
		/// Fits the view exactly to scr with north up, building unrotated matrices directly from
		/// degrees per pixel instead of calling Recalculate, and derives displayScale from the
		/// vertical span. An empty rectangle returns false and changes nothing; otherwise the
		/// result is true.
		/// </summary>
		public bool SetRectangleExact(CylRect scr) {
			if (scr.IsEmpty) {
				return false;
			}
			double maxLat = ToProjectedLat(scr.NorthGeodeticDegrees);
			double minLat = ToProjectedLat(scr.SouthGeodeticDegrees);
			var lat = (maxLat + minLat) / 2.0;

			var geodeticLat = ToGeodeticLat(lat);
			centre = new SPoint(GeoPoint.FromGeodetic(geodeticLat, scr.Centre.LonDegs, AngleUnits.Degrees));

			centreProjectedLat = ToProjectedLat(centre.GeodeticLatDegs);
			extent = scr;
			directionOfUp = Bearing.Zero;
			viewRect._left = viewCentre._x - (viewSize._width + 1) / 2;
			viewRect._top = viewCentre._y - (viewSize._height + 1) / 2;
			viewRect._right = viewRect._left + viewSize._width;
			viewRect._bottom = viewRect._top + viewSize._height;

			// Projected degrees per pixel vertically and longitude degrees per pixel horizontally,
			// e.g. 10 projected degrees over 500 pixels gives 0.02.
			double lvert = (ToProjectedLat(extent.NorthGeodeticDegrees) - ToProjectedLat(extent.SouthGeodeticDegrees)) /
			   viewSize._height;
			double lhoriz = (double)extent.LonRangeICU / ICU.PerDegree / viewSize._width;

			var dvert = new Distance(EmbeddedResource.ReadDouble(10708) * lvert, Distance.Units.Metres);

			PixelsPerUnit(out double imp, out _, scaling, centre.ToGeoPoint().LatGeodetic, Angle.Zero, 1);

			// Convert.ToInt32 rounds to the nearest integer, with halves going to the even value.
			displayScale = Convert.ToInt32(dvert / distOnePixel * imp);

			pixelsPerUnitNorth = 1;
			pixelsPerUnitWest = 1;
			cornerStep = new PixelSizeF(1, 1);
			toGeoLonX = lhoriz * ICU.PerDegree;
			toGeoLonY = 0;
			toGeoLatX = 0;
			toGeoLatY = -lvert * ICU.PerDegree;

			var scaleN = 100 / lvert;
			var scaleE = 100 / lhoriz;
			toPixelXX = scaleE / ICU.PerDegree;
			toPixelXY = 0;
			toPixelYX = 0;
			toPixelYY = -scaleN / ICU.PerDegree;

			lineBounds = new ViewBounds(this, viewRect, lineMargin, centre.LonICU);
			// This view uses a 2-pixel margin for the unmargined bounds, where Recalculate uses 0.
			boundsWithoutMargin = new ViewBounds(this, viewRect, 2, centre.LonICU);
			boundsWithMargin = lineBounds;
			isValid = CheckValid();

			return true;
		}
		bool CheckValid() => true;
		public PixelRect Rect => viewRect;
		public int DisplayScale => displayScale;
		/// <summary>
		/// Nothing happens if the scale is unchanged. If either coordinate of the fixed pixel is
		/// zero, only the scale changes and the centre stays. Otherwise the geo point under that
		/// pixel is recorded first and moved back under it after the change.
		/// </summary>
		public void SetDisplayScale(int displayScale, PixelPoint displayScaleInvarient) {
			if (this.displayScale != displayScale) {
				if (displayScaleInvarient._x == 0 || displayScaleInvarient._y == 0) {
					this.displayScale = displayScale;
					Recalculate();
				} else {
					var crPreserved = new PixelPointF(displayScaleInvarient);
					TryToGeo(out SPoint crGrfInvarient, in crPreserved);
					this.displayScale = displayScale;
					MoveGeoToPixel(crGrfInvarient, displayScaleInvarient);
				}
			}
		}
		/// <summary>
		/// Moves the centre to the geo point now at viewCentre plus size, whatever TryToGeo
		/// returns. The result is true when the offset is non-zero.
		/// </summary>
		public bool Scroll(PixelSize size, bool bPreserveDirectionOfUp) {
			if (size._width != 0 || size._height != 0) {
				var pixel = new PixelPointF(viewCentre._x + size._width, viewCentre._y + size._height);
				var _ = TryToGeo(out SPoint crGrf, in pixel);
				centre = crGrf;
				Recalculate();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Moves the view so geo lands on pixelInvariant. The loop runs at most 7 times (i = 0,
		/// 153, ... 918). It stops when the error is zero, when the squared error grows past five
		/// times the last one, or when the correction rounds to nothing. Errors over one pixel
		/// recentre on geo; smaller ones scroll by the error scaled down. A final step corrects the
		/// centre from the remaining geo difference.
		/// </summary>
		void MoveGeoToPixel(SPoint geo, PixelPoint pixelInvariant) {
			Recalculate();
			var deltaSq = 1.0;
			for (int i = 0; i < 1000; i += 153) {    // uhhh.  Slightly bizarre but seems to work
				TryToPixel(out PixelPointF pixel, in geo);
				var pixelError = new PixelSize(pixelInvariant, new PixelPoint(pixel));
				if (pixelError._width == 0 && pixelError._height == 0) {
					break;
				}
				var deltaSqPrv = Math.Pow(pixelError._width, 2) + Math.Pow(pixelError._height, 2);
				if (deltaSqPrv > 5.0 * deltaSq) {
					break;
				}
				deltaSq = deltaSqPrv;
				if (deltaSqPrv > 1.0) {
					centre = geo;
					Recalculate();
				} else {
					var virtualPixel = new PixelPointF(pixelInvariant);
					TryToGeo(out SPoint newPos, in virtualPixel);
					var lonScaleFactorErrorThis = Math.Abs(Math.Abs(EmbeddedResource.ReadDouble(10868) / Math.Cos(newPos.ToGeoPoint().LatGeodetic.Radians)) - Math.Abs(EmbeddedResource.ReadDouble(10876) / Math.Cos(geo.ToGeoPoint().LatGeodetic.Radians)));
					var factor = 1;
					// The divisor grows with the latitude term's error (1, 10, 100 or 1000), so
					// the scroll steps shrink where that term is large.
					if (lonScaleFactorErrorThis > 10_000) {
						factor = 1000;
					} else if (lonScaleFactorErrorThis > 1_000) {
						factor = 100;
					} else if (lonScaleFactorErrorThis > 100) {
						factor = 10;
					}
					// Rounds toward the error's sign: 250 with factor 100 gives (250 + 99) / 100 =
					// 3, while -250 gives -151 / 100 = -1 because integer division truncates.
					var shift = new PixelSize(
						(pixelError._width + factor - 1) / factor,
						(pixelError._height + factor - 1) / factor);
					var virtualPixelCorrection = new PixelSize(-shift._width, -shift._height);
					if (virtualPixelCorrection._height == 0 && virtualPixelCorrection._width == 0) {
						break;
					}
					var _ = Scroll(virtualPixelCorrection, false);
				}
			}
			{
				var virtualPixel = new PixelPointF(pixelInvariant);
				TryToGeo(out SPoint newPos, in virtualPixel);

				var latIcu = newPos.GeodeticLatICU - geo.GeodeticLatICU;
				// The longitude difference is scaled by cos(target latitude) / cos(centre
				// latitude) before it is applied to the centre.
				var lonIcu = (long)(((double)newPos.LonICU - (double)geo.LonICU) * Math.Cos(geo.ToGeoPoint().LatGeodetic.Radians) / Math.Cos(centre.ToGeoPoint().LatGeodetic.Radians));

				var latN = centre.GeodeticLatICU - latIcu;
				latN = MathX.Limit(latN, -ICU.MaxLat, ICU.MaxLat);
				var lonN = centre.LonICU - lonIcu;
				if (lonN > ICU.MaxLon) {
					lonN -= ICU.MaxLonRange;
				} else if (lonN < -ICU.MaxLon) {
					lonN += ICU.MaxLonRange;
				}

				centre = new SPoint((int)latN, (int)lonN);
				Recalculate();
			}
		}

		public GeoPoint Centre => centre.ToGeoPoint();
		/// <summary>
		/// Invalid points are ignored. The view moves only when Distinct reports the old and new
		/// points apart at three times one pixel's ground distance. If either coordinate of the
		/// fixed pixel is zero, the new point becomes the centre; otherwise MoveGeoToPixel puts it
		/// under that pixel.
		/// </summary>
		public void SetCentre(GeoPoint centre, PixelPoint centreInvarient) {
			if (centre.IsValid == false) {
				return;
			}
			var newSPoint = new SPoint(centre);
			var geodeticDist = distOnePixel * displayScale;
			if (centreInvarient._x == 0 || centreInvarient._y == 0) {
				if (this.centre.Distinct(newSPoint, geodeticDist * 3)) {
					this.centre = newSPoint;
					Recalculate();
				}
			} else {
				var pixel = new PixelPointF(centreInvarient._x, centreInvarient._y);
				var _ = TryToGeo(out SPoint preservedNow, in pixel);
				if (preservedNow.Distinct(newSPoint, geodeticDist * 3)) {
					MoveGeoToPixel(newSPoint, centreInvarient);
				}
			}
		}
		public Bearing DirectionOfUp => directionOfUp;  // bearing of y axis (of view) in geoid coords.
		/// <summary>
		/// Same pattern as SetDisplayScale: a zero coordinate in the fixed pixel rotates about the
		/// centre, and any other pixel keeps its geo point in place.
		/// </summary>
		public void SetDirectionOfUp(Bearing brg, PixelPoint centreInvarient) {
			if (directionOfUp != brg) {
				if (centreInvarient._x == 0 || centreInvarient._y == 0) {
					directionOfUp = brg;
					Recalculate();
				} else {
					var pixel = new PixelPointF(centreInvarient._x, centreInvarient._y);
					TryToGeo(out SPoint preserved, in pixel);
					directionOfUp = brg;
					MoveGeoToPixel(preserved, centreInvarient);
				}
			}
		}

		public bool TryToPixel(out PixelPointF pixel, in SPoint_Meridional point) {
			var sp = point.ToSPoint();
			return TryToPixel(out pixel, in sp);
		}

		/// <summary>
		/// The result comes from the SPoint conversion; the meridional point is rebuilt from its
		/// GeoPoint.
		/// </summary>
		public bool TryToGeoMeridional(out SPoint_Meridional point, in PixelPointF pixel) {
			var r = TryToGeo(out SPoint sp, in pixel);
			point = new SPoint_Meridional(sp.ToGeoPoint());
			return r;
		}

		public PixelPointF ToPixel(in SPoint_Meridional point) {
			var sp = point.ToSPoint();
			return ToPixel(in sp);
		}

		public PolyAreaF AreaFromMeridional(List<SPoint_Meridional> points) {
			return AreaFromFlattenedPoints(points.Select(point => point.ToSPoint()).ToList());
		}

		public bool TryToPixel(out PixelPointF pixel, in GeoPoint point) {
			var pointSp = new SPoint(point);
			return TryToPixel(out pixel, in pointSp);
		}

		/// <summary>
		/// These route to the generic clippers with the cached delegates, so they return true when
		/// the result is empty.
		/// </summary>
		bool IGeoPixer<SPoint>.Line(out PolyLineF polyLine, IVectorChartLine<SPoint> vectorLine)
			=> ClipLine(out polyLine, vectorLine, projectSPoint);
		bool IGeoPixer<SPoint>.Area(out PolyAreaF area, IVectorChartArea<SPoint> vectorArea)
			=> ClipArea(out area, vectorArea, projectSPoint);

		bool IGeoPixer<SPoint_Meridional>.Line(out PolyLineF polyLine, IVectorChartLine<SPoint_Meridional> vectorLine)
			=> ClipLine(out polyLine, vectorLine, projectMeridional);
		bool IGeoPixer<SPoint_Meridional>.Area(out PolyAreaF area, IVectorChartArea<SPoint_Meridional> vectorArea)
			=> ClipArea(out area, vectorArea, projectMeridional);

		bool IGeoPixer<SPoint>.Point(out PixelPointF pixel, in SPoint point) => TryToPixel(out pixel, in point);
		bool IGeoPixer<SPoint>.Point(out SPoint point, in PixelPointF pixel) => TryToGeo(out point, in pixel);
		PixelPointF IGeoPixer<SPoint>.Point(in SPoint point) => ToPixel(in point);
		bool IGeoPixer<SPoint_Meridional>.Point(out PixelPointF pixel, in SPoint_Meridional point) => TryToPixel(out pixel, in point);
		bool IGeoPixer<SPoint_Meridional>.Point(out SPoint_Meridional point, in PixelPointF pixel) => TryToGeoMeridional(out point, in pixel);
		PixelPointF IGeoPixer<SPoint_Meridional>.Point(in SPoint_Meridional point) => ToPixel(in point);
		bool IGeoPixer.Point(out PixelPointF pixel, in GeoPoint point) => TryToPixel(out pixel, in point);
		bool IGeoPixer.Point(out PixelPointF pixel, in SPoint point) => TryToPixel(out pixel, in point);
		bool IGeoPixer.Point(out SPoint point, in PixelPointF pixel) => TryToGeo(out point, in pixel);
		PixelPointF IGeoPixer.Point(in SPoint point) => ToPixel(in point);

		/// <summary>
		/// Carries a projected point in wrapped form, its longitude unwrapped around the centre
		/// meridian, and its outcode against one ViewBounds. The second constructor takes an
		/// already unwrapped longitude and stores the wrapped form in point.
		/// </summary>
		struct ProjectedVertex {
#pragma warning disable IDE0044 // Add readonly modifier
			ProjectedPoint point;
			long lon;
			int outCode; // Bitwise (top = 1, bot = 2, left = 4, right = 8);
#pragma warning restore IDE0044 // Add readonly modifier

			public ProjectedVertex(ProjectedPoint projected, int centreLon, ref ViewBounds bounds) {
				point = projected;
				lon = UnwrapLon(projected.LonICU, centreLon);
				outCode = ComputeOutCode(projected.LatICU, lon, ref bounds);
			}
			public ProjectedVertex(int lat, long lonIcu, int centreLon, ref ViewBounds bounds) {
				point = new ProjectedPoint(lat, WrapLon(lonIcu, centreLon));
				lon = lonIcu;
				outCode = ComputeOutCode(lat, lon, ref bounds);
			}
			internal ProjectedVertex(ProjectedVertex other) {
				point = other.point;
				lon = other.lon;
				outCode = other.outCode;
			}
			public ProjectedPoint GetPoint() => point;
			public long GetLon() => lon;
			public int GetOutCode() => outCode;
		}

		/// <summary>
		/// Clipping data for one margin. It holds the geographic bounds from ExtentFor, east, west
		/// and centre longitudes unwrapped so they compare with vertex longitudes, the projected
		/// bounds for latitude tests, and a pixel clip rectangle.
		/// </summary>
		struct ViewBounds {
			internal PixelRect clipRect;
			internal readonly CylRect bounds;
			internal ProjectedRect projectedBounds;
			internal long eastLon, westLon;
			internal int centreLatIcu;
			internal long centreLon;

			internal ViewBounds(ChartProjector owner, PixelRect rect, int margin, int centreMeridianLon) {
				bounds = owner.ExtentFor(rect,
					new PixelRect(margin + EmbeddedResource.ReadInt(12432), margin + EmbeddedResource.ReadInt(12436), margin + EmbeddedResource.ReadInt(12440), margin + EmbeddedResource.ReadInt(12444)));
				eastLon = UnwrapLon(bounds.EastICU, centreMeridianLon);
				westLon = UnwrapLon(bounds.WestICU, centreMeridianLon);
				centreLatIcu = owner.projection.Project(bounds.Centre).LatICU;
				{
					var centrePoint = bounds.Centre;
					centreLon = UnwrapLon(centrePoint.LonICU, centreMeridianLon);
					projectedBounds = owner.projection.Project(bounds);
					var vr = default(PixelRect);
					PixelPointF nw, ne, se, sw;
					{
						var p = bounds.NorthWest;
						// Only the pixel is used; TryToPixel fills it whether or not the corner is
						// visible.
						owner.TryToPixel(out nw, in p);
					}
					{
						var p = bounds.NorthEast;
						owner.TryToPixel(out ne, in p);
					}
					{
						var p = bounds.SouthEast;
						owner.TryToPixel(out se, in p);
					}
					{
						var p = bounds.SouthWest;
						owner.TryToPixel(out sw, in p);
					}
					{
						var xfl = new float[] { nw._x, ne._x, se._x, sw._x };
						var yfl = new float[] { nw._y, ne._y, se._y, sw._y };
						// The clip rectangle is the view rectangle grown by the margin, then
						// shrunk to the pixel box of the bounds' corners, with the box edges
						// rounded inward. E.g. left 0, margin 5 and a smallest corner x of 2.3:
						// the box edge is 3, and max(-5, 3) gives 3.
						var minX = Math.Ceiling(MathX.MinMany(xfl));
						var maxX = Math.Floor(MathX.MaxMany(xfl));
						var minY = Math.Ceiling(MathX.MinMany(yfl));
						var maxY = Math.Floor(MathX.MaxMany(yfl));
						vr._left = (int)Math.Max(rect._left - margin, minX);
						vr._right = (int)Math.Min(rect._right + margin, maxX);
						vr._top = (int)Math.Max(rect._top - margin, minY);
						vr._bottom = (int)Math.Min(rect._bottom + margin, maxY);
					}
					clipRect = vr;
				}
			}
		}
	}
}
