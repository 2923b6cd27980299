// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalvedor.Core.Draw
{
	/// <summary>
	/// Layers drawn in the order added, as one layer.
	/// </summary>
	public class LayerGroup : LayerBase
	{
		private readonly List<LayerBase> layers = new List<LayerBase>();

		public void Add(LayerBase layer)
		{
			this.layers.Add(layer);
			layer.DataLoaded += this.NotifyDataLoaded;
		}

		public override async Task RenderInContextAsync(IRenderContext rc)
		{
			foreach (var layer in this.layers)
				await layer.RenderInContextAsync(rc);
		}
	}
}
