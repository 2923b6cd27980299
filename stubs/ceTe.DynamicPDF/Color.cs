// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
using PdfSharp.Drawing;

namespace ceTe.DynamicPDF
{
	public abstract class Color
	{
		internal Color(XColor value)
		{
			Value = value;
		}

		internal XColor Value { get; }
	}
}
