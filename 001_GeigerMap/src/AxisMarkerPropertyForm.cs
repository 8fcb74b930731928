/*
 * Shows one AxisMarker in a small tool window with six text boxes: origin longitude and latitude,
 * direction longitude and latitude, and the X and Y ranges. The window is laid out in code, not by
 * a designer. Setting Marker stores the marker and calls UpdateValues, which converts both points
 * from GIS.SystemCoord to WGS84 degrees. Apply does the reverse: it parses the boxes, converts
 * both points back to the system coordinates, writes all six values to the marker and redraws the
 * active MapView. A user close only hides the window, so the same instance and its marker are
 * reused the next time it is shown.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AlnoRex;
using AlnoRex.Coordinate;

namespace GeigerMap
{
    /// <summary>
    /// 座標系（測線図）のプロパティフォーム
    /// </summary>
    public class AxisMarkerPropertyForm : Form
    {
        /// <summary>表示中の座標系</summary>
        private AxisMarker m_marker = null;
        /// <summary>原点経度, 原点緯度, 方向経度, 方向緯度, X範囲, Y範囲</summary>
        private TextBox[] m_boxes = new TextBox[6];

        public AxisMarkerPropertyForm()
        {
            bool jp = GIS.IsLangJp;
            string[] captions = jp ?
                new string[] { "原点 経度", "原点 緯度", "方向 経度", "方向 緯度", "X方向の範囲[m]", "Y方向の範囲[m]" } :
                new string[] { "Origin lon.", "Origin lat.", "Direction lon.", "Direction lat.", "Range X [m]", "Range Y [m]" };
            // Row i sits at y = 8 + 26*i, with its label 3 px lower, so the last of six rows is at
            // 138. The buttons (y = 16 + 26*6 = 172) and the client height (50 + 156 = 206) use
            // the same count, so resizing m_boxes moves everything.
            for (int i = 0; i < m_boxes.Length; i++)
            {
                Label label = new Label();
                label.Text = captions[i];
                label.SetBounds(8, 11 + 26 * i, 110, 20);
                m_boxes[i] = new TextBox();
                m_boxes[i].SetBounds(120, 8 + 26 * i, 140, 20);
                Controls.Add(label);
                Controls.Add(m_boxes[i]);
            }
            Button buttonApply = new Button();
            buttonApply.Text = jp ? "適用" : "Apply";
            buttonApply.SetBounds(104, 16 + 26 * m_boxes.Length, 75, 24);
            buttonApply.Click += new EventHandler(buttonApply_Click);
            Button buttonClose = new Button();
            buttonClose.Text = jp ? "閉じる" : "Close";
            buttonClose.SetBounds(185, 16 + 26 * m_boxes.Length, 75, 24);
            // Close only hides the window; it is not disposed, so it keeps its marker and its
            // values.
            buttonClose.Click += delegate { Hide(); };
            Controls.Add(buttonApply);
            Controls.Add(buttonClose);
            Text = jp ? "座標系のプロパティ" : "Axes properties";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            ClientSize = new Size(270, 50 + 26 * m_boxes.Length);
        }

        /// <summary>表示する座標系。設定すると値を表示し直す</summary>
        public AxisMarker Marker
        {
            set
            {
                m_marker = value;
                UpdateValues();
            }
        }

        /// <summary>
        /// 座標系の値を画面に反映する。位置はファイルと同じ WGS84 の経緯度（度）で表示する
        /// </summary>
        public void UpdateValues()
        {
            // With no marker set, the boxes keep whatever they last showed.
            if (m_marker == null) return;
            GeoTransrator trans = new GeoTransrator(GIS.SystemCoord, GeoCoords.WGS84);
            double lon = 0, lat = 0, dlon = 0, dlat = 0;
            // The origin and the direction point go through the same conversion. The ranges are
            // shown as they are, in metres.
            trans.Convert(m_marker.X, m_marker.Y, ref lon, ref lat);
            trans.Convert(m_marker.DirX, m_marker.DirY, ref dlon, ref dlat);
            double[] values = new double[] { lon, lat, dlon, dlat, m_marker.RangeX, m_marker.RangeY };
            for (int i = 0; i < m_boxes.Length; i++) m_boxes[i].Text = values[i].ToString();
            // The title gets the marker's file name with its folder and extension removed.
            Text = (GIS.IsLangJp ? "座標系のプロパティ - " : "Axes properties - ") + Path.GetFileNameWithoutExtension(m_marker.FileName);
        }

        /// <summary>
        /// 入力値を座標系に反映して再描画する
        /// </summary>
        private void buttonApply_Click(object sender, EventArgs e)
        {
            if (m_marker == null) return;
            try
            {
                double[] v = new double[m_boxes.Length];
                // All six values are parsed and converted before the first assignment, so a bad
                // entry leaves the marker completely unchanged.
                for (int i = 0; i < m_boxes.Length; i++) v[i] = Convert.ToDouble(m_boxes[i].Text);
                GeoTransrator trans = new GeoTransrator(GeoCoords.WGS84, GIS.SystemCoord);
                // The by-ref overload replaces longitude and latitude in place with the system X
                // and Y.
                trans.Convert(ref v[0], ref v[1]);
                trans.Convert(ref v[2], ref v[3]);
                m_marker.X = v[0];
                m_marker.Y = v[1];
                m_marker.DirX = v[2];
                m_marker.DirY = v[3];
                m_marker.RangeX = v[4];
                m_marker.RangeY = v[5];
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            // Reached only when everything parsed; the return in the catch skips the redraw.
            MapView.ActiveMapView.Redraw();
        }

        /// <summary>
        /// The marker keeps this form for its next ShowPropertyForm, so closing only hides it;
        /// ClosePropertyForm disposes it.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Only a user close is cancelled. Closes for other reasons, such as the application
            // exiting, go ahead normally.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
