/*
 * Opens a ground grid file, reads its header once and serves height samples from the stream after
 * it. GetCellPosition turns a longitude and latitude into a column and row, and GetCellHeight
 * reads that cell. GetCellHeight flips the row, because the first stored row is the one at Ymax
 * while ny counts up from Ymin. Each sample is an unsigned integer of DataSize bytes, decoded as
 * Hmin plus the integer divided by DataRate. All reads share one stream position, so the row and
 * cell readers seek only when the stream is not already at the wanted offset.
 */
using System.IO;
using System.Drawing;

namespace AlnoRex.DataConvert.DEM
{
	/// <summary>
	/// グラウンドファイルの読み込みクラス
	/// </summary>
    public class GroundFileReader
    {
        protected GroundFileHeader m_header = null;
        private BinaryReader m_reader = null;
        public GroundFileReader(string filename)
        {
            // If the file does not exist, no stream is opened and Header stays null.
            if (!File.Exists(filename))
                return;

            m_reader = new BinaryReader(File.OpenRead(filename));
            m_header = new GroundFileHeader();

            // Read leaves the stream at DataHead, the first sample.
            m_header.Read(m_reader);
        }

        #region プロパティ

        /// <summary>
        /// ヘッダ情報
        /// </summary>
        public GroundFileHeader Header { get { return m_header; } }

        #endregion

        public void Close()
        {
            m_header = null;
            if (m_reader != null)
            {
                m_reader.Close();
                m_reader = null;
            }
        }

        /// <summary>
        /// 緯度経度を格子位置に変換する
        /// </summary>
        /// <param name="lon">経度</param>
        /// <param name="lat">緯度</param>
        /// <param name="nx">格子の列</param>
        /// <param name="ny">格子の行</param>
        /// <param name="px">該当格子内での経度の位置</param>
        /// <param name="py">該当格子内での緯度の位置</param>
        /// <returns>変換に成功したらtrue</returns>
        public bool GetCellPosition(double lon, double lat, ref int nx, ref int ny, ref double px, ref double py)
        {
            double rx = m_header.ResolutionX;
            double ry = m_header.ResolutionY;

            // Casting to int truncates the offset to a cell index. For example, with Xmin 0, Xmax
            // 100 and ColCount 50, rx is 2, so lon 13 gives nx 6 and px (13 - 12) / 2 = 0.5, the
            // fraction across that cell.
            nx = (int)((lon - m_header.Xmin) / rx);
            ny = (int)((lat - m_header.Ymin) / ry);

            px = (lon - m_header.Xmin - nx * rx) / rx;
            py = (lat - m_header.Ymin - ny * ry) / ry;

            // The indexes and fractions are written even for a point outside the grid; only the
            // return value says whether they can be used.
            return (nx >= 0 && nx < m_header.ColCount && ny >= 0 && ny < m_header.RowCount);
        }

        /// <summary>
        /// 格子位置に該当する値を取得する
        /// </summary>
        /// <param name="nx">格子の列</param>
        /// <param name="ny">格子の行</param>
        /// <returns>該当する値</returns>
        public double GetCellHeight(int nx, int ny)
        {
            if (m_header.IsEmpty)
                return 0;

            // File row 0 holds the row at Ymax, so ny 0, the row at Ymin, maps to file row
            // RowCount - 1.
            return ReadCellHeight(m_header.RowCount - 1 - ny, nx);
        }

        /// <summary>
        /// 全データの読み取り
        /// </summary>
        public double[][] GetAllHeights()
        {
            // Despite the local names, the result has RowCount outer arrays, each ColCount long,
            // filled in file order, so values[0] is the first stored row.
            int rowCount = m_header.ColCount;
            int colCount = m_header.RowCount;
            double[][] values = new double[colCount][];
            for (int i = 0; i < colCount; i++) values[i] = new double[rowCount];

            // Seeks to the start of the data so the pass works wherever earlier calls left the
            // stream.
            m_reader.BaseStream.Seek(m_header.DataHead, SeekOrigin.Begin);

            for (int c = 0; c < colCount; c++)
            {
                for (int r = 0; r < rowCount; r++)
                    values[c][r] = m_header.IsEmpty ? 0 : ReadHeight();
            }

            return values;
        }

        #region 内部メソッド
        /// <summary>
        /// 数値を指定位置の数値を読み取る
        /// </summary>
        /// <returns>数値</returns>
        private double ReadHeight()
        {
            if (m_header.IsEmpty)
                return 0;

            switch (m_header.DataSize)
            {
                // For example, Hmin 10, DataRate 100 and a stored value of 1234 give 10 + 12.34 =
                // 22.34.
                case 1: return (m_header.Hmin + (double)(m_reader.ReadByte()) / (double)(m_header.DataRate));
                case 2: return (m_header.Hmin + (double)(m_reader.ReadUInt16()) / (double)(m_header.DataRate));
                case 4: return (m_header.Hmin + (double)(m_reader.ReadUInt32()) / (double)(m_header.DataRate));
                case 8: return (m_header.Hmin + (double)(m_reader.ReadUInt64()) / (double)(m_header.DataRate));
                case 3:
                default: return 0; // error
            }
        }

        /// <summary>
        /// データのある行を読み取る（ファイル有効分のみ）
        /// </summary>
        /// <param name="row">行</param>
        /// <param name="buff">データ格納配列</param>
        /// <returns>成功したらtrue</returns>
        public bool ReadRowHeights(int row, double[] buff)
        {
            // buff must hold at least ColCount entries. An empty file fills it with zeros without
            // reading.
            if (m_header.IsEmpty)
            {
                for (int col = 0; col < m_header.ColCount; col++)
                    buff[col] = 0;
                return true;
            }

            // row is an index in file order, not the flipped ny that GetCellHeight takes.
            long pos = m_header.DataHead + row * m_header.Stride;

            // Skipping the seek when the stream is already in place lets consecutive rows be read
            // as one sequential pass.
            if (m_reader.BaseStream.Position != pos)
                m_reader.BaseStream.Seek(pos, SeekOrigin.Begin);

            for (int col = 0; col < m_header.ColCount; col++)
                buff[col] = ReadHeight();

            return true;
        }

        /// <summary>
        /// 指定エリア内のデータを読み取る
        /// </summary>
        /// <param name="rc">指定エリア（メンバは行、列）</param>
        /// <param name="buff">データ格納配列</param>
        /// <returns>成功ならtrue</returns>
        public bool ReadRectHeights(Rectangle rc, double[][] buff)
        {
            // rc is in rows (Top to Bottom) and columns (Left to Right), with exclusive ends. buff
            // is indexed by the same absolute row and column, so it must reach at least row
            // rc.Bottom - 1 and column rc.Right - 1.
            if (m_header.IsEmpty)
            {
                for (int row = rc.Top; row < rc.Bottom; row++)
                {
                    for (int col = rc.Left; col < rc.Right; col++)
                        buff[row][col] = 0;
                }
                return true;
            }

            for (int row = rc.Top; row < rc.Bottom; row++)
            {
                // Each row seeks directly to its first wanted column, at DataHead + row * Stride +
                // Left * DataSize.
                long pos = m_header.DataHead + row * m_header.Stride + rc.Left * m_header.DataSize;

                m_reader.BaseStream.Seek(pos, SeekOrigin.Begin);

                for (int col = rc.Left; col < rc.Right; col++)
                    buff[row][col] = ReadHeight();
            }

            return true;
        }

        /// <summary>
        /// 指定位置に該当するデータを読み取る
        /// </summary>
        /// <param name="row">該当データの行</param>
        /// <param name="col">該当データの列</param>
        /// <returns>該当データ。該当データが見つからなかったら0</returns>
        private double ReadCellHeight(int row, int col)
        {
            if (m_header.IsEmpty)
                return 0;

            // For example, with DataHead 52, Stride 400 and DataSize 2, row 3 and column 5 are at
            // 52 + 1200 + 10 = 1262.
            long pos = m_header.DataHead + row * m_header.Stride + col * m_header.DataSize;
            if (m_reader.BaseStream.Position != pos)
                m_reader.BaseStream.Seek(pos, SeekOrigin.Begin);

            return ReadHeight();
        }
        #endregion
    }
}
