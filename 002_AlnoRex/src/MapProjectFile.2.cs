/*
 * Reads and writes an XML map project: a MapProject root holding an optional HomeView and a list
 * of Map elements. Open fills MapFiles with one MapFileInfo per Map, setting each entry's RootPath
 * to the project file's directory so its MapPath resolves against it. Open also fills HomeView,
 * converted into GIS.SystemCoord. Save writes the same structure back to FileName.
 * IsMapProjectFile is a cheap line scan for the root tag, usable before a full parse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using AlnoRex.Coordinate;

namespace AlnoRex
{
public class MapProjectFile
{
	public class MapFileInfo {
		public string MapType = "";
		public string RootPath = "";
		public string MapName = "";
		public string MapPath = "";
		public string Credit = "";
		public bool Visible = true;
		public GeoCoord MapCoord  = null;
		public double[] CornerCoords = null;
		public GeoLegend Legend = null;
		public List<GeoLegend> AttrLegends = null;
		public MapFileInfo() {
		}
		public MapFileInfo(string type, string root, string name, string path, string credit,GeoCoord coord) {
			MapType = type; MapName = name; RootPath = root; MapPath = path; MapCoord = coord; Credit = credit;
			Visible = true;
		}
		public string FullPath {
			get {
				return Path.Combine(RootPath, MapPath);
			}
		}
		/// <summary>
		/// Expands a wildcard path: text before the first * becomes a folder under RootPath and the
		/// rest becomes the search pattern. For example, root C:\proj with tiles\*.png searches
		/// C:\proj\tiles\ for *.png. When nothing matches, the pattern is retried with .gi4
		/// appended. A path without * yields only FullPath, whether or not that file exists.
		/// </summary>
		public string[] GetFiles() {
			int pos = MapPath.IndexOf("*");
			if (pos >= 0) {
				string root = RootPath;
				string pat = MapPath;
				if (pos > 0) {
					if (!MapPath.StartsWith("\\")) root += "\\";
					root += MapPath.Substring(0, pos);
					pat = MapPath.Substring(pos);
				}
				string[] files = Directory.GetFiles(root, pat);
				if (files == null || files.Length == 0) files = Directory.GetFiles(root, pat + ".gi4");
				return files;
			}
			return new string[] {FullPath};
		}
	}
	
	private const string ctExt = ".xml";
	private const string ctDefaultFileName = "MapProject.xml";
	
	/// <summary>
	/// Any read error, including a missing file, gives false, and the reader is closed on both
	/// paths.
	/// </summary>
	public static bool IsMapProjectFile(string filename) {
		StreamReader reader = null;
		bool ret = false;
		try {
			reader = new StreamReader(filename,GIS.Localizer.CurrentEncoding);
			for (int line = 1; reader.Peek() >= 0; line++) {
				string lineStr = reader.ReadLine().Trim();
				if (lineStr.StartsWith("<MapProject")) {
					ret = true; break;
				}
			}
			reader.Close();
		} catch {
			if (reader != null) reader.Close();
		}
		return ret;
	}
	public string FileName = "";
	public ViewArea HomeView = null;
	public List<MapFileInfo> MapFiles = new List<MapFileInfo>(); 

	public MapProjectFile() {
	}
	
	public MapProjectFile(string filename) {
		Open(filename);
	}
	
	/// <summary>
	/// Returns false when the file is missing or has no MapProject element. Malformed XML throws
	/// from Load, as does a Map element lacking type or path, or a CornerCoords element lacking any
	/// of its eight attributes.
	/// </summary>
	public bool Open(string filename) {
		if (!File.Exists(filename)) return false;
		
		XmlDocument doc = new XmlDocument();
		XmlTextReader reader = new XmlTextReader(filename);
		// With no resolver, external DTDs and entities are not fetched.
		reader.XmlResolver = null;
		doc.Load(reader);
		reader.Close();
		
		XmlNodeList items = doc.GetElementsByTagName("MapProject");
		if (items.Count <= 0) return false;
		
		XmlNode root = items[0];
		FileName = filename;
		
		string rootPath = Path.GetDirectoryName(filename);
		
		// Entries are replaced rather than merged, so the maps from an earlier Open are dropped.
		MapFiles.Clear();
		
		MapView view = MapView.ActiveMapView;
		
		foreach (XmlNode child in root.ChildNodes) {
			
			if (child.Name == "Map") {
				// Map Info
				string atype = child.Attributes["type"].Value;
				string aname = "";
				 try {
				  	aname = child.Attributes["name"].Value;
				 } catch {}
				string path = child.Attributes["path"].Value;
				
				// Tries the coordinate attribute first, then the older coord and unit pair. If
				// both are absent or unparsable, the entry has no coordinate.
				GeoCoord coord = null;
				try {
					coord = GeoCoord.FromString(child.Attributes["coordinate"].Value);
				} catch {
					coord = null;
				}
				try {
					if (coord == null) coord = GeoCoord.FromStringOldVer(child.Attributes["coord"].Value, child.Attributes["unit"].Value);
				} catch {
					coord = null;
				}
				
				bool visible = true;
				try {
					// A missing or unparsable visible attribute leaves the map shown, which
					// matches Save writing the attribute only for hidden maps.
					visible = Convert.ToBoolean(child.Attributes["visible"].Value);
				} catch {}
				
				string credit = "";
				try {
					credit = child.Attributes["credit"].Value;
				} catch {}

				MapFileInfo mfinfo = new MapFileInfo(atype,rootPath,aname,path,credit,coord);
				mfinfo.Visible = visible;

				// Child Node
				foreach (XmlNode cn in child.ChildNodes) {
					// CornerCoords
					if (cn.Name.ToLower()=="CornerCoords".ToLower()) {
						// Corners are stored in the order left-top, right-top, right-bottom,
						// left-bottom, each as x then y, the same order Save writes.
						double[] cornerCoords = new double[8];
						
						cornerCoords[0] = Convert.ToDouble(cn.Attributes["ltx"].Value);
						cornerCoords[1] = Convert.ToDouble(cn.Attributes["lty"].Value);
						cornerCoords[2] = Convert.ToDouble(cn.Attributes["rtx"].Value);
						cornerCoords[3] = Convert.ToDouble(cn.Attributes["rty"].Value);
						cornerCoords[4] = Convert.ToDouble(cn.Attributes["rbx"].Value);
						cornerCoords[5] = Convert.ToDouble(cn.Attributes["rby"].Value);
						cornerCoords[6] = Convert.ToDouble(cn.Attributes["lbx"].Value);
						cornerCoords[7] = Convert.ToDouble(cn.Attributes["lby"].Value);
						
						mfinfo.CornerCoords = cornerCoords;
					}

					// Legend
					if (cn.Name.ToLower()=="Legend".ToLower()) {
						GeoLegend lg = new GeoLegend();
						lg.Load(cn);
						mfinfo.Legend = lg;
					}
					// Each Legend child becomes one attribute legend in document order; other
					// children are ignored.
					if (cn.Name.ToLower() == "AttrLegends".ToLower()) {
						mfinfo.AttrLegends = new List<GeoLegend>();
						foreach (XmlNode alnode in cn.ChildNodes) {
							if (alnode.Name.ToLower() == "Legend".ToLower()) {
								GeoLegend lg = new GeoLegend();
								lg.Load(alnode);
								mfinfo.AttrLegends.Add(lg);
							}
						}
					}
				}
				
				MapFiles.Add(mfinfo);

			} else if (child.Name=="HomeView") {
				// HomeView
				HomeView = new ViewArea();
				HomeView.Time = DateTime.Today;
				
				// An empty x or y leaves the position unset, but the x, y and scale attributes
				// must all exist.
				if (child.Attributes["x"].Value != "" && child.Attributes["y"].Value != "") {
					HomeView.X = Convert.ToDouble(child.Attributes["x"].Value);
					HomeView.Y = Convert.ToDouble(child.Attributes["y"].Value);
					if (child.Attributes["coordinate"] != null) {
						GeoCoord crd = GeoCoord.FromString(child.Attributes["coordinate"].Value);
						
						// A coordinate attribute means x and y are in that system, so they are
						// converted into the system coordinate, honouring its axis swap. Without
						// it they are taken as already in system coordinates, which is how Save
						// writes them.
						GeoTransrator tr = new GeoTransrator(crd, GIS.SystemCoord);
						tr.AxisSwap = crd.IsAxisSwap;
						tr.Convert(ref HomeView.X, ref HomeView.Y);
					}
				}
				
				if (child.Attributes["scale"].Value != "") {
					HomeView.Scale = Convert.ToDouble(child.Attributes["scale"].Value);
			    }
			}
		}

		return true;
	}
	
	/// <summary>
	/// Writes HomeView and each map with its corner coordinates and legends, as Open reads them.
	/// </summary>
	public bool Save() {
		try {			
			// Writes to FileName, which Open or the caller must have set.
			XmlTextWriter writer = new XmlTextWriter(FileName, GIS.SystemEncoding);
			writer.Indentation = 4;
			writer.Formatting = Formatting.Indented;
			writer.WriteStartDocument();
			writer.WriteStartElement("MapProject");
			
			if (HomeView != null) {
				writer.WriteStartElement("HomeView");
				writer.WriteAttributeString("x", HomeView.X.ToString());
				writer.WriteAttributeString("y", HomeView.Y.ToString());
				writer.WriteAttributeString("scale", HomeView.Scale.ToString());
				writer.WriteEndElement();
			}
			
			foreach (MapFileInfo mfinfo in MapFiles) {
				writer.WriteStartElement("Map");
				writer.WriteAttributeString("type", mfinfo.MapType);
				writer.WriteAttributeString("name", mfinfo.MapName);
				// Only MapPath is written; Open rebuilds RootPath from the file's location.
				writer.WriteAttributeString("path", mfinfo.MapPath);
				if (!mfinfo.Visible) writer.WriteAttributeString("visible", mfinfo.Visible.ToString());
				if (mfinfo.MapCoord!=null) writer.WriteAttributeString("coordinate", mfinfo.MapCoord.ToFileSaveString());
				if (mfinfo.Credit!=null && mfinfo.Credit!="") writer.WriteAttributeString("credit", mfinfo.Credit);
				if (mfinfo.CornerCoords != null) {
					writer.WriteStartElement("CornerCoords");
					string[] names = { "ltx", "lty", "rtx", "rty", "rbx", "rby", "lbx", "lby" };
					for (int i = 0; i < names.Length; i++) writer.WriteAttributeString(names[i], mfinfo.CornerCoords[i].ToString());
					writer.WriteEndElement();
				}
				if (mfinfo.Legend != null) mfinfo.Legend.Save(writer);
				if (mfinfo.AttrLegends != null) {
					writer.WriteStartElement("AttrLegends");
					foreach (GeoLegend lg in mfinfo.AttrLegends) lg.Save(writer);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush();
			writer.Close();
			return true;
		} catch (Exception ex) {
			MessageBox.Show(ex.Message);
			return false;
		}
	}
	
}
}
