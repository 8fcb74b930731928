using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
	partial class SizeSelectBox
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			comboBoxUnit = new ComboBox();
			textBoxSize = new TextBox();
			SuspendLayout();
			// comboBoxUnit
			comboBoxUnit.Dock = DockStyle.Right;
			comboBoxUnit.FormattingEnabled = true;
			comboBoxUnit.Items.AddRange(new object[] { "pixel", "meter" });
			comboBoxUnit.Location = new Point(60, 0);
			comboBoxUnit.Name = "comboBoxUnit";
			comboBoxUnit.Size = new Size(60, 20);
			comboBoxUnit.TabIndex = 0;
			// textBoxSize
			textBoxSize.Dock = DockStyle.Fill;
			textBoxSize.Location = new Point(0, 0);
			textBoxSize.Name = "textBoxSize";
			textBoxSize.Size = new Size(60, 19);
			textBoxSize.TabIndex = 1;
			textBoxSize.Text = "0";
			textBoxSize.TextAlign = HorizontalAlignment.Right;
			// SizeSelectBox
			AutoScaleDimensions = new SizeF(6F, 12F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(textBoxSize);
			Controls.Add(comboBoxUnit);
			Name = "SizeSelectBox";
			Size = new Size(120, 20);
			ResumeLayout(false);
			PerformLayout();
		}

		private ComboBox comboBoxUnit;
		private TextBox textBoxSize;
	}
}
