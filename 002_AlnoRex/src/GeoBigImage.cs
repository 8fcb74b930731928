using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;

using System.Runtime.InteropServices;

using AlnoRex.Coordinate;

namespace AlnoRex
{
    public partial class GeoBigImage
    {
        /// <summary>
        /// Appended to the whole image file name with its extension kept, so the cache of photo.tif
        /// is photo.tif.gic in the same folder; level sub-caches follow the same rule and come out
        /// as names such as photoLV1.jpg.gic.
        /// </summary>
        private const string ctCashExt = ".gic";

        #region DLL Interface for GeoTIFF

        /// <summary>
        /// The native TIFF entry points take the file name as bytes encoded with
        /// GIS.Localizer.CurrentEncoding and return no handle, so the open file is held inside the
        /// library; the code here pairs each OpenTiffFile with a CloseTiffFile right after the size
        /// has been read.
        /// </summary>
        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern bool GetGeoTiffFrame(byte[] filename, ref short coord, double[] points);

        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern bool OpenTiffFile(byte[] filename);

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
        private static extern bool StartScanLine(ref int stripSize, ref int stripCount);

        [DllImport("LibTiff.dll", CharSet = CharSet.Auto)]
        private static extern int GetScanLine(int bufferSize, Byte[] buffer);

        #endregion


        // Membere (for draw object read from cash file)
        private ArrayList m_cashes = null;
        /// <summary>
        /// m_meshes holds the mesh-tile records (ImageType 0) from the .gic table and m_cashes,
        /// declared just above, the whole-image level records; MeshCount or DrawImages fill both
        /// together, and until then they stay null, which those methods use as their not-yet-loaded
        /// test.
        /// </summary>
        private ArrayList m_meshes = null;
        /// <summary>
        /// Rows of index.csv split on commas, filled once by GetDrawFiles: rows whose first field
        /// is the word mesh go to m_meshFiles and every other row goes to m_cashFiles in file
        /// order, so entry 0 of m_cashFiles is the first non-mesh row.
        /// </summary>
        private ArrayList m_cashFiles = null;
        private ArrayList m_meshFiles = null;
        /// <summary>
        /// Path of the source image; the .gic name, the index folder and the sub-cache lookups are
        /// all built from it, so it must be set by the constructor or a PrepareImages call before
        /// any reader runs.
        /// </summary>
        private string m_imageFile;
        /// <summary>
        /// Tile edge in pixels for mesh tiles and the size at which the level pyramid stops.
        /// Example: a 1000x700 image gives 4 columns and 3 rows of tiles, with a last column 40
        /// pixels wide and a last row 60 pixels tall.
        /// </summary>
        private int      m_meshPix = 320;

        /// <summary>
        /// A value of -1 in m_mapCoord and m_mapUnit, and null in m_mapArea, mean the header has
        /// not been read yet; the properties below test for these values before they call
        /// GetMapCoord.
        /// </summary>
        private int m_mapCoord = -1;
        private int m_mapUnit  = -1;
        private double[] m_mapArea = null;
        /// <summary>
        /// Converts the unit-square tile areas of version 3 files into map values built from the
        /// eight header corners; MeshCount, DrawImages and GetMeshInfo set it to null for version 2
        /// files, whose areas are stored in map units already, and they branch on that.
        /// </summary>
        private TransCnv m_trans = null;

        /// <summary>
        /// Leaves m_imageFile null; PrepareImages and its variants set it from their fileName
        /// argument.
        /// </summary>
        public GeoBigImage()
        {
        }

        /// <summary>
        /// fileName is the image path, not the .gic path; the readers append .gic themselves, and
        /// only GetMeshInfo(ArrayList) also accepts a path that already ends in .gic.
        /// </summary>
        public GeoBigImage(string fileName)
        {
            m_imageFile = fileName;
        }

        /// <summary>
        /// Rewrites the coordinate code, unit and eight corner values in the header of this image's
        /// .gic and of every &lt;name&gt;LV*.gic in the image's folder, and leaves the tile table
        /// and image data alone. Example: for photo.tif it updates photo.tif.gic and, through the
        /// pattern photoLV*.gic, files such as photoLV1.jpg.gic. mapArea must hold at least eight
        /// values. Nothing is written when the main .gic is missing.
        /// </summary>
        public void UpdateMapCoord(int coord, int unit, double[] mapArea)
        {
            // check existence of cash file
            string cashFile = m_imageFile + ctCashExt;
            if (!System.IO.File.Exists(cashFile))
                return;

            // get values
            if (m_mapCoord < 0 || m_mapUnit < 0 || m_mapArea == null)
                GetMapCoord();
            if (m_mapArea == null)
                return;

            // update Parent Cash File
            updateMapCoordCore(cashFile, coord, unit, mapArea);

            // update child 
            string[] strL = System.IO.Directory.GetFiles(
                System.IO.Path.GetDirectoryName(m_imageFile),
                System.IO.Path.GetFileNameWithoutExtension(m_imageFile) + "LV*.gic");
            foreach (var f in strL)
                updateMapCoordCore(f, coord, unit, mapArea);

            // update m_trans
            m_trans = new TransCnv(0, 0, 1, 1,
            m_mapArea[6], m_mapArea[7], m_mapArea[4], m_mapArea[5],
            m_mapArea[2], m_mapArea[3], m_mapArea[0], m_mapArea[1]);

        }

        /// <summary>
        /// Overwrites only the leading header in place: version, coord, unit and eight area
        /// doubles. The file is opened without truncation, so the tile table and image data after
        /// it stay as they are. The version already stored in the file is kept.
        /// </summary>
        private void updateMapCoordCore(string cashFile, int coord, int unit, double[] mapArea)
        {
            BinaryWriter bw = null;
            bw = new BinaryWriter(new FileStream(cashFile, FileMode.Open, FileAccess.ReadWrite));
            // The reader shares the writer's stream and is left open, because disposing it would
            // close that stream before the header is rewritten.
            Int32 ver = new BinaryReader(bw.BaseStream).ReadInt32(); // version
            // Reading the version moved the position forward by four bytes, so the stream is
            // rewound to offset 0. The rewrite then covers 4+4+4+8*8 = 76 bytes and stops just
            // before the record count, which keeps its value.
            bw.Seek(0, SeekOrigin.Begin);
            bw.Write(ver);
            // The instance fields are updated in the same pass, so the object matches the file
            // without a second read.
            m_mapCoord = coord;
            bw.Write(m_mapCoord);
            m_mapUnit = unit;
            bw.Write(m_mapUnit);
            // Writes as many values as m_mapArea holds, which is eight when it was read from a
            // file, so mapArea must have at least that many entries.
            for (int true_i = 0, loopEnd = (m_mapArea.Length); true_i < loopEnd; true_i++)
            {
                m_mapArea[true_i] = mapArea[true_i];
                bw.Write(m_mapArea[true_i]);
            }
            bw.Close();
        }

        /// <summary>
        /// Reads the header on first use; without a .gic the value stays -1 and every later call
        /// tries to read again.
        /// </summary>
        public int MapCoord
        {
            get
            {
                if (m_mapCoord < 0) GetMapCoord();
                return m_mapCoord;
            }
        }

        /// <summary>
        /// Same lazy read as MapCoord; -1 is returned while no .gic exists.
        /// </summary>
        public int MapUnit
        {
            get
            {
                if (m_mapUnit < 0) GetMapCoord();
                return m_mapUnit;
            }
        }

        /// <summary>
        /// Returns the internal array itself, so a caller that changes it changes the instance's
        /// corners too; null when there is no .gic or its version carries no area.
        /// </summary>
        public double[] MapArea
        {
            get
            {
                if (m_mapArea == null) GetMapCoord();
                return m_mapArea;
            }
        }

        /// <summary>
        /// Reads only the header of the .gic, never the record table. Version 3 also builds
        /// m_trans; version 2 loads coord, unit and area and leaves m_trans as it was; any other
        /// version falls back to the Tokyo datum in seconds with no area. Without a .gic every
        /// field keeps its sentinel.
        /// </summary>
        private void GetMapCoord()
        {
            // check existence of cash file
            string cashFile = this.m_imageFile + ctCashExt;
            if (!System.IO.File.Exists(cashFile))
                return;

            BinaryReader br = null;
            br = new BinaryReader(new FileStream(cashFile, FileMode.Open, FileAccess.Read));
            Int32 ver = br.ReadInt32();
            if (ver == 3)
            {
                m_mapCoord = br.ReadInt32();
                m_mapUnit = br.ReadInt32();
                m_mapArea = new double[8];
                for (int true_i = 0, loopEnd = m_mapArea.Length; true_i < loopEnd; true_i++)
                    m_mapArea[true_i] = br.ReadDouble();
                // The corner pairs go to TransCnv in reverse order (6/7, 4/5, 2/3, 0/1). tr2 in
                // CreateMeshImages lists its unit corners (0,0), (1,0), (1,1), (0,1) in the same
                // argument slots, and the top-level Area records use that same pairing.
                m_trans = new TransCnv(0, 0, 1, 1,
                                        m_mapArea[6], m_mapArea[7], m_mapArea[4], m_mapArea[5],
                                        m_mapArea[2], m_mapArea[3], m_mapArea[0], m_mapArea[1]);
            }
            // either tokuyo or wgs-84
            else if (ver == 2)
            {
                m_mapCoord = br.ReadInt32();
                m_mapUnit = br.ReadInt32();
                m_mapArea = new double[8];
                for (int true_i = 0, loopEnd = m_mapArea.Length; true_i < loopEnd; true_i++)
                    m_mapArea[true_i] = br.ReadDouble();
            }
            else
            {
                // Any version other than 2 or 3 gets the Tokyo datum with its unit set to seconds,
                // turned into integer codes by ToOldVerCoord and ToOldVerUnit; m_mapArea stays
                // null, so UpdateMapCoord writes nothing for such a file.
                GeoCoord tokyo = GeoCoords.TokyoDatum;
                tokyo.Unit = Units.Second;
                m_mapCoord = tokyo.ToOldVerCoord();
                m_mapUnit = tokyo.ToOldVerUnit();
                m_mapArea = null;
            }

            br.Close();
        }

        // overlay draw for wander
        public int GetDrawFiles(double xs, double ys, double xe, double ye, int width, ArrayList list)
        {
            // Checked only in debug builds; callers must pass the corners in ascending order for
            // the overlap tests below to mean anything.
            System.Diagnostics.Debug.Assert(xs <= xe);
            System.Diagnostics.Debug.Assert(ys <= ye);

            // Cleared first, so a return of -1 leaves an empty list and a recursive call can fill
            // the same list again.
            list.Clear();

            // get folder name
            string path  = System.IO.Path.GetDirectoryName(m_imageFile);
            string fname = System.IO.Path.GetFileNameWithoutExtension(m_imageFile);
            string name  = path + "\\" + fname;
            // The index lives in a folder beside the image that is named after it without the
            // extension: photo.tif gives photo\index.csv.
            string filename = path + "\\" + fname + "\\" + "index.csv";
            if(!File.Exists(filename))
                return -1;
            
            // get cash data
            if(m_cashFiles == null)
            {
                m_cashFiles = new ArrayList();
                m_meshFiles = new ArrayList();
                StreamReader sr = new StreamReader(filename, GIS.Localizer.CurrentEncoding);
                int lin = 1;
                while(sr.Peek() >= 0)
                {
                    string str = sr.ReadLine().Trim();
                    if(str.Length <= 0 || str.StartsWith("#")) // スペースまたは#で始まっている場合は、読み取りません
                    {}
                    else
                    {
                        string[] strL = str.Split(',');
                        if(strL[0] == "mesh")
                            m_meshFiles.Add(strL);
                        else
                            m_cashFiles.Add(strL);
                    }
                    lin++;
                }
                sr.Close();
            }

            // compare with request
            int index_tan = -1;
            int index = -1;
            // Holds the chosen row as eight corner doubles and a full path, the same object[9]
            // shape as the mesh entries, so callers treat both kinds of entry alike.
            object[] info = new object[9];

            // Keeps the row with the smallest absolute width difference, and a tie keeps the
            // earlier row. Example: width 800 against rows 4000, 1000 and 250 gives differences
            // 3200, 200 and 550, so row 1 is picked.
            for(int i = 0; i < m_cashFiles.Count; i++)
            {
                string[] strL = (string[])m_cashFiles[i];
                // In non-mesh rows, columns 0 to 7 are the four corners as x,y pairs, 8 and 9 are
                // the width and height, and 10 is the file name.
                int imgWidth = Convert.ToInt32(strL[8]);
                int imgHeight = Convert.ToInt32(strL[9]);

                int difference = System.Math.Abs(width - imgWidth);
                if(index_tan < 0 || difference < index_tan)
                {
                    index_tan = difference;
                    index = i;
                    info[0] = Convert.ToDouble(strL[0]);
                    info[1] = Convert.ToDouble(strL[1]);
                    info[2] = Convert.ToDouble(strL[2]);
                    info[3] = Convert.ToDouble(strL[3]);
                    info[4] = Convert.ToDouble(strL[4]);
                    info[5] = Convert.ToDouble(strL[5]);
                    info[6] = Convert.ToDouble(strL[6]);
                    info[7] = Convert.ToDouble(strL[7]);
                    // Row 0 names the source image, which sits beside the index folder rather than
                    // inside it; the reduced levels are files inside the folder.
                    if(i == 0)
                        info[8] = path + "\\" + strL[10];
                    else
                        info[8] = name + "\\" + strL[10];
                }
            }
            
            // get draw object
            if(index == 0)
            {
                foreach(string[] strL in m_meshFiles)
                {
                        // Mesh rows hold the word mesh in column 0, corners in columns 1 to 8,
                        // width and height in 9 and 10 and the file name in 11; the tile's
                        // axis-aligned box is built from its four corners.
                        double xmin = Convert.ToDouble(strL[1]);
                        double ymin = Convert.ToDouble(strL[2]);
                        double xmax = xmin;
                        double ymax = ymin;
                        for(int i = 1; i < 4; i++)
                        {
                            xmin = Math.Min(xmin, Convert.ToDouble(strL[2*i+1]));
                            ymin = Math.Min(ymin, Convert.ToDouble(strL[2*i+2]));
                            xmax = Math.Max(xmax, Convert.ToDouble(strL[2*i+1]));
                            ymax = Math.Max(ymax, Convert.ToDouble(strL[2*i+2]));
                        }

                        // A tile is skipped only when its box lies wholly left of, right of, below
                        // or above the view, so a tile touching an edge is kept. Example: with
                        // view x 0..100, a tile spanning x 100..150 stays because its xmin of 100
                        // is not greater than 100.
                        if(xmax < xs || xmin > xe || ymax < ys || ymin > ye)
                            continue;
    
                        object[] obj = new object[9];
                        obj[0] = Convert.ToDouble(strL[1]);
                        obj[1] = Convert.ToDouble(strL[2]);
                        obj[2] = Convert.ToDouble(strL[3]);
                        obj[3] = Convert.ToDouble(strL[4]);
                        obj[4] = Convert.ToDouble(strL[5]);
                        obj[5] = Convert.ToDouble(strL[6]);
                        obj[6] = Convert.ToDouble(strL[7]);
                        obj[7] = Convert.ToDouble(strL[8]);
                        obj[8] = name + "\\" + strL[11];
                        list.Add(obj);
                }
            }
            else
            {
                // A chosen level may have an index folder of its own, named after that file
                // without the extension: photo\photoLV1.jpg is looked up as photo\photoLV1. If
                // that folder exists, a new instance serves the level, and its result, including
                // -1, is returned directly.
                string cs_strL = (string)info[8];
                string csh_filename = System.IO.Path.GetDirectoryName(cs_strL) + "\\" + System.IO.Path.GetFileNameWithoutExtension(cs_strL);
                if(System.IO.Directory.Exists(csh_filename))
                {
                    GeoBigImage sbi = new GeoBigImage(cs_strL);
                    return sbi.GetDrawFiles(xs, ys, xe, ye, width, list);
                }
                else
                {
                    // Otherwise the single chosen row is the result, so the list holds exactly one
                    // entry.
                    list.Add(info);
                }
            }

            return list.Count;
        }

        /// <summary>
        /// Turns an index.csv folder into a version 2 .gic and then deletes the folder with all its
        /// files. Records keep the corner values from the CSV; mesh rows become ImageType 0 and the
        /// other rows ImageType 1. Nothing happens when index.csv is missing. A listed image file
        /// that does not exist keeps FilePos 0, and an extension other than .jpg or .png stores a
        /// zero-length blob.
        /// </summary>
        private void CreateCashFileFromOldCashFolder(string cashFile, string cashFolder)
        {
            string indexFile = cashFolder + "\\index.csv";
            if (!System.IO.File.Exists(indexFile))
                return;

            ArrayList items = new ArrayList();
            StreamReader sr = new StreamReader(indexFile, GIS.Localizer.CurrentEncoding);
            BinaryWriter bw = new BinaryWriter(new FileStream(cashFile, FileMode.Create, FileAccess.Write));
            Int32 ver = 2; // version
            GeoCoord tokyo = GeoCoords.TokyoDatum;
            tokyo.Unit = Units.Second;
            double[] points = new double[8];
            int emptyCount = 0;

            // provisional header
            bw.Write(ver);
            bw.Write(tokyo.ToOldVerCoord());
            bw.Write(tokyo.ToOldVerUnit());
            foreach (double var in points)
            {
                double d = var;
                bw.Write(d);
            }
            bw.Write(emptyCount);

            while (sr.Peek() >= 0)
            {
                string str = sr.ReadLine().Trim();
                if (str.Length <= 0 || str.StartsWith("#"))
                    continue;

                // For non-mesh rows the corners are also copied into points, so the final header
                // carries the corners of the last non-mesh row in the file.
                string[] strL = str.Split(',');
                TileImageInfo item = new TileImageInfo();
                string imageName = "";
                if (strL[0] == "mesh")
                {
                    item.ImageType = 0;
                    for (int i = 0; i < 8; i++)
                        item.Area[i] = Convert.ToDouble(strL[i + 1]);
                    item.ImageWidth = Convert.ToInt32(strL[9]);
                    item.ImageHeight = Convert.ToInt32(strL[10]);
                    imageName = strL[11];
                }
                else
                {
                    item.ImageType = 1;
                    for (int i = 0; i < 8; i++)
                        item.Area[i] = points[i] = Convert.ToDouble(strL[i]);
                    item.ImageWidth = Convert.ToInt32(strL[8]);
                    item.ImageHeight = Convert.ToInt32(strL[9]);
                    imageName = strL[10];
                }
                // The record is written here with an empty name so that it takes the same 85 bytes
                // as in the final pass (84 fixed bytes plus a one-byte length for the empty
                // string); the image name is then kept in SubCashName in memory only, until the
                // data is appended.
                item.FilePos = 0;
                item.SubCashName = "";
                item.Write(bw);
                item.SubCashName = imageName;
                items.Add(item);
            }
            sr.Close();

            // append image data
            foreach (object var in items)
            {
                TileImageInfo item = (TileImageInfo)var;
                string imageFile = cashFolder + "\\" + item.SubCashName;
                if (!System.IO.File.Exists(imageFile))
                    continue;

                // Each image is decoded and encoded again in the format its extension names; for
                // any other extension the stream stays empty and a length of zero is stored.
                Image img = Image.FromFile(imageFile);
                MemoryStream ms = new MemoryStream();
                string ext = System.IO.Path.GetExtension(imageFile).ToLower();
                if (ext == ".jpg")
                    img.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                else if (ext == ".png")
                    img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                img.Dispose();

                // FilePos is the offset of the Int64 length prefix, which is where
                // getImageFromStream and GetMeshInfo seek to.
                item.FilePos = bw.BaseStream.Position;
                item.SubCashName = "";
                bw.Write(ms.Length);
                // GetBuffer can return an array longer than the data written, so only ms.Length
                // bytes are copied.
                bw.Write(ms.GetBuffer(), 0, (int)ms.Length);
                ms.Dispose();
            }
            bw.Flush();

            // final header
            bw.BaseStream.Seek(0, SeekOrigin.Begin);
            bw.Write(ver);
            bw.Write(tokyo.ToOldVerCoord());
            bw.Write(tokyo.ToOldVerUnit());
            foreach (double var in points)
            {
                double d = var;
                bw.Write(d);
            }
            bw.Write(items.Count);
            foreach (object var in items)
            {
                TileImageInfo item = (TileImageInfo)var;
                item.SubCashName = "";
                item.Write(bw);
            }
            bw.Close();

            // The source folder is removed once the .gic is written, so later calls find the .gic
            // and skip this conversion.
            if (System.IO.Directory.Exists(cashFolder))
                System.IO.Directory.Delete(cashFolder, true);
        }

        /// <summary>
        /// One record of the .gic table. ImageType 0 marks a mesh tile and other values mark a
        /// whole-image level. FilePos points at the Int64 length prefix of the encoded image. Area
        /// holds four corners as x,y pairs, in the unit square for version 3 files and in map units
        /// for version 2 files. SubCashName names a separate cache or source file used instead of
        /// inline data.
        /// </summary>
        public class TileImageInfo
        {
            public int ImageType = 0;
            public long FilePos = 0;
            public int ImageWidth = 0;
            public int ImageHeight = 0;
            public double[] Area = new double[8];
            public string SubCashName = "";

            public TileImageInfo()
            {
            }

            /// <summary>
            /// Area values are copied into this instance's own array rather than sharing src's
            /// array, so a later change to one does not reach the other.
            /// </summary>
            public void Copy(TileImageInfo src)
            {
                ImageType = src.ImageType;
                FilePos = src.FilePos;
                ImageWidth = src.ImageWidth;
                ImageHeight = src.ImageHeight;
                src.Area.CopyTo(Area, 0);
                SubCashName = src.SubCashName;
            }

            /// <summary>
            /// Field order and types must match Write exactly: Int32, Int64, Int32, Int32, eight
            /// doubles and a length-prefixed string, which is 84 bytes plus the string.
            /// </summary>
            public void Read(BinaryReader br)
            {
                ImageType = br.ReadInt32();
                FilePos = br.ReadInt64();
                ImageWidth = br.ReadInt32();
                ImageHeight = br.ReadInt32();
                for (int i = 0; i < 8; i++)
                    Area[i] = br.ReadDouble();
                SubCashName = br.ReadString();
            }
            /// <summary>
            /// BinaryWriter writes the string as a 7-bit encoded length followed by UTF-8 bytes, so
            /// an empty name takes one byte and photo.tif takes ten.
            /// </summary>
            public void Write(BinaryWriter bw)
            {
                bw.Write(ImageType);
                bw.Write(FilePos);
                bw.Write(ImageWidth);
                bw.Write(ImageHeight);
                for (int i = 0; i < 8; i++)
                    bw.Write(Area[i]);
                bw.Write(SubCashName);
            }
        }

        /// <summary>
        /// Loads the header and the record table once, sorts the records into m_meshes and
        /// m_cashes, and returns the number of mesh tiles, or -1 when the .gic is missing. It must
        /// run before GetMeshInfo(int, TileImageInfo), which indexes m_meshes. Versions 3 and above
        /// also build m_trans.
        /// </summary>
        public int MeshCount
        {
            get
            {
                string cashFile = m_imageFile + ctCashExt;
                if (!System.IO.File.Exists(cashFile))
                    return -1;

                if (m_cashes == null)
                {
                    BinaryReader br = null;
                    br = new BinaryReader(new FileStream(cashFile, FileMode.Open, FileAccess.Read));
                    m_cashes = new ArrayList();
                    m_meshes = new ArrayList();
                    Int32 ver = br.ReadInt32();
                    // For versions below 2 only the version itself is consumed, so the record
                    // count is read straight after it.
                    if (ver >= 3)
                    {
                        m_mapCoord = br.ReadInt32();
                        m_mapUnit  = br.ReadInt32();
                        m_mapArea = new double[8];
                        for (int i = 0; i < m_mapArea.Length; i++)
                            m_mapArea[i] = br.ReadDouble();
                        m_trans = new TransCnv(0, 0, 1, 1,
                                                m_mapArea[6], m_mapArea[7], m_mapArea[4], m_mapArea[5], 
                                                m_mapArea[2], m_mapArea[3], m_mapArea[0], m_mapArea[1]);
                    }
                    else if (ver == 2)
                    {
                        m_mapCoord = br.ReadInt32();
                        m_mapUnit = br.ReadInt32();
                        m_mapArea = new double[8];
                        for (int i = 0; i < m_mapArea.Length; i++)
                            m_mapArea[i] = br.ReadDouble();
                        m_trans = null;
                    }
                    else
                    {
                        GeoCoord tokyo = GeoCoords.TokyoDatum;
                        tokyo.Unit = Units.Second;
                        m_mapCoord = tokyo.ToOldVerCoord();
                        m_mapUnit = tokyo.ToOldVerUnit();
                        m_mapArea = null;
                    }

                    // maxItem records follow the header back to back; each one is sorted into a
                    // list by its ImageType.
                    int maxItem = br.ReadInt32();
                    for (int i = 0; i < maxItem; i++)
                    {
                        TileImageInfo tii = new TileImageInfo();
                        tii.Read(br);
                        if (tii.ImageType == 0)
                            m_meshes.Add(tii);
                        else
                            m_cashes.Add(tii);
                    }
                    br.Close();
                }
                return m_meshes.Count;
            }
        }

        /// <summary>
        /// Returns the encoded bytes (JPEG or PNG) of mesh tile index and copies its record into
        /// info. MeshCount must have been called so that m_meshes is loaded, and index must lie in
        /// 0..MeshCount-1. The .gic is opened again on every call.
        /// </summary>
        public byte[] GetMeshInfo(int index, TileImageInfo info)
        {
            info.Copy((TileImageInfo)m_meshes[index]);

            string cashFile = m_imageFile + ctCashExt;
            BinaryReader br = new BinaryReader(new FileStream(cashFile, FileMode.Open, FileAccess.Read));
            br.BaseStream.Seek(info.FilePos, SeekOrigin.Begin);
            // The blob starts with its Int64 byte count, and the cast to int caps one blob at
            // int.MaxValue bytes.
            Int64 dataSize = br.ReadInt64();
            Byte[] data = br.ReadBytes((int)dataSize);
            br.Close();
            return data;
        }

        /// <summary>
        /// Callback that receives a decoded image and its eight corner values as x,y pairs; the
        /// image is disposed as soon as the callback returns, so a receiver must copy anything it
        /// keeps.
        /// </summary>
        public delegate void DrawTileImageEvent(Image image, double[] area);
        /// <summary>
        /// Draws with no coordinate transformation.
        /// </summary>
        public int DrawImages(double xs, double ys, double xe, double ye, int width, DrawTileImageEvent OnDrawTileImage)
        {
            return this.DrawImages(xs, ys, xe, ye, width, OnDrawTileImage, null);
        }

        /// <summary>
        /// Passes the tiles or the level image covering xs..xe, ys..ye at the requested pixel width
        /// to OnDrawTileImage. If only an index.csv folder exists, it first builds the .gic from
        /// it. Returns -1 when there is no .gic and 0 otherwise, even when nothing is drawn. The
        /// reader stays open to the end because every image is fetched from it by offset.
        /// </summary>
        public int DrawImages(double xs, double ys, double xe, double ye, int width, DrawTileImageEvent OnDrawTileImage, GeoTransrator tr)
        {
            // The view corners go through tr.Invert before the box tests, while tile areas go
            // through tr.Convert only just before each callback, so the tests compare against
            // areas that have not been converted.
            if(tr != null)
            {
                tr.Invert(ref xs, ref ys);
                tr.Invert(ref xe, ref ye);
            }

            // Checked after the inversion, so tr must keep the corners in ascending order; debug
            // builds only.
            System.Diagnostics.Debug.Assert(xs <= xe);
            System.Diagnostics.Debug.Assert(ys <= ye);

            // get folder name
            string path  = System.IO.Path.GetDirectoryName(m_imageFile);
            string fname = System.IO.Path.GetFileNameWithoutExtension(m_imageFile);
            string name  = path + "\\" + fname;
            string cashFile = m_imageFile + ctCashExt;

            // A folder named after the image without its extension, with no .gic beside it, is
            // converted here; the conversion deletes the folder.
            if (System.IO.Directory.Exists(name) && !System.IO.File.Exists(cashFile))
                CreateCashFileFromOldCashFolder(cashFile, name);

            if (!System.IO.File.Exists(cashFile))
                return -1;
            
            // get cash data
            BinaryReader br = null;
            br = new BinaryReader(new FileStream(cashFile, FileMode.Open, FileAccess.Read));
            // Records are kept on the instance after the first load; on later calls the reader is
            // used only to fetch image bytes.
            if (m_cashes == null)
            {
                m_cashes = new ArrayList();
                m_meshes = new ArrayList();
                Int32 ver = br.ReadInt32();
                // Version 3 and above keep areas in the unit square and need m_trans; version 2
                // areas are in map units already, so m_trans is cleared; other versions get
                // Tokyo-datum defaults and no area.
                if (ver >= 3)
                {
                    m_mapCoord = br.ReadInt32();
                    m_mapUnit = br.ReadInt32();
                    m_mapArea = new double[8];
                    for (int i = 0; i < m_mapArea.Length; i++)
                        m_mapArea[i] = br.ReadDouble();
                    m_trans = new TransCnv(0, 0, 1, 1,
                                            m_mapArea[6], m_mapArea[7], m_mapArea[4], m_mapArea[5],
                                            m_mapArea[2], m_mapArea[3], m_mapArea[0], m_mapArea[1]);
                }
                else if (ver == 2)
                {
                    m_mapCoord = br.ReadInt32();
                    m_mapUnit = br.ReadInt32();
                    m_mapArea = new double[8];
                    for (int i = 0; i < m_mapArea.Length; i++)
                        m_mapArea[i] = br.ReadDouble();
                    m_trans = null;
                }
                else
                {
                    GeoCoord tokyo = GeoCoords.TokyoDatum;
                    tokyo.Unit = Units.Second;
                    m_mapCoord = tokyo.ToOldVerCoord();
                    m_mapUnit = tokyo.ToOldVerUnit();
                    m_mapArea = null;
                }
                
                // The record count follows the header; each record is sorted by ImageType into
                // tiles or levels.
                int maxItem = br.ReadInt32();
                for (int i = 0; i < maxItem; i++)
                {
                    TileImageInfo tii = new TileImageInfo();
                    tii.Read(br);
                    if(tii.ImageType == 0)
                        m_meshes.Add(tii);
                    else
                        m_cashes.Add(tii);
                }
            }

            // compare with request
            TileImageInfo sii = null;
            int index_tan = -1;
            int index = -1;

            for (int i = 0; i < m_cashes.Count; i++)
            {
                TileImageInfo tii = (TileImageInfo)m_cashes[i];

                int difference = System.Math.Abs(width - tii.ImageWidth);
                if (sii == null || (difference < index_tan && width - tii.ImageWidth < 0 ))
                {
                    sii = tii;
                    index_tan = difference;
                    index = i;
                }
            }

            // get draw object
            if (index == 0)
            {
                foreach (TileImageInfo item in m_meshes)
                {
                    TileImageInfo tii = (TileImageInfo)item;
                    double[] Area = new double[8];
                    // With m_trans, the stored unit-square corners are converted to map units
                    // before the overlap test; without it they are already in map units and are
                    // only copied.
                    if (m_trans != null)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            m_trans.Cnv(tii.Area[2 * i], tii.Area[2 * i + 1], ref Area[2 * i], ref Area[2 * i + 1]);
                        }
                        double xmin = Area[0];
                        double ymin = Area[1];
                        double xmax = xmin;
                        double ymax = ymin;
                        for (int i = 1; i < 4; i++)
                        {
                            xmin = Math.Min(xmin, Area[2 * i + 0]);
                            ymin = Math.Min(ymin, Area[2 * i + 1]);
                            xmax = Math.Max(xmax, Area[2 * i + 0]);
                            ymax = Math.Max(ymax, Area[2 * i + 1]);
                        }

                        // A tile is skipped only when its box lies wholly outside the view, so
                        // tiles touching an edge are drawn.
                        if (xmax < xs || xmin > xe || ymax < ys || ymin > ye)
                            continue;
                    }
                    else
                    {
                        double xmin = tii.Area[0];
                        double ymin = tii.Area[1];
                        double xmax = xmin;
                        double ymax = ymin;
                        for (int i = 1; i < 4; i++)
                        {
                            xmin = Math.Min(xmin, tii.Area[2 * i + 0]);
                            ymin = Math.Min(ymin, tii.Area[2 * i + 1]);
                            xmax = Math.Max(xmax, tii.Area[2 * i + 0]);
                            ymax = Math.Max(ymax, tii.Area[2 * i + 1]);
                        }

                        if (xmax < xs || xmin > xe || ymax < ys || ymin > ye)
                            continue;
                        for (int i = 0; i < tii.Area.Length; i++)
                            Area[i] = tii.Area[i];
                    }

                    if (OnDrawTileImage != null)
                    {
                        // A tile whose bytes cannot be read or decoded comes back as null and is
                        // skipped without notice.
                        Image img = getImageFromStream(br, tii.FilePos);
                        if (img != null)
                        {
                            // tr.Convert receives the point count, 4, together with the array,
                            // which holds the converted corners after the call.
                            if (tr != null) tr.Convert(Area.Length / 2, Area);
                            OnDrawTileImage(img, Area);
                            img.Dispose();
                        }
                    }
                }
            }
            else
            {
                // Looked up in m_imageFile's folder. The level's JPEG was deleted after its
                // sub-cache was built, so only subCash plus .gic has to exist.
                string subCash = System.IO.Path.GetDirectoryName(m_imageFile) + "\\" + sii.SubCashName;
                if ( System.IO.File.Exists(subCash + ctCashExt) )
                {
                    // The view corners were passed through tr.Invert above and the nested call
                    // applies tr.Invert again, so they are passed through tr.Convert here first.
                    double ex_xs = xs;
                    double ex_ys = ys;
                    double ex_xe = xe;
                    double ex_ye = ye;
                    if (tr != null)
                    {
                        tr.Convert(ref ex_xs, ref ex_ys);
                        tr.Convert(ref ex_xe, ref ex_ye);
                    }
                    // The nested instance finds its own .gic from the level's file name and
                    // chooses among its own levels using the same width.
                    GeoBigImage sbi = new GeoBigImage(subCash);
                    sbi.DrawImages(ex_xs, ex_ys, ex_xe, ex_ye, width, OnDrawTileImage, tr);
                }
                else 
                {
                    if (OnDrawTileImage != null)
                    {
                        Image img = getImageFromStream(br, sii.FilePos);
                        if (img != null)
                        {
                            if (m_trans != null)
                            {
                                // A new array receives the converted corners, so sii.Area stays in
                                // unit-square form for later calls.
                                double[] area = new double[8];
                                for (int i = 0; i < 4; i++)
                                    m_trans.Cnv(sii.Area[2 * i], sii.Area[2 * i + 1], ref area[2 * i], ref area[2 * i + 1]);
                                if (tr != null) tr.Convert(area.Length / 2, area);
                                OnDrawTileImage(img, area);
                            }
                            else
                            {
                                // Cloned so that tr.Convert does not change the cached record,
                                // which is reused on the next call.
                                double[] area = (double[])sii.Area.Clone();
                                if (tr != null) tr.Convert(sii.Area.Length / 2, area);
                                OnDrawTileImage(img, area);
                            }
                            img.Dispose();
                        }
                    }
                }
            }

            // Closed only after the last callback, because every image in this call was read
            // through this reader.
            br.Close();

            return 0;
        }

        /// <summary>
        /// Appends every mesh-tile record of the .gic to tiles without clearing the list. For
        /// version 3 and above the areas are first converted to map units. Returns 0, or -1 when no
        /// cache exists. Whole-image level records are read but dropped. The header fields and
        /// m_trans are refreshed on every call, while m_meshes and m_cashes are left as they are.
        /// </summary>
        public int GetMeshInfo(System.Collections.ArrayList tiles)
        {
            // get folder name
            string path  = System.IO.Path.GetDirectoryName(m_imageFile);
            string fname = System.IO.Path.GetFileNameWithoutExtension(m_imageFile);
            string name  = path + "\\" + fname;

            // Accepts m_imageFile either as the image path or as the .gic path itself.
            string cashFile = m_imageFile.EndsWith(ctCashExt) ? m_imageFile : m_imageFile + ctCashExt;

            if (System.IO.Directory.Exists(name) && !System.IO.File.Exists(cashFile))
                CreateCashFileFromOldCashFolder(cashFile, name);

            if (!System.IO.File.Exists(cashFile))
                return -1;
            
            // get cash data
            BinaryReader br = null;
            br = new BinaryReader(new FileStream(cashFile, FileMode.Open, FileAccess.Read));
            if (br != null)
            {
                Int32 ver = br.ReadInt32();
                if (ver >= 3)
                {
                    m_mapCoord = br.ReadInt32();
                    m_mapUnit = br.ReadInt32();
                    m_mapArea = new double[8];
                    for (int i = 0; i < m_mapArea.Length; i++)
                        m_mapArea[i] = br.ReadDouble();
                    m_trans = new TransCnv(0, 0, 1, 1,
                                            m_mapArea[6], m_mapArea[7], m_mapArea[4], m_mapArea[5],
                                            m_mapArea[2], m_mapArea[3], m_mapArea[0], m_mapArea[1]);
                }
                else if (ver == 2)
                {
                    m_mapCoord = br.ReadInt32();
                    m_mapUnit = br.ReadInt32();
                    m_mapArea = new double[8];
                    for (int i = 0; i < m_mapArea.Length; i++)
                        m_mapArea[i] = br.ReadDouble();
                    m_trans = null;
                }
                else
                {
                    GeoCoord tokyo = GeoCoords.TokyoDatum;
                    tokyo.Unit = Units.Second;
                    m_mapCoord = tokyo.ToOldVerCoord();
                    m_mapUnit = tokyo.ToOldVerUnit();
                    m_mapArea = null;
                }
                
                int maxItem = br.ReadInt32();
                for (int i = 0; i < maxItem; i++)
                {
                    TileImageInfo tii = new TileImageInfo();
                    tii.Read(br);
                    if (tii.ImageType == 0)
                    {
                        // Cnv with a count converts the four corners inside the array, so the
                        // records added carry map coordinates instead of the stored unit-square
                        // values.
                        if (m_trans != null)
                            m_trans.Cnv(tii.Area.Length / 2, tii.Area);
                        tiles.Add(tii);
                    }
                }
            }
            br.Close();

            return 0;
        }

        /// <summary>
        /// Reads the blob at pos (an Int64 length, then the encoded bytes) and returns a copy drawn
        /// onto a new Bitmap, so the result no longer depends on the MemoryStream that a
        /// stream-backed GDI+ bitmap needs open for its whole life. Any failure, such as a bad
        /// offset or bytes that cannot be decoded, disposes whatever was created and returns null.
        /// The caller owns the result and must dispose it.
        /// </summary>
        private Bitmap getImageFromStream(BinaryReader br, long pos)
        {
            MemoryStream ms = null;
            Graphics g = null;
            Bitmap bmp = null;
            Bitmap img = null;
            try
            {
                br.BaseStream.Seek(pos, SeekOrigin.Begin);
                Int64 itemsize = br.ReadInt64();
                ms = new MemoryStream(br.ReadBytes((int)itemsize));
                bmp = new Bitmap(ms, true);

                // new Bitmap(width, height) uses the default 32-bit ARGB format, so indexed and
                // 1-bit tiles come back as full-colour copies.
                img = new Bitmap(bmp.Width, bmp.Height);
                g = Graphics.FromImage((Image)img);
                g.DrawImage(bmp, 0, 0, bmp.Width, bmp.Height);
                g.Dispose();
                bmp.Dispose();
                ms.Dispose(); ms = null;

                return img;
            }
            catch
            {
                if(ms != null) ms.Dispose();
                if(g  != null) g.Dispose();
                if(bmp != null) bmp.Dispose();
                if (img != null) img.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Reads a blob with an Int32 length prefix, unlike the Int64 prefixes in the .gic, from
        /// the file m_imageFile plus .csh at byte offset pos. It returns the blob as a new Bitmap
        /// that no longer needs the stream. The file is opened on every call and exceptions
        /// propagate to the caller.
        /// </summary>
        public System.Drawing.Image GetHitImage(int pos)
        {
            BinaryReader br = new BinaryReader(new FileStream(m_imageFile + ".csh", FileMode.Open, FileAccess.Read));
            br.BaseStream.Seek(pos, SeekOrigin.Begin);
            Int32 size = br.ReadInt32();
            MemoryStream ms = new MemoryStream(br.ReadBytes(size));
            br.Close();
            Image src = Image.FromStream(ms);
            Bitmap bm = new Bitmap(src);
            src.Dispose();
            ms.Close();
            ms.Dispose();

            return bm;
        }

        #region DOTNET Routine

        /// <summary>
        /// Builds the folder form of the cache: cashPath\&lt;name&gt; receives index.csv, the
        /// quarter-size JPEG levels and the mesh tiles, and the source image is listed in row 0 but
        /// not copied. Returns 0, or -1 when the file is missing or cannot be loaded and is not a
        /// .tif; a .tif that GDI+ cannot load goes to PrepareImagesOfLargeTiff, which writes a .gic
        /// instead.
        /// </summary>
        private int PrepareImagesOLD(string fileName, string cashPath, double[] points, int mapCoord, int mapUnit, double[] bounds)
        {
            if (!System.IO.File.Exists(fileName))
                return -1;

            m_imageFile = fileName;
            if (cashPath == null || cashPath == "")
                cashPath = System.IO.Path.GetDirectoryName(fileName);

            string path  = cashPath;
            string fname = System.IO.Path.GetFileNameWithoutExtension(m_imageFile);
            string fext  = System.IO.Path.GetExtension(m_imageFile);
            string name  = path + "\\" + fname;

            if (!System.IO.Directory.Exists(name))
                System.IO.Directory.CreateDirectory(name);
            
            System.Drawing.Bitmap img = null;
            try
            {
                img = (Bitmap)System.Drawing.Image.FromFile(m_imageFile);
            }
            catch
            {
                if (System.IO.Path.GetExtension(fileName).ToLower() == ".tif")
                    return PrepareImagesOfLargeTiff(fileName, cashPath, points, mapCoord, mapUnit, bounds);
                else
                    return -1;
            }
            // Row 0 describes the source image under its own file name; GetDrawFiles treats row 0
            // as the full-resolution image that is served by mesh tiles.
            System.IO.StreamWriter sw = new System.IO.StreamWriter(name + "\\index.csv", false, GIS.Localizer.CurrentEncoding);
            
            // Write original image parameter
            string format_lvorg = "{0:F},{1:F},{2:F},{3:F},{4:F},{5:F},{6:F},{7:F},{8},{9},{10}";
            object[] parm_lvorg = 
            { 
                points[0], points[1], points[2], points[3], 
                points[4], points[5], points[6], points[7], 
                img.Width, img.Height, fname + fext 
            };
            string origin = String.Format(format_lvorg, parm_lvorg);
            sw.WriteLine(origin);

            // Write scaled down images parameter
            int width  = img.Width  / 4;
            int height = img.Height / 4;
            int level  = 1;
            while(true)
            {
                string nm = fname + "LV" + level.ToString() + ".jpg";
                // The level is scaled from the previous level, not from the source, so every step
                // shrinks the last image by four.
                System.Drawing.Bitmap img2 = (Bitmap)img.GetThumbnailImage(width, height, null, IntPtr.Zero);
                img2.Save(name + "\\" + nm, System.Drawing.Imaging.ImageFormat.Jpeg);

                // If File size is more than 100KB, make a cache file into this folder
                System.IO.FileInfo fi = new System.IO.FileInfo(name + "\\" + nm);
                // A level JPEG larger than 100,000 bytes also gets its own .gic beside it through
                // PrepareImages, built with the same corners and bounds.
                if (fi.Length > 100*1000)
                {
                    GeoBigImage sbi = new GeoBigImage(name + "\\" + nm);
                    sbi.PrepareImages(name + "\\" + nm, null, points, mapCoord, mapUnit, bounds);
                }

                // Output scaled down image's parameter
                string format_lv = "{0:F},{1:F},{2:F},{3:F},{4:F},{5:F},{6:F},{7:F},{8},{9},{10}";
                object[] parm_lv = 
                { 
                    points[0], points[1], points[2], points[3], 
                    points[4], points[5], points[6], points[7], 
                    width, height, nm
                };
                string parm = String.Format(format_lv, parm_lv);
                sw.WriteLine(parm);

                // The previous level is disposed once the next one exists, and img holds the
                // newest level for the next pass.
                img.Dispose();
                img = img2;
                
                if(width <= m_meshPix && height <= m_meshPix)
                    break;

                width  /= 4;
                height /= 4;
                level  += 1;
            }
            img.Dispose();

            // The source is loaded again because the pyramid loop disposed it, and the mesh tiles
            // are cut at full resolution.
            img = (Bitmap)System.Drawing.Image.FromFile(m_imageFile);
            this.CreateMeshImages(img, points, bounds, name, sw);

            sw.Flush();
            sw.Close();

            img.Dispose();

            return 0;
        }

        /// <summary>
        /// Writes a version 2 .gic. The steps match PrepareImages, but the level records carry the
        /// given corner values, and the mesh tiles' unit-square corners are converted to map units
        /// through trV2 before writing. The map fields are updated at the end; m_trans is not set.
        /// </summary>
        public int PrepareImagesV2(string fileName, string cashPath, double[] points, int mapCoord, int mapUnit, double[] bounds)
        {
            if (!System.IO.File.Exists(fileName))
                return -1;

            m_imageFile = fileName;
            if (cashPath == null || cashPath == "")
                cashPath = System.IO.Path.GetDirectoryName(fileName);

            string path  = cashPath;
            string fname = System.IO.Path.GetFileNameWithoutExtension(m_imageFile);
            string fext  = System.IO.Path.GetExtension(m_imageFile);
            // The cache goes into cashPath under the full file name plus .gic. The image bytes are
            // first gathered in a .xxd temporary file, because the record table, whose size is
            // known only at the end, must come before them.
            string cashfile = cashPath + "\\" + System.IO.Path.GetFileName(m_imageFile) + ctCashExt;
            string tmpFile = cashPath + "\\" + System.IO.Path.GetFileName(m_imageFile) + ".xxd";

            System.Drawing.Bitmap img = null;
            try
            {
                img = (Bitmap)System.Drawing.Image.FromFile(m_imageFile);
            }
            catch
            {
                if (System.IO.Path.GetExtension(fileName).ToLower() == ".tif")
                    return PrepareImagesOfLargeTiff(fileName, cashPath, points, mapCoord, mapUnit, bounds);
                else
                    return -1;
            }
            
            System.Collections.ArrayList infos = new System.Collections.ArrayList();

            BinaryWriter bw = new BinaryWriter(new FileStream(tmpFile, FileMode.Create, FileAccess.Write));

            // Record 0 describes the source image by name only; its FilePos stays 0 and none of
            // its bytes are stored.
            TileImageInfo info = new TileImageInfo();
            info.ImageType = 1;
            info.ImageWidth = img.Width;
            info.ImageHeight = img.Height;
            for (int i = 0; i < 8; i++)
                info.Area[i] = points[i];
            info.FilePos = 0;
            info.SubCashName = fname + fext;
            infos.Add(info);

            // Write scaled down images parameter
            int width  = img.Width  / 4;
            int height = img.Height / 4;
            int level  = 1;
            while(true)
            {
                string nm = fname + "LV" + level.ToString() + ".jpg";
                System.Drawing.Bitmap img2 = (Bitmap)img.GetThumbnailImage(width, height, null, IntPtr.Zero);

                info = new TileImageInfo();
                info.ImageType = 1;
                info.ImageWidth = width;
                info.ImageHeight = height;
                for (int i = 0; i < 8; i++)
                    info.Area[i] = points[i];
                info.FilePos = 0;
                info.SubCashName = "";
                // The level is saved to disk only to measure its encoded size; the file is deleted
                // after the size test, and after a sub-cache has been built from it when one is
                // made.
                img2.Save(cashPath + "\\" + nm, System.Drawing.Imaging.ImageFormat.Jpeg);

                // If File size is more than 100KB, make a cache file into this folder
                System.IO.FileInfo fi = new System.IO.FileInfo(cashPath + "\\" + nm);
                if (fi.Length > 100 * 1000)
                {
                    GeoBigImage sbi = new GeoBigImage(cashPath + "\\" + nm);
                    sbi.PrepareImages(cashPath + "\\" + nm, null, points, mapCoord, mapUnit, bounds);
                    info.SubCashName = nm;
                }
                System.IO.File.Delete(cashPath + "\\" + nm);

                // Output scaled down image's parameter
                if (info.SubCashName == "")
                {
                    // Offsets here count from the start of the temporary file; they are shifted by
                    // the table size when the final file is put together.
                    info.FilePos = bw.BaseStream.Position;
                    MemoryStream ms = new MemoryStream();
                    img2.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                    bw.Write(ms.Length);
                    bw.Write(ms.GetBuffer(), 0, (int)ms.Length);
                    ms.Dispose();
                }
                else
                {
                    info.FilePos = 0;
                }
                infos.Add(info);

                img.Dispose();
                img = img2;
                
                if(width <= m_meshPix && height <= m_meshPix)
                    break;

                width  /= 4;
                height /= 4;
                level  += 1;
            }
            img.Dispose();

            img = (Bitmap)System.Drawing.Image.FromFile(m_imageFile);
            // Appends a record to infos and the encoded bytes to bw for each kept tile, so the
            // tiles follow the levels in both the table and the data.
            this.CreateMeshImages(img, points, bounds, cashPath, infos, bw);
            img.Dispose();
            // The mesh areas come out of CreateMeshImages in the unit square; trV2 maps them onto
            // the corners, so this version 2 file stores map units that readers use as they are.
            TransCnv trV2 = new TransCnv(0, 0, 1, 1,
                                    points[6], points[7], points[4], points[5],
                                    points[2], points[3], points[0], points[1]);
            foreach (TileImageInfo itm in infos)
                if (itm.ImageType == 0) trV2.Cnv(itm.Area.Length / 2, itm.Area);

            bw.Close();

            // last prepare
            bw = new BinaryWriter(new FileStream(cashfile, FileMode.Create, FileAccess.Write));
            // Version 2: readers use the stored areas directly and set m_trans to null.
            Int32 ver = 2; // version
            bw.Write(ver);
            bw.Write(mapCoord);
            bw.Write(mapUnit);
            foreach (double var in points)
            {
                double d = var;
                bw.Write(d);
            }
            bw.Write(infos.Count);
            foreach (object var in infos)
            {
                TileImageInfo itm = (TileImageInfo)var;
                itm.Write(bw);
            }

            // pos is the end of the table, where the temporary data will start; the rewrite below
            // shifts every FilePos by it while each record keeps its size.
            long pos = bw.BaseStream.Position;

            bw.Seek(0, SeekOrigin.Begin);
            bw.Write(ver);
            bw.Write(mapCoord);
            bw.Write(mapUnit);
            foreach (double var in points)
            {
                double d = var;
                bw.Write(d);
            }
            bw.Write(infos.Count);
            foreach (object var in infos)
            {
                TileImageInfo itm = (TileImageInfo)var;
                itm.FilePos += pos;
                itm.Write(bw);
            }

            // Copies the temporary blobs after the table in 1024-byte chunks: 2500 bytes go as
            // 1024, 1024 and a final 452.
            BinaryReader br = new BinaryReader(new FileStream(tmpFile, FileMode.Open, FileAccess.Read));
            int size = 1024;
            long lefts = br.BaseStream.Length;
            while(lefts > size)
            {
                bw.Write(br.ReadBytes(size));
                lefts -= size;
            }
            bw.Write(br.ReadBytes((int)lefts));
            br.Close();
            bw.Close();

            System.IO.File.Delete(tmpFile);

            // The instance now matches the new header without reading the file back.
            m_mapCoord = mapCoord;
            m_mapUnit  = mapUnit;
            m_mapArea = new double[8];
            for (int i = 0; i < m_mapArea.Length; i++) m_mapArea[i] = points[i];

            return 0;
        }

        #endregion

        #region DOTNET Method

        /// <summary>
        /// Builds the main version 3 .gic for fileName in cashPath, or in the image's folder when
        /// cashPath is null or empty, and returns 0; it returns -1 when the file is missing, or
        /// cannot be loaded and is not a .tif. The table lists the source image, one record per
        /// quarter-size level, then the mesh tiles, all with unit-square areas. points must hold
        /// exactly eight values, because all of them go into the header and readers read eight.
        /// </summary>
        public int PrepareImages(string fileName, string cashPath, double[] points, int mapCoord, int mapUnit, double[] bounds)
        {
            if (!System.IO.File.Exists(fileName))
                return -1;

            m_imageFile = fileName;
            if (cashPath == null || cashPath == "")
            {
                cashPath = System.IO.Path.GetDirectoryName(fileName);
            }

            string path  = cashPath;
            string fname = System.IO.Path.GetFileNameWithoutExtension(m_imageFile);
            string fext  = System.IO.Path.GetExtension(m_imageFile);
            string cashfile = cashPath + "\\" + System.IO.Path.GetFileName(m_imageFile) + ctCashExt;
            string tmpFile = cashPath + "\\" + System.IO.Path.GetFileName(m_imageFile) + ".xxd";

            System.Drawing.Bitmap img = null;
            try
            {
                img = (Bitmap)System.Drawing.Image.FromFile(m_imageFile);
            }
            catch
            {
                // Some TIFF files cannot be loaded by GDI+; they take the native reader and
                // band-image path instead.
                if (System.IO.Path.GetExtension(fileName).ToLower() == ".tif")
                    return PrepareImagesOfLargeTiff(fileName, cashPath, points, mapCoord, mapUnit, bounds);
                else
                    return -1;
            }
            
            System.Collections.ArrayList infos = new System.Collections.ArrayList();

            BinaryWriter bw = new BinaryWriter(new FileStream(tmpFile, FileMode.Create, FileAccess.Write));

            TileImageInfo info = new TileImageInfo();
            info.ImageType = 1;
            info.ImageWidth = img.Width;
            info.ImageHeight = img.Height;
            // Unit-square corners listed in the same pair order as points: (0,1), (1,1), (1,0),
            // (0,0); the same set is used for every level record.
            info.Area[0] = 0.0;
            info.Area[1] = 1.0;
            info.Area[2] = 1.0;
            info.Area[3] = 1.0;
            info.Area[4] = 1.0;
            info.Area[5] = 0.0;
            info.Area[6] = 0.0;
            info.Area[7] = 0.0;
            info.FilePos = 0;
            info.SubCashName = fname + fext;
            infos.Add(info);

            // Write scaled down images parameter
            int width  = img.Width  / 4;
            int height = img.Height / 4;
            int level  = 1;
            while(true)
            {
                string nm = fname + "LV" + level.ToString() + ".jpg";
                System.Drawing.Bitmap img2 = (Bitmap)img.GetThumbnailImage(width, height, null, IntPtr.Zero);

                info = new TileImageInfo();
                info.ImageType = 1;
                info.ImageWidth = width;
                info.ImageHeight = height;
                info.Area[0] = 0.0;
                info.Area[1] = 1.0;
                info.Area[2] = 1.0;
                info.Area[3] = 1.0;
                info.Area[4] = 1.0;
                info.Area[5] = 0.0;
                info.Area[6] = 0.0;
                info.Area[7] = 0.0;
                info.FilePos = 0;
                info.SubCashName = "";
                img2.Save(cashPath + "\\" + nm, System.Drawing.Imaging.ImageFormat.Jpeg);

                // If File size is more than 100KB, Prepare cache file in this folder
                System.IO.FileInfo fi = new System.IO.FileInfo(cashPath + "\\" + nm);
                // Above 100,000 bytes the level becomes a cache of its own: a recursive
                // PrepareImages writes <level>.jpg.gic in the same folder, and this record keeps
                // only the name, with FilePos 0.
                if (fi.Length > 100 * 1000)
                {
                    GeoBigImage sbi = new GeoBigImage(cashPath + "\\" + nm);
                    // A null cashPath makes the nested call use the level file's folder, which is
                    // this cashPath.
                    sbi.PrepareImages(cashPath + "\\" + nm, null, points, mapCoord, mapUnit, bounds);
                    info.SubCashName = nm;
                    info.FilePos = 0;
                }
                else
                {
                    // Seek(0, Current) returns the current position, which is the offset in the
                    // temporary file where this level's length prefix starts.
                    info.FilePos = bw.BaseStream.Seek(0, SeekOrigin.Current);
                    MemoryStream test = new MemoryStream();
                    img2.Save(test, System.Drawing.Imaging.ImageFormat.Jpeg);
                    bw.Write(test.Length);
                    bw.Write(test.GetBuffer(), 0, (int)test.Length);
                    test.Dispose();

                }
                // The level file is deleted in both cases; a sub-cache keeps only its .gic.
                System.IO.File.Delete(cashPath + "\\" + nm);
                
                infos.Add(info);
                // img2 becomes the source of the next level, so each level is scaled from the one
                // before it.
                img.Dispose();
                img = img2;
                
                if(width <= m_meshPix && height <= m_meshPix)
                    break;

                width  /= 4;
                height /= 4;
                level  += 1;
            }
            img.Dispose();

            // The full-resolution image is loaded again for tiling because the pyramid loop
            // disposed it.
            img = (Bitmap)System.Drawing.Image.FromFile(m_imageFile);
            // Mesh records and their bytes are added after the level records, so the table lists
            // the source, the levels, then the tiles.
            this.CreateMeshImages(img, points, bounds, cashPath, infos, bw);
            img.Dispose();

            bw.Close();

            // last prepare
            bw = new BinaryWriter(new FileStream(cashfile, FileMode.Create, FileAccess.Write));
            // Version 3: readers build m_trans from these header corners to place the unit-square
            // areas.
            Int32 ver = 3; // version
            bw.Write(ver);
            bw.Write(mapCoord);
            bw.Write(mapUnit);
            foreach (double var in points)
            {
                double d = var;
                bw.Write(d);
            }
            bw.Write(infos.Count);
            foreach (object var in infos)
            {
                TileImageInfo itm = (TileImageInfo)var;
                itm.Write(bw);
            }
            // The table is written once to learn its length, then rewritten from offset 0 with
            // every FilePos shifted by that length; both passes have equal size because only the
            // fixed-size Int64 FilePos changes. Example: an 80-byte header, record 0 named
            // photo.tif (94 bytes) and two unnamed records (85 bytes each) give pos = 344, so a
            // blob at temporary offset 0 ends up at 344.
            long pos = bw.BaseStream.Position;
            bw.Seek(0, SeekOrigin.Begin);
            bw.Write(ver);
            bw.Write(mapCoord);
            bw.Write(mapUnit);
            foreach (double var in points)
            {
                double d = var;
                bw.Write(d);
            }
            bw.Write(infos.Count);
            foreach (object var in infos)
            {
                TileImageInfo itm = (TileImageInfo)var;
                itm.FilePos += pos;
                itm.Write(bw);
            }

            // lefts > size is a strict test, so exactly 2048 bytes go as one 1024 chunk plus a
            // final read of 1024.
            BinaryReader br = new BinaryReader(new FileStream(tmpFile, FileMode.Open, FileAccess.Read));
            int size = 1024;
            long lefts = br.BaseStream.Length;
            while(lefts > size)
            {
                bw.Write(br.ReadBytes(size));
                lefts -= size;
            }
            bw.Write(br.ReadBytes((int)lefts));
            br.Close();
            bw.Close();

            // The temporary file is removed only after the final file has been closed.
            System.IO.File.Delete(tmpFile);

            m_mapCoord = mapCoord;
            m_mapUnit  = mapUnit;
            m_mapArea = new double[8];
            for (int i = 0; i < m_mapArea.Length; i++) m_mapArea[i] = points[i];
            // m_trans is rebuilt here so the instance can place the new file's unit-square areas
            // without reading the header again; m_cashes and m_meshes are left as they were.
            m_trans = new TransCnv(0, 0, 1, 1,
                                    points[6], points[7], points[4], points[5], 
                                    points[2], points[3], points[0], points[1]);

            return 0;
        }

        /// <summary>
        /// Writes the full image's mesh tiles as Mesh&lt;column&gt;_&lt;row&gt; files into dstPath
        /// and one mesh row per tile into writer: the four corners in map units, the tile width and
        /// height, and the file name. A tile is kept when bounds is null or any of its corners is
        /// reported inside bounds. Tiles are PNG when the source palette has two entries and JPEG
        /// otherwise.
        /// </summary>
        private bool CreateMeshImages(System.Drawing.Bitmap img, double[] points, double[] bounds, string dstPath, System.IO.StreamWriter writer)
        {
            // Maps the whole image's pixel space onto the corners divided by 1000; the converted
            // values are multiplied by 1000 before use, so the output is in the same units as
            // points.
            TransCnv tr = new TransCnv(0, 0, img.Width, img.Height, 
                                        points[6]/1000, points[7]/1000, points[4]/1000, points[5]/1000, 
                                        points[2]/1000, points[3]/1000, points[0]/1000, points[1]/1000);

            Rectangle rect = new Rectangle(0, 0, m_meshPix, m_meshPix);
            // SplitImage returns split_h and split_w in slots 0 and 1, then the tiles row by row,
            // so the tile in row i and column j sits at 2 + i*split_w + j. Example: with 4
            // columns, row 1 column 2 is slot 8.
            ArrayList list = SplitImage(img, m_meshPix, m_meshPix);
            int split_h = (int)list[0];
            int split_w = (int)list[1];

            double[] area = new double[8];
            for(int i = 0; i*m_meshPix < img.Height; i++)
            {
                // Only the last row is shorter and takes the remainder. Example: height 700 with
                // m_meshPix 320 gives rows of 320, 320 and 60; a height of exactly 640 gives two
                // rows of 320, because 640 - 640 is not negative.
                rect.Height = (img.Height - (i+1)*m_meshPix) < 0 ? (img.Height%m_meshPix) : (m_meshPix);
                rect.Y = i*m_meshPix;

                for(int j = 0; j*m_meshPix < img.Width ; j++)
                {
                    rect.Width  = (img.Width  - (j+1)*m_meshPix) < 0 ? (img.Width%m_meshPix)  : (m_meshPix);
                    rect.X = j*m_meshPix;

                    // Image is down side up side, but Geographic map is up side down side
                    tr.Cnv((double)(rect.Left), (double)(img.Height - rect.Top), ref area[0], ref area[1]);
                    tr.Cnv((double)(rect.Right), (double)(img.Height - rect.Top), ref area[2], ref area[3]);
                    tr.Cnv((double)(rect.Right), (double)(img.Height - rect.Bottom), ref area[4], ref area[5]);
                    tr.Cnv((double)(rect.Left), (double)(img.Height - rect.Bottom), ref area[6], ref area[7]);
                    // IsPointInsideRect gets the corners back at the scale of points, the same
                    // scale as bounds.
                    if (bounds == null 
                        || LanvinexMath.IsPointInsideRect(1000 * area[0], 1000 * area[1], bounds) == 1
                        || LanvinexMath.IsPointInsideRect(1000 * area[2], 1000 * area[3], bounds) == 1
                        || LanvinexMath.IsPointInsideRect(1000 * area[4], 1000 * area[5], bounds) == 1
                        || LanvinexMath.IsPointInsideRect(1000 * area[6], 1000 * area[7], bounds) == 1
                        )
                    {
                        Bitmap bi = (Bitmap)list[2 + (i * split_w) + j];
                        string fnm = "Mesh" + j.ToString() + "_" + i.ToString();
                        string def = fnm;
                        // A palette with two entries is handled as black-and-white and saved
                        // without loss as PNG; everything else is saved as JPEG.
                        if(img.Palette.Entries.Length == 2)
                        {
                            fnm += ".png";
                            bi.Save(dstPath + "\\" + fnm, System.Drawing.Imaging.ImageFormat.Png);
                        }
                        else
                        {
                            fnm += ".jpg";
                            bi.Save(dstPath + "\\" + fnm, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                        bi.Dispose();

                        string parm = String.Format("mesh,{0:F},{1:F},{2:F},{3:F},{4:F},{5:F},{6:F},{7:F},{8},{9},{10}",
                                        area[0] * 1000, area[1] * 1000,
                                        area[2] * 1000, area[3] * 1000,
                                        area[4] * 1000, area[5] * 1000,
                                        area[6] * 1000, area[7] * 1000,
                                        rect.Width, rect.Height,
                                        fnm);
                        writer.WriteLine(parm);
                    }
                }
            }
            // Flushed so the mesh rows reach the file before the caller writes or closes anything
            // else.
            writer.Flush();

            // free bitmap
            for (int i = 2; i < list.Count; i++)
            {
                Bitmap bi = (Bitmap)list[i];
                bi.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Cuts tiles the same way as the overload above, but each kept tile is encoded into bw at
        /// its current position and described by a TileImageInfo added to infos, with ImageType 0.
        /// tr decides against bounds in map units, then tr2 overwrites area with the tile's
        /// position in the unit square, which is what the record stores.
        /// </summary>
        private bool CreateMeshImages(System.Drawing.Bitmap img, double[] points, double[] bounds, string dstPath, System.Collections.ArrayList infos, BinaryWriter bw)
        {
            TransCnv tr = new TransCnv(0, 0, img.Width, img.Height,
                                        points[6]/1000, points[7]/1000, points[4]/1000, points[5]/1000,
                                        points[2]/1000, points[3]/1000, points[0]/1000, points[1]/1000);
            // Maps image pixels onto the unit-square corners listed in its arguments; version 3
            // files store tile areas in this space.
            TransCnv tr2 = new TransCnv(0, 0, img.Width, img.Height,
                                        0, 0, 1, 0, 1, 1, 0, 1);

            Rectangle rect = new Rectangle(0, 0, m_meshPix, m_meshPix);
            ArrayList list = SplitImage(img, m_meshPix, m_meshPix);
            int split_h = (int)list[0];
            int split_w = (int)list[1];

            double[] area = new double[8];
            for(int i = 0; i*m_meshPix < img.Height; i++)
            {
                rect.Height = (img.Height - (i+1)*m_meshPix) < 0 ? (img.Height%m_meshPix) : (m_meshPix);
                rect.Y = i*m_meshPix;

                for(int j = 0; j*m_meshPix < img.Width ; j++)
                {
                    rect.Width  = (img.Width  - (j+1)*m_meshPix) < 0 ? (img.Width%m_meshPix)  : (m_meshPix);
                    rect.X = j*m_meshPix;

                    // Image is down side up side, but Geographic map is up side down side
                    tr.Cnv((double)(rect.Left), (double)(img.Height - rect.Top),       ref area[0], ref area[1]);
                    tr.Cnv((double)(rect.Right), (double)(img.Height - rect.Top),      ref area[2], ref area[3]);
                    tr.Cnv((double)(rect.Right), (double)(img.Height - rect.Bottom),   ref area[4], ref area[5]);
                    tr.Cnv((double)(rect.Left), (double)(img.Height - rect.Bottom),    ref area[6], ref area[7]);
                    if (bounds == null 
                        || LanvinexMath.IsPointInsideRect(1000 * area[0], 1000 * area[1], bounds) == 1
                        || LanvinexMath.IsPointInsideRect(1000 * area[2], 1000 * area[3], bounds) == 1
                        || LanvinexMath.IsPointInsideRect(1000 * area[4], 1000 * area[5], bounds) == 1
                        || LanvinexMath.IsPointInsideRect(1000 * area[6], 1000 * area[7], bounds) == 1
                        )
                    {
                        tr2.Cnv((double)(rect.Left), (double)(img.Height - rect.Top),       ref area[0], ref area[1]);
                        tr2.Cnv((double)(rect.Right), (double)(img.Height - rect.Top),      ref area[2], ref area[3]);
                        tr2.Cnv((double)(rect.Right), (double)(img.Height - rect.Bottom),   ref area[4], ref area[5]);
                        tr2.Cnv((double)(rect.Left), (double)(img.Height - rect.Bottom),    ref area[6], ref area[7]);

                        Bitmap bi = (Bitmap)list[2 + (i * split_w) + j];
                        TileImageInfo info = new TileImageInfo();
                        info.ImageType = 0;
                        info.ImageWidth = bi.Width;
                        info.ImageHeight = bi.Height;
                        for (int n = 0; n < 8; n++)
                        {
                            info.Area[n] = area[n];
                        }
                        // FilePos is the writer's position before the length prefix; it counts
                        // from the start of the temporary file until the caller shifts it.
                        info.FilePos = bw.BaseStream.Position;
                        info.SubCashName = "";
                        infos.Add(info);

                        MemoryStream ms = new MemoryStream();
                        if (img.Palette.Entries.Length == 2)
                            bi.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        else
                            bi.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                        bw.Write(ms.Length);
                        bw.Write(ms.GetBuffer(), 0, (int)ms.Length);
                        ms.Dispose();
                        bi.Dispose();
                    }
                }
            }

            // free bitmap
            for (int i = 2; i < list.Count; i++)
            {
                Bitmap bi = (Bitmap)list[i];
                bi.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Saves a JPEG thumbnail of image at width x height as &lt;dstName&gt;LV&lt;level&gt;.jpg
        /// in dstPath; it returns true whenever the save does not throw.
        /// </summary>
        private bool CreateDownLevelImage(System.Drawing.Image image, string dstPath, string dstName, int width, int height, int level)
        {
            string nm = dstPath + "\\" + dstName + "LV" + level.ToString() + ".jpg";
            System.Drawing.Bitmap img2 = (Bitmap)image.GetThumbnailImage(width, height, null, IntPtr.Zero);
            img2.Save(nm, System.Drawing.Imaging.ImageFormat.Jpeg);

            img2.Dispose();
            return true;
        }

        /// <summary>
        /// Band images of m_meshPix rows each, made as GeoBigImageEx makes them.
        /// </summary>
        private bool TiffToBandImages(string fileName, int bandRows, ArrayList bands)
        {
            // The 1-bit flag from GeoBigImageEx is dropped; callers choose PNG or JPEG from each
            // band's palette instead.
            bool is1bit = false;
            return new GeoBigImageEx().TiffToBandImages(fileName, bandRows, bands, ref is1bit);
        }

        /// <summary>
        /// Folder form for large TIFFs: the size comes from the native reader and the pixels from
        /// TiffToBandImages, and the method writes index.csv, LV JPEG files and mesh files into
        /// cashPath\&lt;name&gt;. Returns 0, or -1 when the file is missing, cannot be opened
        /// natively or cannot be split into bands.
        /// </summary>
        private int PrepareImagesOfLargeTiffOLD(string fileName, string cashPath, double[] points, int mapCoord, int mapUnit, double[] bounds)
        {
            if (!System.IO.File.Exists(fileName))
                return -1;

            byte[] fnb = GIS.Localizer.CurrentEncoding.GetBytes(fileName);
            if (!OpenTiffFile(fnb))
                return -1;
                
            // size of the large tiff image
            int src_w = 0;
            int src_h = 0;
            // The native reader is opened only to learn the pixel size and is closed at once; the
            // pixels come from the band files.
            GetTiffSize(ref src_w, ref src_h);
            CloseTiffFile();

            ArrayList bands = new ArrayList();
            // bands receives band image paths; band i is drawn below at y = i*m_meshPix/4 and
            // tiled as row i, so the list order is the image's row order.
            if (!TiffToBandImages(fileName, m_meshPix, bands))
                return -1;

            if (cashPath == null || cashPath == "")
                cashPath = System.IO.Path.GetDirectoryName(fileName);
             
            m_imageFile = fileName;
            string path  = cashPath;
            string fname = System.IO.Path.GetFileNameWithoutExtension(m_imageFile);
            string fext  = System.IO.Path.GetExtension(m_imageFile);
            string name  = path + "\\" + fname;

            if ( !System.IO.Directory.Exists(name))
                System.IO.Directory.CreateDirectory(name);

            // making index file
            System.IO.StreamWriter sw = new System.IO.StreamWriter(name + "\\index.csv", false, GIS.Localizer.CurrentEncoding);

            // making the first image file from given large geo-tiff
            int width  = src_w / 4;
            int height = src_h / 4;
            int level  = 1;

            string nm = fname + "LV" + level.ToString() + ".jpg";
            // Level 1 is assembled band by band at a quarter of full size, without loading the
            // whole TIFF at once: band i goes to y = i*320/4 = 80*i with a quarter of its height,
            // so band 3 lands at y 240.
            Bitmap bmp = new Bitmap(width, height);
            Graphics gra = Graphics.FromImage(bmp);
            for (int i = 0; i < bands.Count; i++)
            {
                string cur_path = (string)bands[i];
                Bitmap tmpBmp = (Bitmap)Image.FromFile(cur_path);
                RectangleF tmpRect = new RectangleF(0, i * m_meshPix / 4f, width, tmpBmp.Height / 4f);
                gra.DrawImage(tmpBmp, tmpRect);
                tmpBmp.Dispose();
            }
            gra.Dispose();
            // save current images
            bmp.Save(name + "\\" + nm, System.Drawing.Imaging.ImageFormat.Jpeg);
            // If File size is more than 100KB, make a cache file into this folder
            System.IO.FileInfo fi = new System.IO.FileInfo(name + "\\" + nm);
            // A level-1 JPEG over 100,000 bytes also gets its own .gic in the folder through
            // PrepareImages.
            if (fi.Length > 100 * 1000)
            {
                GeoBigImage sbi = new GeoBigImage(name + "\\" + nm);
                sbi.PrepareImages(name + "\\" + nm, null, points, mapCoord, mapUnit, bounds);
            }

            // index file output
            string format_lv1 = "{0:F},{1:F},{2:F},{3:F},{4:F},{5:F},{6:F},{7:F},{8},{9},{10}";
            object[] parm_lv1 = 
            { 
                points[0], points[1], points[2], points[3], 
                points[4], points[5], points[6], points[7], 
                width, height, nm
            };
            string string_lv1 = String.Format(format_lv1, parm_lv1);
            sw.WriteLine(string_lv1);

            width  /= 4;
            height /= 4;
            level  += 1;
            // Here the size test comes before each further level: level 1 is always written, and
            // more levels follow only while the new size still exceeds m_meshPix on a side.
            // Example: 5000x4000 stores only 1250x1000, because 312x250 fails the test.
            while (width > m_meshPix || height > m_meshPix)
            {
                // write index file
                nm = fname + "LV" + level.ToString() + ".jpg";
                Bitmap tmpbmp = (Bitmap)bmp.GetThumbnailImage(width, height, null, IntPtr.Zero);
                tmpbmp.Save(name + "\\" + nm, System.Drawing.Imaging.ImageFormat.Jpeg);
                string format_lv2 = "{0:F},{1:F},{2:F},{3:F},{4:F},{5:F},{6:F},{7:F},{8},{9},{10}";
                object[] parm_lv2 = 
                { 
                    points[0], points[1], points[2], points[3], 
                    points[4], points[5], points[6], points[7], 
                    width, height, nm
                };
                string string_lv2 = String.Format(format_lv2, parm_lv2);
                sw.WriteLine(string_lv2);

                bmp.Dispose();
                bmp = tmpbmp;
                width  /= 4;
                height /= 4;
                level  += 1;
            }
            bmp.Dispose();

            // To Prepare draw images from large tiff base
            TransCnv tr = new TransCnv(0, 0, src_w, src_h,
                                        points[6]/1000, points[7]/1000, points[4]/1000, points[5]/1000,
                                        points[2]/1000, points[3]/1000, points[0]/1000, points[1]/1000);

            // Tiles are placed with the full TIFF size in tr, so a band's pixel rows are offset by
            // rect.Y = div * m_meshPix within the whole image.
            Rectangle rect = new Rectangle(0, 0, m_meshPix, m_meshPix);
            for (int div = 0; div < bands.Count; div++)
            {
                string cur_path = (string)bands[div];
                Bitmap src_img = (Bitmap)Image.FromFile(cur_path);
                ArrayList list = SplitImage(src_img, m_meshPix, m_meshPix);
                int split_h = (int)list[0];
                int split_w = (int)list[1];
                double[] area = new double[8];

                // Band div is tile row div; its height is the remainder for the last band, e.g. 60
                // for a TIFF with 700 rows.
                rect.Height = src_h - (div + 1) * m_meshPix < 0 ? src_h % m_meshPix : m_meshPix;
                rect.Y = div * m_meshPix;

                // A band is one tile tall, so SplitImage returns a single row and tile j sits at
                // slot 2 + j.
                for (int j = 0; j < split_w; j++)
                {
                    rect.Width = src_w - (j + 1) * m_meshPix < 0 ? src_w % m_meshPix : m_meshPix;
                    rect.X = j * m_meshPix;

                    // Image is down side up side, but Geographic map is up side down side
                    tr.Cnv((double)(rect.Left), (double)(src_h - rect.Top), ref area[0], ref area[1]);
                    tr.Cnv((double)(rect.Right), (double)(src_h - rect.Top), ref area[2], ref area[3]);
                    tr.Cnv((double)(rect.Right), (double)(src_h - rect.Bottom), ref area[4], ref area[5]);
                    tr.Cnv((double)(rect.Left), (double)(src_h - rect.Bottom), ref area[6], ref area[7]);
                    if (bounds == null
                        || LanvinexMath.IsPointInsideRect(1000 * area[0], 1000 * area[1], bounds) == 1
                        || LanvinexMath.IsPointInsideRect(1000 * area[2], 1000 * area[3], bounds) == 1
                        || LanvinexMath.IsPointInsideRect(1000 * area[4], 1000 * area[5], bounds) == 1
                        || LanvinexMath.IsPointInsideRect(1000 * area[6], 1000 * area[7], bounds) == 1
                        )
                    {
                        Bitmap bi = (Bitmap)list[2 + j];
                        string fnm = "Mesh" + j.ToString() + "_" + div.ToString();
                        string def = fnm;
                        if (src_img.Palette.Entries.Length == 2)
                        {
                            fnm += ".png";
                            bi.Save(name + "\\" + fnm, System.Drawing.Imaging.ImageFormat.Png);
                        }
                        else
                        {
                            fnm += ".jpg";
                            bi.Save(name + "\\" + fnm, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                        bi.Dispose();

                        string parm = String.Format("mesh,{0:F},{1:F},{2:F},{3:F},{4:F},{5:F},{6:F},{7:F},{8},{9},{10}",
                                        area[0] * 1000, area[1] * 1000,
                                        area[2] * 1000, area[3] * 1000,
                                        area[4] * 1000, area[5] * 1000,
                                        area[6] * 1000, area[7] * 1000,
                                        rect.Width, rect.Height,
                                        fnm);
                        sw.WriteLine(parm);
                    }
                }
                // free bitmap

                for (int i = 2; i < list.Count; i++)
                {
                    Bitmap bi = (Bitmap)list[i];
                    bi.Dispose();
                }
                src_img.Dispose();
            }

            sw.Flush();
            sw.Close();
            
            return 0;
        }

        /// <summary>
        /// Version 2 .gic for large TIFFs: level records carry the given corners, and mesh areas
        /// are stored in map units as the output of tr multiplied by 1000. Relies on m_imageFile
        /// already holding fileName, as the PrepareImages variants set it before falling back here.
        /// Returns 0, or -1 when the file is missing or the native reader or banding fails.
        /// </summary>
        private int PrepareImagesOfLargeTiffV2(string fileName, string cashPath, double[] points, int mapCoord, int mapUnit, double[] bounds)
        {
            if (!System.IO.File.Exists(fileName))
                return -1;

            byte[] fnb = GIS.Localizer.CurrentEncoding.GetBytes(fileName);
            if(!OpenTiffFile(fnb))
                return -1;
                
            // size of the large tiff image
            int src_w = 0;
            int src_h = 0;
            GetTiffSize(ref src_w, ref src_h);
            CloseTiffFile();

            ArrayList bands = new ArrayList();
            if(!TiffToBandImages(fileName, m_meshPix, bands))
                return -1;

            if (cashPath == null || cashPath == "")
                cashPath = System.IO.Path.GetDirectoryName(fileName);
             
            string path  = cashPath;
            string fname = System.IO.Path.GetFileNameWithoutExtension(m_imageFile);
            string fext  = System.IO.Path.GetExtension(m_imageFile);
            string cashfile = cashPath + "\\" + System.IO.Path.GetFileName(m_imageFile) + ctCashExt;
            string tmpFile = cashPath + "\\" + System.IO.Path.GetFileName(m_imageFile) + ".xxd";

            System.Collections.ArrayList infos = new System.Collections.ArrayList();

            BinaryWriter bw = new BinaryWriter(new FileStream(tmpFile, FileMode.Create, FileAccess.Write));

            TileImageInfo info = new TileImageInfo();
            info.ImageType = 1;
            info.ImageWidth = src_w;
            info.ImageHeight = src_h;
            for(int i = 0; i < 8; i++)
                info.Area[i] = points[i];
            info.FilePos = 0;
            info.SubCashName = fname + fext;
            infos.Add(info);

            // making the first image file from given large geo-tiff
            int width  = src_w / 4;
            int height = src_h / 4;
            int level  = 1;
            string nm;
            
            // first level image
            nm = fname + "LV" + level.ToString() + ".jpg";
            Bitmap bmp = new Bitmap(width, height);
            Graphics gra = Graphics.FromImage(bmp);
            for(int i = 0; i < bands.Count ; i++)
            {
                string cur_path = (string)bands[i];
                Bitmap tmpBmp = (Bitmap)Image.FromFile(cur_path);
                RectangleF tmpRect = new RectangleF( 0, i * m_meshPix / 4f ,width ,tmpBmp.Height / 4f);
                gra.DrawImage(tmpBmp ,tmpRect);
                tmpBmp.Dispose();
            }
            gra.Dispose();

            info = new TileImageInfo();
            info.ImageType = 1;
            info.ImageWidth = width;
            info.ImageHeight = height;
            for (int i = 0; i < 8; i++)
                info.Area[i] = points[i];
            info.FilePos = 0;
            info.SubCashName = "";
            // save current images
            bmp.Save(cashPath + "\\" + nm, System.Drawing.Imaging.ImageFormat.Jpeg);
            
            // If File size is more than 100KB, make a cache file into this folder
            System.IO.FileInfo fi = new System.IO.FileInfo(cashPath + "\\" + nm);
            // Above 100,000 bytes the level gets its own .gic through PrepareImages, and this
            // record keeps only its name.
            if (fi.Length > 100*1000)
            {
                GeoBigImage sbi = new GeoBigImage(cashPath + "\\" + nm);
                sbi.PrepareImages(cashPath + "\\" + nm, null, points, mapCoord, mapUnit, bounds);
                info.SubCashName = nm;
            }
            System.IO.File.Delete(cashPath + "\\" + nm);
            
            // Inline bytes go into the temporary file only when no sub-cache was made.
            if (info.SubCashName == "")
            {
                info.FilePos = bw.BaseStream.Position;
                MemoryStream ms = new MemoryStream();
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                bw.Write(ms.Length);
                bw.Write(ms.GetBuffer(), 0, (int)ms.Length);
                ms.Dispose();
                infos.Add(info);
            }
            else
            {
                info.FilePos = 0;
            }

            width  /= 4;
            height /= 4;
            level  += 1;
            // Each further level is made only while the new size still exceeds m_meshPix on a
            // side, and it is scaled from the previous level.
            while( width > m_meshPix || height > m_meshPix )
            {
                nm = fname + "LV" + level.ToString() + ".jpg";
                Bitmap tmpbmp = (Bitmap)bmp.GetThumbnailImage( width , height ,null ,IntPtr.Zero );
                info = new TileImageInfo();
                info.ImageType = 1;
                info.ImageWidth = width;
                info.ImageHeight = height;
                for (int i = 0; i < 8; i++)
                    info.Area[i] = points[i];
                info.FilePos = 0;
                info.SubCashName = "";
                tmpbmp.Save(cashPath + "\\" + nm, System.Drawing.Imaging.ImageFormat.Jpeg);

                System.IO.FileInfo fi2 = new System.IO.FileInfo(cashPath + "\\" + nm);
                if (fi2.Length > 100 * 1000)
                {
                    GeoBigImage sbi = new GeoBigImage(cashPath + "\\" + nm);
                    sbi.PrepareImages(cashPath + "\\" + nm, null, points, mapCoord, mapUnit, bounds);
                    info.SubCashName = nm;
                }
                System.IO.File.Delete(cashPath + "\\" + nm);

                if (info.SubCashName == "")
                {
                    info.FilePos = bw.BaseStream.Position;
                    MemoryStream ms = new MemoryStream();
                    tmpbmp.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                    bw.Write(ms.Length);
                    bw.Write(ms.GetBuffer(), 0, (int)ms.Length);
                    ms.Dispose();
                }
                else
                {
                    info.FilePos = 0;
                }
                infos.Add(info);

                bmp.Dispose();
                bmp = tmpbmp;
                width  /= 4;
                height /= 4;
                level  += 1;
            }
            bmp.Dispose();

            // To Prepare draw images from large tiff base
            TransCnv tr = new TransCnv(0, 0, src_w, src_h,
                                        points[6]/1000, points[7]/1000, points[4]/1000, points[5]/1000,
                                        points[2]/1000, points[3]/1000, points[0]/1000, points[1]/1000);

            Rectangle rect = new Rectangle(0, 0, m_meshPix, m_meshPix);
            for (int div=0; div < bands.Count ; div++)
            {
                string cur_path = (string)bands[div];
                Bitmap src_img = (Bitmap)Image.FromFile(cur_path);
                ArrayList list = SplitImage(src_img, m_meshPix, m_meshPix);
                int split_h = (int)list[0];
                int split_w = (int)list[1];
                double[] area = new double[8];

                rect.Height = src_h - (div + 1) * m_meshPix < 0 ? src_h % m_meshPix : m_meshPix;
                rect.Y = div * m_meshPix;

                for (int j = 0; j < split_w; j++)
                {
                    rect.Width = src_w - (j + 1) * m_meshPix < 0 ? src_w % m_meshPix : m_meshPix;
                    rect.X = j * m_meshPix;

                    // Image is down side up side, but Geographic map is up side down side
                    tr.Cnv((double)(rect.Left), (double) (src_h - rect.Top), ref area[0], ref area[1]);
                    tr.Cnv((double)(rect.Right), (double) (src_h - rect.Top), ref area[2], ref area[3]);
                    tr.Cnv((double)(rect.Right), (double) (src_h - rect.Bottom), ref area[4], ref area[5]);
                    tr.Cnv((double)(rect.Left), (double) (src_h - rect.Bottom), ref area[6], ref area[7]);
                    if (bounds == null
                        || LanvinexMath.IsPointInsideRect(1000 * area[0], 1000 * area[1], bounds) == 1
                        || LanvinexMath.IsPointInsideRect(1000 * area[2], 1000 * area[3], bounds) == 1
                        || LanvinexMath.IsPointInsideRect(1000 * area[4], 1000 * area[5], bounds) == 1
                        || LanvinexMath.IsPointInsideRect(1000 * area[6], 1000 * area[7], bounds) == 1
                        )
                    {
                        Bitmap bi = (Bitmap)list[2 + j];
                        info = new TileImageInfo();
                        info.ImageType = 0;
                        info.ImageWidth = bi.Width;
                        info.ImageHeight = bi.Height;
                        for (int n = 0; n < 8; n++)
                        {
                            // Multiplied by 1000 to undo the 1/1000 scale in tr, so the stored
                            // corners are in the same units as points.
                            info.Area[n] = area[n] * 1000;
                        }
                        info.FilePos = bw.BaseStream.Position;
                        info.SubCashName = "";
                        infos.Add(info);

                        MemoryStream ms = new MemoryStream();
                        if (src_img.Palette.Entries.Length == 2)
                            bi.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        else
                            bi.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                        bw.Write(ms.Length);
                        bw.Write(ms.GetBuffer(), 0, (int)ms.Length);
                        ms.Dispose();

                        bi.Dispose();
                    }
                }

                // free bitmap
                for (int i = 2; i < list.Count; i++)
                {
                    Bitmap bi = (Bitmap)list[i];
                    bi.Dispose();
                }
                src_img.Dispose();
            }

            bw.Close();

            // last prepare
            bw = new BinaryWriter(new FileStream(cashfile, FileMode.Create, FileAccess.Write));
            // Version 2: readers take these map-unit areas as stored.
            Int32 ver = 2; // version
            bw.Write(ver);
            bw.Write(mapCoord);
            bw.Write(mapUnit);
            foreach (double var in points)
            {
                double d = var;
                bw.Write(d);
            }
            bw.Write(infos.Count);
            foreach (object var in infos)
            {
                TileImageInfo itm = (TileImageInfo)var;
                itm.Write(bw);
            }

            long pos = bw.BaseStream.Position;

            bw.Seek(0, SeekOrigin.Begin);
            bw.Write(ver);
            bw.Write(mapCoord);
            bw.Write(mapUnit);
            foreach (double var in points)
            {
                double d = var;
                bw.Write(d);
            }
            bw.Write(infos.Count);
            foreach (object var in infos)
            {
                TileImageInfo itm = (TileImageInfo)var;
                itm.FilePos += pos;
                itm.Write(bw);
            }

            // The temporary blobs are copied after the table in 1024-byte chunks, with any
            // remainder in a final read.
            BinaryReader br = new BinaryReader(new FileStream(tmpFile, FileMode.Open, FileAccess.Read));
            int size = 1024;
            long lefts = br.BaseStream.Length;
            while(lefts > size)
            {
                bw.Write(br.ReadBytes(size));
                lefts -= size;
            }
            bw.Write(br.ReadBytes((int)lefts));
            br.Close();
            bw.Close();

            System.IO.File.Delete(tmpFile);
            
            m_mapCoord = mapCoord;
            m_mapUnit  = mapUnit;
            m_mapArea = new double[8];
            for (int i = 0; i < m_mapArea.Length; i++) m_mapArea[i] = points[i];

            return 0;
        }
        #endregion

        #region Function for large GeoTIFF reading

        /// <summary>
        /// Returns the pixel size reported by the native reader, or 0 x 0 when the file is missing
        /// or cannot be opened.
        /// </summary>
        public static Size GetSizeOfLargeTiff(string filename)
        {
            Size size = new Size(0, 0);

            if (!System.IO.File.Exists(filename))
                return size;

            byte[] fnb = GIS.Localizer.CurrentEncoding.GetBytes(filename);
            if (!OpenTiffFile(fnb))
                return size;

            // size of the large tiff image
            int src_w = 0;
            int src_h = 0;
            GetTiffSize(ref src_w, ref src_h);
            CloseTiffFile();

            size.Width = src_w;
            size.Height = src_h;
            return size;
        }

        /// <summary>
        /// Version 3 .gic for TIFFs that GDI+ cannot load, reached from PrepareImages with
        /// m_imageFile already set to fileName. The native reader gives the size and GeoBigImageEx
        /// writes 320-row band images. Level 1 is composed from the bands, each further level is a
        /// thumbnail of the previous one, and mesh tiles are cut band by band with unit-square
        /// areas. m_trans is rebuilt from points. Returns 0, or -1 when the file is missing, cannot
        /// be opened natively or cannot be split into bands.
        /// </summary>
        private int PrepareImagesOfLargeTiff(string fileName, string cashPath, double[] points, int mapCoord, int mapUnit, double[] bounds)
        {
            if(!System.IO.File.Exists(fileName))
                return -1;

			byte[] fnb = GIS.Localizer.CurrentEncoding.GetBytes(fileName);
            if(!OpenTiffFile(fnb))
                return -1;
                
            // size of the large tiff image
            int src_w = 0;
            int src_h = 0;
            GetTiffSize(ref src_w, ref src_h);
            CloseTiffFile();

            ArrayList bands = new ArrayList();
            if(!TiffToBandImages(fileName, m_meshPix, bands))
                return -1;

            if (cashPath == null || cashPath == "")
                cashPath = System.IO.Path.GetDirectoryName(fileName);
             
            string path  = cashPath;
            // fname and fext come from m_imageFile as set by the caller, while cashPath may differ
            // from the image's own folder.
            string fname = System.IO.Path.GetFileNameWithoutExtension(m_imageFile);
            string fext  = System.IO.Path.GetExtension(m_imageFile);
            string cashfile = cashPath + "\\" + System.IO.Path.GetFileName(m_imageFile) + ctCashExt;
            string tmpFile = cashPath + "\\" + System.IO.Path.GetFileName(m_imageFile) + ".xxd";

            System.Collections.ArrayList infos = new System.Collections.ArrayList();

            BinaryWriter bw = new BinaryWriter(new FileStream(tmpFile, FileMode.Create, FileAccess.Write));

            TileImageInfo info = new TileImageInfo();
            info.ImageType = 1;
            info.ImageWidth = src_w;
            info.ImageHeight = src_h;
            for (int i = 0; i < 8; i++)
                info.Area[i] = points[i];
            info.FilePos = 0;
            info.SubCashName = fname + fext;
            infos.Add(info);

            // making the first image file from given large geo-tiff
            int width  = src_w / 4;
            int height = src_h / 4;
            int level  = 1;
            string nm;
            
            // first level image
            nm = fname + "LV" + level.ToString() + ".jpg";
            // Level 1 is composed at a quarter of full size from the bands, band i at y =
            // i*m_meshPix/4, so the whole TIFF is never decoded at once.
            Bitmap bmp = new Bitmap(width, height);
            Graphics gra = Graphics.FromImage(bmp);
            for(int i = 0; i < bands.Count ; i++)
            {
                string cur_path = (string)bands[i];
                Bitmap tmpBmp = (Bitmap)Image.FromFile(cur_path);
                RectangleF tmpRect = new RectangleF( 0, i * m_meshPix / 4f ,width ,tmpBmp.Height / 4f);
                gra.DrawImage(tmpBmp ,tmpRect);
                tmpBmp.Dispose();
            }
            gra.Dispose();

            info = new TileImageInfo();
            info.ImageType = 1;
            info.ImageWidth = width;
            info.ImageHeight = height;
            // Same unit-square corners as the source record in PrepareImages, so the level covers
            // the whole map area once m_trans is applied.
            info.Area[0] = 0.0;
            info.Area[1] = 1.0;
            info.Area[2] = 1.0;
            info.Area[3] = 1.0;
            info.Area[4] = 1.0;
            info.Area[5] = 0.0;
            info.Area[6] = 0.0;
            info.Area[7] = 0.0;
            info.FilePos = 0;
            info.SubCashName = "";
            // save current images
            bmp.Save(cashPath + "\\" + nm, System.Drawing.Imaging.ImageFormat.Jpeg);
            
            // If File size is more than 100KB, make a cache file into this folder
            System.IO.FileInfo fi = new System.IO.FileInfo(cashPath + "\\" + nm);
            // Above 100,000 bytes the level becomes its own .gic through PrepareImages, and this
            // record keeps only the name.
            if (fi.Length > 100*1000)
            {
                GeoBigImage sbi = new GeoBigImage(cashPath + "\\" + nm);
                sbi.PrepareImages(cashPath + "\\" + nm, null, points, mapCoord, mapUnit, bounds);
                info.SubCashName = nm;
            }
            System.IO.File.Delete(cashPath + "\\" + nm);

            if (info.SubCashName == "")
            {
                info.FilePos = bw.BaseStream.Position;
                MemoryStream ms = new MemoryStream();
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                bw.Write(ms.Length);
                bw.Write(ms.GetBuffer(), 0, (int)ms.Length);
                ms.Dispose();
                infos.Add(info);
            }
            else
            {
                info.FilePos = 0;
            }

            width  /= 4;
            height /= 4;
            level  += 1;
            // Further levels are made only while the new size still exceeds m_meshPix on a side;
            // 5000x4000 therefore stores only level 1 at 1250x1000.
            while( width > m_meshPix || height > m_meshPix )
            {
                nm = fname + "LV" + level.ToString() + ".jpg";
                Bitmap tmpbmp = (Bitmap)bmp.GetThumbnailImage( width , height ,null ,IntPtr.Zero );
                info = new TileImageInfo();
                info.ImageType = 1;
                info.ImageWidth = width;
                info.ImageHeight = height;
                info.Area[0] = 0.0;
                info.Area[1] = 1.0;
                info.Area[2] = 1.0;
                info.Area[3] = 1.0;
                info.Area[4] = 1.0;
                info.Area[5] = 0.0;
                info.Area[6] = 0.0;
                info.Area[7] = 0.0;
                info.FilePos = 0;
                info.SubCashName = "";
                tmpbmp.Save(cashPath + "\\" + nm, System.Drawing.Imaging.ImageFormat.Jpeg);

                System.IO.FileInfo fi2 = new System.IO.FileInfo(cashPath + "\\" + nm);
                if (fi2.Length > 100 * 1000)
                {
                    GeoBigImage sbi = new GeoBigImage(cashPath + "\\" + nm);
                    sbi.PrepareImages(cashPath + "\\" + nm, null, points, mapCoord, mapUnit, bounds);
                    info.SubCashName = nm;
                    info.FilePos = 0;
                }
                else
                {
                    // Seek(0, Current) gives the offset in the temporary file where this level's
                    // length prefix begins.
                    info.FilePos = bw.BaseStream.Seek(0, SeekOrigin.Current);
                    MemoryStream ms = new MemoryStream();
                    tmpbmp.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                    bw.Write(ms.Length);
                    bw.Write(ms.GetBuffer(), 0, (int)ms.Length);
                    ms.Dispose();
                }
                System.IO.File.Delete(cashPath + "\\" + nm);

                infos.Add(info);

                bmp.Dispose();
                bmp = tmpbmp;
                width  /= 4;
                height /= 4;
                level  += 1;
            }
            bmp.Dispose();

            // To Prepare draw images from large tiff base
            TransCnv tr = new TransCnv(0, 0, src_w, src_h,
                                        points[6]/1000, points[7]/1000, points[4]/1000, points[5]/1000,
                                        points[2]/1000, points[3]/1000, points[0]/1000, points[1]/1000);
            // tr uses the full TIFF size, so a band's rows are placed at rect.Y = div * m_meshPix
            // within the whole image, and it decides in map units whether a tile is kept; tr2 then
            // gives the unit-square corners that are stored.
            TransCnv tr2 = new TransCnv(0, 0, src_w, src_h,
                                        0, 0, 1, 0, 1, 1, 0, 1);

            Rectangle rect = new Rectangle(0, 0, m_meshPix, m_meshPix);
            for (int div=0; div < bands.Count ; div++)
            {
                string cur_path = (string)bands[div];
                Bitmap src_img = (Bitmap)Image.FromFile(cur_path);
                ArrayList list = SplitImage(src_img, m_meshPix, m_meshPix);
                int split_h = (int)list[0];
                int split_w = (int)list[1];
                double[] area = new double[8];

                // The last band's tile row takes the remainder height, e.g. 60 for a 700-row TIFF.
                rect.Height = src_h - (div + 1) * m_meshPix < 0 ? src_h % m_meshPix : m_meshPix;
                rect.Y = div * m_meshPix;

                // Each band yields one tile row, so tile j sits at slot 2 + j of the SplitImage
                // list.
                for (int j = 0; j < split_w; j++)
                {
                    rect.Width = src_w - (j + 1) * m_meshPix < 0 ? src_w % m_meshPix : m_meshPix;
                    rect.X = j * m_meshPix;

                    // Image is down side up side, but Geographic map is up side down side
                    tr.Cnv((double)(rect.Left), (double) (src_h - rect.Top), ref area[0], ref area[1]);
                    tr.Cnv((double)(rect.Right), (double) (src_h - rect.Top), ref area[2], ref area[3]);
                    tr.Cnv((double)(rect.Right), (double) (src_h - rect.Bottom), ref area[4], ref area[5]);
                    tr.Cnv((double)(rect.Left), (double) (src_h - rect.Bottom), ref area[6], ref area[7]);
                    if (bounds == null
                        || LanvinexMath.IsPointInsideRect(1000 * area[0], 1000 * area[1], bounds) == 1
                        || LanvinexMath.IsPointInsideRect(1000 * area[2], 1000 * area[3], bounds) == 1
                        || LanvinexMath.IsPointInsideRect(1000 * area[4], 1000 * area[5], bounds) == 1
                        || LanvinexMath.IsPointInsideRect(1000 * area[6], 1000 * area[7], bounds) == 1
                        )
                    {
                        tr2.Cnv((double)(rect.Left), (double) (src_h - rect.Top), ref area[0], ref area[1]);
                        tr2.Cnv((double)(rect.Right), (double) (src_h - rect.Top), ref area[2], ref area[3]);
                        tr2.Cnv((double)(rect.Right), (double) (src_h - rect.Bottom), ref area[4], ref area[5]);
                        tr2.Cnv((double)(rect.Left), (double) (src_h - rect.Bottom), ref area[6], ref area[7]);
                        Bitmap bi = (Bitmap)list[2 + j];

                        info = new TileImageInfo();
                        info.ImageType = 0;
                        info.ImageWidth = bi.Width;
                        info.ImageHeight = bi.Height;
                        for (int n = 0; n < 8; n++)
                        {
                            info.Area[n] = area[n];
                        }
                        info.FilePos = bw.BaseStream.Position;
                        info.SubCashName = "";
                        infos.Add(info);

                        MemoryStream ms = new MemoryStream();
                        // The palette test uses the band image; two palette entries mark
                        // black-and-white data, which is stored as PNG.
                        if (src_img.Palette.Entries.Length == 2)
                            bi.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        else
                            bi.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                        bw.Write(ms.Length);
                        bw.Write(ms.GetBuffer(), 0, (int)ms.Length);
                        ms.Dispose();

                        bi.Dispose();
                    }
                }

                // free bitmap
                for (int i = 2; i < list.Count; i++)
                {
                    Bitmap bi = (Bitmap)list[i];
                    bi.Dispose();
                }
                src_img.Dispose();
            }

            bw.Close();

            // last preparation
            bw = new BinaryWriter(new FileStream(cashfile, FileMode.Create, FileAccess.Write));
            // Version 3: readers convert these unit-square areas with m_trans built from the
            // header corners.
            Int32 ver = 3; // version
            bw.Write(ver);
            bw.Write(mapCoord);
            bw.Write(mapUnit);
            foreach (double var in points)
            {
                double d = var;
                bw.Write(d);
            }
            bw.Write(infos.Count);
            foreach (object var in infos)
            {
                TileImageInfo itm = (TileImageInfo)var;
                itm.Write(bw);
            }

            // pos is the end of the table, where the level and tile data from the temporary file
            // begin; every FilePos is shifted by it in the rewrite.
            long pos = bw.BaseStream.Position;

            bw.Seek(0, SeekOrigin.Begin);
            bw.Write(ver);
            bw.Write(mapCoord);
            bw.Write(mapUnit);
            foreach (double var in points)
            {
                double d = var;
                bw.Write(d);
            }
            bw.Write(infos.Count);
            foreach (object var in infos)
            {
                TileImageInfo itm = (TileImageInfo)var;
                itm.FilePos += pos;
                itm.Write(bw);
            }

            // The temporary data is appended in 1024-byte chunks and then a final partial read.
            BinaryReader br = new BinaryReader(new FileStream(tmpFile, FileMode.Open, FileAccess.Read));
            int size = 1024;
            long lefts = br.BaseStream.Length;
            while(lefts > size)
            {
                bw.Write(br.ReadBytes(size));
                lefts -= size;
            }
            bw.Write(br.ReadBytes((int)lefts));
            br.Close();
            bw.Close();

            System.IO.File.Delete(tmpFile);
            
            m_mapCoord = mapCoord;
            m_mapUnit  = mapUnit;
            m_mapArea = new double[8];
            for (int i = 0; i < m_mapArea.Length; i++) m_mapArea[i] = points[i];
            // Rebuilt so the instance can place the new unit-square areas without reading the
            // header again.
            m_trans = new TransCnv(0, 0, 1, 1,
                                    points[6], points[7], points[4], points[5], 
                                    points[2], points[3], points[0], points[1]);

            return 0;
        }
        #endregion

        #region Function to convert image from indexing color to gray, thresholding

        /// <summary>
        /// Returns a 1-bit copy of src: a pixel's bit is set (palette index 1) when its luminance
        /// 0.299R + 0.587G + 0.114B reaches luminanceCutOff, and cleared otherwise. Example: (200,
        /// 200, 200) has luminance 200, so a cutoff of 128 sets the bit. Bits are packed most
        /// significant first, eight pixels to a byte. Exceptions in the loop are swallowed, and the
        /// bitmap is returned as far as it was written.
        /// </summary>
        private unsafe Bitmap ConvertTo1bbpIndexed(Bitmap src, int luminanceCutOff)
        {
            int w = src.Width;
            int h = src.Height;
            Bitmap dst = new Bitmap(w, h, PixelFormat.Format1bppIndexed);
            dst.SetResolution(src.HorizontalResolution, src.VerticalResolution);
            Rectangle re = new Rectangle(0, 0, w, h);
            BitmapData bd = dst.LockBits(re, ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);
            IntPtr ptr = bd.Scan0;
            try
            {
                // With a negative stride the pointer starts at the lowest-addressed row, Scan0
                // plus stride times (h - 1), and the loop then steps rows by the absolute stride.
                byte* p = (byte*)0;
                if (bd.Stride > 0)
                {
                    p = (byte*)ptr.ToPointer();
                }
                else
                {
                    p = (byte*)ptr.ToPointer() + (bd.Stride * (h - 1));
                }
                uint stride = (uint)Math.Abs(bd.Stride);

                for (uint y = 0; y < h; y++)
                {
                    for (uint x = 0; x < w; x++)
                    {
                        Color col = src.GetPixel((int)x, (int)y);
                        // Byte x/8 of row y holds the pixel, under mask 0x80 >> (x % 8); e.g. x =
                        // 10 is byte 1 with mask 0x20.
                        byte* pPix = p + y * stride + x / 8;
                        byte bitPos = (byte)(0x80 >> (int)(x % 8));

                          double gray = (col.R * 0.299 + col.G * 0.587 + col.B * 0.114);
                          if (gray >= luminanceCutOff)
                        {
                           *pPix |= bitPos;
                        }
                        else
                        {
                           *pPix &= (byte)(~bitPos);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string str = ex.ToString();
            }
            dst.UnlockBits(bd);

            return dst;
        }

        /// <summary>
        /// Returns an 8-bit indexed copy of src with a 256-entry grey palette where index i is (i,
        /// i, i), so each stored luminance byte is also its grey level. Example: pure red (255, 0,
        /// 0) gives 76.245, truncated to 76. Exceptions are swallowed, and the rest of the bitmap
        /// stays as it was.
        /// </summary>
        private unsafe Bitmap ConvertToGrayscale(Bitmap src)
        {
            int w = src.Width;
            int h = src.Height;
            Bitmap dst = new Bitmap(w, h, PixelFormat.Format8bppIndexed);
            dst.SetResolution(src.HorizontalResolution, src.VerticalResolution);

            // The Palette getter returns a copy, so the edited palette has to be assigned back
            // before it takes effect.
            ColorPalette cp = dst.Palette;
            for (int i = 0 ; i < cp.Entries.Length ; i++) 
            {
                cp.Entries[i] = Color.FromArgb(255 ,i ,i ,i );
            } 
            dst.Palette = cp;

            BitmapData dstBmpData = dst.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            
            try
            {
                byte* dstPix;
                if (dstBmpData.Stride > 0)
                {
                    dstPix = (byte*)dstBmpData.Scan0.ToPointer();
                }
                else
                {
                    dstPix = (byte*)dstBmpData.Scan0.ToPointer() + (dstBmpData.Stride * (h - 1));
                }
                uint dstStride = (uint)Math.Abs(dstBmpData.Stride);

                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color col = src.GetPixel(x, y);
                        byte lum = (byte) (col.R * 0.299 + col.G * 0.587 + col.B * 0.114);
                        byte* pDstPix = dstPix + y * dstStride + x;
                        *pDstPix = lum;
                    }
                }
            }
            catch (Exception ex)
            {
                string str = ex.ToString();
            }

            dst.UnlockBits(dstBmpData);

            return dst;
        }

        #endregion

        #region Tagged Image File Format

        /// <summary>
        /// Returns the first installed encoder whose MIME type matches exactly, or null when none
        /// does.
        /// </summary>
        private ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            ImageCodecInfo[] ici = ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < ici.Length; i++)
            {
                if (ici[i].MimeType == mimeType)
                    return ici[i];
            }
            return null;
        }

        /// <summary>
        /// Saves bmp as TIFF with CCITT Group 4 compression; it returns false when no TIFF encoder
        /// is installed, and errors from Save propagate.
        /// </summary>
        private bool SaveAsTiffWithCCITT4(Bitmap bmp, string fileName)
        {
            EncoderParameters ep = new EncoderParameters(1);
            long val = (long)EncoderValue.CompressionCCITT4;
            ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, val);
            ImageCodecInfo ici = GetEncoderInfo("image/tiff");
            if (ici == null)
                return false;
            bmp.Save(fileName, ici, ep);

            return true;
        }

        /// <summary>
        /// Saves bmp as TIFF with LZW compression; it returns false when no TIFF encoder is
        /// installed, and errors from Save propagate.
        /// </summary>
        private bool SaveAsTiffWithLZW(Bitmap bmp, string fileName)
        {
            EncoderParameters ep = new EncoderParameters(1);
            long val = (long)EncoderValue.CompressionLZW;
            ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, val);
            ImageCodecInfo ici = GetEncoderInfo("image/tiff");
            if (ici == null)
                return false;
            bmp.Save(fileName, ici, ep);

            return true;
        }

        #endregion

        #region DOTNET Functions

        // Transrate scan-image to geographical-image using geographical parameter
        private Bitmap TransImage(Bitmap srcImg, double lbX, double lbY, double rbX, double rbY, double rtX, double rtY, double ltX, double ltY, Color maskColor)
        {
            // The output box takes xmin from the left corners, xmax from the right corners, ymin
            // from the top corners and ymax from the bottom corners; width and height are rounded
            // to the nearest pixel, so 99.6 becomes 100.
            double xmin = Math.Min(lbX, ltX);
            double ymin = Math.Min(ltY, rtY);
            double xmax = Math.Max(rbX, rtX);
            double ymax = Math.Max(lbY, rbY);

            int width = (int)(Math.Abs(xmax - xmin) + 0.5);
            int height = (int)(Math.Abs(ymax - ymin) + 0.5);

            Bitmap bmp = new Bitmap(width, height, srcImg.PixelFormat);
            TransCnv tr = new TransCnv(0, 0, srcImg.Width, srcImg.Height,
                                        lbX, lbY, rbX, rbY, rtX, rtY, ltX, ltY);

            try
            {
                for (uint i = 0 ; i < height ; i++)
                {
                    for (uint j = 0 ; j < width ; j++)
                    {
                        double x = 0.0, y = 0.0;
                        // Inverse mapping: each output pixel (j, i) goes back through tr to a
                        // source position, and the nearest source pixel is used, with halves
                        // rounded away from zero (-0.6 to -1, 2.5 to 3); positions outside the
                        // source take maskColor.
                        tr.Inv(j, i, ref x, ref y);
                        int yy = (y >= 0) ? (int)(y + 0.5) : (int)(y - 0.5);
                        int xx = (x >= 0) ? (int)(x + 0.5) : (int)(x - 0.5);

                        Color col = maskColor;
                        if( xx >= 0 && xx < srcImg.Width
                         && yy >= 0 && yy < srcImg.Height)
                         col = srcImg.GetPixel(xx ,yy );

                        bmp.SetPixel((int)j, (int)i, col);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure disposes the partial bitmap and returns null.
                string str = ex.ToString();
                bmp.Dispose();
                bmp = null;
            }

            return bmp;
        }

        /// <summary>
        /// Cuts srcImg into width x height tiles by copying raw bytes, keeping its pixel format and
        /// palette. Slots 0 and 1 of the returned list are the row and column counts, and the
        /// remaining slots are the tiles row by row, with the last row and column taking the
        /// remainder. Example: 1000x700 cut at 320 gives 3 rows, 4 columns and 12 tiles. On an
        /// exception the list holds only the finished tiles. The caller disposes the tiles.
        /// </summary>
        public unsafe ArrayList SplitImage(Bitmap srcImg, int width, int height)
        {
            int width_org = srcImg.Width;
            int height_org = srcImg.Height;

            int split_w = width_org / width;
            if(width_org%width > 0)
                split_w += 1;
            int split_h = height_org / height;
            if(height_org%height > 0)
                split_h += 1;

            ArrayList list = new ArrayList();
            list.Add(split_h);
            list.Add(split_w);
            
            Rectangle r = new Rectangle(0, 0, width_org, height_org);
            BitmapData bd = srcImg.LockBits(r, ImageLockMode.ReadOnly, srcImg.PixelFormat);
            try
            {
                byte* pSrc = (byte*)0;
                if (bd.Stride > 0)
                {
                    pSrc = (byte*)bd.Scan0.ToPointer();
                }
                else
                {
                    pSrc = (byte*)bd.Scan0.ToPointer() + (bd.Stride * (height_org - 1));
                }
                uint stride = (uint)Math.Abs(bd.Stride);

                // bytes per pixel (0 for images with less than one byte per pixel)
                int bmp_bitpix = (int)Math.Abs((double)stride / width_org);
                int bitsPix = Image.GetPixelFormatSize(srcImg.PixelFormat);

                for(int i = 0; i < split_h ; i++)
                {
                    // The last row's height is whatever remains: 700 - 320*2 = 60.
                    int hgt = (i == split_h-1) ? height_org - height*(split_h-1) : height;
                    int h = i*height;

                    for(int j = 0; j < split_w ; j++)
                    {
                        // The last column's width is whatever remains: 1000 - 320*3 = 40.
                        int wid = (j == split_w-1) ? width_org - width*(split_w-1) : width;
                        int w = j*width;
                        Bitmap bmp = new Bitmap(wid, hgt, srcImg.PixelFormat);
                        
                        // for index color parameter
                        if(srcImg.Palette.Entries.Length > 0)
                        {
                            bmp.Palette = srcImg.Palette;
                        }

                        BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, wid, hgt),
                            ImageLockMode.WriteOnly, bmp.PixelFormat);
                        byte* pTrg = (byte*)0;
                        if (bmpData.Stride > 0)
                        {
                            pTrg = (byte*)bmpData.Scan0.ToPointer();
                        }
                        else
                        {
                            pTrg = (byte*)bmpData.Scan0.ToPointer() + (bmpData.Stride * (hgt - 1));
                        }
                        uint stride2 = (uint)Math.Abs(bmpData.Stride);

                        // Bit-packed copy: whole bytes first, then the partial last byte is copied
                        // whole. Source offsets start on a byte only when w*bitsPix is a multiple
                        // of 8, as it is for tile widths of 320. Example: a 1-bit tile 100 wide
                        // copies 12 bytes and then the 13th.
                        if(bmp_bitpix == 0)
                        {
                            for(uint yy = 0 ; yy < hgt ; ++yy) 
                            {
                                for(uint xx = 0 ; xx < wid*bitsPix/8 ; ++xx) 
                                {
                                    byte* pUp = pSrc + (h + yy) * stride + (w*bitsPix/8) + xx;
                                    byte* pOut = pTrg + yy * stride2 + xx;
                                    (*pOut) = (*pUp);
                                }
                                if((wid*bitsPix)%8 != 0)
                                {
                                    byte* pUp = pSrc + (h+yy) * stride + (w*bitsPix/8) + (wid*bitsPix/8);
                                    byte* pOut = pTrg + yy * stride2 + (wid*bitsPix/8);
                                    (*pOut) = (*pUp);
                                }
                            }
                        }
                        else
                        {
                            for(uint yy = 0 ; yy < hgt ; ++yy) 
                            {
                                // Copies wid times the bytes per pixel from each row; the row
                                // padding in the target is left untouched.
                                for(uint xx = 0 ; xx < wid*bmp_bitpix ; ++xx) 
                                {
                                    byte* pUp = pSrc + (h + yy) * stride + w*bmp_bitpix + xx;
                                    byte* pOut = pTrg + yy * stride2 + xx;
                                    (*pOut) = (*pUp);
                                }
                            }
                        }

                        bmp.UnlockBits(bmpData);

                        list.Add(bmp);
                    }
                }
            }
            catch (System.Exception ex)
            {
                string str = ex.ToString();
            }
            // Unlocked even after an exception, so the source bitmap can still be used by the
            // caller.
            srcImg.UnlockBits(bd);
            
            return list;
        }

        #endregion DOTNET Functions
    }
}
