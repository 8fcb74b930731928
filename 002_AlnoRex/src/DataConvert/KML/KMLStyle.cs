/*
 * Writes a KML Style element with an id attribute and up to four optional substyles. Each substyle
 * appears only when its field is set, so a default instance gives a Style element carrying only
 * the id.
 */
using System.Xml;
using System.Drawing;
using AlnoRex;

namespace AlnoRex.DataConvert.KML
{
	// <Style>
	public class KmlStyle
	{
		public string ID = "";				// style id :ID　（<Style id=...）
		public string IconURL = null;		// icon style :Icon URL　（<IconStyle>内）
		public int LineStyleWidth = 0;		// 線幅（編集は非対応）
		public string LineStyleColor = null;	// 線色（編集は非対応）
		public string PolyStyleColor = null;	// 塗りつぶし色（編集は非対応）
		public string BalloonStyleText = null;	// balloon style : ポップアップテキスト（編集は非対応）

		public KmlStyle()
		{
		}

		public void Save(XmlTextWriter w)
		{
			w.WriteStartElement("Style");
			// The id attribute is always written, even when ID is empty.
			w.WriteAttributeString("id", ID);					// style id :ID　（<Style id=...）

			// Icon style : アイコンの指定
			if(IconURL != null && IconURL.Length > 0) {
				w.WriteStartElement("IconStyle");
				w.WriteStartElement("Icon");
				w.WriteElementString("href", IconURL);
				w.WriteEndElement();
				w.WriteEndElement();
			}

			// line style : 線色・太さ
			if(LineStyleWidth > 0 || LineStyleColor != null) {
				w.WriteStartElement("LineStyle");
				if(LineStyleColor != null)
					w.WriteElementString("color", LineStyleColor);
				if(LineStyleWidth > 0)
					w.WriteElementString("width", LineStyleWidth.ToString());
				w.WriteEndElement();
			}

			// poly style : 塗りつぶし色
			if(PolyStyleColor != null) {
				w.WriteStartElement("PolyStyle");
				w.WriteElementString("color", PolyStyleColor);
				w.WriteEndElement();
			}

			// balloon style : ポップアップテキスト
			if(BalloonStyleText != null) {
				w.WriteStartElement("BalloonStyle");
				w.WriteElementString("text", BalloonStyleText);
				w.WriteEndElement();
			}

			// This closes the Style element opened at the top; every substyle above closes its own
			// elements first.
			w.WriteEndElement();
		}
	}
}
