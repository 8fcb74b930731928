/*
 * Builds a DMX grid file. The constructor writes a default header to reserve its place, and
 * WriteRow buffers copies of equal-length rows in memory. Close scans those rows for the height
 * range, picks the smallest integer width that holds the range at DataRate, rewrites the header
 * and writes each value as round((h - Hmin) * DataRate). FromFile reloads an existing file by
 * copying it to a temporary file, reading its rows back through DmxFileReader and replaying them
 * into a fresh writer. Apart from the default header, nothing reaches the disk until Close.
 */
using System;
using System.Collections.Generic;

namespace AlnoRex.DataConvert.DEM
{
    public class DmxFileWriter
    {
        public static DmxFileWriter FromFile(string dmxFile)
        {
            // The source is copied first because the writer's constructor truncates dmxFile; the
            // returned writer is still open and must be closed to store the data.
            string tmpFile = dmxFile + ".tmp";
            System.IO.File.Copy(dmxFile, tmpFile, true); // 作業用ファイルにコピー
            DmxFileReader reader = new DmxFileReader(tmpFile);
            DmxFileWriter writer = new DmxFileWriter(dmxFile); // ファイルを上書きして新規に作る
            // ヘッダ情報をコピー
            writer.Header.Copy(reader.Header);
            // データをコピー
            double[] buff = new double[reader.Header.ColCount];
            // Rows are read top-down and replayed in the same order.
            for (int row = 0; row < reader.Header.RowCount; row++)
            {
                reader.ReadRowHeights(row, buff);
                writer.WriteRow(buff);
            }
            reader.Close();
            System.IO.File.Delete(tmpFile);
            return writer;
        }
        //------------------------------------------------------------------
        protected DmxFileHeader m_header = null;
        protected System.IO.BinaryWriter m_writer = null;
        protected bool m_ready = false;

        /// <summary>
        /// Holds every accepted row until Close, in the order written; null means no row was
        /// accepted.
        /// </summary>
        private List<double[]> m_buff = null;

        /// <summary>
        ///コンストラクタ 
        /// </summary>
        /// <param name="filename">ＤＭＸファイル名</param>
        public DmxFileWriter(string filename)
        {
            string ext = System.IO.Path.GetExtension(filename);
            // A name without an extension gets .dmx appended; any other extension is replaced
            // through string.Replace, so map.txt becomes map.dmx.
            if (ext == "") filename += ".dmx";
            else if (ext != ".dmx") filename = filename.Replace(ext, ".dmx");

            // FileMode.Create truncates any existing file of that name.
            m_writer = new System.IO.BinaryWriter(new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write));
            m_header = new DmxFileHeader(); // デフォルトのヘッダ
            m_header.Write(m_writer); // デフォルトヘッダを書く
            // The default header only reserves the header area; Close seeks back and rewrites it
            // with the final values.
            m_writer.BaseStream.Seek(m_header.DataHead, System.IO.SeekOrigin.Begin);
            m_ready = true;
        }
        /// <summary>
        /// ヘッダーを取得
        /// </summary>
        public DmxFileHeader Header
        {
            get { return m_header; }
            // The setter copies into the existing header object instead of keeping the caller's
            // instance.
            set { m_header.Copy(value); }
        }
        /// <summary>
        /// データをファイルに書き込む
        /// </summary>
        public void Close()
        {
            double hmin = double.MaxValue, hmax = double.MinValue;
            // With no rows both bounds are 0, which marks the file empty so only the header is
            // written.
            if (m_buff == null) hmin = hmax = 0;
            else {
                foreach (double[] row in m_buff)
                    foreach (double v in row){
                        double h = (double)v;
                        hmin = Math.Min(hmin, h);
                        hmax = Math.Max(hmax, h);
                    }
            }
            m_header.Hmin = hmin;
            m_header.Hmax = hmax;
            // Data that is all zeros also counts as empty.
            m_header.IsEmpty = (hmin==0 && hmax==0);

            // Heights from 10 to 110 with DataRate 100 give diff 10000, which is below 65535, so
            // each value takes 2 bytes.
            ulong diff = (ulong)((hmax - hmin) * m_header.DataRate + 0.5);
            int size = 0;
            if (diff < 255) size = 1;
            else if (diff < 65535) size = 2;
            else if (diff < uint.MaxValue) size = 4;
            else if(diff<ulong.MaxValue) size = 8;

            m_header.DataSize = size;

            if (m_writer != null)
            {
                // RowCount is taken from the buffer only when the header has none, so a count
                // copied from another header is kept.
                if(m_header.RowCount==0 && m_buff!=null) m_header.RowCount = m_buff.Count;
                m_writer.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
                m_header.Write(m_writer); // ヘッダを上書きする
                if (!m_header.IsEmpty)
                {
                    foreach (double[] row in m_buff)
                        foreach (double v in row)
                        {
                            double h = (double)v;
                            // This is the inverse of the reader's decoding: with hmin 10 and
                            // DataRate 100, height 12.5 is stored as 250.
                            ulong diff2 = (ulong)((h - hmin) * m_header.DataRate + 0.5);
                            switch (m_header.DataSize)
                            {
                                case 1: m_writer.Write((byte)diff2); break;
                                case 2: m_writer.Write((ushort)diff2); break;
                                case 4: m_writer.Write((uint)diff2); break;
                                case 8: m_writer.Write((ulong)diff2); break;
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
        /// ファイルに書き込む
        /// </summary>
        public bool WriteRow(double[] buff)
        {
            if (!m_ready || buff == null) return false;

            // The first accepted row fixes ColCount when the header has none, and RowCount
            // restarts at 0.
            if (m_header.ColCount == 0)
            {
                m_header.ColCount = buff.Length;
                m_header.RowCount = 0;
            }

            // 行データ数が一致しなかったら行の追加を中止する
            if (buff.Length != m_header.ColCount) return false;

            if (m_buff == null) m_buff = new List<double[]>();

            // 記憶
            double[] row = new double[m_header.ColCount];
            for (int i = 0; i < row.Length; i++)
                row[i] = i < buff.Length ? buff[i] : 0;
            m_buff.Add(row);
            return true;
        }

    }

}
