using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AlnoRex;
using AlnoRex.StdCtrls;
using Xunit;
using static AlnoRex.Tests.Dialogs;

namespace AlnoRex.Tests
{
	// The jobs that go through the native stand-in stubs/native (libwinstub.so): raster maps
	// warped into place by AffineTrans (C9), GeoTIFF frames and sizes read by LibTiff, and the
	// screen shot copied by BitBlt with its world file (C17).
	public class NativeTests : IDisposable
	{
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "NativeTests_" + Guid.NewGuid().ToString("N"));
		private readonly List<MapSource> m_maps = new List<MapSource>();

		public NativeTests()
		{
			Directory.CreateDirectory(m_dir);
			// The main form initializes GIS and holds the active map view.
			TestApp.Start();
		}

		public void Dispose()
		{
			foreach (MapSource ms in m_maps)
				GIS.Maps.CloseMapSourceByMapID(ms.MapID);
			Directory.Delete(m_dir, true);
		}

		// Opens an image in the system coordinates (JGD2000 seconds) the way a world file or
		// GeoTIFF is opened once the coordinate system is chosen.
		private ImgMapSource OpenImage(string path)
		{
			ImgMapSource ms = new ImgMapSource();
			MapOpenOptions op = new MapOpenOptions();
			op.UseGIC = false;
			op.UseSpecifiedCoord = true;
			op.MapCoord = GIS.SystemCoord.Clone();
			Assert.True(ms.Open(path, op) >= 0);
			GIS.Maps.Add(ms);
			m_maps.Add(ms);
			return ms;
		}

		// A little-endian TIFF of w x h 8-bit grey pixels in one uncompressed strip. With a pixel
		// size, GeoTIFF tags (geographic, JGD2000 = EPSG 4612) put its top-left corner at (x0, y0).
		private static void WriteTiff(string path, int w, int h, double pixel, double x0, double y0)
		{
			bool geo = pixel != 0;
			int count = geo ? 12 : 9;
			int extra = 8 + 2 + count * 12 + 4;
			int data = extra + (geo ? 24 + 48 + 32 : 0);
			using (BinaryWriter bw = new BinaryWriter(File.Create(path)))
			{
				bw.Write((short)0x4949);
				bw.Write((short)42);
				bw.Write(8);
				bw.Write((short)count);
				// tag, type (3 short, 4 long, 12 double), count, value or offset
				int[][] entries = {
					new[] { 256, 3, 1, w }, new[] { 257, 3, 1, h }, new[] { 258, 3, 1, 8 }, new[] { 259, 3, 1, 1 },
					new[] { 262, 3, 1, 1 }, new[] { 273, 4, 1, data }, new[] { 277, 3, 1, 1 }, new[] { 278, 3, 1, h },
					new[] { 279, 4, 1, w * h }, new[] { 33550, 12, 3, extra }, new[] { 33922, 12, 6, extra + 24 },
					new[] { 34735, 3, 16, extra + 72 } };
				foreach (int[] e in entries.Take(count))
				{
					bw.Write((ushort)e[0]);
					bw.Write((short)e[1]);
					bw.Write(e[2]);
					bw.Write(e[3]);
				}
				bw.Write(0);
				if (geo)
				{
					foreach (double d in new[] { pixel, pixel, 0, 0, 0, 0, x0, y0, 0 })
						bw.Write(d);
					// GTModelType geographic, GTRasterType pixel-is-area, GeographicType 4612
					foreach (short s in new short[] { 1, 1, 0, 3, 1024, 0, 1, 2, 1025, 0, 1, 1, 2048, 0, 1, 4612 })
						bw.Write(s);
				}
				for (int i = 0; i < w * h; i++)
					bw.Write((byte)i);
			}
		}

		private static void AssertColor(Color expected, Bitmap bmp, float x, float y)
		{
			Color c = bmp.GetPixel((int)x, (int)y);
			// The tiles are stored as JPEG, so colours come back near, not equal.
			bool near = Math.Abs(c.R - expected.R) < 48 && Math.Abs(c.G - expected.G) < 48 && Math.Abs(c.B - expected.B) < 48;
			Assert.True(near, expected.Name + " expected at (" + x + ", " + y + "), found " + c);
		}

		// Job C9: a PNG with a .pgw opens in place, and MapRenderer draws it warped onto its
		// corners: each corner block lands inside its corner's screen point, the map's white outside.
		[Fact]
		public void ImageWithWorldFileIsDrawnAtItsCorners()
		{
			string png = Path.Combine(m_dir, "photo.png");
			using (Bitmap bmp = new Bitmap(64, 64))
			{
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.Clear(Color.Gray);
					g.FillRectangle(Brushes.Blue, 0, 0, 16, 16);
					g.FillRectangle(Brushes.Lime, 48, 0, 16, 16);
					g.FillRectangle(Brushes.Yellow, 48, 48, 16, 16);
					g.FillRectangle(Brushes.Cyan, 0, 48, 16, 16);
				}
				bmp.Save(png, ImageFormat.Png);
			}
			// 0.5" per pixel, top-left corner at 139.75E 35.68N
			double x0 = 503100, y0 = 128448;
			File.WriteAllLines(Path.Combine(m_dir, "photo.pgw"), new[] { "0.5", "0", "0", "-0.5", "503100", "128448" });
			ImgMapSource ms = OpenImage(png);

			MapRenderer r = new MapRenderer();
			r.Width = 240;
			r.Height = 240;
			r.ViewArea.X = x0 + 16;
			r.ViewArea.Y = y0 - 16;
			r.ViewArea.Scale = 25000;
			r.BindMapSource(ms.MapID);
			using (Bitmap shot = r.GetImage())
			{
				PointF tl = r.SystemToScreenF(x0, y0);
				PointF tr = r.SystemToScreenF(x0 + 32, y0);
				PointF br = r.SystemToScreenF(x0 + 32, y0 - 32);
				PointF bl = r.SystemToScreenF(x0, y0 - 32);
				AssertColor(Color.Blue, shot, tl.X + 3, tl.Y + 3);
				AssertColor(Color.Lime, shot, tr.X - 3, tr.Y + 3);
				AssertColor(Color.Yellow, shot, br.X - 3, br.Y - 3);
				AssertColor(Color.Cyan, shot, bl.X + 3, bl.Y - 3);
				AssertColor(Color.Gray, shot, (tl.X + br.X) / 2, (tl.Y + br.Y) / 2);
				AssertColor(Color.White, shot, tl.X - 3, tl.Y - 3);
				AssertColor(Color.White, shot, br.X + 3, br.Y + 3);
			}
		}

		// A .tif without a world file is placed by its GeoTIFF tags: the frame runs top-left,
		// top-right, bottom-right, bottom-left in the model's x, y and carries its EPSG code.
		[Fact]
		public void GeoTiffOpensAtTheFrameOfItsTags()
		{
			string tif = Path.Combine(m_dir, "ortho.tif");
			WriteTiff(tif, 40, 32, 0.5, 503100, 128448);
			short code = 0;
			double[] frame = new double[8];
			Assert.True(GeoBigImageEx.GetGeoTiffFrame(Encoding.UTF8.GetBytes(tif), ref code, frame));
			Assert.Equal(4612, code);
			Assert.Equal(new double[] { 503100, 128448, 503120, 128448, 503120, 128432, 503100, 128432 }, frame);

			OpenImage(tif);
			double[] area = new GeoBigImageEx(tif).MapArea;
			for (int i = 0; i < 8; i++)
				Assert.Equal(frame[i], area[i], 6);
		}

		// A TIFF without GeoTIFF tags has no frame (the wizard then offers no GeoTIFF choice), yet
		// LibTiff reads its size; a file LibTiff can't open gives none.
		[Fact]
		public void PlainTiffHasNoFrameButItsSize()
		{
			string tif = Path.Combine(m_dir, "scan.tif");
			WriteTiff(tif, 40, 32, 0, 0, 0);
			short code = 0;
			double[] frame = new double[8];
			Assert.False(GeoBigImageEx.GetGeoTiffFrame(Encoding.UTF8.GetBytes(tif), ref code, frame));
			Assert.All(frame, v => Assert.Equal(0.0, v));
			Assert.Equal(new Size(40, 32), GeoBigImageEx.GetSizeOfLargeTiff(tif));

			string notTiff = Path.Combine(m_dir, "broken.tif");
			File.WriteAllText(notTiff, "not a tiff");
			Assert.Equal(new Size(0, 0), GeoBigImageEx.GetSizeOfLargeTiff(notTiff));
		}

		// Job C17: Edit > Screen Shot > Save as image file writes the active map view's pixels as
		// PNG and a .pgw whose origin and pixel size (degrees) are the view's corners. The view is
		// a shown one of its own, made the active view while the test runs.
		[Fact]
		public void ScreenShotPngHasTheViewsWorldFile()
		{
			MapView previous = MapView.ActiveMapView;
			MapCreditSkin credit = MapCreditSkin.TheMapCreditSkin;
			using (Form host = new Form())
			try
			{
				host.ClientSize = new Size(320, 240);
				MapView view = new MapView();
				view.Dock = DockStyle.Fill;
				host.Controls.Add(view);
				host.Show();
				for (int i = 0; i < 10; i++)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(30);
				}
				MapView.ActiveMapView = view;

				string png = Path.Combine(m_dir, "shot.png");
				AnswerSaveDialogs(png);
				MenuStrip menu = new MenuStrip();
				new CyvaNia.StdAppWorks().InitializeMenu(menu);
				ToolStripMenuItem edit = Item(menu.Items, "編集(&E)", "Edit(&E)");
				ToolStripMenuItem shot = Item(edit.DropDownItems, "スクリーンショット(&S)", "Screen Shot(&S)");
				Item(shot.DropDownItems, "画像ファイルに保存(&S)", "Save screen shot as image file(&S)").PerformClick();

				Size size = view.ClientRectangle.Size;
				using (Bitmap img = new Bitmap(png))
				using (Bitmap drawn = view.Renderer.GetImage())
				{
					Assert.Equal(view.Size, img.Size);
					// BitBlt copied the view: away from the centre cursor it holds what the
					// renderer draws there.
					Assert.Equal(drawn.GetPixel(size.Width / 4, size.Height / 4).ToArgb(), img.GetPixel(size.Width / 4, size.Height / 4).ToArgb());
				}
				double[] pgw = File.ReadAllLines(Path.Combine(m_dir, "shot.pgw")).Select(s => double.Parse(s)).ToArray();
				PointF ul = view.ScreenToSystem(0, 0);
				PointF lr = view.ScreenToSystem(size.Width, size.Height);
				Assert.Equal(6, pgw.Length);
				// The program divides in float: the spans agree to a few float steps of 140 degrees.
				Assert.Equal((lr.X - ul.X) / 3600.0, pgw[0] * size.Width, 4e-5);
				Assert.Equal(0.0, pgw[1]);
				Assert.Equal(0.0, pgw[2]);
				Assert.Equal((lr.Y - ul.Y) / 3600.0, pgw[3] * size.Height, 4e-5);
				Assert.True(pgw[3] < 0);
				Assert.Equal(ul.X / 3600.0, pgw[4], 4);
				Assert.Equal(ul.Y / 3600.0, pgw[5], 4);
			}
			finally
			{
				MapView.ActiveMapView = previous;
				host.Dispose();
				MapCreditSkin.TheMapCreditSkin = credit;	// the main view's, which the host view replaced
			}
		}

		// From inside their modal loops: types path into the save dialog and saves, then answers
		// "edit the saved image?" with No.
		private static void AnswerSaveDialogs(string path)
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			bool saved = false;
			timer.Tick += delegate {
				Form dlg = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
				if (dlg == null) return;
				ComboBox name = dlg.Controls.OfType<ComboBox>().FirstOrDefault(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
				if (!saved && name != null)
				{
					saved = true;
					name.Text = path;
					dlg.AcceptButton.PerformClick();
				}
				else if (saved && name == null && dlg.CancelButton != null)
				{
					timer.Stop();
					timer.Dispose();
					dlg.CancelButton.PerformClick();
				}
			};
			timer.Start();
		}
	}
}
