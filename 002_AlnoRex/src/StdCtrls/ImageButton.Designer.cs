namespace AlnoRex.StdCtrls
{
    partial class ImageButton
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ImageButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ImageButton";
            this.Size = new System.Drawing.Size(80, 24);
            this.Load += new System.EventHandler(this.Ctrl_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Ctrl_Paint);
            this.ResumeLayout(false);
        }
    }
}
