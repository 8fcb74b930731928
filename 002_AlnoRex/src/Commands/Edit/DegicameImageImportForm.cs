/*
 * Dialog that asks whether nearby points should be merged into one and, if so, within what
 * distance. Pressing OK checks the distance and then closes the dialog with DialogResult.OK. The
 * caller reads IsMargePoints and MargeRange afterwards. The time-stamp check box and the date and
 * time boxes are created hidden.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex.Commands.Edit
{
	public class DegicameImageImportForm : Form
	{
		private TextBox textBoxRange;
		private Button buttonOK;
		private Label labelDistance;
		private Label labelDistanceUnit;
		private CheckBox checkBoxMarge;
		private CheckBox checkBoxTime;
		private TextBox textBox1;
		private Label labelUnitH;
		private TextBox textBox2;
		private Label labelUnitMin;
		private TextBox textBox3;
		private TextBox textBox4;
		private Label labelUnitY;
		private Label labelUnitM;
		private TextBox textBox5;
		private Label labelUnitD;

		System.ComponentModel.IContainer components = null;

		public DegicameImageImportForm()
		{
			InitializeComponent();
			GIS.AppConfig.SetFormIcon(this);

			// The designer sets Japanese captions, so for other languages the visible texts are
			// replaced here, after InitializeComponent has created the controls.
			if (!GIS.IsLangJp)
			{
				this.Text = "Camera image layout";
				checkBoxMarge.Text      = "Marge near points";
				labelDistance.Text      = "Dist:";
				labelDistanceUnit.Text  = "meter";
				checkBoxTime.Text       = "Correct file time stamp";
				labelUnitY.Text         = "(YYYY)";
				labelUnitM.Text         = "(MM)";
				labelUnitD.Text         = "(DD)";
				labelUnitH.Text         = "(HH)";
				labelUnitMin.Text       = "(mm)";
			}
		}

		private void Form_Load(object sender, EventArgs e)
		{
		}

		private void Form_Closed(object sender, FormClosedEventArgs e)
		{
		}

		public bool IsMargePoints
		{
			get { return checkBoxMarge.Checked; }
		}
		/// <summary>
		/// Parses the text with the current culture on every read and throws if it is not a number,
		/// so read it only after OK has accepted the input.
		/// </summary>
		public double MargeRange
		{
			get { return Convert.ToDouble(textBoxRange.Text); }
		}

		private void checkBox_CheckedChanged(object sender, EventArgs e)
		{
			// Enables the distance label, box and unit only while merging is checked. The time
			// check box also calls this handler, but only the merge state decides the result.
			bool b = labelDistance.Enabled = labelDistanceUnit.Enabled = textBoxRange.Enabled = checkBoxMarge.Checked;
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// With merging off, the distance is not checked. Zero is accepted, while a negative or
			// unparsable value shows a message and returns, which leaves the dialog open with no
			// result set.
			if (checkBoxMarge.Checked)
			{
				bool jp = GIS.IsLangJp;
				try
				{
					double d = Convert.ToDouble(textBoxRange.Text);
					if (d < 0) { MessageBox.Show( jp ? "「距離」には正の数値を指定してください。" : "Input positive value for Distance."); return; }
				}
				catch
				{
					MessageBox.Show(jp ? "「距離」には正の数値を指定してください。" : "Input positive value for Distance."); return;
				}
			}
			DialogResult = DialogResult.OK;
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DegicameImageImportForm));
			this.textBoxRange = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.labelDistance = new System.Windows.Forms.Label();
			this.labelDistanceUnit = new System.Windows.Forms.Label();
			this.checkBoxMarge = new System.Windows.Forms.CheckBox();
			this.checkBoxTime = new System.Windows.Forms.CheckBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.labelUnitH = new System.Windows.Forms.Label();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.labelUnitMin = new System.Windows.Forms.Label();
			this.textBox3 = new System.Windows.Forms.TextBox();
			this.textBox4 = new System.Windows.Forms.TextBox();
			this.labelUnitY = new System.Windows.Forms.Label();
			this.labelUnitM = new System.Windows.Forms.Label();
			this.textBox5 = new System.Windows.Forms.TextBox();
			this.labelUnitD = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// textBoxRange
			// 
			this.textBoxRange.Location = new System.Drawing.Point(85, 39);
			this.textBoxRange.Name = "textBoxRange";
			this.textBoxRange.Size = new System.Drawing.Size(24, 25);
			this.textBoxRange.TabIndex = 2;
			this.textBoxRange.Text = "10";
			this.textBoxRange.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.Location = new System.Drawing.Point(267, 133);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 28);
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// labelDistance
			// 
			this.labelDistance.AutoSize = true;
			this.labelDistance.Location = new System.Drawing.Point(35, 42);
			this.labelDistance.Name = "labelDistance";
			this.labelDistance.Size = new System.Drawing.Size(44, 18);
			this.labelDistance.TabIndex = 4;
			this.labelDistance.Text = "距離：";
			// 
			// labelDistanceUnit
			// 
			this.labelDistanceUnit.AutoSize = true;
			this.labelDistanceUnit.Location = new System.Drawing.Point(115, 42);
			this.labelDistanceUnit.Name = "labelDistanceUnit";
			this.labelDistanceUnit.Size = new System.Drawing.Size(56, 18);
			this.labelDistanceUnit.TabIndex = 4;
			this.labelDistanceUnit.Text = "メートル";
			// 
			// checkBoxMarge
			// 
			this.checkBoxMarge.AutoSize = true;
			this.checkBoxMarge.Checked = true;
			this.checkBoxMarge.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxMarge.Location = new System.Drawing.Point(12, 17);
			this.checkBoxMarge.Name = "checkBoxMarge";
			this.checkBoxMarge.Size = new System.Drawing.Size(267, 22);
			this.checkBoxMarge.TabIndex = 5;
			this.checkBoxMarge.Text = "互いに近くにある地点情報は１つにまとめる";
			this.checkBoxMarge.UseVisualStyleBackColor = true;
			this.checkBoxMarge.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// checkBoxTime
			// 
			this.checkBoxTime.AutoSize = true;
			this.checkBoxTime.Location = new System.Drawing.Point(12, 80);
			this.checkBoxTime.Name = "checkBoxTime";
			this.checkBoxTime.Size = new System.Drawing.Size(231, 22);
			this.checkBoxTime.TabIndex = 5;
			this.checkBoxTime.Text = "ファイルのタイムスタンプを補正する";
			this.checkBoxTime.UseVisualStyleBackColor = true;
			this.checkBoxTime.Visible = false;
			this.checkBoxTime.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(203, 104);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(24, 25);
			this.textBox1.TabIndex = 2;
			this.textBox1.Text = "0";
			this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.textBox1.Visible = false;
			// 
			// labelUnitH
			// 
			this.labelUnitH.AutoSize = true;
			this.labelUnitH.Location = new System.Drawing.Point(233, 107);
			this.labelUnitH.Name = "labelUnitH";
			this.labelUnitH.Size = new System.Drawing.Size(32, 18);
			this.labelUnitH.TabIndex = 4;
			this.labelUnitH.Text = "時間";
			this.labelUnitH.Visible = false;
			// 
			// textBox2
			// 
			this.textBox2.Location = new System.Drawing.Point(271, 104);
			this.textBox2.Name = "textBox2";
			this.textBox2.Size = new System.Drawing.Size(24, 25);
			this.textBox2.TabIndex = 2;
			this.textBox2.Text = "0";
			this.textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.textBox2.Visible = false;
			// 
			// labelUnitMin
			// 
			this.labelUnitMin.AutoSize = true;
			this.labelUnitMin.Location = new System.Drawing.Point(301, 107);
			this.labelUnitMin.Name = "labelUnitMin";
			this.labelUnitMin.Size = new System.Drawing.Size(20, 18);
			this.labelUnitMin.TabIndex = 4;
			this.labelUnitMin.Text = "分";
			this.labelUnitMin.Visible = false;
			// 
			// textBox3
			// 
			this.textBox3.Location = new System.Drawing.Point(38, 104);
			this.textBox3.Name = "textBox3";
			this.textBox3.Size = new System.Drawing.Size(24, 25);
			this.textBox3.TabIndex = 2;
			this.textBox3.Text = "0";
			this.textBox3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.textBox3.Visible = false;
			// 
			// textBox4
			// 
			this.textBox4.Location = new System.Drawing.Point(94, 104);
			this.textBox4.Name = "textBox4";
			this.textBox4.Size = new System.Drawing.Size(24, 25);
			this.textBox4.TabIndex = 2;
			this.textBox4.Text = "0";
			this.textBox4.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.textBox4.Visible = false;
			// 
			// labelUnitY
			// 
			this.labelUnitY.AutoSize = true;
			this.labelUnitY.Location = new System.Drawing.Point(68, 107);
			this.labelUnitY.Name = "labelUnitY";
			this.labelUnitY.Size = new System.Drawing.Size(20, 18);
			this.labelUnitY.TabIndex = 4;
			this.labelUnitY.Text = "年";
			this.labelUnitY.Visible = false;
			// 
			// labelUnitM
			// 
			this.labelUnitM.AutoSize = true;
			this.labelUnitM.Location = new System.Drawing.Point(124, 107);
			this.labelUnitM.Name = "labelUnitM";
			this.labelUnitM.Size = new System.Drawing.Size(20, 18);
			this.labelUnitM.TabIndex = 4;
			this.labelUnitM.Text = "月";
			this.labelUnitM.Visible = false;
			// 
			// textBox5
			// 
			this.textBox5.Location = new System.Drawing.Point(147, 104);
			this.textBox5.Name = "textBox5";
			this.textBox5.Size = new System.Drawing.Size(24, 25);
			this.textBox5.TabIndex = 2;
			this.textBox5.Text = "0";
			this.textBox5.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.textBox5.Visible = false;
			// 
			// labelUnitD
			// 
			this.labelUnitD.AutoSize = true;
			this.labelUnitD.Location = new System.Drawing.Point(177, 107);
			this.labelUnitD.Name = "labelUnitD";
			this.labelUnitD.Size = new System.Drawing.Size(20, 18);
			this.labelUnitD.TabIndex = 4;
			this.labelUnitD.Text = "日";
			this.labelUnitD.Visible = false;
			// 
			// DegicameImageImportForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(354, 173);
			this.Controls.Add(this.checkBoxTime);
			this.Controls.Add(this.checkBoxMarge);
			this.Controls.Add(this.labelUnitD);
			this.Controls.Add(this.labelUnitM);
			this.Controls.Add(this.labelUnitMin);
			this.Controls.Add(this.labelUnitY);
			this.Controls.Add(this.labelUnitH);
			this.Controls.Add(this.labelDistanceUnit);
			this.Controls.Add(this.labelDistance);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.textBox5);
			this.Controls.Add(this.textBox4);
			this.Controls.Add(this.textBox2);
			this.Controls.Add(this.textBox3);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.textBoxRange);
			this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DegicameImageImportForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "デジカメ画像の配置";
			this.Load += new System.EventHandler(this.Form_Load);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form_Closed);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
