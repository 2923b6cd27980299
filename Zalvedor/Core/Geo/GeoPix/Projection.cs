using System;

namespace Zalvedor.Core.Geo.GeoPix
{
    /// <summary>
    /// A cylindrical map projection. Longitude passes through unchanged in ICU; latitude is kept
    /// (cylindrical) or turned into Mercator latitude in degrees, on the WGS84 ellipsoid or on a
    /// sphere.
    /// </summary>
    internal sealed class Projection
    {
        public static readonly Projection CylindricalWGS84 = new Projection(Kind.Cylindrical);
        public static readonly Projection MercatorWGS84 = new Projection(Kind.MercatorEllipsoid);
        public static readonly Projection MercatorSphere = new Projection(Kind.MercatorSphere);

        enum Kind
        {
            Cylindrical,
            MercatorEllipsoid,
            MercatorSphere
        }

        readonly Kind kind;

        Projection(Kind kind)
        {
            this.kind = kind;
        }

        /// <summary>
        /// Geodetic degrees to projected latitude in degrees.
        /// </summary>
        public double ToProjectedLat(double lat)
        {
            switch (kind)
            {
                case Kind.MercatorEllipsoid:
                    return GeoPoint.FromGeodetic(lat, 0, AngleUnits.Degrees).LatMeridional.Degrees;
                case Kind.MercatorSphere:
                    return MathX.Deg(Math.Log(Math.Tan(Math.PI / 4 + MathX.Rad(lat) / 2)));
                default:
                    return lat;
            }
        }

        /// <summary>
        /// The inverse of ToProjectedLat.
        /// </summary>
        public double ToGeodeticLat(double projectedLat)
        {
            switch (kind)
            {
                case Kind.MercatorEllipsoid:
                    return GeoPoint.FromMeridional(projectedLat, 0, AngleUnits.Degrees).LatGeodetic.Degrees;
                case Kind.MercatorSphere:
                    return MathX.Deg(2 * Math.Atan(Math.Exp(MathX.Rad(projectedLat))) - Math.PI / 2);
                default:
                    return projectedLat;
            }
        }

        public double ProjectedLat(SPoint point) => ToProjectedLat(point.GeodeticLatDegs);

        /// <summary>
        /// An SPoint_Meridional already holds the ellipsoidal Mercator latitude.
        /// </summary>
        public double ProjectedLat(SPoint_Meridional point)
        {
            if (kind == Kind.MercatorEllipsoid)
                return point.MeridionalLatDegs;
            return ProjectedLat(point.ToSPoint());
        }

        public ProjectedPoint Project(SPoint point) => new ProjectedPoint(ToICU(ProjectedLat(point)), point.LonICU);

        public ProjectedPoint Project(SPoint_Meridional point) => new ProjectedPoint(ToICU(ProjectedLat(point)), point.LonICU);

        public ProjectedPoint Project(GeoPoint point) => Project(new SPoint(point));

        public ProjectedRect Project(CylRect rect) => new ProjectedRect(ToICU(ToProjectedLat(rect.NorthGeodeticDegrees)), ToICU(ToProjectedLat(rect.SouthGeodeticDegrees)));

        /// <summary>
        /// Mercator latitude grows without bound towards the poles, so it is held within int range.
        /// </summary>
        static int ToICU(double projectedLat)
        {
            return (int)Math.Round(MathX.Limit(projectedLat * ICU.PerDegree, int.MinValue, int.MaxValue));
        }

        /// <summary>
        /// The scale of each direction at a latitude, relative to the equator. Centred scaling
        /// takes the cosine at the latitude and Compound the cosine at the middle of the latitudes
        /// radius either side (each end held at the pole); Equatorial and NoScaling keep 1. Mercator
        /// is conformal, so its latitude scales with longitude; the cylindrical latitude does not.
        /// </summary>
        public void GetScaleFactors(out double lat, out double lon, ProjectionScaling scaling, Angle latitude, Angle radius, int scale)
        {
            double factor;
            switch (scaling)
            {
                case ProjectionScaling.Centred:
                    factor = Math.Cos(latitude.Radians);
                    break;
                case ProjectionScaling.Compound:
                    var north = Math.Min(latitude.Degrees + radius.Degrees, 90);
                    var south = Math.Max(latitude.Degrees - radius.Degrees, -90);
                    factor = Math.Cos(MathX.Rad((north + south) / 2));
                    break;
                default:
                    factor = 1;
                    break;
            }
            lon = factor;
            lat = kind == Kind.Cylindrical ? 1 : factor;
        }
    }
}
