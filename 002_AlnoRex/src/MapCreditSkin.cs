using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace AlnoRex
{
	/// <summary>
	/// MapCreditSkin の概要の説明です。
	/// </summary>
	public class MapCreditSkin : SkinItem
	{
		public string Text = "";
		public string Url = "";

		/// <summary>
		/// Overwritten by each new instance and set to null by Dispose.
		/// </summary>
		public static MapCreditSkin TheMapCreditSkin = null;

		public MapCreditSkin(MapView view) : base(view)
		{
			TheMapCreditSkin = this;
		}

		/// <summary>
		/// クリーンアップ
		/// </summary>
		public override void Dispose()
		{
			TheMapCreditSkin = null;
		}

		/// <summary>
		/// ビューのリサイズ時の処理
		/// </summary>
		public override void OnViewResize()
		{
			//特になし
		}

		/// <summary>
		/// スキンを描画する。
		/// </summary>
		/// <param name="g">描画グラフィック</param>
		public override void DrawSkin(Graphics g)
		{
			if (!Visible)
				return;
			// An empty Text draws nothing and leaves Bounds unchanged.
			if (Text == "")
				return;
			MapView view = View;
			string strDisp = "© " + Text;
			// The underlined font is used to size and place the box; the text itself is drawn with
			// view.Font.
			using (Font font = new Font(view.Font, FontStyle.Underline))
			{
				SizeF sz = g.MeasureString(strDisp, font);

				int x = DefaultMarginSize;
				int width = (int)(sz.Width + 0.5f);
				int height = (int)(sz.Height + 0.5f);
				// The box starts after the margin plus one button width and sits flush with the
				// view's bottom edge.
				x += DefaultButtonSize;
				int y = view.Height - height;

				Bounds = new Rectangle(x, y, width, height);
				SolidBrush brush = new SolidBrush(Color.FromArgb(128, Color.White));
				g.FillRectangle(brush, Bounds);
				brush.Dispose();
				g.DrawString(strDisp, view.Font, Brushes.RoyalBlue, x, y);
			}
		}

		/// <summary>
		/// マウスのダウン時の処理
		/// </summary>
		/// <param name="e">マウスイベント</param>
		public override void OnMouseDown(MouseEventArgs e) 
		{
			if (Url != null && Url != "")
			{
				System.Uri uri;
				// Only absolute http or https URLs are started; anything else is ignored, but the
				// base handler still runs.
				if (System.Uri.TryCreate(Url, System.UriKind.Absolute, out uri)
					&& (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps))
					Process.Start(uri.AbsoluteUri);
			}
			base.OnMouseDown(e);
		}
	}
}
