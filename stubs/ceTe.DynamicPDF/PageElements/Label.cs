// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
using System.Collections.Generic;
using PdfSharp.Drawing;

namespace ceTe.DynamicPDF.PageElements
{
	public class Label : PageElement
	{
		private readonly string _text;
		private readonly float _x;
		private readonly float _y;
		private readonly float _width;
		private readonly Font _font;
		private readonly float _fontSize;
		private readonly TextAlign _align;

		public Label(string text, float x, float y, float width, float height, Font font, float fontSize, TextAlign align)
		{
			_text = text;
			_x = x;
			_y = y;
			_width = width;
			_font = font;
			_fontSize = fontSize;
			_align = align;
		}

		// Lines are wrapped to the width and drawn from the top; the height does not clip them.
		internal override void Draw(XGraphics gfx, float left, float top)
		{
			DrawLines(gfx, _font.Wrap(_text, _fontSize, _width), _font.ToXFont(_fontSize), _align, left + _x, top + _y, _width);
		}

		internal static void DrawLines(XGraphics gfx, List<string> lines, XFont font, TextAlign align, double x, double y, double width)
		{
			XStringFormat format = align == TextAlign.Right ? XStringFormats.TopRight : align == TextAlign.Center ? XStringFormats.TopCenter : XStringFormats.TopLeft;
			double lineHeight = font.GetHeight();
			for (int i = 0; i < lines.Count; i++)
			{
				gfx.DrawString(lines[i], font, XBrushes.Black, new XRect(x, y + i * lineHeight, width, lineHeight), format);
			}
		}
	}
}
