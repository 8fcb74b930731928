/*
 * Angle and rectangle types for map positions. LatLon stores an angle as integer degrees, integer
 * minutes and fractional seconds, converts to and from decimal degrees and total seconds, and adds
 * or subtracts with carries between the fields. MapRect holds a rectangle either as four LatLon
 * edges or as four plain doubles, with a flag choosing which set its Left, Right, Top and Bottom
 * properties read.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace AlnoRex.WMS
{
	/// <summary>
    /// 緯度経度クラス
	/// </summary>
	public class LatLon {
		/// <summary>
		/// The sign lives in degree; minute and second are added to it as positive amounts, so
		/// -2°30'0" means -2 + 0.5 = -1.5.
		/// </summary>
		private int degree;
		private int minute;
		private double second;

		public double Decimal { get { return LatLon2Decimal(degree, minute, second); } }
		public int Degree { get { return degree; } }
		public int Minute { get { return minute; } }
		public double Second { get { return second; } }

		public LatLon() { degree = 0; minute = 0; second = 0; }
		public LatLon(int deg, int min, double sec) {
			degree = deg; minute = min; second = sec;
		}
		public LatLon(LatLon ll) {
			degree = ll.degree; minute = ll.minute; second = ll.second;
		}
		public LatLon(double val) {
			Set(val);
		}

		// 緯度経度を比較し小さい方の値にそろえる
		public void SetCompareMin(LatLon ll) {
			if (ll.Decimal < this.Decimal) {
				degree = ll.degree; minute = ll.minute; second = ll.second;
			}
		}
		// 緯度経度を比較し大きい方の値にそろえる
		public void SetCompareMax(LatLon ll) {
			if (this.Decimal < ll.Decimal) {
				degree = ll.degree; minute = ll.minute; second = ll.second;
			}
		}

		// 度分秒で設定
		public void Set(double decVal) {
			// Uses floor for every field, so 35.5 gives 35°30'0" and -1.5 gives -2°30'0";
			// fractional seconds are dropped.
			degree = (int)Math.Floor(decVal);
			decVal -= degree;
			decVal *= 60;
			minute = (int)Math.Floor(decVal);
			decVal -= minute;
			decVal *= 60;
			second = Math.Floor(decVal);
		}

		// 秒に変換
		public double ToSeconds() {
			return (Math.Abs(degree) * 60 * 60) + (minute * 60) + second;
		}

		// 文字列に変換
		public override string ToString() {
			// Seconds use the current culture's default fixed-point precision.
			return string.Format("{0}°{1}' {2:f}\"", degree, minute, second);
		}

		// 度分秒を十進変換
		public static double LatLon2Decimal(double deg, double min, double sec) {
			return deg + (min / 60) + (sec / 3600);
		}

		// 指定された秒から緯度経度生成
		public static LatLon FromSeconds(double seconds) {
			// Negative input keeps minutes and seconds positive: -3661 first splits into 1°1'1",
			// the degree becomes -1, and since 61 seconds remain it becomes -2 with 3600 - 61 =
			// 3539 seconds, i.e. -2°58'59".
			bool bMinus = false;
			if ( seconds < 0) {
				bMinus = true;
				seconds = Math.Abs (seconds);
			}

			int deg = (int)(seconds / (60*60));
			seconds -= (deg * 60 * 60);
			int min = (int)(seconds / 60);
			seconds -= (min * 60);
			double sec = seconds;

			if ( bMinus ) {
				double rest = (min * 60) + sec;
				deg *= -1;
				if ( rest > 0 ) {
					deg -= 1;
					rest = (60 * 60) - rest;
					min = (int)(rest / 60);
					sec = rest - (min * 60);
				}
			}

			return new LatLon(deg, min, sec);
		}

		//一致判定
		public bool CompareTo(LatLon ll) {
			// Exact equality of all three fields, including the double seconds; it returns a bool,
			// not an ordering.
			if ( this.degree != ll.degree || this.minute != ll.minute || this.second != ll.second )		return false;
			return true;
		}

		/// <summary>
		/// Compares degree, then minute, then second, e.g. 10°5'59" &lt; 10°6'0". No equality
		/// operator is defined, so == on LatLon compares references.
		/// </summary>
		public static bool operator < (LatLon ll1, LatLon ll2) {
			if ( ll1.Degree < ll2.Degree )		return true;
			if ( ll1.Degree > ll2.Degree )		return false;

			if ( ll1.Minute < ll2.Minute )		return true;
			if ( ll1.Minute > ll2.Minute )		return false;

			if ( ll1.Second < ll2.Second )		return true;

			return false;
		}
		public static bool operator > (LatLon ll1, LatLon ll2) {
			return ll2 < ll1;
		}

		/// <summary>
		/// Seconds are carried into minutes and minutes into degrees, e.g. 10°59'50" + 0°0'20"
		/// gives 11°0'10".
		/// </summary>
		public static LatLon operator + (LatLon ll1, LatLon ll2) {
			double deg  = ll1.Degree;
			double min  = ll1.Minute;
			double sec  = ll1.Second;

			// 秒
			sec += ll2.Second;
			if (60 <= sec) {
				sec -= 60;
				min += 1;
				if (60 < min) {
					min -= 60;
					deg += 1;
				}
			}

			// 分
			min += ll2.Minute;
			if (60 <= min) {
				min -= 60;
				deg += 1;
			}

			// 度
			deg += ll2.Degree;

			// デバッグ用
			try {
				// The range check only writes to the debug output; the result is returned
				// unchanged.
				if ( min < 0 || 60 <= min || sec < 0 || 60 <= sec )
					throw new Exception("計算がおかしいです");
			}
			catch(Exception ex1) {
				Debug.WriteLine(ex1.Message);
			}

			return new LatLon((int)deg, (int)min, sec);
		}
		/// <summary>
		/// Borrows from minutes and degrees, e.g. 10°0'10" - 0°0'20" gives 9°59'50".
		/// </summary>
		public static LatLon operator - (LatLon ll1, LatLon ll2) {
			double deg  = ll1.Degree;
			double min  = ll1.Minute;
			double sec  = ll1.Second;

			// 秒
			sec -= ll2.Second;
			if ( sec < 0) {
				sec += 60;
				min -= 1;
				if ( min < 0) {
					min += 60;
					deg -= 1;
				}
			}

			// 分
			min -= ll2.Minute;
			if ( min < 0) {
				min += 60;
				deg -= 1;
			}

			// 度
			deg -= ll2.Degree;


			// デバッグ用
			try {
				if ( min < 0 || 60 <= min || sec < 0 || 60 <= sec )
					throw new Exception("計算がおかしいです");
			}
			catch(Exception ex1) {
				Debug.WriteLine(ex1.Message);
			}

			return new LatLon((int)deg, (int)min, sec);
		}
	}

	/// <summary>
	/// 表示領域を表すクラス
	/// </summary>
	public class MapRect
	{		
		/// <summary>
		/// True selects the LatLon edges and false selects the bb doubles; both sets are kept, and
		/// only the flag decides which one is read.
		/// </summary>
		private bool bLatLon;
		private LatLon llLeft;
		private LatLon llRight;
		private LatLon llTop;
		private LatLon llBottom;
		private double bbLeft = 0;
		private double bbRight = 0;
		private double bbTop = 0;
		private double bbBottom = 0;

		public bool IsLatLon { get { return bLatLon; } }
		/// <summary>
		/// In lat-lon mode these read the LatLon edges, so SetLatLon or the LL_ setters must run
		/// first.
		/// </summary>
		public double Left { get { return bLatLon ? llLeft.Decimal : bbLeft; } }
		public double Right { get { return bLatLon ? llRight.Decimal : bbRight; } }
		public double Top { get { return bLatLon ? llTop.Decimal : bbTop; } }
		public double Bottom { get { return bLatLon ? llBottom.Decimal : bbBottom; } }

		/// <summary>
		/// Uses LatLon subtraction, so borrows between fields apply.
		/// </summary>
		public LatLon LLWidth { get { return LL_Right - LL_Left; } }
		public LatLon LL_Left { get { return llLeft; } set { llLeft = value; } }
		public LatLon LL_Right { get { return llRight; } set { llRight = value; } }
		public LatLon LL_Top { get { return llTop; } set { llTop = value; } }
		public LatLon LL_Bottom { get { return llBottom; } set { llBottom = value; } }

		public MapRect() {
			bLatLon = true;
			llLeft = null;
			llRight = null;
			llTop = null;
			llBottom = null;
		}
		/// <summary>
		/// Copies each LatLon edge into a new object, so changing the copy's edges leaves the
		/// source alone; a null source gives the default lat-lon rectangle with no edges.
		/// </summary>
		public MapRect(MapRect rect)
		{
			if ( rect != null ) {
				bLatLon  = rect.bLatLon;
				llLeft   = rect.llLeft   == null ? null : new LatLon(rect.llLeft);
				llRight  = rect.llRight  == null ? null : new LatLon(rect.llRight);
				llTop    = rect.llTop    == null ? null : new LatLon(rect.llTop);
				llBottom = rect.llBottom == null ? null : new LatLon(rect.llBottom);
				bbLeft   = rect.bbLeft;
				bbRight  = rect.bbRight;
				bbTop    = rect.bbTop;
				bbBottom = rect.bbBottom;
			}
			else {
				bLatLon = true;
				llLeft = null;
				llRight = null;
				llTop = null;
				llBottom = null;
			}
		}

		/// <summary>
		/// Stores the given objects themselves, and the bounding-box values are kept for a later
		/// switch.
		/// </summary>
		public void SetLatLon(LatLon left, LatLon right, LatLon top, LatLon bottom) {
			bLatLon  = true;
			llLeft   = left;
			llRight  = right;
			llTop    = top;
			llBottom = bottom;
		}
		public void SetBoundingBox(double left, double right, double top, double bottom) {
			bLatLon  = false;
			bbLeft   = left;
			bbRight  = right;
			bbTop    = top;
			bbBottom = bottom;
		}

		//一致判定
		public bool CompareTo(MapRect rect) {
			if ( this.bLatLon != rect.bLatLon)		return false;

			if ( this.bLatLon ) {
				if ( !llLeft.CompareTo(rect.llLeft) || !llRight.CompareTo(rect.llRight) )	return false;
				if ( !llTop.CompareTo(rect.llTop) || !llBottom.CompareTo(rect.llBottom) )	return false;
			}
			else {
				if ( bbLeft != rect.bbLeft || bbRight != rect.bbRight )						return false;
				if ( bbTop  != rect.bbTop  || bbBottom != rect.bbBottom )					return false;
			}

			return true;
		}

		// 緯度のオフセット
		public void OffsetLat(bool bAdd, LatLon offset) {
			// The operators return new LatLon objects, so the fields are replaced rather than
			// changed in place, and objects passed to SetLatLon stay as they were.
			if ( bAdd ) {
				llLeft  += offset;
				llRight += offset;
			}
			else {
				llLeft  -= offset;
				llRight -= offset;
			}
		}

		// 経度のオフセット(Yは左上が基点)
		public void OffsetLon(bool bAdd, LatLon offset) {
			if ( bAdd ) {
				llTop    += offset;
				llBottom += offset;
			}
			else {
				llTop    -= offset;
				llBottom -= offset;
			}
		}
	}
}
