// Stands in, for Excel's interop assembly (which this folder replaces with NPOI-backed classes), for the
// COM reference release its callers do through System.Runtime.InteropServices.Marshal: the stand-in's
// objects are plain managed objects (Marshal.ReleaseComObject throws on them), so a caller points its
// name Marshal here (using Marshal = Microsoft.Office.Interop.Excel.ComObject;).
namespace Microsoft.Office.Interop.Excel
{
	public static class ComObject
	{
		// Nothing holds a COM reference: the garbage collector frees the object. Returns the
		// references left, 0.
		public static int ReleaseComObject(object o)
		{
			return 0;
		}
	}
}
