/*
 * Drives Excel automation to read and write one workbook: cell text, rectangular ranges, sheet
 * names and deletion, and copying a range or chart out as an image or placing an image onto a
 * sheet. All instances share one static Application, which the constructor counts up and Dispose
 * counts down, quitting Excel when the count reaches zero. Callers construct, call Open, use the
 * other members, then call Dispose; most members dereference m_book, so they need a successful
 * Open first. Addresses such as "B12" become 1-based row and column numbers through CnvPosToRowCol
 * and CnvRowAndCol. Worksheets returned by the private lookups are passed to ReleaseComObject by
 * the public method that requested them, on each normal return.
 */
using System;
using System.Runtime.InteropServices;

using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Excel;
// The Excel stand-in's objects are not COM objects (Marshal.ReleaseComObject throws on them).
using Marshal = Microsoft.Office.Interop.Excel.ComObject;

namespace Surveying
{
    public class ExcelFile
    {
        /// <summary>
        /// Workbook owned by this instance; null until Open succeeds and again after Dispose.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Workbook m_book = null;
        /// <summary>
        /// Shared by every instance so that only one Excel process is started; m_refCount counts
        /// the live instances using it.
        /// </summary>
        private static Excel.Application m_excel = null;
        private static int m_refCount = 0;

        /// <summary>
        /// Creates the shared Application on first use and registers this instance, so each
        /// constructed object must reach Dispose once for the count to return to zero.
        /// </summary>
        public ExcelFile()
        {
            if (m_excel == null) m_excel = new Excel.Application();
            m_refCount++;
        }

        /// <summary>
        /// Closes the workbook without saving, then drops this instance's share of the Application;
        /// only the last instance calls Quit and clears m_excel, so a later constructor starts a
        /// new Excel.
        /// </summary>
        public void Dispose() {
            if (m_book != null) {
                m_book.Close(false, Type.Missing, Type.Missing);
                Marshal.ReleaseComObject(m_book);
                m_book = null;
            }
            if (m_excel != null) {
                m_refCount--;
                if (m_refCount == 0) {
                    m_excel.Quit();
                    Marshal.ReleaseComObject(m_excel);
                    m_excel = null;
                }
            }
        }

        /// <summary>
        /// Returns false and shows the exception text in a message box when Excel cannot open the
        /// file; requires m_excel, which exists only between construction and the last Dispose.
        /// </summary>
        public bool Open(string filename) {
            if (m_book != null) {
                Marshal.ReleaseComObject(m_book);
                m_book = null;
            }

            try {
                m_book = m_excel.Workbooks.Open(filename,
                        Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing);
                return true;
            } catch (Exception ex) {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                return false;
            }

        }

        public void Save() {
            if (m_book != null) {
                m_book.Save();
            }
        }

        /// <summary>
        /// Turns a cell address into 1-based numeric row and column; for the column, "C" gives
        /// 99-97+1 = 3 and "AB" gives 26*1 + 2 = 28.
        /// </summary>
        private void CnvRowAndCol(string pos, ref int row, ref int col) {
            row = 0;
            string scol = "";
            CnvPosToRowCol(pos, ref row, ref scol);

            col = 0;
            // Lower-casing first makes 'A' and 'a' both map to 1, since 97 is the code of 'a'.
            if (scol.Length == 1) col = ((int)scol.ToLower()[0]) - 97 + 1;
            else if (scol.Length == 2) {
                col = 26 * (((int)scol.ToLower()[0]) - 97 + 1);
                col += ((int)scol.ToLower()[1]) - 97 + 1;
            } else {
                System.Diagnostics.Debug.Assert(false);
            }
        }

        /// <summary>
        /// Splits an address at the boundary between letters and digits, accepting either order:
        /// "B12" and "12B" both give row 12 and column "B". If no boundary is found, row stays 0
        /// and col stays empty.
        /// </summary>
        public void CnvPosToRowCol(string pos, ref int row, ref string col) {
            row = 0;
            col = "";
            // Digits first: everything before the first letter is the row.
            if (char.IsNumber(pos[0])) {   //数字で始まっていたら、行/列順
                for (int i = 0; i < pos.Length; i++) {
                    if (!char.IsNumber(pos[i])) {
                        row = Convert.ToInt32(pos.Substring(0, i));
                        col = pos.Substring(i);
                        break;
                    }
                }
            } else {
                // Letters first: everything from the first digit on is parsed as the row.
                for (int i = 0; i < pos.Length; i++) {
                    if (char.IsNumber(pos[i])) {
                        col = pos.Substring(0, i);
                        row = Convert.ToInt32(pos.Substring(i));
                        break;
                    }
                }
            }
        }

        //指定シートの指定セルの値を取得する
        public string GetCellValue(string sheetName, string pos)
        {
            Excel.Worksheet sheet = GetWorkSheetByName(sheetName);
            if (sheet == null) return "";

            int row = 0, col = 0;
            CnvRowAndCol(pos, ref row, ref col);
            // Cells is indexed by row then column, both starting at 1.
            Excel.Range r = (Excel.Range)sheet.Cells[row, col];
            // Text is the cell's displayed, formatted text rather than its raw value, so a number
            // formatted as "1,234" comes back with the comma.
            string s = r.Text.ToString().Trim();
            // COMの解放処理
            Marshal.ReleaseComObject(r);
            Marshal.ReleaseComObject(sheet);
            return s;
        }

        //指定シートの指定セルに値を格納する
        public bool SetCellValue(int index, string pos, string v)
        {
            // The index is the 1-based sheet position, as used by Worksheets.
            Excel.Worksheet sheet = GetWorkSheetByIndex(index);
            if (sheet == null) return false;

            int row = 0, col = 0;
            CnvRowAndCol(pos, ref row, ref col);

            sheet.Cells[row, col] = v;

            // COMの解放処理
            Marshal.ReleaseComObject(sheet);
            return true;
        }

        //指定シートの指定セルに値を格納する
        public bool SetCellValue(string sheetName, string pos, string v)
        {
            Excel.Worksheet sheet = GetWorkSheetByName(sheetName);
            if (sheet == null) return false;

            int row = 0, col = 0;
            CnvRowAndCol(pos, ref row, ref col);

            sheet.Cells[row, col] = v;

            // COMの解放処理
            Marshal.ReleaseComObject(sheet);
            return true;
        }

        //指定シートの指定した領域の値を取得する
        public string[] GetRangeValues(string sheetName, string range)
        {
            string[] poss = range.Split(new char[]{':'});
            if (poss.Length != 2) return null;
            Excel.Worksheet sheet = GetWorkSheetByName(sheetName);
            if (sheet == null) return null;

            int row0 = 0, col0 = 0, row1 = 0, col1 = 0;
            CnvRowAndCol(poss[0], ref row0, ref col0);
            CnvRowAndCol(poss[1], ref row1, ref col1);
            // Allocates one slot per cell of the rectangle: "A1:B3" gives (3-1+1)*(2-1+1) = 6.
            string[] vv = new string[(row1-row0+1)*(col1-col0+1)];
            int i = 0;
            // Walks row by row, left to right within each row, so "A1:B2" yields A1, B1, A2, B2 in
            // that order.
            for (int r = row0; r <= row1; r++) {
                for (int c = col0; c <= col1; c++) {
                    Excel.Range cell = (Excel.Range)sheet.Cells[r, c];
                    vv[i] = cell.Text.ToString().Trim();
                    i ++;
                    Marshal.ReleaseComObject(cell);
                }
            }

            // COMの解放処理
            Marshal.ReleaseComObject(sheet);
            return vv;
        }

        //指定シートの指定した領域の値を格納する
        public bool SetRangeValues(string sheetName, string range, System.Collections.ArrayList list)
        {
            // Range must be written "start:end"; any other shape returns false before the sheet is
            // looked up.
            string[] poss = range.Split(new char[] { ':' });
            if (poss.Length != 2) return false;
            Excel.Worksheet sheet = GetWorkSheetByName(sheetName);
            if (sheet == null) return false;

            int row0 = 0, col0 = 0, row1 = 0, col1 = 0;
            CnvRowAndCol(poss[0], ref row0, ref col0);
            CnvRowAndCol(poss[1], ref row1, ref col1);
            string[] vv = new string[(row1 - row0 + 1) * (col1 - col0 + 1)];
            int i = 0;
            for (int r = row0; r <= row1; r++) {
                for (int c = col0; c <= col1; c++) {
                    // List items fill cells in the same row-major order as GetRangeValues; once
                    // the list runs out, the remaining cells are set to an empty string.
                    sheet.Cells[r, c] = i < list.Count ? list[i].ToString() : "";
                    i++;
                }
            }

            // COMの解放処理
            Marshal.ReleaseComObject(sheet);
            return true;
        }

        //指定シートが存在しているかどうか
        public bool IsSheetExist(string sheetName){
            bool b = false;
            Excel.Worksheet sheet = GetWorkSheetByName(sheetName);
            if (sheet != null) {
                b = true;
                Marshal.ReleaseComObject(sheet);
            }
            return b;
        }

        //指定位置のシートが存在しているかどうか
        public bool IsSheetExist(int index) {
            bool b = false;
            Excel.Worksheet sheet = GetWorkSheetByIndex(index);
            if (sheet != null) {
                b = true;
                Marshal.ReleaseComObject(sheet);
            }
            return b;
        }

        //シート数を返す
        public int SheetCount {
            // Counts worksheets only, through Worksheets, and needs an open workbook.
            get {
                Excel.Sheets sheets = m_book.Worksheets;
                int n = sheets.Count;
                Marshal.ReleaseComObject(sheets);
                return n;
            }   
        }

        //全シートの名前の配列を返す
        public string[] GetWorkSheetNames() {
            Excel.Sheets sheets = m_book.Worksheets;
            Excel.Worksheet sheet = null;
            string[] names = new string[sheets.Count];
            // Worksheets are numbered from 1, hence the shift into the 0-based names array.
            for (int i = 1; i <= sheets.Count; i++) {
                sheet = (Excel.Worksheet)sheets[i];
                names[i - 1] = sheet.Name;
                Marshal.ReleaseComObject(sheet);
            }
            Marshal.ReleaseComObject(sheets);
            return names;
        }

        //指定した名前のシートを取得する
        private Excel.Worksheet GetWorkSheetByName(string sheetName) {
            // Returns the first worksheet whose name matches exactly, or null if none does; the
            // caller must release the returned sheet.
            Excel.Sheets sheets = m_book.Worksheets;
            Excel.Worksheet sheet = null;
            for (int i = 1; i <= sheets.Count; i++) {
                sheet = (Excel.Worksheet)sheets[i];
                // On a match the loop exits while still holding the sheet, so it is not released
                // here.
                if (sheet.Name == sheetName) {
                    break;
                }
                Marshal.ReleaseComObject(sheet);
                sheet = null;
            }
            Marshal.ReleaseComObject(sheets);
            return sheet;
        }

        //指定した位置のシートを返す
        private Excel.Worksheet GetWorkSheetByIndex(int index) {
            Excel.Sheets sheets = m_book.Worksheets;
            Excel.Worksheet sheet = null;
            // Only the upper bound is checked against the sheet count.
            if (index <= sheets.Count) {
                sheet = (Excel.Worksheet)sheets[index];
            }
            Marshal.ReleaseComObject(sheets);
            return sheet;
        }

        //指定した位置のシートに名前を設定する
        public bool SetWorkSheetName(int index, string name) {
            Excel.Sheets sheets = m_book.Worksheets;
            if (index <= sheets.Count) {
                Excel.Worksheet sheet = (Excel.Worksheet)sheets[index];
                sheet.Name = name;
                Marshal.ReleaseComObject(sheet);
            }
            Marshal.ReleaseComObject(sheets);
            return true;
        }

        //指定した位置のシートを削除する
        public bool DeleteWorkSheet(int index) {
            Excel.Sheets sheets = m_book.Worksheets;
            if (index <= sheets.Count) {
                // Alerts are turned off so Excel does not show a confirmation prompt for the
                // delete, then restored to the caller's setting.
                bool b = m_excel.DisplayAlerts;
                m_excel.DisplayAlerts = false;
                Excel.Worksheet sheet = (Excel.Worksheet)sheets[index];
                sheet.Delete();
                Marshal.ReleaseComObject(sheet);
                m_excel.DisplayAlerts = b;
                Marshal.ReleaseComObject(sheets);
                return true;
            } else {
                Marshal.ReleaseComObject(sheets);
                return false;
            }
        }

        //指定したシートの利用領域を取得する
        public string GetWorkSheetRange(string sheetName) {
            Excel.Worksheet sheet = GetWorkSheetByName(sheetName);
            if (sheet == null) return null;

            // UsedRange's address comes back absolute in A1 style, such as "$A$1:$C$5".
            string range = sheet.UsedRange.get_Address(Type.Missing,
                Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
            // Stripping the dollar signs gives the "A1:C5" form that GetRangeValues and
            // SetRangeValues parse.
            range = range.Replace("$", "");
            // A single-cell used range such as "B2" becomes "B2:B2" so callers always get a
            // start:end pair.
            if (range.IndexOf(':') < 0) range = range + ":" + range;
            Marshal.ReleaseComObject(sheet);
            return range;
        }

        //指定シートの領域を画像として取得する
        public System.Drawing.Image GetRangeAsImage(string sheetName, string range) {
            Excel.Worksheet sheet = GetWorkSheetByName(sheetName);
            if (sheet == null) return null;

            System.Drawing.Image img = null;

            Excel.Range cell = sheet.get_Range(range, Type.Missing);
            if (cell != null) {
                // The sheet is activated before copying because the picture is taken with screen
                // appearance.
                sheet.Activate();
                // The copy goes through the system clipboard as a bitmap, replacing whatever the
                // clipboard held.
                cell.CopyPicture(XlPictureAppearance.xlScreen, XlCopyPictureFormat.xlBitmap);
                Marshal.ReleaseComObject(cell);

                // Returns null when the clipboard holds no image; Windows Forms clipboard access
                // needs an STA thread.
                img = System.Windows.Forms.Clipboard.GetImage();
            }
            Marshal.ReleaseComObject(sheet);
            return img;
        }

        //指定シートの指定位置のグラフを画像として取得する
        public System.Drawing.Image GetChartAsImage(string sheetName, int index) {
            Excel.Worksheet sheet = GetWorkSheetByName(sheetName);
            if (sheet == null) return null;

            System.Drawing.Image img = null;

            // ChartObjects takes a 1-based chart index on the sheet.
            Excel.ChartObject cells = (Excel.ChartObject)(sheet.ChartObjects(index));
            if (cells != null) {
                cells.CopyPicture(XlPictureAppearance.xlScreen, XlCopyPictureFormat.xlBitmap);
                Marshal.ReleaseComObject(cells);

                img = System.Windows.Forms.Clipboard.GetImage();
            }
            Marshal.ReleaseComObject(sheet);
            return img;
        }

        //指定シートに指定イメージを指定領域にペーストする
        public bool AddPicture(string sheetName, System.Drawing.Image img, string range) {
            Excel.Worksheet sheet = GetWorkSheetByName(sheetName);
            if (sheet == null) return false;

            Excel.Range r = sheet.get_Range(range, Type.Missing);
            if (r == null) {
                Marshal.ReleaseComObject(sheet);
                return false;
            }
            // The image goes through a temporary PNG path because Shapes.AddPicture takes a file
            // name; the same fixed name is reused on every call.
            string tempFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tmpimg.png");
            img.Save(tempFilePath);

            // Position and size of the target range, in points, become the picture's bounds so it
            // stretches to cover the range.
            float left = float.Parse(r.Left.ToString());
            float top = float.Parse(r.Top.ToString());
            float width = float.Parse(r.Width.ToString());
            float height = float.Parse(r.Height.ToString());

            // Embeds a copy in the workbook rather than a link, so the temporary file can be
            // deleted afterwards.
            sheet.Shapes.AddPicture(tempFilePath,
                Microsoft.Office.Core.MsoTriState.msoFalse,
                Microsoft.Office.Core.MsoTriState.msoTrue,
                left, top, width, height);

            Marshal.ReleaseComObject(r);
            Marshal.ReleaseComObject(sheet);

            System.IO.File.Delete(tempFilePath);
            return true;
        }
    }
}
