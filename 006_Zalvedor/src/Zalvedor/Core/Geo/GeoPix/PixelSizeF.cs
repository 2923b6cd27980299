namespace Zalvedor.Core.Geo.GeoPix
{
    public struct PixelSizeF
    {
        public float _width, _height;

        public PixelSizeF(float width, float height)
        {
            _width = width;
            _height = height;
        }
    }
}
