/*
 * Shows web map tiles as one image layer of the map and exports those tiles for offline use. Open
 * builds a single layer with ID ctLayerID and one image legend, taken from a per-map gmi file
 * under NetMap when that file exists. Draw keeps a private NetMapRenderer in step with the host
 * view, renders it to an offscreen bitmap and stretches that bitmap onto the host's screen
 * rectangle with the legend's transparency, mask and grayscale settings. The context menu's two
 * handlers turn the visible area into tile ranges: one writes download job files and starts an
 * external downloader, the other converts cached tiles into gi4 image sets plus a MapProjectFile.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO;
using AlnoRex.MapRender;
using AlnoRex.Geometries;
using AlnoRex.ShapeFile;
using AlnoRex.Coordinate;
using AlnoRex.PGDDA;
using AlnoRex.Painter;
using AlnoRex.Legend;

namespace AlnoRex
{
    /// <summary>
    /// ネットマップのMapSource派生クラス
    /// </summary>
    public class NetMapSource : MapSource
    {
        /// <summary>
        /// Every layer lookup, legend lookup and contents node in this class uses this ID, because
        /// Open creates exactly one layer with it.
        /// </summary>
        private const int ctLayerID = 1;
        private NetMapRenderer m_renderer = null;           // ネットマップのレンダラー
        /// <summary>
        /// Draw compares the host view against this copy and calls SetView only when they differ,
        /// so unchanged redraws skip recomputing the tile view.
        /// </summary>
        private ViewArea m_lastViewArea = new ViewArea();   // 最後にレンダラーにセットしたビューエリア
        private ContextMenuStrip m_opeMenu = null;          // コンテキストメニュー

        // コンストラクタ
        public NetMapSource()
        {
            // The renderer is sized to the active view's client area and starts centred at
            // latitude 35.767, longitude 139.848, zoom 14 until the first Draw replaces that view
            // with the host's.
            m_renderer = new NetMapRenderer();
            m_renderer.Initialize();
            m_renderer.Projector.Viewport = MapView.ActiveMapView.ClientRectangle;
            m_renderer.SetView(35.767f, 139.848f, 14);
        }

        // 地図ファイルを開く
        public override int Open(string filename, MapOpenOptions options)
        {
            // Called first so that the pin state of any map already loaded is written to
            // GIS.PinnedMaps before MapFile and Pinned are overwritten.
            Close();

            MapFile = filename;   // 地図ファイル名
            Pinned = false;          // ピン止め状態初期化
            MapName = filename;
            MapCoord = GeoCoords.WGS84;
            //ネットマップは世界測地系固定
            GeoTransrator trn = new GeoTransrator(MapCoord, GIS.SystemCoord);
            m_renderer.MapName = MapName;

            // タイルの座標範囲
            m_mapBounds = LanvinexMath.GetBounds(4, MapView.ActiveMapView.GetViewBounds());

            // ホームビューを現在のビューエリアにリセット
            // ビュー状態を保存しておく
            MapView view = MapView.ActiveMapView;
            // HomeView starts as the current view and is replaced below only when the gmi file
            // exists and holds a home view of its own.
            HomeView.Copy(view.ViewArea);

            // レイヤー作成

            GeoLegend lc = new GeoLegend(GeoObjTypes.Image);	// レジェンドを作る

            // gmiファイルを読み込む
            string gmiFile = GIS.ModulePath + "\\NetMap\\" + MapName;
            // Without a gmi file the legend keeps the defaults of a new image legend.
            if (GmiFile.IsExistGmiFile(gmiFile))
            {
                GmiFile gmi = new GmiFile(gmiFile);
                lc.Copy(gmi.Legend);
                if (gmi.HomeView != null) HomeView = gmi.HomeView;
            }

            // Any previous layer set is dropped. The new set holds one layer whose first legend is
            // the one Draw reads back by index 0.
            m_layers = new GeoLayers();
            GeoLayer layer = new GeoLayer();
            layer.ID = ctLayerID;
            layer.Name = filename;
            layer.Enable = true;
            layer.Visible = true;
            layer.Legends.Add(lc);
            m_layers.AddLayer(layer);

            return MapID;
        }

        // 地図ファイルを閉じる
        public override void Close()
        {
            // The filename is added to the shared pinned list when pinned and removed when not, so
            // the list never holds a duplicate entry for this map.
            if (Pinned && !GIS.PinnedMaps.Contains(MapFile))
            {
                GIS.PinnedMaps.Add(MapFile);
            }
            else if (!Pinned && GIS.PinnedMaps.Contains(MapFile))
            {
                GIS.PinnedMaps.Remove(MapFile);
            }
        }

        // 凡例データを保存する
        public override void SaveLegend()
        {
            string gmiFile = GIS.ModulePath + "\\NetMap\\" + MapName;
            GmiFile gmi = new GmiFile(gmiFile);
            // Only the first legend of the single layer is stored, matching the one legend that
            // Open creates.
            gmi.Legend.Copy(Layers.GetLayer(ctLayerID).GetLegendByIndex(0));
            gmi.Save(gmiFile);
        }

        // ホームビューを保存する
        public override void SaveHomeView()
        {
            // The stored home view and the one written to the gmi file are separate copies of the
            // active view, so later view changes affect neither.
            HomeView = new ViewArea(MapView.ActiveMapView.ViewArea);	// 現在の表示範囲をホームビューに

            // gmiファイルを保存
            string gmiFile = GIS.ModulePath + "\\NetMap\\" + MapName;
            GmiFile gmi = new GmiFile(gmiFile);
            gmi.HomeView = new ViewArea(MapView.ActiveMapView.ViewArea);
            gmi.Save(gmiFile);
        }

        // 地図を描画する
        public override void Draw(MapRenderer renderer, Graphics g, double[] drawBounds)
        {
            //表示範囲に変化があったら、ネットマップレンダラーのビューを更新
            if (!renderer.ViewArea.IsSame(m_lastViewArea))
            {
                // Host view coordinates are divided by 3600 to give the degree values SetView
                // takes; for example X = 503,452.8 becomes 139.848. Latitude is passed first.
                double cx = renderer.ViewArea.X / 3600.0;
                double cy = renderer.ViewArea.Y / 3600.0;
                m_renderer.SetView(cy, cx, renderer.ViewArea.Scale, renderer.Width, renderer.Height, renderer.RealWidth);
                // The copy is taken only after SetView succeeds, so the next Draw compares against
                // the view the tile renderer actually uses.
                m_lastViewArea.Copy(renderer.ViewArea);
            }

            //地図描画
            using (Bitmap img = new Bitmap(m_renderer.Projector.Viewport.Width, m_renderer.Projector.Viewport.Height))
            {
                // The private renderer draws at its own viewport size; scaling to the host's scale
                // happens later, through rect.
                using (Graphics mg = Graphics.FromImage(img))
                {
                    m_renderer.Render(mg);
                }

                // The bitmap's two opposite corners go from tile-renderer screen to system
                // coordinates and then into the host renderer's screen. Min and Abs keep rect's
                // width and height positive whichever way either axis runs.
                PointF p1 = m_renderer.ScreenToSystem(0, 0);
                PointF p2 = m_renderer.ScreenToSystem(m_renderer.Projector.Viewport.Width, m_renderer.Projector.Viewport.Height);
                PointF sp1 = renderer.SystemToScreenF(p1.X, p1.Y);
                PointF sp2 = renderer.SystemToScreenF(p2.X, p2.Y);

                Rectangle rect = new Rectangle(
                    (int)Math.Min(sp1.X, sp2.X), (int)Math.Min(sp1.Y, sp2.Y),
                    (int)Math.Abs(sp2.X - sp1.X), (int)Math.Abs(sp2.Y - sp1.Y));

                // 半透明、イメージマスク設定
                double alpha = 1.0;
                bool useMask = false;
                bool grayScale = false;
                Color maskColor = Color.Wheat;
                // Legend settings override the defaults of opaque, unmasked and in colour.
                GeoLegend lc = (GeoLegend) m_layers.GetLayer(ctLayerID).Legends[0];
                if (lc != null)
                {
                    alpha = lc.ImageAlpha;

                    useMask = lc.ImageMask;
                    if (useMask) maskColor = lc.ImageMaskColor;
    
                    grayScale = lc.ImageGrayScale;
                }

                // 透明色を設定
                if(useMask) img.MakeTransparent(maskColor);

                // 半透明、グレースケール設定
                if (alpha != 1.0 || grayScale)
                {
                    // The matrix path runs only when alpha is not 1 or grayscale is on; the plain
                    // DrawImage below skips the per-pixel matrix work.
                    ColorMatrix mtx = new ColorMatrix();
                    if (grayScale)
                    {
                        // グレースケール変換後に透過度を設定
                        
                       mtx.Matrix00 = mtx.Matrix02 = mtx.Matrix01 = 
                       mtx.Matrix10 = mtx.Matrix12 = mtx.Matrix11 = 
                       mtx.Matrix20 = mtx.Matrix22 = mtx.Matrix21 = 0.299f;

                        // These chained assignments run in order, and each statement overwrites
                        // rows set by the one before. The result is row 0 = 0.299, row 1 = 0.587
                        // and row 2 = 0.114, so every output channel equals 0.299R + 0.587G +
                        // 0.114B; pure red (255, 0, 0) becomes about (76, 76, 76).
                        mtx.Matrix10 = mtx.Matrix12 = mtx.Matrix11 =
                        mtx.Matrix20 = mtx.Matrix22 = mtx.Matrix21 =0.587f;
                        
                        mtx.Matrix20 = mtx.Matrix22 = mtx.Matrix21 = 0.114f;

                        // Matrix33 scales the source alpha; with ImageAlpha 0.5, an opaque pixel
                        // is drawn at half opacity.
                        mtx.Matrix33 = (float)alpha; // 透過度
                        mtx.Matrix44 = 1;
                    }
                    else
                    {
                        // Without grayscale the colour rows stay an identity matrix, so only alpha
                        // changes.
                        mtx.Matrix00 = mtx.Matrix11 = mtx.Matrix22 = 1;
                        mtx.Matrix33 = (float)alpha; // 透過度
                        mtx.Matrix44 = 1;
                    }


                    using (ImageAttributes ia = new ImageAttributes())
                    {
                        ia.SetColorMatrix(mtx);

                        // The whole bitmap is used as the source and stretched into rect, the same
                        // target as the unadjusted path.
                        g.DrawImage(img, rect, 0.0f, 0.0f, img.Width, img.Height, GraphicsUnit.Pixel, ia);
                    }
                }
                else
                {
                    g.DrawImage(img, rect);
                }
            }

            //地図クレジット情報保存
            MapCreditSkin.TheMapCreditSkin.Text = MapTileLoader.CurrentMap.Credit + " " + MapTileLoader.CurrentMap.Name;
            MapCreditSkin.TheMapCreditSkin.Url = MapTileLoader.CurrentMap.CreditURL;
        }

        // 内容ノード作成
        public override MapSourceNode CreateContentsNode() 
        {
            MapSourceNode mapNode = new MapSourceNode();
            mapNode.Checked = true;
            mapNode.MapID = MapID;
            mapNode.LayerID = ctLayerID;
            mapNode.Text = MapName;
            mapNode.ShowPin = false;   // ピンは出さない
            mapNode.ShowOpe = true;     // コンテキストメニューは出す

            // レイヤーごとに内容ノードを作る
            GeoLayer root = Layers.Root;
            // One checkable child is added per child of the layer root. Its check state mirrors
            // the layer's Visible flag, and a non-empty Title is appended in brackets.
            for (int i = 0; i < root.ChildCount; i++)
            {
                GeoLayer layer = root.GetChildByIndex(i);
                string text = layer.Name;
                if (layer.Title.Length != 0) text = text + " [ " + layer.Title + " ] ";

                MapSourceContentsNode tileNode = new MapSourceContentsNode();
                tileNode.Text = text;
                tileNode.MapID = MapID;
                tileNode.LayerID = layer.ID;
                tileNode.Checked = layer.Visible;
                tileNode.Parent = mapNode.ContentsNode;
                tileNode.ShowCheck = true;
                tileNode.ShowIcon = false;
                tileNode.ShowLegend = true;
                mapNode.ContentsNode.ChildNodes.Add(tileNode);
            }

            return mapNode;
        }

        // 内容ノードを描画
        public override void DrawContentsNode(MapSourceNode node, Graphics g, int top, int width)
        {		
            // 位置とサイズを設定
            node.Bounds.X = 0;
            node.Bounds.Y = top;
            node.Bounds.Width = width;
            node.Bounds.Height = MapSourceNode.DefaultNodeHeight;

            // ノードを描く
            Bitmap map_bmp = Properties.Resources.WmsMap32;
            // map_bmp is disposed straight after the parent node is drawn. lg_bmp stays alive
            // until after the loop because every child node draws with it.
            Bitmap lg_bmp = Properties.Resources.ImageLegend16;
            node.DrawNode(g, map_bmp, lg_bmp);
            map_bmp.Dispose();

            // 展開してたら子ノードをすべて表示
            if (node.IsExpand)
            {
                int indent = MapSourceContentsNode.DefaultNodeIndent;
                // Children are stacked downward from the parent's bottom edge at a fixed indent.
                // The parent's height then grows to cover them, so hit testing and the next node's
                // top include the expanded list.
                int cnt_top = node.Bounds.Bottom;

                foreach (MapSourceContentsNode cnode in node.ContentsNode.ChildNodes)
                {
                    cnode.Bounds.X = indent;
                    cnode.Bounds.Y = cnt_top;
                    cnode.Bounds.Height = MapSourceContentsNode.DefaultNodeHeight;

                    // 描く
                    cnode.DrawNode(g, null, lg_bmp);
                    cnt_top = cnode.Bounds.Bottom;
                }
                // ノードのサイズを修正
                node.Bounds.Height = cnt_top - node.Bounds.Top;
            }
            lg_bmp.Dispose();
        }

        // 内容の操作コンテキストメニューを取得
        public override ContextMenuStrip GetContentsOperationMenu() 
        {
            // The menu is built once on first request. The language chosen at that moment stays
            // for the life of this source.
            if (m_opeMenu == null)
            {
                bool isJp = GIS.IsLangJp;

                m_opeMenu = new ContextMenuStrip();
                GIS.ApplyCtrlFont(m_opeMenu);

                // 表示範囲のタイルのダウンロード
                m_opeMenu.Items.Add(isJp?
                    "表示範囲のタイルをダウンロードする":
                    "Download map tiles in view",
                    null, 
                    new EventHandler(this.DoMapTileDownLoad));
                // 表示範囲のタイルのエクスポート
                m_opeMenu.Items.Add(isJp ?
                    "表示範囲のタイルをエクスポートする" :
                    "Export map tiles in view",
                    null, 
                    new EventHandler(this.DoMapTiledGI4Save));
            }
            return m_opeMenu;

        }

        // 内容ツリーのマウスクリックイベント
        public override void OnContentsMouseClick(MapSourceNode node, MouseEventArgs e)
        {
            MapSourceContentsNode.HitPlaces hit = MapSourceContentsNode.HitPlaces.NotHit;
            // Only a left click on a child's checkbox has an effect. It flips the node, copies the
            // state into the matching layer's Visible flag and redraws the active view.
            MapSourceContentsNode hitNode = node.ContentsNode.GetHitNode(e.X, e.Y, ref hit);
            if (hitNode == null) return;

            // 左クリック
            if (hit == MapSourceContentsNode.HitPlaces.CheckBox)
            {
                if (e.Button == MouseButtons.Left)
                {
                    hitNode.Checked = !hitNode.Checked;
                    GeoLayer layer = Layers.GetLayer(hitNode.LayerID);
                    layer.Visible = hitNode.Checked;
                    MapView.ActiveMapView.Redraw();
                }
            }

        }

        // 内容ツリーのマウスダブルクリックイベント
        public override void OnContentsMouseDoubleClick(MapSourceNode node, MouseEventArgs e)
        {
            
        } 

        // 表示範囲タイルのダウンロード
        private void DoMapTileDownLoad(object sender, EventArgs e)
        {
            //地図パラメータを取得

            MapView view = MapView.ActiveMapView;
            // Downloads start at the zoom matching the current scale, clamped to the map's
            // MaxZoom. Every level from there up to MaxZoom is then listed for the same area.
            int zoom = m_renderer.ScaleToZoom(view.ViewArea.Scale);
            PointF northWest = view.ScreenToSystem(0, 0);  //左北
            PointF southEast = view.ScreenToSystem(view.Width, view.Height); //右南

            //最大ズームを超えているならこの地図の計算では最大ズームに
            MapTileLoader.SelectMap( m_renderer.MapName);
            if (zoom > MapTileLoader.CurrentMap.MaxZoom) 
                zoom = MapTileLoader.CurrentMap.MaxZoom;
 
            // ジョブファイルパス
            int jobSerial = 0;
            // The job base name carries a timestamp to the second. A three-digit serial follows
            // it, so a split job becomes ...-000.txt, ...-001.txt and so on.
            string jobName = "Job" + DateTime.Now.ToString("yyyyMMddHHmmss") + "-";
            string filename = jobName + jobSerial.ToString().PadLeft(3, '0') + ".txt";
            string jobPath = GIS.ModulePath + "\\NetMap\\Jobs\\" + filename;
            string tmpPath = GIS.TmpPath + "\\" + filename;

            // Each file is written under the temp folder and moved into Jobs only after it is
            // closed. The Jobs folder therefore only receives finished files.
            if (!Directory.Exists(GIS.ModulePath + "\\NetMap\\Jobs")) 
                Directory.CreateDirectory(GIS.ModulePath + "\\NetMap\\Jobs");

            //入力完了
            double n = northWest.Y / 3600.0f;
            double s = southEast.Y / 3600.0f;
            double w = northWest.X / 3600.0f;
            double east = southEast.X / 3600.0f;

            // テキストファイルを出力
            StreamWriter sw = new StreamWriter(tmpPath, false, System.Text.Encoding.UTF8);
            sw.WriteLine("JobName=" + m_renderer.MapName);
            sw.WriteLine("CacheFolder=" + MapTileLoader.CacheFolder);
            sw.WriteLine("North=" + n.ToString());
            sw.WriteLine("South=" + s.ToString());
            sw.WriteLine("West=" + w.ToString());
            sw.WriteLine("East=" + east.ToString());
            int cnt = 0;

            int tileWidth, tileHeight,iExchange;
            for (; zoom <= MapTileLoader.CurrentMap.MaxZoom; zoom++)
            {
                // 指定範囲のタイル座標を計算して、ダウンロード
                tileWidth = (int)MapTileLoader.GetTileX(w, zoom);
                // tileWidth holds the tile column of the west edge and tileHeight that of the east
                // edge; the x loop runs between them inclusively.
                tileHeight = (int)MapTileLoader.GetTileX(east, zoom);
                int iTileNorth = (int)MapTileLoader.GetTileY(n, zoom);
                int iTileSouth = (int)MapTileLoader.GetTileY(s, zoom);
                // After the swap iTileSouth holds the smaller row number, so the y loop always
                // runs upward whichever edge maps to the lower row.
                if (iTileNorth < iTileSouth)
                {
                    iExchange = iTileNorth;
                    iTileNorth = iTileSouth;
                    iTileSouth = iExchange;
                }

                for (int x = tileWidth; x <= tileHeight; x++)
                {
                    for (int y = iTileSouth; y <= iTileNorth; y++)
                    {
                        // A tile may yield several URLs, and each one is written as its own URL
                        // line and counted separately.
                        List<string> urls = MapTileLoader.GetNetTileURL(m_renderer.MapName, zoom, x, y);
                        foreach(string url in urls)
                        {
                            sw.WriteLine("URL=" + url);
                            cnt++;
                        }

                        // リストが長くなったら分割
                        if (cnt > 10000)
                        {
                            sw.Flush();
                            sw.Close();
                            sw.Dispose();

                            File.Move(tmpPath, jobPath);

                            jobSerial++;
                            filename = jobName + jobSerial.ToString().PadLeft(3, '0') + ".txt";
                            jobPath = GIS.ModulePath + "\\NetMap\\Jobs\\" + filename;
                            tmpPath = GIS.TmpPath + "\\" + filename;
                            sw = new StreamWriter(tmpPath, false, System.Text.Encoding.UTF8);
                            sw.WriteLine("JobName=" + m_renderer.MapName);
                            sw.WriteLine("CacheFolder=" + MapTileLoader.CacheFolder);
                            sw.WriteLine("North=" + n.ToString());
                            sw.WriteLine("South=" + s.ToString());
                            sw.WriteLine("West=" + w.ToString());
                            sw.WriteLine("East=" + east.ToString());
                            cnt = 0;
                        }

                    }
                }                
            }

            sw.Flush();
            sw.Close();
            sw.Dispose();

            // The last file is moved even when it holds only the header and no URL lines.
            File.Move(tmpPath, jobPath);

            //ジョブ実行アプリを起動
            string jobApp = GIS.ModulePath + "\\NetMap\\LanvinexMapDownloader.exe";
            // The downloader is started with no arguments, so it must find the job files in
            // NetMap\Jobs by itself. If the executable is absent the job files still remain.
            if (File.Exists(jobApp)) System.Diagnostics.Process.Start(jobApp);
        }

        // 表示範囲タイルのGI4形式の保存
        private void DoMapTiledGI4Save(object sender, EventArgs e)
        {
            //地図パラメータを取得
            string folder = "";
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
               // Cancelling the folder dialog ends the export before any tile work.
               if(dlg.ShowDialog() != DialogResult.OK) return;
               folder = dlg.SelectedPath;
            }


            MapView view = MapView.ActiveMapView;
            // Export always starts at zoom 14, lowered to the map's MaxZoom when that is smaller,
            // whatever the current view scale.
            int zoom = 14;
            // The corners are taken one pixel outside the view on each side, so tiles touching the
            // edge are included.
            PointF northWest = view.ScreenToSystem(-1, -1);  //左北
            PointF southEast = view.ScreenToSystem((int)view.Width+1, (int)view.Height+1); //右南

            //最大ズームを超えているならこの地図の計算では最大ズームに
            MapTileLoader.SelectMap(m_renderer.MapName);
            int currentMaxZoom = MapTileLoader.CurrentMap.MaxZoom;

            //指定した地図ズーム値が出力可能なズームより大きいなら、指定を下げる
            if (zoom > currentMaxZoom) zoom = currentMaxZoom;

            double n = northWest.Y / 3600.0f;
            double s = southEast.Y / 3600.0f;
            double w = northWest.X / 3600.0f;
            double east = southEast.X / 3600.0f;

            // ファイルの抽出
            List<int[]> tiles = new List<int[]>();
            
            int minTX = (int)MapTileLoader.GetTileX(w, zoom);
            int maxTX = (int)MapTileLoader.GetTileX(east, zoom);
            int minTY = (int)MapTileLoader.GetTileY(n, zoom);
            int maxTY = (int)MapTileLoader.GetTileY(s, zoom);
            // After the swap minTY is the smaller row, so the y loop runs upward.
            if (minTY > maxTY)
            {
                int tmp = minTY;
                minTY = maxTY;
                maxTY = tmp;
            }

            for (int x = minTX; x <= maxTX; x++)
            {
                for (int y = minTY; y <= maxTY; y++)
                {
                    List<string> urls = MapTileLoader.GetNetTileURL(m_renderer.MapName, zoom, x, y);
                    foreach (string url in urls)
                    {
                        string file = MapTileLoader.GetCacheFileName(new Uri(url));
                        // Only tiles already present in the download cache are exported. Each
                        // cached URL adds one entry holding its tile column, row and zoom.
                        if (File.Exists(file))
                        {
                            tiles.Add(new int[] { x, y, zoom});
                        }
                    }
                }
            }

            if (tiles.Count > 0)
            {
                // 画像タイルコンバート
                foreach (int[] t in tiles)
                {
                    //指定した地図ズーム値から、出力可能なズーム値までタイルを作成
                    GeoBigImageEx gbi = new GeoBigImageEx();
                    // Each cached tile is expanded into images for every zoom from its own level
                    // up to currentMaxZoom, written into the chosen folder.
                    gbi.PrepareImages(m_renderer.MapName, t[0], t[1], t[2], currentMaxZoom, folder);
                }

                //拡張子を拾って
                string fileType = ".png";
                string[] files = Directory.GetFiles(folder, "*.gi4");
                // The first gi4 file sets the image type by stripping ".gi4" and taking the
                // remaining extension; "x.jpg.gi4" gives ".jpg". With no gi4 files the type stays
                // ".png".
                if(files.Length > 0) fileType = Path.GetExtension(files[0].Replace(".gi4",""));

                // マッププロジェクトファイルを出力
                MapProjectFile project = new MapProjectFile();
                // The project file records the current view as its home view and one WGS84 image
                // map entry matching the chosen extension. No message is shown when no cached tile
                // was found.
                project.FileName = folder + "\\MapProject.xml";
                project.HomeView = view.ViewArea.Clone();
                project.MapFiles.Add(new MapProjectFile.MapFileInfo
                    ("Image", null, MapName, "*"+fileType, GeoCoords.WGS84));

                project.Save();

                string mess = "地図を出力しました。";
                if (!GIS.IsLangJp) mess = "Map saved.";
                System.Windows.Forms.
                    MessageBox.Show(mess);
            }

        } 

    }
}   // namespace AlnoRex
