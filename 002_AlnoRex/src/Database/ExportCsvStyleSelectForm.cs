/*
 * Dialog that collects CSV or shapefile export options. The caller sets the public flags before
 * showing it, Form_Load copies them into the check boxes, and the OK handler copies the boxes
 * back. After Cancel, the flags keep their incoming values, except for the changes made in the
 * shape case. Setting IsExportFormatShape switches the title from CSV to shp and forces the
 * header-row and line-number options off and disabled.
 */
using System;
using System.Windows.Forms;

namespace AlnoRex.Database {
    public partial class ExportCsvStyleSelectForm : Form
    {
        public bool IsExportFormatShape = false;
        public bool IsExportHeaderLine = true;
        public bool IsExportFooterLine = false;
        public bool IsExportLineNumber = true;
        public bool IsExportHideFields = true;
        public bool IsExportSelectedRowsOnly = false;

        public ExportCsvStyleSelectForm() {
            InitializeComponent();
            // The designer texts are Japanese; when GIS.IsLangJp is false they are replaced with
            // English.
            if (!GIS.IsLangJp) {
                this.Text = "Export in CSV";
                this.checkBoxExportHeaderLine.Text = "Output header row(column names).";
                this.checkBoxExportLineNumber.Text = "Output line number.";
                this.checkBoxExportHideFields.Text = "Output line including hidden columns.";
                this.checkBoxExportSelectedRowsOnly.Text = "Output selected rows.";
                this.buttonCancel.Text = "Cancel";
            }
        }

        private void Form_Load(object sender, System.EventArgs e) {
            if (this.IsExportFormatShape) {
                // Replace changes the title only if it contains the literal text CSV, which both
                // the Japanese and the English titles do.
                this.Text = this.Text.Replace("CSV", "shp");
                this.IsExportHeaderLine = false;
                this.IsExportLineNumber = false;
                this.checkBoxExportHeaderLine.Enabled = false;
                this.checkBoxExportLineNumber.Enabled = false;
            }
            this.checkBoxExportHeaderLine.Checked = this.IsExportHeaderLine;
            this.checkBoxExportLineNumber.Checked = this.IsExportLineNumber;
            this.checkBoxExportHideFields.Checked = this.IsExportHideFields;
            this.checkBoxExportSelectedRowsOnly.Checked = this.IsExportSelectedRowsOnly;
        }

        private void buttonOK_Click(object sender, System.EventArgs e) {
            this.IsExportHeaderLine = this.checkBoxExportHeaderLine.Checked;
            this.IsExportLineNumber = this.checkBoxExportLineNumber.Checked;
            this.IsExportHideFields = this.checkBoxExportHideFields.Checked;
            this.IsExportSelectedRowsOnly = this.checkBoxExportSelectedRowsOnly.Checked;
        }
    }
}
