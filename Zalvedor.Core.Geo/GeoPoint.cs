/*
 * Holds a position as geodetic latitude and longitude in degrees, on the ellipsoid described by
 * the WGS84 constants, and treats any out-of-range input as an invalid point stored as NaN.
 * Factory methods turn geocentric, parametric and meridional latitudes, or a parametric Cartesian
 * vector, into geodetic degrees before calling the private constructor. The other latitude kinds
 * are recomputed through GeoMath each time they are read. The struct also computes meridional arc
 * length and inverts it by Newton iteration, and it parses latitude/longitude text by moving one
 * shared index through a CharacterSubstitutionTable. Points can be compared exactly or within a
 * distance tolerance, and text output goes through PositionFormat or PositionFormatter.
 */
using System;
using System.Globalization;
using System.Linq;
using System.ComponentModel;
using Zalvedor.Core.Geo.Formatting;
using static Zalvedor.Core.Geo.CharacterSubstitutionTable;

namespace Zalvedor.Core.Geo
{
	[GeoPointAttribute]
	[TypeConverter(typeof(GeoPointTypeConverter))]
	public struct GeoPoint : IFormattable, IEquatable<GeoPoint>, IFormattablePosition
	{
		#region GeoPoint Geodetic Constants Access

		/// <summary>
		/// Series coefficients shared by MeridionalArcLength and InverseMeridionalArcLength; the
		/// inverse only converges to the forward result if both use the same four values.
		/// </summary>
		const double MeridionalArcCoefficient0 = 0.9983242984492565;
		const double MeridionalArcCoefficient2 = 0.0025146070658313307;
		const double MeridionalArcCoefficient4 = 2.6390466054977716e-06;
		const double MeridionalArcCoefficient6 = 3.4180461082234063e-09;

		public static double EllipsoidMajorWGS84
		{
			get
			{
				return 6378137.0;
			}
		}

		public static double EllipsoidMinorWGS84
		{
			get
			{
				return 6356752.3142;
			}
		}

		public static double EllipsoidOblatenessWGS84
		{
			get
			{
				return 0.996647189328169;
			}
		}

		public static double EllipsoidFirstEccentricitySquaredWGS84
		{
			get
			{
				return 0.006694380004260835;
			}
		}

		#endregion

        #region Ctor Primitives


		/// <summary>
		/// The only state: geodetic latitude and longitude in degrees, both NaN when the point is
		/// invalid.
		/// </summary>
		readonly double latGeodeticDeg;
		readonly double lonDeg;

		/// <summary>
		/// Accepts latitude in [-90, 90] and longitude in [-180, 360], folding values above 180
		/// down by 360 (270 becomes -90, 360 becomes 0, 180 stays 180). NaN fails every comparison,
		/// so NaN input lands in the invalid branch, which Invalid relies on.
		/// </summary>
		GeoPoint(double latGeodeticDeg, double lonDeg)
		{
			if (
				(-90.0 <= latGeodeticDeg && latGeodeticDeg <= 90.0) &&
				(-180.0 <= lonDeg && lonDeg <= 360.0)
			)
			{
				if (lonDeg > 180.0) lonDeg -= 360.0;
				this.latGeodeticDeg = latGeodeticDeg;
				this.lonDeg = lonDeg;
			}
			else
			{
				this.latGeodeticDeg = this.lonDeg = double.NaN;
			}
		}


		#endregion

        #region Ctors

		/// <summary>
		/// Geodetic Latitude / Longitude
		/// </summary>
		public static GeoPoint FromGeodetic(Angle latGeodetic, Angle lon)
		{
			return new GeoPoint(latGeodetic.Degrees, lon.Degrees);
		}

		/// <summary>
		/// The default unit is degrees; both values are converted to degrees before the range
		/// check.
		/// </summary>
		public static GeoPoint FromGeodetic(double latGeodetic, double lon, AngleUnits u = AngleUnits.Degs)
		{
			return new GeoPoint(Angle.ConvertAngleToDegsFromUnit(u, latGeodetic), Angle.ConvertAngleToDegsFromUnit(u, lon));
		}

		/// <summary>
		/// Only geodetic degrees are stored, so each non-geodetic latitude is converted here and
		/// converted back by its getter.
		/// </summary>
		public static GeoPoint FromGeocentric(Angle latGeocentric, Angle lon)
		{
			return new GeoPoint(GeoMath.LatitudeGeodeticDegFromLatitudeGeocentricDeg(latGeocentric.Degrees), lon.Degrees);
		}
		public static GeoPoint FromGeocentric(double latGeocentric, double lon, AngleUnits u)
		{
			return new GeoPoint(GeoMath.LatitudeGeodeticDegFromLatitudeGeocentricDeg(Angle.ConvertAngleToDegsFromUnit(u, latGeocentric)), Angle.ConvertAngleToDegsFromUnit(u, lon));
		}
		public static GeoPoint FromParametric(Angle latParametric, Angle lon)
		{
			return new GeoPoint(GeoMath.LatitudeGeodeticDegFromLatitudeParametricDeg(latParametric.Degrees), lon.Degrees);
		}
		public static GeoPoint FromParametric(double latParametric, double lon, AngleUnits u)
		{
			return new GeoPoint(GeoMath.LatitudeGeodeticDegFromLatitudeParametricDeg(Angle.ConvertAngleToDegsFromUnit(u, latParametric)), Angle.ConvertAngleToDegsFromUnit(u, lon));
		}
		public static GeoPoint FromMeridional(Angle latMeridional, Angle lon)
		{
			return new GeoPoint(GeoMath.LatitudeGeodeticDegFromLatitudeMeridionalDeg(latMeridional.Degrees), lon.Degrees);
		}
		public static GeoPoint FromMeridional(double latMeridional, double lon, AngleUnits u)
		{
			return new GeoPoint(GeoMath.LatitudeGeodeticDegFromLatitudeMeridionalDeg(Angle.ConvertAngleToDegsFromUnit(u, latMeridional)), Angle.ConvertAngleToDegsFromUnit(u, lon));
		}

		/// <summary>
		///  Cartesian coordinates where (X, Y) is the equatorial plane; X -> 0 Lon; Y -> 90 Lon.
		///  (Z) is rotation axis parallel to Latitude 90
		/// </summary>
		/// <returns>GeoPoint (Lat,Lon) coords where Altitude is lost, usually don't want to lose Height</returns>
		public static GeoPoint FromCartesianParametric(Vector3D xyz)
		{
			return FromCartesianParametricImpl(xyz);
		}
		public static GeoPoint FromCartesianParametric(double x, double y, double z)
		{
			return GeoPoint.FromCartesianParametric(new Vector3D(x, y, z));
		}

		#endregion

        #region Invalid / IsValid

		public static GeoPoint Invalid
		{
			get
			{
				return new GeoPoint(double.NaN, double.NaN);
			}
		}


		/// <summary>
		/// Checking latitude alone is enough because the constructor sets both fields to NaN
		/// together.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return !double.IsNaN(latGeodeticDeg);
			}
		}

		#endregion

		/// <summary>
		/// Mixes the two degree hashes as (391 + latHash) * 23 + lonHash, so points that are Equal
		/// hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			int latHash = LatGeodetic.Degrees.GetHashCode();
			int lonHash = Lon.Degrees.GetHashCode();
			return (unchecked(17 * 23) + latHash) * 23 + lonHash;
		}

        #region Common ReturnTypes

		/// <summary>
		/// Geodetic Latitude is that which is used for WGS84 norm. Note that this is not the
		/// same for all geodetic systems.
		/// </summary>
		public Angle LatGeodetic
		{
			get
			{
				if (!this.IsValid)
				{
					return Angle.Invalid;
				}
				return new Angle(latGeodeticDeg);
			}
		}

		public Angle LatMeridional
		{
			get
			{
				if (!this.IsValid)
				{
					return Angle.Invalid;
				}
				return new Angle(GeoMath.LatitudeMeridionalDegFromLatitudeGeodeticDeg(latGeodeticDeg));
			}
		}
		public Angle LatGeocentric
		{
			get
			{
				if (!this.IsValid)
				{
					return Angle.Invalid;
				}
				return new Angle(GeoMath.LatitudeGeocentricDegFromLatitudeGeodeticDeg(latGeodeticDeg));
			}
		}
		public Angle LatParametric
		{
			get
			{
				if (!this.IsValid)
				{
					return Angle.Invalid;
				}
				return new Angle(GeoMath.LatitudeParametricDegFromLatitudeGeodeticDeg(latGeodeticDeg));
			}
		}

		public Angle Lon
		{
			get
			{
				if (!this.IsValid)
				{
					return Angle.Invalid;
				}
				return new Angle(lonDeg);
			}
		}

		/// <summary>
		/// Cartesian coordinates where (X, Y) is the equatorial plane; X -> 0 Lon; Y -> 90 Lon.
		/// (Z) is rotation axis parallel to Latitude 90
		/// </summary>
		public CartesianParametricCoordinate CartesianParametric()
		{
			return GetCartesianParametricImpl();
		}

		/// <summary>
		/// Evaluates a * (c0·φ − c2·sin2φ + c4·sin4φ − c6·sin6φ) on |φ| and restores the sign, so
		/// southern latitudes give negative metres and the equator gives 0.
		/// </summary>
		public Distance MeridionalArcLength()
		{
			double phi = LatGeodetic.Radians;
			bool negative = (phi < 0.0);
			if(negative) phi = -phi;

			double sin2Phi = Math.Sin(2.0 * phi);
			double sin4Phi = Math.Sin(4.0 * phi);
			double sin6Phi = Math.Sin(6.0 * phi);

			double res = EllipsoidMajorWGS84 * (MeridionalArcCoefficient0*phi - MeridionalArcCoefficient2 * sin2Phi + MeridionalArcCoefficient4 * sin4Phi - MeridionalArcCoefficient6 * sin6Phi);

			return new Distance(negative? -res : res, Distance.Units.Metres);
		}

		/// <summary>
		/// Inverts MeridionalArcLength with up to 10 Newton steps, starting from φ = s / (a·c0),
		/// which is the series without its sine terms. It returns radians, or the converted value
		/// for any other unit; an arc length of 0 returns 0 on the first pass.
		/// </summary>
		public static double InverseMeridionalArcLength(AngleUnits eUnits, Distance dArcLength)
		{
			double arclength = dArcLength.ToMetres();
			bool negative = (arclength < 0.0);
			if(negative) arclength = -arclength;

			double phi = arclength / (GeoPoint.EllipsoidMajorWGS84*MeridionalArcCoefficient0);

			// The tolerance is compared against the arc-length error in metres, not against the
			// angle.
			double convergenceCriteria = 0.000000005; // 5 nanometres 
			for (int i = 0; i < 10; ++i)
			{
				double sin2Phi = Math.Sin(2.0 * phi);
				double sin4Phi = Math.Sin(4.0 * phi);
				double sin6Phi = Math.Sin(6.0 * phi);

				double comp = GeoPoint.EllipsoidMajorWGS84 * (MeridionalArcCoefficient0*phi - MeridionalArcCoefficient2 * sin2Phi + MeridionalArcCoefficient4 * sin4Phi - MeridionalArcCoefficient6 * sin6Phi);
				double err = arclength - comp;
				if (Math.Abs(err) < convergenceCriteria)
				{
					// tolerance ok
					if (phi > Math.PI / 2) phi = Math.PI / 2;
					if (negative) phi = -phi;
					return (eUnits != AngleUnits.Rads) ? Angle.ConvertAngleToUnitFromDegs(eUnits, MathX.Deg(phi)) : phi;
				}
				else
				{
					double sinphi = Math.Sin(phi);
					// d^1.5 / (b·(b/a)) equals (1 − e²sin²φ)^1.5 / (a(1 − e²)), the reciprocal of
					// the meridian's radius of curvature, so err times it is the Newton step in
					// radians.
					double d = 1.0 - GeoPoint.EllipsoidFirstEccentricitySquaredWGS84 * sinphi * sinphi;
					double derivative = d * Math.Sqrt(d) / (GeoPoint.EllipsoidMinorWGS84 * GeoPoint.EllipsoidOblatenessWGS84);

					double correction = err * (derivative);
					phi += correction;
				}
			}

			// Not converged, return current iteration
			if (negative) phi = -phi;
			return (eUnits != AngleUnits.Rads) ? Angle.ConvertAngleToUnitFromDegs(eUnits, MathX.Deg(phi)) : phi;
		}

		/// <summary>
		/// Computes a·cosφ / √(1 − e²sin²φ), the metres along the parallel per radian of longitude;
		/// at the equator that is 6378137 m. For units other than Rads, the metre value goes
		/// through MathX.Rad and Angle.ConvertAngleToDegsFromUnit before being multiplied by one
		/// metre.
		/// </summary>
		public Distance MeridionalArcLengthPerMeridionalPart(AngleUnits eMeridionalPartUnit)
		{
			double cosPhi = LatGeodetic.Cos();
			double sinPhi = LatGeodetic.Sin();

			double res = GeoPoint.EllipsoidMajorWGS84*cosPhi/Math.Sqrt(1.0 - GeoPoint.EllipsoidFirstEccentricitySquaredWGS84*sinPhi*sinPhi);

			Distance d = new Distance(res, Distance.Units.Metres);

			return (eMeridionalPartUnit != AngleUnits.Rads) ? Angle.ConvertAngleToDegsFromUnit(eMeridionalPartUnit, MathX.Rad(d.ToMetres())) * Distance.Metre : d;
		}
        #endregion

        #region ToString and Parse

		public override string ToString()
		{
			return PositionFormat.Format(PositionFormat.Invariant, this, null);
		}

		/// <summary>
		/// Throws InvalidOperationException, with the input in the message, whenever TryParse
		/// fails.
		/// </summary>
		public static GeoPoint Parse(string inputString, CharacterSubstitutionTable table)
		{
			GeoPoint gp;
			if (!TryParse(inputString, out gp, table))
			{
				throw new InvalidOperationException("Could not parse string: " + inputString);
			}
			return gp;
		}

		/// <summary>
		/// Reads latitude, an optional separator, then longitude, with all three calls advancing
		/// the same ix. A null table is replaced by one that accepts anything. Characters after the
		/// longitude are not examined. Parsed values beyond ±90 or ±180 degrees are rejected, even
		/// though the constructor itself would fold longitudes up to 360.
		/// </summary>
		public static bool TryParse(string inputString, out GeoPoint gp, CharacterSubstitutionTable table)
		{
			int ix = 0;
			if (table == null)
			{
				table = new CharacterSubstitutionTable(CharacterTableType.AcceptsAnything);
			}
			Angle latitude = ParseGeoAngle(isLatitude: true, inputString, ref ix, table);
			if (!latitude.IsValid)
			{
				gp = GeoPoint.Invalid;
				return false;
			}
			ParseToken(TokenType.TokLatLonSep, inputString, ref ix, table);
			Angle longitude = ParseGeoAngle(isLatitude: false, inputString, ref ix, table);
			if (!longitude.IsValid)
			{
				gp = GeoPoint.Invalid;
				return false;
			}
			if (latitude.Abs().Value(AngleUnits.Degs) > 90 || longitude.Abs().Value(AngleUnits.Degs) > 180)
			{
				gp = GeoPoint.Invalid;
				return false;
			}
			gp = new GeoPoint(latitude.Value(AngleUnits.Degs), longitude.Value(AngleUnits.Degs));
			return true;
		}

		/// <summary>
		/// Leading space and the latitude or longitude label are consumed if present; their
		/// ParseToken results are ignored, so none of them is required.
		/// </summary>
		private static Angle ParseGeoAngle(bool isLatitude, string inputString, ref int ix, CharacterSubstitutionTable table)
		{
			ParseToken(TokenType.TokSpace, inputString, ref ix, table);
			ParseToken(isLatitude ? TokenType.TokLat : TokenType.TokLon, inputString, ref ix, table);
			ParseToken(TokenType.TokSpace, inputString, ref ix, table);

			Angle angle = ParseDMSAngle(inputString, ref ix, table);
			if (!angle.IsValid)
			{
				return default(Angle);
			}

			// A direction letter must match the axis (N/S for latitude, E/W for longitude), or
			// default(Angle) is returned. S or W negates the value, so "-10 S" parses to +10
			// degrees.
			CharacterSubstitutionTable.TokenType? dirToken = table.GetNSEW(inputString, ref ix);
			if (dirToken.HasValue)
			{
				if (isLatitude && dirToken != TokenType.TokN && dirToken != TokenType.TokS)
				{
					return default(Angle);
				}
				if (!isLatitude && dirToken != TokenType.TokE && dirToken != TokenType.TokW)
				{
					return default(Angle);
				}
				if (dirToken == TokenType.TokS || dirToken == TokenType.TokW)
				{
					angle *= -1.0;
				}
			}

			return angle;
		}

		/// <summary>
		/// Degrees are required, minutes are optional, and seconds are tried only when the minutes
		/// had no fraction. "12°30'15\"" gives 12 + 0.5 + 0.0041667 degrees, while for "12°30.5'"
		/// no seconds are read. A leading minus negates the whole sum, so "-12°30'" gives -12.5,
		/// not -11.5.
		/// </summary>
		private static Angle ParseDMSAngle(string inputString, ref int ix, CharacterSubstitutionTable table)
		{
			bool preNeg = ParseToken(TokenType.TokMinus, inputString, ref ix, table);

			double degrees;
			bool hasFraction;
			if (!TryParseNumber(TokenType.TokDegree, inputString, ref ix, table, out degrees, out hasFraction))
			{
				return default(Angle);
			}
			Angle res = new Angle(degrees, AngleUnits.Degs);

			double minutes;
			if (TryParseNumber(TokenType.TokMinute, inputString, ref ix, table, out minutes, out hasFraction))
			{
				res += new Angle(minutes, AngleUnits.Mins);

				if (!hasFraction)
				{
					double seconds;
					if (TryParseNumber(TokenType.TokSecond, inputString, ref ix, table, out seconds, out hasFraction))
					{
						res += new Angle(seconds, AngleUnits.Secs);
					}
				}
			}

			if (preNeg)
			{
				res *= -1.0;
			}

			return res;
		}

		/// <summary>
		/// Consumes a run of digits, then optional space, a component separator and the unit
		/// symbol, and then an optional decimal part followed by the same tokens again. This lets
		/// the symbol come before or after the fraction, as in "12.5°" or "12°.5". An empty digit
		/// run, or one too large for int, fails without moving ix.
		/// </summary>
		private static bool TryParseNumber(TokenType ttUnit, string inputString, ref int ix, CharacterSubstitutionTable table, out double val, out bool hasFraction)
		{
			string integerPart = new string(inputString.Substring(ix).ToCharArray().TakeWhile(char.IsDigit).ToArray());
			hasFraction = false;
			int intVal;
			if (int.TryParse(integerPart, out intVal))
			{
				ix += integerPart.Length;
				ParseToken(TokenType.TokSpace, inputString, ref ix, table);
				ParseToken(TokenType.TokAngleComponentSep, inputString, ref ix, table);
				ParseToken(TokenType.TokSpace, inputString, ref ix, table);
				ParseToken(ttUnit, inputString, ref ix, table);
				ParseToken(TokenType.TokSpace, inputString, ref ix, table);

				if (ParseToken(TokenType.TokDecimal, inputString, ref ix, table))
				{
					// If a decimal token has no digits after it, the TryParse below fails and the
					// integer value is returned, with ix left past the decimal token.
					string decimalPart = new string(inputString.Substring(ix).ToCharArray().TakeWhile(char.IsDigit).ToArray());
					double decimalVal;
					if (double.TryParse(decimalPart, NumberStyles.Any, CultureInfo.InvariantCulture, out decimalVal))
					{
						// The integer and fraction digits are joined and parsed once with the
						// invariant culture: "12" and "75" give 12.75.
						string doubleString = integerPart + "." + decimalPart;

						val = double.Parse(doubleString, NumberStyles.Any, CultureInfo.InvariantCulture);
						hasFraction = true;

						ix += decimalPart.Length;
						ParseToken(TokenType.TokSpace, inputString, ref ix, table);
						ParseToken(TokenType.TokAngleComponentSep, inputString, ref ix, table);
						ParseToken(TokenType.TokSpace, inputString, ref ix, table);
						ParseToken(ttUnit, inputString, ref ix, table);
						ParseToken(TokenType.TokSpace, inputString, ref ix, table);
						return true;
					}
				}

				val = intVal;
				return true;
			}

			val = default(double);
			return false;
		}

		private static bool ParseToken(TokenType tt, string inputString, ref int ix, CharacterSubstitutionTable table)
		{
			return table.GetToken(tt, inputString, ref ix);
		}

		#endregion

		#region Equality

		/*-----------------------------------------------*/
		/*---------------- Equality Funcs ---------------*/
		/*-----------------------------------------------*/

		public bool Equals(GeoPoint other)
		{
			// Compares the stored degrees exactly, so (0, 180) and (0, -180) are not equal, while
			// longitude 360 equals longitude 0 after folding.
			if (IsValid && other.IsValid)
			{
				// Latitude
				if ((this.latGeodeticDeg == other.latGeodeticDeg) && (this.lonDeg == other.lonDeg))
					return true;
				else
					return false;
			}

			// Either is invalid : if both are invalid, return is true, if only one invalid return is false
			return (this.IsValid == other.IsValid);
		}

		/// <summary>
		/// Any object that is not a boxed GeoPoint, including null, is unequal.
		/// </summary>
		public override bool Equals(object other)
		{
			if (other is GeoPoint)
				return this.Equals((GeoPoint)other);
			else
				return false;
		}

		public static bool operator ==(GeoPoint left, GeoPoint right)
		{
			return left.Equals(right);
		}
		public static bool operator !=(GeoPoint left, GeoPoint right)
		{
			return !left.Equals(right);
		}

		/// <summary>
		/// Exactly equal
		/// </summary>
		public bool Identical(GeoPoint other)
		{
			return this.Equals(other);
		}


		/// <summary>
		/// Returns true when the points are farther apart than the tolerance. An invalid or zero
		/// tolerance falls back to exact inequality. One invalid point is distinct from a valid
		/// one, but two invalid points are not distinct.
		/// </summary>
		public bool Distinct(GeoPoint other, Distance tolerance)
		{
			if (IsValid && other.IsValid)
			{
				if (tolerance.IsValid)
				{
					if (tolerance != Distance.Zero)
					{
						// (NM/60) == Deg approx
						double toleranceInDeg = Math.Abs(tolerance.Value(Distance.Units.NauticalMiles)/60.0);

						// difference in Latitude is within the converted distance tolerance
						double latAbsDiff = Math.Abs((this.latGeodeticDeg - other.LatGeodetic.Degrees));
						// With the wrap-around step below, longitudes 179 and -179 differ by 2
						// degrees, not 358.
						double lonAbsDiff = Math.Abs(this.Lon.Degrees - other.Lon.Degrees);
						// Wrap-around correction
						if (lonAbsDiff > 180.0) lonAbsDiff = 360 - lonAbsDiff;

						// Larger of the two latitudes
						double maxLat = (this.latGeodeticDeg >= other.LatGeodetic.Degrees ? this.latGeodeticDeg : other.LatGeodetic.Degrees);

						// Difference in lat alone exceeds the tolerance

						if (latAbsDiff - toleranceInDeg > 0.0)
						{
							return true;
						}
						else
						{
							// Cheap check in raw degrees first; because cos² never exceeds 1, a
							// pair inside this circle is also inside the scaled test below.
							if (MathX.Sqr(latAbsDiff) + MathX.Sqr(lonAbsDiff) <= MathX.Sqr(toleranceInDeg))
							{
								// point are within the degree radius
								return false;
							}

							// scale the lon difference so it becomes a Latitude diff to approximate distance calc
							// (Lat = 0 => Lon diff: 90deg => Distance diff : (quarter of the equator))
							// (Lat = 90 => Lon diff: 90deg => Distance diff : ~0)
							double cosMaxLat = Math.Cos(MathX.Rad(maxLat));

							// Longitude difference is shrunk by the cosine of the larger signed
							// latitude. Example with a 60 NM tolerance (1 degree), a latitude
							// difference of 0.5 and a longitude difference of 1.2 at 60 degrees:
							// 0.25 + 1.44 exceeds 1, but 0.25 + 0.25 × 1.44 = 0.61, so the points
							// are not distinct.
							return ((MathX.Sqr(latAbsDiff) + MathX.Sqr(cosMaxLat) * MathX.Sqr(lonAbsDiff)) > MathX.Sqr(toleranceInDeg));
						}
					}
					else
					{
						// Degenerate case; zero tolerance
						return !this.Equals(other);
					}
				}
				else
				{
					// Invalid defaults to using Equals func
					return !this.Equals(other);
				}
			}
			else
			{
				// Two invalid points are equal
				return !(this.IsValid == other.IsValid);
			}
		}

		#endregion

		#region Private Helper Statics

		/// <summary>
		/// Only the ratio z / √(x² + y²) matters, so vector length (and any height) is lost. Since
		/// tanβ = f·tanφ, atan2(z, P·f) recovers geodetic latitude. (1, 0, 0) gives (0, 0), and the
		/// zero vector also gives (0, 0) because Math.Atan2(0, 0) is 0.
		/// </summary>
		static GeoPoint FromCartesianParametricImpl<T>(T c) where T: IVector3D<double>
		{
			double P = Math.Sqrt(Math.Pow(c.X, 2) + Math.Pow(c.Y, 2));
			double lat = Math.Atan2(c.Z, P * GeoPoint.EllipsoidOblatenessWGS84);
			double lon = Math.Atan2(c.Y, c.X);

			return GeoPoint.FromGeodetic(lat, lon, AngleUnits.Rads);
		}

		/// <summary>
		/// Builds the unit vector (cosβ·cosλ, cosβ·sinλ, sinβ) from the reduced latitude β =
		/// atan(f·tanφ), which FromCartesianParametricImpl inverts. An invalid point yields
		/// default(CartesianParametricCoordinate).
		/// </summary>
		CartesianParametricCoordinate GetCartesianParametricImpl()
		{
			if (!this.IsValid)
			{
				return default(CartesianParametricCoordinate);
			}

			double reducedLatitude = Math.Atan(this.LatGeodetic.Tan() * GeoPoint.EllipsoidOblatenessWGS84);

			double reducedLatitudeRefMajor = Math.Cos(reducedLatitude);

			double x = reducedLatitudeRefMajor * this.Lon.Cos();
			double y = reducedLatitudeRefMajor * this.Lon.Sin();
			double z = Math.Sin(reducedLatitude);
			
			return CartesianParametricCoordinate.FromParametric(x, y, z);
		}

		#endregion

        #region IFormattable and IFormattablePosition

		string IFormattable.ToString(string format, IFormatProvider cultureInfo)
		{
			return PositionFormatter.Format(this, format, cultureInfo);
		}

		/// <summary>
		/// These return the raw stored degrees, which are NaN for an invalid point, rather than
		/// going through the Angle getters.
		/// </summary>
		double IFormattablePosition.Latitude
		{
			get
			{
				return this.latGeodeticDeg;
			}
		}

		double IFormattablePosition.Longitude
		{
			get
			{
				return this.lonDeg;
			}
		}

		#endregion
	}
}
