/*
 * Presents a GPS track log as a point map. Open fills two parallel stores from a point or point-Z
 * shape file, or from an NMEA text log: geo objects in layer 1, whose IDs go into m_pointIndex,
 * and GpsPoint entries in the track marker, which draws the track and answers time lookups. Edits,
 * undo and redo only set a dirty flag, and the next Draw rebuilds the GpsPoint list from the geo
 * objects. Save writes the GpsPoint list to a temporary shape file, closes the map, renames the
 * file over the target and reopens it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert;
using AlnoRex.DataConvert.Shape;
using AlnoRex.DataConvert.GPS;
using AlnoRex.Markers;

namespace AlnoRex
{
	/// <summary>
	/// MapSource for handling GpsTrackLog Map
	/// </summary>
	[System.CLSCompliant(true)]
	public class TrkMapSource : ShpMapSource
	{
		/// <summary>
		/// Its GpsPoints list is what Draw, Save and GetPositionFromTime read, and its legend is
		/// copied from the layer before each draw.
		/// </summary>
		private TrackPointsMarker m_marker = new TrackPointsMarker();

		/// <summary>
		/// IDs of the geo objects added during Open, in file order; Draw walks them to rebuild
		/// GpsPoints in that order.
		/// </summary>
		private ArrayList m_pointIndex = new ArrayList();
		/// <summary>
		/// Set by any add, update, delete, undo or redo. Open adds points through AddGeoObject, so
		/// the first Draw after loading also rebuilds the list.
		/// </summary>
		private bool m_isPointsChanged = false;

		private const int ctLayerID = 1;
		private const String ctIntention = "GpsTrackLog";

		#region 生成と変換

		/// <summary>
		/// Sets up an empty map from the active view, so MapView.ActiveMapView must exist when this
		/// runs.
		/// </summary>
		public TrkMapSource() : base()
		{
			bool isJp = GIS.IsLangJp;

			// Initialize BaseLayers
			GeoLayer layer = m_layers.GetLayer(ctLayerID);
			layer.Name = isJp ? "新規トラックログ" : "NewTrackLog";
			layer.Legends.Clear();
			// The layer's only legend starts as a copy of the marker's legend; Draw later copies
			// it back into the marker.
			layer.Legends.Add(m_marker.Legend.Clone());

			// Initialize Map Properties
			this.Pinned   = false;
			this.MapFile  = "";
			this.MapName  = isJp ? "新規トラックログ" : "NewTrackLog";
			this.MapCoord = GeoCoords.WorldJGD2000;
			m_mapBounds = LanvinexMath.GetBounds(4, MapView.ActiveMapView.GetViewBounds());
			this.HomeView.Copy(MapView.ActiveMapView.ViewArea);
			this.HomeView.Time = DateTime.Today;
		}

		public TrackPointsMarker TrackMarker
		{
			get { return m_marker; }
		}

		/// <summary>
		/// Seven attribute fields in the order used by ExtAttrs and by saved files: latitude,
		/// longitude, height, UTC time, local time, satellites and PDOP.
		/// </summary>
		private List<DbfField> MakeDbfFields()
		{
			return
				new List<DbfField>
					(new DbfField[] {
							new DbfField("LATITUDE" , DbfFieldTypes.Character  ,20, 0),
							new DbfField("LONGITUDE", DbfFieldTypes.Character  ,20, 0),
							new DbfField("HEIGHT"   , DbfFieldTypes.Character  ,20, 0),
							new DbfField("UTCTIME"  , DbfFieldTypes.Character  ,20, 0),
							new DbfField("SYSTIME"  , DbfFieldTypes.Character  ,20, 0),
							new DbfField("SATN"     , DbfFieldTypes.Character  , 3, 0),
							new DbfField("PDOP"     , DbfFieldTypes.Character  , 6, 0),
						});
		}

		public override int Open(String filename, MapOpenOptions options)
		{
			// Any previous contents are dropped and a new map is created before the extension is
			// checked, so an unsupported file still leaves the map emptied.
			Close();

			GeoCoord fileCoord = GeoCoords.WorldJGD2000;

			Create(ShapeTypes.Point);
			SetDbfHeader(MakeDbfFields());
			String ext = Path.GetExtension(filename).ToLower();
			if (ext == ".shp") {
				double[] mapBounds = null;
				ShapeFileReader reader = new ShapeFileReader(filename);
				GeoTransrator geoTrn = new GeoTransrator(fileCoord, GIS.SystemCoord);
				if (reader.Header.ShapeType == ShapeTypes.Point) {
					ShpPoint shpPoint = new ShpPoint();
					// Reading stops at the end of the file or at the first point whose X or Y is
					// zero; points after that one are not read.
					while ((reader.ReadEntity(shpPoint) >= 0) &&
							!LanvinexMath.IsZero(shpPoint.X) && !LanvinexMath.IsZero(shpPoint.Y)) {
						double x=0, y=0;
						geoTrn.Convert(shpPoint.X, shpPoint.Y, ref x, ref y);

						// Make Extention Attributes
						GeoPoint aPoint = new GeoPoint();
						aPoint.X = x;
						aPoint.Y = y;
						aPoint.ExtAttrs = new ArrayList();
						aPoint.ExtAttrs.Add(shpPoint.Attrs[0]);//Latitude
						aPoint.ExtAttrs.Add(shpPoint.Attrs[1]);//Longitude

						// Seven attributes means the layout with height. Any other count is read
						// as the layout without height, where date, satellites and PDOP sit at 2,
						// 4 and 5 and height becomes 0.
						if (shpPoint.Attrs.Count == 7) {

							// Make GPS Points
							double  Hi  = Convert.ToDouble((String)shpPoint.Attrs[2]);//Height
							DateTime tmU= Convert.ToDateTime((String)shpPoint.Attrs[3]);//Date
							int     sat = Convert.ToInt32((String)   shpPoint.Attrs[5]);//Satellite number
							double  pdop= Convert.ToDouble((String)shpPoint.Attrs[6]);//Position Dilution Of Precision
							m_marker.GpsPoints.Add(new GpsPoint(x, y, Hi, tmU, sat, pdop));

							aPoint.ExtAttrs.Add(Hi.ToString());
							aPoint.ExtAttrs.Add(tmU.ToString());
							aPoint.ExtAttrs.Add(tmU.ToLocalTime().ToString());
							aPoint.ExtAttrs.Add(sat.ToString());
							aPoint.ExtAttrs.Add(pdop.ToString());

						} else {

							// Make GPS Points
							double  Hi  = 0;
							DateTime tmS= Convert.ToDateTime((String)shpPoint.Attrs[2]);//Date
							int     sat = Convert.ToInt32((String)   shpPoint.Attrs[4]);//Satellite number
							double  pdop= Convert.ToDouble((String)shpPoint.Attrs[5]);//Position Dilution Of Precision
							m_marker.GpsPoints.Add(new GpsPoint(x, y, Hi, tmS, sat, pdop));

							aPoint.ExtAttrs.Add(Hi.ToString());
							aPoint.ExtAttrs.Add(tmS.ToString());
							aPoint.ExtAttrs.Add(tmS.ToLocalTime().ToString());
							aPoint.ExtAttrs.Add(sat.ToString());
							aPoint.ExtAttrs.Add(pdop.ToString());
						}

						// Register map point
						GeoObjID objID = AddGeoObject(aPoint);
						m_pointIndex.Add(objID);

						if (mapBounds == null)
							mapBounds = new Double[] { x, y, x, y };
						else
							mapBounds = LanvinexMath.JoinRect(mapBounds, x, y);
					}
					// When no point was read, the bounds set by Create (the current view) are kept.
					if (mapBounds != null) m_mapBounds = mapBounds;
				}
				else if (reader.Header.ShapeType == ShapeTypes.PointZ) {
					ShpPointZ shpPoint = new ShpPointZ();
					while ((reader.ReadEntity(shpPoint) >= 0) &&
							!LanvinexMath.IsZero(shpPoint.X) && !LanvinexMath.IsZero(shpPoint.Y)) {
						double x=0, y=0;
						geoTrn.Convert(shpPoint.X, shpPoint.Y, ref x, ref y);

						// Make Extention Attributes
						GeoPoint aPoint = new GeoPoint();
						aPoint.X = x;
						aPoint.Y = y;
						aPoint.ExtAttrs = new ArrayList();
						aPoint.ExtAttrs.Add(shpPoint.Attrs[0]);//Latitude
						aPoint.ExtAttrs.Add(shpPoint.Attrs[1]);//Longitude


						// Make GPS Points
						double   Hi  = Convert.ToDouble((String)shpPoint.Attrs[2]);//Height
						// The date attribute is padded to eight digits and the time to six, then
						// joined as yyyy/MM/dd hh:mm:ss; e.g. the time "93005" becomes "093005"
						// and so 09:30:05.
						String dy= ((String)shpPoint.Attrs[5]).PadLeft(8, '0');
						String tmU=((String)shpPoint.Attrs[6]).PadLeft(6, '0');
						String tm =dy.Substring(0,4) + "/" +
								   dy.Substring(4,2) +"/" +
								   dy.Substring(6) +" " +
								   tmU.Substring(0, 2) + ":" +
								   tmU.Substring(2, 2) + ":" +
								   tmU.Substring(4);
						DateTime Tm = Convert.ToDateTime(tm);//Date
						// Satellites and PDOP come from attributes 10 and 16 of the point-Z table.
						int     sat  = Convert.ToInt32((String)   shpPoint.Attrs[10]);//Satellite number
						double  pdop = Convert.ToDouble((String)  shpPoint.Attrs[16]);//Position Dilution Of Precision
							m_marker.GpsPoints.Add(new GpsPoint(x, y, Hi, Tm, sat, pdop));

						aPoint.ExtAttrs.Add(Hi.ToString());
						aPoint.ExtAttrs.Add(Tm.ToString());
						aPoint.ExtAttrs.Add(Tm.ToLocalTime().ToString());
						aPoint.ExtAttrs.Add(sat.ToString());
						aPoint.ExtAttrs.Add(pdop.ToString());

						// Register map point
						GeoObjID objID = AddGeoObject(aPoint);
						m_pointIndex.Add(objID);

						if (mapBounds == null)
							mapBounds = new Double[] { x, y, x, y };
						else
							mapBounds = LanvinexMath.JoinRect(mapBounds, x, y);
					}
					if (mapBounds != null) m_mapBounds = mapBounds;
				}
				reader.Close();

                // A loaded shape file counts as saved, so Save writes nothing until the map is
                // edited.
                MapState.IsEdited  = false;
                MapState.IsNewFile = false;
			}
			else if (ext == ".txt") {
				NMEAFileReader reader = new NMEAFileReader(filename);
				GeoCoord wgs84 = GeoCoords.WGS84;
                // PerseLine returns positions in arc-seconds, so the source system uses seconds as
                // its unit.
                wgs84.Unit = Units.Second;
				GeoTransrator geoTrn = new GeoTransrator(wgs84, GIS.SystemCoord);
				String line = "";
                double[] mapBounds = null;

				double x = 0;
				double y = 0;
				double h = 0;
				double pdop = 0;
				int satN = 0;
				DateTime time = new DateTime();
				while (reader.ReadLine(ref line)) {
					if (reader.PerseLine(line, ref x, ref y, ref h, ref time, ref satN, ref pdop)) {
						// GGA sentences without a usable position come back as 0,0 and are
						// skipped.
						if (x == 0 && y == 0)
							continue;

						double mapx=0, mapy=0;
						geoTrn.Convert(x, y, ref mapx, ref mapy);

						// Make Extention Attributes
						GeoPoint aPoint = new GeoPoint();
						aPoint.X = mapx;
						aPoint.Y = mapy;
						aPoint.ExtAttrs = new ArrayList();
						// Stored latitude and longitude are in degrees, e.g. y = 128407.404
						// seconds gives 35.6687.
						aPoint.ExtAttrs.Add((y/3600).ToString());
						aPoint.ExtAttrs.Add((x/3600).ToString()); 
						aPoint.ExtAttrs.Add(h.ToString()); 
						aPoint.ExtAttrs.Add(time.ToString()); 
						aPoint.ExtAttrs.Add(time.ToLocalTime().ToString()); 
						aPoint.ExtAttrs.Add(satN.ToString());
						aPoint.ExtAttrs.Add(pdop.ToString());
						GeoObjID objID = AddGeoObject(aPoint);
						m_pointIndex.Add(objID);

						m_marker.GpsPoints.Add(new GpsPoint(mapx, mapy, h, time, satN, pdop));

						if (mapBounds == null)
							mapBounds = new Double[] { mapx, mapy, mapx, mapy };
						else
							mapBounds = LanvinexMath.JoinRect(mapBounds, mapx, mapy);
						m_mapBounds = mapBounds;
					}
				}
				reader.Close();

                MapState.IsEdited  = false;
                // An NMEA log counts as new, so the first Save converts it to a shape file.
                MapState.IsNewFile = true;
			}
			else
				return -1;

			// Create Point Marker
			m_marker.UpdateBounds();

			this.Pinned   = GIS.PinnedMaps.Contains(filename);
			this.MapFile  = filename;
			this.MapName  = Path.GetFileNameWithoutExtension(filename);

			GmiFile gmi = new GmiFile(filename);
			if (gmi.HomeView != null) {
				this.HomeView.Copy(gmi.HomeView);
			} else {
				// Without a stored home view, the view is centred on the track bounds at scale
				// 5000.
				this.HomeView.X     = 0.5 * (m_mapBounds[0]+m_mapBounds[2]);
				this.HomeView.Y     = 0.5 * (m_mapBounds[1]+m_mapBounds[3]);
				this.HomeView.Scale = 5000;
			}
			this.HomeView.Time = DateTime.Today;
			// A .gmi file is written only when none exists, and it records WorldJGD2000, the
			// system that Save writes shape coordinates in.
			if (!GmiFile.IsExistGmiFile(filename)) {
				gmi.MapName = Path.GetFileNameWithoutExtension(filename);
				gmi.MapCoord= fileCoord;
				gmi.Intention = ctIntention;
    			gmi.Legend.Copy(this.m_layers.GetLayer(ctLayerID).GetLegendByIndex(0));
				gmi.Save(filename);
			}
			// Clearing transactions keeps the objects added while loading from being undone.
			this.Transactions.Clear();

			return this.MapID;
		}
		public override void Close()
		{
			// Both stores are cleared before the base class releases the geo objects.
			m_marker.GpsPoints.Clear();
			m_pointIndex.Clear();
			base.Close();
		}

		public override void Draw(MapRenderer renderer, Graphics g, double[] drawBounds)
		{
			// Rebuilds GpsPoints from the current geo objects, skipping any ID that yields null.
			if (m_isPointsChanged) {
				m_marker.GpsPoints.Clear();
				foreach (GeoObjID objID in m_pointIndex) {
					GeoPoint aPoint = (GeoPoint)GetGeoObject(objID);

					if (aPoint != null) {
						// Uses the same two attribute layouts as Open: seven attributes, or any
						// other count read as the layout without height.
						if (aPoint.ExtAttrs.Count == 7) {
							// Make GPS Points
							double		Hi  = Convert.ToDouble((String)aPoint.ExtAttrs[2]);//Height
							DateTime	Tm  = Convert.ToDateTime((String)aPoint.ExtAttrs[3]);//Date
							int			sat = Convert.ToInt32((String)   aPoint.ExtAttrs[5]);//Satellite number
							double		pdop= Convert.ToDouble((String)  aPoint.ExtAttrs[6]);//Position Dilution Of Precision
							m_marker.GpsPoints.Add(new GpsPoint(aPoint.X, aPoint.Y, Hi, Tm, sat, pdop));
						} else {
							// Make GPS Points
							double		Hi  = 0;
							DateTime	Tm  = Convert.ToDateTime((String)aPoint.ExtAttrs[2]);//Date
							int			sat = Convert.ToInt32((String)   aPoint.ExtAttrs[4]);//Satellite number
							double		pdop= Convert.ToDouble((String)  aPoint.ExtAttrs[5]);//Position Dilution Of Precision
							m_marker.GpsPoints.Add(new GpsPoint(aPoint.X, aPoint.Y, Hi, Tm, sat, pdop));
						}
					}
				}
				m_isPointsChanged = false;
			}

			// Draw Track Line
			MapRenderer.DrawParams dp = new MapRenderer.DrawParams();
    		// This is the legend for the current scale; if there is none, neither the track nor
    		// its labels are drawn.
    		dp.Legend = m_layers.GetLayer(ctLayerID).GetLegend(renderer.ViewArea.Scale);
			if (dp.Legend == null) return;
			dp.DrawFirst = true;
			// Copies the layer legend into the marker so that legend changes on the layer show up
			// in the track.
			m_marker.Legend.Copy(dp.Legend);
			m_marker.Draw(renderer, g);
			dp.Dispose();

			// Draw Labels
			DrawAttrLabels(renderer, g, drawBounds);
		}

		public override void DrawContentsNode(MapSourceNode node, Graphics g, int top, int width)
		{
			Bitmap icon = Properties.Resources.TrackFile32;
			DrawContentsNode(node, g, top, width, icon);
			icon.Dispose();
		}
		#endregion

		#region 逆変換
        protected override void UndoTransaction(GeoTransaction tr)
        {
			// Undo and redo change the geo objects, so GpsPoints must be rebuilt on the next Draw.
			m_isPointsChanged = true;
            base.UndoTransaction(tr);
        }
        protected override void RedoTransaction(GeoTransaction tr)
        {
			m_isPointsChanged = true;
            base.RedoTransaction(tr);
        }
		#endregion

		#region 変更関数
		public override void EditEntity()
		{
			// Editing goes through a track-specific handler installed on the active view.
			MapView.ActiveMapView.EventHandler = new Commands.Edit.EditTrackOperationHandler();
		}

		public override void DeleteEntity()
		{
			m_isPointsChanged = true;
			base.DeleteEntity();
		}

		#endregion

		#region 保存と開放
        public override int Save(String filename)
        {
			// e.g. "track.shp" becomes "track.tmp.shp", so the target is replaced only after the
			// write finishes.
			String tmpFilename = Path.ChangeExtension(filename, ".tmp.shp");

			// A loaded file that has not changed is not rewritten, and 0 is returned.
			if (MapState.IsEdited || MapState.IsNewFile) {
				// Save edited this map.
				ShapeFileWriter writer = new ShapeFileWriter(tmpFilename);
				writer.Header.ShapeType = ShapeTypes.Point;
				writer.DbfHeader.Fields.AddRange(MakeDbfFields());
				writer.DbfHeader.RecordCount = 0;

				if (m_marker != null) {
					GeoTransrator wjgdTrn = new GeoTransrator(GIS.SystemCoord, GeoCoords.WorldJGD2000);
					GeoTransrator wgsTrn  = new GeoTransrator(GIS.SystemCoord, GeoCoords.WGS84);
					double x = 0;
            		double y = 0;
					ShpPoint	shpPoint = new ShpPoint();
					shpPoint.Attrs = new ArrayList();
					GeoObjTypes objType = ShapeEntity.CnvShapeTypeToObjType(ShapeTypes.Point);
					// Writes from the marker's GpsPoints, which reflect geo object edits once Draw
					// has rebuilt them. Shape X and Y are in WorldJGD2000, while the latitude and
					// longitude attributes come from a separate WGS84 conversion.
					foreach (GpsPoint gpsPoint in m_marker.GpsPoints) {
						wjgdTrn.Convert(gpsPoint.X, gpsPoint.Y, ref x, ref y);
            			shpPoint.X = x;
            			shpPoint.Y = y;
						wgsTrn.Convert(gpsPoint.X, gpsPoint.Y, ref x, ref y);
            			// One ShpPoint is reused, so its attributes are cleared for every point.
            			shpPoint.Attrs.Clear();
            			shpPoint.Attrs.Add(y.ToString());
            			shpPoint.Attrs.Add(x.ToString());
            			shpPoint.Attrs.Add(gpsPoint.H.ToString());
						shpPoint.Attrs.Add(gpsPoint.UtcTime.ToString());
						shpPoint.Attrs.Add(gpsPoint.SysTime.ToString());
						shpPoint.Attrs.Add(gpsPoint.SatN.ToString());
						shpPoint.Attrs.Add(gpsPoint.PDOP.ToString());
						writer.WriteEntity(shpPoint);
					}
				}
				writer.Close();

				// Close releases the current contents before the rename and reopen; the return
				// value is Open's map ID, or -1.
				Close();

				// Replace temporary map file to objective map file.
				ShapeFileReader.RenameShpFile(tmpFilename, filename);

				MapOpenOptions mapOption = new MapOpenOptions();
				mapOption.UseGIC  = true;		// To load gpf file
				return Open(filename, mapOption);
			} else
				return 0;
        }
		#endregion

		#region 項目操作関数
		public override GeoObjID AddGeoObject(GeoObject geoObject)
		{
			// Any change to the objects marks GpsPoints for rebuilding in Draw.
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

		#region Map event functions

        public override void OnCurrentMap()
        {
			MapView mapView = MapView.ActiveMapView;
			Control ctrl = new StdCtrls.GpsTimeTracker();
			((StdCtrls.GpsTimeTracker)ctrl).Map = this;
			ctrl.Dock = DockStyle.Bottom;
			mapView.Controls.Add(ctrl);
			// Index 0 puts the tracker at the front of the view's control order.
			mapView.Controls.SetChildIndex(ctrl, 0);
        }

        public override void OnBackgroundMap()
        {
			MapView mapView = MapView.ActiveMapView;
	        foreach (Control ctrl in mapView.Controls) {
	        	// Only the first GpsTimeTracker found is removed and disposed.
	        	if (ctrl is StdCtrls.GpsTimeTracker) {
	        		mapView.Controls.Remove(ctrl);
	        		ctrl.Dispose();
					break;
				}
			}
        }
		
		/// <summary>
		/// Finds the position at local time tm by linear interpolation between the two points
		/// around it, using the half-open interval [p0, p1). Points must be in increasing time
		/// order, and a time before the first point, or at or after the last, returns false.
		/// </summary>
		public bool GetPositionFromTime(DateTime tm, ref double x, ref double y)
		{
			if (m_marker == null) return false;
			if (m_marker.GpsPoints.Count <= 1) return false;

			for (int i=1; i<m_marker.GpsPoints.Count; i++) {
				GpsPoint p0 = m_marker.GpsPoints[i-1];
				GpsPoint p1 = m_marker.GpsPoints[i  ];
				if (tm.Ticks >= p0.SysTime.Ticks && tm.Ticks < p1.SysTime.Ticks) {
					double sa = (double)(p1.SysTime.Ticks - p0.SysTime.Ticks);
					if (sa == 0) {
						x = p0.X;
						y = p0.Y;
					} else {
						// e.g. with p0 at 10:00:00 and X 0, and p1 at 10:00:10 and X 100, tm
						// 10:00:04 gives rt 0.4 and X 40.
						double sb = (double)(tm.Ticks - p0.SysTime.Ticks);
						double rt = sb / sa;
						x = p0.X + rt * (p1.X - p0.X);
						y = p0.Y + rt * (p1.Y - p0.Y);
					}
					return true;
				}
			}
			return false;
		}
		#endregion
	}

}
