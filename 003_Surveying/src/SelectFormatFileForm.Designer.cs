namespace Surveying
{
    partial class SelectFormatFileForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
			this.buttonDefaultFile = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.buttonLastFile = new System.Windows.Forms.Button();
			this.buttonCustom = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// buttonDefaultFile
			// 
			this.buttonDefaultFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonDefaultFile.Location = new System.Drawing.Point(12, 52);
			this.buttonDefaultFile.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.buttonDefaultFile.Name = "buttonDefaultFile";
			this.buttonDefaultFile.Size = new System.Drawing.Size(380, 34);
			this.buttonDefaultFile.TabIndex = 0;
			this.buttonDefaultFile.Text = "既定の書式ファイルを使用する";
			this.buttonDefaultFile.UseVisualStyleBackColor = true;
			this.buttonDefaultFile.Click += new System.EventHandler(this.buttonDefaultFile_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(380, 18);
			this.label1.TabIndex = 1;
			this.label1.Text = "報告書のフォーマットとして使用するファイルを指定してください。";
			// 
			// buttonLastFile
			// 
			this.buttonLastFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonLastFile.Location = new System.Drawing.Point(12, 94);
			this.buttonLastFile.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.buttonLastFile.Name = "buttonLastFile";
			this.buttonLastFile.Size = new System.Drawing.Size(380, 34);
			this.buttonLastFile.TabIndex = 0;
			this.buttonLastFile.Text = "前回使用した書式ファイルを使用する";
			this.buttonLastFile.UseVisualStyleBackColor = true;
			this.buttonLastFile.Click += new System.EventHandler(this.buttonLastFile_Click);
			// 
			// buttonCustom
			// 
			this.buttonCustom.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCustom.Location = new System.Drawing.Point(12, 136);
			this.buttonCustom.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.buttonCustom.Name = "buttonCustom";
			this.buttonCustom.Size = new System.Drawing.Size(380, 34);
			this.buttonCustom.TabIndex = 0;
			this.buttonCustom.Text = "書式ファイルを選択する";
			this.buttonCustom.UseVisualStyleBackColor = true;
			this.buttonCustom.Click += new System.EventHandler(this.buttonCustom_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(305, 178);
			this.buttonCancel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(87, 34);
			this.buttonCancel.TabIndex = 0;
			this.buttonCancel.Text = "キャンセル";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// SelectFormatFileForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(404, 222);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonCustom);
			this.Controls.Add(this.buttonLastFile);
			this.Controls.Add(this.buttonDefaultFile);
			this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.Name = "SelectFormatFileForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "出力書式の選択";
			this.Load += new System.EventHandler(this.Form_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion
	}
}
