// Stands in for Microsoft.Office.Interop.Excel.Range (Excel's interop assembly), working over NPOI:
// a block of cells of one sheet, its first and last row and column (0-based, as NPOI counts them).
using System;
using System.Globalization;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
	public class Range
	{
		private Worksheet m_ws;
		private int m_row0, m_col0, m_row1, m_col1;

		internal Range(Worksheet ws, int row0, int col0, int row1, int col1)
		{
			m_ws = ws;
			m_row0 = row0;
			m_col0 = col0;
			m_row1 = row1;
			m_col1 = col1;
		}

		// [RowIndex, ColumnIndex] (1-based from the range's first cell) is that one cell. Setting it
		// stores the value as Excel stores a typed entry: "" empties the cell, text that reads as a
		// number (current culture) becomes that number unless the cell is formatted as text ("@"),
		// other text stays text (text that reads as a date stays text here). A formula is replaced.
		public object this[object RowIndex, object ColumnIndex]
		{
			get
			{
				int r = m_row0 + Convert.ToInt32(RowIndex) - 1, c = m_col0 + Convert.ToInt32(ColumnIndex) - 1;
				return new Range(m_ws, r, c, r, c);
			}
			set
			{
				int r = m_row0 + Convert.ToInt32(RowIndex) - 1, c = m_col0 + Convert.ToInt32(ColumnIndex) - 1;
				IRow row = m_ws.Sheet.GetRow(r) ?? m_ws.Sheet.CreateRow(r);
				ICell cell = row.GetCell(c) ?? row.CreateCell(c);
				string s = Convert.ToString(value);
				double d;
				cell.SetBlank();
				if (cell.CellStyle.GetDataFormatString() != "@" &&
					double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d) &&
					!double.IsNaN(d) && !double.IsInfinity(d))
					cell.SetCellValue(d);
				else if (s != "")
					cell.SetCellValue(s);
				m_ws.Owner.Evaluator.ClearAllCachedResultValues();
			}
		}

		// The first cell's value as Excel displays it (its number format applied, a formula's result).
		public object Text
		{
			get
			{
				ICell cell = m_ws.Sheet.GetRow(m_row0)?.GetCell(m_col0);
				return cell == null ? "" : m_ws.Owner.Formatter.FormatCellValue(cell, m_ws.Owner.Evaluator);
			}
		}

		// Position and size in points, from the sheet's top left corner.
		public object Left
		{
			get { return Span(true, 0, m_col0 - 1); }
		}

		public object Top
		{
			get { return Span(false, 0, m_row0 - 1); }
		}

		public object Width
		{
			get { return Span(true, m_col0, m_col1); }
		}

		public object Height
		{
			get { return Span(false, m_row0, m_row1); }
		}

		private double Span(bool columns, int first, int last)
		{
			double sum = 0;
			for (int i = first; i <= last; i++)
				sum += columns ? m_ws.ColumnWidth(i) : m_ws.RowHeight(i);
			return sum;
		}

		// "$A$1:$D$20", or "$B$5" for one cell. The other arguments are taken as the callers pass
		// them (Type.Missing, xlA1).
		public string get_Address(object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle,
			object External, object RelativeTo)
		{
			string a = new CellReference(m_row0, m_col0, true, true).FormatAsString();
			if (m_row1 != m_row0 || m_col1 != m_col0)
				a += ":" + new CellReference(m_row1, m_col1, true, true).FormatAsString();
			return a;
		}

		// Excel puts the range as drawn on screen on the clipboard. There is no screen here, so
		// nothing is copied and the clipboard is left as it is.
		public void CopyPicture(XlPictureAppearance Appearance, XlCopyPictureFormat Format)
		{
		}
	}
}
