/*
 * Reads and writes a binary geometry file made of a fixed header followed by records.
 * GeoFileHeader writes six 32-bit integers, two bytes and four doubles in a fixed order, 58 bytes
 * in all, and records the stream position after them as DataHead. GeoFileReader reads the header,
 * seeks to DataHead and passes its BinaryReader to each GeoObject's own Read. GeoFileWriter writes
 * a default header as a placeholder and lets records follow. On Close it seeks back to offset 0
 * and writes the header again, which works because the header length never changes.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace AlnoRex
{
	/// <summary>
	/// 図形データファイルのヘッダ
	/// </summary>
	public class GeoFileHeader
	{
		//ファイルタイプ
		int m_fileType;
		int m_version;
		//図形タイプ
		GeoObjTypes m_objType;
		//座標タイプ
		int m_coordType;
		//予備
		int m_reserve1;
		int m_reserve2;
		byte m_coordUnit;
		byte m_heightUnit;
		//囲み矩形
		double m_Xmin;
		double m_Ymin;
		double m_Xmax;
		double m_Ymax;
		//最初のデータの位置（図形データ中のCurrSeekPosで指定）
		long m_dataHead;
		/// <summary>コンストラクタ</summary>
		public GeoFileHeader() {
			Clear();
		}
		/// <summary>データをクリアする[ 0 にする ]</summary>
		public void Clear() {
			// Defaults are file type 1 and version 1, with everything else zero; the writer's
			// placeholder header uses these values.
			m_fileType = 1;
			m_version = 1;
			m_objType = GeoObjTypes.Non;
			m_coordType = 0;
			m_reserve1 = m_reserve2 = 0;
			m_coordUnit = 0;
			m_heightUnit = 0;
			m_Xmax = m_Ymax = m_Xmin = m_Ymin = 0.0;
			m_dataHead = 0;
		}
		/// <summary>コピー</summary>
		public void Copy(GeoFileHeader src) {
			m_fileType = src.m_fileType;
			m_version = src.m_version;
			m_objType = src.m_objType;
			m_coordType = src.m_coordType;
			m_reserve1 = src.m_reserve1;
			m_reserve2 = src.m_reserve2;
			m_coordUnit = src.m_coordUnit;
			m_heightUnit = src.m_heightUnit;

			m_Xmin = src.m_Xmin;
			m_Ymin = src.m_Ymin;
			m_Xmax = src.m_Xmax;
			m_Ymax = src.m_Ymax;
			m_dataHead = src.m_dataHead;
		}
		/// <summary>パラメータのみをコピー</summary>
		public void CopyParamOnly(GeoFileHeader src) {
			// Unlike Copy, this leaves file type, version and DataHead alone, so a header already
			// tied to a file keeps its own first-record position.
			m_objType = src.m_objType;
			m_coordType = src.m_coordType;
			m_reserve1 = src.m_reserve1;
			m_reserve2 = src.m_reserve2;
			m_coordUnit = src.m_coordUnit;
			m_heightUnit = src.m_heightUnit;

			m_Xmin = src.m_Xmin;
			m_Ymin = src.m_Ymin;
			m_Xmax = src.m_Xmax;
			m_Ymax = src.m_Ymax;
		}
		//---
		/// <summary>クローンを作成</summary>
		public GeoFileHeader Clone() {
			GeoFileHeader h = new GeoFileHeader();
			h.Copy(this);
			return h;
		}
		/// <summary>ファイルタイプ</summary>
		public int FileType {
			get { return m_fileType; }
			set { m_fileType = value; }
		}
		/// <summary>ファイルバージョン</summary>
		public int FileVersion {
			get { return m_version; }
			set { m_version = value; }
		}
		/// <summary>図形タイプ</summary>
		public GeoObjTypes GeoObjType {
			get { return m_objType; }
			set { m_objType = value; }
		}
		public byte CoordUnit {
			get { return m_coordUnit; }
			set { m_coordUnit = value; }
		}
		public byte HeightUnit {
			get { return m_heightUnit; }
			set { m_heightUnit = value; }
		}
		/// <summary>囲みサイズの X 最小値</summary>
		public double Xmin {
			get { return m_Xmin; }
			set { m_Xmin = value; }
		}
		/// <summary>囲みサイズの Y 最小値</summary>
		public double Ymin {
			get { return m_Ymin; }
			set { m_Ymin = value; }
		}
		/// <summary>囲みサイズの X 最大値</summary>
		public double Xmax {
			get { return m_Xmax; }
			set { m_Xmax = value; }
		}
		/// <summary>囲みサイズの Y 最大値</summary>
		public double Ymax {
			get { return m_Ymax; }
			set { m_Ymax = value; }
		}
		public long DataHead { get { return m_dataHead; } }
		/// <summary>ティック値を時刻に変換</summary>
		public DateTime TickToTime(long tick) {
			return TimeUtil.TickToTime(tick);
		}
		/// <summary>時刻をティック値に変換</summary>
		public long TimeToTick(DateTime dt) {
			return TimeUtil.TimeToTick(dt);
		}
		/// <summary>読み出し</summary>
		public bool Read ( BinaryReader r ) {
			// Field order and widths must match Write exactly; BinaryReader reads each value
			// little-endian.
			m_fileType = r.ReadInt32();
			m_version = r.ReadInt32();
			m_objType = (GeoObjTypes)r.ReadInt32();
			m_coordType = r.ReadInt32();
			m_reserve1 = r.ReadInt32();
			m_reserve2 = r.ReadInt32();
			m_coordUnit = r.ReadByte();
			m_heightUnit = r.ReadByte();
			m_Xmin = r.ReadDouble();
			m_Ymin = r.ReadDouble();
			m_Xmax = r.ReadDouble();
			m_Ymax = r.ReadDouble();
			// The position right after the header, which is 58 when the stream started at 0.
			m_dataHead = r.BaseStream.Position;
			return true;
		}
		/// <summary>書き出し</summary>
		public bool Write(BinaryWriter w) {
			w.Write(m_fileType);
			w.Write(m_version);
			w.Write((int)m_objType);
			w.Write(m_coordType);
			w.Write(m_reserve1);
			w.Write(m_reserve2);
			w.Write(m_coordUnit);
			w.Write(m_heightUnit);
			w.Write(m_Xmin);
			w.Write(m_Ymin);
			w.Write(m_Xmax);
			w.Write(m_Ymax);
			// Set after writing, so a header written at offset 0 points to where the records
			// begin.
			m_dataHead = w.BaseStream.Position;
			return true;
		}
	}
	/// <summary>
	/// 図形データファイルのリーダー
	/// </summary>
	public class GeoFileReader {

		private GeoFileHeader	m_header = null;
		private BinaryReader	m_reader = null;
		private bool			m_ready = false;
		private string			m_lastError = "";
		/// <summary>コンストラクタ</summary>
		/// <param name="filename">図形データファイル名</param>
		public GeoFileReader(string filename ) {
			if(!File.Exists(filename)) {
				// On a missing file the reader stays not ready and has no stream, and LastError
				// holds a Japanese or English message chosen by GIS.IsLangJp.
				bool isJp = GIS.IsLangJp;
				m_lastError = (isJp?"指定されたファイルは存在しません。": "File does not exist.");
				return;
			}
			// The file is opened read-only and stays open until Close.
			m_reader = new BinaryReader(
				new FileStream(filename, FileMode.Open, FileAccess.Read));
			this.m_header = new GeoFileHeader();
			// Header.Read always returns true, so any header that reads fully makes the reader
			// ready; a file shorter than the header throws from BinaryReader instead.
			m_ready = m_header.Read(m_reader);
			//データの開始位置に移動
			m_reader.BaseStream.Seek ( m_header.DataHead , SeekOrigin.Begin );
		}
		/// <summary>エラー</summary>
		public string LastError { get { return m_lastError; } }
		/// <summary>ヘッダ情報を返却</summary>
		public GeoFileHeader Header { get { return m_header; } }
		/// <summary>読み込み位置を取得</summary>
		public long CurrSeekPos { get { return m_ready ? m_reader.BaseStream.Position : 0; } }
		/// <summary>データを読み込む</summary>
		/// <param name="entity">エンティティ</param>
		public virtual int ReadEntity( GeoObject entity ) {
			// A position of 0 means "read from where the stream is now", so repeated calls read
			// records one after another.
			return ReadEntity(entity, 0);
		}
		/// <summary>データを読み込む</summary>
		/// <param name="entity">エンティティ</param>
		/// <param name="seekPos">シークポジション</param>
		public virtual int ReadEntity(GeoObject entity, long seekPos) {
			// Offset 0 cannot be sought to this way, which costs nothing because the header sits
			// there.
			if(seekPos>0)m_reader.BaseStream.Seek(seekPos, SeekOrigin.Begin);
			// Returns -1 when the reader is not ready or the entity is null; otherwise it returns
			// whatever the entity's Read returns.
			return (m_ready && entity !=null )? entity.Read(m_reader) : -1;
		}
		/// <summary>図形を返却</summary>
		public virtual GeoObject CreateGeoObject() {
			// The base class makes no object: a debug build stops at the assertion and a release
			// build returns null, so derived readers override this.
			Debug.Assert(false);
			return null;
		}
		/// <summary>終了処理</summary>
		public void Close () {
			this.m_header = null;
			// After Close, Header returns null and CurrSeekPos returns 0.
			if ( m_reader != null) { m_reader.Close();  m_reader = null; }
			m_ready = false;
		}
	}
	/// <summary>
	/// 座標配列データファイルのライター
	/// </summary>
	public class GeoFileWriter {

		protected GeoFileHeader	m_header = null;
		protected BinaryWriter	m_writer = null;
		protected bool			m_ready = false;
		private string			m_lastError = "";
		/// <summary>コンストラクタ</summary>
		/// <param name="filename">座標配列ファイル名</param>
		public GeoFileWriter (string filename) {
			// FileMode.Create truncates an existing file of the same name.
			m_writer = new BinaryWriter(
				new FileStream(filename, FileMode.Create, FileAccess.Write));
			m_header = new GeoFileHeader();
			// The placeholder header makes records start at the right offset; its values are
			// replaced when Close rewrites it.
			m_header.Write(m_writer);
			m_ready = true;
			//データの開始位置に移動
			m_writer.BaseStream.Seek ( m_header.DataHead , SeekOrigin.Begin );
		}
		/// <summary>エラー</summary>
		public string LastError { get { return m_lastError; } }
		/// <summary>ヘッダ</summary>
		public GeoFileHeader Header {
			get { return m_header; }
			// Copies into the header object the writer already owns, and Copy also takes the
			// source's DataHead.
			set { m_header.Copy(value); }
		}
		/// <summary>データを書き込む</summary>
		/// <param name="rec">図形レコード</param>
		public virtual int WriteRecord( GeoObject rec ) {
			// Returns -1 when the writer is closed or the record is null.
			return ( m_ready && rec != null ) ? rec.Write(m_writer) : -1;
		}
		/// <summary>終了処理</summary>
		public void Close () {
			if ( m_writer != null ) {
				// Rewrites the header at offset 0 with the values set since construction, such as
				// bounds assigned through Header. The length is the same, so the first record is
				// not overwritten.
				m_writer.BaseStream.Seek ( 0 , SeekOrigin.Begin );
				m_header.Write ( m_writer );

				m_writer.Flush(); m_writer.Close(); 
				m_writer = null; 
			}
			// Header is null after Close, so any header values must be set before closing.
			this.m_header = null;
			m_ready = false;
		}
	}
}
