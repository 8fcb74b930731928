using System;
using System.Collections;

namespace AlnoRex
{
	/// <summary>
	/// 幾何計算の共通関数。
	/// 点列は X,Y を交互に並べた配列、矩形は {最小X, 最小Y, 最大X, 最大Y}。
	/// 領域判定の戻り値は 1:内部 2:境界上(交差) 3:外部。
	/// </summary>
	public static class LanvinexMath
	{
		#region --- 基本 ---
		/// <summary> ほぼ 0 か </summary>
		public static bool IsZero(double value)
		{
			return Math.Abs(value) < 1e-10;
		}

		/// <summary> 度→ラジアン </summary>
		public static double ToRadian(double degree)
		{
			return degree * Math.PI / 180.0;
		}

		/// <summary> ラジアン→度 </summary>
		public static double ToDegree(double radian)
		{
			return radian * 180.0 / Math.PI;
		}

		/// <summary> ２点間の距離 </summary>
		public static double Distance(double x0, double y0, double x1, double y1)
		{
			double dx = x1 - x0;
			double dy = y1 - y0;
			return Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary> 秒を度分秒の文字列にする (例: 127845.5 → 35°30'45.50") </summary>
		public static string SecondToDMS(double second)
		{
			// Rounded to 1/100 second first, so 59.999 seconds carries into the minute.
			long cs = (long)Math.Round(Math.Abs(second) * 100);
			return string.Format("{0}{1}°{2:00}'{3:00.00}\"", (second < 0) ? "-" : "",
				cs / 360000, (cs / 6000) % 60, (cs % 6000) / 100.0);
		}

		/// <summary> 度を度分秒の文字列にする </summary>
		public static string DegreeToDMS(double degree)
		{
			return SecondToDMS(degree * 3600);
		}
		#endregion

		#region --- 矩形 ---
		/// <summary> 点列の外接矩形 </summary>
		public static double[] GetBounds(int pointCount, double[] points)
		{
			double[] rect = new double[] { points[0], points[1], points[0], points[1] };
			for (int i = 1; i < pointCount; i++)
				JoinRect(rect, points[2 * i], points[2 * i + 1]);
			return rect;
		}

		/// <summary> rect を rect2 を含むように広げる。rect 自身を書き換えて返す </summary>
		public static double[] JoinRect(double[] rect, double[] rect2)
		{
			rect[0] = Math.Min(rect[0], rect2[0]);
			rect[1] = Math.Min(rect[1], rect2[1]);
			rect[2] = Math.Max(rect[2], rect2[2]);
			rect[3] = Math.Max(rect[3], rect2[3]);
			return rect;
		}

		/// <summary> rect を点 (x, y) を含むように広げる。rect 自身を書き換えて返す </summary>
		public static double[] JoinRect(double[] rect, double x, double y)
		{
			rect[0] = Math.Min(rect[0], x);
			rect[1] = Math.Min(rect[1], y);
			rect[2] = Math.Max(rect[2], x);
			rect[3] = Math.Max(rect[3], y);
			return rect;
		}

		/// <summary> 点が矩形内(境界を含む)にあるか </summary>
		public static bool HitTest(double[] rect, double x, double y)
		{
			return rect[0] <= x && x <= rect[2] && rect[1] <= y && y <= rect[3];
		}

		/// <summary> ２つの矩形が重なる(接する)か </summary>
		public static bool HitTest(double[] rect, double[] rect2)
		{
			return rect[0] <= rect2[2] && rect2[0] <= rect[2] && rect[1] <= rect2[3] && rect2[1] <= rect[3];
		}

		/// <summary> 点と矩形の関係。1:内部 2:境界上 3:外部 </summary>
		public static int IsPointInsideRect(double x, double y, double[] rect)
		{
			if (!HitTest(rect, x, y)) return 3;
			if (x == rect[0] || x == rect[2] || y == rect[1] || y == rect[3]) return 2;
			return 1;
		}
		#endregion

		#region --- 多角形 ---
		/// <summary> 符号付き面積の２倍。反時計回りで正 </summary>
		private static double GetArea2(int pointCount, double[] points)
		{
			// Measured from the first vertex, which keeps precision with large coordinates; the
			// closing edge back to the first vertex is included.
			double s = 0;
			for (int i = 1; i < pointCount - 1; i++)
			{
				s += (points[2 * i] - points[0]) * (points[2 * i + 3] - points[1])
					- (points[2 * i + 2] - points[0]) * (points[2 * i + 1] - points[1]);
			}
			return s;
		}

		/// <summary> 多角形の面積 (向きによらず正) </summary>
		public static double GetAreaS(int pointCount, double[] points)
		{
			return Math.Abs(GetArea2(pointCount, points)) / 2;
		}

		/// <summary> 点列が時計回りか (Y 軸上向き) </summary>
		public static bool IsClockwise(int pointCount, double[] points)
		{
			return GetArea2(pointCount, points) < 0;
		}

		/// <summary> 点列の並びを逆にする (配列を書き換える) </summary>
		public static void ReversePoints(int pointCount, double[] points)
		{
			for (int i = 0, j = pointCount - 1; i < j; i++, j--)
			{
				double x = points[2 * i], y = points[2 * i + 1];
				points[2 * i] = points[2 * j];
				points[2 * i + 1] = points[2 * j + 1];
				points[2 * j] = x;
				points[2 * j + 1] = y;
			}
		}

		/// <summary> 始点と終点が一致しているか </summary>
		public static bool IsClose(int pointCount, double[] points)
		{
			return pointCount >= 2 && points[0] == points[2 * pointCount - 2]
				&& points[1] == points[2 * pointCount - 1];
		}

		/// <summary> 多角形の面積中心 (面積 0 なら頂点の平均) </summary>
		public static void GetAreaPoint(int pointCount, double[] points, ref double cx, ref double cy)
		{
			GetAreaPoint(new double[][] { points }, new int[] { pointCount }, ref cx, ref cy);
		}

		/// <summary> 複数パート(穴は逆回り)の多角形の面積中心 </summary>
		public static void GetAreaPoint(double[][] parts, ref double cx, ref double cy)
		{
			int[] counts = new int[parts.Length];
			for (int p = 0; p < parts.Length; p++) counts[p] = parts[p].Length / 2;
			GetAreaPoint(parts, counts, ref cx, ref cy);
		}

		private static void GetAreaPoint(double[][] parts, int[] counts, ref double cx, ref double cy)
		{
			// Signed areas are summed, so a hole running the other way is subtracted. Moments
			// are taken about the first vertex of the first part.
			double ox = parts[0][0], oy = parts[0][1];
			double a = 0, mx = 0, my = 0, sx = 0, sy = 0;
			int n = 0;
			for (int p = 0; p < parts.Length; p++)
			{
				double[] pts = parts[p];
				for (int i = 0; i < counts[p]; i++)
				{
					int j = (i + 1) % counts[p];
					double x0 = pts[2 * i] - ox, y0 = pts[2 * i + 1] - oy;
					double x1 = pts[2 * j] - ox, y1 = pts[2 * j + 1] - oy;
					double c = x0 * y1 - x1 * y0;
					a += c;
					mx += (x0 + x1) * c;
					my += (y0 + y1) * c;
					sx += x0;
					sy += y0;
					n++;
				}
			}
			if (a != 0)
			{
				cx = ox + mx / (3 * a);
				cy = oy + my / (3 * a);
			}
			else if (n > 0)
			{
				cx = ox + sx / n;
				cy = oy + sy / n;
			}
		}

		/// <summary> 点と多角形の関係。1:内部 2:境界上 3:外部 </summary>
		public static int IsPointInsideArea(double x, double y, int pointCount, double[] area)
		{
			bool inside = false;
			for (int i = 0; i < pointCount; i++)
			{
				int j = (i + 1) % pointCount;
				double x0 = area[2 * i], y0 = area[2 * i + 1];
				double x1 = area[2 * j], y1 = area[2 * j + 1];
				if ((x1 - x0) * (y - y0) == (y1 - y0) * (x - x0)
					&& Math.Min(x0, x1) <= x && x <= Math.Max(x0, x1)
					&& Math.Min(y0, y1) <= y && y <= Math.Max(y0, y1))
					return 2;
				// Even-odd rule on a ray toward +X, so the winding of the area does not matter.
				if ((y0 > y) != (y1 > y) && x < x0 + (y - y0) * (x1 - x0) / (y1 - y0))
					inside = !inside;
			}
			return inside ? 1 : 3;
		}

		/// <summary> 線分と多角形の関係。1:内部 2:境界と交差(接触) 3:外部 </summary>
		public static int IsLineInsideArea(double xs, double ys, double xe, double ye, int pointCount, double[] area)
		{
			double t = 0, cx = 0, cy = 0;
			for (int i = 0; i < pointCount; i++)
			{
				int j = (i + 1) % pointCount;
				if (CrossPoint(xs, ys, xe, ye, area[2 * i], area[2 * i + 1], area[2 * j], area[2 * j + 1], ref t, ref cx, ref cy))
					return 2;
			}
			// Without a crossing the whole segment is on one side; its midpoint tells which.
			return IsPointInsideArea((xs + xe) / 2, (ys + ye) / 2, pointCount, area);
		}
		#endregion

		#region --- 線 ---
		/// <summary>
		/// 線分 A-B と線分 C-D の交点 (接触を含む)。重なる場合は A に最も近い点。
		/// t は A からの比率 (0..1)。
		/// </summary>
		private static bool CrossPoint(double ax, double ay, double bx, double by,
			double cx, double cy, double dx, double dy, ref double t, ref double px, ref double py)
		{
			double rx = bx - ax, ry = by - ay;
			double sx = dx - cx, sy = dy - cy;
			double qx = cx - ax, qy = cy - ay;
			double den = rx * sy - ry * sx;
			if (den == 0)
			{
				double rr = rx * rx + ry * ry;
				// Parallel: only a collinear overlap meets. A zero-length A-B is never a crossing.
				if (rr == 0 || qx * ry - qy * rx != 0) return false;
				double t0 = (qx * rx + qy * ry) / rr;
				double t1 = t0 + (sx * rx + sy * ry) / rr;
				double tmin = Math.Max(0, Math.Min(t0, t1));
				if (tmin > Math.Min(1, Math.Max(t0, t1))) return false;
				t = tmin;
			}
			else
			{
				t = (qx * sy - qy * sx) / den;
				double u = (qx * ry - qy * rx) / den;
				if (t < 0 || t > 1 || u < 0 || u > 1) return false;
			}
			px = ax + t * rx;
			py = ay + t * ry;
			return true;
		}

		/// <summary> 線分と折れ線の交点のうち始点に最も近いもの </summary>
		public static bool IsLinePolylineCross(double xs, double ys, double xe, double ye,
			int pointCount, double[] points, ref double cx, ref double cy)
		{
			double best = -1, t = 0, px = 0, py = 0;
			for (int i = 0; i < pointCount - 1; i++)
			{
				if (!CrossPoint(xs, ys, xe, ye, points[2 * i], points[2 * i + 1], points[2 * i + 2], points[2 * i + 3], ref t, ref px, ref py))
					continue;
				if (best < 0 || t < best)
				{
					best = t;
					cx = px;
					cy = py;
				}
			}
			return best >= 0;
		}

		/// <summary> 水平線分 (xs,ys)-(xe,ys) と折れ線の交点のうち始点に最も近いもの </summary>
		public static bool IsHLinePolylineCross(double xs, double ys, double xe,
			int pointCount, double[] points, ref double cx, ref double cy)
		{
			return IsLinePolylineCross(xs, ys, xe, ys, pointCount, points, ref cx, ref cy);
		}

		/// <summary> 線分と折れ線の交点の数。crossPoints があれば交点 {x, y} を追加する </summary>
		public static int GetLinePolylineCross(double xs, double ys, double xe, double ye,
			int pointCount, double[] points, ArrayList crossPoints)
		{
			int count = 0;
			double t = 0, px = 0, py = 0;
			for (int i = 0; i < pointCount - 1; i++)
			{
				if (!CrossPoint(xs, ys, xe, ye, points[2 * i], points[2 * i + 1], points[2 * i + 2], points[2 * i + 3], ref t, ref px, ref py))
					continue;
				if (crossPoints != null) crossPoints.Add(new double[] { px, py });
				count++;
			}
			return count;
		}

		/// <summary>
		/// 点 (px,py) から線分への垂線の足 (qx,qy)。ratio は線分上の比率、dist は垂線の長さ。
		/// 戻り値 1:足が線分上 0:線分の外 -1:線分の長さが 0
		/// </summary>
		public static int GetVertical(double x0, double y0, double x1, double y1, double px, double py,
			ref double qx, ref double qy, ref double ratio, ref double dist)
		{
			double dx = x1 - x0, dy = y1 - y0;
			double len2 = dx * dx + dy * dy;
			if (len2 == 0) return -1;
			ratio = ((px - x0) * dx + (py - y0) * dy) / len2;
			qx = x0 + ratio * dx;
			qy = y0 + ratio * dy;
			dist = Distance(px, py, qx, qy);
			return (ratio >= 0 && ratio <= 1) ? 1 : 0;
		}

		/// <summary> 点から折れ線への最短距離の２乗。(cx,cy) は折れ線上の最近点。点が無ければ -1 </summary>
		public static double PolylineNear(double x, double y, int pointCount, double[] points, ref double cx, ref double cy)
		{
			double best = -1;
			for (int i = 0; i < pointCount; i++)
			{
				double qx = points[2 * i], qy = points[2 * i + 1];
				if (i + 1 < pointCount)
				{
					// Nearest point of segment i, clamped to its ends.
					double dx = points[2 * i + 2] - qx, dy = points[2 * i + 3] - qy;
					double len2 = dx * dx + dy * dy;
					double r = (len2 == 0) ? 0 : Math.Max(0, Math.Min(1, ((x - qx) * dx + (y - qy) * dy) / len2));
					qx += r * dx;
					qy += r * dy;
				}
				double d = (x - qx) * (x - qx) + (y - qy) * (y - qy);
				if (best < 0 || d < best)
				{
					best = d;
					cx = qx;
					cy = qy;
				}
			}
			return best;
		}

		/// <summary>
		/// 端点が一致する２本の線をつないだ新しい線。つながらなければ null。
		/// 向きは必要に応じて反転する (元の配列は変えない)。
		/// </summary>
		public static double[] JoinLine(double[] line1, double[] line2)
		{
			int n1 = line1.Length, n2 = line2.Length;
			bool s1e2 = line1[0] == line2[n2 - 2] && line1[1] == line2[n2 - 1];
			bool e1s2 = line1[n1 - 2] == line2[0] && line1[n1 - 1] == line2[1];
			bool s1s2 = line1[0] == line2[0] && line1[1] == line2[1];
			bool e1e2 = line1[n1 - 2] == line2[n2 - 2] && line1[n1 - 1] == line2[n2 - 1];
			if (!(s1e2 || e1s2 || s1s2 || e1e2)) return null;

			double[] first = (double[])((s1e2) ? line2.Clone() : line1.Clone());
			double[] second = (double[])((s1e2) ? line1.Clone() : line2.Clone());
			if (s1s2 && !e1s2 && !s1e2) ReversePoints(n1 / 2, first);
			if (e1e2 && !e1s2 && !s1e2 && !s1s2) ReversePoints(n2 / 2, second);

			// The shared point is written once.
			double[] line = new double[first.Length + second.Length - 2];
			Array.Copy(first, line, first.Length);
			Array.Copy(second, 2, line, first.Length, second.Length - 2);
			return line;
		}
		#endregion

		/// <summary>
		/// ４点の値を通る３次のスプライン (Catmull-Rom)。
		/// GetValue(0) は２番目、GetValue(1) は３番目の値で、その間を補間する。
		/// </summary>
		public class Spline
		{
			private double m_v0, m_v1, m_v2, m_v3;

			public void SetValues(double v0, double v1, double v2, double v3)
			{
				m_v0 = v0;
				m_v1 = v1;
				m_v2 = v2;
				m_v3 = v3;
			}

			public double GetValue(double t)
			{
				return m_v1 + 0.5 * t * ((m_v2 - m_v0)
					+ t * ((2 * m_v0 - 5 * m_v1 + 4 * m_v2 - m_v3)
					+ t * (3 * (m_v1 - m_v2) + m_v3 - m_v0)));
			}
		}
	}
}
