// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Zalvedor.Core.Draw.Geometry;
using Zalvedor.Core.Draw.Skia;

namespace Zalvedor.Core.Draw.Cvc
{
	/// <summary>
	/// Draws a shoreline file: land, then the water inside it, then political boundaries.
	/// </summary>
	public class CvcLayer : LayerBase
	{
		private readonly CvcFile file;
		private readonly CvcDisplaySettings display;

		public CvcLayer(CvcFile file, CvcDisplaySettings display)
		{
			this.file = file;
			this.display = display;
		}

		public override Task RenderInContextAsync(IRenderContext rc)
		{
			var canvas = rc.DrawingContext.GetCanvas();
			this.Draw(rc, canvas, 'L', this.display.LandFill, this.display.LandStroke);
			this.Draw(rc, canvas, 'W', this.display.WaterFill, this.display.WaterOutlineStroke);
			this.Draw(rc, canvas, 'B', this.display.PoliticalBoundaryStroke, null);
			return Task.CompletedTask;
		}

		private void Draw(IRenderContext rc, SKCanvas canvas, char kind, SKPaint paint, SKPaint outline)
		{
			// Boundaries are open lines; land and water are polygons.
			var pipeline = new SKPathPipeline(kind != 'B');
			pipeline.Prepend(new ClipAntimeridian());
			pipeline.Use(rc);
			foreach (var feature in this.file.Features.Where(f => f.Kind == kind))
			{
				pipeline.Path = PathPool.Default.Rent();
				pipeline.Sink.StartLine(LineJoin.MiterJoin);
				foreach (var point in feature.Points)
					pipeline.Sink.LinePoint(point);
				pipeline.Sink.EndLine();
				canvas.DrawPath(pipeline.Path, paint);
				if (outline != null)
					canvas.DrawPath(pipeline.Path, outline);
				PathPool.Default.Return(pipeline.RemovePath());
			}
		}
	}
}
