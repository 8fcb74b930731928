// Stands in for Microsoft.Office.Interop.Excel.ChartObject (Excel's interop assembly), working over NPOI.
namespace Microsoft.Office.Interop.Excel
{
	public class ChartObject
	{
		// Excel puts the drawn chart on the clipboard. NPOI draws no charts and there is no screen,
		// so nothing is copied and the clipboard is left as it is.
		public void CopyPicture(XlPictureAppearance Appearance, XlCopyPictureFormat Format)
		{
		}
	}
}
