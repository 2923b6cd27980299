using System;
using LookupTable = Annotations;

namespace Zalvedor.Core.Geo
{

	/// <summary>
	/// A concrete subtype of <see cref="GeoLine"/>. A Great Circle is the shortest path along the surface 
	/// of a sphere between two points.
	/// </summary>
	public sealed class GeoLine_GreatCircle : GeoLine
	{
		private GeoPoint _end;
		private GeoPoint _start;

		public GeoLine_GreatCircle(GeoPoint start, GeoPoint end)
		{
			_start = start;
			_end = end;
		}

		public GeoLine_GreatCircle(GeoPoint start, Bearing bearing, Distance length)
		{
			_start = start;
			// The end is computed once here, and only the two points are kept afterwards.
			_end = EndFrom(_start, bearing, length);
		}

		/// <summary>
		/// The <see cref="GeoLine_GreatCircle"/> joining <paramref name="start"/> and the closest point on <paramref name="targetLine"/>.
		/// </summary>
		/// <param name="start"></param>
		/// <param name="targetLine"></param>
		public GeoLine_GreatCircle(GeoPoint start, GeoLine targetLine)
		{
			_start = start;

			// Special case: a target line of zero length has only one point.
			if (targetLine.Length() == Distance.Zero) {
				_end = targetLine.Start;
				return;
			}

			// The orthogonal distance from the target line ought to be less than the distance from the start to the target line, so if we get close
			// to the target line we can stop
			var epsilon = Distance.FromMetres(LookupTable.EmbeddedResource.ReadDouble(6198));

			// We start with an extremely crude approximation to the closest point on targetLine, just to get a rough idea
			var target = targetLine.Start;
			var other = targetLine.End;

			var scaling = LookupTable.EmbeddedResource.ReadDouble(6206);

			// The loop has no exit test of its own. It ends only through a return: when the step
			// to the foot of the orthogonal falls below minimumIncrement, or when target and other
			// both lie in the same hemisphere.
			for (;;) {
				// The heading we would have to take from the current point to reach the target, ignoring the other end of the target line.
				var targetHeading = targetLine.HeadingFrom(target, other);

				// Subtracting the heading to our chosen point on the target line gives the angle between the tangent to the target great circle
				// at the crossing point and the great circle joining the start and the crossing.
				var headingToStart = HeadingFrom(target, _start);
				var commonAngle = targetHeading - headingToStart;

				// From this angle we get the distance from our chosen point to the foot of the orthogonal from the start.
				var orthogonalFactor = commonAngle.Cos();
				var axialIncrement = Length(target, _start);
				Distance orthogonalDistance;
				// Beyond a table distance, the along-line distance to the foot comes from
				// spherical trigonometry, atan(tan d · cos θ), with d the separation as an angle.
				// Below it the flat form cos θ · d is used; for example, 1000 m with cos θ = 0.6
				// gives 600 m.
				if (axialIncrement > Distance.FromMetres(LookupTable.EmbeddedResource.ReadDouble(6214))) {
					var dT = Angle.FromDegrees(axialIncrement.Value(Distance.Units.DEGREES) / LookupTable.EmbeddedResource.ReadDouble(6226));
					var atan = Math.Atan(Math.Tan(dT.Radians) * orthogonalFactor);
					// Make the sign of the angle follow the sign of the cosine factor
					if (orthogonalFactor >= 0.0 != atan >= 0.0) atan *= -1.0;
					dT = Angle.FromRadians(atan);
					orthogonalDistance = new Distance(LookupTable.EmbeddedResource.ReadDouble(6266) * dT.Degrees, Distance.Units.METRES);
				} else {
					orthogonalDistance = orthogonalFactor * axialIncrement;
				}

				// If the angle HeadingFrom start to target is too close to a right angle, the small angle approximation used above
				// for orthogonalFactor will fail. Avoid this by defaulting to a much smaller axial increment in such cases.
				// Defaulting to 20%
				var minimumIncrement = Distance.Max(epsilon, 0.2 * axialIncrement);
				if (axialIncrement > Distance.FromMetres(LookupTable.EmbeddedResource.ReadDouble(6298))) minimumIncrement = Distance.FromMetres(LookupTable.EmbeddedResource.ReadDouble(6306));
				// Converged. With an axial increment of 1000 m the threshold is 200 m, unless
				// epsilon is larger or the fixed table value above applies.
				if (orthogonalDistance.Abs() < minimumIncrement) {
					_end = target;
					return;
				}

				// As we approach close, the the cosine factor can be very misleading so we really need to consider how far north/south we are.
				Angle tmpLat = target.LatGeodetic;
				// The comparisons are strict, so a point exactly on the equator prevents either
				// pole from being returned. These tests run only while the step is still at or
				// above minimumIncrement.
				if (tmpLat.Degrees > 0.0) {
					tmpLat = other.LatGeodetic;
					if (tmpLat.Degrees > 0.0) {
						// Ok, we are definitely north of the line
						_end = GeoPoint.FromGeodetic(Angle.FromDegrees(90.0), _start.Lon);
						return;
					}
				}
				tmpLat = target.LatGeodetic;
				if (tmpLat.Degrees < 0.0) {
					tmpLat = other.LatGeodetic;
					if (tmpLat.Degrees < 0.0) {
						// Ok, we are definitely south of the line
						_end = GeoPoint.FromGeodetic(Angle.FromDegrees(-90.0), _start.Lon);
						return;
					}
				}

				// We know that we're "close" but we're not sure which direction
				if (orthogonalDistance > Distance.Zero) {
					// Each time the step has the same sign as scaling, scaling shrinks to three
					// quarters, so a factor of 1 becomes 0.75 and then 0.5625. A zero step counts
					// with the negative side.
					if (scaling > 0.0)
						scaling *= 3.0 / 4.0;
				} else {
					if (scaling < 0.0) scaling *= 3.0 / 4.0;
				}

				orthogonalDistance *= scaling;

				// secondStep, a table multiple of the scaled orthogonalDistance, places other along
				// the same heading from the old target.
				Distance secondStep = LookupTable.EmbeddedResource.ReadDouble(6394) * orthogonalDistance;

				if (orthogonalDistance.Abs() < new Distance(LookupTable.EmbeddedResource.ReadDouble(6402), Distance.Units.METRES)) {
					// Small steps get a fixed extra length only when the second step is positive.
					// A zero or negative step is left unchanged.
					secondStep += Distance.FromMetres(secondStep > Distance.Zero ? LookupTable.EmbeddedResource.ReadDouble(6422) : 0.0);
				}

				// Both the new target and the new other are measured from the old target along
				// targetHeading, so thisStart must be taken before target is overwritten.
				GeoPoint thisStart = target;
				target = targetLine.EndFrom(thisStart, targetHeading, orthogonalDistance);
				// Just in case if we got too close to one of the poles
				while (!target.IsValid) {
					orthogonalDistance *= LookupTable.EmbeddedResource.ReadDouble(6430);
					secondStep *= LookupTable.EmbeddedResource.ReadDouble(6438);
					target = targetLine.EndFrom(thisStart, targetHeading, orthogonalDistance);
				}

				// Try the next point along the great circle
				other = targetLine.EndFrom(thisStart, targetHeading, secondStep);
				while (!other.IsValid) {
					secondStep *= LookupTable.EmbeddedResource.ReadDouble(6446);
					other = targetLine.EndFrom(thisStart, targetHeading, secondStep);
				}
			}
		}

		static GeoLine_GreatCircle()
		{
			// epsilonLongitude is a millionth of a degree. IntersectionWithMeridianAt uses it as its
			// longitude tolerance, both for snapping to an endpoint and for ending the search.
			epsilonLongitude = Angle.FromDegrees(1e-6);

			// rhumbApproximationRange is an angle, compared only with the bounding box ranges in
			// RhumbApproximationIsValidForIntersections.
			rhumbApproximationRange = Angle.FromDegrees(2.0 / (180 * Math.Sqrt(LookupTable.EmbeddedResource.ReadDouble(6478))));
		}

		#region Overridden methods

		public override bool IsValid {
			get { return _start.IsValid && _end.IsValid; }
		}

		/// <summary>
		/// Returns the geodetically accurate distance between <paramref name="start"/> and <paramref name="end"/>.
		/// </summary>
		/// <returns>The length of the line.</returns>
		public static Distance Length(GeoPoint start, GeoPoint end)
		{
			// The coordinates are normalised to the semi-major axis. The code uses the horizontal
			// magnitude and Z as the cosine and sine of each point's reduced latitude.
			var parGPS = start.CartesianParametric();
			var parGPE = end.CartesianParametric();
			double acX, acY, acZ;
			parGPS.XYZ(out acX, out acY, out acZ, LatitudeType.Geodetic, CartesianParametricCoordinate.NormalisationType.SemiMajorAxis);
			double cXU, cYU, cZU;
			parGPE.XYZ(out cXU, out cYU, out cZU, LatitudeType.Geodetic, CartesianParametricCoordinate.NormalisationType.SemiMajorAxis);

			// We will use Vincenty's formula to solve the inverse problem

			var lambdaS = Math.Atan2(acY, acX); // Longitude of start
			var lambdaF = Math.Atan2(cYU, cXU); // Longitude of end

			var semiMajor = GeoPoint.EllipsoidMajorWGS84;
			var flattening = (GeoPoint.EllipsoidMajorWGS84 - GeoPoint.EllipsoidMinorWGS84) / GeoPoint.EllipsoidMajorWGS84;
			var epsilon = 1e-12;

			var oneMinusF = 1.0 - flattening;

			var valRoad = Math.Sqrt(Math.Pow(acX, 2) + Math.Pow(acY, 2));
			var sbp = (acZ) / valRoad;
			var valParScal = Math.Sqrt(Math.Pow(cXU, 2) + Math.Pow(cYU, 2));
			var sbf = cZU / valParScal;
			var cb1 = valRoad;
			var sb1 = acZ;
			var cb2 = valParScal;
			var sb = cb1 * cb2;
			var sbfsbp = sb * sbf;
			var tSoTx = sbfsbp * sbp;
			var lambda = lambdaF - lambdaS;
			var n = 0;
			double sLambda, cLambda, sinsig, cossig, sigma, sineal, snalf, cosms, sinsq, cs, cs0;

			// At most 10 passes. If lambda has not settled to within 1e-12 radians by then, the
			// last values are used and no error is raised.
			do {
				sLambda = Math.Sin(lambda);
				cLambda = Math.Cos(lambda);
				sbp = cb2 * sLambda;
				sbf = sbfsbp - sb1 * cb2 * cLambda;
				sinsig = Math.Sqrt(Math.Pow(sbp, 2) + Math.Pow(sbf, 2));
				cossig = sb * cLambda + tSoTx;
				sigma = Math.Atan2(sinsig, cossig);

				// When sLambda is zero the division is skipped. This also covers coincident
				// points, where sinsig is zero.
				if (sLambda == 0.0) {
					sineal = 0.0;
				}
				else {
					sineal = sb * sLambda / sinsig;
				}

				snalf = -Math.Pow(sineal, 2) + 1.0;

				cosms = 2.0 * tSoTx;
				// snalf is zero for a line along the equator. The division is then skipped and
				// cosms keeps 2·tSoTx.
				if (snalf > 0) {
					cosms = -cosms / snalf + cossig;
				}

				sinsq = Math.Pow(cosms, 2) * 2.0 - 1.0;
				cs = ((LookupTable.EmbeddedResource.ReadDouble(4662) * snalf + LookupTable.EmbeddedResource.ReadDouble(4670)) * flattening
					  + LookupTable.EmbeddedResource.ReadDouble(4678)) * snalf * flattening / LookupTable.EmbeddedResource.ReadDouble(4686);

				cs0 = lambda;
				lambda = ((sinsq * cossig * cs + cosms) * sinsig * cs + sigma) * sineal;
				lambda = (LookupTable.EmbeddedResource.ReadDouble(4694) - cs) * lambda * flattening + lambdaF - lambdaS;

				n++;
			} while (n < 10 && Math.Abs(cs0 - lambda) > epsilon);

			// These are series coefficients for the final distance. The result is scaled by
			// semiMajor·(1 − f), which equals the semi-minor axis by the definition of flattening
			// above, and is returned in metres.
			var k1 = Math.Sqrt((1.0 / Math.Pow(oneMinusF, 2) - 1.0) * snalf + 1.0) + 1.0;
			k1 = (k1 - 1.0) / k1;
			var coefA = 1.0 - k1;
			coefA = (Math.Pow(k1, 2) / 4.0 + 1.0) / coefA;
			var coefB = (0.375 * Math.Pow(k1, 2) - 1.0) * k1;
			var cosTerm = sinsq * cossig;
			var result = LookupTable.EmbeddedResource.ReadDouble(4822) - sinsq - sinsq;
			result = ((((Math.Pow(sinsig, LookupTable.EmbeddedResource.ReadDouble(4830)) * LookupTable.EmbeddedResource.ReadDouble(4838) - LookupTable.EmbeddedResource.ReadDouble(4846))
					   * result * cosms * coefB / LookupTable.EmbeddedResource.ReadDouble(4854) - cosTerm) * coefB / LookupTable.EmbeddedResource.ReadDouble(4862) + cosms)
					 * sinsig * coefB + sigma) * coefA * semiMajor * oneMinusF;

			return new Distance(result, Distance.Units.METRES);
		}

		protected override Distance Length_Internal(GeoPoint gpA, GeoPoint gpB)
		{
			return GeoLine_GreatCircle.Length(gpA, gpB);
		}

		public override GeoPoint Start {
			get { return _start; }
		}

		public override GeoPoint End {
			get { return _end; }
		}

		protected override CylRect CalcBoundingBox_Internal()
		{
			double startLat, startLon, endLat, endLon, bL, lL;
			startLat = Start.LatGeodetic.Degrees;
			startLon = Start.Lon.Degrees;
			endLat = End.LatGeodetic.Degrees;
			endLon = End.Lon.Degrees;
			bL = Math.Abs(startLon - endLon);
			if (bL > LookupTable.EmbeddedResource.ReadDouble(4874))
				bL = LookupTable.EmbeddedResource.ReadDouble(4882) - bL;
			lL = Math.Abs(startLat - endLat);

			var br = new CylRect(Start, End);

			// Lines that span more latitude than longitude, or little longitude, get the box of
			// their endpoints.
			if (lL > bL || bL < LookupTable.EmbeddedResource.ReadDouble(4890))
				return br;

			if (lL < LookupTable.EmbeddedResource.ReadDouble(4898)) {
				if (bL < LookupTable.EmbeddedResource.ReadDouble(4906)) {
					var nLat = Math.Max(startLat, endLat);
					if (nLat > LookupTable.EmbeddedResource.ReadDouble(4914)) {
						// Latitudes above 89.9 degrees snap to the pole without the estimate
						// below.
						if (nLat > 89.9) nLat = 90.0;
						else {
							var start = startLat > endLat ? Start : End;
							var cpStart = start.CartesianParametric();
							var end = startLat > endLat ? End : Start;
							var cpEnd = end.CartesianParametric();
							double cXS, cYS, cZS;
							cpStart.XYZ(out cXS, out cYS, out cZS, LatitudeType.Geodetic, CartesianParametricCoordinate.NormalisationType.SemiMajorAxis);
							double cXE, cYE, cZE;
							cpEnd.XYZ(out cXE, out cYE, out cZE, LatitudeType.Geodetic, CartesianParametricCoordinate.NormalisationType.SemiMajorAxis);

							var k = Math.Sqrt((1.0 - cZS * cZS) / (cXE * cXE + cYE * cYE));
							var delta = new Vector3D(cXE * k, cYE * k, cZS);
							var s = GeoPoint.FromCartesianParametric(cXS + delta.X, cYS + delta.Y, cZS + delta.Z);
							var delta_lat = s.LatGeodetic.Degrees - nLat;
							// Only a table fraction of the gap to the estimate is added, and the
							// result is clamped at 90 degrees.
							nLat += delta_lat * LookupTable.EmbeddedResource.ReadDouble(4962);
							if (nLat > 90.0) nLat = 90.0;
						}
					}

					var sLat = Math.Min(startLat, endLat);
					if (sLat < LookupTable.EmbeddedResource.ReadDouble(4986)) {
						if (sLat < -89.9) sLat = -90;
						else {
							var start = startLat < endLat ? Start : End;
							var cpStart = start.CartesianParametric();
							var end = startLat < endLat ? End : Start;
							var cpEnd = end.CartesianParametric();
							double cXS, cYS, cZS;
							cpStart.XYZ(out cXS, out cYS, out cZS, LatitudeType.Geodetic, CartesianParametricCoordinate.NormalisationType.SemiMajorAxis);
							double cXE, cYE, cZE;
							cpEnd.XYZ(out cXE, out cYE, out cZE, LatitudeType.Geodetic, CartesianParametricCoordinate.NormalisationType.SemiMajorAxis);
							var k = Math.Sqrt((1.0 - cZS * cZS) / (cXE * cXE + cYE * cYE));
							var delta = new Vector3D(cXE * k, cYE * k, cZS);
							var s = GeoPoint.FromCartesianParametric(cXS + delta.X, cYS + delta.Y, cZS + delta.Z);
							var delta_lat = s.LatGeodetic.Degrees - sLat;
							sLat += delta_lat * LookupTable.EmbeddedResource.ReadDouble(5034);
							if (sLat < -90.0) sLat = -90.0;
						}
					}
					// The corners pair the north edge with startLon and the south edge with
					// endLon.
					return new CylRect(GeoPoint.FromGeodetic(Angle.FromDegrees(nLat), Angle.FromDegrees(startLon)),
						GeoPoint.FromGeodetic(Angle.FromDegrees(sLat), Angle.FromDegrees(endLon)));
				}
			}

			// Every point of the line lies within half its length, along the line, of the
			// midpoint. The box around the midpoint uses that radius plus a margin for the
			// latitudes, and takes the longitudes from the endpoint box br.
			var mp = BetweenEnds();
			var gg = 0.5 * Length() + new Distance(LookupTable.EmbeddedResource.ReadDouble(5066), Distance.Units.METRES);
			var pnmid = new CylRect(new SPoint(mp), gg);
			return new CylRect(pnmid.NorthGeodeticDegrees, pnmid.SouthGeodeticDegrees, br.EastDegrees, br.WestDegrees, AngleUnits.DEGREES);
		}

		public override Bearing HeadingStart {
			get { return HeadingFrom(_start, _end); }
		}

		public override Bearing HeadingEnd {
			// Reversed so that it gives the direction of travel on arrival, not the heading back
			// towards the start.
			get { return HeadingFrom(_end, _start).Reciprocal(); }
		}

		public sealed override Bearing HeadingFrom(GeoPoint point1, GeoPoint point2)
		{
			return GeoLine_GreatCircle.HeadingFrom_CG(point1, point2);
		}

		public sealed override GeoPoint EndFrom(GeoPoint start, Bearing bearing, Distance length)
		{
			return GeoLine_GreatCircle.EndFrom_CG(start, bearing, length);
		}

		/// <summary>
		/// Bisects two points along a great circle path and returns the point in the middle
		/// </summary>
		/// <param name="point1">Starting point</param>
		/// <param name="point2">Ending point</param>
		/// <returns>The point in the middle of the two, along a great circle path</returns>
		public static GeoPoint Bisect(GeoPoint point1, GeoPoint point2)
		{
			double cXO, cYO, cZO;

			var cartesianPoint1 = point1.CartesianParametric();
			cartesianPoint1.XYZ(out cXO, out cYO, out cZO, LatitudeType.Geodetic, CartesianParametricCoordinate.NormalisationType.SemiMajorAxis);

			double cXT, cYT, cZT;

			var cartesianPoint2 = point2.CartesianParametric();
			cartesianPoint2.XYZ(out cXT, out cYT, out cZT, LatitudeType.Geodetic, CartesianParametricCoordinate.NormalisationType.SemiMajorAxis);

			var sum = Square(cXO - cXT) + Square(cYO - cYT) + Square(cZO - cZT);

			// Far-apart points are bisected by the start heading and half the geodesic length. The
			// chord search below serves only closer pairs.
			if (sum > LookupTable.EmbeddedResource.ReadDouble(5098))
			{
				var heading = HeadingFrom_CG(point1, point2);
				var length = 0.5 * Length(point1, point2);
				return EndFrom_CG(point1, heading, length);
			}

			var xc = (cXO + cXT) / 2.0;
			var yc = (cYO + cYT) / 2.0;
			var zc = (cZO + cZT) / 2.0;
			var mc = Math.Sqrt(Square(xc) + Square(yc) + Square(zc));

			// zc/mc is NaN when the chord midpoint sits at the centre, with mc and zc both zero. A
			// direction perpendicular to the start vector is then used instead.
			if (Double.IsNaN(zc / mc))
			{
				// The chord midpoint is degenerate, so take a direction perpendicular to the start vector instead
				var rX = cYT - cYO;
				var rY = cXO - cXT;
				var rZ = LookupTable.EmbeddedResource.ReadDouble(5138);
				rX += rX > LookupTable.EmbeddedResource.ReadDouble(5146) ? LookupTable.EmbeddedResource.ReadDouble(5162) : LookupTable.EmbeddedResource.ReadDouble(5154);
				rY += rY > LookupTable.EmbeddedResource.ReadDouble(5170) ? LookupTable.EmbeddedResource.ReadDouble(5186) : LookupTable.EmbeddedResource.ReadDouble(5178);
				xc = cYO * rZ - cZO * rY;
				yc = cZO * rX - cXO * rZ;
				zc = cXO * rY - cYO * rX;
			}

			// Identical points skip the search, so the midpoint is the point itself.
			if (cXO != cXT || cYO != cYT || cZO != cZT) {
				// This vector is perpendicular to both the chord and the midpoint vector. The
				// correction mixes it with the midpoint vector in proportions set by t.
				var cXA = (cYT - cYO) * zc - (cZT - cZO) * yc;
				var cYA = (cZT - cZO) * xc - (cXT - cXO) * zc;
				var cZA = (cXT - cXO) * yc - (cYT - cYO) * xc;

				var lowT = LookupTable.EmbeddedResource.ReadDouble(5194);
				var lowF = AbsoluteIntermediateValue(xc, yc, zc, cXA, cYA, cZA, lowT);
				var midT = LookupTable.EmbeddedResource.ReadDouble(5202);
				var midF = AbsoluteIntermediateValue(xc, yc, zc, cXA, cYA, cZA, midT);
				var highT = LookupTable.EmbeddedResource.ReadDouble(5210);
				var highF = AbsoluteIntermediateValue(xc, yc, zc, cXA, cYA, cZA, highT);

				// Widen the bracket upwards while the correction keeps falling
				while (lowF > midF && midF > highF) {
					lowT = midT;
					midT = highT;
					highT = lowT + (midT - lowT) / LookupTable.EmbeddedResource.ReadDouble(5218);
					lowF = midF;
					midF = highF;
					highF = AbsoluteIntermediateValue(xc, yc, zc, cXA, cYA, cZA, highT);
				}

				// Widen the bracket downwards while the correction keeps rising
				while (lowF < midF && midF < highF) {
					highT = midT;
					midT = lowT;
					lowT = highT + (midT - highT) / LookupTable.EmbeddedResource.ReadDouble(5226);
					highF = midF;
					midF = lowF;
					lowF = AbsoluteIntermediateValue(xc, yc, zc, cXA, cYA, cZA, lowT);
				}

				// Shrink the bracket around the minimum
				double probeT, probeF;
				do {
					// Probes inside the wider half of the bracket on each pass. The loop ends once
					// the bracket is narrower than a table tolerance.
					if (midT - lowT < highT - midT) {
						probeT = midT + LookupTable.EmbeddedResource.ReadDouble(5242) * (highT - midT);
						probeF = AbsoluteIntermediateValue(xc, yc, zc, cXA, cYA, cZA, probeT);
						if (probeF < midF) {
							lowT = midT;
							midT = probeT;
							lowF = midF;
							midF = probeF;
						} else {
							highT = probeT;
							highF = probeF;
						}
					} else {
						probeT = midT + LookupTable.EmbeddedResource.ReadDouble(5250) * (lowT - midT);
						probeF = AbsoluteIntermediateValue(xc, yc, zc, cXA, cYA, cZA, probeT);
						if (probeF < midF) {
							highT = midT;
							midT = probeT;
							highF = midF;
							midF = probeF;
						} else {
							lowT = probeT;
							lowF = probeF;
						}
					}
				} while (Math.Abs(lowT - highT) > LookupTable.EmbeddedResource.ReadDouble(5258));

				// Final parabolic step through the three bracketing points
				var leftTerm = (midT - lowT) * (midF - highF);
				var rightTerm = (midT - highT) * (midF - lowF);
				var numerator = leftTerm * (midT - lowT) - rightTerm * (midT - highT);
				var denominator = leftTerm - rightTerm;
				// A zero numerator keeps midT as the final parameter.
				if (numerator != LookupTable.EmbeddedResource.ReadDouble(5266)) {
					probeT = midT + LookupTable.EmbeddedResource.ReadDouble(5274) * numerator / denominator;
				} else {
					probeT = midT;
				}
				// Applies the correction at the chosen t to xc, yc and zc, which then become the
				// returned point.
				AbsoluteItIntermediateValueWithRef(ref xc, ref yc, ref zc, cXA, cYA, cZA, probeT);
			}

			return GeoPoint.FromCartesianParametric(xc, yc, zc);
		}

		internal override GeoPoint MidpointOf(GeoPoint p1, GeoPoint p2)
		{
			return GeoLine_GreatCircle.Bisect(p1, p2);
		}

		public override GeoLine GeoLineOfThisType(GeoPoint start, GeoPoint end)
		{
			return new GeoLine_GreatCircle(start, end);
		}

		internal override int MaxRecursionDepth {
			get { return LookupTable.EmbeddedResource.ReadInt(5282); }
		}

		public override LineKind Shape {
			get { return LineKind.GreatCircle; }
		}


		protected override bool ObeysOppositeSideEndpointsPrinciple {
			get { return true; }
		}

		protected override bool PathIsImplementationDefinedGivenApproximateEndpoints {
			get { return this.Length() > Distance.FromMetres(LookupTable.EmbeddedResource.ReadDouble(5294)); }
		}

		protected override GeoPoint PointOfClosestApproach(GeoPoint point)
		{
			// Runs the full iterative search of the targeting constructor on every call.
			return new GeoLine_GreatCircle(point, this).End;
		}

		protected override bool IsMonotonicInLongitude() { return true; }

		/// <summary>
		/// Returns the point where this great circle meets a particular meridian.
		/// The search stops after a fixed number of steps and then returns its last estimate.
		/// </summary>
		/// <param name="meridianLongitude"></param>
		/// <returns>A point on the meridian and on this line.</returns>
		protected override GeoPoint IntersectionWithMeridianAt(Angle meridianLongitude)
		{
			int count = 0;
			// Within epsilonLongitude of longitude of an endpoint, that endpoint is returned without
			// searching.
			if (AbsoluteLongitudeDifference(Start.Lon, meridianLongitude) < epsilonLongitude) return Start;
			if (AbsoluteLongitudeDifference(End.Lon, meridianLongitude) < epsilonLongitude) return End;

			var eastward = HeadingStart < Bearing.FromDegrees(180.0);
			// For a 1000 km line, the first probe lies 10 km from Start and the adjustment starts
			// at 500 km, halving on each pass, so the probes can reach the whole line.
			var orthogonalDistance = 0.01 * Length();
			var scaling = 0.5 * Length();
			GeoPoint result;
			Angle deltaLong;
			do {
				result = EndFrom(Start, HeadingStart, orthogonalDistance);
				var westOfMeridian = LongitudeDifference(result.Lon, meridianLongitude) < Angle.Zero;
				// Steps forward or back by scaling. The choice depends on which side of the
				// meridian the probe landed, compared with whether HeadingStart is under 180
				// degrees.
				orthogonalDistance += ((westOfMeridian == eastward) ? 1.0 : -1.0) * scaling;
				scaling = scaling / 2.0;
				++count;
				// After 101 probes, the last one is returned even if it is more than
				// epsilonLongitude from the meridian.
				if (count > 100) break;
				deltaLong =
				AbsoluteLongitudeDifference(result.Lon, meridianLongitude);
			} while (deltaLong > epsilonLongitude);

			return result;
		}

		/// <summary>
		/// Based on bounding box size in latitude and longtitude.
		/// </summary>
		/// <returns>True if the rhumb approximation can be used for intersections.</returns>
		protected override bool RhumbApproximationIsValidForIntersections()
		{
			// A latitude range below rhumbApproximationRange allows the approximation only when the
			// longitude range is also below it. Any wider latitude range rules it out.
			if (BoundingBox.GeodeticLatRange < rhumbApproximationRange) {
				return BoundingBox.LonRange < rhumbApproximationRange;
			} else {
				return false;
			}
		}

		#endregion

		#region Private static methods

		private static readonly Angle epsilonLongitude;
		private static readonly Angle rhumbApproximationRange;

		private static Bearing HeadingFrom_CG(GeoPoint point1, GeoPoint point2) { return VDistanceLength_CG(point1, point2).StartBearing; }

		private static GeoPoint EndFrom_CG(GeoPoint start, Bearing bearing, Distance length)
		{
			// A zero length returns start itself without computing anything.
			if (length == Distance.Zero)
				return start;
			// A negative length is travelled along the reciprocal bearing
			var dist = length.ToMetres();
			double heading;
			if (dist < 0.0) {
				dist = -dist;
				heading = (bearing + new Bearing(180.0, AngleUnits.DEGREES)).Value(AngleUnits.RADIANS);
			}
			else {
				heading = bearing.Value(AngleUnits.RADIANS);
			}
			double acX, acY, acZ;
			start.CartesianParametric().XYZ(out acX, out acY, out acZ, LatitudeType.Geodetic, CartesianParametricCoordinate.NormalisationType.SemiMajorAxis);

			var lambdaS = Math.Atan2(acY, acX);
			double semiMajor = GeoPoint.EllipsoidMajorWGS84;
			var flattening = (GeoPoint.EllipsoidMajorWGS84 - GeoPoint.EllipsoidMinorWGS84) / GeoPoint.EllipsoidMajorWGS84;
			var oneMinusF = 1.0 - flattening;

			var sqRoad = Math.Sqrt(Square(acX) + Square(acY));
			var tanLat = acZ / sqRoad;
			var sinLat0 = Math.Sin(heading);
			var cosLat0 = Math.Cos(heading);
			var lambda0 = LookupTable.EmbeddedResource.ReadDouble(5406);
			// When the cosine of the heading is exactly zero, lambda0 keeps its table default.
			if (cosLat0 != 0.0) lambda0 = Math.Atan2(tanLat, cosLat0) * LookupTable.EmbeddedResource.ReadDouble(5422);
			var cbl1 = sqRoad;
			var sin1 = acZ;
			var sbpsbp = cbl1 * sinLat0;
			var cos = (-Square(sbpsbp) + 1.0);
			var sineAl1 = Math.Sqrt((1.0 / Square(oneMinusF) - 1.0) * cos + 1.0) + 1.0;
			var cosAl1 = (sineAl1 - 1.0) / sineAl1;
			var im = 1.0 - cosAl1;
			im = (Square(cosAl1) / 4.0 + 1.0) / im;
			var coefB = (0.375 * Square(cosAl1) - 1.0) * cosAl1;

			var sigmaOne = dist / (oneMinusF * semiMajor * im);
			var sigma = sigmaOne;
			var count = 0;
			double sinSigma, cosSigma, cos2SigmaM, cosTerm, previousSigma;
			// At most 10 passes. The last sigma is used if it has not settled within the table
			// tolerance.
			do {
				sinSigma = Math.Sin(sigma);
				cosSigma = Math.Cos(sigma);
				cos2SigmaM = Math.Cos(lambda0 + sigma);
				cosTerm = Square(cos2SigmaM) * LookupTable.EmbeddedResource.ReadDouble(5522) - LookupTable.EmbeddedResource.ReadDouble(5530);
				previousSigma = sigma;
				var term = cosTerm * cosSigma;
				sigma = cosTerm + cosTerm - LookupTable.EmbeddedResource.ReadDouble(5538);
				sigma = (((Square(sinSigma) * LookupTable.EmbeddedResource.ReadDouble(5546) - LookupTable.EmbeddedResource.ReadDouble(5554))
						  * sigma * cos2SigmaM * coefB / LookupTable.EmbeddedResource.ReadDouble(5562) + term) * coefB / LookupTable.EmbeddedResource.ReadDouble(5570) - cos2SigmaM)
						* sinSigma * coefB + sigmaOne;
				count++;
			} while (count < 10 && Math.Abs(sigma - previousSigma) > LookupTable.EmbeddedResource.ReadDouble(5586));

			var t = cbl1 * cosSigma * cosLat0 - sin1 * sinSigma;
			var horizontal = Math.Sqrt(Square(sbpsbp) + Square(t));
			var snsb2 = sin1 * cosSigma + cbl1 * sinSigma * cosLat0;
			var npreds = Math.Atan2(snsb2, horizontal);
			var al = cbl1 * cosSigma - sin1 * sinSigma * cosLat0;
			var betaOne = Math.Atan2(sinSigma * sinLat0, al);
			var cc = ((LookupTable.EmbeddedResource.ReadDouble(5618) * cos + LookupTable.EmbeddedResource.ReadDouble(5626)) * flattening
					  + LookupTable.EmbeddedResource.ReadDouble(5634)) * cos * flattening / LookupTable.EmbeddedResource.ReadDouble(5642);
			var inra = ((cosTerm * cosSigma * cc + cos2SigmaM) * sinSigma * cc + sigma) * sbpsbp;

			var lnew = lambdaS + betaOne - (1.0 - cc) * inra * flattening;
			var nNew = Math.Cos(npreds);
			var resPoint = GeoPoint.FromCartesianParametric(nNew * Math.Cos(lnew), nNew * Math.Sin(lnew), Math.Sin(npreds));
			return resPoint;
		}

		private static double Square(double x) { return x * x; }

		private class GreatCircleResult
		{
			public Bearing StartBearing { get; set; }
			public Bearing EndBearing { get; set; }
			public Distance Distance { get; set; }
		}

		/// <summary>
		/// Runs the same inverse iteration as Length and also yields the bearings at both ends.
		/// HeadingFrom_CG reads only StartBearing. The bearings use sLambda and cLambda from the
		/// last pass.
		/// </summary>
		private static GreatCircleResult VDistanceLength_CG(GeoPoint gpA, GeoPoint gpB)
		{
			double acX, acY, acZ;
			gpA.CartesianParametric().XYZ(out acX, out acY, out acZ, LatitudeType.Geodetic, CartesianParametricCoordinate.NormalisationType.SemiMajorAxis);
			double cXU, cYU, cZU;
			gpB.CartesianParametric().XYZ(out cXU, out cYU, out cZU, LatitudeType.Geodetic, CartesianParametricCoordinate.NormalisationType.SemiMajorAxis);

			double lambdaS = Math.Atan2(acY, acX);
			double lambdaF = Math.Atan2(cYU, cXU);

			double semiMajor = GeoPoint.EllipsoidMajorWGS84;
			var flattening = (GeoPoint.EllipsoidMajorWGS84 - GeoPoint.EllipsoidMinorWGS84) / GeoPoint.EllipsoidMajorWGS84;
			var epsilon = LookupTable.EmbeddedResource.ReadDouble(5674);
			double oneMinusF = 1.0 - flattening;

			var sqRoad = Math.Sqrt(Square(acX) + Square(acY));
			var sine = (acZ) / sqRoad;
			double sqParScal = Math.Sqrt(Square(cXU) + Square(cYU));
			var cosine = cZU / sqParScal;

			var cbl1 = sqRoad;
			var sin1 = acZ;
			double cbl2 = sqParScal;
			var sSn = cbl1 * cbl2;

			var sbpSbf = sSn * cosine;
			var sSbpSbf = sbpSbf * sine;

			var lambda = lambdaF - lambdaS;
			var iterations = 0;
			double sLambda, cLambda, sigmaSinA, sigmaSinB, sinsig, cossig, sigmaDistance, sinal, snalf, cosms, sinsq, cs, cs0;
			do {
				sLambda = Math.Sin(lambda);
				cLambda = Math.Cos(lambda);
				sigmaSinA = cbl2 * sLambda;
				sigmaSinB = sbpSbf - sin1 * cbl2 * cLambda;

				sinsig = Math.Sqrt(Square(sigmaSinA) + Square(sigmaSinB));
				cossig = sSn * cLambda + sSbpSbf;
				sigmaDistance = Math.Atan2(sinsig, cossig);

				sinal = 0.0;
				if (sLambda != 0.0) {
					sinal = sSn * sLambda / sinsig;
				}

				snalf = -Square(sinal) + 1.0;
				cosms = 2.0 * sSbpSbf;
				if (snalf > 0.0) {
					cosms = -cosms / snalf + cossig;
				}

				sinsq = Square(cosms) * 2.0 - 1.0;
				cs = ((LookupTable.EmbeddedResource.ReadDouble(5750) * snalf + LookupTable.EmbeddedResource.ReadDouble(5758)) * flattening
					  + LookupTable.EmbeddedResource.ReadDouble(5766)) * snalf * flattening / LookupTable.EmbeddedResource.ReadDouble(5774);

				cs0 = lambda;
				lambda = ((sinsq * cossig * cs + cosms) * sinsig * cs + sigmaDistance) * sinal;
				lambda = (LookupTable.EmbeddedResource.ReadDouble(5782) - cs) * lambda * flattening + lambdaF - lambdaS;
				iterations++;
			} while (iterations < 10 && Math.Abs(cs0 - lambda) > epsilon);

			// The iteration has concluded, so work out the bearings at both ends and the geodetic distance
			var headA = Math.Atan2(sigmaSinA, sigmaSinB);
			var headB = Math.Atan2(cbl1 * sLambda, sbpSbf * cLambda - sin1 * cbl2) + LookupTable.EmbeddedResource.ReadDouble(5798);

			double s2 = Math.Sqrt((1.0 / Square(oneMinusF) - 1.0) * snalf + 1.0) + 1.0;
			s2 = (s2 - 1.0) / s2;
			var baseDistance = 1.0 - s2;
			baseDistance = (Square(s2) / 4.0 + 1.0) / baseDistance;
			var coefB = (0.375 * Square(s2) - 1.0) * s2;
			var cosTerm = sinsq * cossig;
			var dist = LookupTable.EmbeddedResource.ReadDouble(5886) - sinsq - sinsq;
			dist = ((((Square(sinsig) * LookupTable.EmbeddedResource.ReadDouble(5894) - LookupTable.EmbeddedResource.ReadDouble(5902))
					  * dist * cosms * coefB / LookupTable.EmbeddedResource.ReadDouble(5910) - cosTerm) * coefB / LookupTable.EmbeddedResource.ReadDouble(5918) + cosms)
					* sinsig * coefB + sigmaDistance) * baseDistance * semiMajor * oneMinusF;
			return new GreatCircleResult() {
				Distance = new Distance(dist, Distance.Units.METRES),
				StartBearing = new Bearing(headA, AngleUnits.RADIANS),
				EndBearing = new Bearing(headB < LookupTable.EmbeddedResource.ReadDouble(5934)
					? headB + LookupTable.EmbeddedResource.ReadDouble(5950)
					: headB - LookupTable.EmbeddedResource.ReadDouble(5942), AngleUnits.RADIANS)
			};
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Builds the correction at parameter value from the midpoint (a, b, n) and the axis (xa,
		/// xb, xn). It scales the correction by the +sqrt root of a quadratic and returns its
		/// length, with z weighted by EllipsoidOblatenessWGS84. A negative discriminant is replaced
		/// by a table value, so the square root never sees it.
		/// </summary>
		private static double AbsoluteIntermediateValue(double a, double b, double n,
			double xa, double xb, double xn, double value)
		{
			double dx = value * xa + (LookupTable.EmbeddedResource.ReadDouble(6006) - value) * (LookupTable.EmbeddedResource.ReadDouble(6014) + value) * a;
			double dy = value * xb + (LookupTable.EmbeddedResource.ReadDouble(6022) - value) * (LookupTable.EmbeddedResource.ReadDouble(6030) + value) * b;
			double dz = value * xn + (LookupTable.EmbeddedResource.ReadDouble(6038) - value) * (LookupTable.EmbeddedResource.ReadDouble(6046) + value) * n;
			double dd = Square(dx) + Square(dy) + Square(dz);
			double half = LookupTable.EmbeddedResource.ReadDouble(6054) * (a * dx + b * dy + n * dz);
			double offset = Square(a) + Square(b) + Square(n) - LookupTable.EmbeddedResource.ReadDouble(6062);
			double disc = Square(half) - LookupTable.EmbeddedResource.ReadDouble(6070) * dd * offset;
			if (disc < LookupTable.EmbeddedResource.ReadDouble(6078)) {
				disc = LookupTable.EmbeddedResource.ReadDouble(6086);
			}
			double scale = (-half + Math.Sqrt(disc)) / (LookupTable.EmbeddedResource.ReadDouble(6094) * dd);
			dx *= scale;
			dy *= scale;
			dz *= scale * GeoPoint.EllipsoidOblatenessWGS84;
			return Math.Sqrt(Square(dx) + Square(dy) + Square(dz));
		}

		/// <summary>
		/// This must stay the same computation as AbsoluteIntermediateValue, so that the correction
		/// applied is the one whose length the search minimised.
		/// </summary>
		private static void AbsoluteItIntermediateValueWithRef(ref double a, ref double b, ref double n,
			double xa, double xb, double xn, double value)
		{
			double dx = value * xa + (LookupTable.EmbeddedResource.ReadDouble(6102) - value) * (LookupTable.EmbeddedResource.ReadDouble(6110) + value) * a;
			double dy = value * xb + (LookupTable.EmbeddedResource.ReadDouble(6118) - value) * (LookupTable.EmbeddedResource.ReadDouble(6126) + value) * b;
			double dz = value * xn + (LookupTable.EmbeddedResource.ReadDouble(6134) - value) * (LookupTable.EmbeddedResource.ReadDouble(6142) + value) * n;
			double dd = Square(dx) + Square(dy) + Square(dz);
			double half = LookupTable.EmbeddedResource.ReadDouble(6150) * (a * dx + b * dy + n * dz);
			double offset = Square(a) + Square(b) + Square(n) - LookupTable.EmbeddedResource.ReadDouble(6158);
			double disc = Square(half) - LookupTable.EmbeddedResource.ReadDouble(6166) * dd * offset;
			if (disc < LookupTable.EmbeddedResource.ReadDouble(6174)) {
				disc = LookupTable.EmbeddedResource.ReadDouble(6182);
			}
			double scale = (-half + Math.Sqrt(disc)) / (LookupTable.EmbeddedResource.ReadDouble(6190) * dd);
			dx *= scale;
			dy *= scale;
			dz *= scale * GeoPoint.EllipsoidOblatenessWGS84;
			a = a + dx;
			b = b + dy;
			n = n + dz;
		}

		#endregion

		#region Overridden (object) methods

		public override string ToString()
		{
			return String.Format("(GeoLine<{0},{1}>)", Start, End);
		}

		#endregion

	}

}
