/*
 * Draws the current map scale as "1/N" text with a white edge in the view's lower-right area, and
 * recomputes its bounds on every draw.
 */
using System.Drawing;

namespace AlnoRex
{
    /// <summary>
    /// 現在表示スケール値のスキン。
    /// </summary>
    public class ScaleSkin : SkinItem
    {
        public ScaleSkin(MapView view)
            : base(view)
        {
        }

        override public void Dispose()
        {
        }

        override public void OnViewResize()
        {
        }

        override public void DrawSkin(Graphics g)
        {
            if (!this.Visible)
                return;
            MapView v = this.View;
            // The scale is truncated, so 25000.7 shows as "1/25000".
            string val = string.Format("1/{0}", (int)v.ViewArea.Scale);
            SizeF sz = g.MeasureString(val, v.Font);
            int off = SkinItem.DefaultMarginSize;
            Rectangle r = new Rectangle();
            r.X = v.Width - (int)sz.Width - off;
            // The text sits one text height above the bottom edge, leaving a blank line's height
            // below it.
            r.Y = v.Height - (int)sz.Height - (int)sz.Height;
            r.Width = (int)(sz.Width + 0.5);
            r.Height = (int)(sz.Height + 0.5);
            this.Bounds = r;
            DrawEdgeText(g, Color.RoyalBlue, Color.White, v.Font, val, Bounds.X, Bounds.Y);
        }
    }
}
