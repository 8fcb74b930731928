// Stands in for Microsoft.Office.Interop.Excel.Shapes (Excel's interop assembly), working over NPOI:
// a picture goes into the sheet's NPOI drawing, anchored to the cells under the given rectangle.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Office.Core;
using NPOI.SS;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
	public class Shapes
	{
		private Worksheet m_ws;

		internal Shapes(Worksheet ws)
		{
			m_ws = ws;
		}

		// The picture is embedded (the stand-in never links to the file), stretched over Left, Top,
		// Width, Height in points from the sheet's top left corner. A JPEG goes in as it is; other
		// images are stored as PNG.
		public void AddPicture(string Filename, MsoTriState LinkToFile, MsoTriState SaveWithDocument,
			float Left, float Top, float Width, float Height)
		{
			byte[] data = File.ReadAllBytes(Filename);
			PictureType type = PictureType.JPEG;
			if (data.Length < 2 || data[0] != 0xFF || data[1] != 0xD8)
			{
				type = PictureType.PNG;
				using (Image img = Image.FromFile(Filename))
				using (MemoryStream ms = new MemoryStream())
				{
					img.Save(ms, ImageFormat.Png);
					data = ms.ToArray();
				}
			}
			IWorkbook book = m_ws.Sheet.Workbook;
			int pic = book.AddPicture(data, type);
			double x1, x2, y1, y2, w1, w2, h1, h2;
			int col1 = Locate(true, Left, out x1, out w1), col2 = Locate(true, Left + Width, out x2, out w2);
			int row1 = Locate(false, Top, out y1, out h1), row2 = Locate(false, Top + Height, out y2, out h2);
			IDrawing drawing = m_ws.Sheet.CreateDrawingPatriarch();
			IClientAnchor anchor;
			// An .xls anchor counts the offset in 1024ths of the cell's width and 256ths of its
			// height, an .xlsx anchor in EMUs (12700 a point).
			if (book.SpreadsheetVersion == SpreadsheetVersion.EXCEL97)
				anchor = drawing.CreateAnchor((int)(x1 / w1 * 1024), (int)(y1 / h1 * 256),
					(int)(x2 / w2 * 1024), (int)(y2 / h2 * 256), col1, row1, col2, row2);
			else
				anchor = drawing.CreateAnchor((int)(x1 * 12700), (int)(y1 * 12700),
					(int)(x2 * 12700), (int)(y2 * 12700), col1, row1, col2, row2);
			drawing.CreatePicture(anchor, pic);
		}

		// The column (or row) that holds the point pos points from the sheet's edge; offset is how
		// far into it, size its width (or height).
		private int Locate(bool column, double pos, out double offset, out double size)
		{
			int i = 0;
			offset = pos;
			while (offset >= (size = column ? m_ws.ColumnWidth(i) : m_ws.RowHeight(i)))
			{
				offset -= size;
				i++;
			}
			return i;
		}
	}
}
