/*
 * Holds map themes that are loaded from and saved to an XML file. Each GeoTheme keeps a name, a
 * numeric id, an optional form name and an ordered list of priority sets, each an ArrayList of
 * integer layer ids. GeoThemes reads every Theme element into that shape and writes them back
 * under a ZALDAVIO-ThemeXML root. It also flattens one theme's sets into a zero-separated layer
 * list. Read and Write report failures only through LastError and return 0.
 */
using System;
using System.Collections;
using System.Xml;

namespace AlnoRex
{
	/// <summary>
	/// 地図テーマ
	/// </summary>
	[CLSCompliant(true)]
	public class GeoTheme
	{
		public string m_name = "";
		public int m_id = 0;
		public string m_form = "";
		/// <summary>
		/// Each element is an ArrayList of int layer ids for one Priorityset, in document order.
		/// </summary>
		public ArrayList m_priorities = new ArrayList();

		public GeoTheme()
		{
		}

		public string Name
		{
			get { return m_name; }
		}
		public int ID
		{
			get { return m_id; }
		}

		public int	PriorityCount
		{
			get { return m_priorities.Count; }
		}

		public string Form
		{ 
			get { return m_form; }
		}

		public ArrayList GetCategories(int priority)
		{
			// priority is a zero-based index into the sets; an index out of range throws
			// ArgumentOutOfRangeException.
			return (ArrayList)m_priorities[priority];
		}

		public void Load(XmlNode node)
		{
			// A missing name or id attribute throws. When called from GeoThemes.Read, that ends
			// the load for this theme and for every later one.
			m_name = node.Attributes["name"].Value;
			m_id = Convert.ToInt32(node.Attributes["id"].Value);
			// A missing form attribute makes the indexer return null. The resulting exception is
			// caught and leaves the form empty.
			try {
				m_form = node.Attributes["form"].Value;	// フォーム名: Ver2.0以降のみ
			} catch {
				m_form = "";
			}

			// プライオリティセット
			XmlNodeList nodes = node.SelectNodes("Priorityset");
			foreach (XmlNode nd in nodes) {
				ArrayList layers = new ArrayList();	// プライオリティ

				// Layer
				XmlNodeList nodes2 = nd.SelectNodes("Layer");
				foreach (XmlNode nd2 in nodes2) {
					string layerID = nd2.Attributes["id"].Value;
					layers.Add(Convert.ToInt32(layerID));
				}
				m_priorities.Add(layers);
			}
		}

		public void Save(XmlWriter w)
		{
			w.WriteStartElement("Theme");
			w.WriteAttributeString("id", m_id.ToString());
			w.WriteAttributeString("name", m_name);
			if (m_form != "")
				w.WriteAttributeString("form", m_form);

			foreach (ArrayList priority in m_priorities) {
				w.WriteStartElement("Priorityset");
				// Each item of the list is written as a Layer element with an id attribute.
				for (int i = 0; i < priority.Count; ++i) {
					w.WriteStartElement("Layer");
					w.WriteAttributeString("id", Convert.ToString(priority[i]));
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}

			w.WriteEndElement();
		}
	}

	/// <summary>
	/// 地図テーマ群
	/// </summary>
	[CLSCompliant(true)]
	public class GeoThemes
	{
		public string m_lastError;

		public ArrayList m_themes = new ArrayList();

		public GeoThemes()
		{
		}

		public int Count
		{
			get
			{
				if (m_themes != null)
					return m_themes.Count;
				return 0;
			}
		}

		public string LastError
		{
			get
			{
				return m_lastError;
			}
		}

		public GeoTheme this[int index]
		{
			get
			{
				if (m_themes == null || index < 0 || index >= m_themes.Count)
					return null;
				else
					return (GeoTheme)m_themes[index];
			}
		}

		public int AddTheme(GeoTheme theme)
		{
			m_themes.Add(theme);
			return 0;
		}

		public int GetLayers(int themeID, ArrayList layers)
		{
			// layers is cleared first. Only the first theme with a matching id is used, and no
			// match leaves the list empty. Each set is followed by 0 and a final 0 ends the list,
			// so sets [3,5] and [8] give 3,5,0,8,0,0.
			layers.Clear();
			foreach (GeoTheme theme in m_themes) {
				if (theme.m_id == themeID) {
					foreach (ArrayList categories in theme.m_priorities) {
						layers.AddRange(categories);
						layers.Add((int)0);
					}
					layers.Add((int)0);
					break;
				}
			}
			return 0;
		}

		public int Read(string fileName)
		{
			try {
				XmlDocument xmldoc = new XmlDocument();
				// Turning off both resolvers stops the load from fetching external resources such
				// as DTDs.
				xmldoc.XmlResolver = null;
				XmlTextReader reader = new XmlTextReader(fileName);
				reader.XmlResolver = null;
				xmldoc.Load(reader);
				reader.Close();

				// Theme elements are taken from anywhere in the document and appended to any
				// themes already held. A failure partway through keeps the themes loaded before
				// it.
				XmlNodeList nodes = xmldoc.GetElementsByTagName("Theme");
				foreach (XmlNode node in nodes) {
					GeoTheme theme = new GeoTheme();
					theme.Load(node);
					m_themes.Add(theme);
				}
			} catch (Exception err) {
				m_lastError = err.ToString();
			}
			// 0 is returned even after an error. Callers must check LastError, which a later
			// successful call does not clear.
			return 0;
		}

		public int Write(string fileName)
		{
			try {
				XmlTextWriter writer = new XmlTextWriter(fileName, GIS.SystemEncoding);
				writer.Indentation = 4;
				writer.Formatting = Formatting.Indented;

				writer.WriteStartDocument();
				writer.WriteStartElement("ZALDAVIO-ThemeXML");
				// Version 2.0 marks the format in which Theme elements may carry a form attribute.
				writer.WriteAttributeString("version", "2.0");
				foreach (GeoTheme theme in m_themes)
					theme.Save(writer);
				writer.WriteEndElement();
				writer.WriteEndDocument();

				writer.Flush();
				writer.Close();
			} catch (Exception err) {
				m_lastError = err.ToString();
			}
			return 0;
		}
	}
}
