using System;

namespace Zalvedor.Core.Geo.Formatting
{
    /// <summary>
    /// Decimal degrees with a hemisphere letter, such as 50.50°N 1.25°W.
    /// </summary>
    public class DegreePositionFormatter : PositionFormatter
    {
        public DegreePositionFormatter(int decimals, string separator, bool leadingZeros) : base(decimals, separator, leadingZeros) { }

        protected override string FormatAngle(double degrees, string hemispheres, int degreeDigits, IFormatProvider provider)
            => Math.Abs(degrees).ToString(Pattern(degreeDigits), provider) + "\u00B0" + Hemisphere(degrees, hemispheres);
    }
}
