/*
 * A user control wrapping a drop-down list of the coordinate systems from
 * GeoCoord.EnumUsableCoordsWithZones, shown in Japanese or English according to GIS.IsLangJp. The
 * list items and m_coords are filled in one loop and share one order, so the combo's selected
 * index indexes m_coords directly. The SelectedCoord setter finds a matching entry and selects it.
 * SelectedCoordChanged is raised through the combo's own event when its selection changes.
 */
using System;
using System.Windows.Forms;
using AlnoRex.Coordinate;

namespace AlnoRex.StdCtrls
{
    /// <summary>
    /// 測地系コンボボックスコントロール
    /// </summary>
    public class CoordSelectBoxEx : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.ComboBox comboBoxCoords;
        /// <summary>
        /// Parallel to the combo's items: index i here is item i there.
        /// </summary>
        private AlnoRex.Coordinate.GeoCoord[] m_coords = null;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// 選択された測地系が変更された場合に発生するイベント
        /// </summary>
        public event EventHandler SelectedCoordChanged = null;

        /// <summary>
        /// 測地系の初期化を行います。
        /// </summary>
        public CoordSelectBoxEx()
        {
            InitializeComponent();
            var isLang = GIS.IsLangJp;
            m_coords = GeoCoord.EnumUsableCoordsWithZones();
            foreach (var c in m_coords)
                comboBoxCoords.Items.Add(c.ToDisplayString(isLang));

            // The initial selection is entry 30, so the list must have at least 31 entries.
            comboBoxCoords.SelectedIndex = 30;

            // Called with null event arguments, the handler does not raise SelectedCoordChanged.
            comboBoxCoords_SelectedIndexChanged(this, null);
        }

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true で、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナで生成されたコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.comboBoxCoords = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // comboBoxCoords
            // 
            this.comboBoxCoords.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBoxCoords.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCoords.ItemHeight = 12;
            this.comboBoxCoords.Location = new System.Drawing.Point(0, 0);
            this.comboBoxCoords.Name = "comboBoxCoords";
            this.comboBoxCoords.Size = new System.Drawing.Size(160, 20);
            this.comboBoxCoords.TabIndex = 21;
            this.comboBoxCoords.SelectedIndexChanged += new System.EventHandler(this.comboBoxCoords_SelectedIndexChanged);
            // 
            // CoordSelectBoxEx
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.comboBoxCoords);
            this.Name = "CoordSelectBoxEx";
            this.Size = new System.Drawing.Size(160, 20);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// 選択する測地系
        /// </summary>
        public AlnoRex.Coordinate.GeoCoord SelectedCoord
        {
            get
            {
                return m_coords[comboBoxCoords.SelectedIndex];
            }
            set
            {
                var isLang = GIS.IsLangJp;
                var disp = value.ToDisplayString(isLang);
                for (int jj = 0; jj < m_coords.Length; jj++)
                {
                    // Prefer the entry whose Coord and zone (display string) both match.
                    if (m_coords[jj].Coord == value.Coord && object.Equals(m_coords[jj].ToDisplayString(isLang), disp))
                    {
                        comboBoxCoords.SelectedIndex = jj;
                        comboBoxCoords_SelectedIndexChanged(this, null);
                        return;
                    }
                }
                int ii = 0;
                foreach (GeoCoord c in m_coords)
                {
                    // Otherwise matches on Coord only and takes the first hit. If nothing matches, the
                    // selection is unchanged.
                    if (c.Coord == value.Coord)
                    {
                        comboBoxCoords.SelectedIndex = ii;
                        comboBoxCoords_SelectedIndexChanged(this, null);
                        return;
                    }
                    ii++;
                }
            }
        }

        private void comboBoxCoords_SelectedIndexChanged(object sender, EventArgs e)
        {
            if(this.comboBoxCoords.SelectedIndex < 0)
                return;
            var isLang = GIS.IsLangJp;
            // Explicit calls pass null and are filtered out here. The combo's own event, which
            // WinForms raises only when the index actually changes, passes non-null arguments and
            // is forwarded.
            if (SelectedCoordChanged != null && e != null)
                SelectedCoordChanged(this, e);
        }
    }
}
