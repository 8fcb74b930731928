using System;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
    partial class ImportImageWizardForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportImageWizardForm));
			this.label1 = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.panelSelectScenario = new System.Windows.Forms.Panel();
            this.buttonSelectScenarioNumericMap = new System.Windows.Forms.Button();
            this.buttonSelectScenarioGeoTiff = new System.Windows.Forms.Button();
            this.buttonSelectScenarioAnyDo = new System.Windows.Forms.Button();
            this.buttonSelectScenarioSpecifyCorners = new System.Windows.Forms.Button();
            this.buttonSelectScenarioGIC = new System.Windows.Forms.Button();
            this.panelSelectScenario.SuspendLayout();
            this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.label1.Location = new System.Drawing.Point(3, 3);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(317, 24);
			this.label1.TabIndex = 12;
			this.label1.Text = "画像の取り込み方法を選んでください。";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.buttonCancel.Location = new System.Drawing.Point(326, 357);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(88, 32);
			this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "キャンセル";
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Enabled = false;
            this.buttonOK.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.buttonOK.Location = new System.Drawing.Point(232, 357);
            this.buttonOK.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(88, 32);
            this.buttonOK.TabIndex = 9;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.groupBox1.Location = new System.Drawing.Point(12, 345);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox1.Size = new System.Drawing.Size(403, 4);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            // 
            // panelSelectScenario
            // 
			this.panelSelectScenario.Controls.Add(this.buttonSelectScenarioAnyDo);
			this.panelSelectScenario.Controls.Add(this.buttonSelectScenarioSpecifyCorners);
			this.panelSelectScenario.Controls.Add(this.buttonSelectScenarioNumericMap);
			this.panelSelectScenario.Controls.Add(this.buttonSelectScenarioGeoTiff);
			this.panelSelectScenario.Controls.Add(this.label1);
            this.panelSelectScenario.Location = new System.Drawing.Point(12, 10);
            this.panelSelectScenario.Name = "panelSelectScenario";
            this.panelSelectScenario.Size = new System.Drawing.Size(426, 261);
            this.panelSelectScenario.TabIndex = 13;
            // 
            // buttonSelectScenarioAnyDo
            // 
            this.buttonSelectScenarioAnyDo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectScenarioAnyDo.Location = new System.Drawing.Point(24, 171);
            this.buttonSelectScenarioAnyDo.Name = "buttonSelectScenarioAnyDo";
            this.buttonSelectScenarioAnyDo.Size = new System.Drawing.Size(378, 36);
            this.buttonSelectScenarioAnyDo.TabIndex = 0;
            this.buttonSelectScenarioAnyDo.Text = "とにかく取り込む";
            this.buttonSelectScenarioAnyDo.UseVisualStyleBackColor = true;
            this.buttonSelectScenarioAnyDo.Click += new System.EventHandler(this.buttonSelectScenarioAnyDo_Click);
            // 
            // buttonSelectScenarioSpecifyCorners
            // 
            this.buttonSelectScenarioSpecifyCorners.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectScenarioSpecifyCorners.Location = new System.Drawing.Point(24, 129);
            this.buttonSelectScenarioSpecifyCorners.Name = "buttonSelectScenarioSpecifyCorners";
            this.buttonSelectScenarioSpecifyCorners.Size = new System.Drawing.Size(378, 36);
            this.buttonSelectScenarioSpecifyCorners.TabIndex = 0;
            this.buttonSelectScenarioSpecifyCorners.Text = "四隅座標を指定して取り込む";
            this.buttonSelectScenarioSpecifyCorners.UseVisualStyleBackColor = true;
            this.buttonSelectScenarioSpecifyCorners.Click += new System.EventHandler(this.buttonSelectScenarioSpecifyCorners_Click);
            // 
            // buttonSelectScenarioNumericMap
            // 
            this.buttonSelectScenarioNumericMap.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectScenarioNumericMap.Location = new System.Drawing.Point(24, 87);
            this.buttonSelectScenarioNumericMap.Name = "buttonSelectScenarioNumericMap";
            this.buttonSelectScenarioNumericMap.Size = new System.Drawing.Size(378, 36);
            this.buttonSelectScenarioNumericMap.TabIndex = 0;
            this.buttonSelectScenarioNumericMap.Text = "国土地理院　数値地図画像を取り込む";
            this.buttonSelectScenarioNumericMap.UseVisualStyleBackColor = true;
            this.buttonSelectScenarioNumericMap.Click += new System.EventHandler(this.buttonSelectScenarioNumericMap_Click);
            // 
            // buttonSelectScenarioGeoTiff
            // 
            this.buttonSelectScenarioGeoTiff.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectScenarioGeoTiff.Location = new System.Drawing.Point(24, 45);
            this.buttonSelectScenarioGeoTiff.Name = "buttonSelectScenarioGeoTiff";
            this.buttonSelectScenarioGeoTiff.Size = new System.Drawing.Size(378, 36);
            this.buttonSelectScenarioGeoTiff.TabIndex = 0;
            this.buttonSelectScenarioGeoTiff.Text = "GeoTiffファイルから位置情報を取得して取り込む";
            this.buttonSelectScenarioGeoTiff.UseVisualStyleBackColor = true;
            this.buttonSelectScenarioGeoTiff.Click += new System.EventHandler(this.buttonSelectScenarioGeoTiff_Click);
            // 
            // buttonSelectScenarioGIC
            // 
            this.buttonSelectScenarioGIC.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectScenarioGIC.Location = new System.Drawing.Point(21, 289);
            this.buttonSelectScenarioGIC.Name = "buttonSelectScenarioGIC";
            this.buttonSelectScenarioGIC.Size = new System.Drawing.Size(378, 36);
            this.buttonSelectScenarioGIC.TabIndex = 0;
            this.buttonSelectScenarioGIC.Text = "ギョロビュー位置情報ファイルを使用して取り込む";
            this.buttonSelectScenarioGIC.UseVisualStyleBackColor = true;
			this.buttonSelectScenarioGIC.Visible = false;
			this.buttonSelectScenarioGIC.Click += new System.EventHandler(this.buttonSelectScenarioGIC_Click);
            // 
            // ImportImageWizardForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(426, 402);
			this.Controls.Add(this.panelSelectScenario);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonSelectScenarioGIC);
            this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "ImportImageWizardForm";
            this.Text = "画像の取り込み";
            this.Load += new System.EventHandler(this.Form_Load);
            this.panelSelectScenario.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

		private Label label1;
        private Button buttonCancel;
        private Button buttonOK;
        private GroupBox groupBox1;
		private Panel panelSelectScenario;
		private Button buttonSelectScenarioNumericMap;
		private Button buttonSelectScenarioGeoTiff;
        private Button buttonSelectScenarioAnyDo;
        private Button buttonSelectScenarioSpecifyCorners;
        private Button buttonSelectScenarioGIC;

    }
}
