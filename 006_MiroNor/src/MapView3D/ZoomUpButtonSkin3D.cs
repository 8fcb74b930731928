/*
 * Defines the 3D view's on-screen buttons and compass mark as SkinItem3D items. Each constructor
 * loads a resource bitmap into the item's texture, each DrawSkin recomputes Bounds from the
 * current view size before the base class draws, and OnMouseDown carries the click action. The
 * zoom buttons and the 2D switch stack in a right-hand column of 40-pixel squares. The two roll
 * buttons sit centred on the right and bottom edges, and the bearing mark is a 64-pixel image
 * redrawn rotated each frame.
 */
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlnoRex;
using AlnoRex.Coordinate;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace MiroNor.MapView3D
{
    /// <summary>ズーム・アップボタン</summary>
    public class ZoomUpButtonSkin3D : SkinItem3D
    {
        public ZoomUpButtonSkin3D()
        {
            Bitmap bmp = Properties.Resources.ZoomUp48;
            SetTexture(bmp);
            bmp.Dispose();
        }

        /// <summary>スキンの描画</summary>
        /// <param name="sb">スプライトバッチ</param>
        public override void DrawSkin(SpriteBatch sb)
        {
            int skinSize = 40;
            int skinMargin = 4;
            // x is Width − 44, and the column steps by 44 pixels: this button's top is 44,
            // zoom-out's 88 and the 2D switch's 132.
            Bounds = new Rectangle(GroundView.ActiveView.Width - skinSize - skinMargin, skinSize + skinMargin, skinSize, skinSize);

            // スーパークラスの描画処理
            base.DrawSkin(sb);
        }

        /// <summary>
        /// マウスのクリック処理
        /// </summary>
        /// <param name="e">マウスのイベント情報</param>
        public override void OnMouseDown(MouseEventArgs e)
        {
            // true requests zooming in; the zoom-out button passes false.
            GroundView.ActiveView.ZoomView(true);
        }
    }

    /// <summary>ズーム・ダウンボタン</summary>
    public class ZoomOutButtonSkin3D : SkinItem3D
    {
        public ZoomOutButtonSkin3D()
        {
            Bitmap bmp = Properties.Resources.ZoomOut48;
            SetTexture(bmp);
            bmp.Dispose();
        }

        /// <summary>スキンの描画</summary>
        /// <param name="sb">スプライトバッチ</param>
        public override void DrawSkin(SpriteBatch sb)
        {
            int skinSize = 40;
            int skinMargin = 4;
            Bounds = new Rectangle(GroundView.ActiveView.Width - skinSize - skinMargin, 2 * (skinSize + skinMargin), skinSize, skinSize);

            // スーパークラスの描画処理
            base.DrawSkin(sb);
        }

        /// <summary>
        /// マウスのクリック処理
        /// </summary>
        /// <param name="e">マウスのイベント情報</param>
        public override void OnMouseDown(MouseEventArgs e)
        {
            GroundView.ActiveView.ZoomView(false);
        }
    }

    /// <summary>より広域に切り替えるボタン</summary>
    public class G3DButtonSkin : SkinItem3D
    {
        public G3DButtonSkin()
        {
            Bitmap bmp = Properties.Resources.View2D72;
            SetTexture(bmp);
            bmp.Dispose();
        }

        /// <summary>スキンの描画</summary>
        /// <param name="sb">スプライトバッチ</param>
        public override void DrawSkin(SpriteBatch sb)
        {
            int skinSize = 40;
            int skinMargin = 4;
            Bounds = new Rectangle(GroundView.ActiveView.Width - skinSize - skinMargin, 3 * (skinSize + skinMargin), skinSize, skinSize);

            // スーパークラスの描画処理
            base.DrawSkin(sb);
        }

        /// <summary>
        /// マウスのクリック処理
        /// </summary>
        /// <param name="e">マウスのイベント情報</param>
        public override void OnMouseDown(MouseEventArgs e)
        {
            GroundView view = GroundView.ActiveView;
            MapView map = MapView.ActiveMapView;
            // Hides the 3D view and clears its ground data before the 2D map takes over.
            view.Visible = false;

            view.ClearGrounds();
            // The map's view area is centred on the camera target, converted from degrees to
            // arc-seconds (× 3600).
            map.ViewArea.X = view.GetCameraTargetLon() * 3600.0;
            map.ViewArea.Y = view.GetCameraTargetLat() * 3600.0;
            map.Visible = true;
            map.Redraw();
        }
    }

    /// <summary>カメラをヨー回転させるボタン</summary>
    public class G3DVRollButtonSkin : SkinItem3D
    {
        public G3DVRollButtonSkin()
        {
            Bitmap bmp = Properties.Resources.RollV72;
            SetTexture(bmp);
            bmp.Dispose();
        }
        public override void DrawSkin(SpriteBatch sb)
        {
            int skinSize = 40;
            int skinMargin = 4;
            // Vertically centred on the right edge; at a view height of 600 the top is 280.
            Bounds = new Rectangle(GroundView.ActiveView.Width - skinSize - skinMargin, (GroundView.ActiveView.Height - skinSize) / 2, skinSize, skinSize);
            base.DrawSkin(sb);
        }
        public override void OnMouseDown(MouseEventArgs e)
        {
            
        }
    }

    /// <summary>カメラをピッチ回転させるボタン</summary>
    public class G3DHRollButtonSkin : SkinItem3D
    {
        public G3DHRollButtonSkin()
        {
            Bitmap bmp = Properties.Resources.RollH72;
            SetTexture(bmp);
            bmp.Dispose();
        }

        /// <summary>スキンの描画</summary>
        /// <param name="sb">スプライトバッチ</param>
        public override void DrawSkin(SpriteBatch sb)
        {
            int skinSize = 40;
            int skinMargin = 4;
            // Horizontally centred on the bottom edge, 4 pixels up from it.
            Bounds = new Rectangle((GroundView.ActiveView.Width - skinSize) / 2, GroundView.ActiveView.Height - skinSize - skinMargin, skinSize, skinSize);
            base.DrawSkin(sb);
        }

        /// <summary>
        /// マウスのクリック処理
        /// </summary>
        /// <param name="e">マウスのイベント情報</param>
        public override void OnMouseDown(MouseEventArgs e)
        {
            
        }
    }

    /// <summary>方位を表すマーク</summary>
    public class BearingMarkSkin3D : SkinItem3D
    {
        private Bitmap m_skinImg = null;

        public BearingMarkSkin3D()
        {
            // The source image stays loaded for the item's lifetime and is released in Dispose.
            m_skinImg = Properties.Resources.BearingMark64;
        }

        /// <summary>リソースを開放する</summary>
        public override void Dispose()
        {
            if (m_skinImg != null)
            {
                m_skinImg.Dispose();
                m_skinImg = null;
            }
        }

        /// <summary>リサイズ時の挙動を定義する</summary>
        public override void OnViewResize()
        {
            // 不要
        }

        /// <summary>スキンの描画</summary>
        /// <param name="sb">スプライトバッチ</param>
        public override void DrawSkin(SpriteBatch sb)
        {
            if (!Visible) return;
            var view = GroundView.ActiveView;

            int skinMargin = 4; 
            int skinSize = 64;
            // Top-right corner: x = Width − 68, y = 4.
            Bounds = new Rectangle(view.Width - skinSize - skinMargin, skinMargin, skinSize, skinSize);
            // RotateTransform takes degrees, so the camera's X angle is used as is.
            double angle = view.CameraAngle.X;

            int cnterX = skinSize / 2;
            int cnterY = skinSize / 2;
            Bitmap tex = new Bitmap(skinSize, skinSize);
            Graphics tg = Graphics.FromImage(tex);
            tg.FillRectangle(Brushes.Transparent, 0, 0, tex.Width, tex.Height);
            // Moving the origin to the bitmap centre before rotating turns the mark about its
            // middle; the image is then drawn at −32, −32 so it stays centred.
            tg.TranslateTransform(cnterX, cnterY);
            tg.RotateTransform((float)angle);
            tg.DrawImage(m_skinImg, -cnterX, -cnterY, skinSize, skinSize);
            tg.Dispose();

            // 画像をスキンに変換
            SetTexture(tex);
            tex.Dispose();

            // スーパークラスの描画処理
            base.DrawSkin(sb);
        }
    }
}
