/*
 * Provides 2D vector arithmetic and polygon and polyline geometry for any point type. A subclass
 * supplies only XY, which reads a point's coordinates, and ConstructPoint, which builds a point
 * from them. Each operation converts points to (x, y) tuples, computes in doubles and builds
 * results back through ConstructPoint. Static tuple helpers do the arithmetic, and the instance
 * wrappers add the conversions. Polygon methods walk each vertex sequence once with one enumerator
 * and join the last vertex back to the first; Midpoint enumerates its input twice, so that input
 * must give the same points each time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Zalvedor.Core.Geo {
	public abstract class Plane<TPoint> {
		/// <summary>
		/// Subclasses map a point to its coordinates; [In] ref passes the point by read-only
		/// reference instead of copying it.
		/// </summary>
		protected abstract (double x, double y) XY([In] ref TPoint pt);
		protected abstract TPoint ConstructPoint(double x, double y);

		protected Plane() { }

		protected TPoint ConstructPoint([In] ref (double x, double y) pt) => this.ConstructPoint(pt.x, pt.y);

		/// <summary>
		/// Converts both points, adds the tuples and rebuilds a point; overriding it skips the
		/// tuple round trip for point types with native arithmetic.
		/// </summary>
		protected virtual TPoint Add([In] ref TPoint a, [In] ref TPoint b) {
			var axy = this.XY(ref a);
			var bxy = this.XY(ref b);
			(double x, double y) result = Add(ref axy, ref bxy);
			return this.ConstructPoint(ref result);
		}

		protected static (double x, double y) Add([In] ref (double x, double y) axy, [In] ref (double x, double y) bxy) {
			return (axy.x + bxy.x, axy.y + bxy.y);
		}

		protected virtual TPoint Subtract([In] ref TPoint a, [In] ref TPoint b) {
			var axy = this.XY(ref a);
			var bxy = this.XY(ref b);
			(double x, double y) result = Subtract(ref axy, ref bxy);
			return this.ConstructPoint(ref result);
		}

		protected static (double x, double y) Subtract([In] ref (double x, double y) axy, [In] ref (double x, double y) bxy) {
			return (axy.x - bxy.x, axy.y - bxy.y);
		}

		protected virtual TPoint Scale([In] ref TPoint a, double s) {
			var axy = this.XY(ref a);
			(double x, double y) result = Scale(ref axy, s);
			return this.ConstructPoint(ref result);
		}

		protected static (double x, double y) Scale([In] ref (double x, double y) axy, double s) {
			return (axy.x * s, axy.y * s);
		}

		/// <summary>
		/// Square root of LengthSquared, so it is never negative.
		/// </summary>
		public double Length([In] ref TPoint pt) => Math.Sqrt(this.LengthSquared(ref pt));

		public double LengthSquared([In] ref TPoint pt) {
			var xy = this.XY(ref pt);
			return LengthSquared(ref xy);
		}

		public double Distance([In] ref TPoint ptA, [In] ref TPoint ptB) {
			// The arguments are swapped compared with the parameters, but the squared length of a
			// difference is the same in either order.
			return Math.Sqrt(this.DistanceSquared(ref ptB, ref ptA));
		}

		public double DistanceSquared([In] ref TPoint ptA, [In] ref TPoint ptB) {
			TPoint AMinusB = this.Subtract(ref ptB, ref ptA);
			return this.LengthSquared(ref AMinusB);
		}

		protected static double LengthSquared([In] ref (double x, double y) pt) {
			return pt.x * pt.x + pt.y * pt.y;
		}

		protected static double Length([In] ref (double x, double y) pt) {
			return Math.Sqrt(Plane<TPoint>.LengthSquared(ref pt));
		}

		#region PolyTools
		/// <summary>
		/// Copies each element into a local because a foreach iteration variable cannot be passed
		/// by ref.
		/// </summary>
		protected IEnumerable<(double x, double y)> PointIterator(IEnumerable<TPoint> pts) {
			foreach (var pt in pts) {
				var point = pt;
				yield return this.XY(ref point);
			}
		}
		
		/// <summary>
		/// Yields consecutive pairs with no closing segment back to the first point, so fewer than
		/// two points yield nothing and n points yield n - 1 segments.
		/// </summary>
		protected IEnumerable<((double x, double y) s1, (double x, double y) s2)> SegmentIterator(IEnumerable<TPoint> pts) {
			using var enumerator = pts.GetEnumerator();
			if (!enumerator.MoveNext()) {
				yield break;
			}
			TPoint current = enumerator.Current;
			(double x, double y) s2 = this.XY(ref current);
			while (enumerator.MoveNext()) {
				(double x, double y) s1 = s2;
				current = enumerator.Current;
				s2 = this.XY(ref current);
				yield return (s1, s2);
			}
		}

		double isLeft([In] ref TPoint lineStart, [In] ref TPoint lineEnd, [In] ref TPoint pt) {
			var (x1, y1) = this.XY(ref lineStart);
			var (x2, y2) = this.XY(ref lineEnd);
			var (x, y) = this.XY(ref pt);
			// Cross product of (lineEnd - lineStart) and (pt - lineStart): positive when pt lies
			// to the left of the directed line with y pointing up.
			var result = (x2 - x1) * (y - y1) - (x - x1) * (y2 - y1);
			// A result that is neither above the first read value nor below the second is returned
			// as 0, so near-collinear points count as on the line.
			if (result > Annotations.PackedData.ReadDouble(220) || result < Annotations.PackedData.ReadDouble(228)) {
				return result;
			}
			return 0;
		}

		/// <summary>
		/// Computes the winding number: an upward edge crossing the point's y with the point on its
		/// left adds one, and a downward crossing with the point on its right subtracts one.
		/// </summary>
		int windingNumber([In] ref TPoint pt, IEnumerable<TPoint> polygonVertexes) {
			using (var enumerator = polygonVertexes.GetEnumerator()) {
				if (!enumerator.MoveNext()) {
					return 0;
				}
				var y = this.XY(ref pt).y;
				int result = 0;
				TPoint pt0 = enumerator.Current;
				TPoint pt1 = pt0;
				var pt1Pair = this.XY(ref pt1);
				(double x, double y) pt2Pair = pt1Pair;
				// pt2 and pt2Pair keep the first vertex for the closing edge and never change.
				TPoint pt2 = pt0;
				while (true) {
					bool shouldContinue = enumerator.MoveNext();
					if (shouldContinue) {
						pt0 = pt1;
						pt1 = enumerator.Current;
					}
					else {
						// When the input is exhausted and the last vertex already equals the
						// first, the ring is closed and no extra edge is tested; a single vertex
						// also stops here with 0.
						if (pt1Pair.x == pt2Pair.x && pt1Pair.y == pt2Pair.y) {
							break;
						}
						pt0 = pt1;
						pt1 = pt2;
					}

					// p1y is the previous vertex's y, read before pt1Pair moves to the new edge
					// end.
					var p1y = pt1Pair.y;
					pt1Pair = this.XY(ref pt1);
					var p2y = pt1Pair.y;
					// The half-open test (start at or below y, end above, or the reverse) counts a
					// vertex lying exactly at y only once across its two edges.
					if (p1y <= y) {
						if (p2y > y) {
							if (this.isLeft(ref pt0, ref pt1, ref pt) > 0) {
								result++;
							}
						}
					}
					else {
						if (p2y <= y) {
							if (this.isLeft(ref pt0, ref pt1, ref pt) < 0) {
								result--;
							}
						}
					}
					if (!shouldContinue) {
						break;
					}
				}
				return result;
			}
		}

		public bool PointInPolygon([In] ref TPoint point, IEnumerable<TPoint> vertices) {
			return this.windingNumber(ref point, vertices) != 0;
		}

		/// <summary>
		/// Equals x2*y1 - x1*y2 plus terms that cancel around a closed ring.
		/// </summary>
		double trapezoidalSummand(ref TPoint pt1, ref TPoint pt2) {
			var (aX, aY) = XY(ref pt1);
			var aHat = XY(ref pt2);
			return (aHat.x - aX) * (aHat.y + aY);
		}

		/// <summary>
		/// Returns twice the signed area with counterclockwise rings negative: the unit square
		/// (0,0),(1,0),(1,1),(0,1) sums to -2. A repeated closing vertex adds 0, so open and closed
		/// rings give the same result.
		/// </summary>
		public double SignedArea(IEnumerable<TPoint> pts) {
			double resultBuffer = 0;
			using var enumerator = pts.GetEnumerator();
			if (!enumerator.MoveNext()) {
				return resultBuffer;
			}
			var firstOriginal = enumerator.Current;
			var lastOriginal = firstOriginal;
			while (enumerator.MoveNext()) {
				TPoint next = enumerator.Current;
				resultBuffer += this.trapezoidalSummand(ref lastOriginal, ref next);
				lastOriginal = next;
			}
			resultBuffer += this.trapezoidalSummand(ref lastOriginal, ref firstOriginal);
			return resultBuffer;
		}

		/// <summary>
		/// Splits the polygon into a fan of triangles from the first vertex, all in coordinates
		/// relative to it. Each triangle adds its doubled area (the cross product) and weights its
		/// previous and current vertex by that area. Triangle (0,0),(3,0),(0,3) gives area 9 and
		/// sums 27, 27, so the centroid is 27 / (3 * 9) = (1, 1).
		/// </summary>
		public TPoint Centroid<TEnumerable>(TEnumerable points) where TEnumerable : IEnumerable<TPoint> {
			double area = 0D;
			double accumulatedX = 0D;
			double accumulatedY = 0D;
			bool firstPoint = true;
			double lastX = default;
			double lastY = default;
			double firstX = default;
			double firstY = default;
			double x = default;
			double y = default;
			using (var enumerator = points.GetEnumerator()) {
				while (enumerator.MoveNext()) {
					var current = enumerator.Current;
					(x, y) = this.XY(ref current);
					if (firstPoint) {
						firstX = x;
						firstY = y;
						firstPoint = false;
					}
					// The first point gets offset (0, 0) and a zero cross product, so it adds
					// nothing; for the same reason the closing edge back to it needs no term.
					var dx = x - firstX;
					var dy = y - firstY;
					var quadrilateralArea = lastX * dy - dx * lastY;
					area += quadrilateralArea;
					accumulatedX += (lastX + dx) * quadrilateralArea;
					accumulatedY += (lastY + dy) * quadrilateralArea;
					lastX = dx;
					lastY = dy;
				}
			}
			// When the area's magnitude is below the read value, returns the midpoint of the first
			// and last points rather than dividing by a near-zero area.
			if (Math.Abs(area) < Annotations.PackedData.ReadDouble(368)) {
				return this.ConstructPoint((firstX + x) / 2, (firstY + y) / 2);
			}
			double threeTimesArea = 3 * area;
			var accumCentroidX = accumulatedX / threeTimesArea + firstX;
			var accumCentroidY = accumulatedY / threeTimesArea + firstY;
			return this.ConstructPoint(accumCentroidX, accumCentroidY);
		}

		/// <summary>
		/// Sums the segment lengths between consecutive points; empty or single-point input gives
		/// 0.
		/// </summary>
		public double PolylineLength<TEnumerable>(TEnumerable points) where TEnumerable : IEnumerable<TPoint> {
			double resultBuffer = default;
			using var enumerator = points.GetEnumerator();
			if (!enumerator.MoveNext()) {
				return resultBuffer;
			}
			resultBuffer = 0;
			TPoint next = enumerator.Current;
			var lastWP = this.XY(ref next);
			while (enumerator.MoveNext()) {
				next = enumerator.Current;
				var tempWP = this.XY(ref next);
				var difference = Plane<TPoint>.Subtract(ref tempWP, ref lastWP);
				resultBuffer += Plane<TPoint>.Length(ref difference);
				lastWP = tempWP;
			}
			return resultBuffer;
		}

		/// <summary>
		/// Walks the segments, taking each one's length from the remaining distance. For
		/// (0,0),(4,0),(4,3) at distance 6, the first segment leaves 2, so ratio 2/3 on the second
		/// gives (4, 2).
		/// </summary>
		public TPoint Interpolate<TEnumerable>(TEnumerable points, double distance) where TEnumerable : IEnumerable<TPoint> {
			var enumerator = points.GetEnumerator();
			if (!enumerator.MoveNext()) {
				return default;
			}
			TPoint next = enumerator.Current;
			var lastWP = this.XY(ref next);
			while (enumerator.MoveNext()) {
				next = enumerator.Current;
				var currentWP = this.XY(ref next);
				var di = Plane<TPoint>.Subtract(ref currentWP, ref lastWP);
				var magnitude = Plane<TPoint>.Length(ref di);
				if (magnitude >= distance) {
					var ratio = distance / magnitude;
					return this.ConstructPoint(lastWP.x + ratio * di.x, lastWP.y + ratio * di.y);
				}
				distance -= magnitude;
				lastWP = currentWP;
			}
			// A distance beyond the total length returns the last point; empty input returns
			// default(TPoint).
			return this.ConstructPoint(ref lastWP);
		}

		public TPoint Midpoint<TEnumerable>(TEnumerable points) where TEnumerable : IEnumerable<TPoint> {
			// Only IReadOnlyList inputs get the one- and two-point shortcuts; other inputs go
			// through the length and interpolation path.
			if (points is IReadOnlyList<TPoint> list) {
				if (list.Count == 1) {
					return list[0];
				}
				else if (list.Count == 2) {
					return this.Centroid(points);
				}
			}
			var n = this.PolylineLength(points);
			return this.Interpolate(points, n / 2);
		}

		#endregion //PolyTools

		/// <summary>
		/// Treats both segments as infinite lines Ax + By = C and solves them by Cramer's rule, so
		/// the point may lie outside either segment. For (0,0)-(2,2) and (0,2)-(2,0), det = -8,
		/// which gives (1, 1).
		/// </summary>
		public bool Intersect(ValueTuple<TPoint, TPoint> segment1, ValueTuple<TPoint, TPoint> segment2, out TPoint intersection) {
			var xy1 = XY(ref segment1.Item1);
			var xy2 = XY(ref segment1.Item2);
			var xy3 = XY(ref segment2.Item1);
			var xy4 = XY(ref segment2.Item2);
			var A1 = xy2.y - xy1.y;
			var B1 = xy1.x - xy2.x;
			var C1 = A1 * xy1.x + B1 * xy1.y;
			var A2 = xy4.y - xy3.y;
			var B2 = xy3.x - xy4.x;
			var C2 = A2 * xy3.x + B2 * xy3.y;
			var det = A1 * B2 - A2 * B1;
			// A zero determinant means the lines are parallel or coincide.
			if (det == 0) {
				intersection = default(TPoint);
				return false;
			} else {
				intersection = this.ConstructPoint((B2 * C1 - B1 * C2) / det, (A1 * C2 - A2 * C1) / det);
				return true;
			}
		}

		/// <summary>
		/// Same computation as Intersect, but it returns default(TPoint) when the lines are
		/// parallel instead of reporting failure.
		/// </summary>
		public TPoint StrictIntersect(ValueTuple<TPoint, TPoint> segment1, ValueTuple<TPoint, TPoint> segment2) {
			var xy1 = XY(ref segment1.Item1);
			var xy2 = XY(ref segment1.Item2);
			var xy3 = XY(ref segment2.Item1);
			var xy4 = XY(ref segment2.Item2);
			var A1 = xy2.y - xy1.y;
			var B1 = xy1.x - xy2.x;
			var C1 = A1 * xy1.x + B1 * xy1.y;
			var A2 = xy4.y - xy3.y;
			var B2 = xy3.x - xy4.x;
			var C2 = A2 * xy3.x + B2 * xy3.y;
			var det = A1 * B2 - A2 * B1;
			if (det == 0) {
				return default(TPoint);
			} else {
				return this.ConstructPoint((B2 * C1 - B1 * C2) / det, (A1 * C2 - A2 * C1) / det);
			}
		}
		
		/// <summary>
		/// Absolute cross product divided by the line's length: for point (0,1) and line
		/// (0,0)-(2,0) this is 2 / 2 = 1.
		/// </summary>
		public double DistanceFromPointToLine([In] ref TPoint point, [In] ref ValueTuple<TPoint, TPoint> line) {
			var pointXY = XY(ref point);
			var line1XY = XY(ref line.Item1);
			var line2XY = XY(ref line.Item2);
			var num = Math.Abs((line2XY.y - line1XY.y) * pointXY.x - (line2XY.x - line1XY.x) * pointXY.y + line2XY.x * line1XY.y - line2XY.y * line1XY.x);
			var den = Math.Sqrt(Math.Pow(line2XY.y - line1XY.y, 2) + Math.Pow(line2XY.x - line1XY.x, 2));
			return num / den;
		}
		
		/// <summary>
		/// Offsets both endpoints along the unit left-hand normal (-dy, dx) / length, so positive
		/// distances move the line to the left of its direction. Line (0,0)-(1,0) at distance 2
		/// becomes (0,2)-(1,2).
		/// </summary>
		public ValueTuple<TPoint, TPoint> CreateParallelLine(double distanceToLine, [In] ref ValueTuple<TPoint, TPoint> line) {
			var line1XY = XY(ref line.Item1);
			var line2XY = XY(ref line.Item2);
			var norm = Math.Sqrt(Math.Pow(line1XY.y - line2XY.y, 2) + Math.Pow(line2XY.x - line1XY.x, 2));
			var mx = (line1XY.y - line2XY.y) / norm;
			var my = (line2XY.x - line1XY.x) / norm;
			TPoint point1 = this.ConstructPoint(line1XY.x + distanceToLine * mx, line1XY.y + distanceToLine * my);
			TPoint point2 = this.ConstructPoint(line2XY.x + distanceToLine * mx, line2XY.y + distanceToLine * my);
			return (point1, point2);
		}
	}
}
