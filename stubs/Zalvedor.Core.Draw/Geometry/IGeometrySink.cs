// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using Zalvedor.Core.Geo;

namespace Zalvedor.Core.Draw.Geometry
{
	/// <summary>
	/// Takes geographic lines a point at a time.
	/// </summary>
	public interface IGeometrySink
	{
		void StartLine(LineJoin join);

		void LinePoint(SPoint point);

		void EndLine();
	}
}
