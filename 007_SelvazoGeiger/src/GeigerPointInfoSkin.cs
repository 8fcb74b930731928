/*
 * Overlay that rings the point chosen by a map click and shows its coordinates, time and value in
 * a box at the lower right of the view. TheSkin refers to the last instance constructed, and the
 * click code reads it and sets its Point.
 */
using System.Drawing;

using AlnoRex;

namespace SelvazoGeiger
{
	class GeigerPointInfoSkin : SkinItem
	{
		public static GeigerPointInfoSkin TheSkin = null;

		public GeigerPoint Point = null;

		public GeigerPointInfoSkin(MapView view) : base(view)
		{
			TheSkin = this;
		}

		public override void DrawSkin(Graphics g)
		{
			MapView view = MapView.ActiveMapView;

			if (Visible && g != null && view != null && Point != null)
			{
				PointF pt = view.SystemToScreenF(Point.X, Point.Y);

				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

				using (Pen pen = new Pen(Color.DarkBlue, 3.0f))
				{
					float r = 12.0f;
					g.DrawEllipse(pen, pt.X - r / 2, pt.Y - r / 2, r, r);
				}

				int W = 160; int H = 80; int m = 4;
				// The 160×80 box sits 4 px from the right edge and 40 px above the bottom; in an
				// 800×600 view its corner is at (636, 480).
				Rectangle rect = new Rectangle(view.Width - W - m, view.Height - H - 10 * m, W, H);
				System.Drawing.SolidBrush br = new System.Drawing.SolidBrush(Color.FromArgb(128, Color.Black));

				using (br)
				{
					g.FillRectangle(br, rect);
				}

				using (Font font = new Font(GIS.Localizer.CurrentFontName, 9.0f))
				{
					string[] lls = AlnoRex.Coordinate.GeoCoords.WGS84.ToPositionString(
						GIS.IsLangJp, Point.Lon, Point.Lat);

					SizeF sz = g.MeasureString(lls[0], font);

					string a = lls[0];
					string b = lls[1];

					float x = rect.X + 4; 
					float y = rect.Y + 4;
					g.DrawString(lls[0], font, Brushes.White, x, y);
					// Every line steps down by the height measured for the first coordinate
					// string.
					y += sz.Height;
					g.DrawString(lls[1], font, Brushes.White, x, y);
					y += sz.Height;
					g.DrawString(Point.SysTime, font, Brushes.White, x, y);
					y += sz.Height;
					g.DrawString(Point.Value.ToString() + " [μSv/h]", font, Brushes.White, x, y);
				}
			}
		}
	}
}
