/*
 * Dialog that lists the name and title of each child layer under the top layer of the web map
 * server whose name matches the map source's name. SetMapSource must be called before the form
 * loads, because the Load handler reads m_map.
 */
using System;
using System.Windows.Forms;
using AlnoRex.WMS;

namespace AlnoRex
{
	public partial class LayerDetail : Form
	{
		protected MapSource m_map = null;

		public LayerDetail()
		{
			InitializeComponent();
			if (!GIS.IsLangJp)
			{
				label1.Text = "Layer information";
				lvList.Columns[0].Text = "layer name";
				lvList.Columns[1].Text = "layer title";
			}
		}

		public void SetMapSource(MapSource map)
		{
			m_map = map;
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{

		}

		private void LayerDetail_Load(object sender, EventArgs e)
		{
			WebMapService ms = GIS.WebMapService;
			// The server is looked up by the map's MapName.
			MapServer svr = ms.FindMapServer(m_map.MapName);
			MSLayer topLayer = svr.Capability.LayerInfo;
			// Only the top layer's direct children are listed.
			foreach (MSLayer layer in topLayer.Layers)
			{
				lvList.Items.Add(new ListViewItem(new string [] {layer.Name, layer.Title}));
			}
		}
	}
}
