/*
 * Presents one or more raster images as a single map source with one layer and one shared image
 * legend, and keeps every image's extent in system coordinates so drawing and searching can test
 * it cheaply. Open sorts its input: a .gic or .gi4 name or an .xml list goes to direct loading. A
 * plain image is georeferenced from options, a stored multi-open choice or a wizard dialog, passed
 * to GeoBigImageEx.PrepareImages and then loaded by OpenImage. OpenImage and OpenFolder append
 * ImageInfo entries and grow m_mapBounds and HomeView from them; the first entry also sets the map
 * file, name and pin state. An image's position in m_imageInfos is its object index in every
 * GeoObjID that Search, GetGeoObject and DeleteGeoObject use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;
using AlnoRex;
using AlnoRex.Coordinate;
using AlnoRex.StdCtrls;

namespace AlnoRex
{
	public class ImgMapSource : MapSource
	{
		/// <summary>
		/// Compares without regard to case against imgExts, so ".PNG" matches ".png". The argument
		/// needs the leading dot that Path.GetExtension returns, since "png" alone matches nothing.
		/// </summary>
		public static bool IsImageFileExt( string ext )
		{
			ext = ext.ToLower();
			foreach( string _ext in imgExts ) {
				if( ext == _ext ) return true;
			}
			return false;
		}

		/// <summary>
		/// Besides common raster formats this also accepts .gic and .gi4, the companion-file
		/// extensions that Open and ImageInfo look for next to an image.
		/// </summary>
		private static string[] imgExts = {".jpg", ".bmp", ".tif", ".png", ".gif", ".gic", ".gi4"};

		/// <summary>
		/// The only layer this source creates; the constructor registers it and every contents node
		/// points at it.
		/// </summary>
		private const int ctLayerID = 1;

		/// <summary>
		/// Holds one loaded image together with its coordinate converter and its extent in system
		/// coordinates, which Draw and SearchRect test against.
		/// </summary>
		private class ImageInfo
		{
			public string FileName = "";
			public GeoBigImageEx Image = null;
			public GeoTransrator CoordTrans = null;
			/// <summary>
			/// Extent as xs, ys, xe, ye, the order used throughout this class, e.g. a centre is
			/// taken as ((0)+(2))/2, ((1)+(3))/2.
			/// </summary>
			public double[] SysBounds = new double[4];

			/// <summary>
			/// Takes the extent from the image's own Bounds, copying the four values one by one
			/// into this object's own array.
			/// </summary>
			public ImageInfo( string filename )
			{
				FileName = filename;
				Image = new GeoBigImageEx( filename );
				CoordTrans = new GeoTransrator( Image.MapCoord, GIS.SystemCoord );
				CoordTrans.AxisSwap = Image.MapCoord.IsAxisSwap;
				double[] sysBounds = Image.Bounds;
				SysBounds[0] = sysBounds[0];
				SysBounds[1] = sysBounds[1];
				SysBounds[2] = sysBounds[2];
				SysBounds[3] = sysBounds[3];
			}

			/// <summary>
			/// Used for entries from an XML list, where the coordinate system and extent come from
			/// the list instead of the image. All four corners are converted, and each edge of
			/// SysBounds takes the extreme of the two converted corners lying on that edge.
			/// </summary>
			public ImageInfo( string filename, GeoCoord mapCoord, double[] bounds )
			{
				FileName = filename;
				Image = new GeoBigImageEx( filename );
				CoordTrans = new GeoTransrator( mapCoord, GIS.SystemCoord );
				CoordTrans.AxisSwap = mapCoord.IsAxisSwap;
				double xs = 0;
				double ys = 0;
				double xsys = 0;
				double ysys = 0;
				double xe = 0;
				double ye = 0;
				double xeys = 0;
				double yeys = 0;
				// Converts the corners (xs,ys), (xe,ys), (xe,ye) and (xs,ye) in turn.
				CoordTrans.Convert( bounds[0], bounds[1], ref xs, ref ys );
				CoordTrans.Convert( bounds[2], bounds[1], ref xsys, ref ysys );
				CoordTrans.Convert( bounds[2], bounds[3], ref xe, ref ye );
				CoordTrans.Convert( bounds[0], bounds[3], ref xeys, ref yeys );
				// Example: if the left corners convert to x values 10 and 12, SysBounds[0] becomes
				// 10; the right edge likewise takes the larger x of its two corners.
				SysBounds[0] = Math.Min(xs, xeys); SysBounds[1] = Math.Min(ys, ysys);
				SysBounds[2] = Math.Max(xsys, xe); SysBounds[3] = Math.Max(yeys, ye);
			}

			public bool IsExistImageFile
			{
				get {
					return File.Exists(FileName);
				}
			}

			/// <summary>
			/// A .gi4 companion wins over .gic. A .gic is ignored when the image name contains
			/// "LV1." or "LV2.", the same rule Open applies.
			/// </summary>
			public bool IsExistCashFile
			{
				get {
					if( File.Exists(FileName + ".gi4") ) return true;
					else if( File.Exists(FileName + ".gic") && !FileName.Contains("LV1.") && !FileName.Contains("LV2.") ) return true;
					else return false;
				}
			}

			/// <summary>
			/// Returns the path that IsExistCashFile would accept, with the same precedence, or an
			/// empty string when neither companion qualifies.
			/// </summary>
			public string CashFile
			{
				get {
					if( File.Exists(FileName + ".gi4") ) return FileName + ".gi4";
					else if( File.Exists(FileName + ".gic") && !FileName.Contains("LV1.") && !FileName.Contains("LV2.") ) return FileName + ".gic";
					else return "";
				}
			}

			/// <summary>
			/// Only drops the image reference; FileName and SysBounds stay as they were.
			/// </summary>
			public void Dispose()
			{
				Image = null;
			}
		}

		private ArrayList m_searchBuffer = new ArrayList();

		/// <summary>
		/// Loaded images in open order. An entry's position is the Index of its GeoObjID, so
		/// removing an entry shifts the index of every later one.
		/// </summary>
		private List<ImageInfo> m_imageInfos = new List<ImageInfo>();

		/// <summary>
		/// Single legend shared by every image. It is attached to the constructor's layer, filled
		/// from a .gmi file on the first OpenImage, and read by Draw for its scale limits.
		/// </summary>
		private GeoLegend m_legend = null;
		private Color m_transparentColor = Color.Wheat;

		/// <summary>
		/// Starts in the system coordinate system with one image layer named by the UI language,
		/// and makes that layer current.
		/// </summary>
		public ImgMapSource()
		{
			MapCoord = GIS.SystemCoord;
			bool isLangJp = GIS.IsLangJp;
			GeoLayer layer = new GeoLayer();
			layer.ID = ctLayerID;
			layer.Name = isLangJp ? "新規" : "NewFile";
			m_legend = new GeoLegend(GeoObjTypes.Image);
			layer.Legends.Add(m_legend);
			m_layers.AddLayer(layer);
			CurrentLayerIDs.Add(ctLayerID);
		}

		public Color TransparentColor
		{
			get {
				return m_transparentColor;
			}
			set {
				m_transparentColor = value;
			}
		}

		/// <summary>
		/// Returns MapID on success and -1 when the file is rejected, the wizard is cancelled or no
		/// georeferencing can be worked out. The option checks run in order, so a later matching
		/// block overrides an earlier one: a stored multi-open choice beats UseSpecifiedCoord. With
		/// MultiMapOpening set, the wizard's answer is written into options, and the
		/// UseSpecifiedPoints, UseNumMapInfo and UseNoInfo branches clear it again after use.
		/// </summary>
		public override int Open( string filename, MapOpenOptions options )
		{
			string ext = Path.GetExtension(filename).ToLower();

			if( ext == ".gic" || ext == ".gi4" ) { // for compatible, → に統一
				// 後の判断（LV1) を通過してしまうため
				if( filename.Contains("LV1.") || filename.Contains("LV2.") ) return -1;
				// Strips the extension so OpenImage receives the base image path, e.g. "a.tif.gi4"
				// becomes "a.tif".
				return OpenImage( filename.Replace(ext, "") );
			}
			if( ext == ".xml" ) return OpenFolder( filename );


			// gicFile ends up as the .gi4 companion, else an accepted .gic, else empty, by the
			// same rule as ImageInfo.IsExistCashFile.
			GeoCoord mapCoord = null;
			string gicFile = "";
			if( File.Exists(filename + ".gi4") ) gicFile = filename + ".gi4";
			else if( File.Exists(filename + ".gic") && !filename.Contains("LV1.") && !filename.Contains("LV2.") ) gicFile = filename + ".gic";
			AlnoRex.StdCtrls.ImportImageWizardForm.ImageImportStyles importStyle = AlnoRex.StdCtrls.ImportImageWizardForm.ImageImportStyles.UseNoInfo;
			double[] points = null;
			Rectangle imgArea = new Rectangle();

				// With UseGIC and an existing companion file, the image is loaded at once with no
				// georeferencing step; an empty gicFile never exists.
				if( options != null && options.UseGIC && File.Exists( gicFile ) )
				{
					return OpenImage( filename );
				}

				if( options != null && options.UseSpecifiedCoord && options.CornerCoords == null ) {
					mapCoord = options.MapCoord;
					importStyle = AlnoRex.StdCtrls.ImportImageWizardForm.ImageImportStyles.UseGeoTiffInfo;
				}
				if( options != null && options.UseSpecifiedCoord && options.CornerCoords != null ) {
					mapCoord = options.MapCoord;
					importStyle = AlnoRex.StdCtrls.ImportImageWizardForm.ImageImportStyles.UseSpecifiedPoints;
					points = options.CornerCoords;
				}
				if( options != null && options.MultiMapOpening && options.MultiMapOpenCoord != null ) {
					mapCoord = options.MultiMapOpenCoord;
					importStyle = (ImportImageWizardForm.ImageImportStyles)options.MultiMapOpenStyle;
				}
				// Nothing has been decided yet, so the user chooses in the wizard, and cancelling
				// aborts with -1. The clip rectangle it returns is used only by the UseNumMapInfo
				// branch.
				if( importStyle == ImportImageWizardForm.ImageImportStyles.UseNoInfo ) {
					ImportImageWizardForm frm = new ImportImageWizardForm( filename );
					if( frm.ShowDialog() != System.Windows.Forms.DialogResult.OK ) {
						frm.Dispose();
						return -1;
					}
					mapCoord = frm.SelectedCoord;
					importStyle = frm.SelectedImportStyle;
					points = frm.SpecifiedPoints;
					imgArea = frm.NumImageClipBounds;
					frm.Dispose();
					if( options != null && options.MultiMapOpening ) {
						options.MultiMapOpenCoord = mapCoord;
						options.MultiMapOpenStyle = (int)importStyle;
					}
				}
				// UseGIC chosen in the wizard needs an existing companion file; without one the
				// open fails.
				if( importStyle == ImportImageWizardForm.ImageImportStyles.UseGIC ) {
					if( gicFile == "" ) return -1;
					else return OpenImage( filename );
				}
				// Corner points arrive in mapCoord and are converted in place into this source's
				// MapCoord before PrepareImages; points.Length/2 is the number of x,y pairs.
				if( importStyle == ImportImageWizardForm.ImageImportStyles.UseSpecifiedPoints ) {
					GeoBigImageEx g = new GeoBigImageEx();
					GeoTransrator trans = new GeoTransrator(mapCoord, MapCoord);
					trans.AxisSwap = mapCoord.IsAxisSwap;
					trans.Convert(points.Length/2, points);
					g.PrepareImages( filename, null, points, MapCoord, null );
					if( options != null ) {
						options.MultiMapOpenCoord = null;
						options.MultiMapOpenStyle = (int)AlnoRex.StdCtrls.ImportImageWizardForm.ImageImportStyles.UseNoInfo;
					}
					return OpenImage( filename );
				}
				// Loads a copy of the image and may cut off its margin. Any cut is saved as a TIFF
				// next to the source, and the resulting file is georeferenced with the wizard's
				// points.
				if( importStyle == ImportImageWizardForm.ImageImportStyles.UseNumMapInfo ) {
					//	NumMapInfo
					FileStream fs = File.OpenRead( filename );
					Bitmap bmp1;
					// Copying into a new Bitmap detaches the pixels from the stream, so the stream
					// can be closed right after.
					using( Image src = Image.FromStream( fs, true ) ) bmp1 = new Bitmap( src );
					fs.Close();
					// A wizard clip rectangle takes precedence over automatic detection. Drawing
					// at (-X,-Y) into a Width by Height bitmap keeps only that rectangle, e.g.
					// X=50 moves source column 50 to column 0.
					if( imgArea.Width != 0 && imgArea.Height != 0 ) {
						Bitmap bmp2 = new Bitmap( imgArea.Width, imgArea.Height );
						Graphics g = Graphics.FromImage(bmp2);
						g.DrawImage( bmp1, -imgArea.X, -imgArea.Y, bmp1.Width, bmp1.Height );
						g.Dispose();
						string clipExt = Path.GetExtension(filename);
						// The clipped copy gets "Clip" before its extension, e.g. "sheet.tif"
						// becomes "sheetClip.tif", and that new file is the one prepared and
						// opened. It is always written in TIFF format, whatever the extension.
						filename = filename.Replace( clipExt, "Clip" + clipExt );
						bmp2.Save( filename, ImageFormat.Tiff );
						bmp2.Dispose();
					} else {
						//	Auto Clip Mode
						ArrayList whites = new ArrayList();
						whites.Add( Color.White.ToArgb() );
						whites.Add( Color.Black.ToArgb() );
						int xs = 0;
						int ys = 0;
						int xe = bmp1.Width - 1;
						int ye = bmp1.Height - 1;
						// The scan starts 72 pixels in on the diagonal and looks at the current
						// pixel, its right neighbour, the one below and the diagonal one. Margin
						// on the diagonal steps inward. A margin pixel with both side neighbours
						// margin, or with neither, steps once more diagonally and stops. Margin
						// only to the right moves one pixel left, and margin only below moves one
						// pixel up.
						if( whites.Contains(bmp1.GetPixel(xs,ys).ToArgb()) ) {
							int sft = 72;
							xs = sft;
							ys = sft;
							while( true ) {
								bool xt = whites.Contains(bmp1.GetPixel(xs,ys).ToArgb());
								bool xn = whites.Contains(bmp1.GetPixel(xs+1,ys).ToArgb());
								bool yt = whites.Contains(bmp1.GetPixel(xs,ys+1).ToArgb());
								bool yo = whites.Contains(bmp1.GetPixel(xs+1,ys+1).ToArgb());
								if( yo ) {
									xs++;
									ys++;
									continue;	//while(true)
								} else if( xt && !yo ) {
									if( xn && yt ) {
										// maybe clip area corner
										xs++;
										ys++;
										break;
									} else if( xn && !yt ) {
										xs--;
									} else if( !xn && yt ) {
										ys--;
									} else {
										xs++;
										ys++;
										break;
									}
								} else {
									// Inside the map already: back along the diagonal to the margin.
									xs--;
									ys--;
								}
							}
						}
						// Mirror of the top-left scan from the bottom-right corner, moving toward
						// the origin.
						if( whites.Contains(bmp1.GetPixel(xe,ye).ToArgb()) ) {
							int sft = 72;
							xe = bmp1.Width - sft;
							ye = bmp1.Height - sft;
							while( true ) {
								bool xt = whites.Contains(bmp1.GetPixel(xe,ye).ToArgb());
								bool xn = whites.Contains(bmp1.GetPixel(xe-1,ye).ToArgb());
								bool yt = whites.Contains(bmp1.GetPixel(xe,ye-1).ToArgb());
								bool yo = whites.Contains(bmp1.GetPixel(xe-1,ye-1).ToArgb());
								if( yo ) {
									xe--;
									ye--;
									continue;	//while(true)
								} else if( xt && !yo ) {
									if( xn && yt ) {
										xe--;
										ye--;
										break;
									} else if( xn && !yt ) {
										xe++;
									} else if( !xn && yt ) {
										ye++;
									} else {
										xe--;
										ye--;
										break;
									}
								} else {
									xe++;
									ye++;
								}
							}
						}
						// A cut is made only when either scan moved a corner. The cut is xe-xs by
						// ye-ys, e.g. xs=80 and xe=920 give 840 columns, so column xe itself is
						// not included.
						if( xs != 0 || ys != 0 || xe != bmp1.Width-1 || ye != bmp1.Height-1 ) {
							Bitmap bmp2 = new Bitmap(xe-xs, ye-ys);
							Graphics g = Graphics.FromImage(bmp2);
							g.DrawImage( bmp1, -xs, -ys, bmp1.Width, bmp1.Height );
							g.Dispose();
							string clipExt = Path.GetExtension(filename);
							filename = filename.Replace( clipExt, "Clip" + clipExt );
							bmp2.Save( filename, ImageFormat.Tiff );
							bmp2.Dispose();
						}
					}
					bmp1.Dispose();
					GeoBigImageEx g1 = new GeoBigImageEx();
					GeoTransrator trans = new GeoTransrator(mapCoord, MapCoord);
					// Unlike the UseSpecifiedPoints branch, the converter here is set to swap axes
					// instead of following mapCoord.IsAxisSwap.
					trans.AxisSwap = true;
					trans.Convert(points.Length/2, points);
					g1.PrepareImages( filename, null, points, MapCoord, null );
					if( options != null ) {
						options.MultiMapOpenCoord = null;
						options.MultiMapOpenStyle = (int)AlnoRex.StdCtrls.ImportImageWizardForm.ImageImportStyles.UseNoInfo;
					}
					return OpenImage( filename );
				}

				//	GeoTiffInfo
				if( importStyle == ImportImageWizardForm.ImageImportStyles.UseGeoTiffInfo) {
					// Builds four corners from a world file that gives six values. world[0] and
					// world[3] are multiplied by the pixel width and height and added to the
					// origin world[4], world[5]. Example: world[0]=0.5 and width 2000 give widt
					// 1000, so the corners run (x0,y0), (x0+1000,y0), (x0+1000,y0+hite),
					// (x0,y0+hite).
					points = new double[8];
					double[] world = GeoBigImageEx.LoadWorldFileForImg( filename );
					if( world != null && world.Length == 6 ) {
						Image img = Image.FromFile(filename);
						double widt = world[0] * img.Width;
						double hite = world[3] * img.Height;
						points[0] = world[4];
						points[1] = world[5];
						points[2] = points[0] + widt;
						points[3] = points[1];
						points[4] = points[0] + widt;
						points[5] = points[1] + hite;
						points[6] = points[0];
						points[7] = points[1] + hite;
						img.Dispose();
					} else {
						// The open fails when the GeoTIFF tags can't be read.
						short index = 0;
						// The file name is passed as bytes in the localizer's current encoding.
						// points is handed to the call and used below only if it reports success.
						byte[] fname = GIS.Localizer.CurrentEncoding.GetBytes(filename);
						bool succeeded = GeoBigImageEx.GetGeoTiffFrame( fname, ref index, points );
						if ( !succeeded ) return -1;
					}
					GeoBigImageEx g1 = new GeoBigImageEx();
					GeoTransrator trans = new GeoTransrator(mapCoord, MapCoord);
					trans.AxisSwap = true;
					trans.Convert(points.Length/2, points);
					g1.PrepareImages( filename, null, points, MapCoord, null );
					return OpenImage( filename );
				}

				//	No map info in the file
				if ( importStyle == ImportImageWizardForm.ImageImportStyles.UseNoInfo ) {
					// Without georeferencing, the image gets a width of 1000 map units with its
					// aspect ratio kept, e.g. 4000 by 3000 pixels gives h = 750, centred on the
					// active view. If the image can't be loaded, only a .tif is retried through
					// GetSizeOfLargeTiff; anything else leaves w at 0 and fails with -1.
					double w = 0;
					double h = 0;
					try {
						Image img = Image.FromFile(filename);
						w = 1000;
						h = w * img.Height / img.Width;
						img.Dispose();
					} catch {
						//	Error at Compress(LZW) Tiff
						if( Path.GetExtension(filename).ToLower() == ".tif" ) {
							Size imgSize = GeoBigImageEx.GetSizeOfLargeTiff(filename);
							w = 1000;
							h = w * imgSize.Height / imgSize.Width;
						}
					}
					if ( w == 0 ) return -1;
					double x0 = MapView.ActiveMapView.ViewArea.X;
					double y0 = MapView.ActiveMapView.ViewArea.Y;
					points = new double[8];
					// Corners run top-left, top-right, bottom-right, bottom-left, with y0 + h/2 as
					// the upper edge.
					points[0] = x0 - w/2;	points[1] = y0 + h/2;
					points[2] = x0 + w/2;	points[3] = y0 + h/2;
					points[4] = x0 + w/2;	points[5] = y0 - h/2;
					points[6] = x0 - w/2;	points[7] = y0 - h/2;
					GeoBigImageEx g1 = new GeoBigImageEx();
					g1.PrepareImages( filename, null, points, MapCoord, null );
					if( options != null ) {
						options.MultiMapOpenCoord = null;
						options.MultiMapOpenStyle = (int)AlnoRex.StdCtrls.ImportImageWizardForm.ImageImportStyles.UseNoInfo;
					}
					return OpenImage( filename );
				}

			// Reached only when the chosen style matches none of the branches above.
			return -1;
		}

		/// <summary>
		/// Reads an XML list and adds each Map element whose type is "image", in any case, as an
		/// ImageInfo. Its path is relative to the XML file's folder, and its extent comes from the
		/// xs, ys, xe, ye attributes in the coord/unit system. Any exception, such as a missing
		/// attribute or an unparsable number, returns -1, and entries added before the failure stay
		/// in m_imageInfos.
		/// </summary>
		private int OpenFolder( string filename )
		{
			try {
				XmlDocument doc = new XmlDocument();
				XmlTextReader tr = new XmlTextReader( filename );
				// With no resolver, external resources referenced by the document are not fetched
				// while loading.
				tr.XmlResolver = null;
				doc.Load( tr );
				tr.Close();
				XmlNodeList mapInfos = doc.GetElementsByTagName( "Map" );
				string folder = Path.GetDirectoryName( filename );
				foreach( XmlNode xnode in mapInfos ) {
					string type = xnode.Attributes["type"].Value;
					if( type.ToLower() != "image" ) continue;

					string mapfile = folder + "\\" + xnode.Attributes["path"].Value;
					GeoCoord gc = GeoCoord.FromStringOldVer( xnode.Attributes["coord"].Value, xnode.Attributes["unit"].Value );
					double[] bounds = new double[4];
					// The XML bounds are stored as xs,ys,xe,ye, the order ImageInfo expects.
					bounds[0] = Convert.ToDouble( xnode.Attributes["xs"].Value );
					bounds[1] = Convert.ToDouble( xnode.Attributes["ys"].Value );
					bounds[2] = Convert.ToDouble( xnode.Attributes["xe"].Value );
					bounds[3] = Convert.ToDouble( xnode.Attributes["ye"].Value );

					ImageInfo subMap = new ImageInfo(mapfile, gc, bounds);

					// The first entry sets the map file and name from the XML file itself and
					// checks that file's pin state; later entries only widen m_mapBounds.
					if( m_imageInfos.Count == 0 ) {
						Pinned = GIS.PinnedMaps.Contains( filename );

						MapFile = filename;
						MapName = Path.GetFileNameWithoutExtension(filename);	//	.gmi ok
						m_mapBounds = subMap.SysBounds;
						HomeView.X = (m_mapBounds[0] + m_mapBounds[2])/2;
						HomeView.Y = (m_mapBounds[1] + m_mapBounds[3])/2;
					} else {
						m_mapBounds = LanvinexMath.JoinRect(m_mapBounds, subMap.SysBounds);
					}
					m_imageInfos.Add(subMap);
				}
				// After all entries, the home view is recentred on the combined extent, with a
				// fixed scale of 5000 and today's date.
				HomeView.X = 0.5 * (m_mapBounds[0] + m_mapBounds[2]);
				HomeView.Y = 0.5 * (m_mapBounds[1] + m_mapBounds[3]);
				HomeView.Scale = 5000;
				HomeView.Time = DateTime.Today;
				return MapID;
			} catch( Exception e ){
				string es = e.ToString();
				return -1;
			}
		}

		/// <summary>
		/// Loads one image and merges it into the map. The first image also sets the map file, name
		/// and pin state, and copies the legend from a .gmi file when one exists for it. Later
		/// images only enlarge m_mapBounds. Returns MapID.
		/// </summary>
		private int OpenImage( string filename )
		{
			ImageInfo subMap = new ImageInfo(filename);
			if( m_imageInfos.Count == 0 ) {
				Pinned = GIS.PinnedMaps.Contains( filename );
				MapFile = filename;
				MapName = Path.GetFileNameWithoutExtension(filename);	//	.gmi ok
				m_mapBounds = subMap.SysBounds;
				HomeView.X = (m_mapBounds[0] + m_mapBounds[2])/2;
				HomeView.Y = (m_mapBounds[1] + m_mapBounds[3])/2;
				if( GmiFile.IsExistGmiFile(filename) ) {
					GmiFile gmi = new GmiFile(MapFile);
					if( gmi.Legend != null ) m_legend.Copy(gmi.Legend);
				}
			} else {
				m_mapBounds = LanvinexMath.JoinRect(m_mapBounds, subMap.SysBounds);
			}
			m_imageInfos.Add(subMap);

			// Recentres on the union, e.g. bounds 0..100 by 0..50 give a home centre of (50, 25).
			HomeView.X = 0.5 * (m_mapBounds[0] + m_mapBounds[2]);
			HomeView.Y = 0.5 * (m_mapBounds[1] + m_mapBounds[3]);
			HomeView.Scale = 5000;
			HomeView.Time = DateTime.Today;
			return MapID;
		}

		/// <summary>
		/// Writes this map's Pinned flag back to GIS.PinnedMaps, adding MapFile only when it is
		/// missing and removing it only when it is present, then releases every image.
		/// </summary>
		public override void Close()
		{
			if( Pinned && !GIS.PinnedMaps.Contains( MapFile ) ) {
				GIS.PinnedMaps.Add(MapFile);
			} else if( !Pinned && GIS.PinnedMaps.Contains( MapFile ) ) {
				GIS.PinnedMaps.Remove(MapFile);
			}
			foreach( ImageInfo info in m_imageInfos ) info.Dispose();
			m_imageInfos.Clear();
		}

		/// <summary>
		/// A scale limit of 0 is off. Otherwise drawing is skipped at or below MaxScale and above
		/// MinScale, e.g. MaxScale 1000 and MinScale 50000 draw only for 1000 &lt; scale ≤ 50000.
		/// Each image whose SysBounds meets drawBounds is drawn as a fresh GeoImage built from its
		/// file name and Image.MapArea.
		/// </summary>
		public override void Draw( MapRenderer renderer, Graphics g, double[] drawBounds )
		{
			double scale = renderer.ViewArea.Scale;
			if( m_legend.MaxScale != 0 && scale <= m_legend.MaxScale ) return;
			if( m_legend.MinScale != 0 && scale > m_legend.MinScale ) return;

			MapRenderer.DrawParams param = new MapRenderer.DrawParams();
			param.Legend = m_legend;
			param.DrawFirst = true;
			foreach( ImageInfo imgInfo in m_imageInfos ) {
				if( LanvinexMath.HitTest(drawBounds, imgInfo.SysBounds) ) {
					double[] bounds = imgInfo.Image.MapArea;
					GeoImage geoImage = new GeoImage();
					geoImage.Visible = true;
					geoImage.Contents = imgInfo.FileName;
					geoImage.SetPoints(bounds.Length/2, bounds);
					renderer.DrawGeoObject(param, geoImage);
				}
			}
			param.Dispose();
		}

		/// <summary>
		/// Writes the home view, coordinate system and legend into the .gmi file for MapFile; an
		/// empty MapName leaves gmi.MapName unset.
		/// </summary>
		public override void SaveLegend()
		{
			GmiFile gmi = new GmiFile(MapFile);
			if( HomeView != null ) gmi.HomeView = HomeView.Clone();
			if( MapName != "" ) gmi.MapName = MapName;
			gmi.MapCoord = MapCoord;
			gmi.Legend.Copy(m_legend);
			gmi.Save(MapFile);
		}

		/// <summary>
		/// Reopens every image through Open with UseGIC off, so each goes through georeferencing
		/// again, possibly with the wizard. An image file that is gone but has a companion is
		/// reopened by the companion's path, which Open strips back to the base name. Returns true
		/// whatever Open returns.
		/// </summary>
		public override bool ChangeMapCoord()
		{
			ArrayList imgfiles = new ArrayList();
			foreach( ImageInfo info in m_imageInfos ) {
				if( !info.IsExistImageFile && info.IsExistCashFile ) imgfiles.Add(info.CashFile);
				else imgfiles.Add(info.FileName);
				info.Dispose();
			}
			m_imageInfos.Clear();
			MapOpenOptions op = new MapOpenOptions();
			op.UseGIC = false;
			foreach( string imgfile in imgfiles ) {
				Open(imgfile, op);
			}
			return true;
		}

		public override MapSourceNode CreateContentsNode()
		{
			MapSourceNode node = new MapSourceNode();
			node.Checked = true;
			node.MapID = MapID;
			node.LayerID = ctLayerID;
			node.Text = MapName;
			return node;
		}

		public override void DrawContentsNode( MapSourceNode node, Graphics g, int top, int width )
		{
			node.Bounds.X = 0;
			node.Bounds.Y = top;
			node.Bounds.Width = width;
			node.Bounds.Height = MapSourceNode.DefaultNodeHeight;
			Bitmap btm0 = AlnoRex.Properties.Resources.ImgFile32;
			Bitmap btm1 = AlnoRex.Properties.Resources.ImageLegend16;
			node.DrawNode(g, btm0, btm1);
			btm0.Dispose();
			btm1.Dispose();
		}

		public override void OnContentsMouseClick( MapSourceNode node, System.Windows.Forms.MouseEventArgs e )
		{}

		public override void OnContentsMouseDoubleClick( MapSourceNode node, System.Windows.Forms.MouseEventArgs e )
		{}

		/// <summary>
		/// Each condition type first picks candidates by bounding box through SearchRect, or takes
		/// all of them through SearchAll. It then drops null or deleted objects and, when a time is
		/// set, objects outside the time window. Returns the count in Results, which includes
		/// anything already there, or -1 for an unknown condition type.
		/// </summary>
		public override int Search(GeoSearchCondition condition)
		{
			if( condition is GeoSearchPoint ) {
				GeoSearchPoint sp = (GeoSearchPoint)condition;
				// A band of 0 or less becomes 1, e.g. X=100 searches x from 99 to 101.
				double band = ( sp.Band <= 0 ) ? 1 : sp.Band;
				double xs = sp.X-band;
				double xe = sp.X+band;
				double ys = sp.Y-band;
				double ye = sp.Y+band;
				double[] bounds = {xs, ys, xe, ye};

				// dist < 0 means nothing found yet; only the single nearest image is added.
				double dist = -1;
				GeoObjID resID = null;

				bool useTime = (sp.Time != GeoSearchCondition.PermTime);
				long sTime = useTime ? TimeUtil.TimeToTick(sp.Time) : 0;
				long eTime = useTime ? TimeUtil.TimeToTick(sp.Time + sp.TimeSpan) : 0;

				ArrayList res = new ArrayList();
				SearchRect(bounds, res);
				foreach( object idObj in res ) {
					GeoObjID subID = (GeoObjID)idObj;
					GeoObject obj = GetGeoObject(subID);
					if( obj == null || obj.Flags.isDeleted ) continue;
					if ( useTime && !obj.HitTestInTime(sTime, eTime) ) continue;

					double gDist = obj.DistanceFrom(sp.X, sp.Y);
					if( dist < 0 || gDist < dist ) { dist = gDist; resID = subID; }
				}
				if( dist >= 0 ) sp.Results.Add(resID);
				return sp.Results.Count;
			} else if( condition is GeoSearchBoundsRect ) {
				GeoSearchBoundsRect sp = (GeoSearchBoundsRect)condition;
				double band = ( sp.Band <= 0 ) ? 1 : sp.Band;
				double xs = sp.X-band;
				double xe = sp.X+band;
				double ys = sp.Y-band;
				double ye = sp.Y+band;
				double[] bounds = {xs, ys, xe, ye};
				double[] bounds2 = new double[4];

				bool useTime = (sp.Time != GeoSearchCondition.PermTime);
				long sTime = useTime ? TimeUtil.TimeToTick(sp.Time) : 0;
				long eTime = useTime ? TimeUtil.TimeToTick(sp.Time + sp.TimeSpan) : 0;

				ArrayList res = new ArrayList();
				int ret = SearchRect(bounds, res);
				foreach( object idObj in res ) {
					GeoObjID subID = (GeoObjID)idObj;
					GeoObject obj = GetGeoObject(subID);
					if( obj == null || obj.Flags.isDeleted ) continue;
					if ( useTime && !obj.HitTestInTime(sTime, eTime) ) continue;

					// Keeps images whose bounds contain the point itself; the band only widens the
					// candidate search.
					bounds2 = obj.Bounds;
					if( bounds2[0] <= sp.X && sp.X <= bounds2[2] && bounds2[1] <= sp.Y && sp.Y <= bounds2[3] )
						sp.Results.Add(subID);
				}
				return sp.Results.Count;
			}else if( condition is GeoSearchLayer ) {
				GeoSearchLayer sl = (GeoSearchLayer)condition;

				bool useTime = (sl.Time != GeoSearchCondition.PermTime);
				long sTime = useTime ? TimeUtil.TimeToTick(sl.Time) : 0;
				long eTime = useTime ? TimeUtil.TimeToTick(sl.Time + sl.TimeSpan) : 0;

				ArrayList res = new ArrayList();
				SearchAll(res);
				foreach( object idObj in res ) {
					GeoObjID subID = (GeoObjID)idObj;
					GeoObject obj = GetGeoObject(subID);
					if( obj == null || obj.Flags.isDeleted ) continue;
					if ( useTime && !obj.HitTestInTime(sTime, eTime) ) continue;
					sl.Results.Add(subID);
				}
				return sl.Results.Count;
			} else if( condition is GeoSearchRect ) {
				GeoSearchRect sp = (GeoSearchRect)condition;
				bool useTime = (sp.Time != GeoSearchCondition.PermTime);
				long sTime = useTime ? TimeUtil.TimeToTick(sp.Time) : 0;
				// Start and end both come from sp.Time, so the window is a single instant; the
				// area and circle searches do the same.
				long eTime = useTime ? TimeUtil.TimeToTick(sp.Time) : 0;

				ArrayList res = new ArrayList();
				double[] bounds = {sp.XS, sp.YS, sp.XE, sp.YE};
				int ret = SearchRect(bounds, res);
				foreach( object idObj in res ) {
					GeoObjID subID = (GeoObjID)idObj;
					GeoObject obj = GetGeoObject(subID);
					if( obj == null || obj.Flags.isDeleted ) continue;
					if ( useTime && !obj.HitTestInTime(sTime, eTime) ) continue;
					if( !obj.HitTestInRect( sp.Boundary, bounds ) ) continue;
					sp.Results.Add(subID);
				}
				return sp.Results.Count;
			} else if( condition is GeoSearchArea ) {
				GeoSearchArea sp = (GeoSearchArea)condition;
				bool useTime = (sp.Time != GeoSearchCondition.PermTime);
				long sTime = useTime ? TimeUtil.TimeToTick(sp.Time) : 0;
				long eTime = useTime ? TimeUtil.TimeToTick(sp.Time) : 0;
				double[] points = new double[sp.Points.Count];
				sp.Points.CopyTo(points);
				// Points are put in counter-clockwise order before the bounding-box search and the
				// area test.
				if( LanvinexMath.IsClockwise( points.Length/2, points ) )
					LanvinexMath.ReversePoints( points.Length/2, points );

				ArrayList res = new ArrayList();
				SearchRect(LanvinexMath.GetBounds(points.Length/2, points), res);
				foreach( object idObj in res ) {
					GeoObjID subID = (GeoObjID)idObj;
					GeoObject obj = GetGeoObject(subID);
					if( obj == null || obj.Flags.isDeleted ) continue;
					if ( useTime && !obj.HitTestInTime(sTime, eTime) ) continue;
					if( !obj.HitTestInArea( sp.Boundary, points.Length/2, points ) )
						continue;
					sp.Results.Add(subID);
				}
				return sp.Results.Count;
			} else if( condition is GeoSearchCircle ) {
				GeoSearchCircle sp = (GeoSearchCircle)condition;
				bool useTime = (sp.Time != GeoSearchCondition.PermTime);
				long sTime = useTime ? TimeUtil.TimeToTick(sp.Time) : 0;
				long eTime = useTime ? TimeUtil.TimeToTick(sp.Time) : 0;
				// The circle is approximated by 37 points at 10-degree steps; the last one, at 360
				// degrees, repeats the first and closes the ring.
				double[] points = new double[(360/10+1)*2];
				for( int i = 0; i <= 360/10; i ++ ) {
					double angle = 10*i * Math.PI/180.0;
					points[2*i] = sp.X + sp.Radius*Math.Cos(angle);
					points[2*i+1] = sp.Y + sp.Radius*Math.Sin(angle);
				}

				ArrayList res = new ArrayList();
				SearchRect(LanvinexMath.GetBounds(points.Length/2, points), res);
				foreach( object idObj in res ) {
					GeoObjID subID = (GeoObjID)idObj;
					GeoObject obj = GetGeoObject(subID);
					if( obj == null || obj.Flags.isDeleted ) continue;
					if ( useTime && !obj.HitTestInTime(sTime, eTime) ) continue;
					if( !obj.HitTestInArea( sp.Boundary, points.Length/2, points ) )
						continue;
					sp.Results.Add(subID);
				}
				return sp.Results.Count;
			} else return -1;
		}

		/// <summary>
		/// Each ID carries the image's list position and MapID narrowed to short.
		/// </summary>
		private int SearchRect( double[] bounds, ArrayList list )
		{
			for( int mi = 0; mi < m_imageInfos.Count; mi ++ ) {
				if( LanvinexMath.HitTest( bounds, m_imageInfos[mi].SysBounds ) )
					list.Add( new GeoObjID(GeoObjTypes.Image, (short)MapID, mi) );
			}
			return list.Count;
		}

		private int SearchAll(ArrayList list)
		{
			for( int mi = 0; mi < m_imageInfos.Count; mi ++ ) {
				list.Add( new GeoObjID(GeoObjTypes.Image, (short)MapID, mi) );
			}
			return list.Count;
		}

		/// <summary>
		/// Builds a new GeoImage on every call from the entry at objID.Index; StorageID is not read
		/// here.
		/// </summary>
		public override GeoObject GetGeoObject( GeoObjID objID )
		{
			ImageInfo imgInfo = m_imageInfos[objID.Index];
			double[] bounds = imgInfo.Image.MapArea;
			GeoImage geoImage = new GeoImage();
			geoImage.Visible = true;
			geoImage.Contents = imgInfo.FileName;
			geoImage.SetPoints(bounds.Length/2, bounds);
			return geoImage;
		}

		/// <summary>
		/// The GeoImage's Contents is taken as the image file name. The new entry goes at the end,
		/// so its ID index is Count-1. Non-image objects return null.
		/// </summary>
		public override GeoObjID AddGeoObject( GeoObject geoObject )
		{
			if( geoObject is GeoImage ) {
				GeoImage geoImage = (GeoImage)geoObject;

				ImageInfo imgInfo = new ImageInfo(geoImage.Contents);
				m_imageInfos.Add(imgInfo);
				return new GeoObjID( GeoObjTypes.Image, (short)MapID, m_imageInfos.Count-1 );
			} else return null;
		}

		/// <summary>
		/// Returns 0 on success and -1 when the ID belongs to another map or is past the end.
		/// Removal moves every later image down one index.
		/// </summary>
		public override int DeleteGeoObject( GeoObjID objID )
		{
			if( objID.StorageID == MapID && objID.Index < m_imageInfos.Count ) {
				m_imageInfos.RemoveAt(objID.Index);
				return 0;
			} else return -1;
		}

		#region 再表示時のアップデート
		/// <summary>
		/// Reloads every image by its file name through OpenImage, in the old order, so
		/// m_mapBounds, HomeView, MapFile and the legend are rebuilt from the current list.
		/// </summary>
		public void UpdateMapBounds()
		{
			ArrayList imgfiles = new ArrayList();
			foreach( ImageInfo info in m_imageInfos ) {
				imgfiles.Add(info.FileName);
				info.Dispose();
			}
			m_imageInfos.Clear();
			MapOpenOptions op = new MapOpenOptions();
			op.UseGIC = true;
			foreach( string imgfile in imgfiles ) OpenImage(imgfile);
		}
		#endregion
	}
}
