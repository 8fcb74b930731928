/*
 * Dialog that hosts CoordSelectCtrl. Picking a coordinate system in the control closes the dialog
 * with OK, and the Cancel button closes it with Cancel. Callers then read SelectedCoord.
 */
using System;
using System.Windows.Forms;
using AlnoRex.Coordinate;

namespace AlnoRex.StdCtrls
{
    /// <summary>
    /// 座標系を選ぶダイアログ。ボタンを押すとその座標系で閉じる。
    /// </summary>
    public partial class CoordSelectForm : Form
    {
        public CoordSelectForm()
        {
            InitializeComponent();

            // The designer text is Japanese, so for any other language the title and button switch
            // to English.
            if (!GIS.IsLangJp)
            {
                this.Text = "Coordinate system";
                buttonCancel.Text = "Cancel";
            }
        }

        /// <summary>選ばれた座標系（選ばれていなければ null）</summary>
        public GeoCoord SelectedCoord
        {
            get { return coordSelectCtrl.SelectedCoord; }
        }

        private void coordSelectCtrl_CoordSelected(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
