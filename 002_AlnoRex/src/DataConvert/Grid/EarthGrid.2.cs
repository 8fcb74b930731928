/*
 * Names and locates latitude/longitude grid cells by text IDs such as E135N35D. An ID has an E or
 * W sign with zero-padded longitude degrees (plus minutes and seconds for finer types), then an N
 * or S sign with latitude in the same form, then a suffix for the cell size. GetGridID names the
 * cell holding a system-coordinate point, GetGridBounds turns an ID back into its rectangle, and
 * GetAroundID finds one of the eight neighbours. All of them work in arc seconds through a
 * transformer that Initialize builds on first use.
 */
using System;
using System.Text;
using AlnoRex.Coordinate;

namespace AlnoRex.DataConvert.Grid
{
	public class EarthGrid
	{
		public enum GridPositions {
			LeftTop, Left, LeftBottom,
			Top, Current, Bottom,
			RightTop, Right, RightBottom,
		}
		public enum GridTypes {
				GridDegree10, GridDegree6,	GridDegree,
				GridMinute10, GridMinute6, GridMinute,
				GridSecond10, GridSecond6, GridSecond, 
		}
		
		/// <summary>
		/// Converts from GIS.SystemCoord to the same system expressed in seconds, and is shared by
		/// every method once built.
		/// </summary>
		private static GeoTransrator m_trFromSys = null;
		
		private static bool Initialize() {
			if (m_trFromSys == null) {
				GeoCoord crd = GIS.SystemCoord.Clone();
				crd.Unit = Units.Second;
				m_trFromSys = new GeoTransrator(GIS.SystemCoord, crd);
			}
			return true;
		}
		/// <summary>
		/// Gives the cell size in arc seconds. An unmatched type asserts in debug builds and yields
		/// 0.
		/// </summary>
		private static int GetGridPitch(GridTypes gridType) {
			switch (gridType) {
				case GridTypes.GridDegree10: return 36000;
				case GridTypes.GridDegree6: return 21600;
				case GridTypes.GridDegree: return 3600;
				case GridTypes.GridMinute10: return 600;
				case GridTypes.GridMinute6: return 360;
				case GridTypes.GridMinute: return 60;
				case GridTypes.GridSecond10: return 10;
				case GridTypes.GridSecond6: return 6;
				case GridTypes.GridSecond: return 1;
			}
			System.Diagnostics.Debug.Assert(false);
			return 0;
		}
		/// <summary>
		/// Longer suffixes are tested before their one-letter stem, so D10 is not read as D, and an
		/// ID with no known suffix counts as GridDegree. Passing null for trimedGridID skips
		/// trimming; any other value is replaced by the ID without its suffix, so E135N35D6 gives
		/// E135N35.
		/// </summary>
		public static GridTypes GetGridType(string gridID, ref string trimedGridID) {
			Initialize();

			GridTypes gridType = GridTypes.GridDegree;
			if (gridID.EndsWith("D10")) gridType = GridTypes.GridDegree10;
			else if (gridID.EndsWith("D6")) gridType = GridTypes.GridDegree6;
			else if (gridID.EndsWith("D")) gridType = GridTypes.GridDegree;
			else if (gridID.EndsWith("M10")) gridType = GridTypes.GridMinute10;
			else if (gridID.EndsWith("M6")) gridType = GridTypes.GridMinute6;
			else if (gridID.EndsWith("M")) gridType = GridTypes.GridMinute;
			else if (gridID.EndsWith("S10")) gridType = GridTypes.GridSecond10;
			else if (gridID.EndsWith("S6")) gridType = GridTypes.GridSecond6;
			else if (gridID.EndsWith("S")) gridType = GridTypes.GridSecond;
			
			string id = gridID;
			if (trimedGridID != null) {
				switch (gridType) {
					case GridTypes.GridDegree10:
					case GridTypes.GridMinute10:
					case GridTypes.GridSecond10:
						trimedGridID = id.Substring(0, id.Length - 3);
						break;
					case GridTypes.GridDegree6:
					case GridTypes.GridMinute6:
					case GridTypes.GridSecond6:
						trimedGridID = id.Substring(0, id.Length - 2);
						break;
					case GridTypes.GridDegree:
					case GridTypes.GridMinute:
					case GridTypes.GridSecond:
						trimedGridID = id.Substring(0, id.Length - 1);
						break;
				}
			}
			
			return gridType;
		}
		private static void GetGridPos(string gridID, ref int lonSec, ref int latSec) {
			Initialize();
			
			string trimedID = "";
			GridTypes gridType = GetGridType(gridID, ref trimedID);
			
			// Any first letter other than E is taken as west.
			int xsign = trimedID[0] == 'E' ? 1 : -1;
			int ysign = 1;
			
			string[] xy = null;
			// Requiring an index above 0 skips the longitude sign letter. E135N35 splits into 135
			// and 35.
			if (trimedID.IndexOf('N') > 0) {
				ysign = 1;
				xy = trimedID.Substring(1).Split('N');
			} else if (trimedID.IndexOf('S') > 0) {
				ysign = -1;
				xy = trimedID.Substring(1).Split('S');
			} else {
				System.Diagnostics.Debug.Assert(false);
				return;
			}
			
			int llsecD = 0, llsecM = 0, llsecS = 0;
			// Longitude has three degree digits and latitude two, each followed by optional
			// two-digit minutes and seconds. E13530N3520 gives a longitude of 135*3600 + 30*60 =
			// 487800 and a latitude of 35*3600 + 20*60 = 127200.
			llsecD = Convert.ToInt32(xy[0].Substring(0,3));
			if (xy[0].Length >= 5) llsecM = Convert.ToInt32(xy[0].Substring(3,2));
			if (xy[0].Length >= 7) llsecS = Convert.ToInt32(xy[0].Substring(5,2));
			
			int latsecD = 0, latsecM = 0, latsecS = 0;
			latsecD = Convert.ToInt32(xy[1].Substring(0,2));
			if (xy[1].Length >= 4) latsecM = Convert.ToInt32(xy[1].Substring(2,2));
			if (xy[1].Length >= 6) latsecS = Convert.ToInt32(xy[1].Substring(4,2));
			
			lonSec = xsign * (3600*llsecD + 60*llsecM + llsecS);
			latSec = ysign * (3600*latsecD + 60*latsecM + latsecS);
		}

		public static double[] GetGridBounds(string gridID) {
			Initialize();

			string trimedID = "";
			GridTypes gridType = GetGridType(gridID, ref trimedID);
			
			int xsec = 0, ysec = 0;
			GetGridPos(gridID, ref xsec, ref ysec);
			
			// Holds min x, min y, max x and max y in seconds, starting at the named corner. For
			// example, E135N35D ends as {486000, 126000, 489600, 129600}.
			double[] range = {xsec, ysec, xsec, ysec};
			
			int dd = GetGridPitch(gridType);
			// An east or north corner is the cell's lower edge, so the cell extends by the pitch; a
			// west or south corner is the upper edge and the cell extends downward.
			if (trimedID[0] == 'E') range[2] = range[0] + dd;
			else range[0] = range[2] - dd;
			if (trimedID.IndexOf('N') > 0) range[3] = range[1] + dd;
			else range[1] = range[3] - dd;
			
			// Converts both corner pairs back to system coordinates in place.
			m_trFromSys.Invert(range.Length/2, range);
			return range;
		}
		public static string GetGridID(GridTypes gridType, double lonSys, double latSys) {
			Initialize();
			
			double lonSec = 0, latSec = 0;
			m_trFromSys.Convert(lonSys, latSys,
					           ref lonSec, ref latSec);
			string llsign = lonSec >= 0 ? "E" : "W";
			lonSec = Math.Abs(lonSec);
			// Splits the absolute value into whole degrees, minutes and seconds by truncation, so
			// 502920 seconds gives 139, 42 and 0. For west and south, this names the cell by its
			// corner nearer zero, as GetGridBounds expects.
			int llsecD = (int)(lonSec/3600);
			int llsecM = (int)((lonSec-3600*llsecD)/60);
			int llsecS = (int)(lonSec-3600*llsecD-60*llsecM);
			
			string latsign = latSec >= 0 ? "N" : "S";
			latSec = Math.Abs(latSec);
			int latsecD = (int)(latSec/3600);
			int latsecM = (int)((latSec-3600*latsecD)/60);
			int latsecS = (int)(latSec-3600*latsecD-60*latsecM);
			
			switch (gridType) {
				case GridTypes.GridDegree: 
					return llsign + llsecD.ToString().PadLeft(3, '0') +
						   latsign + latsecD.ToString().PadLeft(2, '0') + "D";
				case GridTypes.GridDegree6:
					// Rounds down to a multiple of six, so 139 becomes 138.
					llsecD = (6 * (int)((double)llsecD/6));
					latsecD = (6 * (int)((double)latsecD/6));
					return llsign + llsecD.ToString().PadLeft(3, '0') +
						   latsign + latsecD.ToString().PadLeft(2, '0') + "D6";
				case GridTypes.GridMinute10:
					llsecM = (10 * (int)((double)llsecM/10));
					latsecM = (10 * (int)((double)latsecM/10));
					return llsign + llsecD.ToString().PadLeft(3, '0') + llsecM.ToString().PadLeft(2, '0') +
						   latsign + latsecD.ToString().PadLeft(2, '0') + latsecM.ToString().PadLeft(2, '0') + "M10";
				case GridTypes.GridMinute6:
					llsecM = (6 * (int)((double)llsecM/6));
					latsecM = (6 * (int)((double)latsecM/6));
					return llsign + llsecD.ToString().PadLeft(3, '0') + llsecM.ToString().PadLeft(2, '0') +
						   latsign + latsecD.ToString().PadLeft(2, '0') + latsecM.ToString().PadLeft(2, '0') + "M6";
				case GridTypes.GridMinute:
					return llsign + llsecD.ToString().PadLeft(3, '0') + llsecM.ToString().PadLeft(2, '0') +
						   latsign + latsecD.ToString().PadLeft(2, '0') + latsecM.ToString().PadLeft(2, '0') + "M";
				case GridTypes.GridSecond:
					return llsign + llsecD.ToString().PadLeft(3, '0') + llsecM.ToString().PadLeft(2, '0') + llsecS.ToString().PadLeft(2, '0') + 
						 latsign + latsecD.ToString().PadLeft(2, '0') + latsecM.ToString().PadLeft(2, '0') + latsecS.ToString().PadLeft(2, '0') + "S";
			}
			// Reached for the ten-degree, ten-second and six-second types, which have no case
			// above.
			return null;
		}
		
		public static string GetAroundID(string gridID, GridPositions pos) {
			string trimedID = "";
			// GetGridType also runs Initialize, which m_trFromSys needs below.
			GridTypes gridType = GetGridType(gridID, ref trimedID);
			
			int xsec = 0, ysec = 0;
			GetGridPos(gridID, ref xsec, ref ysec);
			
			int dd = GetGridPitch(gridType);
			
			// Moves from the named corner to the cell centre, so a shift of one pitch lands inside
			// the neighbour rather than on its edge.
			double lonSec = (double)xsec + (double)dd * (trimedID[0] == 'E' ? 0.5 : -0.5);
			double latSec = (double)ysec + (double)dd * (trimedID.IndexOf('N') > 0 ? 0.5 : -0.5);
			
			if (pos == GridPositions.LeftTop || pos == GridPositions.Left || pos == GridPositions.LeftBottom) {
				lonSec -= dd;
				if (lonSec < -648000.0) lonSec = 1296000.0 + lonSec;
			}
			if (pos == GridPositions.RightTop || pos == GridPositions.Right || pos == GridPositions.RightBottom) {
				lonSec += dd;
				// Wraps past 180 degrees (648000 seconds) by a full turn of 1296000. Moving Right
				// from E179N35D takes the centre from 646200 to 649800, which becomes -646200 and
				// names W179N35D.
				if (lonSec > 648000.0) lonSec = -1296000.0 + lonSec;
			}
			if (pos == GridPositions.LeftBottom || pos == GridPositions.Bottom || pos == GridPositions.RightBottom) {
				// Latitude shifts have no wrap at the poles.
				latSec -= dd;
			}
			if (pos == GridPositions.LeftTop || pos == GridPositions.Top || pos == GridPositions.RightTop) {
				latSec += dd;
			}
			
			// Returns to system coordinates because GetGridID expects them.
			m_trFromSys.Invert(ref lonSec, ref latSec);
			return GetGridID(gridType, lonSec, latSec);
		}

	}
}
