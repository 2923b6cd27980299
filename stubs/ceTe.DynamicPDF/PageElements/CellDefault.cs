// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
namespace ceTe.DynamicPDF.PageElements
{
	// Cell settings of a row, a column or the whole table; a cell takes the row's first, then the
	// column's, then the table's. Unset values are null.
	public class CellDefault
	{
		public TextAlign? Align { get; set; }
		public VAlign? VAlign { get; set; }
		public Font Font { get; set; }
		public Color BackgroundColor { get; set; }
		public CellPadding Padding { get; } = new CellPadding();
		public Border Border { get; } = new Border();
	}
}
