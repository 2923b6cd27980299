// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using Zalvedor.Core.Geo;
using Zalvedor.Core.Geo.GeoPix;

namespace Zalvedor.Core.Draw
{
	public interface IRenderContext
	{
		SkiaDrawingContext DrawingContext { get; }

		ViewInfo ViewInfo { get; }

		/// <summary>
		/// Geographic position to pixel position in the map's view.
		/// </summary>
		PixelPointF Project(ref SPoint point);
	}
}
