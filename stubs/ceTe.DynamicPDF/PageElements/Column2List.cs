// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
using System.Collections.Generic;

namespace ceTe.DynamicPDF.PageElements
{
	public class Column2List : List<Column2>
	{
		public Column2 Add(float width)
		{
			Column2 column = new Column2(width);
			Add(column);
			return column;
		}
	}
}
