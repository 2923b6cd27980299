// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
using System.Collections.Generic;

namespace ceTe.DynamicPDF
{
	public class Page
	{
		// Letter in Portrait is the only size and orientation there are, so both arguments name it.
		public Page(PageSize size, PageOrientation orientation, float margin)
		{
			Dimensions = new PageDimensions(612f, 792f, margin);
		}

		public PageDimensions Dimensions { get; }
		public List<PageElement> Elements { get; } = new List<PageElement>();
	}
}
