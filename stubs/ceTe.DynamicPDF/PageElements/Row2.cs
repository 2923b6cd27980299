// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
using System.Collections.Generic;

namespace ceTe.DynamicPDF.PageElements
{
	public class Row2
	{
		internal Row2(float height, Font font, float fontSize)
		{
			Height = height;
			Font = font;
			FontSize = fontSize;
		}

		// The least height; a row grows to hold the wrapped text of its cells.
		internal float Height { get; }
		internal Font Font { get; }
		internal float FontSize { get; }
		public CellDefault CellDefault { get; } = new CellDefault();
		public List<string> Cells { get; } = new List<string>();
	}
}
