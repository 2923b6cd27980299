// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using System;
using System.Collections.Generic;
using SkiaSharp;
using Zalvedor.Core.Geo;
using Zalvedor.Core.Geo.GeoPix;

namespace Zalvedor.Core.Draw
{
	/// <summary>
	/// A view on its own simple projection: longitude and latitude map linearly to x and y at one scale
	/// (pixels per degree), about a centre. Longitudes wrap, so the seam lies opposite the centre; the view is never
	/// wider than the world. Sizes and positions are in display units of the hosting control.
	/// </summary>
	public class Map
	{
		private readonly List<LayerBase> layers = new List<LayerBase>();
		private readonly Action requestRepaint;
		private double centreLat;
		private double centreLon;
		private double pixelsPerDegree = 1;
		private double width;
		private double height;

		// A fit to an area waits for the next frame, which knows the view's true size. The whole world at first.
		private bool fitPending = true;
		private double fitLatSpan = 180;
		private double fitLonSpan = 360;

		public Map(Action requestRepaint)
		{
			this.requestRepaint = requestRepaint;
		}

		public event EventHandler<MapRenderedEventArgs> Rendered;

		public MapOptions Options { get; } = new MapOptions();

		public SPoint Centre => new SPoint(this.centreLat, this.centreLon);

		internal void AddLayer(LayerBase layer)
		{
			this.layers.Add(layer);
			layer.DataLoaded += this.requestRepaint;
		}

		public void CentreOn(SPoint point)
		{
			this.centreLat = point.GeodeticLatDegs;
			this.centreLon = point.LonDegs;
			this.requestRepaint();
		}

		/// <summary>
		/// Zooms about the centre: a factor of 2 shows half the span.
		/// </summary>
		public void Zoom(double factor)
		{
			this.ResolveFit();
			if (this.fitPending)
			{
				this.fitLatSpan /= factor;
				this.fitLonSpan /= factor;
			}
			else
				this.pixelsPerDegree *= factor;
			this.requestRepaint();
		}

		/// <summary>
		/// Centres on the area and fits it into the view.
		/// </summary>
		public void Zoom(CylRect area)
		{
			var centre = area.Centre;
			this.centreLat = centre.GeodeticLatDegs;
			this.centreLon = centre.LonDegs;
			this.fitLatSpan = area.GeodeticLatRange.Degrees;
			this.fitLonSpan = area.LonRange.Degrees;
			this.fitPending = true;
			this.requestRepaint();
		}

		/// <summary>
		/// Zooms by the factor keeping the point at (x, y) where it is.
		/// </summary>
		public void ZoomAt(double factor, double x, double y)
		{
			this.ResolveFit();
			double dx = x - this.width / 2, dy = y - this.height / 2;
			double lon = this.centreLon + dx / this.pixelsPerDegree;
			double lat = this.centreLat - dy / this.pixelsPerDegree;
			this.pixelsPerDegree = Math.Max(this.pixelsPerDegree * factor, this.width / 360);
			this.centreLon = Wrap(lon - dx / this.pixelsPerDegree);
			this.centreLat = Math.Clamp(lat + dy / this.pixelsPerDegree, -90, 90);
			this.requestRepaint();
		}

		/// <summary>
		/// Moves the map content by (dx, dy).
		/// </summary>
		public void Pan(double dx, double dy)
		{
			this.ResolveFit();
			this.centreLon = Wrap(this.centreLon - dx / this.pixelsPerDegree);
			this.centreLat = Math.Clamp(this.centreLat + dy / this.pixelsPerDegree, -90, 90);
			this.requestRepaint();
		}

		/// <summary>
		/// The geographic position at (x, y); false where the view lies beyond a pole.
		/// </summary>
		public bool TryGetPoint(double x, double y, out SPoint point)
		{
			this.ResolveFit();
			double lat = this.centreLat - (y - this.height / 2) / this.pixelsPerDegree;
			point = new SPoint(lat, Wrap(this.centreLon + (x - this.width / 2) / this.pixelsPerDegree));
			return Math.Abs(lat) <= 90;
		}

		/// <summary>
		/// Draws a frame of the given size: background, then the layers in the order added, then raises Rendered.
		/// </summary>
		public void Render(SKCanvas canvas, double width, double height)
		{
			this.width = width;
			this.height = height;
			this.ResolveFit();
			this.pixelsPerDegree = Math.Max(this.pixelsPerDegree, width / 360);

			canvas.Clear(this.Options.BackgroundColor.ToSKColor());
			var rc = new MapRenderContext(this, canvas, new ViewInfo(this.Extent(), (float)(width / 2), (float)(360 * this.pixelsPerDegree)));
			foreach (var layer in this.layers)
				layer.RenderInContextAsync(rc).GetAwaiter().GetResult();

			this.Rendered?.Invoke(this, new MapRenderedEventArgs(rc));
		}

		internal PixelPointF Project(SPoint point)
		{
			double x = this.width / 2 + Wrap(point.LonDegs - this.centreLon) * this.pixelsPerDegree;
			double y = this.height / 2 - (point.GeodeticLatDegs - this.centreLat) * this.pixelsPerDegree;
			return new PixelPointF((float)x, (float)y);
		}

		private CylRect Extent()
		{
			double halfLat = this.height / 2 / this.pixelsPerDegree;
			double halfLon = this.width / 2 / this.pixelsPerDegree;
			double north = Math.Min(90, this.centreLat + halfLat);
			double south = Math.Max(-90, this.centreLat - halfLat);
			if (halfLon >= 180)
				return new CylRect(north, south, 180, -180);
			return new CylRect(north, south, Wrap(this.centreLon + halfLon), Wrap(this.centreLon - halfLon));
		}

		private void ResolveFit()
		{
			if (this.fitPending && this.width > 0 && this.height > 0)
			{
				this.pixelsPerDegree = Math.Min(this.width / this.fitLonSpan, this.height / this.fitLatSpan);
				this.fitPending = false;
			}
		}

		/// <summary>
		/// Degrees of longitude into [-180, 180).
		/// </summary>
		private static double Wrap(double lon)
		{
			return MathX.NormaliseZeroTo360(lon + 180) - 180;
		}
	}
}
