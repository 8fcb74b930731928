/*
 * Maps the axis-aligned source rectangle (xs,ys)-(xe,ye) onto an arbitrary quadrilateral with a
 * perspective (projective) mapping, and back again. The constructor precomputes every coefficient
 * once. Each Cnv normalizes a point to the unit square and evaluates a ratio of linear terms. Each
 * Inv applies the inverse ratio and then scales back to the source rectangle. The corners map in
 * order: (xs,ys) to the lower-left, (xe,ys) to the lower-right, (xe,ye) to the upper-right and
 * (xs,ye) to the upper-left.
 */
namespace AlnoRex
{
	/// <summary>
	/// 擬似仿画面変換クラス
	/// </summary>
	public class TransCnv
	{
		/// <summary>
		/// d123, d124, d134 and d234 are cross products of corner vectors taken from the lower-left
		/// corner, that is, twice the signed areas of triangles of corners. d1234 is twice the
		/// quadrilateral's area.
		/// </summary>
		private double d123;
		private double d124;
		private double d134;
		private double d234;
		private double d1234;
		/// <summary>
		/// Used only by the inverse coefficients A0 and B0.
		/// </summary>
		private double s11;
		private double s22;
		/// <summary>
		/// Source rectangle size. A zero in either makes every Cnv return false.
		/// </summary>
		private double sx;
		private double sy;
		private double x0;
		private double y0;
		/// <summary>
		/// Lowercase coefficients belong to the forward mapping; c1 and c2 are always 0.
		/// </summary>
		private double a0;
		private double b0;
		private double c0;
		private double a1;
		private double b1;
		private double c1;
		private double a2;
		private double b2;
		private double c2;
		private double X0;
		private double Y0;
		/// <summary>
		/// Uppercase coefficients belong to the inverse mapping; C1 and C2 are always 0.
		/// </summary>
		private double A0;
		private double B0;
		private double C0;
		private double A1;
		private double B1;
		private double C1;
		private double A2;
		private double B2;
		private double C2;

		/// <summary>
		/// 座標変換クラスのインスタンスを生成する。
		/// </summary>
		/// <param name="xs">変形元座標のＸ座標初期値</param>
		/// <param name="ys">変形元座標のＹ座標初期値</param>
		/// <param name="xe">変形元座標のＸ座標終了値</param>
		/// <param name="ye">変形元座標のＹ座標終了値</param>
		/// <param name="lbX">変形先左下のＸ座標値</param>
		/// <param name="lbY">変形先左下のＹ座標値</param>
		/// <param name="rbX">変形先右下のＸ座標値</param>
		/// <param name="rbY">変形先右下のＹ座標値</param>
		/// <param name="rtX">変形先右上のＸ座標値</param>
		/// <param name="rtY">変形先右上のＹ座標値</param>
		/// <param name="ltX">変形先左上のＸ座標値</param>
		/// <param name="ltY">変形先左上のＹ座標値</param>
		public TransCnv(double xs, double ys, double xe, double ye,
						double lbX, double lbY, double rbX, double rbY, double rtX, double rtY, double ltX, double ltY)
		{
			x0 = xs;
			y0 = ys;
			sx = xe -xs;
			sy = ye - ys;
			X0 = lbX;
			Y0 = lbY;
			// Edge vectors from the lower-left corner to the other three corners.
			double dx1 = rbX - X0;
			double dy1 = rbY - Y0;
			double dx2 = rtX - X0;
			double dy2 = rtY - Y0;
			double dx3 = ltX - X0;
			double dy3 = ltY - Y0;
			d123 = dx1 * dy2 - dx2 * dy1;
			d124 = dx1 * dy3 - dx3 * dy1;
			d134 = dx2 * dy3 - dx3 * dy2;
			d1234 = d123 + d134;
			// d234 equals twice the area of the triangle formed by the lower-right, upper-right
			// and upper-left corners.
			d234 = d1234 - d124;
			s11 = d123 - d124;
			s22 = d134 - d124;
			a1 = d134 * dx1;
			b1 = d123 * dx3;
			c1 = 0;
			a2 = d134 * dy1;
			b2 = d123 * dy3;
			c2 = 0;
			// These values make the unit-square corners land exactly on the four targets. At (1,0)
			// the denominator is d134 and the numerator is d134·dx1, giving rbX.
			a0 = d134 - d234;
			b0 = d123 - d234;
			c0 = d234;
			A1 = -d123 * d234 * dy3;
			B1 =  d123 * d234 * dx3;
			C1 = 0;
			A2 =  d134 * d234 * dy1;
			B2 = -d134 * d234 * dx1;
			C2 = 0;
			// Built so that the inverse undoes the forward mapping. For example, (rbX,rbY) gives a
			// denominator of -d123·d124·d234 and returns (xe,ys).
			A0 = -s11 * d123 * dy3 + s22 * d134 * dy1;
			B0 =  s11 * d123 * dx3 - s22 * d134 * dx1;
			C0 = -d123 * d124 * d134;
		}

		/// <summary>
		/// 座標変換を行う。
		/// </summary>
		/// <param name="srcX">変換元座標のＸ値（注）変換パラメータを参照のこと。</param>
		/// <param name="srcY">変換元座標のＹ値（注）変換パラメータを参照のこと。</param>
		/// <param name="dstX">変換先座標のＸ値</param>
		/// <param name="dstY">変換先座標のＹ値</param>
		/// <returns>変換できたらtrue</returns>
		public bool Cnv(double srcX, double srcY, ref double dstX, ref double dstY)
		{
			if (sx == 0 || sy == 0)
				return false;
			srcX = (srcX - x0) / sx;
			srcY = (srcY - y0) / sy;
			// A zero denominator means the point maps to infinity, so false is returned and the
			// outputs are left unset.
			double work = a0 * srcX + b0 * srcY + c0;
			if (work == 0)
				return false;
			dstX = (a1 * srcX + b1 * srcY + c1) / work + X0;
			dstY = (a2 * srcX + b2 * srcY + c2) / work + Y0;
			return true;
		}

		/// <summary>
		/// 座標変換を行う。
		/// </summary>
		/// <param name="x">(入出力)変換元座標のＸ値（注）変換パラメータを参照のこと。</param>
		/// <param name="y">(入出力)変換元座標のＹ値（注）変換パラメータを参照のこと。</param>
		/// <returns>変換できたらtrue</returns>
		public bool Cnv(ref double x, ref double y)
		{
			if (sx == 0 || sy == 0)
				return false;
			// Same computation as the overload above, but it overwrites x and y in place and only
			// on success.
			double dx = (x - x0) / sx;
			double dy = (y - y0) / sy;
			double work = a0 * dx + b0 * dy + c0;
			if (work == 0)
				return false;
			x = (a1 * dx + b1 * dy + c1) / work + X0;
			y = (a2 * dx + b2 * dy + c2) / work + Y0;
			return true;
		}

		/// <summary>
		/// ポリゴンの変形を行う。
		/// </summary>
		/// <param name="count">点の数</param>
		/// <param name="points">[2 * count]の変換元座標点配列を入力し、変換後座標を上書きを行って返す。（注）変換パラメータを参照のこと。</param>
		/// <returns>変換パラメータが有効ならtrue</returns>
		public bool Cnv(int count, double[] points)
		{
			if (sx == 0 || sy == 0)
				return false;
			for (int i = 0; i < count; i++)
			{
				double dx = (points[2 * i] - x0) / sx;
				double dy = (points[2 * i + 1] - y0) / sy;
				double work = a0 * dx + b0 * dy + c0;
				// Points with a zero denominator are left unchanged while the rest are converted.
				// The result is still true, so true only means sx and sy are non-zero.
				if (work == 0)
					continue;
				points[2 * i] =     (a1 * dx + b1 * dy + c1) / work + X0;
				points[2 * i + 1] = (a2 * dx + b2 * dy + c2) / work + Y0;
			}
			return true;
		}

		/// <summary>
		/// 逆の座標変換を行う。
		/// </summary>
		/// <param name="srcX">変換元座標のＸ値</param>
		/// <param name="srcY">変換元座標のＹ値</param>
		/// <param name="dstX">変換先座標のＸ値（注）変換パラメータを参照のこと。</param>
		/// <param name="dstY">変換先座標のＹ値（注）変換パラメータを参照のこと。</param>
		/// <returns>変換できたらtrue</returns>
		public bool Inv(double srcX, double srcY, ref double dstX, ref double dstY)
		{
			srcX -= X0;
			srcY -= Y0;
			// Unlike Cnv there is no sx or sy check; only a zero denominator returns false.
			double work = A0 * srcX + B0 * srcY + C0;
			if (work == 0)
				return false;
			dstX = sx * (A1 * srcX + B1 * srcY + C1) / work + x0;
			dstY = sy * (A2 * srcX + B2 * srcY + C2) / work + y0;
			return true;
		}

		/// <summary>
		/// 逆の座標変換を行う。
		/// </summary>
		/// <param name="x">(入出力)変換元座標のＸ値（注）変換パラメータを参照のこと。</param>
		/// <param name="y">(入出力)変換元座標のＹ値（注）変換パラメータを参照のこと。</param>
		/// <returns>変換できたらtrue</returns>
		public bool Inv(ref double x, ref double y)
		{
			double dx = x - X0;
			double dy = y - Y0;
			double work = A0 * dx + B0 * dy + C0;
			if (work == 0)
				return false;
			x = sx * (A1 * dx + B1 * dy + C1) / work + x0;
			y = sy * (A2 * dx + B2 * dy + C2) / work + y0;
			return true;
		}

		/// <summary>
		/// 逆のポリゴン座標変換を行う。
		/// </summary>
		/// <param name="count">点の数</param>
		/// <param name="points">[2 * count]の変換元座標点配列を入力し、変換後座標を上書きを行って返す。（注）変換パラメータを参照のこと。</param>
		/// <returns>[2 * count]の変換後座標点配列（上書き）。常にtrue</returns>
		public bool Inv(int count, double[] points)
		{
			for (int i = 0; i < count; i++)
			{
				// Per-point failures are ignored: those points keep their input values, and the
				// method always returns true.
				Inv(ref points[2 * i], ref points[2 * i + 1]);
			}
			return true;
		}
	}
}
