using System;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// An SPoint that stores the meridional (isometric, Mercator) latitude instead of the geodetic
    /// one, both in ICU. Rhumb lines are straight in this latitude.
    /// </summary>
    public struct SPoint_Meridional
    {
        readonly int meridionalLatICU;
        readonly int lonICU;

        public SPoint_Meridional(GeoPoint point)
        {
            var sp = new SPoint(point);
            meridionalLatICU = (int)Math.Round(MathX.Limit(point.LatMeridional.Degrees * ICU.PerDegree, int.MinValue, int.MaxValue));
            lonICU = sp.LonICU;
        }

        public int LonICU => lonICU;
        public double MeridionalLatDegs => (double)meridionalLatICU / ICU.PerDegree;

        public SPoint ToSPoint()
        {
            return new SPoint(GeoPoint.FromMeridional(MeridionalLatDegs, (double)lonICU / ICU.PerDegree, AngleUnits.Degrees));
        }
    }
}
