/*
 * Keeps one tile of the 3D terrain view: it builds the tile's height mesh and map texture on a
 * background thread and turns them into GPU buffers on the rendering thread. StartBackJob queues
 * the tile with a requested level, and BackTileWorker takes it from the shared queue, samples
 * heights into a 31x31 or 151x151 grid, renders a PNG map image and sets State to 2. CheckBackJob
 * then creates the texture and vertex buffer and picks one of the shared index buffers made by
 * Init, which must run before any tile is processed. The static queue, worker thread and tile
 * count are shared by every tile, and disposing the last tile stops the worker.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlnoRex;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert.DEM;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Threading;

namespace MiroNor.MapView3D
{
	/// <summary>
	/// GroundSquare または SeaSquare をカバーするタイル
	/// </summary>
	class GroundTile
	{
		#region データ定義
		// インデックスデータ
		public static bool TenderMap = false;
		/// <summary>
		/// Index arrays and buffers shared by all tiles, built once by Init for grids of 1, 30, 50,
		/// 75 and 150 cells; list positions match the ID constants below.
		/// </summary>
		static List<short[]> m_indices = null;
		static List<IndexBuffer> m_ibs = null;
		/// <summary>
		/// Positions into m_indices and m_ibs, assigned in Init in the same order as its grid size
		/// list.
		/// </summary>
		static int ID1x1 = 0;
		static int ID30x30 = 0;
		static int ID50x50 = 0;
		static int ID75x75 = 0;
		static int ID150x150 = 0;

		// 緯度経度系から世界座標系への変換
		static AlnoRex.Coordinate.GeoTransrator m_trFromSys = null;
		#endregion
		#region メンバ変数
		/// <summary>
		/// Only the worker moves a tile from 1 to 2, and only CheckBackJob moves it from 2 to 3.
		/// </summary>
		public int State = 0;			// 0=none 1 wait 2 ready 3 rendering
		public int Level = 0;			// レベル
		/// <summary>
		/// Level the pending job is building; the worker sets -1 when a job fails, so a later
		/// StartBackJob with the same level is queued again instead of returning early.
		/// </summary>
		public int NewLevel = -1;		// レベル
		/// <summary>
		/// Key passed to DemBase.GetCashHeights to fetch cached heights for this tile.
		/// </summary>
		public string GridID = "";	// 3x1分のメッシュであることを示すID
		public VertexBuffer VB = null;	// 頂点バッファ
		public IndexBuffer IB = null;	// 空はIndexオープジェクトを削除しないので、VBの削除を待つ
		public Texture2D Texture = null;
		public double lonMin = 0;		// 経度
		public double lonMax = 0;
		public double latMin = 0;		// 緯度
		public double latMax = 0;
		public double XS = 0;			// 経度範囲を笠原１投影に変換した経緯線絵画系での範囲
		public double YS = 0;
		public double XE = 0;
		public double YE = 0;
		/// <summary>
		/// World-space corner points read by Distance and Make2DViewImage; the constructor leaves
		/// them at zero.
		/// </summary>
		public Vector3[] corners = new Vector3[4];
		public float maxH = 0;			// 高さの範囲
		public float minH = 0;
		/// <summary>
		/// Reset and summed again in CheckBackJob each time new GPU resources are created.
		/// </summary>
		public int UsingResourceSize = 0;	// この要素が確保しているメモリ量。Bytes単位
		#endregion
		#region ジョブ返却データ
		// ジョブのワーカースレッドが完了して返してくる情報
		// StateがWaitのときだけ参照する
		public MemoryStream ImageStream = null;
		/// <summary>
		/// Set by the worker and consumed and cleared by CheckBackJob once State is 2.
		/// </summary>
		public VertexPositionNormalTexture[] Verts = null;
		#endregion

		#region コンストラクタ
		/// <summary>
		/// Number of worker loops that are running, changed only under the m_jobQueue lock and
		/// polled by Dispose.
		/// </summary>
		static int m_runningThread = 0;
		/// <summary>
		/// FIFO of tiles waiting for the worker; it also serves as the lock for State and NewLevel
		/// handoffs between threads.
		/// </summary>
		static List<GroundTile> m_jobQueue = new List<GroundTile>();
		static List<Thread> m_threads = new List<Thread>();
		/// <summary>
		/// New tiles start in State 1 but are not queued; the first tile made while IsAlive is
		/// false starts the worker thread.
		/// </summary>
		public GroundTile()
		{
			this.State = 1;
			m_tileCount++;
			// Lazily creates the shared transform used by Make2DViewImage to map between the
			// system coordinates and arc-second longitude and latitude.
			if (m_trFromSys == null)
			{
				GeoCoord from = new GeoCoord(GeoCoordTypes.Longitude_Latitude, Units.Arc_Second);
				m_trFromSys = new GeoTransrator(GIS.SystemCoord, from);
			}
			try
			{
				if (IsAlive == false)
				{
					IsAlive = true;
					// The loop runs exactly once, so there is a single worker thread and queued
					// tiles are processed one at a time.
					for (int i = 0; i < 1; i++)
					{
						Thread thread = new Thread(new ThreadStart(BackTileWorker));
						thread.Start();
						m_threads.Add(thread);
					}
				}
			}
			catch
			{
			}
		}
		#endregion
		#region 領域確保と解放
		/// <summary>
		/// 共通データを作成する
		/// ＊＊＊GraphicsDeviceが準備できてコンテンツがロードされた後に呼ぶこと
		/// </summary>
		/// <param name="device"></param>
		public void Init(GraphicsDevice device)
		{
			// Only the first call builds the buffers, so every later tile shares them; the device
			// passed then owns them.
			if (m_indices == null)
			{
				m_indices = new List<short[]>();
				m_ibs = new List<IndexBuffer>();
				int[] gridSizeList = new int[] { 1, 30, 50, 75, 150 };

				foreach (int g in gridSizeList)
				{
					// A grid of g cells needs g+1 vertices per side, e.g. 150 cells give 151x151 =
					// 22801 vertices, still within the range of a short index.
					short[] indices = CreateIndices(g + 1, g + 1);
					IndexBuffer ib = new IndexBuffer(device, typeof(short), indices.Length, BufferUsage.None);
					ib.SetData<short>(indices);
					ib.Tag = true;
					m_indices.Add(indices);
					m_ibs.Add(ib);
				}
				ID1x1 = 0;
				ID30x30 = 1;
				ID50x50 = 2;
				ID75x75 = 3;
				ID150x150 = 4;
			}
		}
		/// <summary>
		/// Frees this tile's vertex buffer and texture but not IB, which is one of the shared
		/// buffers in m_ibs.
		/// </summary>
		public void Dispose()
		{
			this.State = 0;
			this.GridID = "";
			if (this.VB != null)
			{
				this.VB.Dispose();
				this.VB = null;
			}
			if (this.Texture != null)
			{
				this.Texture.Dispose();
				this.Texture = null;
			}
			m_tileCount--;
			// When the count reaches zero, the shared worker is stopped and all queued jobs are
			// dropped.
			if (m_tileCount <= 0)
			{
				IsAlive = false;
				lock (m_jobQueue)
				{
					m_jobQueue.Clear();
				}

				// スタックするのを防ぐために500ms待つ
				for (int i = 0; m_runningThread > 0 && i <= 500; i = i + 100)
				{
					try
					{
						Thread.Sleep(100);
					}
					catch
					{
					}
				}
				m_runningThread = 0;
				foreach (Thread t in m_threads)
				{
					if (t != null)
					{
						t.Abort();
						t.Join();
					}
				}
				m_threads.Clear();
			}
		}
		/// <summary>
		/// Returns two triangles (six indices) per cell of a gridW x gridH vertex grid laid out row
		/// by row; gridW = gridH = 31 gives 30*30*6 = 5400 indices.
		/// </summary>
		private short[] CreateIndices(int gridW, int gridH)
		{
			int syoumen = (gridW - 1) * (gridH - 1) * 6;
			short[] indices = new short[syoumen];
			for (int i = 0; i < gridW - 1; i++)
			{
				for (int j = 0; j < gridH - 1; j++)
				{
					// Cell (i, j) starts at (i + j*(gridW-1))*6; with gridW = 31, cell (2, 1)
					// starts at (2+30)*6 = 192.
					int addIndex = (i + j * (gridW - 1)) * 6;
					// First triangle uses corners (i+1,j+1), (i+1,j), (i,j); the second uses
					// (i+1,j+1), (i,j), (i,j+1), both with the same winding.
					indices[addIndex] = (short)(i + 1 + (j + 1) * gridW);
					indices[addIndex + 1] = (short)(i + 1 + j * gridW);
					indices[addIndex + 2] = (short)(i + j * gridW);
					indices[addIndex + 3] = (short)(i + 1 + (j + 1) * gridW);
					indices[addIndex + 4] = (short)(i + j * gridW);
					indices[addIndex + 5] = (short)(i + (j + 1) * gridW);
				}
			}
			return indices;
		}
        
		#endregion
		#region ユーティリティー

		/// <summary>
		/// Returns true when the tile's box between minH and maxH, spanning its longitude and
		/// latitude range, can show on screen after projection with the effect's matrices.
		/// </summary>
		public bool HitTest(GraphicsDevice device, BasicEffect effect)
		{
			Vector3[] pts = new Vector3[16];	// 直方体の８点頂点と、12辺の中点
			pts[0] = VirtualEarth.LatLonToWorld(this.lonMin, this.latMax, this.minH);
			pts[1] = VirtualEarth.LatLonToWorld(this.lonMin, this.latMax, this.maxH);
			pts[2] = VirtualEarth.LatLonToWorld(this.lonMin, this.latMin, this.minH);
			pts[3] = VirtualEarth.LatLonToWorld(this.lonMin, this.latMin, this.maxH);
			pts[4] = VirtualEarth.LatLonToWorld(this.lonMax, this.latMin, this.minH);
			pts[5] = VirtualEarth.LatLonToWorld(this.lonMax, this.latMin, this.maxH);
			pts[6] = VirtualEarth.LatLonToWorld(this.lonMax, this.latMax, this.minH);
			pts[7] = VirtualEarth.LatLonToWorld(this.lonMax, this.latMax, this.maxH);

			// Midpoints of the four bottom edges (8–11, from the minH points) and four top edges
			// (12–15, from the maxH points) catch tiles whose corners all project off screen.
			pts[8] = Vector3.Multiply(pts[0] + pts[2], 0.5f);
			pts[9] = Vector3.Multiply(pts[2] + pts[4], 0.5f);
			pts[10] = Vector3.Multiply(pts[4] + pts[6], 0.5f);
			pts[11] = Vector3.Multiply(pts[6] + pts[0], 0.5f);
			pts[12] = Vector3.Multiply(pts[1] + pts[3], 0.5f);
			pts[13] = Vector3.Multiply(pts[3] + pts[5], 0.5f);
			pts[14] = Vector3.Multiply(pts[5] + pts[7], 0.5f);
			pts[15] = Vector3.Multiply(pts[7] + pts[1], 0.5f);
			float minX = +float.MaxValue;
			float minY = +float.MaxValue;
			float maxX = float.MinValue;
			float maxY = float.MinValue;
			System.Drawing.RectangleF displayArea = new System.Drawing.RectangleF(0, 0, device.Viewport.Width, device.Viewport.Height);
			foreach (Vector3 p in pts)
			{
				Vector3 p2 = device.Viewport.Project(p, effect.Projection, effect.View, effect.World);
				// Any single projected point inside the viewport is enough, so the loop can end
				// early.
				if (displayArea.Contains(p2.X, p2.Y))
				{
					return true;	// 画面内にあるので描画オプジェクトになる
				}
				minX = Math.Min(minX, p2.X);
				minY = Math.Min(minY, p2.Y);
				maxX = Math.Max(maxX, p2.X);
				maxY = Math.Max(maxY, p2.Y);
			}
			// If no point falls inside, the tile may still straddle or cover the screen, so the
			// screen rectangle of all projected points is tested for overlap.
			System.Drawing.RectangleF tileArea = new System.Drawing.RectangleF(minX, minY, maxX - minX, maxY - minY);
			return (displayArea.IntersectsWith(tileArea) || displayArea.Contains(tileArea) || tileArea.Contains(displayArea));
		}
        /// <summary>
        /// Returns the smallest world distance from point to one of the four corners, or the
        /// point's altitude if that is smaller and the point lies over the tile.
        /// </summary>
        public double Distance(Vector3 point)
        {
            double lon = 0;
            double lat = 0;
            double alt = 0;
            double lonMin = double.MaxValue;
            double latMin = double.MaxValue;
            double lonMax = double.MinValue;
            double latMax = double.MinValue;

            for (int i = 0; i < this.corners.Length; i++)
            {
                // The corners' longitude and latitude bounds are recomputed on each call from the
                // world-space corners.
                VirtualEarth.WorldToLatLon(this.corners[i], ref lon, ref lat, ref alt);
                lonMin = Math.Min(lonMin, lon);
                latMin = Math.Min(latMin, lat);
                lonMax = Math.Max(lonMax, lon);
                latMax = Math.Max(latMax, lat);
            }

            // After this call, lon, lat and alt describe point itself, which the inside test below
            // uses.
            VirtualEarth.WorldToLatLon(point, ref lon, ref lat, ref alt);
            double distance = double.MaxValue;

            // ４隅の最小距離を求める
            for (int i = 0; i < this.corners.Length; i++)
            {
                distance = Math.Min(VirtualEarth.Distance(this.corners[i], point), distance);
            }

            // 点がタイルの中にあれば高度も距離の候補にする
            if (lon >= lonMin && lon <= lonMax && lat >= latMin && lat <= latMax)
            {
                // Over the tile, height above ground is a closer measure than distance to the
                // farther corners.
                distance = Math.Min(distance, alt);
            }
            return distance;
        }
		/// <summary>
		/// タイルが作成中かどうか
		/// </summary>
		public bool IsWorking
		{
			get { return State == 1; }
		}
		static int m_tileCount = 0;
		public static bool IsAlive = false;
		public static int CompletedTileCount = 0;
		#endregion

		#region 背景Job管理
		/// <summary>
		/// Maps the nearest of the box corners and centre to a level from 0 to 5, with higher
		/// levels for closer tiles; values are compared after VirtualEarth.WorldToDistance.
		/// </summary>
		public int GetLevelFromCamera(Vector3 pos)
		{
			float[] distTable = new float[] { 1000000, 50000, 10000, 5000, 1000, 500 };
			double d = double.MaxValue;
			d = Math.Min(d, Vector3.Distance(pos, VirtualEarth.LatLonToWorld(this.lonMin, this.latMax, this.minH)));
			d = Math.Min(d, Vector3.Distance(pos, VirtualEarth.LatLonToWorld(this.lonMin, this.latMax, this.maxH)));
			d = Math.Min(d, Vector3.Distance(pos, VirtualEarth.LatLonToWorld(this.lonMin, this.latMin, this.minH)));
			d = Math.Min(d, Vector3.Distance(pos, VirtualEarth.LatLonToWorld(this.lonMin, this.latMin, this.maxH)));
			d = Math.Min(d, Vector3.Distance(pos, VirtualEarth.LatLonToWorld(this.lonMax, this.latMin, this.minH)));
			d = Math.Min(d, Vector3.Distance(pos, VirtualEarth.LatLonToWorld(this.lonMax, this.latMin, this.maxH)));
			d = Math.Min(d, Vector3.Distance(pos, VirtualEarth.LatLonToWorld(this.lonMax, this.latMax, this.minH)));
			d = Math.Min(d, Vector3.Distance(pos, VirtualEarth.LatLonToWorld(this.lonMax, this.latMax, this.maxH)));
			// タイルの中心
			d = Math.Min(d, Vector3.Distance(pos, VirtualEarth.LatLonToWorld((lonMin + lonMax) * 0.5, (latMin + latMax) * 0.5, (minH + maxH) * 0.5)));

			// 世界座標の長さを距離に変換する
			d = VirtualEarth.WorldToDistance(d);

			// Scans from the smallest threshold up and returns the first index whose threshold
			// exceeds d; d = 3000 fails 500 and 1000 and passes 5000, giving 3, and d of 1000000
			// or more gives 0.
			for (int i = distTable.Length - 1; i >= 0; i--)
			{
				if (d < distTable[i])
				{
					return i;
				}
			}
			return 0;
		}
		/// <summary>
		/// Orders tiles nearest first by Distance from a fixed camera position, so sorting a list
		/// puts the closest tiles at the front.
		/// </summary>
		public class DistanceComparer : IComparer<GroundTile>
		{
			Vector3 m_cp;
			public DistanceComparer(Vector3 cameraPosition)
			{
				m_cp = cameraPosition;
			}
			public int Compare(GroundTile tile1, GroundTile tile2)
			{
				double d1 = tile1.Distance(m_cp);
				double d2 = tile2.Distance(m_cp);
				if (d1 < d2)
				{
					return -1;
				}
				else if (d1 > d2)
				{
					return 1;
				}
				else
				{
					return 0;
				}
			}
		}
		/// <summary>
		/// Runs on the device's thread; when the worker has finished (State 2), it turns Verts and
		/// ImageStream into GPU resources and marks the tile ready to draw.
		/// </summary>
		public void CheckBackJob(GraphicsDevice device)
		{
			if (this.State == 2)
			{
				this.Level = NewLevel;
				NewLevel = -1;	// すぐに次の処理に入っても良いように
				UsingResourceSize = 0;
				if (this.ImageStream != null)
				{
                    // The new texture is created before the old one is released; an old texture
                    // with a non-null Tag is not disposed here.
                    Texture2D txt = Texture2D.FromStream(device, this.ImageStream);
                    if (this.Texture != null && this.Texture.Tag == null)
                    {
                        this.Texture.Dispose();
                    }
                    this.Texture = txt;
                    ImageStream.Dispose();
                    ImageStream = null;
                    // Counts 4 bytes per pixel, so a 512x512 texture adds 1,048,576 bytes.
                    UsingResourceSize += this.Texture.Width * this.Texture.Height * 4;
				}
				if (this.Verts != null)
				{
					VertexBuffer vb = new VertexBuffer(device, typeof(VertexPositionNormalTexture), this.Verts.Length, BufferUsage.None);
					vb.SetData<VertexPositionNormalTexture>(this.Verts);

					if (this.VB != null)
					{
						this.VB.Dispose();
					}
					this.VB = vb;
					this.Verts = null;
					// Each VertexPositionNormalTexture takes 32 bytes, so a 151x151 grid adds
					// 22801*32 = 729,632 bytes.
					UsingResourceSize += this.VB.VertexCount * Marshal.SizeOf(typeof(VertexPositionNormalTexture));
				}

				// The chosen index buffer must match the grid the worker built for the same level:
				// 31x31 vertices for levels 0 and 2 and 151x151 for level 1 and 3 or above; a
				// negative Level keeps the previous IB.
				switch (Level)
				{
					case 0:
						// つなぎ合わせ接合部
						this.IB = m_ibs[ID30x30];
						break;
					case 1:
						// 遠景用
						this.IB = m_ibs[ID150x150];
						break;
					case 2:
						// 近景
						this.IB = m_ibs[ID30x30];
						break;
					default:
						// 遠景用
						if (Level >= 3)
						{
							this.IB = m_ibs[ID150x150];
						}
						break;
				}
				this.State = 3;
			}
		}
		/// <summary>
		/// Requests a rebuild at newLevel; it returns early when the same level is already queued
		/// or ready, so repeated calls for one level do not queue duplicates.
		/// </summary>
		public void StartBackJob(int newLevel, AsyncCallback callback)
		{
			// バックグランドジョブを登録し始める
			if (this.State == 1 && NewLevel == newLevel)
			{
				return;
			}
			if (this.State == 2 && NewLevel == newLevel)
			{
				return;
			}
			// This Add is inside lock (m_jobQueue), like the worker and CancelBackJob.
			lock (m_jobQueue)
			{
				// NewLevel and State change under the lock so the worker sees them together with
				// the queue entry.
				NewLevel = newLevel;
				this.State = 1;
				m_jobQueue.Add(this);
			}
		}
        /// <summary>
        /// Only removes the queue entry; State and NewLevel stay as they were.
        /// </summary>
        public void CancelBackJob()
        {
            lock (m_jobQueue)
            {
                m_jobQueue.Remove(this);
            }
        }
        // ジョブを実行して返却データを埋める
		private void BackTileWorker()
		{
			// The worker counts itself as running so Dispose can wait for it to leave the loop.
			lock (m_jobQueue)
			{
				m_runningThread++;
			}
			while (IsAlive)
			{
                GroundTile tile = null;
                int level = -1;
                try
                {
                    lock (m_jobQueue)
                    {
                        if (m_jobQueue.Count > 0)
                        {
                            // Takes the oldest entry; a tile queued several times appears more
                            // than once.
                            tile = m_jobQueue[0];
                            m_jobQueue.RemoveAt(0);
                        }
                    }
                    // An empty queue or a tile no longer waiting makes the thread sleep 100 ms
                    // before polling again.
                    if (tile == null || tile.State != 1)
                    {
                        try
                        {
                            Thread.Sleep(100);
                        }
                        catch
                        {
                        }
                        continue;
                    }
                    // The level is copied once, so a concurrent StartBackJob changing NewLevel is
                    // detected at the end by comparing against this copy.
                    level = tile.NewLevel;

                    GeoCoord from = new GeoCoord(GeoCoordTypes.Longitude_Latitude, Units.Arc_Second);
                    GeoCoord to = new GeoCoord(GIS.SystemCoord.Coord, Units.Arc_Second);
                    GeoTransrator tr = new GeoTransrator(from, to);
                    double[][] heights2 = null;
                    short[] indices = null;
                    int gridW = 0;
                    int gridH = 0;
                    // Levels 0 and 2 build 31x31 vertices and levels 1 and 3 or above build
                    // 151x151, matching the index buffers chosen in CheckBackJob.
                    if (level == 0)
                    {
                        gridW = 31;
                        gridH = 31;
                        indices = m_indices[ID30x30];
                    }
                    else if (level == 1)
                    {
                        gridW = 151;
                        gridH = 151;
                        indices = m_indices[ID150x150];
                    }
                    else if (level == 2)
                    {
                        gridW = 31;
                        gridH = 31;
                        indices = m_indices[ID30x30];
                    }
                    else if (level >= 3)
                    {
                        gridW = 151;
                        gridH = 151;
                        indices = m_indices[ID150x150];
                    }
                    // Cached heights, when present, are sampled by grid position; without them
                    // each vertex asks DemBase.GetHeight at the coordinate times 3600, rounding
                    // up.
                    heights2 = DemBase.GetCashHeights(tile.GridID);
                    //頂点バッファ
                    int nV = gridW * gridH;
                    double deltaX = tile.lonMax - tile.lonMin;
                    double deltaY = tile.latMax - tile.latMin;
                    VertexPositionNormalTexture[] verts = new VertexPositionNormalTexture[nV];
                    int iv = 0;
                    Vector3 p0 = Vector3.Zero;
                    Vector3 p1 = Vector3.Zero;
                    Vector3 p2 = Vector3.Zero;
                    Vector3 p3 = Vector3.Zero;
                    double minh = double.MaxValue;
                    double maxh = double.MinValue;
                    for (int j = 0; j < gridH; ++j)
                    {
                        for (int i = 0; i < gridW; ++i)
                        {
                            // Vertices step from lonMin eastward and from latMax southward, so row
                            // 0 is the north edge; the clamps guard against rounding past the tile
                            // edge.
                            double gx = tile.lonMin + deltaX * i / (gridW - 1);
                            double gy = tile.latMax - deltaY * j / (gridH - 1);
                            if (gx > tile.lonMax)
                            {
                                gx = tile.lonMax;
                            }
                            if (gy < tile.latMin)
                            {
                                gy = tile.latMin;
                            }
                            double hei = 0;
                            if (heights2 != null)
                            {
                                // A 31-wide grid reads every fifth cached sample, so it uses
                                // indices 0 to 150 of the cached grid; a height table of length 1
                                // or less leaves the height at 0.
                                if (gridW == 31)
                                {
                                    if (heights2.Length > 1)
                                        hei = heights2[j * 5][i * 5];
                                }
                                else if (gridW == 76)
                                {
                                    if (heights2.Length > 1)
                                        hei = heights2[j * 2][i * 2];
                                }
                                else
                                {
                                    if (heights2.Length > 1)
                                        hei = heights2[j][i];
                                }
                            }
                            else
                                hei = DemBase.GetHeight(gx * 3600, gy * 3600, DemBase.CalcHeightModes.ceil);

                            // Each sample point goes through tr before becoming a world position
                            // at its height.
                            tr.Convert(ref gx, ref gy);
                            Vector3 pos = VirtualEarth.LatLonToWorld(gx, gy, hei);
                            minh = Math.Min(minh, hei);
                            maxh = Math.Max(maxh, hei);
                            if (i == 0 && j == 0)
                                p0 = pos;
                            else if (i == 0 && j == gridH - 1)
                                p1 = pos;
                            else if (i == gridW - 1 && j == 0)
                                p2 = pos;
                            else if (i == gridW - 1 && j == gridH - 1)
                                p3 = pos;
                            // Texture coordinates run 0 to 1 with v = 0 on the north row, matching
                            // the top of the image from Make2DViewImage; in a 31-wide grid, i = 15
                            // gives u = 0.5.
                            float u = (float)i / (gridW - 1);
                            float v = (float)j / (gridH - 1);
                            verts[iv].Position = pos;
                            verts[iv].TextureCoordinate = new Vector2(u, v);
                            verts[iv].Normal = pos;
                            verts[iv].Normal.Normalize();
                            iv++;
                        }
                    }

                    // Replaces the provisional normals set in the loop with ones averaged from the
                    // surrounding triangles.
                    CalculateNormals(verts, indices);
                    tile.Verts = verts;
                    tile.minH = (float)minh;	// 最小と最大の高さを返却
                    tile.maxH = (float)maxh;

                    // 画像
                    using (Bitmap bmp = this.Make2DViewImage(tile))
                    {
                        if (tile.ImageStream != null)
                        {
                            tile.ImageStream.Dispose();
                        }
                        tile.ImageStream = new MemoryStream();
                        bmp.Save(tile.ImageStream, System.Drawing.Imaging.ImageFormat.Png);
                        // The stream is rewound so Texture2D.FromStream in CheckBackJob reads the
                        // PNG from its start.
                        tile.ImageStream.Position = 0;
                    }
                    lock (m_jobQueue)
                    {
                        // Results are marked ready only if no newer level was requested while this
                        // job ran; otherwise the tile stays waiting for the newer job.
                        if (tile.NewLevel == level)
                        {
                            tile.State = 2;     // 頂点と画像を返却
                        }
                    }
                    CompletedTileCount++;
                }
                catch (Exception e)
                {
                    string txt = e.ToString();
                    lock (m_jobQueue)
                    {
                        // A failed job clears NewLevel only if it is still the current request, so
                        // a fresh request made meanwhile is kept.
                        if (tile != null && tile.State == 1 && tile.NewLevel == level)
                        {
                            tile.NewLevel = -1;
                        }
                    }
                }
                finally
                {
                }
			} // ループ
			lock (m_jobQueue)
			{
				m_runningThread--;
			}
		}
        // 頂点ノーマルを計算する
        private void CalculateNormals(VertexPositionNormalTexture[] verts, short[] indices)
		{
			// すべての頂点ノーマルを初期化する
			for (int i = 0; i < verts.Length; i++)
                verts[i].Normal = new Vector3(0, 0, 0);

			// Adds each triangle's cross product to its three vertices, so larger triangles weigh
			// more before the final normalisation.
			for (int i = 0; i < indices.Length / 3; i++)
			{
				int index1 = indices[i * 3];
				int index2 = indices[i * 3 + 1];
				int index3 = indices[i * 3 + 2];

				// The order of the two sides follows the index winding; swapping them would flip
				// every normal.
				Vector3 side1 = verts[index1].Position - verts[index3].Position;
				Vector3 side2 = verts[index1].Position - verts[index2].Position;
				Vector3 normal = Vector3.Cross(side1, side2);

				verts[index1].Normal += normal;
				verts[index2].Normal += normal;
				verts[index3].Normal += normal;
			}

			for (int i = 0; i < verts.Length; i++)
                verts[i].Normal.Normalize();
            
		}
		// 画像を作る
		System.Drawing.Bitmap Make2DViewImage(GroundTile m_tile)
		{
			// Renders the shared 2D map around the tile centre and copies the part covering the
			// tile into a square bitmap that the caller disposes.
			AlnoRex.MapRenderer mr = AlnoRex.MapView.ActiveMapView.Renderer;
			int size = 0;
			// Image side grows with level: 256 pixels up to level 2, then 512, 1024 and 2048 from
			// level 5; negative levels leave it 0.
			switch (m_tile.NewLevel)
			{
				case 0:
					size = 256;
					break;
				case 1:
					size = 256;
					break;
				case 2:
					size = 256;
					break;
				case 3:
					size = 512;
					break;
				case 4:
					size = 1024;
					break;
				default:
					if (m_tile.NewLevel >= 5)
					{
						size = 2048;
					}
					break;
			}
			// The scale comes from the distance between the midpoint of corners 0 and 1 and the
			// midpoint of corners 2 and 3.
			Vector3 center = Vector3.Multiply(m_tile.corners[0] + m_tile.corners[1], 0.5f);
			Vector3 corner = Vector3.Multiply(m_tile.corners[2] + m_tile.corners[3], 0.5f);
			double km = VirtualEarth.Distance(center, corner);
            double dpi = mr.ScreenDPI;
            Bitmap img = null;
			double[] bounds = null;

			double cx=0, cy=0;
			m_trFromSys.Invert((m_tile.lonMin + m_tile.lonMax) * 0.5, (m_tile.latMin + m_tile.latMax) * 0.5, ref cx, ref cy);
			// The renderer is shared, so size, view and scale are set and the image and its bounds
			// are read inside one lock to keep them consistent.
			lock (mr)
			{
				mr.Width = size;
				mr.Height = size;
				mr.ViewArea.X = cx;
				mr.ViewArea.Y = cy;
				// Physical width of the image in metres; 256 pixels at 96 dpi gives 2.667 inches,
				// about 0.0677 m.
				double dist = (size / dpi) * 0.0254;	// m単位の長さ
				double dx = km / dist/0.7;              // Vectorrayのため、GLY1と同じになるように0.7で割る
                mr.ViewArea.Scale = dx;
				img = mr.GetImage();
				bounds = mr.GetViewBounds();
			}
			// Converts the rendered view's bounds, stored as x, y pairs, with m_trFromSys and then
			// through tr.Inv into pixel positions of a size x size square spanning the tile's
			// longitude and latitude.
			m_trFromSys.Convert(bounds.Length / 2, bounds);
			AlnoRex.TransCnv tr = new AlnoRex.TransCnv(0, 0, size, size, m_tile.lonMin, m_tile.latMin, m_tile.lonMax, m_tile.latMin, m_tile.lonMax, m_tile.latMax, m_tile.lonMin, m_tile.latMax);
			tr.Inv(bounds.Length / 2, bounds);
			double[] rect = AlnoRex.LanvinexMath.GetBounds(bounds.Length / 2, bounds);
			// Latitude grows upward but bitmap rows grow downward, so the Y values are flipped
			// against size.
			rect[1] = size - rect[1];
			rect[3] = size - rect[3];
			System.Drawing.RectangleF r = new RectangleF();
			r.X = (float)rect[0];
			r.Y = (float)Math.Min(rect[1], rect[3]);
			r.Width = (float)(rect[2] - rect[0]);
			r.Height = (float)Math.Abs(rect[3] - rect[1]);
			// Areas the rendered image does not reach stay white.
			Bitmap img2 = new Bitmap(size, size);	// 必要な領域の画像を作る
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(img2))
			{
				g.Clear(System.Drawing.Color.White);
				g.DrawImage(img, r);
			}

			bool dev = false;
			// With dev false, the red border and level label are never drawn.
			if (dev)
			{
				using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(img2))
				{
					g.DrawRectangle(System.Drawing.Pens.Red, 0, 0, img2.Width - 1, img2.Height - 1);
					using (System.Drawing.Font f = new Font("Century", 24))
					{
						g.DrawString("LV" + m_tile.NewLevel.ToString(), f, System.Drawing.Brushes.Red, img2.Width / 2, img2.Height / 2-28);
                        g.DrawString(m_tile.GridID, f, System.Drawing.Brushes.Black, 5, img2.Height / 2 );
                    }
				}
			}
			// Only the intermediate render is released; the returned bitmap belongs to the caller.
			img.Dispose();
			return img2;
		}

		#endregion
	}
}
