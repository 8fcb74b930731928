/*
 * Maps arc-second longitude and latitude to a Mercator plane in meters on a globe whose equator is
 * 40,000 km, and back. x is linear in longitude. y is the Mercator ordinate rescaled so that 85
 * degrees of latitude lands at 20,000 km. The constructor computes that scale once. The array
 * forms convert interleaved pairs in place and stop at the first false result, though the ref
 * overloads always return true.
 */
using System;

namespace AlnoRex.Coordinate
{
	/// <summary>
	/// メルカトル図法用の座標変換を行う計算クラス
	/// </summary>
	public class MercatorProjector
	{
		private const double LatitudeMax = 85.0;
		private const double m_earthRound = 40000000.0;
		/// <summary>
		/// About 111,111 m per degree; e.g. 180 degrees gives x = 20,000,000 m.
		/// </summary>
		private const double m_meterParLonDegree = m_earthRound / 360.0;
		private double m_meterParLatValue;
        private double m_yMax;

		public MercatorProjector()
		{
            double latMax = 85.0 * Math.PI / 180;
            double sinf = Math.Sin(latMax);
            // Mercator ordinate at the 85-degree limit, about 3.13.
            m_yMax = 0.5 * Math.Log((1.0 + sinf) / (1.0 - sinf));

			// Half the round divided by that ordinate, so a latitude of 85 degrees maps to y =
			// 20,000,000 m.
			m_meterParLatValue = (m_earthRound / 2.0) / m_yMax;
		}
		/// <summary>
		/// 緯度における経度方向の縮尺比(cos)を求める
		/// </summary>
        /// <param name="latitude">latitude [sec]</param>
		public double GetRoundRate( double latitude)
        {
            // Seconds to degrees, then cosine; e.g. 129600 sec is 36 degrees, giving about 0.809.
            double a = latitude / (60.0 * 60.0);
            return Math.Cos(Math.PI * a / 180.0);
        }

        /// <summary>
        /// メルカトル図法バージョンの経緯度座標からの変換
        /// </summary>
        /// <param name="x">x 経度[sec] → [m]</param>
        /// <param name="y">y 緯度[sec] → [m]</param>
        /// <returns>bool </returns>
        public bool Convert(ref double x, ref double y)
        {
            double Lon = x / (60.0 * 60.0);
            x = Lon * m_meterParLonDegree;
			
            double Lat = y / (60.0 * 60.0);
            // The clamp to ±85 degrees keeps sin below 1, so the log stays finite.
            if( Lat > LatitudeMax )
                Lat = LatitudeMax;
            if( Lat < -LatitudeMax )
                Lat = -LatitudeMax;

            double latMax = Math.PI * Lat / 180; 
            double sinf = Math.Sin(latMax);
            y = 0.5 * Math.Log((1.0 + sinf) / (1.0 - sinf));
									
			y = y * m_meterParLatValue;
            
            return true;
        }

		public bool Convert(double srcX, double srcY, ref double dstX, ref double dstY)
		{
			dstX = srcX;
            dstY = srcY;
			return Convert(ref dstX, ref dstY);
		}

		public bool Convert(int count, double[] points)
		{
			double x = 0;
			double y = 0;
			for( int cnt = 0 ; cnt < count ; cnt = cnt + 1)
			{
				x = points[cnt*2  ]; //LONGITUDE
				y = points[cnt*2+1]; //LATITUDE  
				if(Convert(ref x,ref y)==false)
					return false;
				points[cnt*2  ] = x; //LONGITUDE
				points[cnt*2+1] = y; //LATITUDE  
			}
			return true;
		}
        /// <summary>
        /// メルカトル図法の平面直角座標から経緯度座標への変換
        /// </summary>
        /// <param name="x">x [m] → 経度[sec]</param>
        /// <param name="y">y [m] → 緯度[sec]</param>
        /// <returns>bool</returns>
        public bool Invert(ref double x, ref double y)
        {
			x = x / m_meterParLonDegree;
            x = x * 60 * 60; //to seconds
			
			// No clamp here: y beyond 20,000,000 m gives a latitude above 85 degrees.
			y = y / m_meterParLatValue;
            // asin(tanh y) is the inverse of the atanh(sin) form used in Convert.
            y = Math.Asin(Math.Tanh(y));
            y = y * 180.0 / Math.PI;
            y = y * 60 * 60; //to seconds

            return true;
        }

		/// <summary>
		/// メルカトル図法の平面直角座標から経緯度座標への変換
		/// </summary>
		/// <returns>bool</returns>
		public bool Invert(double dstX, double dstY, ref double srcX, ref double srcY)
        {
            srcX = dstX;
            srcY = dstY;
            return Invert(ref srcX, ref srcY);
       }

		public bool Invert(int count, double[] points)
		{
			double x = 0;
			double y = 0;

			for( int cnt = 0 ; cnt < count ; cnt = cnt + 1)
			{
				x = points[cnt*2];
				y = points[cnt*2 + 1];
				if(Invert(ref x,ref y)==false)
					return false;
				points[cnt*2  ] = x; //LONGITUDE
				points[cnt*2+1] = y; //LATITUDE  
			}
			return true;
		}
	}
}
