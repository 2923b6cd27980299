using System;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// Latitude conversions on the WGS84 ellipsoid, all in degrees. Geocentric: tan ψ = (1 - e²)
    /// tan φ. Parametric (reduced): tan β = (b/a) tan φ. Meridional: the Mercator meridional part
    /// (isometric latitude) asinh(tan φ) - e atanh(e sin φ), read as an angle in radians.
    /// </summary>
    public static class GeoMath
    {
        private const double Rad = Math.PI / 180.0;

        private static double E2 => GeoPoint.EllipsoidFirstEccentricitySquaredWGS84;

        public static double LatitudeGeocentricDegFromLatitudeGeodeticDeg(double lat)
            => Math.Atan((1.0 - E2) * Math.Tan(lat * Rad)) / Rad;

        public static double LatitudeGeodeticDegFromLatitudeGeocentricDeg(double lat)
            => Math.Atan(Math.Tan(lat * Rad) / (1.0 - E2)) / Rad;

        public static double LatitudeParametricDegFromLatitudeGeodeticDeg(double lat)
            => Math.Atan(GeoPoint.EllipsoidOblatenessWGS84 * Math.Tan(lat * Rad)) / Rad;

        public static double LatitudeGeodeticDegFromLatitudeParametricDeg(double lat)
            => Math.Atan(Math.Tan(lat * Rad) / GeoPoint.EllipsoidOblatenessWGS84) / Rad;

        public static double LatitudeMeridionalDegFromLatitudeGeodeticDeg(double lat)
        {
            double e = Math.Sqrt(E2);
            double phi = lat * Rad;
            return (Math.Asinh(Math.Tan(phi)) - e * Math.Atanh(e * Math.Sin(phi))) / Rad;
        }

        /// <summary>
        /// Solves φ = atan(sinh(ψ + e atanh(e sin φ))) by fixed-point steps, starting from the
        /// sphere's answer; each step gains about two decimal digits.
        /// </summary>
        public static double LatitudeGeodeticDegFromLatitudeMeridionalDeg(double lat)
        {
            double e = Math.Sqrt(E2);
            double psi = lat * Rad;
            double phi = Math.Atan(Math.Sinh(psi));
            for (int i = 0; i < 20; i++)
            {
                double next = Math.Atan(Math.Sinh(psi + e * Math.Atanh(e * Math.Sin(phi))));
                if (next == phi)
                    break;
                phi = next;
            }
            return phi / Rad;
        }
    }
}
