/*
 * Downloads, caches and composes web map tiles addressed by zoom, column and row, and converts
 * between tile coordinates and longitude/latitude. Start reads map definitions from an XML file
 * and per-layer bounds from a CSV file into a static id-to-map table, then launches two background
 * worker threads, which Stop later shuts down. A tile request is served from the on-disk cache
 * when the file exists. Otherwise its URL is pushed onto a shared job queue and null is returned,
 * and a worker downloads and saves the file so a later request finds it. All state is static: the
 * job queue's lock also guards the running-thread counter and every cache write and read, while
 * the map table's lock guards switches of the current map.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Drawing;
using System.IO;
using System.Drawing.Design;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using System.Xml;

namespace AlnoRex
{
    public class MapTileLoader
    {
        /// <summary>
        /// Zoom range accepted by GetValidZoom and by Resolution, whose table has MaxZoom + 1
        /// entries; each map may narrow it with its own MinZoom and MaxZoom.
        /// </summary>
        public const int MinZoom = 1;
        public const int MaxZoom = 18;
        /// <summary>
        /// Edge length of a tile in pixels. GetSize multiplies it by 2^zoom, so zoom 3 gives a
        /// world 2048 pixels wide.
        /// </summary>
        public const int TileSize = 256;

        /// <summary>
        /// Number of workers currently inside their loop. Workers change it under the job queue
        /// lock, and Stop polls it.
        /// </summary>
        private static int m_runningThread = 0;
        /// <summary>
        /// Pending tile URLs. Requests append to the end and workers take from the end, so the most
        /// recently requested tile is fetched first. Its lock also serialises every cache-file
        /// write and read.
        /// </summary>
        private static List<Uri> m_jobQueue = new List<Uri>();
        private static List<Thread> m_workerThreads = new List<Thread>();
        /// <summary>
        /// Map definitions keyed by the id attribute from the XML file. The table also serves as
        /// the lock object when the current map is switched.
        /// </summary>
        private static Dictionary<int, MapInfo> m_maps = new Dictionary<int, MapInfo>();

        /// <summary>
        /// Set by Start once both definition files load and cleared by Stop. While it is false,
        /// workers leave their loop and tile requests return null.
        /// </summary>
        public static bool IsAlive = false;
        /// <summary>
        /// Map used by the parameterless tile methods. It starts as the first WebMap element in the
        /// XML, is replaced by each matching SelectMap call, and stays selected afterwards.
        /// </summary>
        public static MapInfo CurrentMap = null;
        public static string CacheFolder = "";

        /// <summary>
        /// Table of 2^zoom values, filled by Resolution on its first call.
        /// </summary>
        static double[] m_resolutions = null;


        /// <summary>
        /// Reports only whether some network interface is up; it does not test whether a tile
        /// server can be reached.
        /// </summary>
        private static bool NetWorkCheck()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
        /// <summary>
        /// Clamps to the global range regardless of the current map's limits, e.g. 0 becomes 1 and
        /// 20 becomes 18.
        /// </summary>
        public static int GetValidZoom(int zoom)
        {
            return (int)Clip(zoom, MapTileLoader.MinZoom, MapTileLoader.MaxZoom);
        }
        public static bool Start()
        {
            // The default folder under the program data folder is created even when a drive-root
            // folder found below replaces it.
            CacheFolder = Path.Combine(GIS.ProgramDataFolder, "MapCaches");
            if (!Directory.Exists(CacheFolder))
                Directory.CreateDirectory(CacheFolder);

            // The first logical drive whose root holds that MapCaches subfolder overrides the
            // default, so creating that folder on a drive moves the cache there.
            string[] drives = Directory.GetLogicalDrives();
            foreach (string drive in drives)
            {
                string dr = drive + @"Gyoroman\MapCaches";
                if (Directory.Exists(dr))
                {
                    CacheFolder = dr;
                    break;
                }
            }

            try
            {
                // Clearing the table and the current map first means a repeated Start rebuilds the
                // definitions from scratch.
                m_maps.Clear();
                CurrentMap = null;

                #region WMSデフィニションを読み込む

                // XMLを読み込む
                string xmlFile = GIS.ModulePath + @"\NetMap\WebMapDefs.xml";
                // Without the XML file, Start fails before any map is loaded or any thread is
                // started.
                if (!File.Exists(xmlFile))
                    return false;

                XmlDocument doc = new XmlDocument();
                XmlTextReader reader = new XmlTextReader(xmlFile);
                // With no resolver set, external DTDs or entities named by the file are not
                // fetched while it loads.
                reader.XmlResolver = null;
                doc.Load(reader);
                reader.Close();

                //ルート要素を取得
                XmlNodeList tagList = doc.GetElementsByTagName("WebMap");
                // Each WebMap element becomes one MapInfo. A missing required attribute makes its
                // Value access throw, and the outer catch turns that into a false return.
                foreach (XmlNode tag in tagList)
                {
                    MapInfo info = new MapInfo();
                    info.Name = tag.Attributes["name"].Value;
                    info.Format = tag.Attributes["format"].Value;
                    // Turns named placeholders into composite-format indexes that match the
                    // String.Format calls, which pass zoom, x and y in that order. A template
                    // ending in {z}/{x}/{y} becomes {0}/{1}/{2}, and with no .png or .jpg ending
                    // it becomes {0}/{1}/{2}.png. Any {layer} placeholder is left for the tile
                    // methods to fill in.
                    info.Format = info.Format.Replace("{z}", "{0}").Replace("{x}", "{1}").Replace("{y}", "{2}");
                    if (!info.Format.EndsWith(".png") && !info.Format.EndsWith(".jpg"))
                        info.Format += ".png";
                    info.MinZoom = System.Convert.ToInt32(tag.Attributes["minzoom"].Value);
                    info.MaxZoom = System.Convert.ToInt32(tag.Attributes["maxzoom"].Value);
                    info.Credit = tag.Attributes["credit"].Value;
                    info.CreditURL = tag.Attributes["credit_url"].Value;
                    // An absent tile attribute throws here and falls back to xyz row numbering; a
                    // value of tms makes the tile methods flip the row.
                    try
                    {
                        info.Tile = tag.Attributes["tile"].Value;
                    }
                    catch
                    {
                        info.Tile = "xyz";
                    }
                    try
                    {
                        // Bounds are longitude/latitude in degrees, since they are later fed to
                        // GetTileX and GetTileY. A missing attribute, or any value that fails to
                        // convert, sets all four to NaN, which the tile methods read as no bounds
                        // limit.
                        string[] bounds = tag.Attributes["bounds"].Value.Split(','); // Minx,Miny,Maxx,Maxy
                        info.xmin = System.Convert.ToSingle(bounds[0]);
                        info.ymin = System.Convert.ToSingle(bounds[1]);
                        info.xmax = System.Convert.ToSingle(bounds[2]);
                        info.ymax = System.Convert.ToSingle(bounds[3]);
                    }
                    catch
                    {
                        info.xmin = info.ymin = info.xmax = info.ymax = float.NaN;
                    }

                    // A duplicate id makes Add throw, so Start returns false with the table only
                    // partly filled.
                    int id = System.Convert.ToInt32(tag.Attributes["id"].Value);
                    m_maps.Add(id, info);
                    // The first definition read becomes the default current map.
                    if (CurrentMap == null)
                    {
                        CurrentMap = info;
                    }
                }

                #endregion


                #region レイヤー情報を読みこむ

                // Always true, so the layer file is always read. A missing CSV file throws, and
                // Start returns false.
                bool readLayer = true;
                if (readLayer)
                {
                    string path = GIS.ModulePath + @"\NetMap\NetMapInfos.csv";
                    // Each row is split on commas without quoting. Column 0 names the map, column
                    // 2 the layer, and column 12 holds four space-separated numbers read as xmin
                    // ymin xmax ymax, e.g. 130 30 140 40.
                    foreach (string line in File.ReadLines(path, GIS.Localizer.CurrentEncoding))
                    {
                        string dline = line;
                        string[] columns = dline.Split(',');
                        string wmsMapName = columns[0];
                        string layerName = columns[2];
                        float[] bounds = new float[4];
                        // Rows whose column 12 is absent or does not hold four numbers are skipped
                        // rather than failing Start.
                        try
                        {
                            string[] tbs = columns[12].Split(' ');
                            bounds[0] = System.Convert.ToSingle(tbs[0]);
                            bounds[1] = System.Convert.ToSingle(tbs[1]);
                            bounds[2] = System.Convert.ToSingle(tbs[2]);
                            bounds[3] = System.Convert.ToSingle(tbs[3]);
                        }
                        catch
                        {
                            continue;
                        }

                        // Attaches the layer to the first map with the same name; rows for a map
                        // name not in the table are dropped.
                        int wmsId = 0;
                        foreach (int key in m_maps.Keys)
                        {
                            wmsId = key;
                            if (m_maps[wmsId].Name == wmsMapName)
                            {
                                m_maps[wmsId].Layers.Add(layerName, bounds);
                                break;
                            }
                        }
                    }
                }

                #endregion


                // IsAlive must be set before the workers start, or their loops would exit at once.
                IsAlive = true;
                // Two workers share the queue, and each takes one URL at a time.
                int m_thmax = 2;
                for (int i = 0; i < m_thmax; i++)
                {
                    Thread th = new Thread(new ThreadStart(MapTileLoader.ImageDownLoadThread));
                    th.Start();
                    m_workerThreads.Add(th);
                }
                return IsAlive;
            }
            catch (Exception)
            {
                // Any exception while reading the definitions leaves IsAlive false and starts no
                // threads.
                return false;
            }
        }

        public static void Stop()
        {
            // Clearing the flag first lets each worker leave its loop at its next check.
            IsAlive = false;
            int t = 0;
            // Waits in 100 ms steps while any worker still counts itself as running, for at most
            // six sleeps (t from 0 to 500), about 600 ms in all.
            while (m_runningThread > 0 && t <= 500 )
            {
                try
                {
                    Thread.Sleep(100);
                }
                catch
                {
                }
                t += 100;
            }
            // The counter is reset even if some workers did not finish in time; any remaining
            // worker is then aborted and joined.
            m_runningThread = 0;
            
            foreach (Thread th in m_workerThreads)
            {
                if (th != null)
                {
                    th.Abort();
                    th.Join();
                }
            }
            m_workerThreads.Clear();
            // Pending URLs are dropped, so requests made before Stop are not downloaded after a
            // later Start.
            m_jobQueue.Clear();
        }
        /// <summary>
        /// An unknown id leaves the current map unchanged.
        /// </summary>
        public static void SelectMap(int id)
        {
            lock (m_maps)
            {
                if (m_maps.ContainsKey(id))
                    MapTileLoader.CurrentMap = m_maps[id];
            }
        }
        /// <summary>
        /// Scans every map, so with duplicate names the last match in enumeration order wins, and
        /// with no match the current map stays as it was. Monitor locks are re-entrant, so callers
        /// that already hold the map lock can call this.
        /// </summary>
        public static void SelectMap(string name)
        {
            lock (m_maps)
            {
                foreach (int key in m_maps.Keys)
                {
                    if (m_maps[key].Name == name)
                        MapTileLoader.CurrentMap = m_maps[key];
                }
            }
        }
        /// <summary>
        /// Names come in the table's key enumeration order and are read without taking the map
        /// lock.
        /// </summary>
        public static List<string> GetUsableMapNames()
        {
            List<string> lstNames = new List<string>();
            foreach (int key in m_maps.Keys)
                lstNames.Add(m_maps[key].Name);
            return lstNames;
        }
        /// <summary>
        /// Builds the cache path from the URL's path part only, without host or query. A URL whose
        /// path is /a/5/10/12.png is cached as a/5/10/12.png under CacheFolder, so a request and
        /// its download always agree on the file.
        /// </summary>
        public static string GetCacheFileName(System.Uri uri)
        {
            return System.IO.Path.Combine(MapTileLoader.CacheFolder, uri.LocalPath.TrimStart(new char[]{'/'}));
        }

        /// <summary>
        /// Worker loop run by each thread from Start until IsAlive turns false. Each pass takes one
        /// URL, downloads the image and saves it to its cache path, which is how a later
        /// GetNetTileImage call finds it.
        /// </summary>
        static void ImageDownLoadThread()
        {
            lock (m_jobQueue)
            {
                m_runningThread++;
            }
            while (IsAlive)
            {
                // While no network is available, the whole queue is discarded and the worker
                // sleeps for a second. Those tiles are queued again only when they are requested
                // again.
                if( !NetWorkCheck() ){
                    lock (m_jobQueue)
                    {
                        if (m_jobQueue.Count > 0)
                            m_jobQueue.Clear();
                    }
                    try
                    {
                        Thread.Sleep(1000); // 1000 msec
                    }
                    catch
                    {
                    }
                    continue;
                }

                string path = "";
                try
                {
                    Uri uri = null;
                    // Takes the newest entry, last in, first out.
                    lock (m_jobQueue)
                    {
                        if (m_jobQueue.Count > 0)
                        {
                            uri = m_jobQueue[m_jobQueue.Count - 1];
                            m_jobQueue.RemoveAt(m_jobQueue.Count - 1);
                        }
                    }
                    // An empty queue is polled every 10 ms.
                    if (uri == null)
                    {
                        try
                        {
                            Thread.Sleep(10); // 10 msec
                        }
                        catch
                        {
                        }
                        continue;
                    }

                    path = GetCacheFileName(uri);

                    // 他のスレッドで画像のダウンロードが終了している場合
                    if (System.IO.File.Exists(path))
                    {
                        // The same URL can be queued again after a worker has already saved it, so
                        // an existing file ends the job without a download.
                        continue;
                    }

                    // ネット上から画像をダウンロードし，ローカルに保存する
                    HttpWebRequest hwr = (HttpWebRequest)WebRequest.Create(uri);
                    // A timeout or other failure goes to the catch below. Apart from a 404, the
                    // tile is not saved, so it is queued again by the next request that misses the
                    // cache.
                    hwr.Timeout = (int)(10 * 1000); // 10 sec
                    // The response is decoded into a Bitmap before saving, so the stored file is
                    // re-encoded rather than copied byte for byte.
                    using (WebResponse wr = hwr.GetResponse())
                    using (Stream input = wr.GetResponseStream())
                    using (Bitmap bmp = (Bitmap)Bitmap.FromStream(input))
                    {
                        // Directory creation and the save run under the queue lock. Readers open
                        // cache files under the same lock, so they never get a half-written file.
                        lock (m_jobQueue)
                        {
                            if (!System.IO.Directory.Exists(Path.GetDirectoryName(path)))
                                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));

                            // The encoder follows the extension of the cache path; any other
                            // extension keeps the format the image was decoded from.
                            if (path.EndsWith(".png"))
                                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                            else if (path.EndsWith(".jpg"))
                                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
                            else
                                bmp.Save(path, bmp.RawFormat);

                            // Counts only real downloads, not the placeholders written for missing
                            // tiles.
                            ++MapTileDownloadedCount;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Only an HTTP 404 is handled: a 1x1 fully transparent image is saved at the
                    // tile's path, so the tile counts as cached and is not requested again. Every
                    // other failure is ignored, and the worker moves on to the next URL.
                    if( e is WebException ){
                        WebException e2 = (WebException)e;
                        if( e2.Status == WebExceptionStatus.ProtocolError ){
                            HttpWebResponse res = (HttpWebResponse)e2.Response;
                            if (res.StatusCode == HttpStatusCode.NotFound)
                            {
                                using (Bitmap bmp = new Bitmap(1, 1))
                                {
                                    using (Graphics g = Graphics.FromImage(bmp))
                                    {
                                        g.Clear(Color.White);
                                        // SourceCopy makes the transparent clear replace the white
                                        // pixel instead of blending over it.
                                        g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                                        g.Clear(Color.Transparent);
                                    }
                                    bmp.MakeTransparent();
                                    lock (m_jobQueue)
                                    {
                                        if (!System.IO.Directory.Exists(Path.GetDirectoryName(path)))
                                            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));

                                        if (path.EndsWith(".png"))
                                            bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                                        else if (path.EndsWith(".jpg"))
                                            bmp.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
                                        else
                                            bmp.Save(path, bmp.RawFormat);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached once the loop ends because IsAlive became false.
            lock (m_jobQueue)
            {
                m_runningThread--;
            }
        }

        /// <summary>
        /// Inverse of GetTileY: converts a tile row to latitude in degrees with the Mercator
        /// formula. The row becomes n = 1 - 2y/2^zoom, clamped to -1..1, and lat =
        /// atan(sinh(pi*n)). At zoom 1, y = 1 gives n = 0 and latitude 0, and y = 0 gives about
        /// 85.05.
        /// </summary>
        internal static double GetLatitude(double tileY, int zoom)
        {
            double radConvertedLatitude =
                Clip(1.0 - 2.0 * tileY / Resolution(zoom), -1.0, 1.0);
            return (Math.Atan(Math.Sinh(Math.PI * radConvertedLatitude)) * 180.0 / Math.PI);
        }

        /// <summary>
        /// Converts a tile column to longitude as x / 2^zoom of a full turn minus 180, clamped to
        /// -180..180. At zoom 2, x = 1 gives 90 - 180 = -90.
        /// </summary>
        internal static double GetLongitude(double tileX, int zoom)
        {
            double longitude = tileX / Resolution(zoom) * 360.0;
            return Clip(longitude, 0.0, 360.0) - 180;
        }

        /// <summary>
        /// Same as GetLongitude without the clamp, so columns past the edge give longitudes beyond
        /// 180, e.g. x = 5 at zoom 2 gives 450 - 180 = 270.
        /// </summary>
        internal static double GetLongitudeNoClip(double tileX, int zoom)
        {
            double longitude = tileX / Resolution(zoom) * 360.0;
            return longitude - 180;
        }

        /// <summary>
        /// World width in pixels at a zoom, e.g. 2^3 * 256 = 2048 at zoom 3.
        /// </summary>
        internal static double GetSize(int zoom)
        {
            return Resolution(zoom) * MapTileLoader.TileSize;
        }

        /// <summary>
        /// Converts longitude to a fractional tile column, which callers truncate with an int cast.
        /// At zoom 3, longitude 0 gives (180/360) * 8 = 4.
        /// </summary>
        internal static double GetTileX(double longitude, int zoom)
        {
            return ((longitude + 180.0) / 360.0) * Resolution(zoom);
        }

        /// <summary>
        /// Converts latitude to a fractional tile row by the Mercator formula. Using the resolution
        /// of zoom - 1 halves 2^zoom, which supplies the usual division by two: at zoom 3, latitude
        /// 0 gives (1 - 0) * 4 = 4, the middle row. At zoom 1, Resolution(0) falls below MinZoom
        /// and returns 1, which still equals 2^0.
        /// </summary>
        internal static double GetTileY(double latitude, int zoom)
        {
            double radLatitude = latitude * Math.PI / 180.0;
            double tx = Math.Log(Math.Tan(radLatitude) + 1 / Math.Cos(radLatitude));
            return (1 - tx / Math.PI) * Resolution(zoom - 1);
        }

        /// <summary>
        /// Checks only that the tile lies within 0..2^zoom - 1 on both axes, not any map's bounds.
        /// For a zoom outside 1..18, Resolution returns 1, so only tile 0,0 passes.
        /// </summary>
        public static bool IsExistsTile(int x, int y, int zoom)
        {
            double maxValue = Resolution(zoom) - 1;
            if (x < 0 || y < 0 || x > maxValue || y > maxValue)
                return false;
            return true;
        }
        /// <summary>
        /// Selects the named map as a side effect, then clamps to 1 through that map's MaxZoom; the
        /// map's own MinZoom is not applied. An unknown name keeps the previous current map, and
        /// its limit is used.
        /// </summary>
        public static int ClipZoom(string MapName, int  zoom)
        {
            SelectMap(MapName);
            if (MapTileLoader.CurrentMap != null)
                return (int)Clip(zoom, MapTileLoader.MinZoom, MapTileLoader.CurrentMap.MaxZoom);
            return (int)Clip(zoom, MapTileLoader.MinZoom, MapTileLoader.MaxZoom);
        }
        /// <summary>
        /// Holds the map lock across the switch and the fetch, so two callers cannot interleave
        /// them. The map stays selected after the call.
        /// </summary>
        public static Bitmap GetNetTileImage(string MapName, int zoom, int x, int y)
        {
            lock (m_maps)
            {
                SelectMap(MapName);
                return GetNetTileImage(zoom, x, y);
            }
        }
        /// <summary>
        /// Successful downloads since startup, incremented by the workers under the queue lock.
        /// </summary>
        public static int MapTileDownloadedCount = 0;
        /// <summary>
        /// Returns the cached tile as a new Bitmap, or null in these cases: the loader is stopped,
        /// no map is selected, or the tile lies outside the world, the map's zoom range or its
        /// bounds. It also returns null when the image is not cached yet, and then queues its
        /// download.
        /// </summary>
        static Bitmap GetNetTileImage(int zoom, int x, int y)
        {
            if (!IsAlive)
            {
                return null;
            }
            if (MapTileLoader.CurrentMap == null)
            {
                return null;
            }
            double maxValue = Resolution(zoom) - 1;
            if (x < 0 || y < 0 || x > maxValue || y > maxValue)
                return null;
            if (zoom < MapTileLoader.CurrentMap.MinZoom || zoom > MapTileLoader.CurrentMap.MaxZoom)
                return null;

            // Map bounds in degrees are converted to tile columns and rows at this zoom. The swap
            // is needed for rows, because tile y grows southward, so ymin gives the larger row.
            if (!float.IsNaN(MapTileLoader.CurrentMap.xmin))
            {
                int xmin = (int)GetTileX(MapTileLoader.CurrentMap.xmin, zoom);
                int xmax = (int)GetTileX(MapTileLoader.CurrentMap.xmax, zoom);
                if (xmin > xmax)
                {
                    int t = xmin;
                    xmin = xmax;
                    xmax = t;
                }
                if (x < xmin || x > xmax)
                    return null;

                int ymin = (int)GetTileY(MapTileLoader.CurrentMap.ymin, zoom);
                int ymax = (int)GetTileY(MapTileLoader.CurrentMap.ymax, zoom);
                if (ymin > ymax)
                {
                    int t = ymin;
                    ymin = ymax;
                    ymax = t;
                }
                if (y < ymin || y > ymax)
                    return null;
            }

            // A template containing {layer} is expanded once per layer, and the layers are stacked
            // into one image.
            if (MapTileLoader.CurrentMap.Format.Contains("{layer}"))
            {
                // マージタイル取得
                List<string> layerNames = new List<string>();
                // Keeps only layers whose bounds, in tiles at this zoom, contain the requested
                // tile, and puts each kept layer's name into the template.
                foreach (string layerName in MapTileLoader.CurrentMap.Layers.Keys) // レイヤー名
                {
                    float[] bounds = MapTileLoader.CurrentMap.Layers[layerName];
                    float xmin = bounds[0];
                    float ymin = bounds[1];
                    float xmax = bounds[2];
                    float ymax = bounds[3];

                    // レイヤー範囲外は描かない
                    int layerTileX1 = (int)GetTileX(xmin, zoom);
                    int layerTileX2 = (int)GetTileX(xmax, zoom);
                    if (layerTileX1 > layerTileX2)
                    {
                        int t = layerTileX1;
                        layerTileX1 = layerTileX2;
                        layerTileX2 = t;
                    }
                    if (x < layerTileX1 || x > layerTileX2)
                        continue;

                    int layerTileY1 = (int)GetTileY(ymin, zoom);
                    int layerTileY2 = (int)GetTileY(ymax, zoom);
                    if (layerTileY1 > layerTileY2)
                    {
                        int t = layerTileY1;
                        layerTileY1 = layerTileY2;
                        layerTileY2 = t;
                    }
                    if (y < layerTileY1 || y > layerTileY2)
                        continue;

                    layerNames.Add(MapTileLoader.CurrentMap.Format.Replace("{layer}", layerName));
                }

                // TMS numbers rows from the south, so the row is flipped after the bounds checks,
                // which use north-origin rows. At zoom 3, y = 2 becomes 8 - 2 - 1 = 5.
                if (MapTileLoader.CurrentMap.Tile.ToLower() == "tms")
                    y = ((int)Math.Pow(2, zoom)) - y - 1;

                // まずファイルの有無を確認する
                int existCount = 0;
                // Counts the cached layer files and queues each missing URL once, using a linear
                // search of the queue. Nothing is queued while no network is reported.
                foreach (string format in layerNames)
                {
                    string url = format;
                    Uri uri = new Uri(String.Format(System.Globalization.CultureInfo.InvariantCulture, url, zoom, x, y));
                    string path = GetCacheFileName(uri);

                    // キャッシュが存在する
                    if (System.IO.File.Exists(path))
                    {
                        ++existCount;
                        continue;
                    }
                    else
                    {
                        // ジョブキューに DL 要求を入れる
                        if (NetWorkCheck())
                        {
                            lock (m_jobQueue)
                            {
                                bool found = false;
                                foreach (Uri tile in m_jobQueue)
                                {
                                    if (tile.Equals(uri))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                if( !found )
                                    m_jobQueue.Add(uri);
                            }
                        }
                    }
                }
                // The merged tile is built only when every layer is cached, so a partly downloaded
                // tile returns null. With no matching layers both counts are zero, and the loop
                // below leaves the result null.
                if (existCount != layerNames.Count)
                    return null;

                Bitmap img = null;
                // Layers are drawn in list order at 0,0, later ones over earlier ones. The first
                // is copied into a new Bitmap, so the result does not depend on the file stream
                // that is closed here.
                foreach (string format in layerNames)
                {
                    string url = format;
                    Uri uri = new Uri(String.Format(System.Globalization.CultureInfo.InvariantCulture, url, zoom, x, y));
                    string path = GetCacheFileName(uri);

                    // Reading under the queue lock keeps a worker from writing the same file at
                    // the same time.
                    lock (m_jobQueue)
                    {
                        using (FileStream stream = System.IO.File.OpenRead(path))
                        {
                            Bitmap tmp = (Bitmap)Bitmap.FromStream(stream, false, false);
                            if (img == null)
                            {
                                img = new Bitmap(tmp);
                                tmp.Dispose();
                            }
                            else
                            {
                                using (Graphics g = Graphics.FromImage(img))
                                {
                                    g.DrawImage(tmp, 0, 0);
                                }
                                tmp.Dispose();
                            }
                        }
                    }
                }
                return img;
            }
            else
            {
                // シングルタイル取得
                if (MapTileLoader.CurrentMap.Tile.ToLower() == "tms")
                    y = ((int)Math.Pow(2, zoom)) - y - 1;

                // Single template: the row is flipped for TMS as above, then zoom, x and y fill
                // {0}, {1} and {2} using the invariant culture.
                string url = MapTileLoader.CurrentMap.Format;
                Uri uri = new Uri(String.Format(System.Globalization.CultureInfo.InvariantCulture, url, zoom, x, y));
                string path = GetCacheFileName(uri);

                if (System.IO.File.Exists(path))
                {
                    lock (m_jobQueue)
                    {
                        // The image is validated on load and copied into a new Bitmap before the
                        // stream closes, so the caller owns an image independent of the file.
                        using (FileStream stream = System.IO.File.OpenRead(path))
                        using (System.Drawing.Image src = System.Drawing.Image.FromStream(stream, false, true))
                            return new Bitmap(src);
                    }
                }
                else
                {
                    // ジョブキューに DL 要求を入れる
                    if (NetWorkCheck())
                    {
                        // Queues the URL unless it is already pending. The caller gets null until
                        // a worker has saved the file.
                        lock (m_jobQueue)
                        {
                            bool found = false;
                            foreach (Uri tile in m_jobQueue)
                            {
                                if (tile.Equals(uri))
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if( !found )
                                m_jobQueue.Add(uri);
                        }
                    }

                    return null;
                }
            }
        }
        /// <summary>
        /// Same map switch and locking as GetNetTileImage, but returns URL strings without touching
        /// the cache or the queue.
        /// </summary>
        public static List<string> GetNetTileURL(string MapName, int zoom, int x, int y)
        {
            lock (m_maps)
            {
                SelectMap(MapName);
                return GetNetTileURL(zoom, x, y);
            }
        }
        /// <summary>
        /// Applies the same checks as the private GetNetTileImage and returns null in the same
        /// cases. In the layer case, a tile outside every layer gives an empty list rather than
        /// null.
        /// </summary>
        static List<string> GetNetTileURL(int zoom, int x, int y)
        {
            List<string> urls = new List<string>();
            if (!IsAlive)
            {
                return null;
            }
            if (MapTileLoader.CurrentMap == null)
            {
                return null;
            }
            double maxValue = Resolution(zoom) - 1;
            if (x < 0 || y < 0 || x > maxValue || y > maxValue)
                return null;
            if (zoom < MapTileLoader.CurrentMap.MinZoom || zoom > MapTileLoader.CurrentMap.MaxZoom)
                return null;

            if (!float.IsNaN(MapTileLoader.CurrentMap.xmin))
            {
                int xmin = (int)GetTileX(MapTileLoader.CurrentMap.xmin, zoom);
                int xmax = (int)GetTileX(MapTileLoader.CurrentMap.xmax, zoom);
                if (xmin > xmax)
                {
                    int t = xmin;
                    xmin = xmax;
                    xmax = t;
                }
                if (x < xmin || x > xmax)
                    return null;

                int ymin = (int)GetTileY(MapTileLoader.CurrentMap.ymin, zoom);
                int ymax = (int)GetTileY(MapTileLoader.CurrentMap.ymax, zoom);
                if (ymin > ymax)
                {
                    int t = ymin;
                    ymin = ymax;
                    ymax = t;
                }
                if (y < ymin || y > ymax)
                    return null;
            }

            if (MapTileLoader.CurrentMap.Format.Contains("{layer}"))
            {
                // マージタイル取得
                List<string> layerNames = new List<string>();
                foreach (string layerName in MapTileLoader.CurrentMap.Layers.Keys) // レイヤー名
                {
                    float[] bounds = MapTileLoader.CurrentMap.Layers[layerName];
                    float xmin = bounds[0];
                    float ymin = bounds[1];
                    float xmax = bounds[2];
                    float ymax = bounds[3];

                    // レイヤー範囲外は描かない
                    int layerTileX1 = (int)GetTileX(xmin, zoom);
                    int layerTileX2 = (int)GetTileX(xmax, zoom);
                    if (layerTileX1 > layerTileX2)
                    {
                        int t = layerTileX1;
                        layerTileX1 = layerTileX2;
                        layerTileX2 = t;
                    }
                    if (x < layerTileX1 || x > layerTileX2)
                        continue;

                    int layerTileY1 = (int)GetTileY(ymin, zoom);
                    int layerTileY2 = (int)GetTileY(ymax, zoom);
                    if (layerTileY1 > layerTileY2)
                    {
                        int t = layerTileY1;
                        layerTileY1 = layerTileY2;
                        layerTileY2 = t;
                    }
                    if (y < layerTileY1 || y > layerTileY2)
                        continue;

                    layerNames.Add(MapTileLoader.CurrentMap.Format.Replace("{layer}", layerName));
                }

                if (MapTileLoader.CurrentMap.Tile.ToLower() == "tms")
                    y = ((int)Math.Pow(2, zoom)) - y - 1;

                foreach (string format in layerNames)
                {
                    string url = format;
                    Uri uri = new Uri(String.Format(System.Globalization.CultureInfo.InvariantCulture, url, zoom, x, y));
                    urls.Add(uri.ToString());
                }
                return urls;
            }
            else
            {
                // シングルタイル取得
                if (MapTileLoader.CurrentMap.Tile.ToLower() == "tms")
                    y = ((int)Math.Pow(2, zoom)) - y - 1;

                string url = MapTileLoader.CurrentMap.Format;
                Uri uri = new Uri(String.Format(System.Globalization.CultureInfo.InvariantCulture, url, zoom, x, y));
                urls.Add(uri.ToString());

                return urls;
            }
        }

        /// <summary>
        /// Returns 2^zoom, the number of tiles along one axis, for zoom 1..18; any other zoom,
        /// including 0, gives 1. The table is built on the first call.
        /// </summary>
        static double Resolution(int zoom)
        {
            if (m_resolutions == null)
            {
                m_resolutions = new double[MapTileLoader.MaxZoom + 1];
                for (int i = 0; i <= MapTileLoader.MaxZoom; i++)
                    m_resolutions[i] = Math.Pow(2, i);
            }
            if (zoom >= MapTileLoader.MinZoom && zoom <= MapTileLoader.MaxZoom)
                return m_resolutions[zoom];
            return 1;
        }
        /// <summary>
        /// Inverse of Resolution for a tile count or width; the int cast truncates the logarithm,
        /// e.g. a size of 1000 gives 9.97 and then 9.
        /// </summary>
        internal static int GetZoom(double size)
        {
            return (int)Math.Log(size, 2.0);
        }

        /// <summary>
        /// Clamps value into minimum..maximum. A NaN value fails both tests and is returned
        /// unchanged.
        /// </summary>
        static double Clip(double value, double minimum, double maximum)
        {
            if (value < minimum)
                return minimum;
            else if (value > maximum)
                return maximum;
            return value;
        }
    }
}
