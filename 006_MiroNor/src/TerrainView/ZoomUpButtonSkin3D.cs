/*
 * Adds a zoom-in button to the terrain view. It is drawn in the first slot of the right-hand
 * column and calls ZoomView(true) when pressed.
 */
using System.Windows.Forms;
using MiroNor.MapView;
using Microsoft.Xna.Framework.Graphics;
using System.Drawing;
using Microsoft.Xna.Framework;

namespace MiroNor.TerrainView
{
    public class ZoomUpButtonSkin3D : SkinItem3D
    {
        public ZoomUpButtonSkin3D()
        {
            Bitmap img = global::MiroNor.Properties.Resources.ZoomUp48;
            SetTexture(img);
            img.Dispose();
        }

        public override void DrawSkin(SpriteBatch sb)
        {
            int s = DefaultButtonSize;
            int m = DefaultMarginSize;

            // With y = s+m, one slot height is left free above this button. For s = 40 and m = 4,
            // that gives y = 44.
            this.Bounds = new Microsoft.Xna.Framework.Rectangle(
                TerrainView.ActiveView.Width - s - m,
                    s + m,
                    s, s);

            base.DrawSkin(sb);
        }

        public override void OnMouseDown(MouseEventArgs e)
        {
            TerrainView.ActiveView.ZoomView(true);
        }
    }
}
