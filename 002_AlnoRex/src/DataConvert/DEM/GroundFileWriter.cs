/*
 * Collects height rows in memory and writes them to a ground grid file only on Close. The
 * constructor forces a .gdx extension, creates the file and writes a placeholder header. WriteRow
 * keeps a copy of each row. Close finds the height range, picks the smallest sample width that
 * covers it, rewrites the header at offset 0, and writes each sample as an unsigned integer offset
 * above the minimum, scaled by DataRate. Bounds and DataRate must be set through Header before
 * Close, since Close writes them out.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AlnoRex.DataConvert.DEM
{
	/// <summary>
	/// グラウンドファイルの書き出しクラス
	/// </summary>
    public class GroundFileWriter
    {
        protected GroundFileHeader m_header = null;
        protected BinaryWriter m_writer = null;
        private List<double[]> m_buff = null;

        public GroundFileWriter(string filename)
        {
            // A name with no extension gets .gdx appended, and any other extension is replaced by
            // .gdx.
            string ext = System.IO.Path.GetExtension(filename);
            if (ext == "")
                filename += ".gdx";
            else if (ext != ".gdx")
                filename = filename.Replace(ext, ".gdx");

            m_writer = new BinaryWriter(new FileStream(filename, FileMode.Create, FileAccess.Write));
            m_header = new GroundFileHeader();
            m_header.Write(m_writer);
            m_writer.BaseStream.Seek(m_header.DataHead, SeekOrigin.Begin);
        }

        #region プロパティ

        /// <summary>
        /// ヘッダ情報
        /// </summary>
        public GroundFileHeader Header { get { return m_header; } set { m_header.Copy(value); } }

        #endregion
        public void Close()
        {
            // Starting from the extreme double values lets the first sample set both limits.
            double minZ = double.MaxValue;
            double maxZ = double.MinValue;
            if (m_buff == null)
            {
                minZ = maxZ = 0;
            }
            else
            {
                foreach (double[] values in m_buff)
                {
                    foreach (double value in values)
                    {
                        minZ = Math.Min(minZ, value);
                        maxZ = Math.Max(maxZ, value);
                    }
                }
            }
            m_header.Hmin = minZ;
            m_header.Hmax = maxZ;
            // A grid whose minimum and maximum are both 0 is flagged empty, and no samples follow
            // the header; the reader answers such a file with zeros.
            m_header.IsEmpty = (minZ == 0 && maxZ == 0);
            // The range is counted in stored units and rounded. For example, heights from 10 to
            // 510 with DataRate 100 give 50000, which selects 2-byte samples.
            ulong range = (ulong)(((maxZ - minZ) * m_header.DataRate) + 0.5);
            int size = 0;
            if (range < 255)        // < 2^8
                size = 1;
            else if (range < 65535)     // < 2^16
                size = 2;
            else if (range < 4294967295)    // < 2^32
                size = 4;
            else if (range < UInt64.MaxValue)   // < 2^64
                size = 8;

            m_header.DataSize = size;

            if (m_writer != null)
            {
                // If no row count was set through Header, it is taken from the number of buffered
                // rows.
                if (m_header.RowCount == 0 && m_buff != null)
                    m_header.RowCount = m_buff.Count;
                m_writer.BaseStream.Seek(0, SeekOrigin.Begin);
                m_header.Write(m_writer);

                if (!m_header.IsEmpty)
                {
                    foreach (double[] values in m_buff)
                    {
                        foreach (double value in values)
                        {
                            // Each sample is stored as its rounded offset above minZ. For example,
                            // 22.34 with minZ 10 and DataRate 100 becomes 1234.
                            ulong val = (ulong)(((value - minZ) * m_header.DataRate) + 0.5);
                            switch (m_header.DataSize)
                            {
                                case 1: m_writer.Write((byte)val); break;
                                case 2: m_writer.Write((UInt16)val); break;
                                case 4: m_writer.Write((UInt32)val); break;
                                case 8: m_writer.Write((UInt64)val); break;
                                case 3:
                                default: break;
                            }
                        }
                    }
                }
                m_writer.Flush();
                m_writer.Close();
                m_writer = null;
            }
            // Close releases the header, so this writer cannot be used after it.
            m_header = null;
        }

        /// <summary>
        /// 行の書き込み
        /// </summary>
        /// <param name="buff">値の配列（データ有効部分）</param>
        public bool WriteRow(double[] buff)
        {
            // The first row fixes the column count when none was set through Header. Later rows of
            // another length are rejected with false.
            if (m_header.ColCount == 0)
            {
                m_header.ColCount = buff.Length;
                m_header.RowCount = 0;
            }

            if (buff.Length != m_header.ColCount)
                return false;

            if (m_buff == null)
                m_buff = new List<double[]>();

            // A copy is stored, so the caller may reuse its array between calls.
            double[] data = new double[m_header.ColCount];
            for (int i = 0; i < data.Length; i++)
                data[i] = (i < buff.Length) ? buff[i] : 0;
            m_buff.Add(data);
            return true;

        }
    }
}
