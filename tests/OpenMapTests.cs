using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using AlnoRex;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert.GPS;
using AlnoRex.DataConvert.Shape;
using AlnoRex.DataConvert.ZaldaVio;
using AlnoRex.Markers;
using AlnoRex.StdCtrls;
using Xunit;
using static AlnoRex.Tests.Dialogs;

namespace AlnoRex.Tests
{
	// Jobs C3-C10: each kind of map file dropped on the main window (StdAppWorks'
	// drop handler -> GIS.Maps.OpenMapSource -> StdMapLoader) opens as its map kind and draws.
	// A modal dialog is answered from a timer that runs inside its message loop.
	public class OpenMapTests : IDisposable
	{
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "OpenMapTests_" + Guid.NewGuid().ToString("N"));
		private readonly GrmMainForm m_form;
		private readonly HashSet<int> m_before = new HashSet<int>();

		public OpenMapTests()
		{
			Directory.CreateDirectory(m_dir);
			Dialogs.Reset();
			m_form = TestApp.Start();
			m_form.ClientSize = new Size(1000, 700);
			Application.DoEvents();
			for (int i = 0; i < GIS.Maps.Count; i++) m_before.Add(GIS.Maps[i].MapID);
		}

		public void Dispose()
		{
			MapView view = MapView.ActiveMapView;
			view.EventHandler = null;
			foreach (MapSource ms in Opened())
			{
				view.RemoveMapSource(ms.MapID);
				GIS.Maps.CloseMapSourceByMapID(ms.MapID);
			}
			Directory.Delete(m_dir, true);
		}

		// The maps opened since the test began, in opening order.
		private List<MapSource> Opened()
		{
			List<MapSource> maps = new List<MapSource>();
			for (int i = 0; i < GIS.Maps.Count; i++)
				if (!m_before.Contains(GIS.Maps[i].MapID)) maps.Add(GIS.Maps[i]);
			return maps;
		}

		private string PathOf(string name)
		{
			return Path.Combine(m_dir, name);
		}

		// Files dropped on the main window, as the desktop hands them over.
		private void Drop(params string[] files)
		{
			DragEventArgs e = new DragEventArgs(new DataObject(DataFormats.FileDrop, files), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
			typeof(Control).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(m_form, new object[] { e });
		}

		private static void Click(Control parent, string name)
		{
			((Button)parent.Controls.Find(name, true).Single()).PerformClick();
		}

		// System coordinates of a JGD2000 longitude/latitude.
		private static double[] Sys(double lon, double lat)
		{
			new GeoTransrator(GeoCoords.WorldJGD2000, GIS.SystemCoord).Convert(ref lon, ref lat);
			return new[] { lon, lat };
		}

		private static Point Screen(double lon, double lat)
		{
			double[] p = Sys(lon, lat);
			return MapView.ActiveMapView.SystemToScreen(p[0], p[1]);
		}

		private static void Look(double lon, double lat, double scale)
		{
			double[] p = Sys(lon, lat);
			MapView view = MapView.ActiveMapView;
			view.ViewArea.X = p[0];
			view.ViewArea.Y = p[1];
			view.ViewArea.Scale = scale;
			view.Redraw();
		}

		// The colour the map view draws at a JGD2000 longitude/latitude.
		private static Color PixelAt(double lon, double lat)
		{
			MapView view = MapView.ActiveMapView;
			using (Bitmap bmp = view.GetImage())
			{
				Point s = Screen(lon, lat);
				return bmp.GetPixel(s.X, s.Y);
			}
		}

		// Image tiles may be stored lossy, so channels may differ a little.
		private static bool Like(Color expected, Color actual)
		{
			return Math.Abs(expected.R - actual.R) <= 24 && Math.Abs(expected.G - actual.G) <= 24 && Math.Abs(expected.B - actual.B) <= 24;
		}

		private static void AssertColor(Color expected, Color actual)
		{
			Assert.True(Like(expected, actual), expected + " expected, drawn " + actual);
		}

		// A line is drawn within a pixel of its position.
		private static void AssertLineAt(Color expected, double lon, double lat)
		{
			MapView view = MapView.ActiveMapView;
			using (Bitmap bmp = view.GetImage())
			{
				Point s = Screen(lon, lat);
				bool found = false;
				for (int dx = -1; dx <= 1; dx++)
					for (int dy = -1; dy <= 1; dy++)
						found |= Like(expected, bmp.GetPixel(s.X + dx, s.Y + dy));
				Assert.True(found, expected + " expected near " + s);
			}
		}

		private string WritePoints(string name, string[] fields, params object[] pointsAndAttrs)
		{
			string path = PathOf(name);
			ShapeFileWriter wr = new ShapeFileWriter(path);
			foreach (string f in fields) wr.DbfHeader.Fields.Add(new DbfField(f, DbfFieldTypes.Character, 40, 0));
			for (int i = 0; i < pointsAndAttrs.Length; i += 3)
			{
				ShpPoint p = new ShpPoint();
				p.X = (double)pointsAndAttrs[i];
				p.Y = (double)pointsAndAttrs[i + 1];
				p.Attrs = new ArrayList((string[])pointsAndAttrs[i + 2]);
				wr.WriteEntity(p);
			}
			wr.Close();
			return path;
		}

		private string WriteLine(string name, bool polygon, params double[] points)
		{
			string path = PathOf(name);
			ShapeFileWriter wr = new ShapeFileWriter(path);
			wr.DbfHeader.Fields.Add(new DbfField("NAME", DbfFieldTypes.Character, 10, 0));
			ShpPolyLine l = polygon ? new ShpPolygon() : new ShpPolyLine();
			l.AddPoints(points.Length / 2, points);
			l.Attrs = new ArrayList { name };
			wr.WriteEntity(l);
			wr.Close();
			return path;
		}

		private static void WriteGmi(string shp, string intention, GeoLegend legend)
		{
			GmiFile gmi = new GmiFile(shp);
			gmi.MapName = Path.GetFileNameWithoutExtension(shp);
			gmi.MapCoord = GeoCoords.WorldJGD2000;
			gmi.Intention = intention;
			if (legend != null) gmi.Legend.Copy(legend);
			gmi.Save(shp);
		}

		// A GPS track log as the program writes one: one point per fix, every column text.
		private string WriteTrack(string name, DateTime utc0, int seconds, params double[] lonlat)
		{
			string[] fields = { "LATITUDE", "LONGITUDE", "HEIGHT", "UTCTIME", "SYSTIME", "SATN", "PDOP" };
			List<object> items = new List<object>();
			for (int i = 0; i < lonlat.Length / 2; i++)
			{
				DateTime t = utc0.AddSeconds(seconds * i);
				items.Add(lonlat[2 * i]);
				items.Add(lonlat[2 * i + 1]);
				items.Add(new[] { lonlat[2 * i + 1].ToString(), lonlat[2 * i].ToString(), "10",
					t.ToString("yyyy/MM/dd HH:mm:ss"), t.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss"), "7", "1.5" });
			}
			string path = WritePoints(name, fields, items.ToArray());
			WriteGmi(path, "GpsTrackLog", null);
			return path;
		}

		private static string Nmea(string body)
		{
			byte sum = 0;
			foreach (char c in body) sum ^= (byte)c;
			return "$" + body + "*" + sum.ToString("X2");
		}

		// A solid 40x30 image: left half orange, right half blue.
		private string WriteImage(string name)
		{
			string path = PathOf(name);
			using (Bitmap bmp = new Bitmap(40, 30))
			{
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.FillRectangle(Brushes.Orange, 0, 0, 20, 30);
					g.FillRectangle(Brushes.Blue, 20, 0, 20, 30);
				}
				bmp.Save(path, ImageFormat.Png);
			}
			return path;
		}

		// C3: a .gmi beside each shapefile decides its kind; each opens and the plain one draws
		// with the legend its .gmi holds, leaving a search tree (.trx) beside it.
		[Fact]
		public void DroppedShapefilesOpenAsTheKindTheirGmiNames()
		{
			string area = WriteLine("area.shp", true, 139.700, 35.700, 139.700, 35.701, 139.701, 35.701, 139.701, 35.700, 139.700, 35.700);
			GeoLegend red = new GeoLegend(GeoObjTypes.Pgn);
			red.BrushColor = Color.Red;
			red.BrushStyle = "Solid";
			red.BrushAlpha = 1;
			WriteGmi(area, "", red);
			string goal = WritePoints("goal.shp", new[] { "NAME" }, 139.702, 35.701, new[] { "Goal" });
			WriteGmi(goal, "GpsTargetPlace", null);
			string track = WriteTrack("walk.shp", new DateTime(2024, 5, 1, 1, 0, 0), 60, 139.700, 35.699, 139.701, 35.6995, 139.702, 35.700);
			string info = WritePoints("notes.shp", new[] { "SYSTIME", "COMMENT", "LinkItem" }, 139.703, 35.701, new[] { "2024/05/01 10:00:00", "Gate", "" });
			WriteGmi(info, "PlaceInformation", null);

			Drop(area, goal, track, info);

			List<MapSource> maps = Opened();
			Assert.IsType<ShpMapSource>(maps.Single(m => m.MapFile == area));
			Assert.IsType<GtpMapSource>(maps.Single(m => m.MapFile == goal));
			Assert.Equal(3, ((TrkMapSource)maps.Single(m => m.MapFile == track)).TrackMarker.GpsPoints.Count);
			Assert.Equal("Gate", ((InfomationMarker)maps.Single(m => m.MapFile == info).Markers[0]).Comment);
			Assert.True(File.Exists(area + ".trx"));
			Look(139.7005, 35.7005, 5000);
			AssertColor(Color.Red, PixelAt(139.7005, 35.7005));

			// a track log stopped before its first fix holds no point, and still opens
			string empty = PathOf("nofix.shp");
			ShapeFileWriter wr = new ShapeFileWriter(empty);
			wr.Header.ShapeType = ShapeTypes.Point;
			foreach (string f in new[] { "LATITUDE", "LONGITUDE", "HEIGHT", "UTCTIME", "SYSTIME", "SATN", "PDOP" })
				wr.DbfHeader.Fields.Add(new DbfField(f, DbfFieldTypes.Character, 20, 0));
			wr.Close();
			WriteGmi(empty, "GpsTrackLog", null);
			int id = GIS.Maps.OpenMapSource(empty, new MapOpenOptions());
			Assert.True(id >= 0, "empty track opened");
			Assert.IsType<TrkMapSource>(GIS.Maps.GetByMapID(id));
			Assert.NotNull(GIS.Maps.GetByMapID(id).MapBounds);
		}

		// The .prj gives the coordinate system when there is no .gmi; the .gmi it leaves then
		// decides the next open, without the .prj.
		[Fact]
		public void PrjDecidesCoordinatesAndTheGmiItLeavesServesTheNextOpen()
		{
			string shp = WriteLine("road.shp", false, 139.700, 35.700, 139.702, 35.701);
			File.WriteAllText(Path.ChangeExtension(shp, ".prj"),
				"GEOGCS[\"GCS_Tokyo\",DATUM[\"D_Tokyo\",SPHEROID[\"Bessel_1841\",6377397.155,299.1528128]],PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]]");

			Drop(shp);

			Assert.IsType<ShpMapSource>(Opened().Single());
			Assert.Equal(GeoCoordTypes.TokyoDatum, new GmiFile(shp).MapCoord.Coord);
			File.Delete(Path.ChangeExtension(shp, ".prj"));
			Timer wizard = Answer<ImportShapeWizardForm>(f => Click(f, "buttonCancel"));
			Drop(shp);
			wizard.Dispose();
			Assert.Equal(2, Opened().Count);
		}

		// Without .gmi or .prj the import wizard asks; the chosen coordinate system is kept in a
		// new .gmi.
		[Fact]
		public void WizardChoosesCoordinatesOfAShapefileWithoutGmiOrPrj()
		{
			string shp = WriteLine("path.shp", false, 139.700, 35.700, 139.702, 35.701);

			Answer<ImportShapeWizardForm>(f => {
				Click(f, "buttonSelectScenarioSpecifyCoord");
				Click(f, "buttonSelectCoordJGD2000");
			});
			Drop(shp);
			Assert.Null(Dialogs.Error);

			Assert.IsType<ShpMapSource>(Opened().Single());
			Assert.Equal(GeoCoordTypes.WorldJGD2000, new GmiFile(shp).MapCoord.Coord);

			// a GPS target place: one wizard (a second would be cancelled), and its .gmi keeps the
			// kind for the next open
			string goal = WritePoints("goal.shp", new[] { "NAME" }, 139.702, 35.701, new[] { "Goal" });
			Answer<ImportShapeWizardForm>(f => {
				Click(f, "buttonLoadAsGpsTargetPlace");
				Answer<ImportShapeWizardForm>(w => Click(w, "buttonCancel"));
			});
			Drop(goal);
			Assert.Null(Dialogs.Error);
			Assert.IsType<GtpMapSource>(Opened().Last());
			Assert.Equal("GpsTargetPlace", new GmiFile(goal).Intention);
		}

		[Fact]
		public void CancelledShapeWizardOpensNothing()
		{
			string shp = WriteLine("path.shp", false, 139.700, 35.700, 139.702, 35.701);

			Answer<ImportShapeWizardForm>(f => Click(f, "buttonCancel"));
			Drop(shp);
			Assert.Null(Dialogs.Error);

			Assert.Empty(Opened());
			Assert.False(GmiFile.IsExistGmiFile(shp));
		}

		// C4: a CSV beside CnvCsvDefs.txt becomes a point shapefile (fields renamed as the defs
		// say) that opens.
		[Fact]
		public void CsvWithDefsIsConvertedToShapeAndOpened()
		{
			string csv = PathOf("shops.csv");
			File.WriteAllText(csv, "ID,NAME,LON,LAT\n1,Bakery,139.7005,35.7002\n2,Books,139.7040,35.6995\n");
			File.WriteAllText(PathOf("CnvCsvDefs.txt"), "# shops\ncoord=WorldJGD2000,0,degree\nlonfield=LON\nlatfield=LAT\nfield=NAME,SHOP,character,20\n");

			Drop(csv);

			MapSource ms = Opened().Single();
			Assert.IsType<ShpMapSource>(ms);
			Assert.Equal(PathOf("shops.shp"), ms.MapFile);
			ShapeFileReader reader = new ShapeFileReader(ms.MapFile);
			Assert.Equal(new[] { "ID", "SHOP", "LON", "LAT" }, reader.DbfHeader.Fields.Select(f => f.Name).ToArray());
			ShpPoint p = new ShpPoint();
			reader.ReadEntity(p);
			reader.Close();
			Assert.Equal(139.7005, p.X, 6);
			Assert.Equal(35.7002, p.Y, 6);
			Assert.Equal(GeoCoordTypes.WorldJGD2000, new GmiFile(ms.MapFile).MapCoord.Coord);
		}

		[Fact]
		public void CsvWithoutDefsOpensNothing()
		{
			string csv = PathOf("shops.csv");
			File.WriteAllText(csv, "ID,NAME,LON,LAT\n1,Bakery,139.7005,35.7002\n");

			Drop(csv);

			Assert.Empty(Opened());
			Assert.False(File.Exists(PathOf("shops.shp")));
		}

		// C5: an NMEA log opens as a track; as the current map its time tracker moves the
		// travelled part and the "now" flag along the track.
		[Fact]
		public void NmeaLogOpensAsTrackAndTimeTrackerMovesTheNowFlag()
		{
			StringBuilder log = new StringBuilder();
			for (int i = 0; i < 3; i++)
			{
				string t = "0100" + (i * 10).ToString("00") + ".00";
				string lon = "13942." + (i * 60).ToString("000") + "0";	// 139.7 + i * 0.001 degrees
				log.AppendLine(Nmea("GPRMC," + t + ",A,3542.0000,N," + lon + ",E,0.5,90.0,010524,,,A"));
				log.AppendLine(Nmea("GPGSA,A,3,01,02,03,04,05,,,,,,,,1.8,1.0,1.5"));
				log.AppendLine(Nmea("GPGGA," + t + ",3542.0000,N," + lon + ",E,1,05,1.0,20.0,M,36.0,M,,"));
			}
			log.AppendLine("$GPGGA,010100.00,3543.0000,N,13943.0000,E,1,05,1.0,20.0,M,36.0,M,,*00");
			string txt = PathOf("walk.txt");
			File.WriteAllText(txt, log.ToString());

			Drop(txt);

			TrkMapSource trk = (TrkMapSource)Opened().Single();
			Assert.Same(trk, GIS.Maps.Current);
			Assert.Equal(3, trk.TrackMarker.GpsPoints.Count);
			MapView view = MapView.ActiveMapView;
			Look(139.701, 35.700, 5000);
			GpsTimeTracker tracker = view.Controls.OfType<GpsTimeTracker>().Single();
			TrackBar bar = (TrackBar)tracker.Controls["trackBar"];
			MethodInfo scroll = typeof(TrackBar).GetMethod("OnScroll", BindingFlags.Instance | BindingFlags.NonPublic);

			bar.Value = 250;
			scroll.Invoke(bar, new object[] { EventArgs.Empty });
			Point quarter = Screen(139.7005, 35.700);
			Assert.InRange(trk.TrackMarker.CurrFlagPos.X, quarter.X - 2, quarter.X + 2);
			Assert.InRange(trk.TrackMarker.CurrFlagPos.Y, quarter.Y - 2, quarter.Y + 2);
			Assert.EndsWith("(25%)", tracker.Controls["labelGage"].Text);
			// At the end the flag stands on the last point.
			bar.Value = 1000;
			scroll.Invoke(bar, new object[] { EventArgs.Empty });
			Point end = Screen(139.702, 35.700);
			Assert.InRange(trk.TrackMarker.CurrFlagPos.X, end.X - 2, end.X + 2);
			Assert.InRange(trk.TrackMarker.CurrFlagPos.Y, end.Y - 2, end.Y + 2);
		}

		// A fix counts only after an RMC date and with a right checksum; it takes satellites and
		// PDOP from the last GSA, in seconds of arc with S and W negative.
		[Fact]
		public void NmeaFixNeedsRmcDateAndRightChecksum()
		{
			NMEAFileReader reader = new NMEAFileReader(PathOf("none.txt"));
			double x = 0, y = 0, h = 0, pdop = 0;
			int sat = 0;
			DateTime t = DateTime.MinValue;
			string gga = Nmea("GPGGA,123456.78,3530.5000,S,13942.0000,W,1,05,1.0,12.5,M,36.0,M,,");

			Assert.False(reader.PerseLine(gga, ref x, ref y, ref h, ref t, ref sat, ref pdop));
			reader.PerseLine(Nmea("GPRMC,123456.78,A,3530.5000,S,13942.0000,W,0.5,90.0,020324,,,A"), ref x, ref y, ref h, ref t, ref sat, ref pdop);
			reader.PerseLine(Nmea("GPGSA,A,3,01,02,03,,,,,,,,,,2.5,1.0,1.5"), ref x, ref y, ref h, ref t, ref sat, ref pdop);
			Assert.False(reader.PerseLine(gga.Substring(0, gga.Length - 2) + "00", ref x, ref y, ref h, ref t, ref sat, ref pdop));
			Assert.True(reader.PerseLine(gga, ref x, ref y, ref h, ref t, ref sat, ref pdop));

			Assert.Equal(-(35 * 3600 + 30.5 * 60), y, 6);
			Assert.Equal(-(139 * 3600 + 42 * 60), x, 6);
			Assert.Equal(12.5, h);
			Assert.Equal(new DateTime(2024, 3, 2, 12, 34, 56, 780), t);
			Assert.Equal(3, sat);
			Assert.Equal(2.5, pdop);

			// a receiver without a fix sends an RMC with no date, which keeps the last one; a
			// GGA time may come without fraction
			reader.PerseLine(Nmea("GPRMC,,V,,,,,,,,,,N"), ref x, ref y, ref h, ref t, ref sat, ref pdop);
			Assert.True(reader.PerseLine(Nmea("GPGGA,123457,3530.5000,S,13942.0000,W,1,05,1.0,12.5,M,36.0,M,,"), ref x, ref y, ref h, ref t, ref sat, ref pdop));
			Assert.Equal(new DateTime(2024, 3, 2, 12, 34, 57), t);
		}

		// C6: a GPX becomes one track shapefile per segment and one waypoint shapefile, each with
		// its .gmi intention, all opened and listed in the recent files.
		[Fact]
		public void GpxIsWrittenAsTrackAndWaypointShapefilesThatOpen()
		{
			string gpx = PathOf("hike.gpx");
			File.WriteAllText(gpx, "<?xml version=\"1.0\"?>\n<gpx version=\"1.1\" xmlns=\"http://www.topografix.com/GPX/1/1\">\n" +
				"<wpt lat=\"35.7010\" lon=\"139.7020\"><time>2024-05-01T02:00:00Z</time><name>Top</name><cmt>View point</cmt></wpt>\n" +
				"<trk><name>Hike</name><trkseg>\n" +
				"<trkpt lat=\"35.6990\" lon=\"139.6990\"><ele>10</ele><time>2024-05-01T01:00:00Z</time></trkpt>\n" +
				"<trkpt lat=\"35.7000\" lon=\"139.7005\"><ele>12</ele><time>2024-05-01T01:10:00Z</time></trkpt>\n" +
				"</trkseg><trkseg>\n" +
				"<trkpt lat=\"35.7012\" lon=\"139.7030\"><ele>15</ele><time>2024-05-01T01:30:00Z</time></trkpt>\n" +
				"<trkpt lat=\"35.7002\" lon=\"139.7040\"><ele>11</ele><time>2024-05-01T01:40:00Z</time></trkpt>\n" +
				"</trkseg></trk>\n</gpx>\n");

			Drop(gpx);

			List<MapSource> maps = Opened();
			Assert.Equal(new[] { "TrkMapSource", "TrkMapSource", "InfoMapSource" }, maps.Select(m => m.GetType().Name).ToArray());
			string[] files = maps.Select(m => Path.GetFileName(m.MapFile.Replace('\\', '/'))).ToArray();
			Assert.Equal(new[] { "hike_trk001-S001.shp", "hike_trk001-S002.shp", "hike_wpt.shp" }, files);
			Assert.Equal("GpsTrackLog", new GmiFile(maps[1].MapFile).Intention);
			Assert.Equal("PlaceInformation", new GmiFile(maps[2].MapFile).Intention);
			Assert.Equal(2, ((TrkMapSource)maps[1]).TrackMarker.GpsPoints.Count);
			Assert.Equal("View point", ((InfomationMarker)maps[2].Markers[0]).Comment);
			Assert.Contains(maps[2].MapFile, GIS.RecentMapFiles);
		}

		// C7: a place's icon opens its balloon with the linked photo; the balloon menu deletes the
		// link, and dragging the memo skin onto the map adds a place.
		[Fact]
		public void PlaceBalloonShowsLinkedPhotoAndMemoSkinAddsPlace()
		{
			string photo = PathOf("photo.png");
			using (Bitmap bmp = new Bitmap(64, 48))
			{
				using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.Orange);
				bmp.Save(photo, ImageFormat.Png);
			}
			string info = WritePoints("notes.shp", new[] { "SYSTIME", "COMMENT", "LinkItem" }, 139.701, 35.700, new[] { "2024/05/01 10:00:00", "Gate", "photo.png" });
			WriteGmi(info, "PlaceInformation", null);

			Drop(info);
			InfoMapSource map = (InfoMapSource)Opened().Single();
			InfomationMarker place = (InfomationMarker)map.Markers[0];
			Assert.Equal(photo, place.Items.Single().Link);

			MapView view = MapView.ActiveMapView;
			Look(139.702, 35.701, 5000);
			Point pt = Screen(139.701, 35.700);
			view.DefaultEventHandler.OnClick(view, new MouseEventArgs(MouseButtons.Left, 1, pt.X + 16, pt.Y - 16, 0));
			Assert.True(place.ShowInfo);
			using (Bitmap drawn = view.GetImage())
				AssertColor(Color.Orange, drawn.GetPixel(pt.X + 100, pt.Y - 40 - place.Height / 2));

			Answer(f => AllControls(f).OfType<Button>().Any(b => b.Text.Replace("&", "") == "Yes"),
				f => AllControls(f).OfType<Button>().First(b => b.Text.Replace("&", "") == "Yes").PerformClick());
			ContextMenuStrip menu = InfomationMarker.GetContextMenu();
			menu.Tag = place;
			menu.Items[1].PerformClick();	// Delete file
			Assert.Null(Dialogs.Error);
			Assert.Empty(place.Items);

			SkinItem memo = view.Skins.OfType<MemoSkin>().Single();
			Point start = new Point(memo.Bounds.X + 10, memo.Bounds.Y + 10);
			memo.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, start.X, start.Y, 0));
			memo.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, pt.X + 60, pt.Y + 40, 0));
			InfomationMarker added = (InfomationMarker)map.Markers[1];
			PointF at = view.ScreenToSystem(pt.X + 60, pt.Y + 40);
			Assert.Equal(at.X, added.X, 3);
			Assert.Equal(at.Y, added.Y, 3);
			Assert.NotNull(map.GetGeoObject(added.ObjID));

			// saved from its node in the map-set panel (Save comes with the extension) and reopened,
			// the map holds just the saved places, and a place opens at the first click
			GIS.IsExtension = true;
			try
			{
				m_form.PanelContainer.ShowControl(GIS.IsLangJp ? "地図セット" : "MapSet");	// a plug-in's panel may be in front
				MapSourceView mapSet = m_form.MapSourceView;
				mapSet.UpdateContents();
				Control panel = mapSet.Controls.OfType<Panel>().Single();
				MouseEventArgs right = new MouseEventArgs(MouseButtons.Right, 1, 3 * MapSourceNode.DefaultNodeHeight, MapSourceNode.DefaultNodeHeight / 2, 0);
				typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { right });
				typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { right });
				ContextMenuStrip nodeMenu = (ContextMenuStrip)typeof(MapSourceView).GetField("contextMenuMapSource", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mapSet);
				nodeMenu.Close();
				AnswerFileDialog(info, () => AnswerMessageBox(true));	// overwrite it
				nodeMenu.Items.OfType<ToolStripMenuItem>().Single(i => i.Name == "MapSourceSave").PerformClick();
			}
			finally
			{
				GIS.IsExtension = false;
			}
			Assert.Null(Dialogs.Error);
			Assert.Equal(2, map.Markers.Count);
			view.DefaultEventHandler.OnClick(view, new MouseEventArgs(MouseButtons.Left, 1, pt.X + 16, pt.Y - 16, 0));
			Assert.Single(map.Markers.Cast<InfomationMarker>(), m => m.ShowInfo);

			// a place linked to a web page draws its open balloon through to the selected link's frame
			string web = WritePoints("web.shp", new[] { "SYSTIME", "COMMENT", "LinkItem" }, 139.710, 35.710, new[] { "2024/05/01 11:00:00", "Shop", "http://example.com/shop" });
			WriteGmi(web, "PlaceInformation", null);
			Drop(web);
			InfomationMarker shop = (InfomationMarker)Opened().Last().Markers[0];
			Look(139.711, 35.711, 5000);
			Point sp = Screen(139.710, 35.710);
			view.DefaultEventHandler.OnClick(view, new MouseEventArgs(MouseButtons.Left, 1, sp.X + 16, sp.Y - 16, 0));
			Assert.True(shop.ShowInfo);
			using (Bitmap drawn = view.GetImage())
				AssertColor(Color.Blue, drawn.GetPixel(shop.Items[0].Bounds.X, shop.Items[0].Bounds.Y));
		}

		// C7: photos picked from the place-information view are placed on a track where it was at
		// their file times; photos near each other share one place.
		[Fact]
		public void PhotosArePlacedOnTheTrackAtTheirFileTimes()
		{
			DateTime utc0 = new DateTime(2024, 5, 1, 1, 0, 0, DateTimeKind.Utc);
			string track = WriteTrack("walk.shp", utc0, 60, 139.700, 35.700, 139.702, 35.700, 139.704, 35.700);
			string info = WritePoints("notes.shp", new[] { "SYSTIME", "COMMENT", "LinkItem" }, 139.710, 35.710, new[] { "2024/05/01 10:00:00", "Far", "" });
			WriteGmi(info, "PlaceInformation", null);
			string[] photos = { WriteImage("p1.png"), WriteImage("p2.png"), WriteImage("p3.png") };
			File.SetLastWriteTime(photos[0], utc0.AddSeconds(30).ToLocalTime());
			File.SetLastWriteTime(photos[1], utc0.AddSeconds(31).ToLocalTime());
			File.SetLastWriteTime(photos[2], utc0.AddSeconds(90).ToLocalTime());
			Drop(track);
			Drop(info);
			InfoMapSource map = (InfoMapSource)Opened()[1];
			Assert.Same(map, GIS.Maps.Current);

			TrackToInfoSkin skin = MapView.ActiveMapView.Skins.OfType<TrackToInfoSkin>().Single();
			skin.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, skin.Bounds.X + 5, skin.Bounds.Y + 5, 0));
			ContextMenuStrip menu = (ContextMenuStrip)typeof(TrackToInfoSkin).GetField("m_menu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(skin);
			menu.Close();
			// The file dialog is first taken to the photos' folder, then given their names.
			Answer(f => f.GetType().FullName.StartsWith("System.Windows.Forms.CommonDialog"), f => {
				ComboBox name = AllControls(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
				Button open = AllControls(f).OfType<Button>().First(b => b.Text.Replace("&", "") == "Open");
				name.Text = m_dir;
				open.PerformClick();
				name.Text = string.Join(" ", photos.Select(p => "\"" + Path.GetFileName(p) + "\""));
				Answer<AlnoRex.Commands.Edit.DegicameImageImportForm>(d => Click(d, "buttonOK"));
				open.PerformClick();
			});
			menu.Items[0].PerformClick();
			Assert.Null(Dialogs.Error);

			List<InfomationMarker> placed = map.Markers.OfType<InfomationMarker>().Skip(1).ToList();
			Assert.Equal(new[] { 2, 1 }, placed.Select(m => m.Items.Count).ToArray());
			double[] first = Sys(139.701, 35.700), second = Sys(139.703, 35.700);
			Assert.Equal(first[0], placed[0].X, 3);
			Assert.Equal(first[1], placed[0].Y, 3);
			Assert.Equal(second[0], placed[1].X, 3);
			Assert.Equal("p3.png", placed[1].Comment);
		}

		private static IEnumerable<Control> AllControls(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control d in AllControls(c)) yield return d;
			}
		}

		private static double MilliSec(double deg)
		{
			return deg * 3600000;
		}

		// A J-STIMS map set made with the program's own writers: the .msd, one entity file with a
		// road and a block (JGD2000, milliseconds) and, when named, its category and legend
		// definitions.
		private string WriteMapSet(string categorySetName)
		{
			string dir = PathOf("town");
			Directory.CreateDirectory(Path.Combine(dir, "Entities"));
			string msd = Path.Combine(dir, "town.msd");
			using (BinaryWriter bw = new BinaryWriter(File.Create(msd))) new JStMapSetFileV3().Write(bw);
			JStEntFileWriterV3 w = new JStEntFileWriterV3(File.Create(Path.Combine(dir, "Entities", "m1.ent")));
			w.Header.m_mapCoordinate = 0x01000002;
			w.Header.m_areaNorth = (long)MilliSec(35.702);
			w.Header.m_areaSouth = (long)MilliSec(35.698);
			w.Header.m_areaNorthWest = w.Header.m_areaSouthWest = (long)MilliSec(139.698);
			w.Header.m_areaNorthEast = w.Header.m_areaSouthEast = (long)MilliSec(139.706);
			w.WriteStart();
			JStLineObject road = new JStLineObject();
			road.CategoryID = 101;
			road.SetPoints(2, new[] { MilliSec(139.699), MilliSec(35.699), MilliSec(139.705), MilliSec(35.699) });
			w.WriteRecord(road);
			JStLineObject block = new JStLineObject();
			block.CategoryID = 201;
			block.SetPoints(5, new[] { MilliSec(139.700), MilliSec(35.700), MilliSec(139.701), MilliSec(35.700),
				MilliSec(139.701), MilliSec(35.701), MilliSec(139.700), MilliSec(35.701), MilliSec(139.700), MilliSec(35.700) });
			w.WriteRecord(block);
			w.WriteEnd();
			if (categorySetName == null) return msd;

			JStCategories cats = new JStCategories();
			cats.AddCategory("Roads/Main road", new JStCategory { ID = 101, LegendID = 1, Visible = true });
			cats.AddCategory("Buildings/Block", new JStCategory { ID = 201, LegendID = 2, Visible = true });
			cats.Root.Name = categorySetName;
			cats.Write(Path.Combine(dir, "CategoryDef.xml"));
			JStLegends legends = new JStLegends();
			JStLegend line = JStLegend.CreateDefaultLegend("line");
			line.m_id = 1;
			((JStScaledLegend)line.m_scales[0])["Color"] = "#FF0000";
			((JStScaledLegend)line.m_scales[0])["Width"] = "3";
			legends.AddLegend(line);
			JStLegend polygon = JStLegend.CreateDefaultLegend("polygon");
			polygon.m_id = 2;
			((JStScaledLegend)polygon.m_scales[0])["BrushPattern"] = "Solid";
			((JStScaledLegend)polygon.m_scales[0])["InnerColor"] = "#0000FF";
			legends.AddLegend(polygon);
			legends.Write(Path.Combine(dir, "LegendDef.xml"));
			return msd;
		}

		// C8: a map set with its definition files opens as a J-STIMS map whose layers follow the
		// categories and draw with their legends.
		[Fact]
		public void JStimsMapSetOpensAndDrawsWithItsLegends()
		{
			string msd = WriteMapSet("Town");

			Drop(msd);

			JStMapSource ms = (JStMapSource)Opened().Single();
			Assert.Equal("Main road", ms.Layers.GetLayer(101).Name);
			Assert.True(File.Exists(Path.Combine(PathOf("town"), "Entities", "gtree", "m1.trx")));
			Look(139.7025, 35.6995, 5000);
			AssertLineAt(Color.Red, 139.702, 35.699);
			AssertColor(Color.Blue, PixelAt(139.7005, 35.7005));

			// a map set whose category file can't be read opens without layers, keeps the error and
			// is not marked as loaded, so a reload of its definitions reads them again
			File.WriteAllText(Path.Combine(PathOf("town"), "CategoryDef.xml"), "<ZALDAVIO-CategoryXML><CategoryRoot>");
			Drop(msd);
			JStMapSource bad = (JStMapSource)Opened().Last();
			Assert.Null(bad.Layers.GetLayer(101));
			Assert.Contains("XmlException", bad.Layers.LastError);
			Assert.Equal("", bad.Layers.SymbolRootPath);
		}

		// Without CategoryDef.xml and LegendDef.xml each category of the data is a layer named by
		// its object type, drawn with the default pen.
		[Fact]
		public void MapSetWithoutDefinitionFilesGetsOneLayerPerCategory()
		{
			string msd = WriteMapSet(null);

			Drop(msd);

			JStMapSource ms = (JStMapSource)Opened().Single();
			Assert.Equal("Lin", ms.Layers.GetLayer(101).Name);
			Assert.Equal("Lin", ms.Layers.GetLayer(201).Name);
			Look(139.7025, 35.6995, 5000);
			AssertLineAt(Color.Black, 139.702, 35.699);
		}

		// C9: an image with a world file is placed by the wizard's "GeoTiff" route in the chosen
		// coordinate system; the .gi4 tile cache is built beside it and the image is drawn there.
		[Fact]
		public void ImageWithWorldFileIsPlacedAndDrawn()
		{
			string png = WriteImage("aerial.png");
			File.WriteAllText(PathOf("aerial.pgw"), "0.0001\n0\n0\n-0.0001\n139.700\n35.703\n");	// 0.004 x 0.003 degrees

			Answer<ImportImageWizardForm>(f => {
				Click(f, "buttonSelectScenarioGeoTiff");
				Click(f, "buttonSelectCoordJGD2000");
			});
			Drop(png);
			Assert.Null(Dialogs.Error);

			Assert.IsType<ImgMapSource>(Opened().Single());
			Assert.True(File.Exists(png + ".gi4"));
			Look(139.702, 35.7015, 5000);
			AssertColor(Color.Orange, PixelAt(139.7005, 35.7015));
			AssertColor(Color.Blue, PixelAt(139.7035, 35.7015));

			// a numeric-map sheet with a thin white margin is clipped to its map, and the clip placed
			// at the corners its CSV row gives (lat ddmmss, lon dddmmss; LT, LB, RB, RT 4 columns apart)
			string sheet = PathOf("sheet.png");
			using (Bitmap bmp = new Bitmap(200, 150))
			{
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.Clear(Color.White);
					g.FillRectangle(Brushes.Green, 4, 4, 192, 142);
				}
				bmp.Save(sheet, ImageFormat.Png);
			}
			string csv = PathOf("sheets.csv");
			File.WriteAllText(csv, "図名,左上緯度（世界測地系）,左上経度（世界測地系）\n" +
				"sheet,354200,1394200,,,354130,1394200,,,354130,1394240,,,354200,1394240\n", GIS.Localizer.CurrentEncoding);
			Answer<ImportImageWizardForm>(f => {
				AnswerFileDialog(csv);
				Click(f, "buttonSelectScenarioNumericMap");
			});
			Drop(sheet);
			Assert.Null(Dialogs.Error);
			MapSource clipped = Opened().Last();
			Assert.Equal(PathOf("sheetClip.png"), clipped.MapFile);
			using (Image clip = Image.FromFile(clipped.MapFile))
				Assert.Equal(new Size(191, 141), clip.Size);	// from (4,4), short of the last map column and row
			double[] lt = Sys(139.7, 35.7), rb = Sys(139.7 + 40 / 3600.0, 35.7 - 30 / 3600.0);
			Assert.Equal(new[] { lt[0], rb[1], rb[0], lt[1] }.Select(v => Math.Round(v, 3)), clipped.MapBounds.Select(v => Math.Round(v, 3)));
			Look(139.7 + 20 / 3600.0, 35.7 - 15 / 3600.0, 5000);
			AssertColor(Color.Green, PixelAt(139.7 + 20 / 3600.0, 35.7 - 15 / 3600.0));
		}

		// An image with no location at all is placed as a box 1000 system units wide at the
		// view's centre.
		[Fact]
		public void ImageWithoutLocationIsBoxedAtViewCentre()
		{
			string png = WriteImage("scan.png");
			MapView view = MapView.ActiveMapView;
			Look(139.7, 35.7, 5000);
			double cx = view.ViewArea.X, cy = view.ViewArea.Y;

			Answer<ImportImageWizardForm>(f => Click(f, "buttonSelectScenarioAnyDo"));
			Drop(png);
			Assert.Null(Dialogs.Error);

			double[] b = Opened().Single().MapBounds;
			Assert.InRange(b[0], cx - 500.5, cx - 499.5);
			Assert.InRange(b[2], cx + 499.5, cx + 500.5);
			Assert.InRange(0.5 * (b[1] + b[3]), cy - 0.5, cy + 0.5);
			Assert.InRange(b[3] - b[1], 749.5, 750.5);	// 1000 * 30 / 40
		}

		// C10: a map project opens every map it lists, gives a shapefile without .gmi the entry's
		// coordinates and legend, keeps hidden maps hidden and applies its home view.
		[Fact]
		public void MapProjectOpensItsMapsAndAppliesHomeView()
		{
			WriteLine("roads.shp", false, 139.699, 35.699, 139.705, 35.699);
			WriteLine("blocks.shp", true, 139.700, 35.700, 139.700, 35.701, 139.701, 35.701, 139.701, 35.700, 139.700, 35.700);
			Directory.CreateDirectory(PathOf("img"));
			File.Move(WriteImage("photo.png"), PathOf("img/photo.png"));
			GeoLegend red = new GeoLegend(GeoObjTypes.Lin);
			red.PenColor = Color.Red;
			red.PenWidth = 3;
			StringWriter legend = new StringWriter();
			using (System.Xml.XmlWriter xw = System.Xml.XmlWriter.Create(legend, new System.Xml.XmlWriterSettings { OmitXmlDeclaration = true }))
				red.Save(xw);
			string xml = PathOf("MapProject.xml");
			File.WriteAllText(xml, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<MapProject>\n" +
				"<HomeView x=\"139.702\" y=\"35.7005\" scale=\"4000\" coordinate=\"WorldJGD2000,0,degree\" />\n" +
				"<Map type=\"Image\" name=\"Photo\" path=\"img/photo.png\" coordinate=\"WorldJGD2000,0,degree\">" +
				"<CornerCoords ltx=\"139.7025\" lty=\"35.7015\" rtx=\"139.7035\" rty=\"35.7015\" rbx=\"139.7035\" rby=\"35.7005\" lbx=\"139.7025\" lby=\"35.7005\" /></Map>\n" +
				"<Map type=\"Shape\" name=\"Roads\" path=\"roads.shp\" coordinate=\"WorldJGD2000,0,degree\">" + legend + "</Map>\n" +
				"<Map type=\"Shape\" name=\"Blocks\" path=\"blocks.shp\" coordinate=\"WorldJGD2000,0,degree\" visible=\"False\" />\n" +
				"</MapProject>\n");

			Drop(xml);

			List<MapSource> maps = Opened();
			Assert.Equal(new[] { "Photo", "Roads", "Blocks" }, maps.Select(m => m.MapName).ToArray());
			Assert.Equal(new[] { true, true, false }, maps.Select(m => m.Visible).ToArray());
			MapView view = MapView.ActiveMapView;
			Assert.True(maps.All(m => Enumerable.Range(0, view.BindingMapCount).Any(i => view.GetBindingMapSourceID(i) == m.MapID)));
			double[] home = Sys(139.702, 35.7005);
			Assert.Equal(home[0], view.ViewArea.X, 3);
			Assert.Equal(home[1], view.ViewArea.Y, 3);
			Assert.Equal(4000, view.ViewArea.Scale);
			Assert.Equal(Color.Red.ToArgb(), new GmiFile(PathOf("roads.shp")).Legend.PenColor.ToArgb());
			AssertLineAt(Color.Red, 139.702, 35.699);
			AssertColor(Color.Orange, PixelAt(139.7027, 35.701));
			AssertColor(Color.White, PixelAt(139.7005, 35.7005));	// the hidden block

			// saved under another name, the project keeps its maps' corner coordinates and legends
			MapProjectFile project = new MapProjectFile(xml);
			project.FileName = PathOf("Copy.xml");
			Assert.True(project.Save());
			MapProjectFile copy = new MapProjectFile(PathOf("Copy.xml"));
			Assert.Equal(new[] { 139.7025, 35.7015, 139.7035, 35.7015, 139.7035, 35.7005, 139.7025, 35.7005 }, copy.MapFiles[0].CornerCoords);
			Assert.Equal(Color.Red.ToArgb(), copy.MapFiles[1].Legend.PenColor.ToArgb());
		}
	}
}
