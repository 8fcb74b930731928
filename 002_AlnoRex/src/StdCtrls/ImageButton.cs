/*
 * A control that paints its frame from one bitmap split into nine pieces, then draws its text on
 * top. The bitmap is read as 15-pixel corners at (0,0), (17,0), (0,17) and (17,17), 2-pixel edge
 * strips at offset 15, and a 2×2 centre at (15,15), so about 32×32 pixels are used. The edges and
 * the centre are stretched to fill the control. SelImg replaces DefImg while the control has
 * focus, and both bitmaps are disposed with the control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace AlnoRex.StdCtrls
{
    /// <summary>
    /// 画像で枠を描画するボタン
    /// </summary>
    public partial  class ImageButton : UserControl {
        public ImageButton() {
            InitializeComponent();
        }

        /// <summary>
        /// DefImg
        /// </summary>
        public Bitmap DefImg = null;
        public Bitmap SelImg = null;
        public ContentAlignment TextAlign = ContentAlignment.MiddleCenter;

        private void Ctrl_Load(object sender, EventArgs e) {

        }
        private void Ctrl_Paint(object sender, PaintEventArgs e) {
            Graphics g = e.Graphics;
            if (!this.Visible || g == null) return;

            SolidBrush bru = new SolidBrush(this.BackColor);
            Rectangle r = this.ClientRectangle;
            g.FillRectangle(bru, r);
            bru.Dispose();

            Bitmap img = DefImg;
            if (Focused && SelImg != null) img = SelImg;
            if (img != null) {

            // Corners shrink to half the control size on small buttons. Example: a 20×24 button
            // draws its corners 10×12 pixels.
            int w = Math.Min(15, Width / 2);
            int h = Math.Min(15, Height / 2);
            Rectangle src = new Rectangle(0, 0, 15, 15);
            Rectangle dst = new Rectangle(r.Left,r.Top,w,h);
            g.DrawImage(img, dst, src, GraphicsUnit.Pixel);
            src.X = 17;
            dst.X = r.Right - w;
            g.DrawImage(img, dst, src, GraphicsUnit.Pixel);
            src.Y = 17;
            dst.Y = r.Bottom - h;
            g.DrawImage(img, dst, src, GraphicsUnit.Pixel);
            src.X = 0;
            dst.X = r.Left;
            g.DrawImage(img, dst, src, GraphicsUnit.Pixel);

            src = new Rectangle(15, 0, 2, 15);
            dst = new Rectangle(r.Left + w, r.Top, Width - 2 * w, h);
            g.DrawImage(img, dst, src, GraphicsUnit.Pixel);
            src.Y = 17;
            dst.Y = r.Bottom - h;
            g.DrawImage(img, dst, src, GraphicsUnit.Pixel);
            src = new Rectangle(0, 15, 15, 2);
            dst = new Rectangle(r.Left, r.Top + h, w, Height - 2 * h);
            g.DrawImage(img, dst, src, GraphicsUnit.Pixel);
            src.X = 17;
            dst.X = r.Right - w;
            g.DrawImage(img, dst, src, GraphicsUnit.Pixel);

            src = new Rectangle(15, 15, 2, 2);
            dst = new Rectangle(r.Left + w, r.Top + h, r.Width - 2 * w, r.Height - 2 * h);
            g.DrawImage(img, dst, src, GraphicsUnit.Pixel);
            }
            if (this.Text != "") {
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                // The alignment is read from the enum name. "Top…" and "Bottom…" set the vertical
                // placement, "…Left" and "…Right" the horizontal one, and Center is used
                // otherwise.
                string talign = TextAlign.ToString();
                if (talign.Contains("Top")) sf.LineAlignment = StringAlignment.Near;
                else if(talign.Contains("Bottom")) sf.LineAlignment = StringAlignment.Far;
                else sf.LineAlignment = StringAlignment.Center;
                if (talign.Contains("Left")) sf.Alignment = StringAlignment.Near;
                else if (talign.Contains("Right")) sf.Alignment = StringAlignment.Far;
                else sf.Alignment = StringAlignment.Center;
                bru = new SolidBrush(this.ForeColor);
                // The text area is inset 5 pixels on each side so the text does not sit on the
                // frame.
                r.X += 5;
                r.Width -= 10;
                g.DrawString(this.Text, this.Font, bru, r, sf);
                bru.Dispose();
                sf.Dispose();
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Bitmaps assigned to DefImg and SelImg belong to the control and are disposed here
            // whatever the value of disposing.
            if (DefImg != null)
            {
                DefImg.Dispose();
                DefImg = null;
            }
            if (SelImg != null)
            {
                SelImg.Dispose();
                SelImg = null;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
