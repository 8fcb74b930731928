/*
 * Interactive geometry editing for a map view. It works on the current layer of the current map,
 * and only when that map is a ShpMapSource. An integer mode picks the behaviour. Mode 1 builds
 * points, lines or areas from clicks and commits them on Enter. Mode 2 selects whole entities into
 * the "SELECT" buffer, then moves or deletes them. Mode 3 keeps selected vertices as
 * EditPointRubberItem entries in MoveRubberItems, then moves or deletes them. Mouse moves keep the
 * snap state current, drag start records a snapped origin and arms a move or a rectangle pick, and
 * drag drop applies it inside a new map transaction. Derived commands can veto additions and react
 * to changes through three virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using AlnoRex.Commands;
using AlnoRex.Markers;

namespace AlnoRex.Commands.Edit
{
    /// <summary>ジオメトリ編集フレームワーク</summary>
    public class EditOperationHandler : MapViewDefaultEventHandler
    {
		/// <summary>
		/// Snap tolerance in screen pixels; each search converts it into system units at the
		/// current zoom before use.
		/// </summary>
		private const int ctSnapSize = 10;

		/// <summary>レイヤ追加ボタンの表示有無</summary>
		public bool ShowAddButton = true;
		/// <summary>頂点編集ボタンの表示有無</summary>
		public bool ShowEditPointButton = true;

        //マウス モード
        //  0: None
        //  1: AddLine
        //  2: Select Handle
        //  3: Select Vertex
        protected int m_currMode = 0;
		//ライン登録
		private AddPolylineMarker m_marker = new AddPolylineMarker();
		/// <summary>
		/// When the current layer's legend type differs from this value, the shape being drawn is
		/// discarded and the marker is restyled.
		/// </summary>
		private GeoObjTypes m_type = GeoObjTypes.Non; //ラインタイプ
		/// <summary>
		/// 0 while no line or area is being drawn; 1 once the first click has registered the marker
		/// and the rubber line.
		/// </summary>
		private int m_step = 0;		//操作ステップ
		/// <summary>
		/// Rubber segment anchored at the last clicked point; while drawing, it stays in
		/// MoveRubberItems.
		/// </summary>
		private LineRubberItem m_lineRubber = new LineRubberItem();
		/// <summary>
		/// Rectangle shown during a Ctrl+drag area pick in modes 2 and 3; OnDragDrop reads its
		/// Enable flag to tell an area pick from a move.
		/// </summary>
		private RectangleRubberItem m_rectRubber = new RectangleRubberItem();
		/// <summary>
		/// Box around the selected entities; IsFix false means OnDragStart has armed a move that
		/// started inside the box.
		/// </summary>
		private EntitiesRectangleRubberItem m_entRectRubber = new EntitiesRectangleRubberItem();
		/// <summary>
		/// Result of the last CheckSnap; when true, m_snapX and m_snapY replace the raw cursor
		/// position in clicks and drops.
		/// </summary>
		private bool m_isSnap = false;
		private double m_snapX = 0;
		private double m_snapY = 0;
		/// <summary>
		/// Both values are replaced by the snap target when CheckSnap finds one, and OnDragDrop
		/// measures its offset from them.
		/// </summary>
		private double m_spX = 0;	//ドラッグ開始X座標
		private double m_spY = 0;	//ドラッグ開始Y座標

        public EditOperationHandler()
        {
        }

		/// <summary>コマンド開始</summary>
		public override void OnStart(string args)
		{
			base.OnStart (args);

			bool jp = GIS.IsLangJp;
			MapView view = MapView.ActiveMapView;
			// Indices are handed out only to buttons that are shown, so hiding the Add button
			// moves the other buttons down one slot.
			int button_index = 0;
			if (ShowAddButton) {
				view.ShowGuideButton (button_index++, jp ? "要素追加" : "Add entity", GuideButtonAddClick);
			}
			view.ShowGuideButton (button_index++, jp ? "要素編集" : "Edit entity", GuideButtonEditClick);
			if (ShowEditPointButton) {
				view.ShowGuideButton (button_index++, jp ? "頂点編集" : "Edit vertex", GuideButtonPointClick);
			}

			//初期モードは要素編集
			ChangeMode (2);
		}

		/// <summary>コマンド終了</summary>
		public override void OnExit()
		{
			// Switching to mode 0 runs the same cleanup as any mode change: the marker is removed
			// and the selection and rubber items are cleared.
			ChangeMode (0);
			MapView view = MapView.ActiveMapView;
			view.HideGuide ();
			view.Refresh ();
			base.OnExit();
		}


		/// <summary>
		/// 編集モード変更
		/// </summary>
		protected void ChangeMode(int mode)
		{
			// Choosing the current mode again does nothing, so pressing the active button keeps
			// the selection or the line in progress.
			if (mode == m_currMode) {
				return;
			}

			MapSource map = GIS.Maps.Current;

			//モード残りを消す

			m_rectRubber.Enable = false;

			// Only add mode puts the marker on the map, so only leaving that mode removes it.
			if (m_currMode == 1) { //追加モード
				if (map != null) {
					map.Markers.Remove(m_marker);
				}
			}
			// Every mode change drops the entity selection and all vertex and rubber items, so no
			// selection carries over between modes.
			if (map != null) {
				map.SelectBuffers["SELECT"].Clear();
			}
			MoveRubberItems.Clear();
			DragRubberItems.Clear();

			//モード開始
			m_currMode = mode;

			// Entering add mode starts an empty shape; the first click will register the marker
			// with the map again.
			if (m_currMode == 1) {//追加モード
				m_lineRubber.Color = Color.Blue;
				m_marker.Clear();
				m_step = 0;
			}

			MapView.ActiveMapView.Redraw ();

			// The guide text depends on the new mode, so it is refreshed last.
			UpdateGuideMessage ();
		}

		private void GuideButtonAddClick(object sender, EventArgs e)
		{
			ChangeMode (1);
		}
		private void GuideButtonEditClick(object sender, EventArgs e)
		{
			ChangeMode (2);
		}
		private void GuideButtonPointClick(object sender, EventArgs e)
		{
			ChangeMode (3);
		}



		//ガイドメッセージを更新
		private void UpdateGuideMessage()
		{
			// When the map is unusable, CheckCurrentMap has already shown an explanatory guide,
			// which must not be overwritten here.
			if (CheckCurrentMap () == false) {
				return;
			}

			bool jp = GIS.IsLangJp;
			MapView view = MapView.ActiveMapView;
			MapSource map = GIS.Maps.Current;
			
			if (m_currMode == 1) {
				GeoLayer layer = map.Layers.GetLayer (map.CurrentLayerID);
				GeoLegend legend = layer.GetLegend (view.ViewArea.Scale);
				if (legend == null) { legend = layer.GetLegendByIndex (0); }

				// Switching to a layer with another geometry type resets the step count and
				// restyles the marker from the new legend.
				if (m_type != legend.LegendType) {
					m_step = 0;
					m_type = legend.LegendType;
					m_marker.Legend.Copy (legend);
				}

				if (m_type == GeoObjTypes.Pnt) {
					view.ShowGuide(
						jp ? "ポイントを追加します。マウスで点を指定してください。" : "Click a point to add.",
						jp ? "[Backspace]キーで点の取り消し、[ESC]キーで終了します。" : "Undo with [Backspace] key. Exit with [ESC] key.");
				}
				else if (m_type == GeoObjTypes.Lin) {
					view.ShowGuide(
						jp ? "ラインを追加します。マウスで点を指定してください。" : "Click points to add a new line.",
						jp ? "[Backspace]キーで点の取り消し、[ESC]キーで終了します。" : "Undo with [Backspace] key. Exit with [ESC] key.");
				}
				else if (m_type == GeoObjTypes.Pgn) {
					view.ShowGuide(
						jp ? "エリアを追加します。マウスで点を指定してください。" : "Click points to add a new area.",
						jp ? "[Backspace]キーで点の取り消し、[ESC]キーで終了します。" : "Undo with [Backspace] key. Exit with [ESC] key.");
				}
			}
			else if (m_currMode == 2) {
				string main = jp ? "選択した要素を移動、削除できます。マウスで要素を選択してください。" : "Click on a entity to move or delete it.";
				string sub = jp ? "[Delete]キーで選択要素を削除、[ESC]キーでコマンドを終了します。" : "Selected entity is deleted with [Delete] key. Exit with [ESC] key.";
				view.ShowGuide (main, sub);
			}
			else if (m_currMode == 3) {
				string main = jp ? "選択した頂点を移動、削除できます。マウスで頂点を選択してください。" : "Click a vertex to move or delete the vertex.";
				string sub = jp ? "[Delete]キーで選択頂点を削除、[ESC]キーでコマンドを終了します。" : "Selected vertex is deleted with [Delete] key. Exit with [ESC] key.";
				view.ShowGuide (main, sub);
			}
		}

		//地図が適切に選択されているか確認する
		private bool CheckCurrentMap()
		{
			bool jp = GIS.IsLangJp;
			MapView view = MapView.ActiveMapView;
			MapSource map = GIS.Maps.Current;

			// There are three failure cases, and each shows its own guide and returns false: no
			// current map, a map that is not a ShpMapSource, or a current layer with no legend at
			// the current scale nor at index 0.
			if (map == null) {
				view.ShowGuide(
					jp ? "地図セットビューで地図データを選択してください。" : "Select map on Map set view.",
					jp ? "[ESC]キーで終了します。" : "Exit with [ESC] key.");
				return false;
			}
			else if (map is ShpMapSource) {
				//OK
			}
			else {
				view.ShowGuide(
					jp ? "地図セットビューで地図データを選択してください。" : "Select map on Map set view.",
					jp ? "本機能はShapeに対してのみ機能します。" : "This function applies only to Shape format.");
				return false;
			}

			GeoLayer layer = map.Layers.GetLayer(map.CurrentLayerID);
			GeoLegend legend = layer.GetLegend(view.ViewArea.Scale);
			// A legend for the current scale is preferred; index 0 is the fallback for scales no
			// legend covers.
			if (legend == null) { legend = layer.GetLegendByIndex(0); }
			if (legend == null)
			{
				view.ShowGuide(
				  jp ? "地図データの凡例を特定できません。" : "failed to find legend of map.",
				  jp ? "[ESC]キーで終了します。" : "Exit with [ESC] key.");
				return false;
			}

			return true;
		}

		//頂点の検索
		private void SearchVertex(Point pos)
		{
			MapView view = MapView.ActiveMapView;

			//クリック位置
			PointF spos = view.ScreenToSystem(pos.X, pos.Y);

			//スナップ距離（システム座標における距離）
			double snap_dist = 1;
			{
				// The radius is the system-space length of ctSnapSize pixels to the right of the
				// click, with a floor of 0.1. For example, if 10 pixels span 4 units, the search
				// square is 8 by 8 units centred on the click.
				PointF ps0 = view.ScreenToSystem(pos.X, pos.Y);
				PointF ps1 = view.ScreenToSystem(pos.X + ctSnapSize, pos.Y);
				snap_dist = Math.Max(LanvinexMath.Distance(ps0.X, ps0.Y, ps1.X, ps1.Y), 0.1);
			}
			double[] r = new double[] {
					spos.X - snap_dist, spos.Y - snap_dist, spos.X + snap_dist, spos.Y + snap_dist
				};

			List<EditPointRubberItem> items = SearchVertex(r);

			//選択位置に一番近い頂点を選択リストに加える
			bool selmore = (Control.ModifierKeys & Keys.Control) == Keys.Control;
			if (selmore == false) {
				MoveRubberItems.Clear();
			}
			// -1 means no candidate yet, so the first vertex found always becomes the nearest.
			double nearest = -1;
			EditPointRubberItem nearest_item = null;
			foreach (EditPointRubberItem p in items)
			{
				double d = LanvinexMath.Distance(p.X, p.Y, spos.X, spos.Y);
				if (nearest < 0 || d < nearest)
				{
					nearest = d;
					nearest_item = p;
				}
			}
			// A vertex is identified by object ID, part index and point index; a vertex already in
			// the list is not added twice.
			if (nearest_item != null) {
				bool exist=false;
				foreach (RubberItem i in MoveRubberItems) {
					if (i is EditPointRubberItem) {
						EditPointRubberItem p = (EditPointRubberItem)i;
						if (nearest_item.ObjID.ID64 == p.ObjID.ID64 && nearest_item.PartsIndex == p.PartsIndex && nearest_item.PointIndex == p.PointIndex) {
							exist = true;
							break;
						}
					}
				}
				if (exist == false) {
					MoveRubberItems.Add(nearest_item);
				}
			}

			view.Redraw ();
		}
		/// <summary>
		/// Returns a rubber item for each vertex of the current layer's entities that lies inside
		/// rect (xs, ys, xe, ye). Each item carries its neighbours' coordinates so the adjacent
		/// segments can be drawn while it moves.
		/// </summary>
		private List<EditPointRubberItem> SearchVertex(double[] rect)
		{
			List<EditPointRubberItem> items = new List<EditPointRubberItem>();
			MapView view = MapView.ActiveMapView;
			MapSource map = GIS.Maps.Current;
			if (view == null || map == null) {
				return items;
			}

			GeoSearchRect geosearch = new GeoSearchRect();
			geosearch.Layers.Add (map.CurrentLayerID);
			// The search only yields candidate entities; each vertex is still tested against rect
			// below, since an entity can cross the rectangle with none of its vertices inside.
			geosearch.Boundary = Boundary.InnerOrCross;
			geosearch.XS = rect [0];
			geosearch.YS = rect [1];
			geosearch.XE = rect [2];
			geosearch.YE = rect [3];
			map.Search (geosearch);
			if (geosearch.Results.Count == 0) {
				return items;
			}
			foreach (GeoObjID id in geosearch.Results) {
				GeoObject obj = map.GetGeoObject (id);
				if (obj == null) {
					continue;
				}
				if (obj.ObjType == GeoObjTypes.Lin || obj.ObjType == GeoObjTypes.Pgn) {
					bool bIsLoop = obj.ObjType == GeoObjTypes.Pgn;
					GeoPolyline geoobj = (GeoPolyline)obj;
					for (int iPart = 0; iPart < geoobj.PartsCount; ++iPart) {
						int pointCount = geoobj.PointCount (iPart);
						for (int iPart2 = 0; iPart2 < pointCount; ++iPart2) {
							// Points holds each part as interleaved x, y values, so vertex k sits
							// at indices 2k and 2k+1.
							double ptx = geoobj.Points [iPart] [2 * iPart2];
							double pty = geoobj.Points [iPart] [2 * iPart2 + 1];
							if (LanvinexMath.HitTest (rect, ptx, pty) == false) {
								continue;
							}
							EditPointRubberItem r = new EditPointRubberItem ();
							r.ObjID = id;
							r.PartsIndex = iPart;
							r.PointIndex = iPart2;
							r.IsFix = true;
							r.Enable = true;
							r.X = ptx;
							r.Y = pty;
							r.IsEP = r.IsSP = false;
							if (iPart2 > 0) {
								r.IsSP = true;
								r.XS = geoobj.Points [iPart] [2 * (iPart2 - 1)];
								r.YS = geoobj.Points [iPart] [2 * (iPart2 - 1) + 1];
							} else if (iPart2 == 0 && bIsLoop) {
								r.IsSP = true;
								r.XS = geoobj.Points [iPart] [2 * pointCount - 4];
								r.YS = geoobj.Points [iPart] [2 * pointCount - 3];
							}
							// The last stored vertex of a part gets no following segment.
							if (iPart2 < pointCount - 1) {
								r.IsEP = true;
								r.XE = geoobj.Points [iPart] [2 * (iPart2 + 1)];
								r.YE = geoobj.Points [iPart] [2 * (iPart2 + 1) + 1];
							}
							items.Add (r);
						}
					}
				} else {
					if (LanvinexMath.HitTest(rect, obj.X, obj.Y))
					{
						EditPointRubberItem r = new EditPointRubberItem();
						r.ObjID = id;
						// Point entities have no parts, so -1 marks both indices; the move code
						// shifts them through obj.X and obj.Y instead.
						r.PartsIndex = -1;
						r.PointIndex = -1;
						r.IsFix = true;
						r.Enable = true;
						r.X = obj.X;
						r.Y = obj.Y;
						r.IsEP = r.IsSP = false;
						items.Add(r);
					}
				}
			}

			return items;
		}

		//エンティティ選択
		private void SearchEntity(Point pos)
		{
			MapView view = MapView.ActiveMapView;
			MapSource map = GIS.Maps.Current;
			if (view == null || map == null) {
				return;
			}

			// Only entity mode picks entities by click.
			if (m_currMode == 2) {
				PointF ppos = view.ScreenToSystem(pos.X, pos.Y);
				//スナップ距離（システム座標における距離）
				double snap_dist = 0;
				{
					PointF ps0 = view.ScreenToSystem(pos.X, pos.Y);
					PointF ps1 = view.ScreenToSystem(pos.X + ctSnapSize, pos.Y);
					snap_dist = LanvinexMath.Distance(ps0.X, ps0.Y, ps1.X, ps1.Y);
				}

				GeoSearchPoint geosearch = new GeoSearchPoint();
				geosearch.Layers.Add (map.CurrentLayerID);
				// Band is ctSnapSize pixels converted to system units, here with no lower bound.
				geosearch.Band = snap_dist;
				geosearch.X = ppos.X;
				geosearch.Y = ppos.Y;
				map.Search(geosearch);
				// Without Ctrl, the previous selection is dropped even when the click hits
				// nothing.
				if ((Control.ModifierKeys & Keys.Control) != Keys.Control)
					map.SelectBuffers["SELECT"].Clear();
				if (geosearch.Results.Count > 0) {
					// Only the first search result is selected, so one click adds at most one
					// entity.
					SelectEntity((GeoObjID)geosearch.Results[0]);
				}
				UpdateSelectBounds();
				view.Redraw();
			}
		}
		private void SelectEntity(GeoObjID id)
		{
			MapView view = MapView.ActiveMapView;
			MapSource map = GIS.Maps.Current;
			SelectBuffer sb = map.SelectBuffers["SELECT"];
			// The first entity added sets the buffer's highlight style from the current layer
			// legend: points turn red and other types get a pen 2 wider.
			if (sb.Items.Count == 0) {
				GeoLayer layer = map.Layers.GetLayer(map.CurrentLayerID);
				GeoLegend legend = layer.GetLegend(view.ViewArea.Scale);
				if (legend == null) { legend = layer.GetLegendByIndex(0); }
				sb.Legend.Copy(legend);
				if (sb.Legend.LegendType == GeoObjTypes.Pnt)
					sb.Legend.PointColor = Color.Red;
				else
					sb.Legend.PenWidth += 2;
				sb.Visible = true;
			}
			sb.Add (id);
		}
		private void UpdateSelectBounds()
		{
			MapSource map = GIS.Maps.Current;
			SelectBuffer sb = map.SelectBuffers["SELECT"];
			if (sb.Items.Count > 0) {
				// Starts from an inverted rectangle so that the first JoinRect takes the first
				// entity's bounds unchanged.
				double[] rect = new double[] {
					double.MaxValue, double.MaxValue, double.MinValue, double.MinValue
				};
				for (int i = 0; i < sb.Count; ++i) {
					GeoObject g = map.GetGeoObject (sb [i]);
					if (g != null) {
						LanvinexMath.JoinRect (rect, g.Bounds);
					}
				}
				// The union is copied into the selection box, which stays fixed (not armed for
				// moving) until OnDragStart arms it.
				Array.Copy (rect, m_entRectRubber.Bounds, rect.Length);
				m_entRectRubber.IsFix = true;
				m_entRectRubber.Enable = true;
				MoveRubberItems.Add (m_entRectRubber);
			}
			else {
				// An empty selection hides the box and takes it off the move list.
				m_entRectRubber.Enable = false;
				MoveRubberItems.Remove (m_entRectRubber);
			}
		}

		/// <summary>マウスクリックイベント</summary>
		public override void OnClick(object sender, MouseEventArgs e)
		{
			if (CheckCurrentMap() == false) {
				return;
			}

			bool jp = GIS.IsLangJp;
			MapView view = MapView.ActiveMapView;
			MapSource map = GIS.Maps.Current;

			if (m_currMode == 1) { //追加モード
				if (e.Button == MouseButtons.Left) {

					GeoLayer layer = map.Layers.GetLayer(map.CurrentLayerID);
					GeoLegend legend = layer.GetLegend(view.ViewArea.Scale);
					if (legend == null) { legend = layer.GetLegendByIndex(0); }
					if (legend == null)
					{
						view.ShowGuide(
						  jp ? "地図データの凡例を特定できません。" : "failed to find legend of map.",
						  jp ? "[ESC]キーで終了します。" : "Exit with [ESC] key.");
						return;
					}
					
					// Changing to a layer of another geometry type discards the unfinished shape.
					if (m_type != legend.LegendType) {
						map.Markers.Remove(m_marker);
						m_marker.Clear();
						m_step = 0;
						m_type = legend.LegendType;
					}
					
					// The marker's style is refreshed from the legend on every click.
					m_marker.Legend.Copy(legend);

					PointF ps = view.ScreenToSystem(e.X, e.Y);
					double x = ps.X;
					double y = ps.Y;
					// A snap found on the last mouse move overrides the raw click position.
					if (m_isSnap) {
						x = m_snapX;
						y = m_snapY;
					}

					if (m_type == GeoObjTypes.Pnt) { 
						if (e.Button == MouseButtons.Left) {
							GeoPoint poi = new GeoPoint();
							poi.X = x;
							poi.Y = y;
							// Derived commands may reject the object; nothing is stored then.
							if (AddNewObject (poi) == false) {
								return;
							}
							// Each point addition is made inside its own new transaction.
							map.NewTransaction();
							GeoObjID id = map.AddGeoObject(poi);
							NewObjectAdded (map, id);
							view.Redraw();
						}
					}
					else if (m_type == GeoObjTypes.Lin || m_type == GeoObjTypes.Pgn) {
						if (e.Button == MouseButtons.Left) {
							// The marker and rubber line are registered with the map on the first
							// click only; step 1 records that this has happened.
							if (m_step == 0) {
								map.Markers.Add(m_marker);
								MoveRubberItems.Add(m_lineRubber);
								m_step = 1;
							}
							
							m_marker.AddPoint(x, y);
							// The rubber line starts from the newest point and follows the cursor
							// from there.
							m_lineRubber.X = x;
							m_lineRubber.Y = y;

							view.Redraw();
						}
					}
				}
			}
			else if (m_currMode == 2) {
				if (e.Button == MouseButtons.Left) {
					SearchEntity (e.Location);
				}
			}
			else if (m_currMode == 3){
				if (e.Button == MouseButtons.Left) {
					SearchVertex (e.Location);
				}
			}
			// The base handler runs after the mode-specific work, and the guide is refreshed last
			// so it reflects a changed layer type.
			base.OnClick (sender, e);
			
			UpdateGuideMessage();
		}

		/// <summary>マウス移動イベント</summary>
		public override void OnMouseMove(object sender, MouseEventArgs e)
		{
			// Snap state is recomputed on every move, so OnClick and OnDragDrop use the target
			// under the latest cursor position.
			CheckSnap(e.Location);

			Cursor.Current = m_isSnap ? CustomCursors.Snap : Cursors.Cross;
			base.OnMouseMove (sender, e);
		}

		//スナップのチェック
		//  e: 画面座標
		private void CheckSnap(Point e)
		{
			MapSource map = GIS.Maps.Current;
			if (map == null) return;

			m_isSnap = false;

			MapView view = MapView.ActiveMapView;

			//スナップ距離（システム座標における距離）
			double snap_dist = 0;
			{
				// The tolerance is ctSnapSize pixels measured downward from the view centre, so it
				// is the same for any cursor position at a given zoom.
				PointF ps1 = view.ScreenToSystem(view.Width / 2, view.Height / 2);
                PointF ps2 = view.ScreenToSystem(view.Width / 2, view.Height / 2 + ctSnapSize);
				double dx = ps2.X - ps1.X;
				double dy = ps2.Y - ps1.Y;
				snap_dist = Math.Sqrt(dx * dx + dy * dy);
			}

			//スナップ位置
			PointF sps = view.ScreenToSystem(e.X, e.Y);

			//現在のマーカーが持つ頂点へのスナップ
			double a = snap_dist;
			// Vertices of the shape being drawn are tried first, and the closest one within the
			// tolerance is kept in a; this lets a line end exactly on one of its own points.
			if (m_marker != null && m_marker.Polyline.Points != null) {
				int pos_count = m_marker.Polyline.PointCount(0);
				double[] pos = m_marker.Polyline.Points[0];
				for (int i = 0; i < pos_count; ++i) {
					double dx = pos [2 * i] - sps.X;
					double dy = pos [2 * i + 1] - sps.Y;
					double d = Math.Sqrt (dx*dx+dy*dy);
					if (d < a) {
						a = d;
						m_isSnap = true;
						m_snapX = pos [2 * i];
						m_snapY = pos [2 * i + 1];
					}
				}
			}

			//地図データへのスナップ
			GeoSearchSnap geosearch = new GeoSearchSnap();
			geosearch.Layers.Add(map.CurrentLayerID);
			geosearch.Band = snap_dist;
            geosearch.X = sps.X;
            geosearch.Y = sps.Y;
			// A snap to map data wins only when it is strictly closer than the best marker vertex,
			// or than the tolerance if no vertex was found.
			if (map.Search(geosearch) > 0 && geosearch.SnappedDist < a) {
				m_isSnap = true;
				// The snapped coordinates pass through float, so they keep only single precision.
				m_snapX = (float)geosearch.SnappedX;
				m_snapY = (float)geosearch.SnappedY;
			}
		}

		/// <summary>ドラッグ開始イベント</summary>
		public override void OnDragStart(object sender, MouseEventArgs e, Point pos)
		{
			if (e.Button == MouseButtons.Left) {
				MapView view = MapView.ActiveMapView;
				MapSource map = GIS.Maps.Current;
				if (view == null || map == null) {
					return;
				}

				//スナップ判定
				PointF ps = view.ScreenToSystem(pos.X, pos.Y);
				// The raw position is used unless a snap target is found.
				m_spX = ps.X;
				m_spY = ps.Y;
				CheckSnap (pos);
				if (m_isSnap) {
					m_spX = m_snapX;
					m_spY = m_snapY;
				}

				if (m_currMode == 1) {	//追加モード
					base.OnDragStart(sender, e, pos);
				}
				else if (m_currMode == 2) {	//ハンドル選択モード
					// Ctrl starts a rectangle pick that adds to the selection; OnDragDrop finishes
					// it.
					if ((Control.ModifierKeys & Keys.Control) == Keys.Control) {
						m_rectRubber.X = m_spX;
						m_rectRubber.Y = m_spY;
						m_rectRubber.Enable = true;
						DragRubberItems.Add (m_rectRubber);
					}
					else {
						SelectBuffer sb = map.SelectBuffers ["SELECT"];
						// The selection box is widened by 0.1 system units on each side before the
						// hit test.
						double d = 0.1;
						double[] r = new double[] {
							m_entRectRubber.Bounds [0] - d,
							m_entRectRubber.Bounds [1] - d,
							m_entRectRubber.Bounds [2] + d,
							m_entRectRubber.Bounds [3] + d
						};
						// A drag that starts outside the box, or with nothing selected, goes to
						// the base handler. Inside the box, the box is unfixed, which OnDragDrop
						// reads as a pending move.
						if (sb.Count <= 0 || LanvinexMath.HitTest (r, m_spX, m_spY) == false) {
							base.OnDragStart (sender, e, pos);
						}
						else {
							m_entRectRubber.X = m_spX;
							m_entRectRubber.Y = m_spY;
							m_entRectRubber.IsFix = false;
							m_entRectRubber.Enable = true;
						}
					}
				}
				else if (m_currMode == 3) { //ハンドル選択モード
					if ((Control.ModifierKeys & Keys.Control) == Keys.Control) {
						m_rectRubber.X = m_spX;
						m_rectRubber.Y = m_spY;
						m_rectRubber.Enable = true;
						DragRubberItems.Add(m_rectRubber);
					}
					else {
						//頂点の中にドラッグ中心があるか
						bool incl = false;
						// A drag within ctSnapSize screen pixels of any selected vertex grabs that
						// vertex, and the origin becomes its exact position, so the drop offset is
						// measured from the vertex itself.
						foreach (RubberItem i in MoveRubberItems) {
							if (i is EditPointRubberItem) {
								EditPointRubberItem p = (EditPointRubberItem)i;

								Point pp = view.SystemToScreen (p.X, p.Y); 
								double d = LanvinexMath.Distance (pp.X, pp.Y, pos.X, pos.Y);
								if (d <= ctSnapSize) {
									m_spX = p.X;
									m_spY = p.Y;
									incl = true;
									break;
								}
							}
						}
						if (incl) {	//頂点選択済み→ドラッグで頂点移動
							// All selected vertices are armed together, so one drag moves the
							// whole vertex selection by the same offset.
							foreach (RubberItem i in MoveRubberItems) {
								if (i is EditPointRubberItem) {
									EditPointRubberItem p = (EditPointRubberItem)i;
									p.X0 = m_spX;
									p.Y0 = m_spY;
									p.IsFix = false;
									p.Enable = true;
								}
							}
						}
						else {
							base.OnDragStart(sender, e, pos);
						}
					}
				}
			}
		}

		/// <summary>ドラッグイベント</summary>
		public override void OnDragDrop(object sender, MouseEventArgs e)
		{
			MapView view = MapView.ActiveMapView;
			MapSource map = GIS.Maps.Current;
			if (view == null || map == null) {
				return;
			}

			//スナップ判定
			PointF ps = view.ScreenToSystem(e.X, e.Y);
			// The drop position uses the snap result of the last CheckSnap, which ran on the
			// latest mouse move.
			double x = ps.X;
			double y = ps.Y;
			if (m_isSnap) {
				x = m_snapX;
				y = m_snapY;
			}

			if (m_currMode == 1) {	//追加モード
				base.OnDragDrop(sender, e);
			}
			else if (m_currMode == 2) {	//ハンドル選択モード
				if (m_rectRubber.Enable) {	//範囲指定
					GeoSearchRect geosearch = new GeoSearchRect();
					geosearch.Layers.Add(map.CurrentLayerID);
					geosearch.Boundary = Boundary.InnerOrCross;
					// Min and max make the rectangle independent of the drag direction.
					geosearch.XS = Math.Min(m_spX, x);
					geosearch.YS = Math.Min(m_spY, y);
					geosearch.XE = Math.Max(m_spX, x);
					geosearch.YE = Math.Max(m_spY, y);
					map.Search(geosearch);

					// Found entities are added to the current selection rather than replacing it.
					if (geosearch.Results.Count > 0) {
					    foreach (GeoObjID id in geosearch.Results) {
						    SelectEntity (id);
					    }
					    UpdateSelectBounds();
					}
					
					m_rectRubber.Enable = false;

					view.Redraw();
				}
				else {
					SelectBuffer sb = map.SelectBuffers ["SELECT"];
					// A fixed box means OnDragStart did not arm a move.
					if (sb.Count <= 0 || m_entRectRubber.IsFix) {	//図形選択
						base.OnDragDrop(sender, e);
					}
					else {	//図形移動
						// Every selected entity shifts by the drag offset. For example, a drag
						// from (10,5) to (13,1) adds 3 to each x and -4 to each y.
						double dx = x - m_spX;
						double dy = y - m_spY;
						map.NewTransaction ();
						for (int i = 0; i < sb.Count; ++i) {
							GeoObjID id = sb [i];
							GeoObject obj = map.GetGeoObject (id);
							if (obj == null) {
								continue;
							}
							// Lines, polygons and Img objects are treated as GeoPolyline, and
							// every stored coordinate is shifted; other types move through X and
							// Y.
							if (obj.ObjType == GeoObjTypes.Lin || obj.ObjType == GeoObjTypes.Pgn || obj.ObjType == GeoObjTypes.Img) {
								GeoPolyline gobj = (GeoPolyline)obj;
								for (int iPart = 0; iPart < gobj.PartsCount; ++iPart) {
									for (int iPoint = 0; iPoint < gobj.Points [iPart].Length / 2; ++iPoint) {
										gobj.Points [iPart] [2 * iPoint] += dx;
										gobj.Points [iPart] [2 * iPoint + 1] += dy;
									}
								}
							}
							else {
								obj.X += dx;
								obj.Y += dy;
							}
							map.UpdateGeoObject (id, obj);
						}
						// Recomputing the bounds also fixes the box again, so the next move needs
						// a new drag start inside it.
						UpdateSelectBounds ();
						GeoObjectChanged ();
						view.Redraw ();
					}
				}
			}
			else if (m_currMode == 3) { //ハンドル選択モード
				if (m_rectRubber.Enable) {	//範囲指定
					// Normalized the same way as the entity rectangle, so the drag direction does
					// not matter.
					double[] r = new double[] {
						Math.Min(m_spX, x), Math.Min(m_spY, y),
						Math.Max(m_spX, x), Math.Max(m_spY, y)
					};
					List<EditPointRubberItem> items = SearchVertex(r);
					// Vertices already selected are skipped, using the same three-part key as
					// clicks.
					foreach (EditPointRubberItem a in items) {
						EditPointRubberItem p = a;
						bool exist = false;
						foreach (RubberItem i in MoveRubberItems) {
							if (i is EditPointRubberItem) {
								EditPointRubberItem pp = (EditPointRubberItem)i;
								if (p.ObjID.ID64 == pp.ObjID.ID64 && p.PartsIndex == pp.PartsIndex && p.PointIndex == pp.PointIndex) {
									exist = true;
									break;
								}
							}
						}
						if (exist == false) {
							MoveRubberItems.Add(p);
						}
					}
					m_rectRubber.Enable = false;
				}
				else {	//頂点移動
					// Only vertices unfixed by OnDragStart move; if there are none, the drop goes
					// to the base handler.
					bool armed = false;
					foreach (RubberItem i in MoveRubberItems) {
						if (i is EditPointRubberItem && ((EditPointRubberItem)i).IsFix == false) {
							armed = true;
							break;
						}
					}
					if (armed == false) {
						base.OnDragDrop(sender, e);
						return;
					}
					// All vertex moves of one drop share one transaction.
					map.NewTransaction();

					double dx = x - m_spX;
					double dy = y - m_spY;
					int spc = 0;
					foreach (RubberItem i in MoveRubberItems) {
						if (i is EditPointRubberItem) {
							EditPointRubberItem p = (EditPointRubberItem)i;
							if (p.IsFix) {	//既に動いた
								continue;
							}
							GeoObject obj = map.GetGeoObject (p.ObjID);
							if (obj.ObjType == GeoObjTypes.Lin || obj.ObjType == GeoObjTypes.Pgn) {
								GeoPolyline gp = (GeoPolyline)obj;
								gp.Points [p.PartsIndex] [2 * p.PointIndex] += dx;
								gp.Points [p.PartsIndex] [2 * p.PointIndex + 1] += dy;
								// A polygon ring keeps its first and last vertices equal, so
								// moving either end also moves the other end by the same offset,
								// unless the other end is selected too and moves itself.
								// Otherwise the ring would no longer close.
								if (obj.ObjType == GeoObjTypes.Pgn) {
									int pc = gp.PointCount(p.PartsIndex);
									if (p.PointIndex == 0 && HasVertexItem(p, pc - 1) == false) {
										gp.Points[p.PartsIndex][2 * pc - 2] += dx;
										gp.Points[p.PartsIndex][2 * pc - 1] += dy;
									}
									else if (p.PointIndex == pc - 1 && HasVertexItem(p, 0) == false) {
										gp.Points[p.PartsIndex][0] += dx;
										gp.Points[p.PartsIndex][1] += dy;
									}
								}
							}
							else {
								obj.X += dx;
								obj.Y += dy;
							}
							map.UpdateGeoObject (p.ObjID, obj);

							// The rubber item follows the vertex and is fixed again, so another
							// drag has to re-arm it.
							p.X += dx;
							p.Y += dy;
							p.IsFix = true;
							p.Enable = true;
							
							++spc;
						}
					}

					// spc counts moved vertices; the change hook and the redraw run only if
					// something moved.
					if (spc > 0) {
						GeoObjectChanged ();
						view.Redraw ();
					}
				}
			}
		}

		/// <summary>
		/// Hook called before a new object is stored; returning false cancels the addition. The
		/// default accepts every object.
		/// </summary>
		protected virtual bool AddNewObject(GeoObject obj)
		{
			return true;
		}
		/// <summary>
		/// Hook called after a new object has been stored, with the ID the map assigned.
		/// </summary>
		protected virtual void NewObjectAdded(MapSource map, GeoObjID id)
		{
		}
		/// <summary>
		/// Hook called after entities or vertices have been moved or deleted.
		/// </summary>
		protected virtual void GeoObjectChanged()
		{
		}

		//同じ要素・パートの指定頂点が選択されているか
		private bool HasVertexItem(EditPointRubberItem p, int pointIndex)
		{
			// Matches another item (never p itself) on the same object and part at the given point
			// index.
			foreach (RubberItem i in MoveRubberItems) {
				EditPointRubberItem q = i as EditPointRubberItem;
				if (q != null && q != p && q.ObjID.ID64 == p.ObjID.ID64 && q.PartsIndex == p.PartsIndex && q.PointIndex == pointIndex) {
					return true;
				}
			}
			return false;
		}

		/// <summary>キー押下イベント</summary>
		public override void OnKeyDown(object sender, KeyEventArgs e)
		{
			MapView view = MapView.ActiveMapView;
			MapSource map = GIS.Maps.Current;
			if (view == null || map == null) {
				return;
			}

			if (m_currMode == 1) { //登録モード
				if (e.KeyData == Keys.Return) {
					GeoObject obj = null;
					if (m_type == GeoObjTypes.Lin){
						// A line needs at least two points; with fewer, Enter does nothing and
						// drawing continues.
						if (m_marker.Polyline.PointCount (0) <= 1) {
							return;
						}
						obj = m_marker.Polyline.Clone ();
					}
					else if (m_type == GeoObjTypes.Pgn) {
						// An area needs at least three points.
						if (m_marker.Polyline.PointCount (0) <= 2) {
							return;
						}
						int pointcount = m_marker.Polyline.PointCount (0);
						// If the drawn points already close the ring, they are copied as they are.
						// Otherwise the first point is appended; for example, 3 points become an
						// array of 8 values with pointcount 4.
						if (LanvinexMath.IsClose (pointcount, m_marker.Polyline.Points [0])) {
							obj = new GeoPolygon ();
							obj.Copy (m_marker.Polyline);
						}
						else {
							double[] pos = new double[pointcount * 2 + 2];
							Array.Copy (m_marker.Polyline.Points [0], pos, pointcount * 2);
							pos [pointcount * 2] = pos [0];
							pos [pointcount * 2 + 1] = pos [1];
							++pointcount;
							GeoPolygon poly = new GeoPolygon ();
							poly.AddPoints (pointcount, pos);
							obj = poly;
						}
					}
					
					if (obj == null) {
						return;
					}

					if (AddNewObject (obj) == false) {
						return;
					}

					//データベースに登録
					map.NewTransaction();
					GeoObjID id = map.AddGeoObject(obj);
					NewObjectAdded (map, id);

					// After a commit, the marker and rubber line are reset so the next click
					// starts a new shape.
					map.Markers.Remove(m_marker);
					m_marker.Clear();
					m_step = 0;
					MoveRubberItems.Remove(m_lineRubber);

					view.Redraw();
				}
				else if (e.KeyData == Keys.Back) {
					if (m_type == GeoObjTypes.Lin || m_type == GeoObjTypes.Pgn) {
						// Backspace removes the last point; removing the only point returns
						// drawing to step 0, as if nothing had been clicked.
						int pc = m_marker.Polyline.PointCount(0);
						if (pc > 0) {
							m_marker.RemovePoint(pc - 1);
							--pc;
							if (pc == 0) {
								map.Markers.Remove(m_marker);
								m_marker.Clear();
								MoveRubberItems.Remove(m_lineRubber);
								m_step = 0;
							}
							else {
								// The rubber line is re-anchored at the new last point, whose x
								// and y are at 2*pc-2 and 2*pc-1.
								m_lineRubber.X = m_marker.Polyline.Points[0][pc * 2 - 2];
								m_lineRubber.Y = m_marker.Polyline.Points[0][pc * 2 - 1];
							}
							view.Redraw();
						}
					}
				}
			}
			else if (m_currMode == 2) {
				if (e.KeyData == Keys.Delete) {
					// After the map's DeleteEntity call, the selection is cleared and the
					// selection box is hidden.
					map.DeleteEntity ();
					map.SelectBuffers ["SELECT"].Clear ();
					UpdateSelectBounds();
					GeoObjectChanged ();
					view.Redraw();
				}
			}
			else if (m_currMode == 3) {
				if (e.KeyData == Keys.Delete) {
					// All vertex deletions from one key press share one transaction.
					map.NewTransaction ();
					for (int i = 0; i < MoveRubberItems.Count; ++i) {
						RubberItem ntmp = MoveRubberItems[i];
						if (ntmp is EditPointRubberItem) {
							EditPointRubberItem p = (EditPointRubberItem)ntmp;
							GeoObject po = map.GetGeoObject (p.ObjID);
							if (po == null) {
								continue;
							}
							if (po.ObjType == GeoObjTypes.Lin || po.ObjType == GeoObjTypes.Pgn) {
								GeoPolyline gpo = (GeoPolyline)po;
								int spc = gpo.PointCount (p.PartsIndex);
								// A polygon's last stored vertex repeats the first, so it is
								// treated as vertex 0.
								if (po.ObjType == GeoObjTypes.Pgn && p.PointIndex == spc - 1)
									p.PointIndex = 0;

								bool[] flg = new bool[spc];
								for (int c = 0; c < flg.Length; ++c)
									flg [c] = false;
								flg [p.PointIndex] = true;

								// Other selected vertices of the same object and part are flagged
								// here and removed from the list, so each part is rebuilt only
								// once with all its deletions.
								for (int k = i + 1; k < MoveRubberItems.Count; ++k) {
									ntmp = MoveRubberItems[k];
									if (ntmp is EditPointRubberItem) {
										EditPointRubberItem pp = (EditPointRubberItem)ntmp;
										if (pp.ObjID.ID64 == p.ObjID.ID64 && pp.PartsIndex == p.PartsIndex) {
											flg [(po.ObjType == GeoObjTypes.Pgn && pp.PointIndex == spc - 1) ? 0 : pp.PointIndex] = true;
											MoveRubberItems.RemoveAt (k);
											--k;
										}
									}
								}

								// The part is rebuilt from the vertices that are not flagged.
								List<double> vlist = new List<double>();
								for (int c = 0; c < spc; ++c) {
									if (flg[c] == false) {
										vlist.Add(gpo.Points [p.PartsIndex] [2 * c]);
										vlist.Add(gpo.Points [p.PartsIndex] [2 * c + 1]);
									}
								}
								// If too few vertices remain (fewer than 2 for a line, fewer than
								// 3 stored for a polygon), the whole entity is deleted.
								if (po.ObjType == GeoObjTypes.Lin && vlist.Count / 2 < 2) {
									map.DeleteGeoObject(p.ObjID);
								}
								else if (po.ObjType == GeoObjTypes.Pgn && vlist.Count / 2 < 3) {
									map.DeleteGeoObject(p.ObjID);
								}
								else {
									// The last kept vertex is overwritten with the first to close
									// the ring again. For example, deleting A from A,B,C,D,A keeps
									// B,C,D,A and stores B,C,D,B.
									if (po.ObjType == GeoObjTypes.Pgn) {
										vlist[vlist.Count - 2] = vlist[0];
										vlist[vlist.Count - 1] = vlist[1];
									}
									
									gpo.Points [p.PartsIndex] = vlist.ToArray();
									map.UpdateGeoObject (p.ObjID, po);
								}
							}
						}
					}
					// The vertex selection is emptied, because its indices no longer match the
					// edited parts.
					MoveRubberItems.Clear ();
					GeoObjectChanged ();
					view.Redraw ();
				}
			}
			
			// The base handler also gets the key, except when Enter returned early.
			base.OnKeyDown(sender, e);
		}


	}


}
