/*
 * Builds a corridor polygon of a given width around a rhumb line. The ends can be squared off past
 * the line, rounded, or cut flush for any other end type. MakeSausage can extend the line first,
 * then gets PointTriple offsets at each end from SausageStartCorners and SausageEndCorners.
 * AddUpToTwoCornerPointsAndInterpolateVary then inserts midpoint triples recursively until the
 * edges follow the line closely enough. The ring is the left edge forward, an optional end cap,
 * the right edge backward and an optional start cap; an invalid triple makes the result an empty
 * area.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvedor.Core.Geo
{
    public static class Algorithms
    {
        /// <summary>
        /// Number of steps in each end cap; 300 steps of Math.PI / 300 sum to Math.PI.
        /// </summary>
        private static int interpolationCount => 300;

        public static GeoArea_Rhumb MakeSausage(GeoLine_Rhumb line, Distance corridorWidth, SausageEndType endType)
        {
            // Every offset is measured from the centre line, so each side gets half the width;
            // e.g. a 10 km corridor puts 5 km on each side.
            Distance halfCorridorWidth = corridorWidth / 2;

            //  New line adjusted for end type flush, or extending the whole corridor width
            GeoLine_Rhumb vInLine;
            if (endType == SausageEndType.Square)
            {
                // The start is pushed back along the reciprocal of its heading and the end forward
                // along its heading, each by half the width, so the squared ends stick out as far
                // as the sides.
                Bearing wbTan1 = line.HeadingStart;
                Bearing wbTan2 = line.HeadingEnd;
                // two extra points so we can keep our natural approach to the end
                GeoPoint p1 = new GeoLine_Rhumb(line.Start, wbTan1.Reciprocal(), halfCorridorWidth).End;
                GeoPoint p2 = new GeoLine_Rhumb(line.End, wbTan2, halfCorridorWidth).End;

                vInLine = new GeoLine_Rhumb(p1, p2); // just recalculating length and bearings is easiest solution
                Distance length = vInLine.Length();
                // A zero-length extended line falls back to an area built from a CylRect around
                // the start point with the half width.
                if (length.ToMetres() == 0)
                {
                    return GeoArea_Rhumb.ConstructFromCylRect(new CylRect(new SPoint(line.Start), halfCorridorWidth));
                }
            }
            else
            {
                vInLine = line;
            }

            // Triples ordered along the line; only Left and Right reach the polygon, while Centre
            // is used to measure spans between triples.
            List<PointTriple> points = new List<PointTriple>();
            var v0Start = SausageStartCorners(vInLine, halfCorridorWidth);
            // An invalid Left means no side offset could be made, so later triples are skipped and
            // the count test below returns an empty area.
            if (v0Start.Left.IsValid)
            {
                points.Add(v0Start);
                var v0End = SausageEndCorners(vInLine, halfCorridorWidth);
                if (v0End.Left.IsValid)
                {
                    AddUpToTwoCornerPointsAndInterpolateVary(points, v0End, halfCorridorWidth);
                }
            }

            if (points.Count < 2)
            {
                return new GeoArea_Rhumb(new List<GeoPoint>());
            }

            List<GeoPoint> pointsPolygon = new List<GeoPoint>(points.Count * 6 + (int)endType == (int)SausageEndType.Rounded ? interpolationCount * 4 * 2 : 4 * 2);
            pointsPolygon.AddRange(points.Select(p => p.Left));
            // The end cap sweeps around vInLine.End from the last left corner, joining the left
            // edge to the right edge walked backwards.
            if (endType == SausageEndType.Rounded)
                pointsPolygon.AddRange(EndCapPoints(points.Last().Left, vInLine.End));
            pointsPolygon.AddRange(points.Select(p => p.Right).Reverse());
            if (endType == SausageEndType.Rounded)
                pointsPolygon.AddRange(EndCapPoints(points.First().Right, vInLine.Start));

            return new GeoArea_Rhumb(pointsPolygon);
        }

        /// <summary>
        /// Yields interpolationCount points on a circle centred at end, with radius equal to the
        /// distance to start. The first point is one step past start's bearing from end. AddRange
        /// enumerates the sequence lazily.
        /// </summary>
        private static IEnumerable<GeoPoint> EndCapPoints(GeoPoint start, GeoPoint end)
        {
            GeoLine_Rhumb vEndCapLine = new GeoLine_Rhumb(end, start);
            Distance length = vEndCapLine.Length();
            Bearing b1 = vEndCapLine.HeadingStart;

            var b2 = new Bearing(Math.PI / interpolationCount);
            for (int i = 0; i < interpolationCount; i++)
            {
                b1 += b2; // Curved out
                GeoLine_Rhumb fromEnd = new GeoLine_Rhumb(end, b1, length);
                yield return fromEnd.End;
            }
        }

        /// <summary>
        /// Reversing the line lets SausageEndCorners work on the original start; Swap restores the
        /// sides, because left and right trade places when the direction flips.
        /// </summary>
        private static PointTriple SausageStartCorners(GeoLine_Rhumb vInLine, Distance halfCorridorWidth)
        {
            PointTriple vRet = SausageEndCorners(new GeoLine_Rhumb(vInLine.End, vInLine.Start), halfCorridorWidth);
            vRet.Swap();
            return vRet;
        }

        /// <summary>
        /// Offsets the end point at HeadingEnd minus and plus 90 degrees, giving Left and Right.
        /// Near latitude ±60 degrees, picked by the end's hemisphere with the equator counted
        /// south, the line may be shortened and the half width clamped first.
        /// </summary>
        private static PointTriple SausageEndCorners(GeoLine_Rhumb vInLine, Distance halfCorridorWidth)
        {
            GeoPoint nearPole = GeoPoint.FromGeodetic(vInLine.End.LatGeodetic.Degrees > 0 ? 90 - 30.0 : -90 + 30, vInLine.End.Lon.Degrees, AngleUnits.Degrees);
            // Only when the start is Distinct from nearPole is the line cut back, by the half
            // width each pass, while it stays more than 10 km longer than the half width.
            if (!vInLine.End.Distinct(nearPole, halfCorridorWidth))
            {
                // Hack to ensure can't shorten this too much
                if (vInLine.Start.Distinct(nearPole, halfCorridorWidth))
                    while (!vInLine.End.Distinct(nearPole, halfCorridorWidth)
                           && vInLine.Length() > halfCorridorWidth + Distance.FromMetres(10000))
                    {
                        vInLine = new GeoLine_Rhumb(vInLine.Start, vInLine.HeadingStart, vInLine.Length() - halfCorridorWidth);
                    }
            }
            // E.g. an end 2 degrees from nearPole gives greaterDist 80 Ens and a cap of 4800 Ens.
            if (!vInLine.End.Distinct(nearPole, halfCorridorWidth))
            {
                var latDist = Math.Abs(nearPole.LatGeodetic.Degrees - vInLine.End.LatGeodetic.Degrees);
                var greaterDist = new Distance(latDist * 40, Distance.Units.Ens);
                var maxDist = 60 * greaterDist;
                if (halfCorridorWidth > maxDist)
                    halfCorridorWidth = maxDist;
            }

            var b0 = vInLine.HeadingEnd - Bearing.FromDegrees(90);
            GeoLine_Rhumb vStartFromSausageNonReciprocal = new GeoLine_Rhumb(vInLine.End, b0, halfCorridorWidth);
            // The retry starts at halfCorridorWidth / 45 and halves until a line is valid or the
            // last tried distance is under 1 m, so it can end still invalid.
            if (!vStartFromSausageNonReciprocal.IsValid)
            {
                var v = halfCorridorWidth / 45;
                while (true)
                {
                    vStartFromSausageNonReciprocal = new GeoLine_Rhumb(vInLine.End, b0, v);
                    if (vStartFromSausageNonReciprocal.IsValid)
                        break;
                    if (v < Distance.FromMetres(1))
                        break;
                    v /= 2;
                }
            }

            var b1 = vInLine.HeadingEnd + new Bearing(90, AngleUnits.Degrees);
            GeoLine_Rhumb vEndFromSausageNonReciprocal = new GeoLine_Rhumb(vInLine.End, b1, halfCorridorWidth);
            // The right side retries the same way, but starts from halfCorridorWidth / 1.5.
            if (!vEndFromSausageNonReciprocal.IsValid)
            {
                var v = halfCorridorWidth / 1.5;
                while (true)
                {
                    vEndFromSausageNonReciprocal = new GeoLine_Rhumb(vInLine.End, b1, v);
                    if (vEndFromSausageNonReciprocal.IsValid)
                        break;
                    if (v < Distance.FromMetres(1))
                        break;
                    v /= 2;
                }
            }

            // A side that stays invalid falls back to the centre point; an all-invalid triple
            // comes back only when both sides fail.
            if (vStartFromSausageNonReciprocal.IsValid || vEndFromSausageNonReciprocal.IsValid) // There are cases where we can only work with a different bearing (and get a different result because of it) - like where there is no longitude 'space' to calc with on straight east/west lines
            {
                // Convert to points rather than lines
                return new PointTriple(vInLine.End,
                    vStartFromSausageNonReciprocal.IsValid ? vStartFromSausageNonReciprocal.End : vInLine.End,
                    vEndFromSausageNonReciprocal.IsValid ? vEndFromSausageNonReciprocal.End : vInLine.End
                );
            }
            else
            {
                return new PointTriple();
            }
        }

        /// <summary>
        /// Appends triples from the last one in pPoints up to and including pAddThese. yt is the
        /// triple at the span's midpoint, taken with the heading of the span's first half, and diff
        /// estimates how far the edges bend there.
        /// </summary>
        private static void AddUpToTwoCornerPointsAndInterpolateVary(List<PointTriple> pPoints, PointTriple pAddThese, Distance halfCorridorWidth)
        {
            GeoLine_Rhumb gt = new GeoLine_Rhumb(pPoints.Last().Centre, pAddThese.Centre);
            GeoLine_Rhumb v1 = new GeoLine_Rhumb(gt.Start, gt.BetweenEnds());
            var yt = SausageEndCorners(v1, halfCorridorWidth);

            Distance diff;
            // Spans over 10 Ens set diff to the half width, which forces a split unless the half
            // width is under 10 m; spans under 1000 m get zero and are accepted without a
            // midpoint.
            if (gt.Length() > new Distance(10, Distance.Units.Ens))
            {
                diff = halfCorridorWidth;
            }
            else if (gt.Length() < new Distance(1000, Distance.Units.Mtr))
            {
                diff = Distance.Zero;
            }
            else
            {
                // diff is measured from yt.Left to the midpoint of the left edge that starts at
                // the previous triple.
                GeoLine_Rhumb vPrevious = new GeoLine_Rhumb(pPoints.Last().Left, yt.Left);
                GeoLine_Rhumb prevBetweenEnds = new GeoLine_Rhumb(vPrevious.Start, vPrevious.BetweenEnds());

                GeoLine_Rhumb differenceModelLine = new GeoLine_Rhumb(yt.Left, prevBetweenEnds.End);

                var vSidewaysDifference = differenceModelLine.Length() * (differenceModelLine.HeadingStart - (v1.HeadingEnd)).Sin();  // We take the distance sideways between them as the indicator of orientation change
                diff = vSidewaysDifference.Abs();
            }
            double vLat = Math.Abs(yt.Centre.LatGeodetic.Degrees);
            // The threshold is the half width divided by a factor by latitude: 70 below 20°, 4 above
            // 80°, otherwise (vLat - 20) * -1 / 3 + 90, e.g. 50° gives 80.
            var latScaleFactor = vLat < 20 ? 70 : vLat > 80 ? 4 : (vLat - 20) * -1 / 3 + 90;
            // Small change means the end triple is added directly, plus the midpoint when the
            // change exceeds a sixth of the threshold and 200 m. Otherwise the span is split at its
            // midpoint and both halves recurse in order, so triples stay ordered along the line.
            if (diff < halfCorridorWidth / latScaleFactor || diff < Distance.FromMetres(10))
            {
                // E.g. a 5 km half width at latitude 10 degrees uses 70, giving a threshold of
                // about 71 m, so a sixth is about 11.9 m; since yt also needs diff over 200 m, it
                // is never kept with these numbers.
                if (diff > halfCorridorWidth / latScaleFactor / 6)
                {
                    if (diff > Distance.FromMetres(200))
                    {
                        pPoints.Add(yt);
                    }
                }
                pPoints.Add(pAddThese);
            }
            else
            {
                // We'll need to make up some more points
                AddUpToTwoCornerPointsAndInterpolateVary(pPoints, yt, halfCorridorWidth);
                // The first call always ends by appending yt, so this call starts from yt; halving
                // spans each time makes them shrink until the tests accept them.
                AddUpToTwoCornerPointsAndInterpolateVary(pPoints, pAddThese, halfCorridorWidth);
            }
        }

        /// <summary>
        /// Pairs each item with the next, e.g. A, B, C gives (A, B) and (B, C); an empty or
        /// single-item source yields nothing. The source is enumerated once, lazily.
        /// </summary>
        public static IEnumerable<(T, T)> LinesFromCollectionOfPoints<T>(this IEnumerable<T> source)
        {
            using (IEnumerator<T> enumerator = source.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                    yield break;
                T previous = enumerator.Current;
                while (enumerator.MoveNext())
                {
                    T current = enumerator.Current;
                    yield return (previous, current);
                    previous = current;
                }
            }
        }

        /// <summary>
        /// Centre lies on the line and Left and Right are the edge points. Because this is a class,
        /// Swap changes the instance for everyone holding it.
        /// </summary>
        private class PointTriple
        {
            internal GeoPoint Left;
            internal GeoPoint Centre;
            internal GeoPoint Right;

            internal PointTriple(GeoPoint centre, GeoPoint left, GeoPoint right)
            {
                Centre = centre;
                Left = left;
                Right = right;
            }

            /// <summary>
            /// Sets all three points invalid.
            /// </summary>
            internal PointTriple() : this(GeoPoint.Invalid, GeoPoint.Invalid, GeoPoint.Invalid)
            {
            }

            internal void Swap()
            {
                GeoPoint temp = Left;
                Left = Right;
                Right = temp;
            }
        }
    }
}
