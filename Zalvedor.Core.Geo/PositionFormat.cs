using System;
using System.Globalization;
using Zalvedor.Core.Geo.Formatting;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// Useful extensions methods for converting a <see cref="IFormattablePosition" /> coordinate to a <see cref="String" />,
    /// optionally using an <see cref="IPositionFormat" /> or <see cref="IFormatProvider"/> to control the formatting.
    /// </summary>
    public static class PositionFormat
    {
        /// <summary>
        /// Each formatter is created once, and the matching property hands the same instance to
        /// every caller, so it is shared across all call sites and threads.
        /// </summary>
        private readonly static IPositionFormat invariant = new InvariantPositionFormat();
        private readonly static DegreePositionFormatter degrees = new DegreePositionFormatter(7, null, false);
        private readonly static SignedDegreePositionFormatter signedDegrees = new SignedDegreePositionFormatter(7, null, false);
        /// <summary>
        /// The first constructor argument lines up with the decimals each property describes: 0 for
        /// whole minutes or seconds, 3 for 10.123 min and 2 for 10.12 sec.
        /// </summary>
        private readonly static MinutePositionFormatter minutes = new MinutePositionFormatter(0, null, false);
        private readonly static MinutePositionFormatter milliMinutes = new MinutePositionFormatter(3, null, false);
        private readonly static SecondPositionFormatter seconds = new SecondPositionFormatter(0, null, false);
        private readonly static SecondPositionFormatter centiSeconds = new SecondPositionFormatter(2, null, false);

        /// <summary>
        /// A culture-independent <see cref="IPositionFormat"/>.
        /// </summary>
        /// <value>The invariant format.</value>
        public static IPositionFormat Invariant { get { return invariant; } }

        /// <summary>
        /// Ready-made <see cref="DegreePositionFormatter"/> instance set up to show a decimal value ideal for mapping.
        /// </summary>
        /// <value>The degrees.</value>
        public static DegreePositionFormatter Degrees { get { return degrees; } }
        /// <summary>
        /// Same as <see cref="Degrees"/> but including a sign for the latitude (N and S) hemisphere and one for the
        /// longitude (E and W) hemisphere.
        /// </summary>
        public static SignedDegreePositionFormatter SignedDegrees { get { return signedDegrees; } }
        /// <summary>
        /// Ready-made <see cref="MinutePositionFormatter"/> instance set up to show a format like 10 deg 10 min.
        /// </summary>
        public static MinutePositionFormatter Minutes { get { return minutes; } }
        /// <summary>
        /// Ready-made <see cref="MinutePositionFormatter"/> instance set up to show a format like 10 deg 10.123 min.
        /// </summary>
        public static MinutePositionFormatter MilliMinutes { get { return milliMinutes; } }
        /// <summary>
        /// Ready-made <see cref="SecondPositionFormatter"/> instance set up to show a format like 10 deg 10 min 10 sec.
        /// </summary>
        public static SecondPositionFormatter Seconds { get { return seconds; } }
        /// <summary>
        /// Ready-made <see cref="SecondPositionFormatter"/> instance set up to show a format like 10 deg 10 min 10.12 sec.
        /// </summary>
        public static SecondPositionFormatter CentiSeconds { get { return centiSeconds; } }

        /// <summary>
        /// Gets/sets the default <see cref="IPositionFormat" /> to use if one is not provided in any methods.
        /// It is set to a <see cref="SecondPositionFormatter"/> showing whole seconds by default.
        /// </summary>
        /// <value>The default.</value>
        public static IPositionFormat Default { get; set; } = new SecondPositionFormatter(0, null, false);

        /// <summary>
        /// Output the position as a <see cref="String" />, optionally with a <see cref="IFormatProvider" /> to control the formatting.
        /// </summary>
        /// <returns>The string.</returns>
        /// <param name="format">An instance of a type inheriting from <see cref="IPositionFormat" /> to control the string formatting.</param>
        /// <param name="latlon">Latlon.</param>
        /// <param name="formatProvider">The <see cref="IFormatProvider" /> to use when formatting the returned <see cref="String" />.</param>
        public static String Format<TLatLon>(
            this IPositionFormat format,
            TLatLon latlon,
            IFormatProvider formatProvider = null) where TLatLon : IFormattablePosition
        {
            // A null provider falls back to the current thread culture, so details such as the
            // decimal separator can differ between machines; pass CultureInfo.InvariantCulture for
            // fixed text. Because TLatLon is a constrained type parameter rather than the
            // interface, struct positions are read without boxing.
            return format.Format(latlon.Latitude, latlon.Longitude, formatProvider ?? CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Formats the position using a format specifier string.
        /// </summary>
        /// <returns>A formatted <see cref="String" /> representing this position.</returns>
        /// <param name="latlon">This instance.</param>
        /// <param name="format">A format specifier string.</param>
        /// <param name="formatProvider">The <see cref="IFormatProvider" /> to use when formatting the returned <see cref="String" />.</param>
        public static String ToString<TLatLon>(
            this TLatLon latlon, string format, IFormatProvider formatProvider = null) where TLatLon : IFormattablePosition
        {
            // The provider is handed on exactly as given, null included, and unlike Format above
            // no current culture is substituted here.
            return PositionFormatter.CreateFromFormatSpecifier(latlon, format, formatProvider);
        }

        /// <summary>
        /// Equivalent to calling <see cref="Format{T}(IPositionFormat, T, IFormatProvider)"/>.
        /// </summary>
        /// <returns>A formatted <see cref="String" /> representing this position.</returns>
        /// <param name="latlon">This instance.</param>
        /// <param name="format">An instance of a type inheriting from <see cref="IPositionFormat" /> to control the string formatting.</param>
        /// <param name="formatProvider">The <see cref="IFormatProvider" /> to use when formatting the returned <see cref="String" />.</param>
        public static String ToString<TLatLon>(
            this TLatLon latlon, IPositionFormat format, IFormatProvider formatProvider = null) where TLatLon : IFormattablePosition
        {
            // This resolves to the Format extension above, so a null provider also ends up as the
            // current culture.
            return format.Format(latlon, formatProvider);
        }
    }
}
