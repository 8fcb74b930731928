/*
 * Shows a thumbnail of the active map view and outlines, as a faint polygon, the area that view
 * currently shows; a left click moves the map view to the clicked point. SetArea_Click, reached
 * from the context menu or SetIndexImage, does the setup. It captures the map image, fits it into
 * the control, builds the TransCnv between control pixels and map bounds, and subscribes to the
 * static MapView events. After that, ViewAreaChanged recomputes the outline through that transform
 * and OnPaint draws it, while OnMouseDown uses the transform the other way. Until SetArea_Click
 * runs, m_trans is null and painting the outline, clicks and events do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex
{
    /// <summary>
    /// グラフィックスライブラリ C#用 索引ビューコントロール
    /// </summary>
    [System.CLSCompliant(true)]
	public class IndexView : System.Windows.Forms.UserControl
	{
        #region コンストラクタ/デストラクタ
        /// <summary>
        /// IndexView 新規オブジェクトの作成
        /// </summary>
        public IndexView()
		{
			//  InitializeComponentの呼出し必になります。
			InitializeComponent();

            // The static ActiveIndexView refers to the most recently constructed instance until
            // any instance is disposed, which sets it to null.
            m_activeIndexView = this;

            if ( !GIS.IsLangJp ) {
                SetArea.Text = "Set current view area(&C)";
            }
		}

        /// <summary>
        /// このコンポーネントをクリーンアップする必があり場合はパブリック Dispose メソッドを作成にして、
        /// InitializeComponent へのコールの下にクリーンアップ コードを良いです。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The MapView events are static and keep this control reachable while subscribed.
            // Removing a handler that was never added has no effect, so this also works if
            // SetArea_Click never ran.
            MapView.ActiveMapViewChanged -= new MapView.ActiveMapViewChangedEvent(this.ActiveMapViewChanged);
            MapView.ViewAreaChanged -= new MapView.ViewAreaChangedEvent(this.ViewAreaChanged);

            if ( this.BackgroundImage != null )
                this.BackgroundImage.Dispose();

            m_activeIndexView = null;

            if (disposing) {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }
        #endregion

        #region フォームデザイナは追加コード生成を使用して
        /// <summary>
		///  フォームを作成するときには、フォームデザイナのデザイナ サポートは必要です。
		/// </summary>
		private void InitializeComponent()
		{
            components = new System.ComponentModel.Container();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(components);
            this.SetArea = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SetArea});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.Size = new System.Drawing.Size(203, 26);
            // 
            // SetArea
            // 
            this.SetArea.Name = "SetArea";
            this.SetArea.Size = new System.Drawing.Size(202, 22);
            this.SetArea.Text = "現在の表示範囲で設定(&C)";
            this.SetArea.Click += new System.EventHandler(this.SetArea_Click);
            // 
            // IndexView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ContextMenuStrip = this.contextMenu;
            this.Name = "IndexView";
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.ContextMenuStrip contextMenu;
        private System.Windows.Forms.ToolStripMenuItem SetArea;
		#endregion

        #region 内部値
        ///  必要なデザイナ変数です。
		private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Maps between control pixels, with Y counted up from the bottom, and map coordinates. It
        /// stays null until SetArea_Click runs, and it gates painting, clicks and view-area
        /// handling.
        /// </summary>
        private TransCnv m_trans = null;
        /// <summary>
        /// Outline in control pixels: four corners, plus a copy of the first corner in the last
        /// slot.
        /// </summary>
        private PointF[] m_area = new PointF[5];

        private static IndexView m_activeIndexView = null;
        #endregion

        #region プロパティ
        /// <summary>
        /// アクティブなキーインデックスビュー
        /// </summary>
        public static IndexView ActiveIndexView
        {
            get { return m_activeIndexView; }
        }
        #endregion

        #region 内部関数

        /// <summary>
        /// マップビューが変更された
        /// </summary>
        /// <param name="oldView">古いマップビュー</param>
        /// <param name="newView">新しいマップビュー</param>
        private void ActiveMapViewChanged(MapView oldView, MapView newView)
        {
            // Only a switch between two existing views is handled. The view-area handler ignores
            // its arguments and reads the active view itself.
            if ( oldView != null && newView != null )
                this.ViewAreaChanged(null, oldView.ViewArea, newView.ViewArea);
        }

        /// <summary>
		/// 表示範囲変更イベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="oldView">イベント発生前の表示範囲</param>
        /// <param name="newView">新しい表示範囲</param>
		private void ViewAreaChanged(object sender, ViewArea oldView, ViewArea newView)
        {
            if (m_trans == null) return;

            // The bounds are read as four x,y corner pairs, and Inv converts each pair in place
            // back to control pixels.
            double[] bounds = MapView.ActiveMapView.GetViewBounds();
            for ( int i = 0; i < 4; i++ ) {
                m_trans.Inv(ref bounds[2*i], ref bounds[2*i+1]);
                m_area[i].X = (float)bounds[2*i];
                // Y here counts up from the bottom while GDI+ rows count down; for Height 100, a
                // converted Y of 30 is drawn on row 70.
                m_area[i].Y = (float)(this.Height - bounds[2*i+1]);
            }

            m_area[4] = m_area[0];

            this.Invalidate();
        }

        /// <summary>
		/// 描画イベント
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
            base.OnPaint(e);

            if (m_trans == null) return;

            // Alpha 25 of 255 keeps the fill faint so the thumbnail stays visible under it.
            SolidBrush brush = new SolidBrush(Color.FromArgb(25, Color.Blue));
            e.Graphics.FillPolygon(brush, m_area);
            e.Graphics.DrawPolygon(Pens.MediumBlue, m_area);
        }

        /// <summary>
		/// マウスボタンが押された時に発生するイベント処理
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button == MouseButtons.Left) {
                if (m_trans != null) {
                    double x = 0.0;
                    double y = 0.0;

                    // The click is flipped to bottom-up Y before Cnv, which is the reverse of
                    // ViewAreaChanged. The result becomes the active view's ViewArea X and Y.
                    m_trans.Cnv(e.X, this.Height - e.Y, ref x, ref y);
                    MapView view = MapView.ActiveMapView;
                    view.ViewArea.X = x;
                    view.ViewArea.Y = y;

                    view.Redraw();
                }
            }
        }
        #endregion

        #region イベント
        /// <summary>
        /// キーインデックス用の画像を設定する
        /// </summary>
        public void SetIndexImage()
        {
            this.SetArea_Click(null, null);
        }

        /// <summary>
        /// 現在の表示範囲で設定
        /// </summary>
        private void SetArea_Click(object sender, EventArgs e)
        {
            MapView view = MapView.ActiveMapView;
            // Map-time display is turned off only while capturing, then restored.
            bool sti = view.ShowMapTime;
            view.ShowMapTime = false;
            Image image = view.GetImage();
            view.ShowMapTime = sti;

            double w, h, ox, oy;
            w = h = ox = oy = 0.0;

            // Fits the image into the control while keeping its aspect ratio, and centres it; the
            // sizes use integer division. For example, a 200x100 control and an 800x600 image give
            // 200*600/800 = 150 > 100, so h = 100, w = 80000/600 = 133 and ox = 33.5.
            if ((this.Width * image.Height / image.Width) > this.Height) {
                w = image.Width * this.Height / image.Height;
                h = this.Height;
                ox = (this.Width - w) * 0.5;
            }
            else {
                w = this.Width;
                h = image.Height * this.Width / image.Width;
                oy = (this.Height - h) * 0.5;
            }

            // The full-size capture is released once the thumbnail exists.
            Image img = image.GetThumbnailImage((int)w, (int)h, null, IntPtr.Zero);
            image.Dispose();
            if (this.BackgroundImage != null)
                this.BackgroundImage.Dispose();
            this.BackgroundImage = img;
            this.BackgroundImageLayout = ImageLayout.Center;

            double[] bounds = view.GetViewBounds();
            // Pairs the thumbnail rectangle with the four view-bound corners read right after
            // capture, so Inv and Cnv line up with the picture.
            m_trans = new TransCnv(ox, oy, ox + w, oy + h,
                bounds[0], bounds[1], bounds[2], bounds[3],
                bounds[4], bounds[5], bounds[6], bounds[7]);

            // Any earlier registration is removed first, so repeated use of the menu item or
            // SetIndexImage leaves the handlers registered only once.
            MapView.ActiveMapViewChanged -= new MapView.ActiveMapViewChangedEvent(this.ActiveMapViewChanged);
            MapView.ViewAreaChanged -= new MapView.ViewAreaChangedEvent(this.ViewAreaChanged);
            MapView.ActiveMapViewChanged += new MapView.ActiveMapViewChangedEvent(this.ActiveMapViewChanged);
            MapView.ViewAreaChanged += new MapView.ViewAreaChangedEvent(this.ViewAreaChanged);
        }
        #endregion
    }
}
