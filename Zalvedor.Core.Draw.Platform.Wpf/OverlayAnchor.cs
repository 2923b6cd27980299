/*
 * Nine anchor positions, each encoded as row times four plus column.
 */
namespace Zalvedor.Core.Draw.Platform.Wpf
{
	public enum OverlayAnchor
	{
		TopLeft = 0, TopMiddle = 1, TopRight = 2,
		MiddleLeft = 4, Middle = 5, MiddleRight = 6,
		BottomLeft = 8, BottomMiddle = 9, BottomRight = 10
	}
}
