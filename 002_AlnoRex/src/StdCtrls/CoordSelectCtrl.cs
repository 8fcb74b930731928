/*
 * A picker control that shows one button per coordinate system and reports the choice. All seven
 * buttons share one click handler, which stores the matching GeoCoords entry in SelectedCoord and
 * then raises CoordSelected, so a host should read SelectedCoord from inside that event.
 */
using AlnoRex.Coordinate;
using System;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
    public partial class CoordSelectCtrl : UserControl
    {
        /// <summary>
        /// Stays null until the first click, then holds the latest choice.
        /// </summary>
        public GeoCoord SelectedCoord = null;
        public CoordSelectCtrl()
        {
            InitializeComponent();
            // Only five captions and the prompt are replaced, so the UTM and GTM buttons keep
            // their designer text.
            if (!GIS.IsLangJp)
            {
                label2.Text = "Selection of Coordination system.";
                buttonSelectCoordWGS84.Text = "WGS84";// WGS84緯度経度
                buttonSelectCoordJGD2000.Text = "JGD2000";// 世界測地系(測地成果2000) 緯度経度
                buttonSelectCoordTokyoDatum.Text = "Tokyo datum";// 日本測地系 緯度経度
                buttonSelectCoord19W.Text = "TokyoXY(JGD2000)";// 平面直角座標系（19座標系）
                buttonSelectCoord19J.Text = "TokyoXY(Tokyo datum)";// 旧平面直角座標系（19座標系）
            }
        }

        public EventHandler CoordSelected;
        /// <summary>
        /// Matches the sender by reference against each wired button.
        /// </summary>
        private void button_Click(object sender, EventArgs e)
        {
            if (sender == buttonSelectCoordWGS84)
            {
                SelectedCoord = GeoCoords.WGS84;
            }
            else if (sender == buttonSelectCoordJGD2000)
            {
                SelectedCoord = GeoCoords.WorldJGD2000;
            }
            else if (sender == buttonSelectCoordTokyoDatum)
            {
                SelectedCoord = GeoCoords.TokyoDatum;
            }
            else if (sender == buttonSelectCoord19W)
            {
                SelectedCoord = GeoCoords.Japan19W;
            }
            else if (sender == buttonSelectCoord19J)
            {
                SelectedCoord = GeoCoords.Japan19J;
            }
            else if (sender == buttonSelectCoordUTM)
            {
                SelectedCoord = GeoCoords.UTM;
            }
            else if (sender == buttonSelectCoordGTM)
            {
                SelectedCoord = GeoCoords.GTM;
            }

            // Raised after the assignment, so handlers see the new selection.
            if (CoordSelected != null) CoordSelected(this, new EventArgs());
        }
    }
}
