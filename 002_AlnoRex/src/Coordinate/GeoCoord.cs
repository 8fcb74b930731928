/*
 * Describes a coordinate system as a kind, a zone number and a unit. It turns that into display
 * text, position text, a "kind,zone,unit" save string and a numeric coord code. The static tables
 * ctCoords, ctNames, ctJpNames and ctEnNames run in parallel, so index i in each refers to the
 * same kind. A kind missing from ctCoords falls back to its enum name or number. Create picks
 * metres for plane kinds and degrees otherwise, and the Enum methods build selection lists with
 * zoned kinds expanded to zones 1..N. FromString and FromStringOldVer read back what
 * ToFileSaveString and ToOldVerCoord produce.
 */
using System;
using System.Collections.Generic;

namespace AlnoRex.Coordinate
{
	/// <summary>
	/// 座標系（座標系の種類、系番号、単位）
	/// </summary>
	/// <remarks>
	/// 系番号0は平面直角座標系・UTMでは任意原点（GeoTransratorに原点を渡す）を表す。
	/// </remarks>
	public class GeoCoord
	{
		private GeoCoordTypes m_coord = GeoCoordTypes.Unknown;
		private int m_zone = 0;
		private Units m_unit = Units.Unknown;

		// 選択できる座標系（表示順）とファイル保存名、表示名
		private static readonly GeoCoordTypes[] ctCoords = {
			GeoCoordTypes.WGS84, GeoCoordTypes.WorldJGD2000, GeoCoordTypes.TokyoDatum,
			GeoCoordTypes.Japan19W, GeoCoordTypes.Japan19J, GeoCoordTypes.UTM, GeoCoordTypes.GTM };
		/// <summary>
		/// Must keep the same length and order as ctCoords, because a single IndexOf result indexes
		/// all of these arrays.
		/// </summary>
		private static readonly string[] ctNames = {
			"WGS84", "WorldJGD2000", "TokyoDatum", "Japan19W", "Japan19J", "UTM", "GTM" };
		private static readonly string[] ctJpNames = {
			"WGS84緯度経度", "世界測地系(測地成果2000) 緯度経度", "日本測地系 緯度経度",
			"平面直角座標系（19座標系）", "旧平面直角座標系（19座標系）", "UTM", "GTM (Gabon Transverse Mercator)" };
		private static readonly string[] ctEnNames = {
			"WGS84", "JGD2000", "Tokyo datum",
			"TokyoXY(JGD2000)", "TokyoXY(Tokyo datum)", "UTM", "GTM (Gabon Transverse Mercator)" };

		// 旧版のコードでUTMの系番号に加える値（GTM=1001と重ならないように）
		private const int ctOldVerUtmBase = 1100;

		#region ○初期化、生成
		public GeoCoord(GeoCoordTypes coord, Units unit) : this(coord, 0, unit) {
		}
		public GeoCoord(GeoCoordTypes coord, int zone, Units unit) {
			m_coord = coord;
			m_zone = zone;
			m_unit = unit;
		}
		// 既定の単位（平面はメートル、経緯度は度）で作成
		internal static GeoCoord Create(GeoCoordTypes coord, int zone) {
			// Starts in degrees and switches to metres for the four plane kinds.
			GeoCoord gc = new GeoCoord(coord, zone, Units.Degree);
			if (gc.IsPlaneCoord) gc.m_unit = Units.m;
			return gc;
		}
		public GeoCoord Clone() {
			return new GeoCoord(m_coord, m_zone, m_unit);
		}
		public void Copy(GeoCoord src) {
			m_coord = src.m_coord;
			m_zone = src.m_zone;
			m_unit = src.m_unit;
		}
		#endregion

		#region ○プロパティ
		public GeoCoordTypes Coord {
			get { return m_coord; }
		}
		public int Zone {
			get { return m_zone; }
			set { m_zone = value; }
		}
		public Units Unit {
			get { return m_unit; }
			set { m_unit = value; }
		}
		public bool IsPlaneCoord {
			get {
				return m_coord == GeoCoordTypes.Japan19W || m_coord == GeoCoordTypes.Japan19J ||
					m_coord == GeoCoordTypes.UTM || m_coord == GeoCoordTypes.GTM;
			}
		}
		// 平面座標はX(北方向)とY(東方向)を画面の縦横と入れ替える
		public bool IsAxisSwap {
			get { return IsPlaneCoord; }
		}
		public bool HaveZones {
			get { return ZoneCount(m_coord) > 0; }
		}
		private static int ZoneCount(GeoCoordTypes coord) {
			// A count of 0 means the kind has no zones, which makes HaveZones false.
			if (coord == GeoCoordTypes.Japan19W || coord == GeoCoordTypes.Japan19J) return 19;
			if (coord == GeoCoordTypes.UTM) return 60;
			return 0;
		}
		#endregion

		#region ○列挙
		public static GeoCoord[] EnumUsableCoords() {
			GeoCoord[] coords = new GeoCoord[ctCoords.Length];
			for (int i = 0; i < ctCoords.Length; i++)
				coords[i] = Create(ctCoords[i], 0);
			return coords;
		}
		public static GeoCoord[] EnumCoordZones(GeoCoordTypes coord) {
			// Zones are numbered from 1. Zone 0 is never listed here.
			GeoCoord[] zones = new GeoCoord[ZoneCount(coord)];
			for (int i = 0; i < zones.Length; i++)
				zones[i] = Create(coord, i + 1);
			return zones;
		}
		// 系番号を持つ座標系は系ごとに展開する
		public static GeoCoord[] EnumUsableCoordsWithZones() {
			List<GeoCoord> list = new List<GeoCoord>();
			foreach (GeoCoord coord in EnumUsableCoords()) {
				// For example, Japan19W expands into nineteen entries for zones 1–19 in place of
				// the single zone-0 entry.
				if (coord.HaveZones) list.AddRange(EnumCoordZones(coord.Coord));
				else list.Add(coord);
			}
			return list.ToArray();
		}
		#endregion

		#region ○文字列化
		public string ToDisplayString(bool jp) {
			int i = Array.IndexOf(ctCoords, m_coord);
			string name = (i < 0) ? m_coord.ToString() : (jp ? ctJpNames[i] : ctEnNames[i]);
			// The suffix appears only for zoned kinds with a zone above 0. For example, Japan19W
			// zone 9 in English gives "TokyoXY(JGD2000) Zone 9".
			if (HaveZones && m_zone > 0) name += jp ? " " + m_zone + "系" : " Zone " + m_zone;
			return name;
		}
		/// <summary>
		/// 座標値の表示文字列。平面は{X, Y}(メートル)、経緯度は{緯度, 経度}(度分秒)
		/// </summary>
		public string[] ToPositionString(bool jp, double x, double y) {
			if (IsPlaneCoord) {
				// Plane values are scaled to metres by the unit's rate and shown with two
				// decimals.
				double rate = UnitUtil.GetRateToMeter(m_unit);
				return new string[] { string.Format("X: {0:F2}m", x * rate), string.Format("Y: {0:F2}m", y * rate) };
			}
			// Angles are scaled to seconds. y is latitude and x is longitude, so latitude comes
			// first in the result.
			double sec = UnitUtil.GetRateToSecond(m_unit);
			return new string[] {
				ToDmsString(y * sec, jp ? "北緯" : "N", jp ? "南緯" : "S"),
				ToDmsString(x * sec, jp ? "東経" : "E", jp ? "西経" : "W") };
		}
		private static string ToDmsString(double second, string plus, string minus) {
			// 0.01秒単位で丸めてから度分秒に分ける（59.999秒が60秒と表示されないように）
			long cs = (long)Math.Round(Math.Abs(second) * 100);
			// Example: 3723.456 s rounds to cs = 372346, which gives 372346/360000 = 1°, 62 % 60 =
			// 2' and 346/100 = 3.46", so the text is "N 1°02'03.46"". The hemisphere word comes
			// from the sign of the unrounded value.
			return string.Format("{0} {1}°{2:00}'{3:00.00}\"", (second < 0) ? minus : plus,
				cs / 360000, cs / 6000 % 60, (cs % 6000) / 100.0);
		}

		// "座標系,系番号,単位"（例: "Japan19W,9,m"）。FromStringで読み戻す
		public string ToFileSaveString() {
			int i = Array.IndexOf(ctCoords, m_coord);
			// A kind missing from the table is saved as its integer value; Enum.Parse in
			// FromString also accepts numeric strings, so it reads back.
			string name = (i < 0) ? ((int)m_coord).ToString() : ctNames[i];
			return name + "," + m_zone + "," + UnitUtil.ToFileSaveString(m_unit);
		}
		public override string ToString() {
			return ToFileSaveString();
		}
		// 読めない文字列ではnullを返す
		public static GeoCoord FromString(string str) {
			try {
				string[] vals = str.Split(',');
				// Names match regardless of case. A missing field, a bad number or an unknown name
				// throws, and the catch turns that into null.
				GeoCoordTypes coord = (GeoCoordTypes)Enum.Parse(typeof(GeoCoordTypes), vals[0].Trim(), true);
				return new GeoCoord(coord, Convert.ToInt32(vals[1]), UnitUtil.FromString(vals[2].Trim()));
			} catch {
				return null;
			}
		}
		#endregion

		#region ○旧版の数値コード
		/// <summary>
		/// 旧版の座標系コード。系番号を持つ座標系は座標系の値＋系番号
		/// （平面直角座標系 0〜19、旧平面直角座標系 30〜49、UTM 1101〜1160）、他は座標系の値
		/// </summary>
		public int ToOldVerCoord() {
			// UTM is 1100 + zone, so zone 54 gives 1154. Other zoned kinds add the zone to the
			// enum value.
			if (m_coord == GeoCoordTypes.UTM) return ctOldVerUtmBase + m_zone;
			if (HaveZones) return (int)m_coord + m_zone;
			return (int)m_coord;
		}
		public int ToOldVerUnit() {
			return UnitUtil.ToOldVerUnits(m_unit);
		}
		public string ToOldVerCoordString() {
			return ToOldVerCoord().ToString();
		}
		public static GeoCoord FromStringOldVer(int coord, int unit) {
			GeoCoord gc = new GeoCoord((GeoCoordTypes)coord, Units.Unknown);
			// The ranges are tested from the top down: first UTM (≥ 1100), then Japan19J up to
			// JpMesh1, then Japan19W below Japan19J. Any other number is kept as a plain kind with
			// zone 0. For example, 1154 becomes UTM zone 54.
			if (coord >= ctOldVerUtmBase) {
				gc = new GeoCoord(GeoCoordTypes.UTM, coord - ctOldVerUtmBase, Units.Unknown);
			} else if (coord >= (int)GeoCoordTypes.Japan19J && coord < (int)GeoCoordTypes.JpMesh1) {
				gc = new GeoCoord(GeoCoordTypes.Japan19J, coord - (int)GeoCoordTypes.Japan19J, Units.Unknown);
			} else if (coord >= (int)GeoCoordTypes.Japan19W && coord < (int)GeoCoordTypes.Japan19J) {
				gc = new GeoCoord(GeoCoordTypes.Japan19W, coord - (int)GeoCoordTypes.Japan19W, Units.Unknown);
			}
			// The unit code is read as a length unit for plane kinds and as an angle unit
			// otherwise.
			gc.m_unit = gc.IsPlaneCoord ?
				UnitUtil.ParseUnitsFormOldVerLengthUnits(unit) :
				UnitUtil.ParseUnitsFormOldVerAngleUnits(unit);
			return gc;
		}
		// MapProject.xmlのcoord/unit属性（単位はAngleUnitsの文字列）
		public static GeoCoord FromStringOldVer(string coord, string unit) {
			// A coord string that is not an integer throws from Convert.ToInt32; this overload
			// does not catch it.
			return FromStringOldVer(Convert.ToInt32(coord), AngleUnits.FromString(unit));
		}
		#endregion
	}
}
