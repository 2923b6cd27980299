// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;

namespace ceTe.DynamicPDF.PageElements
{
	public class Image : PageElement
	{
		private readonly byte[] _png;
		private readonly float _x;
		private readonly float _y;
		private readonly float _width;
		private readonly float _height;

		// The bitmap is taken as PNG at once; its natural size in points follows from its resolution.
		public Image(Bitmap bitmap, float x, float y)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				bitmap.Save(stream, ImageFormat.Png);
				_png = stream.ToArray();
			}
			_x = x;
			_y = y;
			_width = bitmap.Width * 72f / bitmap.HorizontalResolution;
			_height = bitmap.Height * 72f / bitmap.VerticalResolution;
		}

		internal override void Draw(XGraphics gfx, float left, float top)
		{
			XImage image = XImage.FromStream(new MemoryStream(_png));
			gfx.DrawImage(image, left + _x, top + _y, _width, _height);
		}
	}
}
