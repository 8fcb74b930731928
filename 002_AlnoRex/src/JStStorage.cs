/*
 * Serves map objects from a set of binary data files that share one base path, with one file per
 * object kind: lines, strings, symbols, multimedia, connectors and images. A per-category spatial
 * index is kept in a separate tree file. Create or Open sets the paths and calls CreateTreeFile.
 * If the tree file is up to date, CreateTreeFile reads only the data header; otherwise it scans
 * every record, groups record offsets by category into GeoBDSearch trees in system coordinates,
 * and writes those trees behind a category-to-offset index. SearchRect and SearchAll load one
 * category tree at a time into m_tree and return GeoObjIDs carrying the object type and the record
 * offset. GetObject then reopens the matching data file at that offset and builds a Geo object in
 * system coordinates, using the coordinate system and decode flag taken from the data header.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Diagnostics;

using System.Drawing.Drawing2D;
using System.Windows.Forms;

using AlnoRex.StdCtrls;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert.ZaldaVio;

namespace AlnoRex {
    /// <summary>
    /// JSTimsデータプロバイダ
    /// </summary>
    internal class JStStorage : GeoStorage {
        #region Field
        /// <summary>
        /// Base path of the data files without extension; each object kind is read from this path
        /// plus its own extension, such as .ent for lines or .img for images.
        /// </summary>
        private string m_dataFile;
        /// <summary>
        /// Path of the binary index file in the gtree subfolder: an Int32 count, that many Int32
        /// pairs of category ID and tree offset, then the serialized trees.
        /// </summary>
        private string m_treeFile;
        /// <summary>
        /// Passed to every record Read in GetGeoObject; CreateTreeFile overwrites it from the data
        /// header's endian mark, so a value set through IsDecode lasts only until the tree file is
        /// checked or rebuilt.
        /// </summary>
        private bool m_decode = true;

        /// <summary>
        /// Header of the .ent or .img data file, read in CreateTreeFile; it supplies the area
        /// bounds, the coordinate code, the unit code and the endian mark.
        /// </summary>
        private JStFileHeaderV3 m_fileHeader = null;
        /// <summary>
        /// Tree of the category searched last; its extend slot 1 holds that category ID, so
        /// consecutive searches on one category reuse it without rereading the tree file.
        /// </summary>
        private GeoBDSearch m_tree = null;
        /// <summary>
        /// Category ID to Int32 byte offset of that category's tree, read lazily from the head of
        /// the tree file; null until first needed, and reset by Close and after a rebuild so it is
        /// read again.
        /// </summary>
        private Hashtable m_treeTable = null;
        /// <summary>
        /// Offset buffer shared by SearchRect and SearchAll and cleared at the start of each
        /// search; hits are copied into the caller's list before the method returns.
        /// </summary>
        private ArrayList m_searchBuffer = new ArrayList();
        /// <summary>
        /// Optional per-category tree cache consulted by the searches; a key whose value is null
        /// means the tree is loaded on first use and then stored under that key.
        /// </summary>
        private Hashtable m_cashedCategoryTrees = null;
        /// <summary>
        /// Added to positive record times when objects are built; times of zero or less pass
        /// through unchanged.
        /// </summary>
        private long m_baseTimeTick = 0;

        GeoTransrator m_tr = null;                          // 変換器（データ→システム）
        GeoTransrator m_tv = null;                          // 変換器（システム→データ）

        private const string ctDirSep = "\\";
        /// <summary>
        /// Ends with the separator so the tree file name can be appended to the folder name
        /// directly.
        /// </summary>
        private const string ctTreeFolder = "gtree" + ctDirSep;
        private const string ctTreFileExt = ".trx";
        private const string ctEntFileExt = ".ent";
        private const string ctStrFileExt = ".str";
        private const string ctSymFileExt = ".sym";
        private const string ctMmdFileExt = ".mmd";
        private const string ctCntFileExt = ".cnt";
        private const string ctImgFileExt = ".img";

        private const int ctAllocMoreSize = 512;
        #endregion

        #region Property
        /// <summary>
        /// データを解読するかどうか
        /// </summary>
        public bool IsDecode {
            get { return m_decode; }
            set { m_decode = value; }
        }

        /// <summary>
        /// 基準日時
        /// </summary>
        public long BaseTimeTick {
            get { return m_baseTimeTick; }
            set { m_baseTimeTick = value; }
        }

        /// <summary>
        /// データ矩形範囲
        /// [0]：最小経度、[1]：最小緯度、[2]：最大経度、[3]：最大緯度
        /// </summary>
        public double[] DataBounds {
            // Builds the union of all category tree bounds in system coordinates, first checking
            // or rebuilding the tree file if the storage is not ready.
            get {
                PrepareStorage();
                // Starts inverted, with the minimums at MaxValue and the maximums at MinValue, so
                // the first JoinRect takes the first tree's box; while m_treeTable holds no
                // categories, this inverted rectangle is returned.
                double[] rect = new double[] { 
                    double.MaxValue, double.MaxValue, double.MinValue, double.MinValue };

                if (m_treeTable != null) {
                    System.Collections.IDictionaryEnumerator e = m_treeTable.GetEnumerator();
                    while (e.MoveNext()) {
                        int categoryID = (int)e.Key;
                        // Each category tree is loaded into a local tree in turn, so m_tree is
                        // left as it was.
                        GeoBDSearch tree = new GeoBDSearch(0, 0, 0, 0);
                        // Every category reopens the tree file and loads its full tree, so the
                        // cost of this property grows with the number of categories.
                        LoadTreeOfCategory(categoryID, tree);

                        rect = LanvinexMath.JoinRect(rect, tree.DataBounds);
                    }
                }

                return rect;
            }
        }
        #endregion

        #region CTOR
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public JStStorage()
            : base() {
        }
        #endregion

        #region Operation(Base)
        /// <summary>
        /// データストレージを作成
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <param name="mapCoord">Map Coord.</param>
        /// <returns>成功：0、失敗：-1</returns>
        public int Create(string filename, GeoCoord mapCoord) {
            // Root folder and base name come from the given path; the extension is dropped because
            // each object kind adds its own.
            m_root = Path.GetDirectoryName(filename);
            m_name = Path.GetFileNameWithoutExtension(filename);
            m_mapCoord = mapCoord.Clone();

            // ひとまずデフォルトのMapSetからコピーしておく
            string srcPath = GIS.ModulePath + ctDirSep + "CnvFiles" + ctDirSep + "J-STIMS" + ctDirSep + "MapSet" + ctDirSep + "Entities";
            // Seeds the root folder with the default MapSet entity files from the module's
            // CnvFiles folder before any tree is built.
            PathUtil.CopyDirectory(srcPath, m_root);

            // The tree file lives in a gtree subfolder, which must exist before CreateTreeFile
            // opens the tree file for writing.
            if (!Directory.Exists(m_root + ctDirSep + ctTreeFolder)) {
                Directory.CreateDirectory(m_root + ctDirSep + ctTreeFolder);
            }

            // These transformers use AxisSwap true, but CreateTreeFile replaces m_mapCoord and
            // both transformers, with AxisSwap false, once it has read a data header; these
            // settings stay in force only if it stops before that point.
            m_tr = new GeoTransrator(mapCoord, GIS.SystemCoord);
            m_tr.AxisSwap = true;
            m_tv = new GeoTransrator(GIS.SystemCoord, mapCoord);
            m_tv.AxisSwap = true;

            m_dataFile = m_root + ctDirSep + m_name;
            m_treeFile = m_root + ctDirSep + ctTreeFolder + m_name + ctTreFileExt;
            // On failure m_ready stays false, so a later PrepareStorage call tries the build
            // again.
            m_ready = CreateTreeFile(m_dataFile, m_treeFile); ;

            return m_ready ? 0 : -1;
        }

        /// <summary>
        /// データストレージ（ファイル）を開く
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <returns>成功：0、失敗：-1</returns>
        public int Open(string filename) {
            // Drops the index and tree of any previously opened file, so nothing from it is reused
            // for the new path.
            Close();

            m_root = System.IO.Path.GetDirectoryName(filename);
            m_name = System.IO.Path.GetFileNameWithoutExtension(filename);

            // Tokyo datum in seconds is the starting coordinate system, in force until
            // CreateTreeFile reads the real code from the data header.
            m_mapCoord = GeoCoords.TokyoDatum;
            m_mapCoord.Unit = Units.Second;
     
            m_tr = new GeoTransrator(m_mapCoord, GIS.SystemCoord);
            m_tr.AxisSwap = true;
            m_tv = new GeoTransrator(GIS.SystemCoord, m_mapCoord);
            m_tv.AxisSwap = true;

            // Same folder requirement as in Create: the tree file is written inside gtree.
            if (!Directory.Exists(m_root + ctDirSep + ctTreeFolder)) {
                Directory.CreateDirectory(m_root + ctDirSep + ctTreeFolder);
            }

            m_dataFile = m_root + ctDirSep + m_name;
            m_treeFile = m_root + ctDirSep + ctTreeFolder + m_name + ctTreFileExt;

            // The header read inside CreateTreeFile decides the final coordinate system, bounds
            // and decode flag for this storage.
            m_ready = CreateTreeFile(m_dataFile, m_treeFile); ;

            return m_ready ? 0 : -1;
        }

        /// <summary>
        /// 座標が独自仕様のコードを通常のコードに変換する
        /// </summary>
        /// <param name="sysCoord"></param>
        /// <returns></returns>
        private GeoCoord CnvMapCoord(int sysCoord) {
            // Unknown codes leave ret null, and callers must handle a null result.
            GeoCoord ret = null;

            // Each listed code selects one coordinate system, and the plane-system cases also set
            // Zone, from 1 to 19, on the returned object; for example, 0x11000105 gives Japan19W
            // with Zone 5.
            switch (sysCoord) {
                case 0x01000001: ret = GeoCoords.TokyoDatum; break; 
                case 0x01000002: ret = GeoCoords.WorldJGD2000; break;
                case 0x11000101: ret = GeoCoords.Japan19W; ret.Zone = 1; break;
                case 0x11000102: ret = GeoCoords.Japan19W; ret.Zone = 2; break;
                case 0x11000103: ret = GeoCoords.Japan19W; ret.Zone = 3; break;
                case 0x11000104: ret = GeoCoords.Japan19W; ret.Zone = 4; break;
                case 0x11000105: ret = GeoCoords.Japan19W; ret.Zone = 5; break;
                case 0x11000106: ret = GeoCoords.Japan19W; ret.Zone = 6; break;
                case 0x11000107: ret = GeoCoords.Japan19W; ret.Zone = 7; break;
                case 0x11000108: ret = GeoCoords.Japan19W; ret.Zone = 8; break;
                case 0x11000109: ret = GeoCoords.Japan19W; ret.Zone = 9; break;
                case 0x11000110: ret = GeoCoords.Japan19W; ret.Zone = 10; break;
                case 0x11000111: ret = GeoCoords.Japan19W; ret.Zone = 11; break;
                case 0x11000112: ret = GeoCoords.Japan19W; ret.Zone = 12; break;
                case 0x11000113: ret = GeoCoords.Japan19W; ret.Zone = 13; break;
                case 0x11000114: ret = GeoCoords.Japan19W; ret.Zone = 14; break;
                case 0x11000115: ret = GeoCoords.Japan19W; ret.Zone = 15; break;
                case 0x11000116: ret = GeoCoords.Japan19W; ret.Zone = 16; break;
                case 0x11000117: ret = GeoCoords.Japan19W; ret.Zone = 17; break;
                case 0x11000118: ret = GeoCoords.Japan19W; ret.Zone = 18; break;
                case 0x11000119: ret = GeoCoords.Japan19W; ret.Zone = 19; break;

                // This block repeats the zone list with Japan19J instead of Japan19W, in the same
                // order from zone 1 to zone 19.
                case 0x11000201: ret = GeoCoords.Japan19J; ret.Zone = 1; break;
                case 0x11000202: ret = GeoCoords.Japan19J; ret.Zone = 2; break;
                case 0x11000203: ret = GeoCoords.Japan19J; ret.Zone = 3; break;
                case 0x11000204: ret = GeoCoords.Japan19J; ret.Zone = 4; break;
                case 0x11000205: ret = GeoCoords.Japan19J; ret.Zone = 5; break;
                case 0x11000206: ret = GeoCoords.Japan19J; ret.Zone = 6; break;
                case 0x11000207: ret = GeoCoords.Japan19J; ret.Zone = 7; break;
                case 0x11000208: ret = GeoCoords.Japan19J; ret.Zone = 8; break;
                case 0x11000209: ret = GeoCoords.Japan19J; ret.Zone = 9; break;
                case 0x11000210: ret = GeoCoords.Japan19J; ret.Zone = 10; break;
                case 0x11000211: ret = GeoCoords.Japan19J; ret.Zone = 11; break;
                case 0x11000212: ret = GeoCoords.Japan19J; ret.Zone = 12; break;
                case 0x11000213: ret = GeoCoords.Japan19J; ret.Zone = 13; break;
                case 0x11000214: ret = GeoCoords.Japan19J; ret.Zone = 14; break;
                case 0x11000215: ret = GeoCoords.Japan19J; ret.Zone = 15; break;
                case 0x11000216: ret = GeoCoords.Japan19J; ret.Zone = 16; break;
                case 0x11000217: ret = GeoCoords.Japan19J; ret.Zone = 17; break;
                case 0x11000218: ret = GeoCoords.Japan19J; ret.Zone = 18; break;
                case 0x11000219: ret = GeoCoords.Japan19J; ret.Zone = 19; break;

                default: break;
            }


            return ret;
        }

        /// <summary>
        /// データストレージを閉じる
        /// </summary>
        public void Close() {
            // Only in-memory state is dropped, since the readers in this class open their streams
            // per call; clearing m_ready makes the next PrepareStorage check or rebuild the tree
            // file.
            m_ready = false;
            m_treeTable = null;
            m_tree = null;
        }

        /// <summary>
        /// デフォルトの凡例（カテゴリ）を作成
        /// </summary>
        /// <param name="layers"></param>
        /// <returns></returns>
        public bool CreateDefaultLayers(string mapRootPath, GeoLayers layers) {

            // The definition files are looked up directly in mapRootPath; only CategoryDef.xml and
            // LegendDef.xml decide the branch, and DrawOrderDef.xml is just passed on to the
            // loader.
            string categoryPath = mapRootPath + ctDirSep + "CategoryDef.xml";
            string legendPath = mapRootPath + ctDirSep + "LegendDef.xml";
            string drawOrderPath = mapRootPath + ctDirSep + "DrawOrderDef.xml";
            if (File.Exists(categoryPath) && File.Exists(legendPath)) {
                // When the symbol root already points at this map's Symbols folder, the layers
                // count as loaded from these files, and nothing is reloaded.
                if (layers.SymbolRootPath == mapRootPath + ctDirSep + "Symbols") {
                    return true;
                }
                else {
                    // On load failure the layers' error text is copied into LastError and false is
                    // returned, with SymbolRootPath left unchanged.
                    if (!layers.LoadFromZaldaVioV2(categoryPath, legendPath, drawOrderPath)) {
                        LastError = layers.LastError;
                        return false;
                    }
                    // The symbol root is set only after a successful load, so a failed load is
                    // tried again on the next call.
                    layers.SymbolRootPath = mapRootPath + ctDirSep + "Symbols";
                    return true;
                }
            }
            else {
                // Without definition files, one layer per category is built from the tree file;
                // this needs m_treeFile set by Create or Open and the tree file already written.
                if (m_treeTable == null) {
                    m_treeTable = new Hashtable();

                    FileStream fs = new FileStream(m_treeFile, FileMode.Open, FileAccess.Read);
                    BinaryReader br = new BinaryReader(fs);

                    fs.Seek(0, SeekOrigin.Begin);

                    // Reads the count and then the pairs. For example, the values 2, 10, 20, 30,
                    // 412 mean category 10's tree starts at byte 20, just after the 20-byte index,
                    // and category 30's tree starts at byte 412.
                    int n = br.ReadInt32();
                    for (int i = 0; i < n; i++)
                        m_treeTable[br.ReadInt32()] = br.ReadInt32();

                    br.Close();
                    fs.Close();
                }

                // Hashtable enumeration has no defined order, so the layers are added in no fixed
                // category order.
                IDictionaryEnumerator e = m_treeTable.GetEnumerator();
                while (e.MoveNext()) {

                    GeoLayer layer = new GeoLayer();
                    layer.ID = (int)e.Key;

                    // A throwaway tree is loaded only to read the object kind that the build
                    // stamped into extend slot 0.
                    GeoBDSearch subTree = new GeoBDSearch(0, 0, 0, 0);
                    LoadTreeOfCategory(layer.ID, subTree);
                    // Slot 0 holds the GeoObjTypes value stored during the build, and its enum
                    // name, such as Lin, becomes the layer name.
                    GeoObjTypes objType = (GeoObjTypes)(byte)subTree.GetExtendData(0);
                    layer.Name = objType.ToString();

                    // 凡例の生成
                    GeoLegend evalLegend = new GeoLegend();
                    // One legend per layer, whose type matches the category's object kind.
                    evalLegend.LegendType = objType;
                    layer.Legends.Add(evalLegend);

                    layers.AddLayer(layer);
                }

                // Returns true even when the index lists no categories, in which case no layer is
                // added.
                return true;
            }
        }

        /// <summary>
        /// Returns at once when the storage is ready; otherwise it checks or rebuilds the tree file
        /// from the paths set by Create or Open, so one of those must have run first.
        /// </summary>
        private bool PrepareStorage() {
            if (m_ready) return true;

            if (!Directory.Exists(m_root + ctDirSep + ctTreeFolder)) {
                Directory.CreateDirectory(m_root + ctDirSep + ctTreeFolder);
            }

            m_ready = CreateTreeFile(m_dataFile, m_treeFile);
            return m_ready;
        }

        /// <summary>
        /// 座標系の準備
        /// </summary>
        /// <param name="isSwap"></param>
        private void PrepareCoordCnv(bool isSwap) {
            // Rebuilds both transformers with the given axis swap, then replaces m_bounds, which
            // is in data coordinates on entry, with the envelope of its four corners in system
            // coordinates.
            m_tr = new GeoTransrator(m_mapCoord, GIS.SystemCoord);
            m_tr.AxisSwap = isSwap;
            m_tv = new GeoTransrator(GIS.SystemCoord, m_mapCoord);
            m_tv.AxisSwap = isSwap;

            double left = 0, right = 0, top = 0, bottom = 0;
            double x1 = 0, y1 = 0, x2 = 0, y2 = 0, x3 = 0, y3 = 0, x4 = 0, y4 = 0;

            // All four corners are converted because a coordinate change can skew the box edges;
            // taking min and max over the converted corners gives a box that encloses all of them.
            m_tr.Convert(m_bounds[0], m_bounds[1], ref x1, ref y1);		// top-left
            m_tr.Convert(m_bounds[2], m_bounds[1], ref x2, ref y2);		// top-right
            m_tr.Convert(m_bounds[2], m_bounds[3], ref x3, ref y3);		// bottom-right
            m_tr.Convert(m_bounds[0], m_bounds[3], ref x4, ref y4);		// bottom-left

            // The west edge takes the smaller x of the two western corners and the bottom takes
            // the smaller y of the two corners on m_bounds[1], keeping the order min x, min y, max
            // x, max y.
            m_bounds[0] = Math.Min(x1, x4); m_bounds[1] = Math.Min(y1, y2);
            m_bounds[2] = Math.Max(x2, x3); m_bounds[3] = Math.Max(y4, y3);
        }

        /// <summary>
        /// 木構造ファイルを生成
        /// </summary>
        /// <param name="dataFile"></param>
        /// <param name="treeFile"></param>
        /// <returns></returns>
        private bool CreateTreeFile(string dataFile, string treeFile) {
            // A tree file is reused only when it is newer than every data file that exists for
            // this base path, and the .ent or .img file exists; otherwise the code below rebuilds
            // it. For example, editing the .str file after the tree was written forces a rebuild.
            if (File.Exists(treeFile)) {
                DateTime treeLastWriteTime = File.GetLastWriteTime(treeFile);

                string[] exts = new string[] { ctEntFileExt, ctStrFileExt, ctSymFileExt, 
                ctMmdFileExt, ctCntFileExt, ctImgFileExt};
                bool timeOk = true;
                foreach (string ext in exts) {
                    // An equal write time counts as stale, so a data file written in the same
                    // clock tick as the tree file also triggers a rebuild.
                    if (File.Exists(dataFile + ext) &&
                        treeLastWriteTime <= File.GetLastWriteTime(dataFile + ext)) {
                        timeOk = false; break;
                    }
                }
                // Without an .ent or .img file there is no header source, so the existing tree
                // file is not used.
                if (!File.Exists(m_dataFile + ctEntFileExt) && !File.Exists(m_dataFile + ctImgFileExt))
                    timeOk = false;
                if (timeOk) {
                    // データファイルのヘッダ情報を確認
                    FileStream tfs = null;
                    // The .ent header is preferred, and .img is read only when no .ent exists; the
                    // argument 1 or 6 passed to JStFileHeaderV3 follows that choice.
                    if (File.Exists(m_dataFile + ctEntFileExt)) {
                        tfs = new FileStream(m_dataFile + ctEntFileExt, FileMode.Open, FileAccess.Read);
                        m_fileHeader = new JStFileHeaderV3(1);
                    }
                    else if (File.Exists(m_dataFile + ctImgFileExt)) {
                        tfs = new FileStream(m_dataFile + ctImgFileExt, FileMode.Open, FileAccess.Read);
                        m_fileHeader = new JStFileHeaderV3(6);
                    }
                    BinaryReader tbr = new BinaryReader(tfs);
                    m_fileHeader.Read(tbr);
                    tbr.Close(); tfs.Close();

                    // The west edge is the smaller of the north-west and south-west values and the
                    // east edge the larger of the two eastern values, so the box encloses the
                    // whole four-sided area, in data coordinates.
                    m_bounds[0] = Math.Min(m_fileHeader.m_areaNorthWest, m_fileHeader.m_areaSouthWest);
                    m_bounds[1] = m_fileHeader.m_areaSouth;
                    m_bounds[2] = Math.Max(m_fileHeader.m_areaNorthEast, m_fileHeader.m_areaSouthEast);
                    m_bounds[3] = m_fileHeader.m_areaNorth;

                    // Decoding is on only for the endian marks 'l' and 'b'; any other mark turns
                    // it off for every later record read.
                    m_decode = m_fileHeader.m_endian == 'l' || m_fileHeader.m_endian == 'b';

                    // An unknown coordinate code returns false here, which leaves m_ready false.
                    m_mapCoord = CnvMapCoord(m_fileHeader.m_mapCoordinate);
                    if (m_mapCoord == null) return false;
                    // The header's unit code is read as a length unit for plane systems and as an
                    // angle unit otherwise.
                    if (m_mapCoord.IsPlaneCoord)
                        m_mapCoord.Unit = UnitUtil.ParseUnitsFormOldVerLengthUnits(m_fileHeader.m_xUnit);
                    else
                        m_mapCoord.Unit = UnitUtil.ParseUnitsFormOldVerAngleUnits(m_fileHeader.m_xUnit);
                    // For axis-swapped systems the two values of each corner are exchanged on the
                    // bounds themselves.
                    if (m_mapCoord.IsAxisSwap) {
                        double tmp = 0;
                        tmp = m_bounds[0]; m_bounds[0] = m_bounds[1]; m_bounds[1] = tmp;
                        tmp = m_bounds[2]; m_bounds[2] = m_bounds[3]; m_bounds[3] = tmp;
                    }

                    // The transformers are built with AxisSwap false, and m_bounds is converted to
                    // system coordinates; the swap for axis-swapped systems is applied only to the
                    // bounds above.
                    PrepareCoordCnv(false);

                    // No record is read on this path; the existing tree file is used as it is.
                    return true;
                }
            }

            // Rebuild: each category gets its own tree, keyed by category ID in treeTable, and
            // points is reused for every record's box.
            Hashtable treeTable = new Hashtable();
            double[] points = new double[4];
            JStFileReader jfr = null;
            try {
                jfr = new JStFileReader(dataFile);

                // The header is cloned so that m_fileHeader stays usable after the reader is
                // closed.
                m_fileHeader = jfr.Header.Clone();	// データファイルからの構造はコピーしない

                m_bounds[0] = Math.Min(m_fileHeader.m_areaNorthWest, m_fileHeader.m_areaSouthWest);
                m_bounds[1] = m_fileHeader.m_areaSouth;
                m_bounds[2] = Math.Max(m_fileHeader.m_areaNorthEast, m_fileHeader.m_areaSouthEast);
                m_bounds[3] = m_fileHeader.m_areaNorth;

                // Same coordinate, unit, decode and swap setup as on the reuse path, here taken
                // from the reader's header.
                m_mapCoord = CnvMapCoord(m_fileHeader.m_mapCoordinate);
                if (m_mapCoord.IsPlaneCoord)
                    m_mapCoord.Unit = UnitUtil.ParseUnitsFormOldVerLengthUnits(m_fileHeader.m_xUnit);
                else
                    m_mapCoord.Unit = UnitUtil.ParseUnitsFormOldVerAngleUnits(m_fileHeader.m_xUnit);
                m_decode = m_fileHeader.m_endian == 'l' || m_fileHeader.m_endian == 'b';

                if (m_mapCoord.IsAxisSwap) {
                    double tmp = 0;
                    tmp = m_bounds[0]; m_bounds[0] = m_bounds[1]; m_bounds[1] = tmp;
                    tmp = m_bounds[2]; m_bounds[2] = m_bounds[3]; m_bounds[3] = tmp;
                }

                PrepareCoordCnv(false);

                // A copy of the converted system-coordinate bounds, so every new category tree
                // gets the same root area even if m_bounds changes later.
                double[] areaBounds = new double[] { m_bounds[0], m_bounds[1], m_bounds[2], m_bounds[3] };

                // Counts kept records of the current kind, only to pace progress reports.
                int count = 1;
                // The data file name is shown as the progress hint.
                string hint = System.IO.Path.GetFileName(m_dataFile);
                JStLineObject lobj = new JStLineObject();
                // Each kind is read until ReadRecord returns a negative value; the six loops run
                // over one reader in a fixed order: lines, strings, symbols, connectors,
                // multimedia and images.
                while (jfr.ReadRecord(lobj) >= 0) {
                    // Deleted records are left out of the index and do not advance the progress
                    // counter.
                    if (lobj.ExistFlags.isDelete) continue;
                    // Fills points with two corner points, x1, y1, x2, y2, in data coordinates.
                    lobj.GetBoundsRect(points);

                    int categoryID = lobj.CategoryID;
                    // The first record of a category creates its tree and stamps the object kind
                    // into extend slot 0, where the searches and CreateDefaultLayers read it back.
                    if (!treeTable.Contains(categoryID)) {
                        treeTable.Add(categoryID, new GeoBDSearch(areaBounds[0], areaBounds[1], areaBounds[2], areaBounds[3]));
                        ((GeoBDSearch)treeTable[categoryID]).SetExtendData(0, (int)GeoObjTypes.Lin);
                    }
                    GeoBDSearch tree = (GeoBDSearch)treeTable[categoryID];
                    // Each category is expected to hold one object kind; Debug.Assert checks this
                    // only in debug builds.
                    Debug.Assert(tree.GetExtendData(0) == (int)GeoObjTypes.Lin);

                    // Both corners are converted, so the trees and all searches work in system
                    // coordinates.
                    DataToSystem(ref points[0], ref points[1]);
                    DataToSystem(ref points[2], ref points[3]);
    
                    // CurrSeekPos is just past the record that was read, so subtracting the record
                    // size stores the record's start offset, which GetGeoObject later seeks to;
                    // for example, a 48-byte record ending at 1048 is stored as 1000.
                    tree.Insert(points, jfr.CurrSeekPos - lobj.GetRecordSize());

                    // Every 100th kept record reports progress; if DoProgress returns false, the
                    // build stops with false, the finally block closes the reader, and no tree
                    // file is written.
                    if (count % 100 == 0)
                        if (!GrmMainForm.MainForm.DoProgress(this, (int)jfr.CurrSeekPos, (int)jfr.CurrFileSize, hint))
                            return false;
                    count++;
                }

                count = 1;
                JStStringObject sobj = new JStStringObject();
                // String records follow the same pattern, typed Str, and are read from the same
                // reader after the lines.
                while (jfr.ReadRecord(sobj) >= 0) {
                    if (sobj.ExistFlags.isDelete) continue;
                    sobj.GetBoundsRect(points);

                    int categoryID = sobj.CategoryID;
                    if (!treeTable.Contains(categoryID)) {
                        treeTable.Add(categoryID, new GeoBDSearch(areaBounds[0], areaBounds[1], areaBounds[2], areaBounds[3]));
                        ((GeoBDSearch)treeTable[categoryID]).SetExtendData(0, (int)GeoObjTypes.Str);
                    }
                    GeoBDSearch tree = (GeoBDSearch)treeTable[categoryID];
                    Debug.Assert(tree.GetExtendData(0) == (int)GeoObjTypes.Str);

                    DataToSystem(ref points[0], ref points[1]);
                    DataToSystem(ref points[2], ref points[3]);

                    tree.Insert(points, jfr.CurrSeekPos - sobj.GetRecordSize());

                    if (count % 100 == 0)
                        if (!GrmMainForm.MainForm.DoProgress(this, (int)jfr.CurrSeekPos, (int)jfr.CurrFileSize, hint))
                            return false;
                    count++;
                }

                count = 1;
                JStSymbolObject symobj = new JStSymbolObject();
                // Symbol records follow the same pattern, typed Sym.
                while (jfr.ReadRecord(symobj) >= 0) {
                    if (symobj.ExistFlags.isDelete) continue;
                    symobj.GetBoundsRect(points);

                    int categoryID = symobj.CategoryID;
                    if (!treeTable.Contains(categoryID)) {
                        treeTable.Add(categoryID, new GeoBDSearch(areaBounds[0], areaBounds[1], areaBounds[2], areaBounds[3]));
                        ((GeoBDSearch)treeTable[categoryID]).SetExtendData(0, (int)GeoObjTypes.Sym);
                    }
                    GeoBDSearch tree = (GeoBDSearch)treeTable[categoryID];
                    Debug.Assert(tree.GetExtendData(0) == (int)GeoObjTypes.Sym);

                    DataToSystem(ref points[0], ref points[1]);
                    DataToSystem(ref points[2], ref points[3]);

                    tree.Insert(points, jfr.CurrSeekPos - symobj.GetRecordSize());

                    if (count % 100 == 0)
                        if (!GrmMainForm.MainForm.DoProgress(this, (int)jfr.CurrSeekPos, (int)jfr.CurrFileSize, hint))
                            return false;
                    count++;
                }

                count = 1;
                JStConnectorObject conobj = new JStConnectorObject();
                // Connector records follow the same pattern, typed Cnt.
                while (jfr.ReadRecord(conobj) >= 0) {
                    if (conobj.ExistFlags.isDelete) continue;
                    conobj.GetBoundsRect(points);

                    int categoryID = conobj.CategoryID;
                    if (!treeTable.Contains(categoryID)) {
                        treeTable.Add(categoryID, new GeoBDSearch(areaBounds[0], areaBounds[1], areaBounds[2], areaBounds[3]));
                        ((GeoBDSearch)treeTable[categoryID]).SetExtendData(0, (int)GeoObjTypes.Cnt);
                    }
                    GeoBDSearch tree = (GeoBDSearch)treeTable[categoryID];
                    // Unlike the other loops, a connector whose category tree was created for
                    // another kind is skipped rather than asserted, so it is neither indexed nor
                    // counted.
                    if (tree.GetExtendData(0) != (int)GeoObjTypes.Cnt) continue;

                    DataToSystem(ref points[0], ref points[1]);
                    DataToSystem(ref points[2], ref points[3]);

                    tree.Insert(points, jfr.CurrSeekPos - conobj.GetRecordSize());

                    if (count % 100 == 0)
                        if (!GrmMainForm.MainForm.DoProgress(this, (int)jfr.CurrSeekPos, (int)jfr.CurrFileSize, hint))
                            return false;
                    count++;
                }

                count = 1;
                JStMultiMediaObject merobj = new JStMultiMediaObject();
                // Multimedia records follow the same pattern, typed Mmd.
                while (jfr.ReadRecord(merobj) >= 0) {
                    if (merobj.ExistFlags.isDelete) continue;
                    merobj.GetBoundsRect(points);

                    int categoryID = merobj.CategoryID;
                    if (!treeTable.Contains(categoryID)) {
                        treeTable.Add(categoryID, new GeoBDSearch(areaBounds[0], areaBounds[1], areaBounds[2], areaBounds[3]));
                        ((GeoBDSearch)treeTable[categoryID]).SetExtendData(0, (int)GeoObjTypes.Mmd);
                    }
                    GeoBDSearch tree = (GeoBDSearch)treeTable[categoryID];
                    Debug.Assert(tree.GetExtendData(0) == (int)GeoObjTypes.Mmd);

                    DataToSystem(ref points[0], ref points[1]);
                    DataToSystem(ref points[2], ref points[3]);

                    tree.Insert(points, jfr.CurrSeekPos - merobj.GetRecordSize());

                    if (count % 100 == 0)
                        if (!GrmMainForm.MainForm.DoProgress(this, (int)jfr.CurrSeekPos, (int)jfr.CurrFileSize, hint))
                            return false;
                    count++;
                }

                count = 1;
                JStPictureObject picobj = new JStPictureObject();
                // Picture records follow the same pattern, typed Img.
                while (jfr.ReadRecord(picobj) >= 0) {
                    if (picobj.ExistFlags.isDelete) continue;
                    picobj.GetBoundsRect(points);

                    int categoryID = picobj.CategoryID;
                    if (!treeTable.Contains(categoryID)) {
                        treeTable.Add(categoryID, new GeoBDSearch(areaBounds[0], areaBounds[1], areaBounds[2], areaBounds[3]));
                        ((GeoBDSearch)treeTable[categoryID]).SetExtendData(0, (int)GeoObjTypes.Img);
                    }
                    GeoBDSearch tree = (GeoBDSearch)treeTable[categoryID];
                    Debug.Assert(tree.GetExtendData(0) == (int)GeoObjTypes.Img);

                    DataToSystem(ref points[0], ref points[1]);
                    DataToSystem(ref points[2], ref points[3]);

                    tree.Insert(points, jfr.CurrSeekPos - picobj.GetRecordSize());

                    if (count % 100 == 0)
                        if (!GrmMainForm.MainForm.DoProgress(this, (int)jfr.CurrSeekPos, (int)jfr.CurrFileSize, hint))
                            return false;
                    count++;
                }

                // The reader is closed and set to null before writing, so the finally block does
                // not close it a second time.
                jfr.Close(); jfr = null;

                // FileMode.Create truncates any old tree file before the new index and trees are
                // written.
                FileStream fs = new FileStream(treeFile, FileMode.Create, FileAccess.Write);
                BinaryWriter bw = new BinaryWriter(fs);

                // The index holds 2n+1 Int32 values: the count, then an ID and an offset per
                // category. For example, 3 categories give 7 values, or 28 bytes, so the first
                // tree starts at byte 28.
                int[] categoryList = new int[treeTable.Count * 2 + 1];
                categoryList[0] = treeTable.Count;
                // This first pass writes the count followed by zeros, only to reserve space for
                // the index; the real pairs are filled in while the trees are saved.
                foreach (int n in categoryList) {
                    int val = n;
                    bw.Write(val);
                }

                int idx = 0;
                IDictionaryEnumerator e = treeTable.GetEnumerator();
                while (e.MoveNext()) {
                    categoryList[idx * 2 + 1] = (int)e.Key;
                    // The writer's current position becomes the tree's offset, narrowed to int
                    // because the index stores Int32 values.
                    categoryList[idx * 2 + 2] = (int)bw.Seek(0, SeekOrigin.Current);
                    GeoBDSearch tree = (GeoBDSearch)e.Value;
                    // A non-zero result from Save ends the build with false.
                    if (tree.Save(bw) != 0) return false;
                    idx++;
                }

                // Rewinds and overwrites the reserved space with the filled index; the same number
                // of values is written again, so the trees after it are untouched.
                fs.Seek(0, SeekOrigin.Begin); // カテゴリリストの更新
                foreach (int n in categoryList) {
                    int val = n;
                    bw.Write(val);
                }

                bw.Flush();
                bw.Close();
                fs.Close();

                // Dropping the cached index makes LoadTreeOfCategory read the offsets again from
                // the new file.
                if (m_treeTable != null) {
                    m_treeTable.Clear();
                    m_treeTable = null;
                }

                return true;
            }
            catch (Exception e) {
                // Any exception during the rebuild gives false, with LastError set to a Japanese
                // or English message plus the exception text, chosen by GIS.IsLangJp.
                bool isLangJp = GIS.IsLangJp;
                LastError = isLangJp ? "ツリーファイルの生成でエラーが発生しました。 " + e.ToString()
                    : "fail to create tree file. " + e.ToString();
                return false;
            }
            finally {
                // Covers every early return and exception, including a progress cancel, while the
                // reader is still open.
                if (jfr != null) jfr.Close();
            }
        }
        #endregion

        #region Operation(GeoStorage)
        /// <summary>
        /// Loads the saved tree of one category into the caller's tree and returns false when the
        /// index has no entry for that category; the index is read from the head of the tree file
        /// once and kept in m_treeTable.
        /// </summary>
        private bool LoadTreeOfCategory(int categoryID, GeoBDSearch tree) {
            if (m_treeTable == null) {
                m_treeTable = new Hashtable();

                FileStream tfs = new FileStream(m_treeFile, FileMode.Open, FileAccess.Read);
                BinaryReader tbr = new BinaryReader(tfs);

                tfs.Seek(0, SeekOrigin.Begin);

                int n = tbr.ReadInt32();
                // A duplicate ID in the index would keep the offset read last.
                for (int i = 0; i < n; i++)
                    m_treeTable[tbr.ReadInt32()] = tbr.ReadInt32();

                tbr.Close();
                tfs.Close();
            }

            if (m_treeTable.Contains(categoryID)) {
                FileStream fs = new FileStream(m_treeFile, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);

                // Seeks straight to the stored offset; tree.Load must read exactly the bytes that
                // Save wrote for this category.
                long treePos = (int)m_treeTable[categoryID];
                fs.Seek(treePos, SeekOrigin.Begin);
                tree.Load(br);

                br.Close();
                fs.Close();

                return true;
            }
            else
                return false;
        }

        public override void DataToSystem(ref double x, ref double y) {
            // Converts one point in place through m_tr, which exists only after Create, Open or
            // CreateTreeFile has built it.
            m_tr.Convert(ref x, ref y);
        }

        /// <summary>
        /// 座標値配列（マルチパートは非サポート）座標系変換
        /// </summary>
        /// <param name="pointCount"></param>
        /// <param name="points"></param>
        public override void DataToSystem(int pointCount, double[] points) {
            // points holds pointCount x,y pairs, converted in place as a single part.
            m_tr.Convert(pointCount, points);
        }

        public override void SystemToData(ref double x, ref double y) {
            // Inverse of the single-point DataToSystem, converted in place through m_tv.
            m_tv.Convert(ref x, ref y);
        }

        public override void SystemToData(int pointCount, double[] points) {
            // Inverse of the array DataToSystem, with pointCount x,y pairs converted in place.
            m_tv.Convert(pointCount, points);
        }

        public int SearchRect(int categoryID, double[] bounds, ArrayList list) {
            // Returns -1 when the tree file cannot be prepared or the category has no tree in the
            // index.
            if (!PrepareStorage()) return -1;

            // 四角で矩形範囲を設定
            double[] buff = new double[]{ bounds[0], bounds[1], 
                                          bounds[0], bounds[3],
                                          bounds[2], bounds[3],
                                          bounds[2], bounds[1] }; 	// 矩形の4隅を取り出す
            // The search box is taken from the four corners, with [0],[1] read as one corner and
            // [2],[3] as the opposite one.
            double[] searchArea = LanvinexMath.GetBounds(buff.Length / 2, buff);

            // A cached entry that is still null is loaded, tagged with the category ID and stored;
            // the cached tree then becomes the current one.
            if (m_cashedCategoryTrees != null && m_cashedCategoryTrees.Contains(categoryID)) {
                GeoBDSearch tree = (GeoBDSearch)m_cashedCategoryTrees[categoryID];
                if (tree == null) {
                    tree = new GeoBDSearch(0, 0, 0, 0);
                    if (!LoadTreeOfCategory(categoryID, tree)) return -1;
                    tree.SetExtendData(1, categoryID); // 該当するテーブルにＩＤをセット
                    m_cashedCategoryTrees[categoryID] = tree;
                }
                m_tree = tree;
            }
            // Reloads only when the current tree belongs to another category, using extend slot 1
            // for the check; two searches on category 7 in a row read the tree file once.
            if (m_tree == null || m_tree.GetExtendData(1) != categoryID) {
                m_tree = new GeoBDSearch(0, 0, 0, 0);
                if (!LoadTreeOfCategory(categoryID, m_tree)) return -1;
                m_tree.SetExtendData(1, categoryID); // 該当するテーブルにＩＤをセット
            }
            
            // ツリー内を検索し検索バッファにオフセットを登録
            m_searchBuffer.Clear();
            // Fills the shared buffer with the record offsets whose boxes meet the search area.
            m_tree.Search(searchArea, m_searchBuffer);

            // Every hit gets the tree's object kind from slot 0 and this storage's ID.
            int objType = m_tree.GetExtendData(0);
            for (int i = 0; i < m_searchBuffer.Count; i++) {
                    // Offsets come back as long and are narrowed to int for GeoObjID, so records
                    // are addressed by offsets up to int.MaxValue.
                    GeoObjID objID = new GeoObjID((GeoObjTypes)(byte)objType, m_storageID, (int)(long)m_searchBuffer[i]);
                    list.Add(objID);
            }
            // Returns the list's full count, which includes any entries the caller added before.
            return list.Count;
        }

        public int SearchAll(int categoryID, ArrayList list) {
            // Uses the same category tree selection as SearchRect, but collects every offset in
            // the tree instead of only those inside an area.
            if (!PrepareStorage()) return -1;

            if (m_cashedCategoryTrees != null && m_cashedCategoryTrees.Contains(categoryID)) {
                GeoBDSearch tree = (GeoBDSearch)m_cashedCategoryTrees[categoryID];
                if (tree == null) {
                    tree = new GeoBDSearch(0, 0, 0, 0);
                    if (!LoadTreeOfCategory(categoryID, tree)) return -1;
                    tree.SetExtendData(1, categoryID); // 該当するテーブルにＩＤをセット
                    m_cashedCategoryTrees[categoryID] = tree;
                }
                m_tree = tree;
            }

            if (m_tree == null || m_tree.GetExtendData(1) != categoryID) {
                m_tree = new GeoBDSearch(0, 0, 0, 0);
                if (!LoadTreeOfCategory(categoryID, m_tree)) return -1;
                m_tree.SetExtendData(1, categoryID); // 該当するテーブルにＩＤをセット
            }
            
            // ツリー内を検索し検索バッファにオフセットを登録
            m_searchBuffer.Clear();
            // Fills the shared buffer with every record offset stored in the category's tree.
            m_tree.Search(m_searchBuffer);

            int objType = m_tree.GetExtendData(0);
            for (int i = 0; i < m_searchBuffer.Count; i++) {
                GeoObjID objID = new GeoObjID((GeoObjTypes)(byte)objType, m_storageID, (int)(long)m_searchBuffer[i]);
                list.Add(objID);
            }
            return list.Count;
        }

        public GeoObject GetObject(GeoObjID objID) {
            // Makes sure the tree file is ready, and therefore the header and transformers are
            // set, before a record is read; returns null if the tree file cannot be prepared.
            if (!PrepareStorage()) return null;
            return GetGeoObject(objID);
        }
        #endregion

        #region Operation(Properitary)
        private GeoBDSearch PrepareTransactionTree(int categoryID, GeoObjTypes objType) {
            return null;
        }

        /// <summary>
        /// Opens the data file of the id's object kind, reads one record at id.Index, converts its
        /// coordinates to system coordinates and wraps it in the matching Geo object.
        /// </summary>
        private GeoObject GetGeoObject(GeoObjID id) {
            string ext; FileStream fs; BinaryReader br; 

            switch (id.ObjType) {
                case GeoObjTypes.Lin:
                    ext = m_dataFile + ctEntFileExt;
                    fs = new FileStream(ext, FileMode.Open, FileAccess.Read);
                    br = new BinaryReader(fs);

                    // Index is the record's start offset stored during the tree build; it is also
                    // passed to Read together with m_decode.
                    fs.Seek(id.Index, SeekOrigin.Begin);
                    JStLineObject lobj = new JStLineObject();
                    lobj.Read(br, id.Index, m_decode);
                    br.Close(); fs.Close();

                    // Points are flat x,y pairs, converted in place before they are copied into
                    // the polyline.
                    for (int i = 0; i < lobj.PointCount; i++)
                        DataToSystem(ref lobj.Points[2 * i], ref lobj.Points[2 * i + 1]);

                    GeoPolyline pline = new GeoPolyline();
                    pline.LayerID = lobj.CategoryID;
                    // Positive times are shifted by m_baseTimeTick, while zero or negative values
                    // pass through; for example, TimeSE 500 with a base of 1000 gives TimeS 1500,
                    // and 0 stays 0.
                    pline.TimeS = (lobj.TimeSE <= 0) ? lobj.TimeSE : lobj.TimeSE + m_baseTimeTick;
                    pline.TimeE = (lobj.TimeES <= 0) ? lobj.TimeES : lobj.TimeES + m_baseTimeTick;
                    pline.SetPoints(lobj.PointCount, lobj.Points);
                    // ExtAttrs keeps a fixed slot per attribute, with index 0 for info 1, 1 for
                    // info 2 and 2 for info 3, and earlier missing ones filled with 0; only info 3
                    // gives [0, 0, text], and info 1 plus info 3 gives [info1, 0, text].
                    if (lobj.ExistFlags.isExtendInfo1) {
                        if (pline.ExtAttrs == null) pline.ExtAttrs = new ArrayList();
                        pline.ExtAttrs.Add(lobj.ExtendInfo1);
                    }
                    if (lobj.ExistFlags.isExtendInfo2) {
                        if (pline.ExtAttrs == null) { 
                            pline.ExtAttrs = new ArrayList();
                            pline.ExtAttrs.Add(0);   // Attr1, Attr2を埋める
                        }
                        pline.ExtAttrs.Add(lobj.ExtendInfo2);
                    }
                    if (lobj.ExistFlags.isExtendInfo3) {
                        if (pline.ExtAttrs == null) {
                            pline.ExtAttrs = new ArrayList();
                            pline.ExtAttrs.Add(0);   // Attr1, Attr2, Attr3を埋める
                            pline.ExtAttrs.Add(0);
                        }
                        while (pline.ExtAttrs.Count < 2) pline.ExtAttrs.Add(0);
                        pline.ExtAttrs.Add(lobj.ExtendInfo3AsString);
                    }

                    return pline;
                case GeoObjTypes.Str:
                    ext = m_dataFile + ctStrFileExt;

                    fs = new FileStream(ext, FileMode.Open, FileAccess.Read);
                    br = new BinaryReader(fs);

                    fs.Seek(id.Index, SeekOrigin.Begin);
                    JStStringObject sobj = new JStStringObject();
                    sobj.Read(br, id.Index, m_decode);
                    br.Close(); fs.Close();

                    // Both the anchor and the direction point are converted, and the text angle is
                    // taken from their difference in system coordinates.
                    double x = sobj.X;
                    double y = sobj.Y;
                    DataToSystem(ref x, ref y);
                    sobj.X = x;
                    sobj.Y = y;
                    x = sobj.DirX;
                    y = sobj.DirY;
                    DataToSystem(ref x, ref y);
                    sobj.DirX = x;
                    sobj.DirY = y;

                    double dirX = sobj.DirX - sobj.X;
                    double dirY = sobj.DirY - sobj.Y;

                    GeoText text = new GeoText();
                    text.LayerID = sobj.CategoryID;
                    text.TimeS = (sobj.TimeSE <= 0) ? sobj.TimeSE : sobj.TimeSE + m_baseTimeTick;
                    text.TimeE = (sobj.TimeES <= 0) ? sobj.TimeES : sobj.TimeES + m_baseTimeTick;
                    text.X = sobj.X;
                    text.Y = sobj.Y;
                    text.Text = sobj.StrCode;
                    // The angle is in degrees from the x axis, between -180 and 180; a direction
                    // of (1, 1) gives 45.
                    text.TextAngle = 180 * Math.Atan2(dirY, dirX) / Math.PI;
                    text.TextBasePos = (byte)sobj.BasePos;
                    text.TextFontDir = (byte)sobj.BaseDir;

                    // Uses the same fixed ExtAttrs slot layout as the line case.
                    if (sobj.ExistFlags.isExtendInfo1) {
                        if (text.ExtAttrs == null) text.ExtAttrs = new ArrayList();
                        text.ExtAttrs.Add(sobj.ExtendInfo1);
                    }
                    if (sobj.ExistFlags.isExtendInfo2) {
                        if (text.ExtAttrs == null) {
                            text.ExtAttrs = new ArrayList();
                            text.ExtAttrs.Add(0);   // Attr1, Attr2を埋める
                        }
                        text.ExtAttrs.Add(sobj.ExtendInfo2);
                    }
                    if (sobj.ExistFlags.isExtendInfo3) {
                        if (text.ExtAttrs == null) {
                            text.ExtAttrs = new ArrayList();
                            text.ExtAttrs.Add(0);   // Attr1, Attr2, Attr2を埋める
                            text.ExtAttrs.Add(0);
                        }
                        while (text.ExtAttrs.Count < 2) text.ExtAttrs.Add(0);
                        text.ExtAttrs.Add(sobj.ExtendInfo3AsString);
                    }
                    return text;
                case GeoObjTypes.Sym:
                    ext = m_dataFile + ctSymFileExt;
                    fs = new FileStream(ext, FileMode.Open, FileAccess.Read);
                    br = new BinaryReader(fs);

                    fs.Seek(id.Index, SeekOrigin.Begin);
                    JStSymbolObject sobj2 = new JStSymbolObject();
                    sobj2.Read(br, id.Index, m_decode);
                    br.Close(); fs.Close();

                    // Reuses the x and y locals declared in the string case of the same switch.
                    x = sobj2.X;
                    y = sobj2.Y;
                    DataToSystem(ref x, ref y);
                    sobj2.X = x;
                    sobj2.Y = y;

                    GeoPoint symbol = new GeoPoint();
                    symbol.LayerID = sobj2.CategoryID;
                    symbol.TimeS = (sobj2.TimeSE <= 0) ? sobj2.TimeSE : sobj2.TimeSE + m_baseTimeTick;
                    symbol.TimeE = (sobj2.TimeES <= 0) ? sobj2.TimeES : sobj2.TimeES + m_baseTimeTick;
                    symbol.X = sobj2.X;
                    symbol.Y = sobj2.Y;
                    symbol.TextBasePos = (byte)sobj2.BasePos;
                    // Uses the same fixed ExtAttrs slot layout as the line case.
                    if (sobj2.ExistFlags.isExtendInfo1) {
                        if (symbol.ExtAttrs == null) symbol.ExtAttrs = new ArrayList();
                        symbol.ExtAttrs.Add(sobj2.ExtendInfo1);
                    }
                    if (sobj2.ExistFlags.isExtendInfo2) {
                        if (symbol.ExtAttrs == null) {
                            symbol.ExtAttrs = new ArrayList();
                            symbol.ExtAttrs.Add(0);   // Attr1, Attr2を埋める
                        }
                        symbol.ExtAttrs.Add(sobj2.ExtendInfo2);
                    }
                    if (sobj2.ExistFlags.isExtendInfo3) {
                        if (symbol.ExtAttrs == null) {
                            symbol.ExtAttrs = new ArrayList();
                            symbol.ExtAttrs.Add(0);   // Attr1, Attr2, Attr2を埋める
                            symbol.ExtAttrs.Add(0);
                        }
                        while (symbol.ExtAttrs.Count < 2) symbol.ExtAttrs.Add(0);
                        symbol.ExtAttrs.Add(sobj2.ExtendInfo3AsString);
                    }
                    return symbol;
                case GeoObjTypes.Mmd:
                    ext = m_dataFile + ctMmdFileExt;
                    fs = new FileStream(ext, FileMode.Open, FileAccess.Read);
                    br = new BinaryReader(fs);

                    fs.Seek(id.Index, SeekOrigin.Begin);
                    JStMultiMediaObject mobj = new JStMultiMediaObject();
                    mobj.Read(br, id.Index, m_decode);
                    br.Close(); fs.Close();

                    x = mobj.X;
                    y = mobj.Y;
                    DataToSystem(ref x, ref y);
                    mobj.X = x;
                    mobj.Y = y;

                    GeoPoint merkey = new GeoPoint();
                    merkey.LayerID = mobj.CategoryID;
                    merkey.TimeS = (mobj.TimeSE <= 0) ? mobj.TimeSE : mobj.TimeSE + m_baseTimeTick;
                    merkey.TimeE = (mobj.TimeES <= 0) ? mobj.TimeES : mobj.TimeES + m_baseTimeTick;
                    merkey.X = mobj.X;
                    merkey.Y = mobj.Y;
                    // The title becomes the point's text and the contents path is kept for the
                    // point, with coordinates already in system coordinates.
                    merkey.Text = mobj.Title;
                    merkey.Contents = mobj.ContentsPath;
                    // Uses the same fixed ExtAttrs slot layout as the line case.
                    if (mobj.ExistFlags.isExtendInfo1) {
                        if (merkey.ExtAttrs == null) merkey.ExtAttrs = new ArrayList();
                        merkey.ExtAttrs.Add(mobj.ExtendInfo1);
                    }
                    if (mobj.ExistFlags.isExtendInfo2) {
                        if (merkey.ExtAttrs == null) {
                            merkey.ExtAttrs = new ArrayList();
                            merkey.ExtAttrs.Add(0);   // Attr1, Attr2を埋める
                        }
                        merkey.ExtAttrs.Add(mobj.ExtendInfo2);
                    }
                    if (mobj.ExistFlags.isExtendInfo3) {
                        if (merkey.ExtAttrs == null) {
                            merkey.ExtAttrs = new ArrayList();
                            merkey.ExtAttrs.Add(0);   // Attr1, Attr2, Attr2を埋める
                            merkey.ExtAttrs.Add(0);
                        }
                        while (merkey.ExtAttrs.Count < 2) merkey.ExtAttrs.Add(0);
                        merkey.ExtAttrs.Add(mobj.ExtendInfo3AsString);
                    }
                    return merkey;
                case GeoObjTypes.Cnt:
                    ext = m_dataFile + ctCntFileExt;
                    fs = new FileStream(ext, FileMode.Open, FileAccess.Read);
                    br = new BinaryReader(fs);

                    fs.Seek(id.Index, SeekOrigin.Begin);
                    JStConnectorObject cobj = new JStConnectorObject();
                    cobj.Read(br, id.Index, m_decode);
                    br.Close(); fs.Close();

                    x = cobj.X;
                    y = cobj.Y;
                    DataToSystem(ref x, ref y);
                    cobj.X = x;
                    cobj.Y = y;

                    GeoPoint conect = new GeoPoint();
                    conect.LayerID = cobj.CategoryID;
                    conect.TimeS = (cobj.TimeSE <= 0) ? cobj.TimeSE : cobj.TimeSE + m_baseTimeTick;
                    conect.TimeE = (cobj.TimeES <= 0) ? cobj.TimeES : cobj.TimeES + m_baseTimeTick;
                    conect.X = cobj.X;
                    conect.Y = cobj.Y;
                    // Uses the same fixed ExtAttrs slot layout as the line case.
                    if (cobj.ExistFlags.isExtendInfo1) {
                        if (conect.ExtAttrs == null) conect.ExtAttrs = new ArrayList();
                        conect.ExtAttrs.Add(cobj.ExtendInfo1);
                    }
                    if (cobj.ExistFlags.isExtendInfo2) {
                        if (conect.ExtAttrs == null) {
                            conect.ExtAttrs = new ArrayList();
                            conect.ExtAttrs.Add(0);   // Attr1, Attr2を埋める
                        }
                        conect.ExtAttrs.Add(cobj.ExtendInfo2);
                    }
                    if (cobj.ExistFlags.isExtendInfo3) {
                        if (conect.ExtAttrs == null) {
                            conect.ExtAttrs = new ArrayList();
                            conect.ExtAttrs.Add(0);   // Attr1, Attr2, Attr2を埋める
                            conect.ExtAttrs.Add(0);
                        }
                        while (conect.ExtAttrs.Count < 2) conect.ExtAttrs.Add(0);
                        conect.ExtAttrs.Add(cobj.ExtendInfo3AsString);
                    }
                    return conect;
                case GeoObjTypes.Img:
                    ext = m_dataFile + ctImgFileExt;
                    fs = new FileStream(ext, FileMode.Open, FileAccess.Read);
                    br = new BinaryReader(fs);

                    fs.Seek(id.Index, SeekOrigin.Begin);
                    JStPictureObject pobj = new JStPictureObject();
                    pobj.Read(br, id.Index, m_decode);
                    br.Close(); fs.Close();

                    // The image's outline points are flat x,y pairs, converted in place before
                    // SetPoints copies them.
                    for (int i = 0; i < pobj.PointCount; i++)
                        DataToSystem(ref pobj.Points[2 * i], ref pobj.Points[2 * i + 1]);

                    GeoImage img = new GeoImage();
                    img.LayerID = pobj.CategoryID;
                    img.TimeS = (pobj.TimeSE <= 0) ? pobj.TimeSE : pobj.TimeSE + m_baseTimeTick;
                    img.TimeE = (pobj.TimeES <= 0) ? pobj.TimeES : pobj.TimeES + m_baseTimeTick;
                    img.Text = pobj.Title;
                    img.Contents = pobj.ImagePath;
                    img.SetPoints(pobj.PointCount, pobj.Points);
                    // Uses the same fixed ExtAttrs slot layout as the line case.
                    if (pobj.ExistFlags.isExtendInfo1) {
                        if (img.ExtAttrs == null) img.ExtAttrs = new ArrayList();
                        img.ExtAttrs.Add(pobj.ExtendInfo1);
                    }
                    if (pobj.ExistFlags.isExtendInfo2) {
                        if (img.ExtAttrs == null) {
                            img.ExtAttrs = new ArrayList();
                            img.ExtAttrs.Add(0);   // Attr1, Attr2を埋める
                        }
                        img.ExtAttrs.Add(pobj.ExtendInfo2);
                    }
                    if (pobj.ExistFlags.isExtendInfo3) {
                        if (img.ExtAttrs == null) {
                            img.ExtAttrs = new ArrayList();
                            img.ExtAttrs.Add(0);   // Attr1, Attr2, Attr2を埋める
                            img.ExtAttrs.Add(0);
                        }
                        while (img.ExtAttrs.Count < 2) img.ExtAttrs.Add(0);
                        img.ExtAttrs.Add(pobj.ExtendInfo3AsString);
                    }
                    return img;
            }

            // Reached for object kinds with no case in the switch above.
            return null;
        }
        #endregion

        #region Operation(IGeoDataAnalyzable)
        /// <summary>
        /// 同一属性値ハッシュ
        /// </summary>
        /// <param name="layerId">レイヤID</param>
        /// <param name="attrIndex">評価項目のインデックス</param>
        /// <param name="hash">属性値の異なるリスト（キー値：属性値 ⇒ ハッシュ値：オフセット）</param>
        /// <returns>0：成功（キャンセルも含む）、-1：読み込み失敗（読み込みがサポートされていないものを含む）</returns>
        public int GetAttrValueHash(int sessionID, int layerID, int attrIndex, Hashtable hash) {
            return -1;
        }
        #endregion
    }
}
