// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
namespace ceTe.DynamicPDF.PageElements
{
	public class Column2
	{
		internal Column2(float width)
		{
			Width = width;
		}

		internal float Width { get; }
		public CellDefault CellDefault { get; } = new CellDefault();
	}
}
