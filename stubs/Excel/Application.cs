// Stands in for Microsoft.Office.Interop.Excel.Application (Excel's interop assembly), working over NPOI:
// there is no Excel process; each workbook is read, changed and written by NPOI in this process.
namespace Microsoft.Office.Interop.Excel
{
	public class Application
	{
		// Excel asks before deleting a sheet only while this is true; the stand-in never asks.
		public bool DisplayAlerts { get; set; } = true;

		public Workbooks Workbooks { get; } = new Workbooks();

		// No Excel process to end: workbooks left open are simply dropped, unsaved, as Quit does with alerts off.
		public void Quit()
		{
		}
	}
}
