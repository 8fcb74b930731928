/*
 * Keeps a cache of MapTile objects keyed by tile key and draws the ones that overlap the
 * projector's viewport. SetView moves the NetMapProjector and adds an empty tile for each key
 * HitTiles reports. Render draws tiles that have images, asks empty visible tiles to load for
 * MapName, and evicts tiles that are far off screen or at another zoom. Mouse handlers pan and
 * zoom by calling SetView. SetView, Render and ClearContents lock the tile dictionary. Initialize
 * must run before any member that touches Projector, which is null until then.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace AlnoRex
{
  public class NetMapRenderer
  {
    /// <summary>
    /// Also serves as the lock for every method that changes or walks the tile set.
    /// </summary>
    private Dictionary<string, MapTile> Tiles;
    private System.Drawing.Imaging.ColorMatrix cm = null;
    private ImageAttributes ia = null;
    public string DebugMsg = "";
    public string MapName = "";
    public NetMapProjector Projector = null;
    private bool m_isMouseDown = false;
    private Point m_mouseDownPos;
    private Point m_mousePrevPos;
    /// <summary>
    /// Static, so all renderer instances share this wheel-notch counter.
    /// </summary>
    private static int m_mouseWheelEventSkip = 0;

    public NetMapRenderer() {
      Tiles = new Dictionary<string,MapTile>();
    }

    public void Initialize() {
      Projector = new NetMapProjector();
      cm = new System.Drawing.Imaging.ColorMatrix();
      ia = new System.Drawing.Imaging.ImageAttributes();
      // Starts the shared tile loader only if it is not already running.
      if (!MapTileLoader.IsAlive) MapTileLoader.Start();
    }

    public void Dispose() {
      if (ia != null) {
        ia.Dispose();
        ia = null;
      }
    }

    public void ClearContents() {
      lock (Tiles) {
        foreach (string key in Tiles.Keys) {
          MapTile tile = Tiles[key];
          tile.Clear();
        }
      }
    }

    public void Render(Graphics g) {
      lock (Tiles) {
        long t0 = System.DateTime.Now.Ticks;
        Rectangle boundsFull = Projector.Viewport;
        // Grows the viewport by one full width and height on each side. For example, 800x600 at
        // 0,0 becomes (-800,-600) with size 2400x1800.
        Rectangle boundsFullEx = new Rectangle(
          boundsFull.Left - boundsFull.Width,
          boundsFull.Top - boundsFull.Height,
          boundsFull.Width * 3,
          boundsFull.Height * 3);
        List<string> removeKeyList = new List<string>();
        foreach (string key in Tiles.Keys) {
          MapTile tile = Tiles[key];
          double tileOffX = (tile.TileX - Projector.OffsetX) * 256 + boundsFull.Width/2.0f;
          double tileOffY = (tile.TileY - Projector.OffsetY) * 256 + boundsFull.Height/2.0f;
          Rectangle boundsTile = new Rectangle((int)(tileOffX+0.5), (int)(tileOffY+0.5), 256, 256);
          // A tile must lie wholly inside the grown area, or it is evicted.
          if (!boundsFullEx.Contains(boundsTile)) {
            removeKeyList.Add(key);
            continue;
          }
          if (tile.Zoom != Projector.Zoom) {
            removeKeyList.Add(key);
            continue;
          }
          // Tiles inside the grown area but off screen are kept, but they are neither drawn nor
          // requested.
          if (boundsFull.IntersectsWith(boundsTile) || boundsTile.IntersectsWith(boundsFull)) {
            try {
              if (tile.Img != null) {
                // Images one pixel wide or narrower are not drawn.
                if (tile.Img.Width > 1) g.DrawImage(tile.Img, boundsTile);
              } else {
                // Starts loading the tile's image; it is drawn on a later Render once Img is set.
                tile.GetTileImage(MapName);
              }
            } catch (Exception ex) {
              string ss = ex.Message;
            }
          }
        }
        // Removal happens after the loop because changing a Dictionary while enumerating its Keys
        // throws.
        if (removeKeyList.Count > 0) {
          foreach (string key in removeKeyList) {
            MapTile tile = Tiles[key];
            tile.Dispose();
            Tiles.Remove(key);
          }
        }
        TimeSpan t1 = new TimeSpan(System.DateTime.Now.Ticks - t0);
        DebugMsg = t1.TotalMilliseconds + "[ms]";
      }
    }

    public void Resize(Control view) {
      // Reapplies the current view so the projection and tile set match the new size.
      Projector.Viewport = view.ClientRectangle;
      SetView(Projector.Lat, Projector.Lon, Projector.Zoom);
    }

    public void SetView(double latDeg, double lonDeg) {
      SetView(latDeg, lonDeg, Projector.Zoom);
    }

    public void SetView(int zoom) {
      SetView(Projector.Lat, Projector.Lon, zoom);
    }

    public void SetView(double latDeg, double lonDeg, int zoom) {
      lock (Tiles) {
        Projector.SetView(latDeg, lonDeg, zoom);
        Rectangle boundsView = Projector.Viewport;
        List<String> hitKeyList = Projector.HitTiles();
        foreach (string key in hitKeyList) {
          if (!Tiles.ContainsKey(key)) Tiles.Add(key, new MapTile(key));
        }
      }
    }
    /// <summary>
    /// Takes the degree width of 256 px at the centre of the active MapView. It then walks
    /// 180/2^(i-1) for i = 1..18 and returns the zoom just before the gap starts growing. For
    /// example, 1.5° is nearest 1.40625 at i = 8, and the gap grows at i = 9, so it returns 8.
    /// </summary>
    public int ScaleToZoom(double scale) {
      MapView view = MapView.ActiveMapView;
      int x = view.Width / 2;
      int y = view.Height / 2;
      PointF p0 = view.ScreenToSystem(x, y);
      PointF p1 = view.ScreenToSystem(x + 256, y);
      double t = Math.Abs(p1.X - p0.X) / 3600;
      double delta = double.MaxValue;
      double saved = 180;
      for (int i = 1; i <= 18; i++, saved /= 2) {
        double d = Math.Abs(saved - t);
        if (d < delta) delta = d;
        else return i - 1;
      }
      return 18;
    }
    public void SetView(double latDeg, double lonDeg, double scale, int viewW, int viewH, double realWidth) {
      lock (Tiles) {
        // Viewport is a public field, so its size can be set in place. For example, 800x600
        // becomes 1600x1200.
        Projector.Viewport.Width = viewW*2;
        Projector.Viewport.Height = viewH*2;
        int zoomToUse = ScaleToZoom(scale);
        // Limits the zoom to what MapName allows.
        zoomToUse = MapTileLoader.ClipZoom(MapName, zoomToUse);
        Projector.SetView(latDeg, lonDeg, zoomToUse);
        List<String> hitKeyList = Projector.HitTiles();
        foreach (string key in hitKeyList) {
          if (!Tiles.ContainsKey(key)) Tiles.Add(key, new MapTile(key));
        }
      }
    }
    /// <summary>
    /// Returns the four corners as x,y pairs: (minX,minY), (maxX,minY), (maxX,maxY), (minX,maxY).
    /// </summary>
    public double[] GetViewBounds() {
      double[] r = Projector.GetDataBounds();
      double[] w = new double[8];
      w[0] = r[0];
      w[1] = r[1];
      w[2] = r[2];
      w[3] = r[1];
      w[4] = r[2];
      w[5] = r[3];
      w[6] = r[0];
      w[7] = r[3];
      return w;
    }
    public double GetViewWidthByMeter() {
      return Projector.GetViewWidthByMeter();
    }
    public double MeterToScreenHD(double meter) {
      return Projector.MeterToScreenHD(meter);
    }
    public int MeterToScreenH(double meter) {
      return Projector.MeterToScreenH(meter);
    }
    public double ScreenToMeterH(int point) {
      return Projector.ScreenToMeterH(point);
    }
    public Point SystemToScreen(Point src) {
      return Projector.SystemToScreen(src);
    }
    public Point SystemToScreen(double srcX, double srcY) {
      return Projector.SystemToScreen(srcX, srcY);
    }
    public PointF SystemToScreenF(Point src) {
      return Projector.SystemToScreenF(src);
    }
    public PointF SystemToScreenF(double srcX, double srcY) {
      return Projector.SystemToScreenF(srcX, srcY);
    }
    public void SystemToScreenF(int pointCount, double[] points) {
      Projector.SystemToScreenF(pointCount, points);
    }
    public void SystemToScreen(double x, double y, ref double outx, ref double outy) {
      Projector.SystemToScreen(x, y, ref outx, ref outy);
    }
    public void ScreenToSystem(int x, int y, ref double sx, ref double sy) {
      Projector.ScreenToSystem(x, y, ref sx, ref sy);
    }
    public PointF ScreenToSystem(int x, int y) {
      return Projector.ScreenToSystem(x, y);
    }

    public void OnMouseDown(object sender, MouseEventArgs e) {
      if (e.Button == MouseButtons.Left) {
        m_isMouseDown = true;
        m_mouseDownPos = m_mousePrevPos = e.Location;
      }
    }

    public void OnMouseUp(object sender, MouseEventArgs e) {
      m_isMouseDown = false;
    }

    /// <summary>
    /// Converts the pixel delta since the last move into degrees per pixel, taken from the tile at
    /// the current integer offset. Dragging right lowers Lon and dragging down raises Lat. Updating
    /// m_mousePrevPos keeps each delta incremental.
    /// </summary>
    public void OnMouseMove(object sender, MouseEventArgs e) {
      if (e.Button == MouseButtons.Left && m_isMouseDown) {
        Point mousePos = e.Location;
        int deltaX = (int)(mousePos.X - m_mousePrevPos.X);
        int deltaY = (int)(mousePos.Y - m_mousePrevPos.Y);
        double degX1 = Math.Abs(MapTileLoader.GetLongitude((int)Projector.OffsetX + 1, Projector.Zoom) - MapTileLoader.GetLongitude((int)Projector.OffsetX, Projector.Zoom)) / 256;
        double degY1 = Math.Abs(MapTileLoader.GetLatitude((int)Projector.OffsetY + 1, Projector.Zoom) - MapTileLoader.GetLatitude((int)Projector.OffsetY, Projector.Zoom)) / 256;
        double nextLon = Projector.Lon - degX1 * deltaX;
        double nextLat = Projector.Lat + degY1 * deltaY;
        SetView(nextLat, nextLon, Projector.Zoom);
        m_mousePrevPos = mousePos;
      }
    }

    public void OnMouseWheel(object sender, MouseEventArgs e) {
      if (!Projector.Viewport.Contains(e.X, e.Y)) return;
      // Needs two net notches in one direction before acting, since +1 then -1 returns to 0.
      m_mouseWheelEventSkip += (e.Delta > 0 ? 1 : -1);
      if (Math.Abs(m_mouseWheelEventSkip) < 2) return;
      m_mouseWheelEventSkip = 0;
      int d = (e.Delta > 0 ? 1 : -1);
      if (d > 0 && Projector.Zoom >= 18) return;
      if (d < 0 && Projector.Zoom <= 1) return;
      PointF mpos = ScreenToSystem(e.X, e.Y);
      // Re-centres on the cursor's position, turning arc-seconds into degrees with Y as latitude
      // and X as longitude, and moves one zoom step.
      SetView((double)(mpos.Y / 3600), (double)(mpos.X / 3600), Projector.Zoom + d);
    }

    private void OnMouseEnter(object sender, System.EventArgs e) {
    }
  }
}
