/*
 * A map source that draws imagery fetched from a web map server. Open finds the server by name,
 * converts its default rectangle to map bounds, loads a saved legend and home view, and creates
 * one GeoLayer per server layer. Draw converts the view bounds to arc-second latitude and
 * longitude and fetches an image sized to the renderer. It then draws the image with the legend's
 * mask colour and transparency. The contents tree lists the layers, and checkbox clicks change
 * layer visibility, which the next image request reads. Legend and home view are stored in a
 * per-map file under the module's NetMap folder, and the pin state is written back to
 * GIS.PinnedMaps on Close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using AlnoRex.Coordinate;
using AlnoRex.WMS;
using AlnoRex;
using AlnoRex.Properties;

namespace AlnoRex
{
    public class WmsMapSource: MapSource
    {
        #region Constructor
        public WmsMapSource()
        {
            // One image legend is shared by every layer; Open adds it to each.
            m_legend = new GeoLegend(GeoObjTypes.Image);
        }
        #endregion
        #region  member of WmsMapSource
        /// <summary>
        /// First layer ID. Open numbers server layers upward from it, and the contents root node
        /// also uses it.
        /// </summary>
        private const int ctLayerID = 1;//For Wms Map has only one kind of Layer

        private MapServer m_ms = null;
        private GeoLegend m_legend = null;
        #endregion
        #region Method of MapSource
        public override int Open(string filename, 
            						MapOpenOptions options)
        {
            // Writes back the previous pin state and drops the previous server before reopening.
            Close();

            // filename is a server name; the server's URL becomes MapFile and is the key checked
            // against the pinned list.
            m_ms = GIS.WebMapService.FindMapServer(filename);
            MapFile = m_ms.URL;
            Pinned = GIS.PinnedMaps.Contains(m_ms.URL);
            MapName = filename;
            MapCoord = GeoCoords.WorldJGD2000;
			// The server's default rectangle is in world JGD2000 and is converted to the system
			// coordinate. The result is stored in the order left, top, right, bottom.
			GeoTransrator t = new GeoTransrator(MapCoord, GIS.SystemCoord);
			double left = m_ms.DefaultMapRect.Left;
            double right = m_ms.DefaultMapRect.Right;
            double top = m_ms.DefaultMapRect.Top;
            double bottom = m_ms.DefaultMapRect.Bottom;

			t.Convert(ref left, ref top);
            t.Convert(ref right, ref bottom);
            m_mapBounds = new double[] { left, top, right, bottom };
            
            //Initial View
            // The active view is the default home view, replaced below by one saved in the map's file.
            HomeView.Copy(MapView.ActiveMapView.ViewArea);

			// The per-map settings file, if present, replaces the default legend and, when it
			// holds one, the home view.
			string legendPath = GIS.ModulePath  + @"\NetMap\" + MapName;
            if (GmiFile.IsExistGmiFile(legendPath))
            {
                GmiFile gmi = new GmiFile(legendPath);
                m_legend.Copy(gmi.Legend);
                if (gmi.HomeView != null)
				{
                    HomeView = gmi.HomeView;
				}
            }

            m_layers = new GeoLayers();

            MSLayer layers = m_ms.Capability.LayerInfo;
            ArrayList list = m_ms.InitLayers;
            int layID = ctLayerID;
            foreach(MSLayer child in layers.Layers)
            {
                GeoLayer layer = new GeoLayer();
                layer.ID = layID;
                layer.Name = child.Name;
                layer.Enable = true;
                if (child.Title.Length != 0)
                	layer.Title = child.Title;
                // When the server names no initial layers, every layer starts visible; otherwise
                // only the listed names do.
                if (list == null || list.Count == 0)
                    layer.Visible = true;
                else
                    layer.Visible = list.Contains(layer.Name);
                layer.Legends.Add(m_legend);
                layID++;
                m_layers.AddLayer(layer);
            }
            return MapID;
        }
        public override void Close()
        {
        	// Adds the URL only when pinned and absent, and removes it only when unpinned and
        	// present, so repeated Close calls never duplicate entries.
        	if( Pinned && !GIS.PinnedMaps.Contains(MapFile))
			{
				GIS.PinnedMaps.Add(MapFile);
			}
			else if( !Pinned && GIS.PinnedMaps.Contains(MapFile))
			{
				GIS.PinnedMaps.Remove(MapFile);
			}
            m_ms = null;
        }
        public override void SaveLegend()
        {
            // Same per-map path that Open reads the legend from.
            string lgdPath = GIS.ModulePath + @"\NetMap\" + MapName;
            GmiFile gmi = new GmiFile(lgdPath);
            gmi.Legend.Copy(m_legend);
            gmi.Save(lgdPath);
        }
        public override void SaveHomeView()
        {
            // The in-memory home view and the saved one are separate copies of the active view.
            HomeView = new ViewArea(MapView.ActiveMapView.ViewArea);
            string lgdPath = GIS.ModulePath + @"\NetMap\" + MapName;
            GmiFile gmi = new GmiFile(lgdPath);
            gmi.HomeView = new ViewArea(MapView.ActiveMapView.ViewArea);
            gmi.Save(lgdPath);
        }
        #endregion
        #region Override Methods

        public override void Draw(MapRenderer renderer, Graphics g, double[] drawBounds)
        {
            GeoCoord sysCoord = GeoCoords.WorldJGD2000;
            sysCoord.Unit = Units.Second;

            // Converts from the system coordinate to JGD2000 in arc-seconds, the units
            // GetRemoteImage expects.
            GeoTransrator t = new GeoTransrator(GIS.SystemCoord, sysCoord);
            double[] bounds = new double[4];
            // drawBounds holds two corners, passed on as xs, ys, xe, ye.
            t.Convert(drawBounds[0], drawBounds[1], ref bounds[0], ref bounds[1]);//for Valid WMS Map
            t.Convert(drawBounds[2], drawBounds[3], ref bounds[2], ref bounds[3]);//for Valid WMS Map

            Image image = GetRemoteImage(renderer.Width, renderer.Height,
                                bounds[0], bounds[1], bounds[2], bounds[3]);
            
            if (image == null)
                return;

			//WMS Map緯度経度系は３分ずれたまま入っているため、位置１　10='20'''の楕円体球分ずれる
            Rectangle rect = new Rectangle(0, 0, renderer.Width, renderer.Height);
            // Stretches vertically for maps whose name starts with GNJ; e.g. a 500 px renderer
            // gives y = -55 and height 610.
            if(MapName.StartsWith("GNJ"))
            {
            	rect.Y = (int)(-0.11 * renderer.Height);
            	rect.Height = (int)(1.22 * renderer.Height);
            }

            double alpha = 1.0;
            bool mask = false;
            Color maskColor = Color.Wheat;

            if (m_legend != null)
            {
                alpha = (double)m_legend.ImageAlpha;
                mask = (bool)m_legend.ImageMask;
                if(mask)
                    maskColor = (Color)m_legend.ImageMaskColor;
            }
            if (mask)
            {
                ((Bitmap)image).MakeTransparent(maskColor);
            }
            // Any alpha below 1.0 is applied through the colour matrix's alpha scale; 1.0 draws
            // the image as is.
            if (alpha != 1.0)
            {
                System.Drawing.Imaging.ColorMatrix clrMatrix = new System.Drawing.Imaging.ColorMatrix();
                clrMatrix.Matrix00 = 1;
                clrMatrix.Matrix11 = 1;
                clrMatrix.Matrix22 = 1;
                clrMatrix.Matrix33 = (float)alpha;
                clrMatrix.Matrix44 = 1;
                
                System.Drawing.Imaging.ImageAttributes imgAttributes = 
                            new System.Drawing.Imaging.ImageAttributes();
                imgAttributes.SetColorMatrix(clrMatrix);

                g.DrawImage(image, rect,
                    0, 0, image.Width, image.Height, GraphicsUnit.Pixel,
                    imgAttributes);
                imgAttributes.Dispose();
            }
            else
            {
                g.DrawImage(image, rect);
            }
            // Each Draw fetches a new image and disposes it after drawing.
            image.Dispose();
        }

        public override MapSourceNode CreateContentsNode()
        {
            MapSourceNode contents = new MapSourceNode();
            contents.Checked = true;
            contents.MapID = this.MapID;
            contents.LayerID = ctLayerID;
            contents.Text = this.MapName;
            contents.ShowPin = false;

            //FOR WMS Maps which has several Layer in a Maps
            GeoLayer parentLayer = this.Layers.Root;
            // One child node per root layer; a non-empty title is appended in brackets, e.g.
            // "roads [ Road map ] ".
            for (int cnt = 0; cnt < parentLayer.ChildCount; cnt = cnt + 1)
            {
                GeoLayer layer = parentLayer.GetChildByIndex(cnt);
                string name = layer.Name;
                if (layer.Title.Length != 0)
                	name = name + " [ " + layer.Title + " ] ";
                MapSourceContentsNode node = new MapSourceContentsNode();
                node.Text = name;
                node.MapID = this.MapID;
                node.LayerID = layer.ID;
                // The checkbox starts from the layer's current visibility.
                node.Checked = layer.Visible;
                node.Parent = contents.ContentsNode;
                node.ShowCheck = true;
                node.ShowIcon = false;
                node.ShowLegend = true;
                contents.ContentsNode.ChildNodes.Add(node);
            }

            return contents;
        }

        public override void DrawContentsNode(MapSourceNode node, Graphics g, int top, int width)
        {
            node.Bounds.X = 0;
            node.Bounds.Y = top;
            node.Bounds.Width = width;
            node.Bounds.Height = MapSourceNode.DefaultNodeHeight;

            Bitmap iconMapSource = Resources.WmsMap32;
            Bitmap iconLegend = Resources.ImageLegend16;

            // The map icon is disposed right after drawing, but the legend icon is kept until the
            // children are drawn.
            node.DrawNode(g, iconMapSource, iconLegend);
            iconMapSource.Dispose();

            if (node.IsExpand)
            {
                int indent = MapSourceContentsNode.DefaultNodeIndent;

                int childTop = node.Bounds.Bottom;
                foreach (MapSourceContentsNode child in node.ContentsNode.ChildNodes)
                {
                    child.Bounds.X = indent;
                    child.Bounds.Y = childTop;
                    child.Bounds.Height = MapSourceContentsNode.DefaultNodeHeight;
                    child.DrawNode(g, null, iconLegend);
                    childTop = child.Bounds.Bottom;
                }

                // When expanded, the node's height grows to cover every child row.
                node.Bounds.Height = childTop - node.Bounds.Top;
            }
            iconLegend.Dispose();
        }

        public override void OnContentsMouseClick(MapSourceNode node, MouseEventArgs e)
        {
            MapSourceContentsNode.HitPlaces hit = MapSourceContentsNode.HitPlaces.NotHit;
            MapSourceContentsNode child = node.ContentsNode.GetHitNode(e.X, e.Y, ref hit);
            if (child == null)
                return;

            // Only a left click on the checkbox toggles visibility. The redraw then sends a new
            // request, which includes only visible layers.
            if (hit == MapSourceContentsNode.HitPlaces.CheckBox)
            {
                if (e.Button == MouseButtons.Left)
                {
                    child.Checked = !child.Checked;
                    GeoLayer lay = this.Layers.GetLayer(child.LayerID);
                    lay.Visible = child.Checked;

                    MapView.ActiveMapView.Redraw();
                }
            }
        }

        public override void OnContentsMouseDoubleClick(MapSourceNode node, MouseEventArgs e)
        {

        }
        #endregion
        #region  Method of Wms Map
        /// <summary>
        /// サーバーから画像情報を取得する
        /// </summary>
        /// <param name="xs">xs [sec] [East]</param>
        /// <param name="ys">ys [sec] [North]</param>
        /// <param name="xe">xe [sec] [East]</param>
        /// <param name="ye">ye [sec] [North]</param>
        /// <returns>Bitmap image</returns>
        private Image GetRemoteImage(int width, int height, double xs, double ys, double xe, double ye)
        {
            // After Close the server is gone, so no image is fetched and Draw skips drawing.
            if (m_ms == null)
                return null;

            try
            {
                GetMapSrvParam srvSpec = new GetMapSrvParam(m_ms.Name, m_ms.SRSType, m_ms.SRS);
                GetMapParameter reqSpec = new GetMapParameter(m_ms.ImageType);

                if(m_ms.EnableTransparent)
                    srvSpec.SetTransparent();

                ArrayList layIDs = m_layers.LayerIDs;
    			// Visible layers are added to the request in reverse order of LayerIDs.
    			for(int cnt = layIDs.Count-1; cnt >= 0 ; --cnt)
                {
                    int id = (int)layIDs[cnt];
                    GeoLayer layer = m_layers.GetLayer(id);
                    if(layer.Visible)
                    {
                        MSLayer mslayer = m_ms.Capability.LayerInfo.FindLayer(layer.Name);
                        // An empty style is sent when the server's layer info has no entry for the
                        // name.
                        string style = "";
                        if(mslayer != null)
                            style = mslayer.SelectedStyle;
                        srvSpec.AddLayer(new LayerStyle(layer.Name, style));
                    }
                }
                reqSpec.AddServer(srvSpec);
                MapRect rect = new MapRect();

                // Arc-seconds are converted to LatLon values; ys fills the top edge and ye the
                // bottom.
                rect.LL_Left = LatLon.FromSeconds(xs);
				rect.LL_Right = LatLon.FromSeconds(xe); 
                rect.LL_Top = LatLon.FromSeconds(ys); 
                rect.LL_Bottom = LatLon.FromSeconds(ye);

                reqSpec.SetRect(rect);

				Image image = GIS.WebMapService.GetRemoteImage(reqSpec, width, height);
                if (image == null)
				{
            		// A null image is only logged to debug output; Draw then skips drawing.
            		Debug.WriteLine(GIS.WebMapService.LastError);
				}

                return image;
            }
            catch (Exception ex)
            {
                // The exception text goes to LastError and null is returned, so Draw draws
                // nothing.
                LastError = ex.ToString();
                return null;
            }
        }
        #endregion
    }
}
