using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using AlnoRex;
using AlnoRex.Coordinate;

namespace AlnoRex.DataConvert.KML
{
	/// <summary>
	/// ポリゴンのレイヤを KML ファイルに保存するダイアログ
	/// </summary>
	public partial class KmlExportForm : Form
	{
		private ShpMapSource m_map = null;
		private int m_layerID = 1;

		public KmlExportForm()
		{
			InitializeComponent();
			if (!GIS.IsLangJp) {
				this.Text = "Save as kml file";
				labelFile.Text = "File to save:";
				labelName.Text = "Attribute for the names:";
				buttonCancel.Text = "Cancel";
			}
		}

		/// <summary>保存する地図</summary>
		public ShpMapSource TargetMap
		{
			get { return m_map; }
			set { m_map = value; }
		}
		/// <summary>凡例を使うレイヤ</summary>
		public int TargetLayerID
		{
			get { return m_layerID; }
			set { m_layerID = value; }
		}

		/// <summary>
		/// The first attribute is offered for the placemark names, and the file beside the shape
		/// file with the extension .kml.
		/// </summary>
		private void Form_Load(object sender, EventArgs e)
		{
			comboBoxName.Items.Add(GIS.IsLangJp ? "（なし）" : "(none)");
			DataTable schema = m_map.GetAttributeTable(true);
			if (schema != null) {
				foreach (DataColumn col in schema.Columns)
					if (col.Caption != "ObjID") comboBoxName.Items.Add(col.Caption);
				schema.Dispose();
			}
			comboBoxName.SelectedIndex = (comboBoxName.Items.Count > 1) ? 1 : 0;
			if (m_map.MapFile != "") textBoxFile.Text = Path.ChangeExtension(m_map.MapFile, ".kml");
		}

		private void buttonBrowse_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog dlg = new SaveFileDialog()) {
				dlg.Filter = GIS.IsLangJp ? "kmlファイル(*.kml)|*.kml" : "kml files(*.kml)|*.kml";
				dlg.FileName = textBoxFile.Text;
				if (dlg.ShowDialog(this) == DialogResult.OK) textBoxFile.Text = dlg.FileName;
			}
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			string path = textBoxFile.Text.Trim();
			if (path == "") return;
			try {
				SaveKml(path, (comboBoxName.SelectedIndex > 0) ? comboBoxName.Text : null);
			}
			catch (Exception ex) {
				MessageBox.Show(this, ex.Message);
				return;
			}
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Writes every polygon in WGS84 degrees. A clockwise ring is an outer boundary, as in
		/// shape files, and each one becomes a placemark of its own; a counter-clockwise ring is a
		/// hole of the outer ring before it (a first ring always counts as outer). All placemarks
		/// share one style made from the layer's first legend (pen and brush colour, brush
		/// transparency).
		/// </summary>
		private void SaveKml(string path, string nameField)
		{
			GeoLegend legend = m_map.Layers.GetLayer(m_layerID).GetLegendByIndex(0);
			KmlFolder root = new KmlFolder(true);
			KmlStyle style = new KmlStyle();
			style.ID = "layer";
			style.LineStyleColor = KmlColor(legend.PenColor, 1);
			style.LineStyleWidth = Math.Max(1, (int)legend.PenWidth);
			style.PolyStyleColor = KmlColor(legend.BrushColor, legend.BrushAlpha);
			root.Styles.Add(style);

			GeoSearchAttr search = new GeoSearchAttr();
			search.Query = "";
			search.LimitCount = 0;
			m_map.Search(search);
			GeoTransrator toWgs = new GeoTransrator(GIS.SystemCoord, new GeoCoord(GeoCoordTypes.WGS84, Units.Degree));
			for (int i = 0; i < search.Results.Count; i++) {
				GeoPolygon obj = m_map.GetGeoObject((GeoObjID)search.Results[i]) as GeoPolygon;
				if (obj == null) continue;
				obj.CnvCoord(toWgs);
				KmlPolygon polygon = null;
				for (int part = 0; part < obj.PartsCount; part++) {
					double[] p = obj.Points[part];
					int n = p.Length / 2;
					double area = 0;
					List<double> coords = new List<double>();
					for (int v = 0; v < n; v++) {
						area += p[2 * v] * p[2 * ((v + 1) % n) + 1] - p[2 * ((v + 1) % n)] * p[2 * v + 1];
						coords.Add(p[2 * v]);
						coords.Add(p[2 * v + 1]);
						coords.Add(0);
					}
					if (polygon != null && area > 0) {
						polygon.InnerCoords.Add(coords);
						continue;
					}
					polygon = new KmlPolygon();
					polygon.Extrude = 0;
					polygon.AltitudeMode = "clampToGround";
					polygon.OuterCoords = coords;
					KmlPlacemark placemark = new KmlPlacemark();
					if (nameField != null) placemark.Name = Convert.ToString(search.ResultTable.Rows[i][nameField]);
					placemark.StyleURL = "#" + style.ID;
					placemark.Shapes.Add(polygon);
					root.Placemarks.Add(placemark);
				}
			}

			XmlTextWriter w = new XmlTextWriter(path, Encoding.UTF8);
			w.Formatting = Formatting.Indented;
			w.WriteStartDocument();
			w.WriteStartElement("kml", "http://www.opengis.net/kml/2.2");
			w.WriteStartElement("Document");
			w.WriteElementString("name", m_map.MapName);
			root.Save(w);
			w.WriteEndElement();
			w.WriteEndElement();
			w.Close();
		}

		/// <summary>KML の色（aabbggrr）</summary>
		private static string KmlColor(Color c, double alpha)
		{
			return string.Format("{0:x2}{1:x2}{2:x2}{3:x2}", (int)(alpha * 255), c.B, c.G, c.R);
		}
	}
}
