/*
 * Writes one KML Polygon element: extrude, altitudeMode and tessellate, then an outerBoundaryIs
 * ring followed by one innerBoundaryIs ring for each hole. Each ring is a LinearRing whose
 * coordinates text is built from the flat list, three values per point. Extrude and AltitudeMode
 * come from KmlShape.
 */
using System.Text;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;

namespace AlnoRex.DataConvert.KML
{
	public class KmlPolygon : KmlShape
	{
		public int Tessellate = 1;                  // 地形依存（<tessellate>）
		public List<double> OuterCoords = new List<double>();	// 外周の座標値（3値ずつ）
		public List<List<double>> InnerCoords = new List<List<double>>();	// 穴ごとの座標値（3値ずつ）

		public KmlPolygon() {
		}
		public override void Save(XmlTextWriter w)
		{
			w.WriteStartElement("Polygon");
			w.WriteElementString("extrude", Extrude.ToString());
			w.WriteElementString("altitudeMode", AltitudeMode);
			w.WriteElementString("tessellate", Tessellate.ToString());
			SaveRing(w, "outerBoundaryIs", OuterCoords);
			// The outer ring must be written first; KML places outerBoundaryIs before any
			// innerBoundaryIs.
			foreach(List<double> inner in InnerCoords)
				SaveRing(w, "innerBoundaryIs", inner);
			w.WriteEndElement();
		}
		/// <summary>
		/// Numbers are written with the invariant culture, since KML always uses "." as decimal
		/// point and "," between the values of a point.
		/// </summary>
		private void SaveRing(XmlTextWriter w, string boundary, List<double> coords)
		{
			StringBuilder sbuf = new StringBuilder();
			// count / 3 is integer division, so one or two leftover values are dropped: 7 values
			// give 2 points. An empty list writes an empty coordinates element.
			for(int idx = 0; idx < coords.Count / 3; idx++) {
				sbuf.AppendFormat(CultureInfo.InvariantCulture, "{0},{1},{2} ", coords[3 * idx], coords[3 * idx + 1], coords[3 * idx + 2]);
			}
			w.WriteStartElement(boundary);
			w.WriteStartElement("LinearRing");
			w.WriteElementString("coordinates", sbuf.ToString());
			w.WriteEndElement();
			w.WriteEndElement();
		}
	}
}
