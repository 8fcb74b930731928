using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using AlnoRex;
using AlnoRex.Commands.Edit;
using AlnoRex.Commands.Help;
using AlnoRex.Commands.Measure;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert.DEM;
using AlnoRex.DataConvert.Shape;
using AlnoRex.Markers;
using AlnoRex.StdCtrls;
using Xunit;
using static AlnoRex.Tests.Dialogs;

namespace AlnoRex.Tests
{
	// Jobs C17-C24: the Edit, View, Tool and Help menus of StdAppWorks on the started
	// program, the handlers they put on the active map view driven with mouse and key events, and
	// the dialogs they open answered from a timer inside their modal loops.
	public class CommandTests : IDisposable
	{
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "CommandTests_" + Guid.NewGuid().ToString("N"));
		private readonly List<MapSource> m_maps = new List<MapSource>();
		private readonly List<string> m_cleanup = new List<string>();
		private GrmMainForm m_form;
		private MapView m_view;
		private Size m_formSize = Size.Empty;

		public CommandTests()
		{
			Directory.CreateDirectory(m_dir);
			Dialogs.Reset();
			Start();
		}

		private void Start()
		{
			m_form = TestApp.Start();
			if (m_formSize.IsEmpty) m_formSize = m_form.ClientSize;
			m_form.ClientSize = new Size(1000, 700);
			Application.DoEvents();
			m_view = m_form.MapView;
			m_view.ClearMapSource();
			MapView.ActiveMapView = m_view;
			m_view.EventHandler = null;
		}

		public void Dispose()
		{
			m_view.EventHandler = null;
			foreach (MapSource ms in m_maps)
			{
				m_view.RemoveMapSource(ms.MapID);
				GIS.Maps.CloseMapSourceByMapID(ms.MapID);
			}
			foreach (string path in m_cleanup)
			{
				if (Directory.Exists(path)) Directory.Delete(path, true);
				else if (File.Exists(path)) File.Delete(path);
			}
			Directory.Delete(m_dir, true);
			m_form.ClientSize = m_formSize;	// as the other tests know it
			Application.DoEvents();
		}

		#region helpers

		private ToolStripMenuItem Menu(string jp, string en)
		{
			return Item(m_form.MainMenu.Items, jp, en);
		}

		private ToolStripMenuItem ViewMenu(string jp, string en)
		{
			return Item(Menu("表示(&V)", "View(&V)").DropDownItems, jp, en);
		}

		private ToolStripMenuItem ToolMenu(string jp, string en)
		{
			return Item(Menu("ツール(&T)", "Tool(&T)").DropDownItems, jp, en);
		}

		private ToolStripMenuItem JumpMenu(string jp, string en)
		{
			return Item(ViewMenu("ジャンプ(&J)", "Jump(&J)").DropDownItems, jp, en);
		}

		private ToolStripMenuItem ScreenShotMenu(string jp, string en)
		{
			return Item(Item(Menu("編集(&E)", "Edit(&E)").DropDownItems, "スクリーンショット(&S)", "Screen Shot(&S)").DropDownItems, jp, en);
		}

		private static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		private static void Raise(Control c, string handler, EventArgs e)
		{
			typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
		}

		private void PressGuide(string jp, string en)
		{
			string text = GIS.IsLangJp ? jp : en;
			Button button = m_view.Controls.OfType<GuideMessageBar>().Single().Controls.OfType<Button>().Single(b => b.Text == text);
			Raise(button, "OnClick", EventArgs.Empty);
		}

		// Polygons in JGD2000 degrees (name and ring x,y pairs), bound to the view and current.
		private ShpMapSource OpenPolygons(params object[] polygons)
		{
			string path = Path.Combine(m_dir, "areas" + m_maps.Count + ".shp");
			ShapeFileWriter wr = new ShapeFileWriter(path);
			wr.DbfHeader.Fields.Add(new DbfField("NAME", DbfFieldTypes.Character, 20, 0));
			for (int i = 0; i < polygons.Length; i += 2)
			{
				ShpPolygon pg = new ShpPolygon();
				double[] ring = (double[])polygons[i + 1];
				pg.AddPoints(ring.Length / 2, ring);
				pg.Attrs = new ArrayList { polygons[i] };
				wr.WriteEntity(pg);
			}
			wr.Close();

			ShpMapSource ms = new ShpMapSource();
			MapOpenOptions op = TestApp.Jgd2000();
			Assert.True(ms.Open(path, op) >= 0);
			GIS.Maps.Add(ms);
			GIS.Maps.Current = ms;
			m_view.BindMapSource(ms.MapID);
			m_maps.Add(ms);
			return ms;
		}

		// A clockwise square of side d (degrees) with its lower left corner at (x, y).
		private static double[] Square(double x, double y, double d)
		{
			return new double[] { x, y, x, y + d, x + d, y + d, x + d, y, x, y };
		}

		private void Look(double xSec, double ySec, double scale)
		{
			m_view.ViewArea.X = xSec;
			m_view.ViewArea.Y = ySec;
			m_view.ViewArea.Scale = scale;
			m_view.Redraw();	// the screen transform follows the view area when drawn
		}

		private Point Screen(double xSec, double ySec)
		{
			double sx = 0, sy = 0;
			m_view.SystemToScreen(xSec, ySec, ref sx, ref sy);
			Point p = new Point((int)Math.Round(sx), (int)Math.Round(sy));
			Assert.True(m_view.ClientRectangle.Contains(p), "on screen: " + p);
			return p;
		}

		private static MouseEventArgs Mouse(Point p, MouseButtons button = MouseButtons.Left)
		{
			return new MouseEventArgs(button, 1, p.X, p.Y, 0);
		}

		#endregion

		#region C17 Edit > Screen Shot

		// The clipboard copy hides the zoom and 3D buttons only while the main panel is taken.
		// (Mono's X11 clipboard takes the image but hands no image back, so it is not read here.)
		[Fact]
		public void ScreenShotToClipboardPutsTheButtonsBack()
		{
			m_view.ShowZoomButton = true;
			m_view.Show3DButton = false;
			ScreenShotMenu("クリップボードにコピー(&B)", "Send screen shot to clip board(&B)").PerformClick();
			Assert.True(m_view.ShowZoomButton);
			Assert.False(m_view.Show3DButton);
		}

		// KMZ: doc.kml whose LatLonBox is the view's corners in degrees, and the view's image
		// beside it under the name the overlay refers to.
		[Fact]
		public void ScreenShotAsKmzHoldsOverlayAndImage()
		{
			OpenPolygons("Alpha", Square(139.750, 35.680, 0.004));
			Look(139.752 * 3600, 35.682 * 3600, 5000);
			string kmz = Path.Combine(m_dir, "view.kmz");
			string question = null;
			AnswerFileDialog(kmz, () => AnswerMessageBox(false, t => question = t));
			ScreenShotMenu("KMZ形式で保存(&K)", "Save screen shot as kmz file(&K)").PerformClick();
			Assert.Null(Dialogs.Error);
			Assert.Contains(GIS.IsLangJp ? "保存したkmzファイルを開きますか？" : "Open saved kmz file ?", question);

			Size size = m_view.ClientRectangle.Size;
			PointF ul = m_view.ScreenToSystem(0, 0);
			PointF lr = m_view.ScreenToSystem(size.Width, size.Height);
			using (ZipArchive zip = ZipFile.OpenRead(kmz))
			{
				Assert.Equal(new[] { "doc.kml", "mapimg.png" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray());
				XmlDocument doc = new XmlDocument();
				using (Stream s = zip.GetEntry("doc.kml").Open())
					doc.Load(s);
				XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
				ns.AddNamespace("k", "http://earth.google.com/kml/2.2");
				Assert.Equal("view", doc.SelectSingleNode("/k:kml/k:GroundOverlay/k:name", ns).InnerText);
				Assert.Equal("mapimg.png", doc.SelectSingleNode("//k:Icon/k:href", ns).InnerText);
				Func<string, double> box = n => double.Parse(doc.SelectSingleNode("//k:LatLonBox/k:" + n, ns).InnerText, CultureInfo.InvariantCulture);
				Assert.Equal(ul.Y / 3600.0, box("north"), 4);
				Assert.Equal(lr.Y / 3600.0, box("south"), 4);
				Assert.Equal(lr.X / 3600.0, box("east"), 4);
				Assert.Equal(ul.X / 3600.0, box("west"), 4);
				Assert.True(box("north") > box("south") && box("east") > box("west"));
				using (Stream s = zip.GetEntry("mapimg.png").Open())
				using (Bitmap img = new Bitmap(s))
					Assert.Equal(m_view.Size, img.Size);
			}
		}

		// "Edit the saved image?" Yes runs the editor the settings name with the saved file.
		[Fact]
		public void SavedScreenShotOpensInTheConfiguredEditor()
		{
			string args = Path.Combine(m_dir, "editor.args");
			string editor = Path.Combine(m_dir, "editor.sh");
			File.WriteAllText(editor, "#!/bin/sh\necho \"$1\" > '" + args + "'\n");
			System.Diagnostics.Process.Start("chmod", "+x " + editor).WaitForExit();
			string before = GIS.AppConfig["SelvazoPicture"];
			GIS.AppConfig.Update("SelvazoPicture", editor);
			try
			{
				string png = Path.Combine(m_dir, "edit me.png");
				string question = null;
				AnswerFileDialog(png, () => AnswerMessageBox(true, t => question = t));
				ScreenShotMenu("画像ファイルに保存(&S)", "Save screen shot as image file(&S)").PerformClick();
				Assert.Null(Dialogs.Error);
				Assert.Contains(GIS.IsLangJp ? "保存した画像を編集しますか？" : "Edit saved image file ?", question);
				for (int i = 0; i < 100 && !File.Exists(args); i++)
					System.Threading.Thread.Sleep(50);
				System.Threading.Thread.Sleep(100);
				Assert.Equal(png, File.ReadAllText(args).Trim());
				Assert.True(File.Exists(Path.Combine(m_dir, "edit me.pgw")));
			}
			finally
			{
				GIS.AppConfig.Update("SelvazoPicture", before ?? "");
			}
		}

		#endregion

		#region C18 View

		// The map view toggles and the large buttons are settings: the next start reads them back.
		[Fact]
		public void ViewSettingsAreKeptForTheNextStart()
		{
			Func<ToolStripMenuItem> calendar = () => Item(ViewMenu("地図ビュー(&M)", "MapView(&M)").DropDownItems, "カレンダー(&C)", "Calender(&C)");
			Func<ToolStripMenuItem> large = () => ViewMenu("ボタンを大きく表示(&B)", "Show large buttons(&B)");
			if (!calendar().Checked) calendar().PerformClick();
			if (large().Checked)
			{
				AnswerMessageBox(false);
				large().PerformClick();
				m_form.Close();
				Start();
			}
			float font = m_form.MainMenu.Font.Size;

			calendar().PerformClick();
			Assert.False(calendar().Checked);
			Assert.False(m_view.ShowMapTime);
			Assert.Equal("False", GIS.AppConfig["DispMapViewCalender"]);
			string notice = null;
			AnswerMessageBox(false, t => notice = t);
			large().PerformClick();
			Assert.Null(Dialogs.Error);
			Assert.Contains(GIS.IsLangJp ? "次回起動時" : "next start up", notice);
			Assert.Equal("True", GIS.AppConfig["DispLargeButton"]);
			Assert.False(GIS.IsTabletPC);	// only from the next start

			try
			{
				m_form.Close();
				Start();
				Assert.True(GIS.IsTabletPC);
				Assert.Equal(2 * font, m_form.MainMenu.Font.Size);
				Assert.True(large().Checked);
				Assert.False(calendar().Checked);
				Assert.False(m_view.ShowMapTime);
			}
			finally
			{
				if (!calendar().Checked) calendar().PerformClick();
				if (large().Checked)
				{
					AnswerMessageBox(false);
					large().PerformClick();
				}
				m_form.Close();
				Start();
			}
			Assert.False(GIS.IsTabletPC);
			Assert.Equal(font, m_form.MainMenu.Font.Size);
			Assert.True(m_view.ShowMapTime);
		}

		// The wide view holds a thumbnail of the view it was set with; a click there moves the
		// main view to the clicked place. The menu item hides and shows its panel.
		[Fact]
		public void WideViewClickPansTheMainView()
		{
			OpenPolygons("Alpha", Square(139.740, 35.670, 0.02));
			Look(139.750 * 3600, 35.680 * 3600, 25000);
			IndexView index = m_form.IndexView;
			index.ContextMenuStrip.Items[0].PerformClick();	// Set current view area
			Assert.NotNull(index.BackgroundImage);
			double[] b = LanvinexMath.GetBounds(4, m_view.GetViewBounds());
			double span = b[2] - b[0];

			Look(140.5 * 3600, 36.5 * 3600, 25000);
			Raise(index, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, index.Width / 2, index.Height / 2, 0));
			Assert.Equal(139.750 * 3600, m_view.ViewArea.X, span * 0.02);
			Assert.Equal(35.680 * 3600, m_view.ViewArea.Y, span * 0.02);

			Raise(index, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, index.Width / 4, index.Height / 4, 0));
			Assert.True(m_view.ViewArea.X < 139.750 * 3600 - span * 0.1, "west of the centre");
			Assert.True(m_view.ViewArea.Y > 35.680 * 3600, "north of the centre");
			Raise(index, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, index.Width / 2, index.Height / 2, 0));
			Assert.True(m_view.ViewArea.X < 139.750 * 3600 - span * 0.1, "only the left button pans");

			ToolStripMenuItem wide = ViewMenu("広域ビュー(&I)", "Wide view(&I)");
			bool shown = wide.Checked;
			wide.PerformClick();
			Assert.Equal(!shown, m_form.panelLeftTop.Visible);
			Assert.Equal((!shown).ToString(), GIS.AppConfig["DispIndexView"]);
			wide.PerformClick();
			Assert.Equal(shown, m_form.panelLeftTop.Visible);
		}

		// How many of the points are dark (a line), each looked at with its neighbours across
		// the line (dx, dy), so a line one pixel off still counts.
		private static int DarkPixels(Bitmap img, Func<int, Point> at, int count, int dx, int dy)
		{
			int dark = 0;
			for (int i = 0; i < count; i++)
			{
				for (int k = -1; k <= 1; k++)
				{
					int x = at(i).X + k * dx, y = at(i).Y + k * dy;
					if (x < 0 || y < 0 || x >= img.Width || y >= img.Height) continue;
					Color c = img.GetPixel(x, y);
					if (c.R < 200 && c.G < 200 && c.B < 200) { dark++; break; }
				}
			}
			return dark;
		}

		// Grid: a graticule marker on the view, every 10' under 5 degrees of view; the second
		// click takes it away.
		[Fact]
		public void GridMenuDrawsTheGraticule()
		{
			OpenPolygons("Far", Square(130.0, 33.0, 0.001));	// markers are drawn over bound maps
			ToolStripMenuItem grid = ViewMenu("グリッド(&G)", "Grid(&G)");
			Assert.False(grid.Checked);
			Look(140.0 * 3600 + 300, 36.0 * 3600, 500000);	// E140 and E140°10' left and right of the middle

			grid.PerformClick();
			Assert.True(grid.Checked);
			Assert.Single(m_view.Markers.OfType<EarthGridMarker>());
			int h = m_view.Height, w = m_view.Width;
			Point c = Screen(140.0 * 3600, 36.0 * 3600);
			Point ten = Screen(140.0 * 3600 + 600, 36.0 * 3600);
			Point between = Screen(140.0 * 3600 + 300, 36.0 * 3600 + 300);
			Func<int, int> row = i => h / 4 + i * h / 80;	// clear of the labels at the edges
			using (Bitmap img = m_view.GetImage())
			{
				Assert.True(DarkPixels(img, i => new Point(c.X, row(i)), 40, 1, 0) > 36, "E140 meridian");
				Assert.True(DarkPixels(img, i => new Point(ten.X, row(i)), 40, 1, 0) > 10, "E140°10' meridian (dashed)");
				Assert.True(DarkPixels(img, i => new Point(w / 4 + i * w / 80, c.Y), 40, 0, 1) > 36, "N36 parallel");
				Assert.True(DarkPixels(img, i => new Point(between.X, between.Y - 20 + i), 40, 0, 0) < 3, "no line between");
			}

			grid.PerformClick();
			Assert.False(grid.Checked);
			Assert.Empty(m_view.Markers.OfType<EarthGridMarker>());
			using (Bitmap img = m_view.GetImage())
				Assert.Equal(0, DarkPixels(img, i => new Point(c.X, row(i)), 40, 1, 0));
		}

		// 2nd mesh: the mesh outline marker with its numbers; the second click takes it away.
		[Fact]
		public void SecondMeshMenuAddsAndRemovesTheMeshMarker()
		{
			OpenPolygons("Far", Square(130.0, 33.0, 0.001));
			ToolStripMenuItem mesh = ViewMenu("２次メッシュ(&M)", "2ndMesh(&M)");
			Look(139.75 * 3600, 35.6667 * 3600, 50000);	// the corner of meshes 533935/36/45/46

			mesh.PerformClick();
			GridMarker marker = m_view.Markers.OfType<GridMarker>().Single();
			Assert.True(marker.BackGridVisible);
			Assert.True(marker.BackGridNoVisible);
			Point corner = Screen(139.75 * 3600, 35 * 3600 + 40 * 60);
			int h = m_view.Height;
			using (Bitmap img = m_view.GetImage())
				Assert.True(DarkPixels(img, i => new Point(corner.X, h / 4 + i * h / 80), 40, 1, 0) > 36, "mesh edge at E139°45'");

			mesh.PerformClick();
			Assert.Empty(m_view.Markers.OfType<GridMarker>());
			Assert.False(mesh.Checked);
		}

		// View all: centred on the bound maps, at the first power of ten scale that holds them.
		[Fact]
		public void ViewAllShowsEveryBoundMap()
		{
			OpenPolygons("Alpha", Square(139.70, 35.60, 0.01));
			OpenPolygons("Beta", Square(139.80, 35.65, 0.01));
			Look(100 * 3600, 10 * 3600, 1000);

			ViewMenu("全体表示(&A)", "ViewAll(&A)").PerformClick();
			Assert.Equal((139.70 + 139.81) / 2 * 3600, m_view.ViewArea.X, 0.5);
			Assert.Equal((35.60 + 35.66) / 2 * 3600, m_view.ViewArea.Y, 0.5);
			double exponent = Math.Log10(m_view.ViewArea.Scale);
			Assert.Equal(Math.Round(exponent), exponent, 6);
			double[] b = LanvinexMath.GetBounds(4, m_view.GetViewBounds());
			Assert.True(b[0] < 139.70 * 3600 && b[2] > 139.81 * 3600 && b[1] < 35.60 * 3600 && b[3] > 35.66 * 3600);
			m_view.ViewArea.Scale /= 10;
			m_view.Redraw();
			b = LanvinexMath.GetBounds(4, m_view.GetViewBounds());
			Assert.False(b[0] < 139.70 * 3600 && b[2] > 139.81 * 3600 && b[1] < 35.60 * 3600 && b[3] > 35.66 * 3600, "a tenth of it is too small");
		}

		#endregion

		#region C19 View > Jump

		private PointSpecifyForm AnswerPointSpecify(string lat, string lon, Action<PointSpecifyForm> after = null)
		{
			PointSpecifyForm shown = null;
			Answer<PointSpecifyForm>(f => {
				shown = f;
				f.Controls["textBoxV"].Text = lat;
				f.Controls["textBoxH"].Text = lon;
				if (after != null) after(f);
				((Button)f.Controls["buttonOK"]).PerformClick();
			});
			return shown;
		}

		// Latitude and longitude as typed, decimal or degree'minute'second, become the view centre.
		[Fact]
		public void JumpByCoordinatesCentresTheView()
		{
			GIS.AppConfig.Update("PointSpecifyFormSelectedCoord", GeoCoords.WGS84.ToString());
			Look(0, 0, 5000);
			AnswerPointSpecify("35'41'30", "139.7625");
			JumpMenu("座標を指定してジャンプ(&A)", "Jump by designating coordinates(&A)").PerformClick();
			Assert.Null(Dialogs.Error);

			Assert.Equal(139.7625 * 3600, m_view.ViewArea.X, 0.05);
			Assert.Equal((35 + 41 / 60.0 + 30 / 3600.0) * 3600, m_view.ViewArea.Y, 0.05);
			Assert.Equal(5000, m_view.ViewArea.Scale);
			Assert.Equal("35'41'30", GIS.AppConfig["PointSpecifyFormSpecifiedV"]);

			// a plane system comes back in its own zone: X/Y of zone 9 (Tokyo) land in Tokyo
			GIS.AppConfig.Update("PointSpecifyFormSelectedCoord", "Japan19W,9,m");
			AnswerPointSpecify("-35370", "-8000");
			JumpMenu("座標を指定してジャンプ(&A)", "Jump by designating coordinates(&A)").PerformClick();
			Assert.Null(Dialogs.Error);
			Assert.Equal(9, GeoCoord.FromString(GIS.AppConfig["PointSpecifyFormSelectedCoord"]).Zone);
			Assert.InRange(m_view.ViewArea.X, 139.7 * 3600, 139.8 * 3600);
			Assert.InRange(m_view.ViewArea.Y, 35.6 * 3600, 35.7 * 3600);
		}

		// An entry that does not read as a coordinate is refused with a message and the dialog
		// stays; closing it then leaves the view where it was.
		[Fact]
		public void JumpRefusesCoordinatesItCannotRead()
		{
			GIS.AppConfig.Update("PointSpecifyFormSelectedCoord", GeoCoords.WGS84.ToString());
			Look(500000, 128000, 5000);
			string message = null;
			AnswerPointSpecify("35'41", "139.76", f => AnswerMessageBox(false, t => {
				message = t;
				Answer<PointSpecifyForm>(d => d.Close());
			}));
			JumpMenu("座標を指定してジャンプ(&A)", "Jump by designating coordinates(&A)").PerformClick();
			Assert.Null(Dialogs.Error);
			Assert.Contains(GIS.IsLangJp ? "座標の指定が誤っています。" : "Designated coordinates are incorrect.", message);
			Assert.Equal(500000, m_view.ViewArea.X);
			Assert.Equal(128000, m_view.ViewArea.Y);
		}

		private static string[] Places(string config)
		{
			string[] v = config.Split(',');
			return Enumerable.Range(0, v.Length / 4).Select(i => string.Join(",", v, 4 * i, 4)).OrderBy(s => s).ToArray();
		}

		// Organize: delete one place, rename another, make the current view the home position;
		// Close keeps the result in the settings and rebuilds the jump menu.
		[Fact]
		public void OrganizingPlacesRenamesAndDeletes()
		{
			string before = GIS.AppConfig["JumpPlaces"];
			GIS.AppConfig.Update("JumpPlaces", "Alpha,1,2,3,Beta,4,5,6");
			try
			{
				Look(502920, 128520, 2500);
				string home = GIS.IsLangJp ? "初期表示位置" : "Home Position";
				string[] listed = null;
				Answer<JumpPlaceSetupForm>(f => {
					ListBox list = (ListBox)f.Controls["listBox"];
					listed = list.Items.Cast<string>().OrderBy(s => s).ToArray();
					list.SelectedItem = "Alpha";
					((Button)f.Controls["buttonDeletePlace"]).PerformClick();
					list.SelectedItem = "Beta";
					Answer<RegistJumpPlaceForm>(r => { r.PlaceName = "Gamma"; r.AcceptButton.PerformClick(); });
					((Button)f.Controls["buttonRenamePlace"]).PerformClick();
					((Button)f.Controls["buttonUpdateHomePosition"]).PerformClick();
					Assert.Equal(new[] { "Gamma" }, list.Items.Cast<string>().ToArray());	// the home position is not listed
					((Button)f.Controls["buttonOK"]).PerformClick();
				});
				JumpMenu("登録した場所の整理(&S)", "Organize registered views(&S)").PerformClick();
				Assert.Null(Dialogs.Error);

				Assert.Equal(new[] { "Alpha", "Beta" }, listed);
				Assert.Equal(new[] { "Gamma,4,5,6", home + ",502920,128520,2500" }.OrderBy(s => s).ToArray(), Places(GIS.AppConfig["JumpPlaces"]));
				string[] menu = JumpMenu("登録した場所へジャンプ(&P)", "Jump to registered view(&P)").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).OrderBy(s => s).ToArray();
				Assert.Equal(new[] { "Gamma", home }.OrderBy(s => s).ToArray(), menu);
			}
			finally
			{
				GIS.AppConfig.Update("JumpPlaces", before ?? "");
			}
		}

		#endregion

		#region C20 Tool > Positioning of image

		private ImgMapSource OpenImage(string png, double[] corners)
		{
			using (Bitmap bmp = new Bitmap(40, 20))
			{
				using (Graphics g = Graphics.FromImage(bmp))
					g.Clear(Color.SteelBlue);
				bmp.Save(png, ImageFormat.Png);
			}
			ImgMapSource ms = new ImgMapSource();
			MapOpenOptions op = TestApp.Jgd2000(corners);
			Assert.True(ms.Open(png, op) >= 0);
			GIS.Maps.Add(ms);
			GIS.Maps.Current = ms;
			m_view.BindMapSource(ms.MapID);
			m_maps.Add(ms);
			return ms;
		}

		private void AnswerImagePosition(double lon, double lat)
		{
			Answer<ImageOperationForm>(f => {
				if (All(f).OfType<CoordSelectBox>().Single().Enabled)
					f.SelectedCoord = GeoCoords.WorldJGD2000;
				f.Controls["textBoxX"].Text = lon.ToString(CultureInfo.CurrentCulture);
				f.Controls["textBoxY"].Text = lat.ToString(CultureInfo.CurrentCulture);
				((Button)f.Controls["buttonOK"]).PerformClick();
			});
		}

		// The first point moves the image so the clicked place lands on the given coordinates; the
		// second stretches it about the first so the second place lands too. The image's .gi4
		// keeps the new corners and the tool ends.
		[Fact]
		public void PositioningMovesThenStretchesTheImage()
		{
			string png = Path.Combine(m_dir, "photo.png");
			OpenImage(png, new double[] { 139.700, 35.701, 139.702, 35.701, 139.702, 35.700, 139.700, 35.700 });
			double[] before = new GeoBigImageEx(png).MapArea.Select(v => v / 3600.0).ToArray();
			Look(139.701 * 3600, 35.7005 * 3600, 2000);
			ToolMenu("画像の位置補正(&I)", "Positioning of image (&I)").PerformClick();
			MapViewEventHandler handler = m_view.EventHandler;
			Assert.IsType<ImageOperationHandler>(handler);

			// 1st: a place near the top left corner goes to (139.710, 35.711)
			Point p1 = Screen(139.7002 * 3600, 35.7008 * 3600);
			PointF c1 = m_view.ScreenToSystem(p1.X, p1.Y);
			AnswerImagePosition(139.710, 35.711);
			handler.OnClick(m_view, Mouse(p1));
			Assert.Null(Dialogs.Error);
			double dx = 139.710 - c1.X / 3600.0, dy = 35.711 - c1.Y / 3600.0;
			double[] moved = new GeoBigImageEx(png).MapArea;
			for (int i = 0; i < 4; i++)
			{
				Assert.Equal(before[2 * i] + dx, moved[2 * i] / 3600.0, 6);
				Assert.Equal(before[2 * i + 1] + dy, moved[2 * i + 1] / 3600.0, 6);
			}
			Assert.Equal(139.710 * 3600, m_view.ViewArea.X, 0.01);	// the view follows the point

			// 2nd: a place near the moved bottom right corner goes to (139.716, 35.707)
			Point p2 = Screen((139.7018 + dx) * 3600, (35.7002 + dy) * 3600);
			PointF c2 = m_view.ScreenToSystem(p2.X, p2.Y);
			AnswerImagePosition(139.716, 35.707);
			handler.OnClick(m_view, Mouse(p2));
			Assert.Null(Dialogs.Error);
			double kx = (139.716 - 139.710) / (c2.X / 3600.0 - 139.710);
			double ky = (35.707 - 35.711) / (c2.Y / 3600.0 - 35.711);
			double[] after = new GeoBigImageEx(png).MapArea;
			for (int i = 0; i < 4; i++)
			{
				Assert.Equal(139.710 + (moved[2 * i] / 3600.0 - 139.710) * kx, after[2 * i] / 3600.0, 6);
				Assert.Equal(35.711 + (moved[2 * i + 1] / 3600.0 - 35.711) * ky, after[2 * i + 1] / 3600.0, 6);
			}
			Assert.Null(m_view.EventHandler);
			Assert.DoesNotContain(m_view.Controls.OfType<GuideMessageBar>(), g => g.Visible);
		}

		// On a map whose current layer holds no image the tool asks for an image layer first.
		[Fact]
		public void PositioningAsksForAnImageLayer()
		{
			OpenPolygons("Alpha", Square(139.700, 35.700, 0.002));
			Look(139.701 * 3600, 35.701 * 3600, 2000);
			ToolMenu("画像の位置補正(&I)", "Positioning of image (&I)").PerformClick();
			string message = null;
			AnswerMessageBox(false, t => message = t);
			m_view.EventHandler.OnClick(m_view, Mouse(Screen(139.701 * 3600, 35.701 * 3600)));
			Assert.Null(Dialogs.Error);
			Assert.Contains(GIS.IsLangJp ? "画像レイヤを選択" : "Select image layer", message);
			Assert.IsType<ImageOperationHandler>(m_view.EventHandler);
		}

		#endregion

		#region C21 Tool > Measure

		private static double[] Points(MeasureMarker m)
		{
			double[] pts = new double[2 * m.PointCount];
			for (int i = 0; i < m.PointCount; i++)
				m.GetPoint(i, ref pts[2 * i], ref pts[2 * i + 1]);
			return pts;
		}

		private static int RedPixels(Bitmap img)
		{
			int red = 0;
			for (int y = 0; y < img.Height; y += 2)
				for (int x = 0; x < img.Width; x += 2)
				{
					Color c = img.GetPixel(x, y);
					if (c.R > 200 && c.G < 60 && c.B < 60) red++;
				}
			return red;
		}

		// Clicked points make the measured line (drawn in red); a right click takes the last one
		// back, Enter fixes the line so the next click starts another; Esc ends the tool and clears.
		[Fact]
		public void MeasureCollectsClickedPointsUntilEnter()
		{
			ShpMapSource ms = OpenPolygons("Alpha", Square(139.700, 35.700, 0.002));
			Look(139.701 * 3600, 35.701 * 3600, 5000);
			ToolMenu("計測(&M)", "Measure(&M)").PerformClick();
			MapViewEventHandler handler = m_view.EventHandler;
			Assert.IsType<MeasureOperationHanlder>(handler);
			int redBefore;
			using (Bitmap img = m_view.GetImage())
				redBefore = RedPixels(img);

			Point[] clicks = { new Point(20, 20), new Point(120, 30), new Point(110, 140), new Point(30, 100) };
			foreach (Point p in clicks)
				handler.OnClick(m_view, Mouse(p));
			MeasureMarker line = ms.Markers.OfType<MeasureMarker>().Single();
			Assert.Equal(4, line.PointCount);
			handler.OnClick(m_view, Mouse(Point.Empty, MouseButtons.Right));
			Assert.Equal(3, line.PointCount);
			double[] expected = clicks.Take(3).SelectMany(p => { PointF s = m_view.ScreenToSystem(p.X, p.Y); return new double[] { s.X, s.Y }; }).ToArray();
			Assert.Equal(expected, Points(line));
			using (Bitmap img = m_view.GetImage())
				Assert.True(RedPixels(img) > redBefore + 20, "the measured line is drawn");

			handler.OnKeyDown(m_view, new KeyEventArgs(Keys.Enter));
			handler.OnClick(m_view, Mouse(new Point(60, 60)));
			Assert.Equal(2, ms.Markers.OfType<MeasureMarker>().Count());
			Assert.Equal(3, line.PointCount);
			handler.OnKeyDown(m_view, new KeyEventArgs(Keys.Back));	// as a right click
			Assert.Equal(0, ms.Markers.OfType<MeasureMarker>().Last().PointCount);

			m_view.EventHandler = null;	// Esc
			Assert.Empty(ms.Markers.OfType<MeasureMarker>());
		}

		// Entity mode ("Change"): a click on a polygon measures its outline; "Clear" removes the
		// measured shapes; the label button cycles all / area / length / segments.
		[Fact]
		public void MeasureEntityModeTakesThePolygonOutline()
		{
			double[] square = Square(139.700, 35.700, 0.002);
			ShpMapSource ms = OpenPolygons("Alpha", square);
			Look(139.701 * 3600, 35.701 * 3600, 5000);
			ToolMenu("計測(&M)", "Measure(&M)").PerformClick();
			MapViewEventHandler handler = m_view.EventHandler;

			PressGuide("切替", "Change");
			handler.OnClick(m_view, Mouse(Screen(139.701 * 3600, 35.701 * 3600)));
			MeasureMarker outline = ms.Markers.OfType<MeasureMarker>().Single();
			double[] pts = Points(outline);
			Assert.Equal(square.Length, pts.Length);
			for (int i = 0; i < square.Length; i++)
				Assert.Equal(square[i] * 3600, pts[i], 3);
			handler.OnClick(m_view, Mouse(new Point(1, 1)));	// off the polygon: nothing more
			Assert.Single(ms.Markers.OfType<MeasureMarker>());

			bool[][] labels = new bool[4][];
			for (int i = 0; i < 4; i++)
			{
				PressGuide("ラベル切替", "Change Lavel");
				labels[i] = new[] { MeasureMarker.ShowLavelS, MeasureMarker.ShowLavelD, MeasureMarker.ShowLavelL };
			}
			Assert.Equal(new[] { true, false, false }, labels[0]);
			Assert.Equal(new[] { false, true, false }, labels[1]);
			Assert.Equal(new[] { false, false, true }, labels[2]);
			Assert.Equal(new[] { true, true, true }, labels[3]);

			PressGuide("クリア", "Clear");
			Assert.Empty(ms.Markers.OfType<MeasureMarker>());
			m_view.EventHandler = null;
		}

		#endregion

		#region C22 Tool > Longitudinal view

		private const int TileX0 = 140 * 3600 + 10 * 60, TileY0 = 36 * 3600 + 10 * 60;

		// A plane rising east and north, in metres, at a point in seconds.
		private static double Plane(double x, double y)
		{
			return 100 + 0.5 * (x - TileX0) + 0.25 * (y - TileY0);
		}

		// The minute tile at x0, y0 in E140°N36° (by default E140°10' N36°10' of one-second
		// cells) with n x n cells of the plane, where DemBase looks for it.
		private void WriteTile(int x0 = TileX0, int y0 = TileY0, int n = 60)
		{
			string dir = Path.Combine(GIS.ModulePath, "BaseMaps", "JpGround10", "E140N36");
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, string.Format("E140{0:00}N36{1:00}M.gdx", x0 / 60 % 60, y0 / 60 % 60));
			GroundFileWriter w = new GroundFileWriter(file);
			w.Header.Xmin = x0;
			w.Header.Xmax = x0 + 60;
			w.Header.Ymin = y0;
			w.Header.Ymax = y0 + 60;
			double size = 60.0 / n;
			for (int row = n - 1; row >= 0; row--)	// from the north
				w.WriteRow(Enumerable.Range(0, n).Select(col => Plane(x0 + (col + 0.5) * size, y0 + (row + 0.5) * size)).ToArray());
			w.Close();
			m_cleanup.Add(file);
		}

		private static List<PointF> Plots(MeasureInfoForm form)
		{
			return Field<List<PointF>>(Field<object>(form, "m_graph"), "Plots");
		}

		// Clicked points and "Graph": the profile window plots each point at its distance along
		// the line with the ground height there; Esc closes it.
		[Fact]
		public void LongitudinalViewPlotsGroundHeights()
		{
			WriteTile();
			OpenPolygons("Alpha", Square(130.0, 33.0, 0.001));
			Look(TileX0 + 30, TileY0 + 30, 15000);
			ToolMenu("縦断図(&L)", "Longitudinal view(&L)").PerformClick();
			MapViewEventHandler handler = m_view.EventHandler;
			Assert.IsType<LongitudinalViewOperationHanlder>(handler);

			PointF[] pts = new[] { new PointF(TileX0 + 8, TileY0 + 10), new PointF(TileX0 + 30, TileY0 + 48), new PointF(TileX0 + 52, TileY0 + 20) }
				.Select(p => Screen(p.X, p.Y)).Select(p => { handler.OnClick(m_view, Mouse(p)); return m_view.ScreenToSystem(p.X, p.Y); }).ToArray();
			PressGuide("縦断図", "Graph");
			Application.DoEvents();
			MeasureInfoForm form = MeasureInfoForm.TheForm;
			Assert.NotNull(form);
			Assert.True(form.Visible);
			Assert.Equal(3, MeasureInfoForm.TargetMarker.PointCount);

			List<PointF> plots = Plots(form);
			Assert.Equal(3, plots.Count);
			Assert.Equal(0, plots[0].X, 3);
			for (int i = 0; i < 3; i++)
				Assert.Equal(Plane(pts[i].X, pts[i].Y), plots[i].Y, 1);
			for (int i = 1; i < 3; i++)
			{
				double d = Measure.Distance(pts[i - 1].X / 3600.0, pts[i - 1].Y / 3600.0, pts[i].X / 3600.0, pts[i].Y / 3600.0);
				Assert.Equal(d, plots[i].X - plots[i - 1].X, d * 0.005);
			}
			List<PointF> profile = Field<List<PointF>>(Field<object>(form, "m_graph"), "m_pnts");
			Assert.NotEmpty(profile);
			Assert.All(profile, p => Assert.InRange(p.Y, plots.Min(q => q.Y) - 0.1, plots.Max(q => q.Y) + 0.1));

			handler.OnClick(m_view, Mouse(Screen(TileX0 + 40, TileY0 + 40)));	// a further point redraws the graph
			Assert.Equal(4, Plots(form).Count);

			m_view.EventHandler = null;	// Esc
			Assert.Null(MeasureInfoForm.TheForm);
			Assert.False(form.Visible);

			// Near the west and south edges the spline window reads the adjoining cells of the neighbour tiles.
			WriteTile(TileX0 - 60);
			WriteTile(TileX0, TileY0 - 60);
			WriteTile(TileX0 - 60, TileY0 - 60);
			Assert.Equal(Plane(TileX0 + 0.3, TileY0 + 0.3), DemBase.GetHeight(TileX0 + 0.3, TileY0 + 0.3, DemBase.CalcHeightModes.Detail), 0.02);

			// A cache hit keeps the tile's reader open while a neighbour file is loaded into the full cache.
			int[] others = Enumerable.Range(20, 21).Select(m => 140 * 3600 + m * 60).ToArray();
			const int othersY0 = 36 * 3600 + 40 * 60;
			foreach (int x0 in others) WriteTile(x0, othersY0, 2);
			foreach (int x0 in others) DemBase.GetHeight(x0 + 15, othersY0 + 15, DemBase.CalcHeightModes.Simple);	// the cache holds only these 21, not the west tile
			DemBase.GetHeight(TileX0 + 30, TileY0 + 30, DemBase.CalcHeightModes.Simple);	// then the oldest once 20 more follow
			foreach (int x0 in others.Take(20)) DemBase.GetHeight(x0 + 15, othersY0 + 15, DemBase.CalcHeightModes.Simple);
			Assert.Equal(Plane(TileX0 + 0.5, TileY0 + 30.5), DemBase.GetHeight(TileX0 + 0.5, TileY0 + 30.5, DemBase.CalcHeightModes.Simple), 0.01);
			Assert.Equal(Plane(TileX0 + 0.3, TileY0 + 30.3), DemBase.GetHeight(TileX0 + 0.3, TileY0 + 30.3, DemBase.CalcHeightModes.Detail), 0.02);
		}

		// A line longer than 5 km is plotted in km; ground with no height tile counts as 0 m.
		[Fact]
		public void LongitudinalViewUsesKilometresPast5000m()
		{
			OpenPolygons("Alpha", Square(130.0, 33.0, 0.001));
			Look(120 * 3600, 20 * 3600, 200000);
			ToolMenu("縦断図(&L)", "Longitudinal view(&L)").PerformClick();
			MapViewEventHandler handler = m_view.EventHandler;
			PressGuide("縦断図", "Graph");
			Application.DoEvents();
			MeasureInfoForm form = MeasureInfoForm.TheForm;
			PointF a = m_view.ScreenToSystem(20, 50), b = m_view.ScreenToSystem(200, 50);
			handler.OnClick(m_view, Mouse(new Point(20, 50)));
			handler.OnClick(m_view, Mouse(new Point(200, 50)));

			List<PointF> plots = Plots(form);
			double km = Measure.Distance(a.X / 3600.0, a.Y / 3600.0, b.X / 3600.0, b.Y / 3600.0) / 1000;
			Assert.True(km > 5, "longer than 5 km: " + km);
			Assert.Equal(km, plots[1].X, km * 0.005);
			Assert.Equal("km", Field<string>(Field<object>(form, "m_graph"), "m_unitX"));
			Assert.All(plots, p => Assert.Equal(0.0, (double)p.Y));

			PressGuide("クリア", "Clear");
			Assert.Null(MeasureInfoForm.TargetMarker);
			m_view.EventHandler = null;
		}

		#endregion

		#region C23 Tool > Plug-in

		// The plug-in menu lists the folders under PlugIns, checked where a PlugInEnable marker
		// lies; a click makes or removes the marker, with the restart notice once per run.
		[Fact]
		public void PluginMenuTogglesTheEnableMarker()
		{
			string root = GIS.PluginPath.Replace('\\', '/');
			string off = Path.Combine(root, "ZzTestOff"), on = Path.Combine(root, "ZzTestOn");
			Directory.CreateDirectory(off);
			Directory.CreateDirectory(on);
			m_cleanup.Add(off);
			m_cleanup.Add(on);
			File.WriteAllText(Path.Combine(on, "PlugInEnable"), "");
			typeof(CyvaNia.StdAppWorks).GetField("m_isPluginMessageShown", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);

			using (Form host = new Form())
			{
			MenuStrip menu = new MenuStrip();
			new CyvaNia.StdAppWorks().InitializeMenu(menu);
			host.Controls.Add(menu);
			host.Show();
			ToolStripMenuItem tool = Item(menu.Items, "ツール(&T)", "Tool(&T)");
			ToolStripMenuItem plugins = Item(tool.DropDownItems, "プラグイン(&P)", "Plug-in(&P)");
			tool.ShowDropDown();
			plugins.ShowDropDown();	// as the mouse opens it
			tool.HideDropDown();
			string[] names = Directory.GetDirectories(root).Select(Path.GetFileName).OrderBy(n => n).ToArray();
			Assert.Equal(names, plugins.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).OrderBy(n => n).ToArray());
			ToolStripMenuItem itemOff = Item(plugins.DropDownItems, "ZzTestOff", "ZzTestOff");
			ToolStripMenuItem itemOn = Item(plugins.DropDownItems, "ZzTestOn", "ZzTestOn");
			Assert.False(itemOff.Checked);
			Assert.True(itemOn.Checked);

			string notice = null;
			AnswerMessageBox(false, t => notice = t);
			itemOff.PerformClick();
			Assert.Null(Dialogs.Error);
			Assert.Contains(GIS.IsLangJp ? "次回起動時" : "next start up", notice);
			Assert.True(itemOff.Checked);
			Assert.True(File.Exists(Path.Combine(off, "PlugInEnable")));

			string second = null;
			Timer guard = AnswerMessageBox(false, t => second = t);
			itemOn.PerformClick();
			guard.Stop();
			guard.Dispose();
			Assert.Null(second);	// the notice is shown once
			Assert.False(itemOn.Checked);
			Assert.False(File.Exists(Path.Combine(on, "PlugInEnable")));
			}
		}

		#endregion

		#region C24 Help

		// Version information: the program's version without its "V" prefix.
		[Fact]
		public void VersionDialogShowsTheProgramVersion()
		{
			string version = null, caption = null;
			Answer<VersionInfoForm>(f => {
				version = f.Controls["labelSystemVersion"].Text;
				caption = f.Text;
				f.Close();
			});
			Item(Menu("ヘルプ(&H)", "Help(&H)").DropDownItems, "バージョン情報(&V)", "Version information(&V)").PerformClick();
			Assert.Null(Dialogs.Error);
			Assert.Equal("Version " + GIS.Version.Replace("V", ""), version);
			Assert.Equal(GIS.IsLangJp ? "バージョン情報" : "Version information.", caption);
			Assert.Empty(Application.OpenForms.OfType<VersionInfoForm>());
		}

		// The manuals ship beside the program for both languages; where the running language's
		// manual is missing the menu item does nothing.
		[Fact]
		public void SimplifiedManualShipsAndIsOnlyOpenedWhereItExists()
		{
			foreach (string name in new[] { "Guide.pdf", "操作ガイド.pdf" })
			{
				string pdf = Path.Combine(GIS.ModulePath, "Docs", name);
				Assert.True(File.Exists(pdf), pdf);
				Assert.StartsWith("%PDF-", File.ReadAllText(pdf));
			}
			string here = Path.Combine(Application.StartupPath, "Docs", GIS.IsLangJp ? "操作ガイド.pdf" : "Guide.pdf");
			Assert.False(File.Exists(here), here);
			Item(Menu("ヘルプ(&H)", "Help(&H)").DropDownItems, "簡易マニュアル(&M)", "Simplified manual(&M)").PerformClick();
		}

		#endregion
	}
}
