/*
 * Shows a web tile map as one layer on the active map view, draws its tiles into that view, and
 * lets the user queue or export the tiles currently in view. A private tile renderer keeps its own
 * view, and Draw re-syncs it only when the host view area changes. Draw then renders into an
 * off-screen bitmap and stretches it onto the host's screen rectangle, applying the legend's
 * alpha, mask and grayscale settings. Legend and home-view settings live in a per-map file under
 * the module's NetMap folder, which Open reads and the Save methods write. The context-menu
 * handlers either write tile-URL job files and start a downloader, or convert cached tiles into
 * image files plus a project file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using AlnoRex.Coordinate;
namespace AlnoRex
{
	/// <summary>
	/// ネット地図ソースクラスです。
	/// </summary>
	public class NetMapSource : MapSource
	{
		/// <summary>
		/// The one layer this source creates; Open gives its layer this ID, and Draw and SaveLegend
		/// look the layer up by it.
		/// </summary>
		private const int ctLayerID = 1;
		/// <summary>
		/// Tile renderer that does the actual fetching and drawing; its view is kept in step with
		/// the host view by Draw.
		/// </summary>
		private NetMapRenderer m_renderer = null;
		/// <summary>
		/// Host view area last pushed to the renderer, compared on every Draw so SetView runs only
		/// after a zoom or pan.
		/// </summary>
		private ViewArea m_lastViewArea = new ViewArea();
		/// <summary>
		/// Operation menu built on first request and reused afterwards.
		/// </summary>
		private ContextMenuStrip m_opeMenu = null;

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		public NetMapSource()
		{
			// The viewport is taken from the active map view, so one must exist before this source
			// is constructed.
			m_renderer = new NetMapRenderer();
			m_renderer.Initialize();
			m_renderer.Projector.Viewport = MapView.ActiveMapView.ClientRectangle;
			//*** 東京付近を中心に
			m_renderer.SetView(35.767f, 139.848f, 14);
		}

		/// <summary>
		/// ネット地図ファイルを開きます。
		/// </summary>
		/// <param name="filename">ネット地図ファイル名</param>
		/// <param name="options">オプション</param>
		/// <returns></returns>
		public override int Open(string filename, MapOpenOptions options)
		{
			// Close is called first so the pin list reflects the previous file's Pinned state
			// before MapFile and Pinned are overwritten.
			Close();

			MapFile = filename;
			Pinned = false;
			MapName = filename;
			MapCoord = GeoCoords.WGS84;
			GeoTransrator transformer = new GeoTransrator
				(MapCoord, GIS.SystemCoord);

			//*** レイヤオブジェクトの用意
			m_renderer.MapName = MapName;
			m_mapBounds = LanvinexMath.GetBounds(4, MapView.ActiveMapView.GetViewBounds());
			MapView mapView = MapView.ActiveMapView;
			// The current view is the fallback home view; it is replaced below only when the
			// settings file supplies one.
			HomeView.Copy(mapView.ViewArea);
			GeoLegend legend = new GeoLegend(GeoObjTypes.Mesh);
			string fileName = GIS.ModulePath + "\\NetMap\\" + MapName;
			// With no settings file, the layer keeps a fresh mesh legend with default settings.
			if (GmiFile.IsExistGmiFile(fileName))
			{
				GmiFile gmiFile = new GmiFile(fileName);
				legend.Copy(gmiFile.Legend);
				if( gmiFile.HomeView != null ) HomeView = gmiFile.HomeView;
			}
			// The layer list is rebuilt on every Open and holds exactly one enabled, visible layer
			// whose ID matches ctLayerID.
			m_layers = new GeoLayers();
			GeoLayer layer = new GeoLayer();
			layer.ID = 1;
			layer.Name = filename;
			layer.Enable = true;
			layer.Visible = true;
			layer.Legends.Add(legend);
			m_layers.AddLayer(layer);

			return MapID;
		}

		/// <summary>
		///  地図を閉じます。
		/// </summary>
		public override void Close()
		{
			// Keeps GIS.PinnedMaps in step with the Pinned flag; the Contains checks mean the file
			// is never added twice, and removing it when not pinned is a no-op.
			if (Pinned && !GIS.PinnedMaps.Contains(MapFile))
			{
				GIS.PinnedMaps.Add(MapFile);
			}
			else if (!Pinned && GIS.PinnedMaps.Contains(MapFile))
			{
				GIS.PinnedMaps.Remove(MapFile);
			}
		}

		/// <summary>
		/// 地図レイヤの凡例を保存します。
		/// </summary>
		public override void SaveLegend()
		{
			string fileName = GIS.ModulePath + "\\NetMap\\" + MapName;
			GmiFile gmiFile = new GmiFile(fileName);
			// Only the first legend of the single layer is saved, which is the same legend Draw
			// reads.
			GeoLayer layer = Layers.GetLayer(ctLayerID);
			gmiFile.Legend.Copy(layer.GetLegendByIndex(0));

			gmiFile.Save(fileName);
		}

		/// <summary>
		/// 表示範囲を保存します。
		/// </summary>
		public override void SaveHomeView()
		{
			// The home view is stored twice as separate copies, once on this source and once in
			// the settings file, so later view changes do not alter either.
			HomeView = new ViewArea(MapView.ActiveMapView.ViewArea);
			string fileName = GIS.ModulePath + "\\NetMap\\" + MapName;
			GmiFile gmiFile = new GmiFile(fileName);
			gmiFile.HomeView = new ViewArea(MapView.ActiveMapView.ViewArea);
			gmiFile.Save(fileName);
		}

		/// <summary>
		/// 地図を描画します。
		/// </summary>
		/// <param name="renderer">マップレンダラ</param>
		/// <param name="g">Graphicsオブジェクト</param>
		/// <param name="drawBounds">描画範囲(X1,Y1,X2,Y2)</param>
		public override void Draw(MapRenderer renderer, System.Drawing.Graphics g, double[] drawBounds)
		{
			//*** 拡大・縮小・移動したら。
			if (!renderer.ViewArea.IsSame(m_lastViewArea))
			{
				// Host system coordinates divided by 3600 give the same decimal latitude and
				// longitude form that the constructor passes to SetView.
				double clng = renderer.ViewArea.X / 3600.0;
				double clat = renderer.ViewArea.Y / 3600.0;
				m_renderer.SetView(clat, clng, renderer.ViewArea.Scale,
					renderer.Width, renderer.Height, renderer.RealWidth);
				// Recorded only after SetView, so the next Draw with an unchanged view skips the
				// re-sync.
				m_lastViewArea.Copy(renderer.ViewArea);
			}

			//*** 地図の取得
			using (Bitmap img = new Bitmap(m_renderer.Projector.Viewport.Width,
					m_renderer.Projector.Viewport.Height))
			{
				// The renderer draws into an off-screen bitmap sized to its own viewport, not to
				// the host's drawing area.
				using (Graphics dg = Graphics.FromImage(img))
				{
						m_renderer.Render(dg);
				}

				//*** 出来上がった地図画像を当該画面座標に描画
				PointF p1 = m_renderer.ScreenToSystem(0, 0);
				PointF p2 = m_renderer.ScreenToSystem(m_renderer.Projector.Viewport.Width,
														m_renderer.Projector.Viewport.Height);

				// The renderer's viewport corners go through system coordinates into host screen
				// coordinates, so the bitmap lands where the host expects that area.
				PointF pp1 = renderer.SystemToScreenF(p1.X, p1.Y);
				PointF pp2 = renderer.SystemToScreenF(p2.X, p2.Y);

				// Min and Abs normalise the corners when an axis is flipped; for example, pp1
				// (0,600) and pp2 (800,0) give a rectangle at (0,0) sized 800 by 600.
				Rectangle rt = new Rectangle(
					(int)Math.Min(pp1.X, pp2.X), (int)Math.Min(pp1.Y, pp2.Y),
					(int)Math.Abs(pp2.X - pp1.X), (int)Math.Abs(pp2.Y - pp1.Y));

				//*** 図法・縮尺・レイヤは単純なコピーなので未対応
				//*** 色・線パターン・平行移動は単純なコピーなので未対応

				double alpha = 1.0;
				// Display settings come from the first legend of the single layer; without a
				// legend the image is copied opaque, unmasked and in colour.
				GeoLegend legend = (GeoLegend)m_layers.GetLayer(ctLayerID).Legends[0];
				bool isMask = false, isGray = false;
				Color mask = Color.Wheat;
				if (legend != null)
				{
					alpha = legend.ImageAlpha;
					isMask = legend.ImageMask;
					if( isMask ) mask = legend.ImageMaskColor;
					isGray = legend.ImageGrayScale;
				}

				// Masking runs before the colour matrix, so pixels of the mask colour end up fully
				// transparent whatever alpha is chosen.
				if( isMask ) img.MakeTransparent(mask);

				// The matrix path runs only when needed; at alpha 1.0 with no grayscale the plain
				// DrawImage below gives the same result.
				if (alpha != 1.0 || isGray)
				{
					//*** 透過度あるいは、モノクロームの指定がある場合
					System.Drawing.Imaging.ColorMatrix cm = new System.Drawing.Imaging.ColorMatrix();
					if (isGray)
					{
						// Each output channel becomes 0.299 R + 0.587 G + 0.114 B, the common
						// luminance weights; for example, pure red (255,0,0) becomes a grey of
						// about 76.
						cm.Matrix00 = cm.Matrix01 = cm.Matrix02 = 0.299f;
						cm.Matrix10 = cm.Matrix11 = cm.Matrix12 = 0.587f;
						cm.Matrix20 = cm.Matrix21 = cm.Matrix22 = 0.114f;
						cm.Matrix33 = (float)alpha;
						cm.Matrix44 = 1.0f;
					}
					else
					{
						cm.Matrix00 = 1.0f;
						cm.Matrix11 = 1.0f;
						cm.Matrix22 = 1.0f;
						cm.Matrix33 = (float)alpha;
						cm.Matrix44 = 1.0f;
					}

					// Drawing with these attributes scales the whole bitmap into rt, and Matrix33
					// multiplies each pixel's alpha by the legend alpha.
					using (System.Drawing.Imaging.ImageAttributes ia = new System.Drawing.Imaging.ImageAttributes())
					{
						ia.SetColorMatrix(cm);

						g.DrawImage(img, rt,
							0.0f, 0.0f,
							img.Width, img.Height,
							GraphicsUnit.Pixel,
							ia);
					}
				}
				else
				{
					//*** 通常通りコピー
					g.DrawImage(img, rt);
				}

			}
			// 暫定の著作権表示を表示する
			MapCreditSkin.TheMapCreditSkin.Text = 
                MapTileLoader.CurrentMap.Credit + " " + MapTileLoader.CurrentMap.Name;
			// The credit label is refreshed on every Draw from whichever map the tile loader
			// currently has selected.
			MapCreditSkin.TheMapCreditSkin.Url = 
                MapTileLoader.CurrentMap.CreditURL;
		}

		/// <summary>
		/// 内容表示部に表示するノードを作成します。
		/// </summary>
		/// <returns>MapSourceNode</returns>
		public override MapSourceNode CreateContentsNode()
		{
			//*** MapSourceNodeは１地図に１つだけ、それを子MapSourceContentsNodeが
			//***  地図回りの種類数分だけもつ。

			MapSourceNode mapSourceNode = new MapSourceNode();
			// One root node per map; each child of the root layer becomes a contents node under
			// it, with its check state taken from the layer's visibility.
			mapSourceNode.Checked = true;
			mapSourceNode.MapID = MapID;
			mapSourceNode.LayerID = ctLayerID;
			mapSourceNode.Text = MapName;
			mapSourceNode.ShowPin = false;
			mapSourceNode.ShowOpe = true;

			GeoLayer rootLayer = Layers.Root;
			for (int i = 0; i < rootLayer.ChildCount; i++)
			{
				GeoLayer layer = rootLayer.GetChildByIndex(i);
				string nodeName = layer.Name;
				// A non-empty layer title is appended in brackets, giving names such as "name [
				// title ] ".
				if (layer.Title.Length != 0) nodeName += " [ " + layer.Title + " ] ";
				MapSourceContentsNode mapSourceContentsNode =
					new MapSourceContentsNode();
				mapSourceContentsNode.Text = nodeName;
				mapSourceContentsNode.MapID = MapID;
				mapSourceContentsNode.LayerID = layer.ID;
				mapSourceContentsNode.Checked = layer.Visible;
				mapSourceContentsNode.Parent = mapSourceNode.ContentsNode;
				mapSourceContentsNode.ShowCheck = true;
				mapSourceContentsNode.ShowIcon = false;
				mapSourceContentsNode.ShowLegend = true;
				mapSourceNode.ContentsNode.ChildNodes.Add(mapSourceContentsNode);
			}
			return mapSourceNode;
		}

		/// <summary>
		/// 内容表示部のノードと子ノードを描画します。
		/// </summary>
		/// <param name="node">描画するノード</param>
		/// <param name="g">描画に使用するGraphicsオブジェクト</param>
		/// <param name="top">上端のY座標</param>
		/// <param name="width">表示領域幅</param>
		public override void DrawContentsNode(MapSourceNode node, Graphics g,
			int top, int width)
		{
			// The root node goes at top with the default height; when it is expanded its height
			// grows to cover the children stacked below it.
			node.Bounds.X = 0;
			node.Bounds.Y = top;
			node.Bounds.Width = width;
			node.Bounds.Height = MapSourceNode.DefaultNodeHeight;
			Bitmap iconBmp = global::AlnoRex.Properties.Resources.WmsMap32;
			Bitmap legendIconBmp = global::AlnoRex.Properties.Resources.ImageLegend16;
			node.DrawNode(g, iconBmp, legendIconBmp);
			iconBmp.Dispose();

			// Each child starts at the previous child's bottom and is indented, so the children
			// form one column under the root row.
			if (node.IsExpand)
			{
				int indent = MapSourceContentsNode.DefaultNodeIndent;
				top = node.Bounds.Bottom;
				foreach (MapSourceContentsNode contentsNode in node.ContentsNode.ChildNodes)
				{
					contentsNode.Bounds.X = indent;
					contentsNode.Bounds.Y = top;
					contentsNode.Bounds.Height = MapSourceContentsNode.DefaultNodeHeight;
					contentsNode.DrawNode(g, null, legendIconBmp);
					top = contentsNode.Bounds.Bottom;
				}
				// The final height spans from the node's top to the last child's bottom, which
				// tells the caller where the next node begins.
				node.Bounds.Height = top - node.Bounds.Top;
			}
			// The legend icon is released only after the loop, because every child row draws with
			// it.
			legendIconBmp.Dispose();
		}

		/// <summary>
		/// 内容表示部のメニューを取得します。
		/// </summary>
		/// <returns></returns>
		public override System.Windows.Forms.ContextMenuStrip GetContentsOperationMenu()
		{
			// The language is checked only when the menu is first built; after that the cached
			// menu is returned unchanged.
			if (m_opeMenu == null)
			{
				bool isJp = GIS.IsLangJp;
				m_opeMenu = new ContextMenuStrip();
				GIS.ApplyCtrlFont(m_opeMenu);
				m_opeMenu.Items.Add(isJp ? 
					"表示範囲のタイルをダウンロードする" : 
					"Download map tiles in view", null, DoMapTileDownLoad);
				m_opeMenu.Items.Add(isJp ? 
					"表示範囲のタイルをエクスポートする" :
					"Export map tiles in view", null, DoMapTiledGI4Save);
			}
			return m_opeMenu;
		}

		/// <summary>
		/// 内容表示部のマウスクリック時の動作を定義します。
		/// </summary>
		/// <param name="node">ノード</param>
		/// <param name="e">マウスイベント</param>
		public override void OnContentsMouseClick(MapSourceNode node, MouseEventArgs e)
		{
			MapSourceContentsNode.HitPlaces place = MapSourceContentsNode.HitPlaces.NotHit;
			MapSourceContentsNode contentsNode = node.ContentsNode.GetHitNode(e.X, e.Y,
															ref place);
			// Clicks that hit no contents node are ignored.
			if (contentsNode == null) return;
			
			if (place == MapSourceContentsNode.HitPlaces.CheckBox)
			{
				// *** チェックボックスを左クリック
				if (e.Button == MouseButtons.Left)
				{
					// Only a left click on the check box toggles the node; the layer's visibility
					// follows it and the whole view redraws.
					contentsNode.Checked = !contentsNode.Checked;
					GeoLayer layer = Layers.GetLayer(contentsNode.LayerID);
					layer.Visible = contentsNode.Checked;
					MapView.ActiveMapView.Redraw();
				}
			}
		}

		/// <summary>
		/// 内容表示部のマウスダブルクリック時の動作を定義します。
		/// </summary>
		/// <param name="node">ノード</param>
		/// <param name="e">マウスイベント</param>
		public override void OnContentsMouseDoubleClick(MapSourceNode node, MouseEventArgs e)
		{
		}

		// ********** 処理メニューイベントハンドラ
		// 表示範囲タイル群をjob.txtにして保存～ダウンロード処理
		private void DoMapTileDownLoad(object sender, EventArgs e)
		{
			MapView mapView = MapView.ActiveMapView;

			// 表示範囲、ズーム
			int zoom = m_renderer.ScaleToZoom( mapView.ViewArea.Scale);
			// The view's screen corners converted to system coordinates bound the area whose tiles
			// are queued.
			PointF p1 = mapView.ScreenToSystem(0, 0);
			PointF p2 = mapView.ScreenToSystem(mapView.Width, mapView.Height);

			MapTileLoader.SelectMap(m_renderer.MapName);
			// The starting zoom comes from the current scale and is clamped into the map's range;
			// jobs then cover every level from there up to MaxZoom.
			if (zoom > MapTileLoader.CurrentMap.MaxZoom)
                zoom = MapTileLoader.CurrentMap.MaxZoom;
			if (zoom < MapTileLoader.CurrentMap.MinZoom)
                zoom = MapTileLoader.CurrentMap.MinZoom;

			// タイルURLの読み込み
			int cnt = 0;
			// Job files share a timestamp prefix plus a three-digit counter, for example a counter
			// of 1 gives the suffix "-001.txt".
			string fileName = "Job" + DateTime.Now.ToString("yyyyMMddHHmmss") + "-";
			string jobName = fileName + cnt.ToString().PadLeft(3, '0') + ".txt";
			string fileFullName = GIS.ModulePath + "\\NetMap\\Jobs\\" + jobName;
			string tmpFullName = GIS.TmpPath + "\\" + jobName;
			if (!Directory.Exists(GIS.ModulePath + "\\NetMap\\Jobs"))
				Directory.CreateDirectory(GIS.ModulePath + "\\NetMap\\Jobs");

			// System coordinates divided by 3600 give the decimal values that the tile index
			// functions and the job header take.
			double sy = p1.Y / 3600.0F, ny = p2.Y / 3600.0F;//少数単位
			double wx = p1.X / 3600.0F, ex = p2.X / 3600.0F;//少数単位

			// Each job file is written under the temp path and moved into the Jobs folder only
			// after it is closed, so the Jobs folder receives finished files.
			StreamWriter outFile = new StreamWriter(tmpFullName, false, System.Text.Encoding.UTF8);
			outFile.WriteLine("JobName=" + m_renderer.MapName);
			outFile.WriteLine("CacheFolder=" + MapTileLoader.CacheFolder);
			outFile.WriteLine("North=" + sy);
			outFile.WriteLine("South=" + ny);
			outFile.WriteLine("West=" + wx);
			outFile.WriteLine("East=" + ex);
			int nTileCount = 0;
			// Starting from the clamped zoom, each level up to and including MaxZoom is walked, so
			// deeper levels add many more tiles.
			for (; zoom <= MapTileLoader.CurrentMap.MaxZoom; zoom++)
			{
				int minX = (int)MapTileLoader.GetTileX(wx, zoom);
				int maxX = (int)MapTileLoader.GetTileX(ex, zoom);
				int maxY = (int)MapTileLoader.GetTileY(sy, zoom);
				int minY = (int)MapTileLoader.GetTileY(ny, zoom);
				// Swapping keeps minY at or below maxY, so the inner loop runs even when the Y
				// index grows in the other direction from latitude.
				if (maxY < minY)
				{
					int wk = maxY;
					maxY = minY;
					minY = wk;
				}
				for (int tileX = minX; tileX <= maxX; tileX++)
				{
					for (int tileY = minY; tileY <= maxY; tileY++)
					{
						List<string> tileURIList = MapTileLoader
							.GetNetTileURL(m_renderer.MapName, zoom, tileX, tileY);
						if (tileURIList != null)
						{
							foreach (string url in tileURIList)
							{
								outFile.WriteLine("URL=" + url);
								nTileCount++;
							}
						}
						// The limit is checked after each tile's URLs are written, so a file can
						// hold somewhat more than 10000 URLs; a new file then starts with the same
						// header lines.
						if (nTileCount > 10000)
						{
							outFile.Flush();
							outFile.Close();
							outFile.Dispose();
							File.Move(tmpFullName, fileFullName);

							cnt++;
							jobName = fileName + cnt.ToString().PadLeft(3, '0') + ".txt";
							fileFullName = GIS.ModulePath + "\\NetMap\\Jobs\\" + jobName;
							tmpFullName = GIS.TmpPath + "\\" + jobName;
							outFile = new StreamWriter(tmpFullName, false, System.Text.Encoding.UTF8);
							outFile.WriteLine("JobName=" + m_renderer.MapName);
							outFile.WriteLine("CacheFolder=" + MapTileLoader.CacheFolder);
							outFile.WriteLine("North=" + sy);
							outFile.WriteLine("South=" + ny);
							outFile.WriteLine("West=" + wx);
							outFile.WriteLine("East=" + ex);
							nTileCount = 0;
						}
					}
				}
			}
			// The last, possibly short, job file is finished and moved the same way.
			outFile.Flush();
			outFile.Close();
			outFile.Dispose();
			File.Move(tmpFullName, fileFullName);

			// ダウンロード!!!
			string exeName = GIS.ModulePath + "\\NetMap\\LanvinexMapDownloader.exe";
			// The downloader is started only if its executable exists; otherwise the job files are
			// simply left in the Jobs folder.
			if (File.Exists(exeName))
				System.Diagnostics.Process.Start(exeName);
		}

		// 表示範囲タイル群をGI4に変換～保存
		private void DoMapTiledGI4Save(object sender, EventArgs e)
		{
			// GI4保存先ディレクトリ
			string saveFolder = "";
			// Cancelling the folder dialog ends the export before any work is done.
			using (FolderBrowserDialog folderDlg = new FolderBrowserDialog())
			{
				if (folderDlg.ShowDialog() != DialogResult.OK)
					return;
				saveFolder = folderDlg.SelectedPath;
			}

			// 表示範囲
			MapView mapView = MapView.ActiveMapView;
			//*** タイルが数百枚にもなってしまうので、「14」固定
			int nLevel = 14;
			// The corners are taken one pixel beyond each edge so tiles touching the view's border
			// are included.
			PointF p1 = mapView.ScreenToSystem(-1, -1);
			PointF p2 = mapView.ScreenToSystem(mapView.Width +1, mapView.Height +1);

			// タイルURL
			MapTileLoader.SelectMap(m_renderer.MapName);
			int maxZoom = MapTileLoader.CurrentMap.MaxZoom;
			// Level 14 is clamped into the map's zoom range, so a map whose MaxZoom is 12 exports
			// at 12.
			if (nLevel > maxZoom) nLevel = maxZoom;
			int minZoom = MapTileLoader.CurrentMap.MinZoom;
			if (nLevel < minZoom) nLevel = minZoom;

			double sy = p1.Y / 3600.0F, ny = p2.Y / 3600.0F;//少数単位
			double wx = p1.X / 3600.0F, ex = p2.X / 3600.0F;//少数単位

			List<int[]> tileList = new List<int[]>();

			int minX = (int)MapTileLoader.GetTileX(wx, nLevel);
			int maxX = (int)MapTileLoader.GetTileX(ex, nLevel);
			int maxY = (int)MapTileLoader.GetTileY(sy, nLevel);
			int minY = (int)MapTileLoader.GetTileY(ny, nLevel);
			if (maxY < minY)
			{
				int wk = maxY;
				maxY = minY;
				minY = wk;
			}

			for (int tileX = minX; tileX <= maxX; tileX++)
			{
				for (int tileY = minY; tileY <= maxY; tileY++)
				{
					List<string> tileURIList = MapTileLoader
						.GetNetTileURL( m_renderer.MapName, nLevel, tileX, tileY);
					if (tileURIList != null)
					{
						foreach (string url in tileURIList)
						{
							// A tile is queued only when a cached file exists for one of its URLs;
							// tiles that were never downloaded are skipped.
							string fileName = MapTileLoader.GetCacheFileName(new Uri(url));
							if (File.Exists(fileName))
								tileList.Add(new int[] {tileX,tileY,nLevel});
						}
					}
				}
			}

			// ダウンロード済みタイルのみ変換
			if (tileList.Count > 0)
			{
				GIS.AppMainForm.OpenProgressBar(true);
				int i = 0;
				bool isCancel = false;
				foreach (int[] tile in tileList)
				{
					i++;
					// The total passed is one more than the tile count; a false return stops the
					// loop and suppresses the project file.
					if (!GIS.AppMainForm.DoProgress(this, i, tileList.Count + 1, ""))
					{
						isCancel = true;
						break;
					}

					GeoBigImageEx biImg = new GeoBigImageEx();
					biImg.PrepareImages(m_renderer.MapName, 
						tile[0], tile[1], tile[2], maxZoom, saveFolder);
				}
				GIS.AppMainForm.CloseProgressBar();

				if (!isCancel)
				{
					// プロジェクトファイルMapProject.xmlの取得・作成
					string ext = ".png";
					// The image extension is read from the first existing .gi4 file by stripping
					// ".gi4", so "a.png.gi4" gives ".png"; with none it stays ".png".
					string[] gi4List = Directory.GetFiles(saveFolder, "*.gi4");
					if (gi4List.Length > 0)
						ext = Path.GetExtension(gi4List[0].Replace(".gi4", ""));

					MapProjectFile mapProj = new MapProjectFile();
					mapProj.FileName = saveFolder + "\\MapProject.xml";
					mapProj.HomeView = mapView.ViewArea.Clone();
					string credit = MapTileLoader.CurrentMap.Credit
						+ " " + MapTileLoader.CurrentMap.Name;
					// The project lists a single image entry matching every file with that
					// extension, credited from the selected map, with the current view as home
					// view.
					mapProj.MapFiles.Add(new MapProjectFile.MapFileInfo(
						"Image", null, MapName, "*" + ext, credit, GIS.SystemCoord));
					mapProj.Save();

					// 以上
					string mes = "地図を出力しました。";
					if (!GIS.IsLangJp) mes = "Map saved.";
					MessageBox.Show(mes);
				}
			}

		}


	}
}
