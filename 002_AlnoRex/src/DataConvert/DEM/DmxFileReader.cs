/*
 * Reads heights from a DMX elevation grid file through one BinaryReader that all methods share.
 * The constructor reads the header and sets the ready flag. Every later read seeks to DataHead +
 * row * Stride + col * DataSize and decodes an unsigned integer of DataSize bytes as Hmin + raw /
 * DataRate. Stored rows run from the Ymax edge downward, so GetCellHeight flips its south-based
 * row index while GetHeight measures rows from Ymax directly. Close releases the stream and
 * header, after which Header returns null.
 */
using System;
using System.Drawing;

namespace AlnoRex.DataConvert.DEM
{
    /// <summary>
    /// ＤＥＭファイルを開くときに使用する
    /// </summary>
    public class DmxFileReader
    {
        /// <summary>
        /// Rough makes GetHeight return the containing cell's stored value; any other mode takes
        /// the 4x4 spline path.
        /// </summary>
        public enum CalcHeightModes { Rough, Simple, Detail };

        protected DmxFileHeader m_header = null;
        /// <summary>
        /// Set only by a successful header read; row and cell reads return false or 0 while it is
        /// false.
        /// </summary>
        protected bool m_ready = false;

        /// <summary>
        /// Its stream position is shared by all reads, so each read positions the stream at its own
        /// offset before decoding.
        /// </summary>
        private System.IO.BinaryReader m_reader = null;

        //-----------------------------------------------------------------------
        public object ID = null;
        //-----------------------------------------------------------------------

        /// <summary>
        ///コンストラクタ 
        /// </summary>
        /// <param name="filename">ＤＭＸファイル名</param>
        public DmxFileReader(string filename)
        {
            // A missing file leaves the reader, header and ready flag unset, so Header returns
            // null.
            if (!System.IO.File.Exists(filename)) return;
            m_reader = new System.IO.BinaryReader(System.IO.File.OpenRead(filename));
            m_header = new DmxFileHeader();

            m_ready = m_header.Read(m_reader); // ヘッダを読み込む
        }

        /// <summary>
        /// ヘッダを返す
        /// </summary>
        public DmxFileHeader Header {
            get { return m_header; }
        }

        /// <summary>
        /// 処理を終了する
        /// </summary>
        public void Close()
        {
            m_header = null;
            if (m_reader != null)
            {
                m_reader.Close();
                m_reader = null;
            }
            m_ready = false;
        }

        /// <summary>
        /// 指定点の最も近いデータセルの位置, データセル内の位置を返す
        /// </summary>
        /// <param name="lon">経度[deg]</param>
        /// <param name="lat">緯度[deg]</param>
        /// <param name="nx">最も近いセルの行[0:]</param>
        /// <param name="ny">最も近いセルの列[0:]</param>
        /// <param name="px">正規化位置 (0-1)</param>
        /// <param name="py">正規化位置 (0-1)</param>
        /// <returns>範囲内ならTrueを返す</returns>
        public bool GetCellPosition(double lon, double lat, ref int nx, ref int ny, ref double px, ref double py)
        {
            double dx = m_header.ResolutionX;
            double dy = m_header.ResolutionY;

            // The cell index is floored, so a point just west or south of the origin gives a
            // negative index; the range check below is what rejects
            // it.
            nx = (int)Math.Floor((lon - m_header.Xmin) / dx);
            ny = (int)Math.Floor((lat - m_header.Ymin) / dy);
            // px and py are the point's fractional position inside cell (nx, ny); with Xmin 135,
            // dx 0.5 and lon 136.2, nx is 2 and px is 0.4.
            px = (lon - m_header.Xmin - nx * dx) / dx;
            py = (lat- m_header.Ymin - ny * dy) / dy;

            return nx >= 0 && nx < m_header.ColCount && ny >= 0 && ny < m_header.RowCount;
        }

        /// <summary>
        /// データセル位置のデータを返す
        /// </summary>
        public double GetCellHeight(int nx, int ny)
        {
            if (m_header.IsEmpty) return 0;
            // Stored rows start at the top, so a row counted from the south edge is flipped: with
            // 100 rows, ny 0 reads stored row 99.
            return ReadCellHeight(m_header.RowCount - 1 - ny, nx);
        }
        //-----------------------------------------------------------------------
        private double ReadHeight()
        {
            // Reads from the current stream position, so callers seek first. With Hmin 10,
            // DataRate 100 and a stored value of 250 the result is 12.5. A DataSize other than 1,
            // 2, 4 or 8 reads nothing and yields 0.
            if (m_header.IsEmpty) return 0;

            switch (m_header.DataSize){
                case 1: return m_header.Hmin + m_reader.ReadByte() / (double)m_header.DataRate;
                case 2: return m_header.Hmin + m_reader.ReadUInt16() / (double)m_header.DataRate;
                case 4: return m_header.Hmin + m_reader.ReadUInt32() / (double)m_header.DataRate;
                case 8: return m_header.Hmin + m_reader.ReadUInt64() / (double)m_header.DataRate;
            }
            return 0;
        }
        /// <summary>
        /// Fills buff[0..ColCount-1] with the stored row, counted from the top, so buff must hold
        /// at least ColCount values; an empty file fills zeros without touching the stream.
        /// </summary>
        public bool ReadRowHeights(int row, double[] buff)
        {
            if (!m_ready) return false;
            if (m_header.IsEmpty) {
                for (int i = 0; i < m_header.ColCount; i++)
                    buff[i] = 0;
                return true;
            }

            long offset = m_header.DataHead + row * m_header.Stride;
            // Seeks only when the stream is not already at the row's start, such as when the
            // previous read ended exactly there.
            if (m_reader.BaseStream.Position!=offset) m_reader.BaseStream.Seek(offset, System.IO.SeekOrigin.Begin);

            for (int i = 0; i < m_header.ColCount; i++)
                buff[i] = ReadHeight();

            return true;
        }
        /// <summary>
        /// buff is indexed by absolute row and column, so buff[i] must exist for every row up to
        /// rc.Bottom - 1 and reach column rc.Right - 1; only the rectangle's cells are written.
        /// </summary>
        public bool ReadRectHeights(Rectangle rc, double[][] buff)
        {
            if (!m_ready) return false;
            if (m_header.IsEmpty) {
                for (int i = rc.Top; i < rc.Bottom; i++)
                    for (int j = rc.Left; j < rc.Right; j++)
                        buff[i][j] = 0;
                return true;
            }

            for (int i = rc.Top; i < rc.Bottom; i++){
                // Each rectangle row starts rc.Left values into the stored row, so the stream is
                // repositioned once per row.
                long offset = m_header.DataHead + i * m_header.Stride + rc.Left * m_header.DataSize;
                m_reader.BaseStream.Seek(offset, System.IO.SeekOrigin.Begin);

                for (int j = rc.Left; j < rc.Right; j++){
                    buff[i][j] = ReadHeight();
                }
            }
            return true;
        }

        //-----------------------------------------------------------------------
        private double ReadCellHeight(int row, int col)
        {
            if (!m_ready) return 0;
            if (m_header.IsEmpty) return 0;

            // With DataHead 64, Stride 200, DataSize 2, row 3 and col 5 the offset is 64 + 600 +
            // 10 = 674.
            long offset = m_header.DataHead + row * m_header.Stride + col * m_header.DataSize;
            if (m_reader.BaseStream.Position!=offset) m_reader.BaseStream.Seek(offset, System.IO.SeekOrigin.Begin);

            return ReadHeight();
        }
        public double GetHeight(double lonDegWGS84, double latDegWGS84, CalcHeightModes mode)
        {
            double lon = lonDegWGS84, lat = latDegWGS84;

            // Points outside the header's extent return 0; points exactly on an edge count as
            // inside.
            if (lon < m_header.Xmin || lon > m_header.Xmax ||
                lat < m_header.Ymin || lat > m_header.Ymax) return 0;

            double dx = m_header.ResolutionX;
            double dy = m_header.ResolutionY;

            // Both offsets are non-negative after the bounds check, so truncation acts as floor;
            // ny counts from the Ymax edge to match the stored row order, unlike GetCellPosition.
            int nx = (int)((lon - m_header.Xmin) / dx);
            int ny = (int)((m_header.Ymax - lat) / dy);

            if (mode == CalcHeightModes.Rough)
                return ReadCellHeight(Math.Min(ny, m_header.RowCount - 1), Math.Min(nx, m_header.ColCount - 1));

            double px = (lon - m_header.Xmin - nx * dx) / dx;
            double py = (m_header.Ymax - lat - ny * dy) / dy;

            // Clamping keeps the interpolation fractions passed to the spline within 0..1.
            if (px < 0) px = 0;
            if (px > 1) px = 1;
            if (py < 0) py = 0;
            if (py > 1) py = 1;

            // 詳細。X方向と方向にスプラインを実施(4x4データ分のメモリ、2 x 16(or8)
            int y0 = ny - 1; int y1 = ny; int y2 = ny + 1; int y3 = ny + 2;
            // Four vertical splines, at columns nx-1 to nx+2, each pass through rows ny-1 to ny+2
            // and are evaluated at py; one horizontal spline through their four results is then
            // evaluated at px.
            LanvinexMath.Spline spl = new LanvinexMath.Spline();

            int i = nx;
            double h00 = getCellHeight(i, y0);
            double h01 = getCellHeight(i, y1);
            double h02 = getCellHeight(i, y2);
            double h03 = getCellHeight(i, y3);
            spl.SetValues(h00, h01, h02, h03);
            double h0 = spl.GetValue(py);

            i = nx + 1;
            h00 = getCellHeight(i, y0);
            h01 = getCellHeight(i, y1);
            h02 = getCellHeight(i, y2);
            h03 = getCellHeight(i, y3);
            spl.SetValues(h00, h01, h02, h03);
            double h1 = spl.GetValue(py);

            i = nx - 1;
            h00 = getCellHeight(i, y0);
            h01 = getCellHeight(i, y1);
            h02 = getCellHeight(i, y2);
            h03 = getCellHeight(i, y3);
            spl.SetValues(h00, h01, h02, h03);
            double h2 = spl.GetValue(py);

            i = nx + 2;
            h00 = getCellHeight(i, y0);
            h01 = getCellHeight(i, y1);
            h02 = getCellHeight(i, y2);
            h03 = getCellHeight(i, y3);
            spl.SetValues(h00, h01, h02, h03);
            double h3 = spl.GetValue(py);

            // The column results are passed west to east: h2 is column nx-1, h0 is nx, h1 is nx+1
            // and h3 is nx+2.
            spl.SetValues(h2, h0, h1, h3);

            return spl.GetValue(px);
        }
        //-----------------------------
        /// <summary>
        /// 指定セルの高さを返す
        /// </summary>
        /// <param name="col">列[0:]</param>
        /// <param name="row">行[0:]</param>
        private double getCellHeight(int col, int row)
        {
            // Clamping repeats edge cells for neighbours outside the grid, so at nx 0 the request
            // for column -1 reads column 0. IsEmpty is not checked here; ReadHeight returns 0 for
            // an empty file.
            col = Math.Max(0, Math.Min(m_header.ColCount - 1, col));
            row = Math.Max(0, Math.Min(m_header.RowCount - 1, row));
            long offset = m_header.DataHead + row * m_header.Stride + col * m_header.DataSize;
            if (m_reader.BaseStream.Position!=offset) m_reader.BaseStream.Seek(offset, System.IO.SeekOrigin.Begin);
            if(offset<m_reader.BaseStream.Length)
            {
            }
            else
            {
                // In debug builds, an offset at or past the stream end raises an assertion before
                // the read.
                System.Diagnostics.Debug.Assert(false);
            }

            return ReadHeight();
        }
    }
}
