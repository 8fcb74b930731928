/*
 * A WinForms control that shows a map drawn by MapRenderer and lays skins, a centre cursor and an
 * optional print preview over it. Redraw renders into the off-screen bitmap and invalidates the
 * control. OnPaint then combines that bitmap, the handler's rubber band, the skins and the cursor
 * in m_tmpScreenImg and copies the result to the screen in one step. Input goes to skins first,
 * then to the current MapViewEventHandler, or to the default handler when none is set. A static
 * list holds every live view and tracks the active one. Views with the same positive Synchronized
 * number mirror redraws, slides and animations, and the m_symchronizedParent flag stops the echo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AlnoRex.StdCtrls;
using AlnoRex.Markers;
using AlnoRex.Coordinate;
using OpenLayers;

namespace AlnoRex
{
	/// <summary>
	/// MapView の概要の説明です。
	/// </summary>
	[CLSCompliant(true)]
	public class MapView : System.Windows.Forms.UserControl
    {
        public delegate void ActiveMapViewChangedEvent(MapView oldView, MapView newView);    /// <summary>ビューが変更された場合に発生するイベント</summary>
        public delegate void ActiveMapViewMouseMoveEvent(object sender, MouseEventArgs e);        /// <summary>アクティブビューのマウス移動時に発生するイベント</summary>
        public delegate void ActiveMapViewSlideStartedEvent();    /// <summary>現在アクティブなビューのスライド開始時に発生するイベント</summary>
        public delegate void ViewAreaChangedEvent(object sender, ViewArea oldView, ViewArea newView);    /// <summary>表示領域が変更された場合に発生するイベント</summary>

        /// <summary>
        /// Every constructed MapView adds itself here and Dispose removes it; the synchronization
        /// loops walk this list.
        /// </summary>
        private static System.Collections.ArrayList g_mapViews = new ArrayList(); /// <summary>GiveMap のインスタンスが生成された際に、自身を格納しておくコレクション</summary>
        private static MapView g_activeMapView = null;    /// <summary>最後にマウスが Enter した MapView のインスタンス</summary>
        
        public static event ActiveMapViewChangedEvent ActiveMapViewChanged = null;	/// <summary>アクティブビューが変更された時に発生するイベント</summary>
        public static event ActiveMapViewMouseMoveEvent ActiveMapViewMouseMove = null; /// <summary>アクティブビューのマウス移動時に発生するイベント</summary>
        public static event ActiveMapViewSlideStartedEvent ActiveMapViewSlideStarted = null;	/// <summary>アクティブビューのスライドショー開始時に発生するイベント</summary>
        public static event ViewAreaChangedEvent ViewAreaChanged = null;    /// <summary>表示領域が変更された場合に発生するイベント</summary>
        /// <summary>
        /// This counter is static, so wheel notches over every view share it.
        /// </summary>
        private static int m_mouseWheelEventSkip = 0;

        private System.ComponentModel.IContainer components = null;

        private MapRenderer m_mapRenderer = null;
        private Bitmap m_offScreenImg = null;
        private CenterCursors m_centerCursor = CenterCursors.None;
        private List<SkinItem> m_skinItems = new List<SkinItem>();
        private System.Windows.Forms.Timer timer = null;

        private OpenLayer m_openLayer = null;
        private System.Drawing.Bitmap m_openLayerImage = null;
        private double[] m_openLayerBounds = new double[] {0,0,0,0,0,0,0,0};
        private int m_lastMapTileDownloadedCount = 0;
        /// <summary>
        /// Group number. Views pass actions to each other only when this value is above zero and
        /// the two values are equal.
        /// </summary>
        private int m_symchronized = 0;
        /// <summary>
        /// Cleared on a partner while this view is driving it, so the partner does not forward the
        /// same action again.
        /// </summary>
        private bool m_symchronizedParent = true;
        private static JStCommandLineForm m_cmdline = null;

        private GuideMessageBar m_guideMessageBar = null;
        private ImageTileBar m_imageTileBar = null;
        private ViewArea m_lastView = new ViewArea();
        private Bitmap m_tmpScreenImg = null;
        private string m_dbgMsg = "";
        private int m_dbgMsgCnt = 0;

        public class PrintPreviewInfo
        {
            public bool Visible = false;
            public System.Drawing.Printing.PrintDocument PrintDocument = null;
            /// <summary>
            /// Denominator of the printed scale, so 5000 means 1/5000. Both the preview and
            /// printing use it to turn paper size into ground metres.
            /// </summary>
            public int PrintScale = 5000;
            public string Title = "";
            public bool IsPrintTitle = false;
            public bool IsPrintBorder = true;
            public bool IsPrintScaleBar = false;
            public bool IsPrintScale = false;
        }
        public PrintPreviewInfo PreviewInfo = new PrintPreviewInfo();
        private bool m_drawPrinting = false;

		/// <summary>
		/// The aliases share their values with the main members, so they draw the same cursors.
		/// </summary>
		public enum CenterCursors
		{
			None,
			Cross,
            CrossBold,
            CrossBoldRed,
            Stop,

            // 別名 (GPS)
            Standard = Cross,
            Target = CrossBold,
            CustomPosition = CrossBoldRed,
            CloseCursor = Stop
        }

        public MapView()
        {
            InitializeComponent();
            GIS.ApplyCtrlFont(this);

            //描画クラス内容初期化
            m_skinItems.Add(new DateSkin(this));
            // The order of this list matters. OnPaint draws skins in list order, so later ones
            // paint over earlier ones, and OnMouseDown gives a click to the first visible skin
            // whose bounds contain it.
            m_skinItems.Add(new ZoomUpButtonSkin(this));
            m_skinItems.Add(new ZoomOutButtonSkin(this));
            m_skinItems.Add(new GridLineSkin(this));
            m_skinItems.Add(new PositionBoxSkin(this));
            m_skinItems.Add(new ScaleBarSkin(this));
            m_skinItems.Add(new MapCreditSkin(this));
            // Each skin lays itself out for the first size before the first paint.
            foreach (SkinItem skin in m_skinItems) skin.OnViewResize();

            //レンダラのインスタンス化と初期化
            Graphics gt = this.CreateGraphics();
            // A temporary Graphics supplies the screen DPI and is disposed once the renderer is
            // set up. The renderer also receives this control's handle and client size.
            m_mapRenderer = new MapRenderer();
            m_mapRenderer.ScreenDPI = gt.DpiX;
            m_mapRenderer.Handle = this.Handle;
            // The renderer gets its own clone of the font, so later changes to this control's Font
            // do not reach it.
            m_mapRenderer.Font = (Font)(this.Font.Clone());
            m_mapRenderer.Width = ClientRectangle.Width;
            m_mapRenderer.Height = ClientRectangle.Height;
            // These are the starting centre and scale of the view, used until ViewArea is set.
            m_mapRenderer.ViewArea.X = 503119;
            m_mapRenderer.ViewArea.Y = 128453;
            m_mapRenderer.ViewArea.Scale = 10000;
            m_mapRenderer.ViewArea.Time = DateTime.Today;
            gt.Dispose();

            //イベント初期化
            this.MouseWheel += new MouseEventHandler(this.OnMouseWheel);
            m_defaultHandler = new MapViewDefaultEventHandler();
            m_defaultHandler.View = this;

			//コレクションに登録
            g_mapViews.Add(this);
            // The view is registered before it is made active, so it is already in MapViews when
            // ActiveMapViewChanged fires.
            ActiveMapView = this;

            //画像の再描画を行わせるタイマーの準備
            timer = new System.Windows.Forms.Timer();
            // Each tick checks the tile download counter; timer_Tick decides when that leads to a
            // redraw.
            timer.Interval = 200;
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }
		/// <summary>アイドル時にイベント発生。タイル画像が DL された場合は再描画</summary>
        private void OnApplicationIdle(object sender, EventArgs e)
        {
            // Applies the same redraw rule as timer_Tick, which is explained there.
            if (m_isMapSliding)
            {
                MapTileLoader.MapTileDownloadedCount = 0;
                m_lastMapTileDownloadedCount = 0;
                return;
            }

            if (!MapTileLoader.IsAlive) return;

            if (MapTileLoader.MapTileDownloadedCount > 0)
            {
                if ((MapTileLoader.MapTileDownloadedCount == m_lastMapTileDownloadedCount) 
                    || (MapTileLoader.MapTileDownloadedCount > 10))
                {
                    MapTileLoader.MapTileDownloadedCount = 0;
                    m_lastMapTileDownloadedCount = 0;
                    if (this.Visible) Redraw();
                }
                else
                {
                    m_lastMapTileDownloadedCount = MapTileLoader.MapTileDownloadedCount;
                }
            }
        }
        /// <summary>タイマー処理。タイル画像が DL された場合は再描画</summary>
        private void timer_Tick(object sender, System.EventArgs e)
        {
            // During a slide the counters are reset and nothing is drawn, so arriving tiles do not
            // repaint under a drag; the Redraw on mouse-up shows them.
            if (m_isMapSliding)
            {
                MapTileLoader.MapTileDownloadedCount = 0;
                m_lastMapTileDownloadedCount = 0;
                return;
            }

            if (!MapTileLoader.IsAlive) return;

            if (MapTileLoader.MapTileDownloadedCount > 0)
            {
                // Redraws once the download count is the same on two ticks in a row, meaning
                // downloads have paused, or at once when more than 10 tiles are waiting. Example:
                // counts 3 then 5 only store 5, a following 5 triggers the redraw, and a jump to
                // 12 redraws immediately. The counter is read and reset through the MapTileLoader
                // type, so all views share it.
                if ((MapTileLoader.MapTileDownloadedCount == m_lastMapTileDownloadedCount) 
                    || (MapTileLoader.MapTileDownloadedCount > 10))
                {
                    MapTileLoader.MapTileDownloadedCount = 0;
                    m_lastMapTileDownloadedCount = 0;
                    // A hidden view still resets the counter but skips the render.
                    if (this.Visible) Redraw();
                }
                else
                {
                    m_lastMapTileDownloadedCount = MapTileLoader.MapTileDownloadedCount;
                }
            }
        }
        /// <summary>オブジェクトのリソースを解放する。</summary>
        protected override void Dispose( bool disposing )
        {
            // These resources are released whether or not disposing is true, and each field is set
            // to null after it is released.
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
            if (m_openLayer != null)
            {
                m_openLayer.Dispose();
                m_openLayer = null;
            }
            if (m_openLayerImage != null)
            {
                m_openLayerImage.Dispose();
                m_openLayerImage = null;
            }
            if (m_mapRenderer != null)
            {
                m_mapRenderer.Dispose();
                m_mapRenderer = null;
            }
            if (m_offScreenImg != null)
            {
                m_offScreenImg.Dispose();
                m_offScreenImg = null;
            }
            if (m_tmpScreenImg != null)
            {
                m_tmpScreenImg.Dispose();
                m_tmpScreenImg = null;
            }
            if (m_skinItems.Count > 0)
            {
                foreach (SkinItem item in m_skinItems) item.Dispose();
                m_skinItems.Clear();
            }
            // The command-line form is static and shared by all views, so disposing any one view
            // closes it for all of them; the next space key creates a new one.
            if (m_cmdline != null)
            {
                m_cmdline.Dispose();
                m_cmdline = null;
            }
            if (g_mapViews != null)
            {
				// If the disposed view was the active one, the first remaining view becomes
				// active, or null when none remain. ActiveMapViewChanged fires through the setter.
				lock (g_mapViews)
				{
					//コレクションから削除
					g_mapViews.Remove(this);
					//アクティブビューが削除されていた場合、アクティブビューを新ビューに更新
					if (ActiveMapView == this) 
					{
						if (g_mapViews != null && g_mapViews.Count > 0) ActiveMapView = (MapView)g_mapViews[0];
						else ActiveMapView = null;
					}
				}
            }
            if ( disposing )
            {
                if ( components != null ) components.Dispose();
            }
            base.Dispose( disposing );
        }
        #region Component Designer generated code
        /// <summary>
        /// デザイナサポートに必要なメソッドです。
        /// このメソッドの内容をコード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            // 
            // MapView
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Font = new System.Drawing.Font("メイリオ", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Name = "MapView";
            this.Size = new System.Drawing.Size(400, 280);
            this.MouseLeave += new EventHandler(OnMouseLeave);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnMouseDoubleClick);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.Resize += new System.EventHandler(this.MapView_Resize);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.MouseHover += new EventHandler(OnMouseHover);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            this.MouseEnter += new EventHandler(OnMouseEnter);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>MapView インスタンスのコレクション</summary>
        public static ArrayList MapViews
        {
            get { return g_mapViews; }
        }
        /// <summary>MapView のアクティブビュー</summary>
        public static MapView ActiveMapView
        {
            get { return g_activeMapView; }
			// The event fires only when the value really changes, with the previous view first.
			// Setting the same view again raises nothing.
			set 
			{
                MapView oldView = g_activeMapView;
				g_activeMapView = value;
				if (g_activeMapView != oldView)
				{
					if (ActiveMapViewChanged != null) ActiveMapViewChanged(oldView, g_activeMapView);
				}
			}
        }
        /// <summary>同期水平機能</summary>
        public int Synchronized
        {
            get { return m_symchronized; }
            set { m_symchronized = value; }
        }
        
        public bool ShowMapTime
        {
            get { return GetSkinVisible(typeof(DateSkin)); }
            set { SetSkinVisible(typeof(DateSkin), value); }
        }
        /// <summary>ズームボタンの可視属性</summary>
        public bool ShowZoomButton
        {
            get { return GetSkinVisible(typeof(ZoomUpButtonSkin)); }
            set 
            {
                SetSkinVisible(typeof(ZoomUpButtonSkin), value);
                SetSkinVisible(typeof(ZoomOutButtonSkin), value);
            }
        }
        /// <summary>3Dボタンの可視属性</summary>
        public bool Show3DButton
        {
            get
            {
                foreach (SkinItem item in m_skinItems)
                {
                    // Skins are matched by the text of their type name rather than by Type, so any
                    // skin whose full type name contains that text counts. The getter uses the
                    // first match and returns false when there is none; the setter changes every
                    // match.
                    if (item.GetType().ToString().Contains("G3DButtonSkin")) return item.Visible;
                }
                return false;
            }
            set
            {
                foreach (SkinItem item in m_skinItems)
                {
                    if (item.GetType().ToString().Contains("G3DButtonSkin")) item.Visible = value;
                }
            }
        }
        /// <summary>スケールバーの可視属性</summary>
        public bool ShowScaleBar
        {
            get { return GetSkinVisible(typeof(ScaleBarSkin)); }
            set { SetSkinVisible(typeof(ScaleBarSkin), value); }
        }
        /// <summary>グリッド線の可視属性</summary>
        public bool GridLineVisible
        {
            get { return GetSkinVisible(typeof(GridLineSkin)); }
            set { SetSkinVisible(typeof(GridLineSkin), value); }
        }
        /// <summary>位置ボックスの可視属性</summary>
        public bool ShowPositionBox
        {
            get { return GetSkinVisible(typeof(PositionBoxSkin)); }
            set { SetSkinVisible(typeof(PositionBoxSkin), value); }
        }
        /// <summary>位置ボックスの標高表示属性</summary>
        public bool ShowGpsHeight
        {
            get 
            {
                PositionBoxSkin skin = (PositionBoxSkin)FindSkin(typeof(PositionBoxSkin));
                return (skin == null) ? false : skin.GpsHeightVisible;
            }
            set 
            {
                PositionBoxSkin skin = (PositionBoxSkin)FindSkin(typeof(PositionBoxSkin));
                if (skin != null) skin.GpsHeightVisible = value;
            }
        }
        /// <summary>位置ボックスに表示する GPS 標高</summary>
        public double GpsHeight
        {
            set 
            {
                PositionBoxSkin skin = (PositionBoxSkin)FindSkin(typeof(PositionBoxSkin));
                if (skin != null) skin.GpsHeight = value;
            }
        }
        /// <summary>センタカーソル</summary>
        public CenterCursors CenterCursor
		{
			get { return m_centerCursor;}
			set { m_centerCursor = value;}
		}
        /// <summary>マーカーコレクションの取得</summary>
        public List<GeoMarker> Markers
        {
            get { return m_mapRenderer.Markers; }
        }
        /// <summary>マーカーを追加する</summary>
        public void AddMarker(GeoMarker marker)
        {
            m_mapRenderer.Markers.Add(marker);
        }
        /// <summary>マーカーを削除する</summary>
        public void RemoveMarker(GeoMarker marker)
        {
            m_mapRenderer.RemoveMarker(marker);
        }
        /// <summary>マーカーをすべて削除する</summary>
        public void ClearMarker()
        {
            m_mapRenderer.ClearMarker();
        }
        /// <summary>ID により、目的のマーカーを Find する</summary>
        public GeoMarker FindMarker(long id)
        {
            return m_mapRenderer.FindMarker(id);
        }
        /// <summary>タイトルにより、目的のマーカーを Find する</summary>
        public GeoMarker FindMarker(string title)
        {
            return m_mapRenderer.FindMarker(title);
        }
		/// <summary>スキングループ</summary>
        public List<SkinItem> Skins
		{
			get { return m_skinItems; }
		}
        /// <summary>スキンを検索する</summary>
        /// <param name="skinType">目的のスキンのインスタンスのタイプ</param>
        /// <returns>スキン。対象となるスキンが見つからない場合は null</returns>
        public SkinItem FindSkin(Type skinType)
        {
            // Only the exact runtime type matches, so a subclass of skinType is not found. The
            // first match in list order wins.
            foreach (SkinItem item in m_skinItems)
            {
                if (item.GetType() == skinType) return item;
            }
            return null;
        }
        /// <summary>スキンの可視を取得する</summary>
        private bool GetSkinVisible(Type skinType)
        {
            SkinItem skin = FindSkin(skinType);
            return (skin == null) ? false : skin.Visible;
        }
        /// <summary>スキンの可視を設定する</summary>
        private void SetSkinVisible(Type skinType, bool visible)
        {
            SkinItem skin = FindSkin(skinType);
            if (skin != null) skin.Visible = visible;
        }
		/// <summary>画面下部に1行ガイドを表示する</summary>
		/// <param name="guide">ガイド</param>
        public void ShowGuide(string guide)
        {
            ShowGuide(guide, "");
        }
		/// <summary>画面下部に2行ガイドを表示する</summary>
		/// <param name="guide1">ガイド</param>
		/// <param name="guide2">ガイド</param>
        public void ShowGuide(string guide1, string guide2)
        {
            //コントロールの初期化
            if (m_guideMessageBar == null)
            {
                // The bar is created on first use, placed at (4,4) and moved to the front of the
                // child order so it stays above other child controls. ShowGuideButton uses the
                // same lazy setup and the same bar.
                m_guideMessageBar = new GuideMessageBar();
                m_guideMessageBar.Left = 4;
                m_guideMessageBar.Top = 4;
                Controls.Add(m_guideMessageBar);
                this.Controls.SetChildIndex(m_guideMessageBar, 0);
            }

            m_guideMessageBar.SetGuideMessage(guide1, guide2);
            m_guideMessageBar.Visible = true;
        }
        /// <summary>ガイドを隠す</summary>
        public void HideGuide()
        {
            if (m_guideMessageBar != null)
            {
                // The bar is cleared before it is hidden, so the next ShowGuide starts from an
                // empty bar.
                m_guideMessageBar.Clear();
                m_guideMessageBar.Visible = false;
            }

        }
		/// <summary>ガイドにボタンを取り付ける</summary>
		/// <param name="index">0=1ボタン目、1=2ボタン目だが、現在は0しか無効</param>
		/// <param name="text">ボタンのテキスト</param>
		/// <param name="handler">ボタンハンドラ</param>
        public void ShowGuideButton(int index, string text, System.EventHandler handler)
        {
            //コントロールの初期化
            if (m_guideMessageBar == null)
            {
                m_guideMessageBar = new GuideMessageBar();
                m_guideMessageBar.Left = 4;
                m_guideMessageBar.Top = 4;
                Controls.Add(m_guideMessageBar);
                this.Controls.SetChildIndex(m_guideMessageBar, 0);
            }

            m_guideMessageBar.SetActionButton(index, text, handler);
            m_guideMessageBar.Visible = true;
        }
        /// <summary>キーイベントを強制的に発生させる</summary>
        public void KeyTouched(Keys key)
        {
            //キーハンドラの引数
            if (key == Keys.Escape)
            {
                // Escape becomes a key press with character 27, which OnKeyPress compares with
                // ConsoleKey.Escape to end the current handler. Every other key goes through
                // OnKeyDown to the handler.
                this.OnKeyPress(this, new KeyPressEventArgs((char)27));
            }
            else
            {
                OnKeyDown(this, new System.Windows.Forms.KeyEventArgs(key));
            }
        }
        /// <summary>右上隅にフロー形式でガイドを表示する</summary>
        /// <param name="text">表示文字列</param>
        public void ShowFlowGuide(string caption, string text)
        {
            // A new flow guide is created and added to Controls on every call, right-aligned 5
            // pixels from the edge.
            GuideMessageFlow mg = new GuideMessageFlow();
            mg.Caption = caption;
            mg.Text = text;
            mg.Left = this.Width - mg.Width - 5;
            mg.Top = 5;
            this.Controls.Add(mg);
            mg.ShowGuide(5);
        }
        /// <summary>下部に画像タイルバーを表示する</summary>
        public void ShowImageTileBar(string[] imageFiles)
        {
            //コントロールの初期化
            if (m_imageTileBar == null)
            {
                // The bar is created on first use, docked along the bottom and moved to the front;
                // later calls only replace its image list.
                m_imageTileBar = new ImageTileBar();
                m_imageTileBar.Visible = true;
                m_imageTileBar.Dock = DockStyle.Bottom;
                Controls.Add(m_imageTileBar);
                this.Controls.SetChildIndex(m_imageTileBar, 0);
            }
            m_imageTileBar.SetImageFiles(imageFiles);
            m_imageTileBar.Visible = true;
        }
        /// <summary>地図ソースを追加</summary>
        /// <param name="mapSourceID">地図ソースのID</param>
        /// <returns>成功の場合はそのインデックス、失敗は -1</returns>
        public int BindMapSource(int mapSourceID)
        {
            return m_mapRenderer.BindMapSource(mapSourceID);
        }
        /// <summary>バインディングされた地図ソースの数を返す</summary>
        public int BindingMapCount
        {
            get { return m_mapRenderer.BindingMapCount; }
        }
        /// <summary>バインディングされた地図ソースのIDを返す</summary>
        public int GetBindingMapSourceID(int index)
        {
            return m_mapRenderer.GetBindingMapSourceID(index);
        }
        /// <summary>地図ソースを削除</summary>
        public void RemoveMapSource(int mapSourceID)
        {
            m_mapRenderer.RemoveMapSource(mapSourceID);
        }
        /// <summary>地図ソースをもっと前面に</summary>
        public void MoveMapSourceForward(int mapID, bool isMost)
        {
            m_mapRenderer.MoveMapSourceForward(mapID, isMost);
        }
        /// <summary>地図ソースをもっと背後に</summary>
        public void MoveMapSourceBackward(int mapID, bool isMost)
        {
            m_mapRenderer.MoveMapSourceBackward(mapID, isMost);
        }
        /// <summary>地図ソースを基準となる地図ソースの前・背後に配置</summary>
        /// <param name="isLower">true=背後、false=前面</param>
        public void MoveMapSourceOrder(int moveMapID, int baseMapID, bool isLower)
        {
            m_mapRenderer.MoveMapSourceOrder(moveMapID, baseMapID, isLower);
        }
        /// <summary>バインディングしているすべての地図ソースをクリア</summary>
        public void ClearMapSource()
        {
            m_mapRenderer.ClearMapSource();
        }
        /// <summary>表示領域コントロールを取得</summary>
        public Control ViewAreaCtrl
        {
            get { return this; }
        }
        /// <summary>表示領域を取得・設定</summary>
        public ViewArea ViewArea
        {
            get { return m_mapRenderer.ViewArea; }
            set
            {
                m_mapRenderer.ViewArea = value;
            }
        }
        /// <summary>システム座標の現在の地図領域を取得</summary>
        public double[] GetViewBounds()
        {
            return m_mapRenderer.GetViewBounds();
        }
        /// <summary>表示領域のプロポーションを、コントロールのズームボタンや、スケールバーやコントロールのサイズ変更に適合させる。</summary>
        /// <returns>表示領域が変更された場合は true。変更されていない場合は false。</returns>
        public bool FitBounds()
        {
            // When the renderer has adjusted its size, the control is resized to match and keeps
            // its position.
            if (m_mapRenderer.FitBounds())
            {
                this.SetBounds(this.Bounds.X, this.Bounds.Y, m_mapRenderer.Width, m_mapRenderer.Height);
                return true;
            }
            return false;
        }
        /// <summary>最大表示領域</summary>
        public void ViewAll(MapSource targetMap)
        {
            // The renderer is given a Graphics to measure with; Redraw then renders the new view.
            Graphics g = this.CreateGraphics();

            m_mapRenderer.ViewAll(g, targetMap);

            g.Dispose();
            Redraw();
        }
        /// <summary>指定された座標が、表示領域内に座標があるかどうか判断する</summary>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        /// <returns>指定された座標が、表示領域内に座標がある場合は True、ない場合は False</returns>
        public bool HitTest(double x, double y)
        {
            return m_mapRenderer.HitTest(x, y);
        }
		/// <summary>コントロールの幅をメートル単位にして返す</summary>
		public double GetViewWidthByMeter()
		{
			return m_mapRenderer.GetViewWidthByMeter();
		}
		/// <summary>メートル単位の幅を、画面の高さに変換</summary>
		/// <param name="meter"></param>
		/// <returns></returns>
		public double MeterToScreenHD(double meter)
		{
			return m_mapRenderer.MeterToScreenHD(meter);
		}
		/// <summary>メートル単位の幅を、画面の高さに変換</summary>
		/// <param name="meter"></param>
		/// <returns></returns>
        public int MeterToScreenH(double meter)
        {
            return m_mapRenderer.MeterToScreenH(meter);
        }
		/// <summary>ポイント（画面上の座標に変換する）</summary>
		/// <param name="point"></param>
		/// <returns></returns>
        public double ScreenToMeterH(int point)
        {
            return m_mapRenderer.ScreenToMeterH(point);
        }
		/// <summary>システム座標を画面座標に変換する</summary>
		/// <param name="src">システム座標</param>
		/// <returns>画面座標</returns>
		public Point SystemToScreen(Point src)
		{
			return m_mapRenderer.SystemToScreen(src);
		}
        /// <summary>システム座標を画面座標に変換する</summary>
        /// <returns>画面座標</returns>
        public Point SystemToScreen(double srcX, double srcY)
        {
            return m_mapRenderer.SystemToScreen(srcX, srcY);
        }
		/// <summary>システム座標を画面座標に変換する</summary>
		/// <param name="src">システム座標</param>
		/// <returns>画面座標</returns>
		public PointF SystemToScreenF(Point src)
		{
			return m_mapRenderer.SystemToScreenF(src);
		}
        /// <summary>システム座標を画面座標に変換する</summary>
        /// <returns>画面座標</returns>
        public PointF SystemToScreenF(double srcX, double srcY)
        {
            return m_mapRenderer.SystemToScreenF(srcX, srcY);
        }
        /// <summary>システム座標を画面座標に変換する</summary>
        /// <param name="pointCount">座標数</param>
        /// <param name="points">座標値配列</param>
        public void SystemToScreenF(int pointCount, double[] points)
        {
            m_mapRenderer.SystemToScreenF(pointCount, points);
        }
        /// <summary>システム座標を第1地図の座標を基準にしてスクリーン座標に変換する。基準がない場合は実システム座標で変換する</summary>
        public void SystemToScreen(double x, double y, ref double outx, ref double outy)
        {
            m_mapRenderer.SystemToScreen(x, y, ref outx, ref outy);
        }
        /// <summary>画面座標をシステム座標に変換する</summary>
        /// <param name="x">受け入れる X 座標</param>
        /// <param name="y">受け入れる Y 座標</param>
        /// <returns>システム座標</returns>
        public PointF ScreenToSystem(int x, int y)
        {
            return m_mapRenderer.ScreenToSystem(x, y);
        }
		/// <summary>地図をクリップボードにコピー</summary>
		public void CopyClipboard()
		{
            Bitmap bitmap = GetImage();
			if (bitmap != null) 
			{
				// Passing true asks the clipboard to keep the data after the application exits, so
				// the bitmap can be disposed right away.
				System.Windows.Forms.Clipboard.SetDataObject(bitmap, true);
                bitmap.Dispose();
			}
        }
        /// <summary>高解像度イメージを取得</summary>
        public Bitmap GetImage()
        {
            return m_mapRenderer.GetImage();
        }
		/// <summary>画面を再描画する</summary>
        public void Redraw()
        {
            // A zero-sized control is skipped because a Bitmap cannot be created with zero width
            // or height.
            if (Width == 0 || Height == 0) return;

            //スライド処理中はしない
            if (m_isMapSliding)
            {
                // While sliding, the drag paints straight to the control. The tile counters are
                // reset so the timer does not redraw in the middle of a drag.
                MapTileLoader.MapTileDownloadedCount = 0;
                m_lastMapTileDownloadedCount = 0;
                return;
            };

            //レンダラのスクリーン情報を更新
            if (m_mapRenderer.Width != ClientSize.Width || m_mapRenderer.Height != ClientSize.Height)
            {
                // Keeps the renderer's screen size in step with the client area before rendering.
                // CalcScreenParams must follow any size change.
                m_mapRenderer.Width = ClientSize.Width;
                m_mapRenderer.Height = ClientSize.Height;
                m_mapRenderer.CalcScreenParams();
            }

            //表示座標が変更されていたらイベントを発生させる
            if (!m_mapRenderer.ViewArea.IsSame(m_lastView))
            {
                // When the view has changed, screen parameters are recomputed with the screen DPI,
                // listeners get the previous and new areas, and the previous area is then
                // overwritten in place. m_lastView is the same object passed as oldView, so a
                // handler that keeps it will see it change.
                using (Graphics g = this.CreateGraphics())
                {
                    m_mapRenderer.CalcScreenParams(g.DpiX);
                }
                if (ViewAreaChanged != null) ViewAreaChanged(this, m_lastView, m_mapRenderer.ViewArea);
                m_lastView.Copy(m_mapRenderer.ViewArea);
            }

            //オフスクリーン作成。サイズが違う場合は再作成
            if (m_offScreenImg != null && (m_offScreenImg.Width != Width || m_offScreenImg.Height != Height))
            {
				// The off-screen bitmap always matches the control size, and a resized control
				// gets a new one.
				m_offScreenImg.Dispose();
				m_offScreenImg =null;
            }
            if (m_offScreenImg == null) m_offScreenImg = new Bitmap(Width, Height);

            //オフスクリーンへグラフィックを描画
            using (Graphics g = Graphics.FromImage(m_offScreenImg))
            {
                m_mapRenderer.RenderMap(g);
            }

            //コントロール描画する
            this.Invalidate();

            //同期コントロールをここから再描画
            if (m_symchronizedParent && m_symchronized > 0)
            {
                // Each partner in the same group receives this view's centre and scale, then
                // redraws with its parent flag cleared so its own Redraw does not loop back here;
                // the flag is restored afterwards. Only X, Y and Scale are copied, so each partner
                // keeps its own time value.
                foreach (MapView view in g_mapViews)
                {
                    if (view != this && view.m_symchronized == m_symchronized)
                    {
                        view.m_symchronizedParent = false;
                        view.ViewArea.X = this.ViewArea.X;
                        view.ViewArea.Y = this.ViewArea.Y;
                        view.ViewArea.Scale = this.ViewArea.Scale;
                        view.Redraw();
                        view.m_symchronizedParent = true;
                    }
                }
            }
        }
        /// <summary>地図レンダラを取得</summary>
        public MapRenderer Renderer
        {
            get { return m_mapRenderer; }
        }
        /// <summary>キー入力時に  Form が通常の入力を処理するかどうかを判断する(オーバライド)</summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected override bool IsInputKey(Keys key)
        {
            // Arrow keys, with or without Shift, are claimed as input so they reach KeyDown
            // instead of moving focus between controls.
            switch (key)
            {
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                case Keys.Shift | Keys.Left:
                case Keys.Shift | Keys.Up:
                case Keys.Shift | Keys.Right:
                case Keys.Shift | Keys.Down:
                    return true;
            }
            return base.IsInputKey (key);
        }
        /// <summary>背景指定</summary>
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pevent)
        {
        }
        /// <summary>ペイントハンドラ</summary>
        protected void OnPaint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            //スライド処理中はしない
            if (m_isMapSliding)
            {
                // Nothing is painted here during a slide; DoMoveAction draws straight to the
                // control instead.
                MapTileLoader.MapTileDownloadedCount = 0;
                m_lastMapTileDownloadedCount = 0;
                return;
            };

            //テンポラリイメージ作成。サイズ変更時は作り直し
            if (m_tmpScreenImg != null && (m_tmpScreenImg.Width != Width || m_tmpScreenImg.Height != Height))
            {
                // m_tmpScreenImg follows the control size and is rebuilt when the size changes.
                // The zero-size check comes before it is created because a zero-sized Bitmap
                // cannot exist.
                m_tmpScreenImg.Dispose();
                m_tmpScreenImg = null;
            }
            if (Width == 0 || Height == 0) return;
            if (m_tmpScreenImg == null) m_tmpScreenImg = new Bitmap(Width, Height);

            //テンポラリイメージへ描画
            using (Graphics g = Graphics.FromImage(m_tmpScreenImg))
            {
                //オフスクリーンを描画
                if (m_offScreenImg != null) g.DrawImage(m_offScreenImg, 0, 0);
                else g.Clear(Color.White);

                //スキンを描画
                PaintSkin(g);

                //プリントプレビュー描画
                if (PreviewInfo.Visible) PaintPreview(g);

                //センタカーソルの描画
                int len = 10;
                // Layers are stacked in this order: the rendered map, the handler's rubber band
                // and the skins, the print-preview shading, and last the centre cursor, so nothing
                // covers the cursor. Each arm of the cross reaches len = 10 pixels from the
                // centre.
                switch (m_centerCursor)
                {
                    case CenterCursors.Cross:
                        {
                            int x = Width / 2;
                            int y = Height / 2;
                            g.DrawLine(Pens.Black, x - len, y, x + len, y);
                            g.DrawLine(Pens.Black, x, y - len, x, y + len);
                        }
                        break;
                    case CenterCursors.CrossBold:
                        {
                            Pen pen = new Pen(Color.Black, 2);
                            int x = Width / 2;
                            int y = Height / 2;
                            g.DrawLine(pen, x - len, y, x + len, y);
                            g.DrawLine(pen, x, y - len, x, y + len);
                            pen.Dispose();
                        }
                        break;
                    case CenterCursors.CrossBoldRed:
                        {
                            Pen pen = new Pen(Color.Red, 2);
                            int x = Width / 2;
                            int y = Height / 2;
                            g.DrawLine(pen, x - len, y, x + len, y);
                            g.DrawLine(pen, x, y - len, x, y + len);
                            pen.Dispose();
                        }
                        break;
                    case CenterCursors.Stop:
                        {
                            Pen pen = new Pen(Color.Red, 4);
                            int x = Width / 2;
                            int y = Height / 2;
                            g.DrawEllipse(pen, x - len, y - len, 2 * len, 2 * len);
                            // u = 10 × cos 45° ≈ 7.07, truncated to 7, so the diagonal runs
                            // between opposite corners of the square inside the circle and ends on
                            // the circle.
                            int u = (int)(len * Math.Cos(Math.PI / 4));
                            g.DrawLine(pen, x - u, y - u, x + u, y + u);
                            pen.Dispose();
                        }
                        break;
                }

            }

            //テンポラリイメージ表示
            e.Graphics.DrawImage(m_tmpScreenImg, 0, 0);

            //デバッグメッセージ表示
            if (m_dbgMsg != "")
            {
                // A pending debug message is drawn once, numbered by a running counter, and then
                // cleared.
                e.Graphics.DrawString(m_dbgMsgCnt.ToString() + ":" + m_dbgMsg, Font, Brushes.Red, 4, 100);
                m_dbgMsgCnt++;
                m_dbgMsg = "";
            }
        }
        /// <summary>スキンを描画</summary>
        private void PaintSkin(Graphics g)
        {
            // The cursor position in client coordinates lets the handler draw its rubber band to
            // the pointer, even in a paint started by something else.
            Point pt = this.PointToClient(Cursor.Position);

            //イベントハンドラにラバーバンドの描画を要求
            MapViewEventHandler handler = (m_handler == null) ? m_defaultHandler : m_handler;
            handler.DrawRubber(this, g, pt);

            //スキンアイテム描画
            foreach (SkinItem skin in m_skinItems) skin.DrawSkin(g);
        }
        /// <summary>印刷プレビュー表示</summary>
        private void PaintPreview(Graphics g)
        {
            if (!PreviewInfo.Visible || PreviewInfo.PrintDocument == null) return;

            //紙と地図枠の座標を取得
            //紙の縦横長さをメートル単位で取得
            GeoTransrator geo = new GeoTransrator(GeoCoords.Japan19W, ViewArea.X, ViewArea.Y, GIS.SystemCoord);
            geo.AxisSwap = true;
            
            //縮尺
            double baseScale = PreviewInfo.PrintScale;

            //印刷余白位置のメートル
            System.Drawing.Printing.PageSettings set = PreviewInfo.PrintDocument.DefaultPageSettings;
            // PaperSize is in hundredths of an inch: ×25.4/100 gives millimetres, /1000 gives
            // metres on paper, and ×scale gives metres on the ground. Example: a width of 827 at
            // 1/5000 gives 827 × 0.254 / 1000 × 5000 ≈ 1050 m.
            double pageWidthMeter = set.PaperSize.Width * 25.4 / 100.0 / 1000.0 * baseScale;
            double pageHeightMeter = set.PaperSize.Height * 25.4 / 100.0 / 1000.0 * baseScale;
            // Landscape paper swaps the two extents.
            if (set.Landscape)
            {
                double swap = pageWidthMeter;
                pageWidthMeter = pageHeightMeter;
                pageHeightMeter = swap;
            }
            double left = 0, top = 0, right = 0, bottom = 0;

            //印刷枠位置を画面に
            left = -pageWidthMeter / 2.0;
            top = 0;
            right = pageWidthMeter / 2.0;
            bottom = 0;
            geo.Convert(ref left, ref top);
            geo.Convert(ref right, ref bottom);
            // This is the full page width in system units, and half of it on each side of the view
            // centre gives the paper rectangle.
            double mapDispHWidth = Math.Abs(right - left);

            left = 0;
            top = pageHeightMeter / 2.0;
            right = 0;
            bottom = -pageHeightMeter / 2.0;
            geo.Convert(ref left, ref top);
            geo.Convert(ref right, ref bottom);
            double mapDispHHeight = Math.Abs(bottom - top);

            //印刷余白位置を画面に
            Point ptM1 = SystemToScreen(ViewArea.X - mapDispHWidth / 2.0, ViewArea.Y + mapDispHHeight / 2.0);
            Point ptM2 = SystemToScreen(ViewArea.X + mapDispHWidth / 2.0, ViewArea.Y - mapDispHHeight / 2.0);

            // rtMapRevHard is the whole sheet on screen; the strips outside it are shaded with
            // translucent black.
            Rectangle rtMapRevHard = new Rectangle(ptM1.X, ptM1.Y, Math.Abs(ptM2.X - ptM1.X), Math.Abs(ptM1.Y - ptM2.Y));
            
            //印刷外
            SolidBrush brOtherWords = new SolidBrush(Color.FromArgb(96, Color.Black));
            if (rtMapRevHard.Left > 0) g.FillRectangle(brOtherWords, 0, 0, rtMapRevHard.Left, this.Height);
            if (rtMapRevHard.Right < this.Width) g.FillRectangle(brOtherWords, rtMapRevHard.Right, 0, this.Width - rtMapRevHard.Right, this.Height);
            if (rtMapRevHard.Top > 0) g.FillRectangle(brOtherWords, rtMapRevHard.Left, 0, rtMapRevHard.Width, rtMapRevHard.Top);
            if (rtMapRevHard.Bottom < this.Height) g.FillRectangle(brOtherWords, rtMapRevHard.Left, rtMapRevHard.Bottom, rtMapRevHard.Width, this.Height - rtMapRevHard.Bottom);
            brOtherWords.Dispose();

            //地図領域
            double marginLeft = set.Margins.Left * 25.4 / 100.0 / 1000.0 * baseScale;
            double marginTop = set.Margins.Top * 25.4 / 100.0 / 1000.0 * baseScale;
            double marginRight = set.Margins.Right * 25.4 / 100.0 / 1000.0 * baseScale;
            double marginBottom = set.Margins.Bottom * 25.4 / 100.0 / 1000.0 * baseScale;
			
            // rtMap is the printable area inside the margins. The margins use the same
            // hundredths-of-an-inch conversion as the paper, and each edge is converted from its
            // offset along one axis only.
            Rectangle rtMap = new Rectangle();

            left = -pageWidthMeter / 2.0 + marginLeft;
            top = 0;
            geo.Convert(ref left, ref top);
            Point p1 = SystemToScreen(left, top);
            rtMap.X = p1.X;
            
            right = pageWidthMeter / 2.0 - marginRight;
            bottom = 0;
            geo.Convert(ref right, ref bottom);
            Point p2 = SystemToScreen(right, bottom);
            rtMap.Width = p2.X - p1.X;

            left = 0;
            top = pageHeightMeter / 2.0 - marginTop;
            geo.Convert(ref left, ref top);
            p1 = SystemToScreen(left, top);
            rtMap.Y = p1.Y;

            right = 0;
            bottom = -pageHeightMeter / 2.0 + marginBottom;
            geo.Convert(ref right, ref bottom);
            p2 = SystemToScreen(right, bottom);
            rtMap.Height = p2.Y - p1.Y;

            //タイトルの高さ
            Font fontTitle2 = null;
            if (PreviewInfo.IsPrintTitle && PreviewInfo.Title != "")
            {
                // 0.007 × scale is 7 mm on paper in ground metres, the height of the title band.
                // The font size in pixels is that height on screen, kept at 0.1 or more because a
                // Font needs a positive size. The map area then moves down by the measured title
                // height.
                double titleMarginMM = 0.007 * baseScale;
                left = 0;
                top = pageHeightMeter / 2.0 - marginTop + titleMarginMM;
                right = 0;
                bottom = pageHeightMeter / 2.0 - marginTop;
                geo.Convert(ref left, ref top);
                geo.Convert(ref right, ref bottom);

                mapDispHHeight = Math.Abs(SystemToScreen(left, top).Y - SystemToScreen(right, bottom).Y);
                mapDispHHeight = Math.Max(mapDispHHeight, 0.1);
                
                fontTitle2 = new Font(Font.FontFamily, (float)mapDispHHeight, FontStyle.Underline, GraphicsUnit.Pixel);
                string title2 = PreviewInfo.Title;
                SizeF title2Size = g.MeasureString(title2, fontTitle2);
                int title2Height = (int)(title2Size.Height + 1 + 0.5);
                rtMap.Y += title2Height;
                rtMap.Height -= title2Height;
            }

            //地図領域外
            brOtherWords = new SolidBrush(Color.FromArgb(128, Color.White));
            // The band between the paper edge and the printable area is washed with translucent
            // white, so only the map area shows at full strength.
            g.FillRectangle(brOtherWords, rtMapRevHard.Left, rtMapRevHard.Top, rtMap.Left - rtMapRevHard.Left, rtMapRevHard.Height);
            g.FillRectangle(brOtherWords, rtMap.Right, rtMapRevHard.Top, rtMapRevHard.Right - rtMap.Right, rtMapRevHard.Height);
            g.FillRectangle(brOtherWords, rtMap.Left, rtMapRevHard.Top, rtMap.Width, rtMap.Top - rtMapRevHard.Top);
            g.FillRectangle(brOtherWords, rtMap.Left, rtMap.Bottom, rtMap.Width, rtMapRevHard.Bottom - rtMap.Bottom);
            brOtherWords.Dispose();

            //タイトル描画
            if (PreviewInfo.IsPrintTitle && PreviewInfo.Title != "")
            {
                string title = PreviewInfo.Title;
                SizeF titleSize = g.MeasureString(title, fontTitle2);
                float titleX = rtMap.Left + (rtMap.Width - titleSize.Width) / 2f;
                // The title is centred just above rtMap, inside the band freed for it.
                float titleY = rtMap.Top - (int)(titleSize.Height + 0.5);
                g.DrawString(title, fontTitle2, Brushes.Black, titleX, titleY);
                fontTitle2.Dispose();
            }

            //コールサインは右上に表示
            Bitmap img = Properties.Resources.CallDirection;
            // The image goes at the top-right of the map area, 32 mm tall on paper (0.032 × scale)
            // with its width kept in proportion. Its top-left pixel colour is made transparent
            // before drawing.
            if (img != null)
            {
                //高さ
                double sUnitMargin = 0.032 * baseScale;
                left = 0;
                top = pageHeightMeter / 2.0 - marginTop + sUnitMargin;
                right = 0;
                bottom = pageHeightMeter / 2.0 - marginTop;
                geo.Convert(ref left, ref top);
                geo.Convert(ref right, ref bottom);

                mapDispHHeight = Math.Abs(SystemToScreen(left, top).Y - SystemToScreen(right, bottom).Y);
                mapDispHWidth = mapDispHHeight * img.Width / img.Height;

                img.MakeTransparent(img.GetPixel(0, 0));
                g.DrawImage(img, (float)(rtMap.Right - mapDispHWidth), rtMap.Top, (float)mapDispHWidth, (float)mapDispHHeight);
                img.Dispose();
            }

            //縮尺は左下に表示
            if (PreviewInfo.IsPrintScale)
            {
                //高さ
                double scaleMarginMM = 0.004 * baseScale;
                // The scale text is 4 mm tall on paper and placed at the bottom-right corner of
                // rtMap. Four white copies offset one pixel diagonally give it an outline before
                // the black text is drawn.
                left = 0;
                top = -pageHeightMeter / 2.0 + marginBottom + scaleMarginMM;
                right = 0;
                bottom = -pageHeightMeter / 2.0 + marginBottom;
                geo.Convert(ref left, ref top);
                geo.Convert(ref right, ref bottom);

                mapDispHHeight = Math.Abs(SystemToScreen(left, top).Y - SystemToScreen(right, bottom).Y);
                mapDispHHeight = Math.Max(mapDispHHeight, 0.1);

                Font fontScale = new Font(Font.FontFamily, (float)mapDispHHeight, FontStyle.Regular, GraphicsUnit.Pixel);
                string str = GIS.IsLangJp ? "縮尺：" : "Scale:";
                str += string.Format("1/{0}", PreviewInfo.PrintScale.ToString());

                SizeF scaleSize = g.MeasureString(str, fontScale);
                float x = rtMap.Right - (int)(scaleSize.Width + 0.5);
                float y = rtMap.Bottom - (int)(scaleSize.Height + 0.5);
                g.DrawString(str, fontScale, Brushes.White, x - 1, y - 1);
                g.DrawString(str, fontScale, Brushes.White, x - 1, y + 1);
                g.DrawString(str, fontScale, Brushes.White, x + 1, y + 1);
                g.DrawString(str, fontScale, Brushes.White, x + 1, y - 1);
                g.DrawString(str, fontScale, Brushes.Black, x, y);

                fontScale.Dispose();
            }

            //スケールバー
            if (PreviewInfo.IsPrintScaleBar)
            {
                //ページ

                double[] scales = { 5, 10, 50, 100, 250, 500, 1000, 5000, 10000, 20000, 50000, 100000, 200000, 500000, 1000000, 2000000, 5000000, 10000000 };
                string[] scalestrs = { "5m", "10m", "50m", "100m", "250m", "500m", "1km", "5km", "10km", "20km", "50km", "100km", "200km", "500km", "1000km", "2000km", "5000km", "10000km" };

                string scalestr = "";
                double meterScale = 0;
                // The bar takes the largest step shorter than the page's ground width divided by
                // 2.5. Example: a ground width of 1050 m gives a limit of 420 m, so 250 m is
                // chosen. If no step fits, meterScale stays 0 and no bar is drawn.
                for (int index = scales.Length - 1; index >= 0; index--)
                {
                    if (scales[index] < pageWidthMeter / 2.5) { meterScale = scales[index]; scalestr = scalestrs[index]; break; }
                }

                if (meterScale > 0)
                {
                    double scaleMargin = 0.004 * baseScale;
                    left = -meterScale / 2.0;
                    top = -pageHeightMeter / 2.0 + marginBottom + scaleMargin;
                    right = meterScale / 2.0;
                    bottom = -pageHeightMeter / 2.0 + marginBottom;
                    geo.Convert(ref left, ref top);
                    geo.Convert(ref right, ref bottom);

                    mapDispHWidth = Math.Abs(SystemToScreen(left, top).X - SystemToScreen(right, bottom).X);
                    mapDispHHeight = Math.Abs(SystemToScreen(left, top).Y - SystemToScreen(right, bottom).Y);
                    mapDispHHeight = Math.Max(mapDispHHeight, 0.1);

                    //ページコールサイン設定
                    float px1 = (float)(rtMap.Left + rtMap.Width / 2 - mapDispHWidth / 2.0);
                    float px2 = (float)(rtMap.Left + rtMap.Width / 2 + mapDispHWidth / 2.0);
                    float py1 = (float)(rtMap.Bottom - 1.5 * mapDispHHeight);
                    // Six ticks mark fifths of the bar length. The two end ticks reach 0.4 of the
                    // text height on each side of the line, and the inner ones 0.3.
                    for (int iIndex = 0; iIndex <= 5; iIndex++)
                    {
                        float ht = (float)(((iIndex == 0 || iIndex == 5) ? 0.4 : 0.3) * mapDispHHeight);
                        g.DrawLine(Pens.Black, (float)(px1 + 0.2 * iIndex * mapDispHWidth), py1 - ht, (float)(px1 + 0.2f * iIndex * mapDispHWidth), py1 + ht);
                    }
                    g.DrawLine(Pens.Black, px1, py1, px2, py1);

                    //ページフォント
                    Font fontSizes = new Font(Font.FontFamily, (float)mapDispHHeight, FontStyle.Regular, GraphicsUnit.Pixel);
                    SizeF szStrPage00 = g.MeasureString("0", fontSizes);
                    // Both labels are shifted left by half the width of "0", so the end label
                    // starts just left of the right tick rather than being centred on it.
                    g.DrawString("0", fontSizes, Brushes.Black, (float)(px1 - szStrPage00.Width / 2f), (float)(rtMap.Bottom - 1.2 * mapDispHHeight));
                    g.DrawString(scalestr, fontSizes, Brushes.Black, (float)(px2 - szStrPage00.Width / 2f), (float)(rtMap.Bottom - 1.2 * mapDispHHeight));
                    fontSizes.Dispose();
                }
            }

            //ページ枠線
            if (PreviewInfo.IsPrintBorder)
            {
                // The border is drawn last, 2 pixels wide, around the printable area.
                Pen p = new Pen(Color.Black, 2);
                g.DrawRectangle(p, rtMap);
                p.Dispose();
            }
        }
        /// <summary>印刷</summary>
        public void Print()
        {
            // The page handler is attached on each call before printing starts, and OnPrintPage
            // then draws one page.
            if (PreviewInfo != null && PreviewInfo.PrintDocument != null)
            {
                System.Drawing.Printing.PrintDocument doc = PreviewInfo.PrintDocument;
                doc.PrintPage += OnPrintPage;
                doc.Print();
            }
        }
        private void OnPrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            // Printing always produces a single page.
            e.HasMorePages = false;
            if (PreviewInfo.PrintDocument == null) return;

            //現在の表示位置を保存
            DockStyle dock = this.Dock;
            // The control is temporarily resized to the page and rendered at the print scale.
            // Dock, view area and size are saved here and restored at the end, so the screen view
            // comes back unchanged.
            ViewArea view = this.ViewArea.Clone();
            int sx = Width, sy = Height;
            
            //プレビュー情報のプリントドキュメントを使って印刷する
            this.Dock = DockStyle.None;
            this.ViewArea.Scale = PreviewInfo.PrintScale;
            this.Width = e.PageBounds.Width;
            this.Height = e.PageBounds.Height;

            // Page bounds arrive in hundredths of an inch, and ×DpiX/100 turns them into device
            // pixels for a Pixel page unit. Example: at 600 dpi a page 827 wide becomes 4962
            // pixels.
            double ratio = e.Graphics.DpiX / 100.0;
            e.Graphics.PageUnit = GraphicsUnit.Pixel;
            Rectangle rtBounds = e.PageBounds;
            rtBounds.X = (int)(rtBounds.X * ratio);
            rtBounds.Y = (int)(rtBounds.Y * ratio);
            rtBounds.Width = (int)(rtBounds.Width * ratio);
            rtBounds.Height = (int)(rtBounds.Height * ratio);

            this.Width = rtBounds.Width;
            this.Height = rtBounds.Height;
            // Screen parameters are recomputed for the printer DPI before rendering.
            m_mapRenderer.CalcScreenParams(e.Graphics.DpiX);

            Rectangle rtMargin = e.MarginBounds;
            rtMargin.X = (int)(rtMargin.X * ratio);
            rtMargin.Y = (int)(rtMargin.Y * ratio);
            rtMargin.Width = (int)(rtMargin.Width * ratio);
            rtMargin.Height = (int)(rtMargin.Height * ratio);

            Font fontTitle2 = null;
            if (PreviewInfo.IsPrintTitle && PreviewInfo.Title != "")
            {
                // This holds the paper height in hundredths of an inch, and ×0.254 turns it into
                // millimetres, so 7 × Height / mm is 7 mm in page pixels. Example: a page 1169
                // high at 7014 pixels is about 297 mm, which gives a title font of about 165
                // pixels.
                double pageHeightMeter = (e.PageSettings.Landscape) ? e.PageSettings.PaperSize.Width : e.PageSettings.PaperSize.Height;
                double mapDispHHeight = 7 * this.Height / (pageHeightMeter * 25.4 / 100.0);
                mapDispHHeight = Math.Max(mapDispHHeight, 0.1);
                fontTitle2 = new Font(Font.FontFamily, (float)mapDispHHeight, Font.Style | FontStyle.Underline, GraphicsUnit.Pixel);
                string title2 = PreviewInfo.Title;
                SizeF title2Size = e.Graphics.MeasureString(title2, fontTitle2);
                int title2Height = (int)(title2Size.Height + 1 + 0.5);
                rtMargin.Y += title2Height;
                rtMargin.Height -= title2Height;
            }

            // Clipping to the margin rectangle keeps the rendered map off the margins.
            // m_drawPrinting is set only while the map renders, and the clip is widened back to
            // the page for the decorations.
            e.Graphics.SetClip(rtMargin);
            m_drawPrinting = true;
            m_mapRenderer.RenderMap(e.Graphics);
            m_drawPrinting = false;
            e.Graphics.SetClip(rtBounds);

            //タイトル描画
            if (PreviewInfo.IsPrintTitle && PreviewInfo.Title != "")
            {
                string title = PreviewInfo.Title;
                SizeF titleSize = e.Graphics.MeasureString(title, fontTitle2);
                float titleX = rtMargin.Left + (rtMargin.Width - titleSize.Width) / 2f;
                float titleY = rtMargin.Top - (int)(titleSize.Height + 0.5);
                e.Graphics.DrawString(title, fontTitle2, Brushes.Black, titleX, titleY);
                fontTitle2.Dispose();
            }

            //コールサインは右上に表示
            Bitmap img = Properties.Resources.CallDirection;
            if (img != null)
            {
                //高さ
                double pageHeightMeter = (e.PageSettings.Landscape) ? e.PageSettings.PaperSize.Width : e.PageSettings.PaperSize.Height;
                // 32 mm on paper, using the same pixels-per-millimetre ratio as the title.
                double mapDispHHeight = 32 * this.Height / (pageHeightMeter * 25.4 / 100.0);
                double mapDispHWidth = mapDispHHeight * img.Width / img.Height;

                img.MakeTransparent(img.GetPixel(0, 0));
                e.Graphics.DrawImage(img, (float)(rtMargin.Right - mapDispHWidth), rtMargin.Top, (float)mapDispHWidth, (float)mapDispHHeight);
                img.Dispose();
            }

            //縮尺は左下に表示
            if (PreviewInfo.IsPrintScale)
            {
                //高さ
                double pageHeightMeter = (e.PageSettings.Landscape) ? e.PageSettings.PaperSize.Width : e.PageSettings.PaperSize.Height;
                // The scale text is 4 mm tall and right-aligned at the bottom of the margin
                // rectangle, with the same white outline as in the preview.
                double mapDispHHeight = 4 * this.Height / (pageHeightMeter * 25.4 / 100.0);
                mapDispHHeight = Math.Max(mapDispHHeight, 0.1);

                Font fontScale = new Font(Font.FontFamily, (float)mapDispHHeight, Font.Style, GraphicsUnit.Pixel);
                string str = GIS.IsLangJp ? "縮尺：" : "Scale:";
                str += string.Format("1/{0}", PreviewInfo.PrintScale.ToString());

                SizeF scaleSize = e.Graphics.MeasureString(str, fontScale);
                float x = rtMargin.Right - (int)(scaleSize.Width + 0.5);
                float y = rtMargin.Bottom - (int)(scaleSize.Height + 0.5);
                e.Graphics.DrawString(str, fontScale, Brushes.White, x - 1, y - 1);
                e.Graphics.DrawString(str, fontScale, Brushes.White, x - 1, y + 1);
                e.Graphics.DrawString(str, fontScale, Brushes.White, x + 1, y + 1);
                e.Graphics.DrawString(str, fontScale, Brushes.White, x + 1, y - 1);
                e.Graphics.DrawString(str, fontScale, Brushes.Black, x, y);

                fontScale.Dispose();
            }

            //スケールバー
            if (PreviewInfo.IsPrintScaleBar)
            {
                //ページ

                double[] scales = { 5, 10, 50, 100, 250, 500, 1000, 5000, 10000, 20000, 50000, 100000, 200000, 500000, 1000000, 2000000, 5000000, 10000000 };
                string[] scalestrs = { "5m", "10m", "50m", "100m", "250m", "500m", "1km", "5km", "10km", "20km", "50km", "100km", "200km", "500km", "1000km", "2000km", "5000km", "10000km" };

                // Here the value is the page's ground width in metres: the paper width in
                // portrait, swapped for landscape. It picks the bar step the same way the preview
                // does.
                double pageHeightMeter = (e.PageSettings.Landscape ? e.PageSettings.PaperSize.Height : e.PageSettings.PaperSize.Width) * 25.4 / 100.0 * PreviewInfo.PrintScale / 1000.0;
                string scalestr = "";
                double meterScale = 0;
                for (int index = scales.Length - 1; index >= 0; index--)
                {
                    if (scales[index] < pageHeightMeter / 2.5) { meterScale = scales[index]; scalestr = scalestrs[index]; break; }
                }

                if (meterScale > 0)
                {
                    // Bar length in pixels: the step's share of the ground width times the page
                    // width in pixels.
                    double mapDispHWidth = meterScale * this.Width / pageHeightMeter;
                    double pageHeightMeterX = (e.PageSettings.Landscape ? e.PageSettings.PaperSize.Width : e.PageSettings.PaperSize.Height);
                    double mapDispHHeight = 4 * this.Height / (pageHeightMeterX * 25.4 / 100.0);
                    mapDispHHeight = Math.Max(mapDispHHeight, 0.1);

                    //ページコールサイン設定
                    float px1 = (float)(rtMargin.Left + rtMargin.Width / 2 - mapDispHWidth / 2.0);
                    float px2 = (float)(rtMargin.Left + rtMargin.Width / 2 + mapDispHWidth / 2.0);
                    float py1 = (float)(rtMargin.Bottom - 1.5 * mapDispHHeight);
                    for (int iIndex = 0; iIndex <= 5; iIndex++)
                    {
                        float ht = (float)(((iIndex == 0 || iIndex == 5) ? 0.4 : 0.3) * mapDispHHeight);
                        e.Graphics.DrawLine(Pens.Black, (float)(px1 + 0.2 * iIndex * mapDispHWidth), py1 - ht, (float)(px1 + 0.2 * iIndex * mapDispHWidth), py1 + ht);
                    }
                    e.Graphics.DrawLine(Pens.Black, px1, py1, px2, py1);

                    //ページフォント
                    Font fontSizes = new Font(Font.FontFamily, (float)mapDispHHeight, FontStyle.Regular, GraphicsUnit.Pixel);
                    SizeF szStrPage00 = e.Graphics.MeasureString("0", fontSizes);
                    e.Graphics.DrawString("0", fontSizes, Brushes.Black, (float)(px1 - szStrPage00.Width / 2f), (float)(rtMargin.Bottom - 1.2 * mapDispHHeight));
                    e.Graphics.DrawString(scalestr, fontSizes, Brushes.Black, (float)(px2 - szStrPage00.Width / 2f), (float)(rtMargin.Bottom - 1.2 * mapDispHHeight));
                    fontSizes.Dispose();
                }
            }

            //ページ枠線
            if (PreviewInfo.IsPrintBorder)
            {
                Pen p = new Pen(Color.Black, 2);
                e.Graphics.DrawRectangle(p, rtMargin);
                p.Dispose();
            }

            // Restores the saved layout and view, then recomputes the screen parameters for the
            // screen.
            this.Dock = dock;
            this.Width = sx;
            this.Height = sy;
            this.ViewArea.Copy(view);
            m_mapRenderer.CalcScreenParams();
        }
        /// <summary>マウスハンドラ</summary>
        private MapViewEventHandler m_handler = null;
        /// <summary>デフォルトマウスハンドラ</summary>
        private MapViewEventHandler m_defaultHandler = null;
        /// <summary>マウスハンドラ</summary>
        public MapViewEventHandler EventHandler
        {
            get { return m_handler; }
            // Switching handlers ends the old one with OnExit, then binds the new one to this view
            // and starts it. Setting null leaves events to the default handler.
            set 
            {
                if (m_handler != null) m_handler.OnExit();
                m_handler = value;
                if (m_handler != null)
                {
                    m_handler.View = this;
                    m_handler.OnStart("");
                }
            }
        }
        /// <summary>デフォルトイベントハンドラ</summary>
        public MapViewEventHandler DefaultEventHandler
        {
            get { return m_defaultHandler; }
            // The same exit, bind and start sequence as EventHandler, applied to the fallback
            // handler.
            set
            {
                if (m_defaultHandler != null) m_defaultHandler.OnExit();
                m_defaultHandler = value;
                if (m_defaultHandler != null)
                {
                    m_defaultHandler.View = this;
                    m_defaultHandler.OnStart("");
                }
            }
        }
        /// <summary>地図移動中フラグ。true の場合、地図の水平移動を行う</summary>
        private bool m_isMapSliding = false;
        /// <summary>スライド開始時の画面クリック位置 X 座標</summary>
        private int m_downX = -1;
        /// <summary>スライド開始時の画面クリック位置 Y 座標</summary>
        private int m_downY = -1;
        /// <summary>ズーム・移動モーションの遷移位置</summary>
        private double[] m_motionRates = new double[] { 0.005, 0.01, 0.02, 0.04, 0.08, 0.16, 0.25, 0.35, 0.45, 0.55, 0.65, 0.75, 0.84, 0.92, 0.96, 0.98, 0.99, 0.995, 1.0 };
        /// <summary>地図移動のスライド処理を開始する</summary>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        public void StartMapSliding(int x, int y)
        {
            // A second call while already sliding is ignored, so the first anchor point is kept.
            if (!m_isMapSliding)
            {
                m_isMapSliding = true;
                m_downX = x;
                m_downY = y;

                //現在アクティブなビューに対して操作されたスライドショーイベントを発生させる
                if (ActiveMapViewSlideStarted != null)
                {
                    ActiveMapViewSlideStarted();
                }
                //同期コントロールにもスライド制御を及ぼす
                if (m_symchronizedParent && m_symchronized > 0)
                {
                    // Partners start sliding from the same screen point with their parent flag
                    // cleared, so they do not call back into this view.
                    foreach (MapView view in g_mapViews)
                    {
                        if (view != this && view.m_symchronized == m_symchronized)
                        {
                            view.m_symchronizedParent = false;
                            view.StartMapSliding(x, y);
                            view.m_symchronizedParent = true;
                        }
                    }
                }
            }
        }
        /// <summary>オーバライドされたマウスダウン処理</summary>
        protected void OnMouseDown(object sender, MouseEventArgs e)
        {
            // The first visible skin containing the point takes the click, and the map handler
            // never sees it. Otherwise this view becomes active before the handler runs.
            foreach (SkinItem skin in m_skinItems)
            {
                if (skin.Visible && skin.Bounds.Contains(e.X, e.Y))
                {
                    skin.OnMouseDown(e);
                    return;
                }
            }

            ActiveMapView = this;
            MapViewEventHandler handler = (m_handler == null) ? m_defaultHandler : m_handler;
            handler.OnMouseDown(this, e);
        }
        /// <summary>オーバライドされたマウス移動処理</summary>
        protected void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Every captured skin receives the move, and any capture keeps the move away from the
            // map.
            bool bSkinCaptured = false;
            foreach (SkinItem skin in m_skinItems)
            {
                if (skin.Visible && skin.Captured)
                {
                    skin.OnMouseMove(e);
                    bSkinCaptured = true;
                }
            }
            if (bSkinCaptured) return;

            // The image is drawn at the offset from the anchor point, so it follows the pointer
            // while ViewArea stays unchanged until the button is released.
            if (m_isMapSliding && m_offScreenImg != null)
            {
                //画面を移動させる
                DoMoveAction(e.X - m_downX, e.Y - m_downY);

                //同期水平にも地図移動を及ぼす
                if (m_symchronizedParent && m_symchronized > 0)
                {
                    // This view clears its own flag while the partner handles the move. If the
                    // partner forwards the move back, this view receives it with the flag off and
                    // the forwarding stops there.
                    foreach (MapView view in g_mapViews)
                    {
                        if (view != this && view.m_symchronized == m_symchronized)
                        {
                            m_symchronizedParent = false;
                            view.OnMouseMove(sender, e);
                            m_symchronizedParent = true;
                        }
                    }
                }
            }
            else
            {
                //アクティブとなるビューのマウス移動イベント
                if (ActiveMapViewMouseMove != null)
                {
                    // Outside a slide, the static ActiveMapViewMouseMove listeners see the move
                    // before the handler does.
                    ActiveMapViewMouseMove(this, e);
                }
                MapViewEventHandler handler = (m_handler == null) ? m_defaultHandler : m_handler;
                handler.OnMouseMove(this, e);
            }
        }
        /// <summary>オーバライドされたマウスアップ処理</summary>
        protected void OnMouseUp(object sender, MouseEventArgs e)
        {
            bool bSkinCaptured = false;
            foreach (SkinItem skin in m_skinItems)
            {
                if (skin.Visible && skin.Captured)
                {
                    skin.OnMouseUp(e);
                    bSkinCaptured = true;
                }
            }
            if (bSkinCaptured) return;

            // The handler sees the release before the slide is finished.
            MapViewEventHandler handler = (m_handler == null) ? m_defaultHandler : m_handler;
            handler.OnMouseUp(this, e);

            //整数座標系の場合を考慮して、ViewArea.X, Y に ScreenToMap をもとに差を足し込む
            if (m_isMapSliding)
            {
                m_isMapSliding = false;
                // The drag is applied by converting both screen points to system coordinates and
                // shifting the centre by their difference. Example: dragging 100 pixels to the
                // right makes p1.X exceed p2.X by 100 pixels' worth, so X decreases and the map
                // content follows the pointer.
                PointF p1 = ScreenToSystem(e.X, e.Y);
                PointF p2 = ScreenToSystem(m_downX, m_downY);
                this.ViewArea.X += p2.X - p1.X;
                this.ViewArea.Y += p2.Y - p1.Y;

                //同期コントロールのスライドも終了
                if (m_symchronizedParent && m_symchronized > 0)
                {
                    // Partners only leave sliding mode here. Their new centre comes from the
                    // Redraw below, which copies this view's X, Y and scale to them.
                    foreach (MapView view in g_mapViews)
                    {
                        if (view != this && view.m_symchronized == m_symchronized)
                        {
                            m_symchronizedParent = false;
                            view.m_isMapSliding = false;
                            m_symchronizedParent = true;
                        }
                    }
                }
                Redraw();
            }
        }
        /// <summary>オーバライドされたマウスホイール処理</summary>
        protected void OnMouseWheel(object sender, MouseEventArgs e)
        {
            // Only wheel events whose point lies within the client area are handled.
            if (!this.ClientRectangle.Contains(e.X, e.Y)) return;

            MapViewEventHandler handler = (m_handler == null) ? m_defaultHandler : m_handler;
            handler.OnMouseWheel(this, e);
            // Every notch reaches the handler, but the view zooms only after two notches in the
            // same direction: +1 then +1 zooms in, while +1 then -1 returns to 0. Because the
            // counter is static, notches over different views add up.
            m_mouseWheelEventSkip += e.Delta > 0 ? 1 : -1;
            if (Math.Abs(m_mouseWheelEventSkip) >= 2)
            {
                m_mouseWheelEventSkip = 0;
                ZoomView(e.Delta > 0, e.X, e.Y);
            }
        }
        /// <summary>オーバライドされたマウスダブルクリック処理</summary>
        protected void OnMouseDoubleClick(object sender, MouseEventArgs e)
        {
            MapViewEventHandler handler = (m_handler == null) ? m_defaultHandler : m_handler;
            handler.OnMouseDoubleClick(this, e);
        }
        /// <summary>オーバライドされたマウスペンタッチ処理</summary>
        protected void OnMouseEnter(object sender, EventArgs e)
        {
            // Entering with the pointer gives this view focus, so keys and the wheel go to it, and
            // makes it the active view.
            this.Focus();
            ActiveMapView = this;
        }
        /// <summary>オーバライドされたマウスペン離脱処理</summary>
        protected void OnMouseLeave(object sender, EventArgs e)
        {
        }
        /// <summary>オーバライドされたマウスホバー処理</summary>
        protected void OnMouseHover(object sender, EventArgs e)
        {
            MapViewEventHandler handler = (m_handler == null) ? m_defaultHandler : m_handler;
        }

        /// <summary>キー処理を行うかどうかを指定する</summary>
        /// <param name="value">true の場合、キー処理を行う。</param>
        public bool ProcessKeyEvent
        {
            set { m_isProcessKeyEvent = value; }
        }
        private bool m_isProcessKeyEvent = true;
        /// <summary>ProcessDialogKey 処理(オーバライド)</summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // While key processing is on, every dialog key is consumed here. Escape ends the
            // current handler and leaves the default one in charge; any other key goes to
            // OnKeyDown, so keys such as Tab do not move focus. When processing is off, keys take
            // the normal dialog path.
            if (m_isProcessKeyEvent)
            {
                if (keyData == Keys.Escape)
                {
                    if (m_handler != null)
                    {
                        m_handler.OnExit();
                        m_handler = null;
                    }
                    return true;
                }
                else
                {
                    OnKeyDown(this, new System.Windows.Forms.KeyEventArgs(keyData));
                    return true;
                }
            }
            else return base.ProcessDialogKey(keyData);
        }
        /// <summary>オーバライドされたキープレス処理</summary>
        protected void OnKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Space opens the shared modal command-line form with its input cleared. The handler
            // gets the space key press only when the form closes with OK.
            if (e.KeyChar == ' ')
            {
                //スペースキーの場合、JST 標準のコマンドラインを表示させる
                if (m_cmdline == null) m_cmdline = new JStCommandLineForm();
                m_cmdline.InputString = "";
                if (m_cmdline.ShowDialog() == DialogResult.OK) 
                {
                    MapViewEventHandler handler = (m_handler == null) ? m_defaultHandler : m_handler;
                    handler.OnKeyPress(this, e);
                }
            }
            else if (e.KeyChar == (char)ConsoleKey.Escape) 
            {
                // Escape ends only the current handler; the default handler cannot be cleared this
                // way.
                if (m_handler != null)
                {
                    m_handler.OnExit();
                    m_handler = null;
                }
            }
            else
            {
                MapViewEventHandler handler = (m_handler == null) ? m_defaultHandler : m_handler;
                handler.OnKeyPress(this, e);
            }
        }
        /// <summary>オーバライドされたキーダウン処理</summary>
        protected void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            MapViewEventHandler handler = (m_handler == null) ? m_defaultHandler : m_handler;
            handler.OnKeyDown(this, e);
        }
        /// <summary>オーバライドされたキーアップ処理</summary>
        protected void OnKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            MapViewEventHandler handler = (m_handler == null) ? m_defaultHandler : m_handler;
            handler.OnKeyUp(this, e);
        }
        private void MapView_Resize(object sender, EventArgs e)
        {
            // A resize updates the renderer's screen size and lets the skins reposition; no redraw
            // happens here.
            m_mapRenderer.Width = this.ClientSize.Width;
            m_mapRenderer.Height = this.ClientSize.Height;
            m_mapRenderer.CalcScreenParams();

            foreach (SkinItem skin in m_skinItems) skin.OnViewResize();
        }
        /// <summary>ズーム処理を行う（遷移処理）</summary>
        /// <param name="isZoomUp">ズームアップの場合は true</param>
        /// <param name="zoomX">ズームポイント X 座標（システム）</param>
        /// <param name="zoomY">ズームポイント Y 座標（システム）</param>
        /// <param name="rate">ズームの遷移位置。0＝元の位置。1＝ズーム先の位置</param>
        private void DoZoomAction(bool isZoomUp, double zoomX, double zoomY, double rate)
        {
            if (m_offScreenImg != null && Visible)
            {
                //数値損失を防ぐために、的を基準に処理
                Point center = SystemToScreen(zoomX, zoomY);
                // A scale of 0.5 means zoom in, and the image grows to Width/0.5 by rate 1; 2.0
                // shrinks it to half. As rate rises, the zoom point is carried towards the screen
                // centre.
                double scale = isZoomUp ? 0.5 : 2.0;
                Graphics g = this.CreateGraphics();
                
                double hdiff = Width / scale - Width;
                double vdiff = Height / scale - Height;
                double dsts = (0.5 * Width - center.X) / scale;
                double dstv = (0.5 * Height - center.Y) / scale;


                //分解されたオフスクリーンを画面に描画
                Rectangle rtSrc = new Rectangle(0, 0, m_offScreenImg.Width, m_offScreenImg.Height);
                // At rate r the image is Width + r·hdiff wide. Example: with width 400 and a zoom
                // in at screen x = 100, dsts = 200, so at r = 1 the image is 800 wide at hp = -200
                // + 200 = 0. The old x = 100 then lands at 200, the screen centre, where ZoomView
                // puts the new view centre.
                double hj = Width + rate * hdiff;
                double vj = Height + rate * vdiff;
                double hp = 0.5 * (double)(Width - hj) + rate * dsts;
                double vp = 0.5 * (double)(Height - vj) + rate * dstv;
                Rectangle rtDst = new Rectangle((int)hp, (int)vp, (int)(hj + 0.5), (int)(vj + 0.5));
                // When the image shrinks, the uncovered border is filled white so old pixels do
                // not show.
                if (isZoomUp == false)
                {
                    Brush hkbr = Brushes.White;
                    g.FillRectangle(hkbr, 0, 0, rtDst.X, Height);
                    g.FillRectangle(hkbr, rtDst.Right, 0, Width, Height);
                    g.FillRectangle(hkbr, 0, 0, Width, rtDst.Top);
                    g.FillRectangle(hkbr, 0, rtDst.Bottom, Width, Height);
                }
                g.DrawImage(m_offScreenImg, rtDst, rtSrc, GraphicsUnit.Pixel);
                g.Dispose();

            }
        }
        /// <summary>ズーム処理を行う</summary>
        /// <param name="isZoomUp">ズームアップの場合は true</param>
        public void ZoomView(bool isZoomUp, int zoomX, int zoomY)
        {
            //ズーム実行後の縮尺が 1/10 未満なら処理を行わない
            double newscale = this.ViewArea.Scale * (isZoomUp ? 0.5 : 2);
            // A zoom that would take the scale below 10 is refused.
            if (newscale < 10) return;

            // The screen point is converted once, before any frames, because ViewArea changes only
            // after the animation.
            PointF p = ScreenToSystem(zoomX, zoomY);
            
            // The 19 rates in m_motionRates grow in small steps at both ends, so the animation
            // eases in and out, with one rate per frame.
            for (int index = 0; index < m_motionRates.Length; index++)
            {
                double rate = m_motionRates[index];
                //計算処理時間が大きい場合は移動ステップを削減
                DateTime s1 = DateTime.Now;
                DoZoomAction(isZoomUp, p.X, p.Y, rate);
                // A frame slower than 50 ms skips the next rate, shortening the animation on slow
                // machines. A slow frame can also skip the final rate of 1.0, and the full render
                // at the end covers this.
                if ((DateTime.Now - s1).TotalMilliseconds > 50) index++;

                //同期コントロールにも地図移動を及ぼす
                if (m_symchronizedParent && m_symchronized > 0)
                {
                    foreach (MapView view in g_mapViews)
                    {
                        if (view != this && view.m_symchronized == m_symchronized)
                        {
                            m_symchronizedParent = false;
                            view.DoZoomAction(isZoomUp, p.X, p.Y, rate);
                            m_symchronizedParent = true;
                        }
                    }
                }
                System.Threading.Thread.Sleep(5);
            }

            // The zoom point becomes the new centre and the scale halves or doubles. A full render
            // then replaces the stretched image.
            this.ViewArea.X = p.X;
            this.ViewArea.Y = p.Y;
            this.ViewArea.Scale *= (isZoomUp ? 0.5 : 2);
            
            Redraw();
        }
        /// <summary>移動モーション処理を行う（遷移処理）</summary>
        /// <param name="x">X 方向の移動量</param>
        /// <param name="y">Y 方向の移動量</param>
        private void DoMoveAction(int x, int y)
        {
            if (m_offScreenImg != null && Visible)
            {
                Graphics g = this.CreateGraphics();
                Brush br = System.Drawing.Brushes.White;
                // The strips uncovered by the shift are filled white before the old map image is
                // drawn at the offset.
                g.FillRectangle(br, 0, 0, x, Height);
                g.FillRectangle(br, x + Width, 0, Width, Height);
                g.FillRectangle(br, 0, 0, Width, y);
                g.FillRectangle(br, 0, y + Height, Width, Height);
                g.DrawImage(m_offScreenImg, x, y);
                g.Dispose();
            }
        }
        /// <summary>指定された座標に地図を移動する。</summary>
        /// <param name="dstX">移動先 X 座標</param>
        /// <param name="dstY">移動先 Y 座標</param>
        public void MoveView(int dstX, int dstY)
        {
            // The animation moves the image by a growing share of the distance from the centre to
            // dstX, dstY, in the opposite direction, so the destination slides to the centre.
            // Example: width 400 and dstX 300 give diffX 100, so the frames shift from about 0 to
            // about -100 pixels.
            int cntrX = this.Width / 2;
            int cntrY = this.Height / 2;
            int diffX = dstX - cntrX;
            int diffY = dstY - cntrY;

            for (int index = 0; index < m_motionRates.Length; index++)
            {
                double rate = m_motionRates[index];
                int x = (int)(-diffX * rate + 0.5);
                int y = (int)(-diffY * rate + 0.5);
                //計算処理時間が大きい場合は移動ステップを削減
                DateTime s1 = DateTime.Now;
                DoMoveAction(x, y);
                if ((DateTime.Now - s1).TotalMilliseconds > 50) index++;

                //同期コントロールにも地図移動を及ぼす
                if (m_symchronizedParent && m_symchronized > 0)
                {
                    foreach (MapView view in g_mapViews)
                    {
                        if (view != this && view.m_symchronized == m_symchronized)
                        {
                            m_symchronizedParent = false;
                            view.DoMoveAction(x, y);
                            m_symchronizedParent = true;
                        }
                    }
                }
                System.Threading.Thread.Sleep(10);
            }

            // The destination is converted with the view area still unchanged, and then becomes
            // the new centre.
            PointF dst = this.ScreenToSystem(dstX, dstY);
            this.ViewArea.X = dst.X;
            this.ViewArea.Y = dst.Y;
            Redraw();
        }
        /// <summary>
        /// ズームインアウトの縮尺をズーム指定に換算
        /// </summary>
        /// <param name="scale">縮尺</param>
        /// <returns>ズームレベル</returns>
        public int ScaleToZoom(double scale)
        {
            // Measures how many system units 256 pixels span at the view centre and divides that
            // by 3600. The result is compared with a reference of 180, halved at each level from 1
            // to 18. The method returns the level just before the difference first grows, which is
            // the closest level, or 18 if the difference keeps shrinking. Example: 0.7 gives
            // differences 179.3, 89.3 … down to 0.003 at level 9, then 0.348 at level 10, so it
            // returns 9.
            int cx = this.Width / 2;
            int cy = this.Height / 2;
            PointF p1 = ScreenToSystem(cx, cy);
            PointF p2 = ScreenToSystem(cx + 256, cy);
            //１ズーム毎２倍にしているから、ズーム18の２５６タイル分は ２を１８乗した縮尺になる
            double sMax = Math.Abs(p2.X - p1.X) / 3600.0F;
            //256ピクセルの幅は、ズーム毎２倍で変わっていくから、指数演算になる
            double sMin = double.MaxValue;
            double sRef = 180;
            for (int index = 1; index <= 18; index++, sRef /= 2)
            {
                //地図歩保要求１ズーム分の縮尺を求めて、
                double d = Math.Abs(sRef - sMax);
                if (d < sMin) sMin = d;
                else return index - 1;
            }
            return 18;
        }
    }
}
