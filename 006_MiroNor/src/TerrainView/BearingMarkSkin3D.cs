/*
 * Draws the compass mark for TerrainView. Each frame it redraws the stored image rotated by the
 * camera's X angle into a fresh bitmap and hands it to the base SkinItem3D as texture. The item is
 * sized and placed in the view's top-right corner using DefaultButtonSize and DefaultMarginSize.
 */
using System.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlnoRex;
using AlnoRex.Coordinate;
using Rectangle = Microsoft.Xna.Framework.Rectangle;


namespace MiroNor.TerrainView
{
    /// <summary>方位を表すマーク</summary>
    public class BearingMarkSkin3D : SkinItem3D
    {
        private Bitmap m_skinImg = null;

        public BearingMarkSkin3D()
        {
            m_skinImg = Properties.Resources.BearingMark64;
        }

        /// <summary>リソースを開放する</summary>
        public override void Dispose()
        {
            if(m_skinImg != null)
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
            var view = TerrainView.ActiveView;

            int skinSize = DefaultButtonSize;
            int margin = DefaultMarginSize;
            // One margin in from the right and top edges.
            Bounds = new Rectangle(view.Width - skinSize - margin, margin, skinSize, skinSize);
            double angle = view.CameraAngle.X;

            int cnterX = skinSize / 2;
            int cnterY = skinSize / 2;
            Bitmap tex = new Bitmap(skinSize, skinSize);
            Graphics tg = Graphics.FromImage(tex);
            tg.FillRectangle(Brushes.Transparent, 0, 0, tex.Width, tex.Height);
            // Translating to the centre first makes the rotation turn the mark in place instead of
            // swinging it about its top-left corner.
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
