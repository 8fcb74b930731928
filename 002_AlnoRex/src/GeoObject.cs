/*
 * Defines the abstract base for map objects and the binary record format they all share. Each
 * record is a fixed 16-byte header (size, type, layer ID, flag word) followed by optional fields,
 * and each optional field is present only when its bit in m_flags is set. The property setters
 * keep those bits in step with the values, RecordSize adds up the bytes for the set fields, Write
 * outputs them in a fixed order, and Read consumes them in that same order. Subclasses supply
 * Clone, Bounds and the geometric hit tests, and may override the coordinate and shape
 * conversions.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;

using AlnoRex.Coordinate;
using AlnoRex.DataConvert.Shape;

namespace AlnoRex
{
	public abstract class GeoObject
	{

		// attributes
		protected byte				m_state;
		protected byte				m_sessionID;		// 件数固定の検索結果を使い分けるキー
		protected int				m_recordSize;
		/// <summary>
		/// Flag word written in the header. Each bit decides whether the matching optional field
		/// below is written, read and counted by RecordSize.
		/// </summary>
		protected GeoObjFlags		m_flags = new GeoObjFlags();
		protected GeoObjTypes		m_objType;			// 種別
		protected int				m_layerID;			// 階層構造レイヤ番号 (≦8388607)
		/// <summary>
		/// Extra attributes that Read and Write never touch. Copy clones the list only when the
		/// source has one.
		/// </summary>
		protected System.Collections.ArrayList m_extAttrs = null;

		// entity
		protected long				m_timeS;			// 表示開始時間
		/// <summary>
		/// A value of 0 (or below) is treated as "no bound" by HitTestInTime. The TimeS and TimeE
		/// setters clear the flag for 0, so the field is then left out of the record.
		/// </summary>
		protected long				m_timeE;			// 表示終了時間
		protected double			m_height;			// 高さ (must: -30000 < value < 30000)
		protected double			m_x;				// X座標/中心点 単位=mm
		protected double			m_y;				// Y座標/中心点 単位=mm
		/// <summary>
		/// One array per part, each stored flat as [x0, y0, x1, y1, …], so a part holds Length/2
		/// points. For text, TextAngle reuses the single part m_points[0] as a direction vector.
		/// </summary>
		protected double[][]		m_points;			// X Y 座標列 単位=mm (m_x && m_y が使われていない時のみ有効)
		protected string			m_text;				// 文字列本体
		protected string			m_contents;			// 構成定義文字列
		/// <summary>
		/// Packed byte: the low nibble holds a BasePos value (1–9) and bit 0x10 holds the font
		/// direction.
		/// </summary>
		protected byte				m_basePos;			// 基点位置
		protected bool				m_visible = true;	// 表示/非表示
		/// <summary>
		/// The constructor, Clear and Read all use -1 when no link is present.
		/// </summary>
		protected int				m_linkID;			// リンク先ID
		protected string			m_linkCode;			// リンクコード

		/// <summary> HitTestIsJoint の戻り値 </summary>
		public enum JointResultCode
		{
			/// <summary>
			/// Return codes described as the result of HitTestIsJoint.
			/// </summary>
			JOIN_NOTHING = 0,	// 接合していない
			JOIN_POINT = 1		// 点(始点)が一致
		}

		/// <summary>
		/// Each subclass returns a new instance of its own type.
		/// </summary>
		abstract public GeoObject Clone();
		abstract public GeoObjTypes ObjType {get;}

		/// <summary>
		/// オブジェクトの範囲
		/// </summary>
		abstract public double[] Bounds {get;}

		/// <summary>
		/// オブジェクトがリストに入るか
		/// </summary>
		/// <param name="rect">対象リスト</param>
		/// <returns></returns>
		abstract public bool HitTestInRect(Boundary boundary, double[] rect);

		/// <summary>
		/// オブジェクトがエリアに入るか
		/// </summary>
		/// <param name="boundary"></param>
		/// <param name="pointCount"></param>
		/// <param name="area"></param>
		/// <returns></returns>
		abstract public bool HitTestInArea(Boundary boundary, int pointCount, double[] area);

		/// <summary>
		/// 他のオブジェクトと交差するか
		/// </summary>
		/// <param name="band">誤差</param>
		/// <param name="cx">交差X</param>
		/// <param name="cy">交差Y</param>
		/// <returns>交差判定</returns>
		abstract public bool HitTestIsCross(double band, int pointCount, double[] area, ref double cx, ref double cy);

		/// <summary>
		/// 指定した点から最も近い分割点を検索する
		/// </summary>
		/// <param name="band"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns>最も近い分割点のポイント値または-1</returns>
		abstract public int HitTestIsJoint(double band, double x, double y);

		/// <summary>
		/// 指定した点からの距離を求める
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		abstract public double DistanceFrom(double x, double y);
		
		// constractor
		public GeoObject()
		{
			// Sets the same starting values as Clear. The m_flags object is already created by its
			// field initializer, so it only needs clearing here.
			m_state = 0x00;
			m_sessionID = 0;
			m_recordSize = 0;
			m_objType = GeoObjTypes.Non;
			m_layerID = 0;
			m_flags.Clear();
			m_timeS = m_timeE = 0;
			m_height = 0;
			m_x = m_y = 0;
			m_points = null;
			m_text = null;
			m_contents = null;
			m_basePos = 0;
			m_linkID = -1;
			m_linkCode = null;
			m_visible = true;
		}

		/// <summary>
		/// Restores the constructor's state. The m_flags object is kept and only its bits are
		/// cleared, and m_extAttrs is left as it is.
		/// </summary>
		public virtual void Clear()
		{
			m_state = 0x00;
			m_sessionID = 0;
			m_recordSize = 0;
			m_objType = GeoObjTypes.Non;
			m_layerID = 0;
			m_flags.Clear();
			m_timeS = m_timeE = 0;
			m_height = 0;
			m_x = m_y = 0;
			m_points = null;
			m_text = null;
			m_contents = null;
			m_basePos = 0;
			m_linkID = -1;
			m_linkCode = null;
			m_visible = true;
		}

		public virtual int RecordSize
		{
			// Marshal.SizeOf gives 4 bytes for each int, 8 for each long and double, and 1 for the
			// byte, so the header adds up to 16. For example, an object with only hasPoint set
			// needs 16 + 8×2 = 32 bytes.
			get
			{
				// The header is counted as the size field, four bytes for the type, the layer ID and
				// the flags. Each optional field adds its size only when its flag is set, in the
				// same order that Write uses.
				int sz = Marshal.SizeOf(m_recordSize) + Marshal.SizeOf((int)m_objType)	// レコードサイズ自分自身の長さ　+ タイプ
					+ Marshal.SizeOf(m_layerID)				// レイヤID
					+ Marshal.SizeOf(m_flags.Value);		// 属性
				// 開始時間
				if(m_flags.hasTimeS)
					sz += Marshal.SizeOf(m_timeS);
				// 終了時間
				if(m_flags.hasTimeE)
					sz += Marshal.SizeOf(m_timeE);
				// 高さ
				if(m_flags.hasHeight)
					sz += Marshal.SizeOf(m_height);
				// 中心点
				if(m_flags.hasPoint)
					sz += Marshal.SizeOf(m_x) * 2;
				// 座標点
				if(m_flags.hasPoints)
				{
					// Expects m_points to be non-null whenever hasPoints is set. ptCnt counts
					// doubles, not points.
					double buff = 0;
					int ptCnt = 0;
					for(int i = 0; i < m_points.Length; i++)
						ptCnt += m_points[i].Length;
					// One int for the part count, one int per part for its point count, and then 8
					// bytes per double. For example, one part with 3 points (6 doubles) needs 4×2
					// + 8×6 = 56 bytes.
					sz += Marshal.SizeOf(ptCnt) * (m_points.Length + 1)
						+ Marshal.SizeOf(buff) * ptCnt;
				}
				// テキスト
				if(m_flags.hasText)
					sz += StrUtil.GetWriteSize(m_text);
				// コンテンツ
				if(m_flags.hasContents)
					sz += StrUtil.GetWriteSize(m_contents);
				// ベース位置
				if(m_flags.hasBasePos)
					sz += Marshal.SizeOf(m_basePos);
				// リンクID
				if(m_flags.hasLinkID)
					sz += Marshal.SizeOf(m_linkID);
				// リンクコード
				if(m_flags.hasLinkCode)
					sz += StrUtil.GetWriteSize(m_linkCode);

				return sz;

			}
		}

		/// <summary>
		/// Gives the object its own copy of the coordinate arrays and copies the flag value into
		/// its own m_flags. Strings, which cannot change, are shared. A null part stays null, and
		/// an empty outer array leaves m_points null. Always returns true.
		/// </summary>
		public virtual bool Copy(GeoObject src)
		{
			m_state = src.m_state;
			m_sessionID = src.m_sessionID;
			m_recordSize = src.m_recordSize;
			m_objType = src.m_objType;
			m_layerID = src.m_layerID;
			m_flags.Value = src.m_flags.Value;
			m_timeS = src.m_timeS;
			m_timeE = src.m_timeE;
			m_height = src.m_height;
			m_x = src.m_x;
			m_y = src.m_y;
			m_points = null;
			if(src.m_points != null)
			{
				if(src.m_points.Length > 0)
				{
					m_points = new double[src.m_points.Length][];
					for(int i = 0; i < src.m_points.Length; i++)
					{
						m_points[i] = null;
						if(src.m_points[i] != null)
						{
							m_points[i] = new double[src.m_points[i].Length];
							Array.Copy(src.m_points[i], 0, m_points[i], 0, src.m_points[i].Length);
						}
					}
				}
			}
			m_text = src.m_text;
			m_contents = src.m_contents;
			m_basePos = src.m_basePos;
			m_linkID = src.m_linkID;
			m_linkCode = src.m_linkCode;
			m_visible = src.m_visible;
			if(src.m_extAttrs != null)
			{
				// ArrayList.Clone is a shallow copy: the new list holds the same element objects.
				m_extAttrs = (ArrayList)src.m_extAttrs.Clone();
			}
			return true;
		}

		public int LayerID
		{
			get{return m_layerID;}
			set{m_layerID = value;}
		}

		public GeoObjFlags Flags
		{
			get{return m_flags;}
			set{m_flags = value;}
		}

		public long TimeS
		{
			get {return m_timeS;}
			// Setting 0 clears hasTimeS, so a zero start time is not written and reads back as 0.
			set { m_timeS = value; m_flags.hasTimeS = (m_timeS != 0);}
		}

		public long TimeE
		{
			get {return m_timeE;}
			set { m_timeE = value; m_flags.hasTimeE = (m_timeE != 0);}
		}

		public double Height
		{
			get {return m_height;}
			// Unlike TimeS, any value sets the flag, including 0.
			set { m_height = value; m_flags.hasHeight = true;}
		}

		public double X
		{
			get {return m_x;}
			// X and Y share the hasPoint flag, so setting either one causes both coordinates to be
			// written.
			set { m_x = value; m_flags.hasPoint = true;}
		}

		public double Y
		{
			get {return m_y;}
			set { m_y = value; m_flags.hasPoint = true;}
		}

		public bool IsMultiParts
		{
			// True only when there are two or more parts.
			get {return (m_points != null && m_points.Length > 1);}
		}

		public int PartsCount
		{
			get {return m_points != null ? m_points.Length : 0;}
		}

		public string Text
		{
			get {return m_text;}
			set { m_text = value; m_flags.hasText = (m_text != null);}
		}

		public string Contents
		{
			get {return m_contents;}
			set { m_contents = value; m_flags.hasContents = (m_contents != null);}
		}

		public byte TextBasePos
		{
			// The setter keeps the high nibble and ORs value in without masking it, so value must
			// fit in 0x0f. For example, 0x10 | Center(5) gives 0x15. hasBasePos becomes false only
			// when the whole byte is 0.
			get {return (byte)(m_basePos & (byte)0x0f);}
			set { m_basePos = (byte)((m_basePos & (byte)0xf0) | value); m_flags.hasBasePos = (m_basePos != 0);}
		}

		public byte TextFontDir
		{
			get {return (m_basePos & (byte)0x10) == 0 ? (byte)0 : (byte)1;}
			set
			{
				// Any nonzero value sets bit 0x10, and 0 clears it while keeping the base-position
				// nibble.
				m_basePos = value == 0 ? (byte)(m_basePos & (byte)0x0f) : (byte)(m_basePos | (byte)0x10);
				m_flags.hasBasePos = (m_basePos != 0);
			}
		}

		/// <summary>
		/// The angle is stored in m_points[0] as a vector of length 10000, and any existing point
		/// list is replaced. The getter turns the vector back into degrees and moves negative
		/// results into [0, 360). For example, setting -90 stores about (0, -10000), which reads
		/// back as 270. Setting exactly 0 drops the points and clears hasPoints, and the getter
		/// then returns 0.
		/// </summary>
		public double TextAngle
		{
			get
			{
				if(m_points == null || m_points.Length == 0)
					return 0;

				double x = m_points[0][0];
				double y = m_points[0][1];
				double angle = Math.Atan2(y, x) * 180 / Math.PI;
				if(angle < 0)
					angle += 360;

				return angle;
			}
			set
			{
				double angle = value;
				if(angle == 0)
				{
					m_flags.hasPoints = false;
					m_points = null;
				}
				else
				{
					angle = angle * Math.PI / 180;
					double x = 10000 * Math.Cos(angle);
					double y = 10000 * Math.Sin(angle);
					m_flags.hasPoints = true;
					m_points = new double[1][];
					m_points[0] = new double[]{x, y};
				}
			}
		}


		public int LinkID
		{
			get {return m_linkID;}
			// The flag is set for any value, so even -1 is written once the property has been
			// assigned.
			set { m_linkID = value; m_flags.hasLinkID = true;}
		}

		public string LinkCode
		{
			get {return m_linkCode;}
			set { m_linkCode = value; m_flags.hasLinkCode = (m_linkCode != null);}
		}

		public System.Collections.ArrayList ExtAttrs
		{
			get{return m_extAttrs;}
			set{m_extAttrs = value;}
		}

		public bool Visible
		{
			get{return m_visible;}
			set {m_visible = value;}
		}



		#region virtual method

		/// <summary>
		/// 座標変換
		/// </summary>
		/// <param name="tr"></param>
		public virtual void CnvCoord(GeoTransrator tr)
		{
			// The base class has no conversion. Debug.Assert(false) fails in debug builds, so a
			// subclass that is converted is expected to override this method.
			System.Diagnostics.Debug.Assert(false);
		}

		/// <summary>
		/// SHAPEデータをオブジェクトデータに変換
		/// </summary>
		/// <param name="ent">SHAPEデータ</param>
		/// <returns></returns>
		public virtual bool FromShape(ShapeEntity ent)
		{
			// The base class reports that no shape conversion happened, and subclasses override
			// it.
			return false;
		}

		/// <summary>
		/// オブジェクトをSHAPEデータに変換
		/// </summary>
		/// <returns>SHAPEデータ</returns>
		public virtual ShapeEntity ToShape()
		{
			// Returns null unless a subclass overrides it.
			return null;
		}

		/// <summary>
		/// オブジェクトの操作をする前の処理
		/// </summary>
		/// <param name="action">操作</param>
		/// <param name="mapPath">マップ</param>
		/// <returns></returns>
		public virtual int PrepareAction(int action, string mapPath)
		{
			// The base class does nothing before an action and returns 0.
			return 0;
		}

		/// <summary>
		/// オブジェクトの表示時間に含まれるか
		/// </summary>
		/// <param name="tick">表示対象時間</param>
		/// <returns></returns>
		public virtual bool HitTestInTime(long tick)
		{
			// Checks the display interval [m_timeS, m_timeE), where a bound of 0 or less is
			// ignored. For example, with S=100 and E=200: tick 100 gives true, tick 200 gives
			// false and tick 50 gives false.
			if(m_timeS > 0 && m_timeS > tick)	// 開始より前
				return false;

			if(m_timeE > 0 && m_timeE <= tick)	// 終了より後 
				return false;

			return true;
		}

		/// <summary>
		/// オブジェクトの表示時間に含まれるか
		/// </summary>
		/// <param name="tickS">表示対象時間(開始)</param>
		/// <param name="tickE">表示対象時間(終了)</param>
		/// <returns></returns>
		public virtual bool HitTestInTime(long tickS, long tickE)
		{
			// Checks for overlap between the object's [m_timeS, m_timeE) and the range
			// tickS..tickE. For example, with S=100 and E=200: the range 150..300 gives true,
			// 200..300 gives false and 0..99 gives false.
			if(m_timeS > 0 && m_timeS > tickE)	// 開始より前
				return false;

			if(m_timeE > 0 && m_timeE <= tickS)	// 終了より後 
				return false;

			return true;
		}

		/// <summary>
		/// 読み込み
		/// </summary>
		/// <param name="br">BinaryReader</param>
		/// <returns></returns>
		public virtual int Read(BinaryReader br)
		{
			// Returns -1 at the end of the stream without reading. Otherwise it reads the fields
			// in Write's order, and each flag chooses between reading a field and setting its
			// default. The stored record size is read but never compared with the bytes actually
			// consumed.
			if(br.BaseStream.Position >= br.BaseStream.Length)
				return -1;

			m_recordSize = br.ReadInt32();
			m_objType = (GeoObjTypes)br.ReadInt32();
			m_layerID = br.ReadInt32();
			m_flags.Value = br.ReadInt32();
			m_timeS = m_flags.hasTimeS ? br.ReadInt64() : 0;
			m_timeE = m_flags.hasTimeE ? br.ReadInt64() : 0;
			m_height = m_flags.hasHeight ? br.ReadDouble() : 0;
			m_x = m_flags.hasPoint ? br.ReadDouble() : 0;
			m_y = m_flags.hasPoint ? br.ReadDouble() : 0;

			int ptCnt = m_flags.hasPoints ? br.ReadInt32() : 0;
			if(ptCnt > 0)
			{
				// 各パートは少なくとも点数(4バイト)を持つ
				if(ptCnt > (br.BaseStream.Length - br.BaseStream.Position) / Marshal.SizeOf(ptCnt))
					throw new EndOfStreamException();
				m_points = new double[ptCnt][];
				for(int i = 0; i < ptCnt; i++)
				{
					// cnt is a number of points, so the part holds cnt × 2 doubles. For example,
					// cnt = 3 reads 6 doubles (48 bytes).
					int cnt = br.ReadInt32();
					// 1点は X Y の2つの double
					if(cnt < 0 || cnt > (br.BaseStream.Length - br.BaseStream.Position) / (sizeof(double) * 2))
						throw new EndOfStreamException();
					double[] pts = new double[cnt * 2];
					for(int j= 0; j < cnt * 2; j++)
						pts[j] = br.ReadDouble();
					m_points[i] = pts;
				}
			}
			else
				m_points = null;
			m_text = m_flags.hasText ? StrUtil.ReadString(br) : null;
			m_contents = m_flags.hasContents ? StrUtil.ReadString(br) : null;
			m_basePos = m_flags.hasBasePos ? br.ReadByte() : (byte)0;
			// When hasLinkID is not set, the field gets the same -1 "no link" value the
			// constructor uses.
			m_linkID = m_flags.hasLinkID ? br.ReadInt32() : -1;
			m_linkCode = m_flags.hasLinkCode ? StrUtil.ReadString(br) : null;

			return 0;
		}

		/// <summary>
		/// 読み込み
		/// </summary>
		/// <param name="seekPos">シーク位置</param>
		/// <param name="br">BinaryReader</param>
		/// <returns></returns>
		public int Read(long seekPos, BinaryReader br)
		{
			// The record size is not needed here, so nothing is read before the Seek.
			br.BaseStream.Seek(seekPos, SeekOrigin.Begin);
			// Moves the stream to the absolute position seekPos before reading, so the read starts
			// at a record's first byte.
			return (Read(br));
		}

		/// <summary>
		/// 書き込み
		/// </summary>
		/// <param name="bw">BinaryWiter</param>
		/// <returns></returns>
		public virtual int Write(BinaryWriter bw)
		{
			// Recomputes the size before writing, so the size field matches the bytes that follow
			// as long as the flags agree with the data.
			m_recordSize = RecordSize;
			bw.Write(m_recordSize);
			bw.Write((int)m_objType);
			bw.Write(m_layerID);
			bw.Write(m_flags.Value);
			if(m_flags.hasTimeS)
				bw.Write(m_timeS);
			if(m_flags.hasTimeE)
				bw.Write(m_timeE);
			if(m_flags.hasHeight)
				bw.Write(m_height);
			if(m_flags.hasPoint)
				bw.Write(m_x);
			if(m_flags.hasPoint)
				bw.Write(m_y);
			if(m_flags.hasPoints)
			{
				bw.Write(m_points.Length);
				for(int i = 0; i < m_points.Length; i++)
				{
					double[] pts = m_points[i];
					// Writes the point count (the number of doubles divided by 2), which Read
					// turns back into cnt × 2 doubles.
					bw.Write(pts.Length / 2);
					for(int j = 0; j < pts.Length; j++)
						bw.Write(pts[j]);
				}
			}
			if(m_flags.hasText)
				StrUtil.WriteString(bw, m_text);
			if(m_flags.hasContents)
				StrUtil.WriteString(bw, m_contents);
			if(m_flags.hasBasePos)
				bw.Write(m_basePos);
			if(m_flags.hasLinkID)
				bw.Write(m_linkID);
			if(m_flags.hasLinkCode)
				StrUtil.WriteString(bw, m_linkCode);

			// Always returns 0; stream failures surface as exceptions.
			return 0;
		}

		/// <summary>
		/// 書き込み
		/// </summary>
		/// <param name="seekPos">シーク位置</param>
		/// <param name="bw">BinaryWiter</param>
		/// <returns></returns>
		public int Write(long seekPos, BinaryWriter bw)
		{
			// Writes at the absolute position seekPos. If the new record is longer than the one
			// already there, it overwrites the bytes that follow it.
			bw.BaseStream.Seek(seekPos, SeekOrigin.Begin);
			return (Write(bw));
		}

		#endregion
	}
}
