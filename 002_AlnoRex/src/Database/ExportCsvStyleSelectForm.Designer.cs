namespace AlnoRex.Database
{
    partial class ExportCsvStyleSelectForm
    {
        /// <summary> 
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary> 
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportCsvStyleSelectForm));
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.checkBoxExportHeaderLine = new System.Windows.Forms.CheckBox();
            this.checkBoxExportLineNumber = new System.Windows.Forms.CheckBox();
            this.checkBoxExportHideFields = new System.Windows.Forms.CheckBox();
            this.checkBoxExportSelectedRowsOnly = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.buttonOK.Location = new System.Drawing.Point(87, 118);
            this.buttonOK.Margin = new System.Windows.Forms.Padding(4);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(88, 32);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.buttonCancel.Location = new System.Drawing.Point(183, 118);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(4);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(88, 32);
            this.buttonCancel.TabIndex = 0;
            this.buttonCancel.Text = "キャンセル";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportHeaderLine
            // 
            this.checkBoxExportHeaderLine.AutoSize = true;
            this.checkBoxExportHeaderLine.Checked = true;
            this.checkBoxExportHeaderLine.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportHeaderLine.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.checkBoxExportHeaderLine.Location = new System.Drawing.Point(13, 13);
            this.checkBoxExportHeaderLine.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxExportHeaderLine.Name = "checkBoxExportHeaderLine";
            this.checkBoxExportHeaderLine.Size = new System.Drawing.Size(192, 17);
            this.checkBoxExportHeaderLine.TabIndex = 1;
            this.checkBoxExportHeaderLine.Text = "ヘッダー行(列名)を出力する";
            this.checkBoxExportHeaderLine.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportLineNumber
            // 
            this.checkBoxExportLineNumber.AutoSize = true;
            this.checkBoxExportLineNumber.Checked = true;
            this.checkBoxExportLineNumber.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportLineNumber.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.checkBoxExportLineNumber.Location = new System.Drawing.Point(13, 38);
            this.checkBoxExportLineNumber.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxExportLineNumber.Name = "checkBoxExportLineNumber";
            this.checkBoxExportLineNumber.Size = new System.Drawing.Size(130, 17);
            this.checkBoxExportLineNumber.TabIndex = 1;
            this.checkBoxExportLineNumber.Text = "行番号を出力する";
            this.checkBoxExportLineNumber.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportHideFields
            // 
            this.checkBoxExportHideFields.AutoSize = true;
            this.checkBoxExportHideFields.Checked = true;
            this.checkBoxExportHideFields.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportHideFields.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.checkBoxExportHideFields.Location = new System.Drawing.Point(13, 63);
            this.checkBoxExportHideFields.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxExportHideFields.Name = "checkBoxExportHideFields";
            this.checkBoxExportHideFields.Size = new System.Drawing.Size(208, 17);
            this.checkBoxExportHideFields.TabIndex = 1;
            this.checkBoxExportHideFields.Text = "表示されていない列も出力する";
            this.checkBoxExportHideFields.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportSelectedRowsOnly
            // 
            this.checkBoxExportSelectedRowsOnly.AutoSize = true;
            this.checkBoxExportSelectedRowsOnly.Checked = true;
            this.checkBoxExportSelectedRowsOnly.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportSelectedRowsOnly.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.checkBoxExportSelectedRowsOnly.Location = new System.Drawing.Point(13, 88);
            this.checkBoxExportSelectedRowsOnly.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxExportSelectedRowsOnly.Name = "checkBoxExportSelectedRowsOnly";
            this.checkBoxExportSelectedRowsOnly.Size = new System.Drawing.Size(195, 17);
            this.checkBoxExportSelectedRowsOnly.TabIndex = 1;
            this.checkBoxExportSelectedRowsOnly.Text = "選択されている行を出力する";
            this.checkBoxExportSelectedRowsOnly.UseVisualStyleBackColor = true;
            // 
            // ExportCsvStyleSelectForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 163);
            this.ControlBox = false;
            this.Controls.Add(this.checkBoxExportSelectedRowsOnly);
            this.Controls.Add(this.checkBoxExportHideFields);
            this.Controls.Add(this.checkBoxExportLineNumber);
            this.Controls.Add(this.checkBoxExportHeaderLine);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportCsvStyleSelectForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "検索結果のCSV出力";
            this.Load += new System.EventHandler(this.Form_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.CheckBox checkBoxExportHeaderLine;
        private System.Windows.Forms.CheckBox checkBoxExportLineNumber;
        private System.Windows.Forms.CheckBox checkBoxExportHideFields;
        private System.Windows.Forms.CheckBox checkBoxExportSelectedRowsOnly;
    }
}
