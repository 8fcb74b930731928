/*
 * Reads and writes a gridded elevation file: a fixed header of one int, six doubles and four ints,
 * followed by rows of unsigned integer height codes, with every row and the grid padded by two
 * cells on each side. GdmFileHeader holds that header and derives the row stride. GdmFileReader
 * seeks to cells by offset from DataHead and decodes each code as Hmin + code / DataRate, with
 * GetHeight interpolating over a 4x4 neighbourhood. GdmFileWriter reserves the header and buffers
 * padded rows in memory; on Close it picks the smallest code width for the height span and
 * rewrites header and data.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;//for MessageBox
using System.Runtime.Serialization;//for data contract
namespace AlnoRex.DataConvert.DEM
{
    /// <summary>
    /// 標高ファイルのヘッダ部分クラス。ファイルヘッダを管理するクラス
    /// </summary>
    public class GdmFileHeader
    {
        #region Constants
        /// <summary>
        /// Padding cells on each side of every row and column; offsets add Sides, so indices down
        /// to -2 stay inside the stored grid.
        /// </summary>
        public const int Sides = 2;
        #endregion

        #region Field meta data
        /// <summary>
        /// Grid extent and height range; Hmin is the base that decoded codes are added to.
        /// </summary>
        public double Xmin = 0, Ymin = 0, Xmax = 0, Ymax = 0, Hmin = 0, Hmax = 0;
        /// <summary>
        /// Codes per metre of height: with 100, a code of 12345 over Hmin 10 decodes to 133.45.
        /// </summary>
        public int DataRate = 100;
        /// <summary>
        /// Bytes per stored code; the reader decodes 1, 2, 4 or 8.
        /// </summary>
        public int DataSize = 2;
        public int RowCount = 0, ColCount = 0;
        /// <summary>
        /// Bytes per padded row, set only by Read as (ColCount + 4) * DataSize.
        /// </summary>
        public int Stride = 0;
        int m_version = 2;
        /// <summary>
        /// Stream offset where the cell data starts, recorded right after the header is read or
        /// written.
        /// </summary>
        public long DataHead = 0;
        #endregion

        #region Constructors
        /// <summary>
        /// デフォルトコンストラクタ。
        /// </summary>
        public GdmFileHeader()
        {
            Clear();
        }
        /// <summary>
        /// すべてのメンバ変数を初期化する private.
        /// </summary>
        void Clear()
        {
            m_version = 2;
            Xmin = Ymin = Xmax = Ymax = Hmin = Hmax = 0;
            DataRate = 100;
            DataSize = 2;
            RowCount = ColCount = 0;
            Stride = 0;
            DataHead = 0;
        }
        /// <summary>
        /// 複製する。
        /// </summary>
        /// <param name="src">コピー元</param>
        public void Copy(GdmFileHeader src)
        {
            // Copies every field including Stride and DataHead, so the target addresses the same
            // file layout.
            m_version = src.m_version;
            Xmin = src.Xmin;
            Ymin = src.Ymin;
            Xmax = src.Xmax;
            Ymax = src.Ymax;
            Hmin = src.Hmin;
            Hmax = src.Hmax;
            DataRate = src.DataRate;
            DataSize = src.DataSize;
            RowCount = src.RowCount;
            ColCount = src.ColCount;
            Stride = src.Stride;
            DataHead = src.DataHead;
        }
        public GdmFileHeader Clone()
        {
            GdmFileHeader h = new GdmFileHeader();
            h.Copy(this);
            return h;
        }
        #endregion

        #region File I/O
        /// <summary>
        /// 読み出す。
        /// </summary>
        /// <param name="r">読み出すファイル。</param>
        /// <returns></returns>
        public bool Read(System.IO.BinaryReader r)
        {
            // Field order must match Write exactly; with 4-byte ints and 8-byte doubles the header
            // takes 68 bytes.
            this.m_version = r.ReadInt32();
            Xmin = r.ReadDouble();
            Ymin = r.ReadDouble();
            Xmax = r.ReadDouble();
            Ymax = r.ReadDouble();
            Hmin = r.ReadDouble();
            Hmax = r.ReadDouble();
            DataRate = r.ReadInt32();
            DataSize = r.ReadInt32();
            RowCount = r.ReadInt32();
            ColCount = r.ReadInt32();
            // Example: 1000 columns of 2-byte codes give (1000 + 4) * 2 = 2008 bytes per row.
            Stride = (ColCount + 2 * GdmFileHeader.Sides) * DataSize;
            DataHead = r.BaseStream.Position;
            return true;
        }
        /// <summary>
        /// 書き込み。
        /// </summary>
        /// <param name="w">書き込むファイル</param>
        /// <returns></returns>
        public bool Write(System.IO.BinaryWriter w)
        {
            w.Write(this.m_version);
            w.Write(Xmin);
            w.Write(Ymin);
            w.Write(Xmax);
            w.Write(Ymax);
            w.Write(Hmin);
            w.Write(Hmax);
            w.Write(DataRate);
            w.Write(DataSize);
            w.Write(RowCount);
            w.Write(ColCount);
            // Stride is not written; Read derives it from ColCount and DataSize.
            DataHead = w.BaseStream.Position;
            return true;
        }
        #endregion

        #region Properties
        /// <summary>
        /// 標高データの横方向の解像度を得る。
        /// </summary>
        public double ResolutionX { get { return (Xmax - Xmin) / (ColCount - 1); } }
        /// <summary>
        /// 標高データの縦方向の解像度を得る。
        /// </summary>
        public double ResolutionY { get { return (Ymax - Ymin) / (RowCount - 1); } }
        #endregion
    }
    /// <summary>
    /// GDMファイル読み込みクラス。
    /// </summary>
    public class GdmFileReader
    {
        protected GdmFileHeader m_header = null;
        /// <summary>
        /// Stays false when the file is missing and is reset by Close; the public read methods
        /// check it and return false or 0.
        /// </summary>
        protected bool m_ready = false;
        System.IO.BinaryReader m_reader = null;
        AlnoRex.Coordinate.GeoTransrator m_trans = null;

        /// <summary>
        /// GdmFileReader クラスの初期化。
        /// </summary>
        /// <param name="filename">標高ファイル名。(gdm)</param>
        public GdmFileReader(string filename)
        {
            // A missing file leaves the reader unready instead of throwing.
            if (!System.IO.File.Exists(filename))
                return;
            m_reader = new System.IO.BinaryReader(System.IO.File.OpenRead(filename));
            m_header = new GdmFileHeader(); //! read binary parameters.
            m_ready = m_header.Read(m_reader);
        }

        /// <summary>
        /// ファイルヘッダにアクセスする。
        /// </summary>
        public GdmFileHeader Header { get { return m_header; } }
        /// <summary>
        /// ファイルを閉じる。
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
        double ReadHeight()
        {
            // Decodes one code at the current stream position and advances by DataSize; any other
            // size returns 0 without reading.
            switch (m_header.DataSize)
            {
                case 1: return m_header.Hmin + (double)m_reader.ReadByte() / (double)m_header.DataRate;
                case 2: return m_header.Hmin + (double)m_reader.ReadUInt16() / (double)m_header.DataRate;
                case 4: return m_header.Hmin + (double)m_reader.ReadUInt32() / (double)m_header.DataRate;
                case 8: return m_header.Hmin + (double)m_reader.ReadUInt64() / (double)m_header.DataRate;
                case 3: break;
            }
            return 0;
        }
        /// <summary>
        /// ある行番号(row index)の標高値を読み出す。
        /// </summary>
        /// <param name="row">行番号。</param>
        /// <param name="buff">読み出した標高値。</param>
        /// <returns></returns>
        public bool ReadRowHeights(int row, double[] buff)
        {
            if (!m_ready)
                return false;

            // Skips the two padding rows above and the two padding cells at the row start. The
            // seek is skipped when the stream is already there, so consecutive rows read without
            // seeking. buff needs at least ColCount entries.
            long loc = m_header.DataHead + (row + GdmFileHeader.Sides) * m_header.Stride + GdmFileHeader.Sides * m_header.DataSize;
            if (m_reader.BaseStream.Position != loc)
                m_reader.BaseStream.Seek(loc, System.IO.SeekOrigin.Begin);
            for (int i = 0; i < m_header.ColCount; i++)
                buff[i] = ReadHeight();
            return true;
        }
        /// <summary>
        /// range of ReadRowHeights.
        /// </summary>
        /// <param name="rc">target rectangle.</param>
        /// <param name="buff">reading data.</param>
        /// <returns></returns>
        public bool ReadRectHeights(Rectangle rc, double[][] buff)
        {
            if (!m_ready)
                return false;
            for (int iRow = rc.Top; iRow < rc.Bottom; iRow++)
            {
                // rc is in cell indices, and buff is indexed by absolute row and column, so it
                // must have at least rc.Bottom rows of rc.Right entries.
                long loc = m_header.DataHead + (iRow + GdmFileHeader.Sides) * m_header.Stride + (rc.Left + GdmFileHeader.Sides) * m_header.DataSize;
                m_reader.BaseStream.Seek(loc, System.IO.SeekOrigin.Begin);
                for (int iCol = rc.Left; iCol < rc.Right; iCol++)
                    buff[iRow][iCol] = ReadHeight();//ここで、ファイルポインタを移動しながら、標高値バッファを読み込む
            }
            return true;
        }
        /// <summary>
        /// 指定したポイントの標高を返す。(DEMのポイントの整数値)
        /// </summary>
        /// <param name="row">行番号</param>
        /// <param name="col">列番号</param>
        /// <returns></returns>
        public double ReadCellHeight(int row, int col)
        {
            if (!m_ready)
                return 0;

            long loc = m_header.DataHead + (row + GdmFileHeader.Sides) * m_header.Stride + (col + GdmFileHeader.Sides) * m_header.DataSize;
            if (m_reader.BaseStream.Position != loc)
                m_reader.BaseStream.Seek(loc, System.IO.SeekOrigin.Begin);
            return ReadHeight();
        }
        public enum CalcHeightModes { Rough, Simple, Detail };
        public double GetHeight(double lonDegWGS84, double latDegWGS84, CalcHeightModes mode)
        {
            if (!m_ready)
                return 0;
            double x, y;
            x = lonDegWGS84;
            y = latDegWGS84;
            // Coordinates must be in the header's system; points outside the extent return 0, the
            // same value as an unready reader.
            if (x < m_header.Xmin || x > m_header.Xmax || y < m_header.Ymin || y > m_header.Ymax)
                return 0;
            double resol_x, resol_y;
            resol_x = m_header.ResolutionX;
            resol_y = m_header.ResolutionY;

            //取得標高の最も近い矩形の左上の座標を返す。
            int x_index, y_index;
            // Row 0 lies at Ymax, so y_index grows downward. Example: Xmin 130, resolution 0.01
            // and x 130.057 give x_index 5 and xx about 0.7.
            x_index = (int)((x - m_header.Xmin) / resol_x);
            y_index = (int)((m_header.Ymax - y) / resol_y);

            // Rough mode returns the stored value at the upper-left corner of the containing cell,
            // without interpolation.
            if (mode == CalcHeightModes.Rough)
                return ReadCellHeight(y_index, x_index);

            //ポイント位置が四角形のどの位置にあるか。スプライン補間のベースポイントを作る。
            //ポイント位置(0,0)-(1,1) 割合値の左面上角を求める。
            double xx, yy;
            xx = (x - m_header.Xmin - x_index * resol_x) / resol_x;
            yy = (m_header.Ymax - y - y_index * resol_y) / resol_y;
            // Clamps both fractions to 0..1 before they are used as spline parameters.
            if (xx < 0) xx = 0;
            if (xx > 1) xx = 1;
            if (yy < 0) yy = 0;
            if (yy > 1) yy = 1;

            //16点の値から、spline1（y,f(y)）補間により縦方向の比率をもとに1ｘ４配列（水平方向の４点）の値を求めて、さらにspline1（ｘ,f(ｘ)）4点の補間を行って、求めたい点のｚが求まる。
            if (mode == CalcHeightModes.Simple)
            {
            }

            //要するに4x4の16点からスプラインで点を求めるだけ。

            //ここからスプライン補間により求める。
            int y0, y1, y2, y3;
            // Simple mode has no branch of its own and also takes this spline path. The 4x4 window
            // spans index-1 to index+2; at x = Xmax, x_index is ColCount-1, and x_index+2 =
            // ColCount+1 still lies in the two padding columns.
            y0 = y_index - 1;
            y1 = y_index;
            y2 = y_index + 1;
            y3 = y_index + 2;

            // Each of four columns is fitted through its four rows and evaluated at yy; those four
            // results are then fitted and evaluated at xx.
            LanvinexMath.Spline sp = new LanvinexMath.Spline();
            int x0 = x_index;
            double row_yval0 = GetCellHeight(x0, y0);
            double row_yval1 = GetCellHeight(x0, y1);
            double row_yval2 = GetCellHeight(x0, y2);
            double row_yval3 = GetCellHeight(x0, y3);
            sp.SetValues(row_yval0, row_yval1, row_yval2, row_yval3);
            double c0_y = sp.GetValue(yy);

            x0 = x_index + 1;//
            row_yval0 = GetCellHeight(x0, y0);
            row_yval1 = GetCellHeight(x0, y1);
            row_yval2 = GetCellHeight(x0, y2);
            row_yval3 = GetCellHeight(x0, y3);
            sp.SetValues(row_yval0, row_yval1, row_yval2, row_yval3);
            double c1_y = sp.GetValue(yy);

            x0 = x_index - 1;//
            row_yval0 = GetCellHeight(x0, y0);
            row_yval1 = GetCellHeight(x0, y1);
            row_yval2 = GetCellHeight(x0, y2);
            row_yval3 = GetCellHeight(x0, y3);
            sp.SetValues(row_yval0, row_yval1, row_yval2, row_yval3);
            double c_1y = sp.GetValue(yy);

            x0 = x_index + 2;//
            row_yval0 = GetCellHeight(x0, y0);
            row_yval1 = GetCellHeight(x0, y1);
            row_yval2 = GetCellHeight(x0, y2);
            row_yval3 = GetCellHeight(x0, y3);
            sp.SetValues(row_yval0, row_yval1, row_yval2, row_yval3);
            double c2_y = sp.GetValue(yy);

            // Column results are passed left to right, x_index-1 through x_index+2, even though
            // they were computed in a different order.
            sp.SetValues(c_1y, c0_y, c1_y, c2_y);
            return sp.GetValue(xx);
        }
        /// <summary>
        /// Takes column before row, the reverse of ReadCellHeight, and does not check m_ready.
        /// </summary>
        double GetCellHeight(int col, int row)
        {
            long loc = m_header.DataHead + (row + GdmFileHeader.Sides) * m_header.Stride + (col + GdmFileHeader.Sides) * m_header.DataSize;
            if (m_reader.BaseStream.Position != loc)
                m_reader.BaseStream.Seek(loc, System.IO.SeekOrigin.Begin);
            //the location should be between offset zero and the end of file.
            if (loc >= m_reader.BaseStream.Length)
                Debug.Assert(false);
            return ReadHeight();
        }
    }
    /// <summary>
    /// 標高ファイル(gdm)をバイナリ書きで作るライター
    /// </summary>
    public class GdmFileWriter
    {
        protected GdmFileHeader m_header = null;
        protected System.IO.BinaryWriter m_writer = null;
        protected bool m_ready = false;
        /// <summary>
        /// Every padded row is held in memory until Close, which needs the full height range before
        /// it can encode anything.
        /// </summary>
        List<double[]> m_buff = null;

        /// <summary>
        /// このクラスを初期化する。
        /// </summary>
        /// <param name="filename">標高ファイル(gdm)のファイル名。</param>
        public GdmFileWriter(string filename)
        {
            string ext = Path.GetExtension(filename);
            // Forces a .gdm extension; only the last extension is changed.
            if (ext == "")
                filename += ".gdm";
            else if (ext != ".gdm")
                filename = Path.ChangeExtension(filename, ".gdm");

            // FileMode.Create truncates an existing file. A default header is written as a
            // placeholder so DataHead marks where rows go, and Close overwrites it.
            m_writer = new BinaryWriter(new FileStream(filename, FileMode.Create, FileAccess.Write));
            m_header = new GdmFileHeader();
            m_header.Write(m_writer);
            m_writer.BaseStream.Seek(m_header.DataHead, SeekOrigin.Begin);
            m_ready = true;
        }

        /// <summary>
        /// ファイルヘッダへのアクセスポインタ。
        /// </summary>
        public GdmFileHeader Header
        {
            get { return m_header; }
            // Copies into the writer's own header instead of replacing it; Close later recomputes
            // Hmin, Hmax, DataSize and RowCount.
            set { m_header.Copy(value); }
        }
        /// <summary>
        /// ファイルを閉じる。
        /// </summary>
        public void Close()
        {
            // With no rows buffered, the file keeps only the placeholder header.
            if (m_buff == null)
            {
                if (m_writer != null)
                {
                    m_writer.Close();
                    m_writer = null;
                }
                m_header = null;
                m_ready = false;
                return;
            }
            // Min and max include the padding cells, so padding values widen the encoded range.
            double hmin = double.MaxValue;
            double hmax = double.MinValue;
            foreach (double[] buf in m_buff)
            {
                foreach (double h in buf)
                {
                    hmin = Math.Min(hmin, h);
                    hmax = Math.Max(hmax, h);
                }
            }
            this.m_header.Hmin = hmin;
            this.m_header.Hmax = hmax;
            // Example: heights 12.3..312.3 with DataRate 100 give diff 30000, which selects 2-byte
            // codes.
            ulong diff = (ulong)((hmax - hmin) * m_header.DataRate + 0.5);
            int byteType = 0;
            if (diff < 255)
                byteType = 1;
            else if (diff < 65535)
                byteType = 2;
            else if (diff < uint.MaxValue)
                byteType = 4;
            else if (diff < ulong.MaxValue)
                byteType = 8;
            m_header.DataSize = byteType;
            if (m_writer != null)
            {
                // The buffer includes two padding rows at the top and two at the bottom, so the
                // grid has four fewer rows.
                this.m_header.RowCount = m_buff.Count - 4;
                m_writer.BaseStream.Seek(0, SeekOrigin.Begin);
                m_header.Write(m_writer);
                foreach (double[] buf in m_buff)
                {
                    foreach (double h in buf)
                    {
                        // write height values.
                        ulong d = (ulong)((h - hmin) * m_header.DataRate + 0.5);
                        // Each code is the height above hmin in DataRate steps, rounded to the
                        // nearest step, so hmin itself encodes as 0.
                        switch (this.m_header.DataSize)
                        {
                            case 1: m_writer.Write((byte)d); break;
                            case 2: m_writer.Write((ushort)d); break;
                            case 4: m_writer.Write((uint)d); break;
                            case 8: m_writer.Write((ulong)d); break;
                            case 3: break;
                        }
                    }
                }
                m_writer.Flush();
                m_writer.Close();
                m_writer = null;
            }
            m_header = null;
            m_ready = false;
        }
        /// <summary>
        /// 矩形領域の区切りに一行分のバッファを記録する。
        /// </summary>
        /// <param name="buff">標高値配列バッファ</param>
        /// <returns></returns>
        public bool WriteRowWithSides(double[] buff)
        {
            if (!m_ready)
                return false;
            if (buff == null)
                return false;
            // The first row fixes ColCount as its length minus the four padding cells; later rows
            // of any other length are rejected.
            if (m_header.ColCount == 0)
            {
                m_header.ColCount = buff.Length - 4;
                m_header.RowCount = 0;
            }
            if (buff.Length != m_header.ColCount + 4)
                return false;
            if (m_buff == null)
                m_buff = new List<double[]>();
            // Copies the row, so later changes to the caller's array do not alter the buffered
            // data.
            double[] new_buff = new double[m_header.ColCount + 4];
            for (int i = 0; i < new_buff.Length; i++)
                new_buff[i] = (i < buff.Length) ? buff[i] : 0;
            this.m_buff.Add(new_buff);
            return true;
        }
    };
}
