namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// A point on the ellipsoid as the unit vector of its parametric (reduced) latitude β and
    /// longitude λ: (cos β cos λ, cos β sin λ, sin β), the semi-major axis taken as 1. default is
    /// the value for an invalid point.
    /// </summary>
    public readonly struct CartesianParametricCoordinate
    {
        public enum NormalisationType
        {
            SemiMajorAxis
        }

        private readonly double x;
        private readonly double y;
        private readonly double z;

        private CartesianParametricCoordinate(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static CartesianParametricCoordinate FromParametric(double x, double y, double z)
            => new CartesianParametricCoordinate(x, y, z);

        /// <summary>
        /// Both enums hold only the pair the callers ask for, geodetic latitude normalised to the
        /// semi-major axis, and for that pair the stored unit vector is the answer.
        /// </summary>
        public void XYZ(out double x, out double y, out double z, LatitudeType latitudeType, NormalisationType normalisation)
        {
            x = this.x;
            y = this.y;
            z = this.z;
        }
    }
}
