/*
 * Manages one shapefile layer for a map view. It opens an existing .shp or starts an unsaved one,
 * converts coordinates between the file's map coordinate system and the system coordinate system,
 * and serves spatial searches, object reads, edits, undo/redo and saving. Open and Create prepare
 * state, and Open goes through LoadShapeFile, which clones the file headers, builds the two
 * coordinate transformers and loads or rebuilds a spatial index tree kept beside the data file.
 * Edits never touch the file directly: they collect in a lazily created SessionInfo that holds
 * changed objects in data coordinates, its own search tree and a list of file records to leave
 * out. Save merges the untouched file records with the session objects into a temporary shapefile,
 * renames it to the target name and reopens it.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Windows.Forms;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert.Shape;

namespace AlnoRex
{
	//-------------------------------------------------------------
	/// <summary>
	/// シェープ形式のデータを管理するクラス．
	/// </summary>
	//-------------------------------------------------------------
	internal class ShpStorage : GeoStorage
	{
		//■メンバ変数

		private const string ctTreFileExt = ".trx";
		private const string ctShpFileExt = ".shp";
		private const string ctShxFileExt = ".shx";
		private const string ctDbfFileExt = ".dbf";

		/// <summary>
		/// Path of the .shp being handled; Create and Open set it together with m_treeFile, which
		/// is this path plus the .trx extension.
		/// </summary>
		private string m_dataFile;							//! データファイル名
		private string m_treeFile;							//! ツリーファイル名

		/// <summary>
		/// Open reader for the data file. It is null for a file made by Create and not yet saved,
		/// which makes GetGeoObjectFromStorage return null and GetAttributeTable build its columns
		/// from m_dbfHeader.
		/// </summary>
		private ShapeFileReader m_reader = null;			//! 読み込み専用オブジェクト
		/// <summary>
		/// Clones of the reader's headers, or new headers made by Create. They outlive the reader,
		/// and the ShpFileHeader and DbfFileHeader properties fall back to them when m_reader is
		/// null.
		/// </summary>
		private ShpFileHeader m_header = null;				//! シェープヘッダ（再利用時のみ利用）
		private DbfFileHeader m_dbfHeader = null;			//! Dbfヘッダ（再利用時のみ利用）
		/// <summary>
		/// Search tree for the file as stored on disk, loaded from or saved to the tree file; its
		/// extend data slot 0 is copied into each session tree built from that file.
		/// </summary>
		private GeoBDSearch m_tree = null;					//! 座標値検索オブジェクト

		/// <summary>
		/// Shared by both Search overloads for raw tree indexes; it is cleared before and after
		/// each search so no index carries into the next call.
		/// </summary>
		private ArrayList m_searchBuffer = new ArrayList();	//! データ検索時のバッファ
		/// <summary>
		/// Extent of the data in system coordinates, taken from the search tree in LoadShapeFile or
		/// from the view extent in Create.
		/// </summary>
		private double[] m_dataBounds = new double[4];		//! データの矩形領域

		/// <summary>
		/// m_tr converts map (data) coordinates to system coordinates for DataToSystem, and m_tv
		/// does the reverse for SystemToData; both are rebuilt whenever the map coordinate system
		/// is set.
		/// </summary>
		private GeoTransrator m_tr = null;					//! 座標変換オブジェクト
		private GeoTransrator m_tv = null;					//! 座標逆変換オブジェクト

		/// <summary>
		/// Edit session, built on first need by GetSessionInfo; setting it to null in Close or
		/// Rollback discards all unsaved edits.
		/// </summary>
		private SessionInfo m_gs = null;					//! 編集セッション情報

		/// <summary>
		/// Static, so numbering of unsaved files continues across all instances: the first Create
		/// gives NewFile1.shp (or the Japanese name with 1), the next NewFile2.shp.
		/// </summary>
		private static int m_newFileCount = 0;				//! 新規ファイルカウント

		//■公開プロパティ

		//---------------------------------------------------------
		/// <summary>
		/// シェープの形状タイプを取得する．
		/// </summary>
		//---------------------------------------------------------
		public ShapeTypes ShapeType
		{
			// Yields the header's shape type, or -1 cast to ShapeTypes when no header has been
			// created or loaded yet.
			get { return (ShapeTypes)(m_header != null ? (int)m_header.ShapeType : -1); }
		}

		//---------------------------------------------------------
		/// <summary>
		/// 矩形領域配列を取得する．
		/// </summary>
		//---------------------------------------------------------
		public double[] DataBounds
		{
			// Returns the live array, not a copy.
			get { return m_dataBounds; }
		}

		//---------------------------------------------------------
		/// <summary>
		/// シェープヘッダを取得する．
		/// </summary>
		//---------------------------------------------------------
		public ShpFileHeader ShpFileHeader
		{
			// While a reader is open its own header object is returned rather than the clone held
			// in m_header.
			get { return m_reader != null ? m_reader.Header : m_header; }
		}

		//---------------------------------------------------------
		/// <summary>
		/// DBFヘッダを取得する．
		/// </summary>
		//---------------------------------------------------------
		public DbfFileHeader DbfFileHeader
		{
			get { return m_reader != null ? m_reader.DbfHeader : m_dbfHeader; }
		}

		//■公開メソッド

		//---------------------------------------------------------
		/// <summary>
		/// 新しくシェープファイルを作成する．
		/// </summary>
		/// <param name="type">作成するシェープの形状タイプ</param>
		/// <param name="mapCoord">座標系</param>
		/// <returns>0:成功，-1:エラー</returns>
		//---------------------------------------------------------
		public int Create(ShapeTypes type, GeoCoord mapCoord)
		{
			// Closing first releases any earlier reader and edit session before the new state is
			// set.
			Close();

			m_newFileCount++;
			// The name has no directory part, so Path.GetDirectoryName gives an empty string; the
			// file only gets a location on disk when Save writes it.
			String file = (GIS.IsLangJp ? "新規" : "NewFile") + m_newFileCount + ctShpFileExt;
			m_root = Path.GetDirectoryName(file);
			m_name = Path.GetFileNameWithoutExtension(file);
			m_mapCoord = mapCoord;
			// No tree is loaded for a new file; GetSessionInfo builds an empty session tree over
			// the header bounds instead.
			m_tree = null;

			m_dataFile = file;
			m_treeFile = m_dataFile + ctTreFileExt;

			//初期座標値配列を作成する．
			double[] coords = MapView.ActiveMapView.GetViewBounds();
			// m_bounds and m_dataBounds take the current view extent in system coordinates; this
			// must happen before the corner array is converted in place below.
			m_bounds = LanvinexMath.GetBounds(coords.Length / 2, coords);
			m_bounds.CopyTo(m_dataBounds, 0);
			GeoTransrator tr = new GeoTransrator(
				GIS.SystemCoord, mapCoord) { AxisSwap = true };
			// coords is overwritten with map coordinates here, and its bounding box becomes the
			// header extent.
			tr.Convert(coords.Length / 2, coords);
			double[] initBounds = LanvinexMath.GetBounds(coords.Length / 2, coords);
			m_reader = null;

			//ヘッダを作成する．
			m_header = new ShpFileHeader();
			m_header.ShapeType = type;
			m_header.Xmin = initBounds[0];
			m_header.Ymin = initBounds[1];
			m_header.Xmax = initBounds[2];
			m_header.Ymax = initBounds[3];

			m_dbfHeader = new DbfFileHeader();

			//マップビューの座標情報を取得し，座標変換オブジェクトを作成する．
			coords = MapView.ActiveMapView.GetViewBounds();
			// Same transformer pair, with axis swapping on, as LoadShapeFile builds for an opened
			// file.
			m_tr = new GeoTransrator(mapCoord, GIS.SystemCoord) { AxisSwap = true };
			m_tv = new GeoTransrator(GIS.SystemCoord, mapCoord) { AxisSwap = true };

			// IsNewFile makes Search, Save and CreateDataTableFromDbf take the session path even
			// before any edit is made.
			State.IsNewFile = true;
			State.IsEdited = false;
			m_ready = true;

			return 0;
		}

		//---------------------------------------------------------
		/// <summary>
		/// シェープファイル(.shp)を開く．
		/// </summary>
		/// <param name="filename">.shpファイル名</param>
		/// <param name="mapCoord">座標系</param>
		/// <returns>0:成功，-1:エラー</returns>
		//---------------------------------------------------------
		public int Open(string filename, GeoCoord mapCoord)
		{
			Close();
			// Only a .shp extension is accepted, compared case-insensitively; anything else
			// returns -1 after the earlier file has already been closed.
			if (Path.GetExtension(filename).ToLower() != ctShpFileExt)
				return -1;

			m_root = Path.GetDirectoryName(filename);
			m_name = Path.GetFileNameWithoutExtension(filename);
			m_mapCoord = mapCoord;
			m_dataFile = filename;
			m_treeFile = m_dataFile + ctTreFileExt;

			// m_ready reflects LoadShapeFile's result, while the state flags are reset either way.
			m_ready = LoadShapeFile(m_dataFile);

			State.IsNewFile = false;
			State.IsEdited = false;

			return m_ready ? 0 : -1;
		}

		//---------------------------------------------------------
		/// <summary>
		/// シェープを閉じる．
		/// </summary>
		//---------------------------------------------------------
		public void Close()
		{
			// Dropping the session discards unsaved edits; the tree and headers are kept.
			if (m_gs != null)
				m_gs = null;

			if (m_reader != null)
			{
				m_reader.Close();
				m_reader = null;
			}

			// Clearing m_ready makes the next data access go through PrepareStorage again.
			m_ready = false;
		}

		//---------------------------------------------------------
		/// <summary>
		/// 座標系を変更する．
		/// </summary>
		/// <param name="mapCoord">座標系</param>
		/// <returns>成功すればtrue</returns>
		//---------------------------------------------------------
		public bool ChangeCoord(GeoCoord mapCoord)
		{
			// Returns false without changing anything when no file has been created or opened.
			if (m_ready)
			{
				m_mapCoord = mapCoord.Clone();
				// An unsaved file has no data on disk, so the header extent and transformers are
				// recomputed from the current view, as in Create.
				if (State.IsNewFile)
				{
					//初期座標値配列を作成する．
					double[] coords = MapView.ActiveMapView.GetViewBounds();
					m_bounds = LanvinexMath.GetBounds(coords.Length / 2, coords);
					m_bounds.CopyTo(m_dataBounds, 0);
					GeoTransrator tr = new GeoTransrator(
						GIS.SystemCoord, mapCoord) { AxisSwap = true };
					tr.Convert(coords.Length / 2, coords);
					double[] initBounds = LanvinexMath.GetBounds(coords.Length / 2, coords);

					//ヘッダを作成する．
					m_header.Xmin = initBounds[0];
					m_header.Ymin = initBounds[1];
					m_header.Xmax = initBounds[2];
					m_header.Ymax = initBounds[3];

					//マップビューの座標情報を取得し，座標変換オブジェクトを作成する．
					m_tr = new GeoTransrator(mapCoord, GIS.SystemCoord) { AxisSwap = true };
					m_tv = new GeoTransrator(GIS.SystemCoord, m_mapCoord) { AxisSwap = true };

					return true;
				}
				else
				{
					//ツリーファイルがあったら削除して，再度データファイルを開きなおす．
					if (m_reader != null)
						m_reader.Close();
					// The reader is closed because LoadShapeFile opens a new one, and deleting the
					// tree file forces it to rebuild and re-save the tree rather than reuse it.
					if (File.Exists(m_treeFile))
						File.Delete(m_treeFile);
					return LoadShapeFile(m_dataFile);
				}
			}
			else
				return false;
		}

		//---------------------------------------------------------
		/// <summary>
		/// データ操作の準備をする．
		/// データにアクセスする前に1回呼び出す．
		/// </summary>
		/// <returns>成功すればtrue</returns>
		//---------------------------------------------------------
		private bool PrepareStorage()
		{
			// Already prepared: every public data method calls this first, and this return makes
			// the repeat calls cheap.
			if (m_ready)
				return true;

			// A new file has nothing on disk to load; its data lives wholly in the session.
			if (State.IsNewFile)
			{
				m_ready = true;
			}
			else
			{
				//データファイルが存在しなければ何もしない．
				if (m_tree == null && File.Exists(m_dataFile))
				{
					//データファイルを開いて再度メタ情報を取得する．
					m_ready = LoadShapeFile(m_dataFile);
				}
			}

			return m_ready;
		}

		//■セッション管理系メソッド

		//---------------------------------------------------------
		/// <summary>
		/// 編集操作情報セッションのオブジェクトを取得する．
		/// </summary>
		//---------------------------------------------------------
		private SessionInfo GetSessionInfo()
		{
			// Created on first use, so plain viewing without edits never builds a session tree.
			if (m_gs == null)
			{
				m_gs = new SessionInfo();
				if (State.IsNewFile)
				{
					// An unsaved file starts with an empty tree over the header extent, and slot 0
					// of its extend data holds the shape type as an integer.
					m_gs.Tree = new GeoBDSearch(
						m_header.Xmin, m_header.Ymin, m_header.Xmax, m_header.Ymax);
					m_gs.Tree.SetExtendData(0, (int) m_header.ShapeType);
				}
				else
				{
					// The session tree of an opened file is a separate load of the tree file, so
					// edits change only this copy and m_tree keeps describing the file on disk.
					// This branch needs m_tree, which LoadShapeFile sets, to copy slot 0.
					m_gs.Tree = new GeoBDSearch(m_treeFile);
					m_gs.Tree.SetExtendData(0, m_tree.GetExtendData(0));
				}
			}
			return m_gs;
		}

		//■データ変換系メソッド

		//---------------------------------------------------------
		/// <summary>
		/// シェープファイルを画面への読み込みに備えて準備する．
		/// </summary>
		/// <param name="dataFile">シェープファイル名</param>
		/// <returns>　成功すればtrue</returns>
		//---------------------------------------------------------
		private bool LoadShapeFile(string dataFile)
		{
			bool axisSwap = m_mapCoord.IsAxisSwap;

			//シェープファイルのヘッダ情報とデータ領域を取得する．
			m_reader = new ShapeFileReader(m_dataFile);
			// Headers are cloned so they survive after Save or ChangeCoord close the reader.
			m_header = m_reader.Header.Clone();
			m_dbfHeader = m_reader.DbfHeader.Clone();

			//座標系を変換してデータ矩形を取得する．
			GeoTransrator tr = new GeoTransrator(m_mapCoord, GIS.SystemCoord);
			tr.AxisSwap = true;
			double[] sorg = new double[4];			//! シェープに格納されている座標値配列
			sorg[0] = m_header.Xmin; sorg[1] = m_header.Ymin;
			sorg[2] = m_header.Xmax; sorg[3] = m_header.Ymax;

			// A zero-width extent is widened by 1 on each side so the converted box has area: a
			// single point at x = 100 gives 99..101. The Y test below does the same.
			if (m_header.Xmin == m_header.Xmax)
			{
				sorg[0] -= 1;
				sorg[2] += 1;
			}

			if (m_header.Ymin == m_header.Ymax)
			{
				sorg[1] -= 1;
				sorg[3] += 1;
			}

			double x1, y1, x2, y2, x3, y3, x4, y4;
			x1 = y1 = x2 = y2 = x3 = y3 = x4 = y4 = 0;		//! 座標値変換で利用する変数
			// All four corners are converted because a projection need not map a rectangle to an
			// axis-aligned one. The system box then takes the outer value of the two left corners
			// for xmin, the two bottom corners for ymin, and so on.
			tr.Convert(sorg[0], sorg[1], ref x1, ref y1);
			tr.Convert(sorg[2], sorg[1], ref x2, ref y2);
			tr.Convert(sorg[2], sorg[3], ref x3, ref y3);
			tr.Convert(sorg[0], sorg[3], ref x4, ref y4);

			m_bounds[0] = Math.Min(x1, x4);
			m_bounds[1] = Math.Min(y1, y2);
			m_bounds[2] = Math.Max(x2, x3);
			m_bounds[3] = Math.Max(y4, y3);

			//座標変換オブジェクトを作る．
			m_tr = new GeoTransrator(m_mapCoord, GIS.SystemCoord) { AxisSwap = true };
			m_tv = new GeoTransrator(GIS.SystemCoord, m_mapCoord) { AxisSwap = true };

			//ツリーファイル出力先設定
			string treeFile = dataFile + ctTreFileExt;

			//ツリーファイルが存在する場合は，ツリーファイルから矩形領域情報を取得する．
			if (File.Exists(treeFile))
			{
				//ツリーファイルとデータファイルのタイムスタンプを比較する．
				//データファイルが古かったら，ツリーファイルを再作成する．
				DateTime timeStampOfTreeFile = File.GetLastWriteTime(treeFile);
				// The tree is reused when it was written at or after the data file's last write,
				// and an older tree is rebuilt. If the data file is missing, the tree is reused
				// without a check.
				bool reuse = true;
				if (File.Exists(dataFile))
				{
					if (timeStampOfTreeFile < File.GetLastWriteTime(dataFile))
						reuse = false;
				}
				if (reuse)
				{
					//新しければツリーファイルから矩形領域情報を取得する．
					m_dataBounds = new double[4];
					// Tree bounds are in data coordinates and are converted in place into system
					// coordinates for m_dataBounds.
					m_tree = new GeoBDSearch(treeFile);
					m_tree.DataBounds.CopyTo(m_dataBounds, 0);
					m_tr.Convert(m_dataBounds.Length / 2, m_dataBounds);
					return true;
				}
			}

			//ツリーファイルが存在しない場合は，シェープデータから分析する．
			m_tree = m_reader.CreateBDTree();
			m_tree.Save(treeFile);
			m_tree.DataBounds.CopyTo(m_dataBounds, 0);
			m_tr.Convert(m_dataBounds.Length / 2, m_dataBounds);

			return true;
		}

		//---------------------------------------------------------
		/// <summary>
		/// データ形式の座標値をシステム座標系に変換する．
		/// </summary>
		/// <param name="x">X座標値</param>
		/// <param name="y">Y座標値</param>
		//---------------------------------------------------------
		public override void DataToSystem(ref double x, ref double y)
		{
			// Uses m_tr, which exists only after Create or a successful LoadShapeFile.
			m_tr.Convert(ref x, ref y);
		}

		//---------------------------------------------------------
		/// <summary>
		/// 座標値配列のデータ形式の座標値をシステム座標系に変換する．
		/// </summary>
		/// <param name="pointCount">座標点数</param>
		/// <param name="points">座標値配列</param>
		//---------------------------------------------------------
		public override void DataToSystem(int pointCount, double[] points)
		{
			m_tr.Convert(pointCount, points);
		}

		//---------------------------------------------------------
		/// <summary>
		/// システム座標系の座標値をデータ形式に変換する．
		/// </summary>
		/// <param name="x">X座標値</param>
		/// <param name="y">Y座標値</param>
		//---------------------------------------------------------
		public override void SystemToData(ref double x, ref double y)
		{
			// Inverse of DataToSystem, through m_tv.
			m_tv.Convert(ref x, ref y);
		}

		//---------------------------------------------------------
		/// <summary>
		/// 座標値配列のシステム座標系の座標値をデータ形式に変換する．
		/// </summary>
		/// <param name="pointCount">座標点数</param>
		/// <param name="points">座標値配列</param>
		//---------------------------------------------------------
		public override void SystemToData(int pointCount, double[] points)
		{
			m_tv.Convert(pointCount, points);
		}

		//---------------------------------------------------------
		/// <summary>
		/// シェープ座標から地図表示座標に変換する．
		/// </summary>
		/// <param name="obj">変換対象の地図オブジェクト</param>
		//---------------------------------------------------------
		private void DataToSystem(GeoObject obj)
		{
			// Converts the object in place: each part's point array for lines and polygons, or the
			// single anchor point for point-like types; any other type is left unchanged.
			switch (obj.ObjType)
			{
				case GeoObjTypes.Lin:
				case GeoObjTypes.Pgn:
					GeoPolyline poly = (GeoPolyline) obj;
					for (int i = 0; i < poly.PartsCount; i++)
					{
						DataToSystem(poly.PointCount(i), poly.Points[i]);
					}
					break;
				case GeoObjTypes.Pnt:
				case GeoObjTypes.Str:
				case GeoObjTypes.Cnt:
				case GeoObjTypes.Mmd:
					double x = obj.X;
					double y = obj.Y;
					DataToSystem(ref x, ref y);
					obj.X = x;
					obj.Y = y;
					break;
			}
		}

		//---------------------------------------------------------
		/// <summary>
		/// 地図表示座標からシェープ座標に変換する．
		/// </summary>
		/// <param name="obj">変換対象の地図オブジェクト</param>
		//---------------------------------------------------------
		private void SystemToData(GeoObject obj)
		{
			// Mirror of DataToSystem(GeoObject). The edit methods call it so that session objects
			// and their tree bounds stay in data coordinates, the system Search queries in.
			switch (obj.ObjType)
			{
				case GeoObjTypes.Lin:
				case GeoObjTypes.Pgn:
					GeoPolyline poly = (GeoPolyline) obj;
					for (int i = 0; i < poly.PartsCount; i++)
					{
						SystemToData(poly.PointCount(i), poly.Points[i]);
					}
					break;
				case GeoObjTypes.Pnt:
				case GeoObjTypes.Str:
				case GeoObjTypes.Cnt:
				case GeoObjTypes.Mmd:
					double x = obj.X;
					double y = obj.Y;
					SystemToData(ref x, ref y);
					obj.X = x;
					obj.Y = y;
					break;
			}
		}

		//---------------------------------------------------------
		/// <summary>
		/// 領域内のデータを描画する．
		/// </summary>
		/// <param name="renderer">描画オブジェクト</param>
		/// <param name="dp">描画プロパティ</param>
		/// <param name="drawBounds">描画対象座標領域</param>
		//---------------------------------------------------------
		public void Draw(MapRenderer renderer, MapRenderer.DrawParams dp, double[] drawBounds)
		{
			//カラー情報がある場合はカラーマップのカラー属性用のカラムIDをセットする．
			if (dp.Legend.ColorMap != null)
			{
				// The first DBF field whose name equals the color map's attribute name sets
				// dp.ColorAttrID; if none matches, the existing value is kept.
				string name = dp.Legend.ColorMap.AttrName;
				for (int j = 0; j < m_dbfHeader.Fields.Count; j++)
				{
					if (m_dbfHeader.Fields[j].Name == name)
					{
						dp.ColorAttrID = j;
						break;
					}
				}
			}

			ArrayList array = new ArrayList();
			// drawBounds are in system coordinates; Search converts them for the tree.
			Search(drawBounds, array);

			int i = 0;
			for (; i < array.Count; i++)
			{
				GeoObject obj = GetObject((GeoObjID) array[i]);
				if (obj != null)
				{
					// A false return from the renderer ends drawing at once, leaving later objects
					// undrawn.
					if (!renderer.DrawGeoObject(dp, obj))
						return;
				}
			}
		}

		//---------------------------------------------------------
		/// <summary>
		/// 領域内のデータを描画する．
		/// </summary>
		/// <param name="renderer">描画オブジェクト</param>
		/// <param name="dp">描画プロパティ</param>
		/// <param name="drawBounds">描画対象座標領域</param>
		//---------------------------------------------------------
		public void DrawAttr(
			MapRenderer renderer, MapRenderer.DrawParams dp, double[] drawBounds, int attrID)
		{
			ArrayList array = new ArrayList();
			Search(drawBounds, array);
			for (int i = 0; i < array.Count; i++)
			{
				GeoObject obj = GetObject((GeoObjID) array[i]);
				if (obj != null)
				{
					GeoText text = new GeoText();
					// The label text is the object's attribute at attrID, cast to string.
					text.Text = (string) obj.ExtAttrs[attrID];
					text.TextBasePos = 5;

					// Polygons are tested before polylines, so they get an interior point from
					// GetAreaPoint rather than a vertex midpoint.
					if (obj is GeoPolygon)
					{
						GeoPolygon pgn = (GeoPolygon) obj;
						double x = 0;
						double y = 0;
						LanvinexMath.GetAreaPoint(pgn.Points, ref x, ref y);
						text.X = x;
						text.Y = y;
					}
					else if (obj is GeoPolyline)
					{
						GeoPolyline pgn = (GeoPolyline) obj;
						// Points hold x,y pairs, so count picks the middle vertex of part 0. With
						// 5 points, count = 2 and prev = 1, and the label sits midway between
						// vertices 1 and 2; with a single point both are 0 and the label sits on
						// it.
						int count = pgn.PointCount(0) / 2;
						int prev = (count > 0) ? count - 1 : count;
						text.X = (pgn.Points[0][2 * prev] + pgn.Points[0][2 * count]) / 2;
						text.Y = (pgn.Points[0][2 * prev + 1] + pgn.Points[0][2 * count + 1]) / 2;
					}
					else
					{
						// Other objects are labelled at the centre of their bounding box; bounds
						// (0,0,10,4) give (5,2).
						double[] bounds = obj.Bounds;
						text.X = (bounds[0] + bounds[2]) / 2;
						text.Y = (bounds[1] + bounds[3]) / 2;
					}

					text.TextBasePos = 5;
					if (!renderer.DrawGeoObject(dp, text))
						return;
				}
			}
		}

		//---------------------------------------------------------
		/// <summary>
		/// 領域内のデータを描画する．
		/// </summary>
		/// <param name="renderer">描画オブジェクト</param>
		/// <param name="dp">描画プロパティ</param>
		/// <param name="drawBounds">描画対象座標領域</param>
		//---------------------------------------------------------
		public void DrawAttrCustom(
			MapRenderer renderer, MapRenderer.DrawParams dp,
			double[] drawBounds, AttrCustomDrawer drawer)
		{
			ArrayList array = new ArrayList();
			Search(drawBounds, array);

			for (int i = 0; i < array.Count; i++)
			{
				// Each found ID is handed to the drawer even when GetObject returns null for it.
				drawer.DrawAttr(renderer, dp, GetObject((GeoObjID) array[i]));
			}
		}

		//■データ属性取得系メソッド

		//---------------------------------------------------------
		/// <summary>
		/// 指定された領域内のオブジェクト一覧を取得する．
		/// </summary>
		/// <param name="bounds">領域矩形</param>
		/// <param name="list">リスト格納エリア</param>
		/// <returns>オブジェクト数</returns>
		//---------------------------------------------------------
		public int Search(double[] bounds, ArrayList list)
		{
			// -1 signals an unprepared storage. Otherwise the result is list.Count, which also
			// counts any items the caller put in list beforehand, since list is not cleared.
			if (!PrepareStorage())
				return -1;

			//領域内のオブジェクトを取得する．
			//システム座標系から地図座標系に変換して検索する．
			double[] points = new double[]{
											  bounds[0],bounds[1],bounds[0],bounds[3],
											  bounds[2],bounds[3],bounds[2],bounds[1]};

			// The four corners of the system rectangle are converted to data coordinates and boxed
			// again, because the tree is indexed in data coordinates and the converted shape need
			// not stay axis-aligned.
			SystemToData(points.Length / 2, points);
			double[] reqBounds = LanvinexMath.GetBounds(points.Length / 2, points);

			m_searchBuffer.Clear();
			// Once anything is edited, or the file is new, the session tree holds the current set
			// of objects, with inserts added and deletes taken out; otherwise the file tree is
			// used.
			GeoBDSearch tree = ((State.IsEdited || State.IsNewFile))
							   ? GetSessionInfo().Tree : m_tree;

			if (tree != null)
			{
				tree.Search(reqBounds, m_searchBuffer);
				// Each ID gets the one object type derived from the file's shape type, and the
				// tree index becomes the ID's index.
				GeoObjTypes objType = ShapeEntity.CnvShapeTypeToObjType(m_header.ShapeType);

				foreach (long index in m_searchBuffer)
					list.Add(new GeoObjID(objType, m_storageID, (int) index));
				m_searchBuffer.Clear();
			}
			return list.Count;
		}

		//---------------------------------------------------------
		/// <summary>
		/// オブジェクトの一覧を取得する．
		/// </summary>
		/// <returns>オブジェクト数</returns>
		//---------------------------------------------------------
		public int Search(ArrayList list)
		{
			// Works like the bounded Search, but returns every indexed object.
			if (!PrepareStorage())
				return -1;

			m_searchBuffer.Clear();
			GeoBDSearch tree;
			tree = ((State.IsEdited || State.IsNewFile))
				   ? GetSessionInfo().Tree : m_tree;

			if (tree != null)
			{
				tree.Search(m_searchBuffer);
				GeoObjTypes objType =
					ShapeEntity.CnvShapeTypeToObjType(m_header.ShapeType);

				foreach (long index in m_searchBuffer)
					list.Add(new GeoObjID(objType, m_storageID, (int) index));
				m_searchBuffer.Clear();
			}
			return list.Count;
		}

		//---------------------------------------------------------
		/// <summary>
		/// オブジェクトを取得する．
		/// </summary>
		/// <param name="objID">オブジェクトID</param>
		/// <returns>地図オブジェクト情報</returns>
		//---------------------------------------------------------
		public GeoObject GetObject(GeoObjID objID)
		{
			if (!PrepareStorage())
				return null;

			//編集セッション情報および，検索ツリーを参照して該当データを返す
			SessionInfo ss = GetSessionInfo();
			// Session objects win over the file because they hold inserted and updated versions. A
			// clone is converted so the stored data-coordinate object is left as it is.
			if (ss.Objects.Contains(objID.ID64))
			{
				GeoObject obj1 = (GeoObject) ss.Objects[objID.ID64];
				obj1 = obj1.Clone();
				DataToSystem(obj1);
				return obj1;
			}

			// Negative indexes are temporary session IDs. If such an object is not in the session,
			// for example after Rollback or an undone insert, there is nothing on disk to read.
			if (objID.Index < 0)
				return null;

			// Objects read from the file are newly built, so they can be converted in place.
			GeoObject obj = GetGeoObjectFromStorage(objID);
			if (obj != null)
				DataToSystem(obj);
			return obj;
		}

		//---------------------------------------------------------
		/// <summary>
		/// オブジェクトを挿入する．
		/// </summary>
		/// <param name="record">データ格納エリア</param>
		/// <param name="transaction">取り消し情報格納エリア</param>
		/// <returns>0:成功，-1:エラー</returns>
		//---------------------------------------------------------
		public int InsertObject(GeoObject record, GeoTransaction transaction)
		{
			if (!PrepareStorage())
				return -1;

			SessionInfo ss = GetSessionInfo();

			// Temporary IDs are negative, so they never collide with the non-negative indexes that
			// identify file records.
			int index = ss.GetNewTempID();
			GeoObjID id = new GeoObjID(record.ObjType, m_storageID, index);
			GeoObject obj = record.Clone();

			//属性情報がなければダミー情報を作る
			if (obj.ExtAttrs == null || obj.ExtAttrs.Count == 0)
			{
				if (m_reader != null)
				{
					if (m_reader.DbfHeader.Fields.Count > 0)
					{
						obj.ExtAttrs = new System.Collections.ArrayList();
						foreach (DbfField field in m_reader.DbfHeader.Fields)
						{
							if (field.Type == DbfFieldTypes.Decimal ||
								field.Type == DbfFieldTypes.Float)
								obj.ExtAttrs.Add("0");
							else
								obj.ExtAttrs.Add("");
						}
					}
				}
			}

			// Converted to data coordinates before storing, so the tree entry below uses
			// data-coordinate bounds.
			SystemToData(obj);
			ss.Objects.Add(id.ID64, obj);
			ss.Tree.Insert(obj.Bounds, index);

			State.IsEdited = true;

			if (transaction != null)
			{
				transaction.Type = GeoTransaction.TransactionType.Insert;
				transaction.ObjID = id;
				transaction.OrgData = null;
				// NewData refers to the stored object itself; Redo inserts a clone of it.
				transaction.NewData = obj;
			}

			return 0;
		}

		//---------------------------------------------------------
		/// <summary>
		/// オブジェクトを削除する．
		/// </summary>
		/// <param name="objID">オブジェクトID</param>
		/// <param name="transaction">取り消し情報格納エリア</param>
		/// <returns>0:成功，-1:エラー</returns>
		//---------------------------------------------------------
		public int DeleteObject(GeoObjID objID, GeoTransaction transaction)
		{
			if (!PrepareStorage())
				return -1;

			SessionInfo ss = GetSessionInfo();

			GeoObject record = null;
			// An object already in the session (inserted or updated before) is simply dropped from
			// it. A file record is instead marked removed so Save skips it, and its original data
			// is read for undo.
			if (ss.Objects.Contains(objID.ID64))
			{
				record = (GeoObject) ss.Objects[objID.ID64];
				ss.Objects.Remove(objID.ID64);
				ss.Tree.Remove(objID.Index);
			}
			else
			{
				ss.RemoveObject(objID);
				ss.Tree.Remove(objID.Index);
				// record stays in data coordinates, the form in which Undo puts it back into the
				// session.
				record = GetGeoObjectFromStorage(objID);
			}

			State.IsEdited = true;

			if (transaction != null)
			{
				transaction.Type = GeoTransaction.TransactionType.Delete;
				transaction.ObjID = objID;
				transaction.OrgData = record;
				transaction.NewData = null;
			}

			return 0;
		}

		//---------------------------------------------------------
		/// <summary>
		/// オブジェクトを更新する．
		/// </summary>
		/// <param name="objID">オブジェクトID</param>
		/// <param name="record">データ格納エリア</param>
		/// <param name="transaction">取り消し情報格納エリア</param>
		/// <returns>0:成功，-1:エラー</returns>
		//---------------------------------------------------------
		public int UpdateObject(GeoObjID objID, GeoObject record, GeoTransaction transaction)
		{
			if (!PrepareStorage())
				return -1;

			SessionInfo ss = GetSessionInfo();
			GeoObject obj = record.Clone();
			SystemToData(obj);

			GeoObject obj0 = null;
			// A session object is replaced in place, and its tree entry is moved to the new
			// bounds.
			if (ss.Objects.Contains(objID.ID64))
			{
				obj0 = (GeoObject) ss.Objects[objID.ID64];

				ss.Tree.Remove(objID.Index);
				ss.Objects[objID.ID64] = obj;
				ss.Tree.Insert(obj.Bounds, objID.Index);
			}
			else
			{
				// A file record is marked removed so Save does not write the old version; from
				// then on its new version lives in the session under the same ID, and the original
				// is kept for undo.
				ss.RemoveObject(objID);
				obj0 = GetGeoObjectFromStorage(objID);

				ss.Tree.Remove(objID.Index);
				ss.Objects.Add(objID.ID64, obj);
				ss.Tree.Insert(obj.Bounds, objID.Index);
			}

			State.IsEdited = true;

			if (transaction != null)
			{
				transaction.Type = GeoTransaction.TransactionType.Update;
				transaction.ObjID = objID;
				transaction.OrgData = obj0;
				transaction.NewData = obj;
			}

			return 0;
		}

		//---------------------------------------------------------
		/// <summary>
		/// トランザクション情報を巻き戻す．
		/// </summary>
		/// <param name="transaction">トランザクション情報</param>
		/// <returns>0:成功，-1:エラー</returns>
		//---------------------------------------------------------
		public int Undo(GeoTransaction transaction)
		{
			if (!PrepareStorage())
				return -1;

			int res = 0;
			SessionInfo ss = GetSessionInfo();

			GeoObjID id = transaction.ObjID;
			GeoObject obj;

			// Undo and Redo work on the session only, with objects in data coordinates as the edit
			// methods store them; they leave State.IsEdited unchanged.
			switch (transaction.Type)
			{
				case GeoTransaction.TransactionType.Insert:
					//挿入の場合は該編集セッション情報から該当データを削除する．
					ss.Objects.Remove(id.ID64);
					ss.Tree.Remove(id.Index);
					break;
				case GeoTransaction.TransactionType.Delete:
					//削除の場合は編集セッション情報へ挿入する．
					obj = transaction.OrgData;
					// For a deleted file record the removed mark stays, so Save writes this
					// session copy in place of the file record.
					ss.Objects.Add(id.ID64, obj.Clone());
					ss.Tree.Insert(obj.Bounds, id.Index);
					break;
				case GeoTransaction.TransactionType.Update:
					//更新の場合で編集セッション情報へ挿入されていた場合は元データを上書きする．
					obj = transaction.OrgData;
					// Assigning by key adds the entry if it is absent, so undoing an update of a
					// file record keeps the original as a session copy while its removed mark
					// stays.
					ss.Objects[id.ID64] = obj.Clone();
					ss.Tree.Remove(id.Index);
					ss.Tree.Insert(obj.Bounds, id.Index);
					break;
			}

			return res;
		}

		//---------------------------------------------------------
		/// <summary>
		/// トランザクション情報をやり直す．
		/// </summary>
		/// <param name="transaction">トランザクション情報</param>
		/// <returns>0:成功，-1:エラー</returns>
		//---------------------------------------------------------
		public int Redo(GeoTransaction transaction)
		{
			if (!PrepareStorage())
				return -1;

			int res = 0;
			SessionInfo ss = GetSessionInfo();

			GeoObjID id = transaction.ObjID;

			switch (transaction.Type)
			{
				case GeoTransaction.TransactionType.Insert:
					//挿入の場合は編集セッション情報へ挿入する．
					ss.Objects.Add(id.ID64, transaction.NewData.Clone());
					ss.Tree.Insert(transaction.NewData.Bounds, id.Index);
					break;
				case GeoTransaction.TransactionType.Delete:
					//削除の場合は編集セッションから該当データを削除する．
					if (ss.Objects.Contains(id.ID64))
					{
						ss.Objects.Remove(id.ID64);
					}
					else
					{
						ss.RemoveObject(id);
					}
					ss.Tree.Remove(id.Index);
					break;
				case GeoTransaction.TransactionType.Update:
					//更新の場合で，編集セッション情報を更新する．
					GeoObject obj = transaction.NewData;
					ss.Objects[id.ID64] = obj.Clone();
					ss.Tree.Remove(id.Index);
					ss.Tree.Insert(obj.Bounds, id.Index);
					break;
			}

			return res;
		}

		//---------------------------------------------------------
		/// <summary>
		/// 編集をロールバックして開始前に戻す．
		/// </summary>
		/// <returns>0:成功，-1:エラー</returns>
		//---------------------------------------------------------
		public int Rollback()
		{
			// Dropping the session discards every edit; the next GetSessionInfo builds a tree from
			// the tree file again, or an empty one for a new file.
			m_gs = null;
			State.IsEdited = false;
			return 0;
		}

		//---------------------------------------------------------
		/// <summary>
		/// 編集内容を確定し，データファイルを編集する．
		/// </summary>
		/// <param name="filename">出力ファイル名</param>
		/// <returns>0:成功，-1:エラー</returns>
		//---------------------------------------------------------
		public int Save(string filename)
		{
			// A null or empty name saves over the current data file.
			if (filename == null || filename == "")
				filename = m_dataFile;

			if (!PrepareStorage())
				return -1;

			//一時出力用のファイル名を決める．
			string tmpName = Path.ChangeExtension(filename, ".tmp.shp");

			// When nothing is edited and the file is not new, nothing is written and 0 is
			// returned, even for a different filename.
			if (State.IsEdited || State.IsNewFile)
			{
				//一時シェープファイルを開く．
				ShapeFileWriter file = new ShapeFileWriter(tmpName);
				file.Header.Copy(m_header);
				file.DbfHeader.Copy(m_dbfHeader);
				// The output's record count starts at zero.
				file.DbfHeader.RecordCount = 0;

				//編集ストレージから1データを取り出し，順次書き込む．
				SessionInfo ss = GetSessionInfo();
				if (m_reader != null)
				{
					//オブジェクト数を取得する．
					m_reader.Close();
					// The reader is reopened so entities are read from the first record onward.
					m_reader = new ShapeFileReader(m_dataFile);
					
					//1データずつ取り出し，順次書き込む．
					ShapeEntity entity = m_reader.CreateShapeEntity();
					GeoObjTypes type =
						ShapeEntity.CnvShapeTypeToObjType(m_reader.Header.ShapeType);
					// pos is the seek position taken before each read, so each record's ID matches
					// the index GetGeoObjectFromStorage reads it by. Removed records, updated ones
					// included, are skipped.
					long pos = m_reader.ShpSeekPos;
					while (m_reader.ReadEntity(entity) >= 0)
					{
						GeoObjID objID = new GeoObjID(type, m_storageID, (int)pos);
						pos = m_reader.ShpSeekPos;

						if (ss.IsRemovedObject(objID))
							continue;

						file.WriteEntity(entity);
					}
				}

				// All session objects, inserted or updated, are appended after the file records;
				// an object whose ToShape gives null is not written.
				IDictionaryEnumerator iter = ss.Objects.GetEnumerator();
				while (iter.MoveNext())
				{
					GeoObjID objID = new GeoObjID((long) (iter.Key));
					GeoObject obj = (GeoObject) (iter.Value);

					ShapeEntity entity = obj.ToShape();
					if (entity != null)
						file.WriteEntity(entity);
				}
				file.Close();

				//ファイルを閉じて一時ファイルを上書きする．
				//ファイルを開いていたら上書きできないため…．
				this.Close();

				//一時ファイルを本物にリネームせずにシェープファイルをいじってもいいのか不安だが，
				//後始末処理のため更新されたファイルを読み込みなおす．
				ShapeFileReader.RenameShpFile(tmpName, filename);

				// Reopening loads the headers, transformers and tree again for the written file.
				State.IsEdited = State.IsNewFile = false;
				Open(filename, m_mapCoord);
			}

			return 0;
		}

		//---------------------------------------------------------
		/// <summary>
		/// オブジェクトを取得する．
		/// </summary>
		/// <param name="id">オブジェクトID</param>
		/// <returns>　地図オブジェクト情報</returns>
		//---------------------------------------------------------
		private GeoObject GetGeoObjectFromStorage(GeoObjID id)
		{
			// An unsaved file has no reader, so there is no file record to return.
			if (m_reader == null)
				return null;

			ShapeEntity entity = m_reader.CreateShapeEntity();
			m_reader.ReadEntity(entity, id.Index);

			GeoObject obj = null;
			// Only polyline, polygon, point and PointZ records become objects; any other shape
			// type yields null.
			if (entity.ShapeType == ShapeTypes.PolyLine)
				obj = new GeoPolyline();
			else if (entity.ShapeType == ShapeTypes.Polygon)
				obj = new GeoPolygon();
			else if (entity.ShapeType == ShapeTypes.Point || entity.ShapeType == ShapeTypes.PointZ)
				obj = new GeoPoint();

			if (obj != null)
			{
				obj.FromShape(entity);
				// Each object read from the file is given LayerID 1.
				obj.LayerID = 1;
				return obj;
			}

			return null;
		}

		//---------------------------------------------------------
		/// <summary>
		/// Dbf形式の属性テーブル情報を生成する．
		/// </summary>
		//---------------------------------------------------------
		public DataTable CreateDataTableFromDbf()
		{
			// With edits or a new file, rows come from the current session view through Search and
			// GetObject; otherwise the reader builds the table directly from the DBF.
			if (State.IsEdited || State.IsNewFile)
			{
				DataTable dataTable = GetAttributeTable();
				// One array is reused for every row; DataTable.Rows.Add copies its values into a
				// new row.
				object[] row = new object[dataTable.Columns.Count];

				ArrayList list = new ArrayList();
				Search(list);

				foreach (GeoObjID id in list)
				{
					GeoObject obj = GetObject(id);
					if (obj != null)
					{
						for (int i = 0; i < m_dbfHeader.Fields.Count; i++)
						{
							DbfFieldTypes type = m_dbfHeader.Fields[i].Type;

							if (i < obj.ExtAttrs.Count)
							{
								object attr = obj.ExtAttrs[i];
								// Decimal values are parsed as double and truncated to int, so
								// "12.7" becomes 12.
								if (type == DbfFieldTypes.Decimal)
									row[i] = (int) Convert.ToDouble(attr);
								else if (type == DbfFieldTypes.Float)
									row[i] = Convert.ToSingle(attr);
								else
									row[i] = (string) attr;
							}
							else
							{
								// An object with fewer attributes than fields gets 0 or an empty
								// string for each missing one.
								if (type == DbfFieldTypes.Decimal)
									row[i] = 0;
								else if (type == DbfFieldTypes.Float)
									row[i] = 0.0d;
								else
									row[i] = (string) "";
							}
						}
						// The extra last column, which GetAttributeTable adds as ObjID, receives
						// the object's index.
						row[m_dbfHeader.Fields.Count] = id.Index;
						dataTable.Rows.Add(row);
					}
				}
				return dataTable;
			}
			else
			{
				return m_reader.CreateDataTableFromDbf();
			}
		}

		//---------------------------------------------------------
		/// <summary>
		/// 空の属性テーブルを生成する．
		/// </summary>
		//---------------------------------------------------------
		public DataTable GetAttributeTable()
		{
			if (m_reader != null)
			{
				return m_reader.GetAttributeTable();
			}
			else
			{
				// Without a reader, columns follow m_dbfHeader: Decimal as int, Float as float and
				// the rest as string, plus a final long ObjID column.
				DataTable dataTable = new DataTable();
				foreach (DbfField field in m_dbfHeader.Fields)
				{
					Type type = typeof(string);
					if (field.Type == DbfFieldTypes.Decimal)
						type = typeof(int);
					else if (field.Type == DbfFieldTypes.Float)
						type = typeof(float);
					dataTable.Columns.Add(field.Name, type);
				}
				dataTable.Columns.Add("ObjID", typeof(long));
				return dataTable;
			}
		}

		//■下位クラス

		//---------------------------------------------------------
		/// <summary>
		/// 編集操作用の一時的なデータを保持するクラス．
		/// </summary>
		//---------------------------------------------------------
		private class SessionInfo
		{
			/// <summary>
			/// Both counters are static, so session IDs and temporary IDs are unique across all
			/// sessions and storages and are never reset.
			/// </summary>
			private static int m_lastSessionID = 0;	//! 最終セッションIDを保持する変数
			public int SessionID = 0;				//! セッションID
			public GeoBDSearch Tree = null;			//! 新規検索ツリー
			/// <summary>
			/// Objects maps ID64 to objects in data coordinates; RemovedObjects maps the ID64 of
			/// each file record that Save must not write.
			/// </summary>
			public Hashtable Objects = new Hashtable();   //! 新規ストレージ
			public Hashtable RemovedObjects = new Hashtable();   //! 削除リスト
			private static int m_lastTempID = 0;	//! 重複しない一時IDを生成するためのカウンタ

			//---------------------------------------------------------
			/// <summary>
			/// 別々のセッション情報を参照しないように，一意なセッションIDを生成する．
			/// </summary>
			//---------------------------------------------------------
			public SessionInfo()
			{
				m_lastSessionID++;
				SessionID = m_lastSessionID;
			}

			//---------------------------------------------------------
			/// <summary>
			/// 一時的なデータインデックスを取得する．
			/// </summary>
			//---------------------------------------------------------
			public int GetNewTempID()
			{
				// Counts down from 0, so the first ID is -1, then -2, and so on.
				m_lastTempID--;
				return m_lastTempID;
			}

			//---------------------------------------------------------
			/// <summary>
			/// 指定したIDのオブジェクトを削除リストに登録する．
			/// 更新対象かどうかを判別するために，必要になる．
			/// </summary>
			//---------------------------------------------------------
			public void RemoveObject(GeoObjID id)
			{
				// A repeat mark is ignored, so marking a record twice does no harm.
				if (!RemovedObjects.Contains(id.ID64))
					RemovedObjects.Add(id.ID64, id);
			}

			//---------------------------------------------------------
			/// <summary>
			/// 指定したIDのオブジェクトが削除リストに登録されているかを調べる．
			/// 重複して書き出してしまう危険性を防ぐために，必要になる．
			/// </summary>
			//---------------------------------------------------------
			public bool IsRemovedObject(GeoObjID id)
			{
				return RemovedObjects.Contains(id.ID64);
			}
		}
	}
}
