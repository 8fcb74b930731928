namespace AlnoRex.StdCtrls
{
    partial class LineStyleSelectBox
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
            this.comboBoxStyle = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // comboBoxStyle
            // 
            this.comboBoxStyle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBoxStyle.FormattingEnabled = true;
            this.comboBoxStyle.Location = new System.Drawing.Point(0, 0);
            this.comboBoxStyle.Name = "comboBoxStyle";
            this.comboBoxStyle.Size = new System.Drawing.Size(120, 20);
            this.comboBoxStyle.TabIndex = 0;
            // 
            // LineStyleSelectBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.comboBoxStyle);
            this.Name = "LineStyleSelectBox";
            this.Size = new System.Drawing.Size(120, 20);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ComboBox comboBoxStyle;
    }
}
