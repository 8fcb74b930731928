using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

using AlnoRex;
using AlnoRex.StdCtrls;
using GrmExtension;

namespace AlnoRex.Tests
{
	public class GrmExtensionTests : IDisposable
	{
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "GrmExtensionTests_" + Guid.NewGuid().ToString("N"));
		private MapView m_view;

		public GrmExtensionTests()
		{
			Directory.CreateDirectory(m_dir);
			if (GrmMainForm.MainForm == null || GrmMainForm.MainForm.IsDisposed) new GrmMainForm();
			m_view = MapView.ActiveMapView;
			m_view.Size = new Size(400, 300);
		}

		public void Dispose()
		{
			foreach (PrintPreviewForm f in Application.OpenForms.OfType<PrintPreviewForm>().ToArray())
				f.Close();
			Directory.Delete(m_dir, true);
		}

		private static void Menu(string handler)
		{
			typeof(GrmExtensionWorks).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(new GrmExtensionWorks(), new object[] { null, EventArgs.Empty });
		}

		[Fact]
		public void PrintMenuShowsPageOnMapAndPrintsIt()
		{
			Menu("MenuFilePrint");
			PrintPreviewForm form = Application.OpenForms.OfType<PrintPreviewForm>().Single();
			Assert.True(m_view.PreviewInfo.Visible);
			PrintDocument doc = m_view.PreviewInfo.PrintDocument;
			Console.WriteLine("printer=" + doc.PrinterSettings.PrinterName + " valid=" + doc.PrinterSettings.IsValid + " paper=" + doc.DefaultPageSettings.PaperSize + " res=" + doc.DefaultPageSettings.PrinterResolution);
			string ps = Path.Combine(m_dir, "page.ps");
			doc.PrinterSettings.PrintToFile = false; doc.DocumentName = "grmext_try";
			doc.PrinterSettings.PrintFileName = ps;
			form.Controls.OfType<Button>().First().PerformClick();
			Console.WriteLine(File.Exists(ps) ? new FileInfo(ps).Length.ToString() : "none");
			File.Copy(ps, "/tmp/hN/page.ps", true);
		}
	}
}
