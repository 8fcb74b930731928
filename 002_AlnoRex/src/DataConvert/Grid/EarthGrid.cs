/*
 * Converts between grid cell IDs and coordinates on a latitude/longitude grid whose cells are 10,
 * 6 or 1 degrees, minutes or seconds wide. An ID is E or W with a 3-digit longitude, then N or S
 * with a 2-digit latitude, optional 2-digit minutes and seconds on each, and a suffix such as D,
 * M6 or S10. All cell arithmetic is done in arc-seconds through one shared transformer from the
 * system coordinate to the same coordinate in seconds. GetGridID formats a point into an ID, and
 * GetGridPos parses an ID back to corner seconds. GetGridBounds and GetAroundID build on those
 * two, and Search walks neighbouring IDs row by row across a square around a point.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

using AlnoRex.Coordinate;
using AlnoRex.MapView3D;

namespace AlnoRex.DataConvert.Grid
{
	/// <summary>
	/// 地球上のグリッド管理クラス
	/// </summary>
	public class EarthGrid
	{
		//--------------------------------------------

		/// <summary>
		/// グリッドのタイプ
		/// </summary>
		public enum GridTypes
		{
			GridDegree10,
			GridDegree6,
			GridDegree,
			GridMinute10,
			GridMinute6,
			GridMinute,
			GridSecond10,
			GridSecond6,
			GridSecond,
		}

		//--------------------------------------------

		/// <summary>
		/// グリッドの位置
		/// </summary>
		public enum GridPositions
		{
			LeftTop,		Left,		LeftBottom,
			Top,			Current,	Bottom,
			RightTop,		Right,		RightBottom,
		}

		//--------------------------------------------

		/// <summary>
		/// システム座標系から秒（度分秒）座標系への変換用
		/// </summary>
		static GeoTransrator m_trFromSys = null;

		//--------------------------------------------

		/// <summary>
		/// 初期化
		/// </summary>
		private static bool Initialize()
		{
			// 度分秒系に変換
			if (m_trFromSys == null)
			{
				// The transformer is created on the first call and reused afterwards, so it
				// reflects GIS.SystemCoord as it was at that moment.
				GeoCoord coord = GIS.SystemCoord.Clone();
				coord.Unit = Units.Second;
				m_trFromSys = new GeoTransrator(GIS.SystemCoord, coord);
			}
			return true;
		}

		//--------------------------------------------

		/// <summary>
		/// グリッドサイズ
		/// </summary>
		private static int GetGridPitch(GridTypes gridType)
		{
			// Cell width in arc-seconds. For example, GridMinute6 is 6 minutes, or 360 seconds. An
			// unknown type asserts and yields 0.
			switch (gridType)
			{
				case GridTypes.GridDegree10:
					return 3600 * 10;
				case GridTypes.GridDegree6:
					return 3600 * 6;
				case GridTypes.GridDegree:
					return 3600;
				case GridTypes.GridMinute10:
					return 600;
				case GridTypes.GridMinute6:
					return 360;
				case GridTypes.GridMinute:
					return 60;
				case GridTypes.GridSecond10:
					return 10;
				case GridTypes.GridSecond6:
					return 6;
				case GridTypes.GridSecond:
					return 1;
			}
			Debug.Assert(false);
			return 0;
		}

		/// <summary>
		/// Reads the cell type from the ID suffix and, when trimedGridID is not null, returns the
		/// ID with that suffix removed.
		/// </summary>
		public static GridTypes GetGridType(string gridID, ref string trimedGridID)
		{
			Initialize();

			// An ID with no recognised suffix is treated as a 1-degree cell and is not trimmed.
			GridTypes gridType = GridTypes.GridDegree;
			if (gridID.EndsWith("D10")) { gridType = GridTypes.GridDegree10; }
			else if (gridID.EndsWith("D6")) { gridType = GridTypes.GridDegree6; }
			else if (gridID.EndsWith("D")) { gridType = GridTypes.GridDegree; }

			else if (gridID.EndsWith("M10")) { gridType = GridTypes.GridMinute10; }
			else if (gridID.EndsWith("M6")) { gridType = GridTypes.GridMinute6; }
			else if (gridID.EndsWith("M")) { gridType = GridTypes.GridMinute; }

			else if (gridID.EndsWith("S10")) { gridType = GridTypes.GridSecond10; }
			else if (gridID.EndsWith("S6")) { gridType = GridTypes.GridSecond6; }
			else if (gridID.EndsWith("S")) { gridType = GridTypes.GridSecond; }

			string s = gridID;
			if (trimedGridID != null)
			{
				switch (gridType)
				{
				case GridTypes.GridDegree10:
				case GridTypes.GridMinute10:
				case GridTypes.GridSecond10:
					// Example: "E135N35D10" ends with "D10", so three characters are cut and
					// "E135N35" is returned.
					trimedGridID = s.Substring(0, s.Length - 3);
					break;
				case GridTypes.GridDegree6:
				case GridTypes.GridMinute6:
				case GridTypes.GridSecond6:
					trimedGridID = s.Substring(0, s.Length - 2);
					break;
				case GridTypes.GridDegree:
				case GridTypes.GridMinute:
				case GridTypes.GridSecond:
					trimedGridID = s.Substring(0, s.Length - 1);
					break;
				}
			}
			return gridType;
		}

		//--------------------------------------------

		/// <summary>
		/// グリッドのID文字列から座標位置を取得
		/// </summary>
		private static void GetGridPos(string gridID, ref int lonSec, ref int latSec)
		{
			Initialize();

			// まずは文字列から必要な情報の切り出し
			string s = "";

			int sign_x = 1;
			int sign_y = 1;

			int deg_x = 0;
			int pun_x = 0;
			int sec_x = 0;

			int deg_y = 0;
			int pun_y = 0;
			int sec_y = 0;

			// Callers pass a full ID; s receives the trimmed form, such as "E13530N3510" for
			// "E13530N3510M".
			GridTypes gridType = GetGridType(gridID, ref s);

			// 符号
			sign_x = (s[0] == 'E') ? +1 : -1;

			// The latitude letter must come after position 0. The text between the hemisphere
			// letters is longitude and the rest is latitude.
			if (s.IndexOf('N') > 0)
			{	// 北緯
				sign_y = +1;
				string[] vs = s.Substring(1).Split(new char[] {  'N' });
				deg_x = 0;	pun_x = 0;	sec_x = 0;
				// Longitude is degrees in 3 digits, then optional minutes and seconds in 2 digits
				// each. Example: "13530" gives 135 degrees and 30 minutes; seconds are read only
				// when at least 7 characters are present.
				deg_x = Convert.ToInt32(vs[0].Substring(0, 3));
				if (vs[0].Length >= 4 + 1) pun_x = Convert.ToInt32(vs[0].Substring(3, 2));
				if (vs[0].Length >= 6 + 1) sec_x = Convert.ToInt32(vs[0].Substring(5, 2));

				deg_y = 0;	pun_y = 0;	sec_y = 0;
				// Latitude uses 2 degree digits. Example: "3510" gives 35 degrees and 10 minutes.
				deg_y = Convert.ToInt32(vs[1].Substring(0, 2));
				if (vs[1].Length >= 2 + 2) pun_y = Convert.ToInt32(vs[1].Substring(2, 2));
				if (vs[1].Length >= 4 + 2) sec_y = Convert.ToInt32(vs[1].Substring(4, 2));
			}
			else if (s.IndexOf('S') > 0)
			{	// 南緯
				sign_y = -1;
				string[] vs = s.Substring(1).Split(new char[] { 'S' });
				deg_x = 0;	pun_x = 0;	sec_x = 0;
				deg_x = Convert.ToInt32(vs[0].Substring(0, 3));
				if (vs[0].Length >= 4 + 1) pun_x = Convert.ToInt32(vs[0].Substring(3, 2));
				if (vs[0].Length >= 6 + 1) sec_x = Convert.ToInt32(vs[0].Substring(5, 2));

				deg_y = 0;	pun_y = 0;	sec_y = 0;
				deg_y = Convert.ToInt32(vs[1].Substring(0, 2));
				if (vs[1].Length >= 2 + 2) pun_y = Convert.ToInt32(vs[1].Substring(2, 2));
				if (vs[1].Length >= 4 + 2) sec_y = Convert.ToInt32(vs[1].Substring(4, 2));
			}
			else
			{
				// With neither N nor S, the ref outputs are left as the caller passed them.
				Debug.Assert(false);
				return;
			}

			// Example: E135°30' N35°10' gives lonSec 487800 and latSec 126600. With sign applied,
			// this is the cell corner nearest the origin.
			lonSec = sign_x * (3600 * deg_x + 60 * pun_x + sec_x);
			latSec = sign_y * (3600 * deg_y + 60 * pun_y + sec_y);
		}

		//--------------------------------------------

		/// <summary>
		/// グリッド範囲取得
		/// </summary>
		public static double[] GetGridBounds(string gridID)
		{
			Initialize();

			string s = "";
			GridTypes gridType = GetGridType(gridID, ref s);
			int lonSec = 0;
			int latSec = 0;
			GetGridPos(gridID, ref lonSec, ref latSec);
			
			// Starts as a zero-size box at the parsed corner, stored as minLon, minLat, maxLon,
			// maxLat.
			double[] ret = new double[4] { lonSec, latSec, lonSec, latSec };

			int gridSize = GetGridPitch(gridType);

			// East and north cells extend the maximum and others extend the minimum. Example: E135N35D
			// gives seconds 486000,126000 to 489600,129600. The result is minLon, minLat, maxLon,
			// maxLat in system coordinates.
			if (s[0] == 'E')
				ret[2] += gridSize;
			else
				ret[0] -= gridSize;

			if (s.IndexOf('N') > 0)
				ret[3] += gridSize;
			else
				ret[1] -= gridSize;

			// 秒座標をシステム座標に戻す
			m_trFromSys.Invert(ret.Length / 2, ret);

			return ret;
		}

		//--------------------------------------------

		/// <summary>
		/// グリッドIDを取得
		/// </summary>
		public static string GetGridID(GridTypes gridType, double lonSys, double latSys)
		{
			Initialize();

			// システム座標から秒座標に変換
			double lonSec = 0;
			double latSec = 0;
			m_trFromSys.Convert(lonSys, latSys, ref lonSec, ref latSec);

			// 経度けいさん
			string lonSign = (lonSec >= 0) ? "E" : "W";
			// Components are taken from the absolute value and truncated, so west and south cells
			// are indexed by their distance from the origin. This matches GetGridBounds, which
			// extends those cells toward the minimum. Example: 488130.7 s gives 135°, (2130.7/60)
			// → 35', and 30.7 → 30".
			lonSec = Math.Abs(lonSec);
			int lonDeg = (int)(lonSec / 3600);
			int lonMin = (int)((lonSec - 3600 * lonDeg) / 60);
			int lonSec2 = (int)(lonSec - 3600 * lonDeg - 60 * lonMin);

			// 緯度けいさん
			string latSign = (latSec >= 0) ? "N" : "S";
			latSec = Math.Abs(latSec);
			int latDeg = (int)(latSec / 3600);
			int latMin = (int)((latSec - 3600 * latDeg) / 60);
			int latSec2 = (int)(latSec - 3600 * latDeg - 60 * latMin);

			// 段階ごとにフォーマット
			switch (gridType)
			{
			case GridTypes.GridDegree:
					return lonSign + lonDeg.ToString().PadLeft(3, '0')
				 + latSign + latDeg.ToString().PadLeft(2, '0') + "D";

			case GridTypes.GridDegree6:
					// Snaps down to a multiple of 6. For example, 137° becomes 132°. Minute steps
					// snap the same way, so 37' becomes 30' for GridMinute10.
					lonDeg = 6 * ((int)(lonDeg / 6.0));
					latDeg = 6 * ((int)(latDeg / 6.0));
					return lonSign + lonDeg.ToString().PadLeft(3, '0')
				 + latSign + latDeg.ToString().PadLeft(2, '0') + "D6";

			case GridTypes.GridMinute10:
					lonMin = 10 * ((int)(lonMin / 10.0));
					latMin = 10 * ((int)(latMin / 10.0));
					return lonSign + lonDeg.ToString().PadLeft(3, '0') + lonMin.ToString().PadLeft(2, '0')
				 + latSign + latDeg.ToString().PadLeft(2, '0') + latMin.ToString().PadLeft(2, '0') + "M10";

			case GridTypes.GridMinute6:
					lonMin = 6 * ((int)(lonMin / 6.0));
					latMin = 6 * ((int)(latMin / 6.0));
					return lonSign + lonDeg.ToString().PadLeft(3, '0') + lonMin.ToString().PadLeft(2, '0')
				 + latSign + latDeg.ToString().PadLeft(2, '0') + latMin.ToString().PadLeft(2, '0') + "M6";

			case GridTypes.GridMinute:
					return lonSign + lonDeg.ToString().PadLeft(3, '0') + lonMin.ToString().PadLeft(2, '0')
				 + latSign + latDeg.ToString().PadLeft(2, '0') + latMin.ToString().PadLeft(2, '0') + "M";

			case GridTypes.GridSecond:
					return lonSign + lonDeg.ToString().PadLeft(3, '0') + lonMin.ToString().PadLeft(2, '0') + lonSec2.ToString().PadLeft(2, '0')
				 + latSign + latDeg.ToString().PadLeft(2, '0') + latMin.ToString().PadLeft(2, '0') + latSec2.ToString().PadLeft(2, '0') + "S";
			}

			// GridDegree10, GridSecond10 and GridSecond6 have no case in this switch and return
			// null.
			return null;
		}

		//--------------------------------------------

		/// <summary>
		/// 隣接グリッドのＩＤを取得
		/// </summary>
		public static string GetAroundID(string gridID, GridPositions pos)
		{
			// まずは文字列から必要な情報の切り出し
			string s = "";
			// GetGridType also runs Initialize, which GetAroundID needs before using m_trFromSys.
			GridTypes gridType = GetGridType(gridID, ref s);

			// 現在位置座標秒取得
			int lonSec = 0;
			int latSec = 0;
			GetGridPos(gridID, ref lonSec, ref latSec);

			// グリッドのピッチ取得
			int pitch = GetGridPitch(gridType);

			// 中央位置の秒座標取得
			double lonSys = lonSec + ((s[0] == 'E') ? 0.5 : -0.5) * pitch;
			// The neighbour is found from the cell centre, half a pitch away from the corner in
			// the cell's own hemisphere direction. This keeps the moved point strictly inside the
			// next cell, so truncation in GetGridID does not land on a shared edge. These
			// variables stay in seconds until the Invert call.
			double latSys = latSec + ((s.IndexOf('N') > 0) ? 0.5 : -0.5) * pitch;

			// 移動させる相対方向
			switch (pos)
			{
				case GridPositions.LeftTop:
				case GridPositions.Left:
				case GridPositions.LeftBottom:
					lonSys -= pitch;
					// Wraps across the antimeridian. Example: a 1° cell centred at -179.5°
					// (-646200 s) moves to -649800 s. That is below -648000, so it becomes 646200
					// s, or 179.5°. Latitude is not wrapped.
					if (lonSys < -3600.0 * 180) lonSys = 3600.0 * 360 + lonSys;
					break;
				case GridPositions.RightTop:
				case GridPositions.Right:
				case GridPositions.RightBottom:
					lonSys += pitch;
					if (lonSys > 3600.0 * 180) lonSys = -3600.0 * 360 + lonSys;
					break;
			}
			switch (pos)
			{
				case GridPositions.LeftBottom:
				case GridPositions.Bottom:
				case GridPositions.RightBottom:
					latSys -= pitch;
					break;
			}
			switch (pos)
			{
				case GridPositions.LeftTop:
				case GridPositions.Top:
				case GridPositions.RightTop:
					latSys += pitch;
					break;
			}

			// 秒座標をシステム座標に変換（元に戻す）
			m_trFromSys.Invert(ref lonSys, ref latSys);

			// 隣のIDを取得
			return GetGridID(gridType, lonSys, latSys);
		}

		//--------------------------------------------
		/// <summary>
		/// 視界内のグリッドを検索
		/// </summary>
		public static int Search(GridTypes gridType, double lonDeg, double latDeg, double range, double dir, List<string> list)
		{
			// The search square is ±range2 degrees around the point. id1, id3 and id0 are its
			// lower-left, lower-right and upper-left corners.
			double range2 = LanvinexMath.ToDegree(VirtualEarth.DistanceToAngle(range));
			Microsoft.Xna.Framework.Vector3 pos0 = VirtualEarth.LatLonToWorld(lonDeg - range2, latDeg + range2, 0);
			Microsoft.Xna.Framework.Vector3 pos1 = VirtualEarth.LatLonToWorld(lonDeg - range2, latDeg - range2, 0);
			Microsoft.Xna.Framework.Vector3 pos2 = VirtualEarth.LatLonToWorld(lonDeg + range2, latDeg + range2, 0);
			Microsoft.Xna.Framework.Vector3 pos3 = VirtualEarth.LatLonToWorld(lonDeg + range2, latDeg - range2, 0);

			string id0 = EarthGrid.GetGridID(gridType, 3600 * pos0.X, 3600 * pos0.Y);
			string id1 = EarthGrid.GetGridID(gridType, 3600 * pos1.X, 3600 * pos1.Y);
			string id2 = EarthGrid.GetGridID(gridType, 3600 * pos2.X, 3600 * pos2.Y);
			string id3 = EarthGrid.GetGridID(gridType, 3600 * pos3.X, 3600 * pos3.Y);
			string idStart = id1;
			string idLineHead = id3;

			// Rows start at id1 and step north, while idLineHead moves north with them to mark
			// each row's last cell. Each row runs east from its first cell until it reaches
			// idLineHead. The walk ends after the row that starts at id0, so it stops only when
			// these IDs match exactly.
			for (string idY = idStart; ; idY = EarthGrid.GetAroundID(idY, GridPositions.Top), idLineHead = EarthGrid.GetAroundID(idLineHead, GridPositions.Top))
			{
				for (string idX = idY; ; idX = EarthGrid.GetAroundID(idX, GridPositions.Right))
				{
					double[] area = EarthGrid.GetGridBounds(idX);
					double centerLon = 0.5 * (area[0] + area[2]);
					double centerLat = 0.5 * (area[1] + area[3]);
					// Bearing of the cell centre from (lonDeg, latDeg), measured counterclockwise
					// from east. It is then taken relative to dir and folded into -180..180.
					double r_center = LanvinexMath.ToDegree(Math.Atan2(centerLat - latDeg, centerLon - lonDeg));
					double dir_center = r_center - dir;
					if (dir_center < -180) dir_center += 360;
					else if (dir_center > +180) dir_center -= 360;

					// Keeps cells whose centre lies within 90° of the heading, which is the
					// half-plane in front of the viewer.
					if (dir_center >= -90 && dir_center <= +90)
					{
						list.Add(idX);
					}

					// 行の最後のグリッドまで来たら次の行へ
					if (idX == idLineHead) break;
				}

				// 一番最後の行の場合はループを抜ける
				if (idY == id0) break;
			}
			// Counts every entry in list, including any that were there before the call.
			return list.Count;
		}
		//--------------------------------------------
	}
}
