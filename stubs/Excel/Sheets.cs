// Stands in for Microsoft.Office.Interop.Excel.Sheets (Excel's interop assembly), working over NPOI:
// the sheets of the workbook in their order, numbered from 1.
using System;

namespace Microsoft.Office.Interop.Excel
{
	public class Sheets
	{
		private Workbook m_owner;

		internal Sheets(Workbook owner)
		{
			m_owner = owner;
		}

		public int Count
		{
			get { return m_owner.Book.NumberOfSheets; }
		}

		// Index is 1-based; out of range throws.
		public object this[object Index]
		{
			get { return new Worksheet(m_owner, m_owner.Book.GetSheetAt(Convert.ToInt32(Index) - 1)); }
		}
	}
}
