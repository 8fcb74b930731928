using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

using AlnoRex;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert.GPS;
using AlnoRex.DataConvert.Shape;
using AlnoRex.StdCtrls;
using GrmMobile;
using static AlnoRex.Tests.Dialogs;

namespace AlnoRex.Tests
{
	// Plug-in 005 (GPS): jobs M1–M7 through GrmMobileWorks' menu handlers and skins (they start behind
	// the licence check, which stays), with the GPS receiver stand-in (stubs/gps/nmeagps.py on a socat
	// pty; SerialPort needs stubs/gps/libptymodem.so preloaded) or the location sensor stand-in
	// (stubs/Device, fed from the file GPS_POSITIONS_FILE names).
	public class GrmMobileTests : IDisposable
	{
		private const double Lat = 35.681, Lon = 139.767;
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "GrmMobileTests_" + Guid.NewGuid().ToString("N"));
		private readonly MapView m_view;
		private readonly GrmMobileWorks m_works = new GrmMobileWorks();
		private readonly List<int> m_maps = new List<int>();
		private readonly List<MapSource> m_hidden = new List<MapSource>();
		private Process m_gps = null;
		private string m_dev = null;
		private readonly System.Windows.Forms.Timer m_closer = new System.Windows.Forms.Timer();

		public GrmMobileTests()
		{
			Directory.CreateDirectory(m_dir);
			Dialogs.Reset();
			TestApp.Start();
			m_view = MapView.ActiveMapView;
			m_view.Size = new Size(400, 300);
			// What Initialize sets up after the licence check.
			foreach (string name in new[] { "m_menuItemGpsConnect", "m_menuItemGpsTracing", "m_menuItemGpsTracking", "m_menuItemGpsCheckPoint", "m_menuItemGpsNavigationVisible" })
				Set(name, new ToolStripMenuItem(name));
			Set("m_trackTrans", new GeoTransrator(GIS.SystemCoord, GeoCoords.WorldJGD2000));
			// Message boxes (the export's "done", or an error) are closed, so that no test waits on one.
			m_closer.Interval = 100;
			m_closer.Tick += delegate {
				foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name == "MessageBoxForm").ToList())
					box.Close();
			};
			m_closer.Start();
		}

		public void Dispose()
		{
			if (Item("m_menuItemGpsConnect").Checked)
				Menu("menuItemGpsConnect_Click", Item("m_menuItemGpsConnect"));
			m_works.Dispose();
			StopGps();
			m_closer.Dispose();
			foreach (SkinItem s in m_view.Skins.Cast<SkinItem>().Where(s => s.GetType().Namespace == "GrmMobile").ToList())
				m_view.Skins.Remove(s);
			m_view.CenterCursor = MapView.CenterCursors.Standard;
			foreach (int id in m_maps)
				GIS.Maps.CloseMapSourceByMapID(id);
			foreach (MapSource map in m_hidden)
				map.Visible = true;
			Environment.SetEnvironmentVariable("GPS_POSITIONS_FILE", null);
			Environment.SetEnvironmentVariable("GPS_POSITIONS_INTERVAL", null);
			Directory.Delete(m_dir, true);
		}

		private static string RepoDir([CallerFilePath] string file = "")
		{
			return Path.GetDirectoryName(Path.GetDirectoryName(file));
		}

		private void Set(string field, object value)
		{
			typeof(GrmMobileWorks).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m_works, value);
		}

		private T Get<T>(string field)
		{
			return (T)typeof(GrmMobileWorks).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_works);
		}

		private ToolStripMenuItem Item(string field)
		{
			return Get<ToolStripMenuItem>(field);
		}

		private void Menu(string handler, object sender)
		{
			typeof(GrmMobileWorks).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(m_works, new object[] { sender, EventArgs.Empty });
			Assert.Null(Dialogs.Error);
		}

		// The receiver stand-in on a /dev/ttyUSB<n> link (the names the port scan lists).
		private void StartGps()
		{
			Assert.True((Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").Contains("libptymodem.so"), "Mono's SerialPort opens the stand-in's pty only with stubs/gps/libptymodem.so preloaded (LD_PRELOAD)");
			m_dev = "/dev/ttyUSB" + (10 + Process.GetCurrentProcess().Id % 80);
			ProcessStartInfo psi = new ProcessStartInfo("python3", string.Format(System.Globalization.CultureInfo.InvariantCulture,
				"\"{0}\" --dev {1} --lat {2} --lon {3}", Path.Combine(RepoDir(), "stubs", "gps", "nmeagps.py"), m_dev, Lat, Lon));
			psi.UseShellExecute = false;
			m_gps = Process.Start(psi);
			for (int i = 0; i < 100 && !File.Exists(m_dev); i++)
				Thread.Sleep(100);
			Assert.True(File.Exists(m_dev), "GPS stand-in did not start");
		}

		private void StopGps()
		{
			if (m_gps == null)
				return;
			Process.Start("kill", "-TERM " + m_gps.Id).WaitForExit();
			m_gps.WaitForExit(5000);
			m_gps = null;
		}

		private static Control Ctrl(Form form, string name)
		{
			return form.Controls.Find(name, true).Single();
		}

		// Pumps the UI (the plug-in's timers) until done or the time is out.
		private static bool Until(Func<bool> done, int ms)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (!done() && sw.ElapsedMilliseconds < ms)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return done();
		}

		private void ConnectSerial(int trackInterval = 5000)
		{
			Answer<GpsSettingForm>(f => {
				((Button)Ctrl(f, "buttonScanPort")).PerformClick();
				Assert.Equal(m_dev, f.SelectedPortName);
				f.SelectedSaveFolder = m_dir;
				f.SelectedTrackInterval = trackInterval;
				((Button)Ctrl(f, "buttonOK")).PerformClick();
			});
			Menu("menuItemGpsConnect_Click", Item("m_menuItemGpsConnect"));
		}

		// Fixes of the location sensor stand-in: one every 200 ms, from (Lat, Lon) north-east by step degrees.
		private void SensorFixes(double step)
		{
			string file = Path.Combine(m_dir, "positions.txt");
			File.WriteAllLines(file, Enumerable.Range(0, 150).Select(i => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},40", Lat + i * step, Lon + i * step)).ToArray());
			Environment.SetEnvironmentVariable("GPS_POSITIONS_FILE", file);
			Environment.SetEnvironmentVariable("GPS_POSITIONS_INTERVAL", "200");
		}

		private void ConnectInternal()
		{
			Answer<GpsSettingForm>(f => {
				f.UseInnerGPS = true;
				f.SelectedSaveFolder = m_dir;
				((Button)Ctrl(f, "buttonOK")).PerformClick();
			});
			Menu("menuItemGpsConnect_Click", Item("m_menuItemGpsConnect"));
			Assert.True(Item("m_menuItemGpsConnect").Checked, "not connected");
		}

		// The receiver's last fix (seconds of arc) in system coordinates.
		private PointF Fix()
		{
			GpsPoint p = Get<IGPS>("m_gps").SnapShot.Position;
			double x = 0, y = 0;
			new GeoTransrator(new GeoCoord(GeoCoordTypes.WorldJGD2000, Units.Second), GIS.SystemCoord).Convert(p.X, p.Y, ref x, ref y);
			return new PointF((float)x, (float)y);
		}

		private PointF ViewDegrees()
		{
			double x = 0, y = 0;
			new GeoTransrator(GIS.SystemCoord, GeoCoords.WorldJGD2000).Convert(m_view.ViewArea.X, m_view.ViewArea.Y, ref x, ref y);
			return new PointF((float)x, (float)y);
		}

		// M1 with the internal GPS: the sensor's fixes move the map to the live position; the
		// satellite skin (bottom left) cycles its four styles on clicks.
		[Fact]
		public void ConnectInternalGpsShowsLivePositionAndSatSkinStyles()
		{
			SensorFixes(0);
			ConnectInternal();
			Assert.True(Until(() => m_view.CenterCursor == MapView.CenterCursors.CustomPosition, 10000));
			PointF deg = ViewDegrees();
			Assert.Equal(Lon, deg.X, 4);
			Assert.Equal(Lat, deg.Y, 4);
			Assert.Equal(40, m_view.Skins.OfType<PositionBoxSkin>().Single().GpsHeight, 1);	// the sensor's altitude

			GpsSatSkin sat = m_view.Skins.OfType<GpsSatSkin>().Single();
			Assert.True(sat.Visible);
			List<Rectangle> bounds = new List<Rectangle>();
			using (Bitmap bmp = new Bitmap(m_view.Width, m_view.Height))
			using (Graphics g = Graphics.FromImage(bmp))
				for (int i = 0; i < 4; i++)
				{
					sat.DrawSkin(g);
					bounds.Add(sat.Bounds);
					sat.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 10, m_view.Height - 10, 0));
				}
			Assert.Equal(new Size(48, 48), bounds[0].Size);
			Assert.Equal(new Size(200, 220), bounds[1].Size);
			Assert.Equal(m_view.Width, bounds[3].Width);
			Assert.Equal(4, bounds.Distinct().Count());

			Menu("menuItemGpsConnect_Click", Item("m_menuItemGpsConnect"));
			Assert.False(Item("m_menuItemGpsConnect").Checked);
			Assert.DoesNotContain(sat, m_view.Skins.Cast<SkinItem>());
			Assert.Equal(MapView.CenterCursors.Standard, m_view.CenterCursor);
		}

		// M2: with follow off the map stays while the fixes move on; the GPS button turns it on
		// again and the map catches up with the live position.
		[Fact]
		public void FollowGpsOffKeepsMapAndGpsButtonLocksItAgain()
		{
			m_view.ViewArea.Scale = 5000;
			SensorFixes(2e-4);
			ConnectInternal();
			Assert.True(Until(() => m_view.CenterCursor == MapView.CenterCursors.CustomPosition, 10000));

			Menu("menuItemGpsTrace_Click", Item("m_menuItemGpsTracing"));
			Assert.False(Item("m_menuItemGpsTracing").Checked);
			double x = m_view.ViewArea.X, y = m_view.ViewArea.Y;
			PointF fix = Fix();
			Until(() => false, 2500);
			Assert.NotEqual(fix, Fix());
			Assert.Equal(x, m_view.ViewArea.X);
			Assert.Equal(y, m_view.ViewArea.Y);

			GPSButtonSkin button = new GPSButtonSkin(m_view);
			button.Works = m_works;
			button.OnViewResize();
			m_view.Skins.Add(button);
			button.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, button.Bounds.X + 5, button.Bounds.Y + 5, 0));
			Assert.True(Item("m_menuItemGpsTracing").Checked);
			Assert.True(Until(() => m_view.ViewArea.X != x, 5000));
			Point at = m_view.SystemToScreen(Fix().X, Fix().Y);
			Assert.InRange(at.X, m_view.Width / 2 - 60, m_view.Width / 2 + 60);
			Assert.InRange(at.Y, m_view.Height / 2 - 60, m_view.Height / 2 + 60);
		}

		// M3: the destination dialog sets the goal; the navigation skin draws the line from the
		// view centre to the goal and hides with its menu.
		[Fact]
		public void NavigationGoalDrawsLineToGoal()
		{
			double x = 0, y = 0;
			new GeoTransrator(GeoCoords.WorldJGD2000, GIS.SystemCoord).Convert(Lon, Lat, ref x, ref y);
			m_view.ViewArea.X = x;
			m_view.ViewArea.Y = y;
			m_view.ViewArea.Scale = 5000;
			m_view.Redraw();
			// the dialog restores the last system chosen; the goal is entered as latitude/longitude
			GIS.AppConfig.Update("PointSpecifyFormSelectedCoord", GeoCoords.WGS84.ToString());
			GeoCoord coord = null;
			Answer<GpsTargetPlaceForm>(f => {
				coord = f.SelectedCoord;
				f.SpecifiedV = Lat;
				f.SpecifiedH = Lon + 0.001;
				((Button)Ctrl(f, "buttonOK")).PerformClick();
			});
			Menu("menuItemGpsNaviSetTargetPlace_Click", null);
			GpsNavigationSkin skin = m_view.Skins.OfType<GpsNavigationSkin>().Single();
			Assert.True(skin.Visible);
			Assert.True(Item("m_menuItemGpsNavigationVisible").Checked);

			double gx = 0, gy = 0;
			GeoTransrator t = new GeoTransrator(coord, GIS.SystemCoord);
			t.AxisSwap = true;
			t.Convert(Lon + 0.001, Lat, ref gx, ref gy);
			Point goal = m_view.SystemToScreen(gx, gy);
			Assert.True(goal.X > m_view.Width / 2 + 20);
			using (Bitmap bmp = new Bitmap(m_view.Width, m_view.Height))
			{
				using (Graphics g = Graphics.FromImage(bmp))
					skin.DrawSkin(g);
				// a point of the line just short of the goal, clear of the position mark at the centre
				int cx = m_view.Width / 2, cy = m_view.Height / 2, px = goal.X - 4;
				Assert.Equal(Color.Green.ToArgb(), bmp.GetPixel(px, cy + (goal.Y - cy) * (px - cx) / (goal.X - cx)).ToArgb());
			}
			Assert.True(skin.Bounds.Width > 0);

			Menu("menuItemGpsNaviShowNavigation_Click", Item("m_menuItemGpsNavigationVisible"));
			Assert.False(skin.Visible);
			Assert.False(Item("m_menuItemGpsNavigationVisible").Checked);
		}

		private static List<ShapeEntity> ReadShapes(string shp)
		{
			List<ShapeEntity> list = new List<ShapeEntity>();
			ShapeFileReader rdr = new ShapeFileReader(shp);
			for (ShapeEntity e = rdr.CreateShapeEntity(); rdr.ReadEntity(e) >= 0; e = rdr.CreateShapeEntity())
				list.Add(e);
			rdr.Close();
			return list;
		}

		// The saved layer: beside it .shx, .dbf, .gmi and .prj; opened and bound to the view.
		private string SavedLayer(string regex)
		{
			string shp = Directory.GetFiles(m_dir, "*.shp", SearchOption.AllDirectories).Single(f => System.Text.RegularExpressions.Regex.IsMatch(Path.GetFileName(f), regex));
			foreach (string ext in new[] { ".shx", ".dbf", ".shp.gmi", ".prj" })
				Assert.True(File.Exists(Path.ChangeExtension(shp, ext)), ext);
			MapSource map = GIS.Maps.GetByMapFile(Path.GetFileName(shp));
			Assert.NotNull(map);
			m_maps.Add(map.MapID);
			return shp;
		}

		// M4: tracking writes the receiver's fix each interval; at the end the point layer is moved
		// into the save folder with its .gmi and .prj and opened.
		[Fact]
		public void TrackingWritesPointLayerAndOpensIt()
		{
			StartGps();
			ConnectSerial(1000);
			Menu("menuItemGpsTracking_Click", Item("m_menuItemGpsTracking"));
			Assert.True(Item("m_menuItemGpsTracking").Checked);
			Assert.Single(m_view.Skins.OfType<GpsTrackingPointsSkin>());
			Assert.True(Until(() => Get<ShapeFileWriter>("m_trackWriter").DbfHeader.RecordCount >= 3, 15000));
			string temp = Get<string>("m_trackFile");

			Menu("menuItemGpsTracking_Click", Item("m_menuItemGpsTracking"));
			Assert.False(Item("m_menuItemGpsTracking").Checked);
			Assert.Empty(m_view.Skins.OfType<GpsTrackingPointsSkin>());
			Assert.False(File.Exists(temp.Replace('\\', '/')));
			string shp = SavedLayer(@"^GpsLog.*\.shp$");
			Assert.Equal(Path.GetFileName(temp.Replace('\\', '/')), Path.GetFileName(shp));
			Assert.Contains("GEOGCS", File.ReadAllText(Path.ChangeExtension(shp, ".prj")));
			List<ShapeEntity> pts = ReadShapes(shp);
			Assert.True(pts.Count >= 3);
			foreach (ShpPoint p in pts)
			{
				Assert.InRange(p.X, Lon, Lon + 0.001);
				Assert.InRange(p.Y, Lat, Lat + 0.001);
				Assert.Equal(p.Y, double.Parse((string)p.Attrs[0]), 6);
				Assert.Equal(p.X, double.Parse((string)p.Attrs[1]), 6);
				Assert.Equal("40", ((string)p.Attrs[2]).Trim());
			}

			// the track length the skin shows is in metres: fixes 0.001 degrees of latitude apart are about 111 m
			GpsTrackingPointsSkin skin = new GpsTrackingPointsSkin(m_view);
			GeoTransrator toSys = new GeoTransrator(GeoCoords.WorldJGD2000, GIS.SystemCoord);
			double x0 = 0, y0 = 0, x1 = 0, y1 = 0;
			toSys.Convert(Lon, Lat, ref x0, ref y0);
			toSys.Convert(Lon, Lat + 0.001, ref x1, ref y1);
			skin.AddTrackPoint(x0, y0, "");
			skin.AddTrackPoint(x1, y1, "");
			Assert.InRange((double)typeof(GpsTrackingPointsSkin).GetField("m_trackLength", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(skin), 105, 117);
		}

		private GpsCheckPointsSkin CheckPointsSkin()
		{
			return m_view.Skins.OfType<GpsCheckPointsSkin>().Single();
		}

		// Calibrates the check point skin from the fixes it gets (at least min), then fixes it with
		// the registration dialog, giving the comment.
		private void RegisterCheckPoint(GpsCheckPointsSkin skin, int min, string comment)
		{
			skin.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
			Assert.True(skin.IsGpsCheckPointCalibrating);
			List<GpsPoint> fixes = (List<GpsPoint>)typeof(GpsCheckPointsSkin).GetField("m_gpsCalibratePoints", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(skin);
			Assert.True(Until(() => fixes.Count >= min, 10000));
			using (Bitmap bmp = new Bitmap(m_view.Width, m_view.Height))
			using (Graphics g = Graphics.FromImage(bmp))
				skin.DrawSkin(g);
			Answer<CheckPointRegistForm>(f => {
				f.Comment = comment;
				f.AcceptButton.PerformClick();
			});
			Rectangle box = skin.Bounds;
			skin.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, box.X + box.Width / 10 + 2, box.Y + box.Height / 2 + 2, 0));
			Assert.Null(Dialogs.Error);
			Assert.False(skin.IsGpsCheckPointCalibrating);
		}

		// M5: check points from averaged live fixes, each with its comment; at the end the point,
		// line and polygon layers are saved and opened.
		[Fact]
		public void CheckPointsMakePointLineAndPolygonLayers()
		{
			// A path east, then north, then west: 30 fixes (6 s) on each leg.
			string file = Path.Combine(m_dir, "positions.txt");
			File.WriteAllLines(file, Enumerable.Range(0, 90).Select(i => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},40",
				Lat + 2e-5 * Math.Min(Math.Max(i - 30, 0), 30), Lon + 2e-5 * (Math.Min(i, 30) - Math.Max(i - 60, 0)))).ToArray());
			Environment.SetEnvironmentVariable("GPS_POSITIONS_FILE", file);
			Environment.SetEnvironmentVariable("GPS_POSITIONS_INTERVAL", "200");
			ConnectInternal();
			Menu("menuItemGpsCheckPoint_Click", Item("m_menuItemGpsCheckPoint"));
			Assert.True(Item("m_menuItemGpsCheckPoint").Checked);
			GpsCheckPointsSkin skin = CheckPointsSkin();
			for (int i = 0; i < 4; i++)
			{
				RegisterCheckPoint(skin, 1, "P" + i);
				Assert.Equal(i + 1, skin.CheckPoints.Count);
				Until(() => false, 3000);
			}

			Menu("menuItemGpsCheckPoint_Click", Item("m_menuItemGpsCheckPoint"));
			Assert.False(Item("m_menuItemGpsCheckPoint").Checked);
			Assert.Empty(m_view.Skins.OfType<GpsCheckPointsSkin>());
			List<ShapeEntity> pts = ReadShapes(SavedLayer(@"^ChkPoint.*(?<!lin|pgn)\.shp$"));
			Assert.Equal(new[] { "P0", "P1", "P2", "P3" }, pts.Select(p => ((string)p.Attrs[8]).Trim()).ToArray());
			Assert.Equal(new[] { "1", "2", "3", "4" }, pts.Select(p => ((string)p.Attrs[0]).Trim()).ToArray());
			ShpPolyLine line = (ShpPolyLine)ReadShapes(SavedLayer(@"^ChkPoint.*lin\.shp$")).Single();
			Assert.Equal(4, line.PointCount);
			ShpPolygon pgn = (ShpPolygon)ReadShapes(SavedLayer(@"^ChkPoint.*pgn\.shp$")).Single();
			Assert.Equal(5, pgn.PointCount);
			for (int i = 0; i < 4; i++)
			{
				Assert.Equal(((ShpPoint)pts[i]).X, line.Points[2 * i], 9);
				Assert.Equal(((ShpPoint)pts[i]).Y, pgn.Points[2 * i + 1], 9);
			}
			Assert.Equal(pgn.Points[0], pgn.Points[8]);
			Assert.True(double.Parse((string)pgn.Attrs[0]) > 0);
		}

		// A polyline shape file in JGD2000 degrees around (Lat, Lon), opened and bound to the view,
		// which is centred on it.
		private MapSource OpenRoads()
		{
			string dir = Path.Combine(m_dir, "src");
			Directory.CreateDirectory(dir);
			string shp = Path.Combine(dir, "roads.shp");
			ShapeFileWriter wr = new ShapeFileWriter(shp);
			wr.Header.ShapeType = ShapeTypes.Polyline;
			wr.DbfHeader.Fields.Add(new DbfField("NAME", DbfFieldTypes.Character, 10, 0));
			ShpPolyLine line = new ShpPolyLine();
			line.AddPoints(3, new[] { Lon - 0.001, Lat - 0.001, Lon, Lat, Lon + 0.001, Lat - 0.0005 });
			line.Attrs = new System.Collections.ArrayList { "r1" };
			wr.WriteEntity(line);
			wr.Close();
			GmiFile gmi = new GmiFile(shp);
			gmi.MapCoord = GeoCoords.WorldJGD2000;
			gmi.Save(shp);
			// Maps other tests left open are hidden meanwhile: the export takes every visible map.
			for (int i = 0; i < GIS.Maps.Count; i++)
				if (GIS.Maps[i].Visible)
				{
					m_hidden.Add(GIS.Maps[i]);
					GIS.Maps[i].Visible = false;
				}
			int id = GIS.Maps.OpenMapSource(shp, new MapOpenOptions());
			Assert.True(id >= 0);
			m_maps.Add(id);
			m_view.BindMapSource(id);
			double x = 0, y = 0;
			new GeoTransrator(GeoCoords.WorldJGD2000, GIS.SystemCoord).Convert(Lon, Lat, ref x, ref y);
			m_view.ViewArea.X = x;
			m_view.ViewArea.Y = y;
			m_view.ViewArea.Scale = 25000;
			m_view.Redraw();
			return GIS.Maps.GetByMapID(id);
		}

		private void Export(string folder, bool asImage)
		{
			Answer<MobileMapExportForm>(f => {
				Ctrl(f, "textBoxSaveFolder").Text = folder;
				((RadioButton)Ctrl(f, asImage ? "radioButton2" : "radioButton1")).Checked = true;
				((CheckBox)Ctrl(f, "checkBoxClip")).Checked = false;
				((Button)Ctrl(f, "buttonOK")).PerformClick();
			});
			Menu("MenuFileExportMobileMap", null);
		}

		// M6, original format: each visible layer as a shape file (converted, with .gmi and .trx)
		// and MapProject.xml naming them with the home view.
		[Fact]
		public void MobileExportWritesShapesAndMapProject()
		{
			MapSource map = OpenRoads();
			string outDir = Path.Combine(m_dir, "mobile");
			Export(outDir, false);
			string xml = File.ReadAllText(Path.Combine(outDir, "MapProject.xml"));
			GeoLayer layer = map.Layers.GetLayer((int)map.Layers.LayerIDs[0]);
			string shp = Path.Combine(outDir, layer.Name + ".shp");
			Assert.Contains("<HomeView x='" + m_view.ViewArea.X + "'", xml);
			Assert.Contains("<Map type='Shape' path='" + layer.Name + ".shp'", xml);
			Assert.True(File.Exists(shp + ".gmi"));
			Assert.True(File.Exists(shp + ".trx"));
			ShpPolyLine line = (ShpPolyLine)ReadShapes(shp).Single();
			double[] src = { Lon - 0.001, Lat - 0.001, Lon, Lat, Lon + 0.001, Lat - 0.0005 };
			Assert.Equal(3, line.PointCount);
			for (int i = 0; i < src.Length; i++)
				Assert.Equal(src[i], line.Points[i], 4);
		}

		// M6, as images: the visible maps drawn into .gi4 mesh images and one image map in
		// MapProject.xml.
		[Fact]
		public void MobileExportAsImagesWritesMeshImagesAndMapProject()
		{
			OpenRoads();
			string outDir = Path.Combine(m_dir, "mobile");
			Export(outDir, true);
			string xml = File.ReadAllText(Path.Combine(outDir, "MapProject.xml"));
			Assert.Contains("<Map type='Image' name = 'mobile' path='*.gi4'", xml);
			// One mesh image (second-level mesh 533946 holds the road), openable as an image map
			// over the road.
			string gi4 = Directory.GetFiles(outDir, "mobile*.gi4").Single();
			Assert.Equal("mobile533946.gi4", Path.GetFileName(gi4));
			int id = GIS.Maps.OpenMapSource(gi4, new MapOpenOptions());
			Assert.True(id >= 0);
			m_maps.Add(id);
			double[] b = GIS.Maps.GetByMapID(id).MapBounds;
			Assert.InRange(m_view.ViewArea.X, b[0], b[2]);
			Assert.InRange(m_view.ViewArea.Y, b[1], b[3]);
		}

		// M7: the help menu hands the guide the plug-in ships (out/PlugIns/GrmMobile/) to the
		// system's viewer; without the guide it does nothing.
		[Fact]
		public void HelpOpensShippedGuide()
		{
			string name = GIS.IsLangJp ? "GPS機能プラグイン操作ガイド.pdf" : "GpsPluginGuide.pdf";
			string dir = Path.Combine(GIS.PluginPath.Replace('\\', '/'), "GrmMobile");
			string guide = Path.Combine(dir, name);
			Assert.False(File.Exists(guide));
			Menu("menuItemGpsShowHelp_Click", null);

			Directory.CreateDirectory(dir);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), guide);
			try
			{
				// Here Mono has no viewer for PDF files: Process.Start fails on the guide.
				Exception ex = Record.Exception(() => Menu("menuItemGpsShowHelp_Click", null));
				if (ex != null)
				{
					Assert.IsType<System.ComponentModel.Win32Exception>(ex.InnerException);
					Assert.Contains("Process.Start", ex.InnerException.StackTrace);
				}
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		private static string Nmea(string body)
		{
			int sum = 0;
			foreach (char c in body)
				sum ^= c;
			return "$" + body + "*" + sum.ToString("X2");
		}

		private static void Parse(GPS gps, params string[] sentences)
		{
			foreach (string s in sentences)
				typeof(GPS).GetMethod("perseData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(gps, new object[] { s + "\r" });
		}

		private const string Rmc = "GPRMC,191101.148,A,3540.8613,N,13946.0216,E,2.2,45.0,141226,,,A";
		private const string Gga = "GPGGA,191101.148,3540.8613,S,13946.0216,W,1,06,1.4,40.5,M,0.0,M,,";

		// NMEA: RMC gives the date, GGA the position (seconds of arc, S/W negative), time and
		// height, GSV the satellites, GSA which of them are used and the PDOP.
		[Fact]
		public void NmeaSentencesGivePositionTimeAndSatellites()
		{
			GPS gps = new GPS();
			Parse(gps, Nmea(Rmc),
				Nmea("GPGSV,1,1,03,03,38,249,40,04,27,049,36,07,55,101,45"),
				Nmea("GPGSA,A,3,03,07,,,,,,,,,,,2.7,1.4,2.3"),
				Nmea(Gga));
			gps.MakeSnapShot();
			GpsPoint p = gps.SnapShot.Position;
			Assert.Equal(-(3600 * 35 + 60 * 40.8613), p.Y, 6);
			Assert.Equal(-(3600 * 139 + 60 * 46.0216), p.X, 6);
			Assert.Equal(40.5, p.H);
			Assert.Equal(new DateTime(2026, 12, 14, 19, 11, 1, 148), p.UtcTime);
			Assert.Equal(2, p.SatN);
			Assert.Equal(2.7, p.PDOP);
			GpsSatelliteInfo sat = gps.SnapShot.SatelliteInfos.Single(i => i.ID == 7);
			Assert.True(sat.Used && sat.Visible);
			Assert.Equal(new[] { 55, 101, 45 }, new[] { sat.Elevation, sat.Azimuth, sat.SNR });
			Assert.False(gps.SnapShot.SatelliteInfos.Single(i => i.ID == 4).Used);
		}

		// A sentence whose checksum doesn't match is refused, and so is a GGA before any RMC (no date).
		[Fact]
		public void NmeaWithBadChecksumOrBeforeDateIsRefused()
		{
			GPS gps = new GPS();
			string gga = Nmea(Gga);
			Parse(gps, gga);
			gps.MakeSnapShot();
			Assert.Equal(0, gps.SnapShot.Position.X);

			int sum = Convert.ToInt32(gga.Substring(gga.Length - 2), 16);
			Parse(gps, Nmea(Rmc), gga.Substring(0, gga.Length - 2) + (sum ^ 1).ToString("X2"));
			gps.MakeSnapShot();
			Assert.Equal(0, gps.SnapShot.Position.X);

			Parse(gps, gga);
			gps.MakeSnapShot();
			Assert.Equal(-(3600 * 139 + 60 * 46.0216), gps.SnapShot.Position.X, 6);
		}

		// A check point is the mean of its fixes without those more than 5 m from their plain mean.
		[Fact]
		public void CheckPointAveragesFixesWithoutOutliers()
		{
			Set("m_gps", new InternalGPS());
			Set("m_saveFolder", m_dir);
			Menu("menuItemGpsCheckPoint_Click", Item("m_menuItemGpsCheckPoint"));
			GpsCheckPointsSkin skin = CheckPointsSkin();
			double x0 = 0, y0 = 0;
			new GeoTransrator(GeoCoords.WorldJGD2000, GIS.SystemCoord).Convert(Lon, Lat, ref x0, ref y0);
			m_view.ViewArea.X = x0;
			m_view.ViewArea.Y = y0;
			// Metres in seconds of arc here: 1 s of latitude is about 30.8 m, of longitude 25.0 m.
			double mx = 1 / 25.0, my = 1 / 30.8;
			skin.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
			double[] east = { 0.5, -0.5, 0, 0, 20 }, north = { 0, 0, 0.5, -0.5, 0 }, height = { 40, 41, 42, 43, 100 };
			for (int i = 0; i < east.Length; i++)
				skin.AddCalibratePoint(new GpsPoint(x0 + east[i] * mx, y0 + north[i] * my, height[i], DateTime.UtcNow));
			RegisterCheckPoint(skin, 5, "mean");
			Assert.Equal(x0, skin.CheckPoints[0].X, 6);
			Assert.Equal(y0, skin.CheckPoints[0].Y, 6);

			Menu("menuItemGpsCheckPoint_Click", Item("m_menuItemGpsCheckPoint"));
			ShpPoint p = (ShpPoint)ReadShapes(SavedLayer(@"^ChkPoint.*(?<!lin|pgn)\.shp$")).Single();
			Assert.Equal(Lon, p.X, 7);
			Assert.Equal(Lat, p.Y, 7);
			Assert.Equal("41.5", ((string)p.Attrs[3]).Trim());
		}

		// M1: the port scan finds the receiver stand-in's port; connected, the map goes to the live
		// position and the satellite skin gets the receiver's satellites.
		[Fact]
		public void ConnectGpsScansPortAndShowsLivePosition()
		{
			StartGps();
			ConnectSerial();
			Assert.True(Item("m_menuItemGpsConnect").Checked, "not connected");
			Assert.True(Until(() => m_view.CenterCursor == MapView.CenterCursors.CustomPosition, 10000));
			PointF deg = ViewDegrees();
			Assert.Equal(Lon, deg.X, 3);
			Assert.Equal(Lat, deg.Y, 3);
			GpsSnapShot snap = (GpsSnapShot)typeof(GpsSatSkin).GetField("m_gpsSnapShot", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_view.Skins.OfType<GpsSatSkin>().Single());
			Assert.True(snap.Position.SatN >= 4);
			Assert.Contains(snap.SatelliteInfos, i => i.Used);
		}
	}
}
