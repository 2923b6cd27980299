using System;

namespace Zalvedor.Core.Geo.Formatting
{
    /// <summary>
    /// Decimal degrees with a sign in place of the hemisphere letter, + for north and east, such
    /// as +50.50° -1.25°.
    /// </summary>
    public class SignedDegreePositionFormatter : PositionFormatter
    {
        public SignedDegreePositionFormatter(int decimals, string separator, bool leadingZeros) : base(decimals, separator, leadingZeros) { }

        protected override string FormatAngle(double degrees, string hemispheres, int degreeDigits, IFormatProvider provider)
            => (degrees < 0 ? "-" : "+") + Math.Abs(degrees).ToString(Pattern(degreeDigits), provider) + "\u00B0";
    }
}
