// Stands in for Microsoft.Office.Core.MsoTriState (Office's shared interop types), as used by the Excel
// interop stand-in that works over NPOI.
namespace Microsoft.Office.Core
{
	public enum MsoTriState
	{
		msoTrue = -1,
		msoFalse = 0,
	}
}
