/*
 * Adds a button to the 3D terrain view that switches back to the 2D map. When pressed, it copies
 * the camera target into the map's view area. It then hides and clears the terrain view, shows the
 * map and redraws it.
 */
using MiroNor.MapView;
using Microsoft.Xna.Framework.Graphics;
using System.Drawing;
using Microsoft.Xna.Framework;
using System.Windows.Forms;
using AlnoRex;

namespace MiroNor.TerrainView
{
    public class G3DButtonSkin : SkinItem3D
    {
        public G3DButtonSkin()
        {
            Bitmap img = global::MiroNor.Properties.Resources.View2D72;
            // The bitmap is disposed as soon as SetTexture returns, so the texture must not depend
            // on it afterwards.
            SetTexture(img);
            img.Dispose();
        }

        public override void DrawSkin(SpriteBatch sb)
        {
            int s = DefaultButtonSize;
            int m = DefaultMarginSize;
 
            // 3*(s+m) equals the 2D button's 3s + 3m, so the switch button stays in the same place
            // across views. The bounds are recomputed on every draw.
            this.Bounds = new Microsoft.Xna.Framework.Rectangle(
                TerrainView.ActiveView.Width - s - m,
                    3*(s + m),
                    s, s);

            base.DrawSkin(sb);
        }

        public override void OnMouseDown(MouseEventArgs e)
        {
            TerrainView view = TerrainView.ActiveView;
            AlnoRex.MapView map = AlnoRex.MapView.ActiveMapView;

            map.ViewArea.X = view.GetCameraTargetLon()*3600;
            map.ViewArea.Y = view.GetCameraTargetLat()*3600;

            view.Visible = false;
            // The grounds are cleared after the view is hidden.
            view.ClearGrounds();

            // mapを Visible にする
            map.Visible = true;
            map.Redraw();
        }
    }
}
