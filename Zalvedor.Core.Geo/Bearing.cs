/*
 * Holds a heading as degrees, normalised by both constructors, and every operator goes through
 * FromDegrees, so each result is normalised again. Comparisons and equality work on those stored
 * degrees.
 */
using System;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// A heading held in degrees and always normalised to [0°, 360°), including the results of
    /// its operators.
    /// </summary>
    public readonly struct Bearing
    {
        private readonly double degrees;

        /// <summary>
        /// The single-argument form takes radians, unlike Angle(double).
        /// </summary>
        public Bearing(double radians) : this(radians, AngleUnits.Rads) { }

        public Bearing(double value, AngleUnits units)
        {
            degrees = MathX.NormaliseZeroTo360(Angle.ConvertAngleToDegsFromUnit(units, value));
        }

        /// <summary>
        /// default holds 0 degrees, which already lies in range, so Zero needs no normalisation.
        /// </summary>
        public static Bearing Zero => default;

        public static Bearing FromDegrees(double degrees) => new Bearing(degrees, AngleUnits.Degs);

        public double Value(AngleUnits u) => Angle.ConvertAngleToUnitFromDegs(u, degrees);

        public double ToDegrees() => degrees;

        public double Sin() => Math.Sin(Value(AngleUnits.Rads));

        public double Cos() => Math.Cos(Value(AngleUnits.Rads));

        /// <summary>
        /// Adds a half turn and renormalises: 270° gives 450°, stored as 90°.
        /// </summary>
        public Bearing Reciprocal() => FromDegrees(degrees + 180.0);

        /// <summary>
        /// Folds the bearing onto [0°, 180°], so 350° becomes 10°: the size of the turn either
        /// way.
        /// </summary>
        public Bearing Abs() => FromDegrees(Math.Min(degrees, 360.0 - degrees));

        public static Bearing operator +(Bearing a, Bearing b) => FromDegrees(a.degrees + b.degrees);

        /// <summary>
        /// The raw difference wraps, so 10° − 350° is −340°, stored as 20°.
        /// </summary>
        public static Bearing operator -(Bearing a, Bearing b) => FromDegrees(a.degrees - b.degrees);

        public static Bearing operator -(Bearing a) => FromDegrees(-a.degrees);

        public static Bearing operator *(Bearing a, double s) => FromDegrees(a.degrees * s);

        /// <summary>
        /// Compares the normalised values, so 350° &gt; 10° even though the two headings lie only
        /// 20° apart.
        /// </summary>
        public static bool operator <(Bearing a, Bearing b) => a.degrees < b.degrees;

        public static bool operator >(Bearing a, Bearing b) => a.degrees > b.degrees;

        public static bool operator <=(Bearing a, Bearing b) => a.degrees <= b.degrees;

        public static bool operator >=(Bearing a, Bearing b) => a.degrees >= b.degrees;

        public static bool operator ==(Bearing a, Bearing b) => a.degrees == b.degrees;

        public static bool operator !=(Bearing a, Bearing b) => !(a == b);

        /// <summary>
        /// Gives a valid Angle in [0°, 360°); the reverse cast wraps, so a round trip from −90°
        /// ends at 270°.
        /// </summary>
        public static explicit operator Angle(Bearing b) => new Angle(b.degrees);

        public override bool Equals(object obj) => obj is Bearing b && b == this;

        public override int GetHashCode() => degrees.GetHashCode();
    }
}
