/*
 * Main window of the map viewer, kept reachable through the static MainForm property. The
 * constructor initializes GIS, builds the designer layout, then docks a map-set view in the left
 * bottom panel, an index view in the left top panel and a map view in the main area, and binds the
 * map-set view to the map view. Form_Load restores the window layout, starts the GIS service and
 * can reopen the maps and view position stored under "AutoRestoreMapInfo". Form_FormClosed writes
 * that entry back before stopping the service, saving the layout and disposing GIS. The form also
 * exposes its panels and a progress bar hosted inside the status bar.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using System.IO;
using AlnoRex.WMS;

namespace AlnoRex.StdCtrls
{
    /// <summary>
    /// 巡検高6標準ビュー
    /// </summary>
    public class GrmMainForm : System.Windows.Forms.Form {
			/// <summary>
			/// Set by the constructor, so the most recently constructed form is the one MainForm
			/// returns; Form_Load also reads the map-set view through it.
			/// </summary>
			static private GrmMainForm m_form = null;
			public static GrmMainForm MainForm { get { return m_form; } }
			private System.ComponentModel.IContainer components;
			public System.Windows.Forms.Panel panelLeft;
			private System.Windows.Forms.Splitter splitterLeft;
			public System.Windows.Forms.Panel panelLeftTop;
			private System.Windows.Forms.Panel panelMain;
			private System.Windows.Forms.Splitter splitterLeftTop;
			private System.Windows.Forms.Panel panelTop;
			private System.Windows.Forms.Panel panelLeftBottom;
			private System.Windows.Forms.ToolTip toolTip;
			private System.Windows.Forms.ContextMenu contextMenu;
			private System.Windows.Forms.MenuItem menuItem1;
			private System.Windows.Forms.MenuStrip memuStrip;
			private System.Windows.Forms.StatusBarPanel statusBarPanel1;
			private System.Windows.Forms.StatusBar statusBar;
			public System.Windows.Forms.ToolStrip toolStrip;
			private System.Windows.Forms.ToolStripContainer toolStripContainer;
			private Panel panelMainA;
			private Splitter splitterMain;
			private Panel panelMainB;
			private Panel panelMainTop;
			private PanelContainer m_panels = null;
			private MapSourceView m_mapSourceView = null;
			private IndexView m_indexView = null;
			private MapView m_mapView = null;
			/// <summary>
			/// Created lazily by OpenProgressBar and reset to null by CloseProgressBar, so null
			/// means no bar is open.
			/// </summary>
			private SmoothProgress m_progressBar = null;

        /// <summary>
        /// 新しい巡検クラスのインスタンスを初期化します。
        /// </summary>
		public GrmMainForm()
		{
			GIS.Initialize();
			// Assigned before the child views below are constructed, so MainForm is already set
			// while they are built.
			m_form = this;

			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			// Picks the Japanese or English caption for the map-set tab.
			bool isLangJp = GIS.IsLangJp;

			// 左側パネルにマップウィンドウを作成
			m_panels = new PanelContainer();
			m_panels.Dock = DockStyle.Fill;
			// The designer leaves panelLeft hidden; it is shown once the container has been docked
			// into it.
			panelLeft.Visible = true;
			AlnoRex.CtrlHelpers.Panel.DockCtrl(panelLeftBottom, m_panels);

			m_mapSourceView = new MapSourceView();
			m_panels.AddControl(isLangJp ? "地図セット" : "MapSet", m_mapSourceView);

			m_indexView = new IndexView();
			m_indexView.Dock = DockStyle.Fill;
			panelLeftTop.Controls.Add(m_indexView);

			m_mapView = new MapView();	
			m_mapView.Dock = DockStyle.Fill;
			panelMainA.Controls.Add(m_mapView);
			m_mapSourceView.BindMapView(m_mapView);
		}

		/// <summary>
		/// 地形ビューを設定する
		/// </summary>
		/// <param name="view"></param>
		public void AddTerrainView(Control view) {
			// The view shares panelMainA with the map view and starts hidden, so callers switch
			// between the two by toggling Visible.
			view.Dock = DockStyle.Fill;
			view.Visible = false;
			panelMainA.Controls.Add(view);
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GrmMainForm));
			this.panelLeft = new System.Windows.Forms.Panel();
			this.panelLeftBottom = new System.Windows.Forms.Panel();
			this.splitterLeftTop = new System.Windows.Forms.Splitter();
			this.panelLeftTop = new System.Windows.Forms.Panel();
			this.splitterLeft = new System.Windows.Forms.Splitter();
			this.panelMain = new System.Windows.Forms.Panel();
			this.panelMainA = new System.Windows.Forms.Panel();
			this.splitterMain = new System.Windows.Forms.Splitter();
			this.panelMainB = new System.Windows.Forms.Panel();
			this.panelMainTop = new System.Windows.Forms.Panel();
			this.panelTop = new System.Windows.Forms.Panel();
			this.toolStrip = new System.Windows.Forms.ToolStrip();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.memuStrip = new System.Windows.Forms.MenuStrip();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.toolStripContainer = new System.Windows.Forms.ToolStripContainer();
			this.panelLeft.SuspendLayout();
			this.panelMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			this.toolStripContainer.ContentPanel.SuspendLayout();
			this.toolStripContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelLeft
			// 
			this.panelLeft.BackColor = System.Drawing.SystemColors.Control;
			this.panelLeft.Controls.Add(this.panelLeftBottom);
			this.panelLeft.Controls.Add(this.splitterLeftTop);
			this.panelLeft.Controls.Add(this.panelLeftTop);
			this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelLeft.Location = new System.Drawing.Point(0, 111);
			this.panelLeft.Name = "panelLeft";
			this.panelLeft.Size = new System.Drawing.Size(346, 160);
			this.panelLeft.TabIndex = 6;
			this.panelLeft.Visible = false;
			// 
			// panelLeftBottom
			// 
			this.panelLeftBottom.BackColor = System.Drawing.SystemColors.Control;
			this.panelLeftBottom.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelLeftBottom.Location = new System.Drawing.Point(0, 232);
			this.panelLeftBottom.Name = "panelLeftBottom";
			this.panelLeftBottom.Size = new System.Drawing.Size(346, 0);
			this.panelLeftBottom.TabIndex = 4;
			// 
			// splitterLeftTop
			// 
			this.splitterLeftTop.BackColor = System.Drawing.SystemColors.Control;
			this.splitterLeftTop.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.splitterLeftTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitterLeftTop.Location = new System.Drawing.Point(0, 228);
			this.splitterLeftTop.Name = "splitterLeftTop";
			this.splitterLeftTop.Size = new System.Drawing.Size(346, 4);
			this.splitterLeftTop.TabIndex = 3;
			this.splitterLeftTop.TabStop = false;
			// 
			// panelLeftTop
			// 
			this.panelLeftTop.BackColor = System.Drawing.SystemColors.Control;
			this.panelLeftTop.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelLeftTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelLeftTop.Location = new System.Drawing.Point(0, 0);
			this.panelLeftTop.Name = "panelLeftTop";
			this.panelLeftTop.Size = new System.Drawing.Size(346, 228);
			this.panelLeftTop.TabIndex = 2;
			// 
			// splitterLeft
			// 
			this.splitterLeft.BackColor = System.Drawing.SystemColors.Control;
			this.splitterLeft.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.splitterLeft.Location = new System.Drawing.Point(346, 111);
			this.splitterLeft.Name = "splitterLeft";
			this.splitterLeft.Size = new System.Drawing.Size(4, 160);
			this.splitterLeft.TabIndex = 7;
			this.splitterLeft.TabStop = false;
			this.splitterLeft.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitterLeft_SplitterMoved);
			// 
			// panelMain
			// 
			this.panelMain.BackColor = System.Drawing.Color.Lavender;
			this.panelMain.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelMain.Controls.Add(this.panelMainA);
			this.panelMain.Controls.Add(this.splitterMain);
			this.panelMain.Controls.Add(this.panelMainB);
			this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelMain.Location = new System.Drawing.Point(350, 156);
			this.panelMain.Name = "panelMain";
			this.panelMain.Size = new System.Drawing.Size(274, 115);
			this.panelMain.TabIndex = 14;
			// 
			// panelMainA
			// 
			this.panelMainA.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelMainA.Location = new System.Drawing.Point(0, 0);
			this.panelMainA.Name = "panelMainA";
			this.panelMainA.Size = new System.Drawing.Size(0, 111);
			this.panelMainA.TabIndex = 2;
			// 
			// splitterMain
			// 
			this.splitterMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitterMain.Dock = System.Windows.Forms.DockStyle.Right;
			this.splitterMain.Location = new System.Drawing.Point(-57, 0);
			this.splitterMain.Name = "splitterMain";
			this.splitterMain.Size = new System.Drawing.Size(7, 111);
			this.splitterMain.TabIndex = 1;
			this.splitterMain.TabStop = false;
			this.splitterMain.Visible = false;
			// 
			// panelMainB
			// 
			this.panelMainB.Dock = System.Windows.Forms.DockStyle.Right;
			this.panelMainB.Location = new System.Drawing.Point(-50, 0);
			this.panelMainB.Name = "panelMainB";
			this.panelMainB.Size = new System.Drawing.Size(320, 111);
			this.panelMainB.TabIndex = 0;
			this.panelMainB.Visible = false;
			// 
			// panelMainTop
			// 
			this.panelMainTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelMainTop.Location = new System.Drawing.Point(350, 111);
			this.panelMainTop.Name = "panelMainTop";
			this.panelMainTop.Size = new System.Drawing.Size(274, 45);
			this.panelMainTop.TabIndex = 3;
			this.panelMainTop.Visible = false;
			// 
			// panelTop
			// 
			this.panelTop.BackColor = System.Drawing.SystemColors.Control;
			this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelTop.Location = new System.Drawing.Point(0, 63);
			this.panelTop.Name = "panelTop";
			this.panelTop.Size = new System.Drawing.Size(624, 48);
			this.panelTop.TabIndex = 5;
			this.panelTop.Visible = false;
			// 
			// toolStrip
			// 
			this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip.Location = new System.Drawing.Point(0, 0);
			this.toolStrip.Name = "toolStrip";
			this.toolStrip.Size = new System.Drawing.Size(624, 25);
			this.toolStrip.TabIndex = 0;
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.Text = "100";
			// 
			// memuStrip
			// 
			this.memuStrip.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.memuStrip.Location = new System.Drawing.Point(0, 0);
			this.memuStrip.Name = "memuStrip";
			this.memuStrip.Size = new System.Drawing.Size(624, 24);
			this.memuStrip.TabIndex = 15;
			this.memuStrip.Text = "menuStrip1";
			// 
			// statusBarPanel1
			// 
			this.statusBarPanel1.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
			this.statusBarPanel1.Name = "statusBarPanel1";
			this.statusBarPanel1.Width = 300;
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 271);
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statusBarPanel1});
			this.statusBar.ShowPanels = true;
			this.statusBar.Size = new System.Drawing.Size(624, 34);
			this.statusBar.TabIndex = 5;
			// 
			// toolStripContainer
			// 
			this.toolStripContainer.BottomToolStripPanelVisible = false;
			// 
			// toolStripContainer.ContentPanel
			// 
			this.toolStripContainer.ContentPanel.Controls.Add(this.toolStrip);
			this.toolStripContainer.ContentPanel.Size = new System.Drawing.Size(624, 14);
			this.toolStripContainer.Dock = System.Windows.Forms.DockStyle.Top;
			this.toolStripContainer.LeftToolStripPanelVisible = false;
			this.toolStripContainer.Location = new System.Drawing.Point(0, 24);
			this.toolStripContainer.Name = "toolStripContainer";
			this.toolStripContainer.RightToolStripPanelVisible = false;
			this.toolStripContainer.Size = new System.Drawing.Size(624, 39);
			this.toolStripContainer.TabIndex = 16;
			this.toolStripContainer.Text = "toolStripContainer1";
			this.toolStripContainer.Visible = false;
			// 
			// GrmMainForm
			// 
			this.AllowDrop = true;
			this.AutoScaleBaseSize = new System.Drawing.Size(8, 18);
			this.BackColor = System.Drawing.Color.Azure;
			this.ClientSize = new System.Drawing.Size(624, 305);
			this.Controls.Add(this.panelMain);
			this.Controls.Add(this.panelMainTop);
			this.Controls.Add(this.splitterLeft);
			this.Controls.Add(this.panelLeft);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.panelTop);
			this.Controls.Add(this.toolStripContainer);
			this.Controls.Add(this.memuStrip);
			this.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.memuStrip;
			this.Name = "GrmMainForm";
			this.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.Text = "SelvazoView   V2.61";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form_FormClosed);
			this.Load += new System.EventHandler(this.Form_Load);
			this.Resize += new System.EventHandler(this.GrmMainForm_Resize);
			this.panelLeft.ResumeLayout(false);
			this.panelMain.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			this.toolStripContainer.ContentPanel.ResumeLayout(false);
			this.toolStripContainer.ContentPanel.PerformLayout();
			this.toolStripContainer.ResumeLayout(false);
			this.toolStripContainer.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void Form_Load(object sender, System.EventArgs e)
		{
			// The designer title is replaced here with the GIS version.
			this.Text = "SelvazoView WhiteBase " + GIS.Version;

			// レイアウトを復元
			GIS.AppConfig.RestoreFormLayout( this );

			// GISを使用する
			if ( !GIS.StartService() ) {
				Application.Exit();
			}

			// 表示地図の復元
			if ( GIS.AppConfig.Contains("AutoRestoreMaps") && GIS.AppConfig["AutoRestoreMaps"].ToLower() == "true" ) {
				string mapinfo = GIS.AppConfig["AutoRestoreMapInfo"];
				if ( mapinfo != null && mapinfo != "" ) {
					string[] strings = mapinfo.Split( ',' );
					MapView mapView = MapView.ActiveMapView;

					double x = 0, y = 0, s = 0;
					foreach ( string str in strings ) {
						// Entries with no colon are ignored.
						if ( str.IndexOf(':') < 0 )
							continue;
						string cmd = str.Split(':')[0];
						// Substring keeps everything after the first colon, so a value that itself
						// contains colons, such as a drive-letter path, stays whole.
						string param = str.Substring(cmd.Length+1);
						if ( cmd == "X" )					x = Convert.ToDouble(param, System.Globalization.CultureInfo.InvariantCulture);
						else if ( cmd == "Y" )				y = Convert.ToDouble(param, System.Globalization.CultureInfo.InvariantCulture);
						else if ( cmd == "S" )				s = Convert.ToDouble(param, System.Globalization.CultureInfo.InvariantCulture);
						else if ( cmd == "Prj" ) {
							if ( File.Exists(param) )
							GIS.Maps.OpenMapProject(param);
						}
						else if ( cmd == "NetMap") {
							// A negative id is not bound to the view.
							int mapid = GIS.Maps.OpenMapSource(param, new MapOpenOptions());
							if ( mapid >= 0 )	mapView.BindMapSource(mapid);
						}
						else if ( cmd == "Map") {
							// Map files that are missing, or that GIS.Maps already returns a
							// source for, are not opened again.
							if ( File.Exists(param) && GIS.Maps.GetByMapFile(param) == null ) {
							int mapid = GIS.Maps.OpenMapSource(param, new MapOpenOptions());
							if ( mapid >= 0 )	mapView.BindMapSource(mapid);
							}
						}
					}
					// The position is applied only after every entry has been read, so key order
					// does not matter; an X of exactly 0 counts as no saved position, and Y and S
					// are then left alone.
					if ( x != 0 ) {
						mapView.ViewArea.X = x;
						mapView.ViewArea.Y = y;
						mapView.ViewArea.Scale = s;
					}

					// 地図セットビューへの登録
					MapSourceView mapSourceView = GrmMainForm.MainForm.MapSourceView;
					if ( mapSourceView != null )
						mapSourceView.UpdateContents();

					mapView.Redraw();
				}
			}

			// A missing or non-numeric width makes Convert throw, which is swallowed, and zero or
			// negative widths are skipped; either way the designer width stays.
			try {
				// 地図セットビューの幅を復元
				int width = Convert.ToInt32(GIS.AppConfig["MapSetViewWidth"]);
				if ( width > 0 )
					panelLeft.Width = width;
			}
			catch {}
		}

		private void Form_FormClosed(object sender, FormClosedEventArgs e)
		{
			// GISを使うプログラムの終了処理
			if ( GIS.AppConfig.Contains("AutoRestoreMaps") && GIS.AppConfig["AutoRestoreMaps"].ToLower() == "true" ) {
				// システム停止前に表示地図情報を保存しておく
				MapView mapView = MapView.ActiveMapView;
				if ( mapView != null ) {
					// プロジェクトファイル参照を防ぐ
					Hashtable htPrjs = new Hashtable();

					StringBuilder buf = new StringBuilder();
					buf.Append("X:"+ mapView.ViewArea.X.ToString(System.Globalization.CultureInfo.InvariantCulture));
					buf.Append(",Y:"+ mapView.ViewArea.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
					buf.Append(",S:"+ mapView.ViewArea.Scale.ToString(System.Globalization.CultureInfo.InvariantCulture));
					for ( int i = 0; i < mapView.BindingMapCount; i++ ) {
						int mapid = mapView.GetBindingMapSourceID(i);
						MapSource mapSource = GIS.Maps.GetByMapID(mapid);
						if ( mapSource != null ) {
							// A map whose project file exists is written only as its Prj entry,
							// never as its own Map entry.
							if ( mapSource.MapProjectFile != "" && File.Exists(mapSource.MapProjectFile) ) {
								if (!htPrjs.ContainsKey(mapSource.MapProjectFile) ) {
									htPrjs.Add(mapSource.MapProjectFile, true);
									buf.Append(",Prj:"+ mapSource.MapProjectFile);
								}
							}
							else if ( mapSource is NetMapSource )
								buf.Append(",NetMap:"+ mapSource.MapFile);
							else
								buf.Append(",Map:"+ mapSource.MapFile);
						}
					}
					GIS.AppConfig.Update("AutoRestoreMapInfo", buf.ToString());
				}
			}
			// Runs after the map info has been read from the open sources; GIS.Dispose comes last
			// because SaveFormLayout still uses AppConfig.
			GIS.StopService();

			// レイアウトを保存
			GIS.AppConfig.SaveFormLayout(this);
			GIS.Dispose();
		}

		/// <summary>
		/// メインメニューを返す
		/// </summary>
		public MenuStrip MainMenu { get { return memuStrip; } }

		/// <summary>
		/// ステータスバーを返す
		/// </summary>
		public StatusBar StatusBar { get { return statusBar; } }

		/// <summary>
		/// 標準ツールバーを返す
		/// </summary>
		public ToolStrip StdToolBar { get { return toolStrip; } }

		/// <summary>
		/// ツールストリップコンテナを返す
		/// </summary>
		public ToolStripContainer ToolStripContainer { get { return toolStripContainer; } }

		/// <summary>
		/// パネルコンテナを返す
		/// </summary>
		public PanelContainer PanelContainer { get { return m_panels; } }

		/// <summary>
		/// 地図セットビューを返す
		/// </summary>
		public MapSourceView MapSourceView { get { return m_mapSourceView; } }

		/// <summary>
		/// 地図ビューを返す
		/// </summary>
		public MapView MapView { get { return m_mapView; } }

		/// <summary>
		/// 索引図ビューを返す
		/// </summary>
		public IndexView IndexView { get { return m_indexView; } }

		/// <summary>
		/// These accessors let other code place views in the main area and its A, B and top panels.
		/// </summary>
		public Panel MainPanel { get { return panelMain; } }
		public Panel MainPanelA { get { return panelMainA; } }
		public Panel MainPanelB { get { return panelMainB; } }
		public Panel MainPanelTop { get { return panelMainTop; } }

		/// <summary>
		/// Single-view layout: only panelMainA, docked Fill, stays visible.
		/// </summary>
		public void SetMainPanelLayoutS() {
			splitterMain.Visible = false;
			panelMainB.Visible = false;
		}
		/// <summary>
		/// Side-by-side layout; docks are changed only when the orientation differs. B takes half
		/// of what the splitter leaves, e.g. (607 - 7) / 2 = 300.
		/// </summary>
		public void SetMainPanelLayoutH() {
			if ( splitterMain.Dock != DockStyle.Right ) {
				// レイアウトの変更
				panelMainB.Dock = DockStyle.Right;
				splitterMain.Dock = DockStyle.Right;
				panelMainA.Dock = DockStyle.Fill;
			}
			panelMainB.Width = (panelMain.Width - splitterMain.Width) / 2;
			splitterMain.Visible = panelMainB.Visible = panelMainA.Visible = true;
		}
		/// <summary>
		/// Stacked layout with B docked at the bottom, sized by the same halving rule applied to
		/// heights.
		/// </summary>
		public void SetMainPanelLayoutV() {
			if ( splitterMain.Dock != DockStyle.Bottom ) {
				// レイアウトの変更
				panelMainB.Dock = DockStyle.Bottom;
				splitterMain.Dock = DockStyle.Bottom;
				panelMainA.Dock = DockStyle.Fill;
			}
			panelMainB.Height = (panelMain.Height - splitterMain.Height) / 2;
			splitterMain.Visible = panelMainB.Visible = panelMainA.Visible = true;
		}

		/// <summary>
		/// Redraws the active map view after every resize of the form.
		/// </summary>
		private void GrmMainForm_Resize(object sender, EventArgs e)
		{
			if ( MapView.ActiveMapView != null )
				MapView.ActiveMapView.Redraw();
		}

		/// <summary>
		/// プログレスバーを開く
		/// </summary>
		/// <returns>true:プログレスバーは開いた, false:ステータスバーがないので開けない</returns>
		public bool OpenProgressBar() { return OpenProgressBar(false); }
		/// <summary>
		/// Reuses an already open bar, so showAbortButton only applies to the call that creates it.
		/// Child index 0 brings the bar to the front of the status bar so it covers the status
		/// panel.
		/// </summary>
		public bool OpenProgressBar(bool showAbortButton) {
			if ( statusBar != null ) {
				if ( m_progressBar == null ) {
					m_progressBar = new SmoothProgress();
					m_progressBar.Dock = DockStyle.Fill;
					m_progressBar.ShowStopButton = showAbortButton;
					statusBar.Controls.Add(m_progressBar);
					statusBar.Controls.SetChildIndex(m_progressBar, 0);
				}
				statusBar.Visible = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// プログレスバーを閉じる
		/// </summary>
		public void CloseProgressBar() {
			// Safe to call repeatedly; with no bar open it does nothing.
			if ( statusBar != null && m_progressBar != null ) {
				statusBar.Controls.Remove(m_progressBar);
				statusBar.Refresh();
				m_progressBar.Dispose();
				m_progressBar = null;
			}
		}

		/// <summary>
		/// 進行状況を表する
		/// </summary>
		/// <param name="sender">処理ルーチン</param>
		/// <param name="currentCount">現在位置</param>
		/// <param name="totalCount">総数</param>
		/// <param name="text">表示文字</param>
		/// <returns>処理を中断する場合はfalse</returns>
		public bool DoProgress(object sender, int currentCount, int totalCount, string text)
		{
			// Pumps pending messages so the form repaints and a stop-button click can be handled
			// during a long loop on the UI thread.
			Application.DoEvents();
			if ( m_progressBar != null ) {
				m_progressBar.Text = string.Format("{0}({1}/{2})", text, currentCount, totalCount);
				// Division is in double, so 1 of 3 gives 33.33 rather than 0.
				m_progressBar.Value = 100.0 * currentCount / totalCount;
				if ( m_progressBar.IsStopped ) {
					// The stop flag is cleared when reported, so one click aborts the caller only
					// once; with no bar open the method always returns true.
					m_progressBar.IsStopped = false;
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Clears a stop request that has not yet been reported through DoProgress.
		/// </summary>
		public void CancelStopProgress() {
			if ( m_progressBar != null )
				m_progressBar.IsStopped = false;
		}

		/// <summary>
		/// The saved width is read back by Form_Load on the next start.
		/// </summary>
		private void splitterLeft_SplitterMoved(object sender, SplitterEventArgs e)
		{
			// 地図セットビューの幅を保存
			GIS.AppConfig.Update("MapSetViewWidth", panelLeft.Width.ToString());
		}
    }
}
