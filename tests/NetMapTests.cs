using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AlnoRex;
using AlnoRex.StdCtrls;
using AlnoRex.WMS;
using Xunit;

namespace AlnoRex.Tests
{
	// The local map server stand-in (stubs/mapserver/mapserver.py) on the port the shipped
	// NetMap/WebMapDefs.xml and RemoteMaps.ini name. Started here unless one already listens there,
	// and stopped again with the tile loader's threads.
	public class MapServerFixture : IDisposable
	{
		public const int Port = 8765;
		public readonly string CacheDir = Path.Combine(Path.GetTempPath(), "NetMapTests_" + Guid.NewGuid().ToString("N"));
		private Process m_server = null;

		public MapServerFixture()
		{
			if (Listening()) return;
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (dir != null && !File.Exists(Path.Combine(dir, "stubs", "mapserver", "mapserver.py")))
				dir = Path.GetDirectoryName(dir);
			Assert.NotNull(dir);
			ProcessStartInfo psi = new ProcessStartInfo("python3",
				"\"" + Path.Combine(dir, "stubs", "mapserver", "mapserver.py") + "\" " + Port);
			psi.UseShellExecute = false;
			m_server = Process.Start(psi);
			for (int i = 0; i < 100 && !Listening(); i++)
				Thread.Sleep(100);
			Assert.True(Listening(), "map server stand-in did not start");
		}

		private static bool Listening()
		{
			try
			{
				using (TcpClient c = new TcpClient())
				{
					c.Connect("127.0.0.1", Port);
					return true;
				}
			}
			catch (SocketException)
			{
				return false;
			}
		}

		public void Dispose()
		{
			// What GIS.Dispose does at exit for the tile threads: the loader's workers and the
			// thread MapTile starts on first use.
			if (MapTileLoader.IsAlive)
				MapTileLoader.Stop();
			foreach (GIS.SystemDispose sd in GIS.SystemDisposers.Where(d => d.Method.DeclaringType == typeof(MapTile)).ToList())
			{
				sd();
				GIS.SystemDisposers.Remove(sd);
			}
			if (m_server != null)
			{
				m_server.Kill();
				m_server.WaitForExit();
				m_server.Dispose();
			}
			if (Directory.Exists(CacheDir))
				Directory.Delete(CacheDir, true);
		}
	}

	// Web tile maps (NetMapSource, MapTileLoader) and remote WMS maps (WebMapService,
	// WmsMapSource) against the stand-in, through the shipped settings files.
	public class NetMapTests : IClassFixture<MapServerFixture>, IDisposable
	{
		private readonly string m_dir;	// the tile cache, kept until the loader stops
		private readonly List<MapSource> m_maps = new List<MapSource>();

		public NetMapTests(MapServerFixture server)
		{
			m_dir = server.CacheDir;
			// The main form initializes GIS and holds the active map view.
			TestApp.Start();
			// The main view and its credit skin (a view another test made and disposed takes the
			// shared credit skin with it).
			MapView.ActiveMapView = GrmMainForm.MainForm.MapView;
			MapCreditSkin.TheMapCreditSkin = MapView.ActiveMapView.Skins.OfType<MapCreditSkin>().First();
			// Tiles are cached under the tests' own folder.
			if (!MapTileLoader.IsAlive)
				Assert.True(MapTileLoader.Start());
			MapTileLoader.CacheFolder = m_dir;
		}

		public void Dispose()
		{
			foreach (MapSource ms in m_maps)
				GIS.Maps.CloseMapSourceByMapID(ms.MapID);
		}

		// The stand-in's tile background, kept at tile pixel (5,5): see the top of mapserver.py.
		private static Color TileColor(int z, int x, int y)
		{
			return Color.FromArgb(128 + (x * 37) % 128, 128 + (y * 37) % 128, 128 + (z * 23) % 128);
		}

		private static int TileX(double lon, int z)
		{
			return (int)Math.Floor((lon + 180.0) / 360.0 * (1 << z));
		}

		private static int TileY(double lat, int z)
		{
			double r = lat * Math.PI / 180.0;
			return (int)Math.Floor((1.0 - Math.Log(Math.Tan(r) + 1.0 / Math.Cos(r)) / Math.PI) / 2.0 * (1 << z));
		}

		// Asks the loader for a tile until the download has landed in the cache.
		private static Bitmap WaitTile(string map, int z, int x, int y)
		{
			for (int i = 0; i < 100; i++)
			{
				Bitmap bmp = MapTileLoader.GetNetTileImage(map, z, x, y);
				if (bmp != null) return bmp;
				Thread.Sleep(100);
			}
			throw new TimeoutException("tile " + map + " " + z + "/" + x + "/" + y);
		}

		// A view centred on Tokyo; its renderer gets the view's screen parameters.
		private static MapView TokyoView(double scale)
		{
			MapView view = MapView.ActiveMapView;
			view.ViewArea.X = 139.767 * 3600;
			view.ViewArea.Y = 35.681 * 3600;
			view.ViewArea.Scale = scale;
			view.Redraw();
			return view;
		}

		private NetMapSource OpenNetMap(string name)
		{
			NetMapSource ms = new NetMapSource();
			Assert.True(ms.Open(name, null) >= 0);
			GIS.Maps.Add(ms);
			m_maps.Add(ms);
			return ms;
		}

		[Fact]
		public void BaseMapDrawsTheViewsTilesFromTheCache()
		{
			MapView view = TokyoView(20000);
			NetMapSource ms = OpenNetMap("LocalTiles");

			// The zoom is the one whose tile width is nearest 256 pixels of the view.
			double t = Math.Abs(view.ScreenToSystem(256, 0).X - view.ScreenToSystem(0, 0).X) / 3600;
			int z = Enumerable.Range(1, 18).OrderBy(k => Math.Abs(360.0 / (1 << k) - t)).First();
			int x = TileX(139.767, z), y = TileY(35.681, z);
			string centre = Path.Combine(m_dir, "tiles", z.ToString(), x.ToString(), y + ".png");

			Color bg = TileColor(z, x, y);
			int hits = 0;
			using (Bitmap bmp = new Bitmap(view.Renderer.Width, view.Renderer.Height))
			{
				for (int i = 0; i < 100 && hits == 0; i++)
				{
					using (Graphics g = Graphics.FromImage(bmp))
					{
						g.Clear(Color.White);
						ms.Draw(view.Renderer, g, null);
					}
					if (File.Exists(centre))
					{
						for (int px = 0; px < bmp.Width; px += 2)
							for (int py = 0; py < bmp.Height; py += 2)
								if (bmp.GetPixel(px, py).ToArgb() == bg.ToArgb()) hits++;
					}
					if (hits == 0) Thread.Sleep(100);
				}
			}
			Assert.True(File.Exists(centre), centre);
			Assert.True(hits > 100, "centre tile drawn: " + hits);
			Assert.False(Directory.Exists(Path.Combine(m_dir, "tiles", (z - 1).ToString())));
			Assert.False(Directory.Exists(Path.Combine(m_dir, "tiles", (z + 1).ToString())));
			using (Bitmap tile = new Bitmap(centre))
				Assert.Equal(bg.ToArgb(), tile.GetPixel(5, 5).ToArgb());
			Assert.Equal("Local map server stand-in LocalTiles", MapCreditSkin.TheMapCreditSkin.Text);
			Assert.Equal("http://127.0.0.1:8765/", MapCreditSkin.TheMapCreditSkin.Url);
		}

		[Fact]
		public void DownloadJobListsTheViewsTileUrlsFromItsZoomToTheMaximum()
		{
			MapView view = TokyoView(20000);
			NetMapSource ms = OpenNetMap("LocalTiles");
			string jobs = Path.Combine(GIS.ModulePath, "NetMap", "Jobs");
			string[] before = Directory.Exists(jobs) ? Directory.GetFiles(jobs) : new string[0];

			ms.GetContentsOperationMenu().Items[0].PerformClick();	// Download map tiles in view

			string[] made = Directory.GetFiles(jobs).Except(before).OrderBy(f => f).ToArray();
			try
			{
				Assert.NotEmpty(made);
				string[] lines = made.SelectMany(f => File.ReadAllLines(f)).ToArray();
				Assert.Equal("JobName=LocalTiles", lines[0]);
				Assert.Equal("CacheFolder=" + m_dir, lines[1]);
				string[] urls = lines.Where(l => l.StartsWith("URL=")).Select(l => l.Substring(4)).ToArray();
				double t = Math.Abs(view.ScreenToSystem(256, 0).X - view.ScreenToSystem(0, 0).X) / 3600;
				int z = Enumerable.Range(1, 18).OrderBy(k => Math.Abs(360.0 / (1 << k) - t)).First();
				for (int k = z; k <= 18; k++)
					Assert.Contains(string.Format("http://127.0.0.1:8765/tiles/{0}/{1}/{2}.png", k, TileX(139.767, k), TileY(35.681, k)), urls);
				Assert.DoesNotContain(urls, u => u.StartsWith(string.Format("http://127.0.0.1:8765/tiles/{0}/", z - 1)));
				int x = TileX(139.767, 18), y = TileY(35.681, 18);
				using (Bitmap tile = WaitTile("LocalTiles", 18, x, y))	// the deepest listed zoom is served
					Assert.Equal(TileColor(18, x, y).ToArgb(), tile.GetPixel(5, 5).ToArgb());
			}
			finally
			{
				foreach (string f in made) File.Delete(f);
			}
		}

		// TMS counts rows from the south: the URL and the cache carry the flipped row, the picture
		// is the same place; tiles outside the map's bounds are not asked for.
		[Fact]
		public void TmsMapFlipsTheRowAndKeepsToItsBounds()
		{
			int z = 9, x = TileX(139.767, z), y = TileY(35.681, z);
			int flipped = (1 << z) - 1 - y;
			Assert.Equal(new List<string> { string.Format("http://127.0.0.1:8765/tms/{0}/{1}/{2}.png", z, x, flipped) },
				MapTileLoader.GetNetTileURL("LocalTmsTiles", z, x, y));
			using (Bitmap tile = WaitTile("LocalTmsTiles", z, x, y))
				Assert.Equal(TileColor(z, x, y).ToArgb(), tile.GetPixel(5, 5).ToArgb());
			Assert.True(File.Exists(Path.Combine(m_dir, "tms", z.ToString(), x.ToString(), flipped + ".png")));

			Assert.Null(MapTileLoader.GetNetTileURL("LocalTmsTiles", z, TileX(-3.0, z), y));
			Assert.Null(MapTileLoader.GetNetTileURL("LocalTmsTiles", 4, TileX(139.767, 4), TileY(35.681, 4)));	// below minzoom
		}

		// A tile the server lacks answers 404: the tile is cached as a 1x1 clear image and not asked
		// for again.
		[Fact]
		public void MissingTileIsCachedAsAnEmptyTile()
		{
			MapTileLoader.SelectMap("LocalTiles");
			MapInfo info = MapTileLoader.CurrentMap;
			string format = info.Format;
			info.Format = format.Replace("/tiles/", "/none/");	// a path the server doesn't serve
			try
			{
				int z = 12, x = TileX(139.767, z), y = TileY(35.681, z);
				using (Bitmap tile = WaitTile("LocalTiles", z, x, y))
				{
					Assert.Equal(new Size(1, 1), tile.Size);
					Assert.Equal(0, tile.GetPixel(0, 0).A);
				}
				Assert.True(File.Exists(Path.Combine(m_dir, "none", "12", x.ToString(), y + ".png")));
			}
			finally
			{
				info.Format = format;
			}
		}

		// {layer} maps ask for each NetMapInfos.csv layer whose bounds cover the tile and merge
		// them in the file's order once all are cached.
		[Fact]
		public void LayeredMapMergesTheLayersCoveringTheTile()
		{
			int z = 8;
			string url = "http://127.0.0.1:8765/layer/{0}/8/{1}/{2}.png";
			int x = TileX(139.767, z), y = TileY(35.681, z);
			Assert.Equal(new[] { "relief", "graticule", "places" }.Select(l => string.Format(url, l, x, y)).ToList(),
				MapTileLoader.GetNetTileURL("LocalLayers", z, x, y));
			int xn = TileX(123.5, z), yn = TileY(45.5, z);	// outside the places layer's bounds
			Assert.Equal(new[] { "relief", "graticule" }.Select(l => string.Format(url, l, xn, yn)).ToList(),
				MapTileLoader.GetNetTileURL("LocalLayers", z, xn, yn));

			using (Bitmap tile = WaitTile("LocalLayers", z, x, y))
			{
				List<Color> px = new List<Color>();
				for (int i = 0; i < 256; i++)
					for (int j = 0; j < 256; j++)
						px.Add(tile.GetPixel(i, j));
				Assert.All(px, c => Assert.Equal(255, c.A));	// the relief base covers the tile
				Assert.Contains(px, c => c.ToArgb() == Color.Black.ToArgb());	// graticule
				Assert.Contains(px, c => c.ToArgb() == Color.Blue.ToArgb());	// places (Tokyo)
			}
		}

		[Fact]
		public void RemoteMapsIniServerGivesTheStandInsLayers()
		{
			WebMapService wms = GIS.WebMapService;
			MapServer ms = wms.FindMapServer("LocalWMS");
			Assert.NotNull(ms);
			Assert.True(wms.GetCapabilities("LocalWMS"), wms.LastError);
			ms.SetDefaultImageType();
			ms.SetDefaultSRS();

			Assert.Equal("1.3.0", ms.Version);
			Assert.Equal(new[] { "relief", "graticule", "places" }, ms.Capability.LayerInfo.Layers.Cast<MSLayer>().Select(l => l.Name).ToArray());
			Assert.Equal(new[] { "default", "gray" }, ms.Capability.LayerInfo.FindLayer("relief").Styles.Cast<MSStyle>().Select(s => s.Name).ToArray());
			Assert.Equal("image/png", ms.ImageType);
			Assert.Equal("crs", ms.SRSType);
			Assert.Equal("EPSG:4612", ms.SRS);
			Assert.True(ms.EnableTransparent);
			Assert.Equal(new[] { "relief", "graticule" }, ms.InitLayers.Cast<string>().ToArray());
			// The layers' joint extent 120..155 E, 20..50 N, cut square.
			Assert.Equal(120, ms.DefaultMapRect.Left, 6);
			Assert.Equal(150, ms.DefaultMapRect.Right, 6);
			Assert.Equal(20, ms.DefaultMapRect.Top, 6);
			Assert.Equal(50, ms.DefaultMapRect.Bottom, 6);

			// As a user opens it: the map-set panel's menu, then the Legend dialog's style button.
			MapSourceView mapSet = GrmMainForm.MainForm.MapSourceView;
			ContextMenuStrip menu = (ContextMenuStrip)typeof(MapSourceView).GetField("contextMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mapSet);
			menu.Show(mapSet, new Point(10, 10));
			menu.Close();
			ToolStripMenuItem remote = menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Name == "miRemoteMap");
			Assert.True(remote.Available);
			remote.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "LocalWMS").PerformClick();
			WmsMapSource map = Assert.IsType<WmsMapSource>(GIS.Maps.Current);
			m_maps.Add(map);
			Dialogs.Reset();
			Dialogs.Answer<LegendPropForm>(f => {
				Dialogs.Answer<LegendWmsLayer>(s => {
					((ListBox)s.Controls.Find("listBoxStyles", true).Single()).SelectedIndex = 1;
					((Button)s.Controls.Find("buttonOK", true).Single()).PerformClick();
				});
				Button style = (Button)f.Controls.Find("btnWmsLayer", true).Single();
				Assert.True(style.Visible);
				style.PerformClick();
				f.Close();
			});
			LegendPropForm legend = new LegendPropForm();
			legend.Layer = map.Layers.GetLayer(1);	// relief
			legend.ShowDialog();
			legend.Dispose();
			Assert.Null(Dialogs.Error);
			Assert.Equal("gray", GIS.WebMapService.FindMapServer("LocalWMS").Capability.LayerInfo.FindLayer("relief").SelectedStyle);

			// Its saved home view comes back when it is opened again from another view.
			string gmi = Path.Combine(GIS.ModulePath, "NetMap", "LocalWMS.gmi");
			try
			{
				TokyoView(2500);
				map.SaveHomeView();
				GIS.Maps.CloseMapSourceByMapID(map.MapID);
				TokyoView(100000);
				remote.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "LocalWMS").PerformClick();
				m_maps.Add(GIS.Maps.Current);
				Assert.Equal(2500, GIS.Maps.Current.HomeView.Scale, 3);
			}
			finally
			{
				File.Delete(gmi);
			}
		}

		// A drawn remote map is the GetMap image of the drawn box: 1.1.1 sends it lon,lat and 1.3.0
		// lat,lon (the stand-in refuses a latitude past 90), and the lines at whole and half degrees
		// fall where the box puts them.
		[Theory]
		[InlineData("1.1.1", "srs")]
		[InlineData("1.3.0", "crs")]
		public void RemoteMapDrawsGetMapOfTheBox(string version, string srsType)
		{
			string name = "wms" + version + "_" + Guid.NewGuid().ToString("N");	// no cached image
			GIS.WebMapService.AddMapServer(name, "http://127.0.0.1:8765/wms?version=" + version + "&", "", true, "utf-8", new ArrayList());
			Assert.True(GIS.WebMapService.GetCapabilities(name), GIS.WebMapService.LastError);
			MapServer server = GIS.WebMapService.FindMapServer(name);
			server.SetDefaultImageType();
			server.SetDefaultSRS();
			Assert.Equal(version, server.Version);
			Assert.Equal(srsType, server.SRSType);

			MapView view = TokyoView(2000000);
			WmsMapSource ms = new WmsMapSource();
			Assert.True(ms.Open(name, null) >= 0);
			GIS.Maps.Add(ms);
			m_maps.Add(ms);
			ms.Layers.GetLayer(3).Visible = false;	// places

			int w = view.Renderer.Width, h = view.Renderer.Height;
			using (Bitmap bmp = new Bitmap(w, h))
			{
				using (Graphics g = Graphics.FromImage(bmp))
					ms.Draw(view.Renderer, g, new double[] { 138 * 3600, 35 * 3600, 142 * 3600, 37 * 3600 });

				// 138..142 E across the width, 37..35 N down the height
				Func<double, double, Color> at = (lon, lat) => bmp.GetPixel((int)((lon - 138) / 4 * w), (int)((37 - lat) / 2 * h));
				Func<Color, bool> dark = c => c.A > 0 && c.R < 40 && c.G < 40 && c.B < 40;
				int col = (int)Math.Round(w / 4.0), row = (int)(h / 8.0);	// 139.0 E, 36.75 N
				Assert.True(Enumerable.Range(col - 1, 3).Any(c => dark(bmp.GetPixel(c, row))), "meridian 139 E");
				Assert.False(dark(at(138.75, 36.75)));
				Assert.Equal(at(138.75, 36.75), at(138.6, 36.6));	// one relief cell
				Assert.NotEqual(at(138.75, 36.75), at(139.25, 36.75));	// the next cell east
				Assert.NotEqual(at(138.75, 36.75), at(138.75, 35.25));	// the next cell south
			}
		}

		// The server's exception text comes back through LastError and the image stays clear.
		[Fact]
		public void GetMapExceptionIsReportedAndLeavesTheImageClear()
		{
			Assert.True(GIS.WebMapService.GetCapabilities("LocalWMS"), GIS.WebMapService.LastError);
			MapServer ms = GIS.WebMapService.FindMapServer("LocalWMS");
			ms.SetDefaultImageType();
			ms.SetDefaultSRS();
			GetMapSrvParam srv = new GetMapSrvParam(ms.Name, ms.SRSType, ms.SRS);
			srv.AddLayer(new LayerStyle("rivers", ""));
			GetMapParameter req = new GetMapParameter(ms.ImageType);
			req.AddServer(srv);
			MapRect rect = new MapRect();
			rect.LL_Left = LatLon.FromSeconds(138 * 3600);
			rect.LL_Right = LatLon.FromSeconds(142 * 3600);
			rect.LL_Top = LatLon.FromSeconds(35 * 3600);
			rect.LL_Bottom = LatLon.FromSeconds(37 * 3600);
			req.SetRect(rect);

			using (Bitmap img = (Bitmap)GIS.WebMapService.GetRemoteImage(req, 40, 20))
			{
				for (int i = 0; i < 40; i++)
					for (int j = 0; j < 20; j++)
						Assert.Equal(0, img.GetPixel(i, j).A);
			}
			Assert.Contains("no layer rivers", GIS.WebMapService.LastError);
		}
	}
}
