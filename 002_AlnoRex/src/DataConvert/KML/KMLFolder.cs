/*
 * Writes a tree of folders as KML through an XmlTextWriter. Each folder writes its styles, then
 * its placemarks, then its child folders, which call Save recursively. Output order therefore
 * always follows these kinds, not the order items were added across kinds. A root folder writes
 * only its contents, so the caller must supply the enclosing element.
 */
using System.Xml;
using System.Collections.Generic;
using AlnoRex;
using AlnoRex.Markers;

namespace AlnoRex.DataConvert.KML
{
	public class KmlFolder
	{
		/// <summary>
		/// When true, Save writes no Folder start or end element, and Name and Visibility are not
		/// written.
		/// </summary>
		public bool IsRoot = false;
		public string Name = "";
		public bool Visibility = true;

		public List<KmlStyle> Styles = new List<KmlStyle>();
		public List<KmlFolder> Folders = new List<KmlFolder>();
		public List<KmlPlacemark> Placemarks = new List<KmlPlacemark>();

		public KmlFolder()
		{
		}
		public KmlFolder(bool isRoot)
		{
			IsRoot = isRoot;
		}
		public void Save(XmlTextWriter w)
		{
			// Folder
			if(!IsRoot) {
				w.WriteStartElement("Folder");
				w.WriteElementString("name", Name);
				w.WriteElementString("visibility", Visibility ? "1" : "0");
			}

			// Style
			if(Styles.Count > 0) {
				foreach(KmlStyle ks in Styles) {
					ks.Save(w);
				}
			}

			// Placemark (Shape)
			if(Placemarks.Count > 0) {
				foreach(KmlPlacemark kp in Placemarks) {
					kp.Save(w);
				}
			}

			// Folder
			if(Folders.Count > 0) {
				foreach(KmlFolder kf in Folders) {
					kf.Save(w);
				}
			}
			// This must use the same test as the start element so that elements stay balanced.
			if(!IsRoot) {
				w.WriteEndElement();
			}
		}
	}
}
