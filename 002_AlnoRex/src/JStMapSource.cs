/*
 * Serves a map stored as a folder of entity storage files to the viewer, the legend pane and the
 * spatial searches. Open reads a base time tick from the .msd set file and opens each entity file
 * in the Entities folder. It keys each storage by its StorageID in a table and registers the
 * storage's bounding rectangle in a mesh tree. Drawing and searches first ask that tree which
 * storages overlap a rectangle, then ask those storages for object IDs per layer, often through a
 * shared scratch list, and a theme table read from ThemeDef.xml can replace a search's layer list.
 * Open must run first, since it creates the theme table, fills the storages and sets the map
 * bounds the walking searches stop at. The legend pane methods build, lay out and handle clicks on
 * a node tree mirroring the layer hierarchy, while single-object add, delete and Save only assert
 * and return -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Diagnostics;

using AlnoRex.DataConvert.ZaldaVio;
using AlnoRex.Properties;

namespace AlnoRex
{
    /// <summary>
    /// JStMapSource は JSt 形式の地図データファイルを扱うソースクラスです。
    /// </summary>
    [CLSCompliant(true)]
    public class JStMapSource : MapSource
    {
        /// <summary>
        /// Directory holding the .msd file, set by Open. The Entities folder, ThemeDef.xml and the
        /// Pictures folder used for drawing are all resolved beneath it with a backslash separator.
        /// </summary>
        private string m_rootPath = "";
        /// <summary>
        /// Open storages keyed by StorageID. Lookups driven by mesh-tree results cast the long ID
        /// to short first: a Hashtable matches boxed keys with Equals, and a boxed long never
        /// equals a boxed value of another type, so the lookup key type has to match the type Open
        /// stored.
        /// </summary>
        private Hashtable m_storages = new Hashtable();
        /// <summary>
        /// Spatial index of storage bounding rectangles, one per storage opened by Open, tagged
        /// with its StorageID. Its own extent spans the whole double range, so any storage
        /// rectangle fits. Search(rect, list) fills list with the IDs whose rectangles meet rect
        /// and returns a count; callers treat zero or less as nothing to do.
        /// </summary>
        private GeoBDSearch m_meshTree = new GeoBDSearch( double.MinValue, double.MinValue, double.MaxValue, double.MaxValue );
        /// <summary>
        /// Scratch ID list reused by drawing and by the area, direction, horizontal and joint
        /// searches, each clearing it before filling. None of those may run while another is still
        /// enumerating it, because ArrayList enumeration throws InvalidOperationException once the
        /// list changes.
        /// </summary>
        private ArrayList m_searchBuffer = new ArrayList();

        /// <summary>
        /// テーマ情報
        /// </summary>
        private GeoThemes m_themes = null;

        /// <summary>
        /// JStMapSourceオブジェクトを初期化します。
        /// </summary>
        public JStMapSource() { }

        /// <summary>
        /// 地図ファイルを読み込みます。
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public override int Open(string filename, MapOpenOptions options)
        {
            // 情報ファイルは読み込ませない
            if (Path.GetExtension(filename).ToLower() != ".msd")
            {
                // Only the map set file itself may be opened; any other extension fails with a
                // message in the UI language. The extension is lowercased first, so .MSD is
                // accepted too.
                LastError = GIS.IsLangJp ? 
                    "この形式のファイルをロードすることはできません。" : 
                    "Unable to load file of this type.";
                // -1 reports failure; apart from LastError nothing has been read or changed.
                return -1;
            }

            // Base time tick handed to every storage; it stays 0 when the set file can't be read
            // successfully.
            long tick = 0;

            // Pinned comes from the global pinned list, and Close writes it back, so a map closed
            // while pinned comes back pinned when opened again.
            this.Pinned = GIS.PinnedMaps.Contains(filename);
            this.MapFile = filename;
            this.MapName = Path.GetFileNameWithoutExtension(filename);

            JStMapSetFileV3 mapsetFile = new JStMapSetFileV3();
            BinaryReader br = new BinaryReader(File.OpenRead(filename));
            tick = 0;
            // Read returning 0 means success; only then does the set file's origin time become the
            // base tick.
            if (mapsetFile.Read(br) == 0)
                tick = mapsetFile.m_originTime;

            br.Close();

            this.m_rootPath = Path.GetDirectoryName(filename);
            string rootFolder = this.m_rootPath + "\\Entities";
            // Directory.GetFiles throws DirectoryNotFoundException when the Entities folder is
            // missing.
            string[] entitiesFiles = Directory.GetFiles(rootFolder, "*.ent");
            // .ent files are preferred; .img files are used only when no .ent file exists, so the
            // two kinds are never mixed.
            if (entitiesFiles.Length == 0)
                entitiesFiles = Directory.GetFiles(rootFolder, "*.img");

            // A fresh theme table replaces any earlier one and stays empty when ThemeDef.xml is
            // absent.
            m_themes = new GeoThemes();
            if (File.Exists(m_rootPath + "\\ThemeDef.xml"))
                m_themes.Read(m_rootPath + "\\ThemeDef.xml");

            m_storages.Clear();
            foreach (string fullPath in entitiesFiles)
            {
                JStStorage storage = new JStStorage();
                // Open returning 0 means success; a storage that fails to open is skipped and adds
                // nothing to bounds, mesh tree, layers or table.
                if (storage.Open(fullPath) == 0)
                {
                    // Every storage receives the same base tick read from the set file.
                    storage.BaseTimeTick = tick;

                    double[] rct2 = storage.Bounds;
                    // m_storages.Count is read before the Add below, so it is 0 exactly for the
                    // first storage that opens; that rectangle is cloned so the storage's own
                    // Bounds array is never the one widened. Later rectangles widen the union.
                    // Example: [0,0,10,10] then [5,-5,20,8] gives [0,-5,20,10].
                    this.m_mapBounds = (m_storages.Count == 0) ? ((double[])rct2.Clone()) : LanvinexMath.JoinRect(m_mapBounds, rct2);
                    // The rectangle is indexed under the StorageID so drawing and searching can
                    // map an area back to table keys.
                    m_meshTree.Insert(rct2, storage.StorageID);

                    // Each storage adds its default layers into the shared layer set m_layers,
                    // given the root path.
                    storage.CreateDefaultLayers(m_rootPath, m_layers);

                    // Hashtable.Add throws ArgumentException if two entity files report the same
                    // StorageID.
                    m_storages.Add(storage.StorageID, storage);
                }
            }

            // ホームビューが設定されていない場合のみ再計算する（レイヤ編集直後に地図に写像されなくなるケースへの対処）
            if (m_homeView.X == 0 && m_homeView.Y == 0)
            {
                // マップビューの領域をマップ全体にあわせる
                m_homeView.X = (m_mapBounds[0] + m_mapBounds[2]) * 0.5;
                m_homeView.Y = (m_mapBounds[1] + m_mapBounds[3]) * 0.5;
                // Scale is fixed at 10000 rather than fitted to the bounds. Example: bounds
                // [0,-5,20,10] centre the home view at (10, 2.5).
                m_homeView.Scale = 10000;
            }

            // 成功を報告する
            return 0;
        }

        /// <summary>
        /// 指定されたストレージを必要な時点でロードします。
        /// </summary>
        /// <param name="storageID"></param>
        private void PrepareStorage(short storageID)
        {
        }

        /// <summary>
        /// 地図ファイルを閉じます。
        /// </summary>
        public override void Close()
        {
            // Mirrors Pinned into the global list: added when pinned and absent, removed when
            // unpinned and present, so no duplicate entry is added here.
            if (this.Pinned && !GIS.PinnedMaps.Contains(this.MapFile))
            {
                GIS.PinnedMaps.Add(this.MapFile);
            }
            else if (!this.Pinned && GIS.PinnedMaps.Contains(this.MapFile))
            {
                GIS.PinnedMaps.Remove(this.MapFile);
            }

            // Each storage is closed before the table is emptied; the mesh tree and layer set are
            // left as they are.
            IDictionaryEnumerator iter = m_storages.GetEnumerator();
            while (iter.MoveNext())
            {
                ((JStStorage)iter.Value).Close();
            }
            m_storages.Clear();
        }

        /// <summary>
        /// 各JStStorageオブジェクトにレイヤー定義ファイルを再読込みさせます。
        /// </summary>
        /// <returns></returns>
        public bool ReloadDefFiles()
        {
            // Only the first non-null storage in table enumeration order rebuilds the default
            // layers, and break stops after it; all storages write into the same m_layers.
            foreach (JStStorage storage in m_storages.Values)
            {
                if (storage != null)
                {
                    storage.CreateDefaultLayers(m_rootPath, m_layers);
                    break;
                }
            }
            // Themes are reread into the existing table, which Open must have created.
            if (File.Exists(m_rootPath + "\\ThemeDef.xml"))
                m_themes.Read(m_rootPath + "\\ThemeDef.xml");

            return true;
        }

        /// <summary>
        /// 地図領域を更新します。
        /// </summary>
        public void UpdateMapBounds()
        {    
            // Recomputes the union of all storage rectangles; with no storages the loop never runs
            // and m_mapBounds keeps its old value.
            IDictionaryEnumerator iter = m_storages.GetEnumerator();
            bool first = true;
            while (iter.MoveNext())
            {
                JStStorage storage = (JStStorage)iter.Value;
                if (first)
                {
                    // A copy: JoinRect widens its first array in place.
                    this.m_mapBounds = (double[])storage.Bounds.Clone();
                    first = false;
                }
                else
                {
                    this.m_mapBounds = LanvinexMath.JoinRect(m_mapBounds, storage.Bounds);
                }
            }
        }

        /// <summary>
        /// すべてのストレージのデータ領域を調べて、
        /// すべてを含む矩形を求めます。
        /// </summary>
        /// <returns>すべてのデータを含む矩形。[0]最小Ｘ値、[1]最小Ｙ値、[2]最大Ｘ値、[3]最大Ｙ値。</returns>
        public double[] GetDataBounds()
        {
            // Unlike UpdateMapBounds this joins each storage's DataBounds and leaves m_mapBounds
            // untouched.
            IDictionaryEnumerator iter = m_storages.GetEnumerator();
            // Starts from an inverted rectangle, minimums at MaxValue and maximums at MinValue, so
            // the first join takes the storage's values. With no storages this inverted rectangle
            // is returned as is, recognisable by min greater than max.
            double[] bnds = new double[] { double.MaxValue, double.MaxValue, double.MinValue, double.MinValue };
            while (iter.MoveNext())
            {
                JStStorage storage = (JStStorage)iter.Value;
                bnds = LanvinexMath.JoinRect(bnds, storage.DataBounds);
            }
            return bnds;
        }

        /// <summary>
        /// 地図を描画します。
        /// </summary>
        /// <param name="renderer">描画処理に使用するMapRendererオブジェクト</param>
        /// <param name="g">描画先Graphics</param>
        /// <param name="drawBounds">描画領域</param>
        public override void Draw(MapRenderer renderer, Graphics g, double[] drawBounds)
        {
            // One parameter object serves every layer and is disposed once at the end; only Legend
            // and the two flags change per pass. Symbols come from the layer set's symbol root and
            // images from the Pictures folder under the map root.
            MapRenderer.DrawParams prms = new MapRenderer.DrawParams();
            prms.SymbolPath = m_layers.SymbolRootPath;
            prms.ImagePath = m_rootPath + "\\Pictures";

            ArrayList drawOrders = m_layers.DrawOrders;
            Hashtable drawnSymbolNames = new Hashtable();

            // Layers go in DrawOrders sequence; a layer that is missing, disabled, hidden or has
            // no legend at the current view scale is skipped, so a layer can show at one zoom and
            // vanish at another.
            foreach (int layerID in drawOrders)
            {
                GeoLayer layer = m_layers.GetLayer(layerID);
                if (layer == null || !layer.Enable || !layer.Visible)
                    continue;
                GeoLegend legend = layer.GetLegend(renderer.ViewArea.Scale);
                if (legend == null)
                    continue;

                prms.Legend = legend;
                prms.DrawFirst = true;
                prms.DrawDual = false;
                // First pass for every drawable layer, with DrawDual false.
                this.Draw(layerID, renderer.ViewArea.Time, renderer, prms, drawBounds);

                // Pen styles Dual and JRLine, matched exactly and case-sensitively, get a second
                // full pass over the same objects with DrawDual true.
                if (prms.Legend.PenStyle == "Dual" || prms.Legend.PenStyle == "JRLine")
                {
                    prms.DrawFirst = true;
                    prms.DrawDual = true;
                    this.Draw(layerID, renderer.ViewArea.Time, renderer, prms, drawBounds);
                }
            }

            prms.Dispose();
        }

        /// <summary>
        /// 地図を描画します。
        /// </summary>
        /// <param name="layerID">描画を行うレイヤーのID番号</param>
        /// <param name="time">描画時刻</param>
        /// <param name="renderer">描画処理に使用するMapRendererオブジェクト</param>
        /// <param name="prms">描画パラメータ</param>
        /// <param name="drawBounds">描画領域</param>
        private void Draw(int layerID, DateTime time, MapRenderer renderer, MapRenderer.DrawParams prms, double[] drawBounds)
        {
            // ２次元メッシュの検索
            ArrayList nearIDs = new ArrayList();
            // Storages whose rectangles meet drawBounds; with none, this pass draws nothing.
            if (m_meshTree.Search(drawBounds, nearIDs) <= 0)
                return;

            // 描画時刻をティック値で取得
            long tickTime = TimeUtil.TimeToTick(time);

            // 該当メッシュ内のデータを描画する
            foreach (long storageID in nearIDs)
            {
                // The long ID from the mesh tree is cast to short to match the table's key type.
                if (m_storages[(short)storageID] == null)
                    this.PrepareStorage((short)storageID);
                // Cleared per storage, so the buffer holds only this storage's hits for the layer.
                m_searchBuffer.Clear();
                ((JStStorage)m_storages[(short)storageID]).SearchRect(layerID, drawBounds, m_searchBuffer);

                if (m_searchBuffer.Count <= 0)
                    continue;

                foreach (GeoObjID id in m_searchBuffer)
                {
                    GeoObject go = ((JStStorage)m_storages[(short)storageID]).GetObject(id);
                    // Objects the storage can't return, or that don't exist at the view's tick,
                    // are skipped.
                    if (go == null || !go.HitTestInTime(tickTime))
                        continue;	// 指定時刻にヒットしない要素は描かない
                    // A false return ends this pass at once, including the remaining storages; the
                    // public Draw still goes on to the dual pass and the next layer.
                    if (!renderer.DrawGeoObject(prms, go))
                        return;		// 描画中断指示
                }
            }
        }

        /// <summary>
        /// 凡例一覧ペインに表示できる形で凡例情報を作成します。
        /// </summary>
        /// <returns></returns>
        public override MapSourceNode CreateContentsNode()
        {
            // The root node starts checked and carries this map's ID and name; its contents
            // subtree mirrors the layer tree under Layers.Root, using the active map view's scale.
            MapSourceNode node = new MapSourceNode();
            node.Checked = true;
            node.MapID = this.MapID;
            node.Text = this.MapName;

            this.AddLayerToTreeView(node.ContentsNode, this.Layers.Root, MapView.ActiveMapView.ViewArea.Scale);
            // Group checks are derived only after the whole tree has been built.
            UpdateCheckStates(node.ContentsNode);

            return node;
        }

        /// <summary>
        /// Depth-first copy of the layer hierarchy into checkable tree nodes. Each child layer
        /// becomes a node labelled with its name plus the title in brackets when the title isn't
        /// empty: name Roads with title Main gives "Roads [ Main ] ". The check starts from the
        /// layer's Visible flag. A null node or layer ends the branch.
        /// </summary>
        private void AddLayerToTreeView(MapSourceContentsNode node, GeoLayer layer, double scale)
        {
            if (node == null || layer == null) return;

            for (int i = 0; i < layer.ChildCount; i++)
            {
                GeoLayer cLyr = layer.GetChildByIndex(i);
                string name = cLyr.Name;

                if (cLyr.Title.Length != 0)
                    name += " [ " + cLyr.Title + " ] ";

                MapSourceContentsNode cNode = new MapSourceContentsNode();
                cNode.Text = name;
                cNode.MapID = this.MapID;
                cNode.LayerID = cLyr.ID;
                cNode.Checked = cLyr.Visible;
                cNode.Parent = node;
                cNode.ShowCheck = true;
                cNode.ShowIcon = false;
                cNode.ShowLegend = true;

                node.ChildNodes.Add(cNode);

                AddLayerToTreeView(cNode, cLyr, scale);
            }
        }

        /// <summary>
        /// Sets a node's check from its children after updating each child: checked when at least
        /// one child ends checked. Nodes with LayerID zero or less return at once without visiting
        /// children, so their subtrees keep their states. Example: a node with LayerID 5 whose
        /// children are all unchecked, or which has no children, ends unchecked.
        /// </summary>
        private void UpdateCheckStates(MapSourceContentsNode node)
        {
            if (node.LayerID <= 0)
                return;

            int cnt = 0;
            foreach (MapSourceContentsNode cNode in node.ChildNodes)
            {
                this.UpdateCheckStates(cNode);
                if (cNode.Checked)
                    ++cnt;
            }
            node.Checked = (cnt > 0) ? true : false;
        }

        /// <summary>
        /// MapPropertyCtrl中の一覧に地図に関する情報を描画します。
        /// この関数は一覧の描画位置(turn,left)と使用可能なコントロールサイズ（width, height）を入力し
        /// この関数内で表示に必要なコントロールサイズ（width, height）を求めます。
        /// </summary>
        /// <param name="node"></param>
        /// <param name="g"></param>
        /// <param name="top"></param>
        /// <param name="width"></param>
        public override void DrawContentsNode(MapSourceNode node, Graphics g, int top, int width)
        {
            // The map's own row sits at the left edge at top, spans the given width and has the
            // default height; expanding grows it to cover child rows.
            node.Bounds.X = 0;
            node.Bounds.Y = top;
            node.Bounds.Width = width;
            node.Bounds.Height = MapSourceNode.DefaultNodeHeight;

            Bitmap fldImg = Resources.JStFile32;
            node.DrawNode(g, fldImg, null);
            fldImg.Dispose();

            // Child rows are stacked below the map row, each starting where the previous one
            // ended, and the row's height becomes the whole block. Example: row top 20 and last
            // child bottom 140 give height 120. Width grows only when some child reaches past the
            // current right edge.
            if (node.IsExpand)
            {
                int y = node.Bounds.Bottom;
                int rightMargin = 0;

                foreach (MapSourceContentsNode cNode in node.ContentsNode.ChildNodes)
                {
                    // Children start one indent step in; DrawContentsNodes adds another step per
                    // level.
                    DrawContentsNodes(cNode, this.Layers, g, MapSourceContentsNode.DefaultNodeIndent, y);
                    y = cNode.Bounds.Bottom;
                    rightMargin = Math.Max(rightMargin, cNode.Bounds.Right);
                }

                node.Bounds.Height = y - node.Bounds.Top;
                if (rightMargin > node.Bounds.Right)
                    node.Bounds.Width = rightMargin - node.Bounds.X;
            }
        }

        /// <summary>
        /// Recursive layout and paint for one legend row and, when expanded, its descendants.
        /// Unlike the map row, Width is left as set elsewhere unless a child extends past it. Layer
        /// rows show a 16-pixel legend image for the current view scale; group rows, LayerID zero
        /// or less, show the layer-node icon.
        /// </summary>
        private void DrawContentsNodes(MapSourceContentsNode node, GeoLayers layers, Graphics g, int indent, int top)
        {
            node.Bounds.X = indent;
            node.Bounds.Y = top;
            node.Bounds.Height = MapSourceContentsNode.DefaultNodeHeight;

            Bitmap lgdImg = null;
            if (node.LayerID > 0)
            {
                GeoLayer lyr = layers.GetLayer(node.LayerID);
                GeoLegend lgd = lyr.GetLegend(MapView.ActiveMapView.ViewArea.Scale);
                lgdImg = MakeLegendImage(lgd);
            }
            else
                lgdImg = Resources.LayerNode16;
            node.DrawNode(g, null, lgdImg);
            // Both image kinds are disposed right after drawing, so DrawNode must not hold on to
            // the bitmap.
            lgdImg.Dispose();

            if (node.IsExpand)
            {
                int y = node.Bounds.Bottom;
                int margin = 0;
                foreach (MapSourceContentsNode cNode in node.ChildNodes)
                {
                    DrawContentsNodes(cNode, layers, g, indent + MapSourceContentsNode.DefaultNodeIndent, y);
                    y = cNode.Bounds.Bottom;
                    if (cNode.Bounds.Right > margin)
                        margin = cNode.Bounds.Right;
                }

                node.Bounds.Height = y - node.Bounds.Top;
                if (margin > node.Bounds.Right)
                    node.Bounds.Width = margin - node.Bounds.X;
            }
        }

        /// <summary>
        /// Paints a 16 by 16 legend icon. The canvas is filled with Wheat and that colour is made
        /// transparent at the end, so only strokes remain, and any legend colour equal to Wheat
        /// vanishes too. ix and iy are 15, the last pixel index. A null legend or an unlisted type
        /// yields a fully transparent icon.
        /// </summary>
        private Bitmap MakeLegendImage(GeoLegend legend)
        {
            #region 凡例に相当するイメージを作成
            int size = 16;
            Bitmap bmp = new Bitmap(size, size);
            Graphics gWork = Graphics.FromImage(bmp);
            gWork.FillRectangle(Brushes.Wheat, 0, 0, bmp.Width, bmp.Height);
            if (legend != null)
            {
                int ix = size - 1;
                int iy = size - 1;
                switch (legend.LegendType)
                {
                    case GeoObjTypes.Lin:
                        Point[] polylines = new Point[2];
                        // Line: a gray shadow from (3,15) to (14,4), then the same segment shifted
                        // by (-1,-2) to (2,13)-(13,2) in the pen colour, 2 pixels wide.
                        polylines[0].X = 1 + 2;
                        polylines[0].Y = 2 + iy - 2;
                        polylines[1].X = 1 + ix - 2;
                        polylines[1].Y = 4;
                        Pen lpen = new Pen(Color.Gray, 2.0F);
                        gWork.DrawLine(lpen, polylines[0], polylines[1]);
                        for (int j = 0; j < polylines.Length; j++)
                        {
                            polylines[j].X -= 1;
                            polylines[j].Y -= 2;
                        }
                        lpen.Color = legend.PenColor;
                        gWork.DrawLine(lpen, polylines[0], polylines[1]);
                        lpen.Dispose();
                        break;
                    case GeoObjTypes.Pgn:
                        // Polygon: an octagon with 2-pixel cut corners, first filled gray at
                        // offset 2 as a shadow; its vertices at 17 lie outside the bitmap and are
                        // clipped. Shifting every vertex back by 2 gives the face, e.g. (2,4)
                        // becomes (0,2) and (17,15) becomes (15,13).
                        int corner = 2;
                        int offset = 2;
                        Point[] pgns = new Point[9];
                        pgns[0].X = offset;
                        pgns[0].Y = offset + corner;
                        pgns[1].X = offset + corner;
                        pgns[1].Y = offset;
                        pgns[2].X = offset + ix - corner;
                        pgns[2].Y = offset;
                        pgns[3].X = offset + ix;
                        pgns[3].Y = offset + corner;
                        pgns[4].X = offset + ix;
                        pgns[4].Y = offset + iy - corner;
                        pgns[5].X = offset + ix - corner;
                        pgns[5].Y = offset + iy;
                        pgns[6].X = offset + corner;
                        pgns[6].Y = offset + iy;
                        pgns[7].X = offset;
                        pgns[7].Y = offset + iy - corner;
                        pgns[8].X = pgns[0].X;
                        pgns[8].Y = pgns[1].Y;
                        gWork.FillPolygon(Brushes.Gray, pgns);
                        for (int j = 0; j < pgns.Length; j++)
                        {
                            pgns[j].X -= offset;
                            pgns[j].Y -= offset;
                        }
                        Rectangle rct = new Rectangle(0, 0, ix, iy);
                        // The face is filled with a diagonal gradient from white toward the brush
                        // colour across the 15 by 15 square.
                        LinearGradientBrush lbrush = new LinearGradientBrush(rct, Color.White, legend.BrushColor, LinearGradientMode.ForwardDiagonal);
                        gWork.FillPolygon(lbrush, pgns);
                        lbrush.Dispose();
                        // The outline is skipped when the pen style contains "clear" in any letter
                        // case; pen width 0 draws a one-pixel line.
                        if (!legend.PenStyle.ToLower().Contains("clear"))
                        {
                            lpen = new Pen(legend.PenColor, 0);
                            gWork.DrawPolygon(lpen, pgns);
                            lpen.Dispose();
                        }
                        break;
                    case GeoObjTypes.Pnt:
                        int delta = 2;
                        // Point: ix / 2 is 7 by integer division, so the square is (7,7,4,4) and,
                        // after the -2 shift, (5,5,4,4), near the centre.
                        rct = new Rectangle(2 + ix / 2 - delta, 2 + iy / 2 - delta, 2 * delta, 2 * delta);
                        SolidBrush brush = new SolidBrush(legend.PointColor);
                        rct.X -= 2;
                        rct.Y -= 2;
                        gWork.FillRectangle(brush, rct);
                        brush.Dispose();
                        break;

                    case GeoObjTypes.Str:
                        // Text: a bold "A" at size 9 (ix - 6), a gray copy offset by (1,2) as
                        // shadow, then one in the text colour, both centred horizontally.
                        Font font = new Font("geogea", ix - 6, FontStyle.Bold);
                        brush = new SolidBrush(legend.TextColor);
                        StringFormat fmt = new StringFormat();
                        fmt.Alignment = StringAlignment.Center;
                        gWork.DrawString("A", font, Brushes.Gray, new Rectangle(1, 2, ix, iy), fmt);
                        gWork.DrawString("A", font, brush, new Rectangle(0, 0, ix, iy), fmt);
                        font.Dispose();
                        brush.Dispose();
                        break;

                    case GeoObjTypes.Sym:
                        // Symbol: the file under the symbol root is drawn scaled into 15 by 15
                        // with its top-left pixel colour made transparent; a missing file leaves
                        // the icon blank.
                        string sPath = Layers.SymbolRootPath + "\\" + legend.SymbolPath;
                        Bitmap bmpTemp;
                        if (File.Exists(sPath))
                        {
                            bmpTemp = new Bitmap(sPath);
                            bmpTemp.MakeTransparent(bmpTemp.GetPixel(0, 0));
                            rct = new Rectangle(0, 0, ix, iy);
                            gWork.DrawImage(bmpTemp, rct);
                            bmpTemp.Dispose();
                        }
                        break;

                    case GeoObjTypes.Img:
                        // Image: one fixed resource icon stands for every image legend.
                        bmpTemp = Resources.ImageLegend16;
                        rct = new Rectangle(0, 0, ix, iy);
                        gWork.DrawImage(bmpTemp, rct);
                        bmpTemp.Dispose();
                        break;
                }
            }
            gWork.Dispose();
            bmp.MakeTransparent(Color.Wheat);

            return bmp;
            #endregion
        }

        /// <summary>
        /// MapPropertiCtrl中の地図ソースに関する領域内でクリックがあったことを通知します。
        /// </summary>
        /// <param name="node">クリックがあった地図ソースを表す一覧ノードオブジェクト</param>
        /// <param name="e">マウスイベントパラメータ</param>
        public override void OnContentsMouseClick(MapSourceNode node, MouseEventArgs e)
        {
            // Hit testing reports which part of a row was clicked; a click outside every row does
            // nothing.
            MapSourceContentsNode.HitPlaces hitPlaces = MapSourceContentsNode.HitPlaces.NotHit;
            MapSourceContentsNode hitNode = node.ContentsNode.GetHitNode(e.X, e.Y, ref hitPlaces);
            if (hitNode == null)
                return;

            if (hitPlaces == MapSourceContentsNode.HitPlaces.CheckBox)
            {
                // Left click on a checkbox flips the row, pushes the new state into layer
                // visibility for that row and its subtree, and redraws the map.
                if (e.Button == MouseButtons.Left)
                {
                    hitNode.Checked = !hitNode.Checked;
                    this.ChangeCheckOfLayers(hitNode, this.Layers, hitNode.Checked);
                    MapView.ActiveMapView.Redraw();
                }
            }
            else if (hitPlaces == MapSourceContentsNode.HitPlaces.NodeLegend)
            {
                if (e.Button == MouseButtons.Left)
                {
                    // A leaf row's legend opens the legend property dialog on the live layer. A
                    // clone is kept first and any result other than OK copies it back, undoing the
                    // dialog's edits; the map is redrawn either way. A group row's legend toggles
                    // expansion instead.
                    if (hitNode.ChildNodes.Count == 0)
                    {
                        GeoLayer layer = this.Layers.GetLayer(hitNode.LayerID);
                        if (layer == null)
                            return;

                        AlnoRex.StdCtrls.LegendPropForm form = new AlnoRex.StdCtrls.LegendPropForm();
                        GeoLayer bak = layer.Clone();
                        form.Layer = layer;
                        if (form.ShowDialog() != DialogResult.OK)
                            layer.Copy(bak);
                        form.Dispose();

                        MapView.ActiveMapView.Redraw();
                    }
                    else
                    {
                        hitNode.IsExpand = !hitNode.IsExpand;
                    }
                }
            }
            else if (hitPlaces == MapSourceContentsNode.HitPlaces.NodeText)
            {
                // Text click makes this the only selected row in the map's tree and replaces
                // CurrentLayerIDs with the layer IDs GetChildLayerIDs collects below it.
                node.ContentsNode.ClearSelectChildNodes();

                hitNode.Selected = true;
                this.CurrentLayerIDs.Clear();
                hitNode.GetChildLayerIDs(this.CurrentLayerIDs);
            }
        }

        /// <summary>
        /// MapPropertiCtrl中の地図ソースに関する領域内でダブルクリックがあったことを通知します。
        /// </summary>
        /// <param name="node">クリックがあった地図ソースを表す一覧ノードオブジェクト</param>
        /// <param name="e">マウスイベントパラメータ</param>
        public override void OnContentsMouseDoubleClick(MapSourceNode node, MouseEventArgs e)
        {
            // Double-click acts only on row text: a leaf opens the same legend dialog with the
            // same clone-and-restore undo, and a group row toggles expansion.
            MapSourceContentsNode.HitPlaces hitPlaces = MapSourceContentsNode.HitPlaces.NotHit;
            MapSourceContentsNode hitNode = node.ContentsNode.GetHitNode(e.X, e.Y, ref hitPlaces);

            if (hitNode != null && hitPlaces == MapSourceContentsNode.HitPlaces.NodeText)
            {
                if (hitNode.ChildNodes.Count == 0)
                {
                    GeoLayer layer = this.Layers.GetLayer(hitNode.LayerID);
                    if (layer == null)
                        return;
                    AlnoRex.StdCtrls.LegendPropForm form = new AlnoRex.StdCtrls.LegendPropForm();
                    GeoLayer bak = layer.Clone();
                    form.Layer = layer;
                    if (form.ShowDialog() != DialogResult.OK)
                        layer.Copy(bak);
                    form.Dispose();

                    AlnoRex.MapView.ActiveMapView.Redraw();
                }
                else
                {
                    hitNode.IsExpand = !hitNode.IsExpand;
                }
            }
        }

      
        /// <summary>
        /// チェックボックスの状態にあわせて、ノードが持つレイヤの表示状態を変更します。
        /// </summary>
        /// <param name="node">変更されたノード</param>
        /// <param name="layers">レイヤ情報</param>
        /// <param name="check">ノード以下のレイヤ表示状態を変更する場合は true, 変更しない場合は false</param>
        public void ChangeCheckOfLayers(MapSourceContentsNode node, GeoLayers layers, bool check)
        {
            // A row without a checkbox stops the walk for itself and its subtree.
            if (!node.ShowCheck)
                return;

            // A layer row sets its layer's Visible to its own check when check is true and to
            // false otherwise, and goes no deeper. Group rows pass check down unchanged and leave
            // the children's own checks alone. Example: unchecking a group hides every layer below
            // it; checking it again restores each layer to its own row's checkbox.
            if (node.LayerID > 0)
            {
                GeoLayer layer = layers.GetLayer(node.LayerID);
                if (layer != null)
                    layer.Visible = check ? node.Checked : false;
            }
            else
            {
                foreach (MapSourceContentsNode cNode in node.ChildNodes)
                    ChangeCheckOfLayers(cNode, layers, check);
            }
        }

        /// <summary>
        /// Collects layer IDs below a row: a row with a positive LayerID contributes only its own
        /// ID and its children aren't visited, while group rows are searched through. The list is
        /// appended to, not cleared.
        /// </summary>
        private void GetChildNodeLayers(MapSourceContentsNode node, ArrayList list)
        {
            if (node.LayerID > 0)
            {
                list.Add(node.LayerID);
            }
            else
            {
                foreach (MapSourceContentsNode cNode in node.ChildNodes)
                    GetChildNodeLayers(cNode, list);
            }
        }

        /// <summary>
        /// Appends to list the IDs of layerID's objects that the overlapping storages find inside
        /// bounds. The list isn't cleared and list.Count is returned, so entries the caller left in
        /// it are counted; when no storage rectangle meets bounds it returns 0 without touching
        /// list, even if list already holds entries.
        /// </summary>
        private int SearchRect(int layerID, double[] bounds, ArrayList list)
        {
            ArrayList nearIDs = new ArrayList();
            if (m_meshTree.Search(bounds, nearIDs) <= 0)
                return 0;

            foreach (long storageID in nearIDs)
            {
                if (m_storages[(short)storageID] == null)
                    this.PrepareStorage((short)storageID);

                ((JStStorage)m_storages[(short)storageID]).SearchRect(layerID, bounds, list);
            }

            return list.Count;
        }

        /// <summary>
        /// ストレージ内の要素を検索します。
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public override int Search(GeoSearchCondition condition)
        {
            // Handlers are chosen by the first matching type test in this order, so if one
            // condition type derives from another, reordering branches changes which handler runs.
            // Unrecognised types return -1. Most branches append to con.Results without clearing
            // it and return its total count.
            System.Diagnostics.Debug.Assert(condition != null);

            if (condition is GeoSearchPoint)
            {
                GeoSearchPoint con = (GeoSearchPoint)((object)condition);

                // With ByThemeID the condition's layer list is overwritten by the theme's layers;
                // the caller's list is lost.
                if (con.ByThemeID)
                {
                    con.Layers.Clear();
                    m_themes.GetLayers(con.ThemeID, con.Layers);
                }

                // レイヤ単位の検索
                double band = con.Band <= 0 ? 1 : con.Band;
                // A non-positive Band falls back to 1. The box is the point widened by band each
                // way: point (100,50) with band 3 gives [97,47,103,53].
                double x0 = con.X - band;
                double x1 = con.X + band;
                double y0 = con.Y - band;
                double y1 = con.Y + band;
                double[] bnds = new double[] { x0, y0, x1, y1 };

                // -1 marks that no nearest candidate has been found yet.
                double distFrom = -1;
                GeoObjID hitID = null;
                // timeAny is true when a time other than PermTime was given; objects must then
                // overlap the tick range from Time to Time + TimeSpan. Otherwise no time test
                // runs.
                bool timeAny = (con.Time != GeoSearchCondition.PermTime);
                long tick0 = timeAny ? TimeUtil.TimeToTick(con.Time) : 0;
                long tick1 = timeAny ? TimeUtil.TimeToTick(con.Time + con.TimeSpan) : 0;
                ArrayList tmp = new ArrayList();
                foreach (object layerObj in con.Layers)
                {
                    int layerID = (int)layerObj;
                    tmp.Clear();
                    // tmp is cleared per layer, so hits are handled one layer at a time; the
                    // returned count isn't used.
                    int cnt = this.SearchRect(layerID, bnds, tmp);
                    foreach (object obj in tmp)
                    {
                        GeoObjID id = (GeoObjID)obj;
                        // Objects come straight from the storage; missing or deleted ones are
                        // dropped.
                        GeoObject rad = ((JStStorage)m_storages[id.StorageID]).GetObject(id);
                        if (rad == null || rad.Flags.isDeleted)
                            continue;
                        if (timeAny && !rad.HitTestInTime(tick0, tick1))
                            continue;

                        // In polygon mode, polygon and line objects are tested by containment and
                        // every containing one is added; other objects compete for the single
                        // nearest slot.
                        if (con.IsPolygon && (id.ObjType == GeoObjTypes.Pgn || id.ObjType == GeoObjTypes.Lin))
                        {
                            GeoPolyline pgn = (GeoPolyline)rad;
                            int cross = 0;
                            // Each part is made counterclockwise in place for the test and
                            // reversed back, so the stored points end as they began. A part counts
                            // only when IsPointInsideArea returns 1, and parts combine by parity:
                            // inside an outer ring and one hole gives 2, not a hit; inside the
                            // outer ring alone gives 1, a hit.
                            for (int p = 0; p < pgn.PartsCount; p++)
                            {
                                bool clockwise = LanvinexMath.IsClockwise(pgn.PointCount(p), pgn.Points[p]);
                                if (clockwise) LanvinexMath.ReversePoints(pgn.PointCount(p), pgn.Points[p]);
                                if (LanvinexMath.IsPointInsideArea(con.X, con.Y,
                                                pgn.PointCount(p), pgn.Points[p]) == 1) cross++;
                                if (clockwise) LanvinexMath.ReversePoints(pgn.PointCount(p), pgn.Points[p]);
                            }
                            if (cross % 2 == 1) con.Results.Add(id);
                        }
                        else
                        {
                            // Nearest by DistanceFrom; strict < keeps the first object found on a
                            // tie.
                            double dist = rad.DistanceFrom(con.X, con.Y);
                            if (distFrom < 0 || dist < distFrom)
                            {
                                distFrom = dist;
                                hitID = id;
                            }
                        }
                    }
                }
                // At most one nearest object is added, after all layers, besides any containment
                // hits.
                if (distFrom >= 0)
                    con.Results.Add(hitID);

                return con.Results.Count;
            }
            else if (condition is GeoSearchBoundsRect)
            {
                GeoSearchBoundsRect con = (GeoSearchBoundsRect)((object)condition);

                if (con.ByThemeID)
                {
                    con.Layers.Clear();
                    m_themes.GetLayers(con.ThemeID, con.Layers);
                }

                // レイヤ単位の検索
                double band = con.Band <= 0 ? 1 : con.Band;
                // Same box and Band default as the point search, but a hit needs only the object's
                // bounding rectangle [minX,minY,maxX,maxY] to contain the point.
                double x0 = con.X - band;
                double x1 = con.X + band;
                double y0 = con.Y - band;
                double y1 = con.Y + band;
                double[] bnds = new double[] { x0, y0, x1, y1 };

                bool timeAny = (con.Time != GeoSearchCondition.PermTime);
                long tick0 = timeAny ? TimeUtil.TimeToTick(con.Time) : 0;
                long tick1 = timeAny ? TimeUtil.TimeToTick(con.Time + con.TimeSpan) : 0;
                ArrayList tmp = new ArrayList();
                double[] objBnds = new double[] { 0, 0, 0, 0 };
                foreach (object layerObj in con.Layers)
                {
                    int layerID = (int)layerObj;
                    tmp.Clear();
                    int cnt = this.SearchRect(layerID, bnds, tmp);
                    foreach (object obj in tmp)
                    {
                        GeoObjID id = (GeoObjID)obj;
                        GeoObject rad = ((JStStorage)m_storages[id.StorageID]).GetObject(id);
                        if (rad == null || rad.Flags.isDeleted)
                            continue;
                        if (timeAny && !rad.HitTestInTime(tick0, tick1))
                            continue;

                        objBnds = rad.Bounds;
                        // Edges count: bounds [0,0,10,10] match point (10,5) but not (10.1,5).
                        if (objBnds[0] <= con.X && con.X <= objBnds[2] &&
                            objBnds[1] <= con.Y && con.Y <= objBnds[3])
                            con.Results.Add(id);
                    }
                }

                return con.Results.Count;
            }
            else if (condition is GeoSearchLayer)
            {
                // Ignores geometry: every storage the mesh tree lists is scanned in full for each
                // layer.
                GeoSearchLayer con = (GeoSearchLayer)((object)condition);
                if (con.ByThemeID)
                {
                    con.Layers.Clear();
                    m_themes.GetLayers(con.ThemeID, con.Layers);
                }

                bool timeAny = (con.Time != GeoSearchCondition.PermTime);
                long tick0 = timeAny ? TimeUtil.TimeToTick(con.Time) : 0;
                long tick1 = timeAny ? TimeUtil.TimeToTick(con.Time + con.TimeSpan) : 0;
                ArrayList tmp = new ArrayList();
                ArrayList cmesh = new ArrayList();
                // The rectangle-free tree search supplies the storage IDs; an empty result returns
                // 0 before any layer is read, even if Results already held entries.
                int cnt = this.m_meshTree.Search(cmesh);
                if (cnt <= 0) return 0;
                foreach (object layerObj in con.Layers)
                {
                    int layerID = (int)layerObj;
                    // tmp gathers one layer from all storages before filtering.
                    tmp.Clear();
                    foreach (long storageID in cmesh)
                    {
                        if (m_storages[(short)storageID] == null)
                            this.PrepareStorage((short)storageID);
                        ((JStStorage)m_storages[(short)storageID]).SearchAll(layerID, tmp);
                    }
                    foreach (object obj in tmp)
                    {
                        GeoObjID id = (GeoObjID)obj;
                        GeoObject rad = ((JStStorage)m_storages[id.StorageID]).GetObject(id);
                        if (rad == null || rad.Flags.isDeleted)
                            continue;
                        if (timeAny && !rad.HitTestInTime(tick0, tick1))
                            continue;

                        con.Results.Add(id);
                    }
                }

                return con.Results.Count;
            }
            else if (condition is GeoSearchRect)
            {
                GeoSearchRect con = (GeoSearchRect)((object)condition);
                if (con.ByThemeID)
                {
                    con.Layers.Clear();
                    m_themes.GetLayers(con.ThemeID, con.Layers);
                }

                bool timeAny = (con.Time != GeoSearchCondition.PermTime);
                long tick0 = timeAny ? TimeUtil.TimeToTick(con.Time) : 0;
                long tick1 = timeAny ? TimeUtil.TimeToTick(con.Time) : 0;
                ArrayList tmp = new ArrayList();
                foreach (object layerObj in con.Layers)
                {
                    int layerID = (int)layerObj;
                    tmp.Clear();
                    // The rectangle is XS, YS, XE, YE in that order; SearchRect narrows to
                    // candidates, then HitTestInRect decides using the condition's Boundary value.
                    double[] bnds = new double[] { con.XS, con.YS, con.XE, con.YE };
                    int cnt = this.SearchRect(layerID, bnds, tmp);
                    foreach (object obj in tmp)
                    {
                        GeoObjID id = (GeoObjID)obj;
                        GeoObject rad = ((JStStorage)m_storages[id.StorageID]).GetObject(id);
                        if (rad == null || rad.Flags.isDeleted)
                            continue;
                        if (timeAny && !rad.HitTestInTime(tick0, tick1))
                            continue;
                        if (!rad.HitTestInRect(con.Boundary, bnds))
                            continue;

                        con.Results.Add(id);
                    }
                }
                return con.Results.Count;
            }
            else if (condition is GeoSearchHitRect)
            {
                GeoSearchHitRect con = (GeoSearchHitRect)((object)condition);
                if (con.ByThemeID)
                {
                    con.Layers.Clear();
                    m_themes.GetLayers(con.ThemeID, con.Layers);
                }

                bool timeAny = (con.Time != GeoSearchCondition.PermTime);
                long tick0 = timeAny ? TimeUtil.TimeToTick(con.Time) : 0;
                long tick1 = timeAny ? TimeUtil.TimeToTick(con.Time) : 0;
                ArrayList tmp = new ArrayList();
                // Only answers whether anything hits: IsHit is reset, the first passing object
                // sets it and returns 1, and Results is left untouched; 0 means no hit.
                con.IsHit = false;
                foreach (object layerObj in con.Layers)
                {
                    int layerID = (int)layerObj;
                    tmp.Clear();
                    double[] bnds = new double[] { con.XS, con.YS, con.XE, con.YE };
                    int cnt = this.SearchRect(layerID, bnds, tmp);
                    foreach (object obj in tmp)
                    {
                        GeoObjID id = (GeoObjID)obj;
                        GeoObject rad = ((JStStorage)m_storages[id.StorageID]).GetObject(id);
                        if (rad == null || rad.Flags.isDeleted)
                            continue;
                        if (timeAny && !rad.HitTestInTime(tick0, tick1))
                            continue;
                        if (!rad.HitTestInRect(con.Boundary, bnds))
                            continue;

                        con.IsHit = true;
                        return 1;
                    }
                }
                return 0;
            }
            else if (condition is GeoSearchArea)
            {
                // Area conditions go straight to SearchArea.
                return this.SearchArea((GeoSearchArea)((object)condition));
            }
            else if (condition is GeoSearchCircle)
            {
                // The circle becomes a polygon search: the other settings are copied into a new
                // area condition, and its results are appended to the caller's.
                GeoSearchCircle con = (GeoSearchCircle)((object)condition);
                GeoSearchArea area = new GeoSearchArea();
                area.Band = con.Band;
                area.Boundary = con.Boundary;
                area.Layers.AddRange(con.Layers);
                if (con.ByThemeID) area.ThemeID = con.ThemeID;
                area.Time = con.Time;
                area.TimeSpan = con.TimeSpan;
                area.UseNodeCash = con.UseNodeCash;
                // Vertices every 10 degrees from 0 through 360 inclusive give 37 points, the last
                // equal to the first within rounding. Example: centre (100,50), radius 10 gives
                // (110,50), about (109.85,51.74) at 10 degrees and (100,60) at 90.
                for (double angle = 0; angle <= 360; angle += 10)
                {
                    double rad = angle * Math.PI / 180.0;
                    area.Points.Add(con.X + con.Radius * Math.Cos(rad));
                    area.Points.Add(con.Y + con.Radius * Math.Sin(rad));
                }
                // The return value is the area's own count, so it excludes entries already in the
                // caller's Results.
                int cnt = this.SearchArea(area);
                con.Results.AddRange(area.Results);

                return cnt;
            }
            else if (condition is GeoSearchDirection)
            {
                return this.SearchDirection((GeoSearchDirection)((object)condition));
            }
            else if (condition is GeoSearchJoint)
            {
                return this.SearchJoint((GeoSearchJoint)((object)condition));
            }
            else if (condition is GeoSearchSurface)
            {
                // Status 0 is then verified: the traced ring, made counterclockwise, must contain
                // the start point, IsPointInsideArea returning 1 or 2; otherwise the status
                // becomes -18 with the failure point at the start.
                int stat = this.SearchSurface((GeoSearchSurface)((object)condition));
                if (stat == 0)
                {
                    GeoSearchSurface con = (GeoSearchSurface)((object)condition);
                    // ResultPoints holds x,y pairs, so the vertex count is half its length.
                    double[] pts = new double[con.ResultPoints.Count];
                    con.ResultPoints.CopyTo(pts);
                    if (LanvinexMath.IsClockwise(pts.Length / 2, pts))
                        LanvinexMath.ReversePoints(pts.Length / 2, pts);
                    int chk = LanvinexMath.IsPointInsideArea(con.X, con.Y, pts.Length / 2, pts);
                    if (chk == 1 || chk == 2) return stat;
                    else
                    {
                        con.FailReason = "検索開始点が復元した領域に包含されていません。";
                        con.FailX = con.X;
                        con.FailY = con.Y;
                        con.SearchStatus = -18;
                        return con.SearchStatus;
                    }
                }
                else
                {
                    // -12 (several lines tied at the nearest horizontal crossing) and -10 (start
                    // segment unusable) are retried with Y moved 2 units up, then 2 down if that
                    // fails, restoring Y after each try. A retry's status is returned as it comes,
                    // without the containment check.
                    if (stat == -12 || stat == -10)
                    {
                        // 上方向に少しずらして再検索（応急処置）
                        GeoSearchSurface con = (GeoSearchSurface)((object)condition);
                        double y = con.Y;
                        con.Y += 2;
                        con.Results.Clear();
                        con.ResultPoints.Clear();
                        con.ResultDirections.Clear();
                        stat = this.SearchSurface(con);
                        con.Y = y;
                        if (stat != 0)
                        {
                            con.Y -= 2;
                            con.Results.Clear();
                            con.ResultPoints.Clear();
                            con.ResultDirections.Clear();
                            stat = this.SearchSurface(con);
                            con.Y = y;
                        }
                    }
                    return stat;
                }
            }

            // -1 tells the caller that no branch handled the condition type.
            return -1;
        }

        /// <summary>
        /// Finds objects of the condition's layers that pass HitTestInArea against the polygon in
        /// Points, a flat list of x,y pairs. The polygon is copied and made counterclockwise first,
        /// and candidates come from SearchRect on its bounding box. Results is appended to and its
        /// total count returned.
        /// </summary>
        private int SearchArea(GeoSearchArea con)
        {
            if (con.ByThemeID)
            {
                con.Layers.Clear();
                m_themes.GetLayers(con.ThemeID, con.Layers);
            }

            // 検索する
            double[] p = new double[con.Points.Count];
            con.Points.CopyTo(p);
            if (LanvinexMath.IsClockwise(p.Length / 2, p))
                LanvinexMath.ReversePoints(p.Length / 2, p);

            // Bounding box of the vertices; Points needs at least one pair or p[0] throws
            // IndexOutOfRangeException. Example: (0,0),(10,0),(10,5) give [0,0,10,5].
            double minx = p[0];
            double miny = p[1];
            double maxx = p[0];
            double maxy = p[1];
            for (int i = 1; i < p.Length / 2; i++)
            {
                minx = Math.Min(minx, p[2 * i]);
                miny = Math.Min(miny, p[2 * i + 1]);
                maxx = Math.Max(maxx, p[2 * i]);
                maxy = Math.Max(maxy, p[2 * i + 1]);
            }

            bool timeAny = (con.Time != GeoSearchCondition.PermTime);
            long tick0 = timeAny ? TimeUtil.TimeToTick(con.Time) : 0;
            long tick1 = timeAny ? TimeUtil.TimeToTick(con.Time + con.TimeSpan) : 0;
            double[] min_max = new double[] { minx, miny, maxx, maxy };
            foreach (int layerID in con.Layers)
            {
                m_searchBuffer.Clear();
                int cnt = this.SearchRect(layerID, min_max, m_searchBuffer);
                foreach (GeoObjID id in m_searchBuffer)
                {
                    GeoObject obj = ((JStStorage)m_storages[id.StorageID]).GetObject(id);
                    if (obj == null || obj.Flags.isDeleted)
                        continue;
                    if (timeAny && !obj.HitTestInTime(tick0, tick1))
                        continue;

                    if (!obj.HitTestInArea(con.Boundary, p.Length / 2, p))
                        continue;

                    con.Results.Add(id);
                }
            }
            return con.Results.Count;
        }

        /// <summary>
        /// Walks from (X,Y) toward (DirX,DirY) in steps of ReachLength, looking in each step's
        /// segment for the crossing nearest the start. It stops at the first step with a crossing,
        /// or when a step starts outside the map bounds. When DirX,DirY equals the start, the
        /// heading is 0, along positive X. The hit is appended to Results and the crossing stored
        /// in ResultPointX/Y.
        /// </summary>
        private int SearchDirection(GeoSearchDirection con)
        {
            if (con.ByThemeID)
            {
                con.Layers.Clear();
                m_themes.GetLayers(con.ThemeID, con.Layers);
            }

            double dx = con.DirX - con.X;
            double dy = con.DirY - con.Y;
            double dir = (dx == 0 && dy == 0) ? 0 : Math.Atan2(dy, dx);

            double rdi = con.ReachLength;
            // rct holds the segment's start and end points, not a min/max box. Example: from (0,0)
            // toward (3,4) with ReachLength 100 the first segment ends at (60,80) and the next
            // runs (60,80)-(120,160).
            double[] rct = new double[] { con.X, con.Y, con.X + rdi * Math.Cos(dir), con.Y + rdi * Math.Sin(dir) };

            double cx = 0;
            double cy = 0;
            double distFrom = -1;
            GeoObjID hitID = null;
            ArrayList results = new ArrayList();

            bool timeAny = (con.Time != GeoSearchCondition.PermTime);
            long tick0 = timeAny ? TimeUtil.TimeToTick(con.Time) : 0;
            long tick1 = timeAny ? TimeUtil.TimeToTick(con.Time + con.TimeSpan) : 0;
            while (true)
            {
                // Only the segment's start point is tested against the bounds set by Open;
                // ReachLength must be positive for the walk to advance.
                if (rct[0] < m_mapBounds[0] || rct[0] > m_mapBounds[2] ||
                    rct[1] < m_mapBounds[1] || rct[1] > m_mapBounds[3])
                    break;		// マップの存在領域を脱した

                foreach (int layerID in con.Layers)
                {
                    m_searchBuffer.Clear();
                    double[] x_rct = new double[] { rct[0], rct[1], rct[2], rct[3] };
                    int cnt = this.SearchRect(layerID, x_rct, m_searchBuffer);
                    foreach (GeoObjID id in m_searchBuffer)
                    {
                        GeoObject rad = this.GetGeoObject(id);
                        if (rad == null || rad.Flags.isDeleted)
                            continue;
                        if (timeAny && !rad.HitTestInTime(tick0, tick1))
                            continue;

                        // 交点を検索する
                        if (rad.ObjType == GeoObjTypes.Lin)
                        {
                            // Line objects go through HitTestIsHLineCross with the segment's start
                            // point and end X; other types use HitTestIsCross with the segment as
                            // a two-point polyline. Both report the crossing in cx, cy.
                            if (!((GeoPolyline)((object)rad)).HitTestIsHLineCross(con.Band, rct[0], rct[1], rct[2], ref cx, ref cy))
                                continue;
                        }
                        else
                        {
                            if (!rad.HitTestIsCross(con.Band, 2, rct, ref cx, ref cy))
                                continue;
                        }

                        // 交点が見つかったらそれまでの最短ベクトルを更新する
                        double d = (cx - con.X) * (cx - con.X) + (cy - con.Y) * (cy - con.Y);
                        // d is the squared distance from the start, which keeps the same order as
                        // distance. Crossings of all layers in this step compete, and a tie keeps
                        // the first.
                        if (distFrom < 0 || d < distFrom)
                        {
                            distFrom = d;
                            hitID = id;
                            con.ResultPointX = cx;
                            con.ResultPointY = cy;
                        }
                    }
                }

                // A hit in this step ends the walk; later steps are never searched.
                if (distFrom >= 0)
                {
                    con.Results.Add(hitID);
                    break;
                }

                // The next segment starts at the previous end with the same heading and length.
                rct[0] = rct[2];
                rct[1] = rct[3];
                rct[2] = rct[0] + rdi * Math.Cos(dir);
                rct[3] = rct[1] + rdi * Math.Sin(dir);
            }

            return con.Results.Count;
        }

        /// <summary>
        /// Like the direction walk but fixed to positive X, with a box of half-height Band around
        /// Y, and keeping every ID tied at exactly the nearest squared distance. Results is cleared
        /// first, so the count says how many objects share the nearest crossing; SearchSurface
        /// reads more than one as a tie.
        /// </summary>
        private int SearchHorizontal(GeoSearchDirection con)
        {
            con.Results.Clear();

            if (con.ByThemeID)
            {
                con.Layers.Clear();
                m_themes.GetLayers(con.ThemeID, con.Layers);
            }

            // Box [X, Y-Band, X+ReachLength, Y+Band]. Example: X 0, Y 50, Band 1, ReachLength
            // 100000 gives [0,49,100000,51].
            double[] rct = new double[] { con.X, con.Y - con.Band, con.X + con.ReachLength, con.Y + con.Band };

            double cx = 0;
            double cy = 0;
            double distFrom = -1;

            bool timeAny = (con.Time != GeoSearchCondition.PermTime);
            long tick0 = timeAny ? TimeUtil.TimeToTick(con.Time) : 0;
            long tick1 = timeAny ? TimeUtil.TimeToTick(con.Time + con.TimeSpan) : 0;
            while (true)
            {
                // Only the box's left edge is checked, and only against the map's X range.
                if (rct[0] < m_mapBounds[0] || rct[0] > m_mapBounds[2])
                    break;		// マップの存在領域を脱した

                foreach (int layerID in con.Layers)
                {
                    m_searchBuffer.Clear();
                    double[] x_rct = new double[] { rct[0], rct[1], rct[2], rct[3] };
                    int cnt = this.SearchRect(layerID, x_rct, m_searchBuffer);
                    foreach (GeoObjID id in m_searchBuffer)
                    {
                        GeoObject rad = this.GetGeoObject(id);
                        if (rad == null || rad.Flags.isDeleted)
                            continue;
                        if (timeAny && !rad.HitTestInTime(tick0, tick1))
                            continue;

                        // 交点を検索する
                        if (rad.ObjType == GeoObjTypes.Lin)
                        {
                            // Lines are tested against the horizontal line at Y between the box's
                            // left and right edges.
                            if (!((GeoPolyline)((object)rad)).HitTestIsHLineCross(con.Band, rct[0], con.Y, rct[2], ref cx, ref cy))
                                continue;
                        }
                        else
                        {
                            if (!rad.HitTestIsCross(con.Band, 2, rct, ref cx, ref cy))
                                continue;
                        }

                        // 交点が見つかったらそれまでの最短ベクトルを更新する
                        double d = (cx - con.X) * (cx - con.X) + (cy - con.Y) * (cy - con.Y);
                        // A strictly nearer crossing replaces all earlier IDs; an exactly equal
                        // one is added beside them.
                        if (distFrom < 0 || d < distFrom)
                        {
                            distFrom = d;
                            con.ResultPointX = cx;
                            con.ResultPointY = cy;
                            con.Results.Clear();
                            con.Results.Add(id);
                        }
                        else if (d == distFrom)
                            con.Results.Add(id);
                    }
                }

                if (con.Results.Count > 0)
                    break;

                // The next box starts Band before the previous right edge, so windows overlap by
                // Band: [0,100000] is followed by [99999,199999] when Band is 1.
                rct[0] = rct[2] - con.Band;
                rct[2] = rct[0] + con.ReachLength;
            }

            return con.Results.Count;
        }

        /// <summary>
        /// Lists objects of the condition's layers having an end at (X,Y) within 1e-10, with a
        /// direction per entry. Results and Directions are cleared first and stay parallel, entry i
        /// of one belonging to entry i of the other. A joint code of 3 adds the same ID twice, with
        /// 1 and with 2; SearchSurface reads 1 as the line's first vertex touching and 2 as its
        /// last.
        /// </summary>
        private int SearchJoint(GeoSearchJoint con)
        {
            if (con.ByThemeID)
            {
                con.Layers.Clear();
                m_themes.GetLayers(con.ThemeID, con.Layers);
            }

            con.Results.Clear();
            con.Directions.Clear();

            // The candidate box half-size is Band, or 5 when Band isn't positive.
            double d = con.Band <= 0 ? 5 : con.Band;
            double x0 = con.X - d;
            double x1 = con.X + d;
            double y0 = con.Y - d;
            double y1 = con.Y + d;
            double[] rct = new double[] { x0, y0, x1, y1 };

            bool timeAny = (con.Time != GeoSearchCondition.PermTime);
            long tick0 = timeAny ? TimeUtil.TimeToTick(con.Time) : 0;
            long tick1 = timeAny ? TimeUtil.TimeToTick(con.Time + con.TimeSpan) : 0;
            foreach (int layerID in con.Layers)
            {
                m_searchBuffer.Clear();
                int cnt = this.SearchRect(layerID, rct, m_searchBuffer);
                foreach (GeoObjID id in m_searchBuffer)
                {
                    // GetGeoObject already returns null for deleted objects, so those are skipped
                    // here too.
                    GeoObject rad = this.GetGeoObject(id);
                    if (rad == null)
                        continue;
                    if (timeAny && !rad.HitTestInTime(tick0, tick1))
                        continue;

                    // cnt is reused for the joint code; zero or less means no end touches the
                    // point.
                    cnt = rad.HitTestIsJoint(1e-10, con.X, con.Y);
                    if (cnt <= 0) continue;
                    if (cnt == 1 || cnt == 3)
                    {
                        con.Results.Add(id);
                        con.Directions.Add(1);
                    }
                    if (cnt == 2 || cnt == 3)
                    {
                        con.Results.Add(id);
                        con.Directions.Add(2);
                    }
                }
            }

            return con.Results.Count;
        }

        /// <summary>
        /// Reconstructs the ring of lines enclosing (X,Y): a ray in positive X finds the nearest
        /// line, then lines are followed joint to joint, taking the sharpest left turn each time,
        /// until the trace returns to the starting line in its starting direction. Only the first
        /// part of each line is used. Results gets each traced line, ResultDirections its traversal
        /// (1 first-to-last vertex, 2 reverse) and ResultPoints the ring's vertices as x,y pairs,
        /// each joint once. Failures set SearchStatus, FailReason and FailX/FailY and return the
        /// status.
        /// </summary>
        private int SearchSurface(GeoSearchSurface con)
        {
            int error;
            con.SearchStatus = 0;
            con.Results.Clear();
            con.ResultPoints.Clear();
            con.ResultDirections.Clear();
            // TraceLine is zeroed in full; its first eight entries later receive the start point,
            // the hit segment and the trace's first vertex.
            for (int i = 0; i < con.TraceLine.Length; i++) con.TraceLine[i] = 0;

            if (con.ByThemeID)
            {
                con.Layers.Clear();
                m_themes.GetLayers(con.ThemeID, con.Layers);
            }

            // （1）水平方向に検索をかける
            GeoSearchDirection hs = new GeoSearchDirection();
            hs.X = con.X;
            hs.Y = con.Y;
            // Ray settings: band 1, steps of 100000 units, same time window and layers; theme
            // layers were already resolved above.
            hs.Band = 1;
            hs.ReachLength = 100000;
            hs.Time = con.Time;
            hs.TimeSpan = con.TimeSpan;
            hs.Layers.AddRange(con.Layers);

            int cnt = this.SearchHorizontal(hs);
            // -11: nothing crossed. -12: several lines share the nearest crossing; with
            // SearchForce the first one is traced and the status stays -12 to the end unless a
            // later failure overwrites it. -13: the nearest object isn't a line.
            if (hs.Results.Count <= 0)
            {
                con.FailReason = "水平方向検索を実施しましたが、対象となる要素が見つかりませんでした。";
                con.FailX = con.X;
                con.FailY = con.Y;
                con.SearchStatus = -11;
                return con.SearchStatus;
            }
            if (hs.Results.Count > 1)
            {
                con.FailReason = "水平方向検索を実施した結果、距離が同値の要素が複数見つかりました。";
                con.FailX = con.X;
                con.FailY = con.Y;
                con.SearchStatus = -12;
                if (!con.SearchForce)
                    return con.SearchStatus;
            }
            GeoObjID traceID = (GeoObjID)hs.Results[0];
            if (traceID.ObjType != GeoObjTypes.Lin)
            {
                con.FailReason = "水平方向検索を実施した結果、ライン要素以外の地図要素が検出されました。";
                con.FailX = con.X;
                con.FailY = con.Y;
                con.SearchStatus = -13;
                return con.SearchStatus;
            }


            // （2）垂直に交差するラインの始点（終点）を半直線の終点とする
            con.TraceLine[0] = con.X;
            con.TraceLine[1] = con.Y;

            GeoPolyline trace = (GeoPolyline)this.GetGeoObject(traceID);
            int part0 = 0, part1 = 0;
            int hitPart = -1;
            double distFrom = -1, angleFrom = 0;

            // The segment of the first part nearest the crossing point is found with GetVertical,
            // considering only segments for which it returns 1.
            int pnt_cnt = trace.PointCount(0);
            double[] pnts = trace.Points[0];
            for (int i = 0; i < pnt_cnt - 1; i++)
            {
                double px0 = pnts[2 * i];
                double py0 = pnts[2 * i + 1];
                double px1 = pnts[2 * i + 2];
                double py1 = pnts[2 * i + 3];

                double vx = 0;
                double qx = 0;
                double qy = 0;
                double dist = 0;
                error = LanvinexMath.GetVertical(px0, py0, px1, py1, hs.ResultPointX, hs.ResultPointY, ref qx, ref qy, ref vx, ref dist);
                if (error == 1)
                {
                    if (distFrom < 0 || dist <= distFrom)
                    {		// dist = 0 を許可するため、ここは <= （イコールつき不等号）
                        double x0, y0, dist0, dist1;
                        // Each segment's heading runs from its endpoint nearer the crossing toward
                        // the farther one. A tied segment is skipped when both headings are
                        // negative and the new one is nearer zero, or both are positive and the
                        // new one is smaller. Example: 30° held, a tied 45° replaces it; -30°
                        // held, -45° replaces it but -20° doesn't.
                        if (dist == distFrom)
                        {
                            // 開始交点からの角度を比較して、角度が大きいのを選ぶ
                            x0 = hs.ResultPointX;
                            y0 = hs.ResultPointY;
                            dist0 = (px0 - x0) * (px0 - x0) + (py0 - y0) * (py0 - y0);
                            dist1 = (px1 - x0) * (px1 - x0) + (py1 - y0) * (py1 - y0);
                            double angleTemp = (dist0 < dist1) ?
                                Math.Atan2(py1 - py0, px1 - px0) * 180 / Math.PI :
                                Math.Atan2(py0 - py1, px0 - px1) * 180 / Math.PI;

                            if (angleFrom < 0 && angleTemp < 0 && angleTemp > angleFrom)
                                continue;
                            if (angleFrom > 0 && angleTemp > 0 && angleTemp < angleFrom)
                                continue;
                        }
                        distFrom = dist;
                        hitPart = i;

                        x0 = hs.ResultPointX;
                        y0 = hs.ResultPointY;
                        dist0 = (px0 - x0) * (px0 - x0) + (py0 - y0) * (py0 - y0);
                        dist1 = (px1 - x0) * (px1 - x0) + (py1 - y0) * (py1 - y0);
                        angleFrom = (dist0 < dist1) ?
                            Math.Atan2(py1 - py0, px1 - px0) * 180 / Math.PI :
                            Math.Atan2(py0 - py1, px0 - px1) * 180 / Math.PI;
                    }
                }
            }

            // 有効な要素が見つからない
            if (hitPart == -1)
            {
                con.FailReason = "水平方向検索を実施した結果を正常に処理できませんでした。";
                con.FailX = hs.ResultPointX;
                con.FailY = hs.ResultPointY;
                con.SearchStatus = -10;
                return con.SearchStatus;
            }

            // どの方向に開始するか
            if (pnts[2 * hitPart + 1] > pnts[2 * hitPart + 3])
            {
                // The hit segment's Y change picks the tracing direction: falling Y traces the
                // line from its last vertex backward (direction 2), rising Y from its first vertex
                // forward (direction 1), and a horizontal segment fails with -10. Example: segment
                // (10,0)-(10,5) rises, so tracing runs forward from the line's first vertex.
                part1 = 0;
                part0 = 1;
            }
            else if (pnts[2 * hitPart + 1] < pnts[2 * hitPart + 3])
            {
                part1 = 1;
                part0 = 0;
            }
            else
            {
                con.FailReason = "開始ラインの追跡方向を特定できませんでした。";
                con.FailX = hs.ResultPointX;
                con.FailY = hs.ResultPointY;
                con.SearchStatus = -10;
                return con.SearchStatus;
            }

            // 初期ベクトルを作成
            double dx0 = 0, dy0 = 0, dx1 = 0, dy1 = 0, qx0 = 0, qy0 = 0;
            int first_direction = 0;
            int trace_direction = 0;
            // The trace starts at the line's first or last vertex, which becomes the first
            // ResultPoints pair, and TraceLine[2..5] hold the hit segment in travel order.
            if (part1 > part0)
            {
                trace_direction = 1;
                qx0 = pnts[0];
                qy0 = pnts[1];
                first_direction = 1;

                con.TraceLine[2] = pnts[2 * hitPart];
                con.TraceLine[3] = pnts[2 * hitPart + 1];
                con.TraceLine[4] = pnts[2 * hitPart + 2];
                con.TraceLine[5] = pnts[2 * hitPart + 3];
                con.TraceLine[6] = qx0;
                con.TraceLine[7] = qy0;
            }
            else
            {
                trace_direction = 2;
                qx0 = pnts[2 * pnt_cnt - 2];
                qy0 = pnts[2 * pnt_cnt - 1];
                first_direction = 2;

                con.TraceLine[2] = pnts[2 * hitPart + 2];
                con.TraceLine[3] = pnts[2 * hitPart + 3];
                con.TraceLine[4] = pnts[2 * hitPart];
                con.TraceLine[5] = pnts[2 * hitPart + 1];
                con.TraceLine[6] = qx0;
                con.TraceLine[7] = qy0;
            }

            // One joint condition is reused for every step; only its position and lists change.
            GeoSearchJoint sj = new GeoSearchJoint();
            sj.Time = con.Time;
            sj.TimeSpan = con.TimeSpan;
            sj.Layers.AddRange(con.Layers);
            sj.UseNodeCash = con.UseNodeCash;

            // （3）半直線が接触した要素の中から追跡要素を探索
            bool again = true;
            GeoObjID last_traceID = traceID;
            con.ResultPoints.Add(qx0);
            con.ResultPoints.Add(qy0);
            while (again)
            {
                // Each round adds the current line, then appends its vertices after the entry
                // vertex, so shared joints appear once: a line A,B,C traced forward adds B and C
                // after A.
                con.Results.Add(last_traceID);
                trace = (GeoPolyline)this.GetGeoObject(last_traceID);
                pnt_cnt = trace.PointCount(0);
                pnts = trace.Points[0];

                // Direction 1 leaves at the last vertex; dx1,dy1 is the nearest earlier vertex
                // that differs, so repeated end vertices are skipped, and a line whose vertices
                // all coincide fails with -14. part1 records the end being left (2 for the last
                // vertex, 1 for the first), matching the SearchJoint codes.
                if (trace_direction == 1)
                {
                    part1 = 2 * pnt_cnt;
                    dx0 = pnts[part1 - 2];
                    dy0 = pnts[part1 - 1];
                    int i;
                    for (i = 2; i <= pnt_cnt; i++)
                    {
                        dx1 = pnts[part1 - 2 * i];
                        dy1 = pnts[part1 - 2 * i + 1];
                        if (dx1 != dx0 || dy1 != dy0) break;
                        if (i == pnt_cnt)
                        {
                            con.FailReason = "ライン要素の端部に重複頂点が存在するため追跡方向を計算できません。";
                            con.FailX = dx0;
                            con.FailY = dy0;
                            con.SearchStatus = -14;
                            return con.SearchStatus;
                        }
                    }
                    part0 = 1;
                    con.ResultDirections.Add(1);
                    part1 = 2;
                    for (i = 1; i < pnt_cnt; i++)
                    {
                        con.ResultPoints.Add(pnts[2 * i]);
                        con.ResultPoints.Add(pnts[2 * i + 1]);
                    }
                }
                else
                {
                    // Direction 2 mirrors this: it leaves at the first vertex, looks forward for a
                    // distinct neighbour and appends vertices from second-to-last down to the
                    // first.
                    dx0 = pnts[0];
                    dy0 = pnts[1];
                    int i;
                    for (i = 1; i < pnt_cnt; i++)
                    {
                        dx1 = pnts[2 * i];
                        dy1 = pnts[2 * i + 1];
                        if (dx1 != dx0 || dy1 != dy0) break;
                        if (i == pnt_cnt - 1)
                        {
                            con.FailReason = "ライン要素の端部に重複頂点が存在するため追跡方向を計算できません。";
                            con.FailX = dx0;
                            con.FailY = dy0;
                            con.SearchStatus = -14;
                            return con.SearchStatus;
                        }
                    }
                    part0 = 2;
                    con.ResultDirections.Add(2);
                    part1 = 1;
                    for (i = pnt_cnt - 2; i >= 0; i--)
                    {
                        con.ResultPoints.Add(pnts[2 * i]);
                        con.ResultPoints.Add(pnts[2 * i + 1]);
                    }
                }

                // Heading of the arrival at the joint, from the last distinct vertex toward the
                // end point.
                double lineAngle = Math.Atan2(dy0 - dy1, dx0 - dx1);

                sj.X = dx0;
                sj.Y = dy0;
                sj.Results.Clear();
                sj.Directions.Clear();
                cnt = this.SearchJoint(sj);
                // One result or fewer, such as only the current line itself, leaves nothing to
                // continue with: -15.
                if (sj.Results.Count <= 1)
                {
                    con.FailReason = "追跡候補が見つかりませんでした。";
                    con.FailX = dx0;
                    con.FailY = dy0;
                    con.SearchStatus = -15;
                    break;
                }

                // Each candidate's angle runs from its first distinct vertex back to the joint,
                // measured against the arrival heading and normalised to [0, 2π); the largest
                // wins. Example: arriving heading east, a line leaving north scores 270°, straight
                // on 180°, south 90°, so the leftmost turn is taken. Candidates whose vertices all
                // coincide keep the -100 marker and are skipped.
                double minAngle = -1;
                double angleDummy = 0;
                GeoObjID nextObjID = null;
                for (int i = 0; i < sj.Results.Count; i++)
                {
                    GeoObjID id = (GeoObjID)sj.Results[i];
                    int direction = (int)sj.Directions[i];
                    if (id.ID64 == last_traceID.ID64 && direction == part1)
                        continue;		// 始点を含むラインは次点の候補としない

                    trace = (GeoPolyline)this.GetGeoObject(id);
                    pnt_cnt = trace.PointCount(0);
                    pnts = trace.Points[0];

                    angleDummy = -100;
                    if (direction == 1)
                    {
                        double x0 = pnts[0];
                        double y0 = pnts[1];
                        for (int j = 1; j < pnt_cnt; j++)
                        {
                            double x1 = pnts[2 * j];
                            double y1 = pnts[2 * j + 1];
                            if (x1 != x0 || y1 != y0)
                            {
                                angleDummy = Math.Atan2(y0 - y1, x0 - x1);
                                break;
                            }
                        }
                    }
                    else
                    {
                        int ix = 2 * pnt_cnt;
                        double x0 = pnts[ix - 2];
                        double y0 = pnts[ix - 1];
                        for (int j = 2; j <= pnt_cnt; j++)
                        {
                            double x1 = pnts[ix - 2 * j];
                            double y1 = pnts[ix - 2 * j + 1];
                            if (x1 != x0 || y1 != y0)
                            {
                                angleDummy = Math.Atan2(y0 - y1, x0 - x1);
                                break;
                            }
                        }
                    }
                    if (angleDummy == -100)
                        continue;

                    angleDummy -= lineAngle;
                    if (angleDummy < 0) angleDummy += 2 * Math.PI;
                    if (minAngle < 0 || angleDummy > minAngle)
                    {
                        minAngle = angleDummy;
                        trace_direction = direction;
                        nextObjID = id;
                    }
                }

                // -16: every candidate was excluded.
                if (nextObjID == null)
                {
                    // このままでは他に候補が存在しないので、見なかったことにして引き返す
                    con.FailReason = "適切な追跡候補がありませんでした。";
                    con.FailX = dx0;
                    con.FailY = dy0;
                    con.SearchStatus = -16;
                    break;
                }

                // The trace ends when the chosen line is the current one entered at its other end,
                // a line closing on itself, or the starting line in its starting direction, the
                // ring being closed; the status then stays as it was.
                if (nextObjID.ID64 == last_traceID.ID64 && trace_direction != part1)
                {
                    again = false;
                    break;
                }

                if (nextObjID.ID64 == traceID.ID64 && trace_direction == first_direction)
                {
                    again = false;
                    break;
                }

                last_traceID = nextObjID;

                // The count is checked after the next line is chosen but before it is added, so
                // Results can hold TraceMaxCount + 1 lines when -17 stops the trace.
                if (con.Results.Count > con.TraceMaxCount)
                {
                    con.FailReason = "追跡した要素数が" + con.TraceMaxCount.ToString() + "を超えたため追跡を中断しました。";
                    con.FailX = dx0;
                    con.FailY = dy0;
                    con.SearchStatus = -17;
                    break;
                }
            }

            // On failure the partial Results and ResultPoints are left in place.
            return con.SearchStatus;
        }

        /// <summary>
        /// 指定したＩＤの地図要素を返します。
        /// </summary>
        /// <param name="objID"></param>
        /// <returns></returns>
        public override GeoObject GetGeoObject(GeoObjID objID)
        {
            // The storage is looked up by the ID's StorageID; missing and deleted objects both
            // come back as null.
            if (m_storages[objID.StorageID] == null)
                this.PrepareStorage(objID.StorageID);
            GeoObject ret = ((JStStorage)m_storages[objID.StorageID]).GetObject(objID);
            if (ret == null || ret.Flags.isDeleted)
                return null;
            else
                return ret;
        }

        /// <summary>
        /// 複数のＩＤで指定された地図要素のコレクションを返します。
        /// </summary>
        /// <param name="objIDs">Object type is AlnoRex.GeoObjID.</param>
        /// <param name="objects">Object type is AlnoRex.GeoObjectCollection.</param>
        /// <returns></returns>
        public int GetGeoObjects(ArrayList objIDs, ArrayList objects)
        {
            // Locks on this instance and appends one entry per ID in order, so positions line up
            // with objIDs; always returns 0.
            lock (this)
            {
                foreach (GeoObjID id in objIDs)
                    objects.Add(GetGeoObject(id));	// NULL を含むことがある

                return 0;
            }
        }

        /// <summary>
        /// Adding isn't supported: Debug.Assert fires only in debug builds, and -1 is returned
        /// without touching id.
        /// </summary>
        public int AddGeoObject(GeoObject o, GeoObjID id)
        {
            Debug.Assert(false);		// 何もしない

            return -1;
        }

        /// <summary>
        /// Under a lock on this instance, appends one newly constructed GeoObjID per object
        /// whatever AddGeoObject returns, and returns 0.
        /// </summary>
        public int AddGeoObjects(ArrayList objects, ArrayList objIDs)
        {
            lock (this)
            {
                foreach (GeoObject go in objects)
                {
                    GeoObjID id = new GeoObjID();
                    this.AddGeoObject(go, id);
                    objIDs.Add(id);
                }
                return 0;
            }
        }

        /// <summary>
        /// 指定したＩＤの地図要素を削除します。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override int DeleteGeoObject(GeoObjID id)
        {
            // Deleting isn't supported; the assertion fires only in debug builds and -1 is
            // returned.
            Debug.Assert(false);

            return -1;
        }

        /// <summary>
        /// Calls DeleteGeoObject per ID, ignoring its -1, and returns 0.
        /// </summary>
        public int DeleteGeoObjects(ArrayList objIDs)
        {
            foreach (GeoObjID id in objIDs)
                this.DeleteGeoObject(id);

            return 0;
        }

        /// <summary>
        /// 指定されたトランザクションを元に戻します。
        /// </summary>
        /// <param name="tr">元に戻すトランザクションオブジェクト</param>
        protected override void UndoTransaction(GeoTransaction tr)
        {
        }

        /// <summary>
        /// 指定した地図ファイルに地図を保存します。
        /// </summary>
        /// <param name="filename">地図ファイルへの絶対パス名</param>
        /// <returns></returns>
        public override int Save(string filename)
        {
            // not supported
            Debug.Assert(false);
            // Saving returns -1; the assertion above fires only in debug builds.
            return -1;
        }
    }
}
