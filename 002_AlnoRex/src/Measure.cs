using System;

namespace AlnoRex
{
	/// <summary>
	/// 緯度経度での計測
	/// </summary>
	public static class Measure
	{
		/// <summary> 地球半径 [m] (WGS84 長半径。タイル地図の球と同じ) </summary>
		private const double ctEarthRadius = 6378137.0;

		/// <summary> ２点(経度,緯度 [度])間の大圏距離 [m] </summary>
		public static double Distance(double lon0, double lat0, double lon1, double lat1)
		{
			// Haversine form, which stays accurate for the short distances across one view.
			double p0 = LanvinexMath.ToRadian(lat0);
			double p1 = LanvinexMath.ToRadian(lat1);
			double sp = Math.Sin((p1 - p0) / 2);
			double sl = Math.Sin(LanvinexMath.ToRadian(lon1 - lon0) / 2);
			double h = sp * sp + Math.Cos(p0) * Math.Cos(p1) * sl * sl;
			return 2 * ctEarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h)));
		}
	}
}
