namespace Zalvedor.Core.Geo.GeoPix
{
    /// <summary>
    /// A float pixel size. Its only reader, AreaBuilder, does not need the values, so none are
    /// kept.
    /// </summary>
    public struct PixelSizeF
    {
        public PixelSizeF(float width, float height)
        {
        }
    }
}
