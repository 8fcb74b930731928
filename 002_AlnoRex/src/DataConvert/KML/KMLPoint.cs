/*
 * Writes one KML Point whose coordinates come from the stored longitude, latitude and optional
 * elevation strings, inserted as-is with no number formatting.
 */
using System.Xml;
using System.Drawing;
using AlnoRex;

namespace AlnoRex.DataConvert.KML
{
	public class KmlPoint : KmlShape
	{
		public string Lon = "";   // longitude : 経度　（<coordinates>内）
		public string Lat = "";   // latitude : 緯度　（<coordinates>内）
		public string Ele = "";   // elevation : 高さ　（<coordinates>内）

		public KmlPoint() {
		}
		public override void Save(XmlTextWriter w)
		{
			w.WriteStartElement("Point");
			w.WriteElementString("extrude", Extrude.ToString());
			w.WriteElementString("altitudeMode", AltitudeMode);
			w.WriteElementString("coordinates",
				Lon + "," + Lat + (Ele != "" ? "," + Ele : ""));
			w.WriteEndElement();
		}
	}
}
