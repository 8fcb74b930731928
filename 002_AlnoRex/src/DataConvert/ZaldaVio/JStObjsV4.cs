/*
 * Represents a picture placed by four corner points, with height, relative height, title and image
 * path fields. It reads and writes the picture as one binary record after the shared base data.
 * Corners are held as doubles but stored as Int32, and FromGeoObject scales incoming polyline
 * values by 1000 before Write truncates them. GetRecordSize has to add up exactly the bytes Write
 * emits, including the height fields selected by m_existFlags. The reader and writer classes open
 * their stream with the value 6, accept only objects whose ObjType is 7, and create
 * JStPictureObject instances for the base classes.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace AlnoRex.DataConvert.ZaldaVio {
	//============================================================
	// 写真オブジェクト
	public class JStPictureObject : JStGeoObject {
		/// <summary>
		/// Kept as Int16 because it is written with that width. The format has four corners, and
		/// Read, Write and SetPoints assert on any other count only in debug builds.
		/// </summary>
		protected Int16 m_pointCount;					// 座標数
		/// <summary>
		/// Interleaved x,y pairs of length 2 × m_pointCount, or null after SetPoints is given a
		/// count of zero or less.
		/// </summary>
		protected double[] m_points = null;				// 座標配列(XYの順に並んでいる)

		// 間隔データ部分
		protected JStObjHeightField m_height = null;			// 高さ
		protected JStObjRelHeightField m_relHeight = null;		// 対高度
		protected JStObjStringField m_title = null;				// タイトル
		protected JStObjStringField m_pathName = null;			// 写真ファイル名

		#region ○生成、初期化
		/// <summary>
		/// Starts with four zeroed corners, so a new object already has the expected shape and
		/// record size.
		/// </summary>
		public JStPictureObject() {
			m_pointCount = 4;
			m_points = new double[m_pointCount * 2];	// X、Yで２倍
			m_height = new JStObjHeightField();
			m_relHeight = new JStObjRelHeightField();
			m_title = new JStObjStringField();
			m_pathName = new JStObjStringField();

			Clear();
		}

		/// <summary>
		/// Zeroes the corners in place but keeps the point count and array length.
		/// </summary>
		public override void Clear() {
			//----------------------
			// 基本データ部分
			ClearBaseData();
			//----------------------
			// 写真独自データ
			for (int i = 0; i < m_points.Length; ++i) {
				m_points[i] = 0;
			}
			//----------------------
			// 間隔データ部分
			m_height.Clear();
			m_relHeight.Clear();
			m_title.Clear();
			m_pathName.Clear();
			//----------------------
		}
		#endregion
		#region ○値の取得

		public override int GetRecordSize() {
			// The size is the base size, plus 2 bytes for the Int16 count, plus two Int32 per
			// point (32 bytes for four corners), plus the height fields sized by m_existFlags and
			// the two strings. This must match what Write emits.
			int size = GetBaseRecordSize();
			size += Marshal.SizeOf(m_pointCount);
			if (m_pointCount > 0 && m_points != null) {
				size += sizeof(Int32) * m_pointCount * 2;
			}
			//--- 間隔データ
			size += m_height.GetSize(m_existFlags);
			size += m_relHeight.GetSize(m_existFlags);
			size += m_title.GetSize();
			size += m_pathName.GetSize();

			return size;
		}

		public override JStGeoObject Clone() {
			JStPictureObject dst = new JStPictureObject();
			return Clone(dst);
		}
		public override JStGeoObject Clone(JStGeoObject c) {
			JStPictureObject cPolyline = (JStPictureObject)c;
			// c must be a JStPictureObject or the cast throws. The copy gets its own new points
			// array rather than sharing this one.
			CloneBaseData(cPolyline);

			cPolyline.m_pointCount = m_pointCount;
			cPolyline.m_points = null;
			if (m_pointCount > 0 && m_points != null) {
				cPolyline.m_points = new double[m_pointCount * 2];
				Array.Copy(m_points, cPolyline.m_points, m_pointCount * 2);
			}

			//--- 間隔データ
			cPolyline.m_height.Height = m_height.Height;
			// Only values are copied into the target's existing field objects.
			cPolyline.m_relHeight.RelHeight = m_relHeight.RelHeight;
			cPolyline.m_title.StrCode = m_title.StrCode;
			cPolyline.m_pathName.StrCode = m_pathName.StrCode;

			return cPolyline;
		}

		public override void FromGeoObject(GeoObject src) {
			GeoPolyline objGeoP = (GeoPolyline)src;

			// Takes only the first point list of the polyline. The ×1000 scale lets fractions down
			// to a thousandth survive Write's Int32 truncation: 12.3456 becomes 12345.6 and is
			// written as 12345.
			SetPoints(objGeoP.Points[0].Length / 2, objGeoP.Points[0]);
			for (int i = 0; i < m_points.Length; ++i) {
				m_points[i] *= 1000.0;
			}
			m_title.StrCode = src.Text;
			m_pathName.StrCode = src.Contents;
		}

		public override void GetBoundsRect(double[] rect) {
			if (m_pointCount > 0 && m_points != null) {
				// rect is filled as [minX, minY, maxX, maxY], starting from the first corner. It
				// is left untouched when there are no points.
				rect[0] = rect[2] = m_points[0];
				rect[1] = rect[3] = m_points[1];

				for (int i = 1; i < m_pointCount; ++i) {
					rect[0] = Math.Min(rect[0], m_points[2 * i]);
					rect[1] = Math.Min(rect[1], m_points[2 * i + 1]);

					rect[2] = Math.Max(rect[2], m_points[2 * i]);
					rect[3] = Math.Max(rect[3], m_points[2 * i + 1]);
				}
			}
		}
		public override byte ObjType {
			get { return 7; }
		}
		public int PointCount {
			get { return m_pointCount; }
		}
		public double[] Points {
			get { return m_points; }
		}

		public int SetPoints(int count, double[] points) {
			// A zero or negative count drops the array. The return value is 0 in every case.
			if (count <= 0) {
				m_pointCount = 0;
				m_points = null;
				return 0;
			}
			if (count != 4) System.Diagnostics.Debug.Assert(false);

			m_pointCount = (Int16)count;
			m_points = new double[m_pointCount * 2];
			for (int i = 0; i < m_pointCount; ++i) {
				m_points[2 * i] = points[2 * i];
				m_points[2 * i + 1] = points[2 * i + 1];
			}
			return 0;
		}

		//--- 間隔データ
		public double Height {
			get { return m_height.Height; }
			set { m_height.Height = value; }
		}
		public double RelHeight {
			get { return m_relHeight.RelHeight; }
			set { m_relHeight.RelHeight = value; }
		}
		public string Title {
			get { return m_title.StrCode; }
			set { m_title.StrCode = value; }
		}
		public string ImagePath {
			get { return m_pathName.StrCode; }
			set { m_pathName.StrCode = value; }
		}

		#endregion
		// 入出力のための準備
		public override int PrepareAction(int action, string mapPath) {
			if (action == 1) {
				// Only action 1 does any work. When the picture's directory differs from mapPath
				// with Entities replaced by Pictures, an existing file is copied there, replacing
				// any file of the same name. The stored path is then reduced to the file name even
				// if no file was found.
				string path = System.IO.Path.GetDirectoryName(m_pathName.StrCode);
				string filename = System.IO.Path.GetFileName(m_pathName.StrCode);
				string otherpath = mapPath.Replace("Entities", "Pictures");
				if (path != otherpath) {
					if (System.IO.File.Exists(m_pathName.StrCode)) {
						System.IO.File.Copy(m_pathName.StrCode, otherpath + "\\" + filename, true);
					}
					m_pathName.StrCode = filename; // パスは削除
				}
			}
			return 0;
		}

		public override bool HitTestInRect(Boundary boundary, double[] rect) {
			// Only a complete four-corner picture can be hit.
			if (m_pointCount != 4 || m_points == null) return false;

			// 矩形内外の頂点数を数える
			int inCount = 0;
			int outCount = 0;
			for (int i = 0; i < m_pointCount; ++i) {
				if (m_points[2 * i] >= rect[0] && m_points[2 * i] <= rect[2] &&
					m_points[2 * i + 1] >= rect[1] && m_points[2 * i + 1] <= rect[3]) {
					++inCount;
				} else {
					++outCount;
				}
			}
			// Inner needs all four corners inside the closed rectangle, edges included.
			if (boundary == Boundary.Inner) {
				return inCount == m_pointCount;
			}
			if (boundary == Boundary.InnerOrCross) {
				// A mix of corners inside and outside counts as crossing at once.
				if (inCount > 0 && outCount > 0) return true;
				// 各辺の外接矩形が重なるか
				for (int i = 0; i < m_pointCount; ++i) {
					// j wraps the last corner back to the first, so all four edges are tested. An
					// edge matches when its bounding box overlaps rect, so all corners inside also
					// returns true here.
					int j = (i + 1) % m_pointCount;
					double minX = Math.Min(m_points[2 * i], m_points[2 * j]);
					double maxX = Math.Max(m_points[2 * i], m_points[2 * j]);
					if (maxX < rect[0] || minX > rect[2]) continue;
					double minY = Math.Min(m_points[2 * i + 1], m_points[2 * j + 1]);
					double maxY = Math.Max(m_points[2 * i + 1], m_points[2 * j + 1]);
					if (maxY < rect[1] || minY > rect[3]) continue;
					return true;
				}
			}
			// Any other Boundary value, or no overlapping edge, gives false.
			return false;
		}
		public override bool HitTestInArea(Boundary boundary, int pointCount, double[] area) {
			return false;
		}
		public override bool HitTestIsCross(double band, int pointCount, double[] area, ref double cx, ref double cy) {
			return false;
		}

		public override int HitTestIsJoint(double band, double x, double y) {
			return 0;
		}

		public override double DistanceFrom(double x, double y) {
			// Returns the squared distance to the nearest corner, not to an edge. For example,
			// from (0,0) to a nearest corner at (3,4) the result is 25. A missing or
			// non-four-point shape gives 0.
			if (m_pointCount != 4 || m_points == null) return 0;

			// 各頂点までの距離の二乗の最小値
			double minDist = (x - m_points[0]) * (x - m_points[0]) + (y - m_points[1]) * (y - m_points[1]);
			for (int i = 1; i < m_pointCount; ++i) {
				double dist = (x - m_points[2 * i]) * (x - m_points[2 * i]) + (y - m_points[2 * i + 1]) * (y - m_points[2 * i + 1]);
				minDist = dist < minDist ? dist : minDist;
			}
			return minDist;
		}
		
		public override int Read(BinaryReader r) {
			int res = ReadBaseData(r);
			if (res != 0) return res;

			// Fields are read in the order Write emits them: count, Int32 corner pairs, height
			// fields under m_existFlags, title, path, then extension data.
			m_pointCount = r.ReadInt16();
			// ４点しかない仕様だが念のため
			if (m_pointCount != 4) System.Diagnostics.Debug.Assert(false);
			if (m_pointCount > 0) {
				// The existing array is reused when it is large enough, so after a smaller count
				// it can be longer than 2 × m_pointCount.
				if (m_points == null || m_points.Length < m_pointCount * 2)
					m_points = new double[m_pointCount * 2];
				for (int i = 0; i < m_pointCount; ++i) {
					m_points[2 * i] = r.ReadInt32();
					m_points[2 * i + 1] = r.ReadInt32();
				}
			}
			//--- 間隔データ
			m_height.Read(r, m_existFlags);
			m_relHeight.Read(r, m_existFlags);
			m_title.Read(r);
			m_pathName.Read(r);

			return ReadExtendData(r);
		}

		public override int Write(BinaryWriter w) {
			int res = WriteBaseData(w);
			if (res != 0) return res;

			w.Write(m_pointCount);
			// ４点しかない仕様だが念のため
			if (m_pointCount != 4) System.Diagnostics.Debug.Assert(false);
			if (m_pointCount > 0) {
				for (int i = 0; i < m_pointCount; ++i) {
					// The cast truncates toward zero, so any fraction left after FromGeoObject's
					// scaling is lost.
					w.Write((Int32)m_points[2 * i]);
					w.Write((Int32)m_points[2 * i + 1]);
				}
			}
			//--- 間隔データ
			m_height.Write(w, m_existFlags);
			m_relHeight.Write(w, m_existFlags);
			m_title.Write(w);
			m_pathName.Write(w);

			return WriteExtendData(w);
		}

	}
	//======================================================
	// JStims写真ファイルリーダー
	public class JStImgFileReaderV3 : JStBaseFileReaderV3 {
		public JStImgFileReaderV3(Stream input) {
			int res = Open(input, 6);
		}

		public override int ReadRecord(JStGeoObject rec) {
			// Records of any other type are refused with -1 before the base reader is called.
			return (rec.ObjType == 7) ? base.ReadRecord(rec) : -1;
		}

		public override JStGeoObject CreateGeoObject() {
			return new JStPictureObject();
		}
	}

	/// <summary>
	/// JStims写真ファイルライター
	/// </summary>
	public class JStImgFileWriterV3 : JStBaseFileWriterV3 {
		/// <summary>
		/// コンストラクター
		/// </summary>
		public JStImgFileWriterV3(Stream input) {
			int res = Open(input, 6);
		}

		public override int WriteRecord(JStGeoObject rec) {
			// Only picture objects are passed on; any other object gives -1 and nothing is
			// written.
			return (rec.ObjType == 7) ? base.WriteRecord(rec) : -1;
		}

		public override JStGeoObject CreateGeoObject() {
			return new JStPictureObject();
		}
	}
}
