/*
 * Dialog for entering the map position of a clicked point: a coordinate system chosen in
 * coordSelectBox, plus X and Y text that SpecifiedX and SpecifiedY parse as decimal or
 * degree/minute/second values. The chosen system is read from AppConfig when the form is built and
 * written back when it closes, so it persists between uses.
 */
using System;
using System.Windows.Forms;
using AlnoRex.Coordinate;

namespace AlnoRex.Commands.Edit
{
	public partial class ImageOperationForm : Form
	{
		public ImageOperationForm()
		{
			InitializeComponent();
			// Runs after InitializeComponent so the English text replaces the designer's Japanese
			// text.
			if (! GIS.IsLangJp) {
				Text = "Positioning of image";
				labelGuide.Text = "Specify location for selected points";
				labelHelp.Text = "Use comma (,) or single quotation (') to specify coordinates in degree/minute/second.";
			}
			if (GIS.AppConfig.Contains("ImageOperationFormSelectedCoord"))
				coordSelectBox.SelectedCoord = GeoCoord.FromString(GIS.AppConfig["ImageOperationFormSelectedCoord"]);
		}

		private char[] ctSep = new char[] { ',', '\'', ' ' };

		private void Form_Load(object sender, EventArgs e)
		{

		}

        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            GIS.AppConfig.Update("ImageOperationFormSelectedCoord", coordSelectBox.SelectedCoord.ToFileSaveString());
		}

		public bool CoordSelectionEnable
		{
			set { coordSelectBox.Enabled = value; }
		}
	
		public GeoCoord SelectedCoord
		{
			get { return coordSelectBox.SelectedCoord; }
			set { coordSelectBox.SelectedCoord = value; }
		}

		private double TextToCoord(string text)
		{
			// Exceptions are swallowed, so text that fails to parse, or that splits into anything
			// other than three parts, returns 0. For example, "-43'12'09" splits into 43, 12 and
			// 9, giving -(43 + 12/60 + 9/3600) = -43.2025. The sign comes from the first part
			// only, so it applies to the minutes and seconds too.
			double val = 0;
			try {
				if (text.IndexOfAny(ctSep) >= 0) {
					string[] ctVal = text.Split(ctSep);
					if (ctVal.Length == 3)
						val = (ctVal[0].TrimStart().StartsWith("-") ? -1 : 1) * (Math.Abs(Convert.ToDouble(ctVal[0])) + (Convert.ToDouble(ctVal[1]) / 60.0) + (Convert.ToDouble(ctVal[2]) / 3600.0));
				}
				else val = Convert.ToDouble(text);
			} catch {
			}
			return val;
		}

		public double SpecifiedX
		{
			get { return TextToCoord(textBoxX.Text); }
			set { textBoxX.Text = value.ToString(); }
		}

		public double SpecifiedY
		{
			get { return TextToCoord(textBoxY.Text); }
			set { textBoxY.Text = value.ToString(); }
		}

		private void coordSelectBox_SelectedCoordChanged(object sender, EventArgs e)
		{
			bool japanese = GIS.IsLangJp;
			// Axis-swapped systems are labelled X/Y; all others are labelled longitude/latitude.
			if (coordSelectBox.SelectedCoord.IsAxisSwap) {
				label1.Text = japanese ? "Ｘ：" : "X:";
				label2.Text = japanese ? "Ｙ：" : "Y:";
			}
			else {
				label1.Text = japanese ? "経度：" : "Lon:";
				label2.Text = japanese ? "緯度：" : "Lat:";
			}
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			if (! coordSelectBox.SelectedCoord.IsPlaneCoord) {
				if (textBoxX.Text != "" && textBoxX.Text.IndexOfAny(ctSep) >= 0) {
				}
			}
		}

	}
}
