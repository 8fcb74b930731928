/*
 * Presents one or more shapefile storages as a single map source with one fixed layer, whose
 * legend styles every shape. Opening a file resolves its coordinate system from the sidecar gmi
 * file, from caller options, from a prj file or through a wizard, then loads a ShpStorage;
 * storages after the first only widen the map bounds. Drawing, searching, editing, undo/redo and
 * saving are spread over the storage list, with edits routed by StorageID and recorded as
 * transactions. Attribute labels use a second layer set, built lazily from the first storage's dbf
 * fields, whose legends are kept in the gmi file.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows.Forms;
using AlnoRex.Coordinate;

namespace AlnoRex
{
    /// <summary>
    /// shapeファイルの地図管理クラス
    /// </summary>
    [CLSCompliant(true)]
    public class ShpMapSource : MapSource
    {
        /// <summary>
        /// ID of the only geometry layer. CurrentLayerID, drawing, search and the legend helpers
        /// all look the layer up by this value, so it must match the layer the constructor
        /// registers.
        /// </summary>
        private const int ctLayerID = 1;

        /// <summary>
        /// Loaded or created storages. Index 0 is the primary one: it supplies the map name, home
        /// view and legend on open, the dbf fields for attribute layers and GetAttributeTable, and
        /// Save writes it to an explicit path only when it is the sole entry.
        /// </summary>
        private List<ShpStorage> m_storages = new List<ShpStorage>();
        /// <summary>
        /// Attribute label layers, one per dbf field, with IDs 1, 2, ... in field order; null until
        /// CreateContentsNode builds them. Every loop over them stops at the first missing ID, and
        /// DrawAttrLabels maps layer ID i to field index i-1.
        /// </summary>
        private GeoLayers m_dbfLayers = null;

        /// <summary>
        /// Context menu, built and cached on the first call to GetContentsOperationMenu.
        /// </summary>
        private ContextMenuStrip m_opeMenu = null;

        // 新規コンストラクタ
        public ShpMapSource() : base()
        {
            // The language flag only chooses the default layer name.
            bool bIsJp = GIS.IsLangJp;

            // デフォルトレイヤを作成する
            GeoLayer layer = new GeoLayer();
            layer.ID = ctLayerID;
            layer.Name = (bIsJp) ? "新規" : "NewFile";

            // レイアウト凡例：ポリラインを生成
            GeoLegend legend = new GeoLegend(DataConvert.Shape.ShapeEntity.
                CnvShapeTypeToObjType(DataConvert.Shape.ShapeTypes.PolyLine));

            // Create later retypes this default legend in place through GetLegendByIndex(0), so
            // the layer must hold at least one legend before Create runs.
            layer.Legends.Add(legend);

            // レイヤを加える
            m_layers.AddLayer(layer);
            // Listing the ID as current keeps the base class's current-layer list in step with the
            // fixed CurrentLayerID getter.
            CurrentLayerIDs.Add(ctLayerID);
        }

        // レイヤは1つ固定
        public override int CurrentLayerID
        {
            // The setter discards any value, so callers cannot switch layers; every read yields
            // ctLayerID.
            get { return ctLayerID; }
            set { }
        }

        #region 地図データ操作

        // ShapeFile作成
        public int Create(DataConvert.Shape.ShapeTypes type)
        {
            // A new file uses the system coordinate system; it becomes MapCoord below, and Save
            // writes it into a new gmi file.
            GeoCoord coord = GIS.SystemCoord;

            // ShapeStorageを作成する
            ShpStorage strg = new ShpStorage();
            strg.Create(type, coord);

            // layerが無いのでここで作っておいて、読み込み時にlayerを更新してやる
            GeoLegend legend = m_layers.GetLayer(ctLayerID).GetLegendByIndex(0);
            // The legend from the constructor is retyped in place. Lines get a blue pen. Polygons
            // get a blue pen and a solid blue brush at 0.3 alpha. Any other shape type falls
            // through to a blue point of size 5.
            if ( type == DataConvert.Shape.ShapeTypes.PolyLine) {
                legend.LegendType = GeoObjTypes.Lin;
                legend.PenColor = Color.Blue;
            }
            else if (type == DataConvert.Shape.ShapeTypes.Polygon) {
                legend.LegendType = GeoObjTypes.Pgn;
                legend.PenColor = Color.Blue;
                legend.BrushColor = Color.Blue;
                legend.BrushStyle = "Solid";
                legend.BrushAlpha = 0.3;
            }
            else {
                legend.LegendType = GeoObjTypes.Pnt;
                legend.PointSize = 5;
                legend.PointColor = Color.Blue;
            }

            // 図面データ情報を設定
            MapFile = "";
            // An empty MapFile marks the map as unsaved. SaveHomeView skips the gmi file while no
            // file exists, and SaveUI offers MapName as the default name when the state reports a
            // new file.
            MapName = strg.StorageName;
            MapCoord = coord;

            // 作業ビューのエリアに合わせる
            MapView view = MapView.ActiveMapView;
            // With no data yet, the map bounds are taken from the active view's current extent, so
            // the new map covers what is on screen.
            m_mapBounds = LanvinexMath.GetBounds(4, view.GetViewBounds());

            // ホームビューはとりあえず現在の表示にしておく
            HomeView.Copy(MapView.ActiveMapView.ViewArea);
            // HomeView.Time is stamped with today's date, as OpenStorage also does.
            HomeView.Time = DateTime.Today;

            // 状態情報を格納
            MapState.Value = strg.State.Value;

            // Create has no failure path and always returns MapID after adding the storage.
            m_storages.Add(strg);
            return MapID;
        }

        /// <summary>
        /// shape/gmiファイルを開く
        /// </summary>
        /// <param name="filename">gmiファイルのファイルパス</param>
        /// <param name="options">ファイルを開く時のオプション</param>
        /// <returns>0以上:成功 -1:失敗</returns>
        public override int Open(string filename, MapOpenOptions options)
        {
            // Coordinate sources are tried in a fixed order, each returning as soon as it applies:
            // an existing gmi file (only when UseGIC is set), a coordinate system given in the
            // options, the shapefile's prj file, and then an interactive wizard. Every path except
            // the first saves the chosen system to the gmi file, so a later open with UseGIC can
            // skip the other steps.
            GeoCoord coord = null;
            GmiFile fhGmi;

            // 座標系がファイルに記録されている場合を優先
            if (options != null && options.UseGIC && GmiFile.IsExistGmiFile(filename)) {
                fhGmi = new GmiFile(filename);
                // The gmi file is used as it is; nothing is rewritten on this path.
                return OpenStorage(filename, fhGmi.MapCoord);
            }

            // オプションに座標系を指定可
            if (options != null && options.UseSpecifiedCoord) {
                coord = options.MapCoord;
                fhGmi = new GmiFile(filename);
                fhGmi.MapName = Path.GetFileNameWithoutExtension(filename);
                fhGmi.MapCoord = coord;
                // The intention is overwritten only when the options ask for it; otherwise
                // whatever the GmiFile constructor loaded is kept.
                if (options.UseSpecifiedIntention) fhGmi.Intention = options.Intention;
                fhGmi.Save(filename);
                return OpenStorage(filename, coord);
            }

            // 座標系が記録されているprjファイルを優先
            DataConvert.Shape.ShapeProjectionFile prjFile = new DataConvert.Shape.ShapeProjectionFile(filename);
            // A null MapCoord means there is no usable prj file, so control falls through to the
            // wizard.
            if (prjFile.MapCoord != null) {
                coord = prjFile.MapCoord;
                fhGmi = new GmiFile(filename);
                fhGmi.MapName = Path.GetFileNameWithoutExtension(filename);
                fhGmi.MapCoord = coord;
                fhGmi.Save(filename);
                return OpenStorage(filename, coord);
            }

            // プロジェクト情報を見つけられなかった場合はウィザードを利用して確認する
            StdCtrls.ImportShapeWizardForm ff = new StdCtrls.ImportShapeWizardForm(filename);
            if (ff.ShowDialog() == DialogResult.OK) {
                coord = ff.SelectedSrcCoord;
                // The selected system is read before Dispose, so nothing from the form is needed
                // afterwards.
                ff.Dispose();
                fhGmi = new GmiFile(filename);
                fhGmi.MapName = Path.GetFileNameWithoutExtension(filename);
                fhGmi.MapCoord = coord;
                fhGmi.Save(filename);
                return OpenStorage(filename, coord);
            }
            // Cancelling the wizard opens nothing, writes no gmi file and returns -1, the
            // documented failure value.
            ff.Dispose();
                
            return -1;
        }

        protected int OpenStorage(string filename, GeoCoord mapCoord)
        {
            // A storage is opened on every call, but only the first one defines the map's
            // identity; later storages only enlarge the bounds.
            ShpStorage strg = new ShpStorage();
            strg.Open(filename, mapCoord);
            if (m_storages.Count == 0) {
                // Pinned is restored from the global pinned list by file path; Close writes it
                // back.
                Pinned = GIS.PinnedMaps.Contains(filename);

                MapFile = filename;
                MapName = Path.GetFileNameWithoutExtension(filename);
                // The bounds are cloned, so later JoinRect results never share the storage's own
                // array. The order is [xmin, ymin, xmax, ymax], as the home-view centre below
                // shows.
                m_mapBounds = (double[])strg.Bounds.Clone();

                // 凡例データの格納
                GmiFile fhGmi = new GmiFile(filename);
                GeoLegend legend = null;
                // A legend saved in the gmi file wins. If its type is Non, a default legend is
                // built from the shapefile's shape type.
                if (fhGmi.Legend.LegendType != GeoObjTypes.Non) legend = fhGmi.Legend.Clone();
                else legend = new GeoLegend(DataConvert.Shape.ShapeEntity.CnvShapeTypeToObjType(strg.ShapeType));

                // レイヤを作る
                GeoLayer layer = m_layers.GetLayer(ctLayerID);  // とりあえず1レイヤ固定
                // The layer registered by the constructor is reused and its legends replaced, so
                // exactly one legend sits at index 0 for the rest of the class.
                if (layer != null) {
                    layer.ID = ctLayerID;
                    layer.Name = this.MapName;    // ファイル名からつける
                    layer.Legends.Clear();        // 初期化しとく
                    layer.Legends.Add(legend);
                }

                // ホームビューの決定
                if (fhGmi.HomeView != null) {
                    HomeView.Copy(fhGmi.HomeView);
                }
                else {
                    // Without a saved home view the centre of the bounds is used. Bounds (0, 0,
                    // 100, 50) give X = 0.5*(0+100) = 50 and Y = 0.5*(0+50) = 25, at a fixed scale
                    // of 5000.
                    HomeView.X = 0.5 * (m_mapBounds[0] + m_mapBounds[2]);
                    HomeView.Y = 0.5 * (m_mapBounds[1] + m_mapBounds[3]);
                    HomeView.Scale = 5000;
                }
                HomeView.Time = DateTime.Today;
            }
            else {
                // Each further storage keeps the first storage's name, legend and home view and
                // only extends the combined rectangle.
                m_mapBounds = LanvinexMath.JoinRect(m_mapBounds, strg.Bounds);
            }

            m_storages.Add(strg);
            return MapID;
        }

        // shapeフィールド情報の編集を反映させる
        public void SetDbfHeader(List<DataConvert.Shape.DbfField> fields)
        {
            // The same field list is written into every storage that has a dbf header; storages
            // without one are skipped.
            foreach (ShpStorage strg in m_storages) {
                if (strg.DbfFileHeader != null) {
                    strg.DbfFileHeader.Fields.Clear();
                    strg.DbfFileHeader.Fields.AddRange(fields);
                }
            }
        }
        
        /// <summary>
        /// shapeファイルを閉じる
        /// </summary>
        public override void Close()
        {
            // Before closing, the global pinned list is brought in line with Pinned. A pinned
            // map's path is added once and an unpinned one's is removed; if both already agree,
            // nothing changes.
            if (Pinned && !GIS.PinnedMaps.Contains(MapFile)) {
                GIS.PinnedMaps.Add(MapFile);
            }
            else if (!Pinned && GIS.PinnedMaps.Contains(MapFile)) {
                GIS.PinnedMaps.Remove(MapFile);
            }

            // ShpStorageを閉じる
            foreach (ShpStorage strg in m_storages) {
                // Each storage is closed and the list emptied, so a later Open on the same
                // instance starts again as the first storage.
                strg.Close();
            }
            m_storages.Clear();

            // 状態をクリアしておく
            MapState.Clear();
            // Local state is cleared before the base class closes its own resources.
            base.Close();
        }

        /// <summary>
        /// 図面凡例を保存する
        /// </summary>
        public override void SaveLegend()
        {
            // The gmi file is loaded first, so the fields not touched here, such as the coordinate
            // system and home view, are written back unchanged.
            GmiFile fhGmi = new GmiFile(MapFile);
            fhGmi.Legend.Copy(Layers.GetLayer(ctLayerID).GetLegendByIndex(0));
            // Clearing first drops from the file the attribute legends of fields that are now
            // hidden or have no legend.
            fhGmi.AttrLegends.Clear();      // 一旦クリアしておく

            // 属性凡例もあれば保存する
            if (m_dbfLayers != null) {
                // Attribute layers are walked by consecutive IDs from 1 until GetLayer returns
                // null, which matches how CreateContentsNode numbered them.
                int i = 1;
                while (true) {
                    GeoLayer layer = m_dbfLayers.GetLayer(i);
                    if (layer == null) break;
                    if (layer.Visible && layer.Legends.Count > 0) {
                        GeoLegend legend = (GeoLegend)(layer.Legends[0]);
                        if (legend != null) {
                            // The legend takes the field name so that CreateContentsNode can match
                            // it to its field when the map is reopened. A clone is stored, so
                            // later edits to the layer do not change the saved list.
                            legend.Name = layer.Name;
                            fhGmi.AttrLegends.Add(legend.Clone());
                        }
                    }
                    i++;
                }
            }
            
            fhGmi.Save(MapFile);
        }

        /// <summary>
        /// ホームビューを上書きする
        /// </summary>
        public override void SaveHomeView()
        {
            // The in-memory home view is always replaced by a copy of the active view, even when
            // nothing is written to disk.
            HomeView = new ViewArea(MapView.ActiveMapView.ViewArea);

            // For a new, unsaved map MapFile does not exist, so the home view lives only in memory
            // until a gmi file is created.
            if (File.Exists(MapFile)) {
                GmiFile fhGmi = new GmiFile(MapFile);
                fhGmi.HomeView = new ViewArea(MapView.ActiveMapView.ViewArea);
                fhGmi.Save(MapFile);
            }
            // 未保存の場合は何もしない
        }

        /// <summary>
        /// 地図座標系を設定するUI
        /// 変更しなかった場合はfalse、変更に成功した場合はtrue
        /// </summary>
        public override bool ChangeMapCoord()
        {
            // ダイアログボックスを開く
            StdCtrls.ImportShapeWizardForm ff = new StdCtrls.ImportShapeWizardForm(MapFile);
            // The selected coordinate system is read before Dispose but used only when the dialog
            // returns OK.
            DialogResult dr = ff.ShowDialog();
            GeoCoord coord = ff.SelectedSrcCoord;
            ff.Dispose();

            if (dr != DialogResult.OK) return false;

            // The gmi file is rewritten first, and then each storage is switched to the new
            // system. The map's ID stays the same, so existing references to it remain valid.
            GmiFile fhGmi = new GmiFile(MapFile);
            fhGmi.MapCoord = coord;
            fhGmi.Save(MapFile);

            // ストレージの情報を更新する
            foreach (ShpStorage strg in m_storages) {
                strg.ChangeCoord(coord);
            }

            // MapIDは変更しない

            return true;
        }

        #endregion

        #region 描画処理

        /// <summary>
        /// 描画処理。
        /// 必ず描画領域は複製して渡すことに注意!
        /// </summary>
        /// <param name="renderer"></param>
        /// <param name="g"></param>
        /// <param name="drawBounds"></param>
        public override void Draw(MapRenderer renderer, Graphics g, double[] drawBounds)
        {
            // まずポリゴンやラインなどの図形情報を描画する…
            MapRenderer.DrawParams p = new MapRenderer.DrawParams();
            // The fixed layer's legend for the current scale drives all geometry drawing. If the
            // layer has no legend at this scale, nothing is drawn at all, attribute labels
            // included.
            p.g = g;
            p.Legend = m_layers.GetLayer(ctLayerID).GetLegend(renderer.ViewArea.Scale);
            if (p.Legend == null) return;

            // 実線・点線の場合はここで終わり
            p.DrawFirst = true;
            // First pass: every storage draws with DrawFirst set; for solid and dashed pens this
            // is the whole job.
            foreach (ShpStorage strg in m_storages) {
                strg.Draw(renderer, p, drawBounds);
            }

            // 複線・JR線の場合は2回目
            if (p.Legend.PenStyle == "Dual" || p.Legend.PenStyle == "JRLine") {
                p.DrawFirst = true; 
                p.DrawDual = true;
                foreach (ShpStorage strg in m_storages) {
                    strg.Draw(renderer, p, drawBounds);
                }
            }
            p.Dispose();

            // デフォルトカスタム描画は外部からの指定がない場合
            if ((AttrCustomDraw == null) && (p.Legend.CustomRenderer != null)) {
                // A custom attribute drawer named by the legend is looked up among the registered
                // drawers only when none was assigned from outside. An unknown name leaves
                // AttrCustomDraw null, and a found drawer stays assigned for later draws.
                if (RegistedAttrCustomDrawers.ContainsKey(p.Legend.CustomRenderer))
                    AttrCustomDraw = RegistedAttrCustomDrawers[p.Legend.CustomRenderer];
            }

            // 属性の描画
            DrawAttrLabels(renderer, g, drawBounds);
        }

        protected void DrawAttrLabels(MapRenderer renderer, Graphics g, double[] drawBounds)
        {
            MapRenderer.DrawParams p;

            // 属性ラベル描画
            if (m_dbfLayers != null) {
                // One parameter object is reused for every visible field layer. Each layer's
                // legend for the current scale replaces the previous one, and layers with no
                // legend at this scale are skipped.
                p = new MapRenderer.DrawParams();
                int i = 1;
                while (true) {
                    GeoLayer layer = m_dbfLayers.GetLayer(i);
                    if (layer == null) break;
                    if (layer.Visible) {
                        p.Legend = layer.GetLegend(renderer.ViewArea.Scale);

                        if (p.Legend != null) {
                            p.DrawFirst = true;
                            foreach (ShpStorage strg in m_storages) {
                                // Layer IDs start at 1 while dbf field indexes start at 0, so
                                // layer i draws field i-1.
                                strg.DrawAttr(renderer, p, drawBounds, i-1);
                            }
                        }
                    }
                    i++;
                }
                p.Dispose();
            }

            // 外部からの指定があれば描画
            if (AttrCustomDraw != null) {
                // An externally supplied drawer gets the fixed layer's legend, used only for its
                // symbol name, and runs over every storage after the field labels.
                p = new MapRenderer.DrawParams();
                p.g = g;
                p.Legend = m_layers.GetLayer(ctLayerID).GetLegend(renderer.ViewArea.Scale);    // シンボル名だけ
                p.DrawFirst = true;

                foreach (ShpStorage strg in m_storages) {
                    strg.DrawAttrCustom(renderer, p, drawBounds, AttrCustomDraw);
                }
                p.Dispose();
            }
        }

        /// <summary>
        /// Builds the root node for the contents tree and, on the first call with loaded data, the
        /// attribute layers. Each dbf field of the first storage becomes a hidden text layer, with
        /// IDs counted from 1. A field whose name matches an attribute legend saved in the gmi file
        /// becomes visible and takes that legend. Because m_dbfLayers is built only once, later
        /// changes through SetDbfHeader add no layers here.
        /// </summary>
        public override MapSourceNode CreateContentsNode()
        {
            MapSourceNode root = new MapSourceNode();
            root.Checked = true;
            root.MapID = this.MapID;
            root.LayerID = ctLayerID;
            root.Text = MapName;
            root.ShowOpe = true;

            // Nothing is built while no storage is loaded, and later calls reuse the existing
            // layers.
            if (m_storages.Count > 0 && m_dbfLayers == null) {  // 属性凡例はなしなしで作成しておく
                GmiFile gmi = new GmiFile(MapFile);

                m_dbfLayers = new GeoLayers();
                ShpStorage strg = m_storages[0];    // とりあえず1ストレージしか対象にしない
                int n = 0;
                if (strg.DbfFileHeader != null) {
                    foreach (DataConvert.Shape.DbfField field in strg.DbfFileHeader.Fields) {
                        n++;
                        GeoLayer layer = new GeoLayer();
                        layer.ID = n;
                        layer.Name = field.Name;
                        layer.Visible = false;      // とりあえず非表示

                        GeoLegend legend = new GeoLegend(GeoObjTypes.Str);
                        // The first saved legend with the same name wins, so fields with duplicate
                        // names would all pick up that legend.
                        foreach (GeoLegend lgd in gmi.AttrLegends) {
                            if (lgd.Name == layer.Name) {
                                layer.Visible = true;
                                legend.Copy(lgd);
                                break;
                            }
                        }

                        layer.Legends.Add(legend);
                        m_dbfLayers.AddLayer(layer);
                    }
                }
            }

            return root;
        }

        public override void DrawContentsNode(MapSourceNode node, Graphics g, int top, int width)
        {
            // The shapefile icon bitmap is disposed right after drawing.
            Bitmap sIcon = Properties.Resources.ShpFile32;
            DrawContentsNode(node, g, top, width, sIcon);
            sIcon.Dispose();
        }

        /// <summary>
        /// Lays out and draws the map node and, when it is expanded, its attribute subtree.
        /// node.Bounds.Height grows by the height of every drawn child, so the caller can place the
        /// next node below it.
        /// </summary>
        protected void DrawContentsNode(MapSourceNode node, Graphics g, int top, int width, Bitmap icon)
        {
            // 図面情報ノード
            node.Bounds.X = 0;
            node.Bounds.Y = top;
            node.Bounds.Width = width;
            node.Bounds.Height = MapSourceNode.DefaultNodeHeight;

            // 現在の表示縮尺に合わせる
            double scale = MapView.ActiveMapView.ViewArea.Scale;

            // Legend swatches follow the active view's scale, so a swatch changes when the map
            // switches legends by scale.
            GeoLegend legend = Layers.GetLayer(ctLayerID).GetLegend(scale);

            Bitmap im = MakeLegendImage(legend);
            node.DrawNode(g, icon, im);
            im.Dispose();
            im = null;

            if (node.IsExpand) {
                if (m_storages.Count > 0) {

                #region 属性情報ノード

                    // 属性情報ノード：dbf情報から属性名を取り出す
                    if (node.ContentsNode.ChildNodes.Count == 0) {
                        // The attribute subtree is created only once: a single group node, with
                        // one checkable child per attribute layer. Each child's LayerID is the
                        // layer's ID, and its check state mirrors the layer's visibility.
                        bool bIsJp = GIS.IsLangJp;

                        MapSourceContentsNode attr = new MapSourceContentsNode();
                        attr.Text = (bIsJp) ? "属性" : "Attributes";
                        attr.MapID = MapID;
                        attr.ShowCheck = false;
                        attr.ShowIcon = true;
                        attr.ShowLegend = false;
                        attr.IsExpand = false;
                        attr.Parent = node.ContentsNode;
                        node.ContentsNode.ChildNodes.Add(attr);

                        int i = 1;
                        while (true) {
                            GeoLayer layer = m_dbfLayers.GetLayer(i);
                            if (layer == null) break;

                            MapSourceContentsNode nd = new MapSourceContentsNode();
                            nd.Parent = attr;
                            nd.Text = layer.Name;
                            nd.Checked = layer.Visible;
                            nd.MapID = MapID;
                            nd.LayerID = i;
                            nd.ShowIcon = false;
                            attr.ChildNodes.Add(nd);
                            i++;
                        }
                    }

                #endregion

                    // Group-level nodes use the attribute icon, which is disposed after the loop.
                    icon = Properties.Resources.ShpAttr32;
                    foreach (MapSourceContentsNode attr in node.ContentsNode.ChildNodes) {
                        attr.Bounds.X = node.Bounds.X + MapSourceContentsNode.DefaultNodeIndent;
                        attr.Bounds.Y = node.Bounds.Bottom;
                        attr.Bounds.Width = node.Bounds.Width - MapSourceContentsNode.DefaultNodeIndent;
                        attr.Bounds.Height = MapSourceContentsNode.DefaultNodeHeight;

                        im = null;
                        // Only nodes with a positive LayerID, the field nodes, get a legend
                        // swatch; the group node gets no LayerID here and is drawn without one.
                        if (attr.LayerID > 0) {
                            legend = m_dbfLayers.GetLayer(attr.LayerID).GetLegend(scale);
                            im = MakeLegendImage(legend);
                        }
                        attr.DrawNode(g, icon, im);
                        if (im != null) {
                            im.Dispose();
                            im = null;
                        }

                        if (attr.IsExpand) {
                            foreach (MapSourceContentsNode nd in attr.ChildNodes) {
                                nd.Bounds.X = attr.Bounds.X + MapSourceContentsNode.DefaultNodeIndent;
                                // Each child is placed at its parent's current bottom, and the
                                // parent then grows by that child's height, so the next child
                                // lands under the previous one.
                                nd.Bounds.Y = attr.Bounds.Bottom;
                                nd.Bounds.Height = MapSourceContentsNode.DefaultNodeHeight;

                                if (nd.LayerID > 0) {
                                    legend = m_dbfLayers.GetLayer(nd.LayerID).GetLegend(scale);
                                    im = MakeLegendImage(legend);
                                }
                                nd.DrawNode(g, null, im);

                                if (im != null) {
                                    im.Dispose();
                                    im = null;
                                }
                                attr.Bounds.Height += nd.Bounds.Height;
                            }
                        }
                        // The map node grows by the whole group height, expanded children
                        // included.
                        node.Bounds.Height += attr.Bounds.Height;
                    }
                    icon.Dispose();
                }
            }
        }

        #endregion

        #region 応答(UI)処理

        /// <summary>
        /// 凡例用のイメージを作成します
        /// </summary>
        /// <param name="legend"></param>
        /// <returns></returns>
        private Bitmap MakeLegendImage(GeoLegend legend)
        {
            // 枠無しで真ん中に描かれるようにする
            int n = 16;
            // Draws a 16x16 swatch for the legend type on a Wheat background, which is made
            // transparent at the end. Any pixel drawn in exactly Wheat also becomes transparent,
            // and a null legend yields an empty, fully transparent image.
            Bitmap image = new Bitmap(n, n);
            Graphics g = Graphics.FromImage(image);
            g.FillRectangle(Brushes.Wheat, 0, 0, image.Width, image.Height);

            if (legend != null) {
                // w and h are 15, the last pixel index. Each shape is drawn twice, first in gray
                // and then shifted up and left in the legend colour, which gives a drop shadow.
                int w = n - 1;
                int h = n - 1;
                switch (legend.LegendType) {
                    case GeoObjTypes.Lin:
                        Point[] points1 = new Point[2];
                        // The gray line runs from (3, 15) to (14, 4). The shift by (-1, -2) moves
                        // the coloured line to (2, 13)–(13, 2).
                        points1[0].X = 3; points1[0].Y = 2 + h - 2;
                        points1[1].X = 1 + w - 2; points1[1].Y = 4;
                        
                        Pen pen1 = new Pen(Color.Gray, 2);
                        g.DrawLine(pen1, points1[0], points1[1]);

                        for (int i = 0; i < points1.Length; i++) {
                            points1[i].X -= 1;
                            points1[i].Y -= 2;
                        }
                        pen1.Color = legend.PenColor;
                        g.DrawLine(pen1, points1[0], points1[1]);
                        pen1.Dispose();
                        break;
                    case GeoObjTypes.Pgn:
                        // An octagon with corners cut by offset 2 is first filled in gray, shifted
                        // by dist 2. It spans (2, 2)–(17, 17), partly outside the 16-pixel image,
                        // and its ninth point repeats the first to close the ring.
                        int offset = 2;
                        int dist = 2;
                        Point[] points2 = new Point[9];
                        points2[0].X = dist; points2[0].Y = dist + offset;
                        points2[1].X = dist + offset; points2[1].Y = dist;
                        points2[2].X = dist + w - offset; points2[2].Y = dist;
                        points2[3].X = dist + w; points2[3].Y = dist + offset;
                        points2[4].X = dist + w; points2[4].Y = dist + h - offset;
                        points2[5].X = dist + w - offset; points2[5].Y = dist + h - 0;
                        points2[6].X = dist + offset; points2[6].Y = dist + h;
                        points2[7].X = dist ; points2[7].Y = dist + h - offset;
                        points2[8].X = points2[0].X; points2[8].Y = points2[0].Y;
                        g.FillPolygon(Brushes.Gray, points2);

                        // Shifting back by dist gives the coloured octagon within (0, 0)–(15, 15),
                        // filled with a diagonal gradient from white to the brush colour.
                        for (int i = 0; i < points2.Length; i++) {
                            points2[i].X -= dist;
                            points2[i].Y -= dist;
                        }
                        Rectangle rt = new Rectangle(0, 0, w, h);
                        System.Drawing.Drawing2D.LinearGradientBrush brush =
                            new System.Drawing.Drawing2D.LinearGradientBrush(rt, Color.White, legend.BrushColor, 
                            System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal);
                        g.FillPolygon(brush, points2);
                        brush.Dispose();

                        // The outline is drawn unless the pen style contains "clear" in any letter
                        // case; the pen has zero width.
                        if (!legend.PenStyle.ToLower().Contains("clear")) {
                            Pen pen2 = new Pen(legend.PenColor, 0);
                            g.DrawPolygon(pen2, points2);
                            pen2.Dispose();
                        }
                    break;
                    case GeoObjTypes.Pnt:
                        int size = 2;
                        // Size 2 gives a 4x4 square at (2+7-2, 2+7-2) = (7, 7), moved by (-2, -2)
                        // to (5, 5), so the point sits near the centre.
                        Rectangle rc = new Rectangle(2 + w / 2 - size, 2 + h / 2 - size, 2 * size, 2 * size);
                        SolidBrush brush3 = new SolidBrush(legend.PointColor);
                        rc.X -= 2;
                        rc.Y -= 2;
                        g.FillRectangle(brush3, rc);
                        brush3.Dispose();
                        break;
                    case GeoObjTypes.Str:
                        // The font size is w - 6 = 9. A gray "A" offset by (1, 2) sits under the
                        // coloured "A" as its shadow.
                        Font font4 = new Font("geogea", w - 6, FontStyle.Bold);
                        SolidBrush brush4 = new SolidBrush(legend.TextColor);
                        StringFormat sf = new StringFormat();
                        sf.Alignment = StringAlignment.Center;
                        g.DrawString("A", font4, Brushes.Gray, new Rectangle(1, 2, w, h), sf);
                        g.DrawString("A", font4, brush4, new Rectangle(0, 0, w, h), sf);                        
                        font4.Dispose();
                        brush4.Dispose();
                        break;
                }
            }
            g.Dispose();
            image.MakeTransparent(Color.Wheat);

            return image;
        }

        /// <summary>
        /// 図面情報ノードの操作メニューを取得する
        /// </summary>
        /// <returns></returns>
        public override ContextMenuStrip GetContentsOperationMenu()
        {
            // The menu is built once and cached. The KML export item is included only if the
            // legend type is polygon at that moment; a later change of legend type does not alter
            // the cached menu.
            if (m_opeMenu == null) {
                bool bIsJp = GIS.IsLangJp;

                m_opeMenu = new ContextMenuStrip();
                GIS.ApplyCtrlFont(m_opeMenu);
                m_opeMenu.Items.Add(bIsJp ? "属性を検索する" : "Search attribute", null, DoAttrSearch);
                if (Layers.GetLayer(ctLayerID).GetLegendByIndex(0).LegendType == GeoObjTypes.Pgn) 
                    m_opeMenu.Items.Add(bIsJp ? "KML形式で保存する" : "Save as kml file", null, SaveAsKmlFile);
            }
            return m_opeMenu;
        }

        /// <summary>
        /// 図面情報ノードをクリック
        /// </summary>
        /// <param name="node"></param>
        /// <param name="e"></param>
        public override void OnContentsMouseClick(MapSourceNode node, MouseEventArgs e)
        {
            MapSourceContentsNode.HitPlaces place = MapSourceContentsNode.HitPlaces.NotHit;
            // The hit test returns the node under the cursor and reports, through place, which
            // part of it was hit.
            MapSourceContentsNode contentsNode = node.ContentsNode.GetHitNode(e.X, e.Y, ref place);
            if (contentsNode == null) return;

            if (place == MapSourceContentsNode.HitPlaces.CheckBox) {
                if (e.Button == MouseButtons.Left) {
                    // Toggling a field's check box shows or hides that attribute layer and redraws
                    // the view; a node with no matching attribute layer only changes its check
                    // state.
                    contentsNode.Checked = !contentsNode.Checked;

                    GeoLayer layer = m_dbfLayers.GetLayer(contentsNode.LayerID);
                    if (layer != null) {
                        layer.Visible = contentsNode.Checked;
                        MapView.ActiveMapView.Redraw();
                    }
                }
            }
            else if (place == MapSourceContentsNode.HitPlaces.NodeLegend ||
                        place == MapSourceContentsNode.HitPlaces.NodeIcon) {
                if (e.Button == MouseButtons.Left) {
                    // Leaf nodes are field nodes, so clicking their legend or icon opens the
                    // legend editor. Nodes with children, the group node, only toggle expansion.
                    if (contentsNode.ChildNodes.Count == 0) {    // 子ノードが無いならば属性凡例
                        GeoLayer layer = m_dbfLayers.GetLayer(contentsNode.LayerID);
                        if (layer == null) return;

                        StdCtrls.LegendPropForm ff = new StdCtrls.LegendPropForm();
                        // The form edits the live layer. A clone taken beforehand is copied back
                        // on cancel, while OK writes the attribute legends to the gmi file through
                        // SaveLegend.
                        GeoLayer dupLayer = layer.Clone();
                        ff.Layer = layer;

                        // 変更をキャンセルした場合は色を元に戻す
                        if (ff.ShowDialog() != DialogResult.OK) layer.Copy(dupLayer);
                        else SaveLegend();

                        ff.Dispose();
                        MapView.ActiveMapView.Redraw();
                    }
                    else {  // 子ノードがある場合は展開を切り替える
                        contentsNode.IsExpand = !contentsNode.IsExpand;
                    }
                }
            }
            else if (place == MapSourceContentsNode.HitPlaces.NodeText) {
                // Clicks on the node text or the action button have no effect.
                return;
             }
            else if (place == MapSourceContentsNode.HitPlaces.ActionButton) {
            }
        }

        public override void OnContentsMouseDoubleClick(MapSourceNode node, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Opens a modeless attribute search window bound to this map and its fixed layer, with the
        /// search control docked into its content panel at child index 0.
        /// </summary>
        private void DoAttrSearch(object sender, EventArgs e)
        {
            Database.AttrSearchFormBase ff = new Database.AttrSearchFormBase();
            Database.AttrSearchCtrl ctrl = new Database.AttrSearchCtrl();
            ctrl.Dock = DockStyle.Fill;
            ctrl.ResultForm = ff;
            ff.TargetMap = this;
            ff.TargetLayerID = ctLayerID;
            ff.ContentsPanel.Width = ctrl.Width;
            ff.ContentsPanel.Controls.Add(ctrl);
            ff.ContentsPanel.Controls.SetChildIndex(ctrl, 0);
            ff.Show(StdCtrls.GrmMainForm.MainForm);
        }

        private void SaveAsKmlFile(object sender, EventArgs e)
        {
            // The KML export dialog is modal, and the using block disposes it when it closes.
            using (DataConvert.KML.KmlExportForm ff = new DataConvert.KML.KmlExportForm()) {
                ff.TargetMap = this;
                ff.TargetLayerID = ctLayerID;
                ff.ShowDialog(StdCtrls.GrmMainForm.MainForm);
            }
        }

        #endregion

        #region 検索処理

        /// <summary>
        /// 検索処理
        /// </summary>
        /// <param name="condition">検索条件</param>
        /// <returns>検索数、-1:検索対象ではない</returns>
        public override int Search(GeoSearchCondition condition)
        {
            // Dispatches on the runtime type of the condition. Each branch appends to the
            // condition's own Results and returns their count, and an unsupported type returns -1.
            // Direction, joint and surface conditions are accepted but return 0.
            GeoSearchPoint pointSearch;

            // 指定位置周辺のオブジェクト検索
            if (condition is GeoSearchPoint) {
                pointSearch = (GeoSearchPoint)condition;

                // A non-positive band falls back to 1. With X = 100, Y = 50 and band 1, the
                // candidate rectangle is [99, 49, 101, 51], given as [x0, y0, x1, y1].
                double band = (pointSearch.Band <= 0) ? 1 : pointSearch.Band;
                double x0 = pointSearch.X - band;
                double x1 = pointSearch.X + band;
                double y0 = pointSearch.Y - band;
                double y1 = pointSearch.Y + band;

                double[] rect = new double[] { x0, y0, x1, y1 };
                // A dist1 of -1 means no nearest object has been found yet; it tracks the single
                // closest candidate outside the containment test, across all storages.
                double dist1 = -1;
                GeoObjID objID1 = null;
                
                ArrayList results = new ArrayList();
                foreach (ShpStorage strg in m_storages) {
                    results.Clear();
                    strg.Search(rect, results);
                    foreach (object obj in results) {
                        GeoObjID objID2 = (GeoObjID)obj;
                        GeoObject geoObj = strg.GetObject(objID2);

                        // ポリゴンの中でチェックする場合
                        if (pointSearch.IsPolygon && (objID2.ObjType == GeoObjTypes.Pgn || objID2.ObjType == GeoObjTypes.Lin)) {
                            // In polygon mode every line or polygon candidate is tested for
                            // containment, and each one that contains the point is added, not just
                            // the nearest.
                            GeoPolyline poly = (GeoPolyline)geoObj;

                            // parity check module
                            int hits = 0;
                            for (int i = 0; i < poly.PartsCount; i++) {

                                // isClockwise convert;
                                bool bReversed = LanvinexMath.IsClockwise(poly.PointCount(i), poly.Points[i]);
                                if (bReversed) LanvinexMath.ReversePoints(poly.PointCount(i),
                                    poly.Points[i]);
                                // Parts that return 1 count as hits, and an odd total means the
                                // point is inside. A point inside an outer ring and one hole gives
                                // 2 hits and is rejected.
                                if (LanvinexMath.IsPointInsideArea(pointSearch.X,
                                    pointSearch.Y, poly.PointCount(i), poly.Points[i]) == 1)
                                    hits++;
                                if(bReversed) LanvinexMath.ReversePoints(poly.PointCount(i),
                                    poly.Points[i]);
                            }

                            if(hits % 2 == 1)
                                pointSearch.Results.Add(objID2);    // 奇数個のラインを跨げば点は領域内（ジョルダンの曲線定理）
                        }
                        else {
                            // All other candidates compete on distance. Only a strictly smaller
                            // distance replaces the current best, so a tie keeps the candidate
                            // found first.
                            double dist = geoObj.DistanceFrom(pointSearch.X, pointSearch.Y);
                            if (dist1 < 0 || dist < dist1) {
                                dist1 = dist;
                                objID1 = objID2;
                            }
                        }
                    }
                }
                // At most one nearest object is added, and only after all storages have been
                // scanned.
                if(dist1 >= 0) pointSearch.Results.Add(objID1);
                return pointSearch.Results.Count;
            }

            // 指定矩形内のオブジェクト検索
            else if (condition is GeoSearchBoundsRect) {
                GeoSearchBoundsRect boundsSearch = (GeoSearchBoundsRect)condition;

                // ポイント指定矩形はまずポイントで検索
                double band = (boundsSearch.Band <= 0) ? 1 : boundsSearch.Band;
                // The band rectangle only narrows the candidates. An object is kept when its
                // bounding box contains the exact point, so with bounds [0, 0, 10, 10] the point
                // (10, 5) matches and (10.5, 5) does not.
                double x0 = boundsSearch.X - band;
                double x1 = boundsSearch.X + band;
                double y0 = boundsSearch.Y - band;
                double y1 = boundsSearch.Y + band;
                double[] rect = new double[] { x0, y0, x1, y1 };

                ArrayList results = new ArrayList();
                foreach (ShpStorage strg in m_storages) {
                    results.Clear();
                    strg.Search(rect, results);
                    foreach (object obj in results) {
                        GeoObjID objID = (GeoObjID)obj;
                        GeoObject geoObj = strg.GetObject(objID);

                        double[] bounds = geoObj.Bounds;
                        if ((bounds[0] <= boundsSearch.X && boundsSearch.X <= bounds[2] &&
                            bounds[1] <= boundsSearch.Y && boundsSearch.Y <= bounds[3]))
                            boundsSearch.Results.Add(objID);
                            
                    }
                }
                return boundsSearch.Results.Count;
            }
            
            // 指定レイヤのオブジェクト検索
            else if (condition is GeoSearchLayer) {
                GeoSearchLayer layerSearch = (GeoSearchLayer)condition;

                ArrayList results = new ArrayList();
                foreach (ShpStorage strg in m_storages) {
                    results.Clear();
                    // The overload without a rectangle returns every object of the storage.
                    strg.Search(results);
                    foreach (object obj in results) {
                        GeoObjID objID = (GeoObjID)obj;
                        GeoObject geoObj = strg.GetObject(objID);

                        layerSearch.Results.Add(objID);
                    }
                }
                return layerSearch.Results.Count;
            }
            
            // 指定矩形・多角形内のオブジェクト検索
            // [注意]現在は外接四角内オブジェクト検索
            else if (condition is GeoSearchRect) {
                GeoSearchRect rectSearch = (GeoSearchRect)condition;

                ArrayList results = new ArrayList();
                // Candidates come from the rectangle index and are then filtered by HitTestInRect
                // under the condition's Boundary rule.
                double[] rect = new double[] { rectSearch.XS, rectSearch.YS, rectSearch.XE, rectSearch.YE };
                foreach (ShpStorage strg in m_storages) {
                    results.Clear();
                    strg.Search(rect, results);
                    foreach (object obj in results) {
                        GeoObjID objID = (GeoObjID)obj;
                        GeoObject geoObj = strg.GetObject(objID);

                        if (!geoObj.HitTestInRect(rectSearch.Boundary, rect)) continue;
                        rectSearch.Results.Add(objID);
                    }
                }
                return rectSearch.Results.Count;

            }

            // 指定矩形・多角形内のオブジェクト検索
            else if (condition is GeoSearchArea) {
                GeoSearchArea pointsArea = (GeoSearchArea)condition;

                // Points arrive as a flat list x0, y0, x1, y1, ...; the vertex count is Length /
                // 2, and the ring is made counterclockwise before use.
                double[] points = new double[pointsArea.Points.Count];
                pointsArea.Points.CopyTo(points);
                if (LanvinexMath.IsClockwise(points.Length / 2, points))
                    LanvinexMath.ReversePoints(points.Length / 2, points);

                // まずは外接四角で絞る
                double x0 = points[0];
                // The bounding box starts at the first vertex and grows over the rest. The
                // vertices (1, 5), (4, 2) and (3, 8) give [1, 2, 4, 8].
                double y0 = points[1];
                double x1 = points[0];
                double y1 = points[1];
                for (int i = 1; i < points.Length / 2; i++) {
                    x0 = Math.Min(x0, points[2 * i + 0]);
                    y0 = Math.Min(y0, points[2 * i + 1]);
                    x1 = Math.Max(x1, points[2 * i + 0]);
                    y1 = Math.Max(y1, points[2 * i + 1]);
                }
                double[] rect = new double[] { x0, y0, x1, y1 };
                ArrayList results = new ArrayList();

                foreach (ShpStorage strg in m_storages) {
                    results.Clear();
                    strg.Search(rect, results);
                    foreach (object obj in results) {
                        GeoObjID objID = (GeoObjID)obj;
                        GeoObject geoObj = strg.GetObject(objID);

                        // A candidate from the bounding box is kept only if HitTestInArea accepts
                        // it for the condition's Boundary rule and the polygon.
                        if (!geoObj.HitTestInArea(pointsArea.Boundary, points.Length / 2, points))
                                continue;
                        pointsArea.Results.Add(objID);
                    }
                }

                return pointsArea.Results.Count;
            }
            // 指定円内のオブジェクト検索
            else if (condition is GeoSearchCircle) {
                GeoSearchCircle cirSearch = (GeoSearchCircle)condition;

                // 周辺を10度単位で36点で分割
                double[] points = new double[36 * 2 + 2];
                // 37 vertices at 0, 10, ..., 360 degrees are stored, the last repeating the first
                // so the ring is closed; the array holds 74 values.
                for (int i = 0; i <= 36; i++) {
                    // With centre (0, 0) and radius 10, i = 9 gives 90 degrees and the vertex (0,
                    // 10), up to rounding.
                    double rad = i * 10 * Math.PI / 180;
                    points[2 * i + 0] = cirSearch.X + cirSearch.Radius * Math.Cos(rad);
                    points[2 * i + 1] = cirSearch.Y + cirSearch.Radius * Math.Sin(rad);
                }

                // まずは外接矩形で絞る
                double x0 = points[0];
                // The bounding box is built the same way as for areas; for a circle it is the
                // square spanning the centre ± radius.
                double y0 = points[1];
                double x1 = points[0];
                double y1 = points[1];
                for (int i = 1; i < points.Length / 2; i++) {
                    x0 = Math.Min(x0, points[2 * i + 0]);
                    y0 = Math.Min(y0, points[2 * i + 1]);
                    x1 = Math.Max(x1, points[2 * i + 0]);
                    y1 = Math.Max(y1, points[2 * i + 1]);
                }
                double[] rect = new double[] { x0, y0, x1, y1 };
                ArrayList results = new ArrayList();

                foreach (ShpStorage strg in m_storages) {
                    results.Clear();
                    strg.Search(rect, results);
                    foreach (object obj in results) {
                        GeoObjID objID = (GeoObjID)obj;
                        GeoObject geoObj = strg.GetObject(objID);

                        if (!geoObj.HitTestInArea(cirSearch.Boundary, points.Length / 2, points))
                                continue;
                        cirSearch.Results.Add(objID);
                    }
                }
                return cirSearch.Results.Count;
            }
            
            // 指定位置にスナップしながら所属しているオブジェクトを検索
            else if (condition is GeoSearchSnap) { 
                GeoSearchSnap snapSearch = (GeoSearchSnap)condition;
                double band = (snapSearch.Band <= 0) ? 1 : snapSearch.Band;
                double[] rect = new double[] { snapSearch.X - band, snapSearch.Y - band,
                    snapSearch.X + band, snapSearch.Y + band };

                // SnappedDist starts at band, so only vertices or objects strictly closer than
                // band can snap. If none does, SnappedObjID stays null and no result is added.
                snapSearch.SnappedDist = band;
                snapSearch.SnappedObjID = null;
                
                ArrayList results = new ArrayList();
                foreach (ShpStorage strg in m_storages) {
                    results.Clear();
                    strg.Search(rect, results);
                    foreach (object obj in results) {
                        GeoObjID objID = (GeoObjID)obj;
                        GeoObject geoObj = strg.GetObject(objID);

                        // Candidates that no longer resolve to an object are skipped.
                        if (geoObj == null) continue;
                        
                        // ポリラインの場合点ごとに判断
                        if (objID.ObjType == GeoObjTypes.Pgn || objID.ObjType == GeoObjTypes.Lin) {
                            GeoPolyline poly = (GeoPolyline)geoObj;
                            // Lines and polygons snap only to their vertices, never to points
                            // along a segment; every vertex of every part is compared.
                            for (int part = 0; part < poly.PartsCount; part++) {
                                int ptsCount = poly.PointCount(part);
                                double[] points = poly.Points[part];

                                for (int i = 0; i < ptsCount; i++) {
                                    double dx = points[2 * i + 0] - snapSearch.X;
                                    double dy = points[2 * i + 1] - snapSearch.Y;
                                    // Euclidean distance: a vertex at (3, 4) is 5 away from the
                                    // point (0, 0) and snaps if band is greater than 5.
                                    double distance = Math.Sqrt(dx * dx + dy * dy);
                                    if (distance < snapSearch.SnappedDist) {
                                        snapSearch.SnappedX = points[2 * i + 0];
                                        snapSearch.SnappedY = points[2 * i + 1];
                                        snapSearch.SnappedDist = distance;
                                        snapSearch.SnappedObjID = objID;
                                    }
                                }
                            }
                        }
                        // それ以外は中心点で判断
                        else {
                            // Other objects snap to their own X and Y when DistanceFrom is smaller
                            // than the best distance so far.
                            double distance = geoObj.DistanceFrom(snapSearch.X, snapSearch.Y);
                            if (distance < snapSearch.SnappedDist) {
                                snapSearch.SnappedX = geoObj.X;
                                snapSearch.SnappedY = geoObj.Y;
                                snapSearch.SnappedDist = distance;
                                snapSearch.SnappedObjID = objID;
                            }
                        }
                    }
                }
                // The best match over all storages becomes the single result.
                if(snapSearch.SnappedObjID != null) snapSearch.Results.Add(snapSearch.SnappedObjID);
                return snapSearch.Results.Count;
            }
            // とりあえずここまで
            else if (condition is GeoSearchDirection) {
                return 0;
            }
            else if (condition is GeoSearchJoint) {
                return 0;
            }
            else if (condition is GeoSearchSurface) {
                return 0;
            }
            else if (condition is GeoSearchTile) {
                // Tile search returns storage names, not object IDs, for every storage whose
                // bounds contain the point.
                GeoSearchTile tileSearch = (GeoSearchTile)condition;
                double x = tileSearch.X;
                double y = tileSearch.Y;

                foreach (ShpStorage strg in m_storages) {
                    if (LanvinexMath.HitTest(strg.Bounds, x, y))
                        tileSearch.Results.Add(strg.StorageName);
                }

                return tileSearch.Results.Count;
            }
            // 属性検索
            else if (condition is GeoSearchAttr) {
                GeoSearchAttr attrSearch = (GeoSearchAttr)condition;

                if (m_storages.Count > 0) {
                    foreach (ShpStorage strg in m_storages) {
                        if (attrSearch.Aborted) break;

                        // Each storage's dbf is loaded into a table, and storages with no table or
                        // no rows are skipped. Aborted stops the loop before the next storage.
                        DataTable table = strg.CreateDataTableFromDbf();
                        if (table == null || table.Rows.Count == 0) continue;

                        // とりあえずクローンでテーブル作る。スキーマだけあれば十分
                        if (attrSearch.ResultTable == null)
                            attrSearch.ResultTable = table.Clone();

                        // ResultTable is cloned, schema only, from the first non-empty table, and
                        // rows from every storage are then added by value. One GeoObjID carrying
                        // the layer's legend type and the StorageID is reused per storage, and
                        // each result gets its own clone.
                        GeoObjID objID = new GeoObjID(Layers.GetLayer(ctLayerID).GetLegendByIndex(0).LegendType, strg.StorageID, 0);
                        // An empty query visits every row; otherwise only the rows matching the
                        // DataTable.Select filter expression are visited.
                        DataRow[] rows = (attrSearch.Query != "") ? table.Select(attrSearch.Query) : null;
                        int n = (rows != null) ? rows.Length : table.Rows.Count;

                        for (int i = 0; i < n; i++) {
                            DataRow row = (rows != null) ? rows[i] : table.Rows[i];
                            // The row's ObjID column holds the record index. It is replaced by the
                            // 64-bit ID before the row is copied, so ResultTable rows carry that
                            // ID, not the plain index.
                            objID.Index = Convert.ToInt32(row["ObjID"]);
                            row["ObjID"] = objID.ID64;
                            attrSearch.Results.Add(objID.Clone());
                            attrSearch.ResultTable.Rows.Add(row.ItemArray);

                            // 一杯になりすぎた場合の処理
                            if (attrSearch.LimitCount > 0 && attrSearch.Results.Count >= attrSearch.LimitCount) {
                                // When LimitCount is reached with notification on, the user can
                                // abort. Aborting stops this storage and, through Aborted, the
                                // ones after it. Continuing switches off both the limit and
                                // further notices. With notification off, the search stops at the
                                // limit.
                                if (attrSearch.ShowLimitNotify) {
                                    Database.TooManyResultNotifyForm ff = new Database.TooManyResultNotifyForm();
                                    if (ff.ShowDialog(StdCtrls.GrmMainForm.MainForm) == DialogResult.Abort) {
                                        ff.Dispose();
                                        attrSearch.Aborted = true;
                                        break;
                                    }
                                    ff.Dispose();
                                    attrSearch.Aborted = false;
                                    attrSearch.ShowLimitNotify = false;
                                    attrSearch.LimitCount = 0;
                                }
                                else {
                                    attrSearch.Aborted = true;
                                    break;
                                }
                            }

                            // 処理状態の通知(あまり頻繁でも、遅い接続だと問題なので100件おきに送る)
                            if (i % 100 == 0)
                                StdCtrls.GrmMainForm.MainForm.DoProgress(this, i + 1, n,
                                    "属性を検索しています...");
                        }
                        // The table is released after its rows have been copied into ResultTable.
                        // Progress was reported on rows 0, 100, 200, ..., shown as 1, 101, 201 of
                        // n.
                        table.Dispose();
                    }
                }
                return attrSearch.Results.Count;
            }
            return -1;
        }

        /// <summary>
        /// shapeファイルから属性情報テーブルを作成する
        /// </summary>
        /// <param name="isColumnOnly">列情報のみを返す場合はtrue</param>
        /// <returns></returns>
        public override DataTable GetAttributeTable(bool isColumnOnly)
        {
            // Only the first storage is consulted. Column-only mode returns its schema table;
            // otherwise a table filled from its dbf is returned. With no storage the result is
            // null.
            if (m_storages.Count > 0) {
                if (isColumnOnly)
                    return m_storages[0].GetAttributeTable();
                else
                    return m_storages[0].CreateDataTableFromDbf();
            }
            return null;
        }

        #endregion

        #region 地物更新処理

        /// <summary>
        /// 地物を編集状態にする
        /// </summary>
        public override void EditEntity()
        {
            // Editing is delegated to the active view by installing an edit operation handler on
            // it.
            MapView.ActiveMapView.EventHandler = new Commands.Edit.EditOperationHandler();
        }

        /// <summary>
        /// 地物を削除
        /// </summary>
        public override void DeleteEntity()
        {
            // Only the objects in the SELECT buffer are deleted, all after a single NewTransaction
            // call, and the buffer is emptied afterwards.
            if (this.SelectBuffers.Exists("SELECT")) {
                SelectBuffer buff = this.SelectBuffers["SELECT"];

                NewTransaction();
                foreach (GeoObjID objID in buff.Items)
                    DeleteGeoObject(objID);
                buff.Items.Clear();
            }
        }

        /// <summary>
        /// トランザクションを逆に
        /// </summary>
        /// <param name="tr"></param>
        protected override void UndoTransaction(GeoTransaction tr)
        {
            // Undo and redo go to the storage whose StorageID matches the transaction's object,
            // and listeners are then told that object changed. A transaction for an unknown
            // storage does nothing.
            foreach (ShpStorage strg in m_storages) {
                if (tr.ObjID.StorageID == strg.StorageID) {
                    strg.Undo(tr);
                    this.MapSourceDataChanged(tr.ObjID);
                    break;
                }
            }
        }

        /// <summary>
        /// トランザクションを再実行
        /// </summary>
        /// <param name="tr"></param>
        protected override void RedoTransaction(GeoTransaction tr)
        {
            foreach (ShpStorage strg in m_storages) {
                if (tr.ObjID.StorageID == strg.StorageID) {
                    strg.Redo(tr);
                    this.MapSourceDataChanged(tr.ObjID);
                    break;
                }
            }
        }

        #endregion

        #region 保存処理

        /// <summary>
        /// 新規保存時にUIで名前を指定するケース
        /// </summary>
        /// <returns>DialogResult.OKで成功</returns>
        public override DialogResult SaveUI()
        {
            // A new file proposes MapName; an existing one starts in its own folder with its file
            // name. A Save result below zero turns OK into Cancel.
            SaveFileDialog ff = new SaveFileDialog();
            if (MapState.IsNewFile) ff.FileName = MapName;
            else {
                ff.InitialDirectory = Path.GetDirectoryName(MapFile);
                ff.FileName = Path.GetFileName(MapFile);
            }

            bool bIsJp = GIS.IsLangJp;
            ff.Filter = (bIsJp) ? "shapeファイル(*.shp)|*.shp" : "shape file(*.shp)|*.shp";
            DialogResult dr = ff.ShowDialog();
            if (dr == DialogResult.OK) {
                if (Save(ff.FileName) < 0) dr = DialogResult.Cancel;
            }
            ff.Dispose();
            return dr;
        }

        /// <summary>
        /// shapeファイルに保存する
        /// </summary>
        /// <param name="filename">保存ファイルパス</param>
        /// <returns>0:成功 -1:失敗</returns>
        public override int Save(string filename)
        {
            // With exactly one storage, the data go to the chosen path, a new map takes that path
            // and name, and a gmi file with the current coordinate system is created if none
            // exists. With several storages, each one saves with a null path. In every case the
            // undo history is cleared and the map is marked unedited and not new.
            if (m_storages.Count == 1) {
                ShpStorage strg = m_storages[0];
                strg.Save(filename);
                if (MapState.IsNewFile) {
                    MapName = Path.GetFileNameWithoutExtension(filename);
                    MapFile = filename;
                }
                // An existing gmi file is left untouched, so its legends and home view are kept.
                if(!GmiFile.IsExistGmiFile(filename)) {
                    GmiFile gmi = new GmiFile(filename);
                    gmi.MapCoord = MapCoord;
                    gmi.MapName = Path.GetFileNameWithoutExtension(filename);
                    gmi.Save(filename);
                }
            }
            else if (m_storages.Count > 1) {
                foreach (ShpStorage strg in m_storages) {
                    strg.Save(null);
                }
            }
            Transactions.Clear();

            MapState.IsEdited = false;
            MapState.IsNewFile = false;
            return 0;
        }

        #endregion

        #region 地物操作

        /// <summary>
        /// 地物を取得で引数objIDが主。この地物からオブジェクトIDを探す。
        /// </summary>
        /// <param name="objID"></param>
        /// <returns></returns>
        public override GeoObject GetGeoObject(GeoObjID objID)
        {
            // The object is looked up only in the storage named by the ID's StorageID; if none
            // matches, the result is null.
            foreach (ShpStorage strg in m_storages) {
                if (objID.StorageID == strg.StorageID)
                    return strg.GetObject(objID);
            }
            return null;
        }

        /// <summary>
        /// 地物を追加する
        /// </summary>
        /// <param name="geoObject"></param>
        /// <returns></returns>
        public override GeoObjID AddGeoObject(GeoObject geoObject)
        {
            // The object always goes into the first storage, since the loop returns on its first
            // pass. With no storage or a failed insert the result is null. The storage fills the
            // transaction, and its ObjID becomes the returned ID.
            foreach (ShpStorage strg in m_storages) {
                GeoObjID objID = new GeoObjID();
                GeoTransaction tr = new GeoTransaction();
                if(strg.InsertObject(geoObject, tr) < 0)
                    return null;
                Transactions.AddTransaction(tr);
                MapState.IsEdited = true;
                this.MapSourceDataChanged(tr.ObjID);
                return tr.ObjID;
            }
            return null;
        }

        /// <summary>
        /// 地物を削除する
        /// </summary>
        /// <param name="objID"></param>
        /// <returns></returns>
        public override int DeleteGeoObject(GeoObjID objID)
        {
            foreach (ShpStorage strg in m_storages) {
                if (objID.StorageID == strg.StorageID) {
                    // Each change gets its own transaction, which is recorded for undo; the map is
                    // then marked edited and listeners are notified. -1 reports a failed storage
                    // call or an unknown StorageID, and 0 reports success.
                    GeoTransaction transaction = new GeoTransaction();
                    if (strg.DeleteObject(objID, transaction) < 0)
                        return -1;
                    Transactions.AddTransaction(transaction);
                    MapState.IsEdited = true;
                    this.MapSourceDataChanged(objID);
                    return 0;
                }
            }
            return -1;
        }

        /// <summary>
        /// 地物を更新する
        /// </summary>
        /// <param name="objID">オブジェクトのID</param>
        /// <param name="geoObject">更新する地物</param>
        /// <returns></returns>
        public override int UpdateGeoObject(GeoObjID objID, GeoObject geoObject)
        {
            foreach (ShpStorage strg in m_storages) {
                if (objID.StorageID == strg.StorageID) {
                    // Routing and recording follow DeleteGeoObject: the matching storage updates
                    // the object under a new transaction.
                    GeoTransaction transaction = new GeoTransaction();
                    if(strg.UpdateObject(objID, geoObject, transaction) < 0)
                        return -1;
                    Transactions.AddTransaction(transaction);
                    MapState.IsEdited = true;
                    this.MapSourceDataChanged(objID);
                    return 0;
                }
            }
            return -1;
        }

        #endregion
    }
}
