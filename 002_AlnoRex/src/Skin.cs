/*
 * On-map controls drawn over a MapView: zoom-in and zoom-out buttons at the right edge, a scale
 * bar in the bottom-right corner and a bearing mark at the top right. The buttons and bearing mark
 * set Bounds in OnViewResize. The scale bar instead computes its Bounds during each draw. Each
 * DrawSkin returns early when Visible is false. The buttons zoom about the view's centre on mouse
 * down. ZoomOutButtonSkin reuses the zoom-in drawing and changes only its image, position and zoom
 * direction.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using AlnoRex;
using AlnoRex.Properties;

namespace AlnoRex
{
	/// <summary>
	/// ズームアップボタン
	/// </summary>
	public class ZoomUpButtonSkin : SkinItem
	{
		protected Bitmap m_skinImage = null;
		public ZoomUpButtonSkin(MapView view)
			: base(view)
		{
			// The bitmap belongs to this item and is released in Dispose.
			m_skinImage = Resources.ZoomUp48;
		}
		public override void Dispose()
		{
			if(m_skinImage!=null)
				m_skinImage.Dispose();
		}

		public override void OnViewResize()
		{
			int size = DefaultButtonSize;
			int marg = DefaultMarginSize;
			// Right-aligned in the second slot from the top, one button size plus margin down.
			Bounds = new Rectangle(View.Width - size - marg, size + marg, 
									size, size);
		}
		public override void DrawSkin(Graphics g)
		{
			if(Visible==false)
				return;

			if(m_skinImage==null)
				return;

			// The matrix copies RGB unchanged and scales alpha by 0.6, so the button is drawn 60%
			// opaque.
			ColorMatrix clrMatrix = new ColorMatrix();
			clrMatrix.Matrix00 = 1;
			clrMatrix.Matrix11 = 1;
			clrMatrix.Matrix22 = 1;
			clrMatrix.Matrix33 = 0.6f;
			clrMatrix.Matrix44 = 1;
			
			ImageAttributes imgAttributes = new ImageAttributes();
			imgAttributes.SetColorMatrix(clrMatrix);

			g.DrawImage(m_skinImage, Bounds, 
						0, 0, m_skinImage.Width, m_skinImage.Height,
						GraphicsUnit.Pixel, imgAttributes);
			imgAttributes.Dispose();
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			MapView view = View;
			// true zooms in, centred on the middle of the view.
			view.ZoomView(true, view.Width/2, view.Height/2);
		}
	}
	/// <summary>
	/// ズームアウトボタン
	/// </summary>
	public class ZoomOutButtonSkin : ZoomUpButtonSkin
	{
		public ZoomOutButtonSkin(MapView view)
			: base(view)
		{
			// Disposes the bitmap the base constructor loaded before replacing it, so only the
			// zoom-out image is kept.
			if(m_skinImage!=null)
				m_skinImage.Dispose();
			m_skinImage = Resources.ZoomOut48;
		}

		public override void OnViewResize()
		{
			int size = DefaultButtonSize;
			int marg = DefaultMarginSize;
			// One slot below the zoom-in button.
			Bounds = new Rectangle(View.Width - size - marg, 2*size + 2* marg, 
									size, size);
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			MapView view = View;
			view.ZoomView(false, view.Width/2, view.Height/2);
		}
	}

	/// <summary>
	/// スケールバー
	/// </summary>
	public class ScaleBarSkin : SkinItem
	{
		/// <summary>
		/// Lengths in meters are matched by index to the labels below; both arrays must keep the
		/// same length and order.
		/// </summary>
		private readonly double[] m_length = { 1.0 , 5.0 , 10.0 , 50.0 , 100.0 , 250.0 , 500.0 , 1000.0 , 5000.0 
													,10000.0 , 20000.0 , 50000.0 , 100000.0 , 200000.0 , 500000.0 , 1000000.0 };
		private readonly string[] m_lavels = { "1m", "5m", "10m", "50m", "100m", "250m", "500m", "1km", "5km"
												, "10km", "20km", "50km", "100km", "200km", "500km", "1000km" };

		public ScaleBarSkin(MapView view)
			: base(view)
		{
		}
		public override void Dispose()
		{
		}

		public override void OnViewResize()
		{
		}
		public override void DrawSkin(Graphics g)
		{
			if(Visible==false)
				return;

			MapView view = View;
			string label = "";
			int length = 0;//pixels
			double viewLength = view.GetViewWidthByMeter();
			// Scans from the longest length and takes the first whose pixel width is under half
			// the view. For an 800 px view spanning 3000 m, 5 km would be 1333 px and 1 km is 266
			// px, so "1km" is chosen. If none fits, the label stays empty and length keeps the 1 m
			// width.
			for (int index = m_length.Length-1 ; index >= 0 ; --index )
			{
				length  = (int)(view.Width * m_length[index] / viewLength);
				if(length < view.Width / 2.0)
				{
					label = m_lavels[index];
					break;
				}
			}

			SizeF labelSize = g.MeasureString(label, view.Font);
			int marg = DefaultMarginSize;
			int height = (int)labelSize.Height;
			
			int x = view.Width - length - marg;
			// The bar sits on the bottom edge, right-aligned with the margin.
			int y = view.Height - height ;
			Bounds = new Rectangle(x, y, length, height);
			
			SolidBrush brush = new SolidBrush(Color.FromArgb(128, Color.DarkBlue));
			g.FillRectangle(brush, Bounds);
			brush.Dispose();

			Pen pen = new Pen(Color.White, 3.0f);
			g.DrawLine(pen, x, y+height-height/3, x, y+height);
			g.DrawLine(pen, x+length, y+height-height/3, x+length, y+height);
			g.DrawLine(pen, x, y+height-3, x+length, y+height-3);
			
			pen.Color = Color.RoyalBlue;
			pen.Width = 0;
			g.DrawLine(pen, x, y+height-height/3, x, y+height);
			g.DrawLine(pen, x+length, y+height-height/3, x+length, y+height);
			g.DrawLine(pen, x, y+height-3, x+length, y+height-3);
			pen.Dispose();

			// Centres the label over the bar.
			x = x + ((int)(length - labelSize.Width))/2;
			g.DrawString(label, view.Font, Brushes.White,  x, y);
		}
	}

    /// <summary>
    /// 方位マークの表示
    /// </summary>
    public class BearingMarkSkin : SkinItem
    {
        protected Bitmap m_skinImage = null;
        public BearingMarkSkin(MapView view)
            : base(view)
        {
            // Hidden until Visible is set.
            Visible = false;
            m_skinImage = Resources.CallDirection;
            // Grey pixels of the image become transparent.
            m_skinImage.MakeTransparent(Color.FromArgb(128, 128, 128));
        }
        public override void Dispose()
        {
            if (m_skinImage != null)
                m_skinImage.Dispose();
        }

        public override void OnViewResize()
        {
            int size = DefaultButtonSize;
            int marg = DefaultMarginSize;
            Bounds = new Rectangle(View.Width - size - marg, marg,
                                    size, size * 2);
        }
        public override void DrawSkin(Graphics g)
        {
            if (Visible == false)
                return;

            if (m_skinImage == null)
                return;

            MapView view = View;
            g.DrawImage(m_skinImage, Bounds,
                        0, 0, m_skinImage.Width, m_skinImage.Height,
                        GraphicsUnit.Pixel);
        }
    }
}
