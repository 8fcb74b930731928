using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using AlnoRex.Coordinate;

namespace AlnoRex
{
/// <summary>
/// The .gmi file beside a map file (map file name + ".gmi"): the map's name, coordinate system,
/// home view, intention ("GpsTargetPlace", "GpsTrackLog", "PlaceInformation" or "") and its legend
/// and attribute legends. XML form:
///   &lt;Gmi name="..." intention="..." coordinate="..."&gt;
///     &lt;HomeView x="..." y="..." scale="..." angle="..."/&gt;   (only when a home view is set)
///     &lt;Legend .../&gt;
///     &lt;AttrLegends&gt;&lt;Legend .../&gt;...&lt;/AttrLegends&gt;
///   &lt;/Gmi&gt;
/// </summary>
public class GmiFile
{
	private const string ctExt = ".gmi";

	public string MapName = "";
	/// <summary>null when the file records no coordinate system</summary>
	public GeoCoord MapCoord = null;
	/// <summary>null when the file records no home view</summary>
	public ViewArea HomeView = null;
	public string Intention = "";
	/// <summary>never null; LegendType Non when the file records no legend</summary>
	public GeoLegend Legend = new GeoLegend();
	public List<GeoLegend> AttrLegends = new List<GeoLegend>();

	/// <summary>
	/// .gmiファイルが存在するか
	/// </summary>
	/// <param name="mapFile">地図ファイルのパス</param>
	public static bool IsExistGmiFile(string mapFile)
	{
		return File.Exists(mapFile + ctExt);
	}

	/// <summary>
	/// Reads the .gmi file of mapFile when it exists; otherwise every member keeps its empty value.
	/// </summary>
	/// <param name="mapFile">地図ファイルのパス</param>
	public GmiFile(string mapFile)
	{
		if (!IsExistGmiFile(mapFile)) return;

		XmlDocument doc = new XmlDocument();
		doc.Load(mapFile + ctExt);
		XmlNode root = doc.DocumentElement;
		MapName = GeoLegend.GetAttributeAsString(root, "name", "");
		Intention = GeoLegend.GetAttributeAsString(root, "intention", "");
		string coord = GeoLegend.GetAttributeAsString(root, "coordinate", "");
		if (coord != "") MapCoord = GeoCoord.FromString(coord);

		foreach (XmlNode node in root.ChildNodes) {
			if (node.Name == "HomeView") {
				HomeView = new ViewArea();
				HomeView.X = GeoLegend.GetAttributeAsDouble(node, "x", 0);
				HomeView.Y = GeoLegend.GetAttributeAsDouble(node, "y", 0);
				HomeView.Scale = GeoLegend.GetAttributeAsDouble(node, "scale", 0);
				HomeView.Angle = GeoLegend.GetAttributeAsDouble(node, "angle", 0);
			} else if (node.Name == "Legend") {
				Legend.Load(node);
			} else if (node.Name == "AttrLegends") {
				foreach (XmlNode child in node.ChildNodes) {
					if (child.Name != "Legend") continue;
					GeoLegend legend = new GeoLegend();
					legend.Load(child);
					AttrLegends.Add(legend);
				}
			}
		}
	}

	/// <summary>
	/// Writes the .gmi file of mapFile, replacing any earlier one.
	/// </summary>
	/// <param name="mapFile">地図ファイルのパス</param>
	public void Save(string mapFile)
	{
		XmlTextWriter w = new XmlTextWriter(mapFile + ctExt, Encoding.UTF8);
		w.Formatting = Formatting.Indented;
		w.WriteStartDocument();
		w.WriteStartElement("Gmi");
		w.WriteAttributeString("name", MapName);
		w.WriteAttributeString("intention", Intention);
		if (MapCoord != null) w.WriteAttributeString("coordinate", MapCoord.ToFileSaveString());
		if (HomeView != null) {
			// "R" keeps every digit, so the view reads back exactly.
			w.WriteStartElement("HomeView");
			w.WriteAttributeString("x", HomeView.X.ToString("R"));
			w.WriteAttributeString("y", HomeView.Y.ToString("R"));
			w.WriteAttributeString("scale", HomeView.Scale.ToString("R"));
			w.WriteAttributeString("angle", HomeView.Angle.ToString("R"));
			w.WriteEndElement();
		}
		Legend.Save(w);
		w.WriteStartElement("AttrLegends");
		foreach (GeoLegend legend in AttrLegends) legend.Save(w);
		w.WriteEndElement();
		w.WriteEndElement();
		w.WriteEndDocument();
		w.Close();
	}

	/// <summary>
	/// Drops what was read or set; a later Save writes an empty file.
	/// </summary>
	public void Close()
	{
		MapName = "";
		MapCoord = null;
		HomeView = null;
		Intention = "";
		Legend = new GeoLegend();
		AttrLegends.Clear();
	}
}
}
