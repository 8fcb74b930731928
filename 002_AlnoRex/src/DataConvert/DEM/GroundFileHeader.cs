/*
 * Describes the fixed header of a binary ground elevation grid file and moves it to and from a
 * BinaryReader or BinaryWriter. Read and Write use one field order: a version int, the four
 * integer bounds, the two double height limits, then DataRate, DataSize, RowCount and ColCount,
 * which comes to 52 bytes. Both methods leave DataHead at the stream position just after the
 * header, where the height samples begin. Stride is not stored in the file; Read rebuilds it from
 * ColCount times DataSize.
 */
using System.IO;

namespace AlnoRex.DataConvert.DEM
{
	/// <summary>
	/// グラウンドファイルのヘッダ
	/// </summary>
    public class GroundFileHeader
    {
        private int m_version = 1;
        public int Xmin;
        public int Ymin;
        public int Xmax;
        public int Ymax;
        public double Hmin;
        public double Hmax;
        public int RowCount = 0;    // XY単位の格子数（行）
        public int ColCount = 0;    // XY単位の格子数（列）
        public int DataRate = 100;
        public int DataSize = 2;
        public int Stride = 0;
        public long DataHead = 0;   // データ部のファイル上の開始位置

        public bool IsEmpty = false; // 全部の値が0の場合true

        public GroundFileHeader()
        {
            Clear();
        }

        private void Clear()
        {
            m_version = 1;
            Xmin = Ymin = Xmax = Ymax = 0;
            Hmin = Hmax = 0;
            DataRate = 100;
            DataSize = 2;
            ColCount = RowCount = 0;
            Stride = 0;
            DataHead = 0;
            IsEmpty = false;
        }

        /// <summary>
        /// Copies every field, the private version included. Clone and the writer's Header setter
        /// both use it to duplicate a header without sharing the instance.
        /// </summary>
        public void Copy(GroundFileHeader src)
        {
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
            IsEmpty = src.IsEmpty;
        }
        public GroundFileHeader Clone()
        {
            GroundFileHeader newObj = new GroundFileHeader();
            newObj.Copy(this);
            return newObj;
        }

        /// <summary>
        /// ヘッダの読み込み
        /// </summary>
        /// <param name="r">バイナリリーダ</param>
        /// <returns>成功したらtrue</returns>
        public bool Read(BinaryReader r)
        {
            m_version = r.ReadInt32();
            Xmin = r.ReadInt32();
            Ymin = r.ReadInt32();
            Xmax = r.ReadInt32();
            Ymax = r.ReadInt32();
            Hmin = r.ReadDouble();
            Hmax = r.ReadDouble();
            DataRate = r.ReadInt32();
            DataSize = r.ReadInt32();
            RowCount = r.ReadInt32();
            ColCount = r.ReadInt32();
            // Stride is the byte length of one stored row, so the reader can seek to any row. For
            // example, 200 columns of 2-byte samples give 400.
            Stride = ColCount * DataSize;
            DataHead = r.BaseStream.Position;
            // A header whose height limits are both zero marks a file with no samples. The reader
            // then answers 0 for every cell without touching the stream.
            IsEmpty = (Hmin == 0 && Hmax == 0);

            return true;
        }

        /// <summary>
        /// ヘッダの書き出し
        /// </summary>
        /// <param name="w">バイナリライタ</param>
        /// <returns>成功したらtrue</returns>
        public bool Write(BinaryWriter w)
        {
            w.Write(m_version);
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
            // Write records the data start as well, so a writer can seek past a placeholder header
            // to where samples go.
            DataHead = w.BaseStream.Position;

            return true;
        }

        #region プロパティ

        /// <summary>
        /// 領域の横経度
        /// </summary>
        public double Width { get { return (double)(Xmax - Xmin); } }

        /// <summary>
        /// 領域の横緯度
        /// </summary>
        public double Height { get { return (double)(Ymax - Ymin); } }

        /// <summary>
        /// X単位の経度分解能
        /// </summary>
        public double ResolutionX { get { return (double)(Xmax - Xmin) / ((double)ColCount); } }

        /// <summary>
        /// Y単位の緯度分解能
        /// </summary>
        public double ResolutionY { get { return (double)(Ymax - Ymin) / ((double)RowCount); } }

        #endregion
    }
}
