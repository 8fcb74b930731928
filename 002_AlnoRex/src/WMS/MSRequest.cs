/*
 * Describes one operation offered by a WMS server: the output formats it accepts and its HTTP GET
 * and POST endpoints. Parse reads the formats in a version-dependent way. It then walks every
 * DCPType and builds an MSDCP for each Get or Post it finds. Missing formats, DCPType, HTTP or
 * endpoint elements raise exceptions, so a successful Parse leaves at least one of Get and Post
 * set.
 */
using System.Xml;
using System;
using System.Collections;

using AlnoRex;

namespace AlnoRex.WMS
{
    /// <summary>
    /// 要求(メタデータ)
    /// </summary>
    public class MSRequest
    {
        ArrayList   aryFormats;

        MSDCP       dcpGet;
        MSDCP       dcpPost;

        /// <summary>リクエストでサポートしている出力フォーマット</summary>
        public ArrayList    Formats {
            get { return  aryFormats; }
        }

        /// <summary>HTTP GET 時のパラメータ指定</summary>
        public MSDCP    Get {
            get { return  dcpGet; }
        }

        /// <summary>HTTP POST 時のパラメータ指定</summary>
        public MSDCP    Post {
            get { return  dcpPost; }
        }

        //--------------------------------------------------

        /// <summary>コンストラクタ</summary>
        public MSRequest ()
        {
            aryFormats  = new ArrayList ();
            dcpGet      = null;
			dcpPost     = null;
		}

        /// <summary>WMS サーバからの応答データを解析し、メンバ変数に設定する</summary>
        public void Parse (XmlElement req, MapServer srv)
        {
            XmlNodeList     list    = req.GetElementsByTagName ("Format");

            if (list.Count == 0) {
                throw new Exception ("ＷＭＳサーバからの応答データ(XML)に [Request]-[Format]エレメントがありません");
            }

            // Versions 1.0.0 and 1.0.7 list formats as empty child elements of the first Format
            // element, so the child element names are stored; for example,
            // <Format><PNG/><JPEG/></Format> gives PNG and JPEG. Other versions repeat Format, and
            // each one's inner XML, such as image/png, is stored.
            switch (srv.Version) {
                case "1.0.0":
                case "1.0.7":
                {
                    XmlElement  elemFmt = list[0] as XmlElement;
                    for (int fi = 0; fi < elemFmt.ChildNodes.Count; fi++) {
                        XmlElement  elem = elemFmt.ChildNodes[fi] as XmlElement;
                        if (elem == null) continue;
                        aryFormats.Add (elem.Name);
                    }
                }
                break;

                default:
                {
                    // Formats are appended, so calling Parse twice on one object repeats entries.
                    for (int i = 0; i < list.Count; i++) {
                        aryFormats.Add (list[i].InnerXml);
                    }
                }
                break;
            }

            list    = req.GetElementsByTagName ("DCPType");
            if (list.Count == 0) {
                throw new Exception ("ＷＭＳサーバからの応答データ(XML)に [Request]-[DCPType]エレメントがありません");
            }

            // With several DCPType elements, each one overwrites dcpGet and dcpPost. The last
            // DCPType that has a Get or a Post decides that endpoint.
            foreach (XmlElement elem in list) {
                XmlNodeList     httpList    = elem.GetElementsByTagName ("HTTP");
                XmlElement      elemHttp    = null;

                XmlNodeList     getList     = null;
                XmlNodeList     postList    = null;

                if (httpList.Count == 0) {
                    throw new Exception ("ＷＭＳサーバからの応答データ(XML)に [Request]-[DCPType]-[HTTP]エレメントがありません");
                }

                elemHttp    = httpList[0] as XmlElement;

                getList     = elemHttp.GetElementsByTagName ("Get");
                postList    = elemHttp.GetElementsByTagName ("Post");

                if (getList.Count == 0 && postList.Count == 0) {
                    throw new Exception ("ＷＭＳサーバからの応答データ(XML)に [Request]-[DCPType]-[Get/Post]エレメントがありません");
                }

                if (getList.Count != 0) {
                    dcpGet  = new MSDCP ();
					// Only the first Get and the first Post under the first HTTP element are used.
					// A false result from MSDCP.Parse clears the endpoint and fails the whole
					// request.
					bool    ret = dcpGet.Parse (getList[0] as XmlElement, srv);
					if (ret == false) {
                        dcpGet  = null;
						throw new Exception ("ＷＭＳサーバからの応答データ(XML)に [Request]-[DCPType]-[Get/Post]-[OnlineResource]エレメントがありません");
					}
                }
                if (postList.Count != 0) {
                    dcpPost = new MSDCP ();
					bool    ret = dcpPost.Parse (postList[0] as XmlElement, srv);
					if (ret == false) {
                        dcpPost = null;
						throw new Exception ("ＷＭＳサーバからの応答データ(XML)に [Request]-[DCPType]-[Get/Post]-[OnlineResource]エレメントがありません");
					}
                }
            }
        }
    }
}
