/*
 * Holds a map view (centre latitude and longitude, zoom, pixel Viewport) and derives from it
 * several values. It keeps the centre's fractional tile coordinate, the viewport's width in
 * meters, a display scale and a TransCnv mapping. That mapping links screen pixels, with y counted
 * upward, to lon/lat in arc-seconds. SetView clamps the zoom and then calls SetupParams.
 * SetupParams reads Viewport, so Viewport must be set first. Every System/Screen conversion uses
 * m_tr, which stays null until SetupParams has run. HitTiles lists the keys of the 256-pixel tiles
 * that cover the viewport around the centre.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace AlnoRex {
  public class NetMapProjector {
    public Rectangle Viewport;
    public double Lat = 0;
    public double Lon = 0;
    public double Scale = 0;
    public int Zoom;
    public int ScreenDPI = 96;
    private double m_offsetX = 0;
    private double m_offsetY = 0;
    private double m_rw = 0; // realwidth

    /// <summary>
    /// Cnv maps bottom-up screen pixels to arc-second lon/lat, and Inv maps them back.
    /// </summary>
    private TransCnv m_tr = null;

    public NetMapProjector() {
    }

    public double OffsetX {
      get { return m_offsetX; }
    }
    public double OffsetY {
      get { return m_offsetY; }
    }
    public double RealWidth {
      get { return m_rw; }
    }

    public void SetView(double latDeg, double lonDeg, int zoom) {
      // Clamps zoom to 1..18, so 0 becomes 1 and 20 becomes 18.
      if (zoom < 1) zoom = 1;
      else if (zoom > 18) zoom = 18;
      Zoom = zoom;
      Lat = latDeg;
      Lon = lonDeg;
      SetupParams();
    }
    public void SetupParams()
    {
      // The centre's fractional tile coordinate; the viewport's centre pixel is mapped onto it.
      m_offsetX = MapTileLoader.GetTileX(Lon, Zoom);
      m_offsetY = MapTileLoader.GetTileY(Lat, Zoom);

      PointF pLonLatLeftTop = ScreenToLatLonNoClip(Viewport.Left, Viewport.Top);
      PointF pLonLatRightTop = ScreenToLatLonNoClip(Viewport.Right, Viewport.Top);
      PointF pLonLatLeftBottom = ScreenToLatLonNoClip(Viewport.Left, Viewport.Bottom);
      PointF pLonLatRightBottom = ScreenToLatLonNoClip(Viewport.Right, Viewport.Bottom);
      // Measured along the bottom edge, with both points on the bottom-left latitude.
      m_rw = Measure.Distance(
        pLonLatLeftBottom.X, pLonLatLeftBottom.Y,
        pLonLatRightBottom.X, pLonLatLeftBottom.Y);
      // unit : meter
      double st = 3600;
      // The screen rectangle (0,0)-(W,H) is paired with the corners in this order: left-bottom,
      // right-bottom, right-top, left-top.
      m_tr = new TransCnv(0, 0, Viewport.Width, Viewport.Height,
        pLonLatLeftBottom.X*st, pLonLatLeftBottom.Y*st,
        pLonLatRightBottom.X*st, pLonLatRightBottom.Y*st,
        pLonLatRightTop.X*st, pLonLatRightTop.Y*st,
        pLonLatLeftTop.X*st, pLonLatLeftTop.Y*st);
      // Gives the viewport width in physical meters, for example 960 px / 96 DPI = 10 in = 0.254
      // m. A real width of 2540 m then gives Scale 10000.
      double v1inchWide = (Viewport.Width / (double)ScreenDPI) * 0.0254f;
      Scale = m_rw / v1inchWide;
    }
    /// <summary>
    /// Sets up a single 256-pixel view of one tile given by its key. Lon and Lat come from the
    /// tile's integer corner.
    /// </summary>
    private void SetupParams(string tileKey)
    {
      int tx = 0, ty = 0, zoom = 0;
      MapTile.KeyToTile(tileKey, ref tx, ref ty, ref zoom);
      Lon = MapTileLoader.GetLongitude(tx, zoom);
      Lat = MapTileLoader.GetLatitude(ty, zoom);
      Zoom = zoom;
      m_offsetX = MapTileLoader.GetTileX(Lon, Zoom);
      m_offsetY = MapTileLoader.GetTileY(Lat, Zoom);

      Viewport = new Rectangle(0, 0, 256, 256);
      double mlon0 = MapTileLoader.GetLongitude(tx + 0, zoom);
      double lon0 = mlon0;
      double mlon1 = MapTileLoader.GetLongitude(tx + 1, zoom);
      double lon1 = mlon1;
      double mlat0 = MapTileLoader.GetLatitude(ty + 0, zoom);
      double lat0 = mlat0;
      double mlat1 = MapTileLoader.GetLatitude(ty + 1, zoom);
      double lat1 = mlat1;

      // Edge ty+1 is used as the bottom, matching the order of corners passed to TransCnv.
      m_rw = Measure.Distance(mlon0, lat1, mlon1, lat1);

      double st = 3600;
      m_tr = new TransCnv(0, 0, Viewport.Width, Viewport.Height,
        mlon0 * st, lat1 * st,
        mlon1 * st, lat1 * st,
        lon1 * st, lat0 * st,
        lon0 * st, lat0 * st);
      double v1inchWide = (256 / (double)ScreenDPI) * 0.0254f;
      Scale = m_rw / v1inchWide;
    }

    private Point LatLonToScreen(double lon, double lat) {
      double tileX = MapTileLoader.GetTileX(lon, Zoom);
      double tileY = MapTileLoader.GetTileY(lat, Zoom);
      // Tile offset from the centre times 256, plus half the viewport. For example, tileX 100.5
      // with offset 100.0 and width 800 gives 128 + 400 = 528.
      double px = (tileX - m_offsetX) * 256.0 + Viewport.Width / 2.0f;
      double py = (tileY - m_offsetY) * 256.0 + Viewport.Height / 2.0f;
      return new Point((int)px, (int)py);
    }

    private PointF ScreenToLatLon(int px, int py) {
      double tileX = (px - Viewport.Width / 2.0f) / 256.0 + m_offsetX;
      double tileY = (py - Viewport.Height / 2.0f) / 256.0 + m_offsetY;
      double lon = MapTileLoader.GetLongitude(tileX, Zoom);
      double lat = MapTileLoader.GetLatitude(tileY, Zoom);
      return new PointF((float)lon, (float)lat);
    }

    private PointF ScreenToLatLonNoClip(int px, int py) {
      double tileX = (px - Viewport.Width / 2.0f) / 256.0 + m_offsetX;
      double tileY = (py - Viewport.Height / 2.0f) / 256.0 + m_offsetY;
      double lon = MapTileLoader.GetLongitudeNoClip(tileX, Zoom);
      double lat = MapTileLoader.GetLatitude(tileY, Zoom);
      return new PointF((float)lon, (float)lat);
    }

    public bool HitTest(double x, double y) {
      double[] w = GetDataBounds();
      // Inclusive test against the axis-aligned bounds, in arc-seconds.
      return !(x < w[0] || x > w[2] || y < w[1] || y > w[3]);
    }
    /// <summary>
    /// Returns {minX, minY, maxX, maxY} of the four corners. Because y is flipped, the top corners
    /// carry the larger Y.
    /// </summary>
    public double[] GetDataBounds() {
      PointF p0 = ScreenToSystem(Viewport.Left, Viewport.Top);
      PointF p1 = ScreenToSystem(Viewport.Right, Viewport.Top);
      PointF p2 = ScreenToSystem(Viewport.Left, Viewport.Bottom);
      PointF p3 = ScreenToSystem(Viewport.Right, Viewport.Bottom);
      double x0 = Math.Min(p2.X, p0.X);
      double y0 = Math.Min(p2.Y, p3.Y);
      double x1 = Math.Max(p3.X, p1.X);
      double y1 = Math.Max(p0.Y, p1.Y);
      return new double[] { x0, y0, x1, y1 };
    }

    /// <summary>
    /// Steps out from the centre one tile per 256 px on each side. For an 800x600 viewport, the x
    /// loops run at 400,144 and 400,656, giving columns off-2..off+2. The y loops do the same,
    /// giving 25 keys.
    /// </summary>
    public List<string> HitTiles() {
      int tile = 256;
      int startTX, endTX, startTY, endTY;
      startTX = (int)OffsetX;
      for (int x = Viewport.Width / 2; x >= 0; x -= tile)
        startTX--;
      endTX = (int)OffsetX;
      for (int x = Viewport.Width / 2; x <= Viewport.Width; x += tile)
        endTX++;
      startTY = (int)OffsetY;
      for (int y = Viewport.Height / 2; y >= 0; y -= tile)
        startTY--;
      endTY = (int)OffsetY;
      for (int y = Viewport.Height / 2; y <= Viewport.Height; y += tile)
        endTY++;

      List<string> list = new List<string>();
      for (int tx = startTX; tx <= endTX; tx++) {
        for (int ty = startTY; ty <= endTY; ty++)
          list.Add(MapTile.TileKey(tx, ty, Zoom));
      }
      return list;
    }
    public double GetViewWidthByMeter() {
      return m_rw;
    }
    public double MeterToScreenHD(double meter) {
      // Scales meters by Viewport.Width / RealWidth, so 500 m with a 2000 m width over 800 px
      // gives 200 px.
      return meter > 0 ? meter/m_rw * Viewport.Width : meter/m_rw * Viewport.Width;
    }
    public int MeterToScreenH(double meter) {
      // Rounds half away from zero, so -1.5 px becomes -2.
      return meter > 0 ? (int)(meter/m_rw * Viewport.Width + 0.5) : (int)(meter/m_rw * Viewport.Width - 0.5);
    }
    public double ScreenToMeterH(int point) {
      return point * m_rw / Viewport.Width;
    }
    public Point SystemToScreen(Point src)
    {
      return SystemToScreen((double)src.X, (double)src.Y);
    }
    public Point SystemToScreen(double srcX, double srcY)
    {
      double outx = 0, outy = 0;
      SystemToScreen(srcX, srcY, ref outx, ref outy);
      return new Point(outx > 0 ? (int)(outx + 0.5) : (int)(outx - 0.5),
        outy > 0 ? (int)(outy + 0.5) : (int)(outy - 0.5));
    }
    public PointF SystemToScreenF(Point src)
    {
      return SystemToScreenF((double)src.X, (double)src.Y);
    }
    public PointF SystemToScreenF(double srcX, double srcY)
    {
      double outx = 0, outy = 0;
      SystemToScreen(srcX, srcY, ref outx, ref outy);
      return new PointF((float)outx, (float)outy);
    }
    /// <summary>
    /// points holds interleaved x,y pairs, converted in place. It needs at least 2*pointCount
    /// entries.
    /// </summary>
    public void SystemToScreenF(int pointCount, double[] points)
    {
      m_tr.Inv(pointCount, points);
      for (int i = 0; i < pointCount; i++)
        points[2 * i + 1] = Viewport.Height - points[2 * i + 1];
    }

    public void SystemToScreen(double x, double y, ref double outx, ref double outy)
    {
      m_tr.Inv(x, y, ref outx, ref outy);
      // m_tr counts y upward, so y is flipped back to the top-down screen axis.
      outy = Viewport.Height - outy;
    }

    public void ScreenToSystem(int x, int y, ref double sx, ref double sy)
    {
      sx = (double)x;
      // Flips screen y to the bottom-up axis that m_tr expects.
      sy = (double)(Viewport.Height - y);
      m_tr.Cnv(ref sx, ref sy);
    }
    public PointF ScreenToSystem(int x, int y)
    {
      double sx = (double)x;
      double sy = (double)(Viewport.Height - y);
      m_tr.Cnv(ref sx, ref sy);
      return new PointF((float)sx, (float)sy);
    }
  }
}
