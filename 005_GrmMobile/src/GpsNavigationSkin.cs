/*
 * Draws a navigation overlay toward the goal set by SetGoal. It draws a green line from the view
 * centre to the goal's screen point, a flag at the goal, a marker at the centre rotated by the
 * bearing, and a half-transparent box with the distance and direction. DrawSkin recomputes all of
 * this on every paint from the current view area.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;

using AlnoRex;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert.GPS;

using GrmMobile.Properties;

namespace GrmMobile
{
	/// <summary>
	/// GPSナビゲーション機能を表すスキンアイテムクラスです。
	/// </summary>
	public class GpsNavigationSkin : SkinItem
	{
		/// <summary>
		/// インスタンスを初期化します。
		/// </summary>
		/// <param name="view">描画先のMapViewコントローラ</param>
		public GpsNavigationSkin(MapView view)
			: base(view)
		{
		}

		public override void Dispose()
		{
		}

		/// <summary>
		/// ナビゲーションの目的地を設定します。
		/// </summary>
		/// <param name="x">経度（システム地物座標）</param>
		/// <param name="y">緯度（システム地物座標）</param>
		public void SetGoal(double x, double y)
		{
			m_gx = x;
			m_gy = y;
		}
		double m_gx = 0;
		double m_gy = 0;

		/// <summary>
		/// スキンアイテムを描画します。
		/// </summary>
		/// <param name="g">GDI+描画クラスのインスタンス</param>
		public override void DrawSkin(Graphics g)
		{
			if (!Visible) return;
			MapView view = View;

			int sizeM = DefaultMarginSize;

			//位置ボックスの下に左詰めにて表示する
			int top = 0;
			// The text box goes below the first visible PositionBoxSkin, or at the top edge when
			// none is visible.
			foreach (SkinItem item in view.Skins)
			{
				if (item is PositionBoxSkin && item.Visible)
				{
					top = item.Bounds.Bottom + sizeM;
					break;
				}
			}

			//目標地の表示座標を求める
			PointF p = view.SystemToScreenF(m_gx, m_gy);

			//目標地および現在位置の座標値を得る
			//測地座標化し、ラジアン角を得る
			double xx = view.ViewArea.X;
			double yy = view.ViewArea.Y;
			GeoCoord geodesic = new GeoCoord(GeoCoordTypes.Geodesic, 0, Units.Meter);
			// The view area's X,Y and the goal both pass through the same GeoTransrator; the
			// distance d and the angle rad come from their converted difference.
			GeoTransrator gtr = new GeoTransrator(GIS.SystemCoord, geodesic, xx, yy);
			gtr.AxisSwap = true;
			double xx1 = xx;
			double yy1 = yy;
			double xx2 = m_gx;
			double yy2 = m_gy;
			gtr.Convert(ref xx1, ref yy1);
			gtr.Convert(ref xx2, ref yy2);
			xx2 -= xx1;
			yy2 -= yy1;
			double d = Math.Sqrt(xx2 * xx2 + yy2 * yy2);
			double rad = Math.Atan2(yy2, xx2);
			double deg = LanvinexMath.ToDegree(rad);

			//方位角を計算する
			double azimuth = deg + 90 + 180;
			// Turns the Atan2 angle into the direction shown: deg 0 gives 270, and 360 - 270 = 90;
			// deg 90 gives 360, which is not over 360, so the result is 0.
			if (azimuth > 360)
				azimuth -= 360;
			azimuth = 360 - azimuth;

			//距離と方位を表示
			bool isLangJp = GIS.Localizer.IsLangJp;
			string strMessage = isLangJp ? "目標地までの距離：" : "Distance:";
			// From 1000 up, the distance is shown in km with one decimal: 1234.5 becomes 1.2[km].
			if (d >= 1000)
				strMessage += string.Format("{0:F1}[km]", d / 1000);
			else
				strMessage += string.Format("{0:F1}[m]", d);
			strMessage += isLangJp ? string.Format(", 方位：{0:F0}[度]", azimuth) : string.Format(", Direction:{0:F0}[degree]", azimuth);

			//線を引く
			Pen pen = new Pen(Color.Green, 2f);
			g.DrawLine(pen, view.Width / 2, view.Height / 2, (int)p.X, (int)p.Y);
			pen.Dispose();

			//目標地マークを描く
			Image img;
			img = Resources.FlagGoal;
			if (img != null)
			{
				g.DrawImage(img, ((float)p.X), ((float)p.Y) - img.Height);
				img.Dispose();
			}

			//現在位置マークを描く
			img = Resources.GpsNaviLing64;
			if (img != null)
			{
				//時計回り
				deg *= -1;
				// The marker angle is the negated deg minus 225, wrapped once by 360: deg 0 gives
				// -225 + 360 = 135.
				deg -= 225.0;
				if (deg < 0) deg += 360;

				//GraphicsStateを利用する
				GraphicsState gs = g.Save();
				g.TranslateTransform(view.Width / 2, view.Height / 2);
				g.RotateTransform((float)deg);
				g.DrawImage(img, -img.Width / 2, -img.Height / 2);
				img.Dispose();
				g.Restore(gs);
			}

			//情報を表示
			SizeF size = g.MeasureString(strMessage, View.Font);
			// Bounds follows the measured text size, rounded to the nearest pixel, and the same
			// rectangle is filled behind the text.
			Bounds = new Rectangle(sizeM, top, (int)(size.Width + 0.5), (int)(size.Height + 0.5));
			SolidBrush b = new SolidBrush(Color.FromArgb(128, Color.Black));
			g.FillRectangle(b, Bounds);
			b.Dispose();
			g.DrawString(strMessage, View.Font, Brushes.White, sizeM, top);
		}
	}
}
