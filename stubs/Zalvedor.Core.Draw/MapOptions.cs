// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
namespace Zalvedor.Core.Draw
{
	public class MapOptions
	{
		/// <summary>
		/// The colour the view is cleared to before the layers draw.
		/// </summary>
		public Color BackgroundColor { get; set; } = new Color(255, 255, 255);
	}
}
