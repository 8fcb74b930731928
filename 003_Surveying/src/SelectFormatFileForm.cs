/*
 * Modal dialog for choosing the Excel format file used for the survey report export: the bundled
 * default, the file chosen last time, or one picked with a file dialog. A chosen path is placed in
 * SelectedFile and DialogResult becomes OK, which closes the form; the Cancel button closes it
 * with Cancel. The last picked file and its folder are kept in AppConfig so the "last file" button
 * and the file dialog's start folder persist between runs. Buttons are enabled on load only when
 * their file exists, and the default file name depends on whether the interface language is
 * Japanese.
 */
using System;
using System.Windows.Forms;

using static AlnoRex.GIS;

namespace Surveying
{
    public partial class SelectFormatFileForm : Form
    {
		/// <summary>
		/// AppConfig keys for the last picked file and its folder; only buttonCustom_Click writes
		/// them.
		/// </summary>
		private const string ctLastServeyFormatFile = "SurveyingLastFormatFile";
		private const string ctLastServeyFormatFolder = "SurveyingLastFormatFolder";

        /// <summary>
        /// Path returned to the caller; empty until one of the choice buttons sets it.
        /// </summary>
        public string SelectedFile = "";
        private Button buttonDefaultFile;
        private Label label1;
        private Button buttonLastFile;
        private Button buttonCustom;
        private Button buttonCancel;
        
        /// <summary>
        /// Designer texts are Japanese, so every visible string is replaced with English when the
        /// language is not Japanese.
        /// </summary>
        public SelectFormatFileForm() {
            InitializeComponent();
            if (!Localizer.IsLangJp){
                this.Text = "Select format file";
                label1.Text = "Select the format file to export survey report.";
                buttonDefaultFile.Text = "use default format file";
                buttonLastFile.Text = "use last time used format file";
                buttonCustom.Text = "select a format file";
                buttonCancel.Text = "Cancel";
            }
        }

        private void Form_Load(object sender, EventArgs e) {
            AppConfig.SetFormIcon(this);
            string stdxls = AppWorksMain.AppRootPath + "\\ExportForms\\SurveyReportExportForm.xls";
            if (!Localizer.IsLangJp) stdxls = AppWorksMain.AppRootPath + "\\ExportForms\\SurveyReportExportFormEN.xls";
            // Disables the default choice when the bundled file for the current language is
            // missing.
            buttonDefaultFile.Enabled = System.IO.File.Exists(stdxls);

            string lastxls = "";
            if (AppConfig.Contains(ctLastServeyFormatFile)) lastxls = AppConfig[ctLastServeyFormatFile];
            // File.Exists returns false for the empty path, so the button stays disabled when no
            // last file was ever saved.
            buttonLastFile.Enabled = System.IO.File.Exists(lastxls);
        }

        private void buttonCustom_Click(object sender, System.EventArgs e)
        {
            string folder = "";
            if (AppConfig.Contains(ctLastServeyFormatFolder)) folder = AppConfig[ctLastServeyFormatFolder];
            // An empty initial folder lets the file dialog use its own default location.
            if (!System.IO.Directory.Exists(folder)) folder = "";

            System.Windows.Forms.OpenFileDialog f = new System.Windows.Forms.OpenFileDialog();
            f.InitialDirectory = folder;
            f.Filter = Localizer.IsLangJp ? "xlsファイル(*.xls)|*.xls" : "xls files(*.xls)|*.xls";
            // Cancelling the file dialog leaves this form open so another choice can be made.
            if (f.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                f.Dispose();
                return;
            }
            string xls = f.FileName;
            f.Dispose();
            // Both keys are updated, which makes the "last file" button enabled the next time the
            // form loads.
            AppConfig.Update(ctLastServeyFormatFolder, System.IO.Path.GetDirectoryName(xls));
            AppConfig.Update(ctLastServeyFormatFile, xls);

            SelectedFile = xls;
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void buttonDefaultFile_Click(object sender, EventArgs e) {
            SelectedFile =AppWorksMain.AppRootPath + "\\ExportForms\\SurveyReportExportForm.xls";
            if (!Localizer.IsLangJp) SelectedFile = AppWorksMain.AppRootPath + "\\ExportForms\\SurveyReportExportFormEN.xls";
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void buttonLastFile_Click(object sender, EventArgs e) {
            if (AppConfig.Contains(ctLastServeyFormatFile)) SelectedFile = AppConfig[ctLastServeyFormatFile];
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }
    }
}
