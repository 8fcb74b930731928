using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlnoRex;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert.Shape;
using AlnoRex.StdCtrls;
using AlnoRex.Tests;
using Xunit;
using static AlnoRex.Tests.Dialogs;

namespace GeigerMap.Tests
{
	// Plug-in 001_GeigerMap behind its licence check. The jobs are driven through the
	// buttons of AppPanel and the handlers they put on the active map view, with mouse events as
	// the view passes them and rubber bands drawn as its paint draws them. Dialogs are answered
	// from a timer that runs inside their modal loop.
	public class GeigerMapTests : IDisposable
	{
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "GeigerMapTests_" + Guid.NewGuid().ToString("N"));
		private readonly AppPanel m_panel;
		private readonly MapView m_view;
		private readonly int m_baseMap;

		public GeigerMapTests()
		{
			Directory.CreateDirectory(m_dir);
			Dialogs.Reset();
			TestApp.Start();
			m_panel = new AppPanel();
			m_view = MapView.ActiveMapView;
			m_view.EventHandler = null;
			m_view.ClearMarker();
			// The view draws markers only over a bound map: the base map the licensed entry opens
			// (the map loaders are not registered here, so the shape map opens it directly).
			MapOpenOptions options = new MapOpenOptions();
			options.UseGIC = true;
			ShpMapSource baseMap = new ShpMapSource();
			Assert.True(baseMap.Open(GIS.ModulePath + @"\BaseMaps\Japan\JapanLT.shp", options) >= 0);
			GIS.Maps.Add(baseMap);
			m_baseMap = baseMap.MapID;
			m_view.BindMapSource(m_baseMap);
			// Axes of the files below lie around 140.47E 37.75N; at this scale 10 m is several
			// pixels.
			GeoTransrator tr = new GeoTransrator(GeoCoords.WGS84, GIS.SystemCoord);
			double x = 140.47, y = 37.75;
			tr.Convert(ref x, ref y);
			m_view.ViewArea.X = x;
			m_view.ViewArea.Y = y;
			m_view.ViewArea.Scale = 2500;
			m_view.Redraw();
		}

		public void Dispose()
		{
			m_view.EventHandler = null;
			m_view.ClearMarker();
			m_view.RemoveMapSource(m_baseMap);
			GIS.Maps.CloseMapSourceByMapID(m_baseMap);
			foreach (Form f in Application.OpenForms.OfType<Form>().Where(f => f is AxisMarkerPropertyForm || f is GridMarkerPropertyForm).ToArray())
				f.Dispose();
			m_panel.Dispose();
			Directory.Delete(m_dir, true);
		}

		// An axes file: origin and direction point in WGS84 degrees, each grid as
		// {orgX, orgY, rangeX, rangeY, pitchX, pitchY} followed by its point labels.
		private string WriteAxes(string name, double dirLon, double dirLat, params object[] grids)
		{
			string path = Path.Combine(m_dir, name);
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendFormat("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Axis orgLon=\"{0}\" orgLat=\"{1}\" dirLon=\"{2}\" dirLat=\"{3}\" rangeX=\"200\" rangeY=\"100\">\n",
				140.47, 37.75, dirLon, dirLat);
			for (int i = 0; i < grids.Length; i += 2)
			{
				double[] g = (double[])grids[i];
				sb.AppendFormat("<Grid color=\"#A52A2A\" orgX=\"{0}\" orgY=\"{1}\" rangeX=\"{2}\" rangeY=\"{3}\" pitchX=\"{4}\" pitchY=\"{5}\">", g[0], g[1], g[2], g[3], g[4], g[5]);
				foreach (string label in (string[])grids[i + 1])
					sb.AppendFormat("<GridPoint label=\"{0}\"/>", label);
				sb.Append("</Grid>\n");
			}
			sb.Append("</Axis>\n");
			File.WriteAllText(path, sb.ToString());
			return path;
		}

		// Loads the axes as the open button does and draws them, which gives them their transform.
		private AxisMarker Show(string path)
		{
			AxisMarker marker = new AxisMarker();
			Assert.True(marker.Load(path));
			m_view.AddMarker(marker);
			m_view.Redraw();
			return marker;
		}

		private static void Click(Control control)
		{
			typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
		}

		private void Press(string button)
		{
			Click((Button)typeof(AppPanel).GetField(button, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_panel));
		}

		private void PressGuide(string text)
		{
			Click(m_view.Controls.OfType<GuideMessageBar>().Single().Controls.OfType<Button>().Single(b => b.Text == text));
		}

		// A press and release at one point, which the handler takes as a click.
		private void MouseClick(Point p, MouseButtons button = MouseButtons.Left)
		{
			MouseEventArgs e = new MouseEventArgs(button, 1, p.X, p.Y, 0);
			m_view.EventHandler.OnMouseDown(m_view, e);
			m_view.EventHandler.OnMouseUp(m_view, e);
		}

		// The paint of the view asks the handler to draw its rubber bands at the cursor.
		private void DrawRubber(Point cursor)
		{
			using (Bitmap bmp = new Bitmap(m_view.Width, m_view.Height))
			using (Graphics g = Graphics.FromImage(bmp))
				m_view.EventHandler.DrawRubber(m_view, g, cursor);
		}

		private Point Screen(AxisMarker axis, double gx, double gy)
		{
			return axis.GridToScreen(m_view.Renderer, gx, gy);
		}

		private static void AnswerMessage(string caption, DialogResult result)
		{
			Answer(f => f.Text == caption, f => f.DialogResult = result);
		}

		// G1: the open button reads the axes with their grids and points and centres the view on them.
		[Fact]
		public void OpenButtonShowsAxesWithGridsAndCentresView()
		{
			string path = WriteAxes("survey.xml", 140.48, 37.75,
				new double[] { 0, 0, 50, 30, 10, 10 }, new string[] { "1A", "2B" },
				new double[] { -40, -20, 30, 20, 5, 5 }, new string[0]);

			AnswerFileDialog(path);
			Press("buttonOpen");
			Assert.Null(Dialogs.Error);

			AxisMarker axis = m_view.Markers.OfType<AxisMarker>().Single();
			Assert.Equal(path, axis.FileName);
			Assert.Equal(new[] { 50.0, 30.0 }, axis.Grids.Select(g => g.RangeX));
			Assert.Equal(new[] { "1A", "2B" }, axis.Grids[0].GridPoints.Keys.OrderBy(k => k));
			Assert.Equal(Color.FromArgb(0xA5, 0x2A, 0x2A).ToArgb(), axis.Grids[1].GridColor.ToArgb());
			Assert.Equal((axis.Bounds[0] + axis.Bounds[2]) / 2, m_view.ViewArea.X);
			Assert.Equal((axis.Bounds[1] + axis.Bounds[3]) / 2, m_view.ViewArea.Y);
		}

		// G2: the axis handler moves the origin (keeping the direction), turns the X axis and sets
		// the range by clicks on the control points.
		[Fact]
		public void AxisHandlerMovesOriginTurnsDirectionAndSetsRange()
		{
			AxisMarker axis = Show(WriteAxes("axes.xml", 140.48, 37.75));
			Press("buttonEditAxis");
			Assert.IsType<AxisEditHandler>(m_view.EventHandler);
			double dx = axis.DirX - axis.X, dy = axis.DirY - axis.Y;

			// Origin: the click on its control point picks it up, the next click puts it down.
			Point org = Screen(axis, 0, 0), to = Screen(axis, 20, 10);
			PointF target = m_view.ScreenToSystem(to.X, to.Y);
			MouseClick(org);
			Assert.False(axis.Visible);
			DrawRubber(to);
			MouseClick(to);
			Assert.True(axis.Visible && axis.Selected);
			Assert.Equal((double)target.X, axis.X);
			Assert.Equal((double)target.Y, axis.Y);
			Assert.Equal(dx, axis.DirX - axis.X, 6);
			Assert.Equal(dy, axis.DirY - axis.Y, 6);
			m_view.Redraw();

			// Direction: the X axis now points at the clicked point.
			Point dir = Screen(axis, 200, 0), north = Screen(axis, 0, 150);
			PointF dirTarget = m_view.ScreenToSystem(north.X, north.Y);
			MouseClick(dir);
			DrawRubber(north);
			MouseClick(north);
			Assert.Equal((double)dirTarget.X, axis.DirX);
			Assert.Equal((double)dirTarget.Y, axis.DirY);
			m_view.Redraw();

			// Range: in whole 10 m, truncated toward zero.
			Point rng = Screen(axis, 200, 100), corner = Screen(axis, 57, 34);
			MouseClick(rng);
			Assert.False(axis.Visible);
			DrawRubber(corner);
			DrawRubber(corner);
			MouseClick(corner);
			Assert.Equal(50, axis.RangeX);
			Assert.Equal(30, axis.RangeY);
		}

		// G3: the grid handler adds a grid where the axis is clicked, drags its range corner and
		// deletes it after the question is confirmed; a double click opens its property form.
		// The grid is added inside the second axis; the first, turned north, does not reach the click.
		[Fact]
		public void GridHandlerAddsResizesShowsAndDeletesGrid()
		{
			Show(WriteAxes("north.xml", 140.47, 37.76));
			AxisMarker axis = Show(WriteAxes("axes.xml", 140.48, 37.75));
			Press("buttonEditGrid");
			Assert.IsType<GridMarkerEditHandler>(m_view.EventHandler);

			Point at = Screen(axis, 150.4, 19.6);
			PressGuide("追加");
			DrawRubber(at);
			MouseClick(at);
			GridMarker grid = axis.Grids.Single();
			double gx = m_view.ScreenToSystem(at.X, at.Y).X, gy = m_view.ScreenToSystem(at.X, at.Y).Y;
			axis.SystemToGrid(ref gx, ref gy);
			Assert.Equal(Math.Round(gx, MidpointRounding.AwayFromZero), grid.X);
			Assert.Equal(Math.Round(gy, MidpointRounding.AwayFromZero), grid.Y);
			Assert.Same(axis, grid.BaseAxis);
			m_view.Redraw();

			// Select the grid, pick up its range corner, put it down 47 x 23 m from its origin.
			MouseClick(Screen(axis, grid.X + 100, grid.Y + 50));
			Assert.True(grid.Selected);
			Point corner = Screen(axis, grid.X + 200, grid.Y + 100);
			MouseClick(corner);
			Assert.False(grid.Visible);
			Point drop = Screen(axis, grid.X + 47, grid.Y + 23);
			DrawRubber(drop);
			MouseClick(drop);
			Assert.Equal(40, grid.RangeX);
			Assert.Equal(20, grid.RangeY);
			m_view.Redraw();

			MouseClick(Screen(axis, grid.X + 20, grid.Y + 10));
			m_view.EventHandler.OnMouseDoubleClick(m_view, EventArgs.Empty);
			GridMarkerPropertyForm form = Application.OpenForms.OfType<GridMarkerPropertyForm>().Single();
			Assert.Equal("40", form.Controls.OfType<TextBox>().ElementAt(3).Text);

			AnswerMessage("削除", DialogResult.OK);
			PressGuide("削除");
			Assert.Null(Dialogs.Error);
			Assert.Empty(axis.Grids);
		}

		// G4: left click adds the nearest node, right click removes it; add all fills every node
		// of the grid clicked next and delete all empties it.
		[Fact]
		public void PointHandlerAddsAndRemovesMeasuringPoints()
		{
			AxisMarker axis = Show(WriteAxes("axes.xml", 140.48, 37.75, new double[] { 0, 0, 50, 30, 10, 10 }, new string[0]));
			GridMarker grid = axis.Grids[0];
			m_view.Redraw();
			Press("buttonEditGridPoint");
			Assert.IsType<GridPointEditHandler>(m_view.EventHandler);

			MouseClick(Screen(axis, 11.5, 18.5));
			Assert.Equal(new[] { "2C" }, grid.GridPoints.Keys);
			Assert.Equal("2C", grid.GridPoints["2C"].Label);
			MouseClick(Screen(axis, 9, 21), MouseButtons.Right);
			Assert.Empty(grid.GridPoints);

			PressGuide("全追加");
			MouseClick(Screen(axis, 25, 15));
			Assert.Equal(6 * 4, grid.GridPoints.Count);
			Assert.Contains("6D", grid.GridPoints.Keys);

			PressGuide("全削除");
			MouseClick(Screen(axis, 25, 15));
			Assert.Empty(grid.GridPoints);
		}

		// G5: save writes the .xml, which reads back to the same axes, grids and points, and the
		// grid lines and points as WGS84 shape files with their .gmi and .trx.
		[Fact]
		public void SaveWritesXmlAndShapesThatReadBack()
		{
			AxisMarker axis = Show(WriteAxes("axes.xml", 140.48, 37.76,
				new double[] { 0, 0, 50, 30, 10, 10 }, new string[] { "1A", "3B", "6D" },
				new double[] { -40, -20, -30, 20, 5, 5 }, new string[] { "2C" }));
			m_view.Redraw();
			Press("buttonEditGridPoint");
			MouseClick(Screen(axis, 40, 0), MouseButtons.Right);	// on a node without a point: only picks the axis to save

			string saved = Path.Combine(m_dir, "saved.xml");
			AnswerFileDialog(saved);
			PressGuide("保存");
			Assert.Null(Dialogs.Error);
			Assert.Equal(saved, axis.FileName);

			AxisMarker back = new AxisMarker();
			Assert.True(back.Load(saved));
			// Positions go through WGS84 degrees: kept to 1e-4 second (a few millimetres).
			Assert.Equal(axis.X, back.X, 4);
			Assert.Equal(axis.Y, back.Y, 4);
			Assert.Equal(axis.DirX, back.DirX, 4);
			Assert.Equal(axis.DirY, back.DirY, 4);
			Assert.Equal(new[] { 200.0, 100.0 }, new[] { back.RangeX, back.RangeY });
			Assert.Equal(new[] { "1A", "3B", "6D" }, back.Grids[0].GridPoints.Keys.OrderBy(k => k));
			Assert.Equal(new[] { -40.0, -20.0, -30.0, 20.0, 5.0, 5.0 }, new[] { back.Grids[1].X, back.Grids[1].Y, back.Grids[1].RangeX, back.Grids[1].RangeY, back.Grids[1].PitchX, back.Grids[1].PitchY });
			Assert.Equal(new[] { "2C" }, back.Grids[1].GridPoints.Keys);

			// Lines: 6 columns and 4 rows, then 7 and 5 of the second grid; points: 3 and 1.
			string lines = Path.Combine(m_dir, "saved.grid.shp"), points = Path.Combine(m_dir, "saved.gpnt.shp");
			ShapeFileReader sr = new ShapeFileReader(lines);
			Assert.Equal(ShapeTypes.Polyline, sr.Header.ShapeType);
			ShpPolyLine pl = new ShpPolyLine();
			int n = 0;
			while (sr.ReadEntity(pl) > 0) n++;
			sr.Close();
			Assert.Equal(6 + 4 + 7 + 5, n);

			sr = new ShapeFileReader(points);
			ShpPoint pt = new ShpPoint();
			List<string> labels = new List<string>();
			while (sr.ReadEntity(pt) > 0)
			{
				labels.Add(pt.Attrs[0].ToString().Trim());
				if (labels.Last() == "3B")
				{
					// Node 3B of the first grid is 20 m along X and 10 m along Y from the origin.
					double x = 20, y = 10;
					axis.GridToSystem(ref x, ref y);
					new GeoTransrator(GIS.SystemCoord, GeoCoords.WGS84).Convert(ref x, ref y);
					Assert.Equal(x, pt.X, 7);
					Assert.Equal(y, pt.Y, 7);
				}
			}
			sr.Close();
			Assert.Equal(new[] { "1A", "2C", "3B", "6D" }, labels.OrderBy(l => l));
			foreach (string shp in new[] { lines, points })
			{
				Assert.True(GmiFile.IsExistGmiFile(shp));
				Assert.Equal(GeoCoordTypes.WGS84, new GmiFile(shp).MapCoord.Coord);
				Assert.True(File.Exists(shp + ".trx"));
			}

			// Saved again under an upper-case extension: the shapes go beside the .XML, not over it.
			string upper = Path.Combine(m_dir, "SAVED.XML");
			AnswerFileDialog(upper);
			PressGuide("保存");
			Assert.Null(Dialogs.Error);
			Assert.True(new AxisMarker().Load(upper));
			Assert.True(File.Exists(Path.Combine(m_dir, "SAVED.grid.shp")));
			Assert.True(File.Exists(Path.Combine(m_dir, "SAVED.gpnt.shp")));
		}

		// G6: close all asks first; Yes removes every axis from the view.
		[Fact]
		public void CloseButtonRemovesAllAxesAfterYes()
		{
			Show(WriteAxes("a.xml", 140.48, 37.75));
			Show(WriteAxes("b.xml", 140.47, 37.76));
			AnswerMessage("閉じる", DialogResult.Yes);
			Press("buttonClose");
			Assert.Null(Dialogs.Error);
			Assert.Empty(m_view.Markers);
		}

		// The X axis runs RangeX metres from the origin toward the direction point and the Y axis
		// RangeY metres at right angles to its left (measured here on a local flat earth).
		[Fact]
		public void AxesRunTheirRangesInMetresFromTheOrigin()
		{
			AxisMarker axis = Show(WriteAxes("axes.xml", 140.48, 37.76));
			GeoTransrator toWgs = new GeoTransrator(GIS.SystemCoord, GeoCoords.WGS84);
			Func<double, double, double[]> metres = (gx, gy) => {
				axis.GridToSystem(ref gx, ref gy);
				toWgs.Convert(ref gx, ref gy);
				return new double[] { (gx - 140.47) * 111320 * Math.Cos(37.75 * Math.PI / 180), (gy - 37.75) * 110996 };
			};
			double[] o = metres(0, 0), a = metres(200, 0), b = metres(0, 100);
			Assert.InRange(Math.Abs(o[0]) + Math.Abs(o[1]), 0, 0.01);
			Assert.InRange(Math.Sqrt(a[0] * a[0] + a[1] * a[1]), 199, 201);
			Assert.InRange(Math.Sqrt(b[0] * b[0] + b[1] * b[1]), 99.5, 100.5);
			double toDir = Math.Atan2(0.01 * 110996, 0.01 * 111320 * Math.Cos(37.75 * Math.PI / 180));
			Assert.InRange(Math.Atan2(a[1], a[0]) - toDir, -0.003, 0.003);
			Assert.InRange(Math.Atan2(b[1], b[0]) - toDir - Math.PI / 2, -0.003, 0.003);
		}

		// A file already open is not opened twice, and a file without an Axis element is passed
		// over; the view stays where it was when nothing new opened.
		[Fact]
		public void OpenSkipsFileAlreadyOpenAndFileWithoutAxes()
		{
			string path = WriteAxes("survey.xml", 140.48, 37.75);
			AxisMarker open = Show(path);
			double x = m_view.ViewArea.X = m_view.ViewArea.X + 100;

			AnswerFileDialog(path);
			Press("buttonOpen");
			Assert.Null(Dialogs.Error);
			Assert.Same(open, m_view.Markers.Single());

			string other = Path.Combine(m_dir, "other.xml");
			File.WriteAllText(other, "<?xml version=\"1.0\"?><Grids/>");
			AnswerFileDialog(other);
			Press("buttonOpen");
			Assert.Null(Dialogs.Error);
			Assert.Same(open, m_view.Markers.Single());
			Assert.Equal(x, m_view.ViewArea.X);
		}

		// Row letters run A..Z, then AA, AB.. up to ZZ; column numbers start at 1.
		[Fact]
		public void RowLettersRunPastZToTwoLetters()
		{
			GridMarker grid = new GridMarker(null);
			int[] rows = { 0, 25, 26, 27, 701 };
			string[] letters = { "A", "Z", "AA", "AB", "ZZ" };
			Assert.Equal(letters, rows.Select(grid.IndexToABC));
			Assert.Equal(rows, letters.Select(grid.ABCToIndex));
		}

		// On a grid dragged to negative X, columns count away from its origin: a click 28 m on the
		// negative side of an origin at X 100, pitch 10, is nearest column 4.
		[Fact]
		public void PointOnGridWithNegativeRangeCountsAwayFromOrigin()
		{
			AxisMarker axis = Show(WriteAxes("axes.xml", 140.48, 37.75, new double[] { 100, 0, -50, 30, 10, 10 }, new string[0]));
			GridMarker grid = axis.Grids[0];
			Press("buttonEditGridPoint");
			MouseClick(Screen(axis, 72, 11));
			Assert.Equal(new[] { "4B" }, grid.GridPoints.Keys);

			// Its points are saved at the node on the negative side.
			double x = 0, y = 0, ex = 70, ey = 10;
			grid.LabelToSystem("4B", ref x, ref y);
			axis.GridToSystem(ref ex, ref ey);
			Assert.Equal(ex, x, 6);
			Assert.Equal(ey, y, 6);
		}

		// A new grid put down outside every axis joins none, and the handler is ready to select again.
		[Fact]
		public void NewGridClickedOutsideAxesIsNotAdded()
		{
			AxisMarker axis = Show(WriteAxes("axes.xml", 140.48, 37.75, new double[] { 0, 0, 50, 30, 10, 10 }, new string[0]));
			Press("buttonEditGrid");
			PressGuide("追加");
			Point outside = Screen(axis, 250, 0);
			DrawRubber(outside);
			MouseClick(outside);
			Assert.Single(axis.Grids);

			MouseClick(Screen(axis, 25, 15));
			Assert.True(axis.Grids[0].Selected);
		}

		// Add in the axis handler puts new axes, unnamed, with their origin where the map is clicked.
		[Fact]
		public void AddButtonPutsNewAxesAtClickedPoint()
		{
			m_view.EventHandler = new AxisEditHandler();
			Point at = new Point(m_view.Width / 2 + 15, m_view.Height / 2 - 10);
			PointF target = m_view.ScreenToSystem(at.X, at.Y);
			PressGuide(GIS.IsLangJp ? "追加" : "Add");
			DrawRubber(at);
			MouseClick(at);

			AxisMarker axis = m_view.Markers.OfType<AxisMarker>().Single();
			Assert.Equal("新規", axis.FileName);
			Assert.Equal((double)target.X, axis.X);
			Assert.Equal((double)target.Y, axis.Y);
			Assert.True(axis.Visible);
			m_view.Redraw();
			Assert.True(axis.HitTest(target.X, target.Y));
		}

		// A double click on selected axes shows their property form; Apply writes the typed range
		// back and keeps the origin.
		[Fact]
		public void AxisPropertyFormAppliesTypedRange()
		{
			AxisMarker axis = Show(WriteAxes("axes.xml", 140.48, 37.75));
			double x = axis.X, y = axis.Y;
			Press("buttonEditAxis");
			MouseClick(Screen(axis, 50, 50));
			m_view.EventHandler.OnMouseDoubleClick(m_view, EventArgs.Empty);
			AxisMarkerPropertyForm form = Application.OpenForms.OfType<AxisMarkerPropertyForm>().Single();
			TextBox[] boxes = form.Controls.OfType<TextBox>().ToArray();
			Assert.Equal("140.47", boxes[0].Text.Substring(0, 6));
			Assert.Equal("200", boxes[4].Text);

			boxes[4].Text = "120";
			Click(form.Controls.OfType<Button>().Single(b => b.Text == (GIS.IsLangJp ? "適用" : "Apply")));
			Assert.Equal(120, axis.RangeX);
			Assert.Equal(x, axis.X, 4);
			Assert.Equal(y, axis.Y, 4);
		}

		// Save cancelled in its dialog writes nothing and keeps the axes' file name.
		[Fact]
		public void SaveCancelledKeepsFileNameAndWritesNothing()
		{
			string path = WriteAxes("axes.xml", 140.48, 37.75);
			AxisMarker axis = Show(path);
			Answer(f => f.AcceptButton != null, f => f.DialogResult = DialogResult.Cancel);
			Assert.False(axis.Save());
			Assert.Null(Dialogs.Error);
			Assert.Equal(path, axis.FileName);
			Assert.Equal(new[] { path }, Directory.GetFiles(m_dir));
		}

		// Close all answered No keeps every axis.
		[Fact]
		public void CloseAnsweredNoKeepsAxes()
		{
			AxisMarker axis = Show(WriteAxes("a.xml", 140.48, 37.75));
			AnswerMessage("閉じる", DialogResult.No);
			Press("buttonClose");
			Assert.Null(Dialogs.Error);
			Assert.Same(axis, m_view.Markers.Single());
		}
	}
}
