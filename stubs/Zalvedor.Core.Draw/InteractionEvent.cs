// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using System;

namespace Zalvedor.Core.Draw
{
	/// <summary>
	/// A pointer event at (X, Y) in the host's display units, or a key press.
	/// </summary>
	public class InteractionEvent : EventArgs
	{
		public InteractionEvent(float x, float y, float delta, InteractionEventKind kind)
		{
			this.X = x;
			this.Y = y;
			this.Delta = delta;
			this.Kind = kind;
		}

		public InteractionEvent(float x, float y, float delta, InteractionEventKind kind, ClickOrTapKind button)
			: this(x, y, delta, kind)
		{
			this.Button = button;
		}

		public InteractionEvent(int key)
		{
			this.Key = key;
		}

		public float X { get; }

		public float Y { get; }

		/// <summary>
		/// Wheel turn as the platform gives it (120 a notch on WPF).
		/// </summary>
		public float Delta { get; }

		public InteractionEventKind Kind { get; }

		/// <summary>
		/// The button pressed or released; null for moves, wheel turns and keys.
		/// </summary>
		public ClickOrTapKind? Button { get; }

		/// <summary>
		/// The platform's key code for a key press; null for pointer events.
		/// </summary>
		public int? Key { get; }
	}
}
