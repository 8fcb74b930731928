/*
 * Draws the shared Messages list as outlined white-on-black text in a box anchored to the
 * bottom-left corner of the active terrain view, rebuilding its bitmap texture on each DrawSkin.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MiroNor.TerrainView
{
	/// <summary>
	/// メッセージボックス
	/// </summary>
	public class InformationBox3D : SkinItem3D
	{
		/// <summary>
		/// Shared by every instance; each line becomes one row of the box.
		/// </summary>
		public static List<string> Messages = new List<string>();
		public InformationBox3D()
		{
		}
		public override void Dispose()
		{
		}
		public override void OnViewResize()
		{
		}
		public override void DrawSkin(SpriteBatch sb)
		{
			if (Visible == false)
			{
				return;
			}
			TerrainView tv = TerrainView.ActiveView;
			System.Drawing.Graphics g = AlnoRex.MapView.ActiveMapView.CreateGraphics();
			System.Drawing.Font font = AlnoRex.MapView.ActiveMapView.Font;
			// Measuring "A" gives the line height and a minimum width, so an empty list still
			// yields a box of margins around one character width.
			SizeF size = g.MeasureString("A", font);
			int tHeight = (int)(size.Height + 0.5);
			foreach (string s in Messages)
			{
				string txt = s;
				size.Width = Math.Max(size.Width, g.MeasureString(txt, font).Width);
			}
			// Height is line height times message count, e.g. three lines of 15 pixels give 45
			// plus two margins.
			size.Height = tHeight * Messages.Count;
			g.Dispose();
			int margin = SkinItem3D.DefaultMarginSize;
			int w = margin * 2 + (int)(size.Width + 0.5);
			int h = margin * 2 + (int)(size.Height + 0.5);
			// The box sits one margin from the left and bottom edges of the view.
			this.Bounds = new Microsoft.Xna.Framework.Rectangle(margin, tv.Height - h - margin, w, h);
			Bitmap bmp = new Bitmap(this.Bounds.Width, this.Bounds.Height);
			g = System.Drawing.Graphics.FromImage(bmp);
			g.FillRectangle(System.Drawing.Brushes.Transparent, 0, 0, bmp.Width, bmp.Height);
			System.Drawing.Color fColor = System.Drawing.Color.White;
			System.Drawing.Color bColor = System.Drawing.Color.Black;
			int yp = margin;
			foreach (string s in Messages)
			{
				string txt = s;
				this.DrawEdgeText(g, fColor, bColor, font, txt, margin, yp);
				yp += tHeight;
			}

			g.Dispose();
			this.SetTexture(bmp);
			bmp.Dispose();
			base.DrawSkin(sb);
		}
	}
}
