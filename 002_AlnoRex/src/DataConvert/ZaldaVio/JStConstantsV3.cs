/*
 * Holds the shared constants for reading and writing these map data files: file-type codes, unit
 * codes, coordinate-system codes, text base positions, error codes and a shared UTF-8 encoding.
 * The nested classes only group related values, and several of them set a Default member.
 * GetObjFileConstants maps a file-type byte to an object that reports that type's extension,
 * header string and major/minor version. It builds its lookup table on the first call and keeps it
 * in a static field, so every later call returns the same instances.
 */
using System;
using System.Collections;
using System.Text;

namespace AlnoRex.DataConvert.ZaldaVio
{
	/// <summary>
	/// JStConstants, JSTRefDefinition, GrmCtrlDefinition を参考にして設計した。
	/// </summary>
	public class JStConstantsV3
	{
		public JStConstantsV3()
		{
		}

		/// <summary>
		/// Lookup table from a boxed FileType byte to its IJStObjFileConstants instance. It stays
		/// null until the first GetObjFileConstants call fills it.
		/// </summary>
		static private Hashtable objFileConstants = null;
		/// <summary>
		/// Shared UTF-8 Encoding object, held in a static field so every caller uses the same
		/// instance.
		/// </summary>
		static public Encoding Encoder = Encoding.GetEncoding("utf-8");

		// ************************************************
		#region Constants
		// ************************************************
		public class FileType
		{
			/// <summary>
			/// Type codes used as keys in GetObjFileConstants. Unknown (also Default) has no entry
			/// there, so looking it up returns null.
			/// </summary>
			public const Byte Unknown = (Byte)0x00;
			public const Byte Ent = (Byte)0x01;
			public const Byte Cnt = (Byte)0x02;
			public const Byte Str = (Byte)0x03;
			public const Byte Sym = (Byte)0x04;
			public const Byte Mmd = (Byte)0x05;
			public const Byte Img = (Byte)0x06;

			public const Byte Default = Unknown;
		}

		/// <summary>
		/// Category numbers fit in a signed 16-bit range. Contents use 1–20000 and base maps use
		/// 20001–32767, so the two ranges touch without overlapping and together fill the whole
		/// system range.
		/// </summary>
		public const int SystemCategoryMin = 1;
		public const int SystemCategoryMax = 32767;
		public const int ContentsCategoryMin = SystemCategoryMin;
		public const int ContentsCategoryMax = 20000;
		public const int BaseMapCategoryMin = ContentsCategoryMax + 1;
		public const int BaseMapCategoryMax = SystemCategoryMax;
	
		// バイトオーダー
		public class Endian
		{
			/// <summary>
			/// Byte-order markers are the ASCII letters 'L' and 'B', each in an upper-case and a
			/// lower-case form. Default is the lower-case little-endian form.
			/// </summary>
			public const Byte LITTLE = (Byte)'L';
			public const Byte littleD = (Byte)'l';
			public const Byte BIG = (Byte)'B';
			public const Byte bigD = (Byte)'b';

			public const Byte Default = littleD;
		}

		// 時間単位
		public class TimeUnits
		{
			/// <summary>
			/// Codes run from 1 (one second) to 8 (one year) in order of growing span. Code 0 is
			/// not assigned.
			/// </summary>
			public const byte Second = 1;
			public const byte TenSeconds = 2;
			public const byte Minute = 3;
			public const byte TenMinutes = 4;
			public const byte Hour = 5;
			public const byte Day = 6;
			public const byte Month = 7;
			public const byte Year = 8;

			public const byte Default = Second;
		}

		public const int MaxTimeBytes = 24;
		/// <summary>
		/// Limits for time values stored as signed 16-, 32- and 48-bit integers.
		/// </summary>
		public const short TimeMin16 = short.MinValue;		// -32768;
		public const short TimeMax16 = short.MaxValue;		// 32767;
		public const int TimeMin32 = int.MinValue;			// -2147483648;
		public const int TimeMax32 = int.MaxValue;			// 2147483647;
		/// <summary>
		/// The 48-bit bounds equal -2^47 and 2^47-1, the range of a signed 48-bit integer.
		/// </summary>
		public const long TimeMin48 = -140737488355328L;
		public const long TimeMax48 = 140737488355327L;

		/// <summary>
		/// 時間単位と上限値
		/// </summary>
		public class TimeLimits
		{
			/// <summary>
			/// JSC_UNLIMITED uses -1 as an "unlimited" marker, and JSC_MINTIME puts the lower bound
			/// of a time value at 0.
			/// </summary>
			public const double JSC_UNLIMITED		= -1;						// 無限
			public const double JSC_MINTIME			= 0;						// 時刻の最小値
			public const double JSC_MAXTIME			= 3.15569519999e+11;			// 時刻の最大値
		}

		/// <summary>
		/// Uses the same -1 marker as JSC_UNLIMITED, but as a long to match the long display times.
		/// </summary>
		public const long PermanentTime = -1;	// 永久表示

		// 長さの単位
		public class LengthUnits
		{
			/// <summary>
			/// Each code step is ten times the previous unit. For example, code 5 (1 m) is 10^4 ×
			/// code 1 (0.1 mm), and code 8 is 1 km.
			/// </summary>
			public const Byte mm01 = (Byte)1;	// 0.1mm
			public const Byte mm = (Byte)2;		// 1mm
			public const Byte mm10 = (Byte)3;	// 10mm
			public const Byte mm100 = (Byte)4;	// 100mm
			public const Byte m = (Byte)5;		// 1m
			public const Byte m10 = (Byte)6;	// 10m
			public const Byte m100 = (Byte)7;	// 100m
			public const Byte km = (Byte)8;		// 1km

			public const Byte Default = mm;
		}

		// 角度の単位
		public class AngleUnits
		{
			/// <summary>
			/// Codes grow from 1/10000 second (1) to a degree (9). Most steps are ×10, but
			/// Second10→Minute and Minute10→Degree are each ×6.
			/// </summary>
			public const Byte Second00001 = (Byte)1;	// 秒の 1/10000
			public const Byte Second0001 = (Byte)2;	// 秒の 1/1000
			public const Byte Second001 = (Byte)3;		// 秒の 1/100
			public const Byte Second01 = (Byte)4;		// 秒の 1/10
			public const Byte Second = (Byte)5;		// 秒
			public const Byte Second10 = (Byte)6;		// 秒の 10倍
			public const Byte Minute = (Byte)7;		// 分
			public const Byte Minute10 = (Byte)8;		// 分の 10倍
			public const Byte Degree = (Byte)9;		// 度

			public const Byte Default = Second0001;
		}

		// 座標系
		public class JStCoordinates
		{
			/// <summary>
			/// Geodetic systems are offsets from 0x01000000. JSC_COORDJAPAN and JSC_COORDWORLD are
			/// +1 and +2, and JSC_COORDUSER works out to 0x01ffffff.
			/// </summary>
			public const int JSC_COORDSYSTEM			= 0x01000000;	// 座標系 (0x01000000 〜 0x01ffefff)
			public const int JSC_COORDJAPAN				= JSC_COORDSYSTEM + 1;		// 日本測地系
			public const int JSC_COORDWORLD				= JSC_COORDSYSTEM + 2;		// 世界測地系
			public const int JSC_COORDUSER				= JSC_COORDSYSTEM + 0x0ffffff;		// ユーザ定義座標系

			/// <summary>
			/// Plane-rectangular zones are offsets from the 0x11000100 base. Zones I–IX are +1
			/// through +9.
			/// </summary>
			public const int JSC_COORD19				= 0x11000100;	//　平面直角座標系
			public const int JSC_COORD19_1				= JSC_COORD19 + 1;			// 平面直角座標系I
			public const int JSC_COORD19_2				= JSC_COORD19 + 2;			// 平面直角座標系II
			public const int JSC_COORD19_3				= JSC_COORD19 + 3;			// 平面直角座標系III
			public const int JSC_COORD19_4				= JSC_COORD19 + 4;			// 平面直角座標系IV
			public const int JSC_COORD19_5				= JSC_COORD19 + 5;			// 平面直角座標系V
			public const int JSC_COORD19_6				= JSC_COORD19 + 6;			// 平面直角座標系VI
			public const int JSC_COORD19_7				= JSC_COORD19 + 7;			// 平面直角座標系VII
			public const int JSC_COORD19_8				= JSC_COORD19 + 8;			// 平面直角座標系VIII
			public const int JSC_COORD19_9				= JSC_COORD19 + 9;			// 平面直角座標系IX
			/// <summary>
			/// From zone X on, the offset is the zone number's decimal digits read as hex: zone 10
			/// → +0x10 (16), and zone 19 → +0x19 (25).
			/// </summary>
			public const int JSC_COORD19_10				= JSC_COORD19 + 16;			// 平面直角座標系X
			public const int JSC_COORD19_11				= JSC_COORD19 + 17;			// 平面直角座標系XI
			public const int JSC_COORD19_12				= JSC_COORD19 + 18;			// 平面直角座標系XII
			public const int JSC_COORD19_13				= JSC_COORD19 + 19;			// 平面直角座標系XIII
			public const int JSC_COORD19_14				= JSC_COORD19 + 20;			// 平面直角座標系XIV
			public const int JSC_COORD19_15				= JSC_COORD19 + 21;			// 平面直角座標系XV
			public const int JSC_COORD19_16				= JSC_COORD19 + 22;			// 平面直角座標系XVI
			public const int JSC_COORD19_17				= JSC_COORD19 + 23;			// 平面直角座標系XVII
			public const int JSC_COORD19_18				= JSC_COORD19 + 24;			// 平面直角座標系XVIII
			public const int JSC_COORD19_19				= JSC_COORD19 + 25;			// 平面直角座標系XIX

			/// <summary>
			/// Uses the same per-zone offsets as JSC_COORD19, starting from the separate base
			/// 0x11000200.
			/// </summary>
			public const int JSC_COORD19J				= 0x11000200;	//　現在測地系による平面直角座標系
			public const int JSC_COORD19J_1				= JSC_COORD19J + 1;			// 平面直角座標系I
			public const int JSC_COORD19J_2				= JSC_COORD19J + 2;			// 平面直角座標系II
			public const int JSC_COORD19J_3				= JSC_COORD19J + 3;			// 平面直角座標系III
			public const int JSC_COORD19J_4				= JSC_COORD19J + 4;			// 平面直角座標系IV
			public const int JSC_COORD19J_5				= JSC_COORD19J + 5;			// 平面直角座標系V
			public const int JSC_COORD19J_6				= JSC_COORD19J + 6;			// 平面直角座標系VI
			public const int JSC_COORD19J_7				= JSC_COORD19J + 7;			// 平面直角座標系VII
			public const int JSC_COORD19J_8				= JSC_COORD19J + 8;			// 平面直角座標系VIII
			public const int JSC_COORD19J_9				= JSC_COORD19J + 9;			// 平面直角座標系IX
			public const int JSC_COORD19J_10			= JSC_COORD19J + 16;		// 平面直角座標系X
			public const int JSC_COORD19J_11			= JSC_COORD19J + 17;		// 平面直角座標系XI
			public const int JSC_COORD19J_12			= JSC_COORD19J + 18;		// 平面直角座標系XII
			public const int JSC_COORD19J_13			= JSC_COORD19J + 19;		// 平面直角座標系XIII
			public const int JSC_COORD19J_14			= JSC_COORD19J + 20;		// 平面直角座標系XIV
			public const int JSC_COORD19J_15			= JSC_COORD19J + 21;		// 平面直角座標系XV
			public const int JSC_COORD19J_16			= JSC_COORD19J + 22;		// 平面直角座標系XVI
			public const int JSC_COORD19J_17			= JSC_COORD19J + 23;		// 平面直角座標系XVII
			public const int JSC_COORD19J_18			= JSC_COORD19J + 24;		// 平面直角座標系XVIII
			public const int JSC_COORD19J_19			= JSC_COORD19J + 25;		// 平面直角座標系XIX

			public const int JSC_COORD19USER			= 0x1fffffff;		// ユーザ定義平面直角座標系

			//以下 2000.09.22
			public const int JSC_COORDMESH1				= 0x21100000;	// 第１次地域メッシュ 
			/// <summary>
			/// The four mesh levels differ only in the third hex digit (0x211…, 0x212…, 0x213…,
			/// 0x214…). The cubic mesh has its own 0x31000000 prefix.
			/// </summary>
			public const int JSC_COORDMESH2				= 0x21200000;	// 第２次地域メッシュ
			public const int JSC_COORDMESH3				= 0x21300000;	// 第３次地域メッシュ
			public const int JSC_COORDMESH4				= 0x21400000;	// 第４次地域メッシュ
			public const int JSC_COORDCUBIC				= 0x31000000;	// キュービックメッシュ

			/// <summary>
			/// Default coordinate system is the Japanese geodetic code, 0x01000001.
			/// </summary>
			public const int Default = JSC_COORDJAPAN;
		}

		// ベースポジション
		public class BasePos
		{
			/// <summary>
			/// Positions form a 3×3 grid numbered from the bottom row upward: value = column + 3 ×
			/// row + 1. For example, LeftTop = 0 + 3×2 + 1 = 7. All nine values fit in the low four
			/// bits that GeoObject.TextBasePos keeps.
			/// </summary>
			public const short LeftBottom		= 0x01;
			public const short CenterBottom		= 0x02;
			public const short RightBottom		= 0x03;
			public const short LeftCenter		= 0x04;
			public const short Center			= 0x05;
			public const short RightCenter		= 0x06;
			public const short LeftTop			= 0x07;
			public const short CenterTop		= 0x08;
			public const short RightTop			= 0x09;

			public const short Default = Center;
		}

		// ベースの方向
		public class BaseDir
		{
			/// <summary>
			/// The values 0 and 1 match what GeoObject.TextFontDir returns from bit 0x10 of the
			/// packed base-position byte.
			/// </summary>
			public const short Horizontal		= 0x00;	// 横
			public const short Vertical			= 0x01;	// 縦

			public const short Default = Horizontal;
		}

		/// <summary>
		/// 宣言部
		/// </summary>
		public class ErrorCodes
		{
			/// <summary>
			/// Zero means success and every failure is negative. The -1001 to -1015 codes cover
			/// directory, dataset, ENT and data-definition files, and -1101/-1102 cover MAP files.
			/// </summary>
			public const int ST_SUCCEED =				0;			//正常終了
			public const int EST_COMMON =				-1;			//STIMS共通エラー

			public const int EST_NOTREEFILE =			-1001;		//ディレクトリファイルではない
			public const int EST_NOTTREEFILE =			-1002;		//ディレクトリファイルではない
			public const int EST_NOCOMPATIBLETREEFILE =	-1003;		//ディレクトリファイルの形式が違う
			public const int EST_INVALIDOPENMODE =		-1004;		//ディレクトリファイルのオープンモードが不正
			public const int EST_EXISTSAMETREEFILE =	-1005;		//ディレクトリファイルのパスが重複している
			public const int EST_CREATETREEFILE =		-1006;		//ディレクトリファイルの生成に失敗した
			public const int EST_OPENEDOTHERDATASET =	-1007;		//既に他のデータセットファイルが開かれている
			public const int EST_OPENDATASET =			-1008;		//データセットファイルのオープンに失敗した
			public const int EST_NOTDATASET =			-1009;		//データセットファイルではない
			public const int EST_CREATEENTFILE =		-1010;		//ENTファイルの生成に失敗した
			public const int EST_OPENEDOTHERENTFILE =	-1011;		//既に他のENTファイルが開かれている
			public const int EST_OPENENTFILE =			-1012;		//ENTファイルのオープンに失敗した
			public const int EST_ENTFORMAT =			-1013;		//ENTファイルの形式が違う
			public const int EST_OPENSDF =				-1014;		//データ定義ファイルのオープン失敗
			public const int EST_SDFFORMAT =			-1015;		//データ定義ファイルの形式が違う
			public const int EST_OPENMAPFILE =			-1101;		//MAPファイルのオープン失敗
			public const int EST_MAPFORMAT =			-1102;		//MAPファイルの形式が違う

		}
		#endregion

		// ************************************************
		#region StimsObjFile
		// ************************************************
		public interface IJStObjFileConstants
		{
			/// <summary>
			/// Per-file-type values that describe an object file: its extension, its header text
			/// and its format version.
			/// </summary>
			string Ext		{get;}
			string HeaderString {get;}
			byte MajorVersion {get;}
			byte MinorVersion {get;}
		}

		/// <summary>
		/// Returns the shared constants object for fileType, or null when the byte has no entry,
		/// such as FileType.Unknown. The table is built only when objFileConstants is still null.
		/// </summary>
		public static IJStObjFileConstants GetObjFileConstants(byte fileType)
		{
			if(objFileConstants == null)
			{
				objFileConstants = new Hashtable();

				// Six entries, one for each non-Unknown FileType code. The keys are boxed bytes,
				// which match the boxed byte parameter used for the lookup.
				objFileConstants[FileType.Ent] = new Ent();
				objFileConstants[FileType.Cnt] = new Cnt();
				objFileConstants[FileType.Str] = new Str();
				objFileConstants[FileType.Sym] = new Sym();
				objFileConstants[FileType.Mmd] = new Mmd();
				objFileConstants[FileType.Img] = new Img();
			}

			// Hashtable's indexer returns null for a missing key, and casting null to the
			// interface also gives null.
			return (IJStObjFileConstants)objFileConstants[fileType];
		}
		// ************************************************
		#region Ent Class
		public class Ent : IJStObjFileConstants
		{
			/// <summary>
			/// Entity files: ".ent" extension, "STIMS_ENTITY" header, version 3.1.
			/// </summary>
			public string Ext {
				get {return ".ent";}
			}

			public string HeaderString {
				get {return "STIMS_ENTITY";}
			}

			public byte MajorVersion {
				get {return 3;}
			}
			public byte MinorVersion {
				get {return 1;}
			}
		}
		#endregion
		// ************************************************
		#region Str Class
		public class Str : IJStObjFileConstants
		{
			/// <summary>
			/// String files: ".str" extension, "STIMS_STRING" header, version 3.1.
			/// </summary>
			public string Ext {
				get {return ".str";}
			}

			public string HeaderString {
				get {return "STIMS_STRING";}
			}

			public byte MajorVersion {
				get {return 3;}
			}
			public byte MinorVersion {
				get {return 1;}
			}
		}
		#endregion
		// ************************************************
		#region Sym Class
		public class Sym : IJStObjFileConstants
		{
			/// <summary>
			/// Symbol files: ".sym" extension, "STIMS_SYMBOL" header, version 3.1.
			/// </summary>
			public string Ext {
				get {return ".sym";}
			}

			public string HeaderString {
				get {return "STIMS_SYMBOL";}
			}

			public byte MajorVersion {
				get {return 3;}
			}
			public byte MinorVersion {
				get {return 1;}
			}
		}
		#endregion
		// ************************************************
		#region Mmd Class
		public class Mmd : IJStObjFileConstants
		{
			/// <summary>
			/// Multimedia files: ".mmd" extension, "STIMS_MULTIMEDIA" header, version 3.1.
			/// </summary>
			public string Ext {
				get {return ".mmd";}
			}

			public string HeaderString {
				get {return "STIMS_MULTIMEDIA";}
			}

			public byte MajorVersion {
				get {return 3;}
			}
			public byte MinorVersion {
				get {return 1;}
			}
		}
		#endregion
		// ************************************************
		#region Cnt Class
		public class Cnt : IJStObjFileConstants
		{
			/// <summary>
			/// Connector files: ".cnt" extension, "STIMS_CONNECTOR" header, version 3.1.
			/// </summary>
			public string Ext {
				get {return ".cnt";}
			}

			public string HeaderString {
				get {return "STIMS_CONNECTOR";}
			}

			public byte MajorVersion {
				get {return 3;}
			}
			public byte MinorVersion {
				get {return 1;}
			}
		}
		#endregion
		// ************************************************
		#region Img Class
		public class Img : IJStObjFileConstants
		{
			/// <summary>
			/// Picture files: ".img" extension, "STIMS_PICTURE" header, version 3.1.
			/// </summary>
			public string Ext {
				get {return ".img";}
			}

			public string HeaderString {
				get {return "STIMS_PICTURE";}
			}

			public byte MajorVersion {
				get {return 3;}
			}
			public byte MinorVersion {
				get {return 1;}
			}
		}
		#endregion
		#endregion
	}
}
