// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using System;

namespace Zalvedor.Core.Draw
{
	public class MapRenderedEventArgs : EventArgs
	{
		internal MapRenderedEventArgs(IRenderContext data)
		{
			this.Data = data;
		}

		/// <summary>
		/// The context the frame was drawn in.
		/// </summary>
		public IRenderContext Data { get; }
	}
}
