/*
 * Converts longitude and latitude given in arc-seconds to an unscaled Mercator pair and back,
 * around a fixed central meridian of 141 degrees. The ref overloads do the math, and the other
 * overloads copy values into them or loop over an array of interleaved x,y pairs. x stays in
 * degrees east of the meridian, y is the dimensionless Mercator ordinate, and Invert returns
 * arc-seconds.
 */
using System;

namespace AlnoRex.Coordinate
{
	/// <summary>
	/// メルカトル座標系(対GEODETIC)との変換クラス
	/// </summary>
	public class GeoTransratorMercator
	{
		#region Constructors
		public GeoTransratorMercator()
		{
		}
		#endregion

		#region Public method
        /// <summary>
        /// 経緯度座標値(b,l)をメルカトルのｘｙ座標値(x,y)に変換する
        /// </summary>
		public bool Convert(ref double x,ref double y)
		{
            // Seconds to degrees; e.g. 507600 sec becomes 141 degrees, which gives x = 0 below.
            double lon = x / 3600.0; //[sec]
            double lat = y / 3600.0; //[sec]
			try
			{
				// The clamp keeps f below 1, so the log stays finite; at ±90 degrees the
				// denominator would be zero.
				if(Math.Abs(lat ) > m_latitudeMax)
					lat  = Math.Sign( lat ) * m_latitudeMax ;
				
				x = lon - m_longitude0;
				double f = Math.Sin(Math.PI * lat  / 180);
				// y = atanh(sin lat); latitude 0 gives f = 0 and y = 0.
				y = 0.5 * Math.Log((1.0 + f) / (1.0 - f));
				
				return true;
			}
			catch
			{
			}
			return false;//計算エラー
		}
		public bool Convert(double srcX, double srcY, ref double dstX, ref double dstY)
		{
			dstX = srcX;
			dstY = srcY;
			return Convert(ref dstX, ref dstY);
		}
		/// <summary>
		/// Converts count pairs in place, so points needs at least 2*count entries. Per-point
		/// results are not checked. An out-of-range index is caught and returns false, leaving
		/// earlier pairs already converted.
		/// </summary>
		public bool Convert(int count, double[] points)
		{
			try
			{
				for (int p = 0; p < count; p++)
					Convert(ref points[2 * p], ref points[2 * p + 1]);
				return true;
			}
			catch
			{
			}
			return false;//計算エラー
		}

        /// <summary>
        /// メルカトルのｘｙ座標値(x,y)を経緯度座標値に変換する
        /// </summary>
        public bool Invert(ref double x, ref double y)
		{
			try
			{
				double xx = m_longitude0 + x;
				// atan(sinh y) undoes the ordinate from Convert; no clamp is applied here.
				double yy = Math.Atan(Math.Sinh(y)) * 180.0 / Math.PI;
				x = xx * 60.0 * 60.0; //[sec]
				y = yy * 60.0 * 60.0; //[sec]
				
				return true;
			}
			catch
			{
			}
			return false;//計算エラー
		}
		public bool Invert(double dstX, double dstY, ref double srcX, ref double srcY)
        {
            srcX = dstX;
            srcY = dstY;
            return Invert(ref srcX, ref srcY);
        }
		public bool Invert(int count, double[] points)
		{
			try
			{
				for (int p = 0; p < count; p++)
					Invert(ref points[2 * p], ref points[2 * p + 1]);
				return true;
			}
			catch
			{
			}
			return false;//計算エラー
		}
		#endregion

		#region member of Coord
		/// <summary>
		/// Subtracted from longitude in Convert and added back in Invert.
		/// </summary>
		private const double m_longitude0 = 141.0;
		private const double m_latitudeMax = 85.0;
		#endregion
	}
}
