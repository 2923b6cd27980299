// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using System;

namespace Zalvedor.Core.Draw
{
	/// <summary>
	/// The platform window a map draws in: it asks for frames and passes on the user's input.
	/// </summary>
	public interface IHost
	{
		event EventHandler<PaintEvent> OnPaint;

		event EventHandler<InteractionEvent> OnInteraction;

		void RequestRepaint();
	}
}
