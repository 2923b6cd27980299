/*
 * A projected position in double precision with public x and y fields, component-wise + and -, and
 * an "x, y" text.
 */
using System.Globalization;

namespace Zalvedor.Core.Geo.GeoPix
{
    /// <summary>
    /// A projected position with double coordinates in mutable public fields.
    /// </summary>
    public struct ProjectedPointD
    {
        public double x;
        public double y;

        public ProjectedPointD(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public static ProjectedPointD operator +(ProjectedPointD a, ProjectedPointD b) => new ProjectedPointD(a.x + b.x, a.y + b.y);

        public static ProjectedPointD operator -(ProjectedPointD a, ProjectedPointD b) => new ProjectedPointD(a.x - b.x, a.y - b.y);

        /// <summary>
        /// Invariant culture keeps the decimal point a dot, so the comma between x and y stays
        /// unambiguous.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}, {1}", x, y);
    }
}
