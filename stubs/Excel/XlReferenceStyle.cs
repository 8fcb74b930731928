// Stands in for Microsoft.Office.Interop.Excel.XlReferenceStyle (Excel's interop assembly); the stand-in,
// working over NPOI, writes addresses in A1 style only.
namespace Microsoft.Office.Interop.Excel
{
	public enum XlReferenceStyle
	{
		xlA1 = 1,
	}
}
