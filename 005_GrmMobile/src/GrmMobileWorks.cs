/*
 * Adds GPS features to the host GIS as a plugin: connecting a receiver over a COM port or a
 * built-in source, making the active map view follow the fix, recording track logs and checkpoint
 * sets as shapefiles, and exporting the visible maps for a mobile device. Initialize builds the
 * menus and reads saved settings. The connect handler creates m_gps and starts timerGpsTracing,
 * whose tick moves the view. The tracking and checkpoint start handlers open ShapeFileWriter
 * fields; the matching end handlers close them, move the files into a dated subfolder of
 * m_saveFolder and open them as map sources. The m_ flags must stay equal to their menu items'
 * Checked state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using System.Device.Location;
using AlnoRex;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert.GPS;
using AlnoRex.DataConvert.Grid;
using AlnoRex.DataConvert.Shape;
using AlnoRex.Plugins;
using AlnoRex.StdCtrls;


namespace GrmMobile
{
	/// <summary>
	/// GPS機能プラグインクラス
	/// </summary>
	public class GrmMobileWorks : IAppPlugin
	{

        /// <summary>
        /// The current receiver, null while disconnected. The connect handler creates an
        /// InternalGPS or a GPS depending on m_useInnerGPS. The tracking and checkpoint commands
        /// refuse to start while this is null.
        /// </summary>
        IGPS m_gps = null;

		/// <summary>
		/// When true, the connect handler creates InternalGPS and keeps the previous port and baud
		/// values instead of taking them from the dialog. It is saved under GpsUseInnerGPS.
		/// </summary>
		bool m_useInnerGPS = false;

		/// <summary>
		/// COM port for the serial receiver. The default is replaced by the GpsComPortName setting
		/// in Initialize and by the settings dialog.
		/// </summary>
		string m_portName = "COM5";

		/// <summary>
		/// Baud rate passed to SetConnection. It is only preset in the settings dialog when it is
		/// positive.
		/// </summary>
		int m_baudRate = 9600;

		/// <summary>
		/// Interval of timerGpsTracing in milliseconds, i.e. how often the view is updated from the
		/// receiver. It is read from and saved to the configuration, but the settings dialog never
		/// changes it.
		/// </summary>
		int m_gpsInterval = 1000;

		/// <summary>
		/// Root folder for finished track and checkpoint files. When it does not exist, including
		/// when it is empty, the end handlers ask for a folder and save the choice.
		/// </summary>
		string m_saveFolder = "";

		/// <summary>
		/// Converts receiver positions from JGD2000 in seconds to the system coordinate. It is
		/// created on the first connect and then kept. Both timer handlers skip positions while it
		/// is null.
		/// </summary>
		GeoTransrator m_trans = null;

		/// <summary>
		/// Drives OnTimerGpsTracking, which empties the receiver's buffered snapshots into the
		/// track writer. Its Tick handler is attached when tracking starts and detached when it
		/// ends.
		/// </summary>
		Timer timerGpsTracking = new Timer();
		/// <summary>
		/// Converts system coordinates to WorldJGD2000 for the stored track points. It is only
		/// created in Initialize when a main form exists.
		/// </summary>
		GeoTransrator m_trackTrans = null;

 		/// <summary>
 		/// Writer for the running track log. It is non-null from the start of tracking until the
 		/// end handler closes it or Dispose runs.
 		/// </summary>
 		ShapeFileWriter m_trackWriter = null;

		/// <summary>
		/// True between the start and end of a tracking session. A disconnect does not clear it, so
		/// a later reconnect restarts receiver-side tracking.
		/// </summary>
		bool m_gpsTracking = false;

		/// <summary>
		/// Full path of the temporary track shapefile under GIS.ModulePath. The end handler derives
		/// both the source and destination names from it.
		/// </summary>
		string m_trackFile = "";
		
		/// <summary>
		/// Satellite indicator skin, created on the first successful connect and reused afterwards.
		/// It is added to the view on connect, removed on disconnect, and updated on every tracing
		/// tick.
		/// </summary>
		GpsSatSkin m_gpsSatSkin = null;

		/// <summary>
		/// Fires OnTimerGpsTracing every m_gpsInterval milliseconds while connected.
		/// </summary>
		Timer timerGpsTracing = new Timer();

		/// <summary>
		/// Whether the view follows the GPS position. It mirrors m_menuItemGpsTracing.Checked and
		/// is cleared whenever the user slides the map.
		/// </summary>
		bool m_gpsTracing = false;

		/// <summary>
		/// Milliseconds between tracked points. It is used both as the interval of timerGpsTracking
		/// and as the argument to StartTracking.
		/// </summary>
		int m_trackInterval = 5000;

		private const string ctKeyCheckExportFolder = "LastCheckExportFolder";
		private const string ctKeyTrackExportFolder = "LastTrackExportFolder";
		private const string ctKeyTrackImportFolder = "LastTrackImportFolder";

		/// <summary>
		/// The menu items are kept so that other handlers and LockGps can change their Text and
		/// Checked state. They stay null when Initialize found no main form.
		/// </summary>
		ToolStripMenuItem m_menuItemGpsConnect = null;
		ToolStripMenuItem m_menuItemGpsTracing = null;
		ToolStripMenuItem m_menuItemGpsTracking = null;
		ToolStripMenuItem m_menuItemGpsCheckPoint = null;
		ToolStripMenuItem m_menuItemGpsNavigationVisible = null;

		/// <summary>
		/// Released in the disconnect branch of the connect handler whenever it is non-null.
		/// </summary>
		GeoCoordinateWatcher m_locationWatcher = null;

		/// <summary>
		/// Draws the tracked points on the active view. It exists only during a tracking session
		/// and is disposed by the end handler.
		/// </summary>
		GpsTrackingPointsSkin m_gpsTrackingSkin = null;

		/// <summary>
		/// True while checkpoint mode is active; the checkpoint menu handler uses it to choose
		/// between starting and ending.
		/// </summary>
		bool m_gpsPointing = false;

		/// <summary>
		/// Path of the temporary checkpoint shapefile. The end handler later reuses this field, and
		/// m_pointWriter, as scratch space while writing the line and polygon files.
		/// </summary>
		string m_pointFile = "";
		ShapeFileWriter m_pointWriter = null;

		/// <summary>
		/// Checkpoint skin. It is given m_pointWriter as PointWriter, receives calibration fixes
		/// from the tracing timer, and supplies the length and area that the end handler stores.
		/// </summary>
		GpsCheckPointsSkin m_gpsCheckPointsSkin = null;


		/// <summary>
		/// プラグインが初期化された時に呼び出されます
		/// </summary>
		public bool Initialize()
		{

			//言語を調べる

			bool isJp = GIS.Localizer.IsLangJp;

			//ライセンスチェック

			LicenseForm frmLic = new LicenseForm(isJp ? "GPSプラグイン" : "GPS plugin", "GpsPlugin");
			// The dialog is shown only when the first check fails. The second check then decides
			// whether a license entered in the dialog is enough to continue.
			if (!frmLic.CheckLicense())
				frmLic.ShowDialog();

			// Without a license the method still returns true, so the plugin loads, but no menus
			// are added and no settings are read.
			if (!frmLic.CheckLicense())
			{
				frmLic.Dispose();
				return true;
			}

			//メインメニューへの追加

			GrmMainForm frmMain = GrmMainForm.MainForm;
			// The menus, the button skin, the slide handler and m_trackTrans are all created only
			// when a main form exists. Otherwise every menu field stays null.
			if (frmMain != null)
			{
				// The lookup uses the localized caption, so it finds the File menu only under the
				// current language's label.
				ToolStripMenuItem menuFile = AlnoRex.CtrlHelpers.Menu.FindMenu(frmMain.MainMenu, isJp ? "ファイル(&F)" : "File(&F)", false);
				if (menuFile != null)
				{
					ToolStripMenuItem menuExport = AlnoRex.CtrlHelpers.Menu.FindMenu(menuFile, isJp ? "エクスポート(&E)" : "Export(&E)", false);
					// An existing Export submenu is reused, so the mobile export entry joins it
					// instead of creating a second Export menu.
					if (menuExport == null)
					{
                        menuExport = new ToolStripMenuItem(isJp ? "エクスポート(&E)" : "Export(&E)");
						menuFile.DropDownItems.Add(menuExport);
					}

					ToolStripMenuItem menuExpMobileMap = new ToolStripMenuItem(isJp ? "モバイル用地図データ出力(&P)" : "Export map for mobile device(&P)",
					                                                           null, new EventHandler(MenuFileExportMobileMap));
					menuExport.DropDownItems.Add(menuExpMobileMap);
				}

				// The GPS menu is built in this order: connect, map interlock, navigation submenu,
				// tracking, checkpoint, help.
				ToolStripMenuItem menuGps = new ToolStripMenuItem("GPS(&G)");

				// The Checked state of this item records whether a receiver is connected; its
				// handler reads Checked from the sender to decide whether to connect or
				// disconnect.
				m_menuItemGpsConnect = new ToolStripMenuItem(isJp ? "GPSに接続する(&C)" : "Connect GPS(&C)", null, new EventHandler(menuItemGpsConnect_Click));
				m_menuItemGpsConnect.Checked = false;
				menuGps.DropDownItems.Add(m_menuItemGpsConnect);

				m_menuItemGpsTracing = new ToolStripMenuItem(isJp ? "地図をGPSと連動する(&A)" : "Interlock GPS and Map(&A)", null, new EventHandler(menuItemGpsTrace_Click));
				m_menuItemGpsTracing.Checked = false;
				menuGps.DropDownItems.Add(m_menuItemGpsTracing);

				ToolStripMenuItem menuGpsNavi = new ToolStripMenuItem(isJp ? "ナビゲーション(&N)" : "Navigation(&N)", null);
				if (menuGpsNavi != null)
				{
					ToolStripMenuItem menuItem = null;

					// Stored in a field so that setting a destination can also tick this item.
					menuItem = new ToolStripMenuItem(isJp ? "ナビゲーションを表示する(&V)" : "Show navigation(&V)", null, new EventHandler(menuItemGpsNaviShowNavigation_Click));
					menuItem.Checked = false;
					menuGpsNavi.DropDownItems.Add(menuItem);
					m_menuItemGpsNavigationVisible = menuItem;

					menuItem = new ToolStripMenuItem(isJp ? "目的地を設定する(&T)" : "Set destination(&T)", null, new EventHandler(menuItemGpsNaviSetTargetPlace_Click));
					menuItem.Checked = false;
					menuGpsNavi.DropDownItems.Add(menuItem);
				}
				menuGps.DropDownItems.Add(menuGpsNavi);

				// One item both starts and ends tracking, depending on m_gpsTracking; its text
				// changes while a session runs.
				m_menuItemGpsTracking = new ToolStripMenuItem(isJp ? "トラッキングを開始する(&T)" : "Start tacking(&T)", null, new EventHandler(menuItemGpsTracking_Click));
				menuGps.DropDownItems.Add(m_menuItemGpsTracking);

				// Like the tracking item, this one toggles checkpoint mode through m_gpsPointing.
				m_menuItemGpsCheckPoint = new ToolStripMenuItem(isJp ? "チェックポイントを開始する(&P)" : "Start CheckPoint(&P)", null, new EventHandler(menuItemGpsCheckPoint_Click));
				menuGps.DropDownItems.Add(m_menuItemGpsCheckPoint);

				ToolStripMenuItem menuGpsHelp = new ToolStripMenuItem(isJp ? "GPS機能のヘルプを表示する(&H)" : "Show help(&H)", null, new EventHandler(menuItemGpsShowHelp_Click));
				menuGps.DropDownItems.Add(menuGpsHelp);

				frmMain.MainMenu.Items.Add(menuGps);

				//表示位置表示スキンの登録

				GPSButtonSkin skin = new GPSButtonSkin(MapView.ActiveMapView);
				// The skin gets this plugin through Works. OnViewResize is called once after
				// adding it, before any resize event has happened.
				MapView.ActiveMapView.Skins.Add(skin);
				skin.Works = this;
				skin.Visible = true;
				skin.OnViewResize();
					
				// Any slide of the active map turns off following, so the next tracing tick does
				// not pull the view back to the GPS position.
				MapView.ActiveMapViewSlideStarted += this.MapView_ActiveMapViewSlideStarted;

				//トラッキング用

				m_trackTrans = new GeoTransrator(GIS.SystemCoord, GeoCoords.WorldJGD2000);

			}

			//設定の取り出し

			if (GIS.AppConfig.Contains("GpsUseInnerGPS"))
				m_useInnerGPS = System.Convert.ToBoolean(GIS.AppConfig["GpsUseInnerGPS"]);

			// Each setting is read only when its key exists; otherwise the field default stays. A
			// value that is not a valid number makes Convert throw, and the exception leaves
			// Initialize.
			if (GIS.AppConfig.Contains("GpsComPortName"))
				m_portName = GIS.AppConfig["GpsComPortName"];

			if (GIS.AppConfig.Contains("GpsComPortBaudRate"))
				m_baudRate = System.Convert.ToInt32(GIS.AppConfig["GpsComPortBaudRate"]);

			if (GIS.AppConfig.Contains("GpsComPortInterval"))
				m_gpsInterval = System.Convert.ToInt32(GIS.AppConfig["GpsComPortInterval"]);

			if (GIS.AppConfig.Contains("GpsComPortTrackInterval"))
				m_trackInterval = System.Convert.ToInt32(GIS.AppConfig["GpsComPortTrackInterval"]);

			if (GIS.AppConfig.Contains("GpsTrackSaveFolder"))
				m_saveFolder = GIS.AppConfig["GpsTrackSaveFolder"];

			// Every path returns true, whether or not the license check passed.
			return true;

		}
		/// <summary>
		/// Setting the field and the menu Checked flag in one chained assignment keeps them equal.
		/// Tracing ticks still update the cursor and height, but they no longer move the view.
		/// </summary>
		private void MapView_ActiveMapViewSlideStarted()
		{

			m_gpsTracing = m_menuItemGpsTracing.Checked = false;
		}


		/// <summary>
		/// プラグインが破棄される時に呼び出されます
		/// </summary>
		public void Dispose()
		{

			// The timers are disposed first so that no Tick handler runs against the writers and
			// receiver released below.
			timerGpsTracing.Dispose();
			timerGpsTracking.Dispose();

			// An unfinished track or checkpoint log is closed but left under GIS.ModulePath; it is
			// not moved or opened as a map.
			if (m_trackWriter != null)
			{
				m_trackWriter.Close();
				m_trackWriter = null;
			}

			if (m_pointWriter != null)
			{
				m_pointWriter.Close();
				m_pointWriter = null;
			}

			// The receiver is disconnected here rather than disposed, and then dropped.
			if (m_gps != null)
			{
				m_gps.Disconnect();
				m_gps = null;
			}
		}


		/// <summary>
		/// GPSに接続
		/// </summary>
		public void LockGps()
		{

			// Requires the menu items, so it only works after Initialize ran with a main form
			// present.
			bool isConnect = m_menuItemGpsConnect.Checked;
			// When already connected, only following is turned back on, for example after a slide
			// had cleared it.
			if (isConnect)
			{

				//トレースのみ開始

				m_gpsTracing = m_menuItemGpsTracing.Checked = true;
			}
			else
			{
				// When not connected, this runs the normal connect flow with the menu item as
				// sender. It shows the settings dialog and, on success, also turns following on.
				// The null EventArgs are never read by that handler.
				menuItemGpsConnect_Click(m_menuItemGpsConnect, null);
			}

		}


        //地図出力メニュー

        void MenuFileExportMobileMap(object sender, EventArgs e)
        {

            //モバイル端末用地図出力ダイアログ

            MobileMapExportForm frmExport = new MobileMapExportForm();

            // Cancelling disposes the dialog and exports nothing. On OK its three values are
            // copied out before it is disposed.
            if (frmExport.ShowDialog() != DialogResult.OK)
            {
                frmExport.Dispose();
                return;
            }

            string exportFolder = frmExport.SelectedExportFolder;
            bool isExportAsImage = frmExport.IsExportAsImage;
            bool isClipping = frmExport.IsClipping;

            frmExport.Dispose();

            //言語を調べる

            bool isJp = GIS.Localizer.IsLangJp;

            // A missing export folder is created. If that fails, the exception message is shown
            // and the export stops before any file is written.
            if (!Directory.Exists(exportFolder))
            {

                try
                {
                    Directory.CreateDirectory(exportFolder);

                }
                catch (Exception ex1)
                {
                    MessageBox.Show(
                        (isJp ? "フォルダを作成できませんでした。 " : "Failed to create folder. ") +
                        ex1.Message);

                    return;
                }
            }

            // The image path hands over to ExportMobileMapAsImage, which writes its own
            // MapProject.xml.
            if (isExportAsImage)
            {
                //イメージで

                ExportMobileMapAsImage(exportFolder);
            }
            else
            {
                //シェイプで

                //出力先座標系

                GeoCoord outCoord = isJp ? GeoCoords.WorldJGD2000 : GeoCoords.WGS84;

                // Shapes are converted from the system coordinate to JGD2000 under a Japanese UI
                // and to WGS84 otherwise. AxisSwap is set for every conversion in this export.
                GeoTransrator trans = new GeoTransrator(GIS.SystemCoord, outCoord);
                trans.AxisSwap = true;

                StreamWriter xmlWriter = null;
                try
                {
                    // Any existing MapProject.xml in the folder is overwritten.
                    xmlWriter = new StreamWriter(exportFolder + "\\MapProject.xml", false, GIS.SystemEncoding);

                    xmlWriter.WriteLine("<?xml version='1.0' encoding='UTF-8' ?>");
                    xmlWriter.WriteLine("<MapProject version='1.0' name='Mobile Map'>");

                    //ホームビュー

                    double x = MapView.ActiveMapView.ViewArea.X;
                    double y = MapView.ActiveMapView.ViewArea.Y;
                    double sc = MapView.ActiveMapView.ViewArea.Scale;

                    // HomeView stores the current view centre in system coordinates, without
                    // conversion, and the scale with no decimals because of the F0 format.
                    xmlWriter.WriteLine("\t<HomeView x='{0}' y='{1}' scale='{2:F0}'/>", x, y, sc);

                    //クリッピング範囲

                    double[] views = MapView.ActiveMapView.GetViewBounds();

                    // The view polygon is a flat x,y array. Its bounding box starts from the first
                    // point and widens point by point. For example, {0,10, 20,10, 20,0, 0,0} gives
                    // left 0, right 20, bottom 0 and top 10.
                    double left = views[0];
                    double top = views[1];
                    double bottom = views[1];
                    double right = views[0];

                    for (int i = 1; i < views.Length / 2; i++)
                    {
                        left = Math.Min(left, views[2 * i]);
                        bottom = Math.Min(bottom, views[2 * i + 1]);
                        right = Math.Max(right, views[2 * i]);
                        top = Math.Max(top, views[2 * i + 1]);
                    }

                    // The points are converted on a copy so that views and left/bottom/right/top
                    // stay in system coordinates for the clipping searches. data2Bounds ends up as
                    // xmin, ymin, xmax, ymax in output coordinates.
                    double[] tmpPts = new double[views.Length];
                    views.CopyTo(tmpPts, 0);
                    trans.Convert(tmpPts.Length / 2, tmpPts);

                    double[] data2Bounds = new double[4];
                    data2Bounds[0] =tmpPts[0];
                    data2Bounds[1] =tmpPts[1];
                    data2Bounds[2] =tmpPts[0];
                    data2Bounds[3] =tmpPts[1];


                    for (int i = 1; i < tmpPts.Length / 2; i++)
                    {
                        data2Bounds[0] = Math.Min(data2Bounds[0], tmpPts[2 * i]);
                        data2Bounds[1] = Math.Min(data2Bounds[1], tmpPts[2 * i + 1]);
                        data2Bounds[2] = Math.Max(data2Bounds[2], tmpPts[2 * i]);
                        data2Bounds[3] = Math.Max(data2Bounds[3], tmpPts[2 * i + 1]);
                    }

                    //マップソースごとに表示中のレイヤを出力 
                
                    for (int i = 0; i < GIS.Maps.Count; i++)
                    {

                        MapSource map = GIS.Maps[i];

                        // Hidden map sources export nothing, neither layers nor buffers.
                        if (!map.Visible)
                            continue;

                        ArrayList layerids = map.Layers.LayerIDs;

                        // Shape sources produce one shapefile per visible layer with hits plus one
                        // per visible select buffer. Image sources instead get their images
                        // prepared or copied.
                        if (map is ShpMapSource)
                        {

                            foreach (int layid in layerids)
                            {

                                GeoLayer layer = map.Layers.GetLayer(layid);

                                // Layer IDs of 1000000 or more are skipped, as are missing and
                                // hidden layers.
                                if (layid >= 1000000 ||
                                    layer == null ||
                                    !layer.Visible)
                                    continue;

                                GeoSearchCondition condition = null;
                                // With clipping, the search is limited to the view rectangle in
                                // system coordinates using Boundary.Partial. Without clipping,
                                // every object of the layer is found.
                                if (isClipping)
                                {
                                    //表示範囲でクリッピング

                                    GeoSearchRect sr = new GeoSearchRect();
                                    sr.Layers.Add(layid);
                                    sr.Boundary = Boundary.Partial;
                                    sr.SetArea(left, bottom, right, top);

                                    condition = sr;

                                }
                                else
                                {
                                    GeoSearchLayer sl = new GeoSearchLayer();
                                    sl.Layers.Add(layid);
                                    condition = sl;
                                }

                                map.Search(condition);

                                // A layer with no hits produces no file and no Map entry.
                                if (condition.Results.Count <= 0)
                                    continue;

                                //シェイプファイルを作成

                                string fileShort = layer.Name + ".shp";
                                // Files are named after the layer, so a later layer with the same
                                // name overwrites the earlier one's files in this folder.
                                string fileName = exportFolder + "\\" + fileShort;

                                ShapeFileWriter shpWriter = new ShapeFileWriter(fileName);

                                //フィールドの定義の取得

                                ShapeFileReader shpReader = new ShapeFileReader(map.MapFile);
                                // The field definitions come from the source map's file, so each
                                // object's ExtAttrs line up with the exported columns. The reader
                                // is closed as soon as they are copied.
                                shpWriter.DbfHeader.Fields.AddRange(shpReader.DbfHeader.Fields);
                                shpReader.Close();

                                for (int c = 0; c < condition.Results.Count; c++)
                                {
                                    //シェイプ，ポイントを出力

                                    GeoObject gObj = map.GetGeoObject((GeoObjID)condition.Results[c]);
                                    if (gObj == null)
                                        continue;

                                    // Each case sets the header's ShapeType, so the header ends
                                    // with the type of the last object written. Object types other
                                    // than polyline, polygon and point are not written.
                                    switch (gObj.ObjType)
                                    {
                                        case GeoObjTypes.Polyline:
                                            shpWriter.Header.ShapeType = ShapeTypes.Polyline;

                                            GeoPolyline objPol = (GeoPolyline)gObj;

                                            ShpPolyLine shpPol = new ShpPolyLine();

                                            //点列を取得

                                            for (int j = 0; j < objPol.PartsCount; j++)
                                                shpPol.AddPoints(objPol.PointCount(j), objPol.Points[j]);

                                            //座標系の変換

                                            trans.Convert(shpPol.PointCount, shpPol.Points);
                                            // Parts are copied in order, converted in place to the
                                            // output coordinate, and the entity bounds are
                                            // refreshed before writing.
                                            shpPol.UpdateBounds();

                                            //拡張属性
                                            if (objPol.ExtAttrs != null)
                                                shpPol.Attrs.AddRange(objPol.ExtAttrs);

                                            shpWriter.WriteEntity(shpPol);

                                            break;

                                        case GeoObjTypes.Polygon:
                                            shpWriter.Header.ShapeType = ShapeTypes.Polygon;

                                            GeoPolygon objPgn = (GeoPolygon)gObj;

                                            ShpPolygon shpPgn = new ShpPolygon();

                                            //点列を取得

                                            for (int j = 0; j < objPgn.PartsCount; j++)
                                                shpPgn.AddPoints(objPgn.PointCount(j), objPgn.Points[j]);

                                            //座標系の変換

                                            trans.Convert(shpPgn.PointCount, shpPgn.Points);
                                            shpPgn.UpdateBounds();

                                            //拡張属性
                                            if (objPgn.ExtAttrs != null)
                                                shpPgn.Attrs.AddRange(objPgn.ExtAttrs);

                                            shpWriter.WriteEntity(shpPgn);

                                            break;

                                        case GeoObjTypes.Point:
                                            shpWriter.Header.ShapeType = ShapeTypes.Point;

                                            GeoPoint objPoint = (GeoPoint)gObj;

                                            ShpPoint shpPoint = new ShpPoint();

                                            double posX = 0;
                                            double posY = 0;
                                            trans.Convert(objPoint.X, objPoint.Y, ref posX, ref posY);
                                            shpPoint.X = posX;
                                            shpPoint.Y = posY;

                                            //拡張属性
                                            if (objPoint.ExtAttrs != null)
                                                shpPoint.Attrs.AddRange(objPoint.ExtAttrs);

                                            shpWriter.WriteEntity(shpPoint);

                                            break;

                                    }


                                }

                                //ファイルを閉じる

                                shpWriter.Header.Xmin = Math.Min(shpWriter.Header.Xmin, data2Bounds[0]);
                                // The file's header extent is widened to include the converted
                                // view extent, so every exported file covers at least the view,
                                // even when its objects cover less.
                                shpWriter.Header.Ymin = Math.Min(shpWriter.Header.Ymin, data2Bounds[1]);
                                shpWriter.Header.Xmax = Math.Max(shpWriter.Header.Xmax, data2Bounds[2]);
                                shpWriter.Header.Ymax = Math.Max(shpWriter.Header.Ymax, data2Bounds[3]);

                                // The file must be closed before the .gmi and .trx steps below,
                                // because they open the finished file.
                                shpWriter.Close();
                                shpWriter = null;

                                //マップ設定

                                string mapType = "Shape";
                                // The coordinate name and unit are written in their ToOldVer forms
                                // for the Map element.
                                string coordName = outCoord.ToOldVerCoordString();
                                string unit = AngleUnits.UnitToString(outCoord.ToOldVerUnit());
                                Color colorSet = Color.Black;


                                GeoLegend legend = layer.GetLegend(MapView.ActiveMapView.ViewArea.Scale);
                                if (legend != null)
                                {
                                    // Lines and polygons take the pen colour, text takes the text
                                    // colour, attributes and points take the point colour, and
                                    // black is used when no legend exists for the current scale.
                                    switch (legend.LegendType)
                                    {
                                        case GeoObjTypes.Polyline:
                                            colorSet = legend.PenColor;
                                            break;
                                        case GeoObjTypes.Polygon:
                                            colorSet = legend.PenColor;
                                            break;
                                        case GeoObjTypes.Text:
                                            colorSet = legend.TextColor;
                                            break;
                                        case GeoObjTypes.Attribute:
                                            colorSet = legend.PointColor;
                                            break;
                                        case GeoObjTypes.Point:
                                            colorSet = legend.PointColor;
                                            break;
                                    }
                                }
                                string colorMap = string.Format("{0}:{1}:{2}", colorSet.R, colorSet.G, colorSet.B);

                                // The path is just the file name, relative to the folder holding
                                // MapProject.xml.
                                xmlWriter.WriteLine("\t<Map type='{0}' path='{1}' coord='{2}' unit='{3}'>",
                                                    mapType, fileShort, coordName, unit);

                                xmlWriter.WriteLine("\t</Map>");

                                //凡例ファイルを複製

                                GmiFile gmiOrg = new GmiFile(map.MapFile);

                                //対象の凡例ファイルと造作名を書き換え

                                GmiFile gmiDst = new GmiFile(fileName);
                                // The .gmi of the exported file takes its legend and attribute
                                // legends from the source map file, but its name and coordinate
                                // are set for the new file.
                                gmiDst.MapName = fileShort;
                                gmiDst.MapCoord = outCoord;
                                gmiDst.Legend = gmiOrg.Legend.Clone();
                                gmiDst.AttrLegends.AddRange(gmiOrg.AttrLegends);

                                gmiDst.Save(fileName);

                                //トレースファイルを作成

                                ShapeFileReader orgReader = new ShapeFileReader(fileName);
                                // A .trx file is built from the shapefile just written and saved
                                // next to it.
                                GeoBDSearch bd = orgReader.CreateBDTree();
                                bd.Save(fileName + ".trx");
                                orgReader.Close();

                            }

                            //レイヤとは関係なく，描画しているだけのバッファフファイルの出力

                            string[] bufNames = map.SelectBuffers.GetBufferNames();

                            // The clip rectangle is xmin, ymin, xmax, ymax in system coordinates.
                            double[] clippingBounds = new double[4];
                            clippingBounds[0] = left;
                            clippingBounds[1] = bottom;
                            clippingBounds[2] = right;
                            clippingBounds[3] = top;


                            // Select buffers are always filtered by this view rectangle, whether
                            // or not clipping was chosen for layers.
                            foreach (string bufName in bufNames)
                            {

                                SelectBuffer buf = map.SelectBuffers[bufName];

                                if (buf == null || !buf.Visible)
                                    continue;


                                //シェイプファイルを作成

                                string fileShort = bufName + ".shp";
                                string fileName = exportFolder + "\\" + fileShort;

                                // Buffer files get no attribute fields, and their objects are
                                // written without attributes.
                                ShapeFileWriter shpWriter = new ShapeFileWriter(fileName);

                                for (int c = 0; c < buf.Count; c++)
                                {
                                    //シェイプ，ポイントを出力

                                    GeoObjID objID = buf[c];

                                    GeoObject gObj = map.GetGeoObject(objID);
                                    // Objects that are missing or lie outside the view rectangle
                                    // under Boundary.Partial are skipped.
                                    if (gObj == null)
                                        continue;

                                    //範囲内に存在するかチェックする
                                    if (!gObj.HitTestInRect(Boundary.Partial, clippingBounds))
                                        continue;

                                    switch (gObj.ObjType)
                                    {
                                        case GeoObjTypes.Polyline:
                                            shpWriter.Header.ShapeType = ShapeTypes.Polyline;

                                            GeoPolyline objPol = (GeoPolyline)gObj;

                                            ShpPolyLine shpPol = new ShpPolyLine();

                                            //点列を取得

                                            for (int j = 0; j < objPol.PartsCount; j++)
                                                shpPol.AddPoints(objPol.PointCount(j), objPol.Points[j]);

                                            //座標系の変換

                                            trans.Convert(shpPol.PointCount, shpPol.Points);
                                            shpPol.UpdateBounds();

                                            shpWriter.WriteEntity(shpPol);

                                            break;

                                        case GeoObjTypes.Polygon:
                                            shpWriter.Header.ShapeType = ShapeTypes.Polygon;

                                            GeoPolygon objPgn = (GeoPolygon)gObj;

                                            ShpPolygon shpPgn = new ShpPolygon();

                                            //点列を取得

                                            for (int j = 0; j < objPgn.PartsCount; j++)
                                                shpPgn.AddPoints(objPgn.PointCount(j), objPgn.Points[j]);

                                            //座標系の変換

                                            trans.Convert(shpPgn.PointCount, shpPgn.Points);
                                            shpPgn.UpdateBounds();

                                            shpWriter.WriteEntity(shpPgn);

                                            break;

                                        case GeoObjTypes.Point:
                                            shpWriter.Header.ShapeType = ShapeTypes.Point;

                                            GeoPoint objPoint = (GeoPoint)gObj;

                                            ShpPoint shpPoint = new ShpPoint();

                                            double posX = 0;
                                            double posY = 0;
                                            trans.Convert(objPoint.X, objPoint.Y, ref posX, ref posY);
                                            shpPoint.X = posX;
                                            shpPoint.Y = posY;

                                            shpWriter.WriteEntity(shpPoint);

                                            break;

                                    }


                                }

                                //ファイルを閉じる

                                shpWriter.Header.Xmin = Math.Min(shpWriter.Header.Xmin, data2Bounds[0]);
                                // As with layers, the header extent is widened to the converted
                                // view extent.
                                shpWriter.Header.Ymin = Math.Min(shpWriter.Header.Ymin, data2Bounds[1]);
                                shpWriter.Header.Xmax = Math.Max(shpWriter.Header.Xmax, data2Bounds[2]);
                                shpWriter.Header.Ymax = Math.Max(shpWriter.Header.Ymax, data2Bounds[3]);

                                shpWriter.Close();
                                shpWriter = null;

                                //マップ設定

                                string mapType = "Shape";
                                string coordName = outCoord.ToOldVerCoordString();
                                string unit = AngleUnits.UnitToString(outCoord.ToOldVerUnit());
                                Color colorSet = Color.Black;

                                // The colour comes from the buffer's own legend. It is written as
                                // R:G:B, so pure red becomes 255:0:0 in the color attribute.
                                GeoLegend legend = buf.Legend;
                                if (legend != null)
                                {
                                    switch (legend.LegendType)
                                    {
                                        case GeoObjTypes.Polyline:
                                            colorSet = legend.PenColor;
                                            break;
                                        case GeoObjTypes.Polygon:
                                            colorSet = legend.PenColor;
                                            break;
                                        case GeoObjTypes.Text:
                                            colorSet = legend.TextColor;
                                            break;
                                        case GeoObjTypes.Attribute:
                                            colorSet = legend.PointColor;
                                            break;
                                        case GeoObjTypes.Point:
                                            colorSet = legend.PointColor;
                                            break;
                                    }
                                }
                                string colorMap = string.Format("{0}:{1}:{2}", colorSet.R, colorSet.G, colorSet.B);

                                xmlWriter.WriteLine("\t<Map type='{0}' path='{1}' coord='{2}' unit='{3}' color='{4}'>",
                                                    mapType, fileShort, coordName, unit, colorMap);

                                xmlWriter.WriteLine("\t</Map>");

                                //トレースファイルを作成

                                ShapeFileReader orgReader = new ShapeFileReader(fileName);
                                GeoBDSearch bd = orgReader.CreateBDTree();
                                bd.Save(fileName + ".trx");
                                orgReader.Close();

                                //凡例ファイルの作成

                                GmiFile gmiDst = new GmiFile(fileName);
                                // The .gmi takes the buffer name, and a legend only when the
                                // buffer has one.
                                gmiDst.MapName = bufName;
                                gmiDst.MapCoord = outCoord;
                                if (legend != null)
                                    gmiDst.Legend = legend.Clone();

                                gmiDst.Save(fileName);

                            }


                        }
                        else if (map is ImgMapSource)
                        {

                            foreach (int layid in layerids)
                            {

                                GeoLayer layer = map.Layers.GetLayer(layid);

                                // For image sources, every visible layer is searched; there is no
                                // ID limit as there is for shape layers.
                                if (layer == null ||
                                    !layer.Visible)
                                    continue;

                                GeoSearchCondition condition = null;
                                if (isClipping)
                                {
                                    //表示範囲でクリッピング

                                    GeoSearchRect sr = new GeoSearchRect();
                                    sr.Layers.Add(layid);
                                    sr.Boundary = Boundary.Partial;
                                    sr.SetArea(left, bottom, right, top);

                                    condition = sr;

                                }
                                else
                                {
                                    GeoSearchLayer sl = new GeoSearchLayer();
                                    sl.Layers.Add(layid);
                                    condition = sl;
                                }

                                map.Search(condition);

                                if (condition.Results.Count <= 0)
                                    continue;

                                //画像ファイルを固める

                                for (int c = 0; c < condition.Results.Count; c++)
                                {
                                    // Each visible image hit is handled on its own and gets its
                                    // own Map entry.
                                    GeoImage gImg = (GeoImage)map.GetGeoObject((GeoObjID)condition.Results[c]);
                                    if (gImg == null || !gImg.Visible)
                                        continue;

                                    GeoBigImageEx img = new GeoBigImageEx();
                                    // PrepareImages writes into the export folder. A negative
                                    // result falls back to copying an existing .gi4 stored next to
                                    // the source image, replacing any copy already there.
                                    if (img.PrepareImages(gImg.Contents, exportFolder, gImg.Points[0], GIS.SystemCoord, null) < 0)
                                    {

                                        if (File.Exists(gImg.Contents + ".gi4"))
                                        {
                                            File.Copy(gImg.Contents + ".gi4",
                                                      exportFolder + "\\" + Path.GetFileName(gImg.Contents) + ".gi4",
                                                      true);
                                        }
                                    }

                                    //マップ設定

                                    string mapType = "Image";
                                    string fileShort = Path.GetFileName(gImg.Contents);
                                    // Image maps keep the system coordinate, unlike shape exports,
                                    // which use outCoord.
                                    string coordName = GIS.SystemCoord.ToOldVerCoordString();
                                    string unit = AngleUnits.UnitToString(GIS.SystemCoord.ToOldVerUnit());

                                    xmlWriter.WriteLine("\t<Map type='{0}' path='{1}' coord='{2}' unit='{3}'>",
                                                        mapType, fileShort, coordName, unit);
                                    xmlWriter.WriteLine("\t</Map>");
                                }

                            }
                        }
                    }

                    // The success message appears only after the root element is written and the
                    // file is closed.
                    xmlWriter.WriteLine("</MapProject>");
                    xmlWriter.Flush();
                    xmlWriter.Close();

                    MessageBox.Show(isJp ? "Mobile端末用の地図を出力しました。" : "Succeeded to make mobile map.");
                
                }
                catch (Exception ex1)
                {
                    // Any failure shows the full exception text and closes the XML file. Files
                    // already written to the folder remain.
                    MessageBox.Show(
                        (isJp ? "Mobile端末用の地図出力に失敗しました。 " : "Failed to make mobile map. ") +
                        ex1.ToString());

                    if (xmlWriter != null)
                        xmlWriter.Close();

                    return;
                }

              
            }


        }


        //GPS接続メニュー

        void menuItemGpsConnect_Click(object sender, EventArgs e)
        {

			// This handler serves both directions of the connect toggle, and LockGps calls it
			// directly.
			bool isJp = GIS.Localizer.IsLangJp;

			//メニュー状態

			bool isConnect = !((ToolStripMenuItem)sender).Checked;
			if (isConnect)
			{

				GpsSettingForm frmSetting = new GpsSettingForm();

				frmSetting.UseInnerGPS = m_useInnerGPS;
				// The dialog is prefilled only with a non-empty port, a positive baud rate and a
				// positive interval. Otherwise it keeps its own defaults.
				if (m_portName.Length > 0)
					frmSetting.SelectedPortName = m_portName;

				if (m_baudRate > 0)
					frmSetting.SelectedBaudRate = m_baudRate;

				if (m_trackInterval > 0)
					frmSetting.SelectedTrackInterval = m_trackInterval;

				frmSetting.SelectedSaveFolder = m_saveFolder;

				// Cancelling leaves the settings, the receiver and the menu unchanged.
				if (frmSetting.ShowDialog(GIS.AppMainForm) != DialogResult.OK)
				{
					frmSetting.Dispose();
					return;
				}
				else
				{

					m_useInnerGPS = frmSetting.UseInnerGPS;
					// Port and baud rate are taken only for an external receiver, so the previous
					// COM settings survive a switch to the inner source.
					if (!m_useInnerGPS)
					{

						//COMポート

						m_portName = frmSetting.SelectedPortName;
						m_baudRate = frmSetting.SelectedBaudRate;
					}

					//トラッキング

					m_trackInterval = frmSetting.SelectedTrackInterval;

					//トラッキング保存フォルダ

					m_saveFolder = frmSetting.SelectedSaveFolder;

					frmSetting.Dispose();
				}

				//設定を保存

				GIS.AppConfig.Update("GpsUseInnerGPS", m_useInnerGPS.ToString());
				GIS.AppConfig.Update("GpsComPortName", m_portName);
				GIS.AppConfig.Update("GpsComPortBaudRate", m_baudRate.ToString());
				GIS.AppConfig.Update("GpsComPortInterval", m_gpsInterval.ToString());
				GIS.AppConfig.Update("GpsComPortTrackInterval", m_trackInterval.ToString());
				GIS.AppConfig.Update("GpsTrackSaveFolder", m_saveFolder);

				//座標変換用のオブジェクト作成

				if (m_trans == null)
					m_trans = new GeoTransrator(new GeoCoord(GeoCoordTypes.JGD2000, Units.Second), GIS.SystemCoord);

				//GPSに接続

				if (m_gps != null)
					m_gps.Dispose();

				// m_trans is created here on first use. Any previous receiver is disposed before a
				// new InternalGPS or serial GPS takes its place.
				if (m_useInnerGPS)
					m_gps = new InternalGPS();
				else
				{
					m_gps = new GPS();
					((GPS)m_gps).SetConnection(m_portName, m_baudRate);
				}

				// Only a successful Connect attaches the tracing Tick handler. The disconnect
				// branch detaches it, so each connection holds one subscription.
				if (m_gps.Connect())
				{

					//ポイントをトレースするタイマ

					timerGpsTracing.Tick += this.OnTimerGpsTracing;
					timerGpsTracing.Interval = m_gpsInterval;
					timerGpsTracing.Start();

					//メニュー

					((ToolStripMenuItem)sender).Text = isJp ? "GPSを切断する(&C)" : "Disconnect GPS(&C)";
					((ToolStripMenuItem)sender).Checked = true;

					//インジケータボタンを有効化

					if (m_gpsSatSkin == null)
						m_gpsSatSkin = new GpsSatSkin(MapView.ActiveMapView);

					// Height display and the satellite skin are turned on together and turned off
					// together on disconnect.
					MapView.ActiveMapView.ShowGpsHeight = true;
					m_gpsSatSkin.Visible = true;
					MapView.ActiveMapView.Skins.Add(m_gpsSatSkin);

					//GPSに地図を重ねて表示

					m_gpsTracing = true;
					// Connecting always turns following on and switches to the target cursor.
					m_menuItemGpsTracing.Checked = true;
					MapView.ActiveMapView.CenterCursor = MapView.CenterCursors.Target;
					MapView.ActiveMapView.Redraw();

					//もし中心点記録中ならタイマーもOn

					if (m_gpsTracking)
					{
						// A tracking session that outlived a disconnect resumes buffering on the
						// new receiver, so OnTimerGpsTracking has snapshots again.
						m_gps.StartTracking(m_trackInterval);
					}

					// Logging feeds GetLoggingData, which the tracing tick shows in the satellite
					// skin.
					m_gps.Logging = true;
				}
				else
				{
					// On failure the receiver's LastError is shown, the object is released, and
					// the item stays unchecked.
					MessageBox.Show((isJp ? "GPSに接続できませんでした。\r\n" : "Failed to connect GPS \r\n") + m_gps.LastError);

					//接続をキャンセル

					m_gps.Dispose();
					m_gps = null;

				}
			}
			else
			{
				// This branch is reached only while the item is checked, that is after a
				// successful connect, so m_gpsSatSkin exists here.
				if (m_locationWatcher != null)
				{
					m_locationWatcher.Stop();
					m_locationWatcher.Dispose();
					m_locationWatcher = null;
				}

				// Following stops with the timer. A running tracking session stays marked active,
				// but its tick does nothing while m_gps is null.
				m_gpsTracing = false;
				timerGpsTracing.Stop();
				timerGpsTracing.Tick -= this.OnTimerGpsTracing;

				//インジケータを無効化

				m_gpsSatSkin.Visible = false;
				MapView.ActiveMapView.Skins.Remove(m_gpsSatSkin);

				//高度表示フラグをクリア

				MapView.ActiveMapView.ShowGpsHeight = false;

				//GPS接続を切断

				if (m_gps != null)
				{
					m_gps.Disconnect();
					m_gps = null;
				}

				//メニュー

				((ToolStripMenuItem)sender).Text = isJp ? "GPSに接続する(&C)" : "Connect GPS(&C)";
				((ToolStripMenuItem)sender).Checked = false;

				//ＧＰＳ表示を止める

				MapView.ActiveMapView.CenterCursor = MapView.CenterCursors.Standard;
				MapView.ActiveMapView.Redraw();
			}
		
		}

        //waitingのイベント
		void GpsLocationChanged(object sender, GeoPositionChangedEventArgs<System.Device.Location.GeoCoordinate> e)
		{
		}//GpsLocationChanged


		//GPS位置追跡
        void OnTimerGpsTracing(object sender, EventArgs e)
        {
			// Nothing happens while disconnected.
			if (m_gps != null)
            {
		
			   // A snapshot must be taken before SnapShot is read, so the satellite info and
			   // position below come from the same moment.
			   m_gps.MakeSnapShot();

			   GpsSnapShot snap = m_gps.SnapShot;
               GpsPoint point = snap.Position.Clone();
                MapView vw = MapView.ActiveMapView;
                // A zero X or Y counts as no fix and shows the close cursor. Otherwise the
                // position is converted in place to system coordinates.
                if (point.X != 0 && point.Y != 0 && m_trans != null)
                {
                    m_trans.Convert(ref point.X, ref point.Y);
                    vw.GpsHeight = point.H;
                    if (m_gpsTracing)
                    {
                        Point pt = vw.SystemToScreen(point.X, point.Y);
                        // The view only moves when the fix leaves a centred square with a side of
                        // max(width, height)/8. For an 800×600 view the side is 100, covering x
                        // 350–449 and y 250–349. A fix at screen (420,300) leaves the view still,
                        // while (500,300) recentres it.
                        int dim = Math.Max(vw.Width, vw.Height)/8;
                        Rectangle ctArea = new Rectangle((vw.Width - dim)/2, (vw.Height - dim)/2, dim, dim);
						if (!ctArea.Contains(pt))
                        {
                            vw.MoveView(pt.X, pt.Y);
                            vw.ViewArea.X = point.X;
                            vw.ViewArea.Y = point.Y;
                        }
                    }
                    // While the checkpoint skin is calibrating, it receives every converted fix.
                    if (m_gpsCheckPointsSkin != null && m_gpsCheckPointsSkin.IsGpsCheckPointCalibrating)
                        m_gpsCheckPointsSkin.AddCalibratePoint(point);

                    vw.CenterCursor = MapView.CenterCursors.CustomPosition;
                }
                else
                {
                    vw.CenterCursor = MapView.CenterCursors.CloseCursor;
                }

				// Satellite info and the port log are updated even without a fix.
				m_gpsSatSkin.UpdateSatsInfo(snap);
				m_gpsSatSkin.UpdateGpsPortLog(m_gps.GetLoggingData());

				vw.Refresh();

            }        
        }//OnTimerGpsTracing


		//GPSトラッキングの記録

        void OnTimerGpsTracking(object sender, EventArgs e)
        {
            // Runs only while connected and while a tracking session is active.
            if (m_gps != null && m_gpsTracking)
            {
			
			    // All snapshots buffered since the last tick are taken at once; null means there
			    // are none.
			    GpsSnapShot[] snaps = m_gps.GetTrackingSnapShots();
				if (snaps == null)
					return;
			
				foreach (GpsSnapShot snap in snaps)
				{
					GpsPoint point = snap.Position;
					// As in tracing, zero coordinates are skipped.
					if (point.X != 0 && point.Y != 0 && m_trans != null)
					{
						// The point is first converted to system coordinates for the on-screen
						// track, labelled with a 12-hour hh:mm:ss time. It is then converted back
						// to WorldJGD2000 for the file.
						m_trans.Convert(ref point.X, ref point.Y);
						if (m_gpsTrackingSkin != null)
							m_gpsTrackingSkin.AddTrackPoint(point.X, point.Y, point.SysTime.ToString("hh:mm:ss"));
                    
						if (m_trackWriter != null)
						{
							double outX = 0;
							double outY = 0;
							m_trackTrans.Convert(point.X, point.Y, ref outX, ref outY);

							ShpPoint shpPoint = new ShpPoint();
							shpPoint.X = outX;
							shpPoint.Y = outY;

							// The order of values must match the field order set when tracking
							// starts: LATITUDE gets outY, LONGITUDE outX, then HEIGHT, UTCTIME,
							// SYSTIME, SATN and PDOP.
							shpPoint.Attrs.Add(outY.ToString());
							shpPoint.Attrs.Add(outX.ToString());
							shpPoint.Attrs.Add(point.H.ToString());
							shpPoint.Attrs.Add(string.Format("{0}", point.UtcTime.ToString("yyyy/MM/dd HH:mm:ss")));
							shpPoint.Attrs.Add(string.Format("{0}", point.SysTime.ToString("yyyy/MM/dd HH:mm:ss")));
							shpPoint.Attrs.Add(point.SatN.ToString());
							shpPoint.Attrs.Add(point.PDOP.ToString());
                        
							m_trackWriter.WriteEntity(shpPoint);
				
							// The writer is flushed after every tenth record (10, 20, 30 …), so at
							// most nine written records are not yet flushed.
							if (m_trackWriter.DbfHeader.RecordCount % 10 == 0)
								m_trackWriter.Flush();
						}
                    }//if
                }//for

            }//if
        }//OnTimerGpsTracking



        #region モバイル端末の地図データ出力

        /// <summary>
        /// Renders the visible maps into per-mesh .gi4 images through ConvertMapsToImage, then
        /// describes them all in one MapProject.xml.
        /// </summary>
        private void ExportMobileMapAsImage(string outFolder)
        {

            //言語を調べる

            bool isJp = GIS.Localizer.IsLangJp;

            //表示中の地図をすべて固める

            StreamWriter xmlWriter = null;
            try
            {
                // The project name is the last part of the folder path, so C:\Export\Site gives
                // Site. A path ending in a backslash gives an empty name.
                string projName = Path.GetFileName(outFolder);


                // A cancelled conversion returns without writing XML or showing a message. Mesh
                // images finished before the cancel stay in the folder.
                if (!ConvertMapsToImage(outFolder, projName))
                    return;


                xmlWriter = new StreamWriter(outFolder + "\\MapProject.xml", false, GIS.SystemEncoding);

                xmlWriter.WriteLine("<?xml version='1.0' encoding='UTF-8' ?>");
                xmlWriter.WriteLine("<MapProject version='1.0' name='" + projName + "'>");

                //ホームビュー

                double x = MapView.ActiveMapView.ViewArea.X;
                double y = MapView.ActiveMapView.ViewArea.Y;
                double sc = MapView.ActiveMapView.ViewArea.Scale;

                xmlWriter.WriteLine("\t<HomeView x='{0}' y='{1}' scale='{2:F0}'/>", x, y, sc);

                //マップ設定

                string mapType = "Image";
                string mapName = "*.gi4";
                string coordName = GIS.SystemCoord.ToOldVerCoordString();
                string unit = AngleUnits.UnitToString(GIS.SystemCoord.ToOldVerUnit());

                // One Map entry with the wildcard path *.gi4 covers every mesh image, in the
                // system coordinate.
                xmlWriter.WriteLine("\t<Map type='{0}' name = '{1}' path='{2}' coord='{3}' unit='{4}'></Map>",
                                    mapType, projName, mapName,  coordName, unit);

                xmlWriter.WriteLine("</MapProject>");
                xmlWriter.Flush();
                xmlWriter.Close();

                MessageBox.Show(isJp ? "Mobile端末用の地図を出力しました。" : "Succeeded to make mobile map.");

            }
            catch (Exception ex1)
            {
                MessageBox.Show(
                    (isJp ? "Mobile端末用の地図出力に失敗しました。 " : "Failed to make mobile map. ") +
                    ex1.ToString());

                if (xmlWriter != null)
                    xmlWriter.Close();

                return;
            }
            
        }

        //１画面単位で地図を固める

        private bool ConvertMapsToImage(string dstFolder, string name)
        {

            bool isJp = GIS.Localizer.IsLangJp;

            //範囲を調べる

            double[] bounds = null;
            // The extent is the union of all visible maps. JStMapSource contributes its data
            // bounds instead of MapBounds.
            for (int i = 0; i < GIS.Maps.Count; i++)
            {

                MapSource map = GIS.Maps[i];

                if (!map.Visible)
                    continue;

                //ダミーグラフの範囲を計算する場合は，その範囲を取る

                double[] mapBounds = (map is JStMapSource) ?
                                        ((JStMapSource)map).GetDataBounds() :
                                        map.MapBounds;

                if (bounds == null)
                    bounds = (double[])mapBounds.Clone();
                else
                    bounds = LanvinexMath.JoinRect(bounds, mapBounds);
            }

            ArrayList meshes = new ArrayList();
            // The mesh codes covering the extent are collected into meshes. With no meshes there
            // is nothing to render, which counts as success.
            JpGrid.SearchMesh(2, bounds, meshes);

            if (meshes.Count == 0)
                return true;

            const int ctPadding = 40;

            MapView srcView = MapView.ActiveMapView;
            // A separate off-screen view is used so that resizing and moving it never disturbs the
            // active view. Its overlays and grid lines are turned off so they do not appear in the
            // images.
            MapView mapView = new MapView();
            mapView.ShowMapTime = false;
            mapView.ShowPositionBox = false;
            mapView.ShowScaleBar = false;
            mapView.ShowZoomButton = false;
            mapView.GridLineVisible = false;  //！メッシュ線を除く

            // Only the map sources bound to the active view that are also visible are bound here,
            // so the images match what the user sees.
            for (int i = 0; i < srcView.BindingMapCount; i++)
            {
                int mapID = srcView.GetBindingMapSourceID(i);

                MapSource map = GIS.Maps.GetByMapID(mapID);

                if (map != null && map.Visible)
                    mapView.BindMapSource(map.MapID);
            }

            // These arrays are paired by index: each scale is rendered as dim×dim tiles. 2500
            // gives 50×50 = 2500 tiles, while 2560000 gives a single tile. Both arrays must keep
            // the same length and order.
            int[] meshScales = {2500, 5000, 10000, 40000, 160000, 640000, 2560000};
            int[] meshDims = {50, 25, 16, 8, 4, 2, 1};

            bool isCancel = false;

            //メッシュごとに出力

            for (int m = 0; m < meshes.Count; m++)
            {

                if (isCancel)
                    break;

                int mesh = (int) meshes[m];

                GeoBigImageEx imgEx = new GeoBigImageEx();

                double[] meshBounds = JpGrid.GetMeshBounds(mesh);

                double[] pts4 =
                {
                    meshBounds[0], meshBounds[3],
                    meshBounds[2], meshBounds[3],
                    meshBounds[2], meshBounds[1],
                    meshBounds[0], meshBounds[1],
                };

                //イメージのサイズ
                int width = 0;
                int height = 0;

                //出力する座標系
                GeoCoord coord = GIS.SystemCoord;

                // Each mesh gets one file named after the project and the mesh code. An existing
                // .gi4 is skipped, so a rerun continues where a cancelled run stopped.
                string imgFile = dstFolder + "\\" + name + mesh.ToString();
                if(File.Exists(imgFile + ".gi4"))
                    continue;
                
                //イメージファイルを作成

                imgEx.CreateImageOpen(imgFile, pts4, coord, width, height);

                // CreateImageOpen has been called with width and height 0; the real totals are
                // passed when the file is saved.
                GIS.AppMainForm.OpenProgressBar(true);

                // This bitmap is reused for every tile of the mesh and disposed once after all
                // scales.
                Bitmap imgSec = null;

                //縮尺ごとに実行                

                for (int s = 0; s < meshScales.Length; s++)
                {

                    if (isCancel)
                        break;

                    int scale = meshScales[s];
                    int dim = meshDims[s];

                    ArrayList parts = new ArrayList();

                    //矩形に分割

                    for (int r = 0; r < dim; r++)
                    {
                        // r is the column counted from the west edge and l the row counted from
                        // the north edge. With r outer and l inner, tile i corresponds to r*dim +
                        // l.
                        for (int l = 0; l < dim; l++)
                        {
                            double[] partPts = new double[8];

                            // For mesh bounds [0,0,100,50], dim 2, r=1 and l=0, the corners are
                            // (50,50), (100,50), (100,25) and (50,25), clockwise from the
                            // north-west.
                            partPts[0] = meshBounds[0] + r*(meshBounds[2] - meshBounds[0]) / dim;
                            partPts[1] = meshBounds[3] - l*(meshBounds[3] - meshBounds[1]) / dim;

                            partPts[2] = meshBounds[0] + (r + 1)*(meshBounds[2] - meshBounds[0]) / dim;
                            partPts[3] = partPts[1];

                            partPts[4] = partPts[2];
                            partPts[5] = meshBounds[3] - (l + 1)*(meshBounds[3] - meshBounds[1]) / dim;

                            partPts[6] = partPts[0];
                            partPts[7] = partPts[5];

                            parts.Add(partPts);
                        }
                    }

                    // The section level is the scale divided by the finest scale: 5000 gives 2,
                    // 10000 gives 4, and 40000 gives 16.
                    imgEx.CreateImageOpenImageSection(scale / meshScales[0]);

                    for (int i = 0; i < parts.Count; i++)
                    {

                        // A false return means the user asked to stop. Answering yes sets isCancel
                        // and breaks, so the section and the image file are still closed properly
                        // before the file is deleted.
                        if (!GIS.AppMainForm.DoProgress(
                            this,
                            i + 1,
                            parts.Count,
                            mesh.ToString() + "(" + (m + 1) + "/" + meshes.Count + ")の " +
                            "1/" + scale + (isJp ? " を処理しています..." : " exporting...")
                            ))
                        {
                            string message = isJp ? "処理を中断しますか？" : "Abort ?";
                            if (MessageBox.Show(
                                message,
                                isJp ? "中断" : "Abort",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                                MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                            {
                                //リターンすると，キャッシュファイルが消せない可能性あり

                                isCancel = true;

                                break;
                            }
                        }

                        double[] partPts = (double[])parts[i];
                        double[] partBounds = LanvinexMath.GetBounds(partPts.Length / 2, partPts);

                        // The off-screen view is centred on the tile at the current scale.
                        mapView.ViewArea.Scale = scale;
                        mapView.ViewArea.X = (partBounds[0] + partBounds[2])/2;
                        mapView.ViewArea.Y = (partBounds[1] + partBounds[3])/2;

                        // On the first tile of each scale, the view is sized to that tile's screen
                        // size plus 40 pixels on every side. Later tiles at the same scale reuse
                        // that size.
                        if (i == 0)
                        {
                            mapView.Redraw();

                            double x1 = 0, y1 = 0, x2 = 0, y2 = 0;
                            mapView.SystemToScreen(partBounds[0], partBounds[1], ref x1, ref y1);
                            mapView.SystemToScreen(partBounds[2], partBounds[3], ref x2, ref y2);
                            int imgWidth = (int)(Math.Abs(x2 - x1) + 0.5);
                            int imgHeight = (int)(Math.Abs(y2 - y1) + 0.5);

                            mapView.Width = imgWidth + 2 * ctPadding;   //出力イメージのサイズ
                            mapView.Height = imgHeight + 2 * ctPadding;
                        }

                        Bitmap img = null;

                        mapView.Redraw();
                        
                        img = mapView.GetImage();

                        //部分イメージを転送

                        //パディングエリアを除いて切り取る

                        double x3 = 0, y3 = 0, x4 = 0, y4 = 0;
                        // The tile's north-west corner on screen gives the crop offset, about 40
                        // pixels because of the padding. Drawing the full view at the negative
                        // offset copies only the tile into imgSec.
                        mapView.SystemToScreen(partBounds[0], partBounds[3], ref x3, ref y3);
                        mapView.SystemToScreen(partBounds[2], partBounds[1], ref x4, ref y4);
                        int offsetWRX = (int)x3;
                        int offsetWRY = (int)y3;
                        int imgWidthCts = (int)(Math.Abs(x4 - x3) + 0.5);
                        int imgHeightCts = (int)(Math.Abs(y4 - y3) + 0.5);


                        if (img != null)
                        {
                            // imgSec is created at the tile size and replaced whenever a tile's
                            // rounded size differs.
                            if (imgSec == null)
                                imgSec = new Bitmap(imgWidthCts, imgHeightCts);

                            if (imgSec.Width != imgWidthCts || imgSec.Height != imgHeightCts)
                            {
                                imgSec.Dispose();
                                imgSec = new Bitmap(imgWidthCts, imgHeightCts);
                            }

                            Graphics imgGr = Graphics.FromImage(imgSec);
                            imgGr.DrawImage(img, -offsetWRX, -offsetWRY);
                            imgGr.Dispose();

                            img.Dispose();

                            imgEx.CreateImageAddTileImage(imgSec, partPts, true);

                        }

                        //横ブロック数，縦ブロック数の記録

                        if (scale == meshScales[0])
                        {
                            // Only at the finest scale: width adds one tile width for each i below
                            // dim, and height one tile height for each i with i % dim == 0. Each
                            // total therefore adds dim tile sizes. With dim 50 and 200×150 pixel
                            // tiles, the result is 10000×7500.
                            if (i < dim)
                                width += imgWidthCts;

                            if (i%dim == 0)
                                height += imgHeightCts;
                        }

                    }

                    //縮尺を閉じる

                    imgEx.CreateImageCloseImageSection();
                }

                //イメージファイルを閉じる

                imgEx.CreateImageSave(width, height);

                //描画用のイメージを破棄する

                if (imgSec != null)
                    imgSec.Dispose();

                //プログレスバーを閉じる

                GIS.AppMainForm.CloseProgressBar();

                // The file has already been saved by this point. On cancel it is deleted, and a
                // failed delete is ignored.
                if (isCancel)
                {
                    //処理を中断

                    if (File.Exists(imgFile + ".gi4"))
                    {
                        try
                        {
                            File.Delete(imgFile + ".gi4");
                        }
                        catch
                        {
                        }
                    }
                }
            }//foreach (int mesh in meshes)

            //使い終わった方消去

            mapView.ClearMapSource();
            // The off-screen view is released on both success and cancel. The return value only
            // reports whether the user cancelled.
            mapView.Dispose();

            if (isCancel)
                return false;
            else
                return true;
        }


        #endregion

        #region メニューハンドラ

		//ナビゲーション箇所出力表示メニュー

		void menuItemGpsNaviShowNavigation_Click(object sender, EventArgs e)
		{

			// The item only toggles when a navigation skin exists. Before a destination has been
			// set, choosing it changes nothing.
			bool isShow = !((ToolStripMenuItem)sender).Checked;

			MapView mapView = MapView.ActiveMapView;
			SkinItem skin = mapView.FindSkin(typeof(GpsNavigationSkin));
			if (skin != null)
			{
				((ToolStripMenuItem)sender).Checked = isShow;
				skin.Visible = isShow;
				mapView.Refresh();
			}


		}

		//ナビゲーションの目的地を設定

		void menuItemGpsNaviSetTargetPlace_Click(object sender, EventArgs e)
		{


			// The first navigation skin on the view is reused; a new one is added only when none
			// exists. Setting a goal always makes it visible and ticks the menu item.
			GpsTargetPlaceForm frmPlace = new GpsTargetPlaceForm();
			if (frmPlace.ShowDialog(GIS.AppMainForm) == DialogResult.OK)
			{

				GpsNavigationSkin skin = null;

				MapView mapView = MapView.ActiveMapView;
				foreach (SkinItem item in mapView.Skins)
				{
					if (item is GpsNavigationSkin)
					{
						skin = (GpsNavigationSkin)item;
						break;
					}
				}

				if (skin == null)
				{
					skin = new GpsNavigationSkin(mapView);
					mapView.Skins.Add(skin);
				}

				skin.SetGoal(frmPlace.SelectedX, frmPlace.SelectedY);
				skin.Visible = true;

				m_menuItemGpsNavigationVisible.Checked = true;

				mapView.Refresh();
			}
			frmPlace.Dispose();
		}


		//GPS位置追跡メニュー

		void menuItemGpsTrace_Click(object sender, EventArgs e)
		{
			// Toggles following without checking the connection. Only the cursor changes here; the
			// view moves on the next tracing tick.
			m_gpsTracing = !((ToolStripMenuItem)sender).Checked;
			((ToolStripMenuItem)sender).Checked = m_gpsTracing;
			if (m_gpsTracing)
				MapView.ActiveMapView.CenterCursor = MapView.CenterCursors.Target;
			else
				MapView.ActiveMapView.CenterCursor = MapView.CenterCursors.Standard;
		}

		//GPS軌跡を記録するメニュー

		void menuItemGpsTracking_Click(object sender, EventArgs e)
		{

			//記録中かどうか調べる

			if (m_gpsTracking)
			{
				// The same item ends a running session, so the start branch below only runs when
				// idle.
				menuItemGpsTrackingEnd_Click(sender, e);
			}
			else
			{
				//言語を調べる

				bool isJp = GIS.Localizer.IsLangJp;

				//GPSに未接続

				if (m_gps == null)
				{
					// Tracking requires a connected receiver; otherwise only a message is shown.
					MessageBox.Show(isJp ? "[GPS]メニューの[接続]を選択してGPSと接続してください。" : "Select menu [GPS]-[Connect GPS] and connect GPS.");
				}
				else
				{

					//ダブルクリックで複数回実行されないようにチェック

					if (m_gpsTracking)
						return;

					//トラック中，記録用タイマ起動

					if (isJp)
						m_trackFile = GIS.ModulePath + "\\" + string.Format("GpsLog{0:yyyy年MM月dd日HH時mm分}.shp", DateTime.Now);
					else
						m_trackFile = GIS.ModulePath + "\\" + string.Format("GpsLog{0:yyyyMMdd_HHmm}.shp", DateTime.Now);

					// The temporary file lives in GIS.ModulePath and is named after the current
					// minute, so two sessions started in the same minute use the same name.
					m_trackWriter = new ShapeFileWriter(m_trackFile);
					m_trackWriter.Header.ShapeType = ShapeTypes.Point;
            
					// Seven character fields. OnTimerGpsTracking adds exactly seven attributes in
					// this same order.
					m_trackWriter.DbfHeader.Fields.Add(new DbfField("LATITUDE", DbfFieldTypes.Character, 20, 0));
					m_trackWriter.DbfHeader.Fields.Add(new DbfField("LONGITUDE", DbfFieldTypes.Character, 20, 0));
					m_trackWriter.DbfHeader.Fields.Add(new DbfField("HEIGHT", DbfFieldTypes.Character, 20, 0));
					m_trackWriter.DbfHeader.Fields.Add(new DbfField("UTCTIME", DbfFieldTypes.Character, 20, 0));
					m_trackWriter.DbfHeader.Fields.Add(new DbfField("SYSTIME", DbfFieldTypes.Character, 20, 0));
					m_trackWriter.DbfHeader.Fields.Add(new DbfField("SATN", DbfFieldTypes.Character, 3, 0));
					m_trackWriter.DbfHeader.Fields.Add(new DbfField("PDOP", DbfFieldTypes.Character, 6, 0));

					//トラックを表示

					m_gpsTrackingSkin = new GpsTrackingPointsSkin(MapView.ActiveMapView);
					// Each session gets a new skin, which the end handler removes and disposes.
					MapView.ActiveMapView.Skins.Add(m_gpsTrackingSkin);

					//トラッキングを開始(タイマでも可)

					timerGpsTracking.Tick += this.OnTimerGpsTracking;
					// The timer interval matches the receiver's tracking interval, so roughly one
					// new snapshot is drained per tick.
					timerGpsTracking.Interval = m_trackInterval;
					timerGpsTracking.Enabled = true;

					m_gpsTracking = true;
					// The receiver starts buffering snapshots that GetTrackingSnapShots returns on
					// each tick.
					m_gps.StartTracking(m_trackInterval);

					//メニュー

					m_menuItemGpsTracking.Text = isJp ? "トラッキング中..." : "Tracking...";
					m_menuItemGpsTracking.Checked = true;
				}
			}

		}

		//GPS軌跡記録を終了

		void menuItemGpsTrackingEnd_Click(object sender, EventArgs e)
		{

			//記録中かどうか調べる

			if (!m_gpsTracking)
				return;

			//言語を調べる

			bool isJp = GIS.Localizer.IsLangJp;

			//データがあるかどうか確認

			int recs = 0;
			// The record count decides whether the log is kept and moved or discarded.
			if (m_trackWriter != null)
				recs = m_trackWriter.DbfHeader.RecordCount;

			//保存先を問い合わせる

			string tmpFile = "";
			string outFile = "";

			if (recs > 0)
			{
				//保存先

				if (!Directory.Exists(m_saveFolder))
				{
					// Cancelling the folder choice returns before anything is stopped, so tracking
					// keeps running and ending can be tried again.
					FolderBrowserDialog fb = new FolderBrowserDialog();
					if (fb.ShowDialog() == DialogResult.OK)
					{
						m_saveFolder = fb.SelectedPath;
						GIS.AppConfig.Update("GpsTrackSaveFolder", m_saveFolder);
						fb.Dispose();
					}
					else
					{
						fb.Dispose();
						return;
					}
				}

				// Finished logs go into a subfolder named after today's date, formatted yyyyMMdd
				// in English.
				string subFolder = m_saveFolder + "\\" + 
					(isJp ? DateTime.Now.ToString("yyyy年MM月dd日") : DateTime.Now.ToString("yyyyMMdd"));
				if (!Directory.Exists(subFolder))
					Directory.CreateDirectory(subFolder);

				// Both names are without extension. Any existing file set at the destination is
				// removed first so the rename does not collide.
				tmpFile = Path.GetDirectoryName(m_trackFile) + "\\" + Path.GetFileNameWithoutExtension(m_trackFile);
				outFile = subFolder + "\\" + Path.GetFileNameWithoutExtension(m_trackFile);

				if (File.Exists(outFile + ".shp") || File.Exists(outFile + ".shx") || File.Exists(outFile + ".dbf"))
					ShapeFileReader.RemoveShpFile(outFile + ".shp");
			}
			else
			{
				//データを破棄

				m_trackWriter.Close();
				// Discarding clears the writer, which skips the import step below, and deletes the
				// temporary files.
				m_trackWriter = null;

				ShapeFileReader.RemoveShpFile(m_trackFile);
			}


			//タイマを停止

			if (m_gps != null)
				m_gps.StopTracking();
			
			// The handler is detached as well as the timer stopped, so the next start attaches
			// exactly one handler again.
			timerGpsTracking.Tick -= this.OnTimerGpsTracking;
			timerGpsTracking.Stop();

			m_gpsTracking = false;

			//メニュー

			m_menuItemGpsTracking.Text = isJp ? "トラッキングを開始する(&T)" : "Start tracking(&T)";
			// Text and Checked are reset together with m_gpsTracking so the toggle works on the
			// next click.
			m_menuItemGpsTracking.Checked = false;

			//記録データを取り込み

			MapView vw = MapView.ActiveMapView;
			GeoCoord dstCoord = GeoCoords.WorldJGD2000;

			// This is only non-null when records exist and a save folder was available.
			if (m_trackWriter != null)
			{

				//ファイルを閉じて

				m_trackWriter.Close();
				m_trackWriter = null;


				//ファイル名を変更

				if (outFile != tmpFile)
					ShapeFileReader.RenameShpFile(tmpFile + ".shp", outFile + ".shp");

				//ＧＭＩを読み込んで加工する

				string outPath = outFile + ".shp";
				// The .gmi names the map after the file, sets WorldJGD2000 and marks the purpose
				// as GpsTrackLog.
				GmiFile gmi = new GmiFile(outPath);
			
				gmi.MapName = Path.GetFileNameWithoutExtension(outPath);
				gmi.MapCoord = dstCoord;
				gmi.Intention = "GpsTrackLog";
			
				gmi.Save(outPath);

				//ＰＲＪを作成

				ShapeProjectionFile prj = new ShapeProjectionFile(outPath);
				// A .prj with the same coordinate is written next to the shapefile.
				prj.MapCoord = dstCoord;
				prj.Save();

				//地図ファイルを開く

				MapSource curMap = GIS.Maps.Current;

				//表示

				MapOpenOptions opt = new MapOpenOptions();
				opt.UseGIC = true;

				// The current map is remembered before opening and restored after binding, so
				// opening the log does not change the user's current map.
				int mapID = GIS.Maps.OpenMapSource(outPath, opt);
				if (mapID >= 0)
				{
					vw.BindMapSource(mapID);

					GIS.Maps.Current = curMap;

					//地図ファイルリストを更新

					GIS.AppMainForm.MapSourceView.UpdateContents();
				}
			}

			//トラック用スキンを解除

			vw.Skins.Remove(m_gpsTrackingSkin);
			// The skin is removed and disposed whether the log was kept or discarded.
			m_gpsTrackingSkin.Dispose();
			m_gpsTrackingSkin = null;

			vw.Redraw();

		}

		//GPSのポイント指定モード

		void menuItemGpsCheckPoint_Click(object sender, EventArgs e)
        {

			//記録中かどうか調べる

			if (m_gpsPointing)
			{
				// The same item ends an active checkpoint session.
				menuItemGpsCheckPointEnd_Click(sender, e);
			}
			else
			{
				//言語を調べる

				bool isJp = GIS.Localizer.IsLangJp;

				//GPSに接続されているかどうか
				if (m_gps == null)
				{
					// Checkpoints require a connected receiver.
					MessageBox.Show(isJp ? "[GPSに接続する]を選択してGPSと接続してください。" : "Select menu [GPS]-[Connect GPS] and connect GPS.");
				}
				else
				{

					//ダブルクリックで複数回実行されないようにチェック

					if (m_gpsPointing)
						return;

					//記録用ファイルを作成

					if (isJp)
						m_pointFile = GIS.ModulePath + "\\" + string.Format("ChkPoint{0:yyyy年MM月dd日HH時mm分}.shp", DateTime.Now);
					else
						m_pointFile = GIS.ModulePath + "\\" + string.Format("ChkPoint{0:yyyyMMdd_HHmm}.shp", DateTime.Now);

					// The file is named after the current minute under GIS.ModulePath, like the
					// track log.
					m_pointWriter = new ShapeFileWriter(m_pointFile);
					m_pointWriter.Header.ShapeType = ShapeTypes.Point;
            
					// Nine character fields. This handler writes no records itself; the writer is
					// handed to the skin below.
					m_pointWriter.DbfHeader.Fields.Add(new DbfField("INDEX", DbfFieldTypes.Character, 10, 0));
					m_pointWriter.DbfHeader.Fields.Add(new DbfField("LATITUDE", DbfFieldTypes.Character, 20, 0));
					m_pointWriter.DbfHeader.Fields.Add(new DbfField("LONGITUDE", DbfFieldTypes.Character, 20, 0));
					m_pointWriter.DbfHeader.Fields.Add(new DbfField("HEIGHT", DbfFieldTypes.Character, 20, 0));
					m_pointWriter.DbfHeader.Fields.Add(new DbfField("UTCTIME", DbfFieldTypes.Character, 20, 0));
					m_pointWriter.DbfHeader.Fields.Add(new DbfField("SYSTIME", DbfFieldTypes.Character, 20, 0));
					m_pointWriter.DbfHeader.Fields.Add(new DbfField("SATN", DbfFieldTypes.Character, 3, 0));
					m_pointWriter.DbfHeader.Fields.Add(new DbfField("PDOP", DbfFieldTypes.Character, 6, 0));
					m_pointWriter.DbfHeader.Fields.Add(new DbfField("COMMENT", DbfFieldTypes.Character, 128, 0));

					//チェックポイントを表示

					m_gpsCheckPointsSkin = new GpsCheckPointsSkin(MapView.ActiveMapView);
					// The skin gets the open writer, and the end handler counts its records.
					m_gpsCheckPointsSkin.PointWriter = m_pointWriter;
					MapView.ActiveMapView.Skins.Add(m_gpsCheckPointsSkin);

					// No timer is started for checkpoints, unlike tracking.
					m_gpsPointing = true;

					//メニュー

					m_menuItemGpsCheckPoint.Text = isJp ? "チェックポイント中..." : "Now Point Checking...";
					m_menuItemGpsCheckPoint.Checked = true;
				}
			}

        }

		//GPSのポイント指定モードを終了

		void menuItemGpsCheckPointEnd_Click(object sender, EventArgs e)
        {

			//記録中かどうか調べる

			if (!m_gpsPointing)
				return;

			//言語を調べる

			bool isJp = GIS.Localizer.IsLangJp;

			//データがあるかどうか確認

			int recs = 0;
			// The record count decides whether the checkpoints are kept or discarded.
			if (m_pointWriter != null)
				recs = m_pointWriter.DbfHeader.RecordCount;

			//保存先を問い合わせる

			string tmpFile = "";
			string outFile = "";

			if (recs > 0)
			{
				//保存先

				if (!Directory.Exists(m_saveFolder))
				{
					// Cancelling the folder choice returns with checkpoint mode still active.
					FolderBrowserDialog fb = new FolderBrowserDialog();
					if (fb.ShowDialog() == DialogResult.OK)
					{
						m_saveFolder = fb.SelectedPath;
						GIS.AppConfig.Update("GpsTrackSaveFolder", m_saveFolder);
						fb.Dispose();
					}
					else
					{
						fb.Dispose();
						return;
					}
				}

				string subFolder = m_saveFolder + "\\" + 
					(isJp ? DateTime.Now.ToString("yyyy年MM月dd日") : DateTime.Now.ToString("yyyyMMdd"));

				if (!Directory.Exists(subFolder))
					Directory.CreateDirectory(subFolder);

				// The destination uses the same dated subfolder as the track logs. An existing
				// file set with the same name is removed first.
				tmpFile = Path.GetDirectoryName(m_pointFile) + "\\" + Path.GetFileNameWithoutExtension(m_pointFile);
				outFile = subFolder + "\\" + Path.GetFileNameWithoutExtension(m_pointFile);

				if (File.Exists(outFile + ".shp") || File.Exists(outFile + ".shx") || File.Exists(outFile + ".dbf"))
					ShapeFileReader.RemoveShpFile(outFile + ".shp");

			}
			else
			{
				//データを破棄

				m_pointWriter.Close();
				// Discarding deletes the temporary files and skips the import, line and polygon
				// steps.
				m_pointWriter = null;

				ShapeFileReader.RemoveShpFile(m_pointFile);
			}

			//もうおしまい

			m_gpsPointing = false;

			//メニュー

			m_menuItemGpsCheckPoint.Text = isJp ? "チェックポイントを開始する(&P)" : "Start checkpoint(&P)";
			// Note that the checkpoint skin is still alive here; its length and area are read
			// further down.
			m_menuItemGpsCheckPoint.Checked = false;

			//記録データを取り込み

			GeoCoord dstCoord = GeoCoords.WorldJGD2000;


			MapView vw = MapView.ActiveMapView;

			// Point files, plus the line and polygon files built from them, are all written in
			// WorldJGD2000.
			if (m_pointWriter != null)
			{

				//ファイルを閉じて

				m_pointWriter.Close();
				m_pointWriter = null;

				//ファイル名を変更

				if (outFile != tmpFile)
					ShapeFileReader.RenameShpFile(tmpFile + ".shp", outFile + ".shp");

				//ＧＭＩを読み込んで加工する

				string outPath = outFile + ".shp";
				GmiFile gmi = new GmiFile(outPath);

				gmi.MapName = Path.GetFileNameWithoutExtension(outPath);
				gmi.MapCoord = dstCoord;
				gmi.Intention = "";

				// Checkpoints are drawn as red points of size 7.
				GeoLegend legend = new GeoLegend(GeoObjTypes.Point);
				legend.PointColor = Color.Red;
				legend.PointSize = 7;

				gmi.Legend = legend;

				gmi.Save(outPath);

				//ＰＲＪを作成

				ShapeProjectionFile prj = new ShapeProjectionFile(outPath);
				prj.MapCoord = dstCoord;
				prj.Save();

				//地図ファイルを開く

				MapSource curMap = GIS.Maps.Current;

				//表示

				MapOpenOptions opt = new MapOpenOptions();
				opt.UseGIC = true;

				// The current map is restored after binding, as for track logs.
				int mapID = GIS.Maps.OpenMapSource(outPath, opt);
				if (mapID >= 0)
				{
					vw.BindMapSource(mapID);

					GIS.Maps.Current = curMap;

					//地図ファイルリストを更新

					GIS.AppMainForm.MapSourceView.UpdateContents();
				}

				//再度読み込む

				List<ShpPoint> pts = new List<ShpPoint>();

				// The saved points are read back from the moved file to build the line and
				// polygon.
				ShapeFileReader rdr = new ShapeFileReader(outPath);

				// A new ShpPoint is created for each read so the list holds separate objects.
				// Reading stops at the first negative return.
				for (ShpPoint point = new ShpPoint(); rdr.ReadEntity(point) >= 0; point = new ShpPoint())
				{

					pts.Add(point);

				}

				rdr.Close();

				//合計距離を取得

				double len = m_gpsCheckPointsSkin.CheckPointLength;
				// Length and area come from the skin's own figures, not from the points read back.
				double s = m_gpsCheckPointsSkin.CheckPointAreaS;

				//連続線と面積を追加

				double[] lnpgPts = new double[2 * pts.Count + 2];
				// The array holds every point followed by the first point again. For (0,0), (10,0)
				// and (10,10) it is 0,0, 10,0, 10,10, 0,0.
				for (int i = 0; i < pts.Count; i++)
				{
					lnpgPts[2 * i] = pts[i].X;
					lnpgPts[2 * i + 1] = pts[i].Y;
				}
				// The closing copy is set even for a single point, where it just repeats that
				// point.
				lnpgPts[lnpgPts.Length - 2] = lnpgPts[0];
				lnpgPts[lnpgPts.Length - 1] = lnpgPts[1];

				//line

				if (pts.Count >= 2)
				{
					// The line file uses the checkpoint name plus lin in the same subfolder.
					// m_pointFile and m_pointWriter are reused for it, and the path has no
					// extension until outPath is built.
					m_pointFile = Path.GetDirectoryName(outFile) + "\\" + Path.GetFileNameWithoutExtension(outFile) + "lin";
					m_pointWriter = new ShapeFileWriter(m_pointFile);
					m_pointWriter.Header.ShapeType = ShapeTypes.Polyline;

					// A single record with the skin's length as the LENGTH attribute.
					m_pointWriter.DbfHeader.Fields.Add(new DbfField("LENGTH", DbfFieldTypes.Character, 20, 0));

					ShpPolyLine shpPol = new ShpPolyLine();

					//点列を取得

					shpPol.AddPoints(pts.Count, lnpgPts);

					// The line uses only pts.Count points, without the closing copy, so it stays
					// open.
					shpPol.Attrs.Add(len.ToString());

					m_pointWriter.WriteEntity(shpPol);

					m_pointWriter.Close();
					m_pointWriter = null;

					//ＧＭＩを読み込んで加工する

					outPath = m_pointFile + ".shp";
					// Red, width 2, in WorldJGD2000, then opened and bound like the point file,
					// keeping the current map.
					GmiFile gmiShp = new GmiFile(outPath);

					gmiShp.MapName = Path.GetFileNameWithoutExtension(outPath);
					gmiShp.MapCoord = dstCoord;
					gmiShp.Intention = "";

					GeoLegend legendPol = new GeoLegend(GeoObjTypes.Polyline);
					legendPol.PenColor = Color.Red;
					legendPol.PenWidth = 2;

					gmiShp.Legend = legendPol;

					gmiShp.Save(outPath);

					//ＰＲＪを作成

					ShapeProjectionFile prjShp = new ShapeProjectionFile(outPath);
					prjShp.MapCoord = dstCoord;
					prjShp.Save();

					MapSource curMapPol = GIS.Maps.Current;

					//表示

					MapOpenOptions optShp = new MapOpenOptions();
					optShp.UseGIC = true;

					int mapIDPol = GIS.Maps.OpenMapSource(outPath, optShp);
					if (mapIDPol >= 0)
					{
						vw.BindMapSource(mapIDPol);

						GIS.Maps.Current = curMapPol;

						//地図ファイルリストを更新

						GIS.AppMainForm.MapSourceView.UpdateContents();
					}
				}
				
				//ポリゴン

				if (pts.Count >= 3)
				{
					// The polygon file uses the checkpoint name plus pgn, and needs at least three
					// points.
					m_pointFile = Path.GetDirectoryName(outFile) + "\\" + Path.GetFileNameWithoutExtension(outFile) + "pgn";
					m_pointWriter = new ShapeFileWriter(m_pointFile);
					m_pointWriter.Header.ShapeType = ShapeTypes.Polygon;

					m_pointWriter.DbfHeader.Fields.Add(new DbfField("AREA", DbfFieldTypes.Character, 20, 0));

					ShpPolygon shpPgn = new ShpPolygon();

					//点列を取得

					shpPgn.AddPoints(lnpgPts.Length / 2, lnpgPts);

					// The polygon uses the closed ring of pts.Count + 1 points and stores the
					// skin's area as AREA.
					shpPgn.Attrs.Add(s.ToString());

					m_pointWriter.WriteEntity(shpPgn);

					m_pointWriter.Close();
					m_pointWriter = null;

					//ＧＭＩを読み込んで加工する

					outPath = m_pointFile + ".shp";
					GmiFile gmiShp = new GmiFile(outPath);

					gmiShp.MapName = Path.GetFileNameWithoutExtension(outPath);
					gmiShp.MapCoord = dstCoord;
					gmiShp.Intention = "";

					// Red solid fill at alpha 0.2 with pen width 0.
					GeoLegend legendPol = new GeoLegend(GeoObjTypes.Polygon);
					legendPol.PenColor = Color.Red;
					legendPol.PenWidth = 0;
					legendPol.BrushStyle = "Solid";
					legendPol.BrushColor = Color.Red;
					legendPol.BrushAlpha = 0.2;

					gmiShp.Legend = legendPol;

					gmiShp.Save(outPath);

					//ＰＲＪを作成

					ShapeProjectionFile prjShp = new ShapeProjectionFile(outPath);
					prjShp.MapCoord = dstCoord;
					prjShp.Save();

					// Opened and bound like the other files; the previous current map is restored.
					MapSource curMapPol = GIS.Maps.Current;

					//表示

					MapOpenOptions optShp = new MapOpenOptions();
					optShp.UseGIC = true;

					int mapIDPol = GIS.Maps.OpenMapSource(outPath, optShp);
					if (mapIDPol >= 0)
					{
						vw.BindMapSource(mapIDPol);

						GIS.Maps.Current = curMapPol;

						//地図ファイルリストを更新

						GIS.AppMainForm.MapSourceView.UpdateContents();
					}
				}

			}

			//チェックポイント用スキンを解除

			vw.Skins.Remove(m_gpsCheckPointsSkin);
			// The skin is disposed only after its length and area were read above.
			m_gpsCheckPointsSkin.Dispose();
			m_gpsCheckPointsSkin = null;

			vw.Redraw();

		}

		//GPS関連のヘルプ表示
		void menuItemGpsShowHelp_Click(object sender, EventArgs e)
		{

			//言語を調べる

			bool isJp = GIS.Localizer.IsLangJp;

			//文書ファイル

			string file = GIS.PluginPath + (isJp ? @"\GrmMobile\GPS機能プラグイン操作ガイド.pdf" : @"\GrmMobile\GpsPluginGuide.pdf");

			//文書ファイルが存在するかチェック

			if (File.Exists(file))
				Process.Start(file);

		}
		#endregion

	}//GrmMobileWorks

}//namespace
