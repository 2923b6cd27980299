// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
using System.Drawing;

namespace ceTe.DynamicPDF
{
	public class PageDimensions
	{
		internal PageDimensions(float width, float height, float margin)
		{
			Width = width;
			Height = height;
			Body = new RectangleF(margin, margin, width - 2 * margin, height - 2 * margin);
		}

		internal float Width { get; }
		internal float Height { get; }
		public RectangleF Body { get; }
	}
}
