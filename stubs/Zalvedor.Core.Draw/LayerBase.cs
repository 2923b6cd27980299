// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using System;
using System.Threading.Tasks;

namespace Zalvedor.Core.Draw
{
	/// <summary>
	/// A layer of a map. One layer may sit in several maps (and groups); each of them listens to DataLoaded.
	/// </summary>
	public abstract class LayerBase
	{
		internal event Action DataLoaded;

		public abstract Task RenderInContextAsync(IRenderContext rc);

		/// <summary>
		/// Repaints every map that holds this layer; does nothing while no map holds it.
		/// </summary>
		protected void NotifyDataLoaded()
		{
			this.DataLoaded?.Invoke();
		}
	}
}
