/*
 * Loads, edits and saves a category tree kept in an XML file. Alongside the tree it keeps a
 * hashtable from category ID to category object, and a list of IDs in draw order. A JStCategory
 * with ID 0 is a branch holding child nodes, and one with a non-zero ID is a leaf that carries a
 * legend ID and a visibility flag. JStCategories owns the root node and the ID table: Read
 * replaces both, AddCategory grows the tree from a slash-separated path, and Write serialises the
 * tree under a versioned document element. Draw order comes from a separate XML file through
 * ReadDrawOrders, or from the table's IDs through CreateDrawOrder. File errors are caught and kept
 * as text for LastError.
 */
using System;
using System.Collections;
using System.Xml;

namespace AlnoRex.DataConvert.ZaldaVio
{
	[CLSCompliant(true)]
	public class JStCategory
	{
		private int m_id;
		private string m_name;
		private int m_legendID;
		private int m_drawOrder;
		private bool m_visible;
		/// <summary>
		/// Children are created lazily, so this stays null until the first AddChild and every
		/// reader treats null as an empty list.
		/// </summary>
		private ArrayList m_child = null;

		public JStCategory()
		{
			m_id = 0;
			m_name = "";
			// A new node starts with ID 0, which Save treats as a branch, and legend ID -1 until
			// Load or a caller sets one.
			m_legendID = -1;
			m_drawOrder = 0;
			m_visible = true;
			m_child = null;
		}

		public int ID
		{
			get{ return m_id; }
			set{ m_id = value; }
		}

		public string Name
		{
			get{ return m_name; }
			set{ m_name = value; }
		}

		public int LegendID
		{
			get{ return m_legendID; }
			set{ m_legendID = value; }
		}

		public int DrawOrder
		{
			get{ return m_drawOrder; }
			set{ m_drawOrder = value; }
		}

		public bool Visible
		{
			get{ return m_visible; }
			set{ m_visible = value; }
		}

		public void AddChild(JStCategory cat)
		{
			if (m_child == null)
				m_child = new ArrayList();

			m_child.Add(cat);
		}

		public int ChildCount
		{
			get{ return (m_child != null ? m_child.Count : 0); }
		}

		public JStCategory GetChildByIndex(int index)
		{
			if (m_child != null)
				return (JStCategory)m_child[index];

			return null;
		}

		/// <summary>
		/// Linear scan returning the first child whose name matches exactly, case-sensitively;
		/// AddCategory relies on this to find or create each path step.
		/// </summary>
		public JStCategory GetChildByName(string name)
		{
			if (m_child != null)
			{
				foreach(JStCategory ct in m_child)
				{
					if (ct.m_name == name)
						return ct;
				}
			}

			return null;
		}

		/// <summary>
		/// A node is read as a leaf when its id, legendID and visible attributes all parse, and it
		/// is then registered in categories under its ID. If any of them is missing or invalid, the
		/// exception is caught, those fields are reset and the node is loaded as a branch. Its
		/// Category and CategoryLeaf children are then loaded recursively into the same table. The
		/// name attribute is read outside the try, so a node without it throws to the caller.
		/// </summary>
		public void Load(XmlNode node, Hashtable categories)
		{
			m_name = node.Attributes["name"].Value;
			try
			{
				m_id = Convert.ToInt32(node.Attributes["id"].Value);
				m_legendID = Convert.ToInt32(node.Attributes["legendID"].Value);
				m_visible = Convert.ToBoolean(node.Attributes["visible"].Value);
				// A duplicate ID makes Hashtable.Add throw, which sends this node into the catch
				// below and loads it as a branch.
				if (categories != null)
					categories.Add(m_id, this);
			}
			catch
			{
				m_id = 0;
				m_legendID = 0;
				m_visible = true;
				XmlNodeList catNodes = node.SelectNodes("Category");
				foreach(XmlNode innerNode in catNodes)
				{
					JStCategory cat = new JStCategory();
					cat.Load(innerNode, categories);
					AddChild(cat);
				}
				// Category children are added before CategoryLeaf children, so after loading,
				// branches come ahead of leaves whatever their order in the file.
				catNodes = node.SelectNodes("CategoryLeaf");
				foreach(XmlNode innerNode in catNodes)
				{
					JStCategory cat = new JStCategory();
					cat.Load(innerNode, categories);
					AddChild(cat);
				}
			}
		}

		/// <summary>
		/// ID 0 decides the shape: a branch is written with its name and its nested children, and a
		/// leaf as a CategoryLeaf with four attributes. The single end element closes whichever
		/// element was started.
		/// </summary>
		public void Save(XmlWriter w, bool isRoot)
		{
			if (m_id == 0)
			{
				if (isRoot)
					w.WriteStartElement("CategoryRoot");
				else
					w.WriteStartElement("Category");
				w.WriteAttributeString("name", m_name);

				if (m_child != null)
				{
					foreach(JStCategory ct in m_child)
					{
						ct.Save(w, false);
					}
				}
			}
			else
			{
				w.WriteStartElement("CategoryLeaf");
				w.WriteAttributeString("id", m_id.ToString());
				w.WriteAttributeString("name", m_name);
				w.WriteAttributeString("visible", m_visible.ToString());
				w.WriteAttributeString("legendID", m_legendID.ToString());
			}
			w.WriteEndElement();
		}
	}

	[CLSCompliant(true)]
	public class JStCategories
	{
		private JStCategory m_root = null;
		private string m_filePath = "";
		private string m_errorMsg = "";
		private Hashtable m_categories = null;
		/// <summary>
		/// Stays null until CreateDrawOrder or ReadDrawOrders runs, so DrawOrders can return null.
		/// </summary>
		private ArrayList m_drawOrders = null;

		public JStCategories()
		{
			m_root = new JStCategory();
			m_categories = new Hashtable();
		}

		public string Name
		{
			get{ return m_root.Name; }
		}

		public string FilePath
		{
			get{ return m_filePath; }
		}

		public string LastError
		{
			get{ return m_errorMsg; }
		}

		public ArrayList DrawOrders
		{
			get{ return m_drawOrders; }
		}

		public JStCategory Root
		{
			get{ return m_root; }
		}

		public JStCategory GetCategoryInfo(int categoryID)
		{
			if (m_categories != null && m_categories.Contains(categoryID))
				return (JStCategory)m_categories[categoryID];
			else
				return null;
		}

		/// <summary>
		/// Splits path on '/' and walks down from the root, creating any missing node by name; for
		/// "Roads/Major", both Roads and Major are created if absent. The final node gets ID,
		/// legend ID and visibility copied from category. The ID table stores the caller's category
		/// object itself, replacing any earlier entry with that ID. Always returns 0.
		/// </summary>
		public int AddCategory(string path, JStCategory category)
		{
			string[] pathElements = path.Split('/');
			JStCategory cat = m_root;
			foreach(string element in pathElements)
			{
				JStCategory childCat = cat.GetChildByName(element);
				if (childCat == null)
				{
					childCat = new JStCategory();
					childCat.Name = element;
					cat.AddChild(childCat);
				}

				cat = cat.GetChildByName(element);
			}
			cat.ID = category.ID;
			cat.LegendID = category.LegendID;
			cat.Visible = category.Visible;
			if (m_categories.Contains(cat.ID))
				m_categories[cat.ID] = category;
			else
				m_categories.Add(cat.ID, category);

			return 0;
		}

		/// <summary>
		/// The fresh root and ID table are built only after CategoryRoot is found, so a file
		/// without it leaves the current tree in place.
		/// </summary>
		public int Read(string fileName)
		{
			try{
				XmlDocument doc = new XmlDocument();
				XmlTextReader xtReader = new XmlTextReader(fileName);
				// A null XmlResolver keeps the reader from fetching external DTDs or entities.
				xtReader.XmlResolver = null;
				doc.Load(xtReader);
				xtReader.Close();
				// Returns -1 when the file can't be read or has no CategoryRoot.
				XmlNode node = doc["ZALDAVIO-CategoryXML"]["CategoryRoot"];
				if (node == null)
					return -1;
				m_root = new JStCategory();
				m_categories = new Hashtable();
				m_root.Load(node, m_categories);
				m_filePath = fileName;
			}
			catch(Exception e)
			{
				m_errorMsg = e.ToString();
				return -1;
			}

			return 0;
		}

		public int Write(string fileName)
		{
			try
			{
				XmlTextWriter w = new XmlTextWriter(fileName, GIS.SystemEncoding);
				w.Indentation = 4;
				w.Formatting = Formatting.Indented;
				w.WriteStartDocument();
				w.WriteStartElement("ZALDAVIO-CategoryXML");
				w.WriteAttributeString("version", "2.2");
				m_root.Save(w, true);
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

		/// <summary>
		/// Collects every ID above zero from the table; the order follows Hashtable enumeration,
		/// not the tree.
		/// </summary>
		public void CreateDrawOrder()
		{
			if (m_drawOrders == null)
				m_drawOrders = new ArrayList();

			m_drawOrders.Clear();
			IDictionaryEnumerator ide = m_categories.GetEnumerator();
			while(ide.MoveNext())
			{
				JStCategory category = (JStCategory)ide.Value;
				if (category.ID > 0)
					m_drawOrders.Add(category.ID);
			}
		}

		/// <summary>
		/// Takes the Id attribute of each Category element at any depth, in document order. On any
		/// failure the message is kept and the list is rebuilt by CreateDrawOrder; the method
		/// returns 0 either way.
		/// </summary>
		public int ReadDrawOrders(string fileName)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				XmlTextReader xtReader = new XmlTextReader(fileName);
				xtReader.XmlResolver = null;
				doc.Load(xtReader);
				xtReader.Close();
				XmlNodeList orderNodes = doc.GetElementsByTagName("Category");
				int orderCount = 1;
				if (m_drawOrders == null)
					m_drawOrders = new ArrayList();

				// Cleared before parsing, so a failure part-way through still ends with
				// CreateDrawOrder replacing the partial list.
				m_drawOrders.Clear();
				foreach(XmlNode node in orderNodes)
				{
					int id = Convert.ToInt32(node.Attributes["Id"].Value);
					int mapsetID = Convert.ToInt32(node.Attributes["MapsetId"].Value);
					m_drawOrders.Add(id);
					orderCount ++;
				}
			}
			catch(Exception e)
			{
				m_errorMsg = e.ToString();
				CreateDrawOrder();
			}

			return 0;
		}
	}
}
