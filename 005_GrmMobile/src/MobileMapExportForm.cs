/*
 * Shows a modal dialog that collects an export folder, an output mode and a clipping choice for a
 * mobile map export. Form_Load restores the last choices from AlnoRex.GIS.AppConfig, and the OK
 * handler writes them back. The caller reads SelectedExportFolder, IsExportAsImage and IsClipping
 * once ShowDialog returns OK. If the chosen folder already holds files, OK asks before closing,
 * and answering No keeps the dialog open.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace GrmMobile
{
	public class MobileMapExportForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Keys into AlnoRex.GIS.AppConfig. The mode key stores whether the original-format option
		/// was chosen, as a bool string, so "True" means not exporting as images.
		/// </summary>
		const string ctLastExportFolder = "MobileMapLastExportFolder";
		const string ctLastExportMode = "MobileMapLastExportMode";
		const string ctLastExportClipping = "MobileMapLastExportClipping";

		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Label labelGuide;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button buttonSelectSaveFolder;
		private System.Windows.Forms.TextBox textBoxSaveFolder;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox checkBoxClip;
		private System.Windows.Forms.RadioButton radioButton1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton radioButton2;
		private System.Windows.Forms.Label label2;
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MobileMapExportForm));
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.labelGuide = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.buttonSelectSaveFolder = new System.Windows.Forms.Button();
			this.textBoxSaveFolder = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.checkBoxClip = new System.Windows.Forms.CheckBox();
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.radioButton2 = new System.Windows.Forms.RadioButton();
			this.label2 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(382, 332);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(80, 28);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "キャンセル";
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.Location = new System.Drawing.Point(296, 332);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(80, 28);
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Text = "出力する";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// labelGuide
			// 
			this.labelGuide.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelGuide.AutoSize = true;
			this.labelGuide.Font = new System.Drawing.Font("メイリオ", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.labelGuide.Location = new System.Drawing.Point(12, 4);
			this.labelGuide.Name = "labelGuide";
			this.labelGuide.Size = new System.Drawing.Size(283, 17);
			this.labelGuide.TabIndex = 8;
			this.labelGuide.Text = "モバイル地図を出力するフォルダを選択してください。";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label3.Location = new System.Drawing.Point(12, 28);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(68, 18);
			this.label3.TabIndex = 5;
			this.label3.Text = "保存場所：";
			// 
			// buttonSelectSaveFolder
			// 
			this.buttonSelectSaveFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonSelectSaveFolder.Font = new System.Drawing.Font("メイリオ", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.buttonSelectSaveFolder.Location = new System.Drawing.Point(435, 24);
			this.buttonSelectSaveFolder.Name = "buttonSelectSaveFolder";
			this.buttonSelectSaveFolder.Size = new System.Drawing.Size(27, 26);
			this.buttonSelectSaveFolder.TabIndex = 9;
			this.buttonSelectSaveFolder.Text = "...";
			this.buttonSelectSaveFolder.UseVisualStyleBackColor = true;
			this.buttonSelectSaveFolder.Click += new System.EventHandler(this.buttonSelectSaveFolder_Click);
			// 
			// textBoxSaveFolder
			// 
			this.textBoxSaveFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxSaveFolder.Location = new System.Drawing.Point(78, 25);
			this.textBoxSaveFolder.Name = "textBoxSaveFolder";
			this.textBoxSaveFolder.ReadOnly = true;
			this.textBoxSaveFolder.Size = new System.Drawing.Size(359, 25);
			this.textBoxSaveFolder.TabIndex = 10;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.checkBoxClip);
			this.groupBox1.Controls.Add(this.radioButton1);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new System.Drawing.Point(12, 64);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(450, 120);
			this.groupBox1.TabIndex = 11;
			this.groupBox1.TabStop = false;
			// 
			// checkBoxClip
			// 
			this.checkBoxClip.AutoSize = true;
			this.checkBoxClip.Location = new System.Drawing.Point(25, 80);
			this.checkBoxClip.Name = "checkBoxClip";
			this.checkBoxClip.Size = new System.Drawing.Size(248, 16);
			this.checkBoxClip.TabIndex = 1;
			this.checkBoxClip.Text = "地図ビューに表示されている要素だけを切り出す";
			this.checkBoxClip.UseVisualStyleBackColor = true;
			// 
			// radioButton1
			// 
			this.radioButton1.AutoSize = true;
			this.radioButton1.Checked = true;
			this.radioButton1.Location = new System.Drawing.Point(6, 0);
			this.radioButton1.Name = "radioButton1";
			this.radioButton1.Size = new System.Drawing.Size(168, 16);
			this.radioButton1.TabIndex = 0;
			this.radioButton1.TabStop = true;
			this.radioButton1.Text = "元のデータ形式のまま出力する";
			this.radioButton1.UseVisualStyleBackColor = true;
			this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label1.Font = new System.Drawing.Font("メイリオ", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label1.Location = new System.Drawing.Point(22, 25);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(422, 52);
			this.label1.TabIndex = 8;
			this.label1.Text = "Shapeファイルや画像(gi4)は、そのままのファイル形式・構成で出力されます。Shapeをベクトルのまま出力したい場合や、狭い範囲を出力する場合にはこちらを選択してください。";
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.Add(this.radioButton2);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Location = new System.Drawing.Point(12, 190);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(450, 120);
			this.groupBox2.TabIndex = 11;
			this.groupBox2.TabStop = false;
			// 
			// radioButton2
			// 
			this.radioButton2.AutoSize = true;
			this.radioButton2.Location = new System.Drawing.Point(6, 0);
			this.radioButton2.Name = "radioButton2";
			this.radioButton2.Size = new System.Drawing.Size(188, 16);
			this.radioButton2.TabIndex = 0;
			this.radioButton2.TabStop = true;
			this.radioButton2.Text = "全てのレイヤを画像化して出力する";
			this.radioButton2.UseVisualStyleBackColor = true;
			this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label2.Font = new System.Drawing.Font("メイリオ", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label2.Location = new System.Drawing.Point(22, 25);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(422, 80);
			this.label2.TabIndex = 8;
			this.label2.Text = "Shapeファイル等のベクトルデータも全て画像化して出力されます。市町村全域、都道府県全域などのように、広域を出力する場合や、等高線等の大量のベクトルデータを出力する場合にはこちらを選択してください。ただし、出力に数時間～数十時間かかる場合があります。";
			// 
			// MobileMapExportForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(474, 372);
			this.Controls.Add(this.buttonSelectSaveFolder);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.textBoxSaveFolder);
			this.Controls.Add(this.labelGuide);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.label3);
			this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MobileMapExportForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "モバイル地図エクスポート";
			this.Load += new System.EventHandler(this.Form_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public MobileMapExportForm()
		{
			InitializeComponent();

			// The designer texts are Japanese. For any other language, each visible text is
			// replaced with English here, which works only after InitializeComponent has created
			// the controls.
			if(AlnoRex.GIS.Localizer.IsLangJp == false)
			{
				this.Text = "Mobile map export";
				this.labelGuide.Text = "Select export folder.";
				this.label3.Text = "Save folder";
				this.radioButton1.Text = "Export as original formatted files.";
				this.label1.Text = "In this option, map files are exported as original data formatted files. for example, shape files are exported as shape files. In most cases, select this option.";
				this.checkBoxClip.Text = "Clip features by displaying view area.";
				this.radioButton2.Text = "Export as image files.";
				this.label2.Text = "In this option, all map files are exchanged to image format and exported as image files. This option is needed for huge vector data like contour map. This option takes a very long time to exchanging.";
				this.buttonOK.Text = "Export";
				this.buttonCancel.Text = "Cancel";
			}
		}

		private void Form_Load(object sender, System.EventArgs e)
		{
			string folder = AlnoRex.GIS.AppConfig[ctLastExportFolder];
			// A remembered folder that no longer exists is dropped, and the box starts empty.
			this.textBoxSaveFolder.Text = Directory.Exists(folder)? folder : "";

			bool bOriginalFormat = true;
			// If a key is missing, the dialog falls back to original format with clipping on.
			if(AlnoRex.GIS.AppConfig.Contains(ctLastExportMode))
				bOriginalFormat = Convert.ToBoolean(AlnoRex.GIS.AppConfig[ctLastExportMode]);
			this.radioButton1.Checked = bOriginalFormat;
			this.radioButton2.Checked = ! bOriginalFormat;

			this.checkBoxClip.Checked = true;
			if (AlnoRex.GIS.AppConfig.Contains( ctLastExportClipping ))
				this.checkBoxClip.Checked = Convert.ToBoolean( AlnoRex.GIS.AppConfig[ctLastExportClipping] );
		}

		/// <summary>
		/// The text box is read-only, so only this setter and the folder browser change the folder.
		/// </summary>
		public string SelectedExportFolder
		{
			set
			{
				this.textBoxSaveFolder.Text = value;
			}
			get
			{
				return this.textBoxSaveFolder.Text;
			}
		}
		public bool IsExportAsImage
		{
			get
			{
				return this.radioButton2.Checked;
			}
		}
		public bool IsClipping
		{
			get
			{
				return this.checkBoxClip.Checked;
			}
		}

		private void buttonSelectSaveFolder_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog fbd = new FolderBrowserDialog();

			fbd.SelectedPath = this.textBoxSaveFolder.Text;
			if(fbd.ShowDialog() == DialogResult.OK)
				this.textBoxSaveFolder.Text = fbd.SelectedPath;

			fbd.Dispose();
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			//前回出力情報を保存
			AlnoRex.GIS.AppConfig.Update(ctLastExportFolder, this.textBoxSaveFolder.Text);
			// These values are saved before the overwrite check, so they persist even if the user
			// then answers No.
			AlnoRex.GIS.AppConfig.Update(ctLastExportMode, this.radioButton1.Checked.ToString());
			AlnoRex.GIS.AppConfig.Update(ctLastExportClipping, this.checkBoxClip.Checked.ToString());

			//指定フォルダが存在する場合、再度確認
			string folder = this.textBoxSaveFolder.Text;
			// Only files directly inside the folder are counted, so a folder that holds only
			// subfolders closes the dialog without a prompt.
			if(Directory.Exists(folder))
			{
				string folderName = Path.GetFileName(folder);

				string[] files = Directory.GetFiles(this.textBoxSaveFolder.Text);
				if(files != null && files.Length > 0)
				{
					bool isLangJp = AlnoRex.GIS.Localizer.IsLangJp;

					string message = (isLangJp? "出力フォルダ「" + folderName + "」の下には既にファイル群が存在します。上書きしますか？" : "Specified folder [" + folderName + "] is already exists. Overwrite ?");
					string title = (isLangJp? "上書き確認" : "Overwriting");
					// The default button is No, so pressing Enter does not overwrite. Returning
					// here leaves DialogResult unset and the form open.
					if(DialogResult.Yes != MessageBox.Show(message, title, MessageBoxButtons.YesNo,
						MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
						return;
				}
			}

			// Setting DialogResult makes ShowDialog return OK. The Cancel button returns Cancel
			// through its own DialogResult property.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void radioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			// The two radio buttons sit in different group boxes, so WinForms does not make them
			// exclusive, and this handler keeps them opposite. Setting the other button raises its
			// CheckedChanged, which assigns the first button the value it already holds, so the
			// chain stops.
			if(sender == this.radioButton1)
				this.radioButton2.Checked = ! this.radioButton1.Checked;
			else if(sender == this.radioButton2)
				this.radioButton1.Checked = ! this.radioButton2.Checked;
		}
	}
}
