namespace Zalvedor.Core.Geo.GeoPix
{
    public struct PixelSize
    {
        public int _width, _height;

        public PixelSize(int width, int height)
        {
            _width = width;
            _height = height;
        }

        /// <summary>
        /// The offset from b to a.
        /// </summary>
        public PixelSize(PixelPoint a, PixelPoint b) : this(a._x - b._x, a._y - b._y)
        {
        }
    }
}
