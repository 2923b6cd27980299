// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using Zalvedor.Core.Geo;

namespace Zalvedor.Core.Draw
{
	public class ViewInfo
	{
		internal ViewInfo(CylRect extent, float centreX, float worldWidth)
		{
			this.Extent = extent;
			this.CentreX = centreX;
			this.WorldWidth = worldWidth;
		}

		/// <summary>
		/// The geographic area the view shows.
		/// </summary>
		public CylRect Extent { get; }

		/// <summary>
		/// Pixel column of the view's centre; the map's seam lies half a world width to either side.
		/// </summary>
		internal float CentreX { get; }

		/// <summary>
		/// Pixels for 360 degrees of longitude.
		/// </summary>
		internal float WorldWidth { get; }
	}
}
