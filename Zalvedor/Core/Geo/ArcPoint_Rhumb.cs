/*
 * Models one path segment that starts at a stored point and runs either along a rhumb line or
 * around a small circle about a centre; the segment's end is not stored, so callers pass it in.
 * The constructors derive a point midway along the arc and an approximate radius, and BoundingBox,
 * AppendFlatten and MatchesArc then read those fields. AppendFlatten turns a segment into
 * vertices: circles are stepped at an angle taken from a static table of cosine reciprocals, and
 * rhumb lines are halved recursively until an estimated error is small enough. ArcsIntersect
 * rejects pairs by bounding box, then unwraps longitudes around a shared centre and tests the two
 * start-to-end chords as flat segments in degree space.
 */
using System;

namespace Zalvedor.Core.Geo
{
    public struct ArcPoint_Rhumb
    {
        /// <summary>
        /// Scales the allowed error in calc_smoothness_factor; being static, its value is shared by
        /// every instance and can only be set inside this struct.
        /// </summary>
        public static double SmoothnessFactor {
            get;
            private set;
        }
        #region Static API
        /// <summary>
        /// Fills the lookup table: entry ii holds 1/cos(ii/840 × π/2), so entry 0 is 1, entry 420
        /// is about 1.414, and entry 839 is about 535.
        /// </summary>
        static ArcPoint_Rhumb()
        {
            double[] lDivisors = new double[840];
            for (int ii = 0; ii < 840; ii++)
            {
                var dAngleToUse = (double)ii / 840d * Math.PI / 2;
                var dCosinus = Math.Cos(dAngleToUse);
                lDivisors[ii] = 1 / dCosinus;
            }
            smc_lLongAdjustmentDivisors = lDivisors;
        }
        /// <summary>
        /// Read only by calc_sq_complement, which clamps its index to 0..839.
        /// </summary>
        static double[] smc_lLongAdjustmentDivisors;

        /// <summary>
        /// end1 and end2 are the end points of the first and second segments. A segment does not
        /// store its own end.
        /// </summary>
        internal static bool ArcsIntersect(ArcPoint_Rhumb arc1, GeoPoint end1, ArcPoint_Rhumb arc2, GeoPoint end2)
        {
            // Bounding boxes test for intersection
            CylRect bounding0 = arc1.BoundingBox(end1);
            CylRect bounding1 = arc2.BoundingBox(end2);
            if (bounding1.Intersects(ref bounding0) == false)
                return false;

            // We should now test if the segments cross over.
            GeoPoint gpSec1Start = arc1.StartPoint;
            GeoPoint gpSec2Start = arc2.StartPoint;

            // The union's centre longitude is the reference that all four points are unwrapped
            // against, so a pair of segments straddling ±180 is compared in one continuous
            // longitude range.
            var boundingUnion = bounding1.Union(ref bounding0);
            var dCentreLongDegs = boundingUnion.Centre.LonDegs;
            // Example: with a centre longitude of 170, a point at -175 becomes 185, which places
            // it beside a point at 175.
            LatLonPoint gpSec1Start_lonlat = new LatLonPoint(gpSec1Start.LatMeridional.Degrees, AdjustLonToCentre(gpSec1Start.Lon.Degrees, dCentreLongDegs));
            LatLonPoint gpSec1End_lonlat = new LatLonPoint(end1.LatMeridional.Degrees, AdjustLonToCentre(end1.Lon.Degrees, dCentreLongDegs));
            LatLonPoint gpSec2Start_lonlat = new LatLonPoint(gpSec2Start.LatMeridional.Degrees, AdjustLonToCentre(gpSec2Start.Lon.Degrees, dCentreLongDegs));
            LatLonPoint gpSec2End_lonlat = new LatLonPoint(end2.LatMeridional.Degrees, AdjustLonToCentre(end2.Lon.Degrees, dCentreLongDegs));
            // Only the straight chords from start to end are tested, even for small-circle
            // segments.
            return LatLonPoint.QuadsIntersect(gpSec1Start_lonlat, gpSec1End_lonlat, gpSec2Start_lonlat, gpSec2End_lonlat);
        }
        /// <summary>
        /// Compares only the start point, the kind of segment and, for small circles, the third
        /// point, each within distMaxError; centre, direction and radius are not compared.
        /// </summary>
        internal bool MatchesArc(ArcPoint_Rhumb gPathArc2, Distance distMaxError)
        {
            // If the segments start at different points, they are not equal
            GeoPoint gpStart = StartPoint;

            if (gpStart.Distinct(gPathArc2.StartPoint, distMaxError) == true)
                return false;

            // If one is an arc, and one is a line, they are not equal
            if (IsSmallCircle != gPathArc2.IsSmallCircle)
                return false;

            // If both are arcs, check their third points on the arc
            if (IsSmallCircle == true)
            {
                gpStart = ThirdPointOnArc;
                if (gpStart.Distinct(gPathArc2.ThirdPointOnArc, distMaxError) == true)
                    return false;
            }

            return true;
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Small-circle form: the end is used only to place the third point and is then dropped.
        /// </summary>
        public ArcPoint_Rhumb(GeoPoint centrePoint, GeoPoint start, GeoPoint end, bool curveToRight)
        {
            gpCentrePoint = centrePoint;
            gpStart = start;
            bCurveToRight = curveToRight;

            gpThirdPointOnArc = CalcThirdPointOnArc(centrePoint, start, end, curveToRight);
            bSmallCircle = true;
            // The radius is the rhumb distance from centre to start; the end's distance from the
            // centre is not used.
            distApproxRadius = new GeoLine_Rhumb(centrePoint, start).Length();
        }
        /// <summary>
        /// Straight rhumb-line form: the centre and third point are marked Invalid and the radius
        /// is zero, and BoundingBox and AppendFlatten skip all circle work for it.
        /// </summary>
        public ArcPoint_Rhumb(GeoPoint start, GeoPoint end)
        {
            gpStart = start;
            bCurveToRight = false;
            gpCentrePoint = GeoPoint.Invalid;
            gpThirdPointOnArc = GeoPoint.Invalid;
            bSmallCircle = false;
            distApproxRadius = Distance.Zero;
        }
        #endregion
        GeoPoint gpCentrePoint;
        GeoPoint gpStart;
        GeoPoint gpThirdPointOnArc;
        bool bCurveToRight;
        bool bSmallCircle;
        Distance distApproxRadius;

        public GeoPoint StartPoint
        {
            get
            {
                return gpStart;
            }
        }

        public GeoPoint Centre
        {
            get
            {
                return gpCentrePoint;
            }
        }

        public GeoPoint ThirdPointOnArc
        {
            get
            {
                return gpThirdPointOnArc;
            }
        }
        public bool IsSmallCircle
        {
            get { return bSmallCircle; }
        }
        public bool IsCurveToRight
        {
            get
            {
                return bCurveToRight;
            }
        }

        /// <summary>
        /// Starts from the box spanned by start and end, then, for small circles, adds each compass
        /// extreme (east, south, west or north point of the circle) that the arc passes on its way
        /// round.
        /// </summary>
        public CylRect BoundingBox(GeoPoint gpEnd)
        {
            CylRect rtBounding = new CylRect(StartPoint, gpEnd);
            if (IsSmallCircle == true)
            {
                int iPart1Quad;
                int iPart2Quad;
                double dSign;

                // Quadrant numbers run clockwise, and GetQuadrantPoint(ii) returns the boundary
                // point between quadrant ii and ii+1, which is what the loops below rely on.
                iPart1Quad = GetQuadrant(gpCentrePoint, gpStart);
                iPart2Quad = GetQuadrant(gpCentrePoint, gpEnd);
                // When both ends fall in the same quadrant and the short way from start to end
                // (anticlockwise when dSign is positive) is against the curve direction, the arc
                // goes almost all the way round. In that case all four extremes are added.
                if (iPart1Quad == iPart2Quad)
                {
                    dSign = Orientation(gpCentrePoint, gpStart, gpEnd);
                    if (dSign > 0 == IsCurveToRight)
                    {
                        for (int ii = 0; ii < 4; ii++)
                        {
                            var gpTest = GetQuadrantPoint(gpCentrePoint, distApproxRadius, ii);
                            rtBounding = rtBounding.Union(new SPoint(gpTest));
                        }

                    }
                }
                else
                {
                    if (IsCurveToRight == true)
                    {
                        // Clockwise example: start in quadrant 0 (NE), end in 2 (SW): points 0
                        // (east) and 1 (south) are added.
                        for (int ii = iPart1Quad; ii != iPart2Quad; ii = (ii + 1) & 0x03)
                        {
                            var gpTest = GetQuadrantPoint(gpCentrePoint, distApproxRadius, ii);
                            rtBounding = rtBounding.Union(new SPoint(gpTest));
                        }
                    }
                    else
                    {
                        // Anticlockwise example: start in 0, end in 2: ii=0 adds point 3 (north),
                        // ii=3 adds point 2 (west), then ii=2 stops the loop.
                        for (int ii = iPart1Quad; ii != iPart2Quad; ii = (ii - 1) & 0x03)
                        {
                            var gpTest = GetQuadrantPoint(gpCentrePoint, distApproxRadius, (ii - 1) & 0x03);
                            rtBounding = rtBounding.Union(new SPoint(gpTest));
                        }
                    }
                }
            }

            return rtBounding;
        }
        /// <summary>
        /// Appends vertices after the start, ending with gpEnd; the start itself is never added, so
        /// calls for consecutive segments give each shared vertex once. A null list is replaced
        /// with a new one, which the ref parameter hands back.
        /// </summary>
        public void AppendFlatten(ref System.Collections.Generic.List<SPoint> aCornersOut, GeoPoint gpEnd, Distance distMaxErrorAllowed)
        {
            if (aCornersOut == null)
                aCornersOut = new System.Collections.Generic.List<SPoint>();

            if (bSmallCircle == true)
            {
                Distance distRadius;
                double dNumRadians;
                int iOutputVertices;

                distRadius = distApproxRadius;
                // Step angle in radians between output vertices, smaller for larger radii or
                // tighter error limits.
                dNumRadians = calc_smoothness_factor(distRadius, distMaxErrorAllowed);

                GeoLine_Rhumb gpLine1 = new GeoLine_Rhumb(gpCentrePoint, gpStart);
                GeoLine_Rhumb gpLine2 = new GeoLine_Rhumb(gpCentrePoint, gpEnd);

                Bearing bg1 = gpLine1.HeadingStart;
                Bearing bg2 = gpLine2.HeadingStart;
                // The sweep is taken as the end heading minus the start heading for right curves
                // and the reverse for left curves, both as seen from the centre.
                Bearing dArc = bCurveToRight == true ? bg2 - bg1 : bg1 - bg2;

                double dArcRads = dArc.Value(AngleUnits.Rads);
                // A start and end within 360 inches of each other, with the third point more than
                // 8640 inches from both, is read as a full circle, so the sweep becomes 2π.
                if (!gpStart.Distinct(gpEnd, new Distance(360.0d, Distance.Units.Inches)))
            {
                if (gpThirdPointOnArc.Distinct(gpStart, new Distance(8640.0d, Distance.Units.Inches)))
                {
                    if (gpThirdPointOnArc.Distinct(gpEnd, new Distance(8640.0d, Distance.Units.Inches)))
                    {
                        dArcRads = Math.PI * 2.0d;
                    }
                }
            }
                // This gives the number of steps along the arc. The sweep and the step are both in
                // radians. Example: a quarter-turn arc with a step of pi/18 gives 9, which adds 8
                // intermediate points and then the end. A near-zero step gives 2, which adds one
                // intermediate point.
                iOutputVertices = dNumRadians < 0.000001d ? 2 : (int)(dArcRads / dNumRadians);
                Bearing gpAddSize = new Bearing(dNumRadians);
                if (IsCurveToRight == false)
                    gpAddSize = -gpAddSize;

                // Each vertex lies at the radius from the centre on the start heading plus ii
                // steps; the step was negated above for left curves.
                for (int ii = 1; ii < iOutputVertices; ii++)
                {
                    var gpAdjusted = bg1 + gpAddSize * ii;

                    GeoLine_Rhumb gpLine = new GeoLine_Rhumb(gpCentrePoint, gpAdjusted, distRadius);
                    aCornersOut.Add(new SPoint(gpLine.End));
                }
                aCornersOut.Add(new SPoint(gpEnd));
            }
            else
            {
                FlattenRhumbLine(ref aCornersOut, gpStart, gpEnd, distMaxErrorAllowed);
            }
        }

        /// <summary>
        /// Recursive: each call either splits at the rhumb midpoint and handles both halves in
        /// order, or appends one or two points ending with gpEnd. As in AppendFlatten the start is
        /// not appended.
        /// </summary>
        void FlattenRhumbLine(ref System.Collections.Generic.List<SPoint> aCornersOut, GeoPoint gpStart, GeoPoint gpEnd, Distance distMaxErrorAllowed)
        {
            // Difference of longitude (in degrees) between the two points.
            double xplus = Math.Abs(gpStart.Lon.Degrees - gpEnd.Lon.Degrees);
            // If crossing the antimeridian, take the shorter way around.
            if (xplus > 180.0f)
                xplus = 360.0f - xplus;

            double yplus = Math.Abs(gpStart.LatGeodetic.Degrees - gpEnd.LatGeodetic.Degrees);

            double maxlat = Math.Max(Math.Abs(gpStart.LatGeodetic.Degrees), Math.Abs(gpEnd.LatGeodetic.Degrees));

            GeoLine_Rhumb oggLine = new GeoLine_Rhumb(gpStart, gpEnd);

            // d is the line's angle from east-west in plain degree space, folded into 0..45 so
            // that lines running due east, west, north or south give 0.
            double d = MathX.Deg(Math.Abs(Math.Atan(yplus / xplus)));
            if (d > 45.00f)
                d = 90.00f - d;

            // Estimated relative error: zero at the equator or for axis-aligned lines, largest for
            // diagonal lines near the poles. Example: d=30 and maxlat=60 give 0.667 × 0.667 ≈
            // 0.444, so a 10 km line is estimated at 4.44 km and is split unless that is within
            // 0.95 of the allowed error.
            double smoothness = d / 45.00f * (maxlat / 90.00f);
            if ((oggLine.Length() * smoothness) > distMaxErrorAllowed * 0.95f)
            {
                // The estimated error is too large, so split the line
                // at its midpoint and flatten both halves.
                FlattenRhumbLine(ref aCornersOut, gpStart, oggLine.BetweenEnds(), distMaxErrorAllowed);
                FlattenRhumbLine(ref aCornersOut, oggLine.BetweenEnds(), gpEnd, distMaxErrorAllowed);
            }
            else
            {
                // Lines that also span much latitude relative to how far from the equator they lie
                // are split when steeper than 10°. Example: 0.5° of latitude change at 50° gives
                // 25, which exceeds 1.
                if (((yplus * maxlat) > 1.0f))
                {
                    if (d > 10.0f)
                    {
                        FlattenRhumbLine(ref aCornersOut, gpStart, oggLine.BetweenEnds(), distMaxErrorAllowed);
                        FlattenRhumbLine(ref aCornersOut, oggLine.BetweenEnds(), gpEnd, distMaxErrorAllowed);
                        return;
                    }
                }
                // Moderately angled short lines keep their midpoint as an extra vertex instead of
                // recursing.
                if (d > 5.0f)
                {
                    // Add the midpoint as well as the end point.
                    aCornersOut.Add(new SPoint(oggLine.BetweenEnds()));
                    aCornersOut.Add(new SPoint(gpEnd));
                    return;
                }
                aCornersOut.Add(new SPoint(gpEnd));
            }
        }
#region Calc Smoothness factor
        /// <summary>
        /// Side effect: the first call sets the static SmoothnessFactor to 0.85, and that value
        /// stays for every instance afterwards. The step returned is in radians.
        /// </summary>
        double calc_smoothness_factor(Distance radiusLen, Distance distMaxErrorAllowed)
        {
            if (SmoothnessFactor == 0)
            {
                SmoothnessFactor = 0.85;
            }

            // Example: an allowed error of one tenth of the radius gives 0.085, whose square root
            // is about 0.2916; the table lookup makes that about 0.3248, and the result is about
            // 0.510 rad (29°). A quarter-turn sweep then gives 3 steps: two inner points and the
            // end.
            double cos = SmoothnessFactor * (distMaxErrorAllowed / radiusLen);
            // An allowed error this large relative to the radius gives a 2π step, so
            // AppendFlatten's vertex count is 0 or 1 and only the end point is added.
            if (cos >= 1.0f)
                return Math.PI * 2.0f;

            double sin = Math.Sqrt(cos);
            return (Math.PI / 2.0f) * calc_sq_complement(sin);
        }
        /// <summary>
        /// Returns dSin × 1/cos(i/840 × π/2), where i = floor(|dSin| × 840) clamped to 839.
        /// Example: 0.5 gives index 420 and 0.5 × 1.414 ≈ 0.707.
        /// </summary>
        double calc_sq_complement(double dSin)
        {
            int iLook = (int)Math.Abs(dSin * 840);
            if (iLook >= 840)
                iLook = 840 - 1;

            return smc_lLongAdjustmentDivisors[iLook] * dSin;
        }
#endregion
        /// <summary>
        /// 0 = north-east, 1 = south-east, 2 = south-west, 3 = north-west, clockwise. Points level
        /// with the centre count as south, and points due north or south count as west.
        /// </summary>
        int GetQuadrant(GeoPoint gpCentrePoint, GeoPoint gpPoint)
        {
            double dX;
            double dY;

            dY = gpPoint.LatMeridional.Degrees - gpCentrePoint.LatMeridional.Degrees;
            // The point's longitude is unwrapped around the centre's, so a point just across ±180
            // still lands on the correct east or west side.
            dX = AdjustLonToCentre(gpPoint.Lon.Degrees, gpCentrePoint.Lon.Degrees) - gpCentrePoint.Lon.Degrees;

            if (dY > 0)
            {
                if (dX > 0)
                    return 0;

                return 3;
            }

            if (dX > 0)
                return 1;

            return 2;
        }

        /// <summary>
        /// Returns the circle's compass extreme at bearing 90°×(ii+1): 0 east, 1 south, 2 west, 3
        /// north.
        /// </summary>
        GeoPoint GetQuadrantPoint(GeoPoint gpCentrePoint, Distance distRadius, int ii)
        {
            Bearing dAngleToUse = Bearing.FromDegrees(90 * (ii + 1));

            // Only east and west points (even ii) are pushed outward, by a fraction capped at
            // 0..0.1.
            if ((ii & 0x01) == 0)
            {
                // Rhumb lines lengthen and shorten
                double fudgeFactor = distRadius.Value(Distance.Units.Inches) / new Distance(6.0d, Distance.Units.Kilometers).Value(Distance.Units.Inches);

                // Convert error factor to decreasing value away from poles
                double dPolarAdjust = Math.Abs(gpCentrePoint.LatGeodetic.Degrees) / 90.0f;
                fudgeFactor *= dPolarAdjust;

                // Example: a 3 km radius at latitude 45 gives 0.5 × 0.5 = 0.25, clamped to 0.1, so
                // 3.3 km; a 1 km radius at 30 gives about 0.056, so about 1.056 km.
                distRadius += distRadius * MathX.Limit(fudgeFactor, 0.0f, 0.1f);
            }

            GeoLine_Rhumb gpLine = new GeoLine_Rhumb(gpCentrePoint, dAngleToUse, distRadius);
            return gpLine.End;
        }

        /// <summary>
        /// Only centres beyond ±90 shift points, and then only points more than 180° away. Example:
        /// centre -170 and longitude 175 give -185, and centre 170 and longitude -175 give 185.
        /// </summary>
        static double AdjustLonToCentre(double dLon, double dCentreLon)
        {
            if (dCentreLon > +90.0d)
            {
                if (dLon < (dCentreLon - 180))
                {
                    return dLon + 360.0d;
                }
            }
            else if (dCentreLon < -90.0d)
            {
                if (dLon > (dCentreLon + 180))
                {
                    return dLon - 360.0d;
                }
            }

            return dLon;
        }
        /// <summary>
        /// For a centre east of +90 every positive longitude is moved down by 360; for a centre
        /// west of -90 every negative longitude is moved up by 360; otherwise the longitude is
        /// returned as given.
        /// </summary>
        static double AdjustLonAwayFromCentre(double dLon, double dCentreLon)
        {
            if (dCentreLon > +90.0d)
            {
                if (dLon > 0)
                {
                    return dLon - 360.0d;
                }
            }
            else if (dCentreLon < -90.0d)
            {
                if (dLon < 0)
                {
                    return dLon + 360.0d;
                }
            }

            return dLon;
        }

        /// <summary>
        /// The result lies at the centre-to-start distance, on
        /// the bearing halfway between the two headings. It is flipped 180 degrees when the
        /// ordering of the headings disagrees with the curve direction, and wrapped to stay below
        /// 360.
        /// </summary>
        private static GeoPoint CalcThirdPointOnArc(GeoPoint centre, GeoPoint start, GeoPoint end, bool bRightCurve)
        {
            GeoLine_Rhumb gpLineA = new GeoLine_Rhumb(centre, start);
            GeoLine_Rhumb gpLineB = new GeoLine_Rhumb(centre, end);
            Bearing dBearing1 = gpLineA.HeadingStart;
            Bearing dBearing2 = gpLineB.HeadingStart;

            double dBrDeg1 = dBearing1.ToDegrees();
            double dBrDeg2 = dBearing2.ToDegrees();
            // Example: headings 10 and 100 with a right curve give 55, and with a left curve give
            // 235; headings 350 and 20 with a right curve give 185+180=365, wrapped to 5.
            double dBrQuick = (dBrDeg1 + dBrDeg2) / 2.0;
            if (dBrDeg2 > dBrDeg1)
            {
                if (bRightCurve == false)
                    dBrQuick += 180.0f;
            }
            else
            {
                if (bRightCurve == true)
                    dBrQuick += 180.0f;
            }

            if (dBrQuick >= 360)
                dBrQuick -= 360;

            Bearing dBearing = new Bearing(dBrQuick, AngleUnits.Degrees);
            var dDist = gpLineA.Length();
            var newEnd = new GeoLine_Rhumb(centre, dBearing, dDist);

            return newEnd.End;
        }

        /// <summary>
        /// Sign of the cross product of (A0−A2) and (A1−A2), with longitude as x and meridional
        /// latitude as y, reduced to -1, 0 or +1; a value of exactly 0 means collinear.
        /// </summary>
        private int Orientation(GeoPoint A0, GeoPoint A1, GeoPoint A2)
        {
            double x21 = A0.Lon.Degrees - A2.Lon.Degrees;
            double y21 = A0.LatMeridional.Degrees - A2.LatMeridional.Degrees;

            double x20 = A1.Lon.Degrees - A2.Lon.Degrees;
            double y20 = A1.LatMeridional.Degrees - A2.LatMeridional.Degrees;
            double dSign = x21 * y20 - x20 * y21;

            if (dSign < 0.0f)
            {
                return -1;
            }
            if (dSign > 0.0f)
            {
                return +1;
            }

            return 0;
        }
        #region Private class providing intersect lines
        /// <summary>
        /// Flat point holding latitude and longitude degrees, used by ArcsIntersect once its
        /// longitudes have been unwrapped.
        /// </summary>
        struct LatLonPoint
        {
            public LatLonPoint(double dLat, double dLon)
            {
                // Assigning default first fully initialises the struct, which older C# versions
                // require before auto-property setters can be called in a struct constructor.
                this = default(LatLonPoint);
                Lat = dLat;
                Lon = dLon;
            }
            public double Lat { get; set; }
            public double Lon { get; set; }
            /// <summary>
            /// Plain Euclidean distance in degree space, with the limit converted to degrees; a
            /// distance exactly equal to the limit counts as not farther.
            /// </summary>
            public bool IsFartherThan(LatLonPoint gptTest, Distance distMaxDif)
            {
                return Math.Pow(Lat - gptTest.Lat, 2.0d) + Math.Pow(Lon - gptTest.Lon, 2.0d)
                    > Math.Pow(distMaxDif.Value(Distance.Units.DEGREES), 2.0d);
            }
            /// <summary>
            /// Returns false as soon as any endpoint of one segment lies within 10 miles (in
            /// degrees) of any endpoint of the other, or when their latitude ranges do not overlap;
            /// otherwise it applies orientation tests.
            /// </summary>
            public static bool QuadsIntersect(LatLonPoint gpSec1Start_lonlat, LatLonPoint gpSec1End_lonlat, LatLonPoint gpSec2Start_lonlat, LatLonPoint gpSec2End_lonlat)
            {
                Distance distKindaApprox = new Distance(10.0d, Distance.Units.Miles);
                if (!gpSec1Start_lonlat.IsFartherThan(gpSec2Start_lonlat, distKindaApprox))
                    return false;
                if (!gpSec1Start_lonlat.IsFartherThan(gpSec2End_lonlat, distKindaApprox))
                    return false;
                if (!gpSec1End_lonlat.IsFartherThan(gpSec2Start_lonlat, distKindaApprox))
                    return false;
                if (!gpSec1End_lonlat.IsFartherThan(gpSec2End_lonlat, distKindaApprox))
                    return false;

                // Compares the first segment's highest latitude with the second's lowest; the
                // second check below swaps the two roles.
                double dMaxLat = Math.Max(gpSec1Start_lonlat.Lat, gpSec1End_lonlat.Lat);
                double dMinLat = Math.Min(gpSec2Start_lonlat.Lat, gpSec2End_lonlat.Lat);

                // The lowest of the maximum latitudes is lower than the greatest of 
                // the minimum latitudes, no point in continuing, no intersection
                if (dMaxLat < dMinLat)
                    return false;

                dMinLat = Math.Min(gpSec1Start_lonlat.Lat, gpSec1End_lonlat.Lat);
                dMaxLat = Math.Max(gpSec2Start_lonlat.Lat, gpSec2End_lonlat.Lat);

                // The lowest of the maximum latitudes is lower than the greatest of 
                // the minimum latitudes, no point in continuing, no intersection
                if (dMaxLat < dMinLat)
                    return false;

                // When a point is collinear with the other segment, the answer comes solely from
                // IsBetween for that point, and the remaining tests are skipped.
                int iDet1 = Orientation(gpSec1Start_lonlat, gpSec1End_lonlat, gpSec2Start_lonlat);
                if (iDet1 == 0)
                {
                    // Points are collinear
                    bool bOnSeg1 = IsBetween(gpSec1Start_lonlat, gpSec1End_lonlat, gpSec2Start_lonlat);
                    return bOnSeg1 == true;
                }

                int iDet2 = Orientation(gpSec1Start_lonlat, gpSec1End_lonlat, gpSec2End_lonlat);
                if (iDet2 == 0)
                {
                    bool bOnSeg2 = IsBetween(gpSec1Start_lonlat, gpSec1End_lonlat, gpSec2End_lonlat);
                    return bOnSeg2 == true;
                }

                int iDet3 = Orientation(gpSec2Start_lonlat, gpSec2End_lonlat, gpSec1Start_lonlat);
                if (iDet3 == 0)
                {
                    bool bOnSeg3 = IsBetween(gpSec2Start_lonlat, gpSec2End_lonlat, gpSec1Start_lonlat);
                    return bOnSeg3 == true;
                }

                int iDet4 = Orientation(gpSec2Start_lonlat, gpSec2End_lonlat, gpSec1End_lonlat);
                if (iDet4 == 0)
                {
                    bool bOnSeg4 = IsBetween(gpSec2Start_lonlat, gpSec2End_lonlat, gpSec1End_lonlat);
                    return bOnSeg4 == true;
                }

                // A proper crossing: each segment's endpoints lie on opposite sides of the other
                // segment's line.
                if ((iDet1 > 0) != (iDet2 > 0) && (iDet3 > 0) != (iDet4 > 0))
                    return true;

                return false;
            }

            /// <summary>
            /// Same cross-product sign test as the outer Orientation, but on values already
            /// unwrapped to one longitude range.
            /// </summary>
            static int Orientation(LatLonPoint A0, LatLonPoint A1, LatLonPoint A2)
            {
                double x21 = A0.Lon - A2.Lon;
                double y21 = A0.Lat - A2.Lat;

                double x20 = A1.Lon - A2.Lon;
                double y20 = A1.Lat - A2.Lat;
                double dSign = x21 * y20 - x20 * y21;

                if (dSign < 0.0f)
                {
                    return -1;
                }

                if (dSign > 0.0f)
                {
                    return +1;
                }

                return 0;
            }

            // This returns true if the third point 
            // lies between the first two points
            private static bool IsBetween(LatLonPoint gptNeedsAdjust, LatLonPoint gptNotChanged, LatLonPoint gptOnSegOfAbove)
            {
                // If the segment is horizontal, compare longitudes instead
                if (Math.Abs(gptNeedsAdjust.Lat - gptNotChanged.Lat) < 0.000001)
                {
                    // For near-horizontal segments the test is on longitude: true when the point
                    // is at or after the first end and before the second, or at or after the
                    // second end and before the first.
                    if (gptNeedsAdjust.Lon <= gptOnSegOfAbove.Lon && gptOnSegOfAbove.Lon < gptNotChanged.Lon)
                    {
                        return true;
                    }
                    if (gptNeedsAdjust.Lon > gptOnSegOfAbove.Lon)
                    {
                        return gptOnSegOfAbove.Lon >= gptNotChanged.Lon;
                    }
                    return false;
                }

                // Same half-open rule on latitude. Example: ends at 10 and 20 accept 10 and 15 but
                // reject 20.
                if (gptNeedsAdjust.Lat <= gptOnSegOfAbove.Lat && gptOnSegOfAbove.Lat < gptNotChanged.Lat)
                    return true;
                if (gptNeedsAdjust.Lat > gptOnSegOfAbove.Lat)
                    return gptOnSegOfAbove.Lat >= gptNotChanged.Lat;

                return false;
            }
        }
        #endregion
    }
}
