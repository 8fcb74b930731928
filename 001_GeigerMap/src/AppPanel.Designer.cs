namespace GeigerMap
{
    partial class AppPanel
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxImportSurveyData = new System.Windows.Forms.GroupBox();
            this.buttonEditGridPoint = new System.Windows.Forms.Button();
            this.buttonEditGrid = new System.Windows.Forms.Button();
            this.buttonOpen = new System.Windows.Forms.Button();
            this.buttonEditAxis = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.groupBoxImportSurveyData.SuspendLayout();
            this.SuspendLayout();
            //
            // groupBoxImportSurveyData
            //
            this.groupBoxImportSurveyData.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxImportSurveyData.Controls.Add(this.buttonEditGridPoint);
            this.groupBoxImportSurveyData.Controls.Add(this.buttonEditGrid);
            this.groupBoxImportSurveyData.Controls.Add(this.buttonClose);
            this.groupBoxImportSurveyData.Controls.Add(this.buttonOpen);
            this.groupBoxImportSurveyData.Controls.Add(this.buttonEditAxis);
            this.groupBoxImportSurveyData.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.groupBoxImportSurveyData.Location = new System.Drawing.Point(3, 3);
            this.groupBoxImportSurveyData.Name = "groupBoxImportSurveyData";
            this.groupBoxImportSurveyData.Size = new System.Drawing.Size(197, 222);
            this.groupBoxImportSurveyData.TabIndex = 10;
            this.groupBoxImportSurveyData.TabStop = false;
            this.groupBoxImportSurveyData.Text = "計測点の編集";
            //
            // buttonEditGridPoint
            //
            this.buttonEditGridPoint.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonEditGridPoint.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.buttonEditGridPoint.Location = new System.Drawing.Point(6, 139);
            this.buttonEditGridPoint.Name = "buttonEditGridPoint";
            this.buttonEditGridPoint.Size = new System.Drawing.Size(185, 32);
            this.buttonEditGridPoint.TabIndex = 9;
            this.buttonEditGridPoint.Text = "計測点の編集";
            this.buttonEditGridPoint.UseVisualStyleBackColor = true;
            this.buttonEditGridPoint.Click += new System.EventHandler(this.buttonEditGridPoint_Click);
            //
            // buttonEditGrid
            //
            this.buttonEditGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonEditGrid.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.buttonEditGrid.Location = new System.Drawing.Point(6, 101);
            this.buttonEditGrid.Name = "buttonEditGrid";
            this.buttonEditGrid.Size = new System.Drawing.Size(185, 32);
            this.buttonEditGrid.TabIndex = 9;
            this.buttonEditGrid.Text = "グリッド編集";
            this.buttonEditGrid.UseVisualStyleBackColor = true;
            this.buttonEditGrid.Click += new System.EventHandler(this.buttonEditGrid_Click);
            //
            // buttonOpen
            //
            this.buttonOpen.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOpen.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.buttonOpen.Location = new System.Drawing.Point(6, 24);
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Size = new System.Drawing.Size(185, 32);
            this.buttonOpen.TabIndex = 9;
            this.buttonOpen.Text = "ファイルを開く";
            this.buttonOpen.UseVisualStyleBackColor = true;
            this.buttonOpen.Click += new System.EventHandler(this.buttonOpen_Click);
            //
            // buttonEditAxis
            //
            this.buttonEditAxis.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonEditAxis.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.buttonEditAxis.Location = new System.Drawing.Point(6, 63);
            this.buttonEditAxis.Name = "buttonEditAxis";
            this.buttonEditAxis.Size = new System.Drawing.Size(185, 32);
            this.buttonEditAxis.TabIndex = 9;
            this.buttonEditAxis.Text = "座標系の設定";
            this.buttonEditAxis.UseVisualStyleBackColor = true;
            this.buttonEditAxis.Click += new System.EventHandler(this.buttonEditAxis_Click);
            //
            // buttonClose
            //
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.buttonClose.Location = new System.Drawing.Point(6, 177);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(185, 32);
            this.buttonClose.TabIndex = 9;
            this.buttonClose.Text = "すべて閉じる";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            //
            // AppPanel
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxImportSurveyData);
            this.Name = "AppPanel";
            this.Size = new System.Drawing.Size(203, 493);
            this.groupBoxImportSurveyData.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.GroupBox groupBoxImportSurveyData;
        private System.Windows.Forms.Button buttonEditAxis;
        private System.Windows.Forms.Button buttonEditGridPoint;
        private System.Windows.Forms.Button buttonEditGrid;
        private System.Windows.Forms.Button buttonOpen;
        private System.Windows.Forms.Button buttonClose;
    }
}
