/*
 * Reads and writes the fixed-layout binary header of an MDX file and the shared leading part of
 * each MDX element record. MdxFileHeader maps a 256-byte header onto fields, including a head
 * offset and a count for each object kind. After Read or Write, DataHead is the stream position
 * just past the header. MdxEntity is the abstract base for element records: subclasses supply
 * RecordSize, Bounds, Clear, Read and Write, and can call ReadBase and WriteBase for the 46-byte
 * common prefix. Integers use the little-endian layout of BinaryReader and BinaryWriter, and text
 * fields are fixed-width bytes in the encoding taken from GIS.Localizer.
 */
using System;
using System.Text;
using System.IO;

namespace AlnoRex.DataConvert.MDX
{
	/// <summary>
	/// MDXファイルのヘッダー部
	/// </summary>
	public class MdxFileHeader
	{
		/// <summary>バージョン</summary>
		private string m_version = "MDX0100";
		/// <summary>座標系の種類</summary>
		private short m_coordType = 1;		// 常に1?
		/// <summary>予約１</summary>
		private short m_reserve1 = 0;		// 常に0
		/// <summary>縮尺分母</summary>
		private long m_scale = 10000L;
		/// <summary>メッシュ番号</summary>
		private string m_meshNo = "";
		/// <summary>南西座標（ｘ）</summary>
		private long m_southWestX = 0;
		/// <summary>北東座標（ｘ）</summary>
		private long m_northEastX = 0;
		/// <summary>南西座標（ｙ）</summary>
		private long m_southWestY = 0;
		/// <summary>北東座標（ｙ）</summary>
		private long m_northEastY = 0;
		/// <summary>データ作成日時</summary>
		private string m_timeStamp = "";
		/// <summary>リリース情報</summary>
		private string m_releaseInfo = "";
		/// <summary>予約２</summary>
		private byte[] m_reserve2 = new byte[48];

		/// <summary>
		/// Each Head/Count pair stores the start position of one object kind's region and how many
		/// objects it holds, exactly as read from or written to the header; this class only carries
		/// the values.
		/// </summary>
		private long m_polylineHead = 0L;
		private long m_polylineCount = 0L;
		private long m_polygonHead = 0L;
		private long m_polygonCount = 0L;
		private long m_symbolHead = 0L;
		private long m_symbolCount = 0L;
		private long m_textHead = 0L;
		private long m_textCount = 0L;
		private long m_groupHead = 0L;
		private long m_groupCount = 0L;
		private long m_kukuriHead = 0L;
		private long m_kukuriCount = 0L;
		/// <summary>予約３</summary>
		private byte[] m_reserve3 = new byte[80];

		/// <summary>
		/// Stream position right after the header, set by Read and Write. When the header starts at
		/// position 0 this is 256: 16 (version, coordinate type, reserve, scale) + 16 (mesh) + 16
		/// (corners) + 32 (time stamp, release) + 48 (reserve) + 48 (heads and counts) + 80
		/// (reserve).
		/// </summary>
		private long m_dataHead = 0L;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MdxFileHeader()
		{
		}

		/// <summary>
		/// ヘッダー部分を初期化する．
		/// </summary>
		public void Clear()
		{
			// Resets the mesh number, the corners, every head/count pair and DataHead. The time
			// stamp becomes today's date as eight yyyyMMdd characters, which Write pads to 16
			// bytes. Version, coordinate type, scale and the reserved blocks keep their current
			// values.
			m_meshNo = "";
			m_southWestX = m_southWestY = m_northEastX = m_northEastY = 0;
			m_timeStamp = System.DateTime.Now.ToString("yyyyMMdd");
			m_releaseInfo = "";
			m_polylineCount = m_polylineHead = 0;
			m_polygonCount = m_polygonHead = 0;
			m_symbolCount = m_symbolHead = 0;
			m_textCount = m_textHead = 0;
			m_groupCount = m_groupHead = 0;
			m_kukuriCount = m_kukuriHead = 0;
			m_dataHead = 0;
		}

		/// <summary>
		///  コピー
		/// </summary>
		/// <param name="src"></param>
		public void Copy(MdxFileHeader src)
		{
			// Copies every scalar and string field. The two reserved byte blocks are not copied,
			// so the target keeps its own arrays.
			m_version = src.m_version;
			m_coordType = src.m_coordType;
			m_reserve1 = src.m_reserve1;
			m_scale = src.m_scale;
			m_meshNo = src.m_meshNo;
			m_southWestX = src.m_southWestX;
			m_northEastX = src.m_northEastX;
			m_southWestY = src.m_southWestY;
			m_northEastY = src.m_northEastY;
			m_timeStamp = src.m_timeStamp;
			m_releaseInfo = src.m_releaseInfo;
			m_polylineHead = src.m_polylineHead;
			m_polylineCount = src.m_polylineCount;
			m_polygonHead = src.m_polygonHead;
			m_polygonCount = src.m_polygonCount;
			m_symbolHead = src.m_symbolHead;
			m_symbolCount = src.m_symbolCount;
			m_textHead = src.m_textHead;
			m_textCount = src.m_textCount;
			m_groupHead = src.m_groupHead;
			m_groupCount = src.m_groupCount;
			m_kukuriHead = src.m_kukuriHead;
			m_kukuriCount = src.m_kukuriCount;
			m_dataHead = src.m_dataHead;

		}

		/// <summary>
		/// クローン
		/// </summary>
		/// <returns></returns>
		public MdxFileHeader Clone()
		{
			// A fresh header is filled through Copy, so the clone's reserved blocks are the
			// zero-filled arrays from its field initializers.
			MdxFileHeader t = new MdxFileHeader();
			t.Copy(this);
			return t;
		}

		#region プロパティ

		/// <summary>
		/// 南西座標（ｘ）
		/// </summary>
		public long SouthWestX
		{
			get { return this.m_southWestX; }
			set { this.m_southWestX = value; }
		}
		/// <summary>
		/// 南西座標（Ｙ）
		/// </summary>
		public long SouthWestY
		{
			get { return this.m_southWestY; }
			set { this.m_southWestY = value; }
		}

		/// <summary>
		/// 北東座標（ｘ）
		/// </summary>
		public long NorthEastX
		{
			get { return this.m_northEastX; }
			set { this.m_northEastX = value; }
		}
		/// <summary>
		/// 北東座標（Ｙ）
		/// </summary>
		public long NorthEastY
		{
			get { return this.m_northEastY; }
			set { this.m_northEastY = value; }
		}

		/// <summary>
		/// ライン数先頭アドレス
		/// </summary>
		public long PolylineHead
		{
			get { return this.m_polylineHead; }
			set { this.m_polylineHead = value; }
		}
		/// <summary>
		/// ライン数
		/// </summary>
		public long PolylineCount
		{
			get { return this.m_polylineCount; }
			set { this.m_polylineCount = value; }
		}

		/// <summary>
		/// ポリゴン数先頭アドレス
		/// </summary>
		public long PolygonHead
		{
			get { return this.m_polygonHead; }
			set { this.m_polygonHead = value; }
		}
		/// <summary>
		/// ポリゴン数
		/// </summary>
		public long PolygonCount
		{
			get { return this.m_polygonCount; }
			set { this.m_polygonCount = value; }
		}

		/// <summary>
		/// シンボル数先頭アドレス
		/// </summary>
		public long SymbolHead
		{
			get { return this.m_symbolHead; }
			set { this.m_symbolHead = value; }
		}
		/// <summary>
		/// シンボル数
		/// </summary>
		public long SymbolCount
		{
			get { return this.m_symbolCount; }
			set { this.m_symbolCount = value; }
		}

		/// <summary>
		/// 注記数先頭アドレス
		/// </summary>
		public long TextHead
		{
			get { return this.m_textHead; }
			set { this.m_textHead = value; }
		}
		/// <summary>
		/// 注記
		/// </summary>
		public long TextCount
		{
			get { return this.m_textCount; }
			set { this.m_textCount = value; }
		}

		/// <summary>
		/// グループ数先頭アドレス
		/// </summary>
		public long GroupHead
		{
			get { return this.m_groupHead; }
			set { this.m_groupHead = value; }
		}
		/// <summary>
		/// グループ数
		/// </summary>
		public long GroupCount
		{
			get { return this.m_groupCount; }
			set { this.m_groupCount = value; }
		}

		/// <summary>
		/// くくり線数先頭アドレス
		/// </summary>
		public long KukuriHead
		{
			get { return this.m_kukuriHead; }
			set { this.m_kukuriHead = value; }
		}
		/// <summary>
		/// くくり線数
		/// </summary>
		public long KukuriCount
		{
			get { return this.m_kukuriCount; }
			set { this.m_kukuriCount = value; }
		}

		/// <summary>
		/// データ先頭番地
		/// </summary>
		public long DataHead
		{
			get { return m_dataHead; }
			set { m_dataHead = value; }
		}

		#endregion

		/// <summary>
		/// ヘッダー読み込み
		/// </summary>
		/// <param name="r"></param>
		/// <returns></returns>
		public bool Read(BinaryReader r)
		{
			// Fields are consumed in exactly the order and widths that Write produces, so changing
			// one width shifts every later field. Nothing here trims trailing padding from the
			// decoded strings.
			m_version = Encoder.GetString(r.ReadBytes(8));		//ﾊﾞｰｼﾞｮﾝ番号
			m_coordType = r.ReadInt16();			//常に 1
			m_reserve1 = r.ReadInt16();			//常に 0
			// The scale, the corners and all heads and counts are 32-bit on disk even though they
			// are held as long.
			m_scale = r.ReadInt32();			//常に 10000

			m_meshNo = Encoder.GetString(r.ReadBytes(16));
			m_southWestX = r.ReadInt32();			//南西座標
			m_northEastX = r.ReadInt32();
			m_southWestY = r.ReadInt32();
			m_northEastY = r.ReadInt32();			//北東座標

			m_timeStamp = Encoder.GetString(r.ReadBytes(16));				//ﾃﾞｰﾀ作成日時
			m_releaseInfo = Encoder.GetString(r.ReadBytes(16));			//ﾘﾘｰｽ情報

			m_reserve2 = r.ReadBytes(48);

			m_polylineHead = r.ReadInt32();			//対象ﾚﾌﾟﾘｾﾝﾄの属性ﾌｧｲﾙに対応する、線ﾒﾓﾘ領域の
			m_polylineCount = r.ReadInt32();				//先頭も 先頭、オブジェクトの数

			m_polygonHead = r.ReadInt32();			//対象ﾚﾌﾟﾘｾﾝﾄの属性ﾌｧｲﾙに対応する、面ﾒﾓﾘ領域の
			m_polygonCount = r.ReadInt32();				//先頭と オブジェクト数

			m_symbolHead = r.ReadInt32();			//対象ﾚﾌﾟﾘｾﾝﾄの属性ﾌｧｲﾙに対応する、記号ﾒﾓﾘ領域の
			m_symbolCount = r.ReadInt32();				//先頭と オブジェクト数

			m_textHead = r.ReadInt32();			//対象ﾚﾌﾟﾘｾﾝﾄの属性ﾌｧｲﾙに対応する、注記ﾒﾓﾘ領域の
			m_textCount = r.ReadInt32();				//先頭と オブジェクト数

			m_groupHead = r.ReadInt32();			//対象ﾚﾌﾟﾘｾﾝﾄの属性ﾌｧｲﾙに対応する、ｸﾞﾙｰﾌﾟ
			m_groupCount = r.ReadInt32();				//線ﾒﾓﾘ領域の先頭と オブジェクト数

			m_kukuriHead = r.ReadInt32();			//対象ﾚﾌﾟﾘｾﾝﾄの属性ﾌｧｲﾙに対応する、ｸｸﾘ線ﾒﾓﾘ
			m_kukuriCount = r.ReadInt32();				//領域の先頭と オブジェクト数

			m_reserve3 = r.ReadBytes(80);

			// DataHead is where the stream stands after the 256 header bytes. The method returns
			// true whenever it completes; a stream that ends early surfaces as an exception from
			// BinaryReader.
			m_dataHead = r.BaseStream.Position;
			return true;
		}

		/// <summary>
		/// ヘッダー書き込み
		/// </summary>
		/// <param name="w"></param>
		/// <returns></returns>
		public bool Write(BinaryWriter w)
		{
			// Strings are written as encoded bytes with no length prefix, zero-padded or cut to
			// the fixed widths that Read expects.
			w.Write(ToFixedBytes(m_version, 8));
			w.Write(m_coordType);
			w.Write(m_reserve1);
			// The (int) casts narrow the long fields, so a value outside the 32-bit range is
			// written with its upper bits dropped.
			w.Write((int)m_scale);

			w.Write(ToFixedBytes(m_meshNo, 16));
			w.Write((int)m_southWestX);
			w.Write((int)m_northEastX);
			w.Write((int)m_southWestY);
			w.Write((int)m_northEastY);

			w.Write(ToFixedBytes(m_timeStamp, 16));
			w.Write(ToFixedBytes(m_releaseInfo, 16));
			// The reserved block is written as stored: 48 bytes by default, or whatever length
			// Read returned.
			w.Write(m_reserve2);

			w.Write((int)m_polylineHead);
			w.Write((int)m_polylineCount);

			w.Write((int)m_polygonHead);
			w.Write((int)m_polygonCount);

			w.Write((int)m_symbolHead);
			w.Write((int)m_symbolCount);

			w.Write((int)m_textHead);
			w.Write((int)m_textCount);

			w.Write((int)m_groupHead);
			w.Write((int)m_groupCount);

			w.Write((int)m_kukuriHead);
			w.Write((int)m_kukuriCount);

			w.Write(m_reserve3);

			// As in Read, DataHead becomes the position just after the header, where record data
			// would follow.
			m_dataHead = w.BaseStream.Position;
			return true;
		}

		/// <summary>
		/// Encodes s and copies at most width bytes into a zeroed buffer. With width 8, a 3-byte
		/// string gets five zero bytes after it, while a 10-byte string loses its last two bytes
		/// and may split a multi-byte character.
		/// </summary>
		private static byte[] ToFixedBytes(string s, int width)
		{
			byte[] dst = new byte[width];
			byte[] src = Encoder.GetBytes(s);
			Array.Copy(src, dst, Math.Min(src.Length, width));
			return dst;
		}

		/// <summary>Encoding</summary>
		private static Encoding Encoder = GIS.Localizer.CurrentEncoding;
	}

    /// <summary>
    /// MDX基本要素
    /// </summary>
    public abstract class MdxEntity
    {
        /// <summary>オブジェクト分類コード</summary>
        protected MdxObjCodes m_objCode;

        /// <summary>オブジェクトID</summary>
        private long m_objID;

        /// <summary>図形コード</summary>
        private string m_fgCode;

        /// <summary>図式コード</summary>
        private string m_dbCode;

        /// <summary>要素ラベル</summary>
        private string m_elLabel;

        /// <summary>表示順位</summary>
        private short m_drawOrder = 1;

        /// <summary>非表示区分</summary>
        private short m_isHidden = 0;        //0:表示 1:非表示

        /// <summary>高さ</summary>
        private long m_height = 0;

        /// <summary>属性群</summary>
        private System.Collections.ArrayList m_attrs = new System.Collections.ArrayList();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MdxEntity()
        {
            // Field initializers have already created the attribute list, so ClearBase empties it.
            // Every new element starts with code Unknown, ID 0, empty code strings and label, draw
            // order 1, shown, and height 0.
            ClearBase();
        }

         #region プロパティ

        /// <summary>
        /// データ種別
        /// </summary>
        public GeoObjTypes ObjType
        {
            // Computed from the object code on every read, so it follows any later change to
            // ObjCode.
            get { return CnvMdxObjCodeToObjType(m_objCode); }
        }
            
        /// <summary>
        /// オブジェクト分類コード
        /// </summary>
        public MdxObjCodes ObjCode
        {
            get { return this.m_objCode; }
            set { this.m_objCode = value; }
        }

        /// <summary>
        /// オブジェクトID
        /// </summary>
        public long ObjID
        {
            get { return this.m_objID; }
            set { this.m_objID = value; }
        }

        /// <summary>
        /// 図形コード
        /// </summary>
        public string FgCode
        {
            get { return this.m_fgCode; }
            set { this.m_fgCode = value; }
        }

        /// <summary>
        /// 図式コード
        /// </summary>
        public string DbCode
        {
            get { return this.m_dbCode; }
            set { this.m_dbCode = value; }
        }

        /// <summary>
        /// 要素ラベル
        /// </summary>
        public string ElementLabel
        {
            get { return this.m_elLabel; }
            set { this.m_elLabel = value; }
        }

        /// <summary>
        /// 表示順位
        /// </summary>
        public short DrawOrder
        {
            get { return this.m_drawOrder; }
            set { this.m_drawOrder = value; }
        }

        /// <summary>
        /// 非表示区分
        /// </summary>
        public bool IsHidden
        {
            // Only the stored value 1 counts as hidden. Any other value read from a file, such as
            // 2, reads as shown, while the setter stores only 0 or 1.
            get { return this.m_isHidden == 1; }
            set { this.m_isHidden = (short)(value ? 1 : 0); }
        }

        /// <summary>
        /// 高さ
        /// </summary>
        public long Height
        {
            get { return this.m_height; }
            set { this.m_height = value; }
        }

        /// <summary>
        /// 属性群
        /// </summary>
        public System.Collections.ArrayList Attrs
        {
            // The setter replaces the list reference and accepts null, which is why ClearBase
            // checks before clearing.
            get { return this.m_attrs; }
            set { this.m_attrs = value; }
        }
        #endregion

        /// <summary>
        /// 要素一つ分のデータサイズ
        /// </summary>
        public abstract int RecordSize { get;}

        /// <summary>
        /// 領域
        /// </summary>
        public abstract double[] Bounds { get;}

        /// <summary>
        /// オブジェクトの種類をMDXのオブジェクトコードから決める．
        /// </summary>
        /// <param name="mdxObjCode"></param>
        /// <returns></returns>
        public static GeoObjTypes CnvMdxObjCodeToObjType(MdxObjCodes mdxObjCode)
        {
            // All polyline codes, both group-line codes and the kukuri code map to Lin, and both
            // polygon codes map to Pgn. Any code not listed, including Unknown, gives Non.
            switch (mdxObjCode)
            {
                case MdxObjCodes.Polyline40:
                case MdxObjCodes.Polyline41:
                case MdxObjCodes.Polyline42:
                case MdxObjCodes.Polyline43:
                case MdxObjCodes.Polyline44:
                    return GeoObjTypes.Lin;

                case MdxObjCodes.Polygon50:
                case MdxObjCodes.Polygon53:
                    return GeoObjTypes.Pgn;

                case MdxObjCodes.Symbol60:
                    return GeoObjTypes.Sym;

                case MdxObjCodes.Text70:
                    return GeoObjTypes.Str;

                case MdxObjCodes.GroupLine91:
                case MdxObjCodes.GroupLine92:
                case MdxObjCodes.Kukuri151:
                    return GeoObjTypes.Lin;

                default:
                    return GeoObjTypes.Non;
            }
        }

        /// <summary>
        /// 初期化する．
        /// </summary>
        public abstract void Clear();

        /// <summary>
        /// 基本部分のサイズを得る
        /// </summary>
        /// <returns></returns>
        protected int GetBaseRecordSize()
        {
            // 46 = 2 (object code) + 4 (ID) + 8 + 8 (the two code strings) + 16 (label) + 2 (draw
            // order) + 2 (hidden flag) + 4 (height), the bytes ReadBase reads and WriteBase
            // writes.
            return 46;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        protected void ClearBase()
        {
            m_objCode = MdxObjCodes.Unknown;
            m_objID = 0;
            m_fgCode = "";
            m_dbCode = "";
            m_elLabel = "";
            m_drawOrder = 1;
            m_isHidden = 0;
            m_height = 0;
            if (m_attrs != null) m_attrs.Clear();
        }

        /// <summary>
        /// データ読み込み
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="br"></param>
        /// <returns></returns>
        public abstract int Read(int offset, BinaryReader br);

        /// <summary>
        /// 基本データ読み込み
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="br"></param>
        /// <returns></returns>
        protected int ReadBase(int offset, BinaryReader br)
        {
            // An offset of 0 means read from the current position, so records can be read back to
            // back. A non-zero offset seeks from the stream start, which means position 0 itself
            // cannot be requested through offset.
            if (offset != 0) br.BaseStream.Seek(offset, SeekOrigin.Begin);
            // Returns -1 at or past the end of the stream so a caller's read loop can stop.
            // Otherwise it reads 46 bytes and returns 0. A record cut short throws from a later
            // numeric read, because the last field is a 32-bit read.
            if (br.BaseStream.Position >= br.BaseStream.Length) return -1;

            // The raw 16-bit value is cast without checking, so an unrecognised number becomes an
            // undefined enum value and ObjType then reports Non.
            m_objCode = (MdxObjCodes)br.ReadInt16();
            m_objID = br.ReadInt32();

            m_fgCode = Encoder.GetString(br.ReadBytes(8));
            m_dbCode = Encoder.GetString(br.ReadBytes(8));

            m_elLabel = Encoder.GetString(br.ReadBytes(16));
            m_drawOrder = br.ReadInt16();
            m_isHidden = br.ReadInt16();
            m_height = br.ReadInt32();
            return 0;
        }

        /// <summary>
        /// データ書き込み
        /// </summary>
        /// <param name="bw"></param>
        /// <returns></returns>
        public abstract int Write(BinaryWriter bw);

        /// <summary>
        /// 基本データ書き込み
        /// </summary>
        /// <param name="bw"></param>
        /// <returns></returns>
        protected int WriteBase(BinaryWriter bw)
        {
            // Strings are written as encoded bytes, zero-padded or cut to the fixed widths that
            // ReadBase expects.
            bw.Write((short)m_objCode);
            // The ID is stored in 32 bits; values outside int range lose their upper bits. Attrs
            // are not written by this method.
            bw.Write((int)m_objID);

            bw.Write(ToFixedBytes(m_fgCode, 8));
            bw.Write(ToFixedBytes(m_dbCode, 8));

            bw.Write(ToFixedBytes(m_elLabel, 16));
            bw.Write(m_drawOrder);
            bw.Write(m_isHidden);
            bw.Write((int)m_height);

            return 0;
        }

        /// <summary>
        /// Uses the same padding rule as the header's helper: encode the string, then copy at most
        /// width bytes into a zero-filled array.
        /// </summary>
        private static byte[] ToFixedBytes(string s, int width)
        {
            byte[] dst = new byte[width];
            byte[] src = Encoder.GetBytes(s);
            Array.Copy(src, dst, Math.Min(src.Length, width));
            return dst;
        }

        /// <summary>文字エンコーダ</summary>
        public static Encoding Encoder = GIS.Localizer.CurrentEncoding;

    }

}
