// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
using System.Collections.Generic;

namespace ceTe.DynamicPDF.PageElements
{
	public class Row2List : List<Row2>
	{
		public Row2 Add(float height, Font font, float fontSize)
		{
			Row2 row = new Row2(height, font, fontSize);
			Add(row);
			return row;
		}
	}
}
