/*
 * Draws a crosshair at the centre of the map view while the skin is visible. It first fills two
 * half-transparent black bars, each 3 pixels thick and DefaultButtonSize long, then draws thin
 * half-transparent white lines down their middles, so the mark shows on both light and dark tiles.
 */
using System.Drawing;

namespace AlnoRex
{
    public class GridLineSkin : SkinItem
    {
        public GridLineSkin(MapView view) : base(view) { }

        public override void Dispose()
        {
        }
        public override void DrawSkin(Graphics g)
        {
            if (!this.Visible) return;
            MapView mv = this.View;
            int sz = SkinItem.DefaultButtonSize;

            // Each bar starts one pixel above or left of the centre, so its 3-pixel thickness
            // straddles the centre line.
            Rectangle rex = new Rectangle(mv.Width / 2 - sz / 2, mv.Height / 2 - 1, sz, 3);
            Rectangle rey = new Rectangle(mv.Width / 2 - 1, mv.Height / 2 - sz / 2, 3, sz);
            SolidBrush sbr = new SolidBrush(Color.FromArgb(128, Color.Black));
            g.FillRectangle(sbr, rex);
            g.FillRectangle(sbr, rey);
            sbr.Dispose();

            Pen pen = new Pen(Color.FromArgb(128, Color.White), 0f);
            g.DrawLine(pen, mv.Width / 2 - sz / 2, mv.Height / 2, mv.Width / 2 + sz / 2, mv.Height / 2);
            g.DrawLine(pen, mv.Width / 2, mv.Height / 2 - sz / 2, mv.Width / 2, mv.Height / 2 + sz / 2);
            pen.Dispose();
        }
    }
}
