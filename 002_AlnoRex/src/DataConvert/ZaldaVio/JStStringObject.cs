using System;
using System.Runtime.InteropServices;
using System.IO;

namespace AlnoRex.DataConvert.ZaldaVio{
	/// <summary>
	/// 文字列オブジェクトレコードを表すためのクラス
	/// </summary>
	public class JStStringObject : JStGeoObject
	{
		/// <summary>始点の X 座標</summary>
		protected double   m_x;
		/// <summary>始点の Y 座標</summary>
		protected double   m_y;
		/// <summary>同方向点の X 座標</summary>
		protected double   m_dx;
		/// <summary>同方向点の Y 座標</summary>
		protected double   m_dy;
		/// <summary>高度</summary>
		protected JStObjHeightField m_height;
		/// <summary>相対高度</summary>
		protected JStObjRelHeightField m_relHeight;
		/// <summary>配置位置</summary>
		protected Int16    m_basePos;
		/// <summary>フォント方向</summary>
		protected Int16    m_baseDir;
		/// <summary>折れ線の構成点の数</summary>
		protected Int16    m_linePointCount;
		/// <summary>折れ線の座標。[m_linePointCount*2]</summary>
		protected double[] m_linePoints;
		/// <summary>折れ線の方向点座標。[m_linePointCount*2]</summary>
		protected double[] m_lineDirPoints;
		/// <summary>文字列</summary>
		protected JStObjStringField m_string;

		#region constructor / destructor
		/// <summary>
		/// インスタンスを初期化する
		/// </summary>
		public JStStringObject()
			: base()
		{
			// The field objects are created before Clear, because Clear calls Clear on each of
			// them.
			m_height = new JStObjHeightField();
			m_relHeight = new JStObjRelHeightField();
			m_string = new JStObjStringField();

			this.Clear();
		}
		#endregion // constructor/destructor

		/// <summary>
		/// インスタンスを解放する
		/// </summary>
		public override void Clear()
		{
			this.ClearBaseData();

			m_x = m_y = m_dx = m_dy = 0;
			m_height.Clear();
			m_relHeight.Clear();
			// A cleared record defaults to placement position 5.
			m_basePos = 5;
			m_baseDir = 0;

			m_linePointCount = 0;
			m_linePoints = null;
			m_lineDirPoints = null;

			m_string.Clear();
		}
		/// <summary>
		/// レコードのサイズを取得する
		/// </summary>
		/// <returns>レコードのサイズ</returns>
		public override int GetRecordSize()
		{
			// This size must match Write byte for byte. Each line point is written as two Int32
			// for its position and two for its direction, which is count×2×4×2 bytes; for example,
			// 3 points take 48 bytes.
			int s = this.GetBaseRecordSize();
			// 始点・同方向点の座標
			s += 4 * 4;
			// 高度
			s += m_height.GetSize(m_existFlags);
			// 相対高度
			s += m_relHeight.GetSize(m_existFlags);
			// 配置位置
			s += Marshal.SizeOf(m_basePos);
			// フォント方向
			s += Marshal.SizeOf(m_baseDir);
			// 折れ線の構成点の数
			s += Marshal.SizeOf(m_linePointCount);
			// 折れ線本体
			if(m_linePointCount > 0) s += m_linePointCount * 2 * 4 * 2;
			// 文字列
			s += m_string.GetSize();

			return s;
		}

		#region Clone
		#region Clone メソッド by virtual (overridable) and overload

		/// <summary>
		/// インスタンスの複製を生成する
		/// </summary>
		/// <returns>複製されたインスタンス</returns>
		public override JStGeoObject Clone()
		{
			JStStringObject s = new JStStringObject();
			return this.Clone(s);
		}

		/// <summary>
		/// インスタンスの複製を生成する
		/// </summary>
		/// <param name="c">複製したデータをセットするインスタンス</param>
		/// <returns>複製されたインスタンス</returns>
		/// <exception cref="System.InvalidCastException">c の型が<br/>
		/// これを実装しているクラスの型でない場合にスローされます</exception>
		public override JStGeoObject Clone(JStGeoObject c)
		{
			JStStringObject s = (JStStringObject)c;

			// 基本データを複製
			this.CloneBaseData(s);

			// 始点の X 座標
			s.m_x = m_x;
			// 始点の Y 座標
			s.m_y = m_y;
			// 同方向点の X 座標
			s.m_dx = m_dx;
			// 同方向点の Y 座標
			s.m_dy = m_dy;
			// 高度
			s.m_height.Height = m_height.Height;
			// 相対高度
			s.m_relHeight.RelHeight = m_relHeight.RelHeight;
			// 配置位置
			s.m_basePos = m_basePos;
			// フォント方向
			s.m_baseDir = m_baseDir;
			// 折れ線の構成点の数
			s.m_linePointCount = m_linePointCount;
			// 折れ線の座標。
			s.m_linePoints = null;
			// 折れ線の方向点座標。
			s.m_lineDirPoints = null;

			// The arrays are copied only when both exist. Otherwise the copy keeps the count but
			// has null arrays.
			if(m_linePointCount > 0 && m_linePoints != null && m_lineDirPoints != null)
			{
				s.m_linePoints = new double[m_linePointCount * 2];
				s.m_lineDirPoints = new double[m_linePointCount * 2];

				System.Array.Copy(m_linePoints, s.m_linePoints, m_linePointCount * 2);
				System.Array.Copy(m_lineDirPoints, s.m_lineDirPoints, m_linePointCount * 2);
			}
			// 文字列
			s.m_string.StrCode = m_string.StrCode;

			return s;
		}
		#endregion // Clone のメソッド

		#endregion // Clone

		#region 固有メソッド
		#region 参照メソッド

		/// <summary>
		/// 図形オブジェクトのに情報を格納
		/// </summary>
		/// <param name="src">ソース</param>
		/// <returns></returns>
		public override void FromGeoObject(GeoObject src)
		{
			// Source coordinates are scaled by 1000 into file units, and the direction point is
			// placed 10000 units from the start along the text angle. Example: (1,2) at 0 degrees
			// gives start (1000,2000) and direction point (11000,2000).
			m_x = src.X * 1000;
			m_y = src.Y * 1000;
			double angle = src.TextAngle * Math.PI / 180.0;
			m_dx = src.X * 1000 + 10000.0 * Math.Cos(angle);
			m_dy = src.Y * 1000 + 10000.0 * Math.Sin(angle);
			m_basePos = src.TextBasePos;
			m_baseDir = src.TextFontDir;
			m_string.StrCode = src.Text;

            // Height is copied only when the source flags it; the existence flags decide whether
            // height is written.
            if (src.Flags.hasHeight)
                m_height.Height = src.Height;
		}

		/// <summary>
		/// 文字列オブジェクトを包む矩形を取得する
		/// </summary>
		/// <param name="rect">矩形配列バッファ</param>
		///  <returns></returns>
		public override void GetBoundsRect(double[] rect)
		{
			// 計算

			rect[0] = (rect[2] = m_x);
			// The bounds collapse to the start point, and the text extent is ignored.
			rect[1] = (rect[3] = m_y);

			return;
		}
		/// <summary>
		/// このインスタンスのオブジェクトタイプを取得する
		/// </summary>
		public override byte ObjType
		{
			// Type code 3 is what the V3 reader and writer below check before accepting a record.
			get { return 3; }
		}

		/// <summary>
		/// 始点の X 座標
		/// </summary>
		public double X { get { return m_x; } set { m_x = value; } }
		/// <summary>
		/// 始点の Y 座標
		/// </summary>
		public double Y { get { return m_y; } set { m_y = value; } }
		/// <summary>
		/// 同方向点の X 座標
		/// </summary>
		public double DirX { get { return m_dx; } set { m_dx = value; } }
		/// <summary>
		/// 同方向点の Y 座標
		/// </summary>
		public double DirY { get { return m_dy; } set { m_dy = value; } }
		/// <summary>
		/// 高度
		/// </summary>
		public double Height { get { return m_height.Height; } set { m_height.Height = value; } }
		/// <summary>
		/// 相対高度
		/// </summary>
		public double RelHeight { get { return m_relHeight.RelHeight; } set { m_relHeight.RelHeight = value; } }
		/// <summary>
		/// 配置位置
		/// </summary>
		public Int16 BasePos 
		{
			get { return m_basePos; }
			set { m_basePos = value; }
		}
		/// <summary>
		/// フォント方向
		/// </summary>
		public Int16 BaseDir 
		{
			get { return m_baseDir; }
            set { m_baseDir = value; }
		}
		/// <summary>
		/// 折れ線の構成点の数
		/// </summary>
		public Int32 LinePointCount 
		{
			get { return m_linePointCount; }
		}

		/// <summary>
		/// 折れ線の構成点配列
		/// </summary>
		public double[] LinePoints 
		{
			get { return m_linePoints; }
		}
		/// <summary>
		/// 折れ線の終点の方向座標の配列
		/// </summary>
		public double[] LineDirPoints 
		{
			get { return m_lineDirPoints; }
		}

		/// <summary>
		/// 折れ線の構成点を設定する
		/// </summary>
		/// <param name="count">折れ線の構成点の数</param>
		/// <param name="points">折れ線の構成点配列</param>
		/// <param name="dirPoints">終点の方向座標の配列</param>
		/// <returns>コード</returns>
		public int SetLinePoints(int count, double[] points, double[] dirPoints)
		{
			// A count of zero or less clears the line. Otherwise both arrays must hold at least
			// count×2 values.
			if(count <= 0)
			{
				m_linePointCount = 0;
				m_linePoints = null;
                m_lineDirPoints = null;

				return 0;
			}

			m_linePoints = new double[count * 2];
			m_lineDirPoints = new double[count * 2];

			// メモリの取れなかった時の処理はしない

			for(int i = 0; i < count; i ++)
			{
				m_linePoints[i * 2 + 0] = points[i * 2 + 0];
				m_linePoints[i * 2 + 1] = points[i * 2 + 1];
				m_lineDirPoints[i * 2 + 0] = dirPoints[i * 2 + 0];
				m_lineDirPoints[i * 2 + 1] = dirPoints[i * 2 + 1];
			}

			m_linePointCount = (Int16)count;

			return 0;
		}

		/// <summary>
		/// 文字列
		/// </summary>
		public string StrCode
		{
			get { return m_string.StrCode; }
			set { m_string.StrCode = value; }
		}

		#endregion

		#region 演算・判定等参照メソッド

		/// <summary>
		/// 文字列オブジェクトが矩形に含まれるかどうかを調べる
		/// </summary>
		/// <param name="boundary">座標系境界値レコード</param>
		/// <param name="rect">矩形</param>
		/// <returns>true:矩形内にある false:矩形内にない</returns>
		public override bool HitTestInRect(Boundary boundary, double[] rect)
		{
			// rect is [minX, minY, maxX, maxY], and the edges count as inside.
			return (m_x >= rect[0] && m_x <= rect[2] && m_y >= rect[1] && m_y <= rect[3]);
		}

		/// <summary>
		/// 文字列オブジェクトが内外判定する
		/// </summary>
		/// <param name="boundary">座標系境界値レコード</param>
		/// <param name="pointCount">多角形を構成する点の数</param>
		/// <param name="area">多角形を構成する点配列</param>
		/// <returns>true:内部にある false:内部にない</returns>
		public override bool HitTestInArea(Boundary boundary, int pointCount, double[] area)
		{
			int r = LanvinexMath.IsPointInsideArea(m_x, m_y, pointCount, area);

			return (r == 1 || r == 2);	// 内部にある or 境界線にある
		}

		/// <summary>
		/// 文字列オブジェクトが交差判定する
		/// 文字列は交差判定とは関係ないので、この処理は常に成功しない。
		/// </summary>
		/// <param name="band">ミス幅</param>
		/// <param name="pointCount">多線を構成する線分の数</param>
		/// <param name="area">多線を構成する点配列</param>
		/// <param name="cx">交差点の x 座標（戻り値）</param>
		/// <param name="cy">交差点の y 座標（戻り値）</param>
		/// <returns>true:交差している false:交差していない</returns>
		public override bool HitTestIsCross(double band, int pointCount, double[] area, ref double cx, ref double cy)
		{
			return false;
		}

		/// <summary>
		/// 文字列(文字列の始点座標)が接合している範囲内にあるかどうか
		/// </summary>
		/// <param name="band">ミス幅</param>
		/// <param name="x">接合点の候補になる点</param>
		/// <param name="y">接合点の候補になる点</param>
		/// <returns>int 0:接合していない 1:始点が一致している</returns>
		public override int HitTestIsJoint(double band, double x, double y)
		{
            // The match area is a square of half-width band around the start point, not a circle.
            return (Math.Abs(m_x - x) <= band && Math.Abs(m_y - y) <= band) ? 1 : 0;
		}

		/// <summary>
		/// 文字列と指定された座標との距離
		/// </summary>
		/// <param name="x">座標</param>
		/// <param name="y">座標</param>
		/// <returns>文字列と指定された座標との距離</returns>
		public override double DistanceFrom(double x, double y)
		{
			// 平方根はとらない　平方根をとる場合は Math.Sqrt(v.x*v.x+v.y*v.y)とすること

			return (x - m_x)*(x - m_x) + (y - m_y)*(y - m_y);
		}

		#endregion
		#endregion // 固有メソッド

		#region region ファイル操作メソッド
		#region 読み込みメソッド
		#region 読み込みメソッド by virtual (overridable)

		/// <summary>
		/// レコードを読み込む
		/// </summary>
		/// <param name="r">レコードを読み込む BinaryReader</param>
		/// <remarks>
		/// レコードを１つ読み込み、データ構造体を生成して、
		/// レコードの情報をセットする
		/// </remarks>
		/// <returns>0:成功 他:エラー</returns>
		public override int Read(BinaryReader r)
		{
			int result = this.ReadBaseData(r);

			if(result != 0) return result;

			// Coordinates are stored as Int32 and held as doubles. The read order must mirror
			// Write exactly.
			m_x = r.ReadInt32();
			m_y = r.ReadInt32();
			m_dx = r.ReadInt32();
			m_dy = r.ReadInt32();
			m_height.Read(r, m_existFlags);
			m_relHeight.Read(r, m_existFlags);
			m_basePos = r.ReadInt16();
			
			m_baseDir = r.ReadInt16();
			m_linePointCount = r.ReadInt16();

			// 構成点がある時
			if(m_linePointCount > 0)
			{
				// The file holds all positions first and then all direction points, not
				// interleaved.
				m_linePoints = new double[m_linePointCount * 2];
				m_lineDirPoints = new double[m_linePointCount * 2];

				for(int i = 0; i < m_linePointCount; i ++)
				{
					m_linePoints[i * 2 + 0] = r.ReadInt32();
					m_linePoints[i * 2 + 1] = r.ReadInt32();
				}

				for(int i = 0; i < m_linePointCount; i ++)
				{
					m_lineDirPoints[i * 2 + 0] = r.ReadInt32();
					m_lineDirPoints[i * 2 + 1] = r.ReadInt32();
				}
			}

			// The string comes after the line points, followed by any extension data.
			m_string.Read(r);

			return this.ReadExtendData(r);
		}

		#endregion
		#endregion

		#region 書き込みメソッド
		#region 書き込みメソッド by virtual (overridable)

		/// <summary>
		/// 書き込み
		/// </summary>
		/// <param name="w">レコードを書き込む BinaryWriter</param>
		/// <remarks>
		/// レコードを１つ書き込む
		/// </remarks>
		/// <returns>0:成功 他:エラー</returns>
		public override int Write(BinaryWriter w)
		{
			int result = this.WriteBaseData(w);

			if(result != 0) return result;

			// The cast drops the fraction toward zero, so 1234.9 is written as 1234.
			w.Write((int)m_x);
			w.Write((int)m_y);
			w.Write((int)m_dx);
			w.Write((int)m_dy);
			m_height.Write(w, m_existFlags);
			m_relHeight.Write(w, m_existFlags);
			w.Write(m_basePos);
			w.Write(m_baseDir);
			// The count is written even when it is zero; the point arrays follow only when it is
			// positive.
			w.Write(m_linePointCount);

			// 構成点がある時
			if(m_linePointCount > 0)
			{
				for(int i = 0; i < m_linePointCount; i ++)
				{
					w.Write((int)m_linePoints[i * 2 + 0]);
					w.Write((int)m_linePoints[i * 2 + 1]);
				}
				for(int i = 0; i < m_linePointCount; i ++)
				{
					w.Write((int)m_lineDirPoints[i * 2 + 0]);
					w.Write((int)m_lineDirPoints[i * 2 + 1]);
				}
			}

			m_string.Write(w);

			return this.WriteExtendData(w);
		}
		#endregion

		#endregion // 書き込みメソッド
		#endregion // ファイル操作メソッド
	}

	#region JStStrFileReaderV3

	/// <summary>
	/// 文字列オブジェクトレコードを扱うことができる
	/// JST フォーマット読み込みクラス
	/// Version 300
	/// </summary>
	public class JStStrFileReaderV3 : JStBaseFileReaderV3
	{
		#region constructor / destructor
		/// <summary>
		/// ジオメトリ InputStream
		/// </summary>
		/// <param name="input">ジオメトリの PushbackInputStream
		/// フォーマットは LanvinexBigStream とすること</param>
		/// <exception cref="System.IO.IOException">入出力例外が発生した場合にスローされる</exception>
		/// <exception cref="AlnoRex.DataConvert.JstFormatException">JST フォーマットエラーが発生した場合にスローされる</exception>
		/// <exception cref="AlnoRex.DataConvert.JstSystemException">JST システムエラーが発生した場合にスローされる</exception>
		public JStStrFileReaderV3(Stream input)
        {
            // Opens the stream as format version 3.
            int result = this.Open(input, 3);
        }

		#endregion // constructor / destructor

		/// <summary>
		/// 図形レコードを読み込む
		/// </summary>
		/// <param name="rec">図形レコード</param>
		/// <returns>リード結果 成功なら 0 失敗なら -1</returns>
		public override int ReadRecord(JStGeoObject rec)
		{
			// 文字列オブジェクトのみ読み込む
			return (rec.ObjType == 3) ? base.ReadRecord(rec) : -1;
		}

		#region JStGeoObject を返すメソッドの実装 ウチには関係ないけどね

        /// <summary>
		/// 文字列オブジェクトを作成して戻す
		/// </summary>
		/// <returns>文字列オブジェクト</returns>
		public override JStGeoObject CreateGeoObject()
		{
			// Supplies the record type that this reader accepts.
			return new JStStringObject();
		}
		#endregion
	}

	#endregion // JStStrFileReaderV3

	#region JStStrFileWriterV3

	/// <summary>
	/// 文字列オブジェクトレコードを扱うことができる
	/// JST フォーマット書き込みクラス
	/// Version 300
	/// </summary>
	public class JStStrFileWriterV3 : JStBaseFileWriterV3
	{
		#region constructor / destructor
		/// <summary>
		/// ジオメトリ OutputStream
		/// </summary>
		/// <param name="input">ジオメトリの PushbackInputStream
		/// フォーマットは LanvinexBigStream とすること</param>
		/// <exception cref="System.IO.IOException">入出力例外が発生した場合にスローされる</exception>
		/// <exception cref="AlnoRex.DataConvert.JstFormatException">JST フォーマットエラーが発生した場合にスローされる</exception>
		/// <exception cref="AlnoRex.DataConvert.JstSystemException">JST システムエラーが発生した場合にスローされる</exception>
		public JStStrFileWriterV3(Stream input)
        {
            int result = this.Open(input, 3);
		}

		#endregion // constructor / destructor

		/// <summary>
		/// 図形レコードを書き込む
		/// </summary>
		/// <param name="rec">図形レコード</param>
		/// <returns>ライト結果 成功なら 0 失敗なら -1</returns>
		public override int WriteRecord(JStGeoObject rec)
		{
			// 文字列オブジェクトのみ書き込む
			return (rec.ObjType == 3) ? base.WriteRecord(rec) : -1;
		}
		#region JStGeoObject を返すメソッドの実装 ウチには関係ないけどね

		/// <summary>
		/// 文字列オブジェクトを作成して戻す
		/// </summary>
		/// <returns>文字列オブジェクト</returns>
		public override JStGeoObject CreateGeoObject()
		{
			return new JStStringObject();
		}
		#endregion
	}

	#endregion // JStStrFileWriterV3
}
