/*
 * Reads the Service section of a WMS capabilities response: name, title, abstract, keywords, the
 * service's OnlineResource, and optional contact, fee and access details. The keyword list and the
 * OnlineResource are created in the constructor and filled by Parse, so Keywords and OnlineRes are
 * never null, even before parsing. The one check Parse makes itself is for OnlineResource. Contact
 * details are read when present and otherwise keep their empty defaults.
 */
using System.Collections;
using System.Xml;
using AlnoRex;

namespace AlnoRex.WMS
{
	/// <summary>
	/// ＷＭＳ機能要求データ解析用
	/// </summary>
	public class MSService
	{
        string      name        = "";
        string      title       = "";
        string      _abstract   = "";

        string      cntctPerson = "";
        string      cntctOrz    = "";
        string      cntctPos    = "";
        string      cntctAddrType   = "";
        string      cntctAddr       = "";
        string      cntctCity       = "";
        string      cntctState      = "";
        string      cntctPost       = "";
        string      cntctContry     = "";
        string      cntctTel        = "";
        string      cntctFax        = "";
        string      cntctMail       = "";
        string      fees            = "";
        string      accessConstraints   = "";

        // リスト
        ArrayList   aryKeywords = null;

        // エレメント
        MSOnlineRes onlineRes   = null;

        // プロパティ

        /// <summary>名称</summary>
        public  string      Name {
            get { return  name; }
        }

        /// <summary>タイトル</summary>
        public  string      Title {
            get { return  title; }
        }

        /// <summary>アブストラクト</summary>
        public  string      Abstract {
            get { return  _abstract; }
        }

        /// <summary>キーワード</summary>
        public  ArrayList   Keywords {
            get { return  aryKeywords; }
        }

        /// <summary>ＷＭＳサーバへのＵＲＬ</summary>
        public  MSOnlineRes  OnlineRes {
            get { return  onlineRes; }
        }

        /// <summary>費用</summary>
        public  string      Fees {
            get { return  fees; }
        }

        /// <summary>アクセス制限</summary>
        public string   AccessConstraints {
            get { return  accessConstraints; }
        }

        //--------------------------------------------------

        public MSService ()
        {
            aryKeywords = new ArrayList ();
            onlineRes   = new MSOnlineRes ();
        }

        /// <summary>WMS サーバからの応答データを解析し、メンバ変数に設定する</summary>
        public void Parse (XmlElement svcElem, MapServer srv)
        {
            XmlNodeList     list    = null;

            // Name and Title use GetElementString on the service element, so what is stored for a
            // missing child depends on that helper.
            name        = MSFunction.GetElementString (svcElem, "Name");
            title       = MSFunction.GetElementString (svcElem, "Title");
            // ParseAbstract and GetKeywords take the service element in the first argument and
            // null in the second. MSLayer passes its element in the second argument instead.
            _abstract   = MSFunction.ParseAbstract (svcElem, null);
            // Keywords are appended to the list made in the constructor, so parsing twice would
            // add them again.
            MSFunction.GetKeywords (svcElem, null, aryKeywords, srv);

            // The first OnlineResource anywhere beneath Service, in document order, is the one
            // used.
            list  = svcElem.GetElementsByTagName ("OnlineResource");
            if (list.Count == 0) {
                throw new System.Exception ("ＷＭＳサーバからの応答データ(XML)に [OnlineResource]エレメントがありません");
            }
            onlineRes.Parse (list[0] as XmlElement, srv);

            // 連絡先情報（取得できなくても、エラーとはしない）

            list    = svcElem.GetElementsByTagName ("ContactInformation");
            if (list.Count != 0) {
                XmlElement  cntct   = list[0] as XmlElement;
                // Person and organization are read only from inside ContactPersonPrimary. When
                // that element is absent both stay empty, while the other contact fields are still
                // read.
                XmlNodeList     primaryList = cntct.GetElementsByTagName ("ContactPersonPrimary");
                if (primaryList.Count != 0) {
                    cntctPerson = MSFunction.GetElementString (primaryList[0] as XmlElement, "ContactPerson");
                    cntctOrz    = MSFunction.GetElementString (primaryList[0] as XmlElement, "ContactOrganization");
                }
                // Position, telephone, fax and mail are looked up from the ContactInformation
                // element itself.
                cntctPos    = MSFunction.GetElementString (cntct, "ContactPosition");

                primaryList = cntct.GetElementsByTagName ("ContactAddress");
                if (primaryList.Count != 0) {
                    // Only the first ContactAddress is used, and all six address fields come from
                    // it.
                    XmlElement  addr    = primaryList[0] as XmlElement;
                    cntctAddrType   = MSFunction.GetElementString (addr, "AddressType");
                    cntctAddr       = MSFunction.GetElementString (addr, "Address");
                    cntctCity       = MSFunction.GetElementString (addr, "City");
                    cntctState      = MSFunction.GetElementString (addr, "StateOrProvince");
                    cntctPost       = MSFunction.GetElementString (addr, "PostCode");
                    cntctContry     = MSFunction.GetElementString (addr, "Country");
                }
                cntctTel    = MSFunction.GetElementString (cntct, "ContactVoiceTelephone");
                cntctFax    = MSFunction.GetElementString (cntct, "ContactFacsimileTelephone");
                cntctMail   = MSFunction.GetElementString (cntct, "ContactElectronicMailAddress");
            }

            // Fees and AccessConstraints are read whether or not contact information exists.
            fees    = MSFunction.GetElementString (svcElem, "Fees");
            accessConstraints   = MSFunction.GetElementString (svcElem, "AccessConstraints");
        }
	}
}
