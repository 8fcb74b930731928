/*
 * Small holders for parts of a WMS layer description: dimension declarations, extent values,
 * attribution, authority URLs and identifiers. MSDimension, MSAttribution and MSAuthorityURL are
 * built empty and then filled by Parse from one element that MSLayer passes in. MSExtent and
 * MSIdentifier get their values through the constructor, because MSLayer reads the element itself.
 * Nothing here checks values, so missing attributes and children are left to the MSFunction
 * helpers or to the defaults set in the constructors.
 */
using System.Xml;
using AlnoRex;

namespace AlnoRex.WMS
{
    /// <summary>
    /// ディメンジョンの取り得る値を格納する
    /// </summary>
    public class MSDimension
    {
        string  name        = "";
        string  units       = "";
        string  unitSymbol  = "";

        /// <summary>名称</summary>
        public string   Name {
            get { return  name; }
        }

        /// <summary>単位</summary>
        public string   Units {
            get { return  units; }
        }

        /// <summary>単位の記号</summary>
        public string   UnitSymbol {
            get { return  unitSymbol; }
        }

        //--------------------------------------------------
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MSDimension ()
        {
        }

        /// <summary>
        /// XMLエレメントを解析して、メンバ変数に値を設定する
        /// </summary>
        public void Parse (XmlElement elem, MapServer srv)
        {
            // All three values come from attributes, and each Parse call overwrites the previous
            // ones.
            name        = MSFunction.GetAttributeString (elem, "name");
            units       = MSFunction.GetAttributeString (elem, "units");
            unitSymbol  = MSFunction.GetAttributeString (elem, "unitSymbol");
        }
    }

    /// <summary>
    /// ディメンジョンが取り得る値
    /// </summary>
    public class MSExtent
	{
        /// <summary>
        /// Kept as unparsed text; MSLayer passes the Extent element's inner XML here.
        /// </summary>
        string  extData;
        string  name;
        string  _default;
		
        bool    nearestValue;

        /// <summary>ディメンジョンが取り得る値</summary>
        public string   ExtentData {
            get { return  extData; }
        }

        /// <summary>ディメンジョンの名称</summary>
        public string   Name {
            get { return  name; }
        }

        /// <summary>初期値</summary>
        public string   Default {
            get { return  _default; }
        }

        /// <summary>取り得る値が連続しない場合に、指定された値に最も近い値が自動的に選択される</summary>
        public bool     NearestValue {
            get { return  nearestValue; }
        }

        //--------------------------------------------------

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MSExtent (string extData, string name, string _def, bool nval)
        {
            this.extData    = extData;
            this.name       = name;
            this._default   = _def;
            this.nearestValue   = nval;
        }
	}

    /// <summary>
    /// レイヤーの属性
    /// </summary>
    public class MSAttribution
    {
        string      title;

        /// <summary>
        /// Stays null unless Parse finds an OnlineResource, so readers must check for null. The
        /// same holds for logo.
        /// </summary>
        MSOnlineRes onlineRes;
        MSUrl       logo;
        /// <summary>
        /// Size of the logo image, read from the LogoURL element's attributes; both stay 0 when
        /// there is no LogoURL.
        /// </summary>
        int         width;
        int         height;

        //--------------------------------------------------

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MSAttribution ()
        {
            title   = "";
            onlineRes   = null;
            logo        = null;
            width       = 0;
            height      = 0;
        }

        /// <summary>
        /// XMLエレメントを解析して、メンバ変数に値を設定する
        /// </summary>
        public void Parse (XmlElement elem, MapServer srv)
        {
            title  = MSFunction.GetElementString (elem, "Title");

            // GetElementsByTagName searches all descendants in document order, so the first
            // OnlineResource found may sit inside LogoURL rather than directly under Attribution.
            XmlNodeList     list    = elem.GetElementsByTagName ("OnlineResource");
            if (list.Count != 0) {
                onlineRes   = new MSOnlineRes ();
                onlineRes.Parse (list[0] as XmlElement, srv);
            }

            list    = elem.GetElementsByTagName ("LogoURL");
            if (list.Count != 0) {
                // Width and height are attributes of LogoURL itself, while MSUrl.Parse receives
                // the same element to read its own content.
                XmlElement      logoElem    = list[0] as XmlElement;
                logo    = new MSUrl ();
                logo.Parse (logoElem, srv);
                width   = MSFunction.GetAttributeInt (logoElem, "width");
                height  = MSFunction.GetAttributeInt (logoElem, "height");
            }
        }
    }

    /// <summary>
    /// 権限を持つオーソリティー
    /// </summary>
    public class MSAuthorityURL
    {
        // オーソリティ名
        string          name;

        // URL
        MSOnlineRes     onlineRes;

        //--------------------------------------------------

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MSAuthorityURL  ()
        {
            name        = "";
            onlineRes   = null;
        }

        /// <summary>
        /// XMLエレメントを解析して、メンバ変数に値を設定する
        /// </summary>
        public void Parse (XmlElement elem, MapServer srv)
        {
            // Only the first OnlineResource beneath the element is used.
            XmlNodeList     list    = elem.GetElementsByTagName ("OnlineResource");

            // The name is the element's inner XML taken as is, with no trimming and no attribute
            // lookup.
            name    = elem.InnerXml;
            if (list.Count != 0) {
                onlineRes   = new MSOnlineRes ();
                onlineRes.Parse (list[0] as XmlElement, srv);
            }        
        }
    }

    /// <summary>
    /// サーバがデータを決まった呼び方で決まった表現で表示する為に使用する
    /// </summary>
    public class MSIdentifier
    {
        string      id;
        string      authority;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public  MSIdentifier (string id, string authority)
        {
            // Both values are stored as given, with no checks.
            this.id     = id;
            this.authority  = authority;
        }
    }
}
