using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

using AlnoRex;
using AlnoRex.DataConvert.DEM;
using AlnoRex.StdCtrls;
using MiroNor;
using MiroNor.TerrainView;
using Point = System.Drawing.Point;

namespace AlnoRex.Tests
{
	// Plug-in 006: the 3D terrain view (jobs T1–T5), driven through the plug-in's 3D button, the
	// view's own mouse handlers and its skins, over one minute cell of heights the test writes.
	public class MiroNorTests : IDisposable
	{
		// The cell E138°12' N36°06' (system coordinates are seconds of arc); the map sits inside
		// its middle cell of heights, column 30 and row 30 from the south.
		private const int LonSec = 138 * 3600 + 12 * 60, LatSec = 36 * 3600 + 6 * 60;
		private const double TargetLon = (LonSec + 30.5) / 3600.0, TargetLat = (LatSec + 30.5) / 3600.0;
		private readonly MapView m_map;
		private readonly TerrainView m_view;
		private readonly string m_gdx;

		public MiroNorTests()
		{
			// the terrain view makes its graphics device when it is first shown inside the form
			TestApp.Start();
			m_map = MapView.ActiveMapView;
			m_gdx = WriteGdx();
			Assert.True(new AppWorksMain().Initialize());
			m_view = TerrainView.ActiveView;
		}

		public void Dispose()
		{
			foreach (SkinItem s in m_map.Skins.OfType<MiroNor.MapView.G3DButtonSkin>().ToList())
				m_map.Skins.Remove(s);
			m_view.Dispose();
			m_map.Visible = true;
			File.Delete(m_gdx);
		}

		private static double Height(int col, int row)
		{
			return 300 + 4 * col + 2.5 * row + (col * row) % 7;
		}

		// 60 x 60 heights, one a second, where DemBase looks for the cell's .gdx file.
		private static string WriteGdx()
		{
			string dir = Path.Combine(GIS.ModulePath, "BaseMaps", "JpGround10", "E138N36");
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, "E13812N3606M.gdx");
			GroundFileWriter w = new GroundFileWriter(file);
			w.Header.Xmin = LonSec;
			w.Header.Xmax = LonSec + 60;
			w.Header.Ymin = LatSec;
			w.Header.Ymax = LatSec + 60;
			for (int row = 0; row < 60; row++)
				w.WriteRow(Enumerable.Range(0, 60).Select(col => Height(col, row)).ToArray());
			w.Close();
			return file;
		}

		private void Paint()
		{
			m_view.Refresh();
			Application.DoEvents();
		}

		// The plug-in's 3D button on the map view.
		private void Press3D()
		{
			m_map.ViewArea.X = TargetLon * 3600;
			m_map.ViewArea.Y = TargetLat * 3600;
			m_map.Skins.OfType<MiroNor.MapView.G3DButtonSkin>().Single().OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
			Paint();
		}

		// The view's mouse handlers, as its window calls them.
		private void Mouse(string handler, MouseButtons button, int x, int y, int delta = 0)
		{
			typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(m_view, new object[] { new MouseEventArgs(button, 1, x, y, delta) });
		}

		private void Click(Type skinType)
		{
			Microsoft.Xna.Framework.Rectangle b = m_view.FindSkin(skinType).Bounds;
			Mouse("OnMouseDown", MouseButtons.Left, b.X + b.Width / 2, b.Y + b.Height / 2);
			Mouse("OnMouseUp", MouseButtons.Left, b.X + b.Width / 2, b.Y + b.Height / 2);
		}

		private IList Tiles()
		{
			return (IList)typeof(TerrainView).GetField("m_tiles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_view);
		}

		private static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name).GetValue(o);
		}

		// Tiles are built on a worker thread and taken onto the device by the next paint.
		private void WaitTiles()
		{
			for (int i = 0; i < 600 && !(Tiles().Count > 0 && Tiles().Cast<object>().All(t => Field<VertexBuffer>(t, "VB") != null)); i++)
			{
				Thread.Sleep(50);
				Paint();
			}
		}

		private double[] LonLatHeight(Vector3 world)
		{
			double lon = 0, lat = 0, height = 0;
			m_view.WorldToLatLon(world, ref lon, ref lat, ref height);
			return new[] { lon, lat, height };
		}

		[Fact]
		public void The3DButtonShowsTheTerrainAtTheMapsPosition()
		{
			Press3D();

			Assert.False(m_map.Visible);
			Assert.True(m_view.Visible);
			Assert.Equal(TargetLon, m_view.GetCameraTargetLon(), 9);
			Assert.Equal(TargetLat, m_view.GetCameraTargetLat(), 9);
			Assert.Equal(new Vector3(0, 45, 200), m_view.CameraAngle);
			// the target stands 2 m over the ground of the .gdx; the camera looks at it from 200 m
			double ground = DemBase.GetHeight(TargetLon * 3600, TargetLat * 3600, DemBase.CalcHeightModes.Simple);
			Assert.Equal(Height(30, 29), ground);
			Assert.InRange(LonLatHeight(m_view.CameraTarget)[2], ground + 1, ground + 3);
			Assert.InRange(Vector3.Distance(m_view.CameraPosition, m_view.CameraTarget) * 10000, 199, 201);
			Assert.Equal(6, m_view.Skins.Count);
		}

		[Fact]
		public void TerrainTilesTakeTheGdxHeightsAndTheMapAsTexture()
		{
			Press3D();
			WaitTiles();

			// the target's cell split 5 x 5 (no neighbouring cell has a .gdx)
			IList tiles = Tiles();
			Assert.Equal(25, tiles.Count);
			object tile = tiles.Cast<object>().Single(t => Field<string>(t, "GridID") == "E13812N3606M:01:03");
			VertexPositionNormalTexture[] verts = new VertexPositionNormalTexture[31 * 31];
			Field<VertexBuffer>(tile, "VB").GetData(verts);

			// vertex 10 of row 20 (rows run from the north edge) of the 12" x 12" tile at (12", 36")
			double lon = (LonSec + 12 + 4) / 3600.0, lat = (LatSec + 48 - 8) / 3600.0;
			double[] v = LonLatHeight(verts[20 * 31 + 10].Position);
			Assert.InRange(v[0], lon - 1e-5, lon + 1e-5);
			Assert.InRange(v[1], lat - 1e-5, lat + 1e-5);
			double expected = DemBase.GetHeight(lon * 3600, lat * 3600, DemBase.CalcHeightModes.Detail);
			Assert.InRange(expected, 400, 430);
			Assert.InRange(v[2], expected - 1, expected + 1);
			// the map drawn over the tile is its texture
			Assert.Equal(512, Field<Texture2D>(tile, "Texture").Width);
		}

		[Fact]
		public void DragWheelAndZoomSkinsMoveTheCamera()
		{
			Press3D();

			// each zoom step is a fifth of the reach; the wheel zooms once every two notches
			Click(typeof(ZoomUpButtonSkin3D));
			Assert.Equal(160f, m_view.CameraAngle.Z, 3);
			Click(typeof(ZoomOutButtonSkin3D));
			Assert.Equal(192f, m_view.CameraAngle.Z, 3);
			Mouse("OnMouseWheel", MouseButtons.None, 10, 10, 120);
			Assert.Equal(192f, m_view.CameraAngle.Z, 3);
			Mouse("OnMouseWheel", MouseButtons.None, 10, 10, 120);
			Assert.Equal(153.6f, m_view.CameraAngle.Z, 3);
			Paint();

			// dragging 50 px east: the ground under the cursor follows it across the screen
			Vector3 ground = m_view.CameraTarget;
			Point centre = m_view.WorldToScreen(ground);
			Mouse("OnMouseDown", MouseButtons.Left, centre.X, centre.Y);
			Mouse("OnMouseMove", MouseButtons.Left, centre.X + 6, centre.Y);
			Mouse("OnMouseMove", MouseButtons.Left, centre.X + 56, centre.Y);
			Mouse("OnMouseUp", MouseButtons.Left, centre.X + 56, centre.Y);
			Assert.True(m_view.GetCameraTargetLon() < TargetLon);
			Assert.Equal(TargetLat, m_view.GetCameraTargetLat(), 9);
			Paint();
			Point moved = m_view.WorldToScreen(ground);
			Assert.InRange(moved.X, centre.X + 45, centre.X + 55);
		}

		[Fact]
		public void DraggingInTheBottomFifthTurnsTheCameraAroundTheTarget()
		{
			Press3D();

			int y = m_view.Height - 5;
			Mouse("OnMouseDown", MouseButtons.Left, 100, y);
			Mouse("OnMouseMove", MouseButtons.Left, 110, y);
			Mouse("OnMouseMove", MouseButtons.Left, 130, y);
			Mouse("OnMouseUp", MouseButtons.Left, 130, y);
			Assert.True(m_view.CameraAngle.X < 0);
			Assert.Equal(45f, m_view.CameraAngle.Y);
			Assert.Equal(TargetLon, m_view.GetCameraTargetLon(), 9);
		}

		[Fact]
		public void ZoomStopsAtTheNearestReach()
		{
			Press3D();
			for (int i = 0; i < 20; i++) m_view.ZoomView(true);
			Assert.Equal(10f, m_view.CameraAngle.Z);
		}

		[Fact]
		public void The2DButtonReturnsToTheMapAtTheCameraTarget()
		{
			m_map.ViewArea.Scale = 5000;
			int width = m_map.Renderer.Width, height = m_map.Renderer.Height;
			Press3D();
			m_view.MoveCameraTarget(0.001, -0.002);
			Paint();
			WaitTiles();

			Click(typeof(G3DButtonSkin));
			Assert.True(m_map.Visible);
			Assert.False(m_view.Visible);
			Assert.Equal((TargetLon + 0.001) * 3600, m_map.ViewArea.X, 6);
			Assert.Equal((TargetLat - 0.002) * 3600, m_map.ViewArea.Y, 6);
			// the tiles' textures are drawn through the map's renderer, which keeps its own size and scale
			Assert.Equal(5000, m_map.ViewArea.Scale);
			Assert.Equal(width, m_map.Renderer.Width);
			Assert.Equal(height, m_map.Renderer.Height);
			Assert.Empty(Tiles());

			// 3D and back again without moving: the map keeps its own projection, not the last tile's
			m_map.Skins.OfType<MiroNor.MapView.G3DButtonSkin>().Single().OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
			Paint();
			WaitTiles();
			Click(typeof(G3DButtonSkin));
			Assert.Equal(width / (double)m_map.Renderer.ScreenDPI * 0.0254 * 5000, m_map.Renderer.RealWidth, 3);
		}

		[Fact]
		public void OverlaysSitAtTheirCornersAndTheInformationBoxShowsTheTilesMemory()
		{
			Press3D();
			WaitTiles();
			Paint();

			// position box at the top left, four rows: coordinate system, longitude, latitude, altitude
			SkinItem3D position = m_view.FindSkin(typeof(PositionBoxSkin3D));
			Assert.Equal(4, position.Bounds.X);
			Assert.Equal(4, position.Bounds.Y);
			int row = (int)(m_map.CreateGraphics().MeasureString("A", m_view.Font).Height + 0.5 + 4);
			Assert.Equal(2 * 4 + 4 * row, position.Bounds.Height);
			// clicking it opens the coordinate menu just under it; an item there changes the coordinate system
			Click(typeof(PositionBoxSkin3D));
			ContextMenuStrip menu = (ContextMenuStrip)typeof(PositionBoxSkin3D).GetField("m_menu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(position);
			Assert.True(menu.Visible);
			Assert.Equal(m_view.PointToScreen(new Point(4, 4 + position.Bounds.Height)), menu.Bounds.Location);
			menu.Close();
			FieldInfo coord = typeof(PositionBoxSkin3D).GetField("m_coord", BindingFlags.NonPublic | BindingFlags.Instance);
			ToolStripMenuItem item = menu.Items.OfType<ToolStripMenuItem>().First(i => i.Tag != coord.GetValue(position));
			item.PerformClick();
			Assert.Same(item.Tag, coord.GetValue(position));
			// bearing mark at the top right
			SkinItem3D bearing = m_view.FindSkin(typeof(BearingMarkSkin3D));
			Assert.Equal(new Microsoft.Xna.Framework.Rectangle(m_view.Width - 48 - 4, 4, 48, 48), bearing.Bounds);
			// information box: 25 textures of 512 x 512 x 4 bytes and 25 x 961 vertices of 32 bytes
			Assert.Equal(new[] { "Using Memory : 26[MB]" }, InformationBox3D.Messages);
		}
	}
}
