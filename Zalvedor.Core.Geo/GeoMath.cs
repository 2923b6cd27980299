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
        private static double E2 => GeoPoint.EllipsoidFirstEccentricitySquaredWGS84;

        public static double LatitudeGeocentricDegFromLatitudeGeodeticDeg(double lat)
            => MathX.Deg(Math.Atan((1.0 - E2) * Math.Tan(MathX.Rad(lat))));

        public static double LatitudeGeodeticDegFromLatitudeGeocentricDeg(double lat)
            => MathX.Deg(Math.Atan(Math.Tan(MathX.Rad(lat)) / (1.0 - E2)));

        public static double LatitudeParametricDegFromLatitudeGeodeticDeg(double lat)
            => MathX.Deg(Math.Atan(GeoPoint.EllipsoidOblatenessWGS84 * Math.Tan(MathX.Rad(lat))));

        public static double LatitudeGeodeticDegFromLatitudeParametricDeg(double lat)
            => MathX.Deg(Math.Atan(Math.Tan(MathX.Rad(lat)) / GeoPoint.EllipsoidOblatenessWGS84));

        public static double LatitudeMeridionalDegFromLatitudeGeodeticDeg(double lat)
        {
            double e = Math.Sqrt(E2);
            double phi = MathX.Rad(lat);
            return MathX.Deg(Math.Asinh(Math.Tan(phi)) - e * Math.Atanh(e * Math.Sin(phi)));
        }

        /// <summary>
        /// Solves φ = atan(sinh(ψ + e atanh(e sin φ))) by fixed-point steps, starting from the
        /// sphere's answer; each step gains about two decimal digits.
        /// </summary>
        public static double LatitudeGeodeticDegFromLatitudeMeridionalDeg(double lat)
        {
            double e = Math.Sqrt(E2);
            double psi = MathX.Rad(lat);
            double phi = Math.Atan(Math.Sinh(psi));
            for (int i = 0; i < 20; i++)
            {
                double next = Math.Atan(Math.Sinh(psi + e * Math.Atanh(e * Math.Sin(phi))));
                if (next == phi)
                    break;
                phi = next;
            }
            return MathX.Deg(phi);
        }
    }
}
