// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
using PdfSharp.Drawing;

namespace ceTe.DynamicPDF
{
	public class Grayscale : Color
	{
		public static readonly Grayscale Silver = new Grayscale(192 / 255.0);

		private Grayscale(double level) : base(XColor.FromGrayScale(level))
		{
		}
	}
}
