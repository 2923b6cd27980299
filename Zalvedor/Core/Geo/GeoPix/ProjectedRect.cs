namespace Zalvedor.Core.Geo.GeoPix
{
    /// <summary>
    /// The projected north and south edges of a rectangle, in ICU.
    /// </summary>
    internal struct ProjectedRect
    {
        readonly int northICU;
        readonly int southICU;

        public ProjectedRect(int northICU, int southICU)
        {
            this.northICU = northICU;
            this.southICU = southICU;
        }

        public int NorthICU => northICU;
        public int SouthICU => southICU;
    }
}
