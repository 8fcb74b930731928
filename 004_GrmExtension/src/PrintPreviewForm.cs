/*
 * Tool window that edits the print settings stored in the active map view's PreviewInfo and prints
 * that view. While it is open, PreviewInfo.Visible tells the view to draw the paper outline. Every
 * control change is written straight back through Settings_Changed, and the view is invalidated so
 * the outline follows. Changing the printer rebuilds the page settings and the paper list. Closing
 * the window clears Visible.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using AlnoRex;

namespace GrmExtension
{
	/// <summary>
	/// 印刷プレビュー画面です。アクティブな地図ビューに用紙の範囲を重ねて表示し、その範囲を印刷します。
	/// </summary>
	public class PrintPreviewForm : Form
	{
		private MapView m_view = null;
		/// <summary>
		/// This is true while code is filling the controls, so the change handlers return without
		/// writing partial values back.
		/// </summary>
		private bool m_isLoading = false;

		private Label labelPrinter;
		private ComboBox comboBoxPrinter;
		private Label labelPaper;
		private ComboBox comboBoxPaper;
		private CheckBox checkBoxLandscape;
		private Label labelScale;
		private ComboBox comboBoxScale;
		private CheckBox checkBoxTitle;
		private TextBox textBoxTitle;
		private CheckBox checkBoxBorder;
		private CheckBox checkBoxScaleBar;
		private CheckBox checkBoxScale;
		private Button buttonPrint;
		private Button buttonClose;

		public PrintPreviewForm()
		{
			InitializeComponent();
			// The preview belongs to the view that is active when the form opens; its settings stay
			// in the view's PreviewInfo, so the next preview starts from them.
			m_view = MapView.ActiveMapView;
			MapView.PrintPreviewInfo info = m_view.PreviewInfo;
			// The first preview of a view creates the document, and later previews reuse it
			// together with its printer and paper.
			if (info.PrintDocument == null)
				info.PrintDocument = new PrintDocument();
			m_isLoading = true;
			foreach (string name in PrinterSettings.InstalledPrinters)
				comboBoxPrinter.Items.Add(name);
			// Selecting the saved printer fires comboBoxPrinter_SelectedIndexChanged, which
			// returns at once because m_isLoading is set.
			comboBoxPrinter.SelectedItem = info.PrintDocument.PrinterSettings.PrinterName;
			FillPaperSizes();
			checkBoxLandscape.Checked = info.PrintDocument.DefaultPageSettings.Landscape;
			comboBoxScale.Text = info.PrintScale.ToString();
			checkBoxTitle.Checked = info.IsPrintTitle;
			textBoxTitle.Text = info.Title;
			checkBoxBorder.Checked = info.IsPrintBorder;
			checkBoxScaleBar.Checked = info.IsPrintScaleBar;
			checkBoxScale.Checked = info.IsPrintScale;
			m_isLoading = false;
			info.Visible = true;
			m_view.Invalidate();
		}

		/// <summary>
		/// 用紙の一覧を選択中のプリンタのものにします。
		/// </summary>
		private void FillPaperSizes()
		{
			PrintDocument doc = m_view.PreviewInfo.PrintDocument;
			// A paper's index in the combo equals its index in PrinterSettings.PaperSizes, and
			// Settings_Changed relies on this. If the current paper name is not in the list,
			// nothing is selected.
			string paper = doc.DefaultPageSettings.PaperSize.PaperName;
			comboBoxPaper.Items.Clear();
			foreach (PaperSize size in doc.PrinterSettings.PaperSizes) {
				comboBoxPaper.Items.Add(size.PaperName);
				if (size.PaperName == paper)
					comboBoxPaper.SelectedIndex = comboBoxPaper.Items.Count - 1;
			}
		}

		private void comboBoxPrinter_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_isLoading)
				return;
			PrintDocument doc = m_view.PreviewInfo.PrintDocument;
			doc.PrinterSettings.PrinterName = (string)comboBoxPrinter.SelectedItem;
			// The page settings follow the new printer, so its own default paper is shown.
			doc.DefaultPageSettings = new PageSettings(doc.PrinterSettings);
			doc.DefaultPageSettings.Landscape = checkBoxLandscape.Checked;
			// This guards the Settings_Changed calls that FillPaperSizes triggers when it selects
			// a paper.
			m_isLoading = true;
			FillPaperSizes();
			m_isLoading = false;
			m_view.Invalidate();
		}

		/// <summary>
		/// 設定をビューのプレビュー情報に反映し、プレビューを描き直します。
		/// </summary>
		private void Settings_Changed(object sender, EventArgs e)
		{
			if (m_isLoading)
				return;
			MapView.PrintPreviewInfo info = m_view.PreviewInfo;
			PageSettings page = info.PrintDocument.DefaultPageSettings;
			if (comboBoxPaper.SelectedIndex >= 0)
				page.PaperSize = info.PrintDocument.PrinterSettings.PaperSizes[comboBoxPaper.SelectedIndex];
			page.Landscape = checkBoxLandscape.Checked;
			// A scale that is not a positive whole number keeps the last good one.
			int scale;
			// For example, "2500" sets the scale to 2500, while "0", "-5" or "1/2500" leave
			// PrintScale unchanged.
			if (int.TryParse(comboBoxScale.Text, out scale) && scale > 0)
				info.PrintScale = scale;
			info.IsPrintTitle = checkBoxTitle.Checked;
			info.Title = textBoxTitle.Text;
			info.IsPrintBorder = checkBoxBorder.Checked;
			info.IsPrintScaleBar = checkBoxScaleBar.Checked;
			info.IsPrintScale = checkBoxScale.Checked;
			m_view.Invalidate();
		}

		private void buttonPrint_Click(object sender, EventArgs e)
		{
			// IsValid is false when the chosen printer name matches no installed printer, for
			// example when no printer is installed at all.
			if (!m_view.PreviewInfo.PrintDocument.PrinterSettings.IsValid) {
				MessageBox.Show(this, GIS.IsLangJp ? "印刷できるプリンタがありません。" : "No printer is available.");
				return;
			}
			Cursor = Cursors.WaitCursor;
			m_view.Print();
			Cursor = Cursors.Default;
			m_view.Redraw();
		}

		private void buttonClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void PrintPreviewForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Hides the paper outline, so the view goes back to normal drawing once the window
			// closes.
			m_view.PreviewInfo.Visible = false;
			m_view.Invalidate();
		}

		private void InitializeComponent()
		{
			bool isJp = GIS.IsLangJp;
			this.labelPrinter = new Label();
			this.comboBoxPrinter = new ComboBox();
			this.labelPaper = new Label();
			this.comboBoxPaper = new ComboBox();
			this.checkBoxLandscape = new CheckBox();
			this.labelScale = new Label();
			this.comboBoxScale = new ComboBox();
			this.checkBoxTitle = new CheckBox();
			this.textBoxTitle = new TextBox();
			this.checkBoxBorder = new CheckBox();
			this.checkBoxScaleBar = new CheckBox();
			this.checkBoxScale = new CheckBox();
			this.buttonPrint = new Button();
			this.buttonClose = new Button();
			this.SuspendLayout();
			// labelPrinter
			this.labelPrinter.AutoSize = true;
			this.labelPrinter.Location = new Point(12, 15);
			this.labelPrinter.Text = isJp ? "プリンタ：" : "Printer:";
			// comboBoxPrinter
			this.comboBoxPrinter.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxPrinter.Location = new Point(90, 12);
			this.comboBoxPrinter.Size = new Size(200, 20);
			this.comboBoxPrinter.SelectedIndexChanged += new EventHandler(this.comboBoxPrinter_SelectedIndexChanged);
			// labelPaper
			this.labelPaper.AutoSize = true;
			this.labelPaper.Location = new Point(12, 42);
			this.labelPaper.Text = isJp ? "用紙：" : "Paper:";
			// comboBoxPaper
			this.comboBoxPaper.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxPaper.Location = new Point(90, 39);
			this.comboBoxPaper.Size = new Size(120, 20);
			this.comboBoxPaper.SelectedIndexChanged += new EventHandler(this.Settings_Changed);
			// checkBoxLandscape
			this.checkBoxLandscape.AutoSize = true;
			this.checkBoxLandscape.Location = new Point(220, 41);
			this.checkBoxLandscape.Text = isJp ? "横向き" : "Landscape";
			this.checkBoxLandscape.CheckedChanged += new EventHandler(this.Settings_Changed);
			// labelScale
			this.labelScale.AutoSize = true;
			this.labelScale.Location = new Point(12, 69);
			this.labelScale.Text = isJp ? "縮尺　1/" : "Scale 1/";
			// comboBoxScale
			this.comboBoxScale.Items.AddRange(new object[] { "1000", "2500", "5000", "10000", "25000", "50000", "100000", "200000" });
			this.comboBoxScale.Location = new Point(90, 66);
			this.comboBoxScale.Size = new Size(120, 20);
			this.comboBoxScale.TextChanged += new EventHandler(this.Settings_Changed);
			// checkBoxTitle
			this.checkBoxTitle.AutoSize = true;
			this.checkBoxTitle.Location = new Point(12, 96);
			this.checkBoxTitle.Text = isJp ? "タイトル" : "Title";
			this.checkBoxTitle.CheckedChanged += new EventHandler(this.Settings_Changed);
			// textBoxTitle
			this.textBoxTitle.Location = new Point(90, 94);
			this.textBoxTitle.Size = new Size(200, 19);
			this.textBoxTitle.TextChanged += new EventHandler(this.Settings_Changed);
			// checkBoxBorder
			this.checkBoxBorder.AutoSize = true;
			this.checkBoxBorder.Location = new Point(12, 123);
			this.checkBoxBorder.Text = isJp ? "枠線" : "Border";
			this.checkBoxBorder.CheckedChanged += new EventHandler(this.Settings_Changed);
			// checkBoxScaleBar
			this.checkBoxScaleBar.AutoSize = true;
			this.checkBoxScaleBar.Location = new Point(90, 123);
			this.checkBoxScaleBar.Text = isJp ? "スケールバー" : "Scale bar";
			this.checkBoxScaleBar.CheckedChanged += new EventHandler(this.Settings_Changed);
			// checkBoxScale
			this.checkBoxScale.AutoSize = true;
			this.checkBoxScale.Location = new Point(200, 123);
			this.checkBoxScale.Text = isJp ? "縮尺" : "Scale";
			this.checkBoxScale.CheckedChanged += new EventHandler(this.Settings_Changed);
			// buttonPrint
			this.buttonPrint.Location = new Point(134, 155);
			this.buttonPrint.Size = new Size(75, 23);
			this.buttonPrint.Text = isJp ? "印刷(&P)" : "Print(&P)";
			this.buttonPrint.Click += new EventHandler(this.buttonPrint_Click);
			// buttonClose
			this.buttonClose.Location = new Point(215, 155);
			this.buttonClose.Size = new Size(75, 23);
			this.buttonClose.Text = isJp ? "閉じる" : "Close";
			this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
			// PrintPreviewForm
			this.ClientSize = new Size(304, 190);
			this.Controls.AddRange(new Control[] { this.labelPrinter, this.comboBoxPrinter, this.labelPaper, this.comboBoxPaper,
				this.checkBoxLandscape, this.labelScale, this.comboBoxScale, this.checkBoxTitle, this.textBoxTitle,
				this.checkBoxBorder, this.checkBoxScaleBar, this.checkBoxScale, this.buttonPrint, this.buttonClose });
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = isJp ? "印刷プレビュー" : "Print preview";
			this.FormClosed += new FormClosedEventHandler(this.PrintPreviewForm_FormClosed);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
