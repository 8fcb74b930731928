using System;
using System.Windows.Forms;
using AlnoRex.WMS;

namespace AlnoRex.StdCtrls
{
	/// <summary>
	/// WMS レイヤの描画スタイルを選ぶダイアログ
	/// </summary>
	public partial class LegendWmsLayer : Form
	{
		private MSLayer m_layer = null;

		/// <summary>
		/// Lists the layer's styles by title (or by name when the title is empty) in the order the
		/// server gave them, with the layer's current style selected.
		/// </summary>
		public LegendWmsLayer(MSLayer layer)
		{
			InitializeComponent();
			if (!GIS.IsLangJp) {
				this.Text = "WMS Layer Style";
				buttonCancel.Text = "Cancel";
			}

			m_layer = layer;
			labelLayer.Text = (layer.Title != "") ? layer.Title : layer.Name;
			foreach (MSStyle style in layer.Styles) {
				listBoxStyles.Items.Add((style.Title != "") ? style.Title : style.Name);
				if (style.Name == layer.SelectedStyle)
					listBoxStyles.SelectedIndex = listBoxStyles.Items.Count - 1;
			}
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			if (listBoxStyles.SelectedIndex >= 0)
				m_layer.SelectedStyle = ((MSStyle)m_layer.Styles[listBoxStyles.SelectedIndex]).Name;
		}
	}
}
