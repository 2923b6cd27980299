namespace Zalvedor.Core.Geo.GeoPix
{
    /// <summary>
    /// A point in a projection: projected latitude and longitude, both in ICU.
    /// </summary>
    internal struct ProjectedPoint
    {
        readonly int latICU;
        readonly int lonICU;

        public ProjectedPoint(int latICU, int lonICU)
        {
            this.latICU = latICU;
            this.lonICU = lonICU;
        }

        public int LatICU => latICU;
        public int LonICU => lonICU;

        /// <summary>
        /// The projected latitude in degrees, the unit of Projection.ToProjectedLat.
        /// </summary>
        public double Lat => (double)latICU / ICU.PerDegree;
    }
}
