/*
 * Shows one GridMarker in a tool window: a name box, six numeric boxes (origin X/Y, range X/Y,
 * pitch X/Y) and a colour selector. All values are in the map's own metres, so no coordinate
 * conversion takes place. Setting Marker stores the grid and fills the controls through
 * UpdateValues. Apply parses the numbers, refuses a pitch that is not positive, copies everything
 * to the grid and redraws the active MapView. A user close only hides the window, so the same
 * instance can be shown again later.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AlnoRex;
using AlnoRex.StdCtrls;

namespace GeigerMap
{
    /// <summary>
    /// グリッドのプロパティフォーム
    /// </summary>
    public class GridMarkerPropertyForm : Form
    {
        /// <summary>表示中のグリッド</summary>
        private GridMarker m_marker = null;
        /// <summary>名称, 原点X, 原点Y, X範囲, Y範囲, Xピッチ, Yピッチ</summary>
        private TextBox[] m_boxes = new TextBox[7];
        /// <summary>グリッドの色</summary>
        private ColorSelectBox m_colorBox = new ColorSelectBox();

        public GridMarkerPropertyForm()
        {
            bool jp = GIS.IsLangJp;
            string[] captions = jp ?
                new string[] { "名称", "原点 X[m]", "原点 Y[m]", "X方向の範囲[m]", "Y方向の範囲[m]", "Xピッチ[m]", "Yピッチ[m]", "色" } :
                new string[] { "Name", "Origin X [m]", "Origin Y [m]", "Range X [m]", "Range Y [m]", "Pitch X [m]", "Pitch Y [m]", "Color" };
            // captions has eight entries but m_boxes has seven. Rows 0–6 get new text boxes and
            // row 7 gets m_colorBox, so the colour selector always comes last.
            for (int i = 0; i < captions.Length; i++)
            {
                Label label = new Label();
                label.Text = captions[i];
                label.SetBounds(8, 11 + 26 * i, 110, 20);
                Controls.Add(label);
                Control box = (i < m_boxes.Length) ? (Control)(m_boxes[i] = new TextBox()) : m_colorBox;
                box.SetBounds(120, 8 + 26 * i, 140, 20);
                Controls.Add(box);
            }
            // With eight rows, y = 16 + 26*8 = 224, which gives a client height of 258.
            int y = 16 + 26 * captions.Length;
            Button buttonApply = new Button();
            buttonApply.Text = jp ? "適用" : "Apply";
            buttonApply.SetBounds(104, y, 75, 24);
            buttonApply.Click += new EventHandler(buttonApply_Click);
            Button buttonClose = new Button();
            buttonClose.Text = jp ? "閉じる" : "Close";
            buttonClose.SetBounds(185, y, 75, 24);
            // Hiding keeps the form and its grid alive for the next showing.
            buttonClose.Click += delegate { Hide(); };
            Controls.Add(buttonApply);
            Controls.Add(buttonClose);
            Text = jp ? "グリッドのプロパティ" : "Grid properties";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            ClientSize = new Size(270, y + 34);
        }

        /// <summary>表示するグリッド。設定すると値を表示し直す</summary>
        public GridMarker Marker
        {
            set
            {
                m_marker = value;
                UpdateValues();
            }
        }

        /// <summary>
        /// グリッドの値を画面に反映する
        /// </summary>
        public void UpdateValues()
        {
            // With no grid set, the controls keep their previous contents.
            if (m_marker == null) return;
            m_boxes[0].Text = m_marker.Name;
            double[] values = new double[] { m_marker.X, m_marker.Y, m_marker.RangeX, m_marker.RangeY, m_marker.PitchX, m_marker.PitchY };
            // Box 0 holds the name, so number i goes to box i + 1. For example, PitchY (values[5])
            // lands in box 6.
            for (int i = 0; i < values.Length; i++) m_boxes[i + 1].Text = values[i].ToString();
            m_colorBox.SelectedColor = m_marker.GridColor;
        }

        /// <summary>
        /// 入力値をグリッドに反映して再描画する
        /// </summary>
        private void buttonApply_Click(object sender, EventArgs e)
        {
            if (m_marker == null) return;
            try
            {
                double[] v = new double[m_boxes.Length];
                // The loop starts at 1 so that v[i] matches box i; v[0] stays unused because box 0
                // is the name.
                for (int i = 1; i < m_boxes.Length; i++) v[i] = Convert.ToDouble(m_boxes[i].Text);
                // The grid is drawn by stepping the pitch, so a pitch that is not positive is
                // refused.
                if (v[5] <= 0 || v[6] <= 0) throw new FormatException(GIS.IsLangJp ? "ピッチは正の値を指定してください。" : "Pitch must be positive.");
                // The name is taken only after every number has parsed and both pitches have
                // passed the check, so a rejected entry changes nothing.
                m_marker.Name = m_boxes[0].Text;
                m_marker.X = v[1];
                m_marker.Y = v[2];
                m_marker.RangeX = v[3];
                m_marker.RangeY = v[4];
                m_marker.PitchX = v[5];
                m_marker.PitchY = v[6];
                // The colour is applied along with the numbers; it is not written while the user
                // is still choosing.
                m_marker.GridColor = m_colorBox.SelectedColor;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            // Skipped when the catch returns, so a failed Apply never redraws.
            MapView.ActiveMapView.Redraw();
        }

        /// <summary>
        /// The grid keeps this form for its next ShowPropertyForm, so closing only hides it;
        /// ClosePropertyForm disposes it.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Other close reasons, such as the application exiting, are not cancelled.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
