/*
 * Turns a flat list of numbers into a KML LineString whose coordinates element holds
 * space-separated "x,y,elevation" triples. An empty list writes nothing at all.
 */
using System.Text;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using AlnoRex;

namespace AlnoRex.DataConvert.KML
{
	public class KmlLineString : KmlShape
	{
		public int Tessellate = 1;                  // 地形依存（<tessellate>）
		public List<double>	Coords = new List<double>();	// 座標値（3値ずつ）の配列

		public KmlLineString() {
		}
		public override void Save(XmlTextWriter w)
		{
			if(Coords.Count > 0) {
				w.WriteStartElement("LineString");
				w.WriteElementString("extrude", Extrude.ToString());
				w.WriteElementString("altitudeMode", AltitudeMode);
				w.WriteElementString("tessellate", Tessellate.ToString());

				StringBuilder sbuf = new StringBuilder();
				// Count / 3 truncates, so a trailing incomplete triple is dropped; for example, 7
				// values give 2 points and the seventh value is ignored.
				for(int idx = 0; idx < Coords.Count / 3; idx++) {
					double x = Coords[3 * idx];
					double y = Coords[3 * idx + 1];
					double ele = Coords[3 * idx + 2];
					// The invariant culture keeps a dot as the decimal separator whatever the
					// machine locale. Every triple is followed by a space, the last one included.
					sbuf.Append(x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture) + "," + ele.ToString(CultureInfo.InvariantCulture) + " ");
				}
				w.WriteElementString("coordinates", sbuf.ToString());
				w.WriteEndElement();
			}
		}
	}
}
