/*
 * A user control that lists the map sources bound to the active MapView as drawn nodes on a panel
 * and lets the user act on them. UpdateContents rebuilds m_nodes from MapView.ActiveMapView and
 * GIS.Maps, and panel_Paint asks each source to draw its node and read back its bounds.
 * panel_MouseUp hit-tests those bounds to toggle visibility, expand, pin, edit a legend, select,
 * reorder by dragging or open menus. The per-source context menu acts on m_selectedforContextNode,
 * which a right-click on node text sets; the panel-wide menu opens recent, base and remote maps or
 * creates shape files. Static events from SelectBuffers and MapView trigger rebuilds or repaints.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

using AlnoRex.DataConvert.Shape;
using AlnoRex.WMS;

namespace AlnoRex
{
	/// <summary>
	/// MapSourceView の概要の説明です。
	/// </summary>
	public class MapSourceView : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Owns both context menus created in InitializeComponent; Dispose releases it.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private Panel panel;
		private ContextMenuStrip contextMenuMapSource;
		private ToolStripMenuItem MapSourceClose;
		private ToolStripMenuItem MapSourceHomeView;
		private ContextMenuStrip contextMenu;
		private ToolStripMenuItem MapSourceMoveUpper;
		private ToolStripMenuItem MapSourceMoveLower;
		private ToolStripMenuItem MapSourceViewCenter;
		private ToolStripMenuItem MapSourceMoveFront;
		private ToolStripMenuItem MapSourceMoveBack;
		private ToolStripMenuItem NewMapFile;
		private ToolStripMenuItem ToolMenus;
		private ToolStripMenuItem MapSourceChangeCoord;
		private ToolStripMenuItem MapSourceSetHomeView;
		private ToolStripMenuItem OpenRecentFile;
		private System.Windows.Forms.ToolStripMenuItem NewShpPointFile;
		private System.Windows.Forms.ToolStripMenuItem NewShpPolygonFile;
		private System.Windows.Forms.ToolStripMenuItem NewShpPolylineFile;
		private System.Windows.Forms.ToolStripMenuItem MapSourceSave;
		private ToolStripMenuItem OpenBaseMap;
		private ToolStripMenuItem MapSourceViewAll;
        private ToolStripMenuItem miRemoteMap;
        /// <summary>
        /// Rebuilt from scratch by every UpdateContents and kept in display order, top node first;
        /// each node's Bounds are only valid after panel_Paint has drawn it.
        /// </summary>
        private System.Collections.Generic.List<MapSourceNode> 	m_nodes = new System.Collections.Generic.List<MapSourceNode>();
		/// <summary>
		/// The source node shown as selected; used as the drag source when reordering and as the
		/// only node panel_DoubleClick checks.
		/// </summary>
		private MapSourceNode 	m_selectedNode 	= null;
		/// <summary>
		/// Set by a right-click on node text; every handler of contextMenuMapSource reads its map
		/// ID from here.
		/// </summary>
		private MapSourceNode 	m_selectedforContextNode 	= null;
		private bool			m_isMouseDown	= false;
		/// <summary>
		/// Counts MouseMove events, not pixels, while the button is held; more than 5 counts as a
		/// drag.
		/// </summary>
		private int				m_isMouseDrag	= 0;

		public MapSourceView()
		{
			InitializeComponent();
            GIS.ApplyCtrlFont(this);
            GIS.ApplyCtrlFont(contextMenu);
            GIS.ApplyCtrlFont(contextMenuMapSource);

            // These are static events on SelectBuffers and MapView; Dispose unsubscribes them.
            SelectBuffers.SelectBufferChanged += new AlnoRex.SelectBuffers.SelectBufferChangedEvent(SelectBuffers_SelectBufferChanged);
			MapView.ViewAreaChanged += new MapView.ViewAreaChangedEvent(view_ViewAreaChanged);
			MapView.ActiveMapViewChanged += new MapView.ActiveMapViewChangedEvent(view_ActiveMapViewChanged);

			// The designer text is Japanese; any other language gets these English labels instead.
			if (!GIS.IsLangJp) {
                MapSourceHomeView.Text = "Home view";
                MapSourceViewCenter.Text = "Center of map";
                MapSourceViewAll.Text = "View all";
                MapSourceSave.Text = "Save";
                MapSourceClose.Text = "Close";
                MapSourceMoveUpper.Text = "up by one";
                MapSourceMoveLower.Text = "down by one";
                MapSourceMoveFront.Text = "to the utmost fore side";
                MapSourceMoveBack.Text = "to the utmost back side";
                ToolMenus.Text = "Others...";
				MapSourceSetHomeView.Text = "Set current view as home view";
				MapSourceChangeCoord.Text = "Change map coord";

                OpenRecentFile.Text = "Recent files";
				OpenBaseMap.Text = "Open base map";
                miRemoteMap.Text = "Open remote map";
                NewMapFile.Text = "Create new map";
				NewShpPointFile.Text = "Create new point file";
				NewShpPolygonFile.Text = "Create new polygon file";
				NewShpPolylineFile.Text = "Create new polyline file";
			}
		}

		private void SelectBuffers_SelectBufferChanged(object sender)
		{
			UpdateContents();
		}

		/// <summary> 
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The events are static, so without these removals the control would stay referenced
			// and keep getting callbacks after disposal; -= with a new delegate works because
			// delegates compare equal by target and method.
			SelectBuffers.SelectBufferChanged -= new AlnoRex.SelectBuffers.SelectBufferChangedEvent(SelectBuffers_SelectBufferChanged);
			MapView.ViewAreaChanged -= new MapView.ViewAreaChangedEvent(view_ViewAreaChanged);
			MapView.ActiveMapViewChanged -= new MapView.ActiveMapViewChangedEvent(view_ActiveMapViewChanged);
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region コンポーネント デザイナで生成されたコード
		/// <summary> 
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel = new System.Windows.Forms.Panel();
            this.contextMenuMapSource = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.MapSourceHomeView = new System.Windows.Forms.ToolStripMenuItem();
            this.MapSourceViewCenter = new System.Windows.Forms.ToolStripMenuItem();
            this.MapSourceViewAll = new System.Windows.Forms.ToolStripMenuItem();
            this.MapSourceSave = new System.Windows.Forms.ToolStripMenuItem();
            this.MapSourceClose = new System.Windows.Forms.ToolStripMenuItem();
            this.MapSourceMoveUpper = new System.Windows.Forms.ToolStripMenuItem();
            this.MapSourceMoveLower = new System.Windows.Forms.ToolStripMenuItem();
            this.MapSourceMoveFront = new System.Windows.Forms.ToolStripMenuItem();
            this.MapSourceMoveBack = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolMenus = new System.Windows.Forms.ToolStripMenuItem();
            this.MapSourceSetHomeView = new System.Windows.Forms.ToolStripMenuItem();
            this.MapSourceChangeCoord = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.OpenRecentFile = new System.Windows.Forms.ToolStripMenuItem();
            this.OpenBaseMap = new System.Windows.Forms.ToolStripMenuItem();
            this.miRemoteMap = new System.Windows.Forms.ToolStripMenuItem();
            this.NewMapFile = new System.Windows.Forms.ToolStripMenuItem();
            this.NewShpPointFile = new System.Windows.Forms.ToolStripMenuItem();
            this.NewShpPolygonFile = new System.Windows.Forms.ToolStripMenuItem();
            this.NewShpPolylineFile = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuMapSource.SuspendLayout();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.BackColor = System.Drawing.Color.Lavender;
            this.panel.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(200, 112);
            this.panel.TabIndex = 0;
            this.panel.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_Paint);
            this.panel.DoubleClick += new System.EventHandler(this.panel_DoubleClick);
            this.panel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel_MouseDown);
            this.panel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel_MouseMove);
            this.panel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panel_MouseUp);
            this.panel.Resize += new System.EventHandler(this.panel_Resize);
            // 
            // contextMenuMapSource
            // 
            this.contextMenuMapSource.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.contextMenuMapSource.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MapSourceHomeView,
            this.MapSourceViewCenter,
            this.MapSourceViewAll,
            this.MapSourceSave,
            this.MapSourceClose,
            this.MapSourceMoveUpper,
            this.MapSourceMoveLower,
            this.MapSourceMoveFront,
            this.MapSourceMoveBack,
            this.ToolMenus});
            this.contextMenuMapSource.Name = "contextMenuMapSource";
            this.contextMenuMapSource.Size = new System.Drawing.Size(222, 324);
            // 
            // MapSourceHomeView
            // 
            this.MapSourceHomeView.Name = "MapSourceHomeView";
            this.MapSourceHomeView.Size = new System.Drawing.Size(221, 32);
            this.MapSourceHomeView.Text = "ホームビュー(&H)";
            this.MapSourceHomeView.Click += new System.EventHandler(this.MapSourceHomeView_Click);
            // 
            // MapSourceViewCenter
            // 
            this.MapSourceViewCenter.Name = "MapSourceViewCenter";
            this.MapSourceViewCenter.Size = new System.Drawing.Size(221, 32);
            this.MapSourceViewCenter.Text = "地図の中心(&C)";
            this.MapSourceViewCenter.Click += new System.EventHandler(this.MapSourceCenter_Click);
            // 
            // MapSourceViewAll
            // 
            this.MapSourceViewAll.Name = "MapSourceViewAll";
            this.MapSourceViewAll.Size = new System.Drawing.Size(221, 32);
            this.MapSourceViewAll.Text = "全体表示(&A)";
            this.MapSourceViewAll.Click += new System.EventHandler(this.MapSourceViewAll_Click);
            // 
            // MapSourceSave
            // 
            this.MapSourceSave.Name = "MapSourceSave";
            this.MapSourceSave.Size = new System.Drawing.Size(221, 32);
            this.MapSourceSave.Text = "保存(&S)";
            this.MapSourceSave.Click += new System.EventHandler(this.MapSourceSave_Click);
            // 
            // MapSourceClose
            // 
            this.MapSourceClose.Name = "MapSourceClose";
            this.MapSourceClose.Size = new System.Drawing.Size(221, 32);
            this.MapSourceClose.Text = "閉じる(&X)";
            this.MapSourceClose.Click += new System.EventHandler(this.MapSourceClose_Click);
            // 
            // MapSourceMoveUpper
            // 
            this.MapSourceMoveUpper.Name = "MapSourceMoveUpper";
            this.MapSourceMoveUpper.Size = new System.Drawing.Size(221, 32);
            this.MapSourceMoveUpper.Text = "１つ前へ(&U)";
            this.MapSourceMoveUpper.Click += new System.EventHandler(this.MapSourceMoveUpper_Click);
            // 
            // MapSourceMoveLower
            // 
            this.MapSourceMoveLower.Name = "MapSourceMoveLower";
            this.MapSourceMoveLower.Size = new System.Drawing.Size(221, 32);
            this.MapSourceMoveLower.Text = "１つ後へ(&L)";
            this.MapSourceMoveLower.Click += new System.EventHandler(this.MapSourceMoveLower_Click);
            // 
            // MapSourceMoveFront
            // 
            this.MapSourceMoveFront.Name = "MapSourceMoveFront";
            this.MapSourceMoveFront.Size = new System.Drawing.Size(221, 32);
            this.MapSourceMoveFront.Text = "最前面へ(&F)";
            this.MapSourceMoveFront.Click += new System.EventHandler(this.MapSourceMoveFront_Click);
            // 
            // MapSourceMoveBack
            // 
            this.MapSourceMoveBack.Name = "MapSourceMoveBack";
            this.MapSourceMoveBack.Size = new System.Drawing.Size(221, 32);
            this.MapSourceMoveBack.Text = "最背面へ(&B)";
            this.MapSourceMoveBack.Click += new System.EventHandler(this.MapSourceMoveBack_Click);
            // 
            // ToolMenus
            // 
            this.ToolMenus.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MapSourceSetHomeView,
            this.MapSourceChangeCoord});
            this.ToolMenus.Name = "ToolMenus";
            this.ToolMenus.Size = new System.Drawing.Size(221, 32);
            this.ToolMenus.Text = "その他...";
            // 
            // MapSourceSetHomeView
            // 
            this.MapSourceSetHomeView.Name = "MapSourceSetHomeView";
            this.MapSourceSetHomeView.Size = new System.Drawing.Size(455, 32);
            this.MapSourceSetHomeView.Text = "現在の表示範囲をホームビューに設定する(&H)";
            this.MapSourceSetHomeView.Click += new System.EventHandler(this.MapSourceSetHomeView_Click);
            // 
            // MapSourceChangeCoord
            // 
            this.MapSourceChangeCoord.Name = "MapSourceChangeCoord";
            this.MapSourceChangeCoord.Size = new System.Drawing.Size(455, 32);
            this.MapSourceChangeCoord.Text = "座標系の変更(&Z)";
            this.MapSourceChangeCoord.Click += new System.EventHandler(this.MapSourceChangeCoord_Click);
            // 
            // contextMenu
            // 
            this.contextMenu.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.OpenRecentFile,
            this.OpenBaseMap,
            this.miRemoteMap,
            this.NewMapFile});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.Size = new System.Drawing.Size(347, 154);
            this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenu_Opening);
            // 
            // OpenRecentFile
            // 
            this.OpenRecentFile.Name = "OpenRecentFile";
            this.OpenRecentFile.Size = new System.Drawing.Size(346, 32);
            this.OpenRecentFile.Text = "最近使用したファイルを開く(&R)";
            // 
            // OpenBaseMap
            // 
            this.OpenBaseMap.Name = "OpenBaseMap";
            this.OpenBaseMap.Size = new System.Drawing.Size(346, 32);
            this.OpenBaseMap.Text = "ベース地図を開く(&B)";
            // 
            // miRemoteMap
            // 
            this.miRemoteMap.Name = "miRemoteMap";
            this.miRemoteMap.Size = new System.Drawing.Size(346, 32);
            this.miRemoteMap.Text = "リモート地図を開く(&W)";
            // 
            // NewMapFile
            // 
            this.NewMapFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NewShpPointFile,
            this.NewShpPolygonFile,
            this.NewShpPolylineFile});
            this.NewMapFile.Name = "NewMapFile";
            this.NewMapFile.Size = new System.Drawing.Size(346, 32);
            this.NewMapFile.Text = "新規ファイル(&N)";
            // 
            // NewShpPointFile
            // 
            this.NewShpPointFile.Name = "NewShpPointFile";
            this.NewShpPointFile.Size = new System.Drawing.Size(230, 32);
            this.NewShpPointFile.Text = "SHAPE(ポイント)";
            this.NewShpPointFile.Click += new System.EventHandler(this.NewMapFile_Click);
            // 
            // NewShpPolygonFile
            // 
            this.NewShpPolygonFile.Name = "NewShpPolygonFile";
            this.NewShpPolygonFile.Size = new System.Drawing.Size(230, 32);
            this.NewShpPolygonFile.Text = "SHAPE(エリア)";
            this.NewShpPolygonFile.Click += new System.EventHandler(this.NewMapFile_Click);
            // 
            // NewShpPolylineFile
            // 
            this.NewShpPolylineFile.Name = "NewShpPolylineFile";
            this.NewShpPolylineFile.Size = new System.Drawing.Size(230, 32);
            this.NewShpPolylineFile.Text = "SHAPE(ライン)";
            this.NewShpPolylineFile.Click += new System.EventHandler(this.NewMapFile_Click);
            // 
            // MapSourceView
            // 
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.Lavender;
            this.Controls.Add(this.panel);
            this.Name = "MapSourceView";
            this.Size = new System.Drawing.Size(200, 268);
            this.contextMenuMapSource.ResumeLayout(false);
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Exposes the "new file" submenu so other menus can reuse it.
		/// </summary>
		public ToolStripMenuItem NewFileMenu
		{
			get { return NewMapFile; }
		}

		/// <summary>
		/// The view argument is not used; the list is always rebuilt from MapView.ActiveMapView.
		/// </summary>
		public void BindMapView(MapView view)
		{
			UpdateContents();
		}

		/// <summary>
		/// Returns -1 when no node is selected.
		/// </summary>
		public int SelectedMapID
		{
			get { return m_selectedNode != null? m_selectedNode.MapID : -1; }
		}

		/// <summary>
		/// The Save item is shown only in extension mode, whichever node is later right-clicked.
		/// </summary>
		public void UpdateContents()
		{
            MapSourceSave.Visible = GIS.IsExtension;

			m_nodes.Clear();
			MapView view = MapView.ActiveMapView;
			if (view != null) {
				// Each bound map becomes a node unless the source is missing or hides its contents
				// node. Insert(0) reverses the binding order: bound IDs A, B, C give m_nodes C, B,
				// A, so the highest binding index is drawn at the top.
				for (int i = 0;i < view.BindingMapCount;i ++) { 
					int mapid = view.GetBindingMapSourceID(i);
					MapSource source = GIS.Maps.GetByMapID(mapid);
					if (source != null && source.ShowContentsNode) {
						MapSourceNode node = source.CreateContentsNode();
						node.Checked = source.Visible;
						node.Pinned  = source.Pinned;
						if (source == GIS.Maps.Current) m_selectedNode = node;
						m_nodes.Insert(0, node);
					}
				}
			}
			// Refresh runs panel_Paint, which lays out the new nodes and sets their Bounds for
			// hit-testing.
			panel.Refresh();
		}

		private void panel_MouseDown(object sender, MouseEventArgs e)
		{
			m_isMouseDown = true;
			m_isMouseDrag = 0;
		}

		private void panel_MouseMove(object sender, MouseEventArgs e)
		{
			if (m_isMouseDown) m_isMouseDrag ++;
			else 			   m_isMouseDrag = 0;
			
			// HSplit cursor gives feedback once the event count passes the drag threshold.
			if (m_isMouseDrag > 5) {
				Cursor.Current = Cursors.HSplit;
			}
		}

		private void panel_MouseUp(object sender, MouseEventArgs e)
		{
			m_isMouseDown = false;
			// Drag branch: drop the selected node relative to the node under the pointer;
			// otherwise fall through to click handling.
			if (m_isMouseDrag > 5) {
				m_isMouseDrag = 0;
				Cursor.Current = Cursors.Default;
				
				if (m_selectedNode == null) return;
				MapView view = MapView.ActiveMapView;
				foreach (MapSourceNode node in m_nodes) {
					MapSourceNode.HitPlaces place = node.HitTest(e.X, e.Y);
					if (place != MapSourceNode.HitPlaces.NotHit) {
						// isUpper is true when the pointer is nearer the target's bottom edge,
						// i.e. in its lower half: Top 40, Bottom 80, Y 70 gives 30 > 10, so true.
						bool isUpper = Math.Abs(node.Bounds.Top - e.Y) 
										> Math.Abs(node.Bounds.Bottom- e.Y);
						view.MoveMapSourceOrder(m_selectedNode.MapID, node.MapID, isUpper);
						break;
					}
				}
				// The view is redrawn and the list rebuilt even when the drop hit no node.
				view.Redraw();
				UpdateContents();
			}
			else
			{
				// The first node whose hit area is under the pointer handles the click and
				// returns; NotHit moves on to the next node.
				foreach (MapSourceNode node in m_nodes) {
					MapSourceNode.HitPlaces place = node.HitTest(e.X, e.Y);
					// The checkbox mirrors MapSource.Visible; only the left button toggles it, and
					// other buttons are swallowed.
					if (place == MapSourceNode.HitPlaces.CheckBox) {
						if (e.Button == MouseButtons.Left) {
							node.Checked = !node.Checked;
							MapSource src = GIS.Maps.GetByMapID(node.MapID);
							if (src != null) {
								src.Visible = node.Checked;
								panel.Refresh();
								MapView.ActiveMapView.Redraw();
							}
						}
						return;
					}
					else if (place == MapSourceNode.HitPlaces.NodeIcon) {
						if (e.Button == MouseButtons.Left) {
							node.IsExpand = !node.IsExpand;
							panel.Refresh();
						}
						return;
					}
					else if (place == MapSourceNode.HitPlaces.NodeLegend) {
						if (e.Button == MouseButtons.Left) {
							MapSource src = GIS.Maps.GetByMapID(node.MapID);
							if (src == null) return;
							GeoLayer layer = src.Layers.GetLayer(node.LayerID);
							if (layer == null) return;
							//レイヤー編集
							StdCtrls.LegendPropForm dlg = new StdCtrls.LegendPropForm();
							GeoLayer oldLayer = layer.Clone();
							dlg.Layer = layer;
							if (dlg.ShowDialog() != DialogResult.OK)
								layer.Copy(oldLayer);
							else
								src.SaveLegend();
							dlg.Dispose();
							MapView.ActiveMapView.Redraw();
							panel.Refresh();
						}
						return;
					}
					else if (place == MapSourceNode.HitPlaces.NodePin) {
						if (e.Button == MouseButtons.Left) {
							node.Pinned = !node.Pinned;
							MapSource src = GIS.Maps.GetByMapID(node.MapID);
							if (src != null) src.Pinned = node.Pinned;
							panel.Refresh();
						}
						return;
					}
					else if (place == MapSourceNode.HitPlaces.NodeOpe) {
						if (e.Button == MouseButtons.Left) {
							MapSource src = GIS.Maps.GetByMapID(node.MapID);
							if (src != null) {
								// The source supplies its own operation menu and may return null,
								// in which case nothing opens.
								ContextMenuStrip cm = src.GetContentsOperationMenu();
								if (cm != null) {
									cm.Show(this, e.Location);
								}
							}
						}
						return;
					}
					else if (place == MapSourceNode.HitPlaces.NodeText) {
						if (e.Button == MouseButtons.Left) {
							// Left-clicking the text also makes the source GIS.Maps.Current.
							m_selectedNode = node;  //node is in the m_nodes
							MapSource src = GIS.Maps.GetByMapID(node.MapID);
							if (src != null) GIS.Maps.Current = src;
							panel.Refresh();
						}
						else if (e.Button == MouseButtons.Right) {
							m_selectedforContextNode = node;
							contextMenuMapSource.Show(this, new Point(e.X, e.Y));
						}
						return;
					}
					else if (place == MapSourceNode.HitPlaces.ContentsArea) {
						MapSource src = GIS.Maps.GetByMapID(node.MapID);	//src is mapsource
						// Clicks inside a node's contents area go to the source with any mouse
						// button.
						if (src != null) { src.OnContentsMouseClick(node, e);
										   panel.Refresh();}
						return;
					}
				}
				// Only reached when no node was hit: a right-click opens the panel-wide menu, with
				// "new file" shown only in extension mode.
				if (e.Button == MouseButtons.Right) {
					NewMapFile.Visible = GIS.IsExtension;
					contextMenu.Show(this, new Point(e.X, e.Y));
				}
			}
		}

		private void panel_DoubleClick(object sender, System.EventArgs e)
		{
			MapSourceNode node = m_selectedNode;
			if (node == null) return;
			// EventArgs carries no location, so the cursor position is converted to panel
			// coordinates for the hit test.
			Point pt = panel.PointToClient(System.Windows.Forms.Cursor.Position);
			MapSourceNode.HitPlaces place = node.HitTest(pt.X, pt.Y);
			if (place == MapSourceNode.HitPlaces.NodeText) {
				node.IsExpand = !node.IsExpand;
				panel.Refresh();
			}
			else if (place == MapSourceNode.HitPlaces.ContentsArea) {
				MapSource src = GIS.Maps.GetByMapID(node.MapID);
				// Forwarded as a synthetic left-button event with one click and no wheel delta.
				src.OnContentsMouseDoubleClick(node, new MouseEventArgs(
														System.Windows.Forms.MouseButtons.Left,1,pt.X,pt.Y,0));
				panel.Refresh();
			}
		}

		/// <summary>
		/// Nodes are stacked downward: each draws at top, and the next top is the previous node's
		/// Bounds.Bottom.
		/// </summary>
		private void panel_Paint(object sender, PaintEventArgs e)
		{
			int top = 0;
			foreach (MapSourceNode node in m_nodes) {
				// Selected is set only while the selected node draws and reset right after, so the
				// flag never lingers on a node.
				if (node == m_selectedNode) node.Selected = true;
				MapSource src = GIS.Maps.GetByMapID(node.MapID);
				if (src != null)
					src.DrawContentsNode(node, e.Graphics, top, this.ClientRectangle.Width);
				top = node.Bounds.Bottom;
				node.Selected = false;
			}
			// A 32-pixel margin follows the last node. If that exceeds the control's height the
			// panel grows to fit and AutoScroll scrolls it, but never shrinks in that branch;
			// otherwise the panel fills the control. Nodes ending at 300 give 332 > 268, so the
			// panel becomes 332 high.
			top += 32;
			if (top > this.Bounds.Height) {
				if (top > panel.Bounds.Height)
					panel.SetBounds(0,0,panel.Bounds.Width, top);
			}
			else {
				panel.SetBounds(0,0,panel.Bounds.Width, this.Bounds.Height);
			}
		}

		private void view_ViewAreaChanged(object sender, ViewArea oldView, ViewArea newView)
		{
			// Only scale changes repaint the list; pans alone don't.
			if (oldView.Scale != newView.Scale)
				panel.Refresh();
		}

		private void view_ActiveMapViewChanged(MapView oldView, MapView newView)
		{
			if (newView != oldView)
				UpdateContents();
		}

		/// <summary>
		/// Saves only an edited or new source; a cancelled save dialog aborts, and a completed one
		/// adds the file to the recent list.
		/// </summary>
		private void MapSourceSave_Click(object sender, System.EventArgs e)
		{
			MapSourceNode node = m_selectedforContextNode;
			if (node != null) {
				MapSource src = GIS.Maps.GetByMapID(node.MapID);
				if (src != null && (src.MapState.IsEdited || src.MapState.IsNewFile)) {
					if (src.SaveUI() == DialogResult.Cancel) return;
					GIS.AddRecentFile(src.MapFile);
				}
				MapView.ActiveMapView.Redraw();
				UpdateContents();
			}
		}

		private void MapSourceClose_Click(object sender, System.EventArgs e)
		{
			MapSourceNode node = m_selectedforContextNode;
			if (node != null) {
				MapSource src = GIS.Maps.GetByMapID(node.MapID);
				// Yes saves first and a cancelled save aborts the close; No closes without saving.
				if (src != null && src.MapState.IsEdited) {
					bool isJp = GIS.IsLangJp;
					String msg = isJp? "地図データは変更されています。保存しますか？": "Map data was modified. Do you want to save it?";
					if (MessageBox.Show(msg, 
								isJp? "地図データの保存": "Save map",
								MessageBoxButtons.YesNo,MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)
						== DialogResult.Yes) {
						if (src.SaveUI() == DialogResult.Cancel) return;
					}
				}
				GIS.Maps.CloseMapSourceByMapID(node.MapID);
				// The source is removed from every MapView, not only the active one.
				foreach (MapView view in MapView.MapViews) view.RemoveMapSource(node.MapID);
				MapView.ActiveMapView.Redraw();
				UpdateContents();
			}
		}

		private void MapSourceHomeView_Click(object sender, System.EventArgs e)
		{
			MapSourceNode node = m_selectedforContextNode;
			MapSource src = GIS.Maps.GetByMapID(node.MapID);
			// A home view whose X is 0 is treated as unset and the view is left alone.
			if (src != null && src.HomeView.X != 0) {
				MapView view = MapView.ActiveMapView;
				if (view != null) {
					view.ViewArea.X = src.HomeView.X;
					view.ViewArea.Y = src.HomeView.Y;
					view.ViewArea.Scale = src.HomeView.Scale;
					view.Redraw();
				}
			}
		}

		private void MapSourceCenter_Click(object sender, System.EventArgs e)
		{
			MapSourceNode node = m_selectedforContextNode;
			MapSource src = GIS.Maps.GetByMapID(node.MapID);
			if (src != null) {
				MapView view = MapView.ActiveMapView;
				if (view != null) {
					// MapBounds holds X at indices 0 and 2 and Y at 1 and 3; bounds 100, 200, 300,
					// 400 center the view at X 200, Y 300 with the scale unchanged.
					view.ViewArea.X = (src.MapBounds[0] + src.MapBounds[2]) * 0.5;
					view.ViewArea.Y = (src.MapBounds[1] + src.MapBounds[3]) * 0.5;
					view.Redraw();
				}
			}
		}

		private void MapSourceViewAll_Click(object sender, System.EventArgs e)
		{
			MapSourceNode node = m_selectedforContextNode;
			MapSource src = GIS.Maps.GetByMapID(node.MapID);
			if (src != null) {
				MapView view = MapView.ActiveMapView;
				if (view != null) {
					// The active view's ViewAll fits the view to this source.
					view.ViewAll(src);
				}
			}
		}

		private void MapSourceMoveUpper_Click(object sender, System.EventArgs e)
		{
			MapSourceNode node = m_selectedforContextNode;
			if (node == null) return; //nodeのmapIDだとviewに紐付けられてない履歴ファイルがviewを通して編集される可能性がある
			
			MapView view = MapView.ActiveMapView;
			// false moves by one step; the "front" and "back" handlers pass true.
			view.MoveMapSourceForward(node.MapID, false);
			view.Redraw();
			UpdateContents();
		}

		private void MapSourceMoveLower_Click(object sender, System.EventArgs e)
		{
			MapSourceNode node = m_selectedforContextNode;
			if (node == null) return; //nodeのmapIDだとviewに紐付けられてない履歴ファイルがviewを通して編集される可能性がある
			
			MapView view = MapView.ActiveMapView;
			view.MoveMapSourceBackward(node.MapID, false);
			view.Redraw();
			UpdateContents();
		}

		private void MapSourceMoveFront_Click(object sender, System.EventArgs e)
		{
			MapSourceNode node = m_selectedforContextNode;
			if (node == null) return;
			
			MapView view = MapView.ActiveMapView;
			view.MoveMapSourceForward(node.MapID, true);
			view.Redraw();
			UpdateContents();
		}

		private void MapSourceMoveBack_Click(object sender, System.EventArgs e)
		{
			MapSourceNode node = m_selectedforContextNode;
			if (node == null) return;
			
			MapView view = MapView.ActiveMapView;
			view.MoveMapSourceBackward(node.MapID, true);
			view.Redraw();
			UpdateContents();
		}

		private void MapSourceSetHomeView_Click(object sender, System.EventArgs e)
		{
			// The menu labelled as setting the current view as home view hands the work to the
			// source's SaveHomeView.
			MapSourceNode node = m_selectedforContextNode;
			if (node != null) {
				MapSource src = GIS.Maps.GetByMapID(node.MapID);
				if (src != null) {
					src.SaveHomeView();
				}
			}
		}

		private void MapSourceChangeCoord_Click(object sender, System.EventArgs e)
		{
			MapSourceNode node = m_selectedforContextNode;					//nodeのmapIDだとviewに紐付けられてない履歴ファイルがviewを通して編集される可能性がある
			if (node != null) {
				MapSource src = GIS.Maps.GetByMapID(node.MapID);
				if (src != null) {
					// Redraws only when ChangeMapCoord reports a change.
					if (src.ChangeMapCoord())
						MapView.ActiveMapView.Redraw();
				}
			}
		}

		private void NewMapFile_Click(object sender, System.EventArgs e)
		{
			// Point is the default, so the point item, or any other sender, creates a point file.
			ShapeTypes type = ShapeTypes.Point;
			if (sender == NewShpPolylineFile) type = ShapeTypes.PolyLine;
			else if (sender == NewShpPolygonFile) type = ShapeTypes.Polygon;

			// The source is created, registered, made current and bound to the active view before
			// the list is rebuilt, so it appears as a new node.
			ShpMapSource shpSrc = new ShpMapSource();
			shpSrc.Create(type);
			GIS.Maps.Add(shpSrc);
			GIS.Maps.Current = shpSrc;
			MapView.ActiveMapView.BindMapSource(shpSrc.MapID);
			MapView.ActiveMapView.Redraw();
			UpdateContents();
		}

		void MenuFileOpenRecentFile(object sender, System.EventArgs e)
		{
			// Recent-file items carry the file path as their text; a missing file or a negative
			// map ID is ignored silently.
			String fileName = ((ToolStripMenuItem)sender).Text;
			if (!System.IO.File.Exists(fileName)) return;

			MapOpenOptions option = new MapOpenOptions();
			int mapid = GIS.Maps.OpenMapSource(fileName, option);
			if (mapid < 0) return;

			MapView view = MapView.ActiveMapView;
			if (view != null) {
				view.BindMapSource(mapid);
				// Only the first map bound to a view moves the view to the current source's home
				// view; later maps keep the existing view.
				if (view.BindingMapCount == 1) view.ViewArea.Copy(GIS.Maps.Current.HomeView);
				view.Redraw();
			}
			UpdateContents();
			
			GIS.AddRecentFile(fileName);
		}

		void MenuFileOpenBaseMap(object sender, System.EventArgs e)
		{
			String fileName = ((ToolStripDropDownItem)sender).Text;
			int mapid = -1;
			
			// The two built-in names map to fixed files under ModulePath; any other name from
			// WebMapDefs.xml is passed as is to OpenMapSource with null options.
			if (fileName == "白地図") {
				fileName = GIS.ModulePath + "\\BaseMaps\\Japan\\JapanLT.shp";
				if (!System.IO.File.Exists(fileName)) return;
				MapOpenOptions option = new MapOpenOptions();
				mapid = GIS.Maps.OpenMapSource(fileName, option);
			}
			else if (fileName == "地すべり地形分布図") {
				fileName = GIS.ModulePath + "\\NetMap\\地すべり地形分布図\\MapProject.xml";
				if (!System.IO.File.Exists(fileName)) return;
				MapOpenOptions option = new MapOpenOptions();
				mapid = GIS.Maps.OpenMapSource(fileName, option);
			}
			else {
				mapid = GIS.Maps.OpenMapSource(fileName, null);
			}
			if (mapid < 0) return;

			MapView view = MapView.ActiveMapView;
			if (view != null) {
				view.BindMapSource(mapid);
				if (view.BindingMapCount == 1) view.ViewArea.Copy(GIS.Maps.Current.HomeView);
				view.Redraw();
			}
			UpdateContents();
		}

		/// <summary>
		/// The recent list is rebuilt on every opening and the item disabled when the list is
		/// empty.
		/// </summary>
		private void contextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			//最近使用したファイルリストの取得と更新
			String[] list = GIS.RecentMapFiles;
			OpenRecentFile.Enabled = false;
			OpenRecentFile.DropDownItems.Clear();
			if (list != null && list.Length > 0) {
				OpenRecentFile.Enabled = true;
				foreach (String item in list) 
					OpenRecentFile.DropDownItems.Add(new ToolStripMenuItem(item, null,
					           					new EventHandler(MenuFileOpenRecentFile)));
			}			
            //ベース地図リストの取得と更新
            try
            {
                System.Collections.Generic.List<String> webMapNames = new System.Collections.Generic.List<string>();
                webMapNames.Add("白地図");
                webMapNames.Add("地すべり地形分布図");
                // The base-map submenu is rebuilt only when WebMapDefs.xml exists. The two
                // built-in names come first, then each WebMap element's name attribute, so
                // DefaultWebMapName is always the first built-in.
                String strPath = GIS.ModulePath + "\\NetMap\\WebMapDefs.xml";
                if (System.IO.File.Exists(strPath))
                {
                    XmlDocument c_xmldoc = new XmlDocument();
                    XmlTextReader r = new XmlTextReader(strPath);
                    // A null XmlResolver stops the reader from resolving external resources
                    // referenced by the file.
                    r.XmlResolver = null;
                    c_xmldoc.Load(r);
                    r.Close();
                    XmlNodeList wmslist = c_xmldoc.GetElementsByTagName("WebMap");
                    foreach (XmlNode wmsnode in wmslist)
                    {
                        webMapNames.Add(wmsnode.Attributes["name"].Value);
                    }

                    OpenBaseMap.Enabled = true;
                    OpenBaseMap.DropDownItems.Clear();
                    foreach (String item in webMapNames)
                        OpenBaseMap.DropDownItems.Add(new ToolStripMenuItem(item, null, new EventHandler(MenuFileOpenBaseMap)));

                    if (webMapNames.Count > 0) GIS.DefaultWebMapName = webMapNames[0];
                }
            }
            catch
            {
            }
            //リモート地図の取得と更新
			if (miRemoteMap.DropDownItems.Count == 0) {
				WebMapService WMS = GIS.WebMapService;
				ToolStripMenuItem m_item = new ToolStripMenuItem();
				m_item.Text = GIS.IsLangJp? "URLを直接指定する": "Input URL directly";	//語尾に「...」をつけてはならない
				m_item.Click += delegate { newRemoteUrl(); };
				miRemoteMap.DropDownItems.Add(m_item);
				if (WMS.Servers.Count > 0) {
					miRemoteMap.DropDownItems.Add(new ToolStripSeparator());
					foreach (DictionaryEntry server in WMS.Servers) {
                        ToolStripMenuItem mi = new ToolStripMenuItem();
						mi = new ToolStripMenuItem();
						mi.Text = server.Key.ToString();
						// mi is declared inside the loop body, so each lambda captures its own
						// item and opens that server's name.
						mi.Click += delegate { openRemoteMap(mi.Text); };
						miRemoteMap.DropDownItems.Add(mi);
					}
				}
			}
		}

		/// <summary>
		/// The dialog's server gets a default image type and SRS; if either stays empty the server
		/// is not registered and no map opens.
		/// </summary>
		private void newRemoteUrl() {
			InputUrlForm dlg = new InputUrlForm();
			if (dlg.ShowDialog() == DialogResult.OK) {
				MapServer server = dlg.MapServer;
				server.SetDefaultImageType();
				server.SetDefaultSRS();
				if (server.ImageType.Length == 0 || server.SRS.Length == 0) {
					MessageBox.Show(GIS.IsLangJp? "イメージタイプ もしくは 座標系がサポートされていないリモートです。":
							"The remote does not support image type or coordination system.");
					dlg.Dispose();
					return;
				}
				GIS.WebMapService.AddMapServer(server);
				CreateRemoteMapSource(server.Name);
			}
			dlg.Dispose();
		}

		/// <summary>
		/// GetCapabilities runs under a wait cursor, then the previous cursor is restored before
		/// any message.
		/// </summary>
		private void openRemoteMap(String strWMS) {
			MapServer server = null;
			Cursor cursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			bool bSucc = GIS.WebMapService.GetCapabilities(strWMS);
			Cursor.Current = cursor;
			if (!bSucc) {
				MessageBox.Show(GIS.IsLangJp? "リモート画像サーバのURLが正しくないか WMS形式のリモート画像サーバではありません。":
					"Wrong URL for remote server, or remote server is not WMS type.",
					"SelvazoView", MessageBoxButtons.OK);
				return;
			}

			server = GIS.WebMapService.FindMapServer(strWMS);
			server.SetDefaultImageType();
			server.SetDefaultSRS();
			if (server.ImageType.Length == 0 || server.SRS.Length == 0) {
				MessageBox.Show(GIS.IsLangJp? "イメージタイプ もしくは 座標系がサポートされていないリモートです。":
						"The remote does not support image type or coordination system.");
				return;
			}

			CreateRemoteMapSource(strWMS);
		}

		private void CreateRemoteMapSource(String strWMS) {
			WmsMapSource src = new WmsMapSource();
			// A negative map ID from Open means failure; nothing is added or bound.
			int mapid = src.Open(strWMS, null);
			if (mapid < 0) return;
			GIS.Maps.Add(src);
			GIS.Maps.Current = src;
			MapView view = MapView.ActiveMapView;
			view.BindMapSource(mapid);
			view.Redraw();
			UpdateContents();
		}

		/// <summary>
		/// Paint passes the control's width to each node, so a resize repaints the list.
		/// </summary>
		private void panel_Resize(object sender, System.EventArgs e)
		{
			panel.Refresh();
		}
	}
}
