// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using SkiaSharp;
using Zalvedor.Core.Geo;
using Zalvedor.Core.Geo.GeoPix;

namespace Zalvedor.Core.Draw
{
	internal class MapRenderContext : IRenderContext
	{
		private readonly Map map;

		public MapRenderContext(Map map, SKCanvas canvas, ViewInfo viewInfo)
		{
			this.map = map;
			this.DrawingContext = new SkiaDrawingContext(canvas);
			this.ViewInfo = viewInfo;
		}

		public SkiaDrawingContext DrawingContext { get; }

		public ViewInfo ViewInfo { get; }

		public PixelPointF Project(ref SPoint point)
		{
			return this.map.Project(point);
		}
	}
}
