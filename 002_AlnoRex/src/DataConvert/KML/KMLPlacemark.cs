/*
 * Reads and writes one KML Placemark. Save writes the id, name, description, style reference and
 * visibility, then hands each shape to its own Save. Load fills only the text fields from the
 * node's children and leaves Shapes as it was.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using AlnoRex;
using AlnoRex.Markers;

namespace AlnoRex.DataConvert.KML
{
	public class KmlPlacemark
	{
		public string ID = "";               // id属性（<Placemark id=...）
		public string Name = "";               // 名称（<name>）
		public string Description = "";               // 詳細ポップアップ（<description>）
		public string StyleURL = "";               // style参照（<styleUrl>）
		public bool Visibility = true;           // 表示属性（<visibility>）
		public int LineStringTessellate = 1;            // 線の地形依存タグ属性（<tessellate>）
		public List<KmlShape> Shapes = new List<KmlShape>(); // 形状オブジェクト

		public KmlPlacemark() {
		}
		public void Save(XmlTextWriter w)
		{
			w.WriteStartElement("Placemark");
			if(ID != "")
				w.WriteAttributeString("id", ID);
			if(Name != "")
				w.WriteElementString("name", Name);
			if(Description != "") {
				w.WriteStartElement("description");
				// WriteRaw inserts the text without escaping, so Description must already be valid
				// element content. Load fills it from InnerXml, which keeps markup intact from
				// read to write.
				w.WriteRaw(Description);
				w.WriteEndElement();
			}
			if(StyleURL != "")
				w.WriteElementString("styleUrl", StyleURL);
			w.WriteElementString("visibility", Visibility ? "1" : "0");

			if(Shapes.Count > 0) {
				foreach(KmlShape s in Shapes)
					s.Save(w);
			}
			w.WriteEndElement();
		}
		public void Load(XmlNode node) {
			// The id attribute is read first; a child element named id, met later in the loop,
			// overrides it.
			if(node.Attributes != null && node.Attributes["id"] != null)
				ID = node.Attributes["id"].Value;
			foreach(XmlNode n in node.ChildNodes) {
				// Names are matched case-insensitively through ToLower. Unknown elements, and
				// point elements, are skipped.
				switch(n.Name.ToLower()) {
					case "id":			ID = n.InnerText;					break;
					case "name":		Name = n.InnerText;					break;
					case "styleurl":	StyleURL = n.InnerText;				break;
					case "description":	Description = n.InnerXml;			break;
					// Anything other than "1" after trimming, such as "true", gives false.
					case "visibility":	Visibility = (n.InnerText.Trim() == "1");	break;
					case "point":
						break;
				}
			}
		}
	}
}
