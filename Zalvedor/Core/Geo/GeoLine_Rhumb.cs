/*
 * Models a constant-bearing (rhumb) line between two GeoPoints and supplies GeoLine's length,
 * heading, projection and midpoint operations for that shape. Length and RhumbEndFrom take the
 * north–south part from differences in meridional arc length and the east–west part from
 * differences in meridional latitude. Where the latitude change is nearly zero, both methods
 * switch to an arc-length-per-meridional-part scale at the mean latitude. Thresholds, factors,
 * units and flags are read from EmbeddedResource at fixed offsets, so their values live in that
 * payload and not in this code. The constructor that takes a target line searches iteratively
 * along that line for the point the rhumb line ends on.
 */
using System;

namespace Zalvedor.Core.Geo
{
	public sealed class GeoLine_Rhumb : GeoLine
	{
		private GeoPoint endPoint;
		private GeoPoint startPoint;

		public GeoLine_Rhumb(GeoPoint start, GeoPoint end)
		{
			startPoint=start;
			endPoint=end;
		}

		public GeoLine_Rhumb(GeoPoint start, Bearing brg, Distance dist)
		{
			startPoint=start;
			// The throwOnFailure flag comes from a different payload offset than the one EndFrom
			// uses, so the two paths can react to failure differently.
			endPoint=RhumbEndFrom(start, brg, dist, Annotations.EmbeddedResource.ReadInt(6914)!=0);
		}

		/// <summary>
		/// Walks a probe point (searchStart) along targetLine until the component of the rhumb
		/// offset to startPoint, taken along the target's heading, falls below a tolerance;
		/// PointOfClosestApproach relies on this.
		/// </summary>
		public GeoLine_Rhumb(GeoPoint start, GeoLine targetLine)
		{
			startPoint=start;
			// A zero-length target has only one candidate point, so the search is skipped.
			if (targetLine.Length()==Distance.Zero)
			{
				endPoint=targetLine.Start;
				return;
			}
			Distance minTolerance=Distance.FromMetres(Annotations.EmbeddedResource.ReadDouble(6918));
			GeoPoint searchStart=targetLine.Start;
			GeoPoint searchEnd=targetLine.End;
			// This damping multiplier carries across iterations and is changed according to the
			// sign of each step.
			double currentTwistResolution=Annotations.EmbeddedResource.ReadDouble(6926);
			while (true)
			{
				Bearing targetHeading=targetLine.HeadingFrom(searchStart, searchEnd);
				Bearing headingToStart=HeadingFrom(searchStart, startPoint);
				// The cosine of the angle between the target's heading and the direction back to
				// startPoint projects the offset onto the target line.
				double orthogonalFactor=(targetHeading-headingToStart).Cos();
				Distance axialIncrement=new GeoLine_Rhumb(searchStart, startPoint).Length();
				Distance orthogonalDistance;
				
				
				double atan;
				// For long offsets the projection goes through tan and atan of an angle derived
				// from the distance; short offsets use a plain flat product.
				if (axialIncrement>Distance.FromMetres(Annotations.EmbeddedResource.ReadDouble(6934)))
				{
					Angle latAngle=Angle.FromDegrees(axialIncrement.Value((Distance.Units)Annotations.EmbeddedResource.ReadInt(6942))/Annotations.EmbeddedResource.ReadDouble(6946));
					atan=System.Math.Atan(System.Math.Tan(latAngle.Radians)*orthogonalFactor);
					// When the two stored comparisons, one on orthogonalFactor and one on atan,
					// disagree, atan is scaled by a stored factor.
					if (((!(orthogonalFactor >= Annotations.EmbeddedResource.ReadDouble(6954)) ? 1 : 0)==Annotations.EmbeddedResource.ReadInt(6962))!=((!(atan >= Annotations.EmbeddedResource.ReadDouble(6966)) ? 1 : 0)==Annotations.EmbeddedResource.ReadInt(6974)))
					{
						atan*=Annotations.EmbeddedResource.ReadDouble(6978);
					}
					double bigLatInDegrees=Annotations.EmbeddedResource.ReadDouble(6986);
					latAngle=Angle.FromRadians(atan);
					orthogonalDistance=new Distance(bigLatInDegrees*latAngle.Degrees,(Distance.Units)Annotations.EmbeddedResource.ReadInt(6994));
				}
				else
				{
					orthogonalDistance=orthogonalFactor*axialIncrement;
				}
				
				// The tolerance is the larger of minTolerance and a stored fraction of
				// axialIncrement; past a stored distance a fixed tolerance replaces it.
				Distance[] candidates=new Distance[Annotations.EmbeddedResource.ReadInt(6998)];
				candidates[Annotations.EmbeddedResource.ReadInt(7002)]=minTolerance;
				candidates[Annotations.EmbeddedResource.ReadInt(7006)]=Annotations.EmbeddedResource.ReadDouble(7010)*axialIncrement;
				Distance twistTolerance=Distance.Max(candidates);
				if (axialIncrement>Distance.FromMetres(Annotations.EmbeddedResource.ReadDouble(7018)))
					twistTolerance=Distance.FromMetres(Annotations.EmbeddedResource.ReadDouble(7026));
				// Converged: the probe point becomes the end point.
				if (orthogonalDistance.Abs()<twistTolerance)
				{
					endPoint=searchStart;
					return;
				}
				Angle startLat=searchStart.LatGeodetic;
				// Both searchStart and searchEnd must lie past the stored latitude before the
				// search stops at a fixed latitude on startPoint's meridian; the southern check
				// mirrors this.
				if (startLat.Degrees > Annotations.EmbeddedResource.ReadDouble(7034))
				{
					startLat=searchEnd.LatGeodetic;
					if (startLat.Degrees > Annotations.EmbeddedResource.ReadDouble(7042))
					{
						endPoint=GeoPoint.FromGeodetic(Angle.FromDegrees(Annotations.EmbeddedResource.ReadDouble(7050)),startPoint.Lon);
						return;
					}
				}
				startLat=searchStart.LatGeodetic;
				if (startLat.Degrees < Annotations.EmbeddedResource.ReadDouble(7058))
				{
					startLat=searchEnd.LatGeodetic;
					if (startLat.Degrees < Annotations.EmbeddedResource.ReadDouble(7066))
					{
						endPoint=GeoPoint.FromGeodetic(Angle.FromDegrees(Annotations.EmbeddedResource.ReadDouble(7074)),startPoint.Lon);
						return;
					}
				}

				// Positive steps are damped by one stored factor while the multiplier stays above
				// a bound, and negative steps by another factor while it stays below a bound.
				if (orthogonalDistance > Distance.Zero)
				{
					if (currentTwistResolution > Annotations.EmbeddedResource.ReadDouble(7082))
                    {
                        currentTwistResolution *= Annotations.EmbeddedResource.ReadDouble(7090);
                    }
				}
				else
				{
					if (currentTwistResolution < Annotations.EmbeddedResource.ReadDouble(7098))
                    {
                        currentTwistResolution *= Annotations.EmbeddedResource.ReadDouble(7106);
                    }
				}
				orthogonalDistance*=currentTwistResolution;
				// secondStep is a scaled copy of the step; small steps also get a fixed offset
				// picked by sign, so searchEnd stays apart from searchStart.
				double oversideFactor=Annotations.EmbeddedResource.ReadDouble(7114);
				Distance secondStep=oversideFactor*orthogonalDistance;
				if (orthogonalDistance.Abs()<new Distance(Annotations.EmbeddedResource.ReadDouble(7122),(Distance.Units)Annotations.EmbeddedResource.ReadInt(7130)))
				{
					secondStep+=Distance.FromMetres(secondStep>Distance.Zero?Annotations.EmbeddedResource.ReadDouble(7142):Annotations.EmbeddedResource.ReadDouble(7134));
				}
				GeoPoint origStart=searchStart;
				// Both new probes are measured from origStart, not chained from one another.
				searchStart=targetLine.EndFrom(origStart, targetHeading, orthogonalDistance);
				// This retry depends on EndFrom returning GeoPoint.Invalid rather than throwing.
				// The second step is scaled alongside so the pair keeps its ratio.
				while (!searchStart.IsValid)
				{
					orthogonalDistance*=Annotations.EmbeddedResource.ReadDouble(7150);
					secondStep*=Annotations.EmbeddedResource.ReadDouble(7158);
					searchStart=targetLine.EndFrom(origStart,targetHeading, orthogonalDistance);
				}
				searchEnd=targetLine.EndFrom(origStart,targetHeading, secondStep);
				// Only secondStep shrinks here, because searchStart is already valid.
				while (!searchEnd.IsValid)
				{
					secondStep*=Annotations.EmbeddedResource.ReadDouble(7166);
					searchEnd=targetLine.EndFrom(origStart, targetHeading,secondStep);
				}
			}
		}


		/// <summary>
		/// A line built from an invalid start, or one whose end computation returned
		/// GeoPoint.Invalid, reports invalid.
		/// </summary>
		public override bool IsValid
		{
			get { return startPoint.IsValid && endPoint.IsValid; }
		}

		/// <summary>
		/// North offset is the difference in meridional arc length. East offset is offsetNorth
		/// scaled by dLon/dPhi, which treats the line as straight in longitude against meridional
		/// latitude. The two are combined with Math.Sqrt over Math.Pow terms whose exponents are
		/// stored.
		/// </summary>
		public static Distance Length(GeoPoint start, GeoPoint end)
		{
			double startLat=start.LatGeodetic.Radians;
			double startLong=start.Lon.Radians;
			double endLat=end.LatGeodetic.Radians;
			double endLong=end.Lon.Radians;
			Distance startArcLength=start.MeridionalArcLength();
			Distance offsetNorth=end.MeridionalArcLength()-startArcLength;
			double dLon=endLong-startLong;


			// dLon is folded by a stored amount when it passes a stored upper or lower bound;
			// RhumbHeading folds it the same way.
			if (dLon>Annotations.EmbeddedResource.ReadDouble(6494))
			{
				dLon-=Annotations.EmbeddedResource.ReadDouble(6502);
			}
			else if (dLon<Annotations.EmbeddedResource.ReadDouble(6510))
			{
				dLon+=Annotations.EmbeddedResource.ReadDouble(6518);
			}
			
			Distance offsetEast;
			// The threshold keeps dPhi away from zero. Nearly equal latitudes instead use the arc
			// length per meridional part at the mean latitude times dLon.
			if (Math.Abs(endLat - startLat)> Annotations.EmbeddedResource.ReadDouble(6526))
			{
				double dPhi=end.LatMeridional.Radians-start.LatMeridional.Radians;
				offsetEast=dLon*offsetNorth/dPhi;
			}
			else
			{
				offsetEast=GeoPoint.FromGeodetic(
					(startLat+endLat)/Annotations.EmbeddedResource.ReadDouble(6534), 
					Annotations.EmbeddedResource.ReadDouble(6542)
					,(AngleUnits)Annotations.EmbeddedResource.ReadInt(6550))
					.MeridionalArcLengthPerMeridionalPart((AngleUnits)Annotations.EmbeddedResource.ReadInt(6554))
					*dLon;
			}
			double distMetres=Math.Sqrt(Math.Pow(offsetNorth.ToMetres(),Annotations.EmbeddedResource.ReadDouble(6558))
			                            +Math.Pow(offsetEast.ToMetres(),Annotations.EmbeddedResource.ReadDouble(6566)));
			return new Distance(distMetres,(Distance.Units)Annotations.EmbeddedResource.ReadInt(6574));
		}

		protected override Distance Length_Internal(GeoPoint gpA, GeoPoint gpB)
		{
			return Length(gpA, gpB);
		}
	
		/// <summary>
		/// The box is built from the two endpoints alone.
		/// </summary>
		protected override CylRect CalcBoundingBox_Internal()
		{
			return new CylRect(new SPoint(Start), new SPoint(End));
		}

		public override GeoPoint Start
		{
			get { return startPoint;}
		}

		public override GeoPoint End
		{
			get { return endPoint;}
		}

		public override Bearing HeadingStart
		{
			get { return HeadingFrom(startPoint,endPoint);}
		}

		public override Bearing HeadingEnd
		{
			// The heading from end back to start is reversed, which gives the direction of travel
			// on arrival.
			get { return HeadingFrom(endPoint,startPoint).Reciprocal();}
		}

		public sealed override Bearing HeadingFrom(GeoPoint point1, GeoPoint point2)
		{
			return RhumbHeading(point1, point2);
		}

		/// <summary>
		/// The constructor's retry loops depend on this call returning GeoPoint.Invalid instead of
		/// throwing.
		/// </summary>
		public sealed override GeoPoint EndFrom(GeoPoint start, Bearing bearing, Distance length)
		{
			return RhumbEndFrom(start, bearing, length, Annotations.EmbeddedResource.ReadInt(6578)!=0);
		}

		internal override GeoPoint MidpointOf(GeoPoint point1, GeoPoint point2)
        {
            return Bisect(point1,point2);
        }

		/// <summary>
		/// Finds the midpoint in one of two ways. When the Cartesian parametric z values are close
		/// or the xy cross product is small, and the mean z is also small, it averages in xy.
		/// Otherwise it averages meridional latitudes and longitudes.
		/// </summary>
		public static GeoPoint Bisect(GeoPoint point1, GeoPoint point2)
		{
			double point1Lat;
			double point2Lat;
			double point1Lon;
			double point2Lon;
			double avgLat;
			double avgLon;

            double point1X;
            double point1Y;
            double point1Z;
            double point2X;
            double point2Y;
            double point2Z;
            point1.CartesianParametric().XYZ(out point1X, out point1Y, out point1Z, (LatitudeType)Annotations.EmbeddedResource.ReadInt(6582), (CartesianParametricCoordinate.NormalisationType)Annotations.EmbeddedResource.ReadInt(6586));
            point2.CartesianParametric().XYZ(out point2X, out point2Y, out point2Z, (LatitudeType)Annotations.EmbeddedResource.ReadInt(6590), (CartesianParametricCoordinate.NormalisationType)Annotations.EmbeddedResource.ReadInt(6594));
            double xyzDiff=point1Z-point2Z;
            double crossProduct = point1X*point2Y - point1Y*point2X;
			
			if (Math.Abs(xyzDiff) < Annotations.EmbeddedResource.ReadDouble(6598) ||
			    Math.Abs(crossProduct) < Annotations.EmbeddedResource.ReadDouble(6606))
			{
				double avgZ=(point1Z + point2Z)/Annotations.EmbeddedResource.ReadDouble(6614);
				
				if (Math.Abs(avgZ) < Annotations.EmbeddedResource.ReadDouble(6622))
				{
					double xy1Radius=Math.Sqrt(Math.Pow(point1X,Annotations.EmbeddedResource.ReadDouble(6630))
					                                     +Math.Pow(point1Y,Annotations.EmbeddedResource.ReadDouble(6638)));
					double xy2Radius=Math.Sqrt(Math.Pow(point2X,Annotations.EmbeddedResource.ReadDouble(6646))
					                                     +Math.Pow(point2Y,Annotations.EmbeddedResource.ReadDouble(6654)));
					

					// Each xy vector is weighted by the other's radius, so the sum lies on the
					// bisector of the two directions. For example, (1,0) and (0,2) have radii 1
					// and 2, giving (2,2), which points at 45°.
					double avgX=point1X*xy2Radius+point2X*xy1Radius;
					double avgY=point1Y*xy2Radius+point2Y*xy1Radius;
					// norm rescales the xy length using avgZ before the result is converted back
					// to a GeoPoint.
					double norm=Math.Sqrt((Annotations.EmbeddedResource.ReadDouble(6662)-Math.Pow(avgZ,Annotations.EmbeddedResource.ReadDouble(6670)))
					                                /(Math.Pow(avgX,Annotations.EmbeddedResource.ReadDouble(6678))+Math.Pow(avgY,Annotations.EmbeddedResource.ReadDouble(6686))));

					avgX*=norm;
					avgY*=norm;

					return GeoPoint.FromCartesianParametric(avgX,avgY,avgZ);
				}
			}

			point1Lat=point1.LatMeridional.Radians;
			point1Lon=point1.Lon.Radians;
			point2Lat=point2.LatMeridional.Radians;
			point2Lon=point2.Lon.Radians;

			// The latitudes are averaged as meridional values and the mean is converted back to a
			// geodetic latitude.
			avgLat=GeoPoint.FromMeridional((point1Lat+point2Lat)/Annotations.EmbeddedResource.ReadDouble(6694), Annotations.EmbeddedResource.ReadDouble(6702), (AngleUnits)Annotations.EmbeddedResource.ReadInt(6710))
				.LatGeodetic.Radians;
            avgLon=(point1Lon+point2Lon)/Annotations.EmbeddedResource.ReadDouble(6714);
			// When the longitudes are further apart than a stored bound, avgLon is shifted by one
			// of two stored amounts, chosen by avgLon's sign.
			if (Math.Abs(point1Lon-point2Lon)>Annotations.EmbeddedResource.ReadDouble(6722))
			{
				avgLon+=avgLon<Annotations.EmbeddedResource.ReadDouble(6730)?Annotations.EmbeddedResource.ReadDouble(6746):Annotations.EmbeddedResource.ReadDouble(6738);
			}

			return GeoPoint.FromGeodetic(avgLat, avgLon, (AngleUnits)Annotations.EmbeddedResource.ReadInt(6754));
		}

		public override GeoLine GeoLineOfThisType(GeoPoint start, GeoPoint end)
		{
		    return new GeoLine_Rhumb(start,end);
		}

	    internal override int MaxRecursionDepth
	    {
	        get { return Annotations.EmbeddedResource.ReadInt(6758); }
	    }

	    public override LineKind Shape
		{
		    get { return (LineKind)Annotations.EmbeddedResource.ReadInt(6762);}
		}

		protected override bool ObeysOppositeSideEndpointsPrinciple
		{
		    get { return Annotations.EmbeddedResource.ReadInt(6766)!=0;}
		}

		protected override bool PathIsImplementationDefinedGivenApproximateEndpoints
		{
			// When the endpoints differ in longitude by more than AngleNearly180Degrees, small
			// errors in their positions can send the path either way round.
			get { return AbsoluteLongitudeDifference(Start.Lon, End.Lon) > AngleNearly180Degrees;}
		}

		protected override GeoPoint PointOfClosestApproach(GeoPoint point)
		{
			// Builds a rhumb line from point onto this line and keeps the end that the search
			// finds.
			return new GeoLine_Rhumb(point, this).End;
		}

		protected override bool IsMonotonicInLongitude()
		{
			return Annotations.EmbeddedResource.ReadInt(6770)!=0;
		}

		/// <summary>
		/// Interpolates meridional latitude linearly in longitude. For example, start at 10°, end
		/// at 30° and meridian at 15° give factor = 5/20 = 0.25.
		/// </summary>
		protected override GeoPoint IntersectionWithMeridianAt(Angle meridianLongitude)
		{
			double denominator=AbsoluteLongitudeDifference(Start.Lon, End.Lon).Degrees;
			double numerator=AbsoluteLongitudeDifference(Start.Lon, meridianLongitude).Degrees;
			double factor=numerator/denominator;
			return GeoPoint.FromMeridional((Annotations.EmbeddedResource.ReadDouble(6774)-factor)*Start.LatMeridional+factor*End.LatMeridional, 
				meridianLongitude);

		}

		protected override bool RhumbApproximationIsValidForIntersections()
		{
			return Annotations.EmbeddedResource.ReadInt(6782)!=0;
		}
		
		/// <summary>
		/// Atan2(dLon, dMerid) measures the bearing from north toward east; for example, dMerid = 0
		/// with a positive dLon gives π/2.
		/// </summary>
		static Bearing RhumbHeading(GeoPoint point1, GeoPoint point2)
		{
			double point1Meridional=point1.LatMeridional.Radians;
			double point1Lon=point1.Lon.Radians;
            double point2Meridional=point2.LatMeridional.Radians;
            double point2Lon=point2.Lon.Radians;
			double dMerid=point2Meridional-point1Meridional;
			double dLon=point2Lon-point1Lon;
            if (dLon > Annotations.EmbeddedResource.ReadDouble(6786))
            {
                dLon-=Annotations.EmbeddedResource.ReadDouble(6794);
            }
            else if (dLon < Annotations.EmbeddedResource.ReadDouble(6802))
            {
                dLon+=Annotations.EmbeddedResource.ReadDouble(6810);
            }
			
			return new Bearing(Math.Atan2(dLon,dMerid),(AngleUnits)Annotations.EmbeddedResource.ReadInt(6818));
		}

		/// <summary>
		/// Adds the north component, length·cos(bearing), to the start's meridional arc length and
		/// inverts that to get the end latitude. It then derives the longitude change q.
		/// </summary>
		static GeoPoint RhumbEndFrom(GeoPoint start, Bearing bearing, Distance length,bool throwOnFailure)
		{
			if (!start.IsValid)
			{
				// An invalid start either throws or yields GeoPoint.Invalid, depending on
				// throwOnFailure.
				if (throwOnFailure)
				{
				    throw new ArgumentException(Annotations.EmbeddedStringReader.ReadString(945));
				}
				return GeoPoint.Invalid;
			}
			double startLat=start.LatGeodetic.Radians;
			double startLon=start.Lon.Radians;
			Distance deltaNS = length * bearing.Cos();
			Distance endN= start.MeridionalArcLength() + deltaNS;
			double endLat= GeoPoint.InverseMeridionalArcLength((AngleUnits)Annotations.EmbeddedResource.ReadInt(6822), endN);
			Distance deltaEW= length * bearing.Sin();
			double q;
			if (deltaNS.Abs().ToMetres()>Annotations.EmbeddedResource.ReadDouble(6826))
			{
				q = GeoPoint.FromGeodetic(endLat, Annotations.EmbeddedResource.ReadDouble(6834),(AngleUnits)Annotations.EmbeddedResource.ReadInt(6842))
					.LatMeridional.Radians - start.LatMeridional.Radians;
				// q is deltaEW/deltaNS times the change in meridional latitude; on a 45° bearing
				// the ratio is 1, so q equals that change.
				q = deltaEW*q/deltaNS;
			}
			else
			{
				// Near east–west moves would divide by a tiny deltaNS, so the mean-latitude scale
				// is used instead.
				double avgLat=(startLat+endLat)/Annotations.EmbeddedResource.ReadDouble(6846);
				q = deltaEW/GeoPoint.FromGeodetic(avgLat, Annotations.EmbeddedResource.ReadDouble(6854),(AngleUnits)Annotations.EmbeddedResource.ReadInt(6862))
					.MeridionalArcLengthPerMeridionalPart((AngleUnits)Annotations.EmbeddedResource.ReadInt(6866));
			}
			// A longitude change beyond a stored bound is treated as a failure, by throwing or by
			// returning Invalid per throwOnFailure.
			if (Math.Abs(q) > Annotations.EmbeddedResource.ReadDouble(6870))
			{
				if (throwOnFailure)
				{
				    throw new ArgumentException(Annotations.EmbeddedStringReader.ReadString(1018));
				}
				return GeoPoint.Invalid;
			}
			double endLong=startLon+q;
			// The end longitude is wrapped by stored amounts when it passes stored bounds.
			if (endLong<Annotations.EmbeddedResource.ReadDouble(6878))
			{
				endLong+=Annotations.EmbeddedResource.ReadDouble(6886);
			}
			else if (endLong>Annotations.EmbeddedResource.ReadDouble(6894))
			{
				endLong-=Annotations.EmbeddedResource.ReadDouble(6902);
			}
			return GeoPoint.FromGeodetic(endLat, endLong, (AngleUnits)Annotations.EmbeddedResource.ReadInt(6910));
		}

		public override string ToString()
		{
			// The format string is read from EmbeddedStringReader, and Start and End fill its two
			// placeholders.
			return string.Format(Annotations.EmbeddedStringReader.ReadString(1194),Start,End);
		}
	}
}
