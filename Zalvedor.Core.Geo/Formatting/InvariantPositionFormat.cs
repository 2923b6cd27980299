using System;
using System.Globalization;

namespace Zalvedor.Core.Geo.Formatting
{
    /// <summary>
    /// Signed decimal degrees, latitude first, such as "50.5, -1.25". The provider is ignored, so
    /// the text is the same in every culture, and GeoPoint's parser reads it back.
    /// </summary>
    public class InvariantPositionFormat : IPositionFormat
    {
        private const string Pattern = "0.##########";

        public string Format(double latitude, double longitude, IFormatProvider provider)
            => latitude.ToString(Pattern, CultureInfo.InvariantCulture) + ", " + longitude.ToString(Pattern, CultureInfo.InvariantCulture);
    }
}
