// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
using PdfSharp.Drawing;

namespace ceTe.DynamicPDF
{
	public class RgbColor : Color
	{
		public static readonly RgbColor Black = new RgbColor(0, 0, 0);
		public static readonly RgbColor DimGray = new RgbColor(105, 105, 105);

		private RgbColor(byte red, byte green, byte blue) : base(XColor.FromArgb(red, green, blue))
		{
		}
	}
}
