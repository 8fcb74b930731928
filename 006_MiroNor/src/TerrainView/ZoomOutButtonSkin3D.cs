/*
 * Adds a zoom-out button to the terrain view. It is drawn in the second slot of the right-hand
 * column and calls ZoomView(false) when pressed.
 */
using System.Windows.Forms;
using MiroNor.MapView;
using Microsoft.Xna.Framework.Graphics;
using System.Drawing;
using Microsoft.Xna.Framework;

namespace MiroNor.TerrainView
{
    public class ZoomOutButtonSkin3D : SkinItem3D
    {
        public ZoomOutButtonSkin3D()
        {
            Bitmap img = global::MiroNor.Properties.Resources.ZoomOut48;
            // The bitmap is disposed once SetTexture returns, so the texture must not depend on it
            // afterwards.
            SetTexture(img);
            img.Dispose();
        }

        public override void DrawSkin(SpriteBatch sb)
        {
            int s = DefaultButtonSize;
            int m = DefaultMarginSize;
 
            // With y = 2(s+m), this button sits between zoom-up at s+m and the 2D switch button at
            // 3(s+m).
            this.Bounds = new Microsoft.Xna.Framework.Rectangle(
                TerrainView.ActiveView.Width - s - m,
                    2*(s + m),
                    s, s);

            base.DrawSkin(sb);
        }

        public override void OnMouseDown(MouseEventArgs e)
        {
            TerrainView.ActiveView.ZoomView(false);
        }
    }
}
