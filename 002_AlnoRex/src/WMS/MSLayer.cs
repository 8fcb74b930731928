/*
 * Builds an in-memory description of a WMS layer from its Layer element in a capabilities
 * response. Parse sends each direct child element to a handler chosen by element name from a
 * table. Each handler fills one field or appends to a list created on first use. A top-level
 * instance also collects every descendant Layer element into a flat list of child MSLayer objects.
 * It merges their coordinate systems when it has none of its own and derives MaxRect from their
 * geographic bounds. Child instances skip that step, so only the top layer holds sublayers and a
 * computed MaxRect.
 */
using System.Collections;
using System.Xml;

using AlnoRex;

namespace AlnoRex.WMS
{
	/// <summary>
	/// ＷＭＳ機能要求データ解析用
	/// </summary>
	public class MSLayer
	{
        /// <summary>
        /// Maps an element name to the handler that parses it. The constructor fills it once, and
        /// Parse reads it.
        /// </summary>
        Hashtable   hashParse       = null;

        /// <summary>
        /// Signature shared by all handlers, so they can be stored in hashParse and called without
        /// a switch.
        /// </summary>
        delegate void   LayerParseElement (XmlElement elem, MapServer srv);

        // トップレイヤであるかどうか
        bool        isTopLayer      = false;

        // サブレイヤ
        ArrayList   aryLayers       = null;

        // 属性
        MapRect     maxRect         = new MapRect ();          // 地図の表示範囲（デフォルト）
        bool        queryable       = false;
        bool        opaque          = false;
        bool        noSubsets       = false;
        int         fixedWidth      = 0;
        int         fixedHeight     = 0;
        /// <summary>
        /// Only read for versions 1.0.7 through 1.1.1 as matched in Parse; in practice only 1.1.0
        /// and 1.1.1 set it, and it stays 0 otherwise.
        /// </summary>
        int         cascaded        = 0;

        // 最大最小縮尺値
        double      minScaleHint    = 0.0;
        /// <summary>
        /// Filled by ParseScaleHint; a later ScaleHint element overwrites an earlier one.
        /// </summary>
        double      maxScaleHint    = 0.0;

        // ＷＭＳサーバからの応答データ
        string      name        = "";
        string      title       = "";
        string      _abstract   = "";

        /// <summary>
        /// The lists below stay null until the first matching child element is seen. As a result,
        /// properties such as Keywords, SRSs and Styles return null for a layer without those
        /// elements.
        /// </summary>
        ArrayList   aryKeywords = null;

        // layer に設定できる座標系
        ArrayList   arySRSs     = null;
        /// <summary>
        /// SRS entries come from older responses and CRS entries from newer ones. Both are kept
        /// separately, and neither is converted into the other.
        /// </summary>
        ArrayList   aryCRSs     = null;

        /// <summary>
        /// Only one geographic box is kept; LatLonBoundingBox and EX_GeographicBoundingBox both
        /// write into it.
        /// </summary>
        MSLatLonBBox    llBBox  = null;
        ArrayList   aryBBox     = null;

        ArrayList   aryMetadataURLs = null;

        ArrayList   aryStyles       = null;

        ArrayList   aryDimension    = null;
        ArrayList   aryExtent       = null;

        MSAttribution   attr        = null;
        ArrayList   aryAuthorities  = null;
        ArrayList   aryIdentifier   = null;

        ArrayList   aryDataURL      = null;
        ArrayList   aryFeatureURL   = null;

        /// <summary>レイヤのグループ</summary>
        public ArrayList    Layers {
            get { return  aryLayers; }
        }

        /// <summary>WMS サーバ側で規定された最大表示範囲</summary>
        public MapRect  MaxRect {
            get { return  maxRect; }
        }

        /// <summary>検索の可否</summary>
        public bool     Queryable {
            get { return  queryable; }
        }

        /// <summary>マップが不透明であるかどうか</summary>
        public bool     Opaque {
            get { return  opaque; }
        }

        /// <summary>リクエスト可能なマップなのかどうか</summary>
        public bool     NoSubsets {
            get { return  noSubsets; }
        }

        /// <summary>名称</summary>
        public string   Name {
            get { return  name; }
        }

        /// <summary>タイトル</summary>
        public string   Title {
            get { return  title; }
        }

        /// <summary>アブストラクト</summary>
        public string   Abstract {
            get { return  _abstract; }
        }

        /// <summary>キーワード</summary>
        public ArrayList    Keywords {
            get { return  aryKeywords; }
        }

        /// <summary>対応している座標系</summary>
        public ArrayList    SRSs {
            get { return  arySRSs; }
        }

        /// <summary>対応している座標系</summary>
        public ArrayList    CRSs {
            get { return  aryCRSs; }
        }

        /// <summary>取得可能範囲</summary>
        public MSLatLonBBox LatLon {
            get { return  llBBox; }
        }

        /// <summary>取得可能範囲</summary>
        public ArrayList    BBox {
            get { return  aryBBox; }
        }

        /// <summary>メタデータ</summary>
        public ArrayList    MetaData {
            get { return  aryMetadataURLs; }
        }

        /// <summary>スタイル</summary>
        public ArrayList    Styles {
            get { return  aryStyles; }
        }

        /// <summary>
        /// Parse never sets this; it starts empty and holds whatever the caller assigns.
        /// </summary>
        string      selectedStyle   = "";
		
		/// <summary>選択されたスタイル</summary>
        public string    SelectedStyle {
            get { return  selectedStyle; }
            set { selectedStyle = value; }
        }

        //--------------------------------------------------

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MSLayer (bool bTopLayer)
        {
            // トップレイヤであるかどうか
            isTopLayer  = bTopLayer;

            // Each handler is bound to this instance, so the table is built per layer rather than
            // shared.
            hashParse   = new Hashtable ();

            hashParse ["Name"]                  = new LayerParseElement (ParseName);
            hashParse ["Title"]                 = new LayerParseElement (ParseTitle);
            hashParse ["Abstract"]              = new LayerParseElement (ParseAbstract);
            hashParse ["KeywordList"]           = new LayerParseElement (ParseKeywordList);
            // KeywordList and Keywords share one handler, and only the first of them is parsed.
            hashParse ["Keywords"]              = new LayerParseElement (ParseKeywordList);
            hashParse ["SRS"]                   = new LayerParseElement (ParseSRS);
            hashParse ["CRS"]                   = new LayerParseElement (ParseCRS);
            hashParse ["LatLonBoundingBox"]     = new LayerParseElement (ParseLatLonBoundBox);
            hashParse ["EX_GeographicBoundingBox"] = new LayerParseElement (ParseExGeoBoundingBox);
            hashParse ["BoundingBox"]           = new LayerParseElement (ParseBoundingBox);
            hashParse ["MetadataURL"]           = new LayerParseElement (ParseMetadataURL);
            hashParse ["Style"]                 = new LayerParseElement (ParseStyle);
            hashParse ["ScaleHint"]             = new LayerParseElement (ParseScaleHint);
            hashParse ["Dimension"]             = new LayerParseElement (ParseDimension);
            hashParse ["Extent"]                = new LayerParseElement (ParseExtent);
            hashParse ["Attribution"]           = new LayerParseElement (ParseAttribution);
            hashParse ["AuthorityURL"]          = new LayerParseElement (ParseAuthority);
            hashParse ["Identifier"]            = new LayerParseElement (ParseIdentifier);
            hashParse ["DataURL"]               = new LayerParseElement (ParseDataURL);
            hashParse ["FeatureListURL"]        = new LayerParseElement (ParseFeatureListURL);
        }

        /// <summary>
        /// サブレイヤを名称から検索する
        /// </summary>
        public MSLayer FindLayer (string name)
        {
            // Returns null for a layer with no sublayers, which includes every non-top layer,
            // since only the top layer fills aryLayers.
            if (aryLayers == null) return null;

            foreach (MSLayer layer in aryLayers) {
                // CompareTo is a culture-sensitive comparison, and the first sublayer whose name
                // compares equal is returned. Because the top layer's list is flat, nested layers
                // are found too.
                if (layer.Name.CompareTo (name) == 0) {
                    return  layer;
                }
            }

            return  null;
        }

        void ParseName (XmlElement elem, MapServer srv)
        {
            // Name and title keep the inner XML as is, so escaped characters stay escaped.
            name    = elem.InnerXml;
        }

        void ParseTitle (XmlElement elem, MapServer srv)
        {
            title   = elem.InnerXml;
        }

        void ParseAbstract (XmlElement elem, MapServer srv)
        {
            _abstract   = MSFunction.ParseAbstract (null, elem);
        }

        void ParseKeywordList (XmlElement elem, MapServer srv)
        {
            // Only the first keyword list is kept; later ones are ignored.
            if (aryKeywords == null) {
                aryKeywords = new ArrayList ();
                MSFunction.GetKeywords (null, elem, aryKeywords, srv);
            }
        }

        void ParseSRS (XmlElement elem, MapServer srv)
        {
            if (arySRSs == null) arySRSs = new ArrayList ();
            // Every SRS element adds an entry; duplicates within one layer are not removed here.
            arySRSs.Add (elem.InnerXml);
        }

        void ParseCRS (XmlElement elem, MapServer srv)
        {
            if (aryCRSs == null) aryCRSs = new ArrayList ();
            aryCRSs.Add (elem.InnerXml);
        }

        void ParseLatLonBoundBox (XmlElement elem, MapServer srv)
        {
            // A second LatLonBoundingBox is ignored. One seen after EX_GeographicBoundingBox is
            // ignored as well, because llBBox already exists.
            if (llBBox == null) {
                llBBox  = new MSLatLonBBox ();
                llBBox.Parse (elem, srv);
            }
        }

        void ParseExGeoBoundingBox (XmlElement elem, MapServer srv)
        {
            // Unlike LatLonBoundingBox, this reuses an existing box and overwrites only the bounds
            // named by its children. It writes through the LatLon objects returned by the
            // MSLatLonBBox properties.
            if (llBBox == null) llBBox  = new MSLatLonBBox ();

            foreach (XmlNode node in elem.ChildNodes) {
                switch (node.Name) {
                    case "westBoundLongitude":
                        llBBox.MinX.Set (System.Convert.ToDouble (node.InnerText));
                    break;

                    case "eastBoundLongitude":
                        llBBox.MaxX.Set (System.Convert.ToDouble (node.InnerText));
                    break;

                    case "northBoundLatitude":
                        llBBox.MaxY.Set (System.Convert.ToDouble (node.InnerText));
                    break;

                    case "southBoundLatitude":
                        llBBox.MinY.Set (System.Convert.ToDouble (node.InnerText));
                    break;
                }
            }
        }

        void ParseBoundingBox (XmlElement elem, MapServer srv)
        {
            // Every BoundingBox is kept, one per coordinate system. MSBBox.Parse throws when
            // neither SRS nor CRS is present, which aborts the layer.
            MSBBox  bbox    = new MSBBox ();
            if (aryBBox == null) aryBBox = new ArrayList ();

            bbox.Parse (elem, srv);
            aryBBox.Add (bbox);
        }

        void ParseMetadataURL (XmlElement elem, MapServer srv)
        {
            MSMetadataURL   metadata    = new MSMetadataURL ();

            if (aryMetadataURLs == null) aryMetadataURLs = new ArrayList ();

            metadata.Parse (elem, srv);
            aryMetadataURLs.Add (metadata);
        }

        void ParseStyle (XmlElement elem, MapServer srv)
        {
            MSStyle     style = new MSStyle ();

            if (aryStyles == null) aryStyles = new ArrayList ();

            style.Parse (elem, srv);
            aryStyles.Add (style);
        }

        void ParseScaleHint (XmlElement elem, MapServer srv)
        {
            // Each call overwrites both hints, so the last ScaleHint wins.
            minScaleHint    = MSFunction.GetAttributeDouble (elem, "min");
            maxScaleHint    = MSFunction.GetAttributeDouble (elem, "max");
        }

        void ParseDimension (XmlElement elem, MapServer srv)
        {
            MSDimension     dimension   = new MSDimension ();
            if (aryDimension == null) aryDimension = new ArrayList ();

            dimension.Parse (elem, srv);
            aryDimension.Add (dimension);
        }

        void ParseExtent (XmlElement elem, MapServer srv)
        {
            string  extData;
            string  name;
            string  _default;
			
            bool    nearestValue    = false;

            // Extent elements are ignored for version 1.0.0. For other versions each one is
            // appended, and nearestValue is read only for 1.1.1, staying false otherwise.
            if (srv.Version.Equals ("1.0.0")) {
                // 処理なし
            }
            else {
                if (aryExtent == null) aryExtent    = new ArrayList ();

                extData     = elem.InnerXml;
                name        = MSFunction.GetAttributeString (elem, "name");
                _default    = MSFunction.GetAttributeString (elem, "default");

                if (srv.Version.Equals ("1.1.1")) {
                    nearestValue    = MSFunction.GetAttributeBool (elem, "nearestValue");
                }

                aryExtent.Add (new MSExtent (elem.InnerXml, name, _default, nearestValue));
            }
        }

        void ParseAttribution (XmlElement elem, MapServer srv)
        {
            // Only the first Attribution element is parsed.
            if (attr != null) return;
            attr    = new MSAttribution ();
            attr.Parse (elem, srv);
        }

        void ParseAuthority (XmlElement elem, MapServer srv)
        {
            MSAuthorityURL  authority   = new MSAuthorityURL ();

            if (aryAuthorities == null) aryAuthorities = new ArrayList ();

            authority.Parse (elem, srv);
            aryAuthorities.Add (authority);
        }

        void ParseIdentifier (XmlElement elem, MapServer srv)
        {
            if (aryIdentifier == null) aryIdentifier = new ArrayList ();

            // The identifier text is the element's inner XML, and the authority comes from its
            // attribute.
            string      id          = elem.InnerXml;
            string      authority   = MSFunction.GetAttributeString (elem, "authority");

            aryIdentifier.Add (new MSIdentifier (id, authority));
        }

        void ParseDataURL (XmlElement elem, MapServer srv)
        {
            // DataURL and FeatureListURL are parsed the same way into separate lists, keeping
            // every occurrence.
            MSUrl       url = new MSUrl ();
            if (aryDataURL == null) aryDataURL = new ArrayList ();

            url.Parse (elem, srv);
            aryDataURL.Add (url);
        }

        void ParseFeatureListURL (XmlElement elem, MapServer srv)
        {
            MSUrl       url = new MSUrl ();
            if (aryFeatureURL == null) aryFeatureURL = new ArrayList ();

            url.Parse (elem, srv);
            aryFeatureURL.Add (url);
        }

        /// <summary>WMS サーバからの応答データを解析し、メンバ変数に設定する</summary>
        public void Parse (XmlElement layer, MapServer srv)
        {
            // opaque、noSubsets、fixedWidth、および fixedHeight は、
            // <Layer> エレメントの XML 属性として返されます。
            // それらは親レイヤから継承されます

            if (isTopLayer == false) {

                // トップレイヤじゃなかったら属性を取得
                // トップレイヤの場合は、WMS_MS_Capabilities に含まれるので、既に取得済み

                queryable   = MSFunction.GetAttributeBool (layer, "queryable");

                // Version 1.0.0 yields only queryable; the other attributes keep their defaults of
                // false and 0.
                if (srv.Version.Equals ("1.0.0") == false) {
                    queryable   = MSFunction.GetAttributeBool (layer, "queryable");
                    opaque      = MSFunction.GetAttributeBool (layer, "opaque");
                    noSubsets   = MSFunction.GetAttributeBool (layer, "noSubsets");
                    fixedWidth  = MSFunction.GetAttributeInt (layer, "fixedWidth");
                    fixedHeight = MSFunction.GetAttributeInt (layer, "fixedHeight");

                    if (srv.Version.Equals ("1.1.0") || srv.Version.Equals ("1.1.1")) {
                        cascaded    = MSFunction.GetAttributeInt (layer, "cascaded");
                    }
                }
            }

            // Only direct children are dispatched. Text, comment and other non-element nodes fail
            // the cast and are skipped. Elements with no handler are skipped too, including nested
            // Layer elements.
            for (int i = 0; i < layer.ChildNodes.Count; i++) {
                XmlElement      sub = layer.ChildNodes[i] as XmlElement;

                if (sub == null) continue;
                if (hashParse.Contains (sub.Name) == false) continue;

                LayerParseElement _delegate = hashParse [sub.Name] as LayerParseElement;

                _delegate (sub, srv);
            }

            // サブレイヤがあったら再帰処理
            if (isTopLayer) {
                // GetElementsByTagName returns every descendant Layer, not only direct children.
                // Nested layers at any depth therefore end up in this one flat list in document
                // order, each parsed as a non-top layer.
                XmlNodeList     list    = layer.GetElementsByTagName ("Layer");

                foreach (XmlElement sub in list) {

                    MSLayer     sublayer    = new MSLayer (false);
                    // A failing sublayer rethrows, so one bad layer aborts the parse of the whole
                    // tree. Sublayers already added stay in aryLayers.
                    try {
                        sublayer.Parse (sub, srv);
                        if (aryLayers == null) aryLayers = new ArrayList ();
                        aryLayers.Add (sublayer);
                    }

                    catch (System.Exception excep) {

                        sublayer = null;
                        throw excep;
                    }
                }

                // 対応している座標系をリストアップ
                if (SRSs == null && aryLayers != null) {
                    // Runs only when the top layer declared no SRS itself. The list then becomes
                    // the union of the sublayers' entries, in first-seen order. ArrayList.IndexOf
                    // compares with Equals, so duplicates are removed by exact string match; for
                    // example, sublayers with [A, B] and [B, C] give [A, B, C].
                    arySRSs = new ArrayList ();

                    foreach (MSLayer sub in aryLayers) {
                        if (sub.SRSs != null) {

                            foreach (string srs in sub.SRSs) {

                                if (arySRSs.IndexOf (srs) == -1) {

                                    // まだリストに存在しない
                                    // 追加
                                    arySRSs.Add (srs);
                                }
                            }
                        }
                    }
                }
                if (CRSs == null && aryLayers != null) {
                    // Same merge for CRS entries, done whether or not SRS entries exist.
                    aryCRSs = new ArrayList ();

                    foreach (MSLayer sub in aryLayers) {
                        if (sub.CRSs != null) {

                            foreach (string crs in sub.CRSs) {

                                if (aryCRSs.IndexOf (crs) == -1) {

                                    // まだリストに存在しない
                                    // 追加
                                    aryCRSs.Add (crs);
                                }
                            }
                        }
                    }
                }

                // Must run after the sublayer list is complete, because the sublayers' geographic
                // boxes take precedence.
                CalcMaxRect ();
            }
        }

        void CalcMaxRect ()
        {
            if (isTopLayer == false) return;

            // サブレイヤからつくる
            if (aryLayers != null && aryLayers.Count != 0) {
                bool    bval    = false;

                // The minimum accumulators start at int.MaxValue and the maximums at int.MinValue
                // in the first LatLon component. The first real sublayer bound therefore replaces
                // them, provided SetCompareMin and SetCompareMax keep the smaller and the larger
                // value.
                LatLon  minX    = new LatLon (int.MaxValue, 0, 0.0);
                LatLon  minY    = new LatLon (int.MaxValue, 0, 0.0);
                LatLon  maxX    = new LatLon (int.MinValue, 0, 0.0);
                LatLon  maxY    = new LatLon (int.MinValue, 0, 0.0);

                foreach (MSLayer sub in aryLayers) {
                    if (sub.LatLon != null) {
                        minX.SetCompareMin (sub.LatLon.MinX);
                        maxX.SetCompareMax (sub.LatLon.MaxX);
                        minY.SetCompareMin (sub.LatLon.MinY);
                        maxY.SetCompareMax (sub.LatLon.MaxY);

                        bval    = true;
                    }
                }
                
                // bval is true only when at least one sublayer had a geographic box. Sublayers
                // without one are skipped rather than treated as zero.
                if (bval) {
                    maxRect.SetLatLon (minX, maxX, minY, maxY);

                    return;
                }
            }

            // 自分からつくる
            if (llBBox != null) {
                // Fallback order is the layer's own geographic box, then its first projected
                // BoundingBox. With neither, maxRect keeps the value from its default constructor.
                maxRect.SetLatLon (llBBox.MinX, llBBox.MaxX, llBBox.MinY, llBBox.MaxY);
            }
            else if (aryBBox != null && aryBBox.Count != 0) {
                MSBBox  bbox    = aryBBox[0] as MSBBox;
                maxRect.SetBoundingBox (bbox.MinX, bbox.MaxX, bbox.MinY, bbox.MaxY);
            }
        }

        /// <summary>
        /// 推奨されているデフォルト表示サイズをとる
        /// </summary>
        public MapRect  GetDefaultBoundBox ()
        {
            // Only geographic rectangles are adjusted; a projected rectangle is returned as built
            // from maxRect.
            MapRect     rect    = new MapRect (maxRect);

            if (rect.IsLatLon) {
                LatLon      latW    = rect.LL_Right - rect.LL_Left;
                LatLon      latH    = rect.LL_Bottom - rect.LL_Top;

                // Trims the longer side so both spans equal the shorter one. With a width of 10
                // degrees and a height of 6, Right is reduced by 4 degrees, giving a 6 by 6 area.
                // With equal spans the else branch subtracts zero.
                if (latH.ToSeconds () < latW.ToSeconds ()) {
                    rect.LL_Right   = rect.LL_Right - (latW - latH);
                }
                else {
                    rect.LL_Bottom  = rect.LL_Bottom - (latH - latW);
                }
            }

            return  rect;
        }
	}
}
