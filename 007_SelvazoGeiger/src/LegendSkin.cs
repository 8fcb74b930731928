/*
 * ColorMap turns a reading into a colour through descending thresholds. LegendSkin fills the
 * shared static LegendSkin.ColorMap in its constructor, draws the legend once into a cached
 * bitmap, and copies that bitmap to the lower left of the active view on each draw.
 * GeigerLogMarker colours its dots from the same map.
 */
using System.Collections.Generic;
using System.Drawing;

using AlnoRex;

namespace SelvazoGeiger
{
	class ColorMap
	{
		public string Title = "";
		public string Unit = "";

		public List<double> Values = new List<double>();
		public List<Color> Colors = new List<Color>();

		public ColorMap()
		{
		}

		public Color GetColor(double v)
		{
			Color c = Color.Transparent;

			if (Values.Count > 0)
			{
				c = Colors[0];
				
				// Scans from the smallest threshold upward and takes the colour of the first one
				// that v does not exceed. Values above every threshold after index 0 keep
				// Colors[0]. With the constructor's table, 0.3 fails 0.10, 0.15 and 0.25, then
				// matches 0.5 at index 4. An empty Values list gives Transparent.
				for (int i = Values.Count - 1; i > 0; i--)
				{
					if (v <= Values[i])
					{
						c = Colors[i];
						break;
					}
				}
			}

			return c;
		}
	}

	class LegendSkin : SkinItem
	{
		public static ColorMap ColorMap = new ColorMap();

		private Bitmap m_img = null;

		public LegendSkin(MapView view) : base(view)
		{
			ColorMap.Title = "凡例";
			ColorMap.Unit  = " [μSv/h]";

			ColorMap.Values.Add(5.0);
			ColorMap.Values.Add(5.0);
			ColorMap.Values.Add(2.5);
			ColorMap.Values.Add(1.0);
			ColorMap.Values.Add(0.5);
			ColorMap.Values.Add(0.25);
			ColorMap.Values.Add(0.15f);
			ColorMap.Values.Add(0.10f);

			// Colours pair with Values by index, from the highest threshold down.
			ColorMap.Colors.Add(Color.FromArgb(204, 0, 153));
			ColorMap.Colors.Add(Color.FromArgb(255, 0, 102));
			ColorMap.Colors.Add(Color.FromArgb(255, 102, 0));
			ColorMap.Colors.Add(Color.FromArgb(255, 153, 51));
			ColorMap.Colors.Add(Color.FromArgb(255, 204, 0));
			ColorMap.Colors.Add(Color.FromArgb(153, 204, 0));
			ColorMap.Colors.Add(Color.FromArgb(0, 204, 255));
			ColorMap.Colors.Add(Color.FromArgb(0, 153, 255));
		}

		public override void Dispose()
		{
			if (m_img != null)
			{
				m_img.Dispose();
				m_img = null;
			}

			base.Dispose();
		}

		public override void DrawSkin(Graphics g)
		{
			// The legend bitmap is built on the first draw and reused afterwards; Dispose releases
			// it.
			if (m_img == null)
			{
				m_img = new Bitmap(90, 170);
				using (Graphics gg = Graphics.FromImage(m_img))
				{
					using (Font f = new Font("メイリオ", 10))
					{
						gg.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
						gg.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

						gg.Clear(Color.LightGray);

						SizeF h = gg.MeasureString("123", f);

						PointF pt = new PointF(4, 4);
						gg.DrawString(ColorMap.Title + ColorMap.Unit, f, Brushes.Black, pt);

						pt.X = 24;
						for (int i = 0; i < ColorMap.Values.Count; i++)
						{
							pt.Y += 0.8f * h.Height;

							string str = string.Format("{0:F2}", ColorMap.Values[i]);
							// The first row reads as a lower bound, such as "5.00～", and every
							// other row as an upper bound, such as "～0.50".
							str = (i == 0) ? str + "～" : "～" + str;
							gg.DrawString(str, f, Brushes.Black, pt);

							RectangleF r = new RectangleF(4, pt.Y + 2, 0.7f * h.Height, 0.7f * h.Height);
							using (SolidBrush b = new SolidBrush(ColorMap.Colors[i]))
							{
								gg.FillEllipse(b, r);
								gg.DrawEllipse(Pens.DimGray, r);
							}
						}
					}
				}
			}

			if (Visible && g != null && m_img != null)
			{
				int w = m_img.Width;
				int h = m_img.Height;
				// The cached image is placed 4 px from the left and 24 px above the bottom of the
				// active view.
				Rectangle r = new Rectangle(4, MapView.ActiveMapView.Height - h - 24, w, h);
				g.DrawImage(m_img, r);
			}
		}
	}
}
