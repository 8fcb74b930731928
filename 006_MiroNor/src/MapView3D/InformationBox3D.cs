/*
 * Draws the static Messages list as white text with a black edge, in a box sized to the text and
 * anchored to the bottom-left of the ground view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlnoRex;
using AlnoRex.Coordinate;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Color = System.Drawing.Color;

namespace MiroNor.MapView3D
{
    /// <summary>
    /// メッセージ欄
    /// </summary>
    public class InformationBox3D : SkinItem3D
    {
        /// <summary>メッセージリスト</summary>
        public static List<String> Messages = new List<String>();
        public InformationBox3D()
        {

        }

        /// <summary>破棄する</summary>
        public override void Dispose()
        {

        }

        /// <summary>リサイズ時の処理</summary>
        public override void OnViewResize()
        {
            // 不要
        }

        /// <summary>スキンの描画</summary>
        /// <param name="sb">スプライトバッチ</param>
        public override void DrawSkin(SpriteBatch sb)
        {
            if (!Visible) return;

            GroundView view = GroundView.ActiveView;
            Graphics mgs = MapView.ActiveMapView.CreateGraphics();
            Font font = MapView.ActiveMapView.Font;
            // Line height is the rounded height of one measured character in the map view's font.
            SizeF msgSize = mgs.MeasureString("A", font);
            int lineHeight = (int)(msgSize.Height + 0.5);
            foreach (String m in Messages)
            {
                String info = m;
                // Box width is the widest message, starting from the width of "A", so an empty
                // list still yields a small box.
                msgSize.Width = Math.Max(msgSize.Width, mgs.MeasureString(info, font).Width);
            }
            msgSize.Height = lineHeight * Messages.Count;
            mgs.Dispose();
            int margin = 4;
            int drawW = 2 * margin + (int)(msgSize.Width + 0.5);
            int drawH = 2 * margin + (int)(msgSize.Height + 0.5);
            // A 4-pixel margin surrounds the text; e.g. two lines of height 15 give drawH 38, so
            // the box top is at view.Height − 42.
            Bounds = new Rectangle(margin, view.Height - drawH - margin, drawW, drawH);

            // The bitmap is rebuilt on every DrawSkin call, so changes to Messages appear on the
            // next frame.
            Bitmap tex = new Bitmap(Bounds.Width, Bounds.Height);
            mgs = Graphics.FromImage(tex);
            mgs.FillRectangle(Brushes.Transparent, 0, 0, tex.Width, tex.Height);
            Color mc = Color.White;
            Color bc = Color.Black;
            int drawY = margin;
            foreach (String m in Messages)
            {
                String info = m;
                DrawEdgeText(mgs, mc, bc, font, info, margin, drawY);
                drawY += lineHeight;
            }
            mgs.Dispose();

            // 画像をスキンに変換
            SetTexture(tex);
            tex.Dispose();

            // スーパークラスの描画処理
            base.DrawSkin(sb);
        }
    }
}
