using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

using AlnoRex;
using AlnoRex.Commands.Edit;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert.GARMIN;
using AlnoRex.DataConvert.Shape;
using AlnoRex.Markers;
using AlnoRex.StdCtrls;
using GrmExtension;

namespace AlnoRex.Tests
{
	// Plug-in 004: the jobs behind its licence check (E1 print preview and print, E2 undo/redo,
	// E3 edit entity, E4 new information point map), driven through the plug-in's menu handlers.
	// The licence check itself is not passed: the tests set GIS.IsExtension as the plug-in would.
	public class GrmExtensionTests : IDisposable
	{
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "GrmExtensionTests_" + Guid.NewGuid().ToString("N"));
		private readonly List<MapSource> m_maps = new List<MapSource>();
		private readonly bool m_wasExtension;
		private MapView m_view;

		public GrmExtensionTests()
		{
			Directory.CreateDirectory(m_dir);
			GrmMainForm form = TestApp.Start();
			form.ClientSize = new Size(1000, 700);
			Application.DoEvents();
			m_view = form.MapView;
			MapView.ActiveMapView = m_view;
			m_wasExtension = GIS.IsExtension;
			GIS.IsExtension = true;
		}

		public void Dispose()
		{
			foreach (PrintPreviewForm f in Application.OpenForms.OfType<PrintPreviewForm>().ToArray())
				f.Close();
			m_view.PreviewInfo = new MapView.PrintPreviewInfo();
			m_view.EventHandler = null;
			GIS.Maps.Current = null;
			foreach (MapSource ms in m_maps)
				GIS.Maps.CloseMapSourceByMapID(ms.MapID);
			GIS.IsExtension = m_wasExtension;
			Directory.Delete(m_dir, true);
		}

		// The plug-in's menu items call these handlers once it is licensed.
		private static void Menu(string handler)
		{
			typeof(GrmExtensionWorks).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(new GrmExtensionWorks(), new object[] { null, EventArgs.Empty });
		}

		private static T Field<T>(object obj, string name)
		{
			return (T)obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
		}

		// A button of the guide bar that the edit handlers put on the view, clicked by its caption.
		private void Guide(string jp, string en)
		{
			Button button = m_view.Controls.OfType<GuideMessageBar>().Single().Controls.OfType<Button>().Single(b => b.Text == (GIS.IsLangJp ? jp : en));
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
		}

		private static MouseEventArgs Mouse(Point p)
		{
			return new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
		}

		private void Click(Point p)
		{
			m_view.EventHandler.OnMouseMove(m_view, new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0));
			m_view.EventHandler.OnMouseDown(m_view, Mouse(p));
			m_view.EventHandler.OnMouseUp(m_view, Mouse(p));
		}

		// Press at a, move half way (the drag starts), move on to b, release there.
		private void Drag(Point a, Point b)
		{
			MapViewEventHandler h = m_view.EventHandler;
			h.OnMouseMove(m_view, new MouseEventArgs(MouseButtons.None, 0, a.X, a.Y, 0));
			h.OnMouseDown(m_view, Mouse(a));
			h.OnMouseMove(m_view, Mouse(new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2)));
			h.OnMouseMove(m_view, Mouse(b));
			h.OnMouseUp(m_view, Mouse(b));
		}

		private Point Screen(double x, double y)
		{
			return m_view.SystemToScreen(x, y);
		}

		private void CentreView(double lon, double lat)
		{
			m_view.ViewArea.X = lon * 3600;
			m_view.ViewArea.Y = lat * 3600;
			m_view.ViewArea.Scale = 5000;
			m_view.Redraw();
		}

		private T Current<T>(T ms) where T : MapSource
		{
			GIS.Maps.Add(ms);
			GIS.Maps.Current = ms;
			m_view.BindMapSource(ms.MapID);
			m_maps.Add(ms);
			return ms;
		}

		// A shape file in JGD2000 degrees holding the given entities, opened as the current map.
		private ShpMapSource OpenShape(params ShapeEntity[] entities)
		{
			string path = Path.Combine(m_dir, "shapes.shp");
			ShapeFileWriter wr = new ShapeFileWriter(path);
			wr.DbfHeader.Fields.Add(new DbfField("NAME", DbfFieldTypes.Character, 20, 0));
			foreach (ShapeEntity en in entities) {
				en.Attrs = new ArrayList { "a" };
				wr.WriteEntity(en);
			}
			wr.Close();
			ShpMapSource ms = new ShpMapSource();
			MapOpenOptions op = TestApp.Jgd2000();
			Assert.True(ms.Open(path, op) >= 0);
			return Current(ms);
		}

		private static ShpPoint Pt(double lon, double lat)
		{
			ShpPoint p = new ShpPoint();
			p.X = lon;
			p.Y = lat;
			return p;
		}

		private static ShpPolyLine Line(params double[] xy)
		{
			ShpPolyLine l = new ShpPolyLine();
			l.AddPoints(xy.Length / 2, xy);
			return l;
		}

		private static List<GeoObjID> Objects(MapSource ms)
		{
			GeoSearchLayer s = new GeoSearchLayer();
			s.Layers.Add(ms.CurrentLayerID);
			ms.Search(s);
			return s.Results.Cast<GeoObjID>().ToList();
		}

		// ---- E1: print preview and print --------------------------------------------------------

		[Fact]
		public void PrintMenuShowsPagePreviewAndPrintsPageOnPrinter()
		{
			Menu("MenuFilePrint");
			PrintPreviewForm form = Application.OpenForms.OfType<PrintPreviewForm>().Single();
			Assert.Same(GrmMainForm.MainForm, form.Owner);
			Assert.True(m_view.PreviewInfo.Visible);
			PrintDocument doc = m_view.PreviewInfo.PrintDocument;
			Assert.True(doc.PrinterSettings.IsValid, "printing needs a printer: cupsd with the cups-pdf queue (see .ci/run)");
			Field<CheckBox>(form, "checkBoxTitle").Checked = true;
			Field<TextBox>(form, "textBoxTitle").Text = "Survey area";
			Field<CheckBox>(form, "checkBoxScaleBar").Checked = true;
			Assert.True(m_view.PreviewInfo.IsPrintTitle && m_view.PreviewInfo.IsPrintScaleBar);
			Assert.Equal("Survey area", m_view.PreviewInfo.Title);

			// the PDF printer writes each job into the PDF folder of the user's home
			string pdfDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
			string[] before = Directory.Exists(pdfDir) ? Directory.GetFiles(pdfDir, "*.pdf") : new string[0];
			Field<Button>(form, "buttonPrint").PerformClick();
			string[] added = new string[0];
			for (int i = 0; i < 300 && added.Length == 0; i++) {
				System.Threading.Thread.Sleep(100);
				if (Directory.Exists(pdfDir))
					added = Directory.GetFiles(pdfDir, "*.pdf").Except(before).ToArray();
			}
			Assert.Single(added);
			System.Threading.Thread.Sleep(500);
			byte[] pdf = File.ReadAllBytes(added[0]);
			Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
			File.Delete(added[0]);

			form.Close();
			Assert.False(m_view.PreviewInfo.Visible);
		}

		// On the view the paper's footprint at the print scale stays clear and the rest is dimmed;
		// landscape turns the footprint.
		[Fact]
		public void PreviewDimsViewOutsidePaperAndLandscapeTurnsPaper()
		{
			m_view.ViewArea.Scale = 50000;
			m_view.Redraw();
			Menu("MenuFilePrint");
			PrintPreviewForm form = Application.OpenForms.OfType<PrintPreviewForm>().Single();
			Field<CheckBox>(form, "checkBoxBorder").Checked = false;

			// The paper is counted in clear (bright) pixels along a row and a column through it,
			// off the centre cross.
			Func<Size> clearArea = delegate {
				Bitmap bmp = new Bitmap(m_view.Width, m_view.Height);
				m_view.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
				int cx = bmp.Width / 2 + 15, cy = bmp.Height / 2 + 25;
				int w = 0, h = 0;
				for (int x = 0; x < bmp.Width; x++) if (bmp.GetPixel(x, cy).GetBrightness() > 0.9f) w++;
				for (int y = 0; y < bmp.Height; y++) if (bmp.GetPixel(cx, y).GetBrightness() > 0.9f) h++;
				Assert.True(bmp.GetPixel(2, cy).GetBrightness() < 0.7f);		// dimmed beside the paper
				bmp.Dispose();
				return new Size(w, h);
			};
			Size portrait = clearArea();
			Assert.True(portrait.Height > portrait.Width);

			Field<CheckBox>(form, "checkBoxLandscape").Checked = true;
			Assert.True(m_view.PreviewInfo.PrintDocument.DefaultPageSettings.Landscape);
			Size landscape = clearArea();
			Assert.True(landscape.Width > landscape.Height);
			Assert.InRange(landscape.Width, portrait.Height - 3, portrait.Height + 3);
		}

		// The printed page: the frame lies on the page margins; a title moves the frame's top down
		// and stands above it; the scale bar lies inside the frame's bottom.
		[Fact]
		public void PrintedPageFramesMapOnMarginsAndTitleStandsAboveFrame()
		{
			Menu("MenuFilePrint");
			PrintPreviewForm form = Application.OpenForms.OfType<PrintPreviewForm>().Single();
			PrintDocument doc = m_view.PreviewInfo.PrintDocument;
			Assert.True(doc.PrinterSettings.IsValid, "printing needs a printer: cupsd with the cups-pdf queue (see .ci/run)");
			Func<Bitmap> print = delegate {
				PreviewPrintController pc = new PreviewPrintController();
				doc.PrintController = pc;
				Field<Button>(form, "buttonPrint").PerformClick();
				return (Bitmap)pc.GetPreviewPageInfo().Single().Image;
			};
			Func<Bitmap, int, int> firstDarkRow = delegate(Bitmap b, int x) {
				for (int y = 0; y < b.Height; y++) if (b.GetPixel(x, y).GetBrightness() < 0.5f) return y;
				return -1;
			};

			Bitmap plain = print();
			// the page image has a pixel per 1/100 inch, as the margins
			int margin = doc.DefaultPageSettings.Margins.Top;
			int left = plain.Width / 4;
			Assert.InRange(firstDarkRow(plain, left), margin * 9 / 10, margin + 3);

			Field<CheckBox>(form, "checkBoxTitle").Checked = true;
			Field<TextBox>(form, "textBoxTitle").Text = "Survey area";
			Field<CheckBox>(form, "checkBoxScaleBar").Checked = true;
			Bitmap titled = print();
			int frameTop = firstDarkRow(titled, left);
			Assert.True(frameTop > margin + 10);
			Assert.InRange(firstDarkRow(titled, titled.Width / 2), margin * 9 / 10, frameTop - 5);	// the title
			int bottom = titled.Height - margin;
			bool bar = false;
			for (int y = bottom - 60; y < bottom - 3; y++)
				bar |= titled.GetPixel(titled.Width / 2 - 60, y).GetBrightness() < 0.5f;
			Assert.True(bar);
		}

		// ---- E2: undo and redo ------------------------------------------------------------------

		[Fact]
		public void UndoAndRedoMenusRevertAndReapplyEditOfCurrentMap()
		{
			ShpMapSource ms = OpenShape(Pt(139.70, 35.70));
			GeoObjID id = Objects(ms).Single();
			GeoObject obj = ms.GetGeoObject(id);
			double x0 = obj.X;
			ms.NewTransaction();
			obj.X += 10;
			ms.UpdateGeoObject(id, obj);

			Menu("MenuEditUndo");
			Assert.Equal(x0, ms.GetGeoObject(id).X, 6);
			Menu("MenuEditRedo");
			Assert.Equal(x0 + 10, ms.GetGeoObject(id).X, 6);
		}

		// One edit step may change an object several times; one undo brings back its state
		// before the step.
		[Fact]
		public void OneUndoRevertsEveryChangeOfOneStep()
		{
			ShpMapSource ms = OpenShape(Line(139.700, 35.700, 139.701, 35.700, 139.702, 35.700));
			GeoObjID id = Objects(ms).Single();
			double[] before = (double[])((GeoPolyline)ms.GetGeoObject(id)).Points[0].Clone();
			ms.NewTransaction();
			for (int v = 0; v < 2; v++) {
				GeoPolyline line = (GeoPolyline)ms.GetGeoObject(id);
				line.Points[0][2 * v + 1] += 5;
				ms.UpdateGeoObject(id, line);
			}

			Menu("MenuEditUndo");
			Assert.Equal(before, ((GeoPolyline)ms.GetGeoObject(id)).Points[0]);
			Menu("MenuEditRedo");
			Assert.Equal(before[1] + 5, ((GeoPolyline)ms.GetGeoObject(id)).Points[0][1], 6);
			Assert.Equal(before[3] + 5, ((GeoPolyline)ms.GetGeoObject(id)).Points[0][3], 6);
		}

		// Steps are undone newest first; an edit after an undo drops what could be redone; undo
		// past the first step changes nothing.
		[Fact]
		public void EditAfterUndoDropsRedoAndUndoStopsAtFirstStep()
		{
			ShpMapSource ms = OpenShape(Pt(139.70, 35.70));
			GeoObjID id = Objects(ms).Single();
			double x0 = ms.GetGeoObject(id).X;
			Action<double> move = delegate(double dx) {
				GeoObject o = ms.GetGeoObject(id);
				o.X += dx;
				ms.NewTransaction();
				ms.UpdateGeoObject(id, o);
			};
			move(1);
			move(2);
			Menu("MenuEditUndo");
			Assert.Equal(x0 + 1, ms.GetGeoObject(id).X, 6);
			move(4);
			Menu("MenuEditRedo");
			Assert.Equal(x0 + 5, ms.GetGeoObject(id).X, 6);
			Menu("MenuEditUndo");
			Menu("MenuEditUndo");
			Assert.Equal(x0, ms.GetGeoObject(id).X, 6);
			Menu("MenuEditUndo");
			Assert.Equal(x0, ms.GetGeoObject(id).X, 6);
			Menu("MenuEditRedo");
			Assert.Equal(x0 + 1, ms.GetGeoObject(id).X, 6);
		}

		// ---- E3: edit entity ----------------------------------------------------------------------

		[Fact]
		public void EditEntityMenuAddsPointWhereClickedOnShapeMap()
		{
			ShpMapSource ms = OpenShape(Pt(139.70, 35.70));
			CentreView(139.70, 35.70);
			Menu("MenuEditEntity");
			Assert.IsType<EditOperationHandler>(m_view.EventHandler);

			Guide("要素追加", "Add entity");
			Point p = new Point(m_view.Width / 2 + 50, m_view.Height / 2 + 40);
			Click(p);
			List<GeoObjID> ids = Objects(ms);
			Assert.Equal(2, ids.Count);
			PointF at = m_view.ScreenToSystem(p.X, p.Y);
			Assert.Contains(ids, id => Math.Abs(ms.GetGeoObject(id).X - at.X) < 1e-3 && Math.Abs(ms.GetGeoObject(id).Y - at.Y) < 1e-3);

			Menu("MenuEditUndo");
			Assert.Single(Objects(ms));
		}

		// A click selects the entity under the cursor; dragging the selection moves it.
		[Fact]
		public void DraggingSelectedEntityMovesIt()
		{
			ShpMapSource ms = OpenShape(Pt(139.70, 35.70));
			CentreView(139.70, 35.70);
			GeoObjID id = Objects(ms).Single();
			GeoObject obj = ms.GetGeoObject(id);
			Menu("MenuEditEntity");

			Point p = Screen(obj.X, obj.Y);
			Click(p);
			Assert.Equal(1, ms.SelectBuffers["SELECT"].Count);
			Point q = new Point(p.X + 40, p.Y - 30);
			Drag(p, q);
			PointF target = m_view.ScreenToSystem(q.X, q.Y);
			GeoObject moved = ms.GetGeoObject(id);
			Assert.Equal(target.X, moved.X, 2);
			Assert.Equal(target.Y, moved.Y, 2);
		}

		// Vertex edit on an area: the first vertex and the ring's closing copy move together.
		[Fact]
		public void MovingFirstVertexOfAreaKeepsRingClosed()
		{
			ShpPolygon pg = new ShpPolygon();
			pg.AddPoints(5, new double[] { 139.700, 35.700, 139.700, 35.701, 139.701, 35.701, 139.701, 35.700, 139.700, 35.700 });
			ShpMapSource ms = OpenShape(pg);
			CentreView(139.7005, 35.7005);
			GeoObjID id = Objects(ms).Single();
			double[] ring = ((GeoPolyline)ms.GetGeoObject(id)).Points[0];
			Menu("MenuEditEntity");
			Guide("頂点編集", "Edit vertex");

			Point p = Screen(ring[0], ring[1]);
			Click(p);
			Drag(p, new Point(p.X - 20, p.Y + 20));
			double[] moved = ((GeoPolyline)ms.GetGeoObject(id)).Points[0];
			Assert.True(moved[0] < ring[0] && moved[1] < ring[1]);
			Assert.Equal(moved[0], moved[8]);
			Assert.Equal(moved[1], moved[9]);
			Assert.Equal(ring[2], moved[2]);

			// a Ctrl box round the start takes the closing copy too; a drag moves the start once
			p = Screen(moved[0], moved[1]);
			Click(new Point(p.X - 60, p.Y + 60));	// nothing there: the selection is cleared
			MapViewTests.X11.Ctrl(m_view, true);
			try { Drag(new Point(p.X - 15, p.Y + 15), new Point(p.X + 25, p.Y - 25)); }
			finally { MapViewTests.X11.Ctrl(m_view, false); }
			Point q = new Point(p.X - 30, p.Y + 30);
			Drag(p, q);
			PointF target = m_view.ScreenToSystem(q.X, q.Y);
			double[] again = ((GeoPolyline)ms.GetGeoObject(id)).Points[0];
			Assert.Equal(target.X, again[0], 2);
			Assert.Equal(target.Y, again[1], 2);
			Assert.Equal(again[0], again[8]);
			Assert.Equal(again[1], again[9]);
		}

		// Deleting a vertex of a two-point line leaves no line, so the line is deleted; undo
		// brings it back.
		[Fact]
		public void DeletingVertexOfTwoPointLineDeletesLine()
		{
			ShpMapSource ms = OpenShape(Line(139.700, 35.700, 139.701, 35.700));
			CentreView(139.7005, 35.700);
			GeoObjID id = Objects(ms).Single();
			double[] pts = ((GeoPolyline)ms.GetGeoObject(id)).Points[0];
			Menu("MenuEditEntity");
			Guide("頂点編集", "Edit vertex");
			Click(Screen(pts[2], pts[3]));
			m_view.EventHandler.OnKeyDown(m_view, new KeyEventArgs(Keys.Delete));
			Assert.Empty(Objects(ms));
			Menu("MenuEditUndo");
			Assert.Single(Objects(ms));
		}

		// A new line's point given near an existing vertex snaps onto it.
		[Fact]
		public void NewLinePointSnapsToNearbyVertex()
		{
			ShpMapSource ms = OpenShape(Line(139.700, 35.700, 139.701, 35.700));
			CentreView(139.7005, 35.700);
			double[] pts = ((GeoPolyline)ms.GetGeoObject(Objects(ms).Single())).Points[0];
			Menu("MenuEditEntity");
			Guide("要素追加", "Add entity");
			Point v = Screen(pts[2], pts[3]);
			Click(new Point(v.X + 4, v.Y - 3));
			Click(new Point(v.X + 60, v.Y - 50));
			m_view.EventHandler.OnKeyDown(m_view, new KeyEventArgs(Keys.Return));

			GeoPolyline added = Objects(ms).Select(i => (GeoPolyline)ms.GetGeoObject(i)).Single(l => l.Points[0][0] != pts[0]);
			Assert.Equal(2, added.PointCount(0));
			Assert.Equal((float)pts[2], added.Points[0][0], 6);
			Assert.Equal((float)pts[3], added.Points[0][1], 6);
		}

		// On a track log, Edit entity offers "Linearize": the track becomes <name>Line.shp with its
		// .gmi and is opened.
		[Fact]
		public void LinearizeTrackWritesLineShapeAndOpensIt()
		{
			string gpx = Path.Combine(m_dir, "walk.gpx");
			File.WriteAllText(gpx,
				"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
				"<gpx version=\"1.1\" creator=\"test\" xmlns=\"http://www.topografix.com/GPX/1/1\">\n" +
				" <trk><name>walk</name><trkseg>\n" +
				"  <trkpt lat=\"35.6812\" lon=\"139.7671\"><ele>3.0</ele><time>2020-01-02T03:04:05Z</time></trkpt>\n" +
				"  <trkpt lat=\"35.6700\" lon=\"139.7600\"><ele>4.0</ele><time>2020-01-02T03:14:05Z</time></trkpt>\n" +
				"  <trkpt lat=\"35.6586\" lon=\"139.7454\"><ele>5.0</ele><time>2020-01-02T03:24:05Z</time></trkpt>\n" +
				" </trkseg></trk>\n" +
				"</gpx>\n");
			GpxFileReader reader = new GpxFileReader(gpx);
			ArrayList files = new ArrayList();
			Assert.True(reader.SaveAsShape(files));
			reader.Close();
			string trkFile = (string)files[0];
			TrkMapSource trk = new TrkMapSource();
			Assert.True(trk.Open(trkFile, new MapOpenOptions()) >= 0);
			// Opening the written file goes through the program's map loader, which the main
			// form's start registers.
			if (GIS.Maps.MapLoaders.Count == 0)
				GIS.Maps.MapLoaders.Add((MapSources.MapSourceLoader)Delegate.CreateDelegate(typeof(MapSources.MapSourceLoader), new CyvaNia.StdAppWorks(), "StdMapLoader"));
			Current(trk);

			Menu("MenuEditEntity");
			Assert.IsType<EditTrackOperationHandler>(m_view.EventHandler);
			AcceptSaveDialog();
			Guide("ライン化", "Linearize");

			string lineFile = trkFile.Replace(".shp", "Line.shp");
			Assert.True(File.Exists(lineFile));
			Assert.Equal(GeoCoordTypes.WorldJGD2000, new GmiFile(lineFile).MapCoord.Coord);
			// the dialog gives the path back in the platform's form
			MapSource opened = Enumerable.Range(0, GIS.Maps.Count).Select(i => GIS.Maps[i]).Single(m => m.MapFile.EndsWith("S001Line.shp"));
			m_maps.Add(opened);
			Assert.Contains(opened.MapID, Enumerable.Range(0, m_view.BindingMapCount).Select(i => m_view.GetBindingMapSourceID(i)));
			GeoPolyline line = (GeoPolyline)opened.GetGeoObject(Objects(opened).Single());
			Assert.Equal(3, line.PointCount(0));
		}

		// Accepts the next modal file dialog with the file name it proposes.
		private static void AcceptSaveDialog()
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate {
				Form dlg = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
				if (dlg == null || dlg.AcceptButton == null) return;
				timer.Stop();
				timer.Dispose();
				dlg.AcceptButton.PerformClick();
			};
			timer.Start();
		}

		// Place information: only entity editing is offered (no add, no vertex edit); the
		// information marker follows its moved point.
		[Fact]
		public void EditEntityOnInformationMapMovesPointAndItsMarker()
		{
			string gpx = Path.Combine(m_dir, "places.gpx");
			File.WriteAllText(gpx,
				"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
				"<gpx version=\"1.1\" creator=\"test\" xmlns=\"http://www.topografix.com/GPX/1/1\">\n" +
				" <wpt lat=\"35.7000\" lon=\"139.7000\"><name>Gate</name><cmt>north gate</cmt></wpt>\n" +
				"</gpx>\n");
			GpxFileReader reader = new GpxFileReader(gpx);
			ArrayList files = new ArrayList();
			Assert.True(reader.SaveAsShape(files));
			reader.Close();
			InfoMapSource info = new InfoMapSource();
			Assert.True(info.Open((string)files[0], new MapOpenOptions()) >= 0);
			Current(info);
			CentreView(139.70, 35.70);

			Menu("MenuEditEntity");
			GuideMessageBar bar = m_view.Controls.OfType<GuideMessageBar>().Single();
			Assert.Equal(new[] { GIS.IsLangJp ? "要素編集" : "Edit entity" }, bar.Controls.OfType<Button>().Select(b => b.Text).ToArray());
			GeoObjID id = Objects(info).Single();
			GeoObject obj = info.GetGeoObject(id);
			Point p = Screen(obj.X, obj.Y);
			Click(p);
			Point q = new Point(p.X + 30, p.Y + 30);
			Drag(p, q);
			m_view.Redraw();

			PointF target = m_view.ScreenToSystem(q.X, q.Y);
			InfomationMarker marker = info.Markers.OfType<InfomationMarker>().Single();
			Assert.Equal(target.X, marker.X, 2);
			Assert.Equal(target.Y, marker.Y, 2);
		}

		// GPS target places: a new place is added under the name given in the place dialog.
		[Fact]
		public void NewTargetPlaceGetsNameFromDialog()
		{
			GtpMapSource gtp = new GtpMapSource();
			gtp.Create(ShapeTypes.Point);
			Current(gtp);
			Menu("MenuEditEntity");
			Assert.IsType<TargetPlaceOperationHandler>(m_view.EventHandler);
			Guide("要素追加", "Add entity");

			AnswerPlaceDialog("Summit", true);
			Click(new Point(m_view.Width / 2, m_view.Height / 2));
			GeoObject place = gtp.GetGeoObject(Objects(gtp).Single());
			Assert.Equal("Summit", (string)place.ExtAttrs[0]);
		}

		[Fact]
		public void CancelledPlaceDialogAddsNoPlace()
		{
			GtpMapSource gtp = new GtpMapSource();
			gtp.Create(ShapeTypes.Point);
			Current(gtp);
			Menu("MenuEditEntity");
			Guide("要素追加", "Add entity");

			AnswerPlaceDialog("Summit", false);
			Click(new Point(m_view.Width / 2, m_view.Height / 2));
			Assert.Empty(Objects(gtp));
		}

		private static void AnswerPlaceDialog(string name, bool ok)
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate {
				RegistJumpPlaceForm form = Application.OpenForms.OfType<RegistJumpPlaceForm>().FirstOrDefault(f => f.Visible);
				if (form == null) return;
				timer.Stop();
				timer.Dispose();
				form.PlaceName = name;
				(ok ? form.AcceptButton : form.CancelButton).PerformClick();
			};
			timer.Start();
		}

		// ---- E4: new information point map --------------------------------------------------------

		[Fact]
		public void InformationPointMenuAddsNewInformationMapBoundToView()
		{
			int count = GIS.Maps.Count;
			Menu("MenuToolInfoPlace");
			InfoMapSource info = Assert.IsType<InfoMapSource>(GIS.Maps.Current);
			m_maps.Add(info);
			Assert.Equal(count + 1, GIS.Maps.Count);
			Assert.True(info.MapState.IsNewFile);
			Assert.Contains(info.MapID, Enumerable.Range(0, m_view.BindingMapCount).Select(i => m_view.GetBindingMapSourceID(i)));
			Assert.IsType<InfoOperationDefaultEventHandler>(m_view.DefaultEventHandler);
		}
	}
}
