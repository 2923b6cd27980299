using System;
using System.Globalization;

namespace PortToPort.Services
{
    /// <summary>
    /// Writes positions as plain ASCII degrees and decimal minutes, e.g. "51 30.00N" and
    /// "001 05.50W".
    /// </summary>
    internal static class AsciiPositionService
    {
        public static string GetLatAsciiText(double latDegrees)
        {
            return GetAsciiText(latDegrees, 2, latDegrees < 0 ? 'S' : 'N');
        }

        public static string GetLonAsciiText(double lonDegrees)
        {
            return GetAsciiText(lonDegrees, 3, lonDegrees < 0 ? 'W' : 'E');
        }

        public static string GetLatAndLonAsciiText(double latDegrees, double lonDegrees)
        {
            return GetLatAsciiText(latDegrees) + " " + GetLonAsciiText(lonDegrees);
        }

        /// <summary>
        /// Rounds to hundredths of a minute first, so 59.999' carries into the degrees.
        /// </summary>
        private static string GetAsciiText(double degrees, int degreeDigits, char hemisphere)
        {
            var hundredthsOfMinutes = (long)Math.Round(Math.Abs(degrees) * 6000);
            var wholeDegrees = hundredthsOfMinutes / 6000;
            var minutes = hundredthsOfMinutes % 6000 / 100.0;
            return wholeDegrees.ToString(new string('0', degreeDigits), CultureInfo.InvariantCulture) + " " +
                   minutes.ToString("00.00", CultureInfo.InvariantCulture) + hemisphere;
        }
    }
}
