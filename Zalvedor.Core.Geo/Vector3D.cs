/*
 * An immutable double vector: the constructor sets X, Y and Z, which are get-only afterwards.
 */
namespace Zalvedor.Core.Geo
{
    public readonly struct Vector3D : IVector3D<double>
    {
        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }
    }
}
