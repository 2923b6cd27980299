using System;
using System.Globalization;

namespace Zalvedor.Core.Geo.Formatting
{
    /// <summary>
    /// Base of the degree, minute and second formatters: latitude, then the separator, then
    /// longitude, with N/S and E/W for the hemispheres. Decimals apply to the last component
    /// shown, which is rounded once as a whole, so a minute or second never reads 60.
    /// </summary>
    public abstract class PositionFormatter : IPositionFormat
    {
        private readonly string separator;
        private readonly bool leadingZeros;

        /// <param name="decimals">Decimals of the last component.</param>
        /// <param name="separator">Text between latitude and longitude; null gives one space.</param>
        /// <param name="leadingZeros">Pads whole degrees to 2 digits of latitude and 3 of longitude.</param>
        protected PositionFormatter(int decimals, string separator, bool leadingZeros)
        {
            Decimals = decimals;
            this.separator = separator ?? " ";
            this.leadingZeros = leadingZeros;
        }

        protected int Decimals { get; }

        public string Format(double latitude, double longitude, IFormatProvider provider)
        {
            if (double.IsNaN(latitude) || double.IsNaN(longitude))
                return "Invalid";
            return FormatAngle(latitude, "NS", leadingZeros ? 2 : 1, provider) + separator
                + FormatAngle(longitude, "EW", leadingZeros ? 3 : 1, provider);
        }

        /// <summary>
        /// hemispheres holds the letter for a positive angle, then the one for a negative angle.
        /// </summary>
        protected abstract string FormatAngle(double degrees, string hemispheres, int degreeDigits, IFormatProvider provider);

        protected static char Hemisphere(double degrees, string hemispheres) => degrees < 0 ? hemispheres[1] : hemispheres[0];

        /// <summary>
        /// A number pattern with at least wholeDigits before the point and Decimals after it.
        /// </summary>
        protected string Pattern(int wholeDigits) => new string('0', wholeDigits) + (Decimals > 0 ? "." + new string('0', Decimals) : "");

        /// <summary>
        /// The angle counted in steps of the last decimal of the given unit (60 for minutes, 3600
        /// for seconds), with the size of one unit in steps.
        /// </summary>
        protected long Steps(double degrees, int unitsPerDegree, out long stepsPerUnit)
        {
            stepsPerUnit = (long)Math.Pow(10, Decimals);
            return (long)Math.Round(Math.Abs(degrees) * unitsPerDegree * stepsPerUnit);
        }

        /// <summary>
        /// "G" or none: PositionFormat.Default; "I": invariant; "D" degrees, "N" signed degrees,
        /// "M" minutes and "S" seconds, each optionally followed by its decimals, as in "M3".
        /// </summary>
        public static string CreateFromFormatSpecifier<T>(T latlon, string format, IFormatProvider provider) where T : IFormattablePosition
        {
            int? decimals = format?.Length > 1 ? int.Parse(format.Substring(1), CultureInfo.InvariantCulture) : null;
            IPositionFormat positionFormat;
            switch (string.IsNullOrEmpty(format) ? 'G' : char.ToUpperInvariant(format[0]))
            {
                case 'G': positionFormat = PositionFormat.Default; break;
                case 'I': positionFormat = PositionFormat.Invariant; break;
                case 'D': positionFormat = new DegreePositionFormatter(decimals ?? 7, null, false); break;
                case 'N': positionFormat = new SignedDegreePositionFormatter(decimals ?? 7, null, false); break;
                case 'M': positionFormat = new MinutePositionFormatter(decimals ?? 0, null, false); break;
                case 'S': positionFormat = new SecondPositionFormatter(decimals ?? 0, null, false); break;
                default: throw new FormatException("Unknown position format: " + format);
            }
            return positionFormat.Format(latlon.Latitude, latlon.Longitude, provider);
        }

        public static string Format<T>(T latlon, string format, IFormatProvider provider) where T : IFormattablePosition
            => CreateFromFormatSpecifier(latlon, format, provider);
    }
}
