// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
namespace ceTe.DynamicPDF.PageElements
{
	// The rules above and below a table or a cell.
	public class Border
	{
		public BorderSide Top { get; } = new BorderSide();
		public BorderSide Bottom { get; } = new BorderSide();
		public float? Width { get; set; }
		public LineStyle? LineStyle { get; set; }
	}
}
