/*
 * Map marker that holds one Geiger log as a list of points. Load parses a comma-separated text
 * file into GeigerPoint entries in map coordinates. Draw paints the track, a dot per point
 * coloured from LegendSkin.ColorMap, and value labels. OnClick finds the point nearest a click and
 * hands it to GeigerPointInfoSkin.TheSkin for display.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;

using AlnoRex.Markers;
using AlnoRex;

namespace SelvazoGeiger
{
	class GeigerLogMarker : GeoMarker
	{
		private string m_filename = "";

		public List<GeigerPoint> Points = new List<GeigerPoint>();

		public GeigerLogMarker()
		{
		}

		public void Clear()
		{
			Points.Clear();
		}

		/// <summary>
		/// Always reports no hit; points are picked through OnClick instead.
		/// </summary>
		public override bool HitTest(double x, double y)
		{
			return false;
		}

		public override void Draw(MapRenderer renderer, Graphics g)
		{
			if (Visible && g != null && renderer != null && Points.Count > 0)
			{
				Font font = new Font(GIS.Localizer.CurrentFontName, 9);
				StringFormat format = new StringFormat();

				Pen pen = new Pen(Color.Red);
				Brush brush = new System.Drawing.SolidBrush(Color.Red);

				// pt0 and pt hold the previous and current screen positions of each segment. pts
				// keeps every screen position so the dot and label passes below reuse them without
				// converting again.
				PointF pt, pt0 = renderer.SystemToScreenF(Points[0].X, Points[0].Y);
				pt = pt0;

				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

				List<PointF> pts = new List<PointF>();
				pts.Add(pt0);

				RectangleF rect = new RectangleF(0, 0, renderer.Width, renderer.Height);

				for (int i = 1; i < Points.Count; i++)
				{
					pt0 = pt;
					pt = renderer.SystemToScreenF(Points[i].X, Points[i].Y);

					// A segment is drawn when either end is inside the view, so lines that leave
					// the screen still show. A 4 px light gray stroke under a 2 px red one gives
					// the track an outline.
					if (rect.Contains(pt0) || rect.Contains(pt))
					{
						pen.Color = Color.LightGray;
						pen.Width = 4.0f;
						g.DrawLine(pen, pt0, pt);
						pen.Color = Color.Red;
						pen.Width = 2.0f;
						g.DrawLine(pen, pt0, pt);
					}

					pts.Add(pt);
				}

				{
					int siz = 8;
					for (int i = 0; i < Points.Count; i++)
					{
						pt = pts[i];
						if (rect.Contains(pt))
						{
							double v = Points[i].Value;
							Color c = LegendSkin.ColorMap.GetColor(v);

							using (SolidBrush f = new SolidBrush(c))
							{
								// Dots are 8 px circles centred on the point; for example, a point
								// at (100, 50) fills the box from (96, 46) to (104, 54).
								g.FillEllipse(f, (int)(pt.X - siz / 2), (int)(pt.Y - siz / 2), siz, siz);
							}
						}
					}

					string str = "";
					RectangleF lab = new RectangleF();
					for (int i = 0; i < Points.Count; i++)
					{
						pt = pts[i];
						if (rect.Contains(pt))
						{
							str = Points[i].Value.ToString();
							if (str != null && str.Length > 0)
							{
								SizeF sz = g.MeasureString(str, font);
								Point pos = new Point((int)pt.X + siz / 2, (int)(pt.Y - sz.Height / 2));
								RectangleF rr = new RectangleF(pos.X, pos.Y, sz.Width, sz.Height);
								// Each label starts 4 px right of its point and is vertically
								// centred on it. It is skipped when it overlaps the last label
								// drawn, held in lab, and only drawn labels update lab.
								if (!rr.IntersectsWith(lab))
								{
									DrawEdgeText(g, Color.Black, Color.White, font, str, pos.X, pos.Y);
									lab = rr;
								}
							}
						}
					}
				}

				pen.Dispose();
				brush.Dispose();
				font.Dispose();
			}
		}

		private bool LoadColorMap()
		{
			string fname = System.IO.Path.Combine(AppWorksMain.AppRootPath, "ColorMap.xml");
			if (!System.IO.File.Exists(fname)) return false;

			try
			{
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(fname);
				reader.XmlResolver = null;
				doc.Load(reader);
				reader.Close();

				System.Xml.XmlNodeList list = doc.GetElementsByTagName("ColorMap");
				if (list.Count == 0)
					return false;

				GeoColorMap cmap = new GeoColorMap();
				cmap.Load(list[0]);

				return true;
			}
			catch
			{
				return false;
			}
		}

		public bool Load(string filename)
		{
			// Points are cleared first, so loading replaces any earlier contents.
			Clear();

			AlnoRex.Coordinate.GeoTransrator tr = new AlnoRex.Coordinate.GeoTransrator(
				AlnoRex.Coordinate.GeoCoords.WGS84, GIS.SystemCoord);

			string h = "SysTime,UtcTime,Coord,Lat[deg],Lon[deg],Geiger[cpm],Geiger[msv],Warmup,Battery";

			bool hfnd = false;
			string[] lines = System.IO.File.ReadAllLines(filename);
			for (int i = 0; i < lines.Length; i++)
			{
				string l = lines[i];
				if (l == "") continue;

				if (!hfnd)
				{
					// The first non-empty line must match the header exactly, untrimmed; anything
					// else rejects the whole file before any point is added.
					if (l != h) return false;
					hfnd = true;
					continue;
				}

				string[] rec = l.Trim().Split(',');
				double lon, lat, val;
				// A row needs exactly nine fields after trimming: latitude is field 3, longitude
				// field 4 and the value field 6, all parsed with invariant culture, so '.' is the
				// decimal separator. Rows that fail any check are skipped silently, and a file
				// with only the header still returns true with no points.
				if (rec.Length == 9
					&& double.TryParse(rec[4], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out lon)
					&& double.TryParse(rec[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out lat)
					&& double.TryParse(rec[6], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val))
				{
					GeigerPoint p = new GeigerPoint();
					p.Lon  = lon;
					p.Lat  = lat;
					// Longitude and latitude are converted from WGS84 into the map's system
					// coordinates, which Draw and OnClick turn into screen positions.
					tr.Convert(p.Lon, p.Lat, ref p.X, ref p.Y);
					p.Value = val;
					p.SysTime = rec[0];
					Points.Add(p);
				}
			}

			m_filename = filename;
			return true;
		}

		public bool OnClick(System.Windows.Forms.MouseEventArgs e)
		{
			float siz = 32.0f;
			// Candidates must lie inside the view and inside a 32 px square centred on the click.
			// Of these, the one with the smallest squared screen distance wins: points 3 px and 10
			// px away give 9 and 100, so the first is picked.
			RectangleF rect = new RectangleF(e.X - siz / 2, e.Y - siz / 2, siz, siz);

			MapView view = MapView.ActiveMapView;
			RectangleF vrct = new RectangleF(0, 0, view.Width, view.Height);

			GeigerPoint nearest = null;
			double min_len = double.MaxValue;
			if (Visible && view != null && Points.Count > 0 && GeigerPointInfoSkin.TheSkin != null)
			{
				foreach (GeigerPoint p in Points)
				{
					PointF pt = view.SystemToScreenF(p.X, p.Y);
					if (vrct.Contains(pt) && rect.Contains(pt))
					{
						double dx = pt.X - e.X;
						double dy = pt.Y - e.Y;
						double len = dx * dx + dy * dy;
						if (len < min_len)
						{
							min_len = len;
							nearest = p;
						}
					}
				}

				if (nearest != null)
				{
					GeigerPointInfoSkin.TheSkin.Point = nearest;
					return true;
				}
			}

			return false;
		}

		public static void DrawMarker(Graphics g, string no, float x, float y, float r, double v)
		{
			Color color = Color.White;
			Brush text_brush = Brushes.White;

			if (v < 0.23)       color = Color.FromArgb(  0,  32,  96);
			else if (v < 0.50)  color = Color.FromArgb(  0, 112, 192);
			else if (v < 0.75)  color = Color.FromArgb(  0, 176, 240);
			else if (v < 1.00)
			{
				color = Color.FromArgb(146, 208,  80);
				text_brush = Brushes.Black;
			}
			else if (v < 3.80)
			{
				color = Color.FromArgb(255, 255,   0);
				text_brush = Brushes.Black;
			}
			else                color = Color.FromArgb(255,   0,   0);

			using (Pen p = new Pen(color, 1.0f))
			{
				using (Brush b = new SolidBrush(color))
				{
					g.FillEllipse(b, x - r, y - r, 2 * r, 2 * r);
					g.DrawEllipse(Pens.White, x - r, y - r, 2 * r, 2 * r);
				}
			}

			using (Font f = new Font("ＭＳゴシック", r, FontStyle.Bold))
			{
				using (StringFormat sf = new StringFormat())
				{
					RectangleF rr = new RectangleF(x - 2 * r, y - 2 * r + 2, 4 * r, 4 * r);
					sf.Alignment = StringAlignment.Center;
					sf.LineAlignment = StringAlignment.Center;
					g.DrawString(no, f, text_brush, rr, sf);
				}
			}
		}
	}
}
