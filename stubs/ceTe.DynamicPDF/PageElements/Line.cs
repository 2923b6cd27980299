// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
using PdfSharp.Drawing;

namespace ceTe.DynamicPDF.PageElements
{
	public class Line : PageElement
	{
		private readonly float _x1;
		private readonly float _y1;
		private readonly float _x2;
		private readonly float _y2;
		private readonly float _width;
		private readonly Color _color;
		private readonly LineStyle _style;

		public Line(float x1, float y1, float x2, float y2, float width, Color color, LineStyle style)
		{
			_x1 = x1;
			_y1 = y1;
			_x2 = x2;
			_y2 = y2;
			_width = width;
			_color = color;
			_style = style;
		}

		internal override void Draw(XGraphics gfx, float left, float top)
		{
			if (_style != LineStyle.None)
			{
				gfx.DrawLine(new XPen(_color.Value, _width), left + _x1, top + _y1, left + _x2, top + _y2);
			}
		}
	}
}
