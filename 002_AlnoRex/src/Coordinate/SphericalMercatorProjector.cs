/*
 * Spherical Mercator on a 6378137 m radius: arc-second longitude and latitude become meters, and
 * back. The overloads taking source values by value do the math. The ref overloads pass their
 * variables by value into them and then as outputs, so one pair of variables is overwritten in
 * place. The array forms loop over interleaved longitude,latitude pairs.
 */
using System;

namespace AlnoRex.Coordinate
{
    /// <summary>
    /// Summary description for SphericalMercator.
    ///緯度経度を橢円体の球面に投影したメルカトル図法の座標変換を行う計算クラス
    /// </summary>
    public class SphericalMercatorProjector
    {
        private static readonly double radius = 6378137.0;
        private static double D2R = 0.017453292519943295;
        private static double HALF_PI = 1.5707963267948966;
        private const double ctLonMax =       180.0000000000000;
        private const double ctLonMin =     - 180.0000000000000;
        private const double ctLatMax =        85.0511000000000;
        private const double ctLatMin =      - 85.0511000000000;
        private const double ctXMin =       - 20037508.3400000;
        private const double ctXMax =        20037508.3400000; 
        private const double ctMaxResolution =    156543.0339;

        #region Public methods
        /// <summary>
        /// 緯度における経度方向の縮尺比(cos)を求める
        /// </summary>
        public double GetRoundRate(double latitude)
        {
            double a = latitude/(60.0*60.0);
            return Math.Cos(Math.PI*a/180.0);
        }
        public bool Convert(double lonWGS84, double latWGS84, ref double x, ref double y)
        {
            // D2R is π/180, so seconds become radians after dividing by 3600.
            double Lon = D2R * lonWGS84 / (60.0 * 60.0);
            double Lat = D2R * latWGS84 / (60.0 * 60.0);
			double f;

            // e.g. a longitude of 180 degrees gives π·6378137 ≈ 20037508.34 m.
            x = radius * Lon;
            f = Math.Sin(Lat);
            // Nothing clamps latitude here: at ±90 degrees f is ±1, and the log gives an infinite
            // y.
            y = 0.5 * Math.Log((1.0 + f) / (1.0 - f));
            y = radius * y;
            return true;
            
        }

        public bool Convert(ref double lonWGS84 , ref double latWGS84)
        {
            double x = lonWGS84;
            double y = latWGS84;
            // x and y go in by value, so the worker reads them before writing the results into the
            // same variables.
            return Convert(x, y, ref lonWGS84, ref latWGS84);
        }

        public bool Convert(int count, double[] points)
        {
            double x = 0;
            double y = 0;
            for (int cnt = 0; cnt < count; cnt = cnt + 1)
            {
                x = points[cnt * 2    ];       //LONGITUDE
                y = points[cnt * 2 + 1];       //LATITUDE  
                if (Convert(ref x, ref y) == false)
                    return false;
                points[cnt * 2] = x; //LONGITUDE
                points[cnt * 2 + 1] = y; //LATITUDE  
            }
            return true;
        }

        public bool Invert(double x, double y, ref double lonWGS84, ref double latWGS84)
        {
            y = y / radius;          //[rad]
            // asin(tanh) undoes the atanh(sin) of Convert, giving latitude in radians.
            y = Math.Asin(Math.Tanh(y));

            double Lat = y;          //[rad]
            double Lon = x / radius; //[rad]

            // Radians to degrees, then to arc-seconds.
            lonWGS84 = (Lon / D2R) * 60 * 60;
            latWGS84 = (Lat / D2R) * 60 * 60;
            return true;
        }

        public bool Invert(ref double x, ref double y)
        {
            // The by-value copies are read before the ref outputs overwrite x and y.
            return Invert(x, y, ref x, ref y);
        }


        public bool Invert(int count, double[] points)
        {
            double x = 0;
            double y = 0;
            
            for (int cnt = 0; cnt < count; cnt = cnt + 1)
            {
                x = points[cnt * 2];
                y = points[cnt * 2 + 1];
                if (Invert(ref x, ref y) == false)
                    return false;
                points[cnt * 2] = x; //LONGITUDE
                points[cnt * 2 + 1] = y; //LATITUDE  
            }
            return true;
        }
        #endregion
    }
}
