/*
 * Each instance covers one lon/lat rectangle of terrain and prepares its mesh and map texture on a
 * background worker before the graphics thread uploads them. StartJob queues the tile, and the
 * worker takes queued tiles in order. For each one it samples a 31×31 height grid from DemBase,
 * builds vertices with face-averaged normals, renders a 512-pixel map image into a PNG stream, and
 * marks the tile Prepared. CheckJob, run with the GraphicsDevice, then turns Verts and ImageStream
 * into a VertexBuffer and Texture2D and attaches a shared index buffer. Static state (job queue,
 * worker threads, tile count, index caches) is shared by all tiles, and disposing the last tile
 * stops the worker and frees the cached index buffers. HitTest, Distance and DistanceComparer let
 * callers cull tiles against the view and order them by distance from the camera.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework.Graphics;
using AlnoRex;
using AlnoRex.DataConvert.DEM;
using Microsoft.Xna.Framework;
using AlnoRex.Coordinate;
using System.IO;
using System.Diagnostics;
using Microsoft.Xna.Framework.Content;
using System.Threading;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Collections;

namespace MiroNor.TerrainView {
  internal class TerrainTile
  {
    /// <summary>
    /// Index arrays keyed by grid size and shared by all tiles; the worker reads them for normal
    /// calculation.
    /// </summary>
    static Dictionary<int, short[]> m_indices = new Dictionary<int, short[]>();
    /// <summary>
    /// GPU index buffers keyed by grid size and shared by all tiles; they are disposed only when
    /// the last tile is disposed.
    /// </summary>
    static Dictionary<int, IndexBuffer> m_ibs = new Dictionary<int, IndexBuffer>();

    /// <summary>
    /// Created once by the first constructor; Make2DViewImage uses Invert to get renderer
    /// coordinates from lon/lat and Convert to turn renderer bounds back into lon/lat.
    /// </summary>
    static GeoTransrator m_trFromSys = null;

    //平行処理用
    static int m_runningThread = 0;
    /// <summary>
    /// Queue of tiles waiting for the worker; every access locks this list with Monitor.
    /// </summary>
    static List<TerrainTile> m_jobs = new List<TerrainTile>();
    static List<Thread> m_threads = new List<Thread>();
    /// <summary>
    /// Set when the worker starts and cleared when the last tile is disposed, which ends the worker
    /// loop.
    /// </summary>
    public static bool IsAlive = false;

    public enum TileStates{
      None,
      Preparing,
      Prepared
    }


    /// <summary>
    /// Live tile count, raised in the constructor and lowered in Dispose; reaching zero triggers
    /// shutdown of the shared state.
    /// </summary>
    static int m_tileCount = 0;
    public static int PreparedTileCount = 0;
    /// <summary>
    /// Estimated bytes set by CheckJob, e.g. 512×512×4 = 1,048,576 for the texture plus 961
    /// vertices × 32 bytes = 30,752.
    /// </summary>
    public int UsingResourceSize = 0;

    /// <summary>
    /// Moves None → Preparing in StartJob and Preparing → Prepared in the worker; Dispose resets it
    /// to None.
    /// </summary>
    public TileStates State = TileStates.None;
    public string GridID = "";
    public VertexBuffer VB = null;
    public IndexBuffer IB = null;
    public Texture2D Texture = null;

    /// <summary>
    /// Bounds in degrees that the worker samples; they must be set before StartJob.
    /// </summary>
    public double lonMin = 0;
    public double lonMax = 0;
    public double latMin = 0;
    public double latMax = 0;
    /// <summary>
    /// Four world-space corners used by Distance and, through the midpoints of 0–1 and 2–3, by
    /// Make2DViewImage.
    /// </summary>
    public Vector3[] corners = new Vector3[4];
    public float maxH = 0;
    public float minH = 0;

    /// <summary>
    /// Handoff from the worker to CheckJob, which nulls both after uploading them.
    /// </summary>
    public VertexPositionNormalTexture[] Verts = null;
    public MemoryStream ImageStream = null;

    /// <summary>
    /// Cells per side; the vertex grid has GridSize + 1 points per side.
    /// </summary>
    public int GridSize = 0;



    /// <summary>
    /// The first tile also creates the shared coordinate transform and starts one worker thread.
    /// </summary>
    public TerrainTile() {
      m_tileCount++;
      State = TileStates.None;

      //初期化
      if(m_trFromSys == null) {
        GeoCoord fromCoord = new GeoCoord(GeoCoordTypes.WorldJGD2000, Units.Degree);
        m_trFromSys = new GeoTransrator(GIS.SystemCoord, fromCoord);
      }


      //平行処理を起動
      try {
        if(!IsAlive) {
          IsAlive = true;
          int thread = 1;

          for(int i = 0; i < thread; i++) {
            var td = new Thread(BackTileWorker);
            td.Start();
            m_threads.Add(td);
          }
        }
      }catch { }

    }

    //オブジェクトを破棄
    public void Dispose() {

      // Leaving the queue keeps the worker from picking the tile up, and the State reset makes the
      // worker skip a tile it already dequeued.
      CancelJob();
      State = TileStates.None;

      if(VB != null) {
        VB.Dispose();
        VB = null;
      }
      // The index buffer belongs to the shared m_ibs cache, so only the reference is dropped here.
      if(IB != null) {
        IB = null;
      }
      if(Texture != null) {
        Texture.Dispose();
        Texture = null;
      }
      m_tileCount--;

      //最後のTerraonTile破棄時に平行処理を終了させる
      if(m_tileCount <= 0) {
        IsAlive = false;
        m_jobs.Clear();

        //タイムアウト付きで待機
        int TimeOut = 0;
        // Polls every 100 ms; TimeOut passes 500 after six sleeps, so the wait is about 600 ms at
        // most before the threads are aborted and joined anyway.
        while(m_runningThread > 0) {
          if(TimeOut > 500) {
            break;
          }
          try
          {
              Thread.Sleep(100);
          }
          catch { }
          TimeOut += 100;
        }
        m_runningThread = 0;


        foreach(var td in m_threads) {
          if(td != null) {
            td.Abort();
            td.Join();
          }
        }
        m_threads.Clear();

        m_indices.Clear();
        foreach(var key in m_ibs.Keys) {
          m_ibs[key].Dispose();
        }
        m_ibs.Clear();
      }

    }


    /// <summary>
    /// For size 30 this builds 30×30×6 = 5,400 indices; because indices are shorts, (size + 1)² − 1
    /// must stay at or below 32,767.
    /// </summary>
    public IndexBuffer GetIndexBuffer(GraphicsDevice device, int size) {
      if(!m_ibs.ContainsKey(size)) {
        short[] inds = CreateIndices(size + 1, size + 1);
        IndexBuffer IB = new IndexBuffer(device, typeof(short), inds.Length, BufferUsage.None);
        IB.SetData(inds);
        IB.Tag = true;
        m_ibs.Add(size, IB);
      }
      return m_ibs[size];
    }

    private short[] GetIndices(int size) {
      if(!m_indices.ContainsKey(size)) {
        short[] inds = CreateIndices(size + 1, size + 1);
        m_indices.Add(size, inds);
      }
      return m_indices[size];
    }



    /// <summary>
    /// Two triangles per cell, with k = (column + row × cells per row) × 6; for gridW 31, cell
    /// (0,0) gives triangles 32,1,0 and 32,0,31.
    /// </summary>
    private static short[] CreateIndices(int gridW, int gridH) {
      int Surfaces = (gridW - 1) * (gridH - 1) * 6;
      short[] inds = new short[Surfaces];
      for(int j = 0; j < (gridW - 1); j++) {
        for(int i = 0; i < (gridH - 1); i++) {
          int k = (j + (i * (gridW - 1))) * 6;
          inds[k] = (short)((j + 1) + ((i + 1) * gridW));
          inds[k + 1] = (short)((j + 1) + (i * gridW));
          inds[k + 2] = (short)(j + (i * gridW));

          inds[k + 3] = (short)((j + 1) + ((i + 1) * gridW));
          inds[k + 4] = (short)(j + (i * gridW));
          inds[k + 5] = (short)(j + ((i + 1) * gridW));
        }
      }
      return inds;
    }


    //カメラの視界と、地形のオーバーラップ判定
    public bool HitTest(GraphicsDevice device, BasicEffect effect) {
      //地形矩形の配列
      Vector3[] points = new Vector3[16];

      //矩形周囲
      points[0] = VirtualEarth.LatLonToWorld(lonMin, latMax, minH);
      // Even entries sit at minH and odd ones at maxH while walking the four corners, so entries
      // 0–7 bound the tile's height range.
      points[1] = VirtualEarth.LatLonToWorld(lonMin, latMax, maxH);
      points[2] = VirtualEarth.LatLonToWorld(lonMin, latMin, minH);
      points[3] = VirtualEarth.LatLonToWorld(lonMin, latMin, maxH);
      points[4] = VirtualEarth.LatLonToWorld(lonMax, latMin, minH);
      points[5] = VirtualEarth.LatLonToWorld(lonMax, latMin, maxH);
      points[6] = VirtualEarth.LatLonToWorld(lonMax, latMax, minH);
      points[7] = VirtualEarth.LatLonToWorld(lonMax, latMax, maxH);

      //矩形(こっちの方が処理が小さい)
      points[8] = (points[0] + points[2]) * 0.5f;
      // Edge midpoints of the bottom (8–11) and top (12–15) rectangles add samples, so a large
      // tile can be detected even when all its corners project off screen.
      points[9] = (points[2] + points[4]) * 0.5f;
      points[10] = (points[4] + points[6]) * 0.5f;
      points[11] = (points[6] + points[0]) * 0.5f;
      points[12] = (points[1] + points[3]) * 0.5f;
      points[13] = (points[3] + points[5]) * 0.5f;
      points[14] = (points[5] + points[7]) * 0.5f;
      points[15] = (points[7] + points[1]) * 0.5f;

      //画面に換算したときの矩形
      float minX = float.MaxValue;
      float minY = float.MaxValue;
      float maxX = float.MinValue;
      float maxY = float.MinValue;


      var viewPort = new RectangleF(0.0f, 0.0f, device.Viewport.Width, device.Viewport.Height);

      foreach(var p in points) {

        // Returns as soon as any projected point lands inside the viewport.
        var p2 = device.Viewport.Project(p, effect.Projection, effect.View, effect.World);

        if(viewPort.Contains(p2.X, p2.Y))
          return true;

        // Otherwise the screen bounding box of all 16 points is built, and the tile counts as
        // visible when that box overlaps or encloses the viewport.
        minX = Math.Min(minX, p2.X);
        minY = Math.Min(minY, p2.Y);
        maxX = Math.Max(maxX, p2.X);
        maxY = Math.Max(maxY, p2.Y);
      }


      //画面をカバーする地形矩形の座標
      var coveredRect = new RectangleF(minX, minY, maxX - minX, maxY - minY);
      ////接触判定

      return viewPort.IntersectsWith(coveredRect)
        || viewPort.Contains(coveredRect)
        || coveredRect.Contains(viewPort);

    }


    //カメラから地形矩形までの最短距離を返す
    public double Distance(Vector3 point) {
      // A lon/lat box is built from the corners, and the result is the shortest straight distance
      // from the point to any corner.
      double lon = 0;
      double lat = 0;
      double hei = 0;

      double minLon = double.MaxValue;
      double minLat = double.MaxValue;
      double maxLon = double.MinValue;
      double maxLat = double.MinValue;

      for(int i = 0; i < corners.Length; i++) {
        VirtualEarth.WorldToLatLon(corners[i], ref lon, ref lat, ref hei);

        minLon = Math.Min(minLon, lon);
        minLat = Math.Min(minLat, lat);
        maxLon = Math.Max(maxLon, lon);
        maxLat = Math.Max(maxLat, lat);

      }

      // lon, lat and hei are reused here to hold the point's own position.
      VirtualEarth.WorldToLatLon(point, ref lon, ref lat, ref hei);

      double min4 = double.MaxValue;
      for(int i = 0; i < corners.Length; i++) {
        min4 = Math.Min(VirtualEarth.Distance(corners[i], point), min4);
      }

      //矩形に重なっている場合、視点の標高を返す
      if(lon < minLon || lon > maxLon || lat < minLat || lat > maxLat) {
        ;
      } else {
        // When the point lies inside the tile's lon/lat box, its height replaces the corner
        // distance if it is smaller.
        min4 = Math.Min(min4, hei);
      }

      return min4;
    }


    #region ジョッブ管理

    //ジョッブ実行指令
    public void CheckJob(GraphicsDevice device) {
      // After Prepared, acts only once, because it consumes Verts and ImageStream and nulls both.
      if(State == TileStates.Prepared && ImageStream != null && Verts != null) {
        //テクスチャ生成
        UsingResourceSize = 0;
        if(ImageStream != null) {
          // The new texture is created before the old one is disposed and replaced.
          Texture2D newTexture = Texture2D.FromStream(device, ImageStream);
          if(Texture != null)
            Texture.Dispose();
          Texture = newTexture;
          ImageStream.Dispose();
          ImageStream = null;
          UsingResourceSize += Texture.Width * Texture.Height * 4;
        }

        //バッファ生成

        //頂点配列
        if(Verts != null) {
          VertexBuffer newVB = new VertexBuffer(device, typeof(VertexPositionNormalTexture), Verts.Length, BufferUsage.None);
          newVB.SetData(Verts);
          if(VB != null)
            VB.Dispose();
          VB = newVB;
          Verts = null;
          UsingResourceSize += VB.VertexCount * Marshal.SizeOf(typeof(VertexPositionNormalTexture));
        }

        // GridSize was set by the worker, so the index layout matches the uploaded vertices.
        IB = GetIndexBuffer(device, GridSize);
      }
    }

    /// <summary>
    /// Only tiles in None are queued, so repeated calls while Preparing or Prepared do nothing.
    /// </summary>
    public void StartJob() {

      if(State == TileStates.None) {
        State = TileStates.Preparing;
        bool lockflg = false;
        try {
          Monitor.Enter(m_jobs, ref lockflg);
          m_jobs.Add(this);

        } finally {
          if(lockflg)
            Monitor.Exit(m_jobs);
        }
      }

    }

    /// <summary>
    /// Also works when the tile is not queued; Remove simply finds nothing.
    /// </summary>
    public void CancelJob() {
      //平行処理ジョッブから削除
      bool lockflg = false;
      try {
        Monitor.Enter(m_jobs, ref lockflg);

        m_jobs.Remove(this);

      } finally {
        if(lockflg)
          Monitor.Exit(m_jobs);
      }
    }

    void BackTileWorker() {
      bool lockflg = false;

      try {
        Monitor.Enter(m_jobs, ref lockflg);
        // Counted under the queue lock so that Dispose can wait for the worker to leave.
        m_runningThread++;

      } finally {
        if(lockflg)
          Monitor.Exit(m_jobs);
      }


      // Each sampled lon/lat is converted into system coordinates with this transform before
      // LatLonToWorld.
      GeoCoord basecoord = new GeoCoord(GeoCoordTypes.WorldJGD2000, Units.Degree);
      GeoCoord systemcoord = new GeoCoord(GIS.SystemCoord.Coord, Units.Degree);
      GeoTransrator Trfm = new GeoTransrator(basecoord, systemcoord);

      while(IsAlive) {

        try {
          TerrainTile job = null;
          lockflg = false;
          try {
            Monitor.Enter(m_jobs, ref lockflg);
            if(m_jobs.Count > 0) {
              job = m_jobs[0];
              m_jobs.RemoveAt(0);
            }

          } finally {
            if(lockflg)
              Monitor.Exit(m_jobs);

          }
          // Empty queue: the worker sleeps 100 ms and polls again.
          if(job == null) {
            try {
              Thread.Sleep(100);
            } catch { }

            continue;
          }


          // Tiles cancelled or disposed after being dequeued have been reset to None and are
          // skipped.
          if(job.State != TileStates.Preparing)
            continue;


          //地形処理
          int GridSize = 30;
          // A fixed 30 cells per side gives 31 × 31 = 961 vertices.
          int GridW = GridSize + 1;
          int GridH = GridSize + 1;
          int GridCount = GridW * GridH;
          double ModW = job.lonMax - job.lonMin;
          double ModH = job.latMax - job.latMin;


          VertexPositionNormalTexture[] Vertexs = new VertexPositionNormalTexture[GridCount];

          int c = 0;
          double minh = Double.MaxValue;
          double maxh = Double.MinValue;
          for(int y = 0; y < GridH; y++) {
            for(int x = 0; x < GridW; x++) {

              // Longitude runs west to east and latitude north to south, so row 0 is the north
              // edge with v = 0; at x = 15 of 30 the longitude is the tile's midpoint.
              double lon = job.lonMin + ModW * x / (GridW - 1);
              double lat = job.latMax - ModH * y / (GridH - 1);
              //たまに1秒とか遠いデータを読み取ることがあるので
              lon = (lon > job.lonMax) ? job.lonMax : lon;
              lat = (lat < job.latMin) ? job.latMin : lat;

              // Heights are looked up with degrees × 3600, before the transform changes lon and
              // lat.
              double H = DemBase.GetHeight(lon * 3600, lat * 3600, DemBase.CalcHeightModes.Detail);
              Trfm.Convert(ref lon, ref lat);

              Vector3 world = VirtualEarth.LatLonToWorld(lon, lat, H);
              minh = Math.Min(minh, H);
              maxh = Math.Max(maxh, H);

              float u = (float)x / (float)(GridW - 1);
              float v = (float)y / (float)(GridH - 1);

              Vertexs[c].Position = world;
              Vertexs[c].TextureCoordinate = new Vector2(u, v);

              //球面法線
              Vertexs[c].Normal = world;
              // CalculateNormals resets every normal, so these radial values are replaced by
              // face-based normals.
              Vertexs[c].Normal.Normalize();

              c++;
            }

            // Uses the same triangle layout as the GPU index buffer, so the normals match the
            // drawn triangles.
            short[] Indices = GetIndices(GridSize);
            CalculateNormals(Vertexs, Indices);

            job.GridSize = GridSize;
            job.Verts = Vertexs;
            job.minH = (float)minh;
            job.maxH = (float)maxh;

          }
          //2D画像
          Bitmap img2d = Make2DViewImage(job);

          // The image is PNG-encoded and rewound to 0 so that Texture2D.FromStream in CheckJob
          // reads it from the start.
          try {
            //テクスチャ作成
            if(job.ImageStream != null)
              job.ImageStream.Dispose();
            job.ImageStream = new MemoryStream();
            img2d.Save(job.ImageStream, System.Drawing.Imaging.ImageFormat.Png);
            job.ImageStream.Position = 0;
          } finally {
            if(img2d != null) ((IDisposable)img2d).Dispose();
          }

          // Set only after Verts and ImageStream are assigned, since CheckJob tests State first.
          job.State = TileStates.Prepared;
          PreparedTileCount++;
        } catch(Exception ex) {
          // A failed job is printed and stays Preparing, so StartJob will not queue it again.
          String temp = ex.ToString();
          Debug.Print(temp);
        } finally {

        }
      }


      lockflg = false;
      try {
        Monitor.Enter(m_jobs, ref lockflg);
        m_runningThread--;

      } finally {
        if(lockflg)
          Monitor.Exit(m_jobs);
      }

    }

    #endregion



    /// <summary>
    /// Unnormalized cross products are summed per vertex, so larger triangles weigh more; the index
    /// winding sets the direction.
    /// </summary>
    void CalculateNormals(VertexPositionNormalTexture[] verts, short[] indices) {
      for(int i = 0; i < verts.Length; i++)
        verts[i].Normal = new Vector3(0, 0, 0);
      for(int i = 0; i < indices.Length / 3; i++) {
        int index1 = indices[i * 3];
        int index2 = indices[i * 3 + 1];
        int index3 = indices[i * 3 + 2];



        Vector3 side1 = verts[index1].Position - verts[index3].Position;
        Vector3 side2 = verts[index1].Position - verts[index2].Position;
        Vector3 normal = Vector3.Cross(side1, side2);

        verts[index1].Normal += normal;
        verts[index2].Normal += normal;
        verts[index3].Normal += normal;
      }
      for(int i = 0; i < verts.Length; i++)
        verts[i].Normal.Normalize();
    }

    //テクスチャ作成
    private Bitmap Make2DViewImage(TerrainTile tile) {
      // The shared renderer is locked and temporarily set to 512×512 around the tile centre, then
      // its size and view area are restored.
      var VE = AlnoRex.MapView.ActiveMapView;
      var rndr = VE.Renderer;
      int ImgSize = 512;

      //地図画像更新
      Vector3 p1 = (tile.corners[0] + tile.corners[1]) * 0.5f;
      Vector3 p2 = (tile.corners[2] + tile.corners[3]) * 0.5f;

      //対辺間の距離
      double Lenght = VirtualEarth.Distance(p1, p2);
      double dpi = rndr.ScreenDPI;


      Bitmap img = null;
      double[] bnds = null;
      double centerX = 0;
      double centerY = 0;

      m_trFromSys.Invert(0.5 * (tile.lonMin + tile.lonMax), 0.5 * (tile.latMin + tile.latMax), ref centerX, ref centerY);
      lock(rndr) {
        int w = rndr.Width, h = rndr.Height;
        ViewArea va = rndr.ViewArea.Clone();
        rndr.Width = ImgSize;
        rndr.Height = ImgSize;
        rndr.ViewArea.X = centerX;
        rndr.ViewArea.Y = centerY;

        // Trace: Length 10,000 at 96 dpi gives 10,000 × 96 / 512 = 1,875, then 73,819 after
        // dividing by 0.0254, then about 105,455 after dividing by 0.7.
        double scale = Lenght * dpi / ImgSize;
        scale /= 0.0254;
        rndr.ViewArea.Scale = scale / 0.7;

        img = rndr.GetImage();
        bnds = rndr.GetViewBounds();
        rndr.Width = w;
        rndr.Height = h;
        rndr.ViewArea.Copy(va);
        rndr.CalcScreenParams();
      }

      // Renderer bounds become lon/lat, and TransCnv.Inv maps them into the tile's 0–512 pixel
      // square.
      m_trFromSys.Convert(bnds.Length / 2, bnds);


      TransCnv cnv = new TransCnv(0, 0, ImgSize, ImgSize,
                                     tile.lonMin, tile.latMin, tile.lonMax, tile.latMin, tile.lonMax, tile.latMax, tile.lonMin, tile.latMax);
      cnv.Inv(bnds.Length / 2, bnds);

      var Bounds = LanvinexMath.GetBounds(bnds.Length / 2, bnds);
      // Y is flipped because latitude grows upward while pixel rows grow downward.
      Bounds[1] = ImgSize - Bounds[1];
      Bounds[3] = ImgSize - Bounds[3];

      var dstRect = new RectangleF();
      dstRect.X = (float)Bounds[0];
      dstRect.Y = (float)Math.Min(Bounds[1], Bounds[3]);
      dstRect.Width = (float)(Bounds[2] - Bounds[0]);
      dstRect.Height = (float)Math.Abs(Bounds[3] - Bounds[1]);

      // Starts from a white background and stretches the captured image into dstRect so that it
      // lines up with the tile's extent.
      var bm = new Bitmap(ImgSize, ImgSize);
      using(var g = Graphics.FromImage(bm)) {
        g.Clear(System.Drawing.Color.White);
        g.DrawImage(img, dstRect);
      }

      img.Dispose();
      return bm;
    }


    /// <summary>
    /// Sorts tiles nearest first; each comparison recomputes Distance for both tiles.
    /// </summary>
    public class DistanceComparer : IComparer<TerrainTile> {
      Vector3 m_cp;

      public DistanceComparer(Vector3 cameraPosition) {
        m_cp = cameraPosition;
      }
      public int Compare(TerrainTile tile1, TerrainTile tile2) {
        double d1 = tile1.Distance(m_cp);
        double d2 = tile2.Distance(m_cp);

        if(d1 < d2)
          return -1;
        else if(d1 > d2)
          return 1;
        else
          return 0;
      }
    }

  }


}
