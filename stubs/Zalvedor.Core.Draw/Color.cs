// Stand-in for the map renderer Zalvedor.Core.Draw: the renderer is not in the source; a plain SkiaSharp one in its place.
using SkiaSharp;

namespace Zalvedor.Core.Draw
{
	public struct Color
	{
		public Color(byte red, byte green, byte blue)
		{
			this.Red = red;
			this.Green = green;
			this.Blue = blue;
		}

		public byte Red { get; }

		public byte Green { get; }

		public byte Blue { get; }

		internal SKColor ToSKColor()
		{
			return new SKColor(this.Red, this.Green, this.Blue);
		}
	}
}
