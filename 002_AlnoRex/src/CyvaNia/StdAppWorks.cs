/*
 * Adds the standard main-window behaviour to the map application: menus, status-bar position and
 * scale fields, drag-and-drop opening, display toggles, saved jump places, screenshot export to
 * PNG or KMZ, plugin switching, tool modes and a split second map view. Initialize runs first; it
 * registers StdMapLoader, which picks a map-source type from a file's extension, then builds the
 * menus and status bar, wires drag-drop and mouse-move events, and opens pinned maps. Dropped
 * files and recent-file clicks both go through OnFileDropped, which opens each file through
 * GIS.Maps and binds it to the active view. Display choices and jump places persist as strings in
 * GIS.AppConfig: InitializeMenu reads them back at startup and the menu handlers write them. The
 * fields link the steps: InitializeMenu creates m_menuJumpPlaces, Initialize creates
 * m_positionBox, and the window-layout handlers create and free m_2ndView, which Dispose also
 * releases.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Globalization;

using AlnoRex;
using AlnoRex.CtrlHelpers;
using AlnoRex.Plugins;
using AlnoRex.StdCtrls;
using AlnoRex.Commands.Edit;
using AlnoRex.Markers;
using AlnoRex.DataConvert.Shape;
using AlnoRex.DataConvert.CSV;
using AlnoRex.Commands.Help;
using AlnoRex.Commands.Measure;
using AlnoRex.DataConvert.Archives;
using AlnoRex.DataConvert.GARMIN;

namespace CyvaNia 
{
	/// <summary>
	/// Plugin object whose Initialize returns true once setup is done; its Dispose releases only
	/// the second map view, because the other controls it creates are handed to the main form's
	/// collections.
	/// </summary>
	public class StdAppWorks : IAppPlugin
	{
		#region 初期化関係

		/// <summary>
		/// Registers StdMapLoader before any map is opened, so the pinned maps opened further down
		/// are opened after the loader is in place. When there is no main form, the method skips
		/// all UI setup but still returns true.
		/// </summary>
		public bool Initialize()
		{
			GIS.Maps.MapLoaders.Add( new AlnoRex.MapSources.MapSourceLoader( this.StdMapLoader ) );

			GrmMainForm mform = GrmMainForm.MainForm;
			if( mform != null )
			{
				GIS.ApplyCtrlFont( mform );
				this.InitializeMenu( mform.MainMenu );
				
				bool jp = GIS.IsLangJp;
				if( mform.StatusBar != null )
				{
					mform.StatusBar.Panels.Clear();
					// The status bar's height is scaled before the child boxes are sized. They
					// take their height from ClientRectangle, so they pick up the scaled value.
					mform.StatusBar.Height *= GIS.TabletPCScaling;
					GIS.ApplyCtrlFont( mform.StatusBar );
					
					//座標表示フィールド
					m_positionBox = new PositionDispBox();
					// The position box sits at the left edge, two pixels down, and fills the bar's
					// client height. It is created only when a status bar exists, and that is also
					// the condition the mouse-move handler checks before using it.
					m_positionBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
					m_positionBox.SetBounds( 0, 2, m_positionBox.Width, mform.StatusBar.ClientRectangle.Height );
					mform.StatusBar.Controls.Add( m_positionBox );
			
					//スケール表示フィールド
					ScaleBox sbox = new ScaleBox();
					sbox.Height = mform.StatusBar.ClientRectangle.Height;
					sbox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
					// The scale box sits flush right: x = client width minus box width. For
					// example, 800 − 120 gives x = 680. The right anchor keeps it against that
					// edge when the bar is resized.
					sbox.SetBounds( mform.StatusBar.ClientRectangle.Width - sbox.Width, 2, sbox.Width, mform.StatusBar.ClientRectangle.Height );
					mform.StatusBar.Controls.Add( sbox );
				
					// Seeds the scale field from the active view's current scale, so the field is
					// correct before any zoom happens.
					sbox.MapScale = MapView.ActiveMapView.ViewArea.Scale;
				}
				
				// DragEnter decides the effect. Windows Forms raises DragDrop only when that
				// effect is not None, so only file drops reach MainForm_DragDrop.
				mform.DragDrop += new DragEventHandler(MainForm_DragDrop);
				mform.DragEnter += new DragEventHandler(MainForm_DragEnter);

				//カレントビュー切り替え時のイベント登録
				MapView.ActiveMapViewMouseMove += new MapView.ActiveMapViewMouseMoveEvent( this.OnMouseMoveEventHander );
				// ActiveMapViewChanged moves the per-view MouseMove subscription to each newly
				// active view, so position updates always come from the view that is current.
				MapView.ActiveMapViewChanged   += new MapView.ActiveMapViewChangedEvent(this.MapView_ActiveMapViewChanged);

				// スタートアップ表示マップ
				if( GIS.PinnedMaps.Count > 0 )
				{
					// Each pinned path is opened with null options, so StdMapLoader, when it
					// handles the file, builds its own defaults. A negative map ID means the open
					// failed, and that path is skipped without a message.
					MapView mapView = MapView.ActiveMapView;
					foreach( string mapPath in GIS.PinnedMaps )
					{
						int mapid = GIS.Maps.OpenMapSource( mapPath, null );
						if( mapid < 0 )
							continue;

						// MapInfo.Pinned to true
						GIS.Maps.GetByMapID( mapid ).Pinned = true;
						
						// Pinned maps are flagged and bound to the active view one by one. The
						// source list is refreshed and the view redrawn only once, after the loop.
						mapView.BindMapSource( mapid );
					}
					mform.MapSourceView.UpdateContents();
					mapView.Redraw();
				}
			}

			return( true );
		}

		/// <summary>
		/// Only the second map view is owned here; it is non-null only while a split layout is
		/// shown.
		/// </summary>
		public void Dispose()
		{
			if( m_2ndView != null )
				m_2ndView.Dispose();
		}

		// マウスが動いたときのハンドラ
		private void OnMouseMoveEventHander(object sender, MouseEventArgs e)
		{
			// Converts the cursor's screen pixels into system coordinates with the view's
			// ScreenToSystem and shows them in the status-bar position box.
			MapView mapView        = (MapView)sender;
			StatusBar statusBar = GrmMainForm.MainForm.StatusBar;

			if( mapView != null &&
				statusBar != null )
			{
				m_positionBox.Position = mapView.ScreenToSystem(e.X, e.Y);
			}
		}

		// MapView が Active に移ったときのハンドラ
		private void MapView_ActiveMapViewChanged(MapView oldView, MapView newView)
		{
			// Removing a newly built delegate works because delegate equality compares target and
			// method. Only one view at a time stays subscribed, so the handler does not fire from
			// views that are no longer active.
			if( oldView != null )
				oldView.MouseMove -= new MouseEventHandler(this.OnMouseMoveEventHander);
			if( newView != null )
				newView.MouseMove += new MouseEventHandler(this.OnMouseMoveEventHander);
		}

		#region メインメニュー初期化

		/// <summary>
		/// Builds the File, Edit, View, Tool and Help menus in that order. Each View toggle reads
		/// its saved AppConfig key and applies the value to the active view at once, so the check
		/// mark and the view agree from startup on.
		/// </summary>
		public void InitializeMenu( MenuStrip MenuStrip )
		{
			GIS.ApplyCtrlFont( MenuStrip );
			MenuStrip.Height *= GIS.TabletPCScaling;
			
			//ファイルメニュー
			bool jp = GIS.IsLangJp;
			ToolStripMenuItem submenuitem = new ToolStripMenuItem( jp ? "ファイル(&F)" : "File(&F)" );
			submenuitem.DropDownItems.Add( new ToolStripMenuItem( jp ? "全て閉じる(&C)" : "Close All(&C)", null, new EventHandler( MenuFileCloseAllMaps ) ) );

			ToolStripMenuItem submenuitemrecent = new ToolStripMenuItem( jp ? "最近使ったファイル(&R)" : "Recent Files(&R)" );
			// The item gets a fixed name, which lets it be looked up by name rather than by its
			// localised text.
			submenuitemrecent.Name = "RecentFiles";
			string[] recentFiles = GIS.RecentMapFiles;
			if( recentFiles != null && recentFiles.Length > 0 )
			{
				foreach( string recentFile in recentFiles )
					submenuitemrecent.DropDownItems.Add( new ToolStripMenuItem( recentFile, null, new EventHandler( MenuFileOpenRecentFile ) ) );
			}
			submenuitem.DropDownItems.Add( submenuitemrecent );
			
			MenuStrip.Items.Add( submenuitem );

			//編集メニュー
			submenuitem = new ToolStripMenuItem( jp ? "編集(&E)" : "Edit(&E)" );
			
			ToolStripMenuItem subsubmenuitem = new ToolStripMenuItem( jp ? "スクリーンショット(&S)" : "Screen Shot(&S)" );
			subsubmenuitem.DropDownItems.Add( new ToolStripMenuItem( jp ? "クリップボードにコピー(&B)" : "Send screen shot to clip board(&B)", null, new EventHandler( MenuEditCopyClipBoardView ) ) );
			subsubmenuitem.DropDownItems.Add( new ToolStripMenuItem( jp ? "画像ファイルに保存(&S)" : "Save screen shot as image file(&S)", null, new EventHandler( MenuEditSaveAsImageFileAndEdit ) ) ); //保存と同時に編集
			subsubmenuitem.DropDownItems.Add( new ToolStripMenuItem( jp ? "KMZ形式で保存(&K)" : "Save screen shot as kmz file(&K)", null, new EventHandler( MenuEditSaveAsKmzFile ) ) );
			submenuitem.DropDownItems.Add( subsubmenuitem );

			MenuStrip.Items.Add( submenuitem );

			//表示メニュー
			//マップビュー
            //広域ビュー
            //グリッド
            //２次メッシュ
            //ジャンプ
            //全体表示
			submenuitem = new ToolStripMenuItem( jp ? "表示(&V)" : "View(&V)" );
			
			subsubmenuitem = new ToolStripMenuItem( jp ? "地図ビュー(&M)" : "MapView(&M)" );
			
			ToolStripMenuItem subsubsubmenuitem;
			bool dispChecked;
			subsubsubmenuitem = new ToolStripMenuItem( jp ? "カレンダー(&C)" : "Calender(&C)", null, new EventHandler( MenuDispMapViewCalender ) );
			// A missing key means shown, so a fresh configuration starts with the calendar on. A
			// stored "False" turns it off. Convert.ToBoolean throws FormatException for any stored
			// text other than True or False in any letter case.
			dispChecked = !GIS.AppConfig.Contains("DispMapViewCalender") ||
							Convert.ToBoolean(GIS.AppConfig["DispMapViewCalender"]);
			subsubsubmenuitem.Checked = dispChecked;
			// The saved state is pushed onto the active view right away; views created later are
			// not touched here.
			MapView.ActiveMapView.ShowMapTime = dispChecked;
			subsubmenuitem.DropDownItems.Add( subsubsubmenuitem );
            
			subsubsubmenuitem = new ToolStripMenuItem( jp ? "拡大縮小ボタン(&Z)" : "ZoomButtons(&Z)", null, new EventHandler( MenuDispMapViewZoomButton ) );
			dispChecked = !GIS.AppConfig.Contains("DispMapViewZoomButton") ||
							Convert.ToBoolean(GIS.AppConfig["DispMapViewZoomButton"]);
			subsubsubmenuitem.Checked = dispChecked;
			MapView.ActiveMapView.ShowZoomButton = dispChecked;
			subsubmenuitem.DropDownItems.Add( subsubsubmenuitem );

			subsubsubmenuitem = new ToolStripMenuItem( jp ? "センターライン(&L)" : "CenterLine(&L)", null, new EventHandler( MenuDispMapViewCenterLine ) );
			dispChecked = !GIS.AppConfig.Contains("DispMapViewCenterLine") ||
							Convert.ToBoolean(GIS.AppConfig["DispMapViewCenterLine"]);
			subsubsubmenuitem.Checked = dispChecked;
			// The CenterLine item drives the view's GridLineVisible property, not a separate
			// centre-line flag.
			MapView.ActiveMapView.GridLineVisible = dispChecked;
			subsubmenuitem.DropDownItems.Add( subsubsubmenuitem );
            
			subsubsubmenuitem = new ToolStripMenuItem( jp ? "ポジションボックス(&P)" : "PositionBox(&P)", null, new EventHandler( MenuDispMapViewPositionBox ) );
			dispChecked = !GIS.AppConfig.Contains("DispMapViewPositionBox") ||
							Convert.ToBoolean(GIS.AppConfig["DispMapViewPositionBox"]);
			subsubsubmenuitem.Checked = dispChecked;
			MapView.ActiveMapView.ShowPositionBox = dispChecked;
			subsubmenuitem.DropDownItems.Add( subsubsubmenuitem );

			submenuitem.DropDownItems.Add( subsubmenuitem );
                        
            subsubmenuitem = new ToolStripMenuItem( jp ? "広域ビュー(&I)" : "Wide view(&I)", null, new EventHandler( MenuDispIndexView ) );
			dispChecked = !GIS.AppConfig.Contains("DispIndexView") ||
							Convert.ToBoolean(GIS.AppConfig["DispIndexView"]);
			subsubmenuitem.Checked = dispChecked;
			// The wide view is the main form's left-top panel, so this toggle shows or hides that
			// whole panel.
			GIS.AppMainForm.panelLeftTop.Visible = dispChecked;
			submenuitem.DropDownItems.Add( subsubmenuitem );

			
			// Grid and 2nd-mesh start unchecked and are never saved. Their markers exist only
			// after a click within this session.
			subsubmenuitem = new ToolStripMenuItem( jp ? "グリッド(&G)" : "Grid(&G)", null, new EventHandler( MenuDispShowGrid ) );
			submenuitem.DropDownItems.Add( subsubmenuitem );

			subsubmenuitem = new ToolStripMenuItem( jp ? "２次メッシュ(&M)" : "2ndMesh(&M)", null, new EventHandler( MenuDispShow2ndMesh ) );
			submenuitem.DropDownItems.Add( subsubmenuitem );


			subsubmenuitem = new ToolStripMenuItem( jp ? "ジャンプ(&J)" : "Jump(&J)" );
			subsubmenuitem.DropDownItems.Add( new ToolStripMenuItem( jp ? "現在の表示場所を登録(&R)" : "Register the current view(&R)", null, new EventHandler(this.MenuDispJumpRegistPlace) ) );
			// The field must be set before CreateJumpPlaceMenu runs, because that method does
			// nothing while m_menuJumpPlaces is null. This item has no click handler; its children
			// come from the saved jump places.
			m_menuJumpPlaces = new ToolStripMenuItem( jp ? "登録した場所へジャンプ(&P)" : "Jump to registered view(&P)", null );
			CreateJumpPlaceMenu();
			subsubmenuitem.DropDownItems.Add( m_menuJumpPlaces );
			subsubmenuitem.DropDownItems.Add( new ToolStripMenuItem( jp ? "座標を指定してジャンプ(&A)" : "Jump by designating coordinates(&A)", null, new EventHandler(this.MenuDispJumpSpecifiedPlace) ) );
			subsubmenuitem.DropDownItems.Add( new ToolStripMenuItem( jp ? "登録した場所の整理(&S)" : "Organize registered views(&S)", null, new EventHandler(this.MenuDispJumpSetupPlace) ) );
			submenuitem.DropDownItems.Add( subsubmenuitem	);

			subsubmenuitem = new ToolStripMenuItem( jp ? "全体表示(&A)" : "ViewAll(&A)", null, new EventHandler( MenuDispViewAll ) );
			submenuitem.DropDownItems.Add( subsubmenuitem	);

			subsubmenuitem = new ToolStripMenuItem( jp ? "ボタンを大きく表示(&B)" : "Show large buttons(&B)", null, new EventHandler( MenuDispLargeButton ) );
			// Unlike the other toggles, a missing key means off. The value is only stored; the
			// large buttons take effect when the application starts next.
			dispChecked = GIS.AppConfig.Contains("DispLargeButton") &&
							Convert.ToBoolean(GIS.AppConfig["DispLargeButton"]);
			subsubmenuitem.Checked = dispChecked;
			submenuitem.DropDownItems.Add( subsubmenuitem	);
            MenuStrip.Items.Add( submenuitem );

			//ツールメニュー
			//プラグイン
			//画像の回転補正
			//画像の位置補正
			//計測
			//縦断図
			submenuitem = new ToolStripMenuItem( jp ? "ツール(&T)" : "Tool(&T)" );

			// The Plug-in submenu appears only when the plugin folder exists and has at least one
			// subfolder. Its entries are rebuilt on every DropDownOpening, so folders added later
			// still show up.
			if( System.IO.Directory.Exists( GIS.PluginPath ) )
			{
				string[] pluginDirs = System.IO.Directory.GetDirectories( GIS.PluginPath );
				if( pluginDirs.Length > 0 )
				{
					//プラグイン有効化ツール
					subsubmenuitem = new ToolStripMenuItem( jp ? "プラグイン(&P)" : "Plug-in(&P)" );
					subsubmenuitem.DropDownOpening += new EventHandler( this.MenuToolPluginOpening );
					submenuitem.DropDownItems.Add( subsubmenuitem );
				}
			}
			
			subsubmenuitem = new ToolStripMenuItem( jp ? "画像の回転補正(&R)" : "Rotation of image (&R)", null, new EventHandler( MenuToolRotateImage ) );
			submenuitem.DropDownItems.Add( subsubmenuitem );

			subsubmenuitem = new ToolStripMenuItem( jp ? "画像の位置補正(&I)" : "Positioning of image (&I)", null, new EventHandler( MenuToolCalibImagePlace ) );
			submenuitem.DropDownItems.Add( subsubmenuitem );
			
			subsubmenuitem = new ToolStripMenuItem( jp ? "計測(&M)" : "Measure(&M)", null, new EventHandler( MenuToolMeasure ) );
			submenuitem.DropDownItems.Add( subsubmenuitem );

			subsubmenuitem = new ToolStripMenuItem( jp ? "縦断図(&L)" : "Longitudinal view(&L)", null, new EventHandler( MenuToolLongitudinalView ) );
			submenuitem.DropDownItems.Add( subsubmenuitem );
			
			MenuStrip.Items.Add( submenuitem );

			//ヘルプメニュー
			submenuitem = new ToolStripMenuItem( jp ? "ヘルプ(&H)" : "Help(&H)" );

			submenuitem.DropDownItems.Add( new ToolStripMenuItem( jp ? "簡易マニュアル(&M)" : "Simplified manual(&M)", null, new EventHandler( MenuHelpManual ) ) );
			submenuitem.DropDownItems.Add( new ToolStripMenuItem( jp ? "バージョン情報(&V)" : "Version information(&V)", null, new EventHandler( MenuHelpVersion ) ) );

			MenuStrip.Items.Add( submenuitem );
		}

		// ファイル>全て閉じる クリック時のハンドラ
		private void MenuFileCloseAllMaps(object sender, EventArgs e)
		{
			// Every view drops its bindings and redraws before GIS.Maps closes all sources. The
			// source list panel is then refreshed if it exists.
			foreach( MapView mapView in MapView.MapViews )
			{
				mapView.ClearMapSource();
				mapView.Redraw();
			}

			GIS.Maps.CloseMapSourceAll();

			// MapSourceView を再描画
			MapSourceView mapsrcView = GrmMainForm.MainForm.MapSourceView;
			if( mapsrcView != null )
				mapsrcView.UpdateContents();
		}

		// ファイル>最近使ったファイル クリック時のハンドラ
		private void MenuFileOpenRecentFile(object sender, EventArgs e)
		{
			// Routes the path through OnFileDropped as a one-element array. A recent file
			// therefore gets the same existence check, options, binding and history update as a
			// dropped one.
			ToolStripMenuItem item = (ToolStripMenuItem)sender;

			string[] mapFiles = new string[]
			{
				item.Text,
			};

			this.OnFileDropped( mapFiles );
		}

		#endregion
		#endregion

		#region ドラッグアンドドロップ対応

		private void MainForm_DragEnter(object sender, DragEventArgs e)
		{
			// Copy is offered only when the data carries FileDrop paths; anything else is refused
			// with None.
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
				e.Effect = DragDropEffects.Copy;
			else
				e.Effect = DragDropEffects.None;
		}

		// 外部ファイルを認識する際呼ばれる
		private MapSource StdMapLoader( string filename, MapOpenOptions options )
		{
			// default
			if( options == null )
			{
				// With no caller options, loading defaults to UseGIC. When the caller does supply
				// options, the writes made below also land in the caller's object.
				options = new MapOpenOptions();
				options.UseGIC = true;
			}

			// The extension is lowercased, so ".SHP" matches ".shp"; a name without an extension
			// gives "". A folder, .gpx, .kml and .kmz leave ms null and return null, and .exe
			// returns null at once.
			string ext = System.IO.Path.GetExtension( filename ).ToLower();
			MapSource ms = null;

			// フォルダの場合
			if( System.IO.Directory.Exists( filename ) ) 
			{

			}
			//拡張子で識別
			else if( ext == ".shp" )
			{
				// A shapefile's intention is taken from the first source that has one: an existing
				// .gmi beside it, then an intention set in the options, then the coordinate system
				// from the projection file, and last the import wizard.
				string gtyp = "";
				if( GmiFile.IsExistGmiFile( filename ) )
				{
					GmiFile gmi = new GmiFile( filename );
					// The .gmi intention wins even over an intention given in the options.
					gtyp = gmi.Intention;
				}
				else if( options.UseSpecifiedIntention )
				{
					gtyp = options.Intention;
				}
				else
				{
					// 座標系指定
					ShapeProjectionFile shpwkt = new ShapeProjectionFile( filename );
					// When the projection file yields a coordinate system, the intention stays
					// empty and the file opens as a plain shape source using that coordinate
					// system.
					if( shpwkt.MapCoord != null )
					{
						gtyp = "";
						options.UseSpecifiedCoord = true;
						options.MapCoord = shpwkt.MapCoord;
					}
					else
					{
						// ShapeImportウィザード起動
						ImportShapeWizardForm shpiwfrm = new ImportShapeWizardForm( filename );
						// The wizard's import style becomes the intention string that picks the
						// source type below. Styles other than the three listed map to "".
						if( shpiwfrm.ShowDialog() == DialogResult.OK )
						{
							if( shpiwfrm.SelectedImportStyle == ImportShapeWizardForm.ShapeImportStyles.LoadAsGpsTargetPlace )
								gtyp = "GpsTargetPlace";
							else if( shpiwfrm.SelectedImportStyle == ImportShapeWizardForm.ShapeImportStyles.LoadAsGpsTrackLog )
								gtyp = "GpsTrackLog";
							else if( shpiwfrm.SelectedImportStyle == ImportShapeWizardForm.ShapeImportStyles.LoadAsPlaceInformation )
								gtyp = "PlaceInformation";
							else
								gtyp = "";

							// Writing the wizard choice back into options passes the coordinate
							// system and the intention on to the map's Open, which keeps them in
							// the .gmi, and to the caller's options object when it supplied one.
							options.UseSpecifiedCoord = true;
							options.MapCoord = shpiwfrm.SelectedSrcCoord;
							options.UseSpecifiedIntention = true;
							options.Intention = gtyp;

							// The wizard is disposed on both paths. Cancelling returns null before
							// any source is created, so nothing is opened.
							shpiwfrm.Dispose();
						}
						else
						{
							//取り消しによってインポートをキャンセル
							shpiwfrm.Dispose();
							return( null );
						}
					}
				}

				// Maps the intention string to a source type. Any other string, including "",
				// gives ShpMapSource.
				if( gtyp == "GpsTargetPlace" )
					ms = new AlnoRex.GtpMapSource();
				else if( gtyp == "GpsTrackLog" )
					ms = new AlnoRex.TrkMapSource();
				else if( gtyp == "PlaceInformation" )
					ms = new AlnoRex.InfoMapSource();
				else
					ms = new AlnoRex.ShpMapSource();
			}
			else if( ext == ".msd" )
			{
				ms = new AlnoRex.JStMapSource();
			}
			else if( ext == ".gpx" )
			{
			}
			else if( AlnoRex.ImgMapSource.IsImageFileExt( ext ) )
			{
				// Image extensions are tested after .shp, .msd and .gpx, so those three never
				// reach the image branch.
				ms = new ImgMapSource();
			}
			else if( ext == ".txt" )
			{
				// Plain .txt files are always opened as track logs.
				ms = new TrkMapSource();
			}
			else if( filename.ToLower().StartsWith( "http" ) ) // WMS config に見せかけた WMS URL
			{
				ms = new AlnoRex.WmsMapSource();
			}
			else if( ext == ".csv" ) // CSV データをかましてきたら
			{
				// CSV コンバーター設定ファイル
				string cnvcsvpath = System.IO.Path.GetDirectoryName(filename) + "\\" + "CnvCsvDefs.txt";

				// もし CSV コンバーター設定ファイルがあるのなら
				if( System.IO.File.Exists(cnvcsvpath) )
				{
					// 設定ファイルを読み込み
					CnvCsvDefs defs = new CnvCsvDefs(cnvcsvpath);
					// シェイプに変換
					CnvCsvToShape.CnvToShape( filename, defs, GIS.Localizer.CurrentEncoding );

					// 出来上がったシェイプファイルを読みに行く
					string genshp = System.IO.Path.ChangeExtension(filename, ".shp");
					// あるのなら
					if( System.IO.File.Exists(genshp) )
					{
						// シェイプファイルパスを filename に突っ込んで読みに行け～
						filename = genshp;
						// A CSV is turned into a shapefile beside it, using CnvCsvDefs.txt from
						// the same folder. For D:\d\pts.csv the definitions come from
						// D:\d\CnvCsvDefs.txt and the output is D:\d\pts.shp. Without the
						// definitions or the generated .shp, ms stays null and null is returned.
						ms = new ShpMapSource();
						// UseGIC is forced on for the converted shape, even if the caller's
						// options had it off.
						options.UseGIC = true;
					}
				}
			}
			else if( ext == ".exe" )
			{
				return( null );
			}
			else if( ext == ".kml" )
			{
			}
			else if( ext == ".kmz" )
			{
			}
			else if( ext == "" )
			{
				// An empty extension that is neither a folder nor an http name gives a
				// NetMapSource.
				ms = new NetMapSource();
			}

			// Open returns a negative value on failure. The source is then closed before null is
			// returned, so a partly opened source is not kept.
			if( ms == null )
				return( null );
			else if( ms.Open( filename, options ) < 0 )
			{
				ms.Close();
				return( null );
			}
			else return( ms );
		}
		
		private void MainForm_DragDrop(object sender, DragEventArgs e)
		{
			// The FileDrop data is a string array of full paths; DragEnter has already ensured it
			// is present.
			this.OnFileDropped( (string[])e.Data.GetData(DataFormats.FileDrop) );
		}

		/// <summary>
		/// Paths are grouped by lowercased extension, and each group shares one MapOpenOptions.
		/// Whatever a loader writes into the options carries over to later files of the same group
		/// but not to other groups. Paths that are not existing files, such as folders, are dropped
		/// while grouping.
		/// </summary>
		private void OnFileDropped( string[] filenames )
		{
			//拡張子ごとにまとめて読み込むため、一旦ハッシュテーブルへ
			Hashtable exts = new Hashtable();
			foreach( string filename in filenames )
			{
				string file = filename;

				if( File.Exists( file ) )
				{
					string ext = Path.GetExtension( file ).ToLower();
					// Hashtable enumeration order is not defined, so groups may open in any order.
					// Within a group, files keep their drop order.
					if( !exts.Contains( ext ) )
						exts.Add( ext, new ArrayList() );
					((ArrayList)exts[ext]).Add( file );
				}
			}
			
			MapView mapView = MapView.ActiveMapView;
			// The progress bar wraps the whole batch and is closed once after every group is done.
			GrmMainForm.MainForm.OpenProgressBar();
			foreach( DictionaryEntry ext in exts )
			{
				ArrayList files = (ArrayList)ext.Value;
				MapOpenOptions opt = new MapOpenOptions();
				opt.UseGIC = true;
				opt.MultiMapOpening = true;
				foreach( string filename in files )
				{
					string file = filename;

					if( !File.Exists(file) &&
						!System.IO.Directory.Exists(file) )
						continue;

					// A GPX file is converted to shapefiles, and SaveAsShape fills the list with
					// their paths. Each shape is then opened like a normal file.
					if( Path.GetExtension(file).ToLower() == ".gpx" )
					{
						//GPXファイルはシェイプファイルに変換して読み込んでみる
						GpxFileReader gpx;
						// An exception during conversion or opening is swallowed. It stops the
						// remaining shapes of that GPX file but not the other dropped files.
						try {
							gpx = new GpxFileReader(file);
							ArrayList shapes = new ArrayList();
							if( gpx.SaveAsShape( shapes ) )
							{
								foreach( string shpname in shapes )
								{
									int id = GIS.Maps.OpenMapSource( shpname, opt );
									if( id < 0 )
										continue;

									if( mapView != null ) 
									{
										mapView.BindMapSource( id );
										// Only when this binding is the view's first does the view
										// jump to the current map's home view. Adding more files
										// therefore keeps the user's position.
										if( mapView.BindingMapCount == 1 )
											mapView.ViewArea.Copy( GIS.Maps.Current.HomeView );
									}
									// 最近使ったファイル履歴機能
									GIS.AddRecentFile( shpname );
								}
							}
						} catch {}
					}
					else
					{
						// default
						// まずファイル内容を認識してみる
						int id = GIS.Maps.OpenMapSource( file, opt );
						// A failed open is skipped quietly and leaves no history entry.
						if( id < 0 )
							continue;

						if( mapView != null ) 
						{
							mapView.BindMapSource( id );
							if( mapView.BindingMapCount == 1 )
								mapView.ViewArea.Copy( GIS.Maps.Current.HomeView );
						}

						// 最近使ったファイル履歴機能
						GIS.AddRecentFile( file );
					}
				}
			}
			GrmMainForm.MainForm.CloseProgressBar();
			
			// After all opens, one redraw and one source-list refresh show every newly bound map
			// together.
			mapView.Redraw();

			// MapSourceView を再描画
			MapSourceView mapsrcView = GrmMainForm.MainForm.MapSourceView;
			if( mapsrcView != null )
				mapsrcView.UpdateContents();
		}

		#endregion

		#region 表示メニューハンドラ

		//広域ビューの表示オン／オフ
		private void MenuDispIndexView(object sender, EventArgs e)
		{
			// Every display toggle follows the same pattern: invert the check, apply it, then
			// store "True" or "False" through bool.ToString. That is the text InitializeMenu later
			// parses with Convert.ToBoolean.
			bool disp = !((ToolStripMenuItem)sender).Checked;
			((ToolStripMenuItem)sender).Checked = disp;
			GIS.AppMainForm.panelLeftTop.Visible = disp;

			// Application.Config に保存しておこう
			GIS.AppConfig.Update( "DispIndexView", disp.ToString() );
		}

		//マップビューのカレンダー表示オン／オフ
		private void MenuDispMapViewCalender(object sender, EventArgs e )
		{
			bool disp = !((ToolStripMenuItem)sender).Checked;
			((ToolStripMenuItem)sender).Checked = disp;
			MapView.ActiveMapView.ShowMapTime = disp;
			// Only the active view is changed; a second view keeps its own setting.
			MapView.ActiveMapView.Refresh();

			// Application.Config に保存しておこう
			GIS.AppConfig.Update( "DispMapViewCalender", disp.ToString() );
		}

		//マップビューの拡大／縮小ボタン表示オン／オフ
		private void MenuDispMapViewZoomButton(object sender, EventArgs e )
		{
			bool disp = !((ToolStripMenuItem)sender).Checked;
			((ToolStripMenuItem)sender).Checked = disp;
			MapView.ActiveMapView.ShowZoomButton = disp;
			MapView.ActiveMapView.Refresh();

			// Application.Config に保存しておこう
			GIS.AppConfig.Update( "DispMapViewZoomButton", disp.ToString() );
		}

		//マップビューのセンターライン表示オン／オフ
		private void MenuDispMapViewCenterLine(object sender, EventArgs e )
		{
			bool disp = !((ToolStripMenuItem)sender).Checked;
			((ToolStripMenuItem)sender).Checked = disp;
			MapView.ActiveMapView.GridLineVisible = disp;
			MapView.ActiveMapView.Refresh();

			// Application.Config に保存しておこう
			GIS.AppConfig.Update( "DispMapViewCenterLine", disp.ToString() );
		}

		//マップビューの位置表示テキスト表示オン／オフ
		private void MenuDispMapViewPositionBox(object sender, EventArgs e )
		{
			bool disp = !((ToolStripMenuItem)sender).Checked;
			((ToolStripMenuItem)sender).Checked = disp;
			MapView.ActiveMapView.ShowPositionBox = disp;
			MapView.ActiveMapView.Refresh();

			// Application.Config に保存しておこう
			GIS.AppConfig.Update( "DispMapViewPositionBox", disp.ToString() );
		}

		//登録場所へジャンプメニュー＞ここを登録クリック
		private void MenuDispJumpRegistPlace(object sender, EventArgs e)
		{
			// On OK, saves the active view's centre X, Y and scale under the name the user
			// entered. Cancel saves nothing.
			RegistJumpPlaceForm frm = new RegistJumpPlaceForm();
			if( frm.ShowDialog( GIS.AppMainForm ) == DialogResult.OK )
			{
				MapView mapView = MapView.ActiveMapView;

				// The numbers are formatted with the invariant culture, so no comma decimals
				// split one value into two on reload.
				string newplaces = string.Format( CultureInfo.InvariantCulture, "{0},{1},{2},{3}", frm.PlaceName.Replace(",", " "), mapView.ViewArea.X, mapView.ViewArea.Y, mapView.ViewArea.Scale );
				string curplaces = GIS.AppConfig["JumpPlaces"];
				// A comma is added only when entries already exist. Commas in the name are
				// replaced above, so the groups of four stay aligned when CreateJumpPlaceMenu
				// splits the string.
				curplaces = curplaces + ((curplaces == null || curplaces == "") ? "" : ",") + newplaces;
				// Example: existing "Office,1,2,3" plus name "Home" at 1200.5, 3400.25, scale
				// 50000 gives "Office,1,2,3,Home,1200.5,3400.25,50000". A comma in a name such as
				// "A,B" becomes "A B".
				GIS.AppConfig.Update( "JumpPlaces", curplaces );

				// The submenu is rebuilt so the new place appears without a restart.
				CreateJumpPlaceMenu();
			}
			frm.Dispose();
		}

		//登録場所へジャンプメニュー＞登録場所クリック
		private void MenuDispJumpPlace(object sender, EventArgs e)
		{
			// The Tag holds the double[3] of X, Y and scale built by CreateJumpPlaceMenu. An item
			// without a Tag is ignored.
			ToolStripMenuItem item = (ToolStripMenuItem)sender;

			if( item.Tag != null ) 
			{
				double[] place = (double[])item.Tag;

				MapView mapView = MapView.ActiveMapView;
				mapView.ViewArea.X = place[0];
				mapView.ViewArea.Y = place[1];
				mapView.ViewArea.Scale = place[2];
				// All three values are restored before one redraw, so the view jumps straight to
				// the saved centre and zoom.
				mapView.Redraw();
			}
		}

		//登録場所へジャンプメニューの生成
		private void CreateJumpPlaceMenu()
		{
			// Clears and rebuilds the submenu from the saved string. The loop runs Length/4 times
			// with integer division, so a trailing incomplete group is dropped; 9 fields give 2
			// entries.
			if( m_menuJumpPlaces != null ) 
			{
				m_menuJumpPlaces.DropDownItems.Clear();
				string jumpPlaces = GIS.AppConfig["JumpPlaces"];
				if( jumpPlaces != null && jumpPlaces.Length > 0 )
				{
					string[] sep = jumpPlaces.Split(',');
					for( int i = 0; i < sep.Length / 4; i ++ )
					{
						try {
							string name = sep[4 * i];
							// Parsing with the invariant culture matches how
							// MenuDispJumpRegistPlace writes the values. A group that fails to
							// parse is skipped alone through the catch, and the rest still load.
							double[] loc = new double[]{ Convert.ToDouble(sep[4 * i + 1], CultureInfo.InvariantCulture), Convert.ToDouble(sep[4 * i + 2], CultureInfo.InvariantCulture), Convert.ToDouble(sep[4 * i + 3], CultureInfo.InvariantCulture) };
						
							ToolStripMenuItem item = new ToolStripMenuItem(sep[4 * i], null, new EventHandler(this.MenuDispJumpPlace));
							item.Tag = loc;
							m_menuJumpPlaces.DropDownItems.Add( item );
						} catch {}
					}
				}
			}
		}

		//登録場所へジャンプメニュー＞座標を指定してジャンプクリック
		private void MenuDispJumpSpecifiedPlace(object sender, EventArgs e)
		{
			PointSpecifyForm frm = new PointSpecifyForm();
			bool jp = GIS.IsLangJp;
			frm.Text        = jp ? "座標を指定してジャンプ" : "Jump by designating coordinates";
			frm.GuideMessage = jp ? "座標系と座標値を指定してください。" : "Specify coordination system and coordinates.";

			if( frm.ShowDialog( GIS.AppMainForm ) == DialogResult.OK )
			{
				MapView mapView = MapView.ActiveMapView;

				double x = 0, y = 0;
				// Only the centre is moved to the converted system coordinates; the scale is kept.
				frm.GetPositionAsSystemCoord( ref x, ref y );
				mapView.ViewArea.X = x;
				mapView.ViewArea.Y = y;

				mapView.Redraw();
			}
			frm.Dispose();
		}

		//登録場所へジャンプメニュー＞登録した場所の整理クリック
		private void MenuDispJumpSetupPlace(object sender, EventArgs e)
		{
			// The setup dialog edits the raw comma string. It is saved and the menu rebuilt only
			// on OK.
			JumpPlaceSetupForm frm = new JumpPlaceSetupForm();
			frm.JumpPlaces = GIS.AppConfig["JumpPlaces"];
			if( frm.ShowDialog( GIS.AppMainForm ) == DialogResult.OK )
			{
				GIS.AppConfig.Update( "JumpPlaces", frm.JumpPlaces );
				CreateJumpPlaceMenu();
			}
			frm.Dispose();
		}

		//表示メニュー＞グリッド
		private void MenuDispShowGrid(object sender, EventArgs e)
		{
			MapView mapView = MapView.ActiveMapView;

			bool disp = !((ToolStripMenuItem)sender).Checked;
			((ToolStripMenuItem)sender).Checked = disp;

			// Checking adds a new EarthGridMarker; unchecking removes the first one found. The
			// loop stops right after the removal, so it never continues over the collection it
			// just changed.
			if( disp ) 
			{
				EarthGridMarker eg = new EarthGridMarker();
				mapView.Markers.Add( eg );
			}
			else 
			{
				foreach( GeoMarker marker in mapView.Markers )
				{
					if( marker is EarthGridMarker )
					{
						mapView.RemoveMarker( marker );
						break;
					}
				}
			}
			mapView.Redraw();
		}

		//表示メニュー＞２次メッシュ
		private void MenuDispShow2ndMesh(object sender, EventArgs e)
		{
			MapView mapView = MapView.ActiveMapView;
			
			bool disp = !((ToolStripMenuItem)sender).Checked;
			((ToolStripMenuItem)sender).Checked = disp;
			
			if( disp ) 
			{
				// The mesh marker is a GridMarker with both its back grid and its back-grid
				// numbers turned on.
				GridMarker sg = new GridMarker();
				sg.BackGridVisible = true;
				sg.BackGridNoVisible = true;
				mapView.Markers.Add( sg );
			}
			else 
			{
				foreach( GeoMarker marker in mapView.Markers )
				{
					if( marker is GridMarker )
					{
						mapView.RemoveMarker( marker );
						break;
					}
				}
			}
			mapView.Redraw();
		}
		
		//表示メニュー＞全体表示
		private void MenuDispViewAll(object sender, EventArgs e )
		{
			MapView mapView = MapView.ActiveMapView;
			// Passing null to ViewAll leaves the choice of extent to the view.
			mapView.ViewAll( null );
		}

		//表示メニュー＞ボタンを大きく表示
		private void MenuDispLargeButton(object sender, EventArgs e)
		{
			bool disp = !((ToolStripMenuItem)sender).Checked;
			((ToolStripMenuItem)sender).Checked = disp;
			GIS.AppConfig.Update( "DispLargeButton", disp.ToString() );
			string msg = GIS.IsLangJp ? "本操作は次回起動時より有効になります。" : "Modification will become effective at next start up.";
			MessageBox.Show( msg );
		}

		#endregion
		
		#region 編集メニューハンドラ

		//編集メニュー＞クリップボードへコピー
		private void MenuEditCopyClipBoardView(object sender, EventArgs e)
		{
			// The zoom and 3D buttons are hidden and the view refreshed before the capture, then
			// restored to their earlier states. The image is taken from the whole main panel, not
			// only the map view.
			MapView mapView = MapView.ActiveMapView;
			if( mapView != null )
			{
				bool showRedZoom = mapView.ShowZoomButton;
				mapView.ShowZoomButton = false;
				bool show3DButton =  mapView.Show3DButton;
				mapView.Show3DButton = false;
				mapView.Refresh();

				using( Bitmap img = AlnoRex.CtrlHelpers.Control.GetCtrlImage( GrmMainForm.MainForm.MainPanel ) )
				{
					// The true argument keeps the image on the clipboard after the application
					// exits, so disposing the bitmap afterwards is fine.
					Clipboard.SetDataObject( img, true );
				}
				
				mapView.ShowZoomButton = showRedZoom;
				mapView.Show3DButton  = show3DButton;
				mapView.Refresh();
			}
		}

		//編集メニュー＞画像ファイルに保存
		private void MenuEditSaveAsImageFile(object sender, EventArgs e)
		{
			SaveScreenShotAsImageFile();
		}

		//画像ファイルに保存処理
		private string SaveScreenShotAsImageFile()
		{
			string ret = null;
			MapView mapView = MapView.ActiveMapView;
			if( mapView != null )
			{
				Hashtable visibleSkins = new Hashtable();
				foreach( SkinItem skin in mapView.Skins )
				{
					if( skin.Visible )
						visibleSkins.Add( skin.GetType().ToString(), skin.Visible );
					skin.Visible = false;
				}
				mapView.Refresh();

				Bitmap img = AlnoRex.CtrlHelpers.Control.GetCtrlImage( mapView );
			
				using( SaveFileDialog sfDialog = new SaveFileDialog() )
				{
					//画像データの保存
					sfDialog.Filter = GIS.IsLangJp ? "pngファイル(*.png)|*.png" : "png files(*.png)|*.png";
					if( sfDialog.ShowDialog() == DialogResult.OK ) 
					{
						img.Save( sfDialog.FileName, System.Drawing.Imaging.ImageFormat.Png );
						
						//ワールドファイル
						bool makeworldfile = true;

						if( makeworldfile )
						{
							System.Text.StringBuilder worldfile = new System.Text.StringBuilder();
							Size size = mapView.ClientRectangle.Size;
							PointF upperleft,lowerright;
							upperleft = mapView.ScreenToSystem( 0, 0 );
							lowerright = mapView.ScreenToSystem( size.Width, size.Height );

							double ulx, uly, lrx, lry;
							// Corner coordinates are divided by 3600 in single precision and then
							// widened. Example: upper-left X 486000 and lower-right X 489600 on an
							// 800-pixel view give ulx = 135 and a pixel width of (136 − 135) / 800
							// = 0.00125.
							ulx = (double)(upperleft.X / 3600.0f);
							uly = (double)(upperleft.Y / 3600.0f);
							lrx = (double)(lowerright.X / 3600.0f - upperleft.X / 3600.0f) / (double)size.Width;
							lry = (double)(lowerright.Y / 3600.0f - upperleft.Y / 3600.0f) / (double)size.Height;

							// The world-file lines are, in order: pixel width, two zero rotation
							// terms, pixel height, then the upper-left X and Y.
							worldfile.AppendLine( lrx.ToString() );
							worldfile.AppendLine( "0.0" );
							worldfile.AppendLine( "0.0" );
							worldfile.AppendLine( lry.ToString() );
							worldfile.AppendLine( ulx.ToString() );
							worldfile.AppendLine( uly.ToString() );

							//出力ファイル名
							string wfilestr = worldfile.ToString();
							string ext = System.IO.Path.GetExtension( sfDialog.FileName );
							// The world file gets the image's name with the extension swapped, so
							// map.png becomes map.pgw.
							string imagefile = sfDialog.FileName.Replace( ext, ".pgw" );
							using( StreamWriter sw = new StreamWriter( imagefile, false ) ) 
							{
								sw.Write( wfilestr );
								sw.Close();
							}
						}
						ret = sfDialog.FileName;
					}
				}
				img.Dispose();
				
				foreach( SkinItem skin in mapView.Skins )
				{
					if( visibleSkins.Contains( skin.GetType().ToString() ) )
						skin.Visible = true;
				}
				mapView.Refresh();
			}

			return( ret );
		}

		//編集メニュー＞画像ファイルに保存して編集
		private void MenuEditSaveAsImageFileAndEdit(object sender, EventArgs e)
		{
			// Continues only if an image was actually saved and the user answers Yes. The editor
			// is then looked for in the configured path, in a folder beside the module folder, and
			// in a subfolder of the module folder, in that order. If none is found the user picks
			// the executable, and that choice is saved for next time.
			string savedfile = SaveScreenShotAsImageFile();

			if( savedfile != null )
			{
				bool jp = GIS.IsLangJp;
				string msg   = jp ? "保存した画像を編集しますか？" : "Edit saved image file ?";
				string title = jp ? "画像の編集" : "Edit image";
				DialogResult res = MessageBox.Show( msg, title, 
					MessageBoxButtons.YesNo, 
					MessageBoxIcon.Question,
					MessageBoxDefaultButton.Button1 );
				if( res != DialogResult.Yes )
					return;

				//編集アプリケーションパスの設定が存在するかどうか
				string editAppPath = GIS.AppConfig["SelvazoPicture"];

				//設定がない場合
				if( !File.Exists( editAppPath ) )
				{
					editAppPath = GIS.ModulePath + "\\..\\SelvazoPicture\\SelvazoPicture.exe";
				}

				if( !File.Exists( editAppPath ) )
				{
					editAppPath = GIS.ModulePath + "\\SelvazoPicture\\SelvazoPicture.exe";
				}

				//設定も、上記のパスもない場合は、手動でファイルを指定
				if( !File.Exists( editAppPath ) )	
				{
					using( OpenFileDialog ofDialog = new OpenFileDialog() )
					{
						ofDialog.Title = "SelvazoPicture.exeのパスを選択";

						if( ofDialog.ShowDialog() != DialogResult.OK )
							return;

						editAppPath = ofDialog.FileName;
						GIS.AppConfig.Update( "SelvazoPicture", editAppPath );
					}
				}

				//パスを渡してプロセス起動
				Process.Start( editAppPath, "\""+savedfile+"\"" );
			}
		}

		//編集メニュー＞KMZ形式で保存
		private void MenuEditSaveAsKmzFile(object sender, EventArgs e)
		{
			// Exports the map view as a KMZ: the PNG capture plus a doc.kml ground overlay, zipped
			// together. Skins are hidden for the capture and the ones that were visible are shown
			// again afterwards, as in the PNG export.
			MapView mapView = MapView.ActiveMapView;
			if( mapView != null ) 
			{
				Hashtable visibleSkins = new Hashtable();

				// 公開スキンは非表示にしちゃう
				foreach( SkinItem skin in mapView.Skins )
				{
					if( skin.Visible )
						visibleSkins.Add( skin.GetType().ToString(), skin.Visible );
					skin.Visible = false;
				}
				mapView.Refresh();

				Bitmap img = AlnoRex.CtrlHelpers.Control.GetCtrlImage( mapView );
				using( SaveFileDialog sfDialog = new SaveFileDialog() ) 
				{
					//KMZデータの保存
					sfDialog.Filter = GIS.IsLangJp ? "kmzファイル(*.kmz)|*.kmz" : "kmz files(*.kmz)|*.kmz";
					if( sfDialog.ShowDialog() == DialogResult.OK ) 
					{
						//保存ファイル
						string kmzFile = sfDialog.FileName;

						//画像保存用ディレクトリ
						string tmpPath = GIS.TmpPath + "\\" + DateTime.Now.Ticks;

						//ファイル名
						string imgFile = tmpPath + "\\mapimg.png";
						// The working folder is named by the current tick count under GIS.TmpPath,
						// giving each export its own folder for the image and the KML.
						string kmlFile = tmpPath + "\\doc.kml";

						try {
							//出力先ディレクトリ作成
							System.IO.Directory.CreateDirectory( tmpPath );

							//画像ファイルと
							using( FileStream fs = File.Create( imgFile ) )
								img.Save( fs, System.Drawing.Imaging.ImageFormat.Png );

							//PNGイメージ全体の緯度経度をセット
							Size size = mapView.ClientRectangle.Size;
							PointF upperleft,lowerright;
							upperleft = mapView.ScreenToSystem( 0, 0 );
							lowerright = mapView.ScreenToSystem( size.Width, size.Height );
							
							//KML文書ファイルを作る
							using( StreamWriter sw = new StreamWriter( kmlFile, false, System.Text.Encoding.UTF8 ) )
							{
								sw.WriteLine( "<?xml version='1.0' encoding='UTF-8'?>" );
								sw.WriteLine("<kml xmlns='http://earth.google.com/kml/2.2' xmlns:gx='http://www.google.com/kml/ext/2.2' xmlns:kml='http://www.opengis.net/kml/2.2' xmlns:atom='http://www.w3.org/2005/Atom' >");
								sw.WriteLine("\t<GroundOverlay>");
								sw.WriteLine("\t\t<name>" + Path.GetFileNameWithoutExtension(kmzFile) + "</name>");
								sw.WriteLine("\t\t<drawOrder>0</drawOrder>");
								sw.WriteLine("\t\t<Icon>");
								// The href is relative and matches the file name written above, so
								// the overlay finds its image inside the archive.
								sw.WriteLine("\t\t\t<href>mapimg.png</href>");
								sw.WriteLine("\t\t\t<viewBoundScale>0.75</viewBoundScale>");
								sw.WriteLine("\t\t</Icon>");
								sw.WriteLine("\t\t<LatLonBox>");
								// The box edges come from the view's corners divided by 3600:
								// north and west from the upper-left, south and east from the
								// lower-right.
								sw.WriteLine("\t\t\t<north>" + (upperleft.Y / 3600f).ToString() + "</north>");//無変換上端緯度
								sw.WriteLine("\t\t\t<south>" + (lowerright.Y / 3600f).ToString() + "</south>");//無変換下端緯度
								sw.WriteLine("\t\t\t<east>" + (lowerright.X / 3600f).ToString() + "</east>");	//無変換右端経度
								sw.WriteLine("\t\t\t<west>" + (upperleft.X / 3600f).ToString() + "</west>");	//無変換左端経度
								sw.WriteLine("\t\t</LatLonBox>");
								sw.WriteLine("\t</GroundOverlay>");
								sw.WriteLine( "</kml>" );
								sw.Flush();
								sw.Close();
							}

							// The temporary folder's contents become the KMZ at the path the user
							// chose.
							Archives.ToZip( tmpPath, kmzFile, true, null );

							bool jp = GIS.IsLangJp;
							string msg   = jp ? "保存したkmzファイルを開きますか？" : "Open saved kmz file ?";
							string title = jp ? "KMZファイル" : "kmz file";

							if( MessageBox.Show( msg, title,
								MessageBoxButtons.YesNo, 
								MessageBoxIcon.Question,
								MessageBoxDefaultButton.Button1 ) == DialogResult.Yes )
							{
								// Process.Start on the .kmz opens it with the program associated
								// with that file type.
								Process.Start( kmzFile );
							}
						} 
						catch( Exception ex ) 
						{
							string xx = ex.ToString();
							// Any failure while building or zipping is shown as a message box. The
							// finally block still removes the temporary folder and its contents.
							MessageBox.Show( ex.Message );
						}
						finally 
						{
							//テンポラリディレクトリごと削除
							if( System.IO.Directory.Exists( tmpPath ) )
								System.IO.Directory.Delete( tmpPath, true );
						}
					}
				}
				img.Dispose();
				
				// 元々表示していた公開スキンのみ表示
				foreach( SkinItem skin in mapView.Skins )
				{
					if( visibleSkins.Contains( skin.GetType().ToString() ) )
						skin.Visible = true;
				}
				mapView.Refresh();
			}
		}

		#endregion

		#region ツールメニューハンドラ

		//プラグイン有効化／無効化ツールメニュー＞（プラグインのディレクトリを走査させてメニューの動的作る基部）
		private void MenuToolPluginOpening(object sender, EventArgs e)
		{
			// Runs each time the submenu opens. One item is made per plugin subfolder and is
			// checked exactly when a PlugInEnable file exists in that folder.
			ToolStripMenuItem parentItem = (ToolStripMenuItem)sender;
			parentItem.DropDownItems.Clear();
			string[] pluginDirs = System.IO.Directory.GetDirectories( GIS.PluginPath );
			foreach( string pluginDir in pluginDirs )
			{
				string pluginName = Path.GetFileName( pluginDir );
				ToolStripMenuItem item = new ToolStripMenuItem( pluginName, null, new EventHandler(this.MenuToolPlugin) );
				item.Checked = File.Exists( pluginDir + "\\PlugInEnable" );
				parentItem.DropDownItems.Add( item );
			}
		}

		//プラグイン有効化／無効化ツールメニューの個々のハンドラ（つまり個々のプラグインが操作対象）
		private void MenuToolPlugin(object sender, EventArgs e)
		{
			// The marker file is created or deleted to match the new check state. The stream from
			// File.Create is disposed at once so the file is not held open.
			ToolStripMenuItem item = (ToolStripMenuItem)sender;
			item.Checked = !item.Checked;
			string pluginName = GIS.PluginPath + "\\" + item.Text;
			string pluginPath = pluginName + "\\PlugInEnable";
			if( item.Checked )
				File.Create( pluginPath ).Dispose();
			else
				File.Delete( pluginPath );
			// The field is static, so the restart notice appears once per process however many
			// plugins are toggled.
			if( !m_isPluginMessageShown )
			{
				string msg = GIS.IsLangJp ? "プラグインの変更は、次回起動時より有効になります。" : "Modification of plug in will become effective at next start up.";
				MessageBox.Show( msg );
				m_isPluginMessageShown = true;
			}
		}

		//ツールメニュー＞画像回転補正モード
		private void MenuToolRotateImage(object sender, EventArgs e)
		{
			MapView mapView = MapView.ActiveMapView;
			// Each tool command replaces the active view's event handler with a new operation
			// handler. That handler then receives the view's mouse input until another mode is
			// set.
			mapView.EventHandler = new ImageRotateOperationHandler();
		}
		
		//ツールメニュー＞画像位置補正モード
		private void MenuToolCalibImagePlace(object sender, EventArgs e)
		{
			MapView mapView = MapView.ActiveMapView;
			mapView.EventHandler = new ImageOperationHandler();
		}
		
		//ツールメニュー＞計測モード
		private void MenuToolMeasure(object sender, EventArgs e)
		{
			MapView mapView = MapView.ActiveMapView;
			mapView.EventHandler = new MeasureOperationHanlder();
		}

		//ツールメニュー＞縦断図モード
		private void MenuToolLongitudinalView(object sender, EventArgs e)
		{
			MapView mapView = MapView.ActiveMapView;
			mapView.EventHandler = new LongitudinalViewOperationHanlder();
		}

		#endregion

		#region ウィンドウメニューハンドラ

		//すでに２次ビューが保持されているかどうか
		private void Prepare2ndMapView() 
		{
			// Creates the second view only once. It copies the active view's area and binds the
			// same map IDs, by index from 0 to BindingMapCount − 1. It is not placed on the form
			// here.
			if( m_2ndView == null ) 
			{
				//ひとまず同位置で縦横並ぶようにする
				MapView mapView = MapView.ActiveMapView;
				m_2ndView = new MapView();
				m_2ndView.Dock = DockStyle.Fill;

				m_2ndView.ViewArea = new ViewArea();
				m_2ndView.ViewArea.Copy( mapView.ViewArea );
				
				//マップバインド情報の同期　
				for( int i = 0; i < mapView.BindingMapCount; i ++ )
				{
					m_2ndView.BindMapSource( mapView.GetBindingMapSourceID(i) );
				}
			}
		}

		//左右並び
		private void MenuWindowLayoutH(object sender, EventArgs e)
		{
			//縦に並んでいたか
			bool vertLayout = !((ToolStripMenuItem)sender).Checked;

			//二画面レイアウトを決定する前に、いったん単一画面に戻して下処理を行う
			MenuWindowLayoutOne(sender, e);

			// The call above has already gone back to a single view and disposed any second view.
			// If the item was checked before the click, the method stops there; otherwise a fresh
			// second view is built and docked.
			if( !vertLayout )
				return;

			Prepare2ndMapView();
			GrmMainForm mform = GrmMainForm.MainForm;
			if( mform != null && m_2ndView != null ) 
			{
				if( !mform.MainPanelB.Contains( m_2ndView ) )
				{
					m_2ndView.Visible = true;
					m_2ndView.Dock = DockStyle.Fill;
					mform.MainPanelB.Controls.Add( m_2ndView );
				}
				// The main form arranges the two panels; this layout call must come after the
				// second view is added to MainPanelB.
				mform.SetMainPanelLayoutH();
				MapView.ActiveMapView.Redraw();
				m_2ndView.Redraw();
				((ToolStripMenuItem)sender).Checked = true;

				//双方同期が設定されていたら
				bool jp = GIS.IsLangJp;
				// The owning menu is searched for a sibling whose text contains the sync label. If
				// that item is checked, the new pair starts out synchronised.
				ToolStripMenuItem wsynitem = (ToolStripMenuItem)((ToolStripMenuItem)sender).OwnerItem;
				foreach( ToolStripMenuItem item in wsynitem.DropDownItems )
				{
					if( item.Text.Contains( jp ? "同期" : "Syncro" ) )
					{
						if( item.Checked )
							SynchronizeWindow( true );
						break;
					}
				}
			}
		}

		//上下並び
		private void MenuWindowLayoutV(object sender, EventArgs e)
		{
			//縦に並んでいたか
			bool vertLayout = !((ToolStripMenuItem)sender).Checked;

			//二画面レイアウトを決定する前に、いったん単一画面に戻して下処理を行う
			MenuWindowLayoutOne(sender, e);

			// Same steps as the side-by-side layout, except that SetMainPanelLayoutV is used.
			if( !vertLayout )
				return;
			
			Prepare2ndMapView();
			GrmMainForm mform = GrmMainForm.MainForm;
			if( mform != null && m_2ndView != null ) 
			{
				if( !mform.MainPanelB.Contains( m_2ndView ) )
				{
					m_2ndView.Visible = true;
					m_2ndView.Dock = DockStyle.Fill;
					mform.MainPanelB.Controls.Add( m_2ndView );
				}
				mform.SetMainPanelLayoutV();
				MapView.ActiveMapView.Redraw();
				m_2ndView.Redraw();
				((ToolStripMenuItem)sender).Checked = true;

				//双方同期が設定されていたら
				bool jp = GIS.IsLangJp;
				ToolStripMenuItem wsynitem = (ToolStripMenuItem)((ToolStripMenuItem)sender).OwnerItem;
				foreach( ToolStripMenuItem item in wsynitem.DropDownItems )
				{
					if( item.Text.Contains( jp ? "同期" : "Syncro" ) )
					{
						if( item.Checked )
							SynchronizeWindow( true );
						break;
					}
				}
			}
		}

		//単一画面
		private void MenuWindowLayoutOne(object sender, EventArgs e)
		{
			// Does nothing while there is no second view. Otherwise it removes and disposes the
			// view and sets the field to null, so Prepare2ndMapView builds a new one and Dispose
			// does not free it twice.
			GrmMainForm mform = GrmMainForm.MainForm;
			if( mform != null && m_2ndView != null ) 
			{
				//パネルから２ビューを削除
				if( mform.MainPanelB.Contains( m_2ndView ) )
					mform.MainPanelB.Controls.Remove( m_2ndView );

				//保持している２ビューを解放
				m_2ndView.Dispose();
				m_2ndView = null;

				mform.SetMainPanelLayoutS();
				MapView.ActiveMapView.Redraw();

				//ウィンドウメニューの上下左右スライダーのチェックを剥がす
				ToolStripMenuItem wmitem = (ToolStripMenuItem)((ToolStripMenuItem)sender).OwnerItem;
				bool jp = GIS.IsLangJp;
				foreach( ToolStripMenuItem item in wmitem.DropDownItems )
				{
					// The layout items are found by label text, "左右"/"上下" or "land"/"port", and
					// unchecked so no split option stays marked.
					if( item.Text.Contains( jp ? "左右" : "land" ) ||
						item.Text.Contains( jp ? "上下" : "port" ) )
						item.Checked = false;
				}
			}
		}

		//双方同期
		private void MenuWindowSynchronize(object sender, EventArgs e)
		{
			bool sync = !((ToolStripMenuItem)sender).Checked;
			((ToolStripMenuItem)sender).Checked = sync;

			// The new check state is passed on, turning synchronisation on or off to match.
			this.SynchronizeWindow( sync );
		}

		//左右並び同期
		private void SynchronizeWindow( bool b )
		{
			// Only the first two entries of MapView.MapViews are changed, set to 1 for on and 0
			// for off. With fewer than two views nothing happens. Only the first view is redrawn.
			if( MapView.MapViews.Count >= 2 &&
				MapView.MapViews[0] != null && MapView.MapViews[1] != null )
			{
				((MapView)MapView.MapViews[0]).Synchronized = b ? 1 : 0;
				((MapView)MapView.MapViews[1]).Synchronized = b ? 1 : 0;
				((MapView)MapView.MapViews[0]).Redraw();
			}
		}

		#endregion

		#region ヘルプメニューハンドラ

		//簡易マニュアル
		private void MenuHelpManual(object sender, EventArgs e)
		{
			bool jp = GIS.IsLangJp;
			// The guide is looked for under the startup folder's Docs folder, in Japanese or
			// English to match the UI language. If the file is missing, nothing happens.
			string filename = System.Windows.Forms.Application.StartupPath + ( jp ? "\\Docs\\操作ガイド.pdf" : "\\Docs\\Guide.pdf" );
			if( File.Exists( filename ) )
				Process.Start( filename );
		}

		//バージョン情報
		private void MenuHelpVersion(object sender, EventArgs e)
		{
			VersionInfoForm frm= new VersionInfoForm();
			frm.ShowDialog( GrmMainForm.MainForm );
			// The dialog is modal over the main form and is disposed once it closes.
			frm.Dispose();
		}

		#endregion

		#region データメンバ

		/// <summary>
		/// Created in Initialize only when a status bar exists; the mouse-move handler writes
		/// positions into it.
		/// </summary>
		private PositionDispBox m_positionBox = null;
		/// <summary>
		/// Holds the jump-place submenu so CreateJumpPlaceMenu can rebuild its items after each
		/// change.
		/// </summary>
		private ToolStripMenuItem m_menuJumpPlaces = null;
		/// <summary>
		/// Non-null only while a split layout is shown; the window-layout handlers create, dispose
		/// and reset it.
		/// </summary>
		private MapView m_2ndView = null;
		/// <summary>
		/// Static, so the plugin restart notice is shared by all instances for the life of the
		/// process.
		/// </summary>
		private static bool m_isPluginMessageShown = false;
		#endregion
	}
}
