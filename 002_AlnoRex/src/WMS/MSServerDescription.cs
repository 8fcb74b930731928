/*
 * Reads parts of a WMS server's capabilities XML into online resource holders, choosing the layout
 * by the server's Version string. For version 1.0.0 the link comes from an element's inner XML or
 * from an onlineResource attribute. For other versions it comes from the xlink:type and xlink:href
 * attributes of an OnlineResource element. MSUrl and MSDCP each create one MSOnlineRes in their
 * constructors and fill it either by setting XLinkHref directly or by handing the element to its
 * Parse.
 */
using System;
using System.Xml;



namespace AlnoRex.WMS {
  public class MSOnlineRes {
    private string xlink = @"http://www.w3.org/1999/xlink";	//"xmlns:xlink"
    private string xlinkType;								//"xlink:type"
    private string xlinkHref;								//"xlink:href"

    public string XLink {
      get { return xlink; }
    }

    public string XLinkType {
      get { return xlinkType; }
    }

    public string XLinkHref {
      get { return xlinkHref; }
      set { xlinkHref = value; }
    }

    public MSOnlineRes() {
      xlinkType = "";
      xlinkHref = "";
    }
    public void Parse(XmlElement olrElem,MapServer srv) {
      string version = srv.Version;
      // Any version other than 1.0.0 reads the attributes; for 1.0.0 XLinkType stays empty.
      switch (version) {
        case "1.0.0":
          xlinkType = "";
          xlinkHref = olrElem.InnerXml;
          break;
        default:
          xlinkType = MSFunction.GetAttributeString(olrElem, "xlink:type");
          xlinkHref = MSFunction.GetAttributeString(olrElem, "xlink:href");
          break;
      }
    } //Parse method
  }

  public class MSUrl {
    private string format;
    public string Format {
      get { return format; }
    }
    private MSOnlineRes onlineRes;
    public MSOnlineRes OnlineRes {
      get { return onlineRes; }
    }

    public MSUrl() {
      format = "";
      onlineRes = new MSOnlineRes();
    }
    public void Parse(XmlElement elem, MapServer srv) {
      string version = srv.Version;
      switch (version) {
        case "1.0.0":
        // 1.0.7 shares the 1.0.0 layout here: format is an attribute and the href is the element's
        // inner XML.
        case "1.0.7":
          format = MSFunction.GetAttributeString(elem, "format");
          onlineRes.XLinkHref = elem.InnerXml;
          break;

        default:
          format = MSFunction.GetElementString(elem, "Format");

          // GetElementsByTagName searches all descendants, and only the first match is used. A
          // missing element throws and ends the parse.
          XmlNodeList nodeList = elem.GetElementsByTagName("OnlineResource");
          if (nodeList.Count == 0)
            throw new Exception("ＷＭＳサーバからの応答データ(XML)に [OnlineResource]エレメントがありません");

          onlineRes.Parse(nodeList[0] as XmlElement, srv);
          break;
      }
    } //Parse method
  }


  public class MSDCP {
    private MSOnlineRes onlineRes;
    public MSOnlineRes OnlineRes {
      get { return onlineRes; }
    }
    public MSDCP() { 
      onlineRes = new MSOnlineRes();
    }
    public bool Parse(XmlElement elemGetPost, MapServer srv){
      string version = srv.Version;
      switch (version) {
        case "1.0.0":
          onlineRes.XLinkHref = MSFunction.GetAttributeString(elemGetPost, "onlineResource");
          break;

        default:
          XmlNodeList nodeList = elemGetPost.GetElementsByTagName("OnlineResource");
          // Unlike MSUrl, a missing OnlineResource is not an error here. The href keeps its
          // previous value, and Parse returns true in every case.
          if (nodeList.Count != 0)
            onlineRes.Parse(nodeList[0] as XmlElement, srv);
          break;
      }
      return true;
    } //Parse method
  }
}
