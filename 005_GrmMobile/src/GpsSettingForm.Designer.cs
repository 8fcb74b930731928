namespace GrmMobile {
    partial class GpsSettingForm {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GpsSettingForm));
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxPort = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBoxBaudRate = new System.Windows.Forms.ComboBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.comboBoxTrackInterval = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.buttonScanPort = new System.Windows.Forms.Button();
            this.labelGuide = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.buttonSelectSaveFolder = new System.Windows.Forms.Button();
            this.textBoxSaveFolder = new System.Windows.Forms.TextBox();
            this.checkBoxUseInnerGPS = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.Location = new System.Drawing.Point(12, 87);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 18);
            this.label1.TabIndex = 7;
            this.label1.Text = "通信ポート：";
            // 
            // comboBoxPort
            // 
            this.comboBoxPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPort.Location = new System.Drawing.Point(106, 84);
            this.comboBoxPort.Name = "comboBoxPort";
            this.comboBoxPort.Size = new System.Drawing.Size(80, 26);
            this.comboBoxPort.TabIndex = 1;
            this.comboBoxPort.MouseEnter += new System.EventHandler(this.Ctrl_MouseEnter);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label2.Location = new System.Drawing.Point(12, 119);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(68, 18);
            this.label2.TabIndex = 6;
            this.label2.Text = "通信速度：";
            // 
            // comboBoxBaudRate
            // 
            this.comboBoxBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxBaudRate.Items.AddRange(new object[] {
            "4800",
            "9600"});
            this.comboBoxBaudRate.Location = new System.Drawing.Point(106, 116);
            this.comboBoxBaudRate.Name = "comboBoxBaudRate";
            this.comboBoxBaudRate.Size = new System.Drawing.Size(80, 26);
            this.comboBoxBaudRate.TabIndex = 1;
            this.comboBoxBaudRate.MouseEnter += new System.EventHandler(this.Ctrl_MouseEnter);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(192, 215);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(80, 28);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "キャンセル";
            this.buttonCancel.MouseEnter += new System.EventHandler(this.Ctrl_MouseEnter);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(106, 215);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(80, 28);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "接続する";
            this.buttonOK.MouseEnter += new System.EventHandler(this.Ctrl_MouseEnter);
            // 
            // comboBoxTrackInterval
            // 
            this.comboBoxTrackInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTrackInterval.Items.AddRange(new object[] {
            "1[秒]",
            "2[秒]",
            "3[秒]",
            "5[秒]",
            "10[秒]",
            "30[秒]",
            "15[秒]",
            "1[分]",
            "5[分]",
            "10[分]"});
            this.comboBoxTrackInterval.Location = new System.Drawing.Point(106, 148);
            this.comboBoxTrackInterval.Name = "comboBoxTrackInterval";
            this.comboBoxTrackInterval.Size = new System.Drawing.Size(80, 26);
            this.comboBoxTrackInterval.TabIndex = 1;
            this.comboBoxTrackInterval.MouseEnter += new System.EventHandler(this.Ctrl_MouseEnter);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label4.Location = new System.Drawing.Point(12, 151);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(92, 18);
            this.label4.TabIndex = 5;
            this.label4.Text = "トラック間隔：";
            // 
            // buttonScanPort
            // 
            this.buttonScanPort.Font = new System.Drawing.Font("メイリオ", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.buttonScanPort.Location = new System.Drawing.Point(192, 84);
            this.buttonScanPort.Name = "buttonScanPort";
            this.buttonScanPort.Size = new System.Drawing.Size(80, 26);
            this.buttonScanPort.TabIndex = 9;
            this.buttonScanPort.Text = "スキャン";
            this.buttonScanPort.UseVisualStyleBackColor = true;
            this.buttonScanPort.Click += new System.EventHandler(this.buttonScanPort_Click);
            this.buttonScanPort.MouseEnter += new System.EventHandler(this.Ctrl_MouseEnter);
            // 
            // labelGuide
            // 
            this.labelGuide.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelGuide.Font = new System.Drawing.Font("メイリオ", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.labelGuide.Location = new System.Drawing.Point(2, 2);
            this.labelGuide.Name = "labelGuide";
            this.labelGuide.Size = new System.Drawing.Size(279, 39);
            this.labelGuide.TabIndex = 8;
            this.labelGuide.Text = "GPSに接続する条件を指定してください。";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label3.Location = new System.Drawing.Point(12, 183);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(68, 18);
            this.label3.TabIndex = 5;
            this.label3.Text = "保存場所：";
            // 
            // buttonSelectSaveFolder
            // 
            this.buttonSelectSaveFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectSaveFolder.Font = new System.Drawing.Font("メイリオ", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.buttonSelectSaveFolder.Location = new System.Drawing.Point(245, 179);
            this.buttonSelectSaveFolder.Name = "buttonSelectSaveFolder";
            this.buttonSelectSaveFolder.Size = new System.Drawing.Size(27, 26);
            this.buttonSelectSaveFolder.TabIndex = 9;
            this.buttonSelectSaveFolder.Text = "...";
            this.buttonSelectSaveFolder.UseVisualStyleBackColor = true;
            this.buttonSelectSaveFolder.Click += new System.EventHandler(this.buttonSelectSaveFolder_Click);
            this.buttonSelectSaveFolder.MouseEnter += new System.EventHandler(this.Ctrl_MouseEnter);
            // 
            // textBoxSaveFolder
            // 
            this.textBoxSaveFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxSaveFolder.Location = new System.Drawing.Point(106, 180);
            this.textBoxSaveFolder.Name = "textBoxSaveFolder";
            this.textBoxSaveFolder.ReadOnly = true;
            this.textBoxSaveFolder.Size = new System.Drawing.Size(140, 25);
            this.textBoxSaveFolder.TabIndex = 10;
            this.textBoxSaveFolder.MouseEnter += new System.EventHandler(this.Ctrl_MouseEnter);
            // 
            // checkBoxUseInnerGPS
            // 
            this.checkBoxUseInnerGPS.AutoSize = true;
            this.checkBoxUseInnerGPS.Location = new System.Drawing.Point(15, 44);
            this.checkBoxUseInnerGPS.Name = "checkBoxUseInnerGPS";
            this.checkBoxUseInnerGPS.Size = new System.Drawing.Size(135, 22);
            this.checkBoxUseInnerGPS.TabIndex = 11;
            this.checkBoxUseInnerGPS.Text = "内蔵GPSを使用する";
            this.checkBoxUseInnerGPS.UseVisualStyleBackColor = true;
            this.checkBoxUseInnerGPS.CheckedChanged += new System.EventHandler(this.checkBoxUseInnerGPS_CheckedChanged);
            // 
            // GpsSettingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(284, 255);
            this.Controls.Add(this.checkBoxUseInnerGPS);
            this.Controls.Add(this.textBoxSaveFolder);
            this.Controls.Add(this.buttonSelectSaveFolder);
            this.Controls.Add(this.buttonScanPort);
            this.Controls.Add(this.labelGuide);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBoxTrackInterval);
            this.Controls.Add(this.comboBoxBaudRate);
            this.Controls.Add(this.comboBoxPort);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "GpsSettingForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "GPS接続設定";
            this.Load += new System.EventHandler(this.GpsSettingForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBoxPort;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBoxBaudRate;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.ComboBox comboBoxTrackInterval;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button buttonScanPort;
        private System.Windows.Forms.Label labelGuide;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button buttonSelectSaveFolder;
        private System.Windows.Forms.TextBox textBoxSaveFolder;
        private System.Windows.Forms.CheckBox checkBoxUseInnerGPS;
    }
}
