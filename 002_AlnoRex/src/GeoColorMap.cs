/*
 * Maps a value to a color through condition strings, each paired with a color in Ranges. Load and
 * Save move those pairs to and from XML attributes. GetColor turns each key into a ColorConds
 * matcher the first time it runs and keeps that list until Copy or Load clears it. Matchers are
 * tried in Hashtable enumeration order, so when conditions overlap, insertion order does not
 * decide which color wins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace AlnoRex
{
	/// <summary>
	/// カラーマップクラス(色段彩図)
	/// </summary>
	[CLSCompliant(true)]
	public class GeoColorMap
	{
		private const string TagName = "name";
		private const string TagAttrName = "attrname";
		private const string TagRange = "range";

		/// <summary>名称</summary>
		public string Name	= "";
		/// <summary>参照属性名（無ければ規則値を使う）</summary>
		public string AttrName = "";
		/// <summary>色を取得したい値と色のペアのコレクション</summary>
		public Hashtable Ranges = new Hashtable();

		/// <summary>
		/// Lazily built matchers; null means they must be rebuilt from Ranges before the next
		/// lookup.
		/// </summary>
		private List<ColorConds>	m_conds = null;

		public GeoColorMap() {

		}
		public void Copy(GeoColorMap src) {
			Name = src.Name;
			AttrName = src.AttrName;
			// Clone gives a separate table, so adding or removing entries in either map afterwards
			// does not affect the other.
			Ranges = (Hashtable)src.Ranges.Clone();
			// Drops any matchers built from this map's earlier Ranges, so the next GetColor
			// rebuilds them from the copied table.
			m_conds = null;
		}
		/// <summary>クローンを作成</summary>
		public GeoColorMap Clone() {
			GeoColorMap cc = new GeoColorMap();
			cc.Copy(this);
			return cc;
		}
		/// <summary>
		/// 値に対応する色を取得
		/// </summary>
		/// <param name="value">参照値</param>
		/// <returns>対応する色、無い場合はTransparent</returns>
		public Color GetColor(string value) {
			// The parsed conditions are built on first call and cached until Copy or Load
			// changes the ranges.
			if(m_conds == null){
				m_conds = new List<ColorConds>();
				foreach(string cond in Ranges.Keys) m_conds.Add(new ColorConds(cond, (Color)Ranges[cond]));
			}

			if(m_conds != null) {
				foreach(ColorConds cc in m_conds) {
					if(cc.Match(value))return cc.Color;
				}
			}
			// Returned when no condition matches, including when Ranges is empty.
			return Color.Transparent;
		}
		/// <summary>
		/// XMLノードからカラーマップを復元
		/// </summary>
		/// <param name="node">XMLノード</param>
		public void Load(XmlNode node) {
			XmlAttribute attr;
			string name, v;
			Color color;
			m_conds = null;
			//属性を解釈し設定
			foreach(XmlAttribute attrEntry in node.Attributes) {
				attr = attrEntry;
				name = attr.Name.ToLower();
				// Attribute names are lower-cased before comparison, so "Name" or "NAME" also
				// match.
				if(name == TagName) Name = attr.Value;
				else if(name == TagAttrName) AttrName = attr.Value;
			}
			//子要素を解釈し設定
			foreach(XmlNode nodeEntry in node.ChildNodes) {
				// Save writes the element as "Range", which this lower-cased comparison accepts.
				if(nodeEntry.Name.ToLower() == TagRange) {
					v = "";
					// Wheat marks "no color given", so a range whose color reads back as
					// Color.Wheat is dropped like one with no color attribute.
					color = Color.Wheat;
					foreach(XmlAttribute attrEntry in nodeEntry.Attributes) {
						attr = attrEntry;
						name = attr.Name.ToLower();
						if(name == "v")v = attr.Value;
						else if(name == "color") {
							// ColorTranslator.FromHtml throws on a string it cannot parse, and
							// Load does not catch it.
							color = ColorTranslator.FromHtml(attr.Value);
						}
					}
					// Ranges is not cleared first, so Load adds to existing entries, and
					// Hashtable.Add throws if that v key is already present.
					if(v != "" && color != Color.Wheat) {
						Ranges.Add(v, color);
					}
				}
			}
		}
		/// <summary>
		/// ファイルに保存
		/// </summary>
		/// <param name="w">XMLライター</param>
		public void Save( XmlWriter w) {
			w.WriteStartElement("ColorMap");
			// 属性を記述
			w.WriteAttributeString(TagName, Name);
			w.WriteAttributeString(TagAttrName, AttrName);
			// 色段彩を保存
			Color color;
			foreach(string v in Ranges.Keys) {
				color = (Color)Ranges[v];
				w.WriteStartElement("Range");
				w.WriteAttributeString("v", v);
				// Alpha is not written: R=255, G=128, B=0 becomes "#FF8000", which FromHtml reads
				// back as an opaque color.
				w.WriteAttributeString("color", String.Format(
					"#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B));
				w.WriteEndElement();
			}
			// 保存終了
			w.WriteEndElement();
		}
		/// <summary>
		/// Parses one condition string on the first Match and caches the result. Range forms put a
		/// full-width tilde or " - " between the bounds, and a missing bound leaves that side open.
		/// Bounds that parse as numbers compare as doubles; the rest compare as strings.
		/// </summary>
		private class ColorConds
		{
			public string Value = "";
			public Color Color = Color.Transparent;
			private bool	m_isSolved = false;
			private bool	m_isNumber = false;
			private bool	m_isRange = false;
			private double	m_maxV = 0.0;
			private double	m_minV = 0.0;
			private string	m_maxS = "";
			private string	m_minS = "";
			public ColorConds(string v, Color c)
			{
				Value = v;
				Color = c;
				m_isSolved = false;
			}
			public bool Match(string value)
			{
				if(!m_isSolved) {
					m_isNumber = false;
					m_isRange = false;
					string[] flds = null;
					//範囲指定
					if(Value.Contains("～")) {
						flds = Value.Split('～');
					} else if(Value.Contains(" - ")) {
						// The spaces around the hyphen are required, so "-5 - 5" becomes "-5@5"
						// and splits into -5 and 5, while "-5" alone stays a single number.
						flds = Value.Replace(" - ", "@").Split('@');
					}

					//数値指定の場合
					if(flds == null) {
						m_isRange = false;
						// "5" then matches only values equal to 5, and "forest" matches only the
						// exact string "forest", taken from the trimmed condition.
						if(Double.TryParse(Value, out m_minV)) {
							m_maxV = m_minV;
							m_isNumber = true;
						} else {
							m_maxS = m_minS = Value.Trim();
							m_isNumber = false;
						}
					}
					//、範囲指定を解析
					if(flds != null && flds.Length>0) {
						m_isRange = true;
						// "～100" gives an empty first field, so the lower bound becomes
						// Double.MinValue.
						if(flds[0].Trim() == ""){
							m_minV = Double.MinValue;
							m_minS = flds[0].Trim();
						}
						else {
							if(Double.TryParse(flds[0].Trim(), out m_minV)) {
								m_isNumber = true;
							} else {
								m_minS = flds[0].Trim();
								m_isNumber = false;
							}
						}
						m_maxV = Double.MaxValue;
						m_maxS = "";
						// Only the first two fields are used, so "1～2～3" behaves like "1～2".
						if(flds.Length > 1) {
							//最大値
							string fld = flds[1].Trim();

							m_maxV = Double.MaxValue;
							if(fld == "") {
								m_maxV = Double.MaxValue;
								m_maxS = fld;
							}
							else {
								if(Double.TryParse(fld, out m_maxV)) {
									m_isNumber = true;
								} else {
									m_maxS = fld;
									m_isNumber = false;
								}
							}
						}
					}
					m_isSolved = true;
				}

				if(m_isSolved == true) {
					if(m_isNumber == true) {
						double v = 0;
						if(Double.TryParse(value, out v)){
							if(m_isRange == true) {
								// The lower bound is inclusive and the upper exclusive: "10 - 20"
								// matches 10 and 19.9 but not 20.
								return v >= m_minV && v < m_maxV;
							} else {
								return v == m_minV;
							}
						}
					} else {
						if(m_isRange == true) {
							// String.CompareTo is culture-sensitive; an empty upper bound leaves
							// the range open above.
							return ( value.CompareTo(m_minS)>=0 && (m_maxS == "" || value.CompareTo(m_maxS)<0));
						} else {
							return value == m_minS;
						}
					}
				}
				// Reached when the condition is numeric but the value does not parse as a double.
				return false;
			}
		}
	}
}
