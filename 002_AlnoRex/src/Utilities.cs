/*
 * Shared helpers and constants for map data. Byte codes name time, length, angle, text anchor and
 * text direction units, and the length and angle codes convert to rates and to names and back.
 * TimeUtil keeps times as whole seconds from a settable base. StrUtil reads and writes
 * zero-terminated strings through one shared encoding. PathUtil copies folders recursively, and
 * GeoObjFlags packs into one int which parts a map object carries. MapSource is the base for map
 * data sources: it gives each instance a rising ID, owns its layers, home view, markers and lazily
 * made buffers, and gives fallback behaviour for the virtual operations that derived sources
 * override.
 */
namespace AlnoRex
{
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

	/// <summary>
	/// TimeUtility の概要の説明です。
	/// </summary>
	public class TimeUnits 
	// 時間の単位（データはデフォルト単位で入力されるのでそのままで使用する）
	{
		/// <summary>
		/// The codes are not contiguous: 2 and 4 are unused, and nothing shown here converts
		/// between these codes.
		/// </summary>
		public const byte Second		= 1;
		public const byte Minute		= 3;
		public const byte Hour			= 5;
		public const byte Day			= 6;
		public const byte Month			= 7;
		public const byte Year			= 8;
		public const byte Default		= Second;
	}
	/// <summary>
	/// LengthUnit の概要の説明です。
	/// </summary>
	public class LengthUnits
	// 長さの単位（データはデフォルト単位で入力されるのでそのままで使用する）
	{
		public const byte mm01		= 1;
		public const byte mm		= 2;
		public const byte mm10		= 3;
		public const byte mm100		= 4;
		public const byte m			= 5;
		public const byte m10		= 6;
		public const byte m100		= 7;
		public const byte km		= 8;
		public const byte Default	= m;

		/// <summary>
		/// Returns the factor that turns a value in the given unit into meters; for example, 25 in
		/// mm10 gives 25 * 0.01 = 0.25 m.
		/// </summary>
		public static double GetRateToMeter(int unit) {
			switch(unit) {
				case mm01	: return 0.0001;
				case mm		: return 0.001;
				case mm10	: return 0.01;
				case mm100	: return 0.1;
				case m		: return 1;
				case m10	: return 10;
				case m100	: return 100;
				case km		: return 1000;
				// An unknown code fails an assertion in debug builds and is otherwise treated as
				// meters.
				default		: 
					Debug.Assert(false);
					return 1;
			}
		}
		public static string UnitToString(int unit) {
			switch(unit) {
				case mm01	: return "0.1mm";
				case mm		: return "mm";
				case mm10	: return "10mm";
				case mm100	: return "100mm";
				case m		: return "m";
				case m10	: return "10m";
				case m100	: return "100m";
				case km		: return "km";
				// Unknown codes give an empty string, while FromString falls back to m for any
				// name it does not know, so a round trip through an unknown code ends at m.
				default		: return "";
			}
		}
		public static byte FromString(string unit) {
			switch(unit) {
				case "0.1mm"	: return mm01;
				case "mm"		: return mm;
				case "10mm"		: return mm10;
				case "100mm"	: return mm100;
				case "m"		: return m;
				case "10m"		: return m10;
				case "100m"		: return m100;
				case "km"		: return km;
				default			: return m;
			}
		}
	}

	/// <summary>
	/// AngleUnits の概要の説明です。
	/// </summary>
	public class AngleUnits
	// 角度の単位（データはデフォルト単位で入力されるのでそのままで使用する）
	{
		public const byte Second00001	= 1;
		public const byte Second0001	= 2;
		public const byte Second001		= 3;
		public const byte Second01		= 4;
		public const byte Second		= 5;
		public const byte Second10		= 6;
		public const byte Minute		= 7;
		public const byte Minute10		= 8;
		public const byte Degree		= 9;
		public const byte Default		= Second0001;

		/// <summary>
		/// Returns the factor that turns a value in the given unit into arc seconds; for example,
		/// 90 in Degree gives 90 * 3600 = 324000.
		/// </summary>
		public static double GetRateToSecond(int unit) {
			switch(unit) {
				case Second00001: return 0.0001;
				case Second0001	: return 0.001;
				case Second001	: return 0.01;
				case Second01	: return 0.1;
				case Second		: return 1;
				case Second10	: return 10;
				case Minute		: return 60;
				case Minute10	: return 600;
				case Degree		: return 3600;
			}
			// Only reached for a code not handled above; it asserts and returns 1, which treats
			// the value as seconds.
			Debug.Assert(false);
			return 1;
		}
		public static string UnitToString(int unit) {
			switch(unit) {
				case Second00001: return "0.1msecond";
				case Second0001	: return "msecond";
				case Second001	: return "0.01second";
				case Second01	: return "0.1second";
				case Second		: return "second";
				case Second10	: return "10second";
				case Minute		: return "minute";
				case Minute10	: return "10minute";
				case Degree		: return "degree";
				default			: return "";
			}
		}
		public static byte FromString(string unit) {
			switch(unit) {
				case "0.1msecond"	: return Second00001;
				case "msecond"		: return Second0001;
				case "0.01second"	: return Second001;
				case "0.1second"	: return Second01;
				case "second"		: return Second;
				case "10second"		: return Second10;
				case "minute"		: return Minute;
				case "10minute"		: return Minute10;
				case "degree"		: return Degree;
				// An unknown name maps to Second0001, the same code as Default.
				default				: return Second0001;
			}
		}
	}

	/// <summary>
	/// 時間のユーティリティ
	/// </summary>
	public class TimeUtil
	{
		/// <summary>
		/// Seconds subtracted in TimeToTick and added back in TickToTime, so ticks count from the
		/// base time.
		/// </summary>
		private static long m_baseTick = 0;
		public static void SetBaseTime(DateTime t) {
			// Cleared first because TimeToTick subtracts the current base; this makes the new base
			// an absolute seconds count.
			m_baseTick = 0;
			m_baseTick = TimeToTick(t);
		}
		private const int TotalDaysOf400Years = 146097;
		private const int TotalDaysOf100Years = 36524;
		private const int TotalDaysOf4Years = 1461;
		private const int TotalDaysOf1Years = 365;
		/// <summary>
		/// Gregorian rule: 2000 and 2024 are leap years, 1900 is not.
		/// </summary>
		private static bool isLeapYear(long year) {
			return (year % 4 == 0 && year % 100 != 0)|| year % 400 == 0 ? true : false;
		}
		private static long GetDaysOfMonth(long year, long month) {
			long dayOfMonth = 31;
			if (month == 2) dayOfMonth = isLeapYear(year) ? 29 : 28;
			else if (month == 4 || month == 6 || month == 9 || month == 11) dayOfMonth = 30;
			return dayOfMonth;
		}
		/// <summary>
		/// The day count includes a fixed 366, so 1 January of year 1 yields 366 and 1 January 2001
		/// yields 5 * 146097 + 366 = 730851. TickToYMD removes the same 366.
		/// </summary>
		private static long GetTotalDays(DateTime t) {
			// 紀元1年1月1日からの通算の日数を算出する（1年１月１日は1日目）
			long totalDays =  (t.Year - 1) / 400 * TotalDaysOf400Years +
								(t.Year - 1) % 400 / 100 * TotalDaysOf100Years +
								(t.Year - 1) % 400 % 100 / 4 * TotalDaysOf4Years +
								(t.Year - 1) % 400 % 100 % 4 * TotalDaysOf1Years +
								t.DayOfYear -1 + 366;
			return totalDays;
		}
		private static void TickToYMD(long tick, ref long year, ref long month, ref long day) {
			// Removes the 366 offset added in GetTotalDays, so day 0 is 1 January of year 1.
			tick -= 366;
			long rest400 = tick % TotalDaysOf400Years;
			// The clamp to 3 keeps the 366th day of the last century, the final day of a 400-year
			// cycle, inside that century instead of spilling into a fifth one.
			long cycles100 = Math.Min(rest400 / TotalDaysOf100Years, 3);
			long rest100 = rest400 - cycles100 * TotalDaysOf100Years;
			long rest4 = rest100 % TotalDaysOf4Years;
			// The same clamp for the leap day at the end of a 4-year block: rest4 = 1460 gives
			// 1460/365 = 4, clamped to 3, and day = 1460 - 1095 + 1 = 366, which the month loop
			// turns into 31 December.
			long years1 = Math.Min(rest4 / TotalDaysOf1Years, 3);
			year =  400 * (tick / TotalDaysOf400Years) + 
					100 * cycles100 +
					4 * (rest100 / TotalDaysOf4Years) +
					years1 + 1;
			day = rest4 - years1 * TotalDaysOf1Years + 1;
			month = 1;
			long daysOfMonth = GetDaysOfMonth(year, month);
			// Subtracts month lengths in turn; for example, day 60 of a common year leaves 60 - 31
			// - 28 = 1, giving 1 March.
			while(day > daysOfMonth) {
				day -= daysOfMonth;
				month += 1;
				daysOfMonth = GetDaysOfMonth(year, month);
			}
		}
		public static long TimeToTick(DateTime t) {
			// Whole seconds only; sub-second parts of the DateTime are dropped.
			return (GetTotalDays(t) * 24 * 60 * 60 + t.Hour * 3600 + t.Minute * 60 + t.Second) - m_baseTick;
		}
		public static DateTime TickToTime(long tick) {
			tick += m_baseTick;
			long year = 0;
			long month = 0;
			long day = 0;
			// Splits the tick into whole days and seconds of the day; for example, 3725 leftover
			// seconds give 1 hour, 2 minutes and 5 seconds.
			long totalDays = tick / (1 * 24 * 60 * 60);
			TickToYMD(totalDays, ref year, ref month, ref day);
			long restTime = tick - totalDays * 24 * 60 * 60;
			long hour = restTime / 3600;
			long minute = restTime % 3600 / 60;
			long second = restTime % 3600 % 60;
			ReviseTime(ref year, ref month, ref day, ref hour, ref minute, ref second);

			return new DateTime((int)year, (int)month, (int)day, (int)hour, (int)minute, (int)second);
		}
		/// <summary>
		/// Applies at most one carry or borrow per field, working from seconds upward so a carry
		/// can pass on to the next field. Years below 1 are forced to 1 and assert.
		/// </summary>
		private static void ReviseTime(ref long year, ref long month, ref long day, 
										ref long hour, ref long minute, ref long second) {
			if (second == 60) {
				minute++;
				second = 0;
			}
			if (second < 0) {
				minute--;
				second += 60;
			}
			if (minute == 60) {
				hour += 1;
				minute = 0;
			}
			if(minute < 0) {
				hour = hour - 1;
				minute += 60;
			}
			if (hour == 24) {
				hour = 0;
				day += 1;
			} 
			if (hour < 0) {
				day -= 1;
				hour += 24;
			}
			long daysOfMonth = GetDaysOfMonth(year, month);
			if (day > daysOfMonth) {
				day -= daysOfMonth;
				month += 1;
			}
			if (day == 0) {
				month -= 1;
				day = GetDaysOfMonth(year, month);
			}
			if (day < 0) {
				month -= 1;
				day = GetDaysOfMonth(year, month) + day;
			}
			if (month > 12) {
				year += 1;
				month = 1;
			}
			if (month == 0) {
				year -= 1;
				month = 12;
			}
			if (month < 0) {
				year -= 1;
				month += 12;
			}
			if (year < 1) {
				year = 1;
				Debug.Assert(false);
			}
		}
	}

	/// <summary>
	/// 文字列ユーティリティ
	/// </summary>
	public class StrUtil
	{
		// utf8非サポート機器のために16bitコードを使うかどうかの設定
		public static Encoding Encoder = Encoding.GetEncoding("utf-8");

		// 文字列バイナリリーダ・ライタ
		private static byte[] buffer = null;

		/// <summary>
		/// Reads bytes until a zero byte and decodes them with Encoder, leaving the stream just
		/// past the terminator. The work buffer is static and reused across calls, so it only
		/// grows. If the stream ends before a zero byte, ReadByte throws.
		/// </summary>
		public static string ReadString(BinaryReader br) {
			// 作業バッファの確保
			if (buffer == null) buffer = new byte[1024];

			// 0終端までを読み込む
			long orgPosition = br.BaseStream.Position;
			for (int i = 0; ; i++) {
				// 作業バッファを超えた時にバッファ容量を増やす
				if (i >= buffer.Length) {	
					// Grows the buffer by 1024 bytes and copies over the bytes read so far.
					byte[] newBuffer = new byte[buffer.Length + 1024];
					for (int j = 0; j < buffer.Length; j++) newBuffer[j] = buffer[j];
					buffer = newBuffer;
				}

				buffer[i] = br.ReadByte();
				if (buffer[i] == 0) return Encoder.GetString(buffer, 0, i);
			}
		}
		/// <summary>
		/// Counts the terminator too, so "abc" in UTF-8 gives 4. A null string is written and
		/// counted as an empty string, which is the terminator alone.
		/// </summary>
		public static int GetWriteSize(string s) {
			// 書き込むバイト数を戻す
			if (s != null)	return Encoder.GetByteCount(s + "\0");
			else			return Encoder.GetByteCount("\0");
		}
		/// <summary>
		/// Must use the same Encoder as ReadString; otherwise the bytes would not decode back to
		/// the same text.
		/// </summary>
		public static void WriteString(BinaryWriter bw, string s) {
			//0終端で文字列を書き込む
			if (s != null)	bw.Write(Encoder.GetBytes(s + "\0"));
			else			bw.Write(Encoder.GetBytes("\0"));
		}
	}
	/// <summary>
	/// PathUtil の概要の説明です。
	/// </summary>
	public class PathUtil
	{
		/// <summary>
		/// Copies all files and subfolders, overwriting files that already exist. Folder attributes
		/// are copied only when the destination folder is newly created.
		/// </summary>
		public static void CopyDirectory( string srcFolder, string dstFolder)
		{
			if (!Directory.Exists(dstFolder)) {
				Directory.CreateDirectory(dstFolder);
				File.SetAttributes(dstFolder, File.GetAttributes(srcFolder));
			}
			// Adds a trailing separator so file names can be appended by plain string joining.
			if (dstFolder[dstFolder.Length - 1] != Path.DirectorySeparatorChar)
				dstFolder += Path.DirectorySeparatorChar;

			string[] files = Directory.GetFiles( srcFolder );
			foreach ( string file in files )
				File.Copy( file, dstFolder + Path.GetFileName( file ),true);

			string[] dirs = Directory.GetDirectories( srcFolder );
			foreach ( string dir in dirs )
				CopyDirectory( dir, dstFolder + Path.GetFileName( dir ) );
		}
	}
	/// <summary>
	/// TextUtil の概要の説明です。
	/// </summary>
	public class TextBasePosisions
	{
		/// <summary>
		/// Codes run across each row from left to right, starting at the bottom row, so 1 is
		/// bottom-left, 5 is the center and 9 is top-right.
		/// </summary>
		public const byte LeftBottom	= 1;
		public const byte CenterBottom	= 2;
		public const byte RightBottom	= 3;
		public const byte LeftCenter	= 4;
		public const byte Center		= 5;
		public const byte RightCenter	= 6;
		public const byte LeftTop		= 7;
		public const byte CenterTop		= 8;
		public const byte RightTop		= 9;
		public const byte Default		= Center;
	}
	public class TextFontDirections
	{
		public const byte Horizontal	= 0;
		public const byte Vertical		= 1;
		public const byte Default		= Horizontal;
	}
	public class GeoObjFlags
	{
		/// <summary>
		/// Each mask is a separate bit, so flags combine; for example, hasPoint plus hasText gives
		/// a Value of 32 | 128 = 160.
		/// </summary>
		private const int FlagsDeleteMask			=		1;
		private const int FlagsTimeSMask			=		2;
		private const int FlagsTimeEMask			=		4;
		private const int FlagsHeightMask			=		8;
		private const int FlagsHeightEachMask		=		16;
		private const int FlagsPointMask			=		32;
		private const int FlagsPointsMask			=		64;
		private const int FlagsTextMask				=		128;
		private const int FlagsContentsMask			=		256;
		private const int FlagsBasePosMask			=		512;
		private const int FlagsLinkIDMask			=		1024;
		private const int FlagsLinkCodeMask			=		2048;
		private const int FlagsDefault =		0;

		private int m_flags;
		public GeoObjFlags() {
			m_flags = 0;	//削除してｌデフォルトのフラグをセットする
		}
		public void Clear() {
			m_flags = 0;
		}
		/// <summary>
		/// The raw bits, used to store or restore the whole set at once.
		/// </summary>
		public int Value {
			get {return m_flags;}
			set {m_flags = value;}
		}
		public bool isDeleted {
			get {return (m_flags & FlagsDeleteMask) != 0;}
			// Setting true ORs in the bit; setting false ANDs with its complement, so the other
			// bits are kept.
			set {m_flags = value ? m_flags | FlagsDeleteMask : m_flags & ~FlagsDeleteMask;}
		}
		public bool hasTimeS{
			get {return (m_flags & FlagsTimeSMask) != 0;}
			set {m_flags = value ? m_flags | FlagsTimeSMask : m_flags & ~FlagsTimeSMask;}
		}
		public bool hasTimeE{
			get {return (m_flags & FlagsTimeEMask) != 0;}
			set {m_flags = value ? m_flags | FlagsTimeEMask : m_flags & ~FlagsTimeEMask;}
		}
		public bool hasHeight{
			get {return (m_flags & FlagsHeightMask) != 0;}
			set {m_flags = value ? m_flags | FlagsHeightMask : m_flags & ~FlagsHeightMask;}
		}
		public bool hasHeightEachPoint{
			get {return (m_flags & FlagsHeightEachMask) != 0;}
			set {m_flags = value ? m_flags | FlagsHeightEachMask : m_flags & ~FlagsHeightEachMask;}
		}
		public bool hasPoint{
			get {return (m_flags & FlagsPointMask) != 0;}
			set {m_flags = value ? m_flags | FlagsPointMask : m_flags & ~FlagsPointMask;}
		}
		public bool hasPoints{
			get {return (m_flags & FlagsPointsMask) != 0;}
			set {m_flags = value ? m_flags | FlagsPointsMask : m_flags & ~FlagsPointsMask;}
		}
		public bool hasText{
			get {return (m_flags & FlagsTextMask) != 0;}
			set {m_flags = value ? m_flags | FlagsTextMask : m_flags & ~FlagsTextMask;}
		}
		public bool hasContents{
			get {return (m_flags & FlagsContentsMask) != 0;}
			set {m_flags = value ? m_flags | FlagsContentsMask : m_flags & ~FlagsContentsMask;}
		}
		public bool hasBasePos{
			get {return (m_flags & FlagsBasePosMask) != 0;}
			set {m_flags = value ? m_flags | FlagsBasePosMask : m_flags & ~FlagsBasePosMask;}
		}
		public bool hasLinkID {
			get {return (m_flags & FlagsLinkIDMask) != 0;}
			set {m_flags = value ? m_flags | FlagsLinkIDMask : m_flags & ~FlagsLinkIDMask;}
		}
		public bool hasLinkCode{
			get {return (m_flags & FlagsLinkCodeMask) != 0;}
			set {m_flags = value ? m_flags | FlagsLinkCodeMask : m_flags & ~FlagsLinkCodeMask;}
		}
	}
	/// <summary>
	/// データソースを表すクラス
	/// 各種のファイルと対応する地図データを表すクラスはこれから派生させる
	/// 使われ方
	///		①　Mapコントロールを各種クラスへ変換：ファイルの入れ替え→変更があったときはMapSourceInfoTreeのみ レイヤの変更のみ
	///		②　MapSourceInfoTreeにあるノードを各種表示状態に変更→レイヤの変更のみ
	///		③　レイヤ構造にGeoObjects(レイヤ中のオブジェクト)を書きこむ
	///		④　描画（Mapコントロールで有効化されているレイヤのオブジェクトから描くものを選ぶ）
	/// </summary>
	[CLSCompliant(true)]
	public class MapSource
	{
		public delegate bool DrawGeoObjectEvent(object sender, GeoObject geoObj);
		public event MapDataChangedEvent MapDataChanged;

		public delegate void MapDataChangedEvent (object sender, GeoObjID id);

		/// <summary>
		/// Shared by all instances and never reset, so IDs start at 1 and rise with each
		/// construction.
		/// </summary>
		private static int m_lastMapID = 0;
		public MapSourceState MapState
		= new MapSourceState();
		public int MapProjectID = -1;
		public string MapProjectFile = "";
		public string MapName = "";
		public string MapFile = "";
		public string MapFolder = "";
		public AlnoRex.Coordinate.GeoCoord MapCoord = null;
		public bool Visible = true;
		public bool Pinned = false;
		public string LastError = "";

		public ArrayList CurrentLayerIDs = new ArrayList();
		/// <summary>
		/// Four values, all -1 until set.
		/// </summary>
		protected double[] m_mapBounds = new double[] {-1, -1, -1, -1};
		protected GeoLayers m_layers = new GeoLayers();
		protected ViewArea m_homeView = new ViewArea();
		private int m_mapID = -1;
		public double DrawMinScale = 0;
		public double DrawMaxScale = 0;
		public bool ShowContentsNode = true;
		private SelectBuffers m_selectBuffers = null;
		private WorkObjBuffer m_workObjBuffer = null;
		public AttrCustomDrawer AttrCustomDraw = null;
		private ArrayList m_markers = new ArrayList();
		public static Dictionary<string, AttrCustomDrawer> RegistedAttrCustomDrawers =new Dictionary<string, AttrCustomDrawer>();


		// Undo/Redoのためのトランザクション管理
		protected GeoTransactions Transactions = new GeoTransactions();

		public MapSource()
		{
			m_lastMapID++;
			m_mapID = m_lastMapID;
		}
		public int MapID {get {return m_mapID;}}
		public virtual int CurrentLayerID {
			set {;} get{return -1;}
		}

		// プロパティ群
		public GeoLayers Layers {
			get {return m_layers;}
		}
		public ViewArea HomeView {
			// Copies the given view into the held instance instead of replacing it, so the object
			// the getter returns stays the same.
			set { m_homeView.Copy(value); }
			get {return m_homeView;}
		}
		public double[] MapBounds{
			get {return m_mapBounds;}
		}
		public SelectBuffers SelectBuffers {
			get {
				// Made on first use and bound to this source.
				if (m_selectBuffers == null) m_selectBuffers = new SelectBuffers(this);
				return m_selectBuffers;
			}
		}
		public WorkObjBuffer WorkObjects {
			get {
				if (m_workObjBuffer == null) m_workObjBuffer = new WorkObjBuffer();
				return m_workObjBuffer;
			}
		}
		public ArrayList Markers {
			get {return m_markers;}
		}

		// マーカへの操作メソッド
		public int AddMarker(AlnoRex.Markers.GeoMarker marker) {
			m_markers.Add(marker);
			return m_markers.Count - 1;
		}
		/// <summary>
		/// Removes only the first entry that compares equal with ==; the marker is not disposed.
		/// </summary>
		public void RemoveMarker(AlnoRex.Markers.GeoMarker marker) {
			for (int i = 0; i < m_markers.Count; i++) {
				if ((AlnoRex.Markers.GeoMarker)m_markers[i] == marker) {
					m_markers.RemoveAt(i);
					break;
				}
			}
		}
		public void ClearMaker() {
			m_markers.Clear();
		}
		/// <summary>
		/// Returns the first marker with the given ID, or null if none has it.
		/// </summary>
		public AlnoRex.Markers.GeoMarker FindMarker(long id) 
		{
			foreach (AlnoRex.Markers.GeoMarker marker in m_markers)
				if (marker.ID == id) 
					return marker;
			return null;
		}

		/// <summary>
		/// マップを開く
		/// </summary>
		/// <param name="mapSourceFile"></param>
		/// <returns></returns>
		public virtual int Open(string mapSourceFile, MapOpenOptions options) {return -1;}
		/// <summary>
		/// Disposes each marker before emptying the list; overrides are expected to call this base.
		/// </summary>
		public virtual void Close() {
			foreach (AlnoRex.Markers.GeoMarker marker in this.Markers) marker.Dispose();
			this.Markers.Clear();
		}
		public virtual void SaveLegend() {}
		public virtual void SaveHomeView() 
		{
			// Fallback for sources that cannot store a home view: it only shows a message in the
			// UI language.
			string msg = GIS.IsLangJp ? "この地図データはホームビューを記憶できません。" 
										: "Home view cannot be saved to this map data.";
			MessageBox.Show(msg);
		}
		public virtual bool ChangeMapCoord()
		{
			string msg = GIS.IsLangJp ? "この地図データは座標系を変更できません。" 
										: "Coordination system cannot be changed for this map data.";
			MessageBox.Show(msg);
			// False tells the caller that the coordinate system was not changed.
			return false;
		}
		public virtual void Draw(MapRenderer renderer, Graphics g, double[] drawBounds){;}

		public virtual MapSourceNode CreateContentsNode() 
		{
			MapSourceNode node = new MapSourceNode();
			node.Checked = true;
			node.MapID = this.MapID;
			return node;
		}
		/// <summary>
		/// Puts the node at the given top across the full width, with the default height, and draws
		/// it.
		/// </summary>
		public virtual void DrawContentsNode(MapSourceNode node, Graphics g, int top, int width) {
			node.Bounds.X = 0;
			node.Bounds.Y = top;
			node.Bounds.Width = width;
			node.Bounds.Height = MapSourceNode.DefaultNodeHeight;
			node.DrawNode(g, null, null);
		}
		public virtual ContextMenuStrip GetContentsOperationMenu() {return null;}
		public virtual void OnContentsMouseClick(MapSourceNode node, MouseEventArgs e){;}
		public virtual void OnContentsMouseDoubleClick(MapSourceNode node, MouseEventArgs e){;}

		public virtual int Search(GeoSearchCondition condition) {return 0;}
		public virtual DataTable GetAttributeTable(bool isColumnOnly) {return null;}
		/// <summary>
		/// Lets derived sources raise MapDataChanged; nothing happens if there are no subscribers.
		/// </summary>
		protected void MapSourceDataChanged(GeoObjID id) {
			if (MapDataChanged != null) MapDataChanged(this, id);
		}
		public virtual void EditEntity() {
			bool isJp = GIS.IsLangJp;
			// Needs an active map view, because the guide is shown on MapView.ActiveMapView.
			MapView.ActiveMapView.ShowFlowGuide(isJp ? "要素編集" : "Edit entity" ,	
										isJp ? "このコンテンツは編集できません。" :
											"This content is not editable.");
		}
		public virtual void DeleteEntity() {
			bool isJp = GIS.IsLangJp;
			MapView.ActiveMapView.ShowFlowGuide(isJp ? "要素編集" : "Delete entity" ,	
										isJp ? "このコンテンツは編集できません。" :
											"This content is not editable.");
		}
		// トランザクション操作
		public void NewTransaction() {
			Transactions.NewTransaction();
		}
		/// <summary>
		/// One undo step may return several transactions, undone newest first, so an object changed
		/// twice in one step gets back its state before the step. Null means there is nothing to undo.
		/// </summary>
		public void Undo() {
			List<GeoTransaction> trs = Transactions.GetNextUndoTransactions();
			if (trs != null) {
				for (int i = trs.Count - 1; i >= 0; i--) UndoTransaction(trs[i]);
			}
		}
		/// <summary>
		/// Does nothing here; sources that keep transactions override it to reverse one change.
		/// </summary>
		protected virtual void UndoTransaction(GeoTransaction tr) {;}
		/// <summary>
		/// Several transactions may be returned, redone in the order they were made; null means
		/// there is nothing to redo.
		/// </summary>
		public void Redo() {
			List<GeoTransaction> trs = Transactions.GetNextRedoTransactions();
			if (trs != null) {
				foreach(GeoTransaction tr in trs) RedoTransaction(tr);
			}
		}
		protected virtual void RedoTransaction(GeoTransaction tr) {;}

		// 地図データ保存
		public virtual DialogResult SaveUI() { return DialogResult.OK; }
		/// <summary>
		/// -1 here signals that this source cannot save; the other object operations below use null
		/// or -1 in the same way.
		/// </summary>
		public virtual int Save(string filename) { return -1; }

		// 地物操作系
		public virtual GeoObject GetGeoObject(GeoObjID objID) {
			return null;
		}
		public virtual GeoObjID AddGeoObject(GeoObject geoObject) {
			return null;
		}
		public virtual int DeleteGeoObject(GeoObjID objID) {
			return -1;
		}
		public virtual int UpdateGeoObject(GeoObjID objID, GeoObject geoObject) {
			return -1;
		}

		public virtual void OnCurrentMap() { }
		public virtual void OnBackgroundMap() { }
	}
}
