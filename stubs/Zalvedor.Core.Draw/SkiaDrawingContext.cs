// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using SkiaSharp;

namespace Zalvedor.Core.Draw
{
	public class SkiaDrawingContext
	{
		private readonly SKCanvas canvas;

		internal SkiaDrawingContext(SKCanvas canvas)
		{
			this.canvas = canvas;
		}

		public SKCanvas GetCanvas()
		{
			return this.canvas;
		}
	}
}
