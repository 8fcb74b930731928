/*
 * Builds and reads a one-file tile pyramid of a georeferenced raster. The picture is cut into
 * m_meshPix-pixel tiles at full size and at reduced scales, each tile stored as a length-prefixed
 * PNG or JPEG blob. A header records the coordinate system, four corner points and each tile's
 * place in 0..1 image units. Writers put blobs in a temporary .xxd file, write the header, shift
 * all offsets by its length, rewrite it and append the blobs. Readers load the header lazily, fall
 * back to GeoBigImage for .gic caches, pick a level by requested width and decode only tiles that
 * meet the view. TIFFs that GDI+ cannot open are read row by row through LibTiff.dll, whose read
 * state lives in static fields.
 */
using AlnoRex.Coordinate;
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;

namespace AlnoRex
{
    public partial class GeoBigImageEx
    {
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        public static extern bool GetGeoTiffFrame(Byte[] filename, ref short coord, double[] points);
        /// <summary>
        /// The native calls after OpenTiffFile take no file argument, so they act on the file
        /// opened last and must run between one OpenTiffFile and its CloseTiffFile. File names are
        /// handed over as bytes in GIS.Localizer.CurrentEncoding.
        /// </summary>
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern bool OpenTiffFile(Byte[] filename);
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern void CloseTiffFile();
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern bool GetTiffSize(ref int width, ref int height);
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern Int64 GetTiffDataLength();
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern int GetTiffImageDepth();
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern int GetTiffBitsPerSample();
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern int GetTiffSamplesPerPixel();
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern int GetTiffRowsPerStrip();
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern bool StartScanLine(ref int stripSize, ref int stripCount);
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern int GetScanLine(int bufferSize, Byte[] buffer);
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern int GetScanlineSize();
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern int ReadScanline(int row, int bufferSize, Byte[] buffer);
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern int GetNumberOfTiles();
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern int GetTileSize(ref int width, ref int height);
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern int GetTileBuffSize();
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern int ReadTile(int index, Byte[] buffer);
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern int GetPhotometric();
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern int ReplaceByColorMap(int srcLength, byte[] srcBits, byte[] dstBits);
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern int GetColorMap(int mapSize, int[] mapR, int[] mapG, int[] mapB);

        /// <summary>
        /// Default Version of a new header, written by Write; ImageHeader.Read sends any other
        /// number to ReadFromOldVersion.
        /// </summary>
        private const int ctRecentVersion = 4;
        /// <summary>
        /// The cache sits next to the image path as image name plus this extension; the .gic
        /// extension marks the older cache that GeoBigImage reads.
        /// </summary>
        private const string ctCashExt = ".gi4";
        private const string ctOldCashExt = ".gic";
        /// <summary>
        /// In DrawImages a coarser level replaces the current choice only while the requested width
        /// is below 1.5 times that level's pixel width, so a chosen level is enlarged by at most
        /// 1.5 on screen.
        /// </summary>
        private const double ctSelectImageRate = 1.5;
        private const int ctRescaling = 4;
        
        /// <summary>
        /// In memory MapArea and Bounds are in GIS.SystemCoord, while on disk MapArea is stored in
        /// MapCoord. Read converts on the way in and Write on the way out, so the two must stay
        /// paired.
        /// </summary>
        private class ImageHeader
        {
            public int Version = ctRecentVersion;
            public GeoCoord MapCoord = null;
            public int ImageWidth = 0;
            public int ImageHeight = 0;
            /// <summary>
            /// Four corners as x,y pairs: upper-left, upper-right, lower-right, lower-left. The
            /// tile-map overload builds exactly this order as {xmin,ymax, xmax,ymax, xmax,ymin,
            /// xmin,ymin}.
            /// </summary>
            public double[] MapArea = new double[8];
            public int ImageSectionCount = 0;
            public ImageSectionInfo[] imageSectionInfos = null;
            /// <summary>
            /// Produced by LanvinexMath.GetBounds; the culling code reads it as {minX, minY, maxX,
            /// maxY}.
            /// </summary>
            public double[] Bounds = null;
            /// <summary>
            /// Maps 0..1 image units to system coordinates. It is built from the unit rectangle and
            /// the corners lower-left, lower-right, upper-right, upper-left, the same pattern as
            /// cnvLib in CreateMeshImages, so unit (0,0) is the lower-left corner and y grows
            /// upward. It is not stored on disk and is rebuilt after every read or coordinate
            /// change.
            /// </summary>
            public TransCnv TransCnv = null;

            public ImageHeader()
            { }

            public void Read(BinaryReader br)
            {
                // The version comes first so the rest of the layout can be chosen from it.
                Version = br.ReadInt32();

                if (Version != ctRecentVersion)
                {
                    // Old layouts carry no size or level table, so after this branch
                    // ImageSectionCount stays 0 and imageSectionInfos and TransCnv stay null.
                    this.ReadFromOldVersion(Version, br);
                }
                else
                {
                    // The coordinate system is stored as two old-style integers, system number
                    // then unit. FromStringOldVer rebuilds the GeoCoord, and Write produces the
                    // pair with ToOldVerCoord and ToOldVerUnit.
                    int coordNo = br.ReadInt32();
                    int coordUnit = br.ReadInt32();
                    MapCoord = GeoCoord.FromStringOldVer(coordNo, coordUnit);
                    ImageWidth = br.ReadInt32();
                    ImageHeight = br.ReadInt32();
                    for (int i = 0; i < 8; i++) MapArea[i] = br.ReadDouble();

                    // Each section is one resolution level, and its tile table follows it
                    // directly, so sections must be read in file order.
                    ImageSectionCount = br.ReadInt32();
                    imageSectionInfos = new ImageSectionInfo[ImageSectionCount];
                    for (int i = 0; i < ImageSectionCount; i++)
                    {
                        imageSectionInfos[i] = new ImageSectionInfo();
                        imageSectionInfos[i].Read(br);
                    }
                    // The corners are converted in place from the file's MapCoord into system
                    // coordinates; Bounds and TransCnv are derived only after this conversion.
                    GeoTransrator trans = new GeoTransrator(MapCoord, GIS.SystemCoord);
                    trans.Convert(MapArea.Length / 2, MapArea);
                    this.Bounds = LanvinexMath.GetBounds(MapArea.Length / 2, MapArea);

                    // Argument order matches every other TransCnv here: unit rectangle 0,0,1,1,
                    // then corners 3, 2, 1 and 0 of MapArea.
                    this.TransCnv = new TransCnv(0, 0, 1, 1, MapArea[6], MapArea[7], MapArea[4], MapArea[5], MapArea[2], MapArea[3], MapArea[0], MapArea[1]);
                }
            }

            public void Write(BinaryWriter bw)
            {
                // The clone keeps the in-memory MapArea in system coordinates while the written
                // copy is converted back into MapCoord.
                GeoTransrator trans = new GeoTransrator(GIS.SystemCoord, MapCoord);
                double[] tmpArea = (double[])this.MapArea.Clone();
                trans.Convert(tmpArea.Length / 2, tmpArea);

                // Every field has a fixed width, so header length depends only on section and tile
                // counts: 88 bytes plus 16 per section plus 44 per tile. The writers rely on this
                // to write the header, patch offsets and write it again over the same bytes.
                bw.Write(Version);
                int coordNo = MapCoord.ToOldVerCoord();
                int coordUnit = MapCoord.ToOldVerUnit();
                bw.Write(coordNo);
                bw.Write(coordUnit);
                bw.Write(ImageWidth);
                bw.Write(ImageHeight);
                for (int i = 0; i < 8; i++) bw.Write(tmpArea[i]);
                bw.Write(ImageSectionCount);
                // imageSectionInfos must hold at least ImageSectionCount entries.
                for (int i = 0; i < ImageSectionCount; i++) imageSectionInfos[i].Write(bw);
            }

            /// <summary>
            /// Versions 2 and 3 share one layout: two coordinate numbers, then eight corner values
            /// that are converted to system coordinates as in version 4. Any other number is taken
            /// as version 1, which reads nothing more.
            /// </summary>
            private void ReadFromOldVersion(int version, BinaryReader br)
            {
                if (version == 3)
                {
                    int coordNo, coordUnit;
                    coordNo = br.ReadInt32();
                    coordUnit = br.ReadInt32();
                    MapCoord = GeoCoord.FromStringOldVer(coordNo, coordUnit);
                    for (int i = 0; i < this.MapArea.Length; i++) MapArea[i] = br.ReadDouble();
                    GeoTransrator trans = new GeoTransrator(MapCoord, GIS.SystemCoord);
                    trans.Convert(MapArea.Length / 2, MapArea);
                    this.Bounds = LanvinexMath.GetBounds(MapArea.Length / 2, MapArea);
                }
                else if (version == 2)
                {
                    int coordNo, coordUnit;
                    coordNo = br.ReadInt32();
                    coordUnit = br.ReadInt32();
                    MapCoord = GeoCoord.FromStringOldVer(coordNo, coordUnit);
                    for (int i = 0; i < this.MapArea.Length; i++) MapArea[i] = br.ReadDouble();
                    GeoTransrator trans = new GeoTransrator(MapCoord, GIS.SystemCoord);
                    trans.Convert(MapArea.Length / 2, MapArea);
                    this.Bounds = LanvinexMath.GetBounds(MapArea.Length / 2, MapArea);
                }
                else
                {
                    // Version 1.0
                    MapCoord = GeoCoords.TokyoDatum;
                    // Version 1 files carry no coordinate data, so Tokyo datum in seconds is
                    // assumed.
                    MapCoord.Unit = Units.Second;
                }
            }
        }
       
        /// <summary>
        /// One resolution level. DataHead and DataLength give the byte span of the level's blobs,
        /// which becomes absolute in the cache file once the writer shifts the offsets.
        /// </summary>
        private class ImageSectionInfo
        {
            /// <summary>
            /// Divisor from the full image size: 1 at full resolution, then 4, 16 and so on in
            /// file-based caches, or 1, 2, 4 in tile-map caches.
            /// </summary>
            public int ImageScale = 0;
            public int DataHead = 0;
            public int DataLength = 0;
            public int TileCount = 0;
            public TileImageInfo[] TileImageInfos = null;

            public ImageSectionInfo()
            { }
            public void Read(BinaryReader br)
            {
                ImageScale = br.ReadInt32();
                DataHead = br.ReadInt32();
                DataLength = br.ReadInt32();
                TileCount = br.ReadInt32();
                TileImageInfos = new TileImageInfo[TileCount];
                for (int i = 0; i < TileCount; i++)
                {
                    TileImageInfos[i] = new TileImageInfo();
                    TileImageInfos[i].Read(br);
                }
            }
            public void Write(BinaryWriter bw)
            {
                bw.Write(ImageScale);
                bw.Write(DataHead);
                bw.Write(DataLength);
                bw.Write(TileCount);
                for (int i = 0; i < TileCount; i++) TileImageInfos[i].Write(bw);
            }
        }

        /// <summary>
        /// DataHead points at the tile's Int64 length prefix, and the encoded image follows it.
        /// </summary>
        private class TileImageInfo
        {
            public int DataHead = 0;
            public int ImageWidth = 0;
            public int ImageHeight = 0;
            /// <summary>
            /// {left, bottom, right, top} in 0..1 image units with y growing upward; the single
            /// tile of a small level is {0, 0, 1, 1}.
            /// </summary>
            public double[] ImageArea = new double[4];

            public TileImageInfo()
            { }
            public void Read(BinaryReader br)
            {
                DataHead = br.ReadInt32();
                ImageWidth = br.ReadInt32();
                ImageHeight = br.ReadInt32();
                for (int i = 0; i < 4; i++) ImageArea[i] = br.ReadDouble();
            }
            public void Write(BinaryWriter bw)
            {
                bw.Write(DataHead);
                bw.Write(ImageWidth);
                bw.Write(ImageHeight);
                for (int i = 0; i < 4; i++) bw.Write(ImageArea[i]);
            }
        }

        /// <summary>
        /// Null until ReadHeader, a PrepareImages overload or CreateImageOpen fills it; it also
        /// stays null when only a .gic cache exists.
        /// </summary>
        private ImageHeader m_header = null;
        private string m_imageFile;
        /// <summary>
        /// Tile edge in pixels. The level loops also use it for area thresholds: 320*320 = 102400
        /// pixels.
        /// </summary>
        private int m_meshPix = 320;
        /// <summary>
        /// Shared across instances; each constructor increments it, so IDs run 0, 1, 2 in creation
        /// order within the process.
        /// </summary>
        private static int m_lastID = -1;
        private int m_id = -1;
        /// <summary>
        /// Set by ReadHeader when only the old .gic cache exists; from then on the public readers
        /// delegate to it.
        /// </summary>
        private GeoBigImage m_oldVer = null;

        #region Create Image by layer and menbers

        /// <summary>
        /// Both constructors take the next value of the static counter as ID, which
        /// GetDrawImageInfo and GetImage encode into tile ids to tell images apart.
        /// </summary>
        public GeoBigImageEx()
        {
            m_lastID++;
            m_id = m_lastID;
        }

        public GeoBigImageEx(string fileName)
        {
            m_lastID++;
            m_id = m_lastID;
            m_imageFile = fileName;
        }

        public int ID
        {
            get
            {
                return m_id;
            }
        }

        /// <summary>
        /// Reads the header on first use. In old-version mode a new GeoCoord is built from
        /// GeoBigImage's numbers on each call. Returns null when no cache could be read.
        /// </summary>
        public GeoCoord MapCoord
        {
            get 
            {
                if (m_header == null) this.ReadHeader();
                if (m_oldVer != null)
                {
                    return GeoCoord.FromStringOldVer(m_oldVer.MapCoord, m_oldVer.MapUnit);
                }
                else return (m_header != null) ? m_header.MapCoord : null;
            }
        }

        public double[] MapArea
        {
            get
            {
                if (m_header == null) this.ReadHeader();
                if (m_oldVer != null) return m_oldVer.MapArea;
                else return (m_header != null) ? m_header.MapArea : null;
            }
        }

        public double[] Bounds
        {
            get
            {
                if (m_header == null) this.ReadHeader();
                // The old cache has no stored Bounds, so they are computed from its four corners
                // on each call.
                if (m_oldVer != null) return LanvinexMath.GetBounds(4, m_oldVer.MapArea);
                else return (m_header != null) ? m_header.Bounds: null;
            }
        }

        /// <summary>
        /// mapArea holds four corners in MapArea order, given in coord's system. They are converted
        /// to system coordinates, then Bounds and TransCnv are rebuilt and the header is rewritten
        /// over the start of the existing cache. Returns false when no cache can be read or the
        /// write throws.
        /// </summary>
        public bool UpdateMapCoord(GeoCoord coord, double[] mapArea)
        {
            if (m_header == null)
            {
                if (!this.ReadHeader()) return false;
            }
            if (m_oldVer != null)
            {
                // A .gic cache stores old-style numbers, so coord is reduced to them and the
                // change is handed to GeoBigImage.
                int coordNo = coord.ToOldVerCoord();
                int unitNo = coord.ToOldVerUnit();
                m_oldVer.UpdateMapCoord(coordNo, unitNo, mapArea);
                return true;
            }
            else
            {
                // The coordinate is cloned so later changes to the caller's object do not reach
                // the header.
                m_header.MapCoord = coord.Clone();
                mapArea.CopyTo(m_header.MapArea, 0);
                GeoTransrator trans = new GeoTransrator(m_header.MapCoord, GIS.SystemCoord);
                trans.Convert(m_header.MapArea.Length / 2, m_header.MapArea);
                m_header.Bounds = LanvinexMath.GetBounds(m_header.MapArea.Length / 2, m_header.MapArea);

                m_header.TransCnv = new TransCnv(0, 0, 1, 1, m_header.MapArea[6], m_header.MapArea[7], m_header.MapArea[4], m_header.MapArea[5], m_header.MapArea[2], m_header.MapArea[3], m_header.MapArea[0], m_header.MapArea[1]);

                BinaryWriter bw = null;
                try
                {
                    string cashFile = m_imageFile + ctCashExt;
                    // FileMode.Open keeps the file length and overwrites from byte 0. The section
                    // and tile counts are unchanged, so the rewritten header has the same length
                    // and every blob offset stays valid. A missing cache makes the open throw and
                    // the method return false.
                    bw = new BinaryWriter(new FileStream(cashFile, FileMode.Open, FileAccess.ReadWrite));
                    m_header.Write(bw);
                    bw.Close();
                    return true;
                }
                catch
                {
                    if (bw != null) bw.Close();
                    return false;
                }
            }
        }

        /// <summary>
        /// Lookup order: a header already loaded, then the .gi4 cache, then an old reader already
        /// set, then a .gic cache. Returns false only when neither cache file exists or the .gi4
        /// file cannot be parsed.
        /// </summary>
        private bool ReadHeader()
        {
            if (m_header != null) return true ;
            else
            {
                string cashFile = m_imageFile + ctCashExt;
                if (!File.Exists(cashFile))
                {
                    // Old-version mode never fills m_header, so later calls keep arriving here and
                    // return true without touching the disk.
                    if (m_oldVer != null) return true;
                    else
                    {
                        string oldCashFile = m_imageFile + ctOldCashExt;
                        if (File.Exists(oldCashFile))
                        {
                            m_oldVer = new GeoBigImage(m_imageFile);
                            return true;
                        }
                        else
                        {
                            m_oldVer = null;
                            return false;
                        }
                    }
                }
                else
                {
                    BinaryReader br = null;
                    try
                    {
                        br = new BinaryReader(File.OpenRead(cashFile));
                        m_header = new ImageHeader();
                        // Only the header is read here; tile blobs are fetched later by position
                        // through getImageFromStream.
                        m_header.Read(br);
                        br.Close();
                        return true;
                    }
                    catch
                    {
                        if (br != null) br.Close();
                        // A partly read header is dropped so the next call tries again from the
                        // file.
                        m_header = null;
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns -1 when no cache exists. Otherwise it returns the ImageScale of the drawn level,
        /// or 0 if no level was chosen. xs, ys, xe, ye is the view in system coordinates, and width
        /// is the view's pixel width used to pick a level. Each visible tile is decoded and passed
        /// to OnDrawTileImage with its four corner points.
        /// </summary>
        public int DrawImages(double xs, double ys, double xe, double ye, int width, bool isPrint, GeoBigImage.DrawTileImageEvent OnDrawTileImage)
        {
            if (m_header == null)
            {
                if (!this.ReadHeader()) return -1;
            }
            if (m_oldVer != null)
            {
                GeoCoord coord = GeoCoord.FromStringOldVer(m_oldVer.MapCoord, m_oldVer.MapUnit);
                GeoTransrator trans = new GeoTransrator(coord, GIS.SystemCoord);
                // The axis order flag of the image's coordinate system is carried over so the old
                // reader's corners come out in the right order.
                trans.AxisSwap = coord.IsAxisSwap;
                return m_oldVer.DrawImages(xs, ys, xe, ye, width, OnDrawTileImage, trans);
            }
            else
            {
                BinaryReader br = null;
                string cashFile = m_imageFile + ctCashExt;
                br = new BinaryReader(File.OpenRead(cashFile));
                ImageSectionInfo sel = null;
                int sf = -1;
                if (isPrint)
                {
                    // Printing takes the first section, which the PrepareImages overloads write at
                    // full resolution, whatever the width.
                    sel = m_header.imageSectionInfos[0];
                }
                else
                {
                    ImageSectionInfo[] tmps = m_header.imageSectionInfos;
                    foreach (ImageSectionInfo info in tmps)
                    {
                        // Integer division gives each level's pixel width. With ImageWidth 8000
                        // and scales 1, 4, 16, 64, the widths are 8000, 2000, 500 and 125. For
                        // width 600, scale 16 wins with distance 100, since 600 < 750. For width
                        // 800, scale 16 is nearer with distance 300, but 800 is not below 750, so
                        // scale 4 stays.
                        int fct = Math.Abs(width - m_header.ImageWidth / info.ImageScale);
                        if (sel == null || (fct < sf && width < ctSelectImageRate * m_header.ImageWidth / info.ImageScale))
                        {
                            sel = info;
                            sf = fct;
                        }
                    }
                }
                int ret = 0;
				if (sel != null)
				{
					TileImageInfo[] tmps = sel.TileImageInfos;
                    foreach (TileImageInfo tile in tmps)
						{
					        // The tile's {left, bottom, right, top} is expanded to corners in
					        // MapArea order: upper-left, upper-right, lower-right, lower-left.
					        double[] tRect = new double[8];
					        tRect[0] = tile.ImageArea[0];
					        tRect[1] = tile.ImageArea[3];
					        tRect[2] = tile.ImageArea[2];
					        tRect[3] = tile.ImageArea[3];
					        tRect[4] = tile.ImageArea[2];
					        tRect[5] = tile.ImageArea[1];
					        tRect[6] = tile.ImageArea[0];
					        tRect[7] = tile.ImageArea[1];
					        m_header.TransCnv.Cnv(tRect.Length / 2, tRect);
					        double[] bb = LanvinexMath.GetBounds(tRect.Length / 2, tRect);
					        // A tile is skipped when its bounding box lies wholly left, right,
					        // below or above the view; this assumes xs <= xe and ys <= ye.
					        if (bb[2] < xs || bb[0] > xe || bb[3] < ys || bb[1] > ye) continue;
							Bitmap data = this.getImageFromStream(br, tile.DataHead);
					        if (data != null)
					        {
					            // The bitmap is disposed as soon as the callback returns, so a
					            // callback that keeps the image must copy it.
					            OnDrawTileImage(data, tRect);
					            data.Dispose();
					        }
						}
					ret = sel.ImageScale;
				}
                br.Close();
                return ret;
            }
        }

        /// <summary>
        /// For every tile that meets bounds ({minX, minY, maxX, maxY} in system coordinates),
        /// appends three items to list: an integer id for GetImage, the tile's corner points and an
        /// empty string. Returns the chosen ImageScale, or 0 when no cache exists or only an old
        /// cache exists.
        /// </summary>
        public int GetDrawImageInfo(double[] bounds, int width, ArrayList list)
        {
            if (m_header == null)
            {
                if (!this.ReadHeader()) return 0;
            }
            if (m_oldVer != null) return 0;
            
            string cashFile = m_imageFile + ctCashExt;
            BinaryReader br = null;
            br = new BinaryReader(File.OpenRead(cashFile));
            ImageSectionInfo sel = null;
            int sf = -1;
            int selIdx = -1;
            for (int i = 0; i < m_header.ImageSectionCount; i++)
            {
                ImageSectionInfo info = m_header.imageSectionInfos[i];
                int fct = Math.Abs(width - m_header.ImageWidth / info.ImageScale);
                // Here a later level replaces the choice when it is nearer and width is below 1.5
                // times the full ImageWidth. For ImageWidth 8000 that holds for any width under
                // 12000, so the nearest level wins: width 800 picks scale 16 (500 px), where
                // DrawImages keeps scale 4.
                if (sel == null || (fct < sf && width < ctSelectImageRate * m_header.ImageWidth))
                {
                    sel = info;
                    sf = fct;
                    selIdx = i;
                }
            }
            int ret = 0;
            if (sel != null)
            {
                for (int j = 0; j < sel.TileCount; j++)
                {
                    TileImageInfo tile = sel.TileImageInfos[j];
                    double[] tRect = new double[8];
                    tRect[0] = tile.ImageArea[0];
                    tRect[1] = tile.ImageArea[3];
                    tRect[2] = tile.ImageArea[2];
                    tRect[3] = tile.ImageArea[3];
                    tRect[4] = tile.ImageArea[2];
                    tRect[5] = tile.ImageArea[1];
                    tRect[6] = tile.ImageArea[0];
                    tRect[7] = tile.ImageArea[1];
                    m_header.TransCnv.Cnv(tRect.Length / 2, tRect);
                    double[] bb = LanvinexMath.GetBounds(tRect.Length / 2, tRect);
                    if (bb[2] < bounds[0] || bb[0] > bounds[2] || bb[3] < bounds[1] || bb[1] > bounds[3])
                        continue;
                    // Packs image ID, section index and tile index. ID 3, section 2, tile 45 gives
                    // 300000 + 20000 + 45 = 320045; GetImage splits it back. The packing holds
                    // while the section index is below 10 and the tile index is below 10000.
                    int iduniq = 100000 * ID + 10000 * selIdx + j;
                    list.Add(iduniq);
                    list.Add(tRect);
                    list.Add("");
                }
                ret = sel.ImageScale;
            }
            br.Close();
            return ret;
        }

        /// <summary>
        /// Reads the Int64 length at pos, then that many bytes, and decodes them. Returns a 32bpp
        /// ARGB bitmap owned by the caller, or null when seeking, reading or decoding fails.
        /// </summary>
        private Bitmap getImageFromStream(BinaryReader br, long pos)
        {
            MemoryStream stream = null;
            Graphics g = null;
            Bitmap img = null;
            Bitmap img2 = null;
            try
            {
                br.BaseStream.Seek(pos, SeekOrigin.Begin);
                Int64 length = br.ReadInt64();
                stream = new MemoryStream(br.ReadBytes((int)length));
                // GDI+ needs the source stream open for the life of an image made by FromStream.
                // In the 32bpp branch the stream is therefore not disposed here.
                img = (Bitmap)System.Drawing.Image.FromStream(stream, true);

                if (img.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                {
                    return img;
                }
                else
                {
                    // new Bitmap(w, h) is 32bpp ARGB. Redrawing with an explicit size ignores the
                    // tile's stored resolution, and the copy no longer depends on the stream, so
                    // the stream can be disposed.
                    img2 = new Bitmap(img.Width, img.Height);
                    g = Graphics.FromImage(img2);
                    g.DrawImage(img, 0, 0, img.Width, img.Height);
                    g.Dispose();
                    img.Dispose();
                    stream.Dispose();
                    return img2;
                }
            }
            catch
            {
                if (stream != null) stream.Dispose();
                if (g != null) g.Dispose();
                if (img != null) img.Dispose();
                if (img2 != null) img2.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Reverses the id packing from GetDrawImageInfo: 320045 on image 3 gives section 2 and
        /// tile 45. Ids of another image return null.
        /// </summary>
        public Image GetImage(int imageID)
        {
            if (imageID / 100000 != this.ID) return null;
            int isidx = (imageID - 100000 * this.ID) / 10000;
            // ReadHeader is not called here, so the header must already be loaded, as it is after
            // the GetDrawImageInfo call that issued the id.
            if (isidx < 0 || isidx >= m_header.ImageSectionCount) return null;
            int tileidx = imageID - 100000 * this.ID - 10000 * isidx;
            if (tileidx < 0 || tileidx >=
                m_header.imageSectionInfos[isidx].TileCount) return null;

            TileImageInfo tile = m_header.imageSectionInfos[isidx].TileImageInfos[tileidx];

            BinaryReader br = null;
            string cashFile = m_imageFile + ctCashExt;
            br = new BinaryReader(File.OpenRead(cashFile));
            Image img = this.getImageFromStream(br, tile.DataHead);
            br.Close();
            return img;
        }

        /// <summary>
        /// Number of resolution levels in the cache; returns -1 when no cache can be read.
        /// </summary>
        public int GetLevelCount()
        {
            if (m_header == null)
            {
                if (!this.ReadHeader()) return -1;
            }
            return m_header.imageSectionInfos.Length;
        }

        /// <summary>
        /// Composes one bitmap of the region xs..xe, ys..ye of the image, given in 0..1 units with
        /// y counted from the top, at the pixel size of the given level (0 is the first section).
        /// </summary>
        public Bitmap GetLevelImage(int level, double xs, double ys, double xe, double ye)
        {
            // The window's y is flipped and swapped into the header's upward units: a top-down
            // window 0.2..0.4 becomes ys 0.6, ye 0.8.
            ys = 1 - ys;
            ye = 1 - ye;
            double yc = ye; ye = ys; ys = yc;
            
            if (m_header == null)
            {
                if (!this.ReadHeader()) return null;
            }
            
            string cashFile = m_imageFile + ctCashExt;
            BinaryReader br = new BinaryReader(File.OpenRead(cashFile));
            ImageSectionInfo info = m_header.imageSectionInfos[level];
            // rx and ry are the level's pixel width and height, from integer division; ImageWidth
            // 4000 at scale 4 gives rx 1000.
            double rx = m_header.ImageWidth / info.ImageScale;
            double ry = m_header.ImageHeight / info.ImageScale;
            int width =(int)(Math.Abs((xe - xs) * rx));
            int height = (int)(Math.Abs((ye - ys) * ry));
            float x0 = (float)(xs * rx);
            float y0 = (float)((1 - ye) * ry);

            // Bitmap cannot be created with zero width or height, so the window must cover at
            // least one pixel at this level.
            Bitmap img = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(img);

            foreach (TileImageInfo tile in info.TileImageInfos)
            {
                double[] bd = LanvinexMath.GetBounds(tile.ImageArea.Length/2, tile.ImageArea);
                if (bd[2] < xs || bd[0] > xe || bd[3] < ys || bd[1] > ye) continue;
                
                Bitmap img2 = this.getImageFromStream(br, tile.DataHead);
                if (img2 != null)
                {
                    // The tile's top-left pixel is its left edge times rx and its top flipped
                    // down, then shifted by the window origin. With rx 1000, xs 0.25 gives x0 250,
                    // and a tile with left 0.3 is drawn at x 50.
                    float a = (float)(rx * bd[0]);
                    float b = (float)(ry * (1 - bd[3]));
                    g.DrawImage(img2, a - x0, b - y0);
                    img2.Dispose();
                }
            }

            g.Dispose();
            br.Close();
            return img;
        }

        #endregion

        #region Prepare Image from Image File
        /// <summary>
        /// Same as the full overload with saveAsPng false, so level 0 tiles become JPEG unless the
        /// source has a 2- or 256-entry palette.
        /// </summary>
        public int PrepareImages(string fileName, string cashPath, double[] points, GeoCoord mapCoord, double[] bounds)
        {
            return this.PrepareImages(fileName, cashPath, points, mapCoord, bounds, false);
        }

        public int PrepareImages(string fileName, string cashPath, double[] points, GeoCoord mapCoord, double[] bounds, bool saveAsPng)
        {
            // Returns -1 when the image is missing or cannot be read, and 0 when the cache is
            // written. points are four corners in MapArea order, mapCoord is the image's
            // coordinate system, and bounds, when not null, limits which level 0 tiles are kept.
            if (!File.Exists(fileName)) return -1;

            m_imageFile = fileName;
            if (cashPath == null || cashPath == "") cashPath = Path.GetDirectoryName(fileName);
            string cashFile = cashPath + "\\" + Path.GetFileName(m_imageFile) + ctCashExt;
            // The .xxd file collects tile blobs with offsets counted from its own start; it is
            // deleted after being appended to the cache.
            string dataFile = cashPath + "\\" + Path.GetFileName(m_imageFile) + ".xxd";

            Bitmap img = null;

            try
            {
                img = (Bitmap)System.Drawing.Image.FromFile(m_imageFile);
            }
            catch
            {
                // A file GDI+ cannot load is retried through the native TIFF reader only when its
                // extension is .tif; any other extension gives -1.
                if (Path.GetExtension(fileName).ToLower() != ".tif") return -1;
                return PrepareImagesOfLargeTiff(fileName, cashPath, points, mapCoord, bounds, saveAsPng);
            }

            m_header = new ImageHeader();
            m_header.MapCoord = (GeoCoord)mapCoord.Clone();
            m_header.ImageWidth = img.Width;
            m_header.ImageHeight = img.Height;
            // points are stored without conversion, and Write treats the in-memory MapArea as
            // system coordinates when converting it back to mapCoord.
            points.CopyTo(m_header.MapArea, 0);
            m_header.Bounds = LanvinexMath.GetBounds(points.Length / 2, points);
            m_header.TransCnv = new TransCnv(0, 0, 1, 1, points[6], points[7], points[4], points[5], points[2], points[3], points[0], points[1]);

            ArrayList sects = new ArrayList();
            ArrayList tiles = new ArrayList();
            // FileMode.Create truncates any temporary file left from an earlier run.
            BinaryWriter bw = new BinaryWriter(new FileStream(dataFile, FileMode.Create, FileAccess.Write));

            ImageSectionInfo sectionInfo = new ImageSectionInfo();
            sectionInfo.DataHead = (int)bw.BaseStream.Seek(0, SeekOrigin.Current);
            CreateMeshImages(img, points, bounds, cashPath, tiles, bw, saveAsPng);
            sectionInfo.DataLength = (int)bw.BaseStream.Seek(0, SeekOrigin.Current)
                - sectionInfo.DataHead;
            sectionInfo.ImageScale = 1;
            sectionInfo.TileCount = tiles.Count;
            sectionInfo.TileImageInfos = new TileImageInfo[tiles.Count];
            for (int i = 0; i < tiles.Count; i++)
                sectionInfo.TileImageInfos[i] = (TileImageInfo)tiles[i];
            sects.Add(sectionInfo);
            tiles.Clear();

            // Each further level is a quarter of the previous one in both width and height: scales
            // 4, 16, 64 and so on.
            int mag = 4;
            int imgWd = this.m_header.ImageWidth / mag;
            int imgHt = this.m_header.ImageHeight / mag;
            while (true)
            {
                // The Bitmap(Image, Size) constructor already scales the picture. It is then
                // redrawn with bicubic interpolation, with the default mode as a retry, and if
                // both draws fail the constructor's scaling remains.
                Bitmap img2 = new Bitmap(img, new Size(imgWd, imgHt));
                Graphics g = Graphics.FromImage(img2);
                try
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.DrawImage(img, new Rectangle(0, 0, imgWd, imgHt));
                }
                catch (System.Exception)
                {
                    try
                    {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Default;
                        g.DrawImage(img, new Rectangle(0, 0, imgWd, imgHt));
                    }
                    catch (System.Exception ex)
                    {
                        string errm = ex.ToString();
                    }
                }
                g.Dispose();

                sectionInfo = new ImageSectionInfo();
                sectionInfo.DataHead = (int)bw.BaseStream.Seek(0, SeekOrigin.Current);
                tiles.Clear();
                // A level with more than 2*320*320 = 204800 pixels is cut into tiles; a smaller
                // one is stored as one tile covering the whole unit area.
                if (imgWd * imgHt > 2 * m_meshPix * m_meshPix)
                {
                    this.CreateMeshImages(img2, points, bounds, cashPath, tiles, bw, saveAsPng);
                }
                else
                {
                    TileImageInfo tiInfo = new TileImageInfo();
                    tiInfo.DataHead = (int)bw.BaseStream.Seek(0, SeekOrigin.Current);
                    MemoryStream ms = new MemoryStream();

                    System.Drawing.Imaging.ImageFormat fmt = saveAsPng ?
                        System.Drawing.Imaging.ImageFormat.Png : System.Drawing.Imaging.ImageFormat.Jpeg;
                    img2.Save(ms, fmt);
                    // Blob format shared with getImageFromStream: an Int64 byte count, then only
                    // the used part of the MemoryStream buffer.
                    bw.Write(ms.Length);
                    bw.Write(ms.GetBuffer(), 0, (int)ms.Length);
                    ms.Dispose();

                    tiInfo.ImageWidth = img2.Width;
                    tiInfo.ImageHeight = img2.Height;
                    tiInfo.ImageArea = new double[] { 0, 0, 1, 1 };
                    tiles.Add(tiInfo);
                }
                sectionInfo.DataLength = (int)bw.BaseStream.Seek(0, SeekOrigin.Current)
                    - sectionInfo.DataHead;
                sectionInfo.ImageScale = mag;
                sectionInfo.TileCount = tiles.Count;
                sectionInfo.TileImageInfos = new TileImageInfo[tiles.Count];
                for (int i = 0; i < tiles.Count; i++)
                    sectionInfo.TileImageInfos[i] = (TileImageInfo)tiles[i];
                sects.Add(sectionInfo);
                tiles.Clear();
                img.Dispose();
                // The next level is scaled down from this one, not from the original, so each step
                // works on a picture a quarter as wide.
                img = img2;
                // For a 4000x3000 image: scale 4 gives 1000x750 = 750000 pixels, tiled, and the
                // loop continues. Scale 16 gives 250x187 = 46750, a single tile, below 102400, so
                // the loop ends with levels 1, 4 and 16.
                if (imgWd * imgHt < m_meshPix * m_meshPix) break;

                mag = mag * 4;
                imgWd = this.m_header.ImageWidth / mag;
                imgHt = this.m_header.ImageHeight / mag;
            }
            img.Dispose();
            bw.Close();

            m_header.ImageSectionCount = sects.Count;
            m_header.imageSectionInfos = new ImageSectionInfo[sects.Count];
            for (int i = 0; i < sects.Count; i++) m_header.imageSectionInfos[i] = (ImageSectionInfo)sects[i];

            // The header is written once with temporary offsets only to learn its length, because
            // its size does not depend on the offset values.
            bw = new BinaryWriter(new FileStream(cashFile, FileMode.Create, FileAccess.Write));
            this.m_header.Write(bw);

            int dataBase = (int)bw.BaseStream.Position;
            foreach (ImageSectionInfo section in m_header.imageSectionInfos)
            {
                // Offsets become absolute in the cache. With one section of two tiles the header
                // is 88 + 16 + 2*44 = 192 bytes, so a tile at temporary offset 0 moves to 192.
                section.DataHead += dataBase;
                foreach (TileImageInfo info in section.TileImageInfos)
                    info.DataHead += dataBase;
            }

            // The second Write covers exactly the bytes of the first, since only offset values
            // changed.
            bw.Seek(0, SeekOrigin.Begin);
            m_header.Write(bw);

            BinaryReader br = new BinaryReader(File.OpenRead(dataFile));
            // Blobs are copied in 1024-byte chunks, so the data file is never loaded whole.
            int SIZE = 1024;
            Int64 remain = br.BaseStream.Length;
            while (remain > 0)
            {
                Int64 cpSize = Math.Min(remain, (Int64)SIZE);
                bw.Write(br.ReadBytes((int)cpSize));
                remain -= cpSize;
            }
            bw.Write(br.ReadBytes((int)remain));
            br.Close();
            bw.Close();
            File.Delete(dataFile);
            return 0;
        }

        #endregion

        #region prepare Image form MapTile
        /// <summary>
        /// Builds a cache for one web-map tile (x, y, zoom tileZ) from tiles already in the local
        /// map-tile cache. Each zoom from maxZoom down to tileZ becomes a level, with the deepest
        /// zoom at scale 1. Returns -1 when no cached file exists for the base tile or it cannot be
        /// loaded.
        /// </summary>
        public int PrepareImages(string mapName, int tileX, int tileY, int tileZ, int maxZoom, string cashPath)
        {
            m_imageFile = string.Empty;
            // The first URL whose cache file exists supplies the base image and the cache name;
            // tiles are never downloaded here.
            foreach (string uri in MapTileLoader.GetNetTileURL(mapName, tileZ, tileX, tileY))
            {
                string cachefile = MapTileLoader.GetCacheFileName(new System.Uri(uri));
                if (System.IO.File.Exists(cachefile)) { m_imageFile = cachefile; break; }
            }
            if (m_imageFile == string.Empty) return -1;

            // The base tile's extent is computed in longitude and latitude; these values also
            // normalise sub-tile positions later, while only points is converted.
            double xmin = MapTileLoader.GetLongitude(tileX, tileZ);
            double xmax = MapTileLoader.GetLongitude(1f + tileX, tileZ);
            double ymin = MapTileLoader.GetLatitude(tileY, tileZ);
            double ymax = MapTileLoader.GetLatitude(1f + tileY, tileZ);
            if (ymin > ymax) { double temp = ymin; ymin = ymax; ymax = temp; }
            // Corners in MapArea order, converted from WGS84 into system coordinates, so MapCoord
            // below is the system coordinate itself.
            double[] points = new double[] { xmin, ymax, xmax, ymax, xmax, ymin, xmin, ymin };
            GeoTransrator converter = new GeoTransrator(GeoCoords.WGS84,GIS.SystemCoord);
            converter.Convert(points.Length / 2, points);

            if (cashPath == null || cashPath == "") cashPath = Path.GetDirectoryName(m_imageFile);
            
            string ext = Path.GetExtension(m_imageFile);
            string name = string.Format("{0}-{1}-{2}-{3}{4}", new object[] { mapName, tileZ, tileX, tileY, ext });
            string cashFile = cashPath + "\\" + name + ctCashExt;
            string dataFile = cashPath + "\\" + name + ".xxd";

            Bitmap img = null;
            try
            {
                img = (Bitmap)System.Drawing.Image.FromFile(m_imageFile);
            }
            catch
            {
                return -1;
            }
            m_header = new ImageHeader();
            m_header.MapCoord = GIS.SystemCoord;
            m_header.ImageWidth = img.Width;
            m_header.ImageHeight = img.Height;
            points.CopyTo(m_header.MapArea, 0);
            m_header.Bounds = LanvinexMath.GetBounds(points.Length / 2, points);
            m_header.TransCnv = new TransCnv(0, 0, 1, 1, points[6], points[7], points[4], points[5], points[2], points[3], points[0], points[1]);

            ArrayList sects = new ArrayList();
            BinaryWriter bw = new BinaryWriter(new FileStream(dataFile, FileMode.Create, FileAccess.Write));
            int scale = 1;
            // level runs from the deepest zoom down; scale doubles only after a level that
            // produced tiles, so empty zoom levels leave no gap in the scale series.
            for (int level = maxZoom; level >= tileZ; --level)
            {
                ImageSectionInfo sectionInfo = new ImageSectionInfo();
                sectionInfo.DataHead = (int)bw.BaseStream.Seek(0, SeekOrigin.Current);
                ArrayList tiles = new ArrayList();
                // The range covers the tile indices at this zoom spanned by the base tile's
                // extent; the swap puts the smaller row index first whichever way rows are
                // numbered.
                int tileY2 = (int)MapTileLoader.GetTileY(ymin, level);
                int tileY22 = (int)MapTileLoader.GetTileY(ymax, level);
                int tileX2 = (int)MapTileLoader.GetTileX(xmin, level);
                int tileX22 = (int)MapTileLoader.GetTileX(xmax, level);
                if (tileY2 > tileY22) { int temp = tileY2; tileY2 = tileY22; tileY22 = temp; }
                for (int y = tileY2; y <= tileY22; y++)
                {
                    for (int x = tileX2; x <= tileX22; x++)
                    {
                        List<string> urls = MapTileLoader.GetNetTileURL(mapName, level, x, y);
                        if (urls == null) continue;
                        foreach (string uri in urls)
                        {
                            System.Uri theURI = new System.Uri(uri);
                            string cachefile = MapTileLoader.GetCacheFileName(theURI);
                            if (!System.IO.File.Exists(cachefile))
                            {
                                continue;
                            }
                            using (Image img2 = Image.FromFile(cachefile))
                            {
                                // Cached files of one pixel or less in either direction are left
                                // out of the level.
                                if (img2.Width <= 1 || img2.Height <= 1) continue;

                                TileImageInfo tiInfo = new TileImageInfo();
                                tiInfo.DataHead = (int)bw.BaseStream.Seek(0, SeekOrigin.Current);
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    img2.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                    bw.Write(ms.Length);
                                    bw.Write(ms.GetBuffer(), 0, (int)ms.Length);
                                }
                                tiInfo.ImageWidth = img2.Width;
                                tiInfo.ImageHeight = img2.Height;
                                tiInfo.ImageArea = new double[] { 0, 0, 1, 1 };
                                double xs = MapTileLoader.GetLongitude(x, level); double xe = MapTileLoader.GetLongitude(x + 1, level);
                                double ys = MapTileLoader.GetLatitude(y, level); double ye = MapTileLoader.GetLatitude(y + 1, level);
                                if (ys > ye) { double temp = ys; ys = ye; ye = temp; }
                                // Sub-tile edges are placed in the base tile's 0..1 units: base
                                // longitudes 10..20 and a sub-tile at 12.5..15 give left 0.25 and
                                // right 0.5.
                                tiInfo.ImageArea[0] = (xs - xmin) / (xmax - xmin);
                                tiInfo.ImageArea[2] = (xe - xmin) / (xmax - xmin);
                                tiInfo.ImageArea[1] = (ys - ymin) / (ymax - ymin);
                                tiInfo.ImageArea[3] = (ye - ymin) / (ymax - ymin);
                                tiles.Add(tiInfo);
                            }

                        }
                    }
                }
                if (tiles.Count > 0)
                {
                    // The first level with tiles sets the header size to 256 pixels per tile
                    // column and row spanned; this size drives the level choice in DrawImages.
                    if (scale == 1)
                    {
                        this.m_header.ImageWidth = 256 * (tileX22 - tileX2);
                        this.m_header.ImageHeight = 256 * (tileY22 - tileY2);
                    }
                    sectionInfo.DataLength = (int)bw.BaseStream.Seek(0, SeekOrigin.Current)
                        - sectionInfo.DataHead;
                    sectionInfo.ImageScale = scale;
                    // Scales run 1, 2, 4 from the deepest zoom, since each zoom step halves the
                    // pixel size.
                    scale *= 2;
                    sectionInfo.TileCount = tiles.Count;
                    sectionInfo.TileImageInfos = new TileImageInfo[tiles.Count];
                    for (int i = 0; i < tiles.Count; i++)
                        sectionInfo.TileImageInfos[i] = (TileImageInfo)tiles[i];
                    sects.Add(sectionInfo);
                    tiles.Clear();
                }
            }
            img.Dispose();
            bw.Close();

            m_header.ImageSectionCount = sects.Count;
            m_header.imageSectionInfos = new ImageSectionInfo[sects.Count];
            for (int i = 0; i < sects.Count; i++) m_header.imageSectionInfos[i] = (ImageSectionInfo)sects[i];

            bw = new BinaryWriter(new FileStream(cashFile, FileMode.Create, FileAccess.Write));
            this.m_header.Write(bw);

            int dataBase = (int)bw.BaseStream.Position;
            foreach (ImageSectionInfo section in m_header.imageSectionInfos)
            {
                section.DataHead += dataBase;
                foreach (TileImageInfo info in section.TileImageInfos)
                    info.DataHead += dataBase;
            }

            bw.Seek(0, SeekOrigin.Begin);
            m_header.Write(bw);

            BinaryReader br = new BinaryReader(File.OpenRead(dataFile));
            int SIZE = 1024;
            Int64 remain = br.BaseStream.Length;
            while (remain > 0)
            {
                Int64 cpSize = Math.Min(remain, (Int64)SIZE);
                bw.Write(br.ReadBytes((int)cpSize));
                remain -= cpSize;
            }
            bw.Write(br.ReadBytes((int)remain));
            br.Close();
            bw.Close();
            File.Delete(dataFile);
            return 0;
        }
        #endregion

        #region Upgrade Version
        /// <summary>
        /// Converts a .gic cache into the .gi4 layout, reusing the old reader's tile list and file
        /// positions.
        /// </summary>
        private bool UpgradeImages(string fileName)
        {
            if (!File.Exists(fileName)) return false;
            if (!fileName.EndsWith(ctOldCashExt)) return false;

            m_imageFile = fileName.Replace(ctOldCashExt, "");
            GeoBigImage oldImg = new GeoBigImage(m_imageFile);

            ArrayList meshInfo = new ArrayList();
            oldImg.GetMeshInfo(meshInfo);

            string destPath = Path.GetDirectoryName(fileName);
            string cashFile = destPath + "\\" + Path.GetFileName(m_imageFile) + ctCashExt;
            string dataFile = destPath + "\\" + Path.GetFileName(m_imageFile) + ".xxd";

            m_header = new ImageHeader();
            m_header.MapCoord = GeoCoord.FromStringOldVer(oldImg.MapCoord, oldImg.MapUnit);
            // The image size is taken from the first entry of the old mesh list.
            m_header.ImageWidth = ((GeoBigImage.TileImageInfo)meshInfo[0]).ImageWidth;
            m_header.ImageHeight = ((GeoBigImage.TileImageInfo)meshInfo[0]).ImageHeight;
            double[] points = oldImg.MapArea;
            points.CopyTo(m_header.MapArea, 0);
            m_header.Bounds = LanvinexMath.GetBounds(points.Length / 2, points);
            m_header.TransCnv = new TransCnv(0, 0, 1, 1, points[6], points[7], points[4], points[5], points[2], points[3], points[0], points[1]);

            ArrayList sects = new ArrayList();
            BinaryWriter bw = new BinaryWriter(new FileStream(dataFile, FileMode.Create, FileAccess.Write));

            int n=0;
            // Only mesh entries with ImageType 0 are counted and carried into the full-resolution
            // section.
            for (int i = 0; i < meshInfo.Count; i++)
            { if (((GeoBigImage.TileImageInfo)meshInfo[i]).ImageType == 0) n++; }

            ImageSectionInfo sectionInfo = new ImageSectionInfo();
            sectionInfo.DataHead = (int)bw.BaseStream.Seek(0, SeekOrigin.Current);
            sectionInfo.DataLength = (int)bw.BaseStream.Seek(0, SeekOrigin.Current)
                - sectionInfo.DataHead;
            sectionInfo.ImageScale = 1;
            sectionInfo.TileCount = n;
            sectionInfo.TileImageInfos = new TileImageInfo[n];
            int k = 0;
            foreach(GeoBigImage.TileImageInfo oldNfo in meshInfo)
            {
                if (oldNfo.ImageType == 0)
                {
                    TileImageInfo newNfo = sectionInfo.TileImageInfos[k];
                    newNfo.DataHead = (int)oldNfo.FilePos;
                    newNfo.ImageArea = (double[])oldNfo.Area.Clone();
                    newNfo.ImageWidth = oldNfo.ImageWidth;
                    newNfo.ImageHeight = oldNfo.ImageHeight;
                    k++;
                }
            }
            sects.Add(sectionInfo);

            int mag = 4;
            int imgWd = this.m_header.ImageWidth / mag;
            int imgHt = this.m_header.ImageHeight / mag;
            while (true)
            {
                sectionInfo = new ImageSectionInfo();
                sectionInfo.DataHead = (int)bw.BaseStream.Seek(0, SeekOrigin.Current);
                sectionInfo.DataLength = (int)bw.BaseStream.Seek(0, SeekOrigin.Current)
                    - sectionInfo.DataHead;
                sectionInfo.ImageScale = mag;
                sectionInfo.TileCount = n;
                sectionInfo.TileImageInfos = new TileImageInfo[n];
                sects.Add(sectionInfo);

                mag = mag * 4;
                imgWd = this.m_header.ImageWidth / mag;
                imgHt = this.m_header.ImageHeight / mag;
            }
        }
        #endregion

        #region Create Image from layer and members
        /// <summary>
        /// Starts a cache built from images supplied by the caller. The calls run in order
        /// CreateImageOpen, then for each level CreateImageOpenImageSection,
        /// CreateImageAddTileImage and CreateImageCloseImageSection, and finally CreateImageSave.
        /// Returns -1 only when the target folder cannot be created.
        /// </summary>
        public int CreateImageOpen(string fileName, double[] points, GeoCoord mapCoord, int imgWidth, int imgHeight)
        {
            m_imageFile = fileName;

			string destPath = Path.GetDirectoryName(fileName);
            if (!System.IO.Directory.Exists(destPath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(destPath);
                }
                catch
                {
                    return -1;
                }
            }
			m_tmpCashFile = destPath + "\\" + Path.GetFileName(m_imageFile) + ctCashExt;
			m_tmpDataFile = destPath + "\\" + Path.GetFileName(m_imageFile) + ".xxd";
            m_header = new ImageHeader();
            // mapCoord is kept without cloning, unlike the PrepareImages overloads.
            m_header.MapCoord = mapCoord;
            m_header.ImageWidth = imgWidth;
            m_header.ImageHeight = imgHeight;
            points.CopyTo(m_header.MapArea, 0);
            m_header.Bounds = LanvinexMath.GetBounds(points.Length / 2, points);
            m_header.TransCnv = new TransCnv(0, 0, 1, 1, points[6], points[7], points[4], points[5], points[2], points[3], points[0], points[1]);

            // The temporary data file stays open in m_tmpImgWriter until CreateImageSave closes
            // it.
            m_tmpImageSections = new List<ImageSectionInfo>();
            m_tmpImgWriter = new BinaryWriter(new FileStream(m_tmpDataFile, FileMode.Create, FileAccess.Write));
            return 0;
        }
        BinaryWriter m_tmpImgWriter = null;
        string m_tmpCashFile = "";
        string m_tmpDataFile = "";

        /// <summary>
        /// Starts a level with the given ImageScale at the current end of the temporary data.
        /// Opening again before closing replaces the pending level and its tile list.
        /// </summary>
        public void CreateImageOpenImageSection(int scale)
        {
            m_tmpImageSectionInfo = new ImageSectionInfo();
            m_tmpImageSectionInfo.ImageScale = scale;
            m_tmpImageSectionInfo.DataHead = (int)m_tmpImgWriter.BaseStream.Seek(0, SeekOrigin.Current);
            m_tmpTileImages = new List<TileImageInfo>();
        }
        ImageSectionInfo m_tmpImageSectionInfo = null;
        List<ImageSectionInfo> m_tmpImageSections = null;
        List<TileImageInfo> m_tmpTileImages=null;

        /// <summary>
        /// Adds one tile to the open level. points holds the tile's four corners in system
        /// coordinates, in MapArea order. Does nothing when no level is open.
        /// </summary>
        public void CreateImageAddTileImage(Image img, double[] points, bool saveAsPng)
        {
            if (m_tmpImageSectionInfo != null)
            {
                double[] tArea = (double[])points.Clone();
                // Inv maps the corners back into 0..1 image units through the header's transform,
                // on a clone so the caller's array is untouched.
                m_header.TransCnv.Inv(tArea.Length / 2, tArea);

                TileImageInfo tiInfo = new TileImageInfo();
                tiInfo.ImageWidth = img.Width;
                tiInfo.ImageHeight = img.Height;
                // Corner 3 (lower-left) and corner 1 (upper-right) give {left, bottom, right,
                // top}.
                tiInfo.ImageArea = new double[] { tArea[6], tArea[7], tArea[2], tArea[3] };
                tiInfo.DataHead = (int)m_tmpImgWriter.BaseStream.Seek(0, SeekOrigin.Current);
                m_tmpTileImages.Add(tiInfo);

                MemoryStream ms = new MemoryStream();
                if (saveAsPng)
                    img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                else
                    img.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                m_tmpImgWriter.Write(ms.Length);
                m_tmpImgWriter.Write(ms.GetBuffer(), 0, (int)ms.Length);
                ms.Dispose();
            }
        }

        /// <summary>
        /// Ends the open level: records its byte span and tiles, then clears the pending level so
        /// the next tile needs a new CreateImageOpenImageSection.
        /// </summary>
        public void CreateImageCloseImageSection()
        {
            if (m_tmpImageSectionInfo != null)
            {
                m_tmpImageSectionInfo.DataLength = (int)m_tmpImgWriter.BaseStream.Seek(0, SeekOrigin.Current)
                    - m_tmpImageSectionInfo.DataHead;
                m_tmpImageSectionInfo.TileCount = m_tmpTileImages.Count;
                m_tmpImageSectionInfo.TileImageInfos = new TileImageInfo[m_tmpTileImages.Count];
                for (int i = 0; i < m_tmpTileImages.Count; i++)
                    m_tmpImageSectionInfo.TileImageInfos[i] = m_tmpTileImages[i];
                m_tmpTileImages.Clear();
                m_tmpImageSections.Add(m_tmpImageSectionInfo);
                m_tmpImageSectionInfo = null;
            }
        }

        /// <summary>
        /// Writes the cache from the collected levels and deletes the temporary data file. Any
        /// level still open is not included.
        /// </summary>
        public int CreateImageSave(int imgWidth, int imgHeight)
        {
            m_tmpImgWriter.Close();
            m_tmpImgWriter = null;
            // A width or height of zero or less keeps the size given to CreateImageOpen.
            if (imgWidth > 0) m_header.ImageWidth = imgWidth;
            if (imgHeight > 0) m_header.ImageHeight = imgHeight;
            m_header.ImageSectionCount = m_tmpImageSections.Count;
            m_header.imageSectionInfos = new ImageSectionInfo[m_tmpImageSections.Count];
            for (int i = 0; i < m_tmpImageSections.Count; i++) m_header.imageSectionInfos[i] = m_tmpImageSections[i];

            BinaryWriter bw = new BinaryWriter(new FileStream(m_tmpCashFile, FileMode.Create, FileAccess.Write));
            this.m_header.Write(bw);

            // Same offset shift as the other writers: every DataHead gains the header length, and
            // the header is written again over itself.
            Int64 dataBase = bw.BaseStream.Position;
            foreach (ImageSectionInfo section in m_header.imageSectionInfos)
            {
                section.DataHead += (int)dataBase;
                foreach (TileImageInfo info in section.TileImageInfos)
                    info.DataHead += (int)dataBase;
            }

            bw.Seek(0, SeekOrigin.Begin);
            m_header.Write(bw);

            BinaryReader br = new BinaryReader(File.OpenRead(m_tmpDataFile));
            int SIZE = 1024;
            Int64 remain = br.BaseStream.Length;
            while (remain > 0)
            {
                Int64 cpSize = Math.Min(remain, (Int64)SIZE);
                bw.Write(br.ReadBytes((int)cpSize));
                remain -= cpSize;
            }
            bw.Write(br.ReadBytes((int)remain));
            br.Close();
            bw.Close();
            File.Delete(m_tmpDataFile);

            // Clearing the pending state makes CreateImageAddTileImage do nothing until a new
            // CreateImageOpen and CreateImageOpenImageSection.
            m_tmpImgWriter = null;
            m_tmpCashFile = "";
            m_tmpDataFile = "";
            m_tmpImageSectionInfo = null;
            m_tmpImageSections = null;
            m_tmpTileImages = null;
            return 0;
        }

        /// <summary>
        /// Cuts img into m_meshPix tiles, appends each kept tile's blob to bw and its TileImageInfo
        /// to infos. bounds, when not null, drops tiles outside it. dstPath is not used by the
        /// body.
        /// </summary>
        private bool CreateMeshImages(Bitmap img, double[] points, double[] bounds, string dstPath, ArrayList infos, BinaryWriter bw, bool saveAsPng)
        {
            //Create transform
            TransCnv cnvReal = new TransCnv(0, 0, img.Width, img.Height, points[6] / 1000.0, points[7] / 1000.0, points[4] / 1000.0, points[5] / 1000.0, points[2] / 1000.0, points[3] / 1000.0, points[0] / 1000.0, points[1] / 1000.0);
            // cnvReal maps pixel positions to the corner coordinates divided by 1000, and cnvLib
            // maps them to 0..1 units. Both take y counted up from the bottom, hence img.Height -
            // row in the calls below.
            TransCnv cnvLib = new TransCnv(0, 0, img.Width, img.Height, 0.0, 0.0, 1.0, 0.0, 1.0, 1.0, 0.0, 1.0);

            //Load Images
            Rectangle rect = new Rectangle(0, 0, this.m_meshPix, this.m_meshPix);
            int meshXCount;
            int meshYCount;
            // SplitImage returns row count, column count, then the pieces row by row from index 2.
            ArrayList tmpBmps = this.SplitImage(img, this.m_meshPix, this.m_meshPix);
            meshYCount = (int)tmpBmps[0];
            meshXCount = (int)tmpBmps[1];

            double[] pts = new double[8];

            for (int y = 0; y * this.m_meshPix < img.Height; y++)
            {
                // The last row takes the remainder: height 1000 gives rows of 320, 320, 320 and
                // 1000 % 320 = 40. An exact multiple such as 960 keeps 320 for its last row.
                rect.Height = (img.Height - (y + 1) * this.m_meshPix < 0) ?
                    img.Height % this.m_meshPix : this.m_meshPix;
                rect.Y = y * this.m_meshPix;
                for (int x = 0; x * this.m_meshPix < img.Width; x++)
                {
                    rect.Width = (img.Width - (x + 1) * this.m_meshPix < 0) ?
                        img.Width % this.m_meshPix : this.m_meshPix;
                    rect.X = x * this.m_meshPix;

                    // The divided corners are multiplied by 1000 again before the bounds test, so
                    // bounds is in the same units as points.
                    cnvReal.Cnv(rect.Left, img.Height - rect.Top, ref pts[0], ref pts[1]);
                    cnvReal.Cnv(rect.Right, img.Height - rect.Top, ref pts[2], ref pts[3]);
                    cnvReal.Cnv(rect.Right, img.Height - rect.Bottom, ref pts[4], ref pts[5]);
                    cnvReal.Cnv(rect.Left, img.Height - rect.Bottom, ref pts[6], ref pts[7]);
                    if (bounds != null)
                    {
                        // A tile is skipped only when IsPointInsideRect returns something other
                        // than 1 for all four corners.
                        if (LanvinexMath.IsPointInsideRect(1000.0 * pts[0], 1000.0 * pts[1], bounds) != 1
                            && LanvinexMath.IsPointInsideRect(1000.0 * pts[2], 1000.0 * pts[3], bounds) != 1
                            && LanvinexMath.IsPointInsideRect(1000.0 * pts[4], 1000.0 * pts[5], bounds) != 1
                            && LanvinexMath.IsPointInsideRect(1000.0 * pts[6], 1000.0 * pts[7], bounds) != 1) continue;
                    }

                    cnvLib.Cnv(rect.Left, img.Height - rect.Top, ref pts[0], ref pts[1]);
                    cnvLib.Cnv(rect.Right, img.Height - rect.Top, ref pts[2], ref pts[3]);
                    cnvLib.Cnv(rect.Right, img.Height - rect.Bottom, ref pts[4], ref pts[5]);
                    cnvLib.Cnv(rect.Left, img.Height - rect.Bottom, ref pts[6], ref pts[7]);

                    // Row-major index into the SplitImage list: 2 + row * columns + column.
                    Bitmap img2 = (Bitmap)tmpBmps[2 + y * meshXCount + x];
                    TileImageInfo tiInfo = new TileImageInfo();
                    tiInfo.ImageWidth = img2.Width;
                    tiInfo.ImageHeight = img2.Height;
                    tiInfo.ImageArea = new double[] { pts[6], pts[7], pts[2], pts[3] };
                    tiInfo.DataHead = (int)bw.BaseStream.Position;
                    infos.Add(tiInfo);

                    MemoryStream ms = new MemoryStream();
                    // PNG is used when requested or when the source has a 2- or 256-entry palette;
                    // otherwise JPEG.
                    if (saveAsPng || img.Palette.Entries.Length==2 || img.Palette.Entries.Length == 256)
                        img2.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    else
                        img2.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                    bw.Write(ms.Length);
                    bw.Write(ms.GetBuffer(), 0, (int)ms.Length);
                    ms.Dispose();
                    img2.Dispose();
                }
            }

            // Every piece is disposed here, including those skipped by the bounds test.
            for (int i = 2; i < tmpBmps.Count; i++) ((Bitmap)tmpBmps[i]).Dispose();
            return true;
        }

        /// <summary>
        /// Fallback for TIFFs GDI+ cannot load. Level 0 is built band by band from BMP bands
        /// written by TiffToBandImages. The scale-4 level is composed from the bands, and later
        /// levels are shrunk from it. Returns -1 when the file is missing, cannot be opened or
        /// cannot be banded.
        /// </summary>
        private int PrepareImagesOfLargeTiff(string fileName, string cashPath, double[] points, GeoCoord mapCoord, double[] bounds, bool saveAsPng)
        {
            if (!File.Exists(fileName)) return -1;
            //Open Tiff file
            Byte[] tmp = GIS.Localizer.CurrentEncoding.GetBytes(fileName);
            if (!AlnoRex.GeoBigImageEx.OpenTiffFile(tmp)) return -1;
            int imgWidth = 0, imgHeight = 0;
            AlnoRex.GeoBigImageEx.GetTiffSize(ref imgWidth, ref imgHeight);
            AlnoRex.GeoBigImageEx.CloseTiffFile();

            ArrayList tmpFiles = new ArrayList();
            bool is1bitb = false;
            // Bands are m_meshPix rows high, so each band is exactly one row of level 0 tiles and
            // the full picture never sits in memory at once.
            if (!this.TiffToBandImages(fileName, this.m_meshPix, tmpFiles, ref is1bitb)) return -1;

            if (cashPath == null || cashPath == "") cashPath = Path.GetDirectoryName(fileName);
            // m_imageFile was set by PrepareImages before this fallback, so the cache is named
            // after the source image.
            string cashFile = cashPath + "\\" + Path.GetFileName(m_imageFile) + ctCashExt;
            string dataFile = cashPath + "\\" + Path.GetFileName(m_imageFile) + ".xxd";

            //Set Header
            m_header = new ImageHeader();
            m_header.MapCoord = (GeoCoord)mapCoord.Clone();
            m_header.ImageWidth = imgWidth;
            m_header.ImageHeight = imgHeight;
            points.CopyTo(m_header.MapArea, 0);
            m_header.Bounds = LanvinexMath.GetBounds(points.Length / 2, points);
            m_header.TransCnv = new TransCnv(0, 0, 1, 1, points[6], points[7], points[4], points[5], points[2], points[3], points[0], points[1]);

            ArrayList sects = new ArrayList();
            ArrayList tiles = new ArrayList();
            BinaryWriter bw = new BinaryWriter(new FileStream(dataFile, FileMode.Create, FileAccess.Write));

            ImageSectionInfo sectionInfo = new ImageSectionInfo();
            sectionInfo.DataHead = (int)bw.BaseStream.Seek(0, SeekOrigin.Current);
            if (tmpFiles.Count > 0)
            {

                //Create transform
                TransCnv cnvReal = new TransCnv(0, 0, imgWidth, imgHeight, points[6] / 1000.0, points[7] / 1000.0, points[4] / 1000.0, points[5] / 1000.0, points[2] / 1000.0, points[3] / 1000.0, points[0] / 1000.0, points[1] / 1000.0);
                TransCnv cnvLib = new TransCnv(0, 0, imgWidth, imgHeight, 0.0, 0.0, 1.0, 0.0, 1.0, 1.0, 0.0, 1.0);

                //Load Images
                Rectangle rect = new Rectangle(0, 0, this.m_meshPix, this.m_meshPix);
                for (int ty = 0; ty < tmpFiles.Count; ty++)
                {
                    string tf = (string)tmpFiles[ty];
                    // One band file is loaded at a time and disposed after its tiles are written.
                    Bitmap img = (Bitmap)System.Drawing.Image.FromFile(tf);
                    int meshXCount;
                    int meshYCount;
                    ArrayList tmpBmps = this.SplitImage(img, this.m_meshPix, this.m_meshPix);
                    meshYCount = (int)tmpBmps[0];
                    meshXCount = (int)tmpBmps[1];

                    double[] pts = new double[8];
                    // The band index ty is also the tile row; the last band takes imgHeight %
                    // m_meshPix rows when the height is not a multiple.
                    rect.Height = (imgHeight - (ty + 1) * this.m_meshPix < 0) ? imgHeight % this.m_meshPix : this.m_meshPix;
                    rect.Y = ty * this.m_meshPix;
                    for (int x = 0; x < meshXCount; x++)
                    {
                        rect.Width = (imgWidth - (x + 1) * this.m_meshPix < 0) ? imgWidth % this.m_meshPix : this.m_meshPix;
                        rect.X = x * this.m_meshPix;

                        cnvReal.Cnv(rect.Left, imgHeight - rect.Top, ref pts[0], ref pts[1]);
                        cnvReal.Cnv(rect.Right, imgHeight - rect.Top, ref pts[2], ref pts[3]);
                        cnvReal.Cnv(rect.Right, imgHeight - rect.Bottom, ref pts[4], ref pts[5]);
                        cnvReal.Cnv(rect.Left, imgHeight - rect.Bottom, ref pts[6], ref pts[7]);
                        if (bounds != null)
                        {
                            if (LanvinexMath.IsPointInsideRect(1000.0 * pts[0], 1000.0 * pts[1], bounds) != 1
                                && LanvinexMath.IsPointInsideRect(1000.0 * pts[2], 1000.0 * pts[3], bounds) != 1
                                && LanvinexMath.IsPointInsideRect(1000.0 * pts[4], 1000.0 * pts[5], bounds) != 1
                                && LanvinexMath.IsPointInsideRect(1000.0 * pts[6], 1000.0 * pts[7], bounds) != 1) continue;
                        }

                        cnvLib.Cnv(rect.Left, imgHeight - rect.Top, ref pts[0], ref pts[1]);
                        cnvLib.Cnv(rect.Right, imgHeight - rect.Top, ref pts[2], ref pts[3]);
                        cnvLib.Cnv(rect.Right, imgHeight - rect.Bottom, ref pts[4], ref pts[5]);
                        cnvLib.Cnv(rect.Left, imgHeight - rect.Bottom, ref pts[6], ref pts[7]);

                        // A band has a single tile row, so its pieces sit at index 2 + column.
                        Bitmap img2 = (Bitmap)tmpBmps[2 + x];
                        TileImageInfo tiInfo = new TileImageInfo();
                        tiInfo.ImageWidth = img2.Width;
                        tiInfo.ImageHeight = img2.Height;
                        tiInfo.ImageArea = new double[] { pts[6], pts[7], pts[2], pts[3] };
                        tiInfo.DataHead = (int)bw.BaseStream.Position;
                        tiles.Add(tiInfo);

                        MemoryStream ms = new MemoryStream();
                        // is1bitb sends tiles of 1-bit TIFFs to PNG as well.
                        if (saveAsPng || img.Palette.Entries.Length == 2 || is1bitb)
                            img2.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        else
                            img2.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);

                        bw.Write(ms.Length);
                        bw.Write(ms.GetBuffer(), 0, (int)ms.Length);
                        ms.Dispose();
                        img2.Dispose();
                    }
                    for (int i = 2; i < tmpBmps.Count; i++) ((Bitmap)tmpBmps[i]).Dispose();
                    img.Dispose();
                }
            }
            sectionInfo.DataLength = (int)bw.BaseStream.Seek(0, SeekOrigin.Current)
                - sectionInfo.DataHead;
            sectionInfo.ImageScale = 1;
            sectionInfo.TileCount = tiles.Count;
            sectionInfo.TileImageInfos = new TileImageInfo[tiles.Count];
            for (int i = 0; i < tiles.Count; i++)
                sectionInfo.TileImageInfos[i] = (TileImageInfo)tiles[i];
            sects.Add(sectionInfo);
            tiles.Clear();
            // The scale-4 level is assembled by drawing each band at a quarter size into one
            // bitmap, so only the reduced picture is held whole.
            int magImgScl = 4;
            int magImgWd = imgWidth / magImgScl;
            int magImgHt = imgHeight / magImgScl;
            Bitmap magImg = new Bitmap(magImgWd, magImgHt);
            Graphics g = Graphics.FromImage(magImg);
            for (int y = 0; y < tmpFiles.Count; y++)
            {
                string tf = (string)tmpFiles[y];
                Bitmap img2 = (Bitmap)System.Drawing.Image.FromFile(tf);
                // Band y lands at y * 320 / 4 = y * 80 pixels with a quarter of its height; a last
                // band of 40 rows takes 10.
                RectangleF rf = new RectangleF(0, y * this.m_meshPix / magImgScl, magImgWd,
                    img2.Height / magImgScl);
                g.DrawImage(img2, rf);
                img2.Dispose();
                // Band files are deleted once drawn; level 0 has already been written from them.
                File.Delete(tf);
            }
            g.Dispose();

            bool isFirst = true;
            while(true)
            {
                Bitmap img2 = null;
                // The composed bitmap serves as the scale-4 level itself; later passes shrink the
                // previous level with GetThumbnailImage to the new size.
                if (isFirst)
                {
                    img2 = magImg;
                    isFirst = false;
                }
                else
                {
                    img2 = (Bitmap)magImg.GetThumbnailImage(magImgWd, magImgHt, null, IntPtr.Zero);
                    magImg.Dispose();
                }

                sectionInfo = new ImageSectionInfo();
                sectionInfo.DataHead = (int)bw.BaseStream.Seek(0, SeekOrigin.Current);
                tiles.Clear();
                // This path tiles a level above 320*320 pixels, half the limit PrepareImages uses.
                // A 20000x16000 TIFF gives scale 16 at 1250x1000, tiled, then scale 64 at 312x250,
                // one tile, ending the loop.
                if (magImgWd * magImgHt > this.m_meshPix * this.m_meshPix)
                {
                    this.CreateMeshImages(img2, points, bounds, cashPath, tiles, bw, saveAsPng);
                }
                else
                {
                    TileImageInfo tiInfo = new TileImageInfo();
                    tiInfo.DataHead = (int)bw.BaseStream.Seek(0, SeekOrigin.Current);
                    MemoryStream ms = new MemoryStream();

                    System.Drawing.Imaging.ImageFormat fmt = saveAsPng ?
                        System.Drawing.Imaging.ImageFormat.Png : System.Drawing.Imaging.ImageFormat.Jpeg;
                    img2.Save(ms, fmt);
                    bw.Write(ms.Length);
                    bw.Write(ms.GetBuffer(), 0, (int)ms.Length);
                    ms.Dispose();

                    tiInfo.ImageWidth = img2.Width;
                    tiInfo.ImageHeight = img2.Height;
                    tiInfo.ImageArea = new double[] { 0, 0, 1, 1 };
                    tiles.Add(tiInfo);
                }
                sectionInfo.DataLength = (int)bw.BaseStream.Seek(0, SeekOrigin.Current)
                    - sectionInfo.DataHead;
                sectionInfo.ImageScale = magImgScl;
                sectionInfo.TileCount = tiles.Count;
                sectionInfo.TileImageInfos = new TileImageInfo[tiles.Count];
                for (int i = 0; i < tiles.Count; i++)
                    sectionInfo.TileImageInfos[i] = (TileImageInfo)tiles[i];
                sects.Add(sectionInfo);
                tiles.Clear();
                magImg = img2;
                if (magImgWd * magImgHt < m_meshPix * m_meshPix) break;

                magImgScl = magImgScl * 4;
                // Sizes come from the full image divided by the new scale, not from the previous
                // level, so rounding does not build up.
                magImgWd = this.m_header.ImageWidth / magImgScl;
                magImgHt = this.m_header.ImageHeight / magImgScl;
            }
            magImg.Dispose();
            bw.Close();

            m_header.ImageSectionCount = sects.Count;
            m_header.imageSectionInfos = new ImageSectionInfo[sects.Count];
            for (int i = 0; i < sects.Count; i++) m_header.imageSectionInfos[i] = (ImageSectionInfo)sects[i];

            bw = new BinaryWriter(new FileStream(cashFile, FileMode.Create, FileAccess.Write));
            this.m_header.Write(bw);
            
            int dataBase = (int)bw.BaseStream.Position;
            foreach (ImageSectionInfo section in m_header.imageSectionInfos)
            {
                section.DataHead += dataBase;
                foreach (TileImageInfo info in section.TileImageInfos)
                    info.DataHead += dataBase;
            }

            bw.Seek(0, SeekOrigin.Begin);
            m_header.Write(bw);

            BinaryReader br = new BinaryReader(File.OpenRead(dataFile));
            int SIZE = 1024;
            Int64 remain = br.BaseStream.Length;
            while (remain > 0)
            {
                Int64 cpSize = Math.Min(remain, (Int64)SIZE);
                bw.Write(br.ReadBytes((int)cpSize));
                remain -= cpSize;
            }
            bw.Write(br.ReadBytes((int)remain));
            br.Close();
            bw.Close();
            File.Delete(dataFile);
            return 0;
        }

        /// <summary>
        /// Cuts srcImg into pieces of width x height in its own pixel format, copying raw row
        /// bytes. The list holds row count, column count, then pieces row by row; the caller owns
        /// and disposes the pieces.
        /// </summary>
        public unsafe ArrayList SplitImage(Bitmap srcImg, int width, int height)
        {
            int w=srcImg.Width;
            int h=srcImg.Height;
            // Counts round up: width 1000 with pieces of 320 gives 3 full columns and one of 40,
            // so 4.
            int cnt_x=w/width;
            if(w % width>0){
                cnt_x=cnt_x+1;
            }
            int cnt_y=h/height;
            if(h % height>0){
                cnt_y=cnt_y+1;
            }
            ArrayList arrl=new ArrayList();
            arrl.Add(cnt_y);
            arrl.Add(cnt_x);
            Rectangle rect_src = new Rectangle(0, 0, w, h);
            System.Drawing.Imaging.BitmapData bd_src = srcImg.LockBits(rect_src,
                System.Drawing.Imaging.ImageLockMode.ReadOnly, srcImg.PixelFormat);
            try
            {
                byte* buff_src = null;
                if (bd_src.Stride > 0)
                {
                    IntPtr intPtr = bd_src.Scan0;
                    buff_src = (byte*)intPtr.ToPointer();
                }
                else
                {
                    IntPtr intPtr = bd_src.Scan0;
                    buff_src = (byte*)intPtr.ToPointer() + bd_src.Stride * (h - 1);
                }
                // Rows are addressed with the absolute stride; for a negative stride the start
                // pointer is moved by Stride * (h - 1) to the lowest address of the locked block.
                uint stride_src = (uint)Math.Abs(bd_src.Stride);
                // Bytes per pixel from integer division: a 24-bit row of 1000 pixels has stride
                // 3000, giving 3. An 8-bit row of 1001 has stride 1004, giving 1.
                int pix_src = (int)(stride_src / w);
                for (int py = 0; py < cnt_y; py++)
                {
                    // Every piece has the full size except the last row and column, which take the
                    // remainder.
                    int h_wk=(py!=cnt_y-1) ? height : (h-height*(cnt_y-1));
                    for (int px = 0; px < cnt_x; px++)
                    {
                        int w_wk=(px!=cnt_x-1) ? width : (w-width*(cnt_x-1));
                        Bitmap img2 = new Bitmap(w_wk, h_wk, srcImg.PixelFormat);
                        // Indexed pieces get the source palette so their index bytes keep their
                        // colours.
                        if (srcImg.Palette.Entries.Length > 0)
                        {
                            img2.Palette = srcImg.Palette;
                        }
                        Rectangle rect_dst = new Rectangle(0, 0, w_wk, h_wk);
                        System.Drawing.Imaging.BitmapData bd_dst = img2.LockBits(rect_dst,
                            System.Drawing.Imaging.ImageLockMode.WriteOnly, img2.PixelFormat);
                        byte* buff_dst = null;
                        if (bd_dst.Stride > 0)
                        {
                            IntPtr intPtr = bd_dst.Scan0;
                            buff_dst = (byte*)intPtr.ToPointer();
                        }
                        else
                        {
                            IntPtr intPtr = bd_dst.Scan0;
                            buff_dst = (byte*)intPtr.ToPointer() + bd_dst.Stride * (h_wk - 1);
                        }
                        uint stride_dst = (uint)Math.Abs(bd_dst.Stride);
                        // 1-bit rows are copied as bytes: w_wk / 8 whole bytes plus one partial
                        // byte. The source column offset px * width / 8 is whole bytes when width
                        // is a multiple of 8, as 320 is.
                        if (srcImg.PixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
                        {
                            for (uint y = 0; y < h_wk; y++)
                            {
                                for (uint x = 0; x < w_wk / 8; x++)
                                {
                                    byte* ps = buff_src + (y + py * height) * stride_src + px * width / 8 + x;
                                    byte* pd = buff_dst + y * stride_dst + x;
                                    *pd = *ps;
                                }
                                if (w_wk % 8 != 0)
                                {
                                    byte* ps = buff_src + (y + py * height) * stride_src + px * width / 8 + w_wk / 8;
                                    byte* pd = buff_dst + y * stride_dst + w_wk / 8;
                                    *pd = *ps;
                                }
                            }
                        }
                        // 4-bit rows hold two pixels per byte, so byte counts and offsets are
                        // halved, with one extra byte for an odd width.
                        if (srcImg.PixelFormat == System.Drawing.Imaging.PixelFormat.Format4bppIndexed)
                        {
                            int wm = 2;
                            for (uint y = 0; y < h_wk; y++)
                            {
                                for (uint x = 0; x < w_wk / wm; x++)
                                {
                                    byte* ps = buff_src + (y + py * height) * stride_src + px * width / wm + x;
                                    byte* pd = buff_dst + y * stride_dst + x;
                                    *pd = *ps;
                                }
                                if (w_wk % wm != 0)
                                {
                                    byte* ps = buff_src + (y + py * height) * stride_src + px * width / wm + w_wk / wm;
                                    byte* pd = buff_dst + y * stride_dst + w_wk / wm;
                                    *pd = *ps;
                                }
                            }
                        }
                        else
                        {
                            // The byte-per-pixel branch copies w_wk * pix_src bytes per row from
                            // the piece's column offset.
                            for (uint y = 0; y < h_wk; y++)
                            {
                                for (uint x = 0; x < w_wk * pix_src; x++)
                                {
                                    byte* ps = buff_src + (y + py * height) * stride_src + px * width * pix_src + x;
                                    byte* pd = buff_dst + y * stride_dst + x;
                                    *pd = *ps;
                                }
                            }
                        }
                        img2.UnlockBits(bd_dst);
                        arrl.Add(img2);
                    }
                }
            }
            catch (Exception e)
            {
                string tmpm = e.ToString();
            }
            srcImg.UnlockBits(bd_src);
            return arrl;
        }
        #endregion

        #region Preparing large tiff
        /// <summary>
        /// Read position of the TIFF being converted, shared by all instances. Row 0 resets it, so
        /// only one TIFF can be converted at a time, and rows must be requested in order from 0.
        /// </summary>
        static byte[] stripBuff = null;
        static int rowsPerStrip = 0;
        static int stripLength = 0;
        static int stripCount = 0;
        static int readedRowMax = 0;
        static int readedRowMin = 0;
        static int imageWidth = 0;
        static int imageHeight = 0;
        static byte[][] tileBuff = null;
        static int tileWidth = 0;
        static int tileHeight = 0;
        static int tileCount = 0;
        static int tileCountW = 0;
        static int tileCountH = 0;
        static int readedTileRow = 0;
        /// <summary>
        /// Fills the bitmap palette from the open TIFF's colour map, up to 256 entries.
        /// Color.FromArgb rejects values outside 0..255, so the native map must arrive as 8-bit
        /// values. Returns -1 when the map cannot be read.
        /// </summary>
        private static int SetColorPalette(Bitmap img)
        {
            int[] rMap = new int[256];
            int[] gMap = new int[256];
            int[] bMap = new int[256];
            int stat = GetColorMap(rMap.Length, rMap, gMap, bMap);
            if (stat < 0) return -1;

            ColorPalette pal = img.Palette;
            for (int i = 0; i < pal.Entries.Length && i < rMap.Length; i++)
                pal.Entries[i] = Color.FromArgb(rMap[i], gMap[i], bMap[i]);
            // Bitmap.Palette returns a copy, so the edited palette takes effect only when assigned
            // back.
            img.Palette = pal;
            return 0;
        }

        /// <summary>
        /// Expands each source byte to three colour bytes through the TIFF colour map, reallocating
        /// dstBits when it is not exactly three times srcLength.
        /// </summary>
        private static int ReplaceBitsByColorMap(int srcLength, byte[] srcBits, ref byte[] dstBits)
        {
            if (dstBits == null || dstBits.Length != srcLength * 3)
                dstBits = new byte[srcLength * 3];
            return ReplaceByColorMap(srcLength, srcBits, dstBits);
        }

        /// <summary>
        /// Copies one row of a stripped TIFF into buff, growing buff when too small. Returns -10
        /// past the last row, -1 when a strip read fails, otherwise 0.
        /// </summary>
        private static int GetStrippedScanLine(int row, ref byte[] buff)
        {
            if (row == 0)
            {
                rowsPerStrip = GetTiffRowsPerStrip();
                // A zero rows-per-strip count becomes 1 so the per-row byte count below never
                // divides by zero.
                if (rowsPerStrip == 0) rowsPerStrip = 1;
                GetTiffSize(ref imageWidth, ref imageHeight);
                StartScanLine(ref stripLength, ref stripCount);
                stripBuff = new byte[stripLength];
                readedRowMin = readedRowMax = 0;
            }

            if (row >= imageHeight) return -10;

            // GetScanLine delivers the next strip in sequence, so only one strip is read per call.
            // With 16 rows per strip, rows 0, 16 and 32 each trigger a read.
            if (row >= readedRowMax)
            {
                if (GetScanLine(stripBuff.Length, stripBuff) < 0) return -1;
                readedRowMin = readedRowMax;
                readedRowMax += rowsPerStrip;
            }

            if (row < readedRowMax)
            {
                int subIdx = row - readedRowMin;
                // Row size is the strip size over its rows: 48000 bytes for 16 rows gives 3000.
                // Row 35 lies in the strip starting at 32, so it is copied from offset 3 * 3000 =
                // 9000.
                int lineBytes = stripLength / rowsPerStrip;
                if (buff == null || buff.Length < lineBytes) buff = new byte[lineBytes];
                Array.Copy(stripBuff, subIdx * lineBytes, buff, 0, lineBytes);
            }
            return 0;
        }

        /// <summary>
        /// Copies one row of a tiled TIFF into buff by reading a whole row of tiles at a time. One
        /// byte per pixel is assumed throughout. Returns -10 past the last row, -1 when a tile read
        /// fails, otherwise 0.
        /// </summary>
        private static int GetTiledScanLine(int row, ref byte[] buff)
        {

            if (row == 0)
            {
                tileCount = GetNumberOfTiles();
                GetTileSize(ref tileWidth, ref tileHeight);
                bool stat = GetTiffSize(ref imageWidth, ref imageHeight);
                // Tile counts round up: width 1000 with 256-pixel tiles needs 4 columns.
                tileCountW = imageWidth / tileWidth;
                if (imageWidth % tileWidth != 0) tileCountW++;
                tileCountH = imageHeight / tileHeight;
                if (imageHeight % tileHeight != 0) tileCountH++;

                int tileBufferSize = GetTileBuffSize();
                tileBuff = new byte[tileCountW][];
                for (int i = 0; i < tileBuff.Length; i++)
                    tileBuff[i] = new byte[tileBufferSize];

                readedTileRow = 0;
                readedRowMin = readedRowMax = 0;
            }
            if (row >= imageHeight) return -10;

            // The next tile row is read whenever row passes the rows already held; tile indices
            // run row by row, readedTileRow * tileCountW + column.
            if (row >= readedRowMax)
            {
                int idx = readedTileRow * tileCountW;
                for (int i = 0; i < tileCountW; i++)
                {
                    if (ReadTile(idx + i, tileBuff[i]) < 0) return -1;
                }
                readedRowMin = readedRowMax;
                readedRowMax += tileHeight;
                readedTileRow++;
            }

            if (row < readedRowMax)
            {
                int subIdxY = row - readedRowMin;
                for (int i = 0; i < tileCountW; i++)
                {
                    int lineBytes = tileWidth;
                    // The last tile column supplies only the pixels inside the image: 1000 - 3 *
                    // 256 = 232.
                    if (i == tileCountW - 1) lineBytes = imageWidth - i * tileWidth;
                    if (buff == null || buff.Length < imageWidth) buff = new byte[imageWidth];
                    Array.Copy(tileBuff[i], subIdxY * tileWidth, buff, i * tileWidth, lineBytes);
                }
            }
            return 0;
        }

        /// <summary>
        /// Converts the TIFF into horizontal band images of bandRows rows each (the last band takes
        /// the rest), written as .bmp files in the temporary folder and listed in files from the
        /// top band down. 1-bit and 8-bit single-sample images keep a palette (the TIFF's colour
        /// map, or grey levels; is1bit is set for 1-bit), 3- and 4-sample images become 24-bit RGB.
        /// Tiled TIFFs are read only when 8-bit single-sample, as GetTiledScanLine copies one byte
        /// per pixel. Returns false when the TIFF cannot be opened, has another layout, or a read
        /// fails; bands already written stay listed.
        /// </summary>
        internal bool TiffToBandImages(string fileName, int bandRows, ArrayList files, ref bool is1bit)
        {
            if (!OpenTiffFile(GIS.Localizer.CurrentEncoding.GetBytes(fileName))) return false;
            int width = 0, height = 0;
            GetTiffSize(ref width, ref height);
            int bits = GetTiffBitsPerSample();
            int samples = GetTiffSamplesPerPixel();
            int photometric = GetPhotometric();
            // A TIFF counts as tiled when it reports any tiles; every row is then read through
            // GetTiledScanLine.
            bool tiled = GetNumberOfTiles() > 0;
            bool ok = (bits == 8 && samples == 1) || (!tiled && ((bits == 1 && samples == 1) || (bits == 8 && samples >= 3)));
            is1bit = (bits == 1);
            PixelFormat format = is1bit ? PixelFormat.Format1bppIndexed
                : (samples == 1 ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb);
            // Bytes per bitmap row: 1-bit rounds up to whole bytes (1001 pixels give 126), and
            // multi-sample rows become 3 bytes per pixel (1001 pixels give 3003).
            int rowBytes = is1bit ? (width + 7) / 8 : (samples == 1 ? width : width * 3);
            byte[] line = null;
            byte[] row = new byte[rowBytes];
            for (int top = 0; ok && top < height; top += bandRows)
            {
                // Height 1000 with bands of 320 gives bands starting at 0, 320, 640 and 960, the
                // last holding 40 rows.
                int rows = Math.Min(bandRows, height - top);
                Bitmap band = new Bitmap(width, rows, format);
                if (format != PixelFormat.Format24bppRgb)
                {
                    // Palette TIFFs (photometric 3) bring their colour map; otherwise grey levels,
                    // reversed when 0 is white (photometric 0).
                    if (photometric == 3) SetColorPalette(band);
                    else
                    {
                        ColorPalette pal = band.Palette;
                        for (int i = 0; i < pal.Entries.Length; i++)
                        {
                            // Grey levels are spread evenly over the palette: a 2-entry palette
                            // gets 0 and 255, and a 256-entry palette gets v = i.
                            int v = i * 255 / (pal.Entries.Length - 1);
                            if (photometric == 0) v = 255 - v;
                            pal.Entries[i] = Color.FromArgb(v, v, v);
                        }
                        band.Palette = pal;
                    }
                }
                BitmapData bd = band.LockBits(new Rectangle(0, 0, width, rows), ImageLockMode.WriteOnly, format);
                for (int y = 0; ok && y < rows; y++)
                {
                    // Rows are requested from 0 upward, as the scan line readers need.
                    ok = (tiled ? GetTiledScanLine(top + y, ref line) : GetStrippedScanLine(top + y, ref line)) >= 0;
                    if (!ok) break;
                    if (samples >= 3)
                    {
                        // TIFF pixels are R,G,B(,A); a 24-bit bitmap row is B,G,R.
                        for (int x = 0; x < width; x++)
                        {
                            row[3 * x] = line[samples * x + 2];
                            row[3 * x + 1] = line[samples * x + 1];
                            row[3 * x + 2] = line[samples * x];
                        }
                    }
                    else Array.Copy(line, row, rowBytes);
                    // GDI+ pads bitmap rows, so each row is written at y * Stride and only
                    // rowBytes bytes are copied.
                    Marshal.Copy(row, 0, bd.Scan0 + y * bd.Stride, rowBytes);
                }
                band.UnlockBits(bd);
                if (ok)
                {
                    // Path.Combine: GDI+ opens the path as given (Mono maps no backslashes there).
                    string file = Path.Combine(GIS.TmpPath, Path.GetFileNameWithoutExtension(fileName) + "_band" + files.Count + ".bmp");
                    band.Save(file, ImageFormat.Bmp);
                    files.Add(file);
                }
                band.Dispose();
            }
            // The TIFF is closed whether the loop finished or stopped on a failed row.
            CloseTiffFile();
            return ok;
        }

        /// <summary>
        /// Returns the TIFF's pixel size from the native reader, or 0x0 when the file is missing or
        /// cannot be opened.
        /// </summary>
        public static Size GetSizeOfLargeTiff(string filename)
        {
            Size size = new Size(0, 0);
            if (!File.Exists(filename)) return size;
            //Open Tiff file
            Byte[] tmp = GIS.Localizer.CurrentEncoding.GetBytes(filename);
            if (!AlnoRex.GeoBigImageEx.OpenTiffFile(tmp)) return size;

            int imgWidth = 0, imgHeight = 0;
            AlnoRex.GeoBigImageEx.GetTiffSize(ref imgWidth, ref imgHeight);
            AlnoRex.GeoBigImageEx.CloseTiffFile();
            size.Width = imgWidth;
            size.Height = imgHeight;
            return size;
        }
        #endregion

        #region utils
        /// <summary>
        /// Linear search over the installed GDI+ encoders by MIME type; null when none matches.
        /// </summary>
        private ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < encoders.Length; i++)
            {
                if (encoders[i].MimeType == mimeType) return encoders[i];
            }
            return null;
        }

        /// <summary>
        /// Saves bmp as TIFF with CCITT Group 4 compression. Returns false when no TIFF encoder is
        /// installed; errors from Save are not caught.
        /// </summary>
        private bool SaveAsTiffWithCCITT4(Bitmap bmp, string fileName)
        {
            EncoderParameters encParams = new EncoderParameters(1);
            long compression = (long)EncoderValue.CompressionCCITT4;
            encParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, compression);
            ImageCodecInfo codec = GetEncoderInfo("image/tiff");
            if (codec == null) return false;
            bmp.Save(fileName, codec, encParams);
            return true;
        }

        private bool SaveAsTiffWithLZW(Bitmap bmp, string fileName)
        {
            EncoderParameters encParams = new EncoderParameters(1);
            long compression = (long)EncoderValue.CompressionLZW;
            encParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, compression);
            ImageCodecInfo codec = GetEncoderInfo("image/tiff");
            if (codec == null) return false;
            bmp.Save(fileName, codec, encParams);
            return true;
        }

        private bool SaveAsTiffWithLZW(Bitmap bmp, Stream stream)
        {
            EncoderParameters encParams = new EncoderParameters(1);
            long compression = (long)EncoderValue.CompressionLZW;
            encParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, compression);
            ImageCodecInfo codec = GetEncoderInfo("image/tiff");
            if (codec == null) return false;
            bmp.Save(stream, codec, encParams);
            return true;
        }

        /// <summary>
        /// Reads the six numbers of the image's world file into an array in file order, or returns
        /// null when no world file exists or a line cannot be parsed.
        /// </summary>
        public static double[] LoadWorldFileForImg(string imgFile)
        {
            string sh = Path.GetExtension(imgFile);
            // .tif maps to .tfw and .jpg to .jgw. Other extensions keep their first letter and
            // last letter and add w: .png gives .pgw, .bmp gives .bpw.
            if (sh.ToLower() == ".tif") sh = ".tfw";
            else if (sh.ToLower() == ".jpg") sh = ".jgw";
            else sh = sh.Substring(0, 2) + sh.Substring(sh.Length - 1, 1) + "w";
            string wFile = Path.GetDirectoryName(imgFile) + "\\" + 
                Path.GetFileNameWithoutExtension(imgFile) + sh;
            if (!File.Exists(wFile)) return null;

            StreamReader t = null;
            double[] pts = new double[6];
            try
            {
                t = new StreamReader(wFile, GIS.Localizer.CurrentEncoding);
                for (int i = 0; !(t.Peek() < 0); i++)
                {
                    string msg = t.ReadLine().Trim();
                    pts[i] = Convert.ToDouble(msg);
                }
                t.Close();
                return pts;
            }
            catch
            {
                if(t!=null) t.Close();
                return null;
            }
        }
        #endregion

        #region UpdateTile (for MapEditor)
        /// <summary>
        /// Re-encodes every tile of every level in place as PNG, inverting the bits of 1-bit tiles.
        /// Nothing is done in old-version mode.
        /// </summary>
        public void UpdateTileImages()
        {
            if (m_header == null) this.ReadHeader();
            if (m_oldVer != null) return;
			
            string cashFile = m_imageFile + ctCashExt;
            // Reader and writer share one read/write stream, so each tile is read and rewritten at
            // the same position.
            FileStream fs = new FileStream(cashFile, FileMode.Open, FileAccess.ReadWrite);
            BinaryWriter bw = new BinaryWriter(fs);
            BinaryReader br = new BinaryReader(fs);

            foreach (ImageSectionInfo info in m_header.imageSectionInfos)
            {
                foreach (TileImageInfo tile in info.TileImageInfos)
                {
                    this.updateImageFromStream(br, tile.DataHead, bw);
                }
            }
            bw.Close();
            br.Close();
        }

        /// <summary>
        /// Decodes the blob at pos, inverts 1-bit pixel bytes, and writes the PNG encoding back at
        /// pos with a new length prefix. Any failure leaves that tile as it was and returns
        /// quietly.
        /// </summary>
        private void updateImageFromStream(BinaryReader br, Int64 pos, BinaryWriter bw)
        {
            MemoryStream stream = null;
            Graphics g = null;
            Bitmap img = null;
            Bitmap img2 = null;
            try
            {
                br.BaseStream.Seek(pos, SeekOrigin.Begin);
                Int64 length = br.ReadInt64();
                stream = new MemoryStream(br.ReadBytes((int)length));
                img = (Bitmap)System.Drawing.Image.FromStream(stream, true);
                stream.Dispose();
                stream = null;

                if (img.PixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
                {
                    int width = img.Width, height = img.Height;
                    Rectangle rect = new Rectangle(0, 0, width, height);
                    System.Drawing.Imaging.BitmapData bmpData = img.LockBits(
                        rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, img.PixelFormat);
                    try
                    {
                        unsafe
                        {
                            byte* ptr = (byte*)0;
                            if (bmpData.Stride > 0)
                            {
                                IntPtr intPtr = bmpData.Scan0;
                                ptr = (byte*)intPtr.ToPointer();
                            }
                            else
                            {
                                IntPtr intPtr = bmpData.Scan0;
                                ptr = (byte*)intPtr.ToPointer() + bmpData.Stride * (height - 1);
                            }
                            uint stride = (uint)Math.Abs(bmpData.Stride);
                            // Integer division gives 0 bytes per pixel only for sub-byte formats:
                            // a 1-bit row of 320 pixels has stride 40, and 40 / 320 = 0.
                            int pix = (int)(stride / width);
                            if (pix == 0)
                            {
                                for (uint j = 0; j < height; j++)
                                {
                                    for (uint i = 0; i < width / 8; i++)
                                    {
                                        // Inverting every byte flips each pixel between palette
                                        // index 0 and 1; a partial last byte is inverted whole,
                                        // padding bits included.
                                        byte ret = *(ptr + j * stride + i);
                                        *(ptr + j * stride + i) = (byte)~ret;
                                    }
                                    if (width % 8 != 0)
                                    {
                                        byte ret = *(ptr + j * stride + (width / 8));
                                        *(ptr + j * stride + (width / 8)) = (byte)~ret;
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        string errm = ex.ToString();
                    }
                    img.UnlockBits(bmpData);
                }
                // The PNG is written starting at the tile's length prefix, so DataHead in the
                // header still points at this tile.
                bw.BaseStream.Seek(pos, SeekOrigin.Begin);
                stream = new MemoryStream();
                System.Drawing.Imaging.ImageFormat fmt = System.Drawing.Imaging.ImageFormat.Png;
                img.Save(stream, fmt);
                bw.Write(stream.Length);
                bw.Write(stream.GetBuffer(), 0, (int)stream.Length);
                return ;
            }
            catch (System.Exception)
            {
                if (stream != null) stream.Dispose();
                if (g != null) g.Dispose();
                if (img != null) img.Dispose();
                if (img2 != null) img2.Dispose();
                return;
            }
        }
        #endregion
    }
}
