/*
 * Turns a list of map sources, selections, work objects and markers into pixels for a given width,
 * height, DPI and view. The view is a centre, a scale and a time. CalcScreenParams derives the
 * ground size of the view in meters and builds the projector and the TransCnv affine transform.
 * Every SystemToScreen and ScreenToSystem call depends on those, so CalcScreenParams must run
 * after any change to the view or size and before drawing. RenderMap stores the target Graphics in
 * m_g for one pass and walks the sources in list order, so later sources paint over earlier ones.
 * It hands each object to a Draw* method through a DrawParams that caches pens, brushes and fonts
 * across a batch. Raster images come back through the DrawTileImage callback, which warps each
 * tile through the native AffineTrans call before drawing it.
 */
namespace AlnoRex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using AlnoRex.Coordinate;
    using AlnoRex.Markers;

    /// <summary>
    /// Keeps the bound map-source IDs in paint order, the renderer-level markers, and the view
    /// geometry shared by every drawing method.
    /// </summary>
    [CLSCompliant(true)]
    public class MapRenderer
    {
        /// <summary>
        /// Boxed int IDs of the bound map sources; index 0 is drawn first, so the last entry ends
        /// up on top.
        /// </summary>
        private ArrayList m_mapSources = new ArrayList();
        private double m_cx;
        private double m_cy;
        /// <summary>
        /// Ground width and height of the view in meters, set by CalcScreenParams from the pixel
        /// size, DPI and scale.
        /// </summary>
        private double m_rw;
        private double m_rh;
        /// <summary>
        /// Corners of the view: left-bottom, right-bottom, right-top and left-top. After
        /// CalcScreenParams they hold system coordinates obtained by mapping the four screen
        /// corners back through the transform.
        /// </summary>
        private double m_lbX;
        private double m_lbY;
        private double m_rbX;
        private double m_rbY;
        private double m_rtX;
        private double m_rtY;
        private double m_ltX;
        private double m_ltY;
        private int m_width = 100;
        private int m_height = 100;
        private ViewArea m_currView = new ViewArea();
        /// <summary>
        /// Count of primitives drawn in the current pass; RenderMap resets it at the start and end.
        /// </summary>
        private int m_drawCount = 0;
        private float m_screenDPI = 96f;
        /// <summary>
        /// Affine transform between screen pixels and projected coordinates divided by 1000;
        /// rebuilt on every CalcScreenParams.
        /// </summary>
        private TransCnv m_trans;
        /// <summary>
        /// Passed to GeoBigImageEx.DrawImages for every picture tile request.
        /// </summary>
        public bool IsPrinting = false;
        /// <summary>
        /// Window handle handed to the native AffineTrans call for each tile.
        /// </summary>
        public IntPtr Handle = IntPtr.Zero;
        public Font Font = null;
        private double[] m_drawLineBuff = new double[200];
        /// <summary>
        /// Colour matrix attributes for picture legends; DrawPicture replaces or clears them on the
        /// first object of each batch.
        /// </summary>
        private ImageAttributes m_imageAttr = new ImageAttributes();
        /// <summary>
        /// Native warp used by DrawTileImage: takes a GDI bitmap, four destination corners and a
        /// key colour, and returns a new GDI bitmap handle or zero.
        /// </summary>
        [DllImport("bmpafn32.dll")]
        private static extern IntPtr AffineTrans(IntPtr hWnd, IntPtr hBitmap, int p0x, int p0y, int p1x, int p1y, int p2x, int p2y, int p3x, int p3y, byte r, byte g, byte b);
        /// <summary>
        /// Frees the GDI bitmaps created by GetHbitmap and the one returned by AffineTrans.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// Target surface, valid only while RenderMap runs; the Draw* methods all paint into it and
        /// it is nulled in RenderMap's finally.
        /// </summary>
        private Graphics m_g = null;
        private GeoLegend m_selectLegend = null;
        /// <summary>
        /// Legend of the picture batch being drawn, remembered because the DrawTileImage callback
        /// receives no DrawParams.
        /// </summary>
        private GeoLegend m_imgLegend = null;
        /// <summary>
        /// Recreated by each CalcScreenParams; null until the first call, so coordinate conversion
        /// before then fails.
        /// </summary>
        private SphericalMercatorProjector m_projector = null;
        public List<GeoMarker> m_markers = new List<GeoMarker>();

        /// <summary>
        /// Sets up a blue, 2-wide, 30 % translucent selection legend and a default view centre,
        /// scale 10000 and today's date. The screen geometry is not computed here, so
        /// CalcScreenParams must still be called before converting points.
        /// </summary>
        public MapRenderer()
        {
            this.m_selectLegend = new GeoLegend();
            this.m_selectLegend.PenColor = Color.Blue;
            this.m_selectLegend.PenWidth = 2.0;
            this.m_selectLegend.BrushColor = Color.Blue;
            this.m_selectLegend.BrushAlpha = 0.3;
            this.ViewArea.X = 503119.0;
            this.ViewArea.Y = 128453.0;
            this.ViewArea.Scale = 10000.0;
            this.ViewArea.Time = DateTime.Today;
        }

        /// <summary>
        /// Releases the shared image attributes; the null check makes a second call harmless.
        /// </summary>
        public void Dispose()
        {
            if (this.m_imageAttr != null)
            {
                this.m_imageAttr.Dispose();
                this.m_imageAttr = null;
            }
        }

        public List<GeoMarker> Markers
        {
            get
            {
                return this.m_markers;
            }
        }

        public void AddMarker(GeoMarker marker)
        {
            this.m_markers.Add(marker);
        }

        /// <summary>
        /// Removes only the first entry that is the same instance as marker; if the marker is
        /// absent nothing changes.
        /// </summary>
        public void RemoveMarker(GeoMarker marker)
        {
            for (int i = 0; i < this.m_markers.Count; i++)
            {
                if (this.m_markers[i] == marker)
                {
                    this.m_markers.RemoveAt(i);
                    return;
                }
            }
        }

        public void ClearMarker()
        {
            this.m_markers.Clear();
        }

        /// <summary>
        /// Linear search returning the first marker with this ID, or null.
        /// </summary>
        public GeoMarker FindMarker(long id)
        {
            foreach (GeoMarker marker in this.m_markers)
            {
                if (marker.ID == id)
                {
                    return marker;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear search returning the first marker whose Title equals title by string equality, or
        /// null.
        /// </summary>
        public GeoMarker FindMarker(string title)
        {
            foreach (GeoMarker marker in this.m_markers)
            {
                if (marker.Title == title)
                {
                    return marker;
                }
            }
            return null;
        }

        /// <summary>
        /// Negative IDs are rejected with -1. An ID already bound returns 0 without being added
        /// again, so each ID appears at most once. New IDs go to the end and are drawn on top.
        /// </summary>
        public int BindMapSource(int mapSourceID)
        {
            if (mapSourceID < 0)
            {
                return -1;
            }
            if (this.m_mapSources.Contains(mapSourceID))
            {
                return 0;
            }
            this.m_mapSources.Add(mapSourceID);
            return 0;
        }

        public int BindingMapCount
        {
            get
            {
                return (this.m_mapSources == null) ? 0 : this.m_mapSources.Count;
            }
        }

        /// <summary>
        /// Unboxes the ID at index; an index outside 0..Count-1 throws from the ArrayList.
        /// </summary>
        public int GetBindingMapSourceID(int index)
        {
            return (int)this.m_mapSources[index];
        }

        /// <summary>
        /// ArrayList.Contains and Remove compare boxed ints by value, so a freshly boxed ID matches
        /// the stored one.
        /// </summary>
        public void RemoveMapSource(int mapSourceID)
        {
            if (this.m_mapSources.Contains(mapSourceID))
            {
                this.m_mapSources.Remove(mapSourceID);
            }
        }

        /// <summary>
        /// Moves an ID toward the end of the list, which is drawn later and therefore higher. With
        /// isMost it goes straight to the end. Otherwise it swaps with its next neighbour; the loop
        /// stops one short of the end, so the last item stays put.
        /// </summary>
        public void MoveMapSourceForward(int mapID, bool isMost)
        {
            if (this.m_mapSources.Contains(mapID))
            {
                if (isMost)
                {
                    this.m_mapSources.Remove(mapID);
                    this.m_mapSources.Add(mapID);
                }
                else
                {
                    for (int i = 0; i < (this.m_mapSources.Count - 1); i++)
                    {
                        if (mapID == ((int)this.m_mapSources[i]))
                        {
                            this.m_mapSources.RemoveAt(i);
                            this.m_mapSources.Insert(i + 1, mapID);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of MoveMapSourceForward toward index 0, the bottom. With isMost the ID is moved
        /// to the front. Otherwise it swaps with its previous neighbour; the loop starts at 1, so
        /// the first item stays put.
        /// </summary>
        public void MoveMapSourceBackward(int mapID, bool isMost)
        {
            if (this.m_mapSources.Contains(mapID))
            {
                if (isMost)
                {
                    this.m_mapSources.Remove(mapID);
                    this.m_mapSources.Insert(0, mapID);
                }
                else
                {
                    for (int i = 1; i < this.m_mapSources.Count; i++)
                    {
                        if (mapID == ((int)this.m_mapSources[i]))
                        {
                            this.m_mapSources.RemoveAt(i);
                            this.m_mapSources.Insert(i - 1, mapID);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places moveMapID just before baseMapID when isLower, so it is drawn beneath, or just
        /// after it otherwise. Example: [A,B,C] with move C, base A and isLower becomes [C,A,B].
        /// Both IDs must be bound and different, or nothing happens.
        /// </summary>
        public void MoveMapSourceOrder(int moveMapID, int baseMapID, bool isLower)
        {
            if (this.m_mapSources.Contains(moveMapID) && this.m_mapSources.Contains(baseMapID))
            {
                if (moveMapID != baseMapID)
                {
                    this.m_mapSources.Remove(moveMapID);
                    for (int i = 0; i < this.m_mapSources.Count; i++)
                    {
                        if (baseMapID == ((int)this.m_mapSources[i]))
                        {
                            if (isLower)
                            {
                                this.m_mapSources.Insert(i, moveMapID);
                            }
                            else
                            {
                                this.m_mapSources.Insert(i + 1, moveMapID);
                            }
                            return;
                        }
                    }
                }
            }
        }

        public void ClearMapSource()
        {
            this.m_mapSources.Clear();
        }

        public int Width
        {
            get
            {
                return this.m_width;
            }
            set
            {
                this.m_width = value;
            }
        }

        public int Height
        {
            get
            {
                return this.m_height;
            }
            set
            {
                this.m_height = value;
            }
        }

        public ViewArea ViewArea
        {
            get
            {
                return this.m_currView;
            }
            set
            {
                this.m_currView = value;
            }
        }

        /// <summary>
        /// Returns the four corners as x,y pairs in the order left-bottom, right-bottom, right-top,
        /// left-top, as last computed by CalcScreenParams.
        /// </summary>
        public double[] GetViewBounds()
        {
            return new double[] { this.m_lbX, this.m_lbY, this.m_rbX, this.m_rbY, this.m_rtX, this.m_rtY, this.m_ltX, this.m_ltY };
        }

        /// <summary>
        /// Centres the view on the bounds of every bound source and measures how many pixels that
        /// area spans at the current scale. It then resizes Width and Height to that span so an
        /// image of that size holds the whole area. It returns false when there are no sources or
        /// when either span reaches 32767, the largest 16-bit signed value, and then leaves the
        /// size unchanged. Width and Height change after CalcScreenParams has run, so callers must
        /// recalculate before drawing.
        /// </summary>
        public bool FitBounds()
        {
            if ((this.m_mapSources != null) && (this.m_mapSources.Count > 0))
            {
                // The bounds arrays are read as [minX, minY, maxX, maxY], so index pairs 0/2 and
                // 1/3 give the centre.
                double[] ptArray = new double[4];
                MapSource _map = GIS.Maps.GetByMapID((int)this.m_mapSources[0]);
                Array.Copy(_map.MapBounds, ptArray, ptArray.Length);
                foreach (int _mapID in this.m_mapSources)
                {
                    _map = GIS.Maps.GetByMapID(_mapID);
                    ptArray = LanvinexMath.JoinRect(ptArray, _map.MapBounds);
                }
                this.m_currView.X = 0.5 * (ptArray[0] + ptArray[2]);
                this.m_currView.Y = 0.5 * (ptArray[1] + ptArray[3]);
                this.CalcScreenParams();
                // Horizontal span: screen distance between the left and right edge midpoints at
                // the view's centre latitude.
                PointF pf = this.SystemToScreenF(ptArray[0], 0.5 * (ptArray[1] + ptArray[3]));
                PointF pf2 = this.SystemToScreenF(ptArray[2], 0.5 * (ptArray[1] + ptArray[3]));
                double d = Math.Sqrt((double)(((pf.X - pf2.X) * (pf.X - pf2.X)) + ((pf.Y - pf2.Y) * (pf.Y - pf2.Y))));
                if (d >= 32767.0)
                {
                    return false;
                }
                pf = this.SystemToScreenF(0.5 * (ptArray[0] + ptArray[2]), ptArray[1]);
                pf2 = this.SystemToScreenF(0.5 * (ptArray[0] + ptArray[2]), ptArray[3]);
                double num2 = Math.Sqrt((double)(((pf.X - pf2.X) * (pf.X - pf2.X)) + ((pf.Y - pf2.Y) * (pf.Y - pf2.Y))));
                if (num2 >= 32767.0)
                {
                    return false;
                }
                // Rounded to the nearest pixel, for example 812.6 becomes 813.
                this.Width = (int)(d + 0.5);
                this.Height = (int)(num2 + 0.5);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Zooms out until the view strictly contains the target bounds. The target is targetMap
        /// when given, otherwise the union of the visible, non-network sources. Scale starts at 1
        /// and is multiplied by 10 each round, giving 1, 10, 100, and so on. The first scale whose
        /// view bounds exceed the target on all four sides is kept. If no source qualifies, the
        /// view is left as it was.
        /// </summary>
        public void ViewAll(Graphics g, MapSource targetMap)
        {
            if ((this.m_mapSources != null) && (this.m_mapSources.Count > 0))
            {
                double[] bounds = null;
                if (targetMap != null)
                {
                    bounds = targetMap.MapBounds;
                }
                else
                {
                    foreach (int _mapID in this.m_mapSources)
                    {
                        MapSource _map = GIS.Maps.GetByMapID(_mapID);
                        if (((_map != null) && _map.Visible) && !(_map is NetMapSource))
                        {
                            double[] newBounds = _map.MapBounds;
                            if (bounds == null)
                            {
                                // Cloned so that JoinRect results never alias the source's own
                                // MapBounds array.
                                bounds = (double[])newBounds.Clone();
                            }
                            else
                            {
                                bounds = LanvinexMath.JoinRect(bounds, newBounds);
                            }
                        }
                    }
                }
                double[] thisbounds = null;
                if (bounds != null)
                {
                    this.m_currView.X = 0.5 * (bounds[0] + bounds[2]);
                    this.m_currView.Y = 0.5 * (bounds[1] + bounds[3]);
                    this.m_currView.Scale = 1.0;
                    this.CalcScreenParams();
                    while (true)
                    {
                        // Recomputed after each scale step because CalcScreenParams moves the
                        // corners.
                        thisbounds = LanvinexMath.GetBounds(4, this.GetViewBounds());
                        if ((((thisbounds[0] < bounds[0]) && (thisbounds[1] < bounds[1])) && (thisbounds[2] > bounds[2])) && (thisbounds[3] > bounds[3]))
                        {
                            break;
                        }
                        this.m_currView.Scale *= 10.0;
                        this.CalcScreenParams();
                    }
                }
            }
        }

        public double RealWidth
        {
            get
            {
                return this.m_rw;
            }
        }

        /// <summary>
        /// Compares a system point against the min/max of the current view corners.
        /// </summary>
        public bool HitTest(double x, double y)
        {
            return ((((x >= Math.Min(this.m_ltX, this.m_lbX)) && (x <= Math.Max(this.m_rtX, this.m_ltX))) && (y >= Math.Min(this.m_lbY, this.m_rbY))) && (y <= Math.Max(this.m_ltY, this.m_rtY)));
        }

        public float ScreenDPI
        {
            get
            {
                return this.m_screenDPI;
            }
            set
            {
                this.m_screenDPI = value;
            }
        }

        public void CalcScreenParams()
        {
            this.CalcScreenParams(this.m_screenDPI);
        }

        /// <summary>
        /// Converts the pixel size to ground meters: pixels / dpi gives inches, times 0.0254 gives
        /// meters on screen, times Scale gives meters on the ground. Example: 1000 px at 96 dpi and
        /// scale 10000 gives 1000/96 × 0.0254 × 10000 ≈ 2645.8 m. The centre is projected, and the
        /// meter size is divided by the projector's GetRoundRate at the centre latitude to get the
        /// projected extent.
        /// </summary>
        public void CalcScreenParams(float dpi)
        {
            this.m_cx = this.m_currView.X;
            this.m_cy = this.m_currView.Y;
            this.m_rw = ((this.Width / ((double)dpi)) * 0.0254) * this.m_currView.Scale;
            this.m_rh = ((this.Height / ((double)dpi)) * 0.0254) * this.m_currView.Scale;
            this.m_projector = new SphericalMercatorProjector();
            if (this.m_projector != null)
            {
                double oX = 0.0;
                double oY = 0.0;
                this.m_projector.Convert(this.m_cx, this.m_cy, ref oX, ref oY);
                double roundRate = this.m_projector.GetRoundRate(this.m_cy);
                double rateW = this.m_rw / roundRate;
                double rateH = this.m_rh / roundRate;
                // Corners in projected units around the projected centre; these are only used to
                // build m_trans and are overwritten below.
                this.m_lbX = oX - (0.5 * rateW);
                this.m_lbY = oY - (0.5 * rateH);
                this.m_rbX = oX + (0.5 * rateW);
                this.m_rbY = oY - (0.5 * rateH);
                this.m_rtX = oX + (0.5 * rateW);
                this.m_rtY = oY + (0.5 * rateH);
                this.m_ltX = oX - (0.5 * rateW);
                this.m_ltY = oY + (0.5 * rateH);
                // Projected coordinates are divided by 1000 before entering TransCnv, and every
                // conversion method multiplies or divides by the same factor to match.
                double scale = 1000.0;
                this.m_trans = new TransCnv(0.0, 0.0, (double)this.Width, (double)this.Height, this.m_lbX / scale, this.m_lbY / scale, this.m_rbX / scale, this.m_rbY / scale, this.m_rtX / scale, this.m_rtY / scale, this.m_ltX / scale, this.m_ltY / scale);
                int w = this.Width;
                int h = this.Height;
                // The corners are replaced by the screen corners mapped back to system
                // coordinates. The screen y is flipped, so (0, h) is the left-bottom corner. This
                // must come after m_trans is built.
                this.ScreenToSystem(0, h, ref this.m_lbX, ref this.m_lbY);
                this.ScreenToSystem(w, h, ref this.m_rbX, ref this.m_rbY);
                this.ScreenToSystem(w, 0, ref this.m_rtX, ref this.m_rtY);
                this.ScreenToSystem(0, 0, ref this.m_ltX, ref this.m_ltY);
            }
        }

        /// <summary>
        /// Same value as RealWidth: ground meters across the view width.
        /// </summary>
        public double GetViewWidthByMeter()
        {
            return this.m_rw;
        }

        /// <summary>
        /// Pixels per meter times meter, from m_rw and Width; used with 1.0 to get the pixel size
        /// of one meter for legend scaling.
        /// </summary>
        public double MeterToScreenHD(double meter)
        {
            return ((meter <= 0.0) ? (((double)meter) / this.m_rw) : (((double)meter) / this.m_rw)) * this.Width;
        }

        /// <summary>
        /// Rounds half away from zero. Example: 10 m with m_rw 2645.8 and Width 1000 gives 3.78,
        /// then 4.28, then 4; for -10 m it gives -4.
        /// </summary>
        public int MeterToScreenH(double meter)
        {
            return ((meter <= 0.0) ? ((int)(((meter / this.m_rw) * this.Width) - 0.5)) : ((int)(((meter / this.m_rw) * this.Width) + 0.5)));
        }

        /// <summary>
        /// Inverse of MeterToScreenHD for a whole pixel count: point × m_rw / Width.
        /// </summary>
        public double ScreenToMeterH(int point)
        {
            return ((double)(point * this.m_rw)) / ((double)this.Width);
        }

        public Point SystemToScreen(Point src)
        {
            return this.SystemToScreen((double)src.X, (double)src.Y);
        }

        /// <summary>
        /// Rounds half away from zero, so 2.5 becomes 3 and -2.5 becomes -3.
        /// </summary>
        public Point SystemToScreen(double srcX, double srcY)
        {
            double x = 0.0;
            double y = 0.0;
            this.SystemToScreen(srcX, srcY, ref x, ref y);
            return new Point { X = (x > 0.0) ? ((int)(x + 0.5)) : ((int)(x - 0.5)), Y = (y > 0.0) ? ((int)(y + 0.5)) : ((int)(y - 0.5)) };
        }

        public PointF SystemToScreenF(Point src)
        {
            return this.SystemToScreenF((double)src.X, (double)src.Y);
        }

        public PointF SystemToScreenF(double srcX, double srcY)
        {
            double x = 0.0;
            double y = 0.0;
            this.SystemToScreen(srcX, srcY, ref x, ref y);
            return new PointF((float)x, (float)y);
        }

        /// <summary>
        /// Converts pointCount interleaved x,y pairs in place through the same steps as the
        /// single-point SystemToScreen: project, divide by 1000, apply the inverse transform, then
        /// flip y against Height.
        /// </summary>
        public void SystemToScreenF(int pointCount, double[] points)
        {
            this.m_projector.Convert(pointCount, points);
            for (int i = 0; i < pointCount; i++)
            {
                points[2 * i] /= 1000.0;
                points[(2 * i) + 1] /= 1000.0;
            }
            this.m_trans.Inv(pointCount, points);
            for (int i = 0; i < pointCount; i++)
            {
                points[(2 * i) + 1] = ((double)this.Height) - points[(2 * i) + 1];
            }
        }

        /// <summary>
        /// Projects the system point, scales it by 1/1000, maps it to pixels with the inverse
        /// transform and flips y. TransCnv works with y up and screen rows grow downward.
        /// </summary>
        public void SystemToScreen(double x, double y, ref double outx, ref double outy)
        {
            this.m_projector.Convert(x, y, ref outx, ref outy);
            x = outx / 1000.0;
            y = outy / 1000.0;
            this.m_trans.Inv(x, y, ref outx, ref outy);
            outy = this.Height - outy;
        }

        /// <summary>
        /// Reverse of SystemToScreen: flip y, map pixels to projected/1000 units, multiply by 1000
        /// and invert the projection.
        /// </summary>
        public void ScreenToSystem(int x, int y, ref double sx, ref double sy)
        {
            sx = x;
            sy = this.Height - y;
            this.m_trans.Cnv(ref sx, ref sy);
            sx *= 1000.0;
            sy *= 1000.0;
            this.m_projector.Invert(ref sx, ref sy);
        }

        public PointF ScreenToSystem(int x, int y)
        {
            double sx = x;
            double sy = this.Height - y;
            this.m_trans.Cnv(ref sx, ref sy);
            sx *= 1000.0;
            sy *= 1000.0;
            this.m_projector.Invert(ref sx, ref sy);
            return new PointF((float)sx, (float)sy);
        }

        /// <summary>
        /// Renders a fresh bitmap, hands it to the clipboard with a copy kept after exit, and then
        /// disposes the local bitmap.
        /// </summary>
        public void CopyClipboard()
        {
            Bitmap image = this.GetImage();
            Clipboard.SetDataObject(image, true);
            image.Dispose();
        }

        /// <summary>
        /// Recomputes the screen geometry for the current Width and Height before rendering, so
        /// sizes set by FitBounds take effect. A zero or negative size yields a blank 1×1 bitmap.
        /// </summary>
        public Bitmap GetImage()
        {
            if ((this.Width > 0) && (this.Height > 0))
            {
                Bitmap image = new Bitmap(this.Width, this.Height);
                using (Graphics g = Graphics.FromImage(image))
                {
                    this.CalcScreenParams();
                    this.RenderMap(g);
                }
                return image;
            }
            return new Bitmap(1, 1);
        }

        public void RenderMap(Graphics g)
        {
            this.RenderMap(g, true);
        }

        /// <summary>
        /// Paints every visible bound source in list order into g. For each source it draws the
        /// base layer, then the visible selection buffers, then the source's markers, then its work
        /// objects. The renderer's own markers come last, and only when at least one source is
        /// bound. Any exception ends the pass early, and finally always clears m_g.
        /// </summary>
        public void RenderMap(Graphics g, bool fillBackGround)
        {
            try
            {
                if (MapCreditSkin.TheMapCreditSkin != null)
                {
                    MapCreditSkin.TheMapCreditSkin.Text = "";
                }
                this.m_g = g;
                if (fillBackGround)
                {
                    this.m_g.Clear(Color.White);
                }
                // Axis-aligned system rectangle of the view, passed to each source's Draw.
                double minSysX = Math.Min(this.m_lbX, this.m_ltX);
                double minSysY = Math.Min(this.m_lbY, this.m_rbY);
                double maxSysX = Math.Max(this.m_rbX, this.m_rtX);
                double maxSysY = Math.Max(this.m_ltY, this.m_rtY);
                double[] viewBounds = new double[] { minSysX, minSysY, maxSysX, maxSysY };
                if ((this.m_mapSources != null) && (this.m_mapSources.Count != 0))
                {
                    this.m_drawCount = 0;
                    foreach (int mapID in this.m_mapSources)
                    {
                        MapSource source = GIS.Maps.GetByMapID(mapID);
                        if ((source != null) && source.Visible)
                        {
                            source.Draw(this, this.m_g, viewBounds);
                            string[] bufferNames = source.SelectBuffers.GetBufferNames();
                            foreach (string bufferName in bufferNames)
                            {
                                if (source.SelectBuffers[bufferName].Visible)
                                {
                                    // One DrawParams per buffer, so the legend's pen and brush are
                                    // created on the first object and reused for the rest of that
                                    // buffer.
                                    DrawParams dp = new DrawParams();
                                    dp.Legend = source.SelectBuffers[bufferName].Legend;
                                    if (dp.Legend == null)
                                    {
                                        continue;
                                    }
                                    dp.DrawFirst = true;
                                    for (int i = 0; i < source.SelectBuffers[bufferName].Count; i++)
                                    {
                                        GeoObjID objID = source.SelectBuffers[bufferName][i];
                                        GeoObject geoObj = source.GetGeoObject(objID);
                                        if (geoObj == null)
                                        {
                                            // Selected objects that the source no longer returns
                                            // are removed from the buffer. i is stepped back so
                                            // the entry that slides into this slot is not skipped.
                                            source.SelectBuffers[bufferName].Remove(objID);
                                            i--;
                                        }
                                        else
                                        {
                                            this.DrawGeoObject(dp, geoObj);
                                        }
                                    }
                                    dp.Dispose();
                                }
                            }
                            if (source.Markers.Count > 0)
                            {
                                foreach (object thisMarker in source.Markers)
                                {
                                    GeoMarker marker = (GeoMarker)thisMarker;
                                    marker.Draw(this, this.m_g);
                                }
                            }
                            if (source.WorkObjects.Visible)
                            {
                                DrawParams dp = new DrawParams();
                                dp.Legend = source.WorkObjects.Legend;
                                if (dp.Legend != null)
                                {
                                    dp.DrawFirst = true;
                                    foreach (object obj2 in source.WorkObjects.Items)
                                    {
                                        GeoObject geoObj = (GeoObject)obj2;
                                        if (geoObj != null)
                                        {
                                            // Work objects share one legend, so its LegendType is
                                            // set to each object's own type before dispatch;
                                            // DrawGeoObject picks the drawing method from the
                                            // legend, not from the object.
                                            dp.Legend.LegendType = geoObj.ObjType;
                                            this.DrawGeoObject(dp, geoObj);
                                        }
                                    }
                                }
                                dp.Dispose();
                            }
                        }
                    }
                    if (this.m_markers.Count > 0)
                    {
                        foreach (GeoMarker marker2 in this.m_markers)
                        {
                            GeoMarker marker = marker2;
                            marker.Draw(this, this.m_g);
                        }
                    }
                    this.m_drawCount = 0;
                }
            }
            catch (Exception e)
            {
                string str = e.ToString();
            }
            finally
            {
                this.m_g = null;
            }
        }

        /// <summary>
        /// Chooses the drawing method by dp.Legend.LegendType. A null object or an unlisted type
        /// draws nothing and returns true.
        /// </summary>
        public bool DrawGeoObject(DrawParams dp, GeoObject geoObj)
        {
            if (geoObj == null)
            {
                return true;
            }
            switch (dp.Legend.LegendType)
            {
                case GeoObjTypes.Lin:
                    return this.DrawPolyline(dp, geoObj);

                case GeoObjTypes.Pgn:
                    return this.DrawPolygon(dp, geoObj);

                case GeoObjTypes.Pnt:
                    return this.DrawPoint(dp, geoObj);

                case GeoObjTypes.Str:
                    return this.DrawString(dp, geoObj);

                case GeoObjTypes.Sym:
                    return this.DrawSymbol(dp, geoObj);

                case GeoObjTypes.Img:
                    return this.DrawPicture(dp, geoObj);
            }
            return true;
        }

        /// <summary>
        /// On the first object of a batch, builds the pen scaled by pixels per meter. For "Dual"
        /// and "JRLine" with DrawDual set, the pen is narrowed: widths over 3 lose 2 and smaller
        /// ones are scaled by 0.8, so 5 becomes 3 and 2 becomes 1.6. "Dual" uses a light grey inner
        /// line and "JRLine" a white 5-on/5-off dash; without DrawDual, "JRLine" is plain black.
        /// </summary>
        private bool DrawPolyline(DrawParams dp, GeoObject geoObj)
        {
            if (dp.DrawFirst)
            {
                dp.DrawMeter = this.MeterToScreenHD(1.0);
                if (dp.Legend.PenStyle == "Dual")
                {
                    if (dp.DrawDual)
                    {
                        dp.Pen = dp.Legend.CreatePen(dp.Pen, dp.DrawMeter);
                        dp.Pen.Width = (dp.Pen.Width > 3f) ? (dp.Pen.Width - 2f) : (0.8f * dp.Pen.Width);
                        dp.Pen.Color = Color.FromArgb(210, 210, 210);
                    }
                    else
                    {
                        dp.Pen = dp.Legend.CreatePen(dp.Pen, dp.DrawMeter);
                    }
                }
                else if (dp.Legend.PenStyle == "JRLine")
                {
                    if (dp.DrawDual)
                    {
                        dp.Pen = dp.Legend.CreatePen(dp.Pen, dp.DrawMeter);
                        dp.Pen.Width = (dp.Pen.Width > 3f) ? (dp.Pen.Width - 2f) : (0.8f * dp.Pen.Width);
                        dp.Pen.Color = Color.White;
                        dp.Pen.DashStyle = DashStyle.Custom;
                        dp.Pen.DashPattern = new float[] { 5f, 5f, 5f, 5f };
                    }
                    else
                    {
                        dp.Pen = dp.Legend.CreatePen(dp.Pen, dp.DrawMeter);
                        dp.Pen.Color = Color.Black;
                    }
                }
                else
                {
                    dp.Pen = dp.Legend.CreatePen(dp.Pen, dp.DrawMeter);
                }
                dp.DrawFirst = false;
            }
            // A missing pen or the "Clear" style draws nothing.
            if ((dp.Pen == null) || (dp.Legend.PenStyle == "Clear"))
            {
                return true;
            }
            GeoPolyline obj2 = (GeoPolyline)geoObj;
            for (int i = 0; i < obj2.PartsCount; i++)
            {
                double minX = 0.0;
                double minY = 0.0;
                double maxX = 0.0;
                double maxY = 0.0;
                double prevx = 0.0;
                double prevy = 0.0;
                PointF[] screenPts = new PointF[obj2.PointCount(i)];
                int num3 = 0;
                int num4 = obj2.PointCount(i);
                double[] points = obj2.Points[i];
                for (int j = 0; j < num4; j++)
                {
                    screenPts[num3] = this.SystemToScreenF(points[2 * j], points[(2 * j) + 1]);
                    if (j == 0)
                    {
                        maxX = minX = screenPts[num3].X;
                        prevx = maxX;
                        maxY = minY = screenPts[num3].Y;
                        prevy = maxY;
                        num3++;
                        continue;
                    }
                    // Consecutive points that land on the same screen position are dropped, so
                    // num3 counts only the kept points.
                    if ((Math.Abs((double)(prevx - screenPts[num3].X)) <= 0.0) && (Math.Abs((double)(prevy - screenPts[num3].Y)) <= 0.0))
                    {
                        continue;
                    }
                    minX = Math.Min(minX, (double)screenPts[num3].X);
                    minY = Math.Min(minY, (double)screenPts[num3].Y);
                    maxX = Math.Max(maxX, (double)screenPts[num3].X);
                    maxY = Math.Max(maxY, (double)screenPts[num3].Y);
                    prevx = screenPts[num3].X;
                    prevy = screenPts[num3].Y;
                    num3++;
                }
                // Parts whose kept points fit within 1 pixel in both directions are skipped.
                if ((Math.Abs((double)(minX - maxX)) <= 1.0) && (Math.Abs((double)(minY - maxY)) <= 1.0))
                {
                    continue;
                }
                // The array is trimmed to the kept points because DrawLines would otherwise also
                // draw the unused default (0,0) entries.
                if (num3 != num4)
                {
                    PointF[] tmp = new PointF[num3];
                    Array.Copy(screenPts, tmp, num3);
                    screenPts = tmp;
                }
                if ((dp.Pen != null) && (dp.Legend.PenStyle != "Clear"))
                {
                    this.m_g.DrawLines(dp.Pen, screenPts);
                    this.m_drawCount++;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills and outlines all parts of a polygon. Pen and brush come from the legend on the
        /// first object of the batch.
        /// </summary>
        private bool DrawPolygon(DrawParams dp, GeoObject geoObj)
        {
            if (dp.DrawFirst)
            {
                dp.DrawMeter = this.MeterToScreenHD(1.0);
                dp.Pen = dp.Legend.CreatePen(dp.Pen, dp.DrawMeter);
                dp.Brush = dp.Legend.CreateBrush(dp.Brush);
                dp.DrawFirst = false;
            }
            GeoPolyline obj2 = (GeoPolyline)geoObj;
            List<Point[]> polyPoints = new List<Point[]>();
            for (int i = 0; i < obj2.PartsCount; i++)
            {
                int minX = 0;
                int minY = 0;
                int maxX = 0;
                int maxY = 0;
                int prevx = 0;
                int prevy = 0;
                Point[] fig = new Point[obj2.PointCount(i)];
                int num3 = 0;
                int num4 = obj2.PointCount(i);
                double[] points = obj2.Points[i];
                for (int j = 0; j < num4; j++)
                {
                    // Screen positions are truncated to whole pixels, not rounded, so 12.9 becomes
                    // 12.
                    PointF screenPt = this.SystemToScreenF(points[2 * j], points[(2 * j) + 1]);
                    fig[num3].X = (int)screenPt.X;
                    fig[num3].Y = (int)screenPt.Y;
                    if (num3 == 0)
                    {
                        maxX = minX = fig[num3].X;
                        prevx = maxX;
                        maxY = minY = fig[num3].Y;
                        prevy = maxY;
                        num3++;
                        continue;
                    }
                    // The last point is always kept even if it repeats the previous pixel, so the
                    // ring keeps its closing vertex.
                    if (j == (num4 - 1))
                    {
                        num3++;
                        continue;
                    }
                    if ((fig[num3].X == prevx) && (fig[num3].Y == prevy))
                    {
                        continue;
                    }
                    minX = Math.Min(minX, fig[num3].X);
                    minY = Math.Min(minY, fig[num3].Y);
                    maxX = Math.Max(maxX, fig[num3].X);
                    maxY = Math.Max(maxY, fig[num3].Y);
                    prevx = fig[num3].X;
                    prevy = fig[num3].Y;
                    num3++;
                }
                // Parts that span 2 pixels or less in both directions are skipped.
                if ((Math.Abs((int)(minX - maxX)) <= 2) && (Math.Abs((int)(minY - maxY)) <= 2))
                {
                    continue;
                }
                if (num3 != num4)
                {
                    Point[] tmp = new Point[num3];
                    Array.Copy(fig, tmp, num3);
                    fig = tmp;
                }
                // The test uses the original point count, so a part with 4 or more source points
                // is kept even if deduplication reduced it further.
                if (num4 > 3)
                {
                    polyPoints.Add(fig);
                }
            }
            // The "Shade" pen style first paints a brown copy of each part shifted 3 pixels right
            // and down. The shift is made in place and undone so the real fill uses the original
            // points.
            if ((((dp.Brush != null) && (polyPoints.Count > 0)) && !dp.Legend.BrushStyle.ToLower().Contains("clear")) && (dp.Legend.PenStyle == "Shade"))
            {
                foreach (Point[] shadowShape in polyPoints)
                {
                    for (int i = 0; i < shadowShape.Length; i++)
                    {
                        shadowShape[i].X += 3;
                        shadowShape[i].Y += 3;
                    }
                    this.m_g.FillPolygon(Brushes.Brown, shadowShape);
                    for (int i = 0; i < shadowShape.Length; i++)
                    {
                        shadowShape[i].X -= 3;
                        shadowShape[i].Y -= 3;
                    }
                }
            }
            if (((dp.Brush != null) && (polyPoints.Count > 0)) && !dp.Legend.BrushStyle.ToLower().Contains("clear"))
            {
                // All parts go into one path, and GraphicsPath fills with the alternate rule by
                // default, so nested rings come out as holes.
                GraphicsPath path = new GraphicsPath();
                foreach (Point[] shape in polyPoints)
                {
                    path.AddPolygon(shape);
                }
                if (dp.Legend.BrushStyle.ToLower().Contains("image"))
                {
                    // Image brushes are loaded from SymbolPath\BrushPath on every polygon and
                    // tiled with a TextureBrush; if the file is missing, nothing is filled.
                    string fileName = dp.SymbolPath + @"\" + dp.Legend.BrushPath;
                    if (File.Exists(fileName))
                    {
                        Image pathImage = Image.FromFile(fileName);
                        TextureBrush pathBrush = new TextureBrush(pathImage);
                        this.m_g.FillPath(pathBrush, path);
                        pathBrush.Dispose();
                        pathImage.Dispose();
                    }
                }
                else
                {
                    // With a colour map, the fill colour comes from the object's attribute at
                    // ColorAttrID. The cached brush's colour is swapped in and then restored so
                    // later objects keep the legend colour. This assumes the legend brush is a
                    // SolidBrush.
                    if ((dp.ColorAttrID >= 0) && (dp.Legend.ColorMap != null))
                    {
                        Color c = dp.Legend.ColorMap.GetColor(geoObj.ExtAttrs[dp.ColorAttrID].ToString());
                        Color legBrushColor = ((SolidBrush)dp.Brush).Color;
                        ((SolidBrush)dp.Brush).Color = c;
                        this.m_g.FillPath(dp.Brush, path);
                        ((SolidBrush)dp.Brush).Color = legBrushColor;
                    }
                    else
                    {
                        this.m_g.FillPath(dp.Brush, path);
                    }
                }
                this.m_drawCount++;
            }
            // The outline uses DrawLines on each part, which does not join the last point back to
            // the first.
            if (((dp.Pen != null) && (polyPoints.Count > 0)) && !dp.Legend.PenStyle.ToLower().Contains("clear"))
            {
                foreach (Point[] pt in polyPoints)
                {
                    this.m_g.DrawLines(dp.Pen, pt);
                }
            }
            return true;
        }

        /// <summary>
        /// Draws an object's text at its anchor point with the legend font and brush, created once
        /// per batch. fontDir 1 switches to the vertical font and vertical layout. Empty or null
        /// text, or a missing font or brush, draws nothing.
        /// </summary>
        private bool DrawString(DrawParams dp, GeoObject geoObj)
        {
            if (dp.DrawFirst)
            {
                dp.DrawMeter = this.MeterToScreenHD(1.0);
                dp.Font = dp.Legend.CreateFont(dp.Font, false, dp.DrawMeter);
                dp.VFont = dp.Legend.CreateFont(dp.VFont, true, dp.DrawMeter);
                dp.Brush = dp.Legend.CreateFontBrush(dp.Brush);
                dp.DrawFirst = false;
            }
            double sysx = geoObj.X;
            double sysy = geoObj.Y;
            double angle = geoObj.TextAngle;
            int basePos = geoObj.TextBasePos;
            int fontDir = geoObj.TextFontDir;
            string txt = geoObj.Text;
            if (((dp.Font == null) || (dp.Brush == null)) || ((txt == null) || (txt == "")))
            {
                return true;
            }
            Font drawFont = dp.Font;
            StringFormat strFmt = new StringFormat();
            if (fontDir == 1)
            {
                drawFont = dp.VFont;
                strFmt.FormatFlags |= StringFormatFlags.DirectionVertical;
            }
            PointF screenPt = this.SystemToScreenF(sysx, sysy);
            double x = screenPt.X;
            double y = screenPt.Y;
            PointF drawPoint = new PointF((float)x, (float)y);
            SizeF size = this.m_g.MeasureString(txt, drawFont, drawPoint, strFmt);
            // basePos picks the anchor on a 3×3 grid. 1, 4 and 7 anchor the left edge, 2, 5 and 8
            // the centre and 3, 6 and 9 the right edge; 1 to 3 anchor the bottom, 4 to 6 the
            // middle and 7 to 9 the top. Example: size 40×12 with basePos 5 moves the text by
            // (-20, -6). Any other value leaves the text at the point.
            switch (basePos)
            {
                case 1:
                    {
                        y -= size.Height;
                        break;
                    }
                case 2:
                    {
                        x -= size.Width / ((float)2f);
                        y -= size.Height;
                        break;
                    }
                case 3:
                    {
                        x -= size.Width;
                        y -= size.Height;
                        break;
                    }
                case 4:
                    {
                        y -= size.Height / ((float)2f);
                        break;
                    }
                case 5:
                    {
                        x -= size.Width / ((float)2f);
                        y -= size.Height / ((float)2f);
                        break;
                    }
                case 6:
                    {
                        x -= size.Width;
                        y -= size.Height / ((float)2f);
                        break;
                    }
                case 7:
                    {
                        break;
                    }
                case 8:
                    {
                        x -= size.Width / ((float)2f);
                        break;
                    }
                case 9:
                    {
                        x -= size.Width;
                        break;
                    }
            }
            if (angle == 0.0)
            {
                // "shade" draws the text at half size into a bitmap whose Wheat background is made
                // transparent. The bitmap is then stretched to full size 1.5 px right and 2 px
                // down, which gives a soft dark shadow under the real text.
                if (dp.Legend.TextStyle.ToLower().Contains("shade"))
                {
                    GraphicsPath path = new GraphicsPath();
                    path.AddString(txt, drawFont.FontFamily, (int)drawFont.Style, drawFont.Size / ((float)2f), new PointF(0f, 0f), strFmt);
                    Bitmap textImage = new Bitmap((int)((size.Width / ((float)2f)) + 0.5), (int)((size.Height / ((float)2f)) + 0.5));
                    Graphics textG = Graphics.FromImage(textImage);
                    textG.FillRectangle(Brushes.Wheat, 0f, 0f, (float)textImage.Width, (float)textImage.Height);
                    textG.FillPath(Brushes.DarkSlateGray, path);
                    Pen textPend = new Pen(Brushes.DarkSlateGray, 1f);
                    textG.DrawPath(textPend, path);
                    textPend.Dispose();
                    path.Dispose();
                    textG.Dispose();
                    textImage.MakeTransparent(Color.Wheat);
                    RectangleF srcRect = new RectangleF(0f, 0f, (float)textImage.Width, (float)textImage.Height);
                    RectangleF destRect = new RectangleF((float)(x + 1.5), (float)(y + 2.0), (float)size.Width, (float)size.Height);
                    this.m_g.DrawImage(textImage, destRect, srcRect, GraphicsUnit.Pixel);
                    textImage.Dispose();
                }
                // "edge" draws four WhiteSmoke copies offset by one pixel diagonally, then the
                // text in the legend brush over them.
                if (dp.Legend.TextStyle.ToLower().Contains("edge"))
                {
                    float pixel = 1f;
                    this.m_g.DrawString(txt, drawFont, Brushes.WhiteSmoke, (float)(x - pixel), (float)(y - pixel), strFmt);
                    this.m_g.DrawString(txt, drawFont, Brushes.WhiteSmoke, (float)(x - pixel), (float)(y + pixel), strFmt);
                    this.m_g.DrawString(txt, drawFont, Brushes.WhiteSmoke, (float)(x + pixel), (float)(y + pixel), strFmt);
                    this.m_g.DrawString(txt, drawFont, Brushes.WhiteSmoke, (float)(x + pixel), (float)(y - pixel), strFmt);
                    this.m_g.DrawString(txt, drawFont, dp.Brush, (float)x, (float)y, strFmt);
                }
                // "back" fills a box the size of the text with the legend brush and writes the
                // text in white. Otherwise the text is drawn in the legend brush.
                if (dp.Legend.TextStyle.ToLower().Contains("back"))
                {
                    this.m_g.FillRectangle(dp.Brush, new RectangleF((float)(x - 1.0), (float)(y - 1.0), (float)(size.Width + 1f), (float)size.Height));
                    this.m_g.DrawString(txt, drawFont, Brushes.White, (float)x, (float)y, strFmt);
                }
                else
                {
                    this.m_g.DrawString(txt, drawFont, dp.Brush, (float)x, (float)y, strFmt);
                }
            }
            else
            {
                // Rotated text skips the style effects. The angle is negated for GDI's clockwise
                // rotation and brought into 0..360, so 30 becomes 330. Vertical text takes a
                // further 90 off, and the rotation pivots on the anchored point.
                angle *= -1.0;
                if (angle < 0.0)
                {
                    angle += 360.0;
                }
                if (fontDir == 1)
                {
                    angle -= 90.0;
                }
                GraphicsState state = this.m_g.Save();
                this.m_g.TranslateTransform((float)x, (float)y);
                this.m_g.RotateTransform((float)angle);
                this.m_g.DrawString(txt, drawFont, dp.Brush, 0f, 0f, strFmt);
                this.m_g.Restore(state);
            }
            this.m_drawCount++;
            return true;
        }

        /// <summary>
        /// Draws the legend's symbol image centred on the object's point. The width comes from
        /// GetSymbolSize at the current pixels per meter, and the height keeps the image's aspect
        /// ratio. Example: width 20 on a 40×30 image gives height 15 and a rectangle starting at
        /// (x-10, y-7.5).
        /// </summary>
        private bool DrawSymbol(DrawParams dp, GeoObject geoObj)
        {
            if (dp.DrawFirst)
            {
                dp.DrawMeter = this.MeterToScreenHD(1.0);
                dp.SymbolImage = dp.Legend.CreateSymbol(dp.SymbolImage, dp.SymbolPath, dp.DrawMeter);
                dp.DrawFirst = false;
            }
            if (dp.SymbolImage == null)
            {
                return true;
            }
            double sysx = geoObj.X;
            double sysy = geoObj.Y;
            PointF screenPt = this.SystemToScreenF(sysx, sysy);
            float w = (float)dp.Legend.GetSymbolSize(dp.DrawMeter);
            float h = (w * dp.SymbolImage.Height) / ((float)dp.SymbolImage.Width);
            RectangleF destRect = new RectangleF(screenPt.X - (w / 2f), screenPt.Y - (h / 2f), w, h);
            this.m_g.DrawImage(dp.SymbolImage, destRect);
            this.m_drawCount++;
            return true;
        }

        /// <summary>
        /// Draws a filled circle of diameter DrawPointSize centred on the point. When PointSizeUnit
        /// is "meter", the size is multiplied by pixels per meter: 5 m at 0.378 px/m gives a
        /// diameter of 1.89 px. The size is worked out once per batch.
        /// </summary>
        private bool DrawPoint(DrawParams dp, GeoObject geoObj)
        {
            float newSize;
            if (dp.DrawFirst)
            {
                dp.Brush = dp.Legend.CreatePointBrush(dp.Brush);
                dp.DrawFirst = false;
                newSize = (float)dp.Legend.PointSize;
                if (dp.Legend.PointSizeUnit == "meter")
                {
                    newSize *= (float)this.MeterToScreenHD(1.0);
                }
                dp.DrawPointSize = newSize;
            }
            PointF pt = this.SystemToScreenF(geoObj.X, geoObj.Y);
            float r = dp.DrawPointSize;
            // As in DrawPolygon, the colour-mapped colour is swapped into the cached SolidBrush
            // and then restored.
            if ((dp.ColorAttrID >= 0) && (dp.Legend.ColorMap != null))
            {
                Color makeColor = dp.Legend.ColorMap.GetColor(geoObj.ExtAttrs[dp.ColorAttrID].ToString());
                Color legBrushColor = ((SolidBrush)dp.Brush).Color;
                ((SolidBrush)dp.Brush).Color = makeColor;
                this.m_g.FillEllipse(dp.Brush, (float)(pt.X - (r / 2f)), (float)(pt.Y - (r / 2f)), r, r);
                ((SolidBrush)dp.Brush).Color = legBrushColor;
                this.m_drawCount++;
                return true;
            }
            this.m_g.FillEllipse(dp.Brush, (float)(pt.X - (r / 2f)), (float)(pt.Y - (r / 2f)), r, r);
            this.m_drawCount++;
            return true;
        }

        /// <summary>
        /// Draws a geo-referenced raster through GeoBigImageEx, which calls DrawTileImage for each
        /// tile. The first object of a batch rebuilds m_imageAttr only when alpha is not 1 or
        /// grayscale is on, so plain images are drawn without attributes. The legend is stored in
        /// m_imgLegend for the callback.
        /// </summary>
        private bool DrawPicture(DrawParams dp, GeoObject geoObj)
        {
            if (dp.DrawFirst)
            {
                double alpha = dp.Legend.ImageAlpha;
                bool grayScale = dp.Legend.ImageGrayScale;
                if (this.m_imageAttr != null)
                {
                    this.m_imageAttr.Dispose();
                    this.m_imageAttr = null;
                }
                if ((alpha != 1.0) || grayScale)
                {
                    ColorMatrix matrix = new ColorMatrix();
                    if (grayScale)
                    {
                        // Grayscale: each output channel becomes 0.299 R + 0.587 G + 0.114 B, the
                        // standard luma weights, while alpha is scaled by the legend's alpha.
                        matrix.Matrix00 = matrix.Matrix01 = matrix.Matrix02 = 0.299f;
                        matrix.Matrix10 = matrix.Matrix11 = matrix.Matrix12 = 0.587f;
                        matrix.Matrix20 = matrix.Matrix21 = matrix.Matrix22 = 0.114f;
                        matrix.Matrix33 = (float)alpha;
                        matrix.Matrix44 = 1f;
                    }
                    else
                    {
                        matrix.Matrix00 = 1f;
                        matrix.Matrix11 = 1f;
                        matrix.Matrix22 = 1f;
                        matrix.Matrix33 = (float)alpha;
                        matrix.Matrix44 = 1f;
                    }
                    this.m_imageAttr = new ImageAttributes();
                    this.m_imageAttr.SetColorMatrix(matrix);
                }
                dp.Pen = dp.Legend.CreatePen(dp.Pen, 0.0);
                this.m_imgLegend = dp.Legend;
                dp.DrawFirst = false;
            }
            if (!(geoObj is GeoImage))
            {
                return true;
            }
            if (!geoObj.Visible)
            {
                return true;
            }
            GeoImage img = (GeoImage)geoObj;
            int pointCount = img.PointCount(0);
            double[] points = img.Points[0];
            string fileName = "";
            // Relative image names are resolved against dp.ImagePath.
            if (Path.IsPathRooted(img.Contents))
            {
                fileName = img.Contents;
            }
            else
            {
                fileName = dp.ImagePath + @"\" + img.Contents;
            }
            // Bounding box of the image's control points, used only to measure its width on screen
            // for DrawImages.
            double minX = points[0];
            double minY = points[1];
            double maxX = points[0];
            double maxY = points[1];
            for (int i = 1; i < pointCount; i++)
            {
                minX = Math.Min(minX, points[2 * i]);
                minY = Math.Min(minY, points[(2 * i) + 1]);
                maxX = Math.Max(maxX, points[2 * i]);
                maxY = Math.Max(maxY, points[(2 * i) + 1]);
            }
            PointF leftdownScreen = this.SystemToScreenF(minX, maxY);
            PointF rightupScreen = this.SystemToScreenF(maxX, minY);
            GeoBigImageEx big = new GeoBigImageEx(fileName);
            double viewMinx = Math.Min(this.m_lbX, this.m_ltX);
            double viewMiny = Math.Min(this.m_lbY, this.m_rbY);
            double viewMaxx = Math.Max(this.m_rbX, this.m_rtX);
            double viewMaxy = Math.Max(this.m_ltY, this.m_rtY);
            int num10 = big.DrawImages(viewMinx, viewMiny, viewMaxx, viewMaxy, (int)(rightupScreen.X - leftdownScreen.X), this.IsPrinting, new GeoBigImage.DrawTileImageEvent(this.DrawTileImage));
            // A negative result makes the code call PrepareImages for the file and draw a second
            // time.
            if (num10 < 0)
            {
                big.PrepareImages(fileName, "", points, GIS.SystemCoord, null);
                num10 = big.DrawImages(viewMinx, viewMiny, viewMaxx, viewMaxy, (int)(rightupScreen.X - leftdownScreen.X), this.IsPrinting, new GeoBigImage.DrawTileImageEvent(this.DrawTileImage));
            }
            return true;
        }

        /// <summary>
        /// Warps one tile into the view. area holds four system corners as x,y pairs, read here as
        /// top-left, top-right, bottom-right and bottom-left, and each is rounded to a screen
        /// pixel. The tile is passed to AffineTrans with those corners, and the returned bitmap is
        /// drawn into the corners' bounding rectangle. Mono colour, mask colour and the colour
        /// matrix are applied on the way.
        /// </summary>
        private void DrawTileImage(Image image, double[] area)
        {
            Bitmap bitmap = (Bitmap)image;
            PointF pointf = this.SystemToScreenF(area[0], area[1]);
            Point srctopleft = new Point((pointf.X > 0.0) ? ((int)(pointf.X + 0.5)) : ((int)(pointf.X - 0.5)), (pointf.Y > 0.0) ? ((int)(pointf.Y + 0.5)) : ((int)(pointf.Y - 0.5)));
            pointf = this.SystemToScreenF(area[2], area[3]);
            Point srctopright = new Point((pointf.X > 0.0) ? ((int)(pointf.X + 0.5)) : ((int)(pointf.X - 0.5)), (pointf.Y > 0.0) ? ((int)(pointf.Y + 0.5)) : ((int)(pointf.Y - 0.5)));
            pointf = this.SystemToScreenF(area[4], area[5]);
            Point srcbottomright = new Point((pointf.X > 0.0) ? ((int)(pointf.X + 0.5)) : ((int)(pointf.X - 0.5)), (pointf.Y > 0.0) ? ((int)(pointf.Y + 0.5)) : ((int)(pointf.Y - 0.5)));
            pointf = this.SystemToScreenF(area[6], area[7]);
            Point srcbottomleft = new Point((pointf.X > 0.0) ? ((int)(pointf.X + 0.5)) : ((int)(pointf.X - 0.5)), (pointf.Y > 0.0) ? ((int)(pointf.Y + 0.5)) : ((int)(pointf.Y - 0.5)));
            int minx = srctopleft.X;
            int maxx = srctopleft.X;
            int miny = srctopleft.Y;
            int maxy = srctopleft.Y;
            minx = Math.Min(minx, srcbottomleft.X);
            miny = Math.Min(miny, srcbottomleft.Y);
            maxx = Math.Max(maxx, srcbottomleft.X);
            maxy = Math.Max(maxy, srcbottomleft.Y);
            minx = Math.Min(minx, srcbottomright.X);
            miny = Math.Min(miny, srcbottomright.Y);
            maxx = Math.Max(maxx, srcbottomright.X);
            maxy = Math.Max(maxy, srcbottomright.Y);
            minx = Math.Min(minx, srctopright.X);
            miny = Math.Min(miny, srctopright.Y);
            maxx = Math.Max(maxx, srctopright.X);
            maxy = Math.Max(maxy, srctopright.Y);
            Rectangle bounds = new Rectangle(minx, miny, maxx - minx, maxy - miny);
            Bitmap clipImage = null;
            // When the tile's screen box is more than twice the view in both width and height,
            // only the visible part of the bitmap is cut out before warping.
            if ((bounds.Width > (this.Width * 2)) && (bounds.Height > (this.Height * 2)))
            {
                Rectangle clipViewRect = new Rectangle(0, 0, this.Width, this.Height);
                clipViewRect.Intersect(bounds);
                PointF pf = this.ScreenToSystem(clipViewRect.Left, clipViewRect.Top);
                PointF pf2 = this.ScreenToSystem(clipViewRect.Left, clipViewRect.Bottom);
                PointF pf3 = this.ScreenToSystem(clipViewRect.Right, clipViewRect.Bottom);
                PointF pf4 = this.ScreenToSystem(clipViewRect.Right, clipViewRect.Top);
                // Maps between bitmap pixels, with y measured upward, and the tile's system
                // corners. The visible screen corners are taken back to system coordinates and
                // then into bitmap pixels, widened to whole pixels.
                TransCnv pict = new TransCnv(0.0, 0.0, (double)bitmap.Width, (double)bitmap.Height, area[6], area[7], area[4], area[5], area[2], area[3], area[0], area[1]);
                double x = 0.0;
                double y = 0.0;
                pict.Inv((double)pf.X, (double)pf.Y, ref x, ref y);
                int[] imgCoords = new int[] { (int)x, (int)y, (int)(x + 1.0), (int)(y + 1.0) };
                pict.Inv((double)pf2.X, (double)pf2.Y, ref x, ref y);
                imgCoords[0] = Math.Min((int)x, imgCoords[0]);
                imgCoords[1] = Math.Min((int)y, imgCoords[1]);
                imgCoords[2] = Math.Max((int)(x + 1.0), imgCoords[2]);
                imgCoords[3] = Math.Max((int)(y + 1.0), imgCoords[3]);
                pict.Inv((double)pf3.X, (double)pf3.Y, ref x, ref y);
                imgCoords[0] = Math.Min((int)x, imgCoords[0]);
                imgCoords[1] = Math.Min((int)y, imgCoords[1]);
                imgCoords[2] = Math.Max((int)(x + 1.0), imgCoords[2]);
                imgCoords[3] = Math.Max((int)(y + 1.0), imgCoords[3]);
                pict.Inv((double)pf4.X, (double)pf4.Y, ref x, ref y);
                imgCoords[0] = Math.Min((int)x, imgCoords[0]);
                imgCoords[1] = Math.Min((int)y, imgCoords[1]);
                imgCoords[2] = Math.Max((int)(x + 1.0), imgCoords[2]);
                imgCoords[3] = Math.Max((int)(y + 1.0), imgCoords[3]);
                // Image y runs upward, so the top of the crop rectangle is bitmap.Height minus the
                // largest y. The crop is clamped to the bitmap, and an empty result draws nothing.
                Rectangle clip = new Rectangle(imgCoords[0], bitmap.Height - imgCoords[3], imgCoords[2] - imgCoords[0], imgCoords[3] - imgCoords[1]);
                clip.Intersect(new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                if ((clip.Width == 0) || (clip.Height == 0))
                {
                    return;
                }
                clipImage = new Bitmap(clip.Width, clip.Height);
                Graphics g = Graphics.FromImage(clipImage);
                // The crop is copied onto a white background.
                g.FillRectangle(Brushes.White, 0, 0, clipImage.Width, clipImage.Height);
                g.DrawImage(bitmap, 0, 0, clip, GraphicsUnit.Pixel);
                g.Dispose();
                // The crop edges are converted back to upward-y pixel coordinates and through
                // pict.Cnv to system corners, so the screen corners and bounds describe the
                // cropped piece.
                imgCoords[0] = clip.Left;
                imgCoords[1] = bitmap.Height - clip.Bottom;
                imgCoords[2] = clip.Right;
                imgCoords[3] = bitmap.Height - clip.Top;
                double[] clipView = new double[8];
                pict.Cnv((double)imgCoords[0], (double)imgCoords[3], ref clipView[0], ref clipView[1]);
                pict.Cnv((double)imgCoords[2], (double)imgCoords[3], ref clipView[2], ref clipView[3]);
                pict.Cnv((double)imgCoords[2], (double)imgCoords[1], ref clipView[4], ref clipView[5]);
                pict.Cnv((double)imgCoords[0], (double)imgCoords[1], ref clipView[6], ref clipView[7]);
                pointf = this.SystemToScreenF(clipView[0], clipView[1]);
                srctopleft = new Point(pointf.X > 0.0 ? (int)(pointf.X + 0.5) : (int)(pointf.X - 0.5), pointf.Y > 0.0 ? (int)(pointf.Y + 0.5) : (int)(pointf.Y - 0.5));
                pointf = this.SystemToScreenF(clipView[2], clipView[3]);
                srctopright = new Point(pointf.X > 0.0 ? (int)(pointf.X + 0.5) : (int)(pointf.X - 0.5), pointf.Y > 0.0 ? (int)(pointf.Y + 0.5) : (int)(pointf.Y - 0.5));
                pointf = this.SystemToScreenF(clipView[4], clipView[5]);
                srcbottomright = new Point(pointf.X > 0.0 ? (int)(pointf.X + 0.5) : (int)(pointf.X - 0.5), pointf.Y > 0.0 ? (int)(pointf.Y + 0.5) : (int)(pointf.Y - 0.5));
                pointf = this.SystemToScreenF(clipView[6], clipView[7]);
                srcbottomleft = new Point(pointf.X > 0.0 ? (int)(pointf.X + 0.5) : (int)(pointf.X - 0.5), pointf.Y > 0.0 ? (int)(pointf.Y + 0.5) : (int)(pointf.Y - 0.5));
                minx = maxx = srctopleft.X;
                miny = maxy = srctopleft.Y;
                minx = Math.Min(minx, srcbottomleft.X);
                miny = Math.Min(miny, srcbottomleft.Y);
                maxx = Math.Max(maxx, srcbottomleft.X);
                maxy = Math.Max(maxy, srcbottomleft.Y);
                minx = Math.Min(minx, srcbottomright.X);
                miny = Math.Min(miny, srcbottomright.Y);
                maxx = Math.Max(maxx, srcbottomright.X);
                maxy = Math.Max(maxy, srcbottomright.Y);
                minx = Math.Min(minx, srctopright.X);
                miny = Math.Min(miny, srctopright.Y);
                maxx = Math.Max(maxx, srctopright.X);
                maxy = Math.Max(maxy, srctopright.Y);
                bounds = new Rectangle(minx, miny, maxx - minx, maxy - miny);
            }
            // Corners are shifted so none is negative before the native call and shifted back
            // afterwards. bounds keeps the original position, so the result is still drawn where
            // the tile belongs.
            if (minx < 0)
            {
                srctopleft.X -= minx;
                srcbottomleft.X -= minx;
                srcbottomright.X -= minx;
                srctopright.X -= minx;
            }
            if (miny < 0)
            {
                srctopleft.Y -= miny;
                srcbottomleft.Y -= miny;
                srcbottomright.Y -= miny;
                srctopright.Y -= miny;
            }
            // Key colour passed to AffineTrans and then made transparent in the returned bitmap.
            Color transColor = Color.FromArgb(250, 5, 5);
            IntPtr hbitmap = IntPtr.Zero;
            if (clipImage != null)
            {
                hbitmap = clipImage.GetHbitmap();
            }
            else
            {
                hbitmap = bitmap.GetHbitmap();
            }
            IntPtr zero = AffineTrans(this.Handle, hbitmap, srctopleft.X, srctopleft.Y, srcbottomleft.X, srcbottomleft.Y, srcbottomright.X, srcbottomright.Y, srctopright.X, srctopright.Y, transColor.R, transColor.G, transColor.B);
            // GetHbitmap creates a GDI object that the managed side must free, so it is deleted
            // right after the native call.
            DeleteObject(hbitmap);
            if (clipImage != null)
            {
                clipImage.Dispose();
            }
            if (minx < 0)
            {
                srctopleft.X += minx;
                srcbottomleft.X += minx;
                srcbottomright.X += minx;
                srctopright.X += minx;
            }
            if (miny < 0)
            {
                srctopleft.Y += miny;
                srcbottomleft.Y += miny;
                srcbottomright.Y += miny;
                srctopright.Y += miny;
            }
            if (zero != IntPtr.Zero)
            {
                // FromHbitmap makes a managed copy, which is why the returned handle is deleted
                // separately below.
                Bitmap drawImage = Image.FromHbitmap(zero);
                drawImage.MakeTransparent(transColor);
                // When a mono colour is set, a canvas is filled with that colour and the tile is
                // drawn over it with black keyed out, so black pixels show the mono colour.
                if (this.m_imgLegend.ImageMonoColor != Color.Black)
                {
                    Bitmap tmpImage = new Bitmap(drawImage.Width, drawImage.Height);
                    Graphics tmpG = Graphics.FromImage(tmpImage);
                    Brush brush = new SolidBrush(this.m_imgLegend.ImageMonoColor);
                    Rectangle rect = new Rectangle(0, 0, drawImage.Width, drawImage.Height);
                    tmpG.FillRectangle(brush, rect);
                    brush.Dispose();
                    ImageAttributes attr = new ImageAttributes();
                    attr.SetColorKey(Color.Black, Color.Black);
                    tmpG.DrawImage(drawImage, rect, 0, 0, drawImage.Width, drawImage.Height, GraphicsUnit.Pixel, attr);
                    tmpG.Dispose();
                    drawImage.Dispose();
                    drawImage = tmpImage;
                }
                // If MakeTransparent fails with the mask colour, a message box is shown and
                // masking is turned off on the legend for later tiles.
                if (this.m_imgLegend.ImageMask)
                {
                    try
                    {
                        drawImage.MakeTransparent(this.m_imgLegend.ImageMaskColor);
                    }
                    catch
                    {
                        MessageBox.Show("この画像を透過することはできません。");
                        this.m_imgLegend.ImageMask = false;
                    }
                }
                if (this.m_imageAttr != null)
                {
                    try
                    {
                        this.m_g.DrawImage(drawImage, bounds, 0, 0, drawImage.Width, drawImage.Height, GraphicsUnit.Pixel, this.m_imageAttr);
                    }
                    catch (Exception err)
                    {
                        string errString = err.ToString();
                    }
                }
                else
                {
                    this.m_g.DrawImage(drawImage, bounds);
                }
                DeleteObject(zero);
                drawImage.Dispose();
                this.m_drawCount++;
            }
        }

        /// <summary>
        /// Carries one batch's legend, file paths, colour attribute index and the GDI objects built
        /// from the legend. DrawFirst set to true makes the next Draw* call create those objects,
        /// and later calls in the batch reuse them. The creator must call Dispose after the batch.
        /// </summary>
        public class DrawParams
        {
            public bool DrawFirst = false;
            /// <summary>
            /// Selects the narrowed inner-line pen for the "Dual" and "JRLine" pen styles.
            /// </summary>
            public bool DrawDual = false;
            public GeoLegend Legend = null;
            public string SymbolPath = "";
            public string ImagePath = "";
            /// <summary>
            /// Pixels per ground meter at the time the batch started, used to size pens, fonts and
            /// symbols.
            /// </summary>
            public double DrawMeter = 0.0;
            public float DrawPointSize = 0f;
            /// <summary>
            /// Index into the object's ExtAttrs used for colour mapping; a negative value turns
            /// colour mapping off.
            /// </summary>
            public int ColorAttrID = -1;
            public Graphics g = null;
            public Pen Pen = null;
            public Brush Brush = null;
            public Font Font = null;
            public Font VFont = null;
            public Image SymbolImage = null;

            /// <summary>
            /// Releases every cached GDI object that was created; fields left null are skipped.
            /// </summary>
            public void Dispose()
            {
                if (this.Pen != null)
                {
                    this.Pen.Dispose();
                }
                if (this.Brush != null)
                {
                    this.Brush.Dispose();
                }
                if (this.Font != null)
                {
                    this.Font.Dispose();
                }
                if (this.VFont != null)
                {
                    this.VFont.Dispose();
                }
                if (this.SymbolImage != null)
                {
                    this.SymbolImage.Dispose();
                }
            }
        }
    }
}
