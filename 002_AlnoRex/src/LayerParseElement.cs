using System.Xml;

/// <summary>
/// レイヤー要素の解析処理
/// </summary>
internal delegate void LayerParseElement(XmlElement elem, AlnoRex.WMS.MapServer srv);
