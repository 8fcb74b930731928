/*
 * Holds one geodetic system and converts points between such systems. A system is an ellipsoid (a
 * and f, with e² derived from f at construction), a longitude/latitude offset in arc-seconds (m_x,
 * m_y) and a three-axis shift (t1–t3). A point can go from arc-seconds to Earth-centred XYZ with
 * CnvTo3D on the source system, be shifted by the difference of the two systems' t values in
 * CnvOn3D, and return to arc-seconds with CnvFrom3D on the target. CnvOnSameGeoCoord covers the
 * case where both ellipsoids match by shifting only the offsets. Static helpers convert between
 * radians, arc-seconds and DDDMMSS numbers, and give ellipsoid radii and meridian arc length for
 * derived classes.
 */
using System;

namespace AlnoRex.Coordinate
{
  /// <summary>
  /// 測地座標クラス
  /// </summary>
  public class GeoCoordinate
  {
    /// <summary>
    /// m_x and m_y are added to longitude and latitude (arc-seconds) before CnvTo3D's conversion
    /// and subtracted after CnvFrom3D's, so the two methods undo each other's offset.
    /// </summary>
    protected double m_x;						//座標値X
    protected double m_y;						//座標値Y
    protected double m_a;						//楕円体パラメータ：長半径
    protected double m_f;						//楕円体パラメータ：扁平率
    /// <summary>
    /// t1, t2 and t3 are read only by CnvOn3D, as per-axis shifts in the Earth-centred frame.
    /// </summary>
    protected double m_t1;
    protected double m_t2;						//楕円体保正值
    protected double m_t3;
    /// <summary>
    /// Set once in the constructor from m_f, so CnvTo3D and CnvFrom3D use the e² that matches the
    /// flattening given.
    /// </summary>
    protected double m_ep2;					//Eの2乗
    protected GeoCoordTypes m_coord = GeoCoordTypes.Unknown;	//測地座標系定義値
    protected int m_coordType = CoordTypes.Unknown;						//座標系種別定義値
    private string m_lastError = "";		//直前のエラー情報
    /// <summary>
    /// 標準のデフォルトコンストラクタ
    /// </summary>
    /// <param name="coord"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="a"></param>
    /// <param name="f"></param>
    /// <param name="t1"></param>
    /// <param name="t2"></param>
    /// <param name="t3"></param>
    public GeoCoordinate(GeoCoordTypes coord, double x, double y, double a, double f, double t1, double t2, double t3)
    {
      // Debug.Assert is conditional on DEBUG, so the range check and the error text it records run
      // only in debug builds; release builds store any values unchecked.
      System.Diagnostics.Debug.Assert(CheckParams(a, f, t1, t2, t3));
      m_x = x;
      m_y = y;
      m_a = a;
      m_f = f;
      m_t1 = t1;
      m_t2 = t2;
      m_t3 = t3;
      m_ep2 = CalcEpow2(m_f);
      m_coord = coord;
      // The constructor always marks the instance as Geo; the CoordType setter can change this
      // afterwards.
      m_coordType = CoordTypes.Geo;
    }

    public GeoCoordTypes Coord
    {
      get { return m_coord; }
    }
    public int CoordType
    {
      get { return m_coordType; }
      set { m_coordType = value; }
    }
    public bool IsAxisSwap
    {
      get
      {
        // Only these four GeoCoordTypes values report true; every other value, including Unknown,
        // reports false.
        if (m_coord == GeoCoordTypes.Japan2ku ||
            m_coord == GeoCoordTypes.Japan19J ||
            m_coord == GeoCoordTypes.UTM ||
            m_coord == GeoCoordTypes.GTM)
          return true;
        else
          return false;
      }
    }
    public virtual bool IsSameGeodetic(GeoCoordinate src)
    {
      // Compares only a and f, by exact double equality; offsets and t values are ignored, so two
      // systems that differ only in shift still count as the same.
      if ((src.m_a != m_a) || (src.m_f != m_f)) return false;
      return true;
    }
    public virtual bool CnvOnSameGeoCoord(GeoCoordinate src, ref double x, ref double y)
    {
      if (this.IsSameGeodetic(src))
      {
        // With a shared ellipsoid the conversion is a pure offset change: a value in src's terms
        // gains src's offset and loses this one's; e.g. src.m_x = 10, m_x = 4 turns x = 100 into
        // 106.
        x = x + src.m_x - m_x;
        y = y + src.m_y - m_y;
        return true;
      }
      return false;
    }
    //地心直交座標系での変換
    public virtual bool CnvOn3D(GeoCoordinate src, ref double x, ref double y, ref double z)
    {
      //近似的な3次元間での座標変換式
      double a = 0.0;
      double b = 0.0;
      double c = 0.0;
      double d = 0.0;
      // Because a, b, c and d are all zero, the rotation and scale terms vanish and each axis
      // moves only by the difference of the t values; e.g. src.m_t1 = 10 and m_t1 = 4 add 6 to x.
      // Always returns true.
      double tx = x + (src.m_t1 - m_t1) + a * x - d * y + c * z;
      double ty = y + (src.m_t2 - m_t2) + d * x + a * y - b * z;
      double tz = z + (src.m_t3 - m_t3) - c * x + b * y + a * z;
      x = tx;
      y = ty;
      z = tz;
      return true;

    }
    //直交座標変換
    //引数：lDeg/bDegと楕円体パラメータ、
    //返値：引数を変換したX,Y,Z
    public virtual bool CnvTo3D(double lDeg, double bDeg, ref double x, ref double y, ref double z)
    {
      // Inputs are arc-seconds despite the parameter names; the system offset is applied before
      // the radian conversion.
      lDeg += m_x;
      bDeg += m_y;
      //秒からラジアンに変換
      double l = SecondToRadian(lDeg);
      double b = SecondToRadian(bDeg);

      double h = 0.0;
      double sinb = Math.Sin(b);
      // nb is the prime-vertical radius a / sqrt(1 − e² sin²b); the ellipsoidal height h is fixed
      // at 0, so every point lies on the ellipsoid surface.
      double nb = m_a / Math.Sqrt(1 - m_ep2 * sinb * sinb);
      double cosb = Math.Cos(b);
      // At b = 0 and l = 0 this gives x = a, y = 0, z = 0; at the pole z becomes a(1 − e²)/sqrt(1
      // − e²).
      x = (nb + h) * cosb * Math.Cos(l);
      y = (nb + h) * cosb * Math.Sin(l);
      z = (nb * (1 - m_ep2) + h) * sinb;
      return true;

    }
    //３次元の直交座標からlDeg（経度）と、bDeg（緯度）を算出。
    //引数：x,y,z　直交座標
    //返値：lDeg, bDeg（秒単位）
    public virtual bool CnvFrom3D(double x, double y, double z, ref double lDeg, ref double bDeg)
    {
      double p = Math.Sqrt(x * x + y * y);
      double t = Math.Sqrt(p * p + z * z);
      // A point on the polar axis (p = 0) has no defined longitude, so the method fails and leaves
      // lDeg and bDeg untouched.
      if (p == 0.0 || t == 0.0)
      {
        return false;
      }
      double theta = Math.Atan(z * (1 - m_f + m_ep2 * m_a / t) / p);
      double o = 0.0;
      // Atan(y/x) covers only −π/2..π/2, so the quadrant is rebuilt from x's sign: x = −1, y = 1
      // gives −π/4 + π = 3π/4; x = −1, y = −1 gives π/4 + π = 5π/4, which wraps to −3π/4, keeping
      // the result in −π..π.
      if (x == 0) o = (y >= 0) ? Math.PI / 2 : -Math.PI / 2;
      else o = Math.Atan(y / x);
      if (x < 0) o += Math.PI;
      if (o > Math.PI) o -= 2 * Math.PI;
      double sintheta = Math.Sin(theta);
      double costheta = Math.Cos(theta);
      // Closed-form latitude from the auxiliary angle theta, with no iteration.
      double f = Math.Atan((z * (1 - m_f) + m_ep2 * m_a * sintheta * sintheta * sintheta)
        / ((1 - m_f) * (p - m_ep2 * m_a * costheta * costheta * costheta)));
      // Results are arc-seconds with this system's offset removed, mirroring the addition in
      // CnvTo3D.
      lDeg = RadianToSecond(o) - m_x;
      bDeg = RadianToSecond(f) - m_y;
      return true;
    }
    //秒とラジアンの変換
    public static double RadianToSecond(double radian)
    {
      // π radians gives 648000 seconds (180°).
      return radian * 3600 * 180 / Math.PI;
    }
    public static double SecondToRadian(double second)
    {
      return second * Math.PI / (3600 * 180);
    }
    //度からラジアンへの変換
    public static double DegToRad(double degree)
    {
      return degree * Math.PI / 180;
    }
    //秒とDMS度の変換
    protected static double DmsToSecond(double dddmmss)
    {
      // DDDMMSS is split by truncating toward zero: 1352030.5 gives d = 135, m = 20, s = 30.5, so
      // 487230.5 seconds; a negative input keeps the same sign in every part.
      double d = (int)(dddmmss / 10000);
      double m = (int)((dddmmss - d * 10000) / 100);
      double s = (dddmmss - d * 10000 - m * 100);
      return d * 3600 + m * 60 + s;
    }
    protected static double SecondToDms(double second)
    {
      // Inverse of DmsToSecond: 487230.5 gives d = 135, m = 8120 − 8100 = 20, s = 30.5, rebuilt as
      // 1352030.5.
      double d = (int)(second / 3600);
      double m = (int)(second / 60) - d * 60;
      double s = second - d * 3600 - m * 60;
      return d * 10000 + m * 100 + s;
    }

    //楕円体のパラメータ算出
    //２乗の算出
    protected static double CalcEpow2(double f)
    {
      // First eccentricity squared from flattening, e² = 2f − f²; f = 0.1 gives 0.19.
      return f * (2 - f);
    }
    //dash計算
    protected static double CalcEdashPow2(double f)
    {
      double ep2 = CalcEpow2(f);
      // f = 1 makes 1 − e² zero; 0 is returned instead of dividing by zero.
      if ((1 - ep2) == 0) return 0.0;
      return ep2 / (1 - ep2);
    }
    //算出
    protected static double CalcW(double f, double phi)
    {
      double sinp = Math.Sin(phi);
      // W = sqrt(1 − e² sin²φ), shared by CalcM and CalcN; φ is in radians.
      return Math.Sqrt(1 - CalcEpow2(f) * sinp * sinp);
    }
    //算出
    protected static double CalcV(double f, double phi)
    {
      double cosp = Math.Cos(phi);
      return Math.Sqrt(1 + CalcEdashPow2(f) * cosp * cosp);
    }
    //算出
    protected static double CalcM(double a, double f, double phi)
    {
      double w = CalcW(f, phi);
      // Meridian radius of curvature a(1 − e²)/W³; 0 when W is zero.
      return (w == 0) ? 0.0 : a * (1 - CalcEpow2(f)) / (w * w * w);
    }
    //算出
    protected static double CalcN(double a, double f, double phi)
    {
      double w = CalcW(f, phi);
      // Prime-vertical radius a/W; 0 when W is zero.
      return (w == 0) ? 0.0 : a / w;
    }
    //算出
    protected static double CalcR(double a, double f, double phi)
    {
      // Geometric mean of the two radii of curvature.
      return Math.Sqrt(CalcM(a, f, phi) * CalcN(a, f, phi));
    }
    //子午線上の長さ一般式
    protected static double CalcSfromEpow(double a, double ep2, double ep4, double ep6,
      double ep8, double ep10, double ep12, double ep14, double ep16, double phi)
    {
      // Coefficients of the meridian arc series, truncated after the e¹⁶ term; each c_k starts at
      // power e^(2k), so c8 has one term.
      double c0 = 1 + ((3.0 / 4.0) * ep2) + ((45.0 / 64.0) * ep4) +
        ((175.0 / 256.0) * ep6) + ((11025.0 / 16384.0) * ep8) +
        ((43659.0 / 65536.0) * ep10) + ((693693.0 / 1048576.0) * ep12) +
        ((19324305.0 / 29360128.0) * ep14) + ((4927697775.0 / 7516192768.0) * ep16);
      double c1 = ((3.0 / 4.0) * ep2) + ((15.0 / 16.0) * ep4) +
        ((525.0 / 512.0) * ep6) + ((2205.0 / 2048.0) * ep8) +
        ((72765.0 / 65536.0) * ep10) + ((297297.0 / 262144) * ep12) +
        ((135270135.0 / 117440512.0) * ep14) + ((547521975.0 / 469762048.0) * ep16);
      double c2 = ((15.0 / 64.0) * ep4) + ((105.0 / 256.0) * ep6) +
        ((2205.0 / 4096.0) * ep8) + ((10395.0 / 16384.0) * ep10) +
        ((1486485.0 / 2097152.0) * ep12) + ((45090045.0 / 58720256.0) * ep14) +
        ((766530765.0 / 939524096.0) * ep16);
      double c3 = ((35.0 / 512.0) * ep6) + ((315.0 / 2048.0) * ep8) +
        ((31185.0 / 131072.0) * ep10) + ((165165.0 / 524288.0) * ep12) +
          ((45090045.0 / 117440512.0) * ep14) + ((209053845.0 / 469762048.0) * ep16);
      double c4 = ((315.0 / 16384.0) * ep8) + ((3465.0 / 65536.0) * ep10) +
        ((99099.0 / 1048576.0) * ep12) + ((4099095.0 / 29360128.0) * ep14) +
        ((348423075.0 / 1879048192.0) * ep16);
      double c5 = ((693.0 / 131072.0) * ep10) + ((9009.0 / 524288.0) * ep12) +
        ((4099095.0 / 117440512.0) * ep14) + ((26801775.0 / 469762048.0) * ep16);
      double c6 = ((3003.0 / 2097152.0) * ep12) + ((315315.0 / 58720256.0) * ep14) +
        ((11486475.0 / 939524096.0) * ep16);
      double c7 = ((45045.0 / 117440512.0) * ep14) + ((765765.0 / 469762048.0) * ep16);
      double c8 = ((765765.0 / 7516192768.0) * ep16);
      // Alternating sine terms of even multiples of φ; at φ = 0 every term is zero and the arc
      // length is 0.
      double res = c0 * phi - (c1) * Math.Sin(2 * phi) / 2 +
        (c2) * Math.Sin(4 * phi) / 4 - (c3) * Math.Sin(6 * phi) / 6 +
        (c4) * Math.Sin(8 * phi) / 8 - (c5) * Math.Sin(10 * phi) / 10 +
        (c6) * Math.Sin(12 * phi) / 12 - (c7) * Math.Sin(14 * phi) / 14 +
        (c8) * Math.Sin(16 * phi) / 16;
      return a * (1 - ep2) * res;
    }
    //算出
    protected static double CalcS(double a, double f, double phi)
    {
      double ep2 = CalcEpow2(f);
      // Powers are built from earlier ones so that each needs a single multiplication.
      double ep4 = ep2 * ep2;
      double ep6 = ep2 * ep4;
      double ep8 = ep4 * ep4;
      double ep10 = ep4 * ep6;
      double ep12 = ep6 * ep6;
      double ep14 = ep6 * ep8;
      double ep16 = ep8 * ep8;
      return CalcSfromEpow(a, ep2, ep4, ep6, ep8, ep10, ep12, ep14, ep16, phi);
    }

    //楕円体パラメータの範囲チェック（エラー時は直前のエラー情報を設定）
    private bool CheckParams(double a, double f, double t1, double t2, double t3)
    {
      // Checks run in order and stop at the first failure, so m_lastError describes only that
      // parameter. a must lie in 0..10000000, f in −10..10, and each t in −10000..10000.
      if (a > 10000000 || a < 0)
      {
        m_lastError = "楕円体パラメータの長半径(a)に不正な値(" + a.ToString() + ")が与えられました。";
        return false;
      }
      if (f > 10 || f < -10)
      {
        m_lastError = "楕円体パラメータの扁平率(f)に不正な値(" + f.ToString() + ")が与えられました。";
        return false;
      }
      if (t1 > 10000 || t1 < -10000)
      {
        m_lastError = "楕円体パラメータ(t1)に不正な値(" + t1.ToString() + ")が与えられました。";
        return false;
      }
      if (t2 > 10000 || t2 < -10000)
      {
        m_lastError = "楕円体パラメータ(t2)に不正な値(" + t2.ToString() + ")が与えられました。";
        return false;
      }
      if (t3 > 10000 || t3 < -10000)
      {
        m_lastError = "楕円体パラメータ(t3)に不正な値(" + t3.ToString() + ")が与えられました。";
        return false;
      }
      return true;
    }
    //経緯度の範囲内チェック
    protected static bool CheckGeographicPoint(double x, double y)
    {
      // Bounds are in arc-seconds: x within ±648000 (±180°) and y within ±252000 (±70°), edges
      // included.
      if (648000.0 < x || -648000.0 > x)
        return false;
      if (252000.0 < y || -252000.0 > y)
        return false;
      return true;
    }
    //定数定義
    protected const double GeodeticWGS84_A = 6378137.000;
    protected const double GeodeticWGS84_F = (298.257223563);
    protected const double GeodeticWGS84_T1 = (0.00100);
    protected const double GeodeticWGS84_T2 = (1.00100);
    protected const double GeodeticWGS84_T3 = (-0.00100);
    protected const double GeodeticGRS80_A = 6378137.000;
    protected const double GeodeticGRS80_F = 298.257222101;
    protected const double GeodeticBessel_A = 6377397.155;
    protected const double GeodeticBessel_F = 299.152813;
    protected const double GeodeticW2J_T1 = (146.414);
    protected const double GeodeticW2J_T2 = (-507.337);
    protected const double GeodeticW2J_T3 = (-680.507);
  }
}
