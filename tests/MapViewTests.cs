using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using AlnoRex;
using AlnoRex.Commands.Measure;
using AlnoRex.Coordinate;
using AlnoRex.Database;
using AlnoRex.DataConvert.Shape;
using AlnoRex.StdCtrls;
using Xunit;
using static AlnoRex.Tests.Dialogs;

namespace AlnoRex.Tests
{
	// Jobs C2, C13, C14 and C16 on the started program: the map view driven with mouse,
	// wheel and key events and its skins; the map-set panel (MapSourceView) clicked, dragged and
	// its map menu; the attribute search window of a shape map; the File menu. Dialogs are answered
	// from a timer inside their modal loops.
	public class MapViewTests : IDisposable
	{
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "MapViewTests_" + Guid.NewGuid().ToString("N"));
		private readonly List<MapSource> m_maps = new List<MapSource>();
		private readonly string m_recentFiles;
		private GrmMainForm m_form;
		private MapView m_view;
		private MapSourceView m_mapSet;

		public MapViewTests()
		{
			Directory.CreateDirectory(m_dir);
			Dialogs.Reset();
			m_form = TestApp.Start();
			m_form.ClientSize = new Size(1000, 700);
			Application.DoEvents();
			m_view = m_form.MapView;
			m_mapSet = m_form.MapSourceView;
			m_form.PanelContainer.ShowControl(GIS.IsLangJp ? "地図セット" : "MapSet");	// a plug-in's panel may be in front
			Application.DoEvents();
			m_view.ClearMapSource();
			MapView.ActiveMapView = m_view;
			m_view.EventHandler = null;
			m_view.ViewArea.X = 503119;
			m_view.ViewArea.Y = 128453;
			m_view.ViewArea.Scale = 10000;
			m_view.Redraw();
			m_mapSet.UpdateContents();
			m_recentFiles = GIS.AppConfig["RecentFiles"];
		}

		public void Dispose()
		{
			m_view.EventHandler = null;
			Dialogs.Reset();
			foreach (Form f in Application.OpenForms.OfType<AttrSearchFormBase>().ToArray())
				f.Close();
			foreach (MapSource ms in m_maps)
			{
				m_view.RemoveMapSource(ms.MapID);
				GIS.Maps.CloseMapSourceByMapID(ms.MapID);
			}
			m_mapSet.UpdateContents();
			GIS.AppConfig.Update("RecentFiles", m_recentFiles ?? "");
			Directory.Delete(m_dir, true);
		}

		#region helpers

		private ToolStripMenuItem FileMenu(string jp, string en)
		{
			return Item(Item(m_form.MainMenu.Items, "ファイル(&F)", "File(&F)").DropDownItems, jp, en);
		}

		private static void Raise(Control c, string handler, EventArgs e)
		{
			typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
		}

		private static MouseEventArgs Mouse(MouseButtons button, int x, int y, int clicks = 1, int delta = 0)
		{
			return new MouseEventArgs(button, clicks, x, y, delta);
		}

		// A press, moves over several points and the release at the last one.
		private static void Drag(Control c, MouseButtons button, params Point[] path)
		{
			Raise(c, "OnMouseDown", Mouse(button, path[0].X, path[0].Y));
			for (int i = 1; i < path.Length; i++)
				Raise(c, "OnMouseMove", Mouse(button, path[i].X, path[i].Y, 0));
			Point last = path[path.Length - 1];
			Raise(c, "OnMouseUp", Mouse(button, last.X, last.Y));
		}

		private static void Click(Control c, MouseButtons button, int x, int y)
		{
			Drag(c, button, new Point(x, y));
		}

		// A key as the view gets it under Mono, where every key passes ProcessDialogKey.
		private void Key(Keys key)
		{
			typeof(Control).GetMethod("ProcessDialogKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(m_view, new object[] { key });
		}

		private static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		// A shapefile in JGD2000 degrees with its .gmi, opened as the program opens a file and
		// bound to the view. Each entity is a NAME, an AREA and x,y pairs (one pair: a point).
		private MapSource OpenShape(string name, params object[] entities)
		{
			string path = Path.Combine(m_dir, name + ".shp");
			ShapeFileWriter wr = new ShapeFileWriter(path);
			wr.DbfHeader.Fields.Add(new DbfField("NAME", DbfFieldTypes.Character, 20, 0));
			wr.DbfHeader.Fields.Add(new DbfField("AREA", DbfFieldTypes.Decimal, 8, 0));
			for (int i = 0; i < entities.Length; i += 3)
			{
				double[] xy = (double[])entities[i + 2];
				ShapeEntity entity;
				if (xy.Length == 2)
				{
					ShpPoint p = new ShpPoint();
					p.X = xy[0]; p.Y = xy[1];
					entity = p;
				}
				else
				{
					ShpPolygon pg = new ShpPolygon();
					pg.AddPoints(xy.Length / 2, xy);
					entity = pg;
				}
				entity.Attrs = new ArrayList { entities[i], entities[i + 1] };
				wr.WriteEntity(entity);
			}
			wr.Close();
			GmiFile gmi = new GmiFile(path);
			gmi.MapCoord = GeoCoords.WorldJGD2000;
			gmi.Save(path);

			int id = GIS.Maps.OpenMapSource(path, new MapOpenOptions());
			Assert.True(id >= 0, path);
			MapSource ms = GIS.Maps.GetByMapID(id);
			m_maps.Add(ms);
			m_view.BindMapSource(id);
			m_view.Redraw();
			m_mapSet.UpdateContents();
			return ms;
		}

		// A clockwise square of side d (degrees) with its lower left corner at (x, y).
		private static double[] Square(double x, double y, double d)
		{
			return new double[] { x, y, x, y + d, x + d, y + d, x + d, y, x, y };
		}

		private MapSource OpenSquares(string name)
		{
			return OpenShape(name,
				"Alpha", 100, Square(139.740, 35.675, 0.004),
				"Beta", 200, Square(139.746, 35.681, 0.004),
				"Gamma", 300, Square(139.752, 35.675, 0.004));
		}

		private Panel MapSetPanel
		{
			get { return m_mapSet.Controls.OfType<Panel>().Single(); }
		}

		// Points of the parts of the n-th node of the map-set panel (0 = top), as it lays them out
		// (sizes grow by half with large buttons).
		private Point NodePart(int n, MapSourceNode.HitPlaces part)
		{
			int h = MapSourceNode.DefaultNodeHeight, top = n * h, width = m_mapSet.ClientRectangle.Width;
			int small = (int)(20 * h / 34.0), pin = (int)(16 * h / 34.0);
			switch (part)
			{
			case MapSourceNode.HitPlaces.CheckBox: return new Point(small / 2, top + h / 2);
			case MapSourceNode.HitPlaces.NodeLegend: return new Point(small + h + 2 + small / 2, top + h / 2);
			case MapSourceNode.HitPlaces.NodePin: return new Point(width - 4 - pin / 2, top + pin / 2);
			case MapSourceNode.HitPlaces.NodeOpe: return new Point(width - 4 - pin / 2, top + h - 3);
			default: return new Point(2 * small + h + 20, top + h / 2);
			}
		}

		// The skins' button size (larger with "Show large buttons").
		private static int ButtonSize
		{
			get { return (int)typeof(SkinItem).GetField("DefaultButtonSize", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); }
		}

		private void ClickNode(int n, MapSourceNode.HitPlaces part, MouseButtons button = MouseButtons.Left)
		{
			Point p = NodePart(n, part);
			Click(MapSetPanel, button, p.X, p.Y);
		}

		// The map menu of the n-th node, opened with a right click on its name.
		private ToolStripMenuItem MapMenu(int n, string name)
		{
			ClickNode(n, MapSourceNode.HitPlaces.NodeText, MouseButtons.Right);
			ContextMenuStrip menu = Field<ContextMenuStrip>(m_mapSet, "contextMenuMapSource");
			menu.Close();
			return Items(menu.Items).Single(i => i.Name == name);
		}

		private static IEnumerable<ToolStripMenuItem> Items(ToolStripItemCollection items)
		{
			foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
			{
				yield return item;
				foreach (ToolStripMenuItem sub in Items(item.DropDownItems)) yield return sub;
			}
		}

		private int[] Bindings()
		{
			return Enumerable.Range(0, m_view.BindingMapCount).Select(i => m_view.GetBindingMapSourceID(i)).ToArray();
		}

		// Shift or Ctrl held on the keyboard as X delivers it to the view (libX11 is what Mono's
		// Windows Forms draws with). GrmExtensionTests holds Ctrl with it too.
		internal static class X11
		{
			[StructLayout(LayoutKind.Sequential)]
			private struct XKeyEvent
			{
				public int type; public IntPtr serial; public int send_event; public IntPtr display;
				public IntPtr window; public IntPtr root; public IntPtr subwindow; public IntPtr time;
				public int x, y, x_root, y_root; public uint state; public uint keycode; public int same_screen;
			}
			[StructLayout(LayoutKind.Explicit, Size = 192)]
			private struct XEvent { [FieldOffset(0)] public XKeyEvent key; }

			[DllImport("libX11")] private static extern IntPtr XOpenDisplay(IntPtr name);
			[DllImport("libX11")] private static extern uint XKeysymToKeycode(IntPtr display, IntPtr keysym);
			[DllImport("libX11")] private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XEvent e);
			[DllImport("libX11")] private static extern int XFlush(IntPtr display);
			[DllImport("libX11")] private static extern int XCloseDisplay(IntPtr display);

			public static void Shift(Control target, bool down)
			{
				Hold(target, 0xffe1, 1u, Keys.Shift, down);	// Shift_L, ShiftMask
			}

			public static void Ctrl(Control target, bool down)
			{
				Hold(target, 0xffe3, 4u, Keys.Control, down);	// Control_L, ControlMask
			}

			private static void Hold(Control target, int keysym, uint mask, Keys key, bool down)
			{
				IntPtr display = XOpenDisplay(IntPtr.Zero);
				XEvent e = new XEvent();
				e.key.type = down ? 2 : 3;	// KeyPress, KeyRelease
				e.key.display = display;
				e.key.window = target.Handle;
				e.key.same_screen = 1;
				e.key.keycode = XKeysymToKeycode(display, (IntPtr)keysym);
				e.key.state = down ? 0u : mask;
				XSendEvent(display, target.Handle, false, IntPtr.Zero, ref e);
				XFlush(display);
				XCloseDisplay(display);
				for (int i = 0; i < 100 && ((Control.ModifierKeys & key) != 0) != down; i++)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(10);
				}
				Assert.Equal(down, (Control.ModifierKeys & key) != 0);
			}
		}

		#endregion

		#region C2 map view

		// The map follows the cursor from the press, not from where the press turned into a drag.
		[Fact]
		public void DragPanKeepsTheGrabbedPlaceUnderTheCursor()
		{
			PointF grabbed = m_view.ScreenToSystem(200, 150);
			Drag(m_view, MouseButtons.Left, new Point(200, 150), new Point(230, 170), new Point(280, 190), new Point(300, 200));
			Point now = m_view.SystemToScreen(grabbed.X, grabbed.Y);
			Assert.InRange(now.X, 299, 301);
			Assert.InRange(now.Y, 199, 201);
		}

		// A press moved no more than the click band is a click: the map stays.
		[Fact]
		public void PressMovedWithinTheClickBandDoesNotPan()
		{
			double x = m_view.ViewArea.X, y = m_view.ViewArea.Y;
			Drag(m_view, MouseButtons.Left, new Point(200, 150), new Point(205, 145), new Point(204, 154));
			Assert.Equal(x, m_view.ViewArea.X);
			Assert.Equal(y, m_view.ViewArea.Y);
		}

		// Every second notch in one direction zooms around the pointed place; opposite notches
		// cancel.
		[Fact]
		public void WheelZoomsAtThePointerEverySecondNotch()
		{
			PointF pointed = m_view.ScreenToSystem(400, 300);
			Raise(m_view, "OnMouseWheel", Mouse(MouseButtons.None, 400, 300, 0, 120));
			Raise(m_view, "OnMouseWheel", Mouse(MouseButtons.None, 400, 300, 0, -120));
			Raise(m_view, "OnMouseWheel", Mouse(MouseButtons.None, 400, 300, 0, 120));
			Assert.Equal(10000, m_view.ViewArea.Scale);

			Raise(m_view, "OnMouseWheel", Mouse(MouseButtons.None, 400, 300, 0, 120));
			Assert.Equal(5000, m_view.ViewArea.Scale);
			Assert.Equal(pointed.X, m_view.ViewArea.X, 3);
			Assert.Equal(pointed.Y, m_view.ViewArea.Y, 3);

			Raise(m_view, "OnMouseWheel", Mouse(MouseButtons.None, 400, 300, 0, -120));
			Raise(m_view, "OnMouseWheel", Mouse(MouseButtons.None, 400, 300, 0, -120));
			Assert.Equal(10000, m_view.ViewArea.Scale);
		}

		// The box's centre becomes the view's and the scale fits its larger side.
		[Fact]
		public void ShiftDragZoomsToTheBox()
		{
			double[] b = m_view.GetViewBounds();
			double width = 0.5 * (Math.Abs(b[2] - b[0]) + Math.Abs(b[4] - b[6]));
			double height = 0.5 * (Math.Abs(b[7] - b[1]) + Math.Abs(b[5] - b[3]));
			PointF a = m_view.ScreenToSystem(100, 100), c = m_view.ScreenToSystem(300, 150);
			X11.Shift(m_view, true);
			try { Drag(m_view, MouseButtons.Left, new Point(100, 100), new Point(150, 120), new Point(300, 150)); }
			finally { X11.Shift(m_view, false); }

			Assert.Equal(0.5 * (a.X + c.X), m_view.ViewArea.X, 3);
			Assert.Equal(0.5 * (a.Y + c.Y), m_view.ViewArea.Y, 3);
			double ratio = Math.Max(Math.Abs(c.X - a.X) / width, Math.Abs(c.Y - a.Y) / height);
			Assert.Equal(10000 * ratio, m_view.ViewArea.Scale, 6);
			Assert.True(ratio > 0.1 && ratio < 0.5, "the box's width decides: " + ratio);
		}

		// An arrow moves the view half its size toward that edge; Z zooms in, Shift+Z out; Esc ends
		// the tool the Tool menu started.
		[Fact]
		public void ArrowAndZKeysMoveAndZoomAndEscEndsTheTool()
		{
			PointF right = m_view.ScreenToSystem(m_view.Width, m_view.Height / 2);
			Key(Keys.Right);
			Assert.Equal(right.X, m_view.ViewArea.X, 3);
			Assert.Equal(right.Y, m_view.ViewArea.Y, 3);
			PointF top = m_view.ScreenToSystem(m_view.Width / 2, 0);
			Key(Keys.Up);
			Assert.Equal(top.Y, m_view.ViewArea.Y, 3);

			Key(Keys.Z);
			Assert.Equal(5000, m_view.ViewArea.Scale);
			Key(Keys.Shift | Keys.Z);
			Assert.Equal(10000, m_view.ViewArea.Scale);

			Item(Item(m_form.MainMenu.Items, "ツール(&T)", "Tool(&T)").DropDownItems, "計測(&M)", "Measure(&M)").PerformClick();
			Assert.IsType<MeasureOperationHanlder>(m_view.EventHandler);
			Key(Keys.Escape);
			Assert.Null(m_view.EventHandler);
		}

		// Zooms go no closer than 1/10.
		[Fact]
		public void ZoomStopsAtOneTenth()
		{
			m_view.ViewArea.Scale = 32;
			Key(Keys.Z);
			Assert.Equal(16, m_view.ViewArea.Scale);
			Key(Keys.Z);
			Assert.Equal(16, m_view.ViewArea.Scale);
		}

		private void DrawSkin(SkinItem skin, Bitmap bmp)
		{
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.White);
				skin.DrawSkin(g);
			}
		}

		// The zoom buttons zoom at the view's centre; the date label opens the calendar, whose
		// date becomes the view's time, and leaving the label hides it.
		[Fact]
		public void ZoomButtonsAndCalendarSkins()
		{
			SkinItem zoomUp = m_view.FindSkin(typeof(ZoomUpButtonSkin)), zoomOut = m_view.FindSkin(typeof(ZoomOutButtonSkin));
			Point up = new Point(zoomUp.Bounds.X + 20, zoomUp.Bounds.Y + 20);
			using (Bitmap bmp = new Bitmap(m_view.Width, m_view.Height))
			{
				DrawSkin(zoomUp, bmp);
				Assert.NotEqual(Color.White.ToArgb(), bmp.GetPixel(up.X, up.Y).ToArgb());	// the button can be seen
			}
			Click(m_view, MouseButtons.Left, up.X, up.Y);
			Assert.Equal(5000, m_view.ViewArea.Scale);
			Assert.Equal(503119, m_view.ViewArea.X, 1);
			Click(m_view, MouseButtons.Left, zoomOut.Bounds.X + 20, zoomOut.Bounds.Y + 20);
			Click(m_view, MouseButtons.Left, zoomOut.Bounds.X + 20, zoomOut.Bounds.Y + 20);
			Assert.Equal(20000, m_view.ViewArea.Scale);

			SkinItem date = m_view.FindSkin(typeof(DateSkin));
			using (Bitmap bmp = new Bitmap(m_view.Width, m_view.Height)) DrawSkin(date, bmp);
			Click(m_view, MouseButtons.Left, date.Bounds.X + 10, date.Bounds.Y + 10);
			MonthCalendar calendar = m_view.Controls.OfType<MonthCalendar>().Single();
			Assert.True(calendar.Visible);
			Assert.Equal(date.Bounds.Bottom, calendar.Top);
			calendar.SetDate(new DateTime(2020, 5, 17));
			Assert.Equal(new DateTime(2020, 5, 17), m_view.ViewArea.Time.Date);

			Raise(m_view, "OnMouseMove", Mouse(MouseButtons.None, 100, 300, 0));
			Assert.False(calendar.Visible);
			Assert.False(date.Captured);
		}

		// The position box's menu lists the usable systems, zones in submenus; a choice becomes
		// the system the box shows.
		[Fact]
		public void PositionBoxMenuSwitchesTheShownSystem()
		{
			SkinItem box = m_view.FindSkin(typeof(PositionBoxSkin));
			using (Bitmap bmp = new Bitmap(m_view.Width, m_view.Height)) DrawSkin(box, bmp);
			Click(m_view, MouseButtons.Left, box.Bounds.X + 5, box.Bounds.Y + 5);
			ContextMenuStrip menu = Field<ContextMenuStrip>(box, "m_positionMenu");
			Assert.True(menu.Visible);
			menu.Close();

			bool jp = GIS.IsLangJp;
			Assert.Equal(GeoCoord.EnumUsableCoords().Select(c => c.ToDisplayString(jp)), menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
			ToolStripMenuItem plane = menu.Items.OfType<ToolStripMenuItem>().First(i => ((GeoCoord)i.Tag).HaveZones && ((GeoCoord)i.Tag).IsAxisSwap);
			Assert.Equal(19, plane.DropDownItems.Count);
			ToolStripItem zone9 = plane.DropDownItems[8];
			zone9.PerformClick();
			GeoCoord shown = Field<GeoCoord>(box, "m_positionCoord");
			Assert.Same(zone9.Tag, shown);
			Assert.Equal(9, shown.Zone);
		}

		// The bar is the longest listed length under half the view; the centre line is a cross of
		// button-size arms at the centre.
		[Fact]
		public void ScaleBarAndCentreLineSkins()
		{
			double[] lengths = { 1, 5, 10, 50, 100, 250, 500, 1000, 5000, 10000, 20000, 50000, 100000, 200000, 500000, 1000000 };
			SkinItem bar = m_view.FindSkin(typeof(ScaleBarSkin));
			double meters = m_view.GetViewWidthByMeter();
			using (Bitmap bmp = new Bitmap(m_view.Width, m_view.Height)) DrawSkin(bar, bmp);
			double shown = bar.Bounds.Width * meters / m_view.Width;
			int i = Array.FindIndex(lengths, l => Math.Abs(l - shown) < l * 0.01 + meters / m_view.Width);
			Assert.True(i >= 0, "bar of " + shown + " m");
			Assert.True(bar.Bounds.Width < m_view.Width / 2.0);
			Assert.True(m_view.Width * lengths[i + 1] / meters >= m_view.Width / 2.0);
			Assert.Equal(m_view.Width - 4, bar.Bounds.Right);

			SkinItem line = m_view.FindSkin(typeof(GridLineSkin));
			int cx = m_view.Width / 2, cy = m_view.Height / 2;
			using (Bitmap bmp = new Bitmap(m_view.Width, m_view.Height))
			{
				DrawSkin(line, bmp);
				int arm = ButtonSize / 2;
				Assert.NotEqual(Color.White.ToArgb(), bmp.GetPixel(cx + arm - 4, cy).ToArgb());
				Assert.NotEqual(Color.White.ToArgb(), bmp.GetPixel(cx, cy - arm + 4).ToArgb());
				Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(cx + arm + 6, cy).ToArgb());
				line.Visible = false;
				try { DrawSkin(line, bmp); }
				finally { line.Visible = true; }
				Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(cx + arm - 4, cy).ToArgb());
			}
		}

		// The credit is drawn at the bottom left after a button's width, only when there is text;
		// a click on it opens only web addresses.
		[Fact]
		public void CreditSkinShowsTextAndIgnoresNonWebLinks()
		{
			MapCreditSkin credit = (MapCreditSkin)m_view.FindSkin(typeof(MapCreditSkin));
			credit.Bounds = new Rectangle();
			using (Bitmap bmp = new Bitmap(m_view.Width, m_view.Height))
			{
				credit.Text = "";
				DrawSkin(credit, bmp);
				Assert.True(credit.Bounds.IsEmpty);

				credit.Text = "Tiles";
				credit.Url = "file:///etc/hostname";
				DrawSkin(credit, bmp);
			}
			Assert.Equal(4 + ButtonSize, credit.Bounds.X);
			Assert.Equal(m_view.Height, credit.Bounds.Bottom);

			double scale = m_view.ViewArea.Scale, x = m_view.ViewArea.X;
			Click(m_view, MouseButtons.Left, credit.Bounds.X + 5, credit.Bounds.Y + 5);
			Assert.Equal(scale, m_view.ViewArea.Scale);
			Assert.Equal(x, m_view.ViewArea.X);
			credit.Text = "";
		}

		#endregion

		#region C13 map-set panel

		// The box hides the map, a click on the name makes it the current map, the pin marks it
		// to open at the next start, the legend dialog's OK writes the .gmi.
		[Fact]
		public void MapSetBoxNamePinAndLegendClicks()
		{
			MapSource lower = OpenSquares("lower");
			MapSource upper = OpenShape("upper", "P1", 1, new double[] { 139.745, 35.680 });
			Assert.Same(upper, GIS.Maps.Current);

			ClickNode(1, MapSourceNode.HitPlaces.CheckBox);
			Assert.False(lower.Visible);
			ClickNode(1, MapSourceNode.HitPlaces.CheckBox);
			Assert.True(lower.Visible);

			ClickNode(1, MapSourceNode.HitPlaces.NodeText);
			Assert.Same(lower, GIS.Maps.Current);

			ClickNode(1, MapSourceNode.HitPlaces.NodePin);
			Assert.True(lower.Pinned);
			Assert.False(upper.Pinned);
			ClickNode(1, MapSourceNode.HitPlaces.NodePin);
			Assert.False(lower.Pinned);

			Answer<LegendPropForm>(f => {
				((SizeSelectBox)f.Controls.Find("selectBoxPenWidth", true).Single()).SelectedSize = 3;
				((Button)f.Controls.Find("buttonOK", true).Single()).PerformClick();
			});
			ClickNode(1, MapSourceNode.HitPlaces.NodeLegend);
			Assert.Null(Dialogs.Error);
			Assert.Equal(3, lower.Layers.GetLayer(1).GetLegendByIndex(0).PenWidth);
			Assert.Equal(3, new GmiFile(lower.MapFile).Legend.PenWidth);
		}

		// Cancel leaves the layer as it was, though the dialog edited it in place.
		[Fact]
		public void CancelledLegendDialogRestoresTheLayer()
		{
			MapSource map = OpenSquares("areas");
			Answer<LegendPropForm>(f => {
				((SizeSelectBox)f.Controls.Find("selectBoxPenWidth", true).Single()).SelectedSize = 5;
				((Button)f.Controls.Find("buttonApply", true).Single()).PerformClick();
				((Button)f.Controls.Find("buttonCancel", true).Single()).PerformClick();
			});
			ClickNode(0, MapSourceNode.HitPlaces.NodeLegend);
			Assert.Null(Dialogs.Error);
			Assert.NotEqual(5, map.Layers.GetLayer(1).GetLegendByIndex(0).PenWidth);
			Assert.NotEqual(5, new GmiFile(map.MapFile).Legend.PenWidth);

			// the restored default brush style ("", filled) is kept through the .gmi
			Assert.Equal("", map.Layers.GetLayer(1).GetLegendByIndex(0).BrushStyle);
			map.SaveLegend();
			Assert.Equal("", new GmiFile(map.MapFile).Legend.BrushStyle);
		}

		// The current map dragged onto the lower half of another goes under it, onto the upper
		// half over it.
		[Fact]
		public void DraggingTheCurrentMapReordersTheMaps()
		{
			MapSource a = OpenSquares("a");
			MapSource b = OpenSquares("b");
			Assert.Equal(new[] { a.MapID, b.MapID }, Bindings());

			Point from = NodePart(0, MapSourceNode.HitPlaces.NodeText);
			int h = MapSourceNode.DefaultNodeHeight;
			Drag(MapSetPanel, MouseButtons.Left, Enumerable.Range(0, 8).Select(i => new Point(from.X, from.Y + i * 5)).Concat(new[] { new Point(from.X, h + h - 4) }).ToArray());
			Assert.Equal(new[] { b.MapID, a.MapID }, Bindings());

			// b is now the lower node; dragged onto the upper half of a it goes back over it
			Drag(MapSetPanel, MouseButtons.Left, Enumerable.Range(0, 8).Select(i => new Point(from.X, h + 17 - i * 3)).Concat(new[] { new Point(from.X, 3) }).ToArray());
			Assert.Equal(new[] { a.MapID, b.MapID }, Bindings());
		}

		[Fact]
		public void MapMenuMovesTheMapInTheOrder()
		{
			MapSource a = OpenSquares("a"), b = OpenSquares("b"), c = OpenSquares("c");
			Assert.Equal(new[] { a.MapID, b.MapID, c.MapID }, Bindings());
			MapMenu(0, "MapSourceMoveLower").PerformClick();	// c (top node) down by one
			Assert.Equal(new[] { a.MapID, c.MapID, b.MapID }, Bindings());
			MapMenu(2, "MapSourceMoveUpper").PerformClick();	// a (bottom node) up by one
			Assert.Equal(new[] { c.MapID, a.MapID, b.MapID }, Bindings());
			MapMenu(2, "MapSourceMoveFront").PerformClick();	// c to the front
			Assert.Equal(new[] { a.MapID, b.MapID, c.MapID }, Bindings());
			MapMenu(0, "MapSourceMoveBack").PerformClick();	// c to the back
			Assert.Equal(new[] { c.MapID, a.MapID, b.MapID }, Bindings());
		}

		// Set home view stores the view in the .gmi; Home view returns to it; Centre moves to the
		// middle of the map keeping the scale; View all shows the whole map.
		[Fact]
		public void MapMenuHomeCentreAndViewAll()
		{
			MapSource map = OpenSquares("areas");
			m_view.ViewArea.X = 503000; m_view.ViewArea.Y = 128400; m_view.ViewArea.Scale = 2500;
			m_view.Redraw();
			MapMenu(0, "MapSourceSetHomeView").PerformClick();
			ViewArea home = new GmiFile(map.MapFile).HomeView;
			Assert.Equal(503000, home.X, 1);
			Assert.Equal(2500, home.Scale, 3);

			MapMenu(0, "MapSourceViewCenter").PerformClick();
			Assert.Equal(0.5 * (map.MapBounds[0] + map.MapBounds[2]), m_view.ViewArea.X, 6);
			Assert.Equal(0.5 * (map.MapBounds[1] + map.MapBounds[3]), m_view.ViewArea.Y, 6);
			Assert.Equal(2500, m_view.ViewArea.Scale);

			MapMenu(0, "MapSourceViewAll").PerformClick();
			double[] view = LanvinexMath.GetBounds(4, m_view.GetViewBounds());
			Assert.True(view[0] < map.MapBounds[0] && view[1] < map.MapBounds[1] && view[2] > map.MapBounds[2] && view[3] > map.MapBounds[3]);

			MapMenu(0, "MapSourceHomeView").PerformClick();
			Assert.Equal(503000, m_view.ViewArea.X, 1);
			Assert.Equal(128400, m_view.ViewArea.Y, 1);
			Assert.Equal(2500, m_view.ViewArea.Scale, 3);
		}

		// Close on an edited map asks to save; No closes it and leaves the file as it was.
		[Fact]
		public void ClosingAnEditedMapAsksToSave()
		{
			MapSource map = OpenSquares("areas");
			long size = new FileInfo(map.MapFile).Length;
			GeoPolygon pg = new GeoPolygon();
			pg.AddPoints(5, Square(139.760, 35.681, 0.004));
			Assert.NotNull(map.AddGeoObject(pg));

			string question = null;
			AnswerMessageBox(false, t => question = t);
			MapMenu(0, "MapSourceClose").PerformClick();
			Assert.Null(Dialogs.Error);
			Assert.Equal(GIS.IsLangJp ? "地図データは変更されています。保存しますか？" : "Map data was modified. Do you want to save it?", question);
			Assert.Null(GIS.Maps.GetByMapID(map.MapID));
			Assert.DoesNotContain(map.MapID, Bindings());
			Assert.Equal(MapSourceNode.HitPlaces.NotHit, NodeHit(NodePart(0, MapSourceNode.HitPlaces.NodeText)));
			Assert.Equal(size, new FileInfo(map.MapFile).Length);
		}

		// Yes and then Cancel in the save dialog keeps the map open.
		[Fact]
		public void CancelledSaveKeepsTheEditedMapOpen()
		{
			MapSource map = OpenSquares("areas");
			map.DeleteGeoObject(FirstObject(map));
			AnswerMessageBox(true, t => AnswerFileDialog(null));
			MapMenu(0, "MapSourceClose").PerformClick();
			Assert.Null(Dialogs.Error);
			Assert.Same(map, GIS.Maps.GetByMapID(map.MapID));
			Assert.True(map.MapState.IsEdited);
		}

		private static GeoObjID FirstObject(MapSource map)
		{
			GeoSearchLayer sl = new GeoSearchLayer();
			sl.Layers.Add(1);
			map.Search(sl);
			return (GeoObjID)sl.Results[0];
		}

		// Change map coord: the coordinate system chosen in the wizard goes into the .gmi and the
		// map is placed by it.
		[Fact]
		public void MapMenuChangesTheMapCoordinates()
		{
			MapSource map = OpenSquares("areas");
			double[] before = (double[])map.MapBounds.Clone();
			Answer<ImportShapeWizardForm>(f => {
				((Button)f.Controls.Find("buttonSelectScenarioSpecifyCoord", true).Single()).PerformClick();
				((Button)f.Controls.Find("buttonSelectCoordTokyoDatum", true).Single()).PerformClick();
			});
			MapMenu(0, "MapSourceChangeCoord").PerformClick();
			Assert.Null(Dialogs.Error);
			Assert.Equal(GeoCoordTypes.TokyoDatum, new GmiFile(map.MapFile).MapCoord.Coord);

			// the Tokyo datum lies about 12" north-west of JGD2000 here
			double[] after = FirstObjectBounds(map);
			Assert.InRange(after[1] - before[1], 10, 14);
			Assert.InRange(before[0] - after[0], 10, 14);
		}

		private static double[] FirstObjectBounds(MapSource map)
		{
			GeoSearchLayer sl = new GeoSearchLayer();
			sl.Layers.Add(1);
			map.Search(sl);
			return sl.Results.Cast<GeoObjID>().Select(id => map.GetGeoObject(id).Bounds)
				.Aggregate((p, q) => new[] { Math.Min(p[0], q[0]), Math.Min(p[1], q[1]), Math.Max(p[2], q[2]), Math.Max(p[3], q[3]) });
		}

		// Save and Create new map are offered only with the extension: a new polygon map is bound
		// and current, and Save writes it where the dialog says.
		[Fact]
		public void SaveAndNewMapOnlyWithTheExtension()
		{
			OpenSquares("areas");
			Assert.False(MapMenu(0, "MapSourceSave").Available);
			ContextMenuStrip empty = Field<ContextMenuStrip>(m_mapSet, "contextMenu");
			Click(MapSetPanel, MouseButtons.Right, 100, 300);
			empty.Close();
			ToolStripMenuItem newMap = Items(empty.Items).Single(i => i.Name == "NewMapFile");
			Assert.False(newMap.Available);

			GIS.IsExtension = true;
			try
			{
				m_mapSet.UpdateContents();
				Assert.True(MapMenu(0, "MapSourceSave").Available);
				Click(MapSetPanel, MouseButtons.Right, 100, 300);
				empty.Close();
				Assert.True(newMap.Available);

				Items(newMap.DropDownItems).Single(i => i.Name == "NewShpPolygonFile").PerformClick();
				MapSource created = GIS.Maps.Current;
				m_maps.Add(created);
				Assert.IsType<ShpMapSource>(created);
				Assert.True(created.MapState.IsNewFile);
				Assert.Equal(created.MapID, Bindings().Last());

				GeoPolygon pg = new GeoPolygon();
				pg.AddPoints(5, Square(139.760, 35.681, 0.004));
				Assert.NotNull(created.AddGeoObject(pg));
				string path = Path.Combine(m_dir, "new.shp");
				AnswerFileDialog(path);
				MapMenu(0, "MapSourceSave").PerformClick();
				Assert.Null(Dialogs.Error);
				Assert.True(File.Exists(path));
				Assert.Equal(path, created.MapFile);
				Assert.False(created.MapState.IsNewFile || created.MapState.IsEdited);
				Assert.Equal(path, GIS.RecentMapFiles[0]);
			}
			finally
			{
				GIS.IsExtension = false;
			}
		}

		#endregion

		#region C14 attribute search

		private AttrSearchFormBase SearchAll(MapSource map)
		{
			ClickNode(0, MapSourceNode.HitPlaces.NodeOpe);
			ContextMenuStrip ope = map.GetContentsOperationMenu();
			Assert.True(ope.Visible);
			ope.Close();
			ope.Items[0].PerformClick();	// Search attribute
			AttrSearchFormBase form = Application.OpenForms.OfType<AttrSearchFormBase>().Last();
			AttrSearchCtrl ctrl = form.ContentsPanel.Controls.OfType<AttrSearchCtrl>().Single();
			((Button)ctrl.Controls["buttonSearch"]).PerformClick();
			return form;
		}

		private static DataGridViewRow Row(AttrSearchFormBase form, string name)
		{
			return form.dataGridView.Rows.Cast<DataGridViewRow>().Single(r => Convert.ToString(r.Cells["NAME"].Value).Trim() == name);
		}

		// A selected row's object is highlighted in a darker shade of the map's legend; a double
		// click on its row header centres the map on it.
		[Fact]
		public void SelectedResultIsHighlightedAndDoubleClickCentresIt()
		{
			MapSource map = OpenSquares("areas");
			AttrSearchFormBase form = SearchAll(map);
			Assert.Equal(3, form.dataGridView.Rows.Count);

			DataGridViewRow beta = Row(form, "Beta");
			form.dataGridView.ClearSelection();
			beta.Selected = true;
			SelectBuffer buffer = map.SelectBuffers.GetBufferNames().Select(n => map.SelectBuffers[n]).Single(s => s.Items.Count > 0);
			GeoObjID id = new GeoObjID(Convert.ToInt64(beta.Cells["ObjID"].Value));
			Assert.Equal(id.ID64, ((GeoObjID)buffer.Items[0]).ID64);
			GeoLegend legend = map.Layers.GetLayer(1).GetLegendByIndex(0);
			Assert.Equal(legend.PenWidth + 1, buffer.Legend.PenWidth);
			Assert.Equal(Math.Max(legend.BrushColor.B - 32, 0), buffer.Legend.BrushColor.B);

			Rectangle header = form.dataGridView.GetCellDisplayRectangle(-1, beta.Index, false);
			Raise(form.dataGridView, "OnMouseDoubleClick", Mouse(MouseButtons.Left, header.X + 5, header.Y + 5, 2));
			double[] b = map.GetGeoObject(id).Bounds;
			Point centre = m_view.SystemToScreen((b[0] + b[2]) / 2, (b[1] + b[3]) / 2);
			Assert.InRange(centre.X, m_view.Width / 2 - 1, m_view.Width / 2 + 1);
			Assert.InRange(centre.Y, m_view.Height / 2 - 1, m_view.Height / 2 + 1);

			// Closing the window takes its buffer's layer out of the map.
			((Button)form.Controls.Find("buttonClose", true).Single()).PerformClick();
			Assert.Equal(0, map.Layers.Root.GetChildByName("Work").ChildCount);
		}

		private string ExportCsv(AttrSearchFormBase form, bool header, bool lineNumbers, bool hidden, bool selectedOnly)
		{
			string csv = Path.Combine(m_dir, "out.txt");
			Answer<ExportCsvStyleSelectForm>(f => {
				((CheckBox)f.Controls.Find("checkBoxExportHeaderLine", true).Single()).Checked = header;
				((CheckBox)f.Controls.Find("checkBoxExportLineNumber", true).Single()).Checked = lineNumbers;
				((CheckBox)f.Controls.Find("checkBoxExportHideFields", true).Single()).Checked = hidden;
				((CheckBox)f.Controls.Find("checkBoxExportSelectedRowsOnly", true).Single()).Checked = selectedOnly;
				AnswerFileDialog(csv);
				((Button)f.Controls.Find("buttonOK", true).Single()).PerformClick();
			});
			((Button)form.Controls.Find("buttonExportCSV", true).Single()).PerformClick();
			Assert.Null(Dialogs.Error);
			return File.ReadAllText(csv + ".csv", GIS.Localizer.CurrentEncoding);
		}

		// The options choose the header, line numbers, hidden columns and selected rows only.
		[Fact]
		public void CsvExportWritesTheChosenRowsAndColumns()
		{
			MapSource map = OpenSquares("areas");
			AttrSearchFormBase form = SearchAll(map);
			form.dataGridView.ClearSelection();
			Row(form, "Gamma").Selected = true;
			string id = Convert.ToString(Row(form, "Gamma").Cells["ObjID"].Value);

			string all = ExportCsv(form, true, true, true, true);
			Assert.Equal("\"No\",\"NAME\",\"AREA\",\"ObjID\"\r\n\"1\",\"Gamma\",\"300\",\"" + id + "\"\r\n", all.Replace(Environment.NewLine, "\r\n").TrimStart('\uFEFF'));

			string plain = ExportCsv(form, false, false, false, false);
			string[] lines = plain.TrimStart('\uFEFF').Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			Assert.Equal(new[] { "\"Alpha\",\"100\"", "\"Beta\",\"200\"", "\"Gamma\",\"300\"" }, lines.OrderBy(l => l));
		}

		#endregion

		#region C16 File menu

		[Fact]
		public void CloseAllClosesEveryMap()
		{
			MapSource a = OpenSquares("a"), b = OpenSquares("b");
			FileMenu("全て閉じる(&C)", "Close All(&C)").PerformClick();
			Assert.Equal(0, m_view.BindingMapCount);
			Assert.Equal(0, GIS.Maps.Count);
			Assert.Null(GIS.Maps.Current);
			Assert.Equal(MapSourceNode.HitPlaces.NotHit, NodeHit(NodePart(0, MapSourceNode.HitPlaces.NodeText)));
		}

		// Whether a click there would still reach a node: a right click on empty space opens the
		// panel's own menu.
		private MapSourceNode.HitPlaces NodeHit(Point p)
		{
			ContextMenuStrip empty = Field<ContextMenuStrip>(m_mapSet, "contextMenu");
			Click(MapSetPanel, MouseButtons.Right, p.X, p.Y);
			bool shown = empty.Visible;
			empty.Close();
			return shown ? MapSourceNode.HitPlaces.NotHit : MapSourceNode.HitPlaces.NodeText;
		}

		// A recent file listed in File > Recent Files opens and is bound to the view.
		[Fact]
		public void RecentFileEntryOpensTheFile()
		{
			MapSource map = OpenSquares("areas");
			string path = map.MapFile;
			m_view.RemoveMapSource(map.MapID);
			GIS.Maps.CloseMapSourceByMapID(map.MapID);
			m_maps.Clear();
			GIS.AddRecentFile(path);

			MenuStrip menu = new MenuStrip();
			new CyvaNia.StdAppWorks().InitializeMenu(menu);
			ToolStripMenuItem recent = Item(Item(menu.Items, "ファイル(&F)", "File(&F)").DropDownItems, "最近使ったファイル(&R)", "Recent Files(&R)");
			recent.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == path).PerformClick();

			MapSource opened = GIS.Maps.Current;
			m_maps.Add(opened);
			Assert.Equal(path, opened.MapFile);
			Assert.Equal(new[] { opened.MapID }, Bindings());
		}

		// The newest file comes first, a file added again moves to the front, and 16 are kept.
		[Fact]
		public void RecentFilesKeepSixteenNewestFirst()
		{
			GIS.AppConfig.Update("RecentFiles", "");
			for (int i = 0; i < 17; i++)
				GIS.AddRecentFile("/maps/m" + i + ".shp");
			string[] files = GIS.RecentMapFiles;
			Assert.Equal(16, files.Length);
			Assert.Equal("/maps/m16.shp", files[0]);
			Assert.Equal("/maps/m1.shp", files[15]);

			GIS.AddRecentFile("/maps/m5.shp");
			files = GIS.RecentMapFiles;
			Assert.Equal(16, files.Length);
			Assert.Equal("/maps/m5.shp", files[0]);
			Assert.Equal("/maps/m16.shp", files[1]);
			Assert.Single(files, "/maps/m5.shp");
		}

		#endregion
	}
}
