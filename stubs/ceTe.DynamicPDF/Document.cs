// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
using System.Collections.Generic;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace ceTe.DynamicPDF
{
	public class Document
	{
		public string Creator { get; set; }
		public string Author { get; set; }
		public string Title { get; set; }
		public List<Page> Pages { get; } = new List<Page>();

		public void Draw(string filePath)
		{
			PdfDocument pdf = new PdfDocument();
			pdf.Info.Creator = Creator;
			pdf.Info.Author = Author;
			pdf.Info.Title = Title;
			foreach (Page page in Pages)
			{
				PdfPage pdfPage = pdf.AddPage();
				pdfPage.Width = XUnit.FromPoint(page.Dimensions.Width);
				pdfPage.Height = XUnit.FromPoint(page.Dimensions.Height);
				using (XGraphics gfx = XGraphics.FromPdfPage(pdfPage))
				{
					// Element positions are relative to the top left corner of the page body.
					foreach (PageElement element in page.Elements)
					{
						element.Draw(gfx, page.Dimensions.Body.X, page.Dimensions.Body.Y);
					}
				}
			}
			pdf.Save(filePath);
		}
	}
}
