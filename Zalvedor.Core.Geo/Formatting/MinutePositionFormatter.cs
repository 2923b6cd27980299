/*
 * Rounds the absolute angle once into steps of the last minute decimal, then splits that count
 * into whole degrees and minutes.
 */
using System;

namespace Zalvedor.Core.Geo.Formatting
{
    /// <summary>
    /// Whole degrees and minutes, such as 50°30.500'N.
    /// </summary>
    public class MinutePositionFormatter : PositionFormatter
    {
        public MinutePositionFormatter(int decimals, string separator, bool leadingZeros) : base(decimals, separator, leadingZeros) { }

        protected override string FormatAngle(double degrees, string hemispheres, int degreeDigits, IFormatProvider provider)
        {
            // With 3 decimals, 50.5° gives 3,030,000 steps: 50° and 30.000'. With 0 decimals,
            // 50.9999999° rounds to 3060 steps, so it reads 51°00', not 50°60'.
            long steps = Steps(degrees, 60, out long perMinute);
            long perDegree = 60 * perMinute;
            double minutes = (double)(steps % perDegree) / perMinute;
            return (steps / perDegree).ToString(new string('0', degreeDigits), provider) + "\u00B0"
                + minutes.ToString(Pattern(2), provider) + "'" + Hemisphere(degrees, hemispheres);
        }
    }
}
