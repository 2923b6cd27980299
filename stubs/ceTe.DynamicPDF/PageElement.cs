// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
using PdfSharp.Drawing;

namespace ceTe.DynamicPDF
{
	public abstract class PageElement
	{
		internal abstract void Draw(XGraphics gfx, float left, float top);
	}
}
