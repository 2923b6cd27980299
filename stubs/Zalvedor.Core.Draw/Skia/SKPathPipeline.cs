// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using SkiaSharp;
using Zalvedor.Core.Draw.Geometry;
using Zalvedor.Core.Geo;

namespace Zalvedor.Core.Draw.Skia
{
	/// <summary>
	/// Projects geographic lines given to its Sink into Path, through the stage put before it.
	/// </summary>
	public class SKPathPipeline : IGeometrySink
	{
		private readonly bool closeLines;
		private readonly SKPath line = new SKPath();
		private ClipAntimeridian clip;
		private IRenderContext context;
		private bool lineStarted;
		private float lastX;

		/// <param name="closeLines">True to close each line into a polygon.</param>
		public SKPathPipeline(bool closeLines)
		{
			this.closeLines = closeLines;
		}

		public SKPath Path { get; set; }

		public IGeometrySink Sink => this;

		public void Prepend(ClipAntimeridian stage)
		{
			this.clip = stage;
		}

		public void Use(IRenderContext rc)
		{
			this.context = rc;
		}

		public SKPath RemovePath()
		{
			var path = this.Path;
			this.Path = null;
			return path;
		}

		/// <summary>
		/// An SKPath keeps no line joins (the paint that draws it does), so the join is not kept.
		/// </summary>
		public void StartLine(LineJoin join)
		{
			this.line.Reset();
			this.lineStarted = false;
		}

		public void LinePoint(SPoint point)
		{
			var pixel = this.context.Project(ref point);
			float x = pixel._x;
			if (this.lineStarted && this.clip != null)
				x = this.clip.Unwrap(x, this.lastX, this.context.ViewInfo);

			if (this.lineStarted)
				this.line.LineTo(x, pixel._y);
			else
				this.line.MoveTo(x, pixel._y);
			this.lineStarted = true;
			this.lastX = x;
		}

		public void EndLine()
		{
			if (this.closeLines)
				this.line.Close();
			if (this.clip != null)
				this.clip.AddWrapped(this.Path, this.line, this.context.ViewInfo);
			else
				this.Path.AddPath(this.line);
		}
	}
}
