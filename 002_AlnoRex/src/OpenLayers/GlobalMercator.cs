using System;
using System.Linq;

namespace OpenLayers
{
    /// <summary>
    /// Spherical Mercator and tile math. Pixel and tile coordinates have their origin at the
    /// bottom-left, in TMS order, and GoogleTile converts them to a top-left origin.
    /// </summary>
    [CLSCompliant(true)]
    public class GlobalMercator//OpenStreetMap との計算、相互変換モジュール。
    {
        public const int TILE_SIZE = 256;

        private int tileSize = 0;
        private double initialResolution = 0;
        private double originShift = 0;

        /// <summary>
        /// GoolgleMapの座標系を作成する
        /// </summary>
        public GlobalMercator()
        {
            tileSize = TILE_SIZE;

            // The equator length divided by 256 gives about 156543.03 m per pixel at zoom 0.
            initialResolution = 2 * Math.PI * 6378137 / this.tileSize; //初期解像度
            originShift = initialResolution * TILE_SIZE / 2.0; // 2.0037508342789244e+07
        }

        /// <summary>
        /// Converts given lat/lon in WGS84 Datum to Google Mercator (EPSG:900913) coordinates
        /// </summary>
        /// <param name="lat">緯度</param>
        /// <param name="lon">経度</param>
        /// <returns>結果を格納した配列</returns>
        public double[] LatLonToMeters(double lat, double lon)
        {
            double mx = lon * originShift / 180.0;
            // At lat ±90 this goes to infinity, so only latitudes strictly inside the poles give
            // finite results.
            double my = Math.Log( Math.Tan((90 + lat) * Math.PI / 360.0 )) / (Math.PI / 180);

            my = my * originShift / 180.0;
            return new double[] { mx, my };
        }

        /// <summary>
        /// Converts XY point from Spherical Mercator EPSG:900913 to lat/lon in WGS84 Datum
        /// </summary>
        /// <param name="mx">x座標</param>
        /// <param name="my">y座標</param>
        /// <returns>結果を格納した配列</returns>
        public double[] MetersToLatLon(double mx, double my)
        {
            // Inverse of LatLonToMeters, with the result ordered lat, lon.
            double lon = (mx / originShift) * 180.0;
            double lat = (my / originShift) * 180.0;

            lat = 180 / Math.PI * (2 * Math.Atan(Math.Exp(lat * Math.PI / 180.0)) - Math.PI / 2.0);
            return new double[] { lat, lon };
        }

        /// <summary>
        /// Converts pixel coordinates in given zoom level of pyramid to EPSG:900913
        /// </summary>
        /// <param name="px"></param>
        /// <param name="py"></param>
        /// <param name="zoom"></param>
        /// <returns></returns>
        public double[] PixelsToMeters(double px, double py, int zoom)//ピクセル座標からメルカトル座標へ変換
        {
            double res = this.Resolution(zoom);
            // Pixel (0,0) maps to (-originShift, -originShift), and py grows northward.
            double mx = px * res - this.originShift;
            double my = py * res - this.originShift;
            return new double[] { mx, my };
        }

        /// <summary>
        /// Converts EPSG:900913 to pyramid pixel coordinates in given zoom level
        /// </summary>
        /// <param name="mx"></param>
        /// <param name="my"></param>
        /// <param name="zoom"></param>
        /// <returns></returns>
        public long[] MetersToPixels(double mx, double my, int zoom)
        {
            double res = this.Resolution(zoom);
            long px = (int)Math.Round((mx + this.originShift) / res); // 左上を原点に
            long py = (int)Math.Round((my + this.originShift) / res); // 左上を原点に

            return new long[] { px, py };
        }
        /// <summary>
        /// Returns a tile covering region in given pixel coordinates
        /// ピクセル座標からタイル番号を生成する 
        /// </summary>
        /// <param name="px"></param>
        /// <param name="py"></param>
        /// <returns></returns>
        public long[] PixelsToTile(long px, long py)
        {
            // Examples: px 300 gives tile 1, px 512 gives 1, and px 513 gives 2. A pixel exactly
            // on a boundary falls in the lower tile.
            long tx = (long)Math.Ceiling(px / (double)this.tileSize - 1);
            long ty = (long)Math.Ceiling(py / (double)this.tileSize - 1);

            return new long[] { tx, ty };
        }

        /// <summary>
        /// ピクセル座標のY軸を反転したラスタ座標に変換する
        /// </summary>
        /// <param name="px"></param>
        /// <param name="py"></param>
        /// <param name="zoom"></param>
        /// <returns></returns>
        public int[] PixelsToRaster(int px, int py, int zoom)
        {
            // At zoom 3 this is 2048. 256 << zoom exceeds the int range from zoom 23.
            int mapSize = tileSize << zoom;
            return new int[] { px, mapSize - py };
        }

        /// <summary>
        /// EPSG:900913の座標を受け取り、それが含まれるタイルを返す
        /// </summary>
        /// <param name="mx">EPSG:900913の経度</param>
        /// <param name="my">EPSG:900913の緯度</param>
        /// <param name="zoom">ズームレベル</param>
        /// <returns></returns>
        public long[] MetersToTile(double mx, double my, int zoom)
        {
            long[] p = this.MetersToPixels(mx, my, zoom);

            return this.PixelsToTile(p[0], p[1]);
        }

        /// <summary>
        /// 指定したタイルの座標（EPSG:900913）を返す
        /// </summary>
        /// <param name="tx">タイルX（EPSG:900913）</param>
        /// <param name="ty">タイルY（EPSG:900913）</param>
        /// <param name="zoom">ズームレベル</param>
        /// <returns></returns>
        public double[] TileBounds(long tx, long ty, int zoom)
        {
            // The minimum corner is the tile's lower-left in meters, and the maximum corner is one
            // tile size further on both axes.
            double[] min = this.PixelsToMeters(tx * this.tileSize, ty * this.tileSize, zoom);
            double minx = min[0];
            double miny = min[1];


            double[] max = this.PixelsToMeters((tx + 1) * this.tileSize, (ty + 1) * this.tileSize, zoom);
            double maxx = max[0];
            double maxy = max[1];

            return new double[] { minx, miny, maxx, maxy };
        }

        /// <summary>
        /// タイルの座標（地理座標）を返す
        /// </summary>
        /// <param name="tx">タイルX座標（EPSG:900913）</param>
        /// <param name="ty">タイルY座標（EPSG:900913）</param>
        /// <param name="zoom">ズームレベル</param>
        /// <returns>地理座標</returns>
        public double[] TileLatLonBounds(long tx, long ty, int zoom)
        {
            double[] bounds = this.TileBounds(tx, ty, zoom);

            // The result order is minLat, minLon, maxLat, maxLon.
            double[] min = this.MetersToLatLon(bounds[0], bounds[1]);
            double[] max = this.MetersToLatLon(bounds[2], bounds[3]);

            return new double[] { min[0], min[1], max[0], max[1] };
        }

        /// <summary>
        /// 指定ズームレベルでの解像度（メートル/ピクセル）を取得
        /// </summary>
        /// <param name="zoom">ズームレベル</param>
        /// <returns></returns>
        public double Resolution(int zoom)
        {
            // Each zoom halves the resolution: about 78271.52 at zoom 1 and 152.87 at zoom 10.
            return this.initialResolution / Math.Pow(2, zoom);
        }

        /// <summary>
        /// 与えられたピクセルサイズに最も一致するズームレベルを取得
        /// </summary>
        /// <param name="pixelSize">ピクセルサイズ</param>
        /// <returns>適切なズームレベル</returns>
        public int ZoomForPixelSize(int pixelSize)
        {
            // Returns the last zoom whose resolution is still at least pixelSize. For 100, zoom 10
            // (152.87) is chosen over zoom 11 (76.44). A pixelSize above the zoom-0 resolution, or
            // one that never matches, gives 0.
            for (int i = 0; i < 30; i++)
            {
                if (pixelSize > this.Resolution(i))
                {
                    return i != 0 ? (i - 1) : 0;
                }
            }

            return 0;
        }

        /// <summary>
        /// Converts TMS tile coordinates to Google Tile coordinates
        /// </summary>
        /// <param name="tx">TMSのタイルX</param>
        /// <param name="ty">TMSのタイルY</param>
        /// <param name="zoom">ズームレベル</param>
        /// <returns></returns>
        public long[] GoogleTile(long tx, long ty, int zoom)
        {
            // coordinate origin is moved from bottom-left to top-left corner of the extent
            return new long[] { tx, (int)(Math.Pow(2, zoom) - 1 - ty) };
        }

        /// <summary>
        /// 経緯度からタイル番号を生成する
        /// </summary>
        /// <param name="lat">緯度</param>
        /// <param name="lon">経度</param>
        /// <param name="zoom">ズームレベル</param>
        /// <returns>タイル番号</returns>
        public long[] GoogleTile(double lat, double lon, int zoom)
        {
            // Latitude and longitude go to meters, then to a TMS tile, then the y axis is flipped
            // to count from the top.
            var p = this.LatLonToMeters(lat, lon);
            var t = this.MetersToTile(p[0], p[1], zoom);

            return this.GoogleTile(t[0], t[1], zoom);
        }

        /// <summary>
        /// タイル番号からクアッドキー文字列を生成する。
        /// </summary>
        /// <param name="tx"></param>
        /// <param name="ty"></param>
        /// <param name="zoom"></param>
        /// <returns></returns>
        public string QuadTree(int tx, int ty, int zoom)
        {
            var quadKey = "";

            // ty is taken in TMS order and flipped the same way as GoogleTile.
            ty = (int)(Math.Pow(2, zoom) - 1 - ty);

            // One digit per zoom level, from the most significant bit: the x bit adds 1 and the y
            // bit adds 2. For tx=3, flipped ty=5, zoom 3, the result is "213". Zoom 0 gives "".
            for (int i = zoom; i > 0; i--)
            {
                int digit = 0;
                int mask = 1 << (i - 1);

                if ((tx & mask) != 0)
                {
                    digit += 1;
                }
                if ((ty & mask) != 0)
                {
                    digit += 2;
                }

                quadKey += digit;
            }

            return quadKey;
        }
    }
}
