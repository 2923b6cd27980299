// Stand-in for SkiaSharp.Views.Desktop (SKPaintSurfaceEventArgs): the SkiaSharp.Views.WPF package is not served.
using System;

namespace SkiaSharp.Views.Desktop
{
	public class SKPaintSurfaceEventArgs : EventArgs
	{
		public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
		{
			this.Surface = surface;
			this.Info = info;
		}

		public SKSurface Surface { get; }

		/// <summary>
		/// Size of the surface in device pixels.
		/// </summary>
		public SKImageInfo Info { get; }
	}
}
