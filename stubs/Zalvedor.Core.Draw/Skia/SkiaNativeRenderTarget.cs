// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using SkiaSharp;

namespace Zalvedor.Core.Draw.Skia
{
	public class SkiaNativeRenderTarget
	{
		/// <param name="deviceScaled">True when width and height count device pixels, which the painter then scales
		/// to the host's display units.</param>
		public SkiaNativeRenderTarget(SKSurface surface, int width, int height, bool deviceScaled)
		{
			this.Surface = surface;
			this.Width = width;
			this.Height = height;
			this.DeviceScaled = deviceScaled;
		}

		public SKSurface Surface { get; }

		public int Width { get; }

		public int Height { get; }

		public bool DeviceScaled { get; }
	}
}
