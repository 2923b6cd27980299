// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using System.Collections.Concurrent;
using SkiaSharp;

namespace Zalvedor.Core.Draw.Skia
{
	/// <summary>
	/// Reuses paths instead of making a native path for every shape drawn.
	/// </summary>
	public class PathPool
	{
		private readonly ConcurrentBag<SKPath> paths = new ConcurrentBag<SKPath>();

		public static PathPool Default { get; } = new PathPool();

		public SKPath Rent()
		{
			return this.paths.TryTake(out var path) ? path : new SKPath();
		}

		public void Return(SKPath path)
		{
			path.Reset();
			this.paths.Add(path);
		}
	}
}
