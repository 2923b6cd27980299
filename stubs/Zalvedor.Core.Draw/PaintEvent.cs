// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using System;
using Zalvedor.Core.Draw.Skia;

namespace Zalvedor.Core.Draw
{
	public class PaintEvent : EventArgs
	{
		public PaintEvent(SkiaNativeRenderTarget renderTarget)
		{
			this.RenderTarget = renderTarget;
		}

		public SkiaNativeRenderTarget RenderTarget { get; }
	}
}
