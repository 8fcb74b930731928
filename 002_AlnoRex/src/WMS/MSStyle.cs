/*
 * Holds one Style of a WMS layer and its legend images. MSLayer creates an MSStyle for each Style
 * element and calls Parse. Parse reads name, title and abstract, then builds an MSLegendURL for
 * each LegendURL and an MSUrl for the style sheet and style links. Which links are read depends on
 * the server version. Any link not found stays null, so callers must check Legend, StyleSheetURL
 * and StyleURL before use.
 */
using System.Collections;
using System.Xml;
using AlnoRex;

namespace AlnoRex.WMS
{
	/// <summary>
	/// ＷＭＳ機能要求データ解析用
	/// </summary>
	public class MSLegendURL
	{
        int     width;
        int     height;

        MSUrl   legend;

        /// <summary>イメージの幅</summary>
        public int    Width {
            get { return  width; }
        }

        /// <summary>イメージの高さ</summary>
        public int    Height {
            get { return  height; }
        }

        /// <summary>イメージ</summary>
        public MSUrl    Legend {
            get { return  legend; }
        }

        //--------------------------------------------------

        /// <summary>コンストラクタ</summary>
        public MSLegendURL ()
        {
            width   = 0;
            height  = 0;
            // The MSUrl is created here, so Legend is never null; Parse fills it from the same
            // LegendURL element.
            legend  = new MSUrl ();
        }

        /// <summary>WMS サーバからの応答データを解析し、メンバ変数に設定する</summary>
        public void Parse (XmlElement elem, MapServer srv)
        {
            // Width and height are attributes of the LegendURL element itself.
            width   = MSFunction.GetAttributeInt (elem, "width");
            height  = MSFunction.GetAttributeInt (elem, "height");

            legend.Parse (elem, srv);
        }
	}

	/// <summary>
	/// ＷＭＳ機能要求データ解析用
	/// </summary>
    public class MSStyle
    {
        string      name;
        string      title;
        string      _abstract;

        ArrayList   aryLegendURLs;
        MSUrl       styleSheetURL;
        MSUrl       styleURL;

        /// <summary>スタイル名</summary>
        public string    Name {
            get { return  name; }
        }

        /// <summary>スタイルタイトル</summary>
        public string    Title {
            get { return  title; }
        }

        /// <summary>スタイルアブストラクト</summary>
        public string    Abstract {
            get { return  _abstract; }
        }

        /// <summary>凡例イメージのリスト</summary>
        public ArrayList    Legend {
            get { return  aryLegendURLs; }
        }

        /// <summary>スタイルシートへのＵＲＬ</summary>
        public MSUrl    StyleSheetURL {
            get { return  styleSheetURL; }
        }

        /// <summary>スタイルＵＲＬ</summary>
        public MSUrl    StyleURL {
            get { return  styleURL; }
        }
        
        //--------------------------------------------------

        /// <summary>コンストラクタ</summary>
        public MSStyle ()
        {
            name            = "";
            title           = "";
            _abstract       = "";

            aryLegendURLs   = null;
            styleSheetURL   = null;
            styleURL        = null;
        }

        /// <summary>WMS サーバからの応答データを解析し、メンバ変数に設定する</summary>
        public void Parse (XmlElement elem, MapServer srv)
        {
            name        = MSFunction.GetElementString (elem, "Name");
            title       = MSFunction.GetElementString (elem, "Title");
            // Abstract is read with GetElementString here, not with the ParseAbstract helper used
            // by MSLayer and MSService.
            _abstract   = MSFunction.GetElementString (elem, "Abstract");

            XmlNodeList     list;
            // For version 1.0.0 only StyleURL is read; LegendURL and StyleSheetURL are skipped and
            // stay null.
            if (srv.Version.Equals ("1.0.0") == false) {
                // GetElementsByTagName searches all descendants of the Style element, not only its
                // direct children.
                list    = elem.GetElementsByTagName ("LegendURL");
                if (list.Count != 0) {
                    // Every LegendURL is kept in document order, and the list exists only when at
                    // least one was found.
                    aryLegendURLs   = new ArrayList ();
                    for (int i = 0; i < list.Count; i++) {
                        MSLegendURL legend  = new MSLegendURL ();
                        legend.Parse (list[i] as XmlElement, srv);
                        aryLegendURLs.Add (legend);
                    }
                }
                
                // Only the first StyleSheetURL beneath the style is used, and the same holds for
                // StyleURL below.
                list    = elem.GetElementsByTagName ("StyleSheetURL");
                if (list.Count != 0) {
                    styleSheetURL   = new MSUrl ();
                    styleSheetURL.Parse (list[0] as XmlElement, srv);
                }
            }

            list    = elem.GetElementsByTagName ("StyleURL");
            if (list.Count != 0) {
                styleURL    = new MSUrl ();
                styleURL.Parse (list[0] as XmlElement, srv);
            }
        }
	}
}
