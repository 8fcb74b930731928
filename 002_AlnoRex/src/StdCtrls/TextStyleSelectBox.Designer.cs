namespace AlnoRex.StdCtrls
{
    partial class TextStyleSelectBox
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary> 使用中のリソースをすべてクリーンアップします。</summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナで生成されたコード

        /// <summary> デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。</summary>
        private void InitializeComponent()
        {
            this.checkBoxBold = new System.Windows.Forms.CheckBox();
            this.checkBoxEdge = new System.Windows.Forms.CheckBox();
            this.checkBoxBack = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // checkBoxBold
            // 
            this.checkBoxBold.AutoSize = true;
            this.checkBoxBold.Dock = System.Windows.Forms.DockStyle.Left;
            this.checkBoxBold.Location = new System.Drawing.Point(0, 0);
            this.checkBoxBold.Name = "checkBoxBold";
            this.checkBoxBold.Size = new System.Drawing.Size(48, 20);
            this.checkBoxBold.TabIndex = 0;
            this.checkBoxBold.Text = "太字";
            this.checkBoxBold.UseVisualStyleBackColor = true;
            // 
            // checkBoxEdge
            // 
            this.checkBoxEdge.AutoSize = true;
            this.checkBoxEdge.Dock = System.Windows.Forms.DockStyle.Left;
            this.checkBoxEdge.Location = new System.Drawing.Point(48, 0);
            this.checkBoxEdge.Name = "checkBoxEdge";
            this.checkBoxEdge.Size = new System.Drawing.Size(36, 20);
            this.checkBoxEdge.TabIndex = 1;
            this.checkBoxEdge.Text = "縁";
            this.checkBoxEdge.UseVisualStyleBackColor = true;
            // 
            // checkBoxBack
            // 
            this.checkBoxBack.AutoSize = true;
            this.checkBoxBack.Dock = System.Windows.Forms.DockStyle.Left;
            this.checkBoxBack.Location = new System.Drawing.Point(84, 0);
            this.checkBoxBack.Name = "checkBoxBack";
            this.checkBoxBack.Size = new System.Drawing.Size(36, 20);
            this.checkBoxBack.TabIndex = 2;
            this.checkBoxBack.Text = "枠";
            this.checkBoxBack.UseVisualStyleBackColor = true;
            // 
            // TextStyleSelectBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBoxBack);
            this.Controls.Add(this.checkBoxEdge);
            this.Controls.Add(this.checkBoxBold);
            this.Name = "TextStyleSelectBox";
            this.Size = new System.Drawing.Size(120, 20);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox checkBoxBold;
        private System.Windows.Forms.CheckBox checkBoxEdge;
        private System.Windows.Forms.CheckBox checkBoxBack;
    }
}
