/*
 * Abstract base for geodetic lines that supplies cached derived values (bounding box, length,
 * midpoint) and generic intersection logic built on primitives each derived type implements:
 * headings, points reached along a bearing, midpoints, closest approach and meridian crossings.
 * Intersects and Intersections first reject pairs whose endpoint-padded bounding boxes do not
 * meet, then handle endpoints lying on the other line within tolerance, and leave interior
 * crossings to Crosses and FindIntersections. Those methods trim both lines to their longitudinal
 * overlap and bisect one line, then the other, until an endpoint-side classification decides or
 * depth limits allow a rhumb-line approximation. Many thresholds, indices and boolean outcomes are
 * read from the embedded resource table through Constants, so they cannot be seen here. The caches
 * are filled on first read and nothing in this class clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Constants = Annotations.EmbeddedResource;
using Texts = Annotations.EmbeddedStringReader;

namespace Zalvedor.Core.Geo
{
  /// <summary>
  /// Abstract base class for all geodetic lines.  Derived types will exist to
  /// implement various representations of a geodetic line (i.e. rhumb line,
  /// geodetic geodesic, etc…).
  /// </summary>
  public abstract partial class GeoLine
  {
    private bool? intersectionSupport;

    public abstract bool IsValid { get; }

    public abstract GeoPoint Start { get; }
    public abstract GeoPoint End { get; }

    /// <summary>
    /// Called only through BoundingBox, which caches the result.
    /// </summary>
    protected abstract CylRect  CalcBoundingBox_Internal();
    /// <summary>
    /// Measures between any two points along this line type's geometry, not only between Start and
    /// End; ProjectedDistance relies on that.
    /// </summary>
    protected abstract Distance Length_Internal(GeoPoint start, GeoPoint end);

    /// <remarks>At the line's starting point, what is the heading towards the
    /// line's ending point?</remarks>
    public abstract Bearing HeadingStart { get; }
    /// <summary>
    /// Callers take its reciprocal when they look back along the line from End.
    /// </summary>
    public abstract Bearing HeadingEnd { get; }

    /// <summary>
    /// Gives the bearing from point1 to point2 along this line type. PointIsBetweenEnds and
    /// ClassifyHeading compare it with HeadingStart and HeadingEnd.
    /// </summary>
    public abstract Bearing HeadingFrom(GeoPoint point1, GeoPoint point2);

    /// <summary>
    /// FindIntersections uses it to cut the other line at fractions of its length, always stepping
    /// out from Start along HeadingStart.
    /// </summary>
    public abstract GeoPoint EndFrom(GeoPoint start, Bearing bearing, Distance length);

    /// <summary>
    /// Backs BetweenEnds, and in FindIntersections it moves a split point toward Start by repeated
    /// halving.
    /// </summary>
    internal abstract GeoPoint MidpointOf(GeoPoint start, GeoPoint end);
    /// <summary>
    /// The factory every split, trim and distance measurement uses, so that sublines keep the
    /// derived type's geometry.
    /// </summary>
    public abstract GeoLine GeoLineOfThisType(GeoPoint start, GeoPoint end);

    /// <summary>
    /// Caps bisection depth in Crosses and FindIntersections. Each line of a pair is checked
    /// against its own limit.
    /// </summary>
    internal abstract int MaxRecursionDepth { get; }

    /// <remarks>Does this &quot;line&quot; truly represent a line, or is it, rather, some
    /// other shape, such as a point or area?</remarks>
    public abstract LineKind Shape { get; }

    /// <summary>
    /// Used to snap points of the other line onto this one. IntersectionsWithin passes its result
    /// through ClampToLine, so it may fall outside Start and End.
    /// </summary>
    protected abstract GeoPoint PointOfClosestApproach(GeoPoint point);

    /// <remarks>If one were to trace this line from its starting point to its
    /// ending point, could one complete the journey without ever backtracking
    /// or heading in the opposite longitudinal direction?  If it is possible,
    /// this line is longitudinally monotonic.</remarks>
    protected abstract bool IsMonotonicInLongitude();

    /// <param name="meridianLongitude">The longitude of the imagined
    /// meridian that crosses this line.</param>
    protected abstract GeoPoint IntersectionWithMeridianAt(Angle meridianLongitude);

    /// <summary>
    /// When both lines in Crosses have the same Shape and this is set, a failed endpoint-side test
    /// settles the answer without any bisection.
    /// </summary>
    protected abstract bool ObeysOppositeSideEndpointsPrinciple { get; }

    /// <summary>
    /// When this reports false, Crosses keeps bisecting that line even after MaxRecursionDepth is
    /// reached.
    /// </summary>
    protected abstract bool RhumbApproximationIsValidForIntersections();

    /// <summary>
    /// Gates the extra midpoint checks at the end of ContainsPoint.
    /// </summary>
    protected abstract bool PathIsImplementationDefinedGivenApproximateEndpoints { get; }

    /// <summary>
    /// Empty marks "not yet computed". A line whose computed box is itself empty is recomputed on
    /// every read.
    /// </summary>
    private CylRect cylRect = CylRect.Empty;

    /// <summary>
    /// Invalid marks "not yet computed". A zero length is valid, so it is cached as well.
    /// </summary>
    private Distance length = Distance.Invalid;

    private GeoPoint pointBetween = GeoPoint.Invalid;

    /// <summary>
    /// Cache for the padded box at DefaultEndpointTolerance. Empty means not built yet.
    /// </summary>
    private CylRect boundingBoxIncludingEndpointNeighborhoodsOfRadiusDefaultEndpointCheckTolerance = CylRect.Empty;

    protected GeoLine() { }

    /// <summary>
    /// Every tolerance and angle below is read once, at type initialization, from the embedded
    /// resource table.
    /// </summary>
    internal static readonly Distance DefaultEndpointTolerance =
      Distance.FromMetres(Constants.ReadDouble(4374));
    internal static readonly Distance IntersectionTolerance =
      Distance.FromMetres(Constants.ReadDouble(4382));
    private static readonly Distance SupportCheckTolerance =
      Distance.FromMetres(Constants.ReadDouble(4390));
    protected static readonly GeoPoint NorthPole = GeoPoint.FromGeodetic(
      Angle.FromDegrees(Constants.ReadDouble(4398)), Angle.Zero);
    protected static readonly GeoPoint SouthPole = GeoPoint.FromGeodetic(
      Angle.FromDegrees(Constants.ReadDouble(4406)), Angle.Zero);
    private static readonly Distance CoincidenceTolerance =
      Distance.FromMetres(Constants.ReadDouble(4414));
    protected static readonly Angle AngleNearly180Degrees =
      Angle.FromDegrees(Constants.ReadDouble(4422));
    private static readonly Angle NarrowLonRange =
      Angle.FromDegrees(Constants.ReadDouble(4430));
    private static readonly Angle PolarLatitude =
      Angle.FromDegrees(Constants.ReadDouble(4438));
    private static readonly Angle HalfTurn =
      Angle.FromDegrees(Constants.ReadDouble(4446));
    private static readonly Angle FullTurn =
      Angle.FromDegrees(Constants.ReadDouble(4454));
    /// <summary>
    /// Defined as a table factor times NarrowLonRange, so changing NarrowLonRange also moves this
    /// limit.
    /// </summary>
    private static readonly Angle WideLonRange =
      Constants.ReadDouble(4462) * NarrowLonRange;
    /// <summary>
    /// ClassifyBearing tests these bearing limits in this order, and PointIsBetweenEnds also uses
    /// SideBearingLimit.
    /// </summary>
    private static readonly Bearing SideBearingLimit =
      Bearing.FromDegrees(Constants.ReadDouble(4470));
    private static readonly Bearing HeadingTolerance =
      Bearing.FromDegrees(Constants.ReadDouble(4478));
    private static readonly Bearing OppositeBearing =
      Bearing.FromDegrees(Constants.ReadDouble(4486));
    private static readonly Bearing MaxBearing =
      Bearing.FromDegrees(Constants.ReadDouble(4494));

    /// <summary>
    /// Lazy: the first read calls CalcBoundingBox_Internal and stores the result. Later reads
    /// return the stored box.
    /// </summary>
    public CylRect BoundingBox
    {
        get { return cylRect.IsEmpty ? cylRect = CalcBoundingBox_Internal() : cylRect; }
    }

    /// <summary>
    /// Lazy like BoundingBox. It measures Start to End through Length_Internal.
    /// </summary>
    public Distance Length()
    {
      return length.IsValid ? length : length = Length_Internal(Start, End);
    }

    /// <summary>
    /// Caches MidpointOf(Start, End). SubLine1 and SubLine2 share this point, so the two halves
    /// meet exactly.
    /// </summary>
    public GeoPoint BetweenEnds()
    {
      return pointBetween.IsValid
               ? pointBetween : pointBetween = MidpointOf(Start, End);
    }

    /// <remarks>Gets the first half of the way from the starting to the ending
    /// point, producing a new line of this type.</remarks>
    internal GeoLine SubLine1()
    {
      // Each call builds a new line through GeoLineOfThisType, so a subline starts with empty
      // caches of its own.
      return GeoLineOfThisType(Start, BetweenEnds());
    }

    /// <remarks>Gets the second half of the way from the starting to the ending
    /// point, producing a new line of this type.</remarks>
    internal GeoLine SubLine2()
    {
      return GeoLineOfThisType(BetweenEnds(), End);
    }

    /// <summary>
    /// The 0/1 result of CheckSupportsIntersection is compared with a table value, so the sense of
    /// the answer depends on that entry.
    /// </summary>
    public bool SupportsIntersection()
    {
      return (CheckSupportsIntersection() ? 1 : 0) == Constants.ReadInt(3674);
    }

    /// <summary>
    /// If this line supports intersection, the answer is the other line's support. Otherwise it is
    /// a fixed value from the table.
    /// </summary>
    public bool SupportsIntersectionWith(GeoLine other)
    {
      return SupportsIntersection()
        ? other.SupportsIntersection() : Constants.ReadInt(3678) != 0;
    }

    /// <summary>
    /// Passing DefaultEndpointTolerance lets IntersectsWithin use the cached padded bounding box.
    /// </summary>
    public bool Intersects(GeoLine other)
    {
      return IntersectsWithin(other, DefaultEndpointTolerance);
    }

    /// <summary>
    /// Checks in order: support check, padded bounding box rejection, endpoint contact, and only
    /// then a full crossing test.
    /// </summary>
    internal bool IntersectsWithin(GeoLine other, Distance tolerance)
    {
      if (!SupportsIntersectionWith(other))
        throw new ArgumentException(Texts.ReadString(336));

      // The boxes are widened around both endpoints by the tolerance, so lines that stop just
      // short of each other still reach the endpoint test.
      var bounding_box_1 = BoundingBoxIncludingEndpointNeighborhoodsOfRadiusTolerance(tolerance);
      var bounding_box_2 = other.BoundingBoxIncludingEndpointNeighborhoodsOfRadiusTolerance(tolerance);
      if (bounding_box_1.Intersects(ref bounding_box_2) == false)
        // Starters on bounding box intersection...
        return Constants.ReadInt(3682) != 0;
      // The full Crosses test runs only when neither line has an endpoint within tolerance of the
      // other. Any endpoint contact returns a table value.
      if (!HasEndpointOn(other, tolerance) &&
          !other.HasEndpointOn(this, tolerance))
        return Crosses(other);
      return Constants.ReadInt(3686) != 0;
    }

    /// <summary>
    /// Starts both recursion depth counters from table values. The private overload then alternates
    /// bisection between the lines.
    /// </summary>
    internal bool Crosses(GeoLine other)
    {
      if (SupportsIntersectionWith(other) == false)
        throw new ArgumentException(Texts.ReadString(336));
      return Crosses(other, Constants.ReadInt(3690), Constants.ReadInt(3694));
    }

    public IEnumerable<GeoPoint> Intersections(GeoLine other)
    {
      return IntersectionsWithin(other, IntersectionTolerance, DefaultEndpointTolerance);
    }

    /// <summary>
    /// Result order: interior crossings and snapped endpoints of the other line, optionally sorted
    /// by distance from this Start. This Start may be inserted near the front, and this End is
    /// appended. Candidates within intersection_tolerance of one already kept are dropped.
    /// </summary>
    internal IEnumerable<GeoPoint> IntersectionsWithin(
      GeoLine other, Distance intersection_tolerance, Distance endpoint_check_tolerance)
    {
      if (SupportsIntersectionWith(other) == false)
        throw new ArgumentException(Texts.ReadString(336));
      var bounding_box_1 = BoundingBoxIncludingEndpointNeighborhoodsOfRadiusTolerance(endpoint_check_tolerance);
      var bounding_box_2 = other.BoundingBoxIncludingEndpointNeighborhoodsOfRadiusTolerance(endpoint_check_tolerance);
      if (!bounding_box_1.Intersects(ref bounding_box_2))
        return Enumerable.Empty<GeoPoint>();
      // Interior crossings come first. Endpoint contacts are merged in afterwards.
      var intersection_list = CollectIntersectionsWithin(other, intersection_tolerance).ToList();
      // This flag, taken from the table, picks whether the list is sorted along this line. Adding
      // an endpoint of the other line resets it to another table value.
      var adequate_approximation = Constants.ReadInt(3698) != 0;
      // If the other line starts on this line, its closest point here is clamped between this
      // Start and End. It is added only if it is farther than intersection_tolerance from every
      // point already found.
      if (ContainsPoint(other.Start, endpoint_check_tolerance)) {
        var intersection_1 = ClampToLine(PointOfClosestApproach(other.Start));
        if (intersection_list.All(i => i.Distinct(intersection_1, intersection_tolerance))) {
          intersection_list.Add(intersection_1);
          adequate_approximation = Constants.ReadInt(3702) != 0;
        }
      }
      if (ContainsPoint(other.End, endpoint_check_tolerance)) {
        var intersection_2 = ClampToLine(PointOfClosestApproach(other.End));
        if (intersection_list.All(i => i.Distinct(intersection_2, intersection_tolerance))) {
          intersection_list.Add(intersection_2);
          adequate_approximation = Constants.ReadInt(3706) != 0;
        }
      }
      // SortAlongLine orders by distance from this Start, measured along a line of this type.
      if (adequate_approximation)
        intersection_list = SortAlongLine(intersection_list).ToList();
      // This Start lies on the other line. It is inserted at a table index unless the current
      // first point already lies within tolerance of it; only that first point is compared.
      if (other.ContainsPoint(Start, endpoint_check_tolerance)) {
        if (intersection_list.Any()) {
          var head = intersection_list.First();
          if (head.Distinct(Start, intersection_tolerance))
            intersection_list.Insert(Constants.ReadInt(3710), Start);
        }
        else intersection_list.Insert(Constants.ReadInt(3710), Start);
      }
      // This End is appended unless the current last point already lies within tolerance of it.
      if (other.ContainsPoint(End, endpoint_check_tolerance)) {
        if (intersection_list.Any()) {
          var tail = intersection_list.Last();
          if (tail.Distinct(End, intersection_tolerance))
            intersection_list.Add(End);
        }
        else intersection_list.Add(End);
      }
      return intersection_list;
    }

    internal IEnumerable<GeoPoint> CollectIntersections(GeoLine other)
    {
      return CollectIntersectionsWithin(other, IntersectionTolerance);
    }

    /// <summary>
    /// Zero-length lines and coincident lines give an empty sequence. So do pairs that
    /// TrimToOverlap does not report as trimmed, or that no longer cross after trimming. The
    /// remaining pairs go to FindIntersections with depths and a reversed flag taken from the
    /// table.
    /// </summary>
    internal IEnumerable<GeoPoint> CollectIntersectionsWithin(GeoLine other, Distance tolerance)
    {
      if (SupportsIntersectionWith(other) == false)
        throw new ArgumentException(Texts.ReadString(336));
      if (Length() == Distance.Zero || other.Length() == Distance.Zero || Coincides(other))
        return Enumerable.Empty<GeoPoint>();
      GeoLine result1, result2;
      // Each path in TrimToOverlap returns a table value, so which cases reach FindIntersections
      // is set by those entries.
      if (TrimToOverlap(other, out result1, out result2)) {
        if (!result1.Crosses(result2))
          return Enumerable.Empty<GeoPoint>();
        return result1.FindIntersections(result2, tolerance, Constants.ReadInt(3714),
          Constants.ReadInt(3718), Constants.ReadInt(3722) != 0);
      }
      return Enumerable.Empty<GeoPoint>();
    }

    public IEnumerable<GeoPoint> IntersectionsToLineOrder(IEnumerable<GeoPoint> intersections)
    {
      return intersections.OrderBy(ProjectedDistance);
    }

    public IEnumerable<T> IntersectionsToLineOrder<T>(
      IEnumerable<T> pointOwners)
      where T : IPointOwner
    {
      return pointOwners.OrderBy(owner => ProjectedDistanceOf(owner));
    }

    internal IEnumerable<GeoPoint> SortAlongLine(IEnumerable<GeoPoint> intersections)
    {
      return intersections.OrderBy(DistanceFromStart);
    }

    /// <summary>
    /// Delegates to the overload that takes a tolerance, passing SupportCheckTolerance.
    /// </summary>
    private bool CheckSupportsIntersection()
    {
      return
        CheckSupportsIntersection(SupportCheckTolerance);
    }

    /// <summary>
    /// Decides whether both lines trace the same path within CoincidenceTolerance. Shapes must
    /// match. Then this Start and this End must each either match an endpoint of the other line or
    /// lie within tolerance of their closest point on it.
    /// </summary>
    private bool Coincides(GeoLine other)
    {
      if (Shape != other.Shape)
        return Constants.ReadInt(3730) != 0;
      // When Start matches neither endpoint of the other line, start_on_other is settled by
      // distance instead. That distance is measured along a rhumb line whatever this line's type
      // is.
      var start_is_endpoint = Start.Distinct(other.Start, CoincidenceTolerance)
        ? (Start.Distinct(other.End, CoincidenceTolerance) ? 1 : 0) == Constants.ReadInt(3734)
        : Constants.ReadInt(3738) != 0;
      bool start_on_other;
      if (start_is_endpoint)
        start_on_other = Constants.ReadInt(3742) != 0;
      else {
        var closest_to_start = other.PointOfClosestApproach(Start);
        start_on_other = new GeoLine_Rhumb(Start, closest_to_start).Length() < CoincidenceTolerance;
      }
      if (!start_on_other)
        return Constants.ReadInt(3746) != 0;
      // End matching either endpoint of the other line returns a table value before any
      // closest-approach check.
      if (!End.Distinct(other.Start, CoincidenceTolerance) ||
          !End.Distinct(other.End, CoincidenceTolerance))
        return Constants.ReadInt(3750) != 0;
      var closest_to_end = other.PointOfClosestApproach(End);
      return new GeoLine_Rhumb(End, closest_to_end).Length() < CoincidenceTolerance;
    }

    /// <summary>
    /// Both out values are always assigned. Trimming happens only when ShouldTrimToOverlap
    /// holds.
    /// </summary>
    private void ObtainSublines(GeoLine other, out GeoLine subline1,
      out GeoLine subline2)
    {
      // TrimToOverlap assigns both outputs on every path, so this method always hands back usable
      // lines.
      if (ShouldTrimToOverlap(other))
        TrimToOverlap(other, out subline1, out subline2);
      else {
        subline1 = this;
        subline2 = other;
      }
    }

    /// <summary>
    /// Works in integer ICU units. separation is the smallest of the two longitude spans and the
    /// two cross gaps between the boxes. Example: this box West 0, East 400 and the other West 300,
    /// East 600 give spans 400 and 300 and cross gaps 100 and 600, so separation is 100. west_gap
    /// is 300 and east_gap is 200. Integer division is used against the table divisors.
    /// </summary>
    private bool ShouldTrimToOverlap(GeoLine other)
    {
      var proximity_list = new List<long>();
      proximity_list.Add(BoundingBox.LonRangeICU);
      proximity_list.Add(other.BoundingBox.LonRangeICU);
      proximity_list.Add(Math.Abs(BoundingBox.EastICU - other.BoundingBox.WestICU));
      proximity_list.Add(Math.Abs(BoundingBox.WestICU - other.BoundingBox.EastICU));
      var separation = proximity_list.Min();
      var west_gap = Math.Abs(BoundingBox.WestICU - other.BoundingBox.WestICU);
      var east_gap = Math.Abs(BoundingBox.EastICU - other.BoundingBox.EastICU);
      // Only when the west edges are close compared with separation does the east-edge gap decide.
      // Otherwise a table value is returned.
      if (west_gap <= separation / Constants.ReadInt(3754))
      {
        return east_gap > separation / Constants.ReadInt(3758);
      }
      return Constants.ReadInt(3762) != 0;
    }

    /// <summary>
    /// Cuts one or both lines at meridians so that they cover only their shared longitudes. Lines
    /// whose spans are both below WideLonRange, or whose boxes do not overlap, are returned
    /// unchanged. Narrow lines, with spans below NarrowLonRange, are kept whole or widened by
    /// NarrowLonRange before a cut is taken.
    /// </summary>
    private bool TrimToOverlap(GeoLine other, out GeoLine result1, out GeoLine result2)
    {
      var bounding_box_1 = BoundingBox;
      var intersection = bounding_box_1.Intersection(other.BoundingBox);
      if (intersection.Any() == false) {
        result1 = this;
        result2 = other;
        return Constants.ReadInt(3766) != 0;
      }
      bounding_box_1 = BoundingBox;
      if (bounding_box_1.LonRange < WideLonRange) {
        var bounding_box = other.BoundingBox;
        if (bounding_box.LonRange < WideLonRange) {
          result1 = this;
          result2 = other;
          return Constants.ReadInt(3770) != 0;
        }
      }
      // The reference longitude is built from the first overlap piece's west and east edges (their
      // sum over a table divisor) plus HalfTurn.
      var value = intersection.First();
      var east_west_middle = Angle.FromDegrees((value.WestDegrees +
        value.EastDegrees) / Constants.ReadDouble(3774)) + HalfTurn;
      // Holds the west and east edges of both boxes. Each edge is tagged with a flag from the
      // table, and those flags later tell whose edge sits at which sorted position.
      var east_west = new List<(Angle value, bool inParticular)>();
      east_west.Add((Angle.FromDegrees(BoundingBox.WestDegrees), Constants.ReadInt(3782) != 0));
      east_west.Add((Angle.FromDegrees(BoundingBox.EastDegrees), Constants.ReadInt(3786) != 0));
      east_west.Add((Angle.FromDegrees(other.BoundingBox.WestDegrees), Constants.ReadInt(3790) != 0));
      east_west.Add((Angle.FromDegrees(other.BoundingBox.EastDegrees), Constants.ReadInt(3794) != 0));
      for (var i = Constants.ReadInt(3798); i < Constants.ReadInt(3806); i += Constants.ReadInt(3802)) {
        // Each edge is raised by whole turns until it is no lower than the reference. The sort
        // then orders the edges around the circle starting from the reference, with no wrap-around
        // seam.
        while (east_west[i].value < east_west_middle) {
          east_west[i] = (east_west[i].value + FullTurn, east_west[i].inParticular);
        }
      }
      // Sorting ascending by value; the comparator's return codes come from the table.
      east_west.Sort((t1, t2) => {
        if (t1.value == t2.value) return Constants.ReadInt(12144);
        else if (t1.value < t2.value) return Constants.ReadInt(12140);
        else                          return Constants.ReadInt(12136);
      });
      for (var i = Constants.ReadInt(3810); i < Constants.ReadInt(3818); i += Constants.ReadInt(3814)) {
        // After sorting, values are lowered back to at most FullTurn so they can be used as
        // ordinary longitudes again.
        while (east_west[i].value > FullTurn) {
          east_west[i] = (east_west[i].value - FullTurn, east_west[i].inParticular);
        }
      }
      var separation_x = BoundingBox.LonRange < NarrowLonRange;
      var separation_y = other.BoundingBox.LonRange < NarrowLonRange;
      // The tags at two table-chosen sorted positions pick the branch. A match means one line is
      // cut at both meridians of an overlap rectangle. A mismatch means meridian cuts on one or
      // both lines.
      if (east_west[Constants.ReadInt(3822)].inParticular == east_west[Constants.ReadInt(3826)].inParticular) {
        if (east_west[Constants.ReadInt(3830)].inParticular) {
          if (other.BoundingBox.LonRange < WideLonRange) {
            result1 = this;
            result2 = other;
            return Constants.ReadInt(3834) != 0;
          }
          CylRect rect_1;
          // A narrow line's box is widened by NarrowLonRange on each side before it is
          // intersected. WrapAngle brings the shifted longitudes back into range.
          if (!separation_x) rect_1 = BoundingBox;
          else {
            var bounding_box = BoundingBox;
            rect_1 = new CylRect(
              GeoPoint.FromGeodetic(
                Angle.FromDegrees(bounding_box.NorthGeodeticDegrees),
                WrapAngle(Angle.FromDegrees(bounding_box.WestDegrees) - NarrowLonRange)),
              GeoPoint.FromGeodetic(
                Angle.FromDegrees(bounding_box.SouthGeodeticDegrees),
                WrapAngle(Angle.FromDegrees(bounding_box.EastDegrees) + NarrowLonRange)));
          }
          // Only the first piece of the rectangle intersection is used.
          var rect_2 = rect_1.Intersection(other.BoundingBox).First();
          result1 = this;
          result2 = other.CutAtMeridians(in rect_2);
        }
        else {
          if (BoundingBox.LonRange < WideLonRange) {
            result1 = this;
            result2 = other;
            return Constants.ReadInt(3838) != 0;
          }
          CylRect rect_3;
          if (!separation_y) rect_3 = other.BoundingBox;
          else {
            var boundingBox = other.BoundingBox;
            rect_3 = new CylRect(
              GeoPoint.FromGeodetic(
                Angle.FromDegrees(boundingBox.NorthGeodeticDegrees),
                WrapAngle(Angle.FromDegrees(boundingBox.WestDegrees) - NarrowLonRange)),
              GeoPoint.FromGeodetic(
                Angle.FromDegrees(boundingBox.SouthGeodeticDegrees),
                WrapAngle(Angle.FromDegrees(boundingBox.EastDegrees) + NarrowLonRange)));
          }
          var rect_4 = rect_3.Intersection(BoundingBox).First();
          result1 = CutAtMeridians(in rect_4);
          result2 = other;
        }
      }
      else {
        if (east_west[Constants.ReadInt(3842)].inParticular == east_west[Constants.ReadInt(3846)].inParticular) {
          // A band from PolarLatitude down to -PolarLatitude, spanning two sorted edges plus
          // NarrowLonRange on each side. Each line that is not narrow is cut to this band.
          var mutual_separation = new CylRect(
            GeoPoint.FromGeodetic(PolarLatitude,
              WrapAngle(east_west[Constants.ReadInt(3850)].value - NarrowLonRange)),
            GeoPoint.FromGeodetic(-PolarLatitude,
              WrapAngle(east_west[Constants.ReadInt(3854)].value + NarrowLonRange)));
          if (separation_x) result1 = this;
          else {
            var intersection_x = mutual_separation.Intersection(BoundingBox).First();
            result1 = CutAtMeridians(in intersection_x);
          }
          if (separation_y) result2 = other;
          else {
            var intersection_y = mutual_separation.Intersection(other.BoundingBox).First();
            result2 = other.CutAtMeridians(in intersection_y);
          }
        }
        else {
          // Each line that is not narrow is cut at a single meridian of the other line's box;
          // which meridian depends on the tag at a table-chosen position.
          if (east_west[Constants.ReadInt(3858)].inParticular) {
            if (!separation_x) {
              var boundingBox = other.BoundingBox;
              result1 = CutAtEastMeridian(in boundingBox);
            }
            else result1 = this;
            if (!separation_y) {
              var boundingBox = BoundingBox;
              result2 = other.CutAtWestMeridian(in boundingBox);
            }
            else result2 = other;
          }
          else {
            if (!separation_x) {
              var boundingBox = other.BoundingBox;
              result1 = CutAtWestMeridian(in boundingBox);
            }
            else result1 = this;
            if (!separation_y) {
              var boundingBox = BoundingBox;
              result2 = other.CutAtEastMeridian(in boundingBox);
            }
            else result2 = other;
          }
        }
      }
      return Constants.ReadInt(3862) != 0;
    }

    /// <summary>
    /// Finds where this line crosses the west and east meridians of cylRect and returns the piece
    /// between them. The crossing nearer to Start, measured along this line type, becomes the new
    /// start, so direction is kept. Example: crossings 10 km and 50 km from Start give a piece
    /// running from the 10 km point to the 50 km point.
    /// </summary>
    private GeoLine CutAtMeridians(in CylRect cylRect)
    {
      var west = IntersectionWithMeridianAt(Angle.FromDegrees(cylRect.WestDegrees));
      var east = IntersectionWithMeridianAt(Angle.FromDegrees(cylRect.EastDegrees));
      var west_dominant = GeoLineOfThisType(Start, west).Length() <
        GeoLineOfThisType(Start, east).Length();
      return GeoLineOfThisType(west_dominant ? west : east,
        west_dominant ? east : west);
    }

    /// <summary>
    /// Keeps the piece on one side of the west meridian. If Start is farther in longitude from the
    /// box's east edge than End is, the piece runs from the crossing to End; otherwise it runs from
    /// Start to the crossing.
    /// </summary>
    private GeoLine CutAtWestMeridian(in CylRect cylRect)
    {
      var west = IntersectionWithMeridianAt(Angle.FromDegrees(cylRect.WestDegrees));
      var west_dominant =
        AbsoluteLongitudeDifference(Start.Lon, Angle.FromDegrees(cylRect.EastDegrees)) >
        AbsoluteLongitudeDifference(End.Lon, Angle.FromDegrees(cylRect.EastDegrees));
      return GeoLineOfThisType(west_dominant ? west : Start,
        west_dominant ? End : west);
    }

    /// <summary>
    /// Mirror of CutAtWestMeridian, measured against the box's west edge. If Start is the farther
    /// endpoint the piece runs from the crossing to End; otherwise from Start to the crossing.
    /// </summary>
    private GeoLine CutAtEastMeridian(in CylRect cylRect)
    {
      var east = IntersectionWithMeridianAt(Angle.FromDegrees(cylRect.EastDegrees));
      var east_dominant =
        AbsoluteLongitudeDifference(Start.Lon, Angle.FromDegrees(cylRect.WestDegrees)) >
        AbsoluteLongitudeDifference(End.Lon, Angle.FromDegrees(cylRect.WestDegrees));
      return GeoLineOfThisType(!east_dominant ? Start : east,
        !east_dominant ? east : End);
    }

    /// <summary>
    /// Normalizes the angle by converting it through Bearing and back.
    /// </summary>
    private static Angle WrapAngle(Angle angle)
    {
      return (Angle)(Bearing)angle;
    }

    /// <summary>
    /// Normalizes through Bearing, then subtracts FullTurn from anything above HalfTurn, so the
    /// difference comes out signed.
    /// </summary>
    protected static Angle LongitudeDifference(Angle longitude1, Angle longitude2)
    {
      var angle = (Angle)(Bearing)(longitude1 - longitude2);
      if (angle > HalfTurn) angle -= FullTurn;
      return angle;
    }

    protected static Angle AbsoluteLongitudeDifference(Angle longitude1, Angle longitude2)
    {
      return (Angle) ((Bearing) (longitude1 - longitude2)).Abs();
    }

    /// <summary>
    /// The default tolerance reuses the cached property. Any other tolerance builds the union of
    /// BoundingBox and rectangles of that radius around Start and End anew on each call.
    /// </summary>
    private CylRect BoundingBoxIncludingEndpointNeighborhoodsOfRadiusTolerance(Distance tolerance)
    {
      if (tolerance.Identical(DefaultEndpointTolerance))
        return BoundingBoxIncludingEndpointNeighborhoodsOfRadiusDefaultEndpointCheckTolerance;
      var rect = BoundingBox;
      var point1 = new CylRect(new SPoint(Start), tolerance);
      rect = rect.Union(ref point1);
      var point2 = new CylRect(new SPoint(End), tolerance);
      return rect.Union(ref point2);
    }

    /// <summary>
    /// Built once and then returned. It uses the same construction as the uncached path with
    /// DefaultEndpointTolerance.
    /// </summary>
    public CylRect BoundingBoxIncludingEndpointNeighborhoodsOfRadiusDefaultEndpointCheckTolerance
    {
      get
      {
        if (boundingBoxIncludingEndpointNeighborhoodsOfRadiusDefaultEndpointCheckTolerance.IsEmpty) {
          var rect = BoundingBox;
          var point1 = new CylRect(new SPoint(Start), DefaultEndpointTolerance);
          rect = rect.Union(ref point1);
          var point2 = new CylRect(new SPoint(End), DefaultEndpointTolerance);
          boundingBoxIncludingEndpointNeighborhoodsOfRadiusDefaultEndpointCheckTolerance = rect.Union(ref point2);
        }
        return boundingBoxIncludingEndpointNeighborhoodsOfRadiusDefaultEndpointCheckTolerance;
      }
    }

    /// <summary>
    /// Answers whether the two lines cross. It rejects on boxes, trims to the overlap, and tries
    /// the endpoint-side test. Then it bisects the other line while it is under its depth limit or
    /// not rhumb-approximable, and after that this line under the same rule. At the bottom both
    /// pieces are replaced by rhumb lines and the endpoint-side test is applied.
    /// </summary>
    private bool Crosses(GeoLine other, int depth_this, int depth_other)
    {
      GeoLine result1, result2;
      var boundingBox = BoundingBox;
      var cylRect = other.BoundingBox;
      if (boundingBox.Intersects(ref cylRect) == false)
        return Constants.ReadInt(3866) != 0;
      ObtainSublines(other, out result1, out result2);
      // A passing endpoint-side test settles the answer immediately with a table value.
      if (result1.IntersectionIsOppositeSideEndpointsPrinciple(result2))
        return Constants.ReadInt(3870) != 0;
      if (result1.Shape == result2.Shape && result1.ObeysOppositeSideEndpointsPrinciple)
        return Constants.ReadInt(3874) != 0;
      // The recursive call puts the bisected piece in the receiver position and swaps the depth
      // arguments. The next level therefore checks the other line's depth first, and bisection
      // alternates between the two lines.
      if (depth_other < result2.MaxRecursionDepth ||
          !result2.RhumbApproximationIsValidForIntersections()) {
        // The first half is tried first; if it crosses, the second half is never examined.
        if (result2.SubLine1().Crosses(result1, depth_other + Constants.ReadInt(3878), depth_this))
          return Constants.ReadInt(3886) != 0;
        return result2.SubLine2().Crosses(result1, depth_other + Constants.ReadInt(3882), depth_this);
      }
      if (depth_this < MaxRecursionDepth ||
          !result1.RhumbApproximationIsValidForIntersections()) {
        if (result1.SubLine1().Crosses(result2, depth_this + Constants.ReadInt(3890), depth_other))
          return Constants.ReadInt(3898) != 0;
        return result1.SubLine2().Crosses(result2, depth_this + Constants.ReadInt(3894), depth_other);
      }
      // Reached only when both lines are at their depth limits and both allow the rhumb
      // approximation.
      var rhumb_1 = result1.AsRhumb();
      var rhumb_2 = result2.AsRhumb();
      return rhumb_1.IntersectionIsOppositeSideEndpointsPrinciple(rhumb_2);
    }

    /// <summary>
    /// Reuses this line when it is already a rhumb line. Otherwise it builds a rhumb line between
    /// the same endpoints.
    /// </summary>
    private GeoLine_Rhumb AsRhumb()
    {
      var rhumb = this as GeoLine_Rhumb;
      return rhumb ?? new GeoLine_Rhumb(Start, End);
    }

    /// <summary>
    /// Returns crossing points sorted along the line named by reversed: other when it is set, this
    /// when it is not. The endpoint-side test picks the search. A passing test leads to bisection
    /// when endpoints straddle a latitude threshold, or else to a single halving search. A failing
    /// test leads to cutting the other line into parts, and with no crossing part to endpoint and
    /// midpoint proximity.
    /// </summary>
    private List<GeoPoint> FindIntersections(GeoLine other, Distance tolerance,
      int depth_this, int depth_other, bool reversed)
    {
      if (IntersectionIsOppositeSideEndpointsPrinciple(other)) {
        if (depth_other < other.MaxRecursionDepth) {
          // The split loop runs only when the other line's endpoints lie on opposite sides of a
          // table latitude.
          var start_north = other.Start.LatGeodetic.Degrees > Constants.ReadDouble(3902);
          if (start_north != (other.End.LatGeodetic.Degrees > Constants.ReadDouble(3910))) {
            var between = other.BetweenEnds();
            var step = Constants.ReadInt(3918);
            List<GeoPoint> list_1, list_2;
            // The split point starts at the midpoint. While the count test on the points found is
            // zero, it moves to the midpoint between Start and the current split point, halving
            // its distance from Start on each pass, until it lies within tolerance of Start. After
            // the first pass the depth increment comes from a second table entry.
            do {
              var sub_line_1 = other.GeoLineOfThisType(other.Start, between);
              var sub_line_2 = other.GeoLineOfThisType(between, other.End);
              // Roles swap in the recursive call, so reversed is re-derived through a table
              // comparison to keep naming the line whose order is wanted.
              list_1 = sub_line_1.Crosses(this, depth_other + step, depth_this)
                ? sub_line_1.FindIntersections(this, tolerance, depth_other + step, depth_this,
                    (reversed ? 1 : 0) == Constants.ReadInt(3922))
                : new List<GeoPoint>();
              list_2 = sub_line_2.Crosses(this, depth_other + step, depth_this)
                ? sub_line_2.FindIntersections(this, tolerance, depth_other + step, depth_this,
                    (reversed ? 1 : 0) == Constants.ReadInt(3926))
                : new List<GeoPoint>();
              between = other.MidpointOf(other.Start, between);
              step = Constants.ReadInt(3930);
            } while ((list_1.Count + list_2.Count) % Constants.ReadInt(3934) == 0 &&
                     other.Start.Distinct(between, tolerance));
            // Points found with the other line as receiver are projected onto this line through
            // PointOfClosestApproach.
            var list_3 = list_1.Concat(list_2).Select(PointOfClosestApproach).ToList();
            return (reversed ? other : this).SortAlongLine(list_3).ToList();
          }
        }
        // Same split loop, now on this line. Here the found points are not projected, because this
        // line stays the receiver.
        if (depth_this < MaxRecursionDepth) {
          var start_north = Start.LatGeodetic.Degrees > Constants.ReadDouble(3938);
          if (start_north != (End.LatGeodetic.Degrees > Constants.ReadDouble(3946))) {
            var between1 = BetweenEnds();
            var num = Constants.ReadInt(3954);
            List<GeoPoint> list1, list2;
            do {
              var line1 = GeoLineOfThisType(Start, between1);
              var line2 = GeoLineOfThisType(between1, End);
              list1 = line1.Crosses(other, depth_this + num, depth_other)
                ? line1.FindIntersections(other, tolerance, depth_this + num, depth_other, reversed)
                : new List<GeoPoint>();
              list2 = line2.Crosses(other, depth_this + num, depth_other)
                ? line2.FindIntersections(other, tolerance, depth_this + num, depth_other, reversed)
                : new List<GeoPoint>();
              between1 = MidpointOf(Start, between1);
              num = Constants.ReadInt(3958);
            } while ((list1.Count + list2.Count) % Constants.ReadInt(3962) == 0 &&
                     Start.Distinct(between1, tolerance));
            var list = list1.Concat(list2).ToList();
            return (reversed ? other : this).SortAlongLine(list).ToList();
          }
        }
        // With no straddling split available, one point is found by halving.
        return new List<GeoPoint> {
          FindOneIntersection(other, tolerance, depth_this, depth_other, reversed)
        };
      }
      // The other line is cut into a leading and a trailing part at fractions of its length from
      // the table. EndFrom steps along HeadingStart from other.Start.
      var first_part = other.GeoLineOfThisType(other.Start,
        other.EndFrom(other.Start, other.HeadingStart, Constants.ReadDouble(3966) * other.Length()));
      var second_part = other.GeoLineOfThisType(
        other.EndFrom(other.Start, other.HeadingStart, Constants.ReadDouble(3974) * other.Length()),
        other.End);
      var first_crosses = first_part.Crosses(this, depth_other, depth_this);
      var second_crosses = second_part.Crosses(this, depth_other, depth_this);
      // Both parts cross, so one point is taken from each. Sorting is applied only when reversed
      // is false.
      if (first_crosses & second_crosses) {
        var both = new List<GeoPoint> {
          first_part.FindOneIntersection(this, tolerance, depth_other, depth_this,
            (reversed ? 1 : 0) == Constants.ReadInt(3982)),
          second_part.FindOneIntersection(this, tolerance, depth_other, depth_this,
            (reversed ? 1 : 0) == Constants.ReadInt(3986))
        };
        if (!reversed)
          both = SortAlongLine(both).ToList();
        return both;
      }
      // A middle part between two more table fractions catches a crossing that lies near the cut
      // points.
      var middle_start = other.EndFrom(other.Start, other.HeadingStart,
        Constants.ReadDouble(3990) * other.Length());
      var middle_end = other.EndFrom(other.Start, other.HeadingStart,
        Constants.ReadDouble(3998) * other.Length());
      var middle_part = other.GeoLineOfThisType(middle_start, middle_end);
      // The middle part crosses: the search widens to Start→middle_end or middle_start→End when
      // the leading or trailing part also crossed. Otherwise it narrows to the middle part alone.
      if (middle_part.Crosses(this, depth_other, depth_this)) {
        if (first_crosses)
          return other.GeoLineOfThisType(other.Start, middle_end).FindIntersections(this, tolerance,
            depth_other, depth_this, (reversed ? 1 : 0) == Constants.ReadInt(4006));
        if (second_crosses)
          return other.GeoLineOfThisType(middle_start, other.End).FindIntersections(this, tolerance,
            depth_other, depth_this, (reversed ? 1 : 0) == Constants.ReadInt(4010));
        return middle_part.FindIntersections(this, tolerance, depth_other, depth_this,
          (reversed ? 1 : 0) == Constants.ReadInt(4014));
      }
      if (first_crosses)
        return first_part.FindIntersections(this, tolerance, depth_other, depth_this,
          (reversed ? 1 : 0) == Constants.ReadInt(4018));
      if (second_crosses)
        return second_part.FindIntersections(this, tolerance, depth_other, depth_this,
          (reversed ? 1 : 0) == Constants.ReadInt(4022));
      // No part crosses. Endpoints, and the other line's midpoint, that lie within
      // CoincidenceTolerance of the opposite line become candidates. When reversed, each is
      // expressed as a point on the other line.
      var candidates = new List<GeoPoint>();
      if (other.ContainsPoint(Start, CoincidenceTolerance))
        candidates.Add(reversed ? other.PointOfClosestApproach(Start) : Start);
      if (other.ContainsPoint(End, CoincidenceTolerance))
        candidates.Add(reversed ? other.PointOfClosestApproach(End) : End);
      if (ContainsPoint(other.Start, CoincidenceTolerance))
        candidates.Add(reversed ? other.Start : PointOfClosestApproach(other.Start));
      if (ContainsPoint(other.BetweenEnds(), CoincidenceTolerance))
        candidates.Add(reversed ? other.BetweenEnds() : PointOfClosestApproach(other.BetweenEnds()));
      if (ContainsPoint(other.End, CoincidenceTolerance))
        candidates.Add(reversed ? other.End : PointOfClosestApproach(other.End));
      // Walks the list comparing each candidate with its predecessor and removes any within
      // tolerance of it. The index advances only when nothing is removed, so runs of
      // near-duplicates collapse.
      var index = Constants.ReadInt(4026);
      while (index < candidates.Count) {
        if (GeoLineOfThisType(candidates[index - Constants.ReadInt(4030)], candidates[index]).Length() < tolerance)
          candidates.RemoveAt(index);
        else
          index += Constants.ReadInt(4034);
      }
      return (reversed ? other : this).SortAlongLine(candidates).ToList();
    }

    /// <summary>
    /// Returns the first crossing found by halving. HalveToIntersectionOrNearest is used only when
    /// that search ends without a valid point.
    /// </summary>
    private GeoPoint FindOneIntersection(GeoLine other, Distance tolerance,
      int depth_this, int depth_other, bool reversed)
    {
      // The stop flag comes from the table. An invalid result from the first search falls back to
      // the search that always yields a point.
      var point = HalveToIntersection(other, tolerance, depth_this,
        depth_other, Constants.ReadInt(4038) != 0, reversed);
      return point.IsValid ? point : HalveToIntersectionOrNearest(other, tolerance, depth_this,
        depth_other, reversed);
    }

    /// <summary>
    /// Halves the argument line and recurses with the chosen half as receiver, so the two lines
    /// shrink alternately. The length check runs only on calls where reversed is false. A line
    /// shorter than tolerance returns its Start when stop is set or it still crosses; otherwise it
    /// returns GeoPoint.Invalid.
    /// </summary>
    private GeoPoint HalveToIntersection(
      GeoLine other, Distance tolerance, int depth_this, int depth_other, bool stop,
      bool reversed)
    {
      if (!reversed)
      {
        if (Length() < tolerance)
        {
          if (stop || Crosses(other, depth_this, depth_other))
            return Start;
          return GeoPoint.Invalid;
        }
      }
      var first_half = other.SubLine1();
      if (first_half.Crosses(this, depth_other + Constants.ReadInt(4042), depth_this))
        return first_half.HalveToIntersection(this, tolerance,
          depth_other + Constants.ReadInt(4046), depth_this, Constants.ReadInt(4050) != 0,
          (reversed ? 1 : 0) == Constants.ReadInt(4054));
      // The second half is used without testing it when the first half does not cross.
      return other.SubLine2().HalveToIntersection(this, tolerance,
        depth_other + Constants.ReadInt(4058), depth_this, Constants.ReadInt(4062) != 0,
        (reversed ? 1 : 0) == Constants.ReadInt(4066));
    }

    /// <summary>
    /// Like HalveToIntersection, but it tests both halves. When neither crosses, it returns the
    /// best of five candidate pairings instead of failing.
    /// </summary>
    private GeoPoint HalveToIntersectionOrNearest(GeoLine other, Distance tolerance,
      int depth_this, int depth_other, bool reversed)
    {
      if (!reversed) {
        if (Length() < tolerance)
          return Start;
      }
      var first_half = other.SubLine1();
      var second_half = other.SubLine2();
      if (first_half.Crosses(this, depth_other + Constants.ReadInt(4070), depth_this))
        return first_half.HalveToIntersectionOrNearest(this, tolerance,
          depth_other + Constants.ReadInt(4074), depth_this,
          (reversed ? 1 : 0) == Constants.ReadInt(4078));
      if (second_half.Crosses(this, depth_other + Constants.ReadInt(4082), depth_this))
        return second_half.HalveToIntersectionOrNearest(this, tolerance,
          depth_other + Constants.ReadInt(4086), depth_this,
          (reversed ? 1 : 0) == Constants.ReadInt(4090));
      // The five pairings are this Start and this End against the other line, and the other line's
      // Start, midpoint and End against this line. Each pairing's gap is measured along a rhumb
      // line.
      var point2_1 = other.PointOfClosestApproach(Start);
      var point2_2 = other.PointOfClosestApproach(End);
      var point1_1 = PointOfClosestApproach(other.Start);
      var point1_mid = PointOfClosestApproach(other.BetweenEnds());
      var point1_2 = PointOfClosestApproach(other.End);
      var list = new List<Distance> {
        new GeoLine_Rhumb(Start, point2_1).Length(),
        new GeoLine_Rhumb(End, point2_2).Length(),
        new GeoLine_Rhumb(other.Start, point1_1).Length(),
        new GeoLine_Rhumb(other.BetweenEnds(), point1_mid).Length(),
        new GeoLine_Rhumb(other.End, point1_2).Length()
      };
      // The smallest gap picks the case, and reversed picks which line the returned point lies on.
      // Example: if this End is closest, index 1 returns End, or its closest point on the other
      // line when reversed is set.
      switch (list.IndexOf(list.Min())) {
        case 0:
          return !reversed ? Start : point2_1;
        case 1:
          return !reversed ? End : point2_2;
        case 2:
          return !reversed ? point1_1 : other.Start;
        case 3:
          return !reversed ? point1_mid :
            other.BetweenEnds();
        case 4:
          return !reversed ? point1_2 : other.End;
        default:
          throw new Exception(Texts.ReadString(451));
      }
    }

    /// <summary>
    /// Checks Start first. When Start lies on the other line, a table value is returned without
    /// looking at End.
    /// </summary>
    private bool HasEndpointOn(GeoLine other, Distance tolerance)
    {
      if (!other.ContainsPoint(Start, tolerance))
        return other.ContainsPoint(End, tolerance);
      return Constants.ReadInt(4094) != 0;
    }

    /// <summary>
    /// Rejects the point with cheap tests first: the line's box against a small rectangle around
    /// the point, then the distance to its closest point on the line. Next it rejects points whose
    /// closest point lies beyond the ends. For line types whose path depends on the implementation,
    /// each half around the midpoint is also checked with one metre of slack.
    /// </summary>
    private bool ContainsPoint(GeoPoint endpoint, Distance tolerance)
    {
      if (!endpoint.Distinct(Start, tolerance) || !endpoint.Distinct(End, tolerance))
        return Constants.ReadInt(4098) != 0;
      // The tolerance is converted to a table unit, scaled by two table factors, and truncated to
      // an integer ICU inflation count.
      int num = (int) (tolerance.Value((Distance.Units) Constants.ReadInt(4102)) /
        Constants.ReadDouble(4106) * Constants.ReadDouble(4114));
      var rect = new CylRect(endpoint).Inflate_ICU(num, num);
      // An inflated rectangle that reaches the latitude limit keeps its north and south edges, but
      // its longitudes are replaced by table values.
      if (rect.NorthICU == ICU.MaxLat || rect.SouthICU == -ICU.MaxLat)
        rect = new CylRect(rect.NorthGeodeticDegrees,
               rect.SouthGeodeticDegrees, Constants.ReadDouble(4122), Constants.ReadDouble(4130),
               (AngleUnits) Constants.ReadInt(4138));
      if (!BoundingBox.Intersects(ref rect))
        return Constants.ReadInt(4142) != 0;
      var closestApproach = PointOfClosestApproach(endpoint);
      if (endpoint.Distinct(closestApproach, tolerance))
        return Constants.ReadInt(4146) != 0;
      var fromStart = GeoLineOfThisType(closestApproach, Start).Length();
      var fromEnd = GeoLineOfThisType(closestApproach, End).Length();
      // Detour test. Example: on a 100 km line, a closest point 5 km past End gives 105 + 5 = 110
      // km, which exceeds 100 km plus the slack, so it is rejected.
      if (fromStart + fromEnd > Length() + Distance.FromMetres(Constants.ReadDouble(4150)))
        return Constants.ReadInt(4158) != 0;
      if (!PathIsImplementationDefinedGivenApproximateEndpoints)
        return Constants.ReadInt(4162) != 0;
      var point2 = BetweenEnds();
      var b = GeoLineOfThisType(closestApproach, point2).Length();
      var c = GeoLineOfThisType(Start, point2).Length();
      // c is the length from Start to the midpoint, so d is the remaining length from the midpoint
      // to End.
      var d = Length() - c;
      if (fromStart + b > c + Distance.Metre)
        return Constants.ReadInt(4166) != 0;
      if (b + fromEnd > d + Distance.Metre)
        return Constants.ReadInt(4170) != 0;
      return Constants.ReadInt(4174) != 0;
    }

    /// <summary>
    /// Points between the ends are returned unchanged. Any other point is replaced by the nearer
    /// endpoint, with ties going to Start.
    /// </summary>
    private GeoPoint ClampToLine(GeoPoint other)
    {
      if (PointIsBetweenEnds(other)) return other;
      var distance1 = GeoLineOfThisType(Start, other).Length();
      var distance2 = GeoLineOfThisType(End, other).Length();
      return distance1 <= distance2 ? Start : End;
    }

    /// <summary>
    /// A point counts as between the ends when the bearing to it from Start stays within
    /// SideBearingLimit of HeadingStart. The bearing from End must also stay within that limit of
    /// the reciprocal of HeadingEnd. Points identical to an endpoint return a table value.
    /// </summary>
    private bool PointIsBetweenEnds(GeoPoint point)
    {
      if (point.Identical(Start) || point.Identical(End))
        return Constants.ReadInt(4178) != 0;
      var headingFrom = HeadingFrom(Start, point);
      var bearing = HeadingFrom(End, point);
      var peak = (headingFrom - HeadingStart).Abs();
      var valley = (bearing - HeadingEnd.Reciprocal()).Abs();
      if (peak < SideBearingLimit)
        return valley < SideBearingLimit;
      return Constants.ReadInt(4182) != 0;
    }

    /// <summary>
    /// Both directions are tested. When the first test reports touching, the second is skipped.
    /// </summary>
    private bool IntersectionIsOppositeSideEndpointsPrinciple(GeoLine other)
    {
      bool touched;
      if (IntersectionIsOppositeSideEndpointsPrinciple(other,
            Constants.ReadInt(4186) != 0, Constants.ReadInt(4190) != 0,
            Constants.ReadInt(4194) != 0, out touched)) {
        if (touched || other.IntersectionIsOppositeSideEndpointsPrinciple(this,
              Constants.ReadInt(4198) != 0, Constants.ReadInt(4202) != 0,
              Constants.ReadInt(4206) != 0, out touched))
          return Constants.ReadInt(4210) != 0;
      }
      return Constants.ReadInt(4214) != 0;
    }

    /// <summary>
    /// Touching continues the test on the other line from the side reported by Classify, unless
    /// proceed is false. Contained re-runs the test on this line with recheck taken from the
    /// table.
    /// </summary>
    private bool IntersectionIsOppositeSideEndpointsPrinciple(
      GeoLine other, bool from_end, bool recheck, bool proceed, out bool touched)
    {
      touched = Constants.ReadInt(4218) != 0;
      bool? side;
      var comparison_result = ClassifyEndpoints(other, from_end, out side);
      switch (comparison_result) {
        case OverlapKind.Disjoint:
          return Constants.ReadInt(4222) != 0;
        case OverlapKind.Touching:
          touched = Constants.ReadInt(4226) != 0;
          if (!proceed)
            return Constants.ReadInt(4230) != 0;
          // side is filled by Classify only on its two Touching-style branches.
          return other.IntersectionIsOppositeSideEndpointsPrinciple(this,
                   side.Value, Constants.ReadInt(4234) != 0, Constants.ReadInt(4238) != 0,
                   out _);
        case OverlapKind.Overlapping:
          return Constants.ReadInt(4242) != 0;
        case OverlapKind.Contained:
          if (!recheck)
            return Constants.ReadInt(4246) != 0;
          return IntersectionIsOppositeSideEndpointsPrinciple(other,
                   (from_end ? 1 : 0) == Constants.ReadInt(4250), Constants.ReadInt(4254) != 0,
                   proceed, out touched);
        default:
          throw new Exception(string.Format(Texts.ReadString(564), comparison_result));
      }
    }

    /// <summary>
    /// Both endpoints of the other line are measured from the same end of this line.
    /// </summary>
    private OverlapKind ClassifyEndpoints(GeoLine other, bool from_end, out bool? side)
    {
      var start_class = ClassifyHeading(other.Start, from_end);
      var end_class = ClassifyHeading(other.End, from_end);
      return Classify(start_class, end_class, out side);
    }

    /// <summary>
    /// Combines two heading classes into an OverlapKind. The first class is tested first; a first
    /// class that is Aligned or matches a table value is compared with the second, including its
    /// Mirror. The symmetric case with the roles swapped comes next, and any remaining pair gets a
    /// table value.
    /// </summary>
    private static OverlapKind Classify(HeadingClass first, HeadingClass second, out bool? side)
    {
      side = null;
      if ((int) first == Constants.ReadInt(4258) || (int) second == Constants.ReadInt(4262))
        return (OverlapKind) Constants.ReadInt(4266);
      if (first == HeadingClass.Aligned || (int) first == Constants.ReadInt(4270)) {
        if (second == Mirror(first))
          return (OverlapKind) Constants.ReadInt(4274);
        if (first == HeadingClass.Aligned && (int) second == Constants.ReadInt(4278) ||
            (int) first == Constants.ReadInt(4282) && (int) second == Constants.ReadInt(4286)) {
          side = Constants.ReadInt(4290) != 0;
          return (OverlapKind) Constants.ReadInt(4294);
        }
        return (OverlapKind) Constants.ReadInt(4298);
      }
      if (second == HeadingClass.Aligned && (int) first == Constants.ReadInt(4302) ||
          (int) second == Constants.ReadInt(4306) && (int) first == Constants.ReadInt(4310)) {
        side = Constants.ReadInt(4314) != 0;
        return (OverlapKind) Constants.ReadInt(4318);
      }
      return (OverlapKind) Constants.ReadInt(4322);
    }

    /// <summary>
    /// A point within a millimetre of the chosen end gets a table class. Otherwise the offset is
    /// the bearing to the point minus the line's direction at that end: HeadingStart at Start, and
    /// the reciprocal of HeadingEnd at End.
    /// </summary>
    private HeadingClass ClassifyHeading(GeoPoint point, bool from_end)
    {
      Bearing offset;
      if (from_end) {
        if (!End.Distinct(point, Distance.Millimetre))
          return (HeadingClass) Constants.ReadInt(4326);
        offset = HeadingFrom(End, point) - HeadingEnd.Reciprocal();
      }
      else {
        if (!Start.Distinct(point, Distance.Millimetre))
          return (HeadingClass) Constants.ReadInt(4330);
        offset = HeadingFrom(Start, point) - HeadingStart;
      }
      return ClassifyBearing(offset);
    }

    /// <summary>
    /// Buckets the offset by the limits in sequence: within HeadingTolerance either side, then
    /// below SideBearingLimit, below OppositeBearing, exactly OppositeBearing, up to MaxBearing,
    /// and above. Each bucket's class is a table value.
    /// </summary>
    private static HeadingClass ClassifyBearing(Bearing offset)
    {
      if (offset.Abs() <= HeadingTolerance)
        return (HeadingClass) Constants.ReadInt(4334);
      if (offset < SideBearingLimit)
        return (HeadingClass) Constants.ReadInt(4338);
      if (offset < OppositeBearing)
        return (HeadingClass) Constants.ReadInt(4342);
      if (offset == OppositeBearing)
        return (HeadingClass) Constants.ReadInt(4346);
      if (offset <= MaxBearing)
        return (HeadingClass) Constants.ReadInt(4350);
      return (HeadingClass) Constants.ReadInt(4354);
    }

    /// <summary>
    /// The four named classes map to table values. Reversed, Opposed and any other value come back
    /// unchanged.
    /// </summary>
    private static HeadingClass Mirror(HeadingClass value)
    {
      switch (value) {
        case HeadingClass.Aligned:
          return (HeadingClass) Constants.ReadInt(4358);
        case HeadingClass.Leftward:
          return (HeadingClass) Constants.ReadInt(4362);
        case HeadingClass.Rightward:
          return (HeadingClass) Constants.ReadInt(4366);
        case HeadingClass.Perpendicular:
          return (HeadingClass) Constants.ReadInt(4370);
        default:
          return value;
      }
    }

    /// <summary>
    /// Distance from Start times the cosine of the angle between HeadingStart and the bearing to
    /// the point. Example: a point 10 km from Start and 60° off the heading projects to 5 km.
    /// Points behind Start project to negative values, so they sort first.
    /// </summary>
    private Distance ProjectedDistance(GeoPoint point)
    {
      return (HeadingStart - HeadingFrom(Start, point)).Cos() *
      Length_Internal(Start, point);
    }

    /// <summary>
    /// Same projection as ProjectedDistance, taken through the owner's Point.
    /// </summary>
    private Distance ProjectedDistanceOf<T>(T pointOwner) where T : IPointOwner
    {
      return (HeadingStart - HeadingFrom(Start, pointOwner.Point)).Cos() *
        Length_Internal(Start, pointOwner.Point);
    }

    /// <summary>
    /// Measured along a new line of this type from Start, so the result never goes below zero.
    /// Points on either side of Start sort only by how far they are.
    /// </summary>
    private Distance DistanceFromStart(GeoPoint point)
    {
      return GeoLineOfThisType(Start, point).Length();
    }

    /// <summary>
    /// Lets callers sort their own objects along a line by the point each one exposes.
    /// </summary>
    public interface IPointOwner
    {
      GeoPoint Point { get; }
    }

    /// <summary>
    /// Classes of a heading offset, as produced by ClassifyBearing and ClassifyHeading.
    /// </summary>
    private enum HeadingClass
    {
      Aligned,
      Leftward,
      Rightward,
      Perpendicular,
      Reversed,
      Opposed
    }

    /// <summary>
    /// How the other line's endpoints relate to this line, as Classify returns it.
    /// </summary>
    private enum OverlapKind
    {
      Disjoint,
      Touching,
      Overlapping,
      Contained
    }
  }
}
