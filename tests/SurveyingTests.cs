using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlnoRex;
using AlnoRex.DataConvert.Shape;
using AlnoRex.StdCtrls;
using NPOI.SS.UserModel;
using Surveying;
using Xunit;

namespace AlnoRex.Tests
{
	// Plug-in 003 (Surveying): its menu is added only behind the licence check, so the jobs are run
	// through the menu handlers of AppWorksMain directly. The folder Initialize would set after the
	// check (AppRootPath) is the plug-in's own output folder, where its templates and help lie.
	// Modal dialogs (file dialogs, the template choice, message boxes) are answered from a timer.
	public class SurveyingTests : IDisposable
	{
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "SurveyingTests_" + Guid.NewGuid().ToString("N"));
		private static Exception s_dialogError = null;
		private readonly List<Tuple<Func<Form, bool>, Action<Form>>> m_awaited = new List<Tuple<Func<Form, bool>, Action<Form>>>();
		private Timer m_timer = null;
		private const double BaseLon = 139.767, BaseLat = 35.681;

		public SurveyingTests()
		{
			Directory.CreateDirectory(Path.Combine(m_dir, "in"));
			s_dialogError = null;
			// The started main window: its start registers the map loaders that open the layers.
			TestApp.Start();
			typeof(AppWorksMain).GetField("m_appRootPath", BindingFlags.NonPublic | BindingFlags.Static)
				.SetValue(null, Path.GetDirectoryName(typeof(AppWorksMain).Assembly.Location));
		}

		public void Dispose()
		{
			if (m_timer != null) m_timer.Dispose();
			for (int i = GIS.Maps.Count - 1; i >= 0; i--)
			{
				if (GIS.Maps[i].MapFile.StartsWith(m_dir)) GIS.Maps.CloseMapSource(i);
			}
			Directory.Delete(m_dir, true);
		}

		private static void Run(string handler)
		{
			MethodInfo m = typeof(AppWorksMain).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
			m.Invoke(new AppWorksMain(), new object[] { null, EventArgs.Empty });
		}

		// One timer answers the modal dialogs from inside their loops: each awaited form gets its
		// act once; a message box nobody awaits is closed and its text kept as the dialog error,
		// so no run hangs.
		private void Answer(Func<Form, bool> match, Action<Form> act)
		{
			m_awaited.Add(Tuple.Create(match, act));
			if (m_timer != null) return;
			m_timer = new Timer();
			m_timer.Interval = 50;
			m_timer.Tick += delegate {
				foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToArray())
				{
					Tuple<Func<Form, bool>, Action<Form>> a = m_awaited.FirstOrDefault(w => w.Item1(form));
					if (a != null)
					{
						m_awaited.Remove(a);
						try { a.Item2(form); }
						catch (Exception ex) { s_dialogError = ex; form.Close(); }
						return;
					}
					if (form.GetType().Name == "MessageBoxForm")
					{
						s_dialogError = new Exception(MessageText(form));
						form.Close();
						return;
					}
				}
			};
			m_timer.Start();
		}

		private static string MessageText(Form box)
		{
			return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
		}

		// Mono's file dialog: the file name box is its editable combo box, the accept button opens/saves.
		private void AnswerFileDialog(string path)
		{
			Answer(f => f.GetType().Name == "DialogForm", f => {
				ComboBox name = All(f).OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
				name.Text = path;
				((Button)f.AcceptButton).PerformClick();
			});
		}

		private static IEnumerable<Control> All(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control d in All(c)) yield return d;
			}
		}

		// A survey workbook: sheet Input (item, property, value; the base point) and sheet Measure
		// results (No, direction, slope, slope distance), written in the running language.
		private string WriteSurveyBook(double[][] readings)
		{
			bool jp = GIS.IsLangJp;
			IWorkbook book = new NPOI.HSSF.UserModel.HSSFWorkbook();
			ISheet input = book.CreateSheet(jp ? "入力" : "Input");
			object[][] rows = {
				new object[] { "Item", "Property", "Value" },
				new object[] { jp ? "位置決め" : "BasePoint", jp ? "測点番号" : "No", 1.0 },
				new object[] { jp ? "位置決め" : "BasePoint", jp ? "緯度" : "latitude", BaseLat },
				new object[] { jp ? "位置決め" : "BasePoint", jp ? "経度" : "longitude", BaseLon },
				new object[] { jp ? "位置決め" : "BasePoint", jp ? "磁気偏角" : "magnetic declination", 7.0 },
			};
			for (int r = 0; r < rows.Length; r++)
			{
				IRow row = input.CreateRow(r);
				for (int c = 0; c < 3; c++)
				{
					if (rows[r][c] is double) row.CreateCell(c).SetCellValue((double)rows[r][c]);
					else row.CreateCell(c).SetCellValue((string)rows[r][c]);
				}
			}
			ISheet results = book.CreateSheet(jp ? "測量結果" : "Measure results");
			IRow head = results.CreateRow(0);
			string[] names = { "No", "Direction", "Slope", "Distance" };
			for (int c = 0; c < names.Length; c++) head.CreateCell(c).SetCellValue(names[c]);
			for (int r = 0; r < readings.Length; r++)
			{
				IRow row = results.CreateRow(r + 1);
				row.CreateCell(0).SetCellValue(r + 1);
				for (int c = 0; c < 3; c++) row.CreateCell(c + 1).SetCellValue(readings[r][c]);
			}
			string path = Path.Combine(m_dir, "in", "survey.xls");
			using (FileStream fs = File.Create(path)) book.Write(fs);
			return path;
		}

		// Four legs north, east, south, west (compass readings plus the declination of 7 degrees);
		// the third is 20 m at 60 degrees slope, 10 m level; the last is 10.5 m: the traverse misses
		// its start by 0.5 m.
		private string CreatePolygon()
		{
			string xls = WriteSurveyBook(new[] {
				new[] { 7.0, 0, 10 }, new[] { 97.0, 0, 10 }, new[] { 187.0, 60, 20 }, new[] { 277.0, 0, 10.5 } });
			AnswerFileDialog(xls);
			Run("MenuToolCreatePolygonFromSurveyReport");
			Assert.Null(s_dialogError);
			return xls;
		}

		private static ArrayList[] ReadAttrs<T>(string shp, Action<T> each) where T : ShapeEntity, new()
		{
			ShapeFileReader sr = new ShapeFileReader(shp);
			List<ArrayList> list = new List<ArrayList>();
			T e = new T();
			while (sr.ReadEntity(e) > 0)
			{
				list.Add(new ArrayList(e.Attrs));
				each(e);
			}
			sr.Close();
			return list.ToArray();
		}

		[Fact]
		public void PolygonFromSurveyWorkbookAdjustsTraverseAndOpensLayers()
		{
			CreatePolygon();
			string outDir = Path.Combine(m_dir, "in", "survey");

			// The misclosure (0.5 m west over 40.5 m) is spread by cumulative length: the corners
			// move east by 0.5*10/40.5, 0.5*20/40.5 and 0.5*30/40.5 m. By hand: the ring is a
			// trapezoid of height 10 with sides 10 + 5/40.5 and 10 + 15/40.5, area 100 + 100/40.5 =
			// 102.469 m2; perimeter 2*sqrt(100 + (5/40.5)^2) + 10 + 5/40.5 + 10 + 15/40.5 = 40.495 m.
			ArrayList pgn = ReadAttrs<ShpPolygon>(Path.Combine(outDir, "surveypgn.shp"), e => { }).Single();
			Assert.Equal(new object[] { "40.50", "102.47", "0.50" }, pgn.Cast<object>().Select(a => ((string)a).Trim()));

			// One point per station (the closing one left out), the base point at the base position;
			// each station carries the number of the reading whose leg starts there.
			List<double[]> xy = new List<double[]>();
			ArrayList[] pts = ReadAttrs<ShpPoint>(Path.Combine(outDir, "survey.shp"), e => xy.Add(new[] { e.X, e.Y }));
			Assert.Equal(new[] { "1", "2", "3", "4" }, pts.Select(a => ((string)a[0]).Trim()));
			Assert.Equal(new[] { "0", "7", "97", "187" }, pts.Select(a => ((string)a[2]).Trim()));
			// (The local plane is on JGD2000, the layers in WGS84 degrees: the datums lie about 1 m apart.)
			Assert.InRange(xy[0][0] - BaseLon, -2e-5, 2e-5);
			Assert.InRange(xy[0][1] - BaseLat, -2e-5, 2e-5);
			// 10 m north (rotated back by the declination, so straight north) of the base: 1 m of
			// latitude is about 1/111000 degree here.
			Assert.Equal(10 / 111000.0, xy[1][1] - xy[0][1], 6);
			Assert.True(File.Exists(Path.Combine(outDir, "survey.shp.gmi")));

			Assert.NotNull(GIS.Maps.GetByMapFile("survey.shp"));
			Assert.Equal(GIS.Maps.GetByMapFile("surveypgn.shp"), GIS.Maps.Current);
		}

		[Fact]
		public void SingleReadingMakesNoPolygon()
		{
			string xls = WriteSurveyBook(new[] { new[] { 0.0, 0, 10 } });
			AnswerFileDialog(xls);
			string message = null;
			Answer(f => f.GetType().Name == "MessageBoxForm", f => { message = MessageText(f); f.Close(); });
			Run("MenuToolCreatePolygonFromSurveyReport");
			Assert.Null(s_dialogError);
			Assert.Equal(GIS.IsLangJp ? "計測点数が２点以上ありません。" : "Number of measured point is only one.", message);
			Assert.False(Directory.Exists(Path.Combine(m_dir, "in", "survey")));
		}

		[Fact]
		public void SurveyReportFillsTemplateWithResultsAndSnapshot()
		{
			CreatePolygon();
			// the user picks the point layer, then the shipped template
			GIS.Maps.Current = GIS.Maps.GetByMapFile("survey.shp");
			string report = Path.Combine(m_dir, "report.xls");
			Answer(f => f is SelectFormatFileForm, f => {
				Button template = (Button)f.Controls["buttonDefaultFile"];
				Assert.True(template.Enabled);
				template.PerformClick();
			});
			AnswerFileDialog(report);
			try
			{
				Run("MenuToolCreateSurveyReport");
			}
			catch (TargetInvocationException ex) when (ex.InnerException is System.ComponentModel.Win32Exception)
			{
				// The saved workbook is handed to the application that opens .xls files: none here.
			}
			Assert.Null(s_dialogError);

			bool jp = GIS.IsLangJp;
			IWorkbook book;
			using (FileStream fs = File.OpenRead(report)) book = WorkbookFactory.Create(fs);
			ISheet values = book.GetSheet("Values");
			Func<string, string> value = key => {
				IRow row = Enumerable.Range(1, values.LastRowNum).Select(values.GetRow).First(r => r.GetCell(0).StringCellValue == key);
				return new DataFormatter().FormatCellValue(row.GetCell(1));
			};
			Assert.Equal("40.5[m]", value(jp ? "延長" : "Length"));
			Assert.Equal(jp ? "102.5[㎡]" : "102.5[m2]", value(jp ? "面積" : "Area"));
			Assert.Equal("0.5[m]", value(jp ? "閉合誤差" : "Closing error"));
			Assert.Equal("1/81", value(jp ? "閉合比" : "Closing ratio"));
			Assert.Equal("7.0[" + (jp ? "度" : "deg") + "]", value(jp ? "磁気偏角" : "Magnetic Declination"));

			// The table: stations 1..3, the first with the readings of the closing leg.
			ISheet sheet = book.GetSheet(value(jp ? "シート名" : "Sheet Name"));
			Assert.Equal(new[] { "1", "2", "3", "" }, Enumerable.Range(18, 4).Select(r => new DataFormatter().FormatCellValue(sheet.GetRow(r)?.GetCell(0))));
			Assert.Equal(new[] { 187.0, 7, 97 }, Enumerable.Range(18, 3).Select(r => sheet.GetRow(r).GetCell(1).NumericCellValue));
			double lat = 0;
			ReadAttrs<ShpPoint>(Path.Combine(m_dir, "in", "survey", "survey.shp"), e => { if (lat == 0) lat = e.Y; });
			if (!jp) Assert.Equal(LanvinexMath.DegreeToDMS(lat), sheet.GetRow(18).GetCell(4).StringCellValue);
			// The report sheet's formulas show the values.
			Assert.Equal("1/81", new DataFormatter().FormatCellValue(sheet.GetRow(11).GetCell(2), book.GetCreationHelper().CreateFormulaEvaluator()));

			// The map snapshot is embedded in the report sheet.
			Assert.Single(book.GetAllPictures().Cast<object>());
			Assert.NotNull(sheet.DrawingPatriarch);
		}

		[Fact]
		public void HelpHandsShippedGuideToViewer()
		{
			string guide = Path.Combine(AppWorksMain.AppRootPath, GIS.IsLangJp ? "周囲測量支援機能 操作ガイド.pdf" : "SurveyPluginGuide.pdf");
			Assert.StartsWith("%PDF", File.ReadAllText(guide));
			try
			{
				Run("MenuToolShowHelp");
			}
			catch (TargetInvocationException ex)
			{
				// No PDF viewer here: Mono runs the document itself and finds it not executable
				// (a missing file would be "not found", error 2).
				Assert.Equal(5, ((System.ComponentModel.Win32Exception)ex.InnerException).NativeErrorCode);
			}
		}
	}
}
