// Stands in for Microsoft.Office.Interop.Excel.Workbook (Excel's interop assembly), working over NPOI:
// the workbook is held in memory as an NPOI IWorkbook and Save writes it back to the file it was opened from.
using System;
using System.IO;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
	public class Workbook
	{
		private string m_path;
		internal IWorkbook Book { get; }
		// Range.Text shows a formula cell's computed value, as Excel displays it.
		internal IFormulaEvaluator Evaluator { get; }
		internal DataFormatter Formatter { get; } = new DataFormatter();

		internal Workbook(IWorkbook book, string path)
		{
			Book = book;
			m_path = path;
			Evaluator = book.GetCreationHelper().CreateFormulaEvaluator();
		}

		public Sheets Worksheets
		{
			get { return new Sheets(this); }
		}

		// Like Excel, the file keeps the formula results computed from the current cell values; a
		// formula NPOI cannot compute keeps its previous result. Excel recomputes all when it opens the file.
		public void Save()
		{
			Evaluator.ClearAllCachedResultValues();
			foreach (ISheet sheet in Book)
			{
				foreach (IRow row in sheet)
				{
					foreach (ICell cell in row)
					{
						if (cell.CellType != CellType.Formula)
							continue;
						try { Evaluator.EvaluateFormulaCell(cell); }
						catch (Exception) { }
					}
				}
				sheet.ForceFormulaRecalculation = true;
			}
			using (FileStream fs = new FileStream(m_path, FileMode.Create, FileAccess.Write))
				Book.Write(fs);
		}

		// SaveChanges true saves first; anything else drops the changes. Filename and RouteWorkbook
		// are taken as the callers pass them (Type.Missing).
		public void Close(object SaveChanges, object Filename, object RouteWorkbook)
		{
			if (true.Equals(SaveChanges))
				Save();
			Book.Close();
		}
	}
}
