// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using System;
using SkiaSharp;

namespace Zalvedor.Core.Draw.Geometry
{
	/// <summary>
	/// Pipeline stage for lines that cross the map's seam (the meridian opposite the view's centre): each step takes
	/// the short way round, so a line stays whole, and the part of it beyond one edge of the world is drawn again at
	/// the other edge.
	/// </summary>
	public class ClipAntimeridian
	{
		/// <summary>
		/// The column of x nearest to the line's previous point, a whole world width away where the step crossed the seam.
		/// </summary>
		internal float Unwrap(float x, float previousX, ViewInfo view)
		{
			return x + view.WorldWidth * MathF.Round((previousX - x) / view.WorldWidth);
		}

		internal void AddWrapped(SKPath target, SKPath line, ViewInfo view)
		{
			target.AddPath(line);
			var bounds = line.Bounds;
			if (bounds.Left < view.CentreX - view.WorldWidth / 2)
				target.AddPath(line, view.WorldWidth, 0);
			if (bounds.Right > view.CentreX + view.WorldWidth / 2)
				target.AddPath(line, -view.WorldWidth, 0);
		}
	}
}
