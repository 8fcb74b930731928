/*
 * Base for KML geometries, holding the extrude flag and altitude mode shared by points and lines;
 * its Save and Load do nothing unless overridden.
 */
using System.Xml;
using AlnoRex;

namespace AlnoRex.DataConvert.KML
{
	public class KmlShape
	{
		public string AltitudeMode = "relativeToGround";	// 絶対高さ指定モード
		public int Extrude = 1;								// 高さの座標1=持つ(<extrude>）

		public KmlShape() {
		}

		public virtual void Save(XmlTextWriter w) {
		}
		public virtual void Load(XmlNode node) {
		}
	}
}
