using System;
using System.Drawing;
using System.Windows.Forms;

using AlnoRex;

namespace GrmMobile
{
	/// <summary>
	/// GPSに地図を合わせるボタン（地図ビューのスキン）
	/// </summary>
	public class GPSButtonSkin : SkinItem
	{
		/// <summary>
		/// ボタンで呼び出すGPSプラグイン
		/// </summary>
		public GrmMobileWorks Works = null;

		public GPSButtonSkin(MapView view)
			: base(view)
		{
		}

		public override void OnViewResize()
		{
			int size = DefaultButtonSize;
			int marg = DefaultMarginSize;
			// Fifth slot down the right edge, below the zoom buttons and the 3D button.
			Bounds = new Rectangle(View.Width - size - marg, 4 * size + 4 * marg, size, size);
		}

		public override void DrawSkin(Graphics g)
		{
			if (!Visible)
				return;

			// The centre cursor tells the GPS state: at a fix (green), following without a fix
			// (red), otherwise the lock button.
			Bitmap img;
			if (View.CenterCursor == MapView.CenterCursors.CustomPosition)
				img = Properties.Resources.GpsGreen;
			else if (View.CenterCursor == MapView.CenterCursors.CloseCursor)
				img = Properties.Resources.GpsRed;
			else
				img = Properties.Resources.GpsLock;

			g.DrawImage(img, Bounds, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
			img.Dispose();
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			if (Works != null)
				Works.LockGps();
		}
	}
}
