/*
 * Loads and saves theme definitions kept as XML, where each Theme element carries an id, a name,
 * an optional form and ordered Priorityset children that list Layer ids. JStThemes.Read parses a
 * file and hands every Theme element to JStTheme.Load, then appends the result to the shared
 * m_themes list. Write walks that same list through JStTheme.Save under a versioned root element.
 * GetCategories flattens one theme's sets into a single list with zero separators. Read and Write
 * catch every exception, keep its text in m_errorMsg and return 0 either way, so callers must
 * check LastError.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

using AlnoRex;

namespace AlnoRex.DataConvert.ZaldaVio
{
  [CLSCompliant(true)]
  public class JStTheme
  {
    public String m_name;
    public int m_id;
    public String m_form;
    /// <summary>
    /// One ArrayList of boxed int layer ids per Priorityset, kept in document order.
    /// </summary>
    public ArrayList m_priorities;

    public JStTheme()
    {
      m_name = "";
      m_id = 0;
      m_form = "";
      m_priorities = new ArrayList();
    }
    public String Name { get { return m_name; } }
    public int ID { get { return m_id; } }
    public int PriorityCount { get { return m_priorities.Count; } }
    public String Form { get { return m_form; } }

    public ArrayList GetCategories(int priority)
    {
      // The priority is a zero-based set index, and an index out of range makes ArrayList throw.
      return (ArrayList)m_priorities[priority];
    }
    public void Load(XmlNode node)
    {
      // Name and id are required: a missing attribute or a non-numeric id throws, and inside Read
      // that ends the load with the earlier themes kept.
      m_name = node.Attributes["name"].Value;
      m_id = Convert.ToInt32(node.Attributes["id"].Value);
      // Form is optional; when the attribute is missing, the swallowed exception leaves m_form at
      // its previous value.
      try
      {
        m_form = node.Attributes["form"].Value;
      }
      catch
      {
      }
      // A relative SelectNodes path matches direct children only.
      XmlNodeList priorities = node.SelectNodes("Priorityset");
      foreach (XmlNode setnode in priorities)
      {
        ArrayList layers = new ArrayList();
        XmlNodeList layerslist = setnode.SelectNodes("Layer");
        foreach (XmlNode layernode in layerslist)
        {
          String id = layernode.Attributes["id"].Value;
          layers.Add(Convert.ToInt32(id));
        }
        m_priorities.Add(layers);
      }

    }
    public void Save(XmlWriter w)
    {
      w.WriteStartElement("Theme");
      w.WriteAttributeString("id", m_id.ToString());
      w.WriteAttributeString("name", m_name);
      // An empty form is omitted, which Load turns back into the default empty string.
      if (m_form != "")
        w.WriteAttributeString("form", m_form);
      foreach (ArrayList cats in m_priorities)
      {
        w.WriteStartElement("Priorityset");
        for (int i = 0; i < cats.Count; i++)
        {
          w.WriteStartElement("Layer");
          w.WriteAttributeString("id", cats[i].ToString());
          w.WriteEndElement(); // Layer
        }
        w.WriteEndElement(); // Priorityset
      }
      w.WriteEndElement(); // Theme
    }
  }
  [CLSCompliant(true)]
  public class JStThemes
  {
    public ArrayList m_themes;
    public String m_errorMsg;

    public JStThemes()
    {
      m_themes = new ArrayList();
    }
    public int Count
    {
      // Out-of-range indexes give null rather than throwing.
      get { return m_themes != null ? m_themes.Count : 0; }
    }
    public String LastError { get { return m_errorMsg; } }
    public JStTheme this[int index]
    {
      get
      {
        if (m_themes != null && index >= 0 && index < m_themes.Count)
          return (JStTheme)m_themes[index];
        else
          return null;
      }
    }

    public int AddTheme(JStTheme theme)
    {
      m_themes.Add(theme);
      return 0;
    }
    /// <summary>
    /// The caller's list is cleared and then filled from the first theme with a matching id; sets
    /// [3,5] and [7] give 3,5,0,7,0,0, and an unknown id leaves the list empty.
    /// </summary>
    public int GetCategories(int themeID, ArrayList categories)
    {
      categories.Clear();
      foreach (JStTheme theme in m_themes)
      {
        if (theme.m_id == themeID)
        {
          foreach (ArrayList priority in theme.m_priorities)
          {
            for (int i = 0; i < priority.Count; i++)
              categories.Add(priority[i]);
            categories.Add(0);
          }
          categories.Add(0);
          break;
        }
      }
      return 0;
    }
    public int Read(String fileName)
    {
      try
      {
        XmlDocument document = new XmlDocument();
        // With both resolvers null, external DTDs and entities are not fetched while loading.
        document.XmlResolver = null;
        XmlTextReader reader = new XmlTextReader(fileName);
        reader.XmlResolver = null;
        document.Load(reader);
        reader.Close();
        // GetElementsByTagName matches Theme elements at any depth, not only under the root.
        XmlNodeList nodeList = document.GetElementsByTagName("Theme");
        foreach (XmlNode themeNode in nodeList)
        {
          JStTheme theme = new JStTheme();
          theme.Load(themeNode);
          // Themes are appended without clearing, so reading twice duplicates them; m_errorMsg is
          // not reset on success.
          m_themes.Add(theme);
        }
      }
      catch (Exception ee)
      {
        m_errorMsg = ee.ToString();
      }
      return 0;
    }
    public int Write(String fileName)
    {
      try
      {
        // The file encoding comes from GIS.SystemEncoding.
        XmlTextWriter w = new XmlTextWriter(fileName, GIS.SystemEncoding);
        w.Indentation = 4;
        w.Formatting = Formatting.Indented;

        w.WriteStartDocument();
        w.WriteStartElement("ZALDAVIO-ThemeXML");
        w.WriteAttributeString("version", "2.0");

        foreach (JStTheme theme in m_themes)
          theme.Save(w);

        w.WriteEndElement(); // ZALDAVIO-ThemeXML
        w.WriteEndDocument();

        w.Flush();
        w.Close();
      }
      catch (Exception e)
      {
        m_errorMsg = e.ToString();
      }
      return 0;
    }
  }
}
