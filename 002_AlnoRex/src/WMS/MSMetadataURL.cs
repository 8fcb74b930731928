/*
 * Holds one MetadataURL entry of a layer: the metadata format type and the address to fetch it
 * from. The MSUrl is created with the object, so MetaURL is never null. Parse reads the type
 * attribute, then hands the same element to MSUrl.Parse for the address.
 */
using System.Xml;
using AlnoRex;

namespace AlnoRex.WMS
{
    /// <summary>
    /// レイヤに関連するメタデータを取得するURL
    /// </summary>
    public class MSMetadataURL
    {
        string      type;
        MSUrl       metaURL;

        /// <summary>メタデータのフォーマットのタイプ</summary>
        public string    Type {
            get { return  type; }
        }

        /// <summary>URL</summary>
        public MSUrl    MetaURL {
            get { return  metaURL; }
        }

        //--------------------------------------------------

        /// <summary>コンストラクタ</summary>
        public MSMetadataURL ()
        {
            type    = "";
            metaURL = new MSUrl ();
        }

        /// <summary>WMS サーバからの応答データを解析し、メンバ変数に設定する</summary>
        public void Parse (XmlElement elem, MapServer srv)
        {
            type    = MSFunction.GetAttributeString (elem, "type");
            metaURL.Parse (elem, srv);
        }
    }
}
