/*
 * Converts between geographic coordinates in arc-seconds and plane x,y coordinates in metres,
 * using a transverse Mercator series around one origin. The constructor picks the origin and scale
 * factor, then caches the eccentricity powers and the origin's arc value, m_s0. CnvFromGeo
 * evaluates series in the longitude difference, scales them and adds the offsets. CnvToGeo removes
 * the offsets, finds a footpoint latitude by iteration in CalcPhiFromEPow, then evaluates inverse
 * series. Both conversions rely on the cached fields, so the constructor must run before either
 * one.
 */
using System;

namespace AlnoRex.Coordinate
{
    /// <summary>
    /// A plane coordinate system fixed at construction: the zone, origin, scale and offsets are set
    /// once, and only the two conversion methods use them afterwards.
    /// </summary>
    public class GeoCoordPlane : GeoCoordinate
    {
        #region メンバー変数

        // 座標系原点座標（度分秒 ddmmss 形式）
        private static readonly double[] m_coord19OrgLongitudes = new double[]{
            0, 129*10000+30*100+0, 131*10000+0*100+0 , 132*10000+10*100+0,133*10000+30*100+0 ,
            134*10000+20*100+0, 136*10000+0*100+0  , 137*10000+10*100+0, 138*10000+30*100+0 ,
            139*10000+50*100+0 , 140*10000+50*100+0  , 140*10000+15*100+0 , 142*10000+15*100+0 ,
            144*10000+15*100+0 , 142*10000+00*100+00 , 127*10000+30*100+00 , 124*10000+00*100+00  ,
            131*10000+00*100+00 , 136*10000+00*100+00   , 154*10000+00*100+00 };
        /// <summary>
        /// Both origin tables have a placeholder 0 at index 0, so a zone number indexes them
        /// directly. For example, zone 9 gives longitude 1395000 (139°50'00") and latitude 360000
        /// (36°00'00").
        /// </summary>
        private static readonly double[] m_coord19OrgLatitudes = new double[]{
            0 , 33*10000+0*100+0 , 33*10000+0*100+0 , 36*10000+0*100+0 , 33*10000+0*100+0 ,
            36*10000+0*100+0 , 36*10000+0*100+0 , 36*10000+0*100+0 , 36*10000+0*100+0 , 36*10000+0*100+0 , 
            40*10000+0*100+0 , 44*10000+0*100+0 , 44*10000+0*100+0 , 44*10000+0*100+0 , 26*10000+0*100+0 , 
            26*10000+0*100+0 ,26*10000+0*100+0 , 26*10000+0*100+0   ,20*10000+0*100+0 , 26*10000+0*100+0 };

        // 直角座標系展開式　各変数定義
        // ε_2^4		_ep4
        // ε_2^6		_ep6
        // ε_2^8		_ep8
        // ε_2^10		_ep10
        // ε_2^12		_ep12
        // ε_2^14		_ep14
        // ε_2^16		_ep16

        private double m_ep4;
        /// <summary>
        /// Each m_epN holds m_ep2 raised to the power N/2, built from lower powers in the
        /// constructor. For example, m_ep10 is m_ep4 times m_ep6.
        /// </summary>
        private double m_ep6;
        private double m_ep8;
        private double m_ep10;
        private double m_ep12;
        private double m_ep14;
        private double m_ep16;

        // 投影原点x座標（メートル単位）
        private double m_s0;

        // m_pxは座標系原点経度(秒単位)
        // m_pyは座標系原点緯度(秒単位)
        // m_pxrは座標系原点経度(ラジアン単位)
        // m_pyrは座標系原点緯度(ラジアン単位)
        private double m_px;
        private double m_py;
        private double m_pxr;
        private double m_pyr;

        // 座標系番号
        private int m_zone;

        // 定数
        // 準拠楕円体投影原点座標系上の縮尺

        /// <summary>
        /// 縮尺係数。平面直角座標系では0.9999、UTM、GTMを使う場合は0.9996
        /// </summary>
        private double m_coordScaleRatio = 0.9999;

        // 座標オフセット（メートル単位）
        private double m_offsetX = 0;
        /// <summary>
        /// The offsets are added after the forward series and scaling, and subtracted before the
        /// inverse series. m_offsetY shifts y, which the series use as the east-west axis, and
        /// m_offsetX shifts x, the north-south axis.
        /// </summary>
        private double m_offsetY = 0;

        #endregion

        #region コンストラクタ

        /// <param name="coord">平面直角座標系の種類を指定</param> 
        /// <param name="zone">平面直角座標系で定義されている19の座標系原点のいずれかを指定</param> 
        /// <param name="x">座標系番号オプション値が0の場合に任意の投影原点経度を指定</param> 
        /// <param name="y">座標系番号オプション値が0の場合に任意の投影原点緯度を指定</param> 
        public GeoCoordPlane(GeoCoordTypes coord, int zone, double x, double y,
            double a, double f, double t1, double t2, double t3)
            : base(coord, 0, 0, a, f, t1, t2, t3)
        {
            m_zone = zone;

            // UTM and GTM share the 0.9996 scale and a y offset of 500000. GTM also adds 500000 to
            // x.
            if (coord == GeoCoordTypes.UTM || coord == GeoCoordTypes.GTM)
            {
                m_coordScaleRatio = 0.9996;

                m_offsetX = 0;
                m_offsetY = 500000;
                if (coord == GeoCoordTypes.GTM)
                {
                    m_offsetX = 500000;
                    m_offsetY = 500000;
                }

                if (m_zone == 0)
                {
                    // いづれかの座標系原点が任意であることを希望する場合
                    // 任意の座標原点座標を求める
                    m_px = x;
                    m_py = y;
                }
                else
                {
                    // ゾーン番号から中央経線を求める
                    m_px = DmsToSecond((m_zone * 6 - 183d) * 10000d);
                    // The central meridian is zone*6-183 degrees, written as ddmmss before
                    // conversion to seconds. For example, zone 54 gives 54*6-183 = 141, so 1410000
                    // (141°00'00"), and the origin latitude is the equator.
                    m_py = 0;
                }
            }
            else
            {
                if (m_zone == 0)
                {
                    // いづれかの座標系原点が任意であることを希望する場合
                    // 任意の座標原点座標を求める
                    m_px = x;
                    m_py = y;
                }
                else if (m_zone >= 1 && m_zone <= 19)
                {
                    // いずれかの座標原点系を指定する場合
                    m_px = DmsToSecond(m_coord19OrgLongitudes[m_zone]);
                    // Plane zones outside 0..19 match no branch, so m_px and m_py keep their
                    // default value of 0.
                    m_py = DmsToSecond(m_coord19OrgLatitudes[m_zone]);
                }
            }

            // 本座標系は平面直角座標系
            CoordType = 2;

            // 座標系原点緯度、経度をラジアンに変換
            m_pxr = SecondToRadian(m_px);
            // This conversion runs after all branches, so the radian values match whichever origin
            // was chosen, including one given directly in seconds when zone is 0.
            m_pyr = SecondToRadian(m_py);

            // 計算用変数の計算

            m_ep2 = CalcEpow2(m_f);

            m_ep4 = m_ep2 * m_ep2;

            m_ep6 = m_ep2 * m_ep4;

            m_ep8 = m_ep4 * m_ep4;

            m_ep10 = m_ep4 * m_ep6;

            m_ep12 = m_ep6 * m_ep6;

            m_ep14 = m_ep6 * m_ep8;

            // m_s0 needs every power above, so it must stay after them. The conversions use it to
            // measure x from the origin latitude.
            m_ep16 = m_ep8 * m_ep8;


            // 投影原点x座標の算出
            m_s0 = CalcSfromEpow(m_a, m_ep2, m_ep4, m_ep6, m_ep8, m_ep10, m_ep12, m_ep14, m_ep16, m_pyr);
        }

        #endregion

        #region 座標変換

        /// <summary>
        /// x,y平面直交座標から地理座標への変換
        /// </summary>
        /// <param name="x">X平面直交座標</param> 
        /// <param name="y">Y平面直交座標</param> 
        /// <param name="rx">経度（秒単位）</param> 
        /// <param name="ry">緯度（秒単位）</param> 
        /// <returns>常にtrue</returns> 
        public bool CnvToGeo(double x, double y, ref double rx, ref double ry)
        {
            // 平面直交座標系　から　地理座標系へ変換する処理

            x -= m_offsetX;
            // The offsets are removed before any series so that only the distance from the origin
            // enters the expansions.
            y -= m_offsetY;

            // 緯度座標：m_py(拡大緯線の探索)
            double phiRad = CalcPhiFromEPow(m_a, m_ep2, m_ep4, m_ep6, m_ep8,
                m_ep10, m_ep12, m_ep14, m_ep16, m_s0, m_pyr, x);
            // 子午線曲率半径
            double n = CalcN(m_a, m_f, phiRad);

            double n_pow2 = n * n;
            double n_pow3 = n * n * n;
            double n_pow4 = n_pow2 * n_pow2;
            double n_pow5 = n_pow2 * n_pow3;
            double n_pow6 = n_pow3 * n_pow3;
            double n_pow7 = n_pow3 * n_pow4;
            double n_pow8 = n_pow4 * n_pow4;

            double tan = Math.Tan(phiRad);
            double tan_pow2 = tan * tan;
            double tan_pow4 = tan_pow2 * tan_pow2;
            double tan_pow6 = tan_pow2 * tan_pow4;

            double eta_pow2 = CalcEtaPow2(m_f, phiRad);
            double eta_pow4 = eta_pow2 * eta_pow2;

            // y座標をm_coordScaleRatio分縮める
            double yr = y / m_coordScaleRatio;

            // 経度座標：m_px
            double cosPhiRad = Math.Cos(phiRad);
            // y is first divided by the scale, giving yr. w is the longitude difference from the
            // origin meridian in radians, as an odd series in yr/n up to the 7th power, each term
            // divided by cos of the footpoint latitude.
            double w = yr / (n * cosPhiRad) - (1 + 2 * tan_pow2 + eta_pow2) *
                Math.Pow(yr, 3) / (6 * n_pow3 * cosPhiRad) + (5 + 28 * tan_pow2 + 24 *
                    tan_pow4 + 6 * eta_pow2 + 8 * tan_pow2 * eta_pow2) *
                        Math.Pow(yr, 5) / (120 * n_pow5 * cosPhiRad) - (61 + 662 * tan_pow2 +
                            1320 * tan_pow4 + 720 * tan_pow6) * Math.Pow(yr, 7) /
                                (5040 * n_pow7 * cosPhiRad);
            double resRad0 = m_pxr + w;
            // The even series in yr corrects the footpoint latitude, which belongs to x alone,
            // down to the latitude of the point that is off the meridian.
            double resRad1 = phiRad - tan * (1 + eta_pow2) * Math.Pow(yr, 2) / (2 * n_pow2) + tan * (5 + 3 * tan_pow2 + 6 * eta_pow2 - 6 * tan_pow2 * eta_pow2 - 3 * eta_pow4 - 9 * tan_pow2 * eta_pow4) * Math.Pow(yr, 4) / (24 * n_pow4) - tan * (61 + 90 * tan_pow2 + 45 * tan_pow4 + 107 * eta_pow2 - 162 * tan_pow2 * eta_pow2 - 45 * tan_pow4 * eta_pow2) * Math.Pow(yr, 6) / (720 * n_pow6) + tan * (1385 + 3633 * tan_pow2 + 4095 * tan_pow4 + 1575 * tan_pow6) * Math.Pow(yr, 8) / (40320 * n_pow8);

            rx = RadianToSecond(resRad0);
            ry = RadianToSecond(resRad1);

            // There is no failure path. The result is returned even if CalcPhiFromEPow stopped at
            // its pass limit.
            return true;
        }

        /// <summary>
        /// 地理座標（秒単位）からx,y平面直交座標へ変換するメソッド
        /// </summary>
        /// <param name="rx">経度（秒単位）</param> 
        /// <param name="ry">緯度（秒単位）</param> 
        /// <param name="x">X平面直交座標</param> 
        /// <param name="y">Y平面直交座標</param> 
        /// <returns>常にtrue</returns> 
        public bool CnvFromGeo(double rx, double ry, ref double x, ref double y)
        {
            // 経度と緯度をラジアンに変換
            double rxrad = SecondToRadian(rx);
            double ryrad = SecondToRadian(ry);

            // Subtracting the origin's arc value from the point's arc value makes x zero at the
            // origin latitude.
            double s_pyr = m_s0;
            double sInTransformParam = CalcSfromEpow(m_a, m_ep2, m_ep4, m_ep6, m_ep8,
                m_ep10, m_ep12, m_ep14, m_ep16, ryrad);

            // 子午線曲率半径の計算
            double n = CalcN(m_a, m_f, ryrad);

            double tan = Math.Tan(ryrad);
            double tan_pow2 = tan * tan;
            double tan_pow4 = tan_pow2 * tan_pow2;
            double tan_pow6 = tan_pow2 * tan_pow4;

            double eta_pow2 = CalcEtaPow2(m_f, ryrad);
            double eta_pow4 = eta_pow2 * eta_pow2;


            double cosRyrad = Math.Cos(ryrad);
            // This is the longitude offset from the origin meridian, in radians, and it drives
            // both series.
            double coefficientRxrad = rxrad - m_pxr;

            // x座標（上のメートル表記を出力）
            x = (sInTransformParam - s_pyr + n * Math.Pow(cosRyrad, 2) *
                tan * Math.Pow(coefficientRxrad, 2) / 2 + n * Math.Pow(cosRyrad, 4) *
                    tan * (5 - tan_pow2 + 9 * eta_pow2 + 4 * eta_pow4) *
                        Math.Pow(coefficientRxrad, 4) / 24 - n * Math.Pow(cosRyrad, 6) * tan * (
                            -61 + 58 * tan_pow2 - tan_pow4 - 270 * eta_pow2 + 330 * tan_pow2 *
                                eta_pow2) * Math.Pow(coefficientRxrad, 6) / 720 - n *
                                    Math.Pow(cosRyrad, 8) * tan * (-1385 + 3111 * tan_pow2 - 543 *
                                        tan_pow4 + tan_pow6) * Math.Pow(coefficientRxrad, 8) / 40320) * m_coordScaleRatio;

            // y座標(上のメートル表記を出力)
            y = (n * cosRyrad * coefficientRxrad - n * Math.Pow(cosRyrad, 3) * (-1 +
                tan_pow2 - eta_pow2) * Math.Pow(coefficientRxrad, 3) / 6 - n *
                    Math.Pow(cosRyrad, 5) * (-5 + 18 * tan_pow2 - tan_pow4 - 14 *
                        eta_pow2 + 58 * tan_pow2 * eta_pow2) *
                            Math.Pow(coefficientRxrad, 5) / 120 - n *
                                Math.Pow(cosRyrad, 7) * (-61 + 479 * tan_pow2 - 179 *
                                    tan_pow4 + tan_pow6) * Math.Pow(coefficientRxrad, 7) / 5040) * m_coordScaleRatio;

            // The offsets are added after the scale factor is applied, so they are not scaled.
            x += m_offsetX;
            y += m_offsetY;

            return true;
        }

        #endregion
        #region private function


        private double CalcEtaPow2(double f, double phiRad)
        {
            double cos = Math.Cos(phiRad);
            // eta squared is the CalcEdashPow2 value times cos² of the latitude, evaluated at the
            // given latitude.
            return CalcEdashPow2(f) * cos * cos;
        }

        private double CalcPhiFromEPow(double a,
            double e_pow2, double e_pow4,
            double e_pow6, double e_pow8, double e_pow10,
            double e_pow12, double e_pow14, double e_pow16,
            double s, double phiRad0, double x)
        {
            // This is the target arc value: the origin's value plus the unscaled x distance.
            double inTransformedS = s + x / m_coordScaleRatio;

            double srad0 = 0;
            double clatrad = phiRad0;
            // The tolerance is 0.00002 arc-seconds in radians. The loop stops after 100000 passes
            // at most, and it then returns the last estimate.
            double gosaMax = SecondToRadian(0.00002);
            for (int iCount = 0; iCount < 100000; iCount++)
            {
                // The first pass always takes a step, so a start latitude of 0 is still
                // iterated from.
                if (iCount > 0 && Math.Abs(clatrad - srad0) < gosaMax)
                {
                    break;
                }

                // The previous estimate is kept so the next pass can measure how far the latitude
                // moved.
                srad0 = clatrad;

                // phiRad0が緯度一回目では投影原点 第2回目以降、変換用疑似緯度
                // sは投影原点x座標
                double f0 = CalcSfromEpow(a, e_pow2, e_pow4,
                    e_pow6, e_pow8, e_pow10, e_pow12, e_pow14, e_pow16, srad0) - inTransformedS;

                double sinLat = Math.Sin(srad0);
                double s1 = 1 - e_pow2 * sinLat * sinLat;

                // The correction is proportional to f0, the gap between the arc value at the
                // estimate and the target. As that gap shrinks, the steps shrink until the
                // tolerance test ends the loop.
                clatrad = srad0 + (2 * f0 * Math.Pow(s1, 1.5)) / (3 *
                    e_pow2 * f0 * sinLat * Math.Cos(srad0) * Math.Pow(s1, 0.5) - 2 * a *
                        (1 - e_pow2));
            }

            // The result is in radians. CnvToGeo passes it to CalcN, Math.Tan and CalcEtaPow2.
            return clatrad;
        }

        private double CalcPhi(double a, double f, double phiRad0, double x)
        {
            // 子午線弧長計算用変数 u
            double u = CalcEpow2(f);
            double u2 = u * u;
            double u3 = u * u2;
            double u4 = u2 * u2;
            double u5 = u2 * u3;
            double u6 = u3 * u3;
            double u7 = u3 * u4;
            double u8 = u4 * u4;

            //子午線弧長計算用変数S0,1

            double s = CalcSfromEpow(a, u, u2, u3, u4, u5, u6, u7, u8, phiRad0);

            // u through u8 are successive powers of CalcEpow2(f), matching the m_ep2..m_ep16
            // pattern. The start latitude is also the one whose arc value is passed as s.
            return CalcPhiFromEPow(a, u, u2, u3, u4, u5, u6, u7, u8, s, phiRad0, x);
        }
        #endregion
    }
}
