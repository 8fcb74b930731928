/*
 * Drives user interface features end to end: registering and cancelling jump places, building
 * attribute search conditions and running them into a grid, exporting polygon layers to KML,
 * rotating an image by dragging, and guide-bar buttons. Polygon layers are written as shapefiles
 * into a per-instance temporary folder and opened as the current map. Dispose closes every search
 * form and map source a test opened, then deletes the folder. Menu items are found by their
 * Japanese or English text through the Item helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using AlnoRex;
using AlnoRex.Coordinate;
using AlnoRex.Commands.Edit;
using AlnoRex.Database;
using AlnoRex.DataConvert.KML;
using AlnoRex.DataConvert.Shape;
using AlnoRex.StdCtrls;
using Xunit;
using static AlnoRex.Tests.Dialogs;

namespace AlnoRex.Tests
{
	// The screens and handlers that menus and tools open, driven through the menu items
	// of StdAppWorks, the map-set menu of the shape map and the map view's handler. A modal dialog
	// is answered from a timer that runs inside its message loop.
	public class UiTests : IDisposable
	{
		/// <summary>
		/// The KML 2.2 namespace, bound to the prefix k for the XPath queries below.
		/// </summary>
		private const string KmlNs = "http://www.opengis.net/kml/2.2";
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "UiTests_" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Map sources opened by a test, so Dispose can close them by map ID.
		/// </summary>
		private readonly List<MapSource> m_maps = new List<MapSource>();

		public UiTests()
		{
			Directory.CreateDirectory(m_dir);
			Dialogs.Reset();
			// The main form initializes GIS and holds the active map view.
			TestApp.Start();
		}

		public void Dispose()
		{
			// The forms are copied to an array first, since closing a form removes it from
			// Application.OpenForms.
			foreach (Form f in Application.OpenForms.OfType<AttrSearchFormBase>().ToArray())
				f.Close();
			foreach (MapSource ms in m_maps)
				GIS.Maps.CloseMapSourceByMapID(ms.MapID);
			Directory.Delete(m_dir, true);
		}

		private static MenuStrip BuildMenu()
		{
			MenuStrip menu = new MenuStrip();
			// A fresh menu per test, filled by StdAppWorks, so its items reflect the current
			// configuration and maps.
			new CyvaNia.StdAppWorks().InitializeMenu(menu);
			return menu;
		}

		// Polygons in JGD2000 degrees with NAME and AREA attributes. Each ring is x,y pairs and a
		// polygon may have several rings (parts).
		private ShpMapSource OpenPolygons(params object[] polygons)
		{
			// Arguments come in threes: name, area, then the rings, and each ring's length over 2
			// gives its point count. Every call writes areas.shp again, so a test opens one such
			// layer.
			string path = Path.Combine(m_dir, "areas.shp");
			ShapeFileWriter wr = new ShapeFileWriter(path);
			wr.DbfHeader.Fields.Add(new DbfField("NAME", DbfFieldTypes.Character, 20, 0));
			wr.DbfHeader.Fields.Add(new DbfField("AREA", DbfFieldTypes.Decimal, 8, 0));
			for (int i = 0; i < polygons.Length; i += 3)
			{
				ShpPolygon pg = new ShpPolygon();
				foreach (double[] ring in (double[][])polygons[i + 2])
					pg.AddPoints(ring.Length / 2, ring);
				// The attribute order matches the NAME and AREA fields added above.
				pg.Attrs = new ArrayList { polygons[i], polygons[i + 1] };
				wr.WriteEntity(pg);
			}
			wr.Close();

			ShpMapSource ms = new ShpMapSource();
			MapOpenOptions op = TestApp.Jgd2000();
			Assert.True(ms.Open(path, op) >= 0);
			// The source is added and made current so that the menu commands below act on this
			// layer.
			GIS.Maps.Add(ms);
			GIS.Maps.Current = ms;
			m_maps.Add(ms);
			return ms;
		}

		// A clockwise square of side d (degrees) with its lower left corner at (x, y).
		private static double[] Square(double x, double y, double d)
		{
			// Five points, the last repeating the first to close the ring: up the west side, east
			// along the top, down the east side, then back west. Square(139.7, 35.7, 0.001) starts
			// and ends at (139.7, 35.7).
			return new double[] { x, y, x, y + d, x + d, y + d, x + d, y, x, y };
		}

		private static double[][] Rings(params double[][] rings)
		{
			// Lets a test write several rings inline as one array of rings.
			return rings;
		}

		[Fact]
		public void RegisteringJumpPlaceAddsItToConfigAndJumpMenu()
		{
			// Starting from an empty JumpPlaces entry makes the stored string and the single
			// submenu item predictable.
			GIS.AppConfig.Update("JumpPlaces", "");
			MenuStrip menu = BuildMenu();
			ToolStripMenuItem jump = Item(Item(menu.Items, "表示(&V)", "View(&V)").DropDownItems, "ジャンプ(&J)", "Jump(&J)");
			ToolStripMenuItem places = Item(jump.DropDownItems, "登録した場所へジャンプ(&P)", "Jump to registered view(&P)");
			MapView view = MapView.ActiveMapView;
			view.ViewArea.X = 502920;
			view.ViewArea.Y = 128520;
			view.ViewArea.Scale = 2500;

			Answer<RegistJumpPlaceForm>(f => { f.PlaceName = "Office"; f.AcceptButton.PerformClick(); });
			Item(jump.DropDownItems, "現在の表示場所を登録(&R)", "Register the current view(&R)").PerformClick();
			Assert.Null(Dialogs.Error);

			// A place is stored as name, X, Y and scale, separated by commas.
			Assert.Equal("Office,502920,128520,2500", GIS.AppConfig["JumpPlaces"]);
			ToolStripMenuItem office = (ToolStripMenuItem)places.DropDownItems.Cast<ToolStripItem>().Single();
			Assert.Equal("Office", office.Text);

			view.ViewArea.X = 0;
			view.ViewArea.Scale = 50000;
			// Clicking the registered item moves the view back to the stored X and scale.
			office.PerformClick();
			Assert.Equal(502920, view.ViewArea.X);
			Assert.Equal(2500, view.ViewArea.Scale);
		}

		[Fact]
		public void CancelledJumpPlaceRegistersNothing()
		{
			GIS.AppConfig.Update("JumpPlaces", "Home,1,2,3");
			MenuStrip menu = BuildMenu();
			ToolStripMenuItem jump = Item(Item(menu.Items, "表示(&V)", "View(&V)").DropDownItems, "ジャンプ(&J)", "Jump(&J)");

			Answer<RegistJumpPlaceForm>(f => { f.PlaceName = "Office"; f.CancelButton.PerformClick(); });
			Item(jump.DropDownItems, "現在の表示場所を登録(&R)", "Register the current view(&R)").PerformClick();
			Assert.Null(Dialogs.Error);

			Assert.Equal("Home,1,2,3", GIS.AppConfig["JumpPlaces"]);
			// The registered-places submenu still holds only Home.
			Assert.Single(Item(jump.DropDownItems, "登録した場所へジャンプ(&P)", "Jump to registered view(&P)").DropDownItems.Cast<ToolStripItem>());
		}

		[Fact]
		public void SearchConditionRowFindsMatchingRecordsInGrid()
		{
			ShpMapSource ms = OpenPolygons(
				"Alpha", 100, Rings(Square(139.700, 35.700, 0.001)),
				"Beta", 250, Rings(Square(139.702, 35.700, 0.001)),
				"Gamma", 400, Rings(Square(139.704, 35.700, 0.001)));
			// The first item of the layer's operation menu opens the attribute search form; the
			// newest open form is the one just opened.
			ms.GetContentsOperationMenu().Items[0].PerformClick();	// Search attribute
			AttrSearchFormBase form = Application.OpenForms.OfType<AttrSearchFormBase>().Last();
			AttrSearchCtrl ctrl = form.ContentsPanel.Controls.OfType<AttrSearchCtrl>().Single();
			SearchConditionBar bar = (SearchConditionBar)ctrl.Controls["searchConditionBar1"];

			// Opening the field list asks the search control for the map's fields.
			ComboBox field = (ComboBox)bar.Controls["comboBoxField"];
			field.DroppedDown = true;
			field.DroppedDown = false;
			Assert.Equal(new[] { "NAME", "AREA" }, bar.FieldNames);
			field.SelectedItem = "AREA";
			((ComboBox)bar.Controls["comboBoxOperator"]).SelectedItem = ">=";
			bar.Controls["textBoxValue"].Text = "200";
			// Alpha's area of 100 fails this condition, leaving Beta (250) and Gamma (400).
			Assert.Equal("[AREA] >= 200", bar.CreateQuery());

			((Button)ctrl.Controls["buttonSearch"]).PerformClick();
			// NAME is a fixed 20-character field, so its values are trimmed. They are sorted
			// because the grid's row order is not asserted.
			string[] names = form.dataGridView.Rows.Cast<DataGridViewRow>()
				.Select(r => Convert.ToString(r.Cells["NAME"].Value).Trim()).OrderBy(n => n).ToArray();
			Assert.Equal(new[] { "Beta", "Gamma" }, names);
		}

		// What is typed stays a literal: quotes are doubled, LIKE wildcards bracketed, and a row
		// after the first joins with its AND/OR choice.
		[Fact]
		public void ConditionValueIsEscapedAndLaterRowsJoin()
		{
			SearchConditionBar bar = new SearchConditionBar();
			bar.FieldNames = new[] { "NAME", "AREA" };
			bar.FieldFlags = new[] { true, false };
			// With no value entered, the condition yields an empty string.
			Assert.Equal("", bar.CreateQuery());

			bar.IsFirstCondition = false;
			((ComboBox)bar.Controls["comboBoxAndOr"]).SelectedItem = "OR";
			((ComboBox)bar.Controls["comboBoxField"]).SelectedItem = "NAME";
			ComboBox op = (ComboBox)bar.Controls["comboBoxOperator"];
			// The last operator in the list builds a LIKE with % on both sides.
			op.SelectedIndex = op.Items.Count - 1;	// contains
			bar.Controls["textBoxValue"].Text = "5%' OR 'a'='a";
			// Traced: the leading " OR " comes from the join choice, % becomes [%], each ' is
			// doubled, and the whole text sits between '% and %'.
			Assert.Equal(" OR [NAME] LIKE '%5[%]'' OR ''a''=''a%'", bar.CreateQuery());

			System.Data.DataTable table = new System.Data.DataTable();
			table.Columns.Add("NAME", typeof(string));
			table.Rows.Add("Alpha");
			table.Rows.Add("5%' OR 'a'='a");
			// Substring(4) drops the leading " OR ". DataTable.Select then matches only the row
			// holding the typed text, not Alpha, which shows the quotes stayed inside the literal.
			Assert.Single(table.Select(bar.CreateQuery().Substring(4)));
		}

		private XmlDocument ExportKml(ShpMapSource ms, string kmlFile)
		{
			// The save item is picked by its localized text. The queued answer fills the dialog's
			// file box and accepts it once the click opens the dialog.
			ToolStripItem save = ms.GetContentsOperationMenu().Items.Cast<ToolStripItem>()
				.Single(i => i.Text == (GIS.IsLangJp ? "KML形式で保存する" : "Save as kml file"));
			Answer<KmlExportForm>(f => { f.Controls["textBoxFile"].Text = kmlFile; f.AcceptButton.PerformClick(); });
			save.PerformClick();
			Assert.Null(Dialogs.Error);
			XmlDocument doc = new XmlDocument();
			doc.Load(kmlFile);
			return doc;
		}

		private static double[] Coordinates(XmlNode node)
		{
			// Each KML point is written as lon,lat,alt with spaces between points, so splitting on
			// both separators gives a flat list in threes.
			return node.InnerText.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(s => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
		}

		[Fact]
		public void KmlExportWritesTheLayersPolygons()
		{
			ShpMapSource ms = OpenPolygons(
				"Alpha", 100, Rings(Square(139.700, 35.700, 0.001)),
				"Beta", 250, Rings(Square(139.702, 35.700, 0.001)));
			string kmlFile = Path.Combine(m_dir, "areas.kml");
			XmlDocument doc = ExportKml(ms, kmlFile);

			XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("k", KmlNs);
			XmlNodeList marks = doc.SelectNodes("/k:kml/k:Document/k:Placemark", ns);
			Assert.Equal(2, marks.Count);
			Assert.Equal("Alpha", marks[0].SelectSingleNode("k:name", ns).InnerText.Trim());
			double[] ring = Coordinates(marks[0].SelectSingleNode("k:Polygon/k:outerBoundaryIs/k:LinearRing/k:coordinates", ns));
			double[] square = Square(139.700, 35.700, 0.001);
			Assert.Equal(15, ring.Length);	// five lon,lat,alt points
			for (int i = 0; i < 5; i++)
			{
				// Each KML triple is checked against the matching square point to four decimals,
				// so the ring keeps its point order.
				Assert.Equal(square[2 * i], ring[3 * i], 4);
				Assert.Equal(square[2 * i + 1], ring[3 * i + 1], 4);
			}
			Assert.NotNull(doc.SelectSingleNode("/k:kml/k:Document/k:Style/k:PolyStyle/k:color", ns));
		}

		// A counter-clockwise ring after an outer one is a hole of that polygon.
		[Fact]
		public void KmlExportWritesCounterClockwiseRingAsHole()
		{
			// This ring runs east, north, west, then south, which is counter-clockwise, and it
			// lies inside the outer square.
			double[] hole = { 139.7002, 35.7002, 139.7007, 35.7002, 139.7007, 35.7007, 139.7002, 35.7007, 139.7002, 35.7002 };
			ShpMapSource ms = OpenPolygons("Ring", 1, Rings(Square(139.700, 35.700, 0.001), hole));
			XmlDocument doc = ExportKml(ms, Path.Combine(m_dir, "ring.kml"));

			XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("k", KmlNs);
			// Still one placemark, with the hole as its single inner boundary.
			Assert.Equal(1, doc.SelectNodes("//k:Placemark", ns).Count);
			Assert.Equal(1, doc.SelectNodes("//k:Polygon/k:innerBoundaryIs", ns).Count);
		}

		[Fact]
		public void RotationHandlerTurnsImageCornersByDraggedAngle()
		{
			string png = Path.Combine(m_dir, "photo.png");
			using (Bitmap bmp = new Bitmap(40, 20))
				bmp.Save(png, ImageFormat.Png);
			ImgMapSource ms = new ImgMapSource();
			// The four corners of the 40 × 20 image, clockwise from 139.700, 35.701; the image
			// spans 0.002 degrees of longitude and 0.001 degrees of latitude.
			MapOpenOptions op = TestApp.Jgd2000(new double[] { 139.700, 35.701, 139.702, 35.701, 139.702, 35.700, 139.700, 35.700 });
			Assert.True(ms.Open(png, op) >= 0);
			GIS.Maps.Add(ms);
			GIS.Maps.Current = ms;
			m_maps.Add(ms);

			// Cloned so that the corners before rotation stay fixed for the comparison at the end.
			double[] before = (double[])new GeoBigImageEx(png).MapArea.Clone();
			// The rotation centre is the middle of the corners' bounding box; even indices are x
			// and odd indices are y.
			double mx = 0.5 * (before.Where((v, i) => i % 2 == 0).Min() + before.Where((v, i) => i % 2 == 0).Max());
			double my = 0.5 * (before.Where((v, i) => i % 2 == 1).Min() + before.Where((v, i) => i % 2 == 1).Max());
			MapView view = MapView.ActiveMapView;
			view.ViewArea.X = mx;
			view.ViewArea.Y = my;
			view.ViewArea.Scale = 1000;
			view.Redraw();	// the screen transform follows the view area when drawn

			Item(Item(BuildMenu().Items, "ツール(&T)", "Tool(&T)").DropDownItems, "画像の回転補正(&R)", "Rotation of image (&R)").PerformClick();
			MapViewEventHandler handler = view.EventHandler;
			Assert.IsType<ImageRotateOperationHandler>(handler);

			// Press right of the center, release below it: about a quarter turn clockwise.
			double cx = 0, cy = 0;
			view.SystemToScreen(mx, my, ref cx, ref cy);
			// Down is 40 pixels right of the centre and up is 40 pixels below it. With screen y
			// growing downward, the angle computed below is atan2(40, 0) − atan2(0, 40) = π/2.
			Point down = new Point((int)cx + 40, (int)cy), up = new Point((int)cx, (int)cy + 40);
			handler.OnMouseDown(view, new MouseEventArgs(MouseButtons.Left, 1, down.X, down.Y, 0));
			// The move goes to a point between the two; the expected corners depend only on the
			// press and the release.
			handler.OnMouseMove(view, new MouseEventArgs(MouseButtons.Left, 0, down.X - 10, down.Y + 20, 0));
			handler.OnMouseUp(view, new MouseEventArgs(MouseButtons.Left, 1, up.X, up.Y, 0));
			// Clearing the handler leaves the shared view without the rotate tool for later tests.
			view.EventHandler = null;

			double angle = Math.Atan2(up.Y - cy, up.X - cx) - Math.Atan2(down.Y - cy, down.X - cx);
			double[] after = new GeoBigImageEx(png).MapArea;
			for (int i = 0; i < 4; i++)
			{
				double bx = 0, by = 0, ax = 0, ay = 0;
				view.SystemToScreen(before[2 * i], before[2 * i + 1], ref bx, ref by);
				view.SystemToScreen(after[2 * i], after[2 * i + 1], ref ax, ref ay);
				double u = bx - cx, v = by - cy;
				// Each new corner on screen must equal the old one turned by that angle about the
				// centre, within half a pixel.
				Assert.InRange(ax - (cx + u * Math.Cos(angle) - v * Math.Sin(angle)), -0.5, 0.5);
				Assert.InRange(ay - (cy + u * Math.Sin(angle) + v * Math.Cos(angle)), -0.5, 0.5);
			}
		}

		// Guide buttons call the handler given for their index; giving the index again replaces
		// the handler, and HideGuide removes the buttons.
		[Fact]
		public void GuideButtonCallsOnlyItsLatestHandler()
		{
			MapView view = MapView.ActiveMapView;
			List<string> calls = new List<string>();
			view.ShowGuide("Step 1", "Exit with [ESC] key.");
			view.ShowGuideButton(0, "Change", delegate { calls.Add("old"); });
			// Index 0 is given again, so this handler replaces the first and the bar keeps one
			// button.
			view.ShowGuideButton(0, "Clear", delegate(object s, EventArgs e) { calls.Add(((Button)s).Text); });
			GuideMessageBar bar = view.Controls.OfType<GuideMessageBar>().Single();

			// The main form is not shown, so the click is raised as the button would raise it.
			typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.Invoke(bar.Controls.OfType<Button>().Single(), new object[] { EventArgs.Empty });
			// OnClick passes the button as sender, so the handler records its text, Clear. A list
			// holding only Clear shows the earlier handler was replaced, not kept alongside.
			Assert.Equal(new[] { "Clear" }, calls);

			view.HideGuide();
			Assert.Empty(bar.Controls.OfType<Button>());
			Assert.False(bar.Visible);
		}
	}
}
