using System;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// Limits for coordinates given in radians.
    /// </summary>
    public static class GeoArc
    {
        public const double MaxLonRadians = Math.PI;
        /// <summary>
        /// The largest latitude: a quarter turn.
        /// </summary>
        public const double MaxLatRadians = Math.PI / 2;
    }
}
