// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
namespace Zalvedor.Core.Draw
{
	public enum ClickOrTapKind
	{
		Primary,
		Secondary,
		Tertiary
	}
}
