/*
 * Talks to OGC Web Map Service servers over HTTP. MapServer holds one server's settings and, once
 * its capabilities document is parsed, the version, service and capability data, the chosen
 * SRS/CRS and image type, and a default map rectangle. WebMapService keeps servers by name, reads
 * them from RemoteMaps.ini, and fetches and parses GetCapabilities responses through files in the
 * temp directory. It also builds GetMap requests whose images it composites into one bitmap,
 * caching each fetched image as a PNG indexed by wms_cache.xml. GetCapabilities must succeed
 * first: the SetDefault methods return early until then, and requests carry an empty version.
 * GetCapabilities and GetRemoteImage catch their errors and store the message in LastError.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Drawing;

namespace AlnoRex.WMS
{
    #region MapServerクラス
    /// <summary>
    /// WMSサーバ毎に初期化、情報保持のためのクラス
    /// </summary>
    public class MapServer
    {
        string          m_serverName;
        string          m_url;
        string          m_serviceName;
        bool            m_bEnableTransparent;
        string          m_encodeing;
        string          m_imageType;
        string          m_srsType;
        string          m_srs;

        /// <summary>
        /// The setter stores a new MapRect built from the value rather than the passed object. The
        /// getter returns null until ParseFromXML or the setter has run.
        /// </summary>
        public MapRect DefaultMapRect
        {
            get { return m_defMapRect; }
            set { m_defMapRect = new MapRect(value); }
        }

        /// <summary>
        /// Layer names taken from the ini line; null until SetInitLayers runs.
        /// </summary>
        ArrayList        m_initLayers = null;

        string          m_attrVersion;
        MSService       m_service;
        MSCapability    m_capability;
        /// <summary>
        /// Set true by GetCapabilities after a successful parse. While false, GetCapabilities sends
        /// a new request and both SetDefault methods do nothing.
        /// </summary>
        bool            m_bGotCapability;
        MapRect m_defMapRect;

        /// <summary>
        /// WMSサーバの名称を返すプロパティ
        /// </summary>
        public string Name
        {
            get { return m_serverName; }
        }
        /// <summary>
        /// WMSサーバのアドレスを返すプロパティ
        /// </summary>
        public string URL
        {
            get { return m_url; }
        }
        /// <summary>
        /// WMSサーバが追加するパラメータを返すプロパティ
        /// </summary>
        public string ServiceName
        {
            get { return m_serviceName; }
        }
        /// <summary>
        /// WMSサーバが背景透過をいているかを返すプロパティ
        /// </summary>
        public bool EnableTransparent
        {
            get { return m_bEnableTransparent; }
        }
        /// <summary>
        /// WMSサーバとの通信エンコードを返すプロパティ
        /// </summary>
        public string Encode
        {
            get { return m_encodeing; }
        }
        /// <summary>
        /// WMSサーバから画像を取得する時の形式を返すプロパティ
        /// </summary>
        public string ImageType
        {
            get { return m_imageType; }
            set { m_imageType = value; }
        }
        /// <summary>
        /// WMSサーバから画像を取得する時のCRS/SRS形式を返すプロパティ
        /// </summary>
        public string SRSType
        {
            get { return m_srsType; }
        }
        /// <summary>
        /// WMSサーバから画像を取得する時のCRS/SRSを返すプロパティ
        /// </summary>
        public string SRS
        {
            get { return m_srs; }
            set { m_srs = value; }
        }
        /// <summary>
        /// WMSサーバの通信プロトコルバージョンを返すプロパティ
        /// </summary>
        public string Version
        {
            get { return m_attrVersion; }
        }
        /// <summary>
        /// WMSサーバから返される情報を保持したMSServiceクラスを返すプロパティ
        /// </summary>
        public MSService Service
        {
            get { return m_service; }
        }
        /// <summary>
        /// WMSサーバから返される情報を保持したMSCapabilityクラスを返すプロパティ
        /// </summary>
        public MSCapability Capability
        {
            get { return m_capability; }
        }
        /// <summary>
        /// 最初にWMSサーバから情報を取得した時に自動的に表示されるレイヤのリストを返すプロパティ
        /// </summary>
        public ArrayList InitLayers
        {
            get { return m_initLayers; }
        }
        /// <summary>
        /// MapServerから能力情報の取得成功/未取得 を返す/設定するプロパティ
        /// </summary>
        public bool IsGotCapability
        {
            get { return m_bGotCapability; }
            set { m_bGotCapability = value; }
        }

        /// <summary>
        /// WMSサーバのリクエスト情報を初期化させるコンストラクタ
        /// </summary>
        /// <param name="name">WMSサーバ名</param>
        /// <param name="url">WMSサーバアドレス</param>
        /// <param name="serviceName">WMSサーバ追加パラメータ </param>
        /// <param name="bEnableTransparent">WMSサーバ 背景透過対応</param>
        /// <param name="encode">WMSサーバ 通信エンコード</param>
        public MapServer( string name, string url, string serviceName, bool bEnableTransparent, string encode )
        {
            m_serverName = name;
            m_url = url;
            m_serviceName = serviceName;
            m_bEnableTransparent = bEnableTransparent;
            m_encodeing = encode;
            // Image type and SRS start empty and are filled by SetDefaultImageType, SetDefaultSRS
            // or their setters once capabilities are known.
            m_imageType = "";
            m_srsType = "";
            m_srs = "";
            m_bGotCapability = false;
            m_attrVersion = "";
            m_service = null;
            m_capability = null;
            m_defMapRect = null;
        }

        /// <summary>
        /// WMSサーバ取得後に自動的に表示されるレイヤを設定する
        /// </summary>
        /// <param name="list">レイヤ名の一覧</param>
        public void SetInitLayers(ArrayList list)
        {
            // A shallow copy, so later changes to the caller's list do not alter this server's
            // list. A null list throws here.
            m_initLayers = (ArrayList)list.Clone();
        }

        /// <summary>
        /// WMSサーバから標準的に扱える画像形式を取得する
        /// </summary>
        public void SetDefaultImageType()
        {
            // Does nothing before capabilities are parsed or when the server lists no GetMap
            // request.
            if (IsGotCapability == false)
                return;
            if (Capability.Requests.Contains("GetMap") == false)
                return;
            MSRequest request = Capability.Requests["GetMap"] as MSRequest;
            // With no formats the type is cleared, and a single format is used as is.
            if (request.Formats.Count == 0) {
                ImageType = "";
            } else if( request.Formats.Count == 1) {
                ImageType = (string)request.Formats[0];
            } else {
                // 最初にPNG、次にJPEG 形式を探す
                string[] arraPriority = { "png", "jpg" };
                bool bFind = false;
                // Each priority term is searched across every format before the next term is
                // tried, so a png format wins even when a jpg format is listed earlier. Matching
                // is a case-sensitive substring test; for example "image/png" matches "png". If
                // nothing matches, ImageType keeps its previous value.
                for (int i = 0; i < arraPriority.Length && bFind == false; i++) {
                    string pri = arraPriority[i];
                    foreach (string format in request.Formats) {
                        if (format.Contains(pri)) {
                            bFind = true;
                            ImageType = format;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the SRS (srs parameter) or CRS (crs parameter) for requests from the
        /// capability's LayerInfo. The SRS list is used if it is non-empty, otherwise the CRS list,
        /// and m_srsType records which one applies.
        /// </summary>
        public void SetDefaultSRS()
        {
            MSLayer layerInfo = null;

            if (IsGotCapability == false)
                return;
            layerInfo = Capability.LayerInfo;
            if (layerInfo.SRSs != null && layerInfo.SRSs.Count > 0) {
                // The first EPSG code in list order is the fallback. For example,
                // ["CRS:84","EPSG:3857","EPSG:4326"] gives EPSG:3857 here, which is then replaced
                // below by EPSG:4326. If no EPSG code is listed, the previous values stay.
                foreach (string srs in layerInfo.SRSs) {
                    if (srs.StartsWith("EPSG:"))
                    {
                        m_srsType = "srs";
                        m_srs = srs;
                        break;
                    }
                }
                // EPSG:4612 is preferred over EPSG:4326 when both are listed.
                if (layerInfo.SRSs.Contains("EPSG:4612")) // JGD2000のlat-lon
                {
                    m_srsType = "srs";
                    m_srs = "EPSG:4612";
                }
                else if (layerInfo.SRSs.Contains("EPSG:4326")) // WGS84
                {
                    m_srsType = "srs";
                    m_srs = "EPSG:4326";
                }
            }
            else if (layerInfo.CRSs != null && layerInfo.CRSs.Count > 0) {
                // Applies the same selection to the CRS list. This branch is reached only when the
                // SRS list is null or empty.
                foreach (string crs in layerInfo.CRSs) {
                    if (crs.StartsWith("EPSG:"))
                    {
                        m_srsType = "crs";
                        m_srs = crs;
                        break;
                    }
                }
                if (layerInfo.CRSs.Contains("EPSG:4612")) // JGD2000のlat-lon
                {
                    m_srsType = "crs";
                    m_srs = "EPSG:4612";
                }
                else if (layerInfo.CRSs.Contains("EPSG:4326")) // WGS84
                {
                    m_srsType = "crs";
                    m_srs = "EPSG:4326";
                }
            }
        }

        /// <summary>
        /// WMSサーバから入手したCapabilitiesXMLファイルのデータを読み込む
        /// </summary>
        /// <param name="pathXML">XMLファイルのパス</param>
        /// <param name="bIgnoreResolver">XMLリゾルバのエラーを無視する</param>
        public void ParseFromXML( string pathXML, bool bIgnoreResolver )
        {
            XmlDocument docCapa = null;
            XmlElement elemRoot = null;
            XmlNodeList nodelistService = null;
            XmlNodeList nodelistCapabiity = null;

            // With bIgnoreResolver set, the reader resolves no external references such as a DTD.
            XmlTextReader reader = new XmlTextReader( pathXML );
            try
            {
                reader.WhitespaceHandling = WhitespaceHandling.None;
                if( bIgnoreResolver )
                    reader.XmlResolver = null;

                docCapa = new XmlDocument();
                docCapa.Load( reader );

                reader.Close();

                // ルートをチェック
                elemRoot = docCapa.DocumentElement;
                if( elemRoot == null )
                    throw new Exception( "ＷＭＳサーバからの応答データ(XML)に 正常なトップエレメントがありません" );
                // WMT_MS_Capabilities is the root element name of WMS 1.1.x capabilities and
                // WMS_Capabilities that of 1.3.0. Any other root is rejected.
                if( !elemRoot.Name.Equals( "WMT_MS_Capabilities" ) && !elemRoot.Name.Equals( "WMS_Capabilities" ) )
                    throw new Exception( "ＷＭＳサーバからの応答データ(XML)に 正常なトップエレメントがありません" );
                // The version attribute goes into every request built later and decides the bbox
                // order in CreateRequestImageURL.
                m_attrVersion = MSFunction.GetAttributeString( elemRoot, "version" );

                // サービス属性抽出
                nodelistService = elemRoot.GetElementsByTagName( "Service" );
                if( nodelistService.Count == 0 )
                    throw new Exception( "ＷＭＳサーバからの応答データ(XML)に [Service]エレメントがありません" );
                // An existing MSService or MSCapability object is reused and parsed again rather
                // than replaced.
                if( m_service == null )
                    m_service = new MSService();
                // Only the first Service element is parsed, and this MapServer is passed along
                // with it.
                m_service.Parse( nodelistService[0] as XmlElement, this );

                // サービス能力抽出
                nodelistCapabiity = elemRoot.GetElementsByTagName( "Capability" );
                if( nodelistCapabiity.Count == 0 )
                    throw new Exception( "ＷＭＳサーバからの応答データ(XML)に [Capability]エレメントがありません" );
                if( m_capability == null )
                    m_capability = new MSCapability();
                m_capability.Parse( nodelistCapabiity[0] as XmlElement, this );

                // Replaces any default rectangle set earlier through DefaultMapRect.
                m_defMapRect = new MapRect(m_capability.LayerInfo.GetDefaultBoundBox());
            }
            catch( Exception exp )
            {
                throw exp;
            }
            finally
            {
                // The reader was already closed after loading. Closing it here also covers the
                // case where loading threw.
                if( reader != null )
                    reader.Close();
                docCapa = null;
            }
        }
    }
    #endregion

    #region WebMapServiceクラス
    /// <summary>
    /// WMSサーバの管理とインタフェースを提供するクラス
    /// </summary>
    public class WebMapService
    {
        /// <summary>
        /// Classification of an HTTP response by its Content-Type header, as produced by
        /// CheckContentType.
        /// </summary>
        enum ResponseType
        {
            RT_XML = 0,
            RT_ExceptionXML,
            RT_Image,
            RT_Text,
            RT_Unknown
        }

        #region フィールド

        const string        FILE_XMLDATA = "Capabilities.xml";
        const string        FILE_EXCEPTION = "Exception.xml";

        /// <summary>
        /// Maps server name to MapServer. Names stay unique because AddMapServer ignores a name
        /// already present.
        /// </summary>
        Hashtable           m_hashServers;          // WMSサーバ一式
        string              m_tmpDir;               // WMSのXMLやキャッシュファイルを格納するパス
        /// <summary>
        /// Source of cache file names "0.png", "1.png" and so on. It starts at zero for each
        /// instance.
        /// </summary>
        int                 m_iTmpFileIndex = 0;    // WMSキャッシュファイルのファイル番号(インクリメンタル)
        /// <summary>
        /// Cleared at the start of each GetRemoteImage call. It then holds the full URL of each
        /// request actually sent, not of images served from the cache.
        /// </summary>
        ArrayList           m_aryLastHttpRequest;   // 最後に行ったネット画像のリクエスト追跡用
        /// <summary>
        /// Overwritten by each failure and not cleared on success, so it can hold an older error.
        /// </summary>
        string              m_strLastError = null;  // 取得エラー


        /// <summary>
        /// 全てのWMSサーバの仕様クラスのハッシュテーブルを返すプロパティ
        /// </summary>
        public Hashtable Servers
        {
            get { return m_hashServers; }
        }
        /// <summary>
        /// WebMapServiceのエラーを取得する
        /// </summary>
        public string LastError
        {
            get { return m_strLastError; }
        }
        /// <summary>
        /// 画像表示の前に、文字列として発行したリクエストを取得する
        /// </summary>
        public ArrayList LastHttpRequest
        {
            get { return m_aryLastHttpRequest; }
        }

        #endregion

        /// <summary>
        /// WebMapServiceクラスを初期化する一般的なコンストラクタ
        /// </summary>
        public WebMapService()
        {
            m_hashServers = new Hashtable();
            m_aryLastHttpRequest = new ArrayList();
            m_tmpDir = GIS.TmpPath;
        }

        /// <summary>
        /// RemoteMaps.iniファイルを読込み利用可能なサーバを初期化する
        /// </summary>
        public void Load()
        {
            // iniファイルパスの確定
            string pathIniFile = "";
            pathIniFile = GIS.ModulePath + "\\RemoteMaps.ini";
            // Without the ini file no servers are added.
            if( !File.Exists( pathIniFile ) )   // ファイルがなければ初期化も取得も行わない
                return;

            using( StreamReader sr = new StreamReader( pathIniFile, GIS.SystemEncoding ) )
            {
                string[] strLine;
                string[] strPos;
                int lineNo = 1;

                // Each line has the form RemoteMap=name,url,extra parameter,transparent
                // flag,encoding[,initial layer,…]. Blank lines and lines starting with # are
                // skipped.
                while( sr.Peek() >= 0 )
                {
                    string rec = sr.ReadLine().Trim();

                    // 行の内容が""か、#だったらスキップ
                    if( rec.Length == 0 || rec.StartsWith( "#" ) )
                        continue;

                    // A value that itself contains '=' splits into more than two parts, so that
                    // line is skipped. Lines whose key is not exactly RemoteMap are skipped too.
                    strPos = rec.Split( '=' );
                    if( strPos.Length != 2 || strPos[0].CompareTo( "RemoteMap" ) != 0 )
                        continue;

                    ArrayList alInitLayer = new ArrayList();
                    strLine = strPos[1].Split( ',' );
                    // Lines with fewer than five fields are skipped. Every field after the fifth
                    // is an initial layer name.
                    if( strLine.Length < 5 )
                        continue;
                    if( 5 < strLine.Length ) {
                        for( int i = 5; i < strLine.Length; ++i ) {
                            alInitLayer.Add( strLine[i].Trim() );
                        }
                    }

                    // サーバ追加
                    string name = "";
                    string url = "";
                    string addUrl = "";
                    bool bEnableTransparent = false;
                    string encode;

                    name = strLine[0].Trim();
                    url = strLine[1].Trim();
                    addUrl = strLine[2].Trim();
                    // Only the exact text "1" turns transparency on.
                    bEnableTransparent = strLine[3].Trim().CompareTo( "1" ) == 0 ? true : false;
                    encode = strLine[4].Trim();

                    // A name already loaded is ignored, so the first line with a given name wins.
                    AddMapServer( name, url, addUrl, bEnableTransparent, encode, alInitLayer );
                }
            }
        }

        /// <summary>
        /// WMSサーバを追加する
        /// </summary>
        /// <param name="name">WMSサーバ名</param>
        /// <param name="url">WMSサーバアドレス</param>
        /// <param name="initLayers">WMS表示時に自動的に表示するレイヤの一覧</param>
        public void AddMapServer( string name, string url, string addUrl, bool bEnableTransparent, string encode, ArrayList initLayers )
        {
            MapServer server = null;
            // A duplicate name is silently ignored, keeping the server already registered.
            if( m_hashServers.Contains( name ) )
                return;
            server = new MapServer( name, url, addUrl, bEnableTransparent, encode );
            server.SetInitLayers( initLayers );
            m_hashServers.Add( name, server );
        }

        public void AddMapServer(MapServer ms)
        {
            if (m_hashServers.Contains(ms.Name))
                return;
            m_hashServers.Add(ms.Name, ms);
        }

        /// <summary>
        /// WMSサーバを検索する
        /// </summary>
        /// <param name="srvName">WMSサーバ名</param>
        /// <returns>見つけたWMSサーバまたはnull</returns>
        public MapServer FindMapServer( string srvName )
        {
            // Returns null for an empty or unknown name. A null name throws on Length.
            if( srvName.Length == 0 || !m_hashServers.Contains( srvName ) )
                return null;
            return m_hashServers[srvName] as MapServer;
        }

        /// <summary>
        /// Http応答のヘッダからデータ形式を判別する
        /// </summary>
        ResponseType CheckContentType( WebResponse webRes )
        {
            if( webRes == null )
                return ResponseType.RT_Unknown;

            // Headers are matched by the exact key "Content-Type", so a differently cased key
            // falls through to RT_Unknown.
            for( int i = 0; i < webRes.Headers.Count; ++i ) {
                string key = webRes.Headers.Keys[i];
                string value = webRes.Headers[i];

                if( key.Equals( "Content-Type" ) )
                {
                    // Checked in this order: any image/ type, then the WMS capabilities type or
                    // anything containing text/xml (case-insensitive), then the exact
                    // service-exception type, then any other text/ type. For example, "text/xml;
                    // charset=UTF-8" gives RT_XML and "text/plain" gives RT_Text.
                    if( value.StartsWith( "image/" ) )
                        return ResponseType.RT_Image;
                    else if( value.Equals( "application/vnd.ogc.wms_xml" ) || value.ToLower().Contains( "text/xml" ) )
                        return ResponseType.RT_XML;
                    else if( value.Equals( "application/vnd.ogc.se_xml" ) )
                        return ResponseType.RT_ExceptionXML;
                    else if( value.StartsWith( "text/" ) )
                        return ResponseType.RT_Text;
                }
            }
            return ResponseType.RT_Unknown;
        }

        /// <summary>
        /// WMSサーバにリクエストを作成する
        /// </summary>
        /// <param name="ms">WMSサーバクラス</param>
        /// <param name="strReq">リクエスト文字列</param>
        public string CreateRequest( MapServer ms, string strReq )
        {
            // The URL is used exactly as configured, so it must already end with the query
            // separator. A non-empty extra parameter is inserted as servicename=value& before the
            // request text.
            string request = ms.URL;
            if( ms.ServiceName.Length != 0 ) {
                request += "servicename=";
                request += ms.ServiceName;
                request += "&";
            }
            request += strReq;
            return request;
        }

        /// <summary>
        /// WMSサーバの能力一覧を問い合わせる
        /// </summary>
        /// <param name="ms">WMSサーバクラスのインスタンス</param>
        /// <returns>成功=true</returns>
        public bool GetCapabilities( MapServer ms )
        {
            WebRequest  webReq = null;
            WebResponse webRes = null;

            bool ret = true;
            try
            {
                // A server whose capabilities were already parsed returns true at once, without a
                // request.
                if( !ms.IsGotCapability )
                {
                    // 初期状態でサーバと接続してチェック
                    string req = CreateRequest( ms, "service=wms&request=GetCapabilities" );

                    webReq = WebRequest.Create( req );
                    webRes = webReq.GetResponse();

                    switch( CheckContentType( webRes ) )
                    {
                        // 能力の問い合わせの応答
                        case ResponseType.RT_XML:
                            // The body is decoded with the server's configured encoding and
                            // written to the shared Capabilities.xml in the temp directory,
                            // overwriting it on each call. It is then parsed from that file with
                            // the XML resolver off.
                            SaveXML( ms.Encode, webRes, m_tmpDir + "\\" + FILE_XMLDATA );   // 指定されたエンコードを使って一端ファイル保存
                            ms.ParseFromXML( m_tmpDir + "\\" + FILE_XMLDATA, true );             // 能力をクラスに保存
                            ms.IsGotCapability = true;
                            break;
                        // Exception時はリクエスト文字列が間違っている場合
                        case ResponseType.RT_ExceptionXML:
                            SaveXML( ms.Encode, webRes, m_tmpDir + "\\" + FILE_EXCEPTION );    // 指定されたエンコードを使って一端ファイル保存
                            // A service exception sets LastError from the saved file and makes the
                            // method return false without throwing.
                            m_strLastError = ParseException();
                            ret = false;
                            break;
                        // 予想外・知らない形式
                        default:
                            throw new Exception( "ＷＭＳサーバからの応答が予期した形式ではありません。" );
                    }
                }
            }
            catch( Exception ex )
            {
                // Network, parse and unexpected-format errors all end here, so the method returns
                // false with the message in LastError.
                ret = false;
                m_strLastError = ex.Message;
            }
            finally
            {
                if( webRes != null )
                    webRes.Close();
                webRes = null;
                webReq = null;
            }
            return ret;
        }

        /// <summary>
        /// WMSサーバの能力一覧を問い合わせる
        /// </summary>
        /// <param name="srvName">検索するWMSサーバ名</param>
        /// <returns>成功＝true</returns>
        public bool GetCapabilities( string srvName )
        {
            MapServer ms = FindMapServer( srvName );
            if( ms == null ) {
                m_strLastError = "WMS:GetCapabilities - サーバ名称が正しくありません。";
                return false;
            }
            return GetCapabilities( ms );
        }

        /// <summary>
        /// WMS:getFeatureInfo(指定座標の属性、例：dchitai)を実行する
        /// </summary>
        private string CreateRequestFeature(MapServer ms, GetMapParameter param, int iWidth, int iHeight)
        {
            // Builds GetFeatureInfo query parameters for version, width, height, format and bbox.
            // The bbox is always in Left,Top,Right,Bottom order whatever the version, and the
            // server URL is not included.
            StringBuilder sbReq = new StringBuilder();
            sbReq.Append("service=wms&request=GetFeatureInfo");
	        sbReq.AppendFormat("&version={0}", ms.Version);

            sbReq.AppendFormat("&width={0}&height={1}", iWidth, iHeight);   // WIDTH,HEIGHT

            sbReq.AppendFormat("&format={0}", param.ImageType);   // 画像タイプ


                sbReq.AppendFormat("&bbox={0},{1},{2},{3}", param.DispRect.Left, param.DispRect.Top, param.DispRect.Right, param.DispRect.Bottom);
        return sbReq.ToString();
        }

        /// <summary>
        /// リクエスト文字列を生成する
        /// </summary>
        /// <param name="iWidth">画像の横幅</param>
        /// <param name="iHeith">画像の高さ</param>
        private string CreateRequestImageURL(MapServer ms, GetMapParameter param, int iWidth, int iHeith)
        {
            // Returns only the GetMap query text without the server URL. GetRemoteImage appends
            // the URL prefix and srvParam.RequestString.
            StringBuilder sbReq = new StringBuilder();
            sbReq.Append("service=wms&request=GetMap");
            sbReq.AppendFormat("&version={0}", ms.Version);                 // WMS

            sbReq.AppendFormat("&width={0}&height={1}", iWidth, iHeith);    // WIDTH,HEIGHT

            sbReq.AppendFormat("&format={0}", param.ImageType);             // 画像タイプ

            // 座標座標形式 WMSバージョン 1.1 と 1.3 を比較
            if( ms.Version.CompareTo( "1.3.0" ) == 0 )
            {
                // For the exact version string "1.3.0", Top and Bottom come first. For example,
                // Left 135, Top 35, Right 136, Bottom 36 gives bbox=35,135,36,136 under 1.3.0 and
                // 135,35,136,36 otherwise.
                sbReq.AppendFormat( "&bbox={0},{1},{2},{3}", param.DispRect.Top, param.DispRect.Left,
                    param.DispRect.Bottom, param.DispRect.Right );
            } else {
                sbReq.AppendFormat( "&bbox={0},{1},{2},{3}", param.DispRect.Left, param.DispRect.Top,
                    param.DispRect.Right, param.DispRect.Bottom );
            }
            return sbReq.ToString();
        }

        /// <summary>
        /// WMSサーバから画像を読み込む
        /// </summary>
        /// <param name="param">描画情報構造体</param>
        /// <param name="iWidth">画像の横幅</param>
        /// <param name="iHeith">画像の高さ</param>
        /// <returns>成功=Bitmap／失敗=透明一色のBitmapが返る。</returns>
        public Image GetRemoteImage( GetMapParameter param, int iWidth, int iHeight )
        {
            // Every listed server's image is drawn onto this canvas in turn, so later servers
            // paint over earlier ones. A failing server's image is simply left out.
            Bitmap imgDispLayer = new System.Drawing.Bitmap( iWidth, iHeight );

            Graphics gs = null;

            // 最後にリクエストした文字列を消す
            m_aryLastHttpRequest.Clear();

            gs = Graphics.FromImage( imgDispLayer );
            // The new bitmap is left fully transparent, and this is what is returned if every
            // server fails.
            gs.FillRectangle( Brushes.Transparent, 0, 0, iWidth, iHeight );
            gs.Dispose();

            // Each server runs in its own try block. An error records LastError and the loop
            // continues with the next server.
            foreach( GetMapSrvParam srvParam in param.Servers )
            {
                WebRequest webReq = null;
                WebResponse webRes = null;
                XmlDocument xmlDocCache = null;

                try
                {
                    // An unknown name gives null here, and the next call then throws, which is
                    // caught below.
                    MapServer ms = FindMapServer( srvParam.Name );
                    string strReqURL = CreateRequestImageURL(ms, param, iWidth, iHeight);
                    string strReqCache = CreateRequest( ms, strReqURL );
                    string strCacheFilename = "";

                    // 生成したリクエストと鯖の情報を元にキャッシュの読み込み
                    string strKey = "";
                    Image imgRemote = null;
                    bool bFileExist = false;

                    // Only the server name, pixel size, four rectangle edges and the transparency,
                    // layer and style values identify a cached image. For example, a server named
                    // A at 256 by 256 gives a key starting "A_w256_h256_bb".
                    strKey = string.Format("{0}_w{1}_h{2}_bb{3},{4},{5},{6}_t{7}_l{8}_s{9}", ms.Name, 
                        iWidth, iHeight, param.DispRect.Left, param.DispRect.Top, param.DispRect.Right, param.DispRect.Bottom,   // base data
                            srvParam.FileTransparent, srvParam.FileLayer, srvParam.FileStyle);  // request data
                    // キャッシュ読み込み・検索
                    if( File.Exists( m_tmpDir + "\\wms_cache.xml" ) )
                    {
                        XmlTextReader xmlCacheReader = new XmlTextReader( m_tmpDir + "\\wms_cache.xml" );
                        XmlNodeList nodelistCache = null;
                        xmlDocCache = new XmlDocument();
                        xmlDocCache.Load( xmlCacheReader );
                        xmlCacheReader.Close();
                        nodelistCache = xmlDocCache.GetElementsByTagName( "Cache" );
                        foreach( XmlNode node in nodelistCache )
                        {
                            // The first Cache element with an equal key decides the outcome. If
                            // its file is gone, the image is fetched again and a new entry is
                            // appended below.
                            if( node.Attributes["key"].InnerText.CompareTo( strKey ) == 0 )
                            {
                                if( File.Exists( m_tmpDir + "\\" + node.Attributes["file"].InnerText ) )
                                {
                                    bFileExist = true;
                                    strCacheFilename = m_tmpDir + "\\" + node.Attributes["file"].InnerText;
                                }
                                break;
                            }
                        }
                    }

                    if( bFileExist == true )
                    {
                        // Image.FromFile keeps the file open until the image is disposed, which
                        // happens after drawing.
                        imgRemote = System.Drawing.Image.FromFile( strCacheFilename );
                    }
                    else
                    {
                        // The file name is taken before the request, so a failed fetch still uses
                        // up an index.
                        strCacheFilename = m_iTmpFileIndex.ToString() + ".png";
                        m_iTmpFileIndex++;
                        // レイヤ名やスタイルをURLに追加
                        strReqCache += srvParam.RequestString;
                        // 最後に行ったリクエストを記録する
                        m_aryLastHttpRequest.Add( strReqCache );

                        // URL内の半角スペースは "%20" に変換される

                        webReq = WebRequest.Create(strReqCache);
                        // The URL sent includes srvParam.RequestString, which is appended after
                        // the cache key was built. An HTTP error status raises an exception that
                        // is caught below.
                        webRes = webReq.GetResponse();

                        Stream st;
                        switch( CheckContentType( webRes ) )
                        {
                            case ResponseType.RT_Image:	// WMSサーバからの応答がGetMapの場合
                                    st = webRes.GetResponseStream();
                                    // The decoded image is copied into a new Bitmap so it no
                                    // longer depends on the response stream, which is closed next.
                                    using (System.Drawing.Image src = System.Drawing.Image.FromStream(st))
                                        imgRemote = new Bitmap(src);
                                    st.Close();
                                    break;
                            case ResponseType.RT_ExceptionXML:	// WMSサーバからの応答がリクエスト内容不備（本来発生しない）
                                    // The exception document is saved to Exception.xml and its
                                    // text is thrown, so it ends up in LastError like any other
                                    // failure.
                                    SaveXML( ms.Encode, webRes, m_tmpDir + "\\" + FILE_EXCEPTION ); // 指定されたエンコードを使って一端ファイル保存
                                    throw new Exception( "WMSサーバからの Exception (" + ParseException() + ")");

                            default:
                                throw new Exception ("WMSサーバからの応答が予期した形式ではありません。" );

                        } 

                    }
                    //ここから描画
                    Graphics g = Graphics.FromImage(imgDispLayer);
					// Drawn at the origin at its own pixel size, not scaled to the canvas.
					g.DrawImage(imgRemote, 0, 0, imgRemote.Width, imgRemote.Height);
                    g.Dispose();
                        //ここまで

                    // キャッシュと画像保存部分
                    if (bFileExist == false)
                    {
                        // No cache index existed yet, so a new document with an empty WmsMapCache
                        // root is started.
                        if (xmlDocCache == null)
                        {
                            xmlDocCache = new XmlDocument();
                            xmlDocCache.AppendChild(xmlDocCache.CreateXmlDeclaration("1.0", "UTF-8", string.Empty));
                            xmlDocCache.AppendChild(xmlDocCache.CreateElement("WmsMapCache"));
                        }
                        
                        // XML保存
                        XmlNodeList parentElem = xmlDocCache.GetElementsByTagName("WmsMapCache");
                        XmlElement cacheElem = xmlDocCache.CreateElement("Cache");
                        XmlAttribute attrKey = xmlDocCache.CreateAttribute("key");
                        XmlAttribute attrFile = xmlDocCache.CreateAttribute("file");

                        attrKey.InnerText = strKey;
                        attrFile.InnerText = strCacheFilename;
                        cacheElem.SetAttributeNode(attrKey);
                        cacheElem.SetAttributeNode(attrFile);
                        parentElem[0].AppendChild(cacheElem);

                        // The whole index file is rewritten after each newly fetched image.
                        xmlDocCache.Save(m_tmpDir + "\\wms_cache.xml");

                        // Image保存
                            using (Bitmap bmpCache = new Bitmap(imgRemote))
                                bmpCache.Save(m_tmpDir + "\\" + strCacheFilename);
                    }
                    // Disposing also releases a cache file that was opened by FromFile.
                    imgRemote.Dispose();

                }
                catch( Exception err )
                {
                    m_strLastError = err.Message;
                }
                finally
                {
                    if( webRes != null )
                        webRes.Close();
                    webRes = null;
                    webReq = null;
                }
            }
            // Returned even when some or all servers failed, so callers check LastError for the
            // reason.
            return imgDispLayer;
        }

        /// <summary>
        /// WMSサーバーからの応答を ロケールエンコードを使ってファイル保存する。
        /// </summary>
        /// <param name="encode">ロケールエンコード</param>
        /// <param name="webRes">WMSサーバーからの応答</param>
        /// <param name="savePath">ファイル保存パス</param>
        private void SaveXML( string encode, WebResponse webRes, string savePath )
        {
            Encoding localEncoding;

            try
            {
                // An unsupported encoding name gets its own message, and other errors pass on to
                // the caller.
                localEncoding = Encoding.GetEncoding( encode );
            }
            catch( NotSupportedException )
            {
                throw new Exception( "指定された WebMapServerからの応答が サポートされていないエンコーディングです" );
            }
            catch( Exception exp )
            {
                throw exp;
            }

            // The whole body is decoded with the configured encoding and written out in the same
            // encoding, overwriting savePath.
            using( StreamReader streamRead = new StreamReader( webRes.GetResponseStream(), localEncoding ) )
            {
                using( StreamWriter streamWrite = new StreamWriter( savePath, false, localEncoding ) )
                {
                    streamWrite.Write( streamRead.ReadToEnd() );
                    streamWrite.Flush();
                    streamWrite.Close();
                }
                streamRead.Close();
            }
        }

        /// <summary>
        /// 一端保存したWMSサーバ応答例外ファイルを読み込み、文字列を抽出する
        /// </summary>
        /// <returns>エラー文字列</returns>
        private string ParseException()
        {
            XmlDocument docException= null;
            XmlTextReader reader = null;
            XmlNodeList nodelistException = null;
            string strMessage = "";

            try
            {
                // Reads the fixed Exception.xml that SaveXML wrote just before.
                reader = new XmlTextReader( m_tmpDir + "\\" + FILE_EXCEPTION );
                reader.WhitespaceHandling = WhitespaceHandling.None;
                reader.XmlResolver = null;

                docException = new XmlDocument();
                docException.Load( reader );

                // ServiceException elements are searched first, then WMSException. The first
                // match's inner XML is returned with line breaks turned into spaces.
                nodelistException = docException.GetElementsByTagName( "ServiceException" );
                if( nodelistException.Count != 0 )
                {
                    strMessage = nodelistException[0].InnerXml.Replace( "\n", " " ).Trim();
                }
                else {
                    nodelistException = docException.GetElementsByTagName( "WMSException" );
                    if (nodelistException.Count != 0)
                    {
                        strMessage = nodelistException[0].InnerXml.Replace("\n", " ").Trim();
                    }
                    else{
                        strMessage = "WMSサーバからの返答が正しくありません" ;
                    }
                }
            }
            catch(Exception ex)
            {
                // Load or read failures become the returned message, so callers always get a
                // string.
                strMessage = ex.Message;
            }
            finally
            {
                if( reader != null )
                    reader.Close();
                docException = null;
            }
            return strMessage;
        }
    }
    #endregion
}
