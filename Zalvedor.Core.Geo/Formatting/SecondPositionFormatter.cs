/*
 * Writes one coordinate as degrees, minutes and seconds with a hemisphere letter, taking all three
 * parts from a single integer step count by division and remainder.
 */
using System;

namespace Zalvedor.Core.Geo.Formatting
{
    /// <summary>
    /// Whole degrees, whole minutes and seconds, such as 50°30'05.25"N.
    /// </summary>
    public class SecondPositionFormatter : PositionFormatter
    {
        public SecondPositionFormatter(int decimals, string separator, bool leadingZeros) : base(decimals, separator, leadingZeros) { }

        protected override string FormatAngle(double degrees, string hemispheres, int degreeDigits, IFormatProvider provider)
        {
            // Example, if perSecond were 100: steps 18180525 gives perMinute 6000 and perDegree
            // 360000, hence 50 degrees, 180525 left gives 30 minutes, and 525 over 100 is 5.25
            // seconds.
            long steps = Steps(degrees, 3600, out long perSecond);
            long perMinute = 60 * perSecond;
            long perDegree = 60 * perMinute;
            double seconds = (double)(steps % perMinute) / perSecond;
            return (steps / perDegree).ToString(new string('0', degreeDigits), provider) + "\u00B0"
                + (steps % perDegree / perMinute).ToString("00", provider) + "'"
                + seconds.ToString(Pattern(2), provider) + "\"" + Hemisphere(degrees, hemispheres);
        }
    }
}
