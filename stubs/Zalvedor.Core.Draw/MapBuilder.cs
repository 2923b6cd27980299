// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using System;

namespace Zalvedor.Core.Draw
{
	public class MapBuilder
	{
		private readonly Map map;

		public MapBuilder(Map map)
		{
			this.map = map;
		}

		public void WithOptions(Action<MapOptions> configure)
		{
			configure(this.map.Options);
		}

		/// <summary>
		/// Layers are drawn in the order they are added. A null layer (none to show) is left out.
		/// </summary>
		public void AddLayer(LayerBase layer)
		{
			if (layer != null)
				this.map.AddLayer(layer);
		}
	}
}
