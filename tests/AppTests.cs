using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

using AlnoRex;
using AlnoRex.Coordinate;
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

		// Open options that place a map in JGD2000 longitude/latitude, and an image by its corners.
		public static MapOpenOptions Jgd2000(double[] corners = null)
		{
			MapOpenOptions op = new MapOpenOptions();
			op.UseSpecifiedCoord = true;
			op.MapCoord = GeoCoords.WorldJGD2000;
			op.CornerCoords = corners;
			return op;
		}
	}

	// Modal dialogs answered from a timer inside their modal loops, as a user answers them, and
	// the menu items the tests click.
	internal static class Dialogs
	{
		// What an answer threw (its form is then closed); tests assert it stays null.
		public static Exception Error = null;
		private static readonly List<Timer> s_pending = new List<Timer>();

		// A test's start: no error yet, and no answer left waiting from an earlier test.
		public static void Reset()
		{
			Error = null;
			foreach (Timer t in s_pending) t.Dispose();
			s_pending.Clear();
		}

		// act runs once on the newest shown form that matches. After 10 s without a match, the open
		// modal forms are closed one by one, so a test fails instead of hanging.
		public static Timer Answer(Func<Form, bool> match, Action<Form> act)
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			int ticks = 0;
			timer.Tick += delegate {
				Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && match(f));
				if (form == null)
				{
					if (++ticks < 200) return;
					Form modal = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
					if (modal != null)
					{
						Error = new TimeoutException("unanswered " + modal.GetType().FullName);
						modal.Close();
						return;
					}
					timer.Stop();
					timer.Dispose();
					return;
				}
				timer.Stop();
				timer.Dispose();
				try { act(form); }
				catch (Exception ex) { Error = ex; form.Close(); }
			};
			timer.Start();
			s_pending.Add(timer);
			return timer;
		}

		public static Timer Answer<T>(Action<T> act) where T : Form
		{
			return Answer(f => f is T, f => act((T)f));
		}

		// Mono's message box: its text, then Yes (its accept button) or No/OK.
		public static Timer AnswerMessageBox(bool yes, Action<string> text = null)
		{
			return Answer(f => f.GetType().Name == "MessageBoxForm", f => {
				if (text != null) text((string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f));
				Button button = (Button)(yes ? f.AcceptButton : (f.CancelButton ?? f.AcceptButton));
				button.PerformClick();
			});
		}

		// Mono's file dialog: a path in its file name box (its editable combo box) and its accept
		// button, or its cancel button for no path.
		public static void AnswerFileDialog(string path, Action next = null)
		{
			Answer(f => f.GetType().Name == "DialogForm", f => {
				if (path == null) { ((Button)f.CancelButton).PerformClick(); return; }
				All(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
				if (next != null) next();
				((Button)f.AcceptButton).PerformClick();
			});
		}

		public static IEnumerable<Control> All(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control d in All(c)) yield return d;
			}
		}

		// A menu item by its caption in the running language.
		public static ToolStripMenuItem Item(ToolStripItemCollection items, string jp, string en)
		{
			string text = GIS.IsLangJp ? jp : en;
			return items.OfType<ToolStripMenuItem>().First(i => i.Text == text);
		}
	}

	// Job C1: the program's start builds the main window; closing it saves AlnoRex.ini and the
	// next start reads the pinned maps, recent files and shown maps back.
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
			form.MapView.BindMapSource(mapid);
			GIS.AppConfig.Update("AutoRestoreMaps", "true");
			GIS.AddRecentFile(shp);
			form.Close();
			Assert.True(File.Exists(IniFile), IniFile);

			// the next start reads them back
			GrmMainForm next = new GrmMainForm();
			Assert.Contains(shp, GIS.PinnedMaps);
			Assert.Equal(shp, GIS.RecentMapFiles[0]);
			next.Show();
			Application.DoEvents();
			// open once, though it is both pinned and among the restored maps
			Assert.Single(Enumerable.Range(0, GIS.Maps.Count).Select(i => GIS.Maps[i].MapFile), f => f == shp);
		}
	}
}
