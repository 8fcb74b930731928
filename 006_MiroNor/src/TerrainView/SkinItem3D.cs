/*
 * Base for overlay controls drawn on the 3D terrain view: a subclass renders a System.Drawing
 * bitmap, uploads it through SetTexture, and DrawSkin then stretches that texture over Bounds with
 * a SpriteBatch. Mouse and resize hooks do nothing here, so subclasses override only what they
 * handle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using MiroNor.Properties;

namespace MiroNor.TerrainView
{
    public abstract class SkinItem3D
    {
        protected Texture2D m_texture = null;
        private Boolean m_visible = true;
        private Microsoft.Xna.Framework.Rectangle m_bounds = new Microsoft.Xna.Framework.Rectangle();

        protected static int DefaultButtonSize = 48;
        protected static int DefaultMarginSize = 4;

        public Boolean Captured = false;

        public SkinItem3D()
        {
            // DefaultButtonSize is static, so building any item on a tablet changes the size to 80
            // for every item, including ones created earlier.
            if (AlnoRex.GIS.IsTabletPC) DefaultButtonSize = 80;
        }

        public virtual Boolean Visible
        {
            get { return m_visible; }
            set { m_visible = value; }
        }

        public virtual Microsoft.Xna.Framework.Rectangle Bounds
        {
            get { return m_bounds; }
            set { m_bounds = value; }
        }

        public virtual void Dispose()
        {
            if (m_texture != null)
            {
                m_texture.Dispose();
                m_texture = null;
            }
        }

        public virtual void DrawSkin(SpriteBatch sb)
        {
            // Goes through the virtual Visible, so a subclass override decides whether anything is
            // drawn.
            if (!Visible) return;

            if (m_texture != null)
            {
                // A White tint leaves the texture's colours unchanged, and the image is scaled to
                // fill Bounds.
                sb.Draw(m_texture, m_bounds, Microsoft.Xna.Framework.Color.White);
            }
        }

        public virtual void OnMouseDown(MouseEventArgs e)
        {
        }

        public virtual void OnMouseMove(MouseEventArgs e)
        {
        }

        public virtual void OnMouseUp(MouseEventArgs e)
        {
        }

        public virtual void OnViewResize()
        {
        }

        protected void SetTexture(Bitmap img)
        {
            MemoryStream ms = new MemoryStream();
            img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            // Rewinds after Save, because FromStream reads from the current position.
            ms.Position = 0;

            if (m_texture != null) m_texture.Dispose();
            m_texture = null;
            // Requires TerrainView.ActiveView and its GraphicsDevice to exist when this is called.
            m_texture = Texture2D.FromStream(TerrainView.ActiveView.GraphicsDevice, ms);
            ms.Dispose();
        }

        protected void DrawEdgeText(Graphics g, System.Drawing.Color foreColor, System.Drawing.Color edgeColor, Font font, String text, Int32 x, Int32 y)
        {
            // ハロー効果のある文字出力
            SolidBrush sb = new SolidBrush(edgeColor);
            // Draws the halo at the four diagonal one-pixel offsets, then the foreground over it;
            // x=10, y=5 puts edge text at (9,4), (11,4), (9,6) and (11,6).
            g.DrawString(text, font, sb, x - 1, y - 1);
            g.DrawString(text, font, sb, x + 1, y - 1);
            g.DrawString(text, font, sb, x - 1, y + 1);
            g.DrawString(text, font, sb, x + 1, y + 1);
            sb.Color = foreColor;
            g.DrawString(text, font, sb, x, y);
            sb.Dispose();
        }
    }
}
