/*
 * Holds the legend settings for one scale range as string tag/value pairs and moves them to and
 * from XML. Load reads the range from the minScale and maxScale attributes of a node and copies
 * each child element's text into the table. Save writes a Scale element carrying the range,
 * followed by a fixed list of known tags taken from the table. Values stay strings throughout; the
 * only conversions are the scale numbers, the '#' added to colors and the unit attributes on size
 * elements. A small class with three byte color components sits beside it.
 */
using System;
using System.Collections;
using System.Xml;

namespace AlnoRex.DataConvert.ZaldaVio
{
  [CLSCompliant(true)]
  public class JStLegendColor
  {
    /// <summary>
    /// Red, green and blue components, each 0 to 255; a new instance starts with all three at 0.
    /// </summary>
    public Byte m_r;
    public Byte m_g;
    public Byte m_b;
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public JStLegendColor()
    {
      m_r = m_g = m_b = 0;
    }
  }
  //！ 凡例クラス
  [CLSCompliant(true)]
  public class JStScaledLegend
  {
    /// <summary>
    /// Keys are element names such as Color or Width, and values are their text. The table is
    /// public, so callers can change it directly as well as through the indexer.
    /// </summary>
    public Hashtable m_values;//tag - value pair
    /// <summary>
    /// Scale denominators parsed by Load; 0 means no number could be parsed.
    /// </summary>
    private int m_minScale = 0;
    private int m_maxScale = 0;
    //
    //タグ文字列
    //
    public const string TagType          = "Type";			          //ラインシンボル種別
    /// <summary>
    /// Name of the unit attribute that Load reads on Width and FontSize elements and that Save
    /// writes on the size elements.
    /// </summary>
    public const string TagUnit          = "unit";            	    //単位
    public const string TagScale         = "Scale";			          //スケール
    public const string TagScaleMin      = "minScale";				  //最小スケール
    public const string TagScaleMax      = "maxScale";				  //最大スケール
    public const string TagColor         = "Color";					      //色
    public const string TagWidth         = "Width";					      //線幅
    /// <summary>
    /// WidthUnit and FontSizeUnit are not XML elements: Load fills them from the unit attribute,
    /// and Save reads WidthUnit back to write that attribute.
    /// </summary>
    public const string TagWidthUnit     = "WidthUnit";				    //線幅単位
    public const string TagLineStyle     = "LineStyle";				    //線種
    public const string TagRealWidth     = "RealWidth";				    //実幅（未使用）
    public const string TagHatchPattern  = "BrushPattern";		    //ハッチパターン
    public const string TagInnerColor    = "InnerColor";			      //内部色
    public const string TagInnerWidth    = "InnerWidth";			      //内部線幅
    public const string TagInnerStyle    = "InnerStyle";			      //内部線種
    public const string TagFontName      = "FontName";				    //フォント名
    public const string TagFontSize      = "FontSize";				    //フォントサイズ
    public const string TagFontSizeUnit  = "FontSizeUnit";	    //フォントサイズ単位
    public const string TagFontStyle     = "FontStyle";				    //フォントスタイル
    public const string TagFontBackColor = "FontBackColor";      //テキスト背景色
    public const string TagSymbolSize    = "SymbolSize";			    //シンボルサイズ
    public const string TagSymbolPath    = "SymbolPath";			    //シンボルパス
    public const string TagAlpha         = "Alpha";					      //透過率
    public const string TagHighLight     = "HighLight";			      //ハイライト
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public JStScaledLegend()
    {
      m_values = new Hashtable();
    }

    /// <summary>
    /// MIN縮尺
    /// </summary>
    public int ScaleRangeMin
    {
      get{return m_minScale;}
    }
    /// <summary>
    /// MAX縮尺
    /// </summary>
    public int ScaleRangeMax
    {
      get{return m_maxScale;}
    }
    /// <summary>
    /// Getting an absent tag returns null instead of throwing. Setting adds the tag or replaces its
    /// value, so unlike Load it accepts tags that are already present.
    /// </summary>
    public string this[string tag]
    {
      get
      {
        return m_values.Contains(tag) ? (string)m_values[tag] : null;
      }
      set
      {
        if (m_values.Contains(tag)) m_values[tag] = value;
        else m_values.Add(tag, value);
      }
    }


    /// <summary>
    /// Shared by all instances and used only to create the elements that Save writes with WriteTo;
    /// those elements are never added to this document.
    /// </summary>
    private static XmlDocument m_doc = new XmlDocument();

    /// <summary>
    /// 凡例データのロード
    /// </summary>
    /// <param name="node">XMLノード</param>
    public void Load(XmlNode node)
    {
      //凡例範囲
      String str = node.Attributes[TagScaleMin].Value;
      // A ratio such as "1/25000" becomes 25000, and a value without "1/" is parsed as it stands.
      // The attribute must exist, because its Value is read directly.
      str = str.Replace("1/", "");
      try
      {
        m_minScale = Convert.ToInt32(str);
      }
      catch
      {
        // Any text that Convert.ToInt32 rejects, such as an empty string, leaves the scale at 0
        // instead of failing the whole load.
        m_minScale = 0;
      }
      str = node.Attributes[TagScaleMax].Value;
      str = str.Replace("1/", "");
      try
      {
        m_maxScale = Convert.ToInt32(str);
      }
      catch
      {
        m_maxScale = 0;
      }

      //凡例内容
      if (node.HasChildNodes)
      {
        for (int i = 0; i < node.ChildNodes.Count; i++)
        {
          string tag = node.ChildNodes[i].Name;
          // Hashtable.Add throws ArgumentException for a key that is already present. Each child
          // name may therefore appear only once per node, and the table must not already hold it.
          m_values.Add(tag,node.ChildNodes[i].InnerText);
          //単位
          string unit;
          if (tag == TagWidth)
          {
            // A Width child must carry the unit attribute; its value is stored under WidthUnit for
            // Save.
            unit = node.ChildNodes[i].Attributes[TagUnit].Value;
            m_values.Add(TagWidthUnit,unit);
          }
          if (tag == TagFontSize)
          {
            unit = node.ChildNodes[i].Attributes[TagUnit].Value;
            m_values.Add(TagFontSizeUnit,unit);
          }
        }
      }
    }

    /// <summary>
    /// 凡例データのセーブ
    /// </summary>
    /// <param name="w">XML出力書込みクラス</param>
    public void Save(XmlWriter w)
    {
      // The output order is fixed by the code below, not by the table or by the order of the
      // loaded XML.
      w.WriteStartElement(TagScale);//凡例開始
      // A minScale entry in the table wins over the parsed m_minScale unless it is "0". For
      // example, a table value "2500" is written as "1/2500"; otherwise m_minScale 25000 gives
      // "1/25000", and with neither the attribute is a plain "0". maxScale below follows the same
      // rule.
      if (m_values.Contains(TagScaleMin) && m_values[TagScaleMin].ToString() != "0")
        w.WriteAttributeString(TagScaleMin, "1/" + (string)m_values[TagScaleMin]);
      else if (m_minScale != 0)
        w.WriteAttributeString(TagScaleMin, "1/" + m_minScale.ToString());
      else
        w.WriteAttributeString(TagScaleMin, "0");

      if (m_values.Contains(TagScaleMax) && m_values[TagScaleMax].ToString() != "0")
        w.WriteAttributeString(TagScaleMax, "1/" + (string)m_values[TagScaleMax]);
      else if (m_maxScale != 0)
        w.WriteAttributeString(TagScaleMax, "1/" + m_maxScale.ToString());
      else
        w.WriteAttributeString(TagScaleMax, "0");

      //すべての項目
      if (m_values.Contains(TagType))				//ラインシンボル種別
        w.WriteElementString(TagType,(string)m_values[TagType]);
      string clrStr;
      if (m_values.Contains(TagColor))			//色
      {
        clrStr = (string)m_values[TagColor];
        // A color is written with a leading '#', so "FF0000" becomes "#FF0000"; an empty value is
        // left empty. InnerColor and FontBackColor below are handled the same way.
        if (clrStr != "" && !clrStr.StartsWith("#")) clrStr = "#" + clrStr;
        w.WriteElementString(TagColor,clrStr);
      }
      XmlElement titem;
      if (m_values.Contains(TagWidth))			//線幅
      {
        titem = m_doc.CreateElement(TagWidth);
        titem.InnerText = (string)m_values[TagWidth];
        // The unit attribute comes from the WidthUnit entry that Load stored beside Width.
        titem.SetAttribute(TagUnit,(string)m_values[TagWidthUnit]);
        titem.WriteTo(w);
      }
      if (m_values.Contains(TagLineStyle))	//線種
        w.WriteElementString(TagLineStyle,(string)m_values[TagLineStyle]);
      if (m_values.Contains(TagHatchPattern))//ハッチパターン
        w.WriteElementString(TagHatchPattern,(string)m_values[TagHatchPattern]);
      if (m_values.Contains(TagInnerColor))	//内部色
      {
        clrStr = (string)m_values[TagInnerColor];
        if (clrStr != "" && !clrStr.StartsWith("#")) clrStr = "#" + clrStr;
        w.WriteElementString(TagInnerColor,clrStr);
      }
      if (m_values.Contains(TagInnerWidth))//内部線幅
      {
        titem = m_doc.CreateElement(TagInnerWidth);
        titem.InnerText = (string)m_values[TagInnerWidth];
        // The inner width reuses the outer WidthUnit entry as its unit.
        titem.SetAttribute(TagUnit,(string)m_values[TagWidthUnit]);
        titem.WriteTo(w);
      }
      if (m_values.Contains(TagInnerStyle))	//内部線種
        w.WriteElementString(TagInnerStyle,(string)m_values[TagInnerStyle]);
      if (m_values.Contains(TagFontName))	//フォント名
        w.WriteElementString(TagFontName,(string)m_values[TagFontName]);
      if (m_values.Contains(TagFontSize))
      {
        titem = m_doc.CreateElement(TagFontSize);
        titem.InnerText = (string)m_values[TagFontSize];
        // FontSize is always written with unit "meter", whatever FontSizeUnit held on load;
        // SymbolSize below is treated the same way.
        titem.SetAttribute(TagUnit,"meter");
        titem.WriteTo(w);
      }
      if (m_values.Contains(TagFontStyle))	//フォントスタイル
        w.WriteElementString(TagFontStyle,(string)m_values[TagFontStyle]);
      if (m_values.Contains(TagFontBackColor))//テキスト背景色
      {
        clrStr = (string)m_values[TagFontBackColor];
        if (clrStr != "" && !clrStr.StartsWith("#")) clrStr = "#" + clrStr;
        w.WriteElementString(TagFontBackColor,clrStr);
      }
      if (m_values.Contains(TagSymbolSize))	//シンボルサイズ
      {
        titem = m_doc.CreateElement(TagSymbolSize);
        titem.InnerText = (string)m_values[TagSymbolSize];
        titem.SetAttribute(TagUnit,"meter");
        titem.WriteTo(w);
      }
      if (m_values.Contains(TagSymbolPath))	//シンボルパス
        w.WriteElementString(TagSymbolPath,(string)m_values[TagSymbolPath]);
      if (m_values.Contains(TagAlpha))			//透過率
        w.WriteElementString(TagAlpha,(string)m_values[TagAlpha]);
      if (m_values.Contains(TagHighLight))	//ハイライト
        w.WriteElementString(TagHighLight,(string)m_values[TagHighLight]);

      // Closes the Scale element opened at the start of Save.
      w.WriteEndElement();
    }
  }



}
