/*
 * Puts a button on the 2D map that switches to the 3D terrain view. When pressed, it hides the
 * active map and centres the terrain camera on the map's current view area. It then resets the
 * camera angle and shows the terrain view. The button sits in the fourth slot of the right-hand
 * column, and its bounds are recomputed whenever the view is resized.
 */
using AlnoRex;
using System.Drawing;
using System.Windows.Forms;
using MiroNor.TerrainView;

namespace MiroNor.MapView
{
    public class G3DButtonSkin : SkinItem
    {
        protected Bitmap m_skinImage = null;

        public G3DButtonSkin(AlnoRex.MapView view)
            : base(view) {
            m_skinImage = global::MiroNor.Properties.Resources.View3D72;
        }

        public override void Dispose() {
            if (m_skinImage != null)
                m_skinImage.Dispose();
        }

        public override void OnViewResize() {
            int s = DefaultButtonSize;
            int m = DefaultMarginSize;
 
            // The y offset of 3s + 3m places this button below three slots. For example, with s =
            // 40, m = 4 and a 640-wide view, the box is at x = 596, y = 132.
            this.Bounds = new Rectangle(
                View.Width - s - m,
                    3 * s + 3 * m,
                    s, s);
        }

        public override void DrawSkin(Graphics g) {
            if (!this.Visible) return;
            if (m_skinImage == null) return;

            g.DrawImage(m_skinImage,
                Bounds,
                0f, 0f, m_skinImage.Width, m_skinImage.Height,
                GraphicsUnit.Pixel);
        }

        public override void OnMouseDown(MouseEventArgs e) {
            // 座標を記憶する
            AlnoRex.MapView map = AlnoRex.MapView.ActiveMapView;

            // mapを非 Visible にする
            map.Visible = false;

            ViewArea area = map.ViewArea;
            TerrainView.TerrainView view = MiroNor.TerrainView.TerrainView.ActiveView;

            // ViewArea coordinates are 3600 times the values the terrain camera takes, and the 3D
            // switch-back button multiplies by 3600 to reverse this.
            view.SetCameraTarget(
                area.X / 3600.0, area.Y / 3600.0, 0.0);

            // OnMouseMoveの時のことを考えて、直接CameraAngleを変えていない。
            Microsoft.Xna.Framework.Vector3 angle = view.CameraAngle;
            // Vector3 is a struct, so the copy is edited and then assigned back as a whole.
            angle.X = 0;
            angle.Y = 45;
            angle.Z = 200;
            view.CameraAngle = angle;
            // The view is shown only after the camera target and angle are set.
            view.Visible = true;
        }

    }
}
