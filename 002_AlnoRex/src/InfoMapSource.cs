/*
 * Manages a point shapefile layer whose points carry a comment and a list of links, each shown as
 * an InfomationMarker. The constructor builds an empty, unsaved layer in memory. Open reads the
 * shapefile and its GMI metadata, converts WorldJGD2000 coordinates into the system coordinates
 * and creates one marker per point. Save writes a temporary shapefile, copies local link files
 * next to the map, replaces the original and reopens it. Every geometry change sets
 * m_isPointsChanged, which Draw consumes to refresh marker positions once before drawing.
 */
using System;
using System.Collections;
using System.IO;
using System.Drawing;

using AlnoRex.Coordinate;
using AlnoRex.DataConvert.Shape;
using AlnoRex.Commands.Edit;
using AlnoRex.Markers;
using AlnoRex.Properties;

namespace AlnoRex
{
	/// <summary>
	/// 地点情報ソース
	/// </summary>
	[CLSCompliant(true)]
	public class InfoMapSource : ShpMapSource
	{
		/// <summary>
		/// Static, so numbering is shared by all instances in the process, giving NewFile1,
		/// NewFile2 and so on. Nothing shown resets it.
		/// </summary>
		private static int m_lastNewFileNo = 0;

		private bool m_isPointsChanged = false;

		private const int ctLayerID = 1;        //レイヤを識別するID
		/// <summary>
		/// Written into the GMI file on save. Open only reads the shapefile's points when the GMI
		/// carries this same value.
		/// </summary>
		private const string ctIntention = "PlaceInformation";

		/// <summary>
		/// InfoMapSource コンストラクタ
		/// </summary>
		public InfoMapSource()
		{
			// A new source starts as an empty point layer with the three standard attribute
			// fields.
			Create(ShapeTypes.Point);		//無指定はShape.ShapeTypes.Point
			SetDbfHeader(MakeDbfFields());

			GeoLegend legend = new GeoLegend(GeoObjTypes.Point);
			legend.PointSize = 5.0;
			legend.PointColor = Color.Red;

			bool isJp = GIS.IsLangJp;

			GeoLayer layer = m_layers.GetLayer(ctLayerID);
			layer.Name = isJp ? "新規地点情報" : "NewFile";
			layer.Legends.Clear();
			layer.Legends.Add(legend);

			// Increments before naming, so the first new map gets suffix 1.
			m_lastNewFileNo++;
			Pinned = false;
			MapFile = "";
			MapName = (isJp ? "新規地点情報" : "NewFile") + m_lastNewFileNo.ToString();
			MapCoord = GeoCoords.WorldJGD2000;
			// The initial extent and home view come from MapView.ActiveMapView, which must
			// therefore exist when a new source is created.
			m_mapBounds = LanvinexMath.GetBounds(4, MapView.ActiveMapView.GetViewBounds());
			HomeView.Copy(MapView.ActiveMapView.ViewArea);
			HomeView.Time = DateTime.Today;
		}

		/// <summary>
		/// DBFフィールドを作る
		/// </summary>
		/// <returns></returns>
		private System.Collections.Generic.List<DbfField> MakeDbfFields()
		{
			// Field order matters: Open and Save read and write the comment at attribute index 1
			// and the comma-separated links at index 2.
			return new System.Collections.Generic.List<DbfField>
			{
				new DbfField("SYSTIME", DbfFieldTypes.Character, 20, 0), 
				new DbfField("COMMENT", DbfFieldTypes.Character, 255, 0),
				new DbfField("LinkItem", DbfFieldTypes.Character, 255, 0),
			};
		}
		
		/// <summary>
		/// MapSourceList / MapSource / Transectによって呼び出される地図ファイルのオープン処理
		/// </summary>
		/// <param name="filename">ファイル名称</param>
		/// <param name="options">オプション</param>
		/// <returns>地図ID</returns>
		public override int Open(string filename, MapOpenOptions options)
		{
			// Clears any loaded data and rebuilds an empty point layer, so a failed or
			// non-matching file still leaves a clean, empty source.
			Close();

			GeoCoord geoCoord = GeoCoords.WorldJGD2000;
			Create(ShapeTypes.Point);		//無指定はShapeTypes.Point
			SetDbfHeader(MakeDbfFields());

			GmiFile gmi = new GmiFile(filename);
			// When no GMI exists yet, one is created from the file name, WorldJGD2000 and the
			// layer's current first legend.
			if (!GmiFile.IsExistGmiFile(filename))
			{
				//地形情報ファイル作成
				gmi.MapName = Path.GetFileNameWithoutExtension(filename);
				gmi.MapCoord = geoCoord;
				gmi.Intention = ctIntention;
				gmi.Legend.Copy(m_layers.GetLayer(ctLayerID).GetLegendByIndex(0));
				gmi.Save(filename);
			}
			// A stored legend overrides the layer's default unless its type is GeoObjTypes.Non.
			if (gmi.Legend.LegendType != GeoObjTypes.Non)
				m_layers.GetLayer(ctLayerID).GetLegendByIndex(0).Copy(gmi.Legend);

			// The source coordinate system is always WorldJGD2000, whatever the GMI records.
			GeoTransrator cnv = new GeoTransrator(geoCoord, GIS.SystemCoord);

			if (gmi.Intention == ctIntention)
			{
				ShapeFileReader reader = new ShapeFileReader(filename);
				// Replaces the default fields with the file's own DBF fields.
				SetDbfHeader(reader.DbfHeader.Fields);
				if (reader.Header.ShapeType == ShapeTypes.Point)
				{
					ShpPoint pt = new ShpPoint();
					// Reads until ReadEntity returns a negative value. The single ShpPoint is
					// reused, which is why its attributes are copied into a new list for each
					// GeoPoint.
					while (reader.ReadEntity(pt) >= 0)
					{
						double x = 0;
						double y = 0;
						cnv.Convert(pt.X, pt.Y, ref x, ref y);

						GeoPoint p = new GeoPoint();
						p.X = x;
						p.Y = y;
						p.ExtAttrs = new ArrayList();
						p.ExtAttrs.AddRange(pt.Attrs);
						GeoObjID objId = AddGeoObject(p);

						InfomationMarker m = new InfomationMarker();
						m.X = x;
						m.Y = y;
						// Assumes every record has at least two attributes and that the second is
						// a string.
						m.Comment = (string)pt.Attrs[1];
						// The third attribute is a comma-separated link list. Empty entries are
						// skipped, URL entries are kept as they are and plain file names are
						// resolved against the shapefile's folder. For example, "a.jpg,sub\b.jpg"
						// keeps only a.jpg, as dir\a.jpg.
						if (pt.Attrs.Count > 2)
						{
							string imgdir = Path.GetDirectoryName(filename);
							string[] linkItems = ((string)pt.Attrs[2]).Split(',');
							foreach (string item in linkItems)
							{
								if (item != "")
								{
									if (m.IsUrlAddress(item))
									{
										InfomationMarkerItem mItem = new InfomationMarkerItem(item);
										m.Items.Add(mItem);
									}
									else if (IsPlainFileName(item))
									{
										string imgfile = Path.Combine(imgdir, item);
										InfomationMarkerItem mItem = new InfomationMarkerItem(imgfile);
										m.Items.Add(mItem);
									}
								}
							}
						}
						// Links the marker to its geometry; Save uses this ID to fetch the
						// attributes back.
						m.ObjID = objId;
						Markers.Add(m);
					}
				}
				MapBounds[0] = reader.Header.Xmin;
				MapBounds[1] = reader.Header.Ymin;
				MapBounds[2] = reader.Header.Xmax;
				MapBounds[3] = reader.Header.Ymax;
				// Converts the two header corners, minimum and maximum, from WorldJGD2000 into
				// system coordinates in place.
				cnv.Convert(2, MapBounds);
				reader.Close();

			}

			MapState.IsEdited = false;
			MapState.IsNewFile = false;
			Pinned = GIS.PinnedMaps.Contains(filename);
			MapFile = filename;
			MapName = Path.GetFileNameWithoutExtension(filename);
			if (gmi.HomeView != null)
			{
				HomeView.Copy(gmi.HomeView);
			}
			else
			{
				// Without a stored home view, the view is centred on the midpoint of m_mapBounds
				// at a fixed scale of 5000.
				HomeView.X = 0.5 * (m_mapBounds[0] + m_mapBounds[2]);
				HomeView.Y = 0.5 * (m_mapBounds[1] + m_mapBounds[3]);
				HomeView.Scale = 5000;	//不定
			}
			// The home view's time is always reset to today, even when the GMI supplies a home
			// view.
			HomeView.Time = DateTime.Today;
			// Drops undo history so nothing can be undone across a reload.
			Transactions.Clear();

			return MapID;
		}

		public override void Close()
		{
			base.Close();
		}

		/// <summary>
		/// 地図フォルダ直下のファイル名（フォルダ指定なし）かどうか
		/// </summary>
		private static bool IsPlainFileName(string name)
		{
			// Accepts only a bare file name: any character invalid in a file name (which includes
			// directory separators) or the names "." and ".." reject it. This keeps links inside
			// the map's folder.
			return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name != "." && name != "..";
		}

		#region Drawing
		/// <summary>
		/// 各情報ソースで実装される地図の描画処理
		/// </summary>
		/// <param name="renderer">地図描画の情報</param>
		/// <param name="g">Graphicsクラスのインスタンス</param>
		/// <param name="drawBounds">地図描画の範囲</param>
		public override void Draw(MapRenderer renderer, Graphics g, double[] drawBounds)
		{
			// Marker positions are recomputed at most once per batch of edits, on the next draw.
			if (m_isPointsChanged)
			{
				//各地点情報の座標を更新する
				foreach (GeoMarker marker in Markers)
				{
					if (marker is InfomationMarker)
					{
						InfomationMarker im = (InfomationMarker)marker;						
						im.UpdatePoints(this);
					}
				}
				m_isPointsChanged = false;
			}

			GeoLegend legend = m_layers.GetLayer(ctLayerID).GetLegend(renderer.ViewArea.Scale);
			// A null legend means nothing is configured for this scale, so nothing is drawn.
			if(legend == null)
				return;

			DrawAttrLabels(renderer, g, drawBounds);
		}

		/// <summary>
		/// マップノードに凡例を描画する。
		/// </summary>
		/// <param name="node">描画を行うマップノード</param>
		/// <param name="g">Graphicsクラスのインスタンス</param>
		/// <param name="top">描画位置Ｙ座標</param>
		/// <param name="width">描画幅</param>
		public override void DrawContentsNode(MapSourceNode node, Graphics g, int top, int width)
		{
			// The bitmap from resources is disposed right after use.
			Bitmap img = Resources.InfoFile32;
			DrawContentsNode(node, g, top, width, img);
			img.Dispose();
		}

		#endregion

		#region 地点情報データ編集

		protected override void UndoTransaction(GeoTransaction tr)
		{
			// Undo and redo can move or remove points, so marker positions must be refreshed on
			// the next draw.
			m_isPointsChanged = true;
			base.UndoTransaction(tr);
		}

		protected override void RedoTransaction(GeoTransaction tr)
		{
			m_isPointsChanged = true;
			base.RedoTransaction(tr);
		}

		public override void EditEntity()
		{
			EditOperationHandler handler = new EditOperationHandler();
			// The edit handler is installed with its add and point-edit buttons hidden.
			handler.ShowAddButton = false;
			handler.ShowEditPointButton = false;
			MapView.ActiveMapView.EventHandler = handler;
		}

		public override void DeleteEntity()
		{
			m_isPointsChanged = true;
			base.DeleteEntity();
		}

		#endregion

		/// <summary>
		/// 地図の保存を行う。
		/// </summary>
		/// <param name="filename">ファイル名称</param>
		/// <returns>地図ID</returns>
		public override int Save(String filename)
		{
			// A null or empty name saves over the file already loaded.
			if(filename == null || filename == "")
				filename = MapFile;
			// Writes go first to a sibling .tmp.shp file.
			string tempFilename = Path.ChangeExtension(filename, ".tmp.shp");
			// Unedited, previously saved maps are not written at all, and 0 is returned.
			if (MapState.IsEdited || MapState.IsNewFile)
			{
				ShapeFileWriter writer = new ShapeFileWriter(tempFilename);
				writer.Header.ShapeType = ShapeTypes.Point;
				writer.DbfHeader.Fields.AddRange(MakeDbfFields());
				writer.DbfHeader.RecordCount = 0;
				
				GeoCoord geoCoord = GeoCoords.WorldJGD2000;
				// The reverse of Open's conversion: system coordinates back to WorldJGD2000.
				GeoTransrator cnv = new GeoTransrator(GIS.SystemCoord, geoCoord);

				if (Markers.Count > 0)
				{
					foreach (GeoMarker marker in Markers)
					{
						if (marker is InfomationMarker)
						{
							InfomationMarker m = (InfomationMarker)marker;
							// Markers of other types, or whose geometry no longer exists, are left
							// out of the file.
							GeoPoint gp = (GeoPoint)GetGeoObject(m.ObjID);
							if (gp != null)
							{
								ShpPoint pt = new ShpPoint();
								double x = 0;
								double y = 0;

								// The position is taken from the marker, not from the GeoPoint.
								cnv.Convert(m.X, m.Y, ref x, ref y);
								pt.X = x;
								pt.Y = y;
								string imgdir = Path.GetDirectoryName(filename);
								string itemString = "";
								foreach (InfomationMarkerItem mItem in m.Items)
								{
									if (itemString != "")
										itemString += ",";
									// URLs are stored as they are. Local files are copied,
									// overwriting any existing copy, into the target map's folder
									// unless already there, and only the bare file name is stored
									// so that Open can resolve it again.
									if (m.IsUrlAddress(mItem.Link))
									{
										itemString += mItem.Link;
									}
									else
									{
										string imgfile = Path.GetFileName(mItem.Link);
										string newfile = Path.Combine(imgdir, imgfile);
										if (mItem.Link != newfile)
											File.Copy(mItem.Link, newfile, true);
										itemString += imgfile;
									}
								}
								// Starts from the point's stored attributes so that the first
								// field is kept. Index 1 must already exist for the comment
								// assignment.
								pt.Attrs.AddRange(gp.ExtAttrs);

								pt.Attrs[1] = m.Comment;
								// Files with only two attributes get the link list appended;
								// otherwise the third attribute is replaced.
								if (pt.Attrs.Count == 2)
									pt.Attrs.Add(itemString);
								else
									pt.Attrs[2] = itemString;
								writer.WriteEntity(pt);
								m.IsEdited = false;
							}
						}
					}
					// A zero extent, for example a single point at X = 10, is widened to 9..11;
					// the Y extent is handled the same way.
					if (writer.Header.Xmin == writer.Header.Xmax)
					{
						writer.Header.Xmin -= 1;
						writer.Header.Xmax += 1;
					}
					if (writer.Header.Ymin == writer.Header.Ymax)
					{
						writer.Header.Ymin -= 1;
						writer.Header.Ymax += 1;
					}
				}

				writer.Close();

				// The GMI is written under the final name, not the temporary one.
				GmiFile gmi = new GmiFile(filename);
				gmi.MapCoord = geoCoord;
				gmi.MapName = MapName;
				gmi.Intention = ctIntention;
				gmi.Legend.Copy(this.Layers.GetLayer(ctLayerID).GetLegendByIndex(0));
				gmi.Save(filename);

				Close();	//閉じないと、ファイル名称を変更できない

				// Replaces the original with the temporary shapefile, then reloads it so IsEdited,
				// IsNewFile and undo history are reset and a fresh map ID is returned. This
				// class's Open does not read options.
				ShapeFileReader.RenameShpFile(tempFilename, filename);
				MapOpenOptions options = new MapOpenOptions();
				options.UseGIC = true;
				return Open(filename, options);
			}

			return 0;
		}

		#region 地物の取得と編集
		
		public override GeoObjID AddGeoObject(GeoObject geoObject)
		{
			// Each geometry change sets the flag before delegating, so Draw refreshes the markers.
			m_isPointsChanged = true;
			return base.AddGeoObject(geoObject);
		}

		public override int DeleteGeoObject(GeoObjID objID)
		{
			m_isPointsChanged = true;
			return base.DeleteGeoObject(objID);
		}

		public override int UpdateGeoObject(GeoObjID objID, GeoObject geoObject)
		{
			m_isPointsChanged = true;
			return base.UpdateGeoObject(objID, geoObject);
		}

		#endregion


		#region 地図のイベント処理

		public override void OnCurrentMap()
		{
			// While this map is current, the view's default mouse handling uses
			// InfoOperationDefaultEventHandler; OnBackgroundMap restores the standard handler.
			MapView.ActiveMapView.DefaultEventHandler = new InfoOperationDefaultEventHandler();
			MapView.ActiveMapView.Refresh();
		}
		
		public override void OnBackgroundMap()
		{
			MapView.ActiveMapView.DefaultEventHandler = new MapViewDefaultEventHandler();
			MapView.ActiveMapView.Refresh();
		}
		
		#endregion		
	}
}
