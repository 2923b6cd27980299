// Stand-in for the map renderer's WPF map control (Zalvedor.Core.Draw.Platform.Wpf): the renderer is not in the source; this shows the stand-in Map through SkiaWpfHost.
using System;
using System.Windows.Controls;
using SkiaSharp.Views.WPF;
using Zalvedor.Core.Geo;

namespace Zalvedor.Core.Draw.Platform.Wpf
{
	/// <summary>
	/// A map in a WPF window: drag with the left button to pan, turn the wheel to zoom about the pointer.
	/// Every repaint the map asks for is drawn at once on the UI thread, so a capture of the control right after a
	/// change shows the current frame.
	/// </summary>
	public class MapControl : Decorator
	{
		private readonly IHost host;
		private bool dragging;
		private float lastX;
		private float lastY;

		public MapControl()
		{
			var element = new SKElement();
			this.Child = element;
			this.host = new SkiaWpfHost(element);
			this.host.OnPaint += this.OnHostPaint;
			this.host.OnInteraction += this.OnHostInteraction;
			this.Map = new Map(this.RequestRepaint);
		}

		public Map Map { get; }

		public void ConfigureMap(Action<MapBuilder> configure)
		{
			configure(new MapBuilder(this.Map));
		}

		public SPoint? GetGeographicPoint(double x, double y)
		{
			return this.TryGetGeographicPoint(x, y, out SPoint point) ? point : null;
		}

		public bool TryGetGeographicPoint(double x, double y, out SPoint point)
		{
			return this.Map.TryGetPoint(x, y, out point);
		}

		private void RequestRepaint()
		{
			this.host.RequestRepaint();
			if (this.Dispatcher.CheckAccess())
				this.UpdateLayout();
		}

		private void OnHostPaint(object sender, PaintEvent e)
		{
			var target = e.RenderTarget;
			var canvas = target.Surface.Canvas;
			if (target.DeviceScaled)
				canvas.Scale((float)(target.Width / this.ActualWidth), (float)(target.Height / this.ActualHeight));
			this.Map.Render(canvas, this.ActualWidth, this.ActualHeight);
		}

		private void OnHostInteraction(object sender, InteractionEvent e)
		{
			if (e.Key != null)
				return;

			switch (e.Kind)
			{
				case InteractionEventKind.Start:
					// Only the left button drags, so the right button stays free for the context menu.
					this.dragging = e.Button == ClickOrTapKind.Primary;
					break;
				case InteractionEventKind.Move:
					if (this.dragging)
						this.Map.Pan(e.X - this.lastX, e.Y - this.lastY);
					break;
				case InteractionEventKind.End:
					this.dragging = false;
					break;
				case InteractionEventKind.Change:
					// A wheel notch (120) zooms by 1.5.
					this.Map.ZoomAt(Math.Pow(1.5, e.Delta / 120.0), e.X, e.Y);
					break;
			}
			this.lastX = e.X;
			this.lastY = e.Y;
		}
	}
}
