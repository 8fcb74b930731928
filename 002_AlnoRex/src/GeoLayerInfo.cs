/*
 * Keeps the map's layers in three linked structures: a Hashtable from layer ID to GeoLayer, an
 * ArrayList of IDs giving draw order, and a tree of GeoLayer nodes under Root built from each
 * layer's slash-separated Path. AddLayer and RemoveLayer keep the three in step. Load rebuilds
 * them from an XML layer file, and LoadFromZaldaVioV2 rebuilds them from category, legend and
 * draw-order files. Each GeoLayer carries its legends, which GetLegend picks by map scale, and
 * writes itself and those legends as one XML element. Folder nodes made from path segments are
 * GeoLayers with ID 0 that are not in the ID table.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using AlnoRex.DataConvert.ZaldaVio;

namespace AlnoRex
{
	/// <summary>
	/// レイヤーを表現するクラス
	/// </summary>
	[CLSCompliant(true)]
	public class GeoLayer
	{
		private int m_id = 0;
		private string m_name = "";
		private string m_path = "";
		private bool m_enable = true;
		private bool m_visible = true;
		/// <summary>
		/// Stays null until the first AddChild; ChildCount and the getters treat null as no
		/// children.
		/// </summary>
		private ArrayList m_child = null;
		private ArrayList m_legends = new ArrayList();
		private string m_title = "";
		private static string m_lastError = "";

		/// <summary>コンストラクタ</summary>
		public GeoLayer() { }

		/// <summary>レイヤーID</summary>
		public int ID {
			get { return m_id; }
			set { m_id = value; }
		}
		/// <summary>レイヤー名</summary>
		public string Name {
			get { return m_name; }
			set { m_name = value; }
		}
		/// <summary>タイトル</summary>
		public string Title {
			get { return m_title; }
			set { m_title = value; }
		}
		/// <summary>ツリー内での階層構造</summary>
		public string Path {
			get { return m_path; }
			set { m_path = value; }
		}
		/// <summary>利用するか</summary>
		public bool Enable {
			get { return m_enable; }
			set { m_enable = value; }
		}
		/// <summary>レイヤーが表示状態か</summary>
		public bool Visible {
			get { return m_visible; }
			set { m_visible = value; }
		}
		/// <summary>凡例コレクション</summary>
		public ArrayList Legends {
			get { return m_legends; }
		}
		//----------------------------------
		/// <summary>コピー</summary>
		public void Copy(GeoLayer src) {
			m_id = src.m_id;
			m_name = src.m_name;
			m_path = src.m_path;
			m_enable = src.m_enable;
			m_visible = src.m_visible;
			m_legends.Clear();
			// Legends are cloned, so the copy's legends can be edited without touching the source.
			foreach(GeoLegend legend in src.m_legends) m_legends.Add(legend.Clone());
			m_title = src.m_title;

			if(src.m_child == null) m_child = null;
			else {
				if(m_child == null) m_child = new ArrayList();
				m_child.Clear();
				// Child layers are shared by reference, not cloned.
				m_child.AddRange(src.m_child);
			}
		}
		/// <summary>クローンを作成</summary>
		public GeoLayer Clone() {
			GeoLayer st = new GeoLayer();
			st.Copy(this);
			return st;
		}
		/// <summary>階層的な情報を保持するための子の追加</summary>
		/// <param name="child">子要素</param>
		public void AddChild(GeoLayer child) {
			if(m_child == null) m_child = new ArrayList();
			m_child.Add(child);
		}
		/// <summary>子要素を削除</summary>
		/// <param name="child">子要素</param>
		public void RemoveChild(GeoLayer child) {
			if(m_child != null) m_child.Remove(child);
		}
		/// <summary>子要素の数</summary>
		public int ChildCount {
			get { return m_child != null ? m_child.Count : 0; }
		}
		/// <summary>子要素を取得</summary>
		/// <param name="index">要素インデックス</param>
		public GeoLayer GetChildByIndex(int index) {
			if(m_child != null) return (GeoLayer)m_child[index];
			return null;
		}
		/// <summary>子要素を取得</summary>
		/// <param name="name">レイヤー名</param>
		/// <returns>子要素を返却、見つからない場合はnullを返却</returns>
		public GeoLayer GetChildByName(string name) {
			if(m_child != null) {
				foreach(GeoLayer layer in m_child) {
					// Returns the first child with that exact, case-sensitive name.
					if(layer.m_name == name) return layer;
				}
			}
			return null;
		}
		/// <summary>凡例情報を返却</summary>
		/// <param name="index">インデックス</param>
		public GeoLegend GetLegendByIndex(int index) {
			// An index at or past the end returns null instead of throwing.
			if(m_legends != null && m_legends.Count>index) return (GeoLegend)m_legends[index];
			else return null;
		}
		/// <summary>凡例情報を返却</summary>
		/// <param name="scale">縮尺</param>
		public GeoLegend GetLegend(double scale) {
			// A scale of zero on a legend leaves that side unbounded: MaxScale is the inclusive
			// lower limit and MinScale the exclusive upper one. The first legend in list order
			// that fits wins. For MaxScale 10000 and MinScale 50000, scales 10000 and 25000 match
			// but 50000 does not.
			if(m_legends != null) {
				foreach(GeoLegend legend in m_legends) {
					if(legend.MaxScale == 0 && legend.MinScale == 0) return legend;
					if(legend.MaxScale == 0 && scale < legend.MinScale) return legend;
					if(legend.MaxScale <= scale && legend.MinScale == 0) return legend;
					if(legend.MaxScale <= scale && scale < legend.MinScale) return legend;
				}
			}
			return null;
		}
		/// <summary>XMLノードから凡例を復元</summary>
		/// <param name="node">XMLノード</param>
		public void Load(XmlNode node) {
			try {
				// A missing attribute makes the indexer return null and the Value access throw;
				// the catch below then resets this layer.
				m_id = Convert.ToInt32(node.Attributes["id"].Value);
				m_name = node.Attributes["name"].Value;
				m_enable = Convert.ToBoolean(node.Attributes["enable"].Value);
				m_visible = Convert.ToBoolean(node.Attributes["visible"].Value);
				m_path = node.Attributes["path"].Value;
				m_legends.Clear();
				XmlNodeList list = node.SelectNodes("Legend");
				foreach(XmlNode childNode in list) {
					GeoLegend legend = new GeoLegend();
					legend.Load(childNode);
					m_legends.Add(legend);
				}
			} catch(Exception ex) {
				// On failure the layer ends up disabled but visible, with ID 0 and no legends. The
				// message goes to a static field shared by every GeoLayer.
				m_id = 0;
				m_name = "";
				m_enable = false;
				m_visible = true;
				m_path = "";
				m_legends.Clear();
				m_lastError = ex.ToString();
			}
		}
		/// <summary>ファイルに保存</summary>
		/// <param name="w">XMLライター</param>
		public void Save(XmlWriter w) {
			w.WriteStartElement("Layer");
			w.WriteAttributeString("id", m_id.ToString());
			w.WriteAttributeString("name", m_name);
			// Booleans are written as "True" or "False", which Convert.ToBoolean reads back in
			// Load.
			w.WriteAttributeString("enable", m_enable.ToString());
			w.WriteAttributeString("visible", m_visible.ToString());
			w.WriteAttributeString("path", m_path);
			foreach(GeoLegend legend in m_legends) legend.Save(w);
			w.WriteEndElement();
		}
	}

	/// <summary>
	/// レイヤー情報を表現するクラス。
	/// 地図データのカテゴリ（レイヤー）と凡例情報を含む
	/// </summary>
	[CLSCompliant(true)]
	public class GeoLayers
	{
		private GeoLayer m_root = new GeoLayer();
		private string m_filePath = "";
		/// <summary>
		/// Keys are boxed int layer IDs.
		/// </summary>
		private Hashtable m_layers = new Hashtable();
		/// <summary>
		/// Layer IDs in drawing order; Save also writes layers in this order.
		/// </summary>
		private ArrayList m_orders = new ArrayList();
		private int m_maxID = 0;
		private string m_symbolRootPath = "";

		private static string m_lastError = "";

		/// <summary>コンストラクタ</summary>
		public GeoLayers() { }
		/// <summary>レイヤ名</summary>
		public string Name { get { return m_root.Name; } }
		/// <summary>登録数</summary>
		public int Count { get { return m_layers != null ? m_layers.Count : 0; } }
		/// <summary>ファイルへのパス</summary>
		public string FilePath { get { return m_filePath; } }
		/// <summary>シンボルのファイルのパス</summary>
		public string SymbolRootPath {
			get { return m_symbolRootPath; }
			set { m_symbolRootPath = value; }
		}
		/// <summary>最大のレイヤーID</summary>
		public int MaxLayerID { get { return m_maxID; } }
		/// <summary>エラー</summary>
		public string LastError { get { return m_lastError; } }
		/// <summary>描画順</summary>
		public ArrayList DrawOrders { get { return m_orders; } }
		/// <summary>レイヤーID一覧</summary>
		public ArrayList LayerIDs {
			get {
				ArrayList list = new ArrayList();
				IDictionaryEnumerator ie = m_layers.GetEnumerator();
				while(ie.MoveNext()) {
					// Skips IDs of zero or below; the list follows Hashtable order, not draw
					// order.
					if((int)ie.Key>0) list.Add((int)ie.Key);
				}
				return list;
			}
		}
		/// <summary>ルート階層</summary>
		public GeoLayer Root { get { return m_root; } }
		/// <summary>指定したレイヤー情報を返却</summary>
		/// <param name="layerID">指定レイヤーID</param>
		public GeoLayer GetLayer(int layerID) {
			if(m_layers != null && m_layers.Contains(layerID)) return (GeoLayer)m_layers[layerID];
			return null;
		}
		/// <summary>指定したレイヤー情報を返却</summary>
		/// <param name="layerName">指定レイヤー名</param>
		public GeoLayer GetLayer(string layerName) {
			// Linear search; if names repeat, the first match in Hashtable order is returned.
			IDictionaryEnumerator ie = m_layers.GetEnumerator();
			while(ie.MoveNext()) {
				GeoLayer layer = (GeoLayer)ie.Value;
				if(layer.Name == layerName) return layer;
			}
			return null;
		}
		/// <summary>レイヤーを追加</summary>
		/// <param name="layer">レイヤー情報</param>
		public int AddLayer(GeoLayer layer) {
			string[] flds = layer.Path.Split('/');
			GeoLayer theLayer = m_root;
			//構成を組み立てて
			foreach(string fld in flds) {
				// Stops at the first empty segment, so path "" attaches the layer to the root and
				// "a//b" stops after "a".
				if(fld == null || fld == "") break;
				GeoLayer childLayer = theLayer.GetChildByName(fld);
				if(childLayer == null) {
					// Missing folders are created as nodes with ID 0; they are not registered in
					// the ID table or the draw order.
					childLayer = new GeoLayer();
					childLayer.Name = fld;
					theLayer.AddChild(childLayer);
				}
				theLayer = theLayer.GetChildByName(fld);
			}
			//子要素に追加
			theLayer.AddChild(layer);
			//登録
			if(m_layers.Contains(layer.ID)) m_layers[layer.ID] = layer;
			else m_layers.Add(layer.ID, layer);

			//描画順にも登録
			bool isExist = false;
			// An ID already in the draw order keeps its position; a new ID goes last.
			for(int i = 0; i<m_orders.Count; i++) {
				if((int)m_orders[i] == layer.ID) {
					isExist = true; break;
				}
			}
			if(!isExist)m_orders.Add(layer.ID);
			//最大値を保持
			if(layer.ID > m_maxID) m_maxID = layer.ID;
			return layer.ID;
		}
		/// <summary>レイヤーを削除</summary>
		/// <param name="layerID">削除するレイヤーID</param>
		public void RemoveLayer(int layerID) {
			GeoLayer layer = GetLayer(layerID);
			if(layer == null) return;
			//構成をたどって親から外す
			GeoLayer theLayer = m_root;
			// Walks the same path segments AddLayer used, to reach the parent node.
			foreach(string fld in layer.Path.Split('/')) {
				if(fld == null || fld == "") break;
				theLayer = theLayer.GetChildByName(fld);
			}
			theLayer.RemoveChild(layer);
			m_layers.Remove(layerID);
			// ArrayList.Remove compares with Equals, so the boxed int matches the stored ID by
			// value.
			m_orders.Remove(layerID);
		}
		/// <summary>指定レイヤーIDで空のレイヤーを作成して追加</summary>
		/// <param name="layerID">指定したいレイヤーID</param>
		public int AddLayer(int layerID) {
			GeoLayer layer = new GeoLayer();
			layer.ID = layerID;
			layer.Name = layerID.ToString();

			GeoLegend legend = new GeoLegend();
			// The new layer gets one line-type legend with default settings and uses its ID as its
			// name.
			legend.LegendType = GeoObjTypes.Lin;
			layer.Legends.Add(legend);
			return AddLayer(layer);
		}
		/// <summary>XMLのレイヤーファイルから作成</summary>
		/// <param name="fileName">XMLのレイヤーファイルのパス</param>
		public bool Load(string fileName) {
			try {
				XmlDocument doc = new XmlDocument();
				XmlTextReader r = new XmlTextReader(fileName);
				// With no resolver, external DTDs or entities are not fetched while loading.
				r.XmlResolver = null;
				doc.Load(r);
				r.Close();
				// Symbols are looked up in a "Symbols" folder beside the layer file.
				m_symbolRootPath = Path.GetDirectoryName(fileName) + "\\Symbols";

				// Matches Layer elements at any depth in the document.
				XmlNodeList nodes = doc.GetElementsByTagName("Layer");
				m_root = new GeoLayer();
				m_layers.Clear();
				m_orders.Clear();
				m_maxID = 0;
				foreach(XmlNode node in nodes) {
					GeoLayer layer = new GeoLayer();
					layer.Load(node);
					// Hashtable.Add throws on a repeated id, which ends the load with false and
					// leaves the tables partly filled.
					m_layers.Add(layer.ID, layer);
					// Draw order follows the order of the Layer elements in the file.
					m_orders.Add(layer.ID);
					if(layer.ID > m_maxID) m_maxID = layer.ID;
				}
				string[] flds;
				GeoLayer root, child;
				// Unlike AddLayer, empty path segments are not skipped here.
				foreach(GeoLayer layer in m_layers.Values){
					// With path "", Split yields one empty segment, so the layer goes under a
					// child of the root named "" instead of on the root itself.
					flds = layer.Path.Split('/');
					root = m_root;
					//構成を組み立てて
					foreach(string fld in flds) {
						child = root.GetChildByName(fld);
						if(child == null) {
							child = new GeoLayer();
							child.Name = fld;
							root.AddChild(child);
						}
						root = root.GetChildByName(fld);
					}
					// Layers are attached in Hashtable enumeration order, so sibling order in the
					// tree can differ from the file.
					root.AddChild(layer);
				}
				return true;
			} catch(Exception ex) {
				m_lastError = ex.ToString();
			}
			return false;
		}
		/// <summary>旧J-STIMSのカテゴリを変換</summary>
		/// <param name="category">旧J-STIMSカテゴリ</param>
		/// <param name="legends">凡例</param>
		/// <param name="path">親要素階層パス</param>
		/// <param name="layers">追加対象のレイヤーコレクション</param>
		private void CnvChildCategories (JStCategory category, JStLegends legends, string path, Hashtable layers) {
			// Categories with a positive ID become layers whose Path is the names of their folder
			// ancestors; the rest are treated as folders and searched with their name added to the
			// path. A folder "Roads" under the root gives "" + '/' + "Roads", trimmed to "Roads",
			// and a folder "Major" inside it gives "Roads/Major".
			for(int i = 0; i<category.ChildCount; i++) {
				JStCategory child = category.GetChildByIndex(i);
				if(child.ID>0) {
					GeoLayer layer = new GeoLayer();
					layer.ID = child.ID;
					layer.Name = child.Name;
					layer.Enable = true;
					layer.Visible = child.Visible;
					layer.Path = path;

					//凡例情報をコンバート
					JStLegend legend = legends.GetLegendInfo (child.LegendID);
                    GeoLegend geoLegend;
					// A category with no legend definition still gets one default legend;
					// otherwise each scaled legend becomes its own GeoLegend.
					if(legend == null) {
						geoLegend = new GeoLegend();
						layer.Legends.Add (geoLegend);
					}
					else {
						foreach(JStScaledLegend cond in legend.m_scales) {
							geoLegend = new GeoLegend();
							geoLegend.LoadFromZaldaVioV2(cond);
							layer.Legends.Add(geoLegend);
						}
					}
					// AddLayer also appends to m_orders and raises m_maxID; the caller replaces
					// m_orders afterwards.
					AddLayer(layer);
				} else {
					CnvChildCategories(
						child, legends,
						(path + '/' + child.Name).TrimStart('/'), layers);
				}
			}
		}
		/// <summary>旧J-STIMS（Ver2.1）のファイルから作成</summary>
		/// <param name="categoryFile">カテゴリファイル</param>
		/// <param name="legendFile">凡例情報定義ファイル</param>
		/// <param name="drawOrderFile">描画優先度ファイル</param>
		public bool LoadFromZaldaVioV2(string categoryFile, string legendFile, string drawOrderFile) {
			//カテゴリを取得
			JStCategories	categories = new JStCategories();
			// Read returns 0 on success; any other value stops the conversion with the reader's
			// error.
			if(categories.Read(categoryFile)!=0) {
				m_lastError = categories.LastError;
				return false;
			}
			//描画優先度を取得
			string sourcePath;
			// When the draw-order file is missing, a default for one of three known category names
			// is copied from the module folder to that path; other names get no file.
			if(!File.Exists(drawOrderFile)) {
				sourcePath = "";
				if(categories.Name == "J-MAPPLE 10000")
					sourcePath = GIS.ModulePath + @"\CnvFiles\J-STIMS\DrawOrder\DrawOrderDef10000.xml";
				else if(categories.Name == "J-MAPPLE 50000")
					sourcePath = GIS.ModulePath + @"\CnvFiles\J-STIMS\DrawOrder\DrawOrderDef50000.xml";
				else if(categories.Name == "J-MAPPLE 200000")
					sourcePath = GIS.ModulePath + @"\CnvFiles\J-STIMS\DrawOrder\DrawOrderDef200000.xml";

				if(File.Exists(sourcePath)) File.Copy(sourcePath, drawOrderFile);
			}
			if(File.Exists(drawOrderFile))categories.ReadDrawOrders(drawOrderFile);

			//凡例を取得
			JStLegends		legends = new JStLegends();
			if(legends.Read(legendFile)!=0) {
				m_lastError = legends.LastError;
				return false;
			}
			//コンバートして登録
			try {
				// Only the root and the ID table are reset; m_maxID keeps its previous value.
				m_root = new GeoLayer();
				m_layers.Clear();
				CnvChildCategories(categories.Root, legends, "", m_layers);
			} catch(Exception ex) {
				m_lastError = ex.ToString();
				return false;
			}

			//描画順を登録
			m_orders.Clear();
			if(categories.DrawOrders == null)	categories.CreateDrawOrder();
			m_orders.AddRange(categories.DrawOrders);
			return true;
		}
		/// <summary>レイヤ情報を保存</summary>
		/// <param name="fileName">保存ファイル</param>
		public bool Save(string fileName) {
			try {
				// Output is indented by four spaces and written in the encoding GIS.SystemEncoding
				// gives.
				XmlTextWriter w = new XmlTextWriter(fileName, GIS.SystemEncoding);
				w.Indentation = 4;
				w.Formatting = Formatting.Indented;
				w.WriteStartDocument();
				w.WriteStartElement("GeofficeLayers");
				w.WriteAttributeString("version", "1.0");
				// Only layers listed in m_orders are written, and they are written in draw order.
				foreach(int id in m_orders) ((GeoLayer)m_layers[id]).Save(w);
				w.WriteEndElement();
				w.WriteEndDocument();
				w.Flush();
				w.Close();
				return true;
			} catch(Exception ex) {
				// On failure the method returns false and keeps the message for LastError.
				m_lastError = ex.ToString();
			}
			return false;
		}
	}
}
