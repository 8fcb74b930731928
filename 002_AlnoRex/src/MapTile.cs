/*
 * Holds one map tile by zoom, column and row, with its bitmap, and gets its corner longitudes and
 * latitudes from MapTileLoader. A tile can also be named by a "zoom:x:y" string key, which is
 * built and parsed here. Images load on one shared background thread, started by the first
 * GetTileImage call, which takes tiles from a static queue oldest first. MapName doubles as the
 * pending flag: it is set when the tile is queued and cleared on success or after six failed
 * downloads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;



namespace AlnoRex
{
    public class MapTile
    {
        public int TileX = 0;
        public int TileY = 0;
        public int Zoom = 0;
        public int AlphaF = 0;
        public int AlphaB = 0;
        public Bitmap Img = null;

        public string MapName = null;

        /// <summary>
        /// The key puts zoom first, then x, then y; zoom 5, x 12, y 7 gives "5:12:7". KeyToTile,
        /// the string constructor and Key all use this same order.
        /// </summary>
        public static string TileKey(int tileX, int tileY, int zoom)
        {
            return zoom + ":" + tileX + ":" + tileY;
        }

        /// <summary>
        /// The key must have at least three colon-separated integer parts. A shorter key throws
        /// IndexOutOfRangeException, and a non-numeric part throws FormatException from
        /// Convert.ToInt32.
        /// </summary>
        public static void KeyToTile(string tileKey, ref int tileX, ref int tileY, ref int zoom)
        {
            string[] items = tileKey.Split(new char[] { ':' });
            zoom = Convert.ToInt32(items[0]);
            tileX = Convert.ToInt32(items[1]);
            tileY = Convert.ToInt32(items[2]);
        }

        public MapTile(int tileX, int tileY, int zoom)
        {
            TileX = tileX;
            TileY = tileY;
            Zoom = zoom;
        }

        public MapTile(string tileKey)
        {
            string[] items = tileKey.Split(new char[] { ':' });
            Zoom = Convert.ToInt32(items[0]);
            TileX = Convert.ToInt32(items[1]);
            TileY = Convert.ToInt32(items[2]);
        }

        /// <summary>
        /// Resets the tile to "no image, not pending", so a later GetTileImage call queues it
        /// again.
        /// </summary>
        public void Clear()
        {
            MapName = null;
            if (Img != null)
            {
                Img.Dispose();
                Img = null;
            }
        }

        public void Dispose()
        {
            MapName = null;
            if (Img != null)
            {
                Img.Dispose();
                Img = null;
            }
        }

        public string Key { get { return this.Zoom + ":" + this.TileX + ":" + this.TileY; } }

        /// <summary>
        /// For the corners, left uses TileX and right uses TileX+1, while top uses TileY and bottom
        /// uses TileY+1. Each tile therefore spans from its own edge to the next tile's edge.
        /// </summary>
        public double LonLT
        {
            get { return MapTileLoader.GetLongitude(this.TileX, this.Zoom); }
        }
        public double LatLT
        {
            get { return MapTileLoader.GetLatitude(this.TileY, this.Zoom); }
        }
        public double LonRT
        {
            get { return MapTileLoader.GetLongitude(this.TileX + 1, this.Zoom); }
        }
        public double LatRT
        {
            get { return MapTileLoader.GetLatitude(this.TileY, this.Zoom); }
        }
        public double LonRB
        {
            get { return MapTileLoader.GetLongitude(this.TileX + 1, this.Zoom); }
        }
        public double LatRB
        {
            get { return MapTileLoader.GetLatitude(this.TileY + 1, this.Zoom); }
        }
        public double LonLB
        {
            get { return MapTileLoader.GetLongitude(this.TileX, this.Zoom); }
        }
        public double LatLB
        {
            get { return MapTileLoader.GetLatitude(this.TileY + 1, this.Zoom); }
        }

        //-------------------------------------------ジョブ
        private static Thread m_jobThread = null;
        /// <summary>
        /// Holds tiles waiting for download. It is shared by every tile and touched only under its
        /// own lock.
        /// </summary>
        private static List<MapTile> m_jobQueue = new List<MapTile>();

        /// <summary>
        /// Queues the tile only when it has neither an image nor a pending MapName, so repeated
        /// calls while it loads add no duplicates. The worker thread is created on the first call,
        /// and its cleanup is registered with GIS.SystemDisposers.
        /// </summary>
        public void GetTileImage(string mapName)
        {
            lock (this)
            {
                if (m_jobThread == null)
                {
                    m_jobThread = new Thread(GetImageThread);
                    m_jobThread.Priority = ThreadPriority.BelowNormal;
                    m_jobThread.Start();
                    GIS.SystemDisposers.Add(CleanThread);
                }
                if (this.Img == null && this.MapName == null)
                {
                    this.MapName = mapName; //キューに無いのでキュー追加フラグを兼ねている
                    lock (m_jobQueue)
                    {
                        m_jobQueue.Add(this);
                    }
                }
            }
        }

        /// <summary>
        /// Empties the queue first so no more tiles are handed out, then aborts the worker and
        /// waits for it to end. It does nothing if no tile was ever requested.
        /// </summary>
        private static void CleanThread()
        {
            if (m_jobThread != null)  //未起動の時はnull
            {
                lock (m_jobQueue)
                {
                    m_jobQueue.Clear();
                }
                m_jobThread.Abort();
                m_jobThread.Join();
                m_jobThread = null;
            }
        }

        /// <summary>
        /// Loops forever. It takes the oldest queued tile under the queue lock but downloads
        /// outside that lock, so callers can keep queueing. When the queue is empty it sleeps 10 ms
        /// before checking again.
        /// </summary>
        private static void GetImageThread()
        {
            while (true)
            {
                try
                {
                    MapTile m = null;
                    lock (m_jobQueue)
                    {
                        if (m_jobQueue.Count > 0)
                        {
                            m = m_jobQueue[0];
                            m_jobQueue.RemoveAt(0);
                        }
                    }
                    if (m != null)
                    {
                        int ct = 0;
                        // The retry loop also ends if Img is filled or MapName is cleared
                        // elsewhere between attempts. Each failure waits 100 ms; ct counts 1
                        // through 6, and the sixth failure (6 > 5) clears the tile so it can be
                        // requested again.
                        while (m.Img == null && m.MapName != null)
                        {
                            m.Img = MapTileLoader.GetNetTileImage(m.MapName, m.Zoom, m.TileX, m.TileY);
                            if (m.Img != null)
                            {
                                m.MapName = null;
                                // Counted only for successful downloads.
                                MapTileLoader.MapTileDownloadedCount++;
                                break;
                            }
                            else
                            {
                                ct++;
                                if (ct > 5) //途中でダウンしたときはロード中フラグを開放　何度も試行は無駄（失敗が多いとしばらく休憩はGetNetTileImage)
                                {
                                    m.Clear();
                                    break;
                                }
                            }
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
                finally
                {
                }
            }
        }
    }
}
