// Stands in for Microsoft.Office.Interop.Excel.Worksheet (Excel's interop assembly), working over NPOI:
// one NPOI ISheet of the workbook.
using System;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
	public class Worksheet
	{
		internal Workbook Owner { get; }
		internal ISheet Sheet { get; }

		internal Worksheet(Workbook owner, ISheet sheet)
		{
			Owner = owner;
			Sheet = sheet;
		}

		public string Name
		{
			get { return Sheet.SheetName; }
			set { Owner.Book.SetSheetName(Owner.Book.GetSheetIndex(Sheet), value); }
		}

		// The whole sheet, its first cell A1: Cells[row, col] (1-based) is one cell.
		public Range Cells
		{
			get { return new Range(this, 0, 0, Sheet.Workbook.SpreadsheetVersion.LastRowIndex,
				Sheet.Workbook.SpreadsheetVersion.LastColumnIndex); }
		}

		// From the first to the last row and column holding cells ("$A$1" for an empty sheet).
		public Range UsedRange
		{
			get
			{
				int r0 = int.MaxValue, c0 = int.MaxValue, r1 = 0, c1 = 0;
				foreach (IRow row in Sheet)
				{
					if (row.LastCellNum <= 0)
						continue;
					r0 = Math.Min(r0, row.RowNum);
					r1 = Math.Max(r1, row.RowNum);
					c0 = Math.Min(c0, row.FirstCellNum);
					c1 = Math.Max(c1, row.LastCellNum - 1);
				}
				return r0 == int.MaxValue ? new Range(this, 0, 0, 0, 0) : new Range(this, r0, c0, r1, c1);
			}
		}

		public Shapes Shapes
		{
			get { return new Shapes(this); }
		}

		// Cell1 is an A1-style address, "B5" or "A1:H20" ($ allowed). Cell2 is taken as the callers
		// pass it (Type.Missing).
		public Range get_Range(object Cell1, object Cell2)
		{
			CellRangeAddress a = CellRangeAddress.ValueOf((string)Cell1);
			return new Range(this, a.FirstRow, a.FirstColumn, a.LastRow, a.LastColumn);
		}

		// NPOI draws no charts, so a chart object can give no picture (see ChartObject).
		public object ChartObjects(object Index)
		{
			return new ChartObject();
		}

		public void Delete()
		{
			Owner.Book.RemoveSheetAt(Owner.Book.GetSheetIndex(Sheet));
		}

		// Sizes in points, as Excel gives them: a column's width from its width in characters (NPOI's
		// pixels, 96 per inch), a row's own height or the sheet's default; a hidden one is 0.
		internal double ColumnWidth(int col)
		{
			return Sheet.IsColumnHidden(col) ? 0 : Sheet.GetColumnWidthInPixels(col) * 72 / 96.0;
		}

		internal double RowHeight(int row)
		{
			IRow r = Sheet.GetRow(row);
			return r == null ? Sheet.DefaultRowHeightInPoints : r.ZeroHeight ? 0 : r.HeightInPoints;
		}

		// Makes it the sheet that shows when the file is opened.
		public void Activate()
		{
			Owner.Book.SetActiveSheet(Owner.Book.GetSheetIndex(Sheet));
		}
	}
}
