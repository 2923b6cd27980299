using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zalvedor.Core.Geo;
using Zalvedor.Core.Geo.GeoPix;
using Zalvedor.Core.Memory;

namespace Zalvedor.Core.Geo
{
    public static class DouglasPeucker
    {
        /// <summary>
        /// Iterative form. Kept points go to output and the rest to junk, each once and in input
        /// order. Either callback may be null. The input is copied first, so a lazy sequence is
        /// enumerated only once.
        /// </summary>
        public static void Simplify<TPoint>(IEnumerable<TPoint> original, DistanceMetric<TPoint> distanceMetric, double tolerance, Action<TPoint> output, Action<TPoint> junk = null)
		{
			// a mutable list of points
			var points = original.ToList();
			// the total number of points in the dataset
			var total = points.Count;
			// Empty input emits nothing. One or two points are always kept, since the loop needs a
			// point between head and tail.
			if (total == 0)
				return;
			// marks the points that are kept
			var markers = new BitArray(total);

			// keeps track of the start point of a recursed operation
			var head = 0;
			// keeps track of the last point in the dataset array
			var tail = total - 1;
			// holds the start and end indices of the ranges still to be processed
			var stack = new Stack<int>();
			// the tail is always the element with the highest index, thus the total length of the dataset
			markers[tail] = markers[head] = true;


			// keep looping until there are no points left
			while (tail > 1)
			{
				// calculate the distance for each point within the dataset to the line marked by the head-tail range
				var currentMax = 0d;
				var index = 0;
				for (var i = head + 1; i < tail; i += 1)
				{
					// calculate the distance from the point at the current index to the head-tail line
					var d = distanceMetric(points[i], points[head], points[tail]);
					// Strictly greater, so on a tie the first farthest point wins.
					if (d > currentMax)
					{
						index = i;
						currentMax = d;
					}
				}

				// check that currentMax from the iteration above is greater than the sent tolerance
				if (currentMax > tolerance)
				{
					// mark the index as a break point in the dataset
					markers[index] = true;
					// we need to add these points to our stack
					// I am using a stack because it makes it easier to keep track of where to return to 
					// as well as closing out batches of points
					stack.Push(head);
					// Index is pushed last so the pop below reads it back as the tail. The
					// right-hand range is processed first, then the left.
					stack.Push(index);

					head = index;
				}
				else
				{
					// we have finished processing all of our points
					if (stack.Count == 0)
						break;
					// we do not need to process these points if they were not deemed to be outside the tolerance
					tail = stack.Pop();
					// move into the next processing batch
					head = stack.Pop();
				}
			}

			for (var i = 0; i < total; i += 1)
			{
				(markers[i] ? output : junk)?.Invoke(points[i]);
			}
		}

		/// <summary>
		/// Exact comparison: only an exactly zero value counts, so nearly coincident ends still
		/// divide by a tiny length.
		/// </summary>
		private static bool IsZero(double value) => value == default(double);

        /// <summary>
        /// The metric returns squared distances, so the tolerance must be squared. To keep points
        /// further than 3 units away, pass 9.
        /// </summary>
        public static void Simplify<TPoint>(IEnumerable<TPoint> original, double toleranceSquared, Action<TPoint> output, Action<TPoint> junk = null)
            where TPoint : IVector<double>
        {
            Simplify(original, DistanceMetrics.SquaredEuclideanDistance, toleranceSquared, output, junk);
		}

		public static IList<TPoint> Simplify<TPoint>(IEnumerable<TPoint> original, DistanceMetric<TPoint> distanceMetric, double tolerance)
		{
			var list = new List<TPoint>();

			Simplify(original, distanceMetric, tolerance, list.Add);

			return list;
		}

        public static IList<TPoint> Simplify<TPoint>(IEnumerable<TPoint> original, double toleranceSquared) where TPoint : IVector<double>
        {
            var list = new List<TPoint>();

            Simplify(original, toleranceSquared, list.Add);

            return list;
        }

        public static IList<T> Simplify<T, TPoint>(IEnumerable<T> original, Func<T, TPoint> coordinateSelector, double toleranceSquared) where TPoint : IVector<double>
        {
            var list = new List<T>();

            Simplify(original, coordinateSelector, toleranceSquared, list.Add);

            return list;
        }

        /// <summary>
        /// Each item is paired once with its selected coordinate. Distances use the coordinate,
        /// while the callbacks receive the original item.
        /// </summary>
        public static void Simplify<T, TPoint>(IEnumerable<T> original, Func<T, TPoint> coordinateSelector, double toleranceSquared, Action<T> output, Action<T> junk = null) where TPoint : IVector<double>
        {
            Simplify(
                original.Select(c => new CoordinatePoint<T, TPoint>(c, coordinateSelector(c))),
                toleranceSquared,
                AdaptOutput<T, TPoint>(output),
                AdaptOutput<T, TPoint>(junk));
        }

        private static Action<CoordinatePoint<T, TPoint>> AdaptOutput<T, TPoint>(Action<T> output) where TPoint : IVector<double>
        {
            // Null stays null, so a missing junk callback is still skipped.
            if (output == null)
                return null;

            return c => output(c.Point);
        }

        public static class DistanceMetrics
        {
            public static double PixelPoint(PixelPointF q, PixelPointF p1, PixelPointF p2)
            {
                // https://en.wikipedia.org/wiki/Distance_from_a_point_to_a_line#Line_defined_by_two_points

                var l0 = p2.DistanceTo(ref p1);

                // the line is degenerate, p1 == p2
                if (IsZero(l0))
                    return q.DistanceTo(ref p1);

                // Plain perpendicular distance to the infinite line, not squared. For q=(0,1),
                // p1=(0,0), p2=(2,0) it gives 2/2 = 1.
                return Math.Abs(q._x * (p2._y - p1._y) - q._y * (p2._x - p1._x) + p2._x * p1._y - p2._y * p1._x) / l0;
            }

            public static double SquaredEuclideanDistance(
                (double x, double y) q,
                (double x, double y) p1,
                (double x, double y) p2
            ) {
                var mx = p2.x - p1.x;
                var my = p2.y - p1.y;
                var l2 = mx * mx + my * my;

                // the line is degenerate, p1 == p2
                if (IsZero(l2)) {
                    mx = q.x - p1.x;
                    my = q.y - p1.y;
                    return mx * mx + my * my; // (q.x - p1.x) ^ 2 + (q.y - p1.y) ^ 2;
                }

                // Squared distance to the infinite line. For q=(1,2), p1=(0,0), p2=(4,0) the cross
                // term is -8, giving 64/16 = 4.
                var cross = q.x * (p2.y - p1.y) - q.y * (p2.x - p1.x) + p2.x * p1.y - p2.y * p1.x;
                return cross * cross / l2;
            }
			
			/// <summary>
			/// Somewhat naive O(n) distance metric generalization of squared cartesian (euclidean) distance.
			/// Creates a hyperplane Pa containing the point P0 and the normal vector <P1, P2>.
			/// The resulting orthogonal projection P of P0 to this plane is added to the normal vector
			/// and used instead of P0 in the result squared distance.
			/// </summary>
			public static double SquaredEuclideanDistance<T>(T p, T p1, T p2)
				where T : IVector<double>
			{
				// https://en.wikipedia.org/wiki/Distance_from_a_point_to_a_line#Line_defined_by_two_points

				var q = p.Components;
				var n = q.Length;
				
				var q0 = p1.Components;
				var q1 = p2.Components;
				var m = q1.Zip(q0, (c0, c1) => c0 - c1).ToArray();

				if (m.Any(c => !IsZero(c)))
				{
					// r is where q projects along p1→p2, and clamping to the ends makes this a
					// segment distance. For q=(5,3), p1=(0,0), p2=(4,0), r is 1.25, so p2 is used
					// and the result is 1+9 = 10, where the tuple overload gives 9.
					var r = q.Zip(q0, (c0, c1) => c0 - c1).Zip(m, (c0, c1) => c0 * c1).Sum() / m.Sum(c => c * c);

					if (r > 1)
						q0 = q1;
					else if (r > 0)
						for (var i = 0; i < n; ++i)
							q0[i] += m[i] * r;
				}
				
				for (var i = 0; i < n; ++i)
					m[i] = q[i] - q0[i];

				return m.Sum(c => c * c);
			}
		}

        private struct CoordinatePoint<T, TPoint> : IVector<double> where TPoint : IVector<double>
        {
            public T Point;
            private TPoint coordinate;

            public CoordinatePoint(T point, TPoint coordinate)
            {
                Point = point;
                this.coordinate = coordinate;
            }

            /// <summary>
            /// Metrics see only the coordinate. Point carries the item through to the callbacks.
            /// </summary>
            public double[] Components => coordinate.Components;
        }

        /// <summary>
        /// q is the point being measured, and p0 and p1 are the ends of the line it is measured
        /// against.
        /// </summary>
        public delegate double DistanceMetric<in TPoint>(TPoint q, TPoint p0, TPoint p1);
	}
}
