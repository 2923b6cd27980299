// Stand-in for SkiaSharp.Views.WPF (SKElement): the package is not served; this paints a SkiaSharp surface into a WPF bitmap.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp.Views.Desktop;

namespace SkiaSharp.Views.WPF
{
	/// <summary>
	/// On each render it raises PaintSurface with a surface over a WriteableBitmap of the element's size in
	/// device pixels, then shows that bitmap over the element's area.
	/// </summary>
	public class SKElement : FrameworkElement
	{
		private WriteableBitmap bitmap;

		public SKElement()
		{
			// Lets Focus() succeed so that KeyDown reaches the element.
			this.Focusable = true;
		}

		public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			var dpi = VisualTreeHelper.GetDpi(this);
			int width = (int)(this.ActualWidth * dpi.DpiScaleX);
			int height = (int)(this.ActualHeight * dpi.DpiScaleY);
			if (width <= 0 || height <= 0)
				return;

			if (this.bitmap == null || this.bitmap.PixelWidth != width || this.bitmap.PixelHeight != height)
				this.bitmap = new WriteableBitmap(width, height, dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Pbgra32, null);

			var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
			this.bitmap.Lock();
			using (var surface = SKSurface.Create(info, this.bitmap.BackBuffer, this.bitmap.BackBufferStride))
			{
				this.PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
				surface.Canvas.Flush();
			}
			this.bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
			this.bitmap.Unlock();

			drawingContext.DrawImage(this.bitmap, new Rect(0, 0, this.ActualWidth, this.ActualHeight));
		}
	}
}
