/*
 * Holds the capabilities a WMS server reports, filled in by Parse from a capabilities XML element.
 * Parse stores each supported request as an MSRequest keyed by element name, reads the exception
 * formats in a version-dependent way, reads the user-defined symbolization flags, and passes each
 * direct Layer child to a single MSLayer. A missing Request, Exception or Exception/Format element
 * throws, stopping the parse part way.
 */
using System;
using System.Xml;
using System.Collections;

namespace AlnoRex.WMS
{
  /// <summary>
  /// Map Serverから取得した機能情報を保持するクラス
  /// </summary>
  public class MSCapability
  {
    private Hashtable hashRequests;     // サーバがサポートしているリクエストの HASH <key,MSRequest>
    private ArrayList aryExcFormats;    // サーバから返される例外メッセージのフォーマット
    private bool udsSupportSLD;         // サーバがSLDをサポートしているか
    private bool udsUserLayer;          // サーバがUserLayerサポートしているか
    private bool udsUserStyle;          // サーバがUserStypeサポートしているか
    private bool udsRemoteWFS;          // サーバがRemoteWFSをサポートしているか
    private MSLayer layerInfo;          // サーバが保持するレイヤ

    /// <summary>
    /// サーバがサポートしているリクエストを返す
    /// </summary>
    public Hashtable Requests
    {
      get { return this.hashRequests; }
    }
    /// <summary>
    /// サーバから返される例外メッセージのフォーマットを返す
    /// </summary>
    public ArrayList ExceptionFormats
    {
      get { return this.aryExcFormats; }
    }
    /// <summary>
    /// サーバに登録されているレイヤを参照する
    /// </summary>
    public MSLayer LayerInfo
    {
      get { return layerInfo; }
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public MSCapability()
    {
      this.hashRequests = new Hashtable();
      this.aryExcFormats = new ArrayList();
      this.layerInfo = new MSLayer(true);
    }

    /// <summary>
    /// 受信したXMLを解析し内部変数に格納する
    /// </summary>
    /// <param name="capElem">capabilistyエレメント</param>
    /// <param name="srv">メインのオブジェクト</param>
    public void Parse(XmlElement capElem, MapServer srv)
    {
      XmlNodeList elems = null;
      XmlElement elem = null;

      // リクエスト一覧の取得
      elems = capElem.GetElementsByTagName("Request");
      if (elems.Count == 0) throw new Exception("ＷＭＳサーバからの応答データ(XML)に [Request]エレメントがありません");
      // GetElementsByTagName searches all descendants, and only the first Request element found is
      // used.
      elem = elems[0] as XmlElement;
      for (int i = 0; i < elem.ChildNodes.Count; i++)
      {
        // A child that is not an element (a comment or text node) gives null here and is skipped.
        XmlElement child = elem.ChildNodes[i] as XmlElement;
        if (child == null) continue;
        MSRequest req = new MSRequest();
        // A failed parse sets req to null so that finally does not store a half-parsed request;
        // the exception is then rethrown. A later request with the same element name replaces the
        // earlier one.
        try
        {
          req.Parse(child, srv);
        }
        catch (Exception e)
        {
          req = null;
          throw(e);
        }
        finally
        {
          if (req != null) this.hashRequests[child.Name] = req;
        }
      }

      // 例外処理フォーマットの取得
      ParseExcepton(capElem, srv);

      // ユーザ定義機能
      elems = capElem.GetElementsByTagName("UserDefinedSymbolization");
      // When the element is absent, all four flags keep their default value of false.
      if (elems.Count != 0)
      {
        XmlElement udsElem = elems[0] as XmlElement;
        this.udsSupportSLD = MSFunction.GetAttributeBool(udsElem, "SupportSLD");
        this.udsUserLayer = MSFunction.GetAttributeBool(udsElem, "UserLayer");
        this.udsUserStyle = MSFunction.GetAttributeBool(udsElem, "UserStyle");
        this.udsRemoteWFS = MSFunction.GetAttributeBool(udsElem, "RemoteWFS");
      }

      // 保持するレイヤ
      for (int i = 0; i < capElem.ChildNodes.Count; i++)
      {
        XmlElement child = capElem.ChildNodes[i] as XmlElement;
        if (child == null ||!child.Name.Equals("Layer")) continue;
        this.layerInfo.Parse(child, srv);
      }
    }

    /// <summary>
    /// 例外時のフォーマットを解析する
    /// サーバの機能情報に含まれる Exceptionフォーマットを解析する。
    /// このメソッドは Parseメソッドから呼び出される。
    /// </summary>
    /// <param name="capElem">capabilitiesエレメント</param>
    /// <param name="srv">MapServerオブジェクト</param>
    private void ParseExcepton(XmlElement capElem, MapServer srv)
    {
      XmlNodeList elems = capElem.GetElementsByTagName("Exception");
      XmlNodeList nodes = null;
      if (elems.Count == 0) throw new Exception("ＷＭＳサーバからの応答データ(XML)に [Exception]エレメントがありません");
      nodes = (elems[0] as XmlElement).GetElementsByTagName("Format");
      if (nodes.Count == 0) throw new Exception("ＷＭＳサーバからの応答データ(XML)に [Exception]-[Format]エレメントがありません");
      // Version 1.0.0 and 1.0.7 replies name the formats as child elements of the first Format
      // element. For example, <Format><XML/><INIMAGE/></Format> gives "XML" and "INIMAGE".
      switch (srv.Version)
      {
        case "1.0.0":
        case "1.0.7":
          foreach (XmlElement elem in (nodes[0] as XmlElement).ChildNodes)
            this.aryExcFormats.Add(elem.Name);
          break;
        default:
          // Other versions list one format per Format element as text, and each element's inner
          // XML is stored as it is.
          for (int i = 0; i < nodes.Count; i++)
          {
            this.aryExcFormats.Add(nodes[i].InnerXml);
          }
          break;
      }
    }
  }
}
