/*
 * Adapts three point types to the Plane base class by defining how a point is built from an x/y
 * pair and how x/y are read back. Each subclass only translates coordinates. ProjectedPlane and
 * GeoPlane expose a shared Instance; PixelPlane does not.
 */
using Zalvedor.Core.Geo;
using Zalvedor.Core.Geo.GeoPix;

namespace Zalvedor.Core.Geo {
    public sealed class ProjectedPlane : Plane<ProjectedPointD> {
        public ProjectedPlane() { }
        public static readonly ProjectedPlane Instance = new ProjectedPlane();

        protected override ProjectedPointD ConstructPoint(double x, double y) {
            return new ProjectedPointD(x, y);
        }

        protected override (double x, double y) XY(ref ProjectedPointD pt) {
            return (pt.x, pt.y);
        }
    }

    public sealed class GeoPlane : Plane<SPoint> {
        public GeoPlane() { }
        public static readonly GeoPlane Instance = new GeoPlane();

        protected override SPoint ConstructPoint(double x, double y) {
            // XY below returns longitude as x and geodetic latitude as y, so the arguments are
            // passed here in (y, x) order.
            return SPoint.FromDegs(y, x);
        }

        protected override (double x, double y) XY(ref SPoint pt) {
            return (pt.LonDegs, pt.GeodeticLatDegs);
        }
    }

    public sealed class PixelPlane : Plane<PixelPointF> {
        public PixelPlane() { }

        protected override PixelPointF ConstructPoint(double x, double y) {
            // Casting to float can lose precision, so reading the point back through XY may not
            // return the exact doubles passed in.
            return new PixelPointF((float)x, (float)y);
        }

        protected override (double x, double y) XY(ref PixelPointF pt) {
            return (pt._x, pt._y);
        }
    }

}
