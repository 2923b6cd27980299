// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using SkiaSharp;

namespace Zalvedor.Core.Draw.Cvc
{
	public class CvcDisplaySettings
	{
		public SKPaint LandFill { get; set; }

		public SKPaint LandStroke { get; set; }

		public SKPaint WaterFill { get; set; }

		public SKPaint WaterOutlineStroke { get; set; }

		public SKPaint PoliticalBoundaryStroke { get; set; }
	}
}
