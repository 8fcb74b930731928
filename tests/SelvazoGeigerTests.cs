/*
 * Tests the Geiger log plug-in against the shared active map view: loading logs into a marker, the
 * colours it draws, refusing unknown headers, picking a point by click, and the legend skin. The
 * constructor starts the test application and installs the plug-in when its legend is missing.
 * Dispose clears the logs, closes any bound base map, sets a new default handler and removes the
 * plug-in's skins, so each test starts from the same view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

using AlnoRex;
using AlnoRex.StdCtrls;
using SelvazoGeiger;

namespace AlnoRex.Tests
{
	// Plug-in 007: the Geiger log panel, its marker, click handler and skins (jobs Y1–Y4).
	public class SelvazoGeigerTests : IDisposable
	{
		/// <summary>
		/// A log must start with exactly this header; another header is refused.
		/// </summary>
		private const string Header = "SysTime,UtcTime,Coord,Lat[deg],Lon[deg],Geiger[cpm],Geiger[msv],Warmup,Battery";
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "SelvazoGeigerTests_" + Guid.NewGuid().ToString("N"));
		private MapView m_view;
		/// <summary>
		/// −1 means no base map was opened. Only BindBaseMap sets it, and Dispose closes that map.
		/// </summary>
		private int m_mapID = -1;

		public SelvazoGeigerTests()
		{
			Directory.CreateDirectory(m_dir);
			TestApp.Start();
			m_view = MapView.ActiveMapView;
			m_view.Size = new Size(400, 300);
			// Initialize runs only when no LegendSkin is present, so the plug-in's skins are not
			// added twice to the same view.
			if (!m_view.Skins.Any(s => s.GetType().Name == "LegendSkin"))
				Assert.True(new AppWorksMain().Initialize());
		}

		public void Dispose()
		{
			ClearLogs();
			if (m_mapID >= 0) GIS.Maps.CloseMapSourceByMapID(m_mapID);
			m_view.DefaultEventHandler = new MapViewDefaultEventHandler();
			// The skins are copied to a list first, so the loop does not enumerate Skins while
			// removing from it.
			foreach (SkinItem s in m_view.Skins.Where(s => s.GetType().Namespace == "SelvazoGeiger").ToList())
				m_view.Skins.Remove(s);
			Directory.Delete(m_dir, true);
		}

		private string WriteLog(string header, params string[] rows)
		{
			string file = Path.Combine(m_dir, "log.txt");
			File.WriteAllLines(file, new[] { header }.Concat(rows).ToArray());
			return file;
		}

		private static string Row(double lat, double lon, double msv)
		{
			// Invariant culture keeps the decimal point a dot whatever the machine's locale. The
			// other columns are fixed values, giving nine fields to match the header.
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "10:00:00,01:00:00,WGS84,{0},{1},30,{2},0,90", lat, lon, msv);
		}

		private void ClearLogs()
		{
			// The panel is searched for anywhere under the main form's panel container; if none
			// exists, a new one is made. Its private Clear handler is then invoked by reflection
			// with no sender.
			AppPanel panel = GrmMainForm.MainForm.PanelContainer.Controls.OfType<Control>().SelectMany(Descendants).OfType<AppPanel>().FirstOrDefault() ?? new AppPanel();
			typeof(AppPanel).GetMethod("buttonClear_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { null, EventArgs.Empty });
		}

		private void BindBaseMap()
		{
			// Writes a one-point shapefile at 139, 35 with a NAME field, gives it a WGS84 map
			// coordinate through its GMI file, then opens and binds it.
			string shp = Path.Combine(m_dir, "base.shp");
			AlnoRex.DataConvert.Shape.ShapeFileWriter wr = new AlnoRex.DataConvert.Shape.ShapeFileWriter(shp);
			wr.DbfHeader.Fields.Add(new AlnoRex.DataConvert.Shape.DbfField("NAME", AlnoRex.DataConvert.Shape.DbfFieldTypes.Character, 10, 0));
			AlnoRex.DataConvert.Shape.ShpPoint p = new AlnoRex.DataConvert.Shape.ShpPoint();
			p.X = 139.0; p.Y = 35.0;
			p.Attrs = new System.Collections.ArrayList { "a" };
			wr.WriteEntity(p);
			wr.Close();
			GmiFile gmi = new GmiFile(shp);
			gmi.MapCoord = AlnoRex.Coordinate.GeoCoords.WGS84;
			gmi.Save(shp);
			m_mapID = GIS.Maps.OpenMapSource(shp, new MapOpenOptions());
			m_view.BindMapSource(m_mapID);
		}

		private static IEnumerable<Control> Descendants(Control c)
		{
			// Yields the control itself, then its children, depth first.
			return new[] { c }.Concat(c.Controls.OfType<Control>().SelectMany(Descendants));
		}

		[Fact]
		public void LogOpensAsMarkerDrawnWithBandColoursAndClearRemovesIt()
		{
			// Y1: a log opens as a marker on the active view; its dots take the band colours.
			GeigerLogMarker marker = new GeigerLogMarker();
			Assert.True(marker.Load(WriteLog(Header, Row(35.70, 139.70, 0.1), Row(35.703, 139.703, 5.0))));
			Assert.Equal(2, marker.Points.Count);
			Assert.Equal(139.70, marker.Points[0].Lon, 6);
			Assert.Equal(5.0, marker.Points[1].Value, 6);
			m_view.Markers.Add(marker);
			BindBaseMap();	// the renderer draws markers over bound maps
			m_view.ViewArea.X = marker.Points[0].X;
			m_view.ViewArea.Y = marker.Points[0].Y;
			m_view.ViewArea.Scale = 25000;
			m_view.Redraw();
			using (Bitmap bmp = m_view.GetImage())
			{
				PointF p0 = m_view.SystemToScreenF(marker.Points[0].X, marker.Points[0].Y);
				Assert.Equal(m_view.ClientSize.Width / 2, (int)Math.Round(p0.X));	// the view centres on the first point
				HashSet<int> seen = new HashSet<int>();
				// Every pixel of the rendered image is collected, so the assertions below ask only
				// whether each band colour appears somewhere.
				for (int y = 0; y < bmp.Height; y++)
					for (int x = 0; x < bmp.Width; x++)
						seen.Add(bmp.GetPixel(x, y).ToArgb());
				Assert.Contains(Color.FromArgb(0, 153, 255).ToArgb(), seen);	// 0.1: the lowest band
				Assert.Contains(Color.FromArgb(255, 0, 102).ToArgb(), seen);	// 5.0: the band up to 5.0
			}

			// Y2: Clear removes the logs.
			ClearLogs();
			Assert.DoesNotContain(m_view.Markers, m => m is GeigerLogMarker);
		}

		[Fact]
		public void LogWithOtherHeaderIsRefusedAndShortRowsAreSkipped()
		{
			GeigerLogMarker marker = new GeigerLogMarker();
			Assert.False(marker.Load(WriteLog("Time,Lat,Lon", Row(35.7, 139.7, 0.1))));
			Assert.Empty(marker.Points);
			// The row "1,2,3" has too few fields and is skipped, leaving one point from the valid
			// row.
			Assert.True(marker.Load(WriteLog(Header, Row(35.7, 139.7, 0.1), "1,2,3")));
			Assert.Single(marker.Points);
		}

		[Fact]
		public void ClickOnPointShowsItInInfoSkin()
		{
			// Y3: the plug-in's default handler hands a click to the marker; the nearest point in
			// a 32 px square goes to the info skin.
			GeigerLogMarker marker = new GeigerLogMarker();
			marker.Load(WriteLog(Header, Row(35.70, 139.70, 0.3), Row(35.7005, 139.7005, 0.8)));
			m_view.Markers.Add(marker);
			m_view.ViewArea.X = marker.Points[1].X;
			m_view.ViewArea.Y = marker.Points[1].Y;
			m_view.Redraw();
			Assert.IsType<GeigerLogMarkerOperationHandler>(m_view.DefaultEventHandler);
			PointF pt = m_view.SystemToScreenF(marker.Points[1].X, marker.Points[1].Y);
			// The click lands 5 pixels right of and 5 above the second point, inside its 32-pixel
			// square. The first point lies south-west of the second, away from the click, so the
			// second point is the nearest.
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, (int)pt.X + 5, (int)pt.Y - 5, 0);
			m_view.DefaultEventHandler.OnMouseDown(m_view, e);
			m_view.DefaultEventHandler.OnMouseUp(m_view, e);
			// The info skin is reached through its static TheSkin field by reflection. Its Point
			// field must hold the very point object from the marker, not a copy.
			object skin = typeof(AppWorksMain).Assembly.GetType("SelvazoGeiger.GeigerPointInfoSkin").GetField("TheSkin").GetValue(null);
			Assert.Same(marker.Points[1], skin.GetType().GetField("Point").GetValue(skin));

			// a click far from every point clears it
			e = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
			m_view.DefaultEventHandler.OnMouseDown(m_view, e);
			m_view.DefaultEventHandler.OnMouseUp(m_view, e);
			Assert.Null(skin.GetType().GetField("Point").GetValue(skin));
		}

		[Fact]
		public void LegendSkinDrawsEveryBand()
		{
			// Y4: the legend in the lower left shows one coloured dot per band.
			SkinItem legend = m_view.Skins.First(s => s.GetType().Name == "LegendSkin");
			using (Bitmap bmp = new Bitmap(m_view.Width, m_view.Height))
			using (Graphics g = Graphics.FromImage(bmp))
			{
				legend.DrawSkin(g);
				HashSet<int> seen = new HashSet<int>();
				// The scanned box covers x 4 to 93 and the 170 rows ending 24 pixels above the
				// bottom, which in the 300-pixel view is y 106 to 275.
				for (int y = m_view.Height - 194; y < m_view.Height - 24; y++)
					for (int x = 4; x < 94; x++)
						seen.Add(bmp.GetPixel(x, y).ToArgb());
				int[] bands = { 0xCC0099, 0xFF0066, 0xFF6600, 0xFF9933, 0xFFCC00, 0x99CC00, 0x00CCFF, 0x0099FF };
				// The unchecked cast is needed because 0xFF000000 does not fit in an int. OR-ing
				// it in adds the opaque alpha that ToArgb returns.
				foreach (int rgb in bands)
					Assert.Contains(unchecked((int)0xFF000000) | rgb, seen);
			}
		}
	}
}
