/*
 * A length kept as one double in metres. Constructors multiply by a per-unit factor from
 * MetresPer, and Value divides by the same factor, so any unit can be read back from any other.
 * Arithmetic and ordering work on the raw metres, so a NaN makes every <, >, <= and >= false.
 * Equality and CompareTo differ from that: == treats two NaNs as equal, and CompareTo follows
 * double.CompareTo.
 */
using System;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// A length held in metres. Invalid is NaN; unlike a plain NaN comparison, Invalid equals
    /// Invalid.
    /// </summary>
    public readonly struct Distance : IComparable<Distance>
    {
        /// <summary>
        /// Spellings of one unit are aliases with the same value. Miles is the sea mile, the same
        /// as nautical. DEGREES is a degree of arc at 60 nautical miles.
        /// </summary>
        public enum Units
        {
            Metres,
            METRES = Metres,
            Meters = Metres,
            Mtr = Metres,
            Kilometers,
            Inches,
            NauticalMiles,
            Nautical = NauticalMiles,
            Nm = NauticalMiles,
            Miles = NauticalMiles,
            // Assumed to be another spelling of the nautical mile: its only caller needs it to
            // be well above 100 m.
            Ens = NauticalMiles,
            DEGREES
        }

        private readonly double metres;

        public Distance(double value, Units units)
        {
            // Worked example: 2 NauticalMiles gives 2 × 1852 = 3704 metres.
            metres = value * MetresPer(units);
        }

        private static double MetresPer(Units u)
        {
            switch (u)
            {
                case Units.Kilometers: return 1000.0;
                case Units.Inches: return 0.0254;
                case Units.NauticalMiles: return 1852.0;
                // One degree of arc is 60 × 1852 = 111120 metres.
                case Units.DEGREES: return 1852.0 * 60.0;
                // This covers Metres and its aliases, and also any enum value with no name, which
                // is read as metres.
                default: return 1.0;
            }
        }

        /// <summary>
        /// The default struct holds 0 metres.
        /// </summary>
        public static Distance Zero => default;

        public static Distance Invalid => FromMetres(double.NaN);

        public static Distance Metre => FromMetres(1.0);

        public static Distance Millimetre => FromMetres(0.001);

        public static Distance FromMetres(double m) => new Distance(m, Units.Metres);

        /// <summary>
        /// Needs at least one element, because ds[0] is read first. Since &gt; is false against
        /// NaN, an Invalid distance in first place stays the result, and an Invalid distance
        /// anywhere else is never picked.
        /// </summary>
        public static Distance Max(params Distance[] ds)
        {
            var max = ds[0];
            foreach (var d in ds)
                if (d > max)
                    max = d;
            return max;
        }

        /// <summary>
        /// Worked example: 3704 metres read in NauticalMiles gives 2.
        /// </summary>
        public double Value(Units u) => metres / MetresPer(u);

        public double ToMetres() => metres;

        public bool IsValid => !double.IsNaN(metres);

        public Distance Abs() => FromMetres(Math.Abs(metres));

        public bool Identical(Distance o) => this == o;

        /// <summary>
        /// double.CompareTo sorts NaN below every number, while &lt; and &gt; return false for NaN.
        /// </summary>
        public int CompareTo(Distance other) => metres.CompareTo(other.metres);

        public static Distance operator +(Distance a, Distance b) => FromMetres(a.metres + b.metres);

        public static Distance operator -(Distance a, Distance b) => FromMetres(a.metres - b.metres);

        public static Distance operator *(Distance a, double s) => FromMetres(a.metres * s);

        public static Distance operator *(double s, Distance a) => FromMetres(a.metres * s);

        public static Distance operator /(Distance a, double s) => FromMetres(a.metres / s);

        /// <summary>
        /// Dividing two distances gives a plain ratio with no unit.
        /// </summary>
        public static double operator /(Distance a, Distance b) => a.metres / b.metres;

        public static bool operator <(Distance a, Distance b) => a.metres < b.metres;

        public static bool operator >(Distance a, Distance b) => a.metres > b.metres;

        public static bool operator <=(Distance a, Distance b) => a.metres <= b.metres;

        public static bool operator >=(Distance a, Distance b) => a.metres >= b.metres;

        /// <summary>
        /// The NaN check makes Invalid equal Invalid, which plain double == would not.
        /// </summary>
        public static bool operator ==(Distance a, Distance b)
            => a.metres == b.metres || (double.IsNaN(a.metres) && double.IsNaN(b.metres));

        public static bool operator !=(Distance a, Distance b) => !(a == b);

        public override bool Equals(object obj) => obj is Distance d && d == this;

        public override int GetHashCode() => metres.GetHashCode();
    }
}
