using System;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// Limits for coordinates given in radians.
    /// </summary>
    public static class GeoArc
    {
        public const double CS_PI = Math.PI;
        /// <summary>
        /// The largest latitude: a quarter turn.
        /// </summary>
        public const double CS_MAX_EW_RAD = Math.PI / 2;
    }
}
