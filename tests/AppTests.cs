using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

using AlnoRex;
using AlnoRex.StdCtrls;
using AlnoRex.DataConvert.Shape;

// GIS and the main form are static program state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method)]
	internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace AlnoRex.Tests
{
	internal static class TestSetup
	{
		// Mono's file dialogs fall back to the desktop folder and stop with a message box when it
		// is missing, as it is on a fresh machine.
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Init()
		{
			Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
		}
	}

	// The program's start as tests share it: the main form (it initializes GIS) shown, so its Load
	// handler starts the service (built-in commands, map loaders, plug-ins).
	internal static class TestApp
	{
		public static GrmMainForm Start()
		{
			GrmMainForm form = GrmMainForm.MainForm;
			if (form == null || form.IsDisposed) form = new GrmMainForm();
			if (!form.Visible)
			{
				form.Show();
				Application.DoEvents();
			}
			return form;
		}
	}

	// Job C1: the program's start builds the main window; closing it saves AlnoRex.ini and the
	// next start reads the pinned maps and recent files back.
	public class AppTests
	{
		private static string IniFile
		{
			get { return Path.Combine(Application.StartupPath, Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".ini"); }
		}

		[Fact]
		public void StartBuildsMainWindowAndCloseSavesIniForNextStart()
		{
			string dir = Path.Combine(Path.GetTempPath(), "AppTests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string shp = Path.Combine(dir, "pts.shp");
			ShapeFileWriter wr = new ShapeFileWriter(shp);
			wr.DbfHeader.Fields.Add(new DbfField("NAME", DbfFieldTypes.Character, 10, 0));
			ShpPoint p = new ShpPoint();
			p.X = 139.7; p.Y = 35.7;
			p.Attrs = new System.Collections.ArrayList { "a" };
			wr.WriteEntity(p);
			wr.Close();
			GmiFile gmi = new GmiFile(shp);
			gmi.MapCoord = AlnoRex.Coordinate.GeoCoords.WGS84;
			gmi.Save(shp);
			if (File.Exists(IniFile)) File.Delete(IniFile);

			// the start: the form initializes GIS; its Load handler starts the service (plug-ins, commands)
			GrmMainForm form = TestApp.Start();
			string[] top = form.MainMenu.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
			string[] expected = GIS.IsLangJp ? new[] { "ファイル(&F)", "編集(&E)", "表示(&V)", "ツール(&T)", "ヘルプ(&H)" }
											 : new[] { "File(&F)", "Edit(&E)", "View(&V)", "Tool(&T)", "Help(&H)" };
			foreach (string t in expected) Assert.Contains(t, top);
			Assert.Same(form.MapView, MapView.ActiveMapView);
			Assert.NotNull(form.MapSourceView);
			Assert.NotNull(form.IndexView.Parent);
			Assert.True(form.StatusBar.Controls.Count >= 2, "status bar boxes");	// position box and scale box

			int mapid = GIS.Maps.OpenMapSource(shp, new MapOpenOptions());
			Assert.True(mapid >= 0, "map opened");
			GIS.Maps.GetByMapID(mapid).Pinned = true;
			GIS.AddRecentFile(shp);
			form.Close();
			Assert.True(File.Exists(IniFile), IniFile);

			// the next start reads them back
			GrmMainForm next = new GrmMainForm();
			Assert.Contains(shp, GIS.PinnedMaps);
			Assert.Equal(shp, GIS.RecentMapFiles[0]);
			next.Show();
			Application.DoEvents();
			Assert.Contains(Enumerable.Range(0, GIS.Maps.Count).Select(i => GIS.Maps[i].MapFile), f => f == shp);
		}
	}
}
