/*
 * Base class for textured overlays in the 3D views. A subclass paints a GDI+ bitmap and turns it
 * into a texture with SetTexture, and DrawSkin then draws that texture stretched over Bounds with
 * a SpriteBatch. Visibility and bounds are stored here, the mouse and resize hooks do nothing
 * unless overridden, and Dispose releases the texture.
 */
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework;

namespace MiroNor.MapView3D
{
    /// <summary>
    /// スキンオブジェクトのクラス
    /// 直接はDispose,DrawSkin,OnViewResizeを使うだけで良い
    /// </summary>
    public abstract class SkinItem3D
    {
        #region プロパティ

        /// <summary>
        /// スキンオブジェクトを表示しているかどうか
        /// </summary>
        public virtual bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; }
        }

        /// <summary>
        /// 矩形情報を取得・設定する
        /// </summary>
        public virtual Microsoft.Xna.Framework.Rectangle Bounds
        {
            // Destination rectangle for the texture in screen pixels. It starts empty, so nothing
            // visible is drawn until a subclass sets it.
            get { return m_bounds; }
            set { m_bounds = value; }
        }

        #endregion

        #region 変数

        /// <summary>
        /// マウス操作中かどうかを判定するフラグ
        /// </summary>
        public bool Captured = false;

        /// <summary>
        /// このスキンで使われるテクスチャ
        /// </summary>
        protected Texture2D m_texture = null;

        #endregion //変数

        #region private変数

        private bool m_visible = true;
        private Microsoft.Xna.Framework.Rectangle m_bounds = new Microsoft.Xna.Framework.Rectangle();

        #endregion //private変数

        #region メソッド

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SkinItem3D()
        {
        }

        /// <summary>
        /// アンロード
        /// </summary>
        public virtual void Dispose()
        {
            if (m_texture != null)
            {
                m_texture.Dispose();
                // Clearing the field lets a second Dispose call, or a later SetTexture, see that
                // no texture is held.
                m_texture = null;
            }
        }

        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="sb"></param>
        public virtual void DrawSkin(SpriteBatch sb)
        {
            if (!this.Visible)
                return;

            // Without a texture nothing is drawn. White as the tint leaves the texture's own
            // colors unchanged.
            if (m_texture != null)
            {
                sb.Draw(m_texture, m_bounds, Microsoft.Xna.Framework.Color.White);
            }
        }

        /// <summary>
        /// マウスダウン時の処理
        /// </summary>
        /// <param name="e"></param>
        public virtual void OnMouseDown(MouseEventArgs e)
        {
        }

        /// <summary>
        /// マウスムーブ時の処理
        /// </summary>
        /// <param name="e"></param>
        public virtual void OnMouseMove(MouseEventArgs e)
        {
        }

        /// <summary>
        /// マウスアップ時の処理
        /// </summary>
        /// <param name="e"></param>
        public virtual void OnMouseUp(MouseEventArgs e)
        {
        }

        /// <summary>
        /// 画面リサイズ時の処理
        /// </summary>
        public virtual void OnViewResize()
        {
        }

        /// <summary>
        /// Bitmapをテクスチャにする
        /// </summary>
        /// <param name="img"></param>
        protected void SetTexture(Bitmap img)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            // PNG keeps the bitmap's alpha channel, so transparent areas stay transparent in the
            // texture.
            img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            // Rewinding after the write makes FromStream read the image from its start.
            ms.Position = 0;

            // The old texture is released before being replaced. The new one is created on the
            // graphics device of GroundView.ActiveView, which must exist at this point.
            if (m_texture != null)
                m_texture.Dispose();
            m_texture = null;
            m_texture = Texture2D.FromStream(GroundView.ActiveView.GraphicsDevice, ms);
            ms.Dispose();
        }

        /// <summary>
        /// 指定フォント・色と、枠線色で文字列を描画する
        /// </summary>
        /// <param name="g">描画先のGrapics</param>
        /// <param name="foreColor">文字の色</param>
        /// <param name="edgeColor">枠線の色</param>
        /// <param name="font">フォント情報</param>
        /// <param name="text">文字列</param>
        /// <param name="x">位置</param>
        /// <param name="y">位置</param>
        protected void DrawEdgeText(Graphics g, System.Drawing.Color foreColor, System.Drawing.Color edgeColor, Font font, string text, int x, int y)
        {
            // Outline effect: the text is drawn four times in the edge color, shifted one pixel
            // diagonally each way, then once in the fore color on top. A single brush is reused by
            // changing its color.
            SolidBrush sBrush = new SolidBrush(edgeColor);
            g.DrawString(text, font, sBrush, x - 1, y - 1);
            g.DrawString(text, font, sBrush, x + 1, y - 1);
            g.DrawString(text, font, sBrush, x - 1, y + 1);
            g.DrawString(text, font, sBrush, x + 1, y + 1);
            sBrush.Color = foreColor;
            g.DrawString(text, font, sBrush, x, y);
            sBrush.Dispose();
        }

        #endregion //メソッド
    }
}
