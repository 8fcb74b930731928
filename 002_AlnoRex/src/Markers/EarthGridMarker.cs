//メッシュ格子
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace AlnoRex.Markers
{
	/// <summary>
	/// Draws a graticule in units where 3600 make one degree, with whole-degree lines labelled E/W
	/// and N/S. HitTest always returns false.
	/// </summary>
	public class EarthGridMarker : GeoMarker
	{
		public EarthGridMarker()
		{
        }


		public override bool HitTest(double x, double y)
		{
			return false;
		}


		public override void Draw(MapRenderer renderer, Graphics g)
		{
			if (!Visible || g == null || renderer == null)
				return;
			// 表示するメッシュを範囲を取得
			double[] bounds = LanvinexMath.GetBounds(4, renderer.GetViewBounds());
			// Each bound is truncated to a whole degree and widened by one degree outward, so
			// lines run past the view edges. Example: a left edge of 500000 gives 138*3600 - 3600
			// = 493200.
			int x0 = (int)(bounds[0] / 3600) * 3600 - 3600;
			int y0 = (int)(bounds[1] / 3600) * 3600 - 3600;
			int x1 = (int)(bounds[2] / 3600) * 3600 + 3600;
			int y1 = (int)(bounds[3] / 3600) * 3600 + 3600;
			// 表示領域のサイズ
			int size = Math.Max(Math.Abs(x1 - x0), Math.Abs(y1 - y0)) / 3600;
			// ステップと単位
			int step = 3600;
			// A span under 5 degrees gets a line every 600 units, a sixth of a degree.
			if (size < 5)
				step = 3600 / 6;
			//ペンの準備
			Pen p = new Pen(Color.Gray, 1.0f);
            Font f = new Font("Century", 10.0f, FontStyle.Bold | FontStyle.Italic);
            // One sample label is measured once; its width centres longitude labels and its height
            // centres latitude labels.
            SizeF sFont = g.MeasureString("E123", f);
			// 経線
			string s;
			Point pt0, pt1;
			//経度
            for (int ex = x0; ex <= x1; ex += step)
            {
                //(1) ピクチャボックス内の経線の端点を散布図系で計算
                pt0 = renderer.SystemToScreen((int)ex, y0);
                pt1 = renderer.SystemToScreen((int)ex, y1);
                // An endpoint whose X is int.MinValue is treated as off-screen, and that line is
                // skipped.
                if( pt0.X == int.MinValue || pt1.X == int.MinValue ) continue;
				//刻みによってペンを選択
				p.Width = 1.0f;
				p.DashStyle = DashStyle.Dash;
                // Wider views thin the grid. From 120 degrees, only multiples of 60 degrees are
                // drawn; from 12, only multiples of 6, all solid. Below 12, every line is drawn
                // dashed, except whole degrees, which are solid and 1.5 wide. Each drawn
                // whole-degree line is labelled at one twentieth of its mean endpoint Y, with
                // three digits.
                if (size >= 120)
                {
                    if (ex % (3600 * 60) == 0) { p.Width = 1.0f; p.DashStyle = DashStyle.Solid; }
                    else continue;
                }
                else if (size >= 12)
                {
                    if (ex % (3600 * 6) == 0) { p.Width = 1.0f; p.DashStyle = DashStyle.Solid; }
                    else continue;
                }
                else
                {
                    if (ex % 3600 == 0) { p.Width = 1.5f; p.DashStyle = DashStyle.Solid; }
                }
				//線の描画
                g.DrawLine(p, (Point)pt0, (Point)pt1);
				//1度置きに経度テキストを表示
                if ((ex) % 3600 == 0)
                {
                    // 経度を取得
                    if (ex >= 0)
                        DrawEdgeText(g, Color.DimGray, Color.White, f, "E" + (ex / 3600).ToString().PadLeft(3, '0'), (int)((pt0.X + pt1.X) / 2 - sFont.Width / 2), (pt0.Y + pt1.Y) / 40);
                    else
                        DrawEdgeText(g, Color.DimGray, Color.White, f, "W" + (-ex / 3600).ToString().PadLeft(3, '0'), (int)((pt0.X + pt1.X) / 2 - sFont.Width / 2), (pt0.Y + pt1.Y) / 40);
                }
			}
			//緯度
            for (int ey = y0; ey <= y1; ey += step)
            {
                //(1) ピクチャボックス内の緯線の端点を散布図系で計算
                pt0 = renderer.SystemToScreen(x0, (int)ey);
                pt1 = renderer.SystemToScreen(x1, (int)ey);
                // Latitude lines span the padded x range and follow the same thinning; their N or
                // S labels have two digits and sit at one twentieth of the mean endpoint X.
                if( pt0.X == int.MinValue || pt1.X == int.MinValue ) continue;
				//刻みによってペンを選択
				p.Width = 1.0f;
				p.DashStyle = DashStyle.Dash;
				if (size >= 120)
				{
                    if ((ey) % (3600 * 60) == 0) { p.Width = 1.0f; p.DashStyle = DashStyle.Solid; }
					else continue;
				}
				else if (size >= 12)
				{
                    if ((ey) % (3600 * 6) == 0) { p.Width = 1.0f; p.DashStyle = DashStyle.Solid; }
					else continue;
				}
				else
				{
					if ((ey) % 3600 == 0) { p.Width = 1.5f; p.DashStyle = DashStyle.Solid; }
				}
				//線の描画
				g.DrawLine(p, pt0, pt1);
				//1度置きに緯度テキストを表示
                if ((ey) % 3600 == 0)
                {
                    // 緯度を取得
                    if (ey >= 0)
                        DrawEdgeText(g, Color.Gray, Color.White, f, "N" + (ey / 3600).ToString().PadLeft(2, '0'), (pt0.X + pt1.X) / 40, (int)((pt0.Y + pt1.Y) / 2 - sFont.Height / 2));
                    else
                        DrawEdgeText(g,Color.Gray, Color.White, f, "S" + (-ey / 3600).ToString().PadLeft(2, '0'), (pt0.X + pt1.X) / 40, (int)((pt0.Y + pt1.Y) / 2 - sFont.Height / 2));
                }
			}
			// The pen and font are created on each Draw and released here.
			p.Dispose();//ペン破棄
			f.Dispose();//Font破棄
            return;
       }
	}
}
