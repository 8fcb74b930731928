// Stands in for Microsoft.Office.Interop.Excel.XlCopyPictureFormat (Excel's interop assembly), which works
// over NPOI.
namespace Microsoft.Office.Interop.Excel
{
	public enum XlCopyPictureFormat
	{
		xlBitmap = 2,
	}
}
