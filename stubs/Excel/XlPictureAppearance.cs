// Stands in for Microsoft.Office.Interop.Excel.XlPictureAppearance (Excel's interop assembly), which works
// over NPOI.
namespace Microsoft.Office.Interop.Excel
{
	public enum XlPictureAppearance
	{
		xlScreen = 1,
	}
}
