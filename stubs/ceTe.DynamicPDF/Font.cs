// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
using System.Collections.Generic;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace ceTe.DynamicPDF
{
	public class Font
	{
		public static readonly Font Helvetica = new Font(XFontStyleEx.Regular);
		public static readonly Font HelveticaBold = new Font(XFontStyleEx.Bold);

		private static readonly XGraphics MeasureContext;
		private readonly XFontStyleEx _style;

		static Font()
		{
			GlobalFontSettings.FontResolver = new SystemFontResolver();
			MeasureContext = XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards);
		}

		private Font(XFontStyleEx style)
		{
			_style = style;
		}

		public float GetTextWidth(string text, float fontSize)
		{
			return (float)MeasureContext.MeasureString(text, ToXFont(fontSize)).Width;
		}

		internal XFont ToXFont(float fontSize)
		{
			return new XFont("Helvetica", fontSize, _style);
		}

		// Splits the text at line breaks, then at spaces wherever a line would be wider than the
		// width. A single word wider than the width keeps a line of its own.
		internal List<string> Wrap(string text, float fontSize, float width)
		{
			List<string> lines = new List<string>();
			foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
			{
				string line = null;
				foreach (string word in paragraph.Split(' '))
				{
					string candidate = line == null ? word : line + " " + word;
					if (line != null && GetTextWidth(candidate, fontSize) > width)
					{
						lines.Add(line);
						line = word;
					}
					else
					{
						line = candidate;
					}
				}
				lines.Add(line);
			}
			return lines;
		}
	}
}
