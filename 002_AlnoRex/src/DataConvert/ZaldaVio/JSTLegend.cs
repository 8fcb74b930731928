/*
 * Holds map legends that are read from and written to an XML file. A JStLegend has a name, an ID,
 * an angle string and an ordered list of JStScaledLegend entries, each a set of string-keyed style
 * properties, and the view scale picks one entry. JStLegends keeps legends in a Hashtable keyed by
 * ID, plus a list of IDs in the order they were added, which Write uses to keep file order stable.
 * CreateDefaultLegend builds a one-entry legend for a named geometry type.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml;

namespace AlnoRex.DataConvert.ZaldaVio
{
	[CLSCompliant(true)]
	public class JStLegend
	{
		public string m_name;
		public int m_id;
		public string m_angle;
		/// <summary>
		/// Order matters here: lookups by scale return the first matching entry, and the type is
		/// read from the first entry.
		/// </summary>
		public ArrayList m_scales;

		public JStLegend()
		{
			m_name = "";
			m_id = 0;
			m_angle = "True";
			m_scales = new ArrayList();
		}

		/// <summary>
		/// Returns the first entry whose either bound is 0, or for which ScaleRangeMax &lt;= scale
		/// &lt; ScaleRangeMin. For example, an entry with 1000 and 5000 matches scale 2500 but not
		/// 5000. Returns null when no entry matches.
		/// </summary>
		public JStScaledLegend GetLegendInfoForScale(double scale)
		{
			if (m_scales != null)
			{
				foreach(JStScaledLegend scaledLegend in m_scales)
				{
					if (scaledLegend.ScaleRangeMax == 0 || scaledLegend.ScaleRangeMin == 0)
						return scaledLegend;
					else if (scaledLegend.ScaleRangeMax <= scale && scale < scaledLegend.ScaleRangeMin)
						return scaledLegend;
				}
			}
			return null;
		}

		/// <summary>
		/// The type comes from the first scale entry only; an empty list gives "".
		/// </summary>
		public string GetLegendType()
		{
			if (m_scales != null && m_scales.Count > 0)
			{
				JStScaledLegend sl = (JStScaledLegend)m_scales[0];
				return sl["Type"];
			}

			return "";
		}

		/// <summary>
		/// Replaces m_scales wholesale, in the order of the Scale child elements; a missing name,
		/// id or angle attribute throws to the caller.
		/// </summary>
		public void Load(XmlNode node)
		{
			m_name = node.Attributes["name"].Value;
			m_id = Convert.ToInt32(node.Attributes["id"].Value);
			m_angle = node.Attributes["angle"].Value;
			m_scales = new ArrayList();
			XmlNodeList scaleNodes = node.SelectNodes("Scale");
			foreach(XmlNode innerNode in scaleNodes)
			{
				JStScaledLegend sln = new JStScaledLegend();
				sln.Load(innerNode);
				m_scales.Add(sln);
			}
		}

		public void Save(XmlWriter w)
		{
			w.WriteStartElement("Legend");
			w.WriteAttributeString("id", m_id.ToString());
			w.WriteAttributeString("name", m_name);
			w.WriteAttributeString("angle", m_angle);
			if (m_scales != null)
			{
				foreach(JStScaledLegend sln in m_scales)
				{
					sln.Save(w);
				}
			}
			w.WriteEndElement();
		}

		/// <summary>
		/// Matches legendType case-insensitively and returns null for any type not listed.
		/// </summary>
		public static JStLegend CreateDefaultLegend(string legendType)
		{
			JStScaledLegend scaledLegend = new JStScaledLegend();

			switch(legendType.ToLower())
			{
				case "line":
					scaledLegend["Type"] = "Line";
					scaledLegend["Color"] = "000000";
					scaledLegend["Width"] = "1";
					scaledLegend["WidthUnit"] = "pixel";
					scaledLegend["LineStyle"] = "Solid";
					break;
				case "polygon":
					scaledLegend["Type"] = "Polygon";
					scaledLegend["Color"] = "#000000";
					scaledLegend["Width"] = "1";
					scaledLegend["WidthUnit"] = "pixel";
					scaledLegend["BrushPattern"] = "Clear";
					scaledLegend["InnerColor"] = "#00000F";
					scaledLegend["LineStyle"] = "Solid";
					scaledLegend["Alpha"] = "1";
					break;
				case "text":
					scaledLegend["Type"] = "Text";
					scaledLegend["FontName"] = "ＭＳ ゴシック";
					scaledLegend["FontSize"] = "10";
					scaledLegend["FontSizeUnit"] = "point";
					scaledLegend["FontStyle"] = "Regular";
					scaledLegend["FontBackColor"] = "#000000";
					break;
				case "symbol":
					scaledLegend["Type"] = "Symbol";
					scaledLegend["Width"] = "10";
					scaledLegend["WidthUnit"] = "pixel";
					scaledLegend["SymbolPath"] = "ConnectorTown.bmp";
					break;
				case "connector":
					scaledLegend["Type"] = "Connector";
					scaledLegend["Width"] = "10";
					scaledLegend["WidthUnit"] = "pixel";
					scaledLegend["SymbolPath"] = "ConnectorTown.bmp";
					break;
				case "image":
					scaledLegend["Type"] = "Image";
					scaledLegend["Alpha"] = "1";
					break;
				default:
					return null;
			}

			// The collection initializer adds to the list the constructor creates, so the result
			// has exactly one scale entry, with an empty name, ID 0 and the default angle.
			return new JStLegend() {m_scales = {scaledLegend}};
		}
	}

	[CLSCompliant(true)]
	public class JStLegends
	{
		public Hashtable m_legends;
		public string m_filename;
		public string m_errorMsg;
		/// <summary>
		/// IDs in first-added order; Hashtable enumeration has no defined order, so this list is
		/// what lets Write reproduce the order that was read.
		/// </summary>
		private ArrayList m_fileIndex;

		public JStLegends()
		{
			m_legends = new Hashtable();
			m_fileIndex = new ArrayList();
		}

		public string LastError
		{
			get{ return m_errorMsg; }
		}

		/// <summary>
		/// An existing ID is replaced in place and keeps its position in m_fileIndex, while a new
		/// ID is appended to it. Always returns 0.
		/// </summary>
		public int AddLegend(JStLegend legend)
		{
			if (m_legends.Contains(legend.m_id))
				m_legends[legend.m_id] = legend;
			else
			{
				m_legends.Add(legend.m_id, legend);
				m_fileIndex.Add(legend.m_id);
			}

			return 0;
		}

		public JStLegend GetLegendInfo(int legendID)
		{
			if (m_legends != null && m_legends.Contains(legendID))
				return (JStLegend)m_legends[legendID];
			else
				return null;
		}

		/// <summary>
		/// Always returns 0, so a failure only shows in LastError; this includes a duplicate legend
		/// ID making Add throw. Legends added before the failure remain in the table.
		/// </summary>
		public int Read(string fileName)
		{
			try{
				XmlDocument doc = new XmlDocument();
				XmlTextReader xtReader = new XmlTextReader(fileName);
				xtReader.XmlResolver = null;
				doc.Load(xtReader);
				xtReader.Close();
				// GetElementsByTagName finds Legend elements at any depth, not only direct
				// children of the root.
				XmlNodeList legendNodes = doc.GetElementsByTagName("Legend");
				m_legends.Clear();
				foreach(XmlNode ln in legendNodes)
				{
					JStLegend legend = new JStLegend();
					legend.Load(ln);
					m_legends.Add(legend.m_id, legend);
					m_fileIndex.Add(legend.m_id);
				}
				m_filename = fileName;
			}
			catch(Exception e)
			{
				m_errorMsg = e.ToString();
			}

			return 0;
		}

		public int Write(string fileName)
		{
			try{
				XmlTextWriter w = new XmlTextWriter(fileName, GIS.SystemEncoding);
				w.Indentation = 4;
				w.Formatting = Formatting.Indented;
				w.WriteStartDocument();
				w.WriteStartElement("ZALDAVIO-LegendXML");
				w.WriteAttributeString("version", "2.2");
				// The index list is used only when its count equals the table's; otherwise legends
				// are written in the table's enumeration order.
				if (m_fileIndex.Count == m_legends.Count)
				{
					foreach(int id in m_fileIndex)
						((JStLegend)m_legends[id]).Save(w);
				}
				else
				{
					System.Collections.IDictionaryEnumerator ide = m_legends.GetEnumerator();
					while(ide.MoveNext())
						((JStLegend)ide.Value).Save(w);
				}
				w.WriteEndElement();
				w.WriteEndDocument();
				w.Flush();
				w.Close();
			}
			catch(Exception e)
			{
				m_errorMsg = e.ToString();
				return -1;
			}

			return 0;
		}
	}
}
