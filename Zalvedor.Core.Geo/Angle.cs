/*
 * Holds an angle in degrees alongside a validity flag that only the constructors set, so default
 * stays invalid. Other units are converted to degrees on the way in and from degrees on the way
 * out. Each operator builds a new Angle from the Degrees values of its operands.
 */
using System;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// An angle held in degrees. default(Angle) and Invalid are not valid (a parser returns
    /// default for failure), while Zero is. An invalid angle reads as NaN, and arithmetic on it
    /// stays invalid.
    /// </summary>
    public readonly struct Angle
    {
        private readonly double degrees;
        /// <summary>
        /// False only in default(Angle), because every constructor sets it; this is what tells
        /// Invalid and a failed parse apart from Zero, whose degrees are also 0.
        /// </summary>
        private readonly bool valid;

        /// <summary>
        /// The single-argument form takes degrees.
        /// </summary>
        public Angle(double degrees)
        {
            this.degrees = degrees;
            valid = true;
        }

        /// <summary>
        /// Converts to degrees before storing, so 90 minutes gives 1.5° and π radians gives 180°.
        /// </summary>
        public Angle(double value, AngleUnits units) : this(ConvertAngleToDegsFromUnit(units, value)) { }

        public static Angle Zero => new Angle(0.0);

        public static Angle Invalid => default;

        public static Angle FromDegrees(double degrees) => new Angle(degrees);

        public static Angle FromRadians(double radians) => new Angle(radians, AngleUnits.Rads);

        /// <summary>
        /// Minutes divide by 60 and seconds by 3600; degrees, and any value not matched, pass
        /// through unchanged.
        /// </summary>
        public static double ConvertAngleToDegsFromUnit(AngleUnits u, double v)
        {
            switch (u)
            {
                case AngleUnits.Rads: return MathX.Deg(v);
                case AngleUnits.Mins: return v / 60.0;
                case AngleUnits.Secs: return v / 3600.0;
                default: return v;
            }
        }

        public static double ConvertAngleToUnitFromDegs(AngleUnits u, double degs)
        {
            switch (u)
            {
                case AngleUnits.Rads: return MathX.Rad(degs);
                case AngleUnits.Mins: return degs * 60.0;
                case AngleUnits.Secs: return degs * 3600.0;
                default: return degs;
            }
        }

        /// <summary>
        /// Also false for an Angle built from NaN, such as an invalid angle plus a valid one: the
        /// sum has the flag set but NaN degrees.
        /// </summary>
        public bool IsValid => valid && !double.IsNaN(degrees);

        public double Degrees => valid ? degrees : double.NaN;

        public double Radians => Value(AngleUnits.Rads);

        public double Value(AngleUnits u) => ConvertAngleToUnitFromDegs(u, Degrees);

        public Angle Abs() => new Angle(Math.Abs(Degrees));

        public double Sin() => Math.Sin(Radians);

        public double Cos() => Math.Cos(Radians);

        public double Tan() => Math.Tan(Radians);

        public static Angle operator +(Angle a, Angle b) => new Angle(a.Degrees + b.Degrees);

        public static Angle operator -(Angle a, Angle b) => new Angle(a.Degrees - b.Degrees);

        public static Angle operator -(Angle a) => new Angle(-a.Degrees);

        public static Angle operator *(Angle a, double s) => new Angle(a.Degrees * s);

        public static Angle operator *(double s, Angle a) => new Angle(a.Degrees * s);

        public static bool operator <(Angle a, Angle b) => a.Degrees < b.Degrees;

        public static bool operator >(Angle a, Angle b) => a.Degrees > b.Degrees;

        /// <summary>
        /// Compares Degrees, so an invalid angle, which reads NaN, equals nothing, not even itself;
        /// Equals inherits this, and &lt; and &gt; are false against it.
        /// </summary>
        public static bool operator ==(Angle a, Angle b) => a.Degrees == b.Degrees;

        public static bool operator !=(Angle a, Angle b) => !(a == b);

        /// <summary>
        /// Wraps the angle into [0°, 360°).
        /// </summary>
        public static explicit operator Bearing(Angle a) => Bearing.FromDegrees(a.Degrees);

        public override bool Equals(object obj) => obj is Angle a && a == this;

        public override int GetHashCode() => Degrees.GetHashCode();
    }
}
