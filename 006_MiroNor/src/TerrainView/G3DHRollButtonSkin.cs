/*
 * Draws a horizontal-roll button at the bottom centre of the active terrain view. Pressing it
 * currently does nothing.
 */
using MiroNor.MapView;
using Microsoft.Xna.Framework.Graphics;
using System.Drawing;
using Microsoft.Xna.Framework;

namespace MiroNor.TerrainView
{
    public class G3DHRollButtonSkin : SkinItem3D
    {
        public G3DHRollButtonSkin() {
            Bitmap img = global::MiroNor.Properties.Resources.RollH72;
            SetTexture(img);
            img.Dispose();
        }

        public override void DrawSkin(SpriteBatch sb) {
            int s = 40;
            int m = 4;

            // It uses a fixed 40-pixel size and 4-pixel margin rather than the defaults. For an
            // 800×600 view, the box is at x = 380, y = 556.
            this.Bounds = new Microsoft.Xna.Framework.Rectangle(
                (TerrainView.ActiveView.Width - s)/2,
                    TerrainView.ActiveView.Height - s - m,
                    s, s);

            base.DrawSkin(sb);
        }

        public override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {
        }
    }
}
