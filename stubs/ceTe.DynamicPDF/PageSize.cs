// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
namespace ceTe.DynamicPDF
{
	public enum PageSize
	{
		Letter
	}
}
