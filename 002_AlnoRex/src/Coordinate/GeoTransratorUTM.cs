/*
 * Projects WGS84 longitude and latitude in arc-seconds to UTM northing and easting in meters for
 * the zone held in Zone, and back. The constructor derives eccentricity powers and meridian-arc
 * coefficients once. ll2xy evaluates a transverse Mercator series from them, and deg2utm adds the
 * zone's central meridian, the 0.9996 scale and the 500000 m false easting. utm2deg inverts by
 * repeatedly calling ll2xy until the corrections are tiny. The public methods convert units, order
 * axes by IsSwapAxis and store caught exceptions in LastError. No false northing is added, so
 * southern latitudes give negative northings.
 */
using System;

namespace AlnoRex.Coordinate
{
    /// <summary>
    /// UTM座標系(対GEODETIC)との変換クラス
    /// </summary>
    internal class GeoTransratorUTM
    {
        #region property of WGS84

        private double m_a;				// 正規化地球楕円体半径(赤道半径)(m)
        private double m_f;				// 幾何学的扁平率
        private double m_e2;	        // 第一離心率の2乗
        private double m_ed2;			// 第２離心率の２乗
        private double m_e4;			// 第一離心率の4乗
        private double m_e6;			// 第一離心率の6乗
        private double m_e8;			// 第一離心率の8乗

        /// <summary>
        /// Coefficients of the meridian arc series, used by lom and for the first latitude guess in
        /// utm2deg.
        /// </summary>
        private double m_cad;			// 子午線線曲長計算用
        private double m_cbd;			// 子午線線曲長計算用
        private double m_ccd;			// 子午線線曲長計算用
        private double m_cdd;			// 子午線線曲長計算用
        private double m_ced;			// 子午線線曲長計算用
        
        private double m_rd;            // π / 180

        #endregion

        #region member of Coord
        /// <summary>
        /// The zone feeds l0 = zone * 6 - 183, so the default 0 puts the central meridian at -183
        /// degrees until Zone is set.
        /// </summary>
        private int m_zone = 0;
        private bool m_ready = false;
        private bool m_isSwapAxis = true;
        private string m_lastError = "";
        #endregion

        #region Constructors
        public GeoTransratorUTM()
        {
            m_a = 6.378137e6;													// 正規化地球楕円体半径
            m_f = 1.0 / 298.257223563;											// 幾何学的扁平率
            m_e2 = 2.0 * m_f - m_f * m_f;										// 第一離心率の２乗
            m_ed2 = m_e2 / (1.0 - m_e2);										// 第２離心率の2乗
            m_e4 = m_e2 * m_e2;													// 第一離心率の4乗
            m_e6 = m_e4 * m_e2;													// 第一離心率の6乗
            m_e8 = m_e6 * m_e2;													// 第一離心率の8乗

            m_cad = m_a * (1.0 - m_e2) *
                (1.0 + 3.0 * m_e2 / 4.0 + 45.0 * m_e4 / 64.0
                    + 175.0 * m_e6 / 256.0 + 11025.0 * m_e8 / 16384.0);			// 子午線線曲長計算用
            m_cbd = m_a * (1.0 - m_e2) *
                (3.0 * m_e2 / 4.0 + 15.0 * m_e4 / 16.0
                    + 525.0 * m_e6 / 512.0 + 2205.0 * m_e8 / 2048.0);			// 子午線線曲長計算用
            m_ccd = m_a * (1.0 - m_e2) *
                (15.0 * m_e4 / 64.0 + 105.0 * m_e6 / 256.0
                    + 2205.0 * m_e8 / 4096.0);									// 子午線線曲長計算用
            m_cdd = m_a * (1.0 - m_e2) *
                (35.0 * m_e6 / 512.0 + 315.0 * m_e8 / 2048.0);						// 子午線線曲長計算用
            m_ced = m_a * (1.0 - m_e2) *
                (315.0 * m_e8 / 16384.0);											// 子午線線曲長計算用

            m_rd = Math.PI / 180.0; 											//度からラジアンへの換算
            // m_ready is set only here, so ReadyToConvert is true for every constructed instance.
            m_ready = true;
        }
        #endregion

        #region Properties
        public bool ReadyToConvert
        {
            get { return m_ready; }
        }

        public int Zone
        {
            get { return m_zone; }
            set { m_zone = value; }
        }
        public bool IsSwapAxis
        {
            get { return m_isSwapAxis; }
            set { m_isSwapAxis = value; }
        }
        public string LastError
        {
            get { return m_lastError; }
        }
        #endregion

        #region Public method

        /// <summary>
        /// Inputs are arc-seconds. On success, in swap mode, the pair holds easting and northing in
        /// meters.
        /// </summary>
        public bool Convert(ref double longtude, ref double latitude)
        {
            try
            {
                if (m_ready)
                {
                    double x = 0; double y = 0;
                    //秒から度への換算
                    longtude = longtude / 3600;
                    // The caller's variables are rewritten to degrees before projecting, so they
                    // keep degrees if deg2utm throws.
                    latitude = latitude / 3600;

                    // The axis order of each branch matches Invert for the same IsSwapAxis value,
                    // and the zone set in Zone is used.
                    if (m_isSwapAxis)
                    {
                        // deg2utm takes latitude first and returns northing in x and easting in y.
                        // Storing x in latitude and y in longtude therefore leaves easting in the
                        // longitude slot. A point on the equator at the zone's central meridian
                        // gives northing 0 and easting 500000.
                        deg2utm(latitude, longtude, m_zone, ref x, ref y);
                        latitude = x;
                        longtude = y;
                    }
                    else
                    {
                        deg2utm(longtude, latitude, m_zone, ref x, ref y);
                        longtude = x;
                        latitude = y;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                m_lastError = ex.ToString();
            }
            return false;//計算エラー

        }
        /// <summary>
        /// Copies the inputs into the outputs first, so the ref overload converts them in place.
        /// </summary>
        public bool Convert(double longtude, double latitude, ref double utmX, ref double utmY)
        {
            utmX = longtude;
            utmY = latitude;
            return Convert(ref utmX, ref utmY);
        }
        /// <summary>
        /// Per-point results are not checked. A short array throws, which is stored in LastError
        /// and returns false, leaving earlier pairs already converted.
        /// </summary>
        public bool Convert(int count, double[] points)
        {
            try
            {
                if (m_ready)
                {
                    for (int p = 0; p < count; p++)
                        Convert(ref points[2 * p], ref points[2 * p + 1]);
                    return true;
                }
            }
            catch (Exception ex)
            {
                m_lastError = ex.ToString();
            }
            return false;//計算エラー
        }

        public bool Invert(ref double utmX, ref double utmY)
        {
            try
            {
                if (m_ready)
                {
                    double x = 0; double y = 0;
                    // In swap mode utmX is the easting and utmY the northing, matching what
                    // Convert produced. The results come back as longitude in utmX and latitude in
                    // utmY, both in arc-seconds.
                    if (m_isSwapAxis)
                    {
                        utm2deg(utmY, utmX, m_zone, ref y, ref x);
                        utmY = y * 3600;
                        utmX = x * 3600;
                    }
                    else
                    {
                        utm2deg(utmX, utmY, m_zone, ref y, ref x);
                        utmX = y * 3600;
                        utmY = x * 3600;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                m_lastError = ex.ToString();
            }
            return false;
        }

        /// <summary>
        /// The first ref output, named latitude, receives utmX. After an Invert in swap mode it
        /// therefore holds longitude seconds, and the second holds latitude seconds.
        /// </summary>
        public bool Invert(double utmX, double utmY, ref double latitude, ref double longtude)
        {
            latitude = utmX;
            longtude = utmY;
            return Invert(ref latitude, ref longtude);
        }
        public bool Invert(int count, double[] points)
        {
            try
            {
                if (m_ready)
                {
                    for (int p = 0; p < count; p++)
                        Invert(ref points[2 * p], ref points[2 * p + 1]);
                    return true;
                }
            }
            catch (Exception ex)
            {
                m_lastError = ex.ToString();
            }
            return false;//計算エラー
        }
        #endregion

        #region algorithm
        /// <summary>
        /// 経緯度座標値(b,l)を平面直角座標値(x,y)に変換する
        /// (x = 北方 (Y),y = 東方 (X) と軸の方向が反対になっているので注意)
        /// 標準投影法によるUTM座標変換サービス
        /// </summary>
        private void deg2utm(double b, double l, int zn, ref double x, ref double y)
        {
            // Central meridian of the zone in degrees; e.g. zone 54 gives 54*6-183 = 141.
            double l0 = zn * 6.0 - 183.0;
            const double m0 = 0.9996;
            // ll2xy expects radians and a longitude measured from the central meridian.
            ll2xy(b * m_rd, (l - l0) * m_rd, ref x, ref y);

            x = x * m0;
            y = y * m0;
            // False easting of 500000 m keeps eastings positive inside the zone.
            y = y + (5.0 * 100000.0);
        }

        private void utm2deg(double x, double y, int zn, ref double b, ref double l)
        {
            double l0 = zn * 6.0 - 183.0;
            // Stop tolerance of 0.001 arc-second, expressed in radians.
            double era = (m_rd * 0.001) / 3600.0;
            const double m0 = 0.9996;
            const double tmp = 5.0 * 100000.0;
            double dy;                   //北緯
            // Removes the false easting and the scale factor in reverse of deg2utm, so x and y
            // compare directly with ll2xy output.
            y = y - tmp;
            x = x / m0;
            y = y / m0;

            double eps = 1.0;
            double eta = 1.0;

            // The first guess keeps only the linear term of the meridian arc, northing divided by
            // m_cad.
            b = x / m_cad;          // 暫定緯度 β0'

            double c = Math.Cos(b);
            double eta2 = (m_ed2 * c * c);
            // Radius of curvature in the prime vertical, written as the polar curvature radius
            // a/(1-f) divided by sqrt(1+eta²).
            double n = m_a / (1.0 - m_f) / Math.Sqrt(1.0 + eta2);
            // Initial longitude difference is the easting divided by the parallel's radius N·cos
            // b.
            l = y / n / c;        // 暫定経度 λ0'

            // Loops until both latitude and longitude corrections are within the 0.001-second
            // tolerance.
            while (Math.Abs(eps) > era || Math.Abs(eta) > era)
            {
                double x0 = 0; double y0 = 0;
                ll2xy(b, l, ref x0, ref y0);    // 暫定平面値
                // Each pass projects the current guess and turns the northing and easting
                // residuals into angle corrections, using the same first-order scales as the
                // starting guess.
                eps = (x - x0) / m_cad;     // 誤差 ε計算
                c = Math.Cos(b);
                eta2 = (m_ed2 * c * c);
                n = m_a / (1.0 - m_f) / Math.Sqrt(1.0 + eta2);
                eta = (y - y0) / n / c;

                // 緯度 β計算
                b = b + eps;
                l = l + eta;
            }

            dy = b / m_rd;
            b = dy;
            // l is still an offset from the central meridian, so l0 is added after converting to
            // degrees.
            l = l / m_rd + l0;
        }

        /// <summary>
        /// b is latitude and dl the longitude offset from the central meridian, both in radians. It
        /// returns unscaled northing x, the meridian arc plus dl² to dl⁶ terms, and easting y, the
        /// dl to dl⁵ terms.
        /// </summary>
        private void ll2xy(double b, double dl, ref double x, ref double y)
        {
            double dl2 = dl * dl;
            double dl4 = dl2 * dl2;
            double sinb = Math.Sin(b);
            double cosb = Math.Cos(b);
            double cos2 = cosb * cosb;
            double cos3 = cosb * cos2;
            double cos5 = cos3 * cos2;
            double tan2 = sinb * sinb / cos2;
            double tan4 = tan2 * tan2;
            double eta2 = m_ed2 * cos2;
            double n = m_a / (1.0 - m_f) / Math.Sqrt(1.0 + eta2);

            // Meridian arc length from the equator to latitude b is the base of the northing.
            x = lom(b);
            x = x + (n * sinb * cosb * dl2 / 2.0);
            x = x + (n * sinb * cos3 * (5.0 - tan2 + 9.0 * eta2 + 4.0 * eta2 * eta2) * dl4 / 24.0);
            x = x + (n * sinb * cos5 * (61.0 - 58.0 * tan2 + tan4) * dl4 * dl2 / 720.0);

            y = n * cosb * dl;
            y = y + (n * cos3 * (1.0 - tan2 + eta2) * dl * dl2 / 6.0);
            y = y + (n * cos5 * (5.0 - 18.0 * tan2 + tan4) * dl * dl4 / 120.0);
        }

        /// <summary>
        /// Arc length series in b and its even multiples; b = 0 gives 0.
        /// </summary>
        private double lom(double b)
        {
            return (m_cad * b - m_cbd * Math.Sin(2.0 * b) / 2.0
                + m_ccd * Math.Sin(4.0 * b) / 4.0 - m_cdd * Math.Sin(6.0 * b) / 6.0
                + m_ced * Math.Sin(8.0 * b) / 8.0);
        }
        #endregion
    }
}
