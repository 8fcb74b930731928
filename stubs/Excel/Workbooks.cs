// Stands in for Microsoft.Office.Interop.Excel.Workbooks (Excel's interop assembly), working over NPOI.
using System.IO;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
	public class Workbooks
	{
		// Loads the .xls/.xlsx with NPOI (a missing or unreadable file throws). The optional COM
		// arguments (update links, read-only, password, ...) are taken as the callers pass them,
		// Type.Missing, and not acted on.
		public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format,
			object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin,
			object Delimiter, object Editable, object Notify, object Converter, object AddToMru,
			object Local, object CorruptLoad)
		{
			string path = Path.GetFullPath(Filename);
			// Read whole into memory so the file is not held open until Save writes it back.
			return new Workbook(WorkbookFactory.Create(new MemoryStream(File.ReadAllBytes(path))), path);
		}
	}
}
