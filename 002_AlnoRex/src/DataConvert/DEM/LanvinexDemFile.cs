/*
 * Reads and writes a height grid stored as a header followed by rows of 16-bit unsigned values,
 * two bytes per cell, starting at DataHead. The writer reserves room for the header, appends
 * scaled rows, and rewrites the header with the final counts on Close. The reader turns stored
 * values back into heights by dividing by DataRate and offers row, rectangle and single-cell reads
 * that seek into the file. Its GetHeight loads the whole grid into memory once and interpolates a
 * height at a map coordinate from the sixteen surrounding cells.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace AlnoRex.DataConvert.DEM
{
    public class LanvinexDemFileReader
    {
        public LanvinexDemFileHeader Header { get { return m_header; } }
        public long SeekPos { get { return m_reader != null ? m_reader.BaseStream.Position : 0;  } }

        public string LastError { get { return m_error; } }

        protected LanvinexDemFileHeader m_header = null;
        protected bool m_ready = false;
        private BinaryReader m_reader = null;
        private string m_error = "";

        //高さを求める高速化の為、ファイル丸ごと読み込む
        private List<double[]> m_data = null;
        /// <summary>
        /// Created on the first GetHeight call and reused; it converts from the system coordinate
        /// system into WorldJGD2000, the system in which the header bounds are compared.
        /// </summary>
        private Coordinate.GeoTransrator m_trans = null;

        public LanvinexDemFileReader(string filename) 
        {
            // When the file is missing, only LastError is set: m_header stays null and m_ready
            // stays false, so every read returns false or 0.
            if (!File.Exists(filename))
            {
                bool res = GIS.IsLangJp;
                m_error = res ? "ファイル " + filename + " は存在しません。" : "File " + filename + " does not exist.";
            }
            else
            {
                m_reader = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read));
                m_header = new LanvinexDemFileHeader();
                // Readiness depends only on whether reading the header succeeded.
                m_ready = m_header.Read(m_reader);
            }
        }
        public void Close()
        {
            // After Close every read method fails or returns 0; the cached grid is released, but
            // m_trans is kept.
            m_data = null;
            m_header = null;
            if (m_reader != null) 
            {
                m_reader.Close();
                m_reader = null;
            }
            m_ready = false;
        }
        public bool ReadRow(double[] buff)
        {
            if (!m_ready)
            {
                bool res = GIS.IsLangJp;
                m_error = res ? "DEMファイルが開かれていません。" : "File is not open.";
                return false;
            }
            // Reads ColCount values from the stream's current position, so successive calls walk
            // through the rows in order; buff needs at least ColCount elements.
            for (int col = 0; col < m_header.ColCount; col++)
                buff[col] = (double)m_reader.ReadUInt16() / m_header.DataRate;
            return true;
        }
        public bool ReadRow(int row, double[] buff)
        {
            if (!m_ready)
            {
                bool res = GIS.IsLangJp;
                m_error = res ? "DEMファイルが開かれていません。" : "File is not open.";
                return false;
            }
            // Each cell is 2 bytes, so row r starts at DataHead + r × ColCount × 2. For example,
            // with DataHead 100 and ColCount 50, row 3 starts at byte 400.
            long pos = m_header.DataHead + row * m_header.ColCount * 2;
            m_reader.BaseStream.Seek(pos, SeekOrigin.Begin);
            for (int col = 0; col < m_header.ColCount; col++)
                buff[col] = (double)m_reader.ReadUInt16() / m_header.DataRate;
            return true;
        }
        public bool ReadRect(Rectangle rect, double[][] buff)
        {
            if (!m_ready) return false;
            int wordSize = 2;

            // buff must hold rect.Height rows of rect.Width values. Cells outside the grid,
            // whether by row or by column, are set to 0, and each cell inside the grid costs its
            // own seek.
            for (int row = rect.Top; row < rect.Bottom; row++) 
            {
                int bufRow = row - rect.Top;
                if (row >= 0 && row < m_header.RowCount)
                {
                    for (int col = rect.Left; col < rect.Right; col++)
                    {
                        int bufCol = col - rect.Left;
                        buff[bufRow][bufCol] = 0;
                        if (col >= 0 && col < m_header.ColCount)
                        {
                            long pos = m_header.DataHead + wordSize * (row * m_header.ColCount + col);
                            m_reader.BaseStream.Seek(pos, SeekOrigin.Begin);
                            buff[bufRow][bufCol] = (double)m_reader.ReadUInt16() / m_header.DataRate;
                        }
                    }
                }
                else
                {
                    for (int col = rect.Left; col < rect.Right; col++)
                    {
                        int bufCol = col - rect.Left;
                        buff[bufRow][bufCol] = 0;
                    }
                }
            }
            return true;
        }
        public double ReadPos(int col, int row)
        {
            if (!m_ready) return 0;
            if (col < 0 || col >= m_header.ColCount
                || row < 0 || row >= m_header.RowCount) return 0;

            int wordSize = 2;
            long pos = m_header.DataHead + wordSize * (row * m_header.ColCount + col);
            m_reader.BaseStream.Seek(pos, SeekOrigin.Begin);
            return (double)m_reader.ReadUInt16() / m_header.DataRate;
        }
        //中心の高さのみを求めたり、四隅の高さを連続で求める場合は対応していない
        public double GetHeight(double x, double y)
        {
            //地図データは世界測地系（緯度経度）
            //ファイルに保存されているのは世界測地系（X,Y:座標）
            if (!m_ready) return 0;
            // The first call loads every row into m_data; later calls interpolate from memory
            // without touching the stream. The sequential ReadRow calls rely on the seek to
            // DataHead just before them.
            if (m_data == null)
            {
                //ファイルを丸ごと読み込む
                m_data = new List<double[]>();
                double[] data = new double[m_header.ColCount];
                m_reader.BaseStream.Seek(m_header.DataHead, SeekOrigin.Begin);
                for (int row = 0; row < m_header.RowCount; row++)
                {
                    ReadRow(data);
                    // The shared row buffer is cloned for each row; adding data itself would make
                    // every list entry the same array, holding the last row.
                    m_data.Add((double[])data.Clone());
                }
            }
            //座標系の変換
            if (this.m_trans == null)
                this.m_trans = new AlnoRex.Coordinate.GeoTransrator(GIS.SystemCoord, AlnoRex.Coordinate.GeoCoords.WorldJGD2000);
            m_trans.Convert(ref x, ref y);
            //範囲外チェック
            if (x < m_header.Xmin || x > m_header.Xmax || y < m_header.Ymin || y > m_header.Ymax) return 0;
            //1ピクセル当たりの緯度経度差
            double tileW = (m_header.Xmax - m_header.Xmin) / (m_header.ColCount - 1);
            double tileH = (m_header.Ymax - m_header.Ymin) / (m_header.RowCount - 1);
            //左上隅のピクセル(0,0)は(Xmin,Ymax)
            int px = (int)((x - m_header.Xmin) / tileW);
            int py = (int)((m_header.Ymax - y) / tileH);
            double tx = (x - m_header.Xmin - px * tileW) / tileW;
            double ty = (m_header.Ymax - y - py * tileH) / tileH;
            //x位置、ｙ位置は確実に一致するとは限らないので
            if (tx < 0 || tx > 1 || ty < 0 || ty > 1) return 0;
            //４行分を求める
            LanvinexMath.Spline spline = new LanvinexMath.Spline();
            int height = m_header.RowCount, width = m_header.ColCount;
            // The four rows py − 1 to py + 2 are clamped to the grid, so at the edges the first or
            // last row is repeated.
            int yy0 = (py > 0) ? py - 1 : 0;
            int yy1 = py;
            int yy2 = (py + 1 < height) ? py + 1 : height - 1;
            int yy3 = (py + 2 < height) ? py + 2 : height - 1;
            //ｘ＝０
            int xx;
            double y0, y1, y2, y3;
            double v0, v1, v2, v3;
            xx = px;
            // These integer calls resolve to the private GetHeight(int, int) overload, which reads
            // from m_data with the column as the first argument.
            v0 = GetHeight(xx, yy0);
            v1 = GetHeight(xx, yy1);
            v2 = GetHeight(xx, yy2);
            v3 = GetHeight(xx, yy3);
            spline.SetValues(v0, v1, v2, v3);
            double d0 = spline.GetValue(ty);
            //ｘ＝１
            xx = (px + 1 < width) ? px + 1 : width - 1;
            v0 = GetHeight(xx, yy0);
            v1 = GetHeight(xx, yy1);
            v2 = GetHeight(xx, yy2);
            v3 = GetHeight(xx, yy3);
            spline.SetValues(v0, v1, v2, v3);
            double d1 = spline.GetValue(ty);
            //ｘ＝－１
            xx = (px > 0) ? px - 1 : 0;
            v0 = GetHeight(xx, yy0);
            v1 = GetHeight(xx, yy1);
            v2 = GetHeight(xx, yy2);
            v3 = GetHeight(xx, yy3);
            spline.SetValues(v0, v1, v2, v3);
            double d2 = spline.GetValue(ty);
            //ｘ＝２
            xx = (px + 2 < width) ? px + 2 : width - 1;
            v0 = GetHeight(xx, yy0);
            v1 = GetHeight(xx, yy1);
            v2 = GetHeight(xx, yy2);
            v3 = GetHeight(xx, yy3);
            spline.SetValues(v0, v1, v2, v3);
            double d3 = spline.GetValue(ty);
            //高さを求める
            spline.SetValues(d2, d0, d1, d3);
            return spline.GetValue(tx);
        }

        //OnMemoryの場合
        private double GetHeight(int col, int row)
        {
            // Valid only after GetHeight has filled m_data; storage is indexed by row, then
            // column.
            return m_data[row][col];
        }
    }


    public class LanvinexDemFileWriter
    {
        public LanvinexDemFileHeader Header
        {
            get { return m_header; }
            // Assigning copies into the writer's own header object through Copy rather than
            // replacing it; after Close the getter returns null.
            set { m_header.Copy(value); }
        }
        public string LastError { get { return m_error; } }

        protected LanvinexDemFileHeader m_header = null;
        protected BinaryWriter m_writer = null;
        protected bool m_ready = false;
        private string m_error = "";

        public LanvinexDemFileWriter(string filename)
        {
            //拡張子の確認
            string ext = Path.GetExtension(filename);
            // Any other extension is replaced with .gdm; the directory part is left unchanged.
            if (ext == "")
                filename = filename + ".gdm";
            else if (ext != ".gdm")
                filename = Path.ChangeExtension(filename, ".gdm");
            //ファイルを新規作成
            m_writer = new BinaryWriter(new FileStream(filename, FileMode.Create, FileAccess.Write));
            //ヘッダー部分を仮に書き込む
            m_header = new LanvinexDemFileHeader();
            // The header is written first only to reserve its space; rows start at DataHead, and
            // Close overwrites the header once ColCount and RowCount are final.
            m_header.Write(m_writer);
            m_writer.BaseStream.Seek(m_header.DataHead, SeekOrigin.Begin);
            //準備OK
            m_ready = true;
        }
        public void Close()
        {
            if (m_writer != null)
            {
                //ヘッダー部分を書き込む
                m_writer.BaseStream.Seek(0, SeekOrigin.Begin);
                m_header.Write(m_writer);
                //ファイルを閉じる
                m_writer.Flush();
                m_writer.Close();
                m_writer = null;
            }
            m_header = null;
            m_ready = false;
        }
        public bool WriteRow(double[] buff)
        {
            if (!m_ready || buff == null) 
            {
                bool res = GIS.IsLangJp;

                m_error = res ? "書き込み先のファイルが開かれていません。" : "File to write is not open.";
                return false;
            }
            //初めてなら
            if (m_header.ColCount == 0) 
            {
                m_header.ColCount = buff.Length;
                m_header.RowCount = 0;
            }
            if (buff.Length != m_header.ColCount) return false;
            foreach (double d in buff)
            {
                // Heights are scaled by DataRate and rounded to nearest, and negative heights are
                // stored as 0. For example, with DataRate 10, 12.34 becomes 123. Values above
                // ushort.MaxValue / DataRate are stored as ushort.MaxValue.
                ushort s = d >= 0 ? (ushort)System.Math.Min(d * m_header.DataRate + 0.5, ushort.MaxValue) : (ushort)0;
                m_writer.Write(s); //little endiamレベルで書き込む
            }
            // RowCount grows by one for each accepted row and is the value Close records in the
            // header.
            m_header.RowCount++;
            return true;
        }

    }
}
