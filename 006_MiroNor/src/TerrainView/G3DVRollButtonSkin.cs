using MiroNor.MapView;
using Microsoft.Xna.Framework.Graphics;
using System.Drawing;
using Microsoft.Xna.Framework;

namespace MiroNor.TerrainView
{
    /// <summary>
    /// Draws a vertical-roll button centred on the right edge of the active terrain view. Pressing
    /// it currently does nothing.
    /// </summary>
    public class G3DVRollButtonSkin : SkinItem3D
    {
        public G3DVRollButtonSkin() {
            Bitmap img = global::MiroNor.Properties.Resources.RollV72;
            SetTexture(img);
            img.Dispose();
        }

        public override void DrawSkin(SpriteBatch sb) {
            int s = 40;
            int m = 4;

            // It uses a fixed 40-pixel size and 4-pixel margin. For an 800×600 view, the box is at
            // x = 756, y = 280.
            this.Bounds = new Microsoft.Xna.Framework.Rectangle(
                TerrainView.ActiveView.Width - s - m,
                    (TerrainView.ActiveView.Height - s)/2,
                    s, s);

            base.DrawSkin(sb);
        }

        public override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {
        }
    }
}
