/*
 * Side panel whose buttons drive map editing. Three of them swap the active map view's mouse
 * handler for axis, grid or grid-point editing. One loads axis XML files as markers and centres
 * the view on the first new one, and one clears every marker after asking. AppWorksMain creates
 * the panel and passes itself in through AppWorks.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;

using AlnoRex;
using AlnoRex.Markers;

namespace GeigerMap
{
    public partial class AppPanel : UserControl
    {
        private AppWorksMain m_appWorks = null;

        public AppPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Write-only; AppWorksMain.Initialize sets it right after it constructs the panel.
        /// </summary>
        public AppWorksMain AppWorks { set { m_appWorks = value; } }


        /// <summary>
        /// 座標系( Axsis ) 編集ボタン
        /// </summary>
        private void buttonEditAxis_Click(object sender, EventArgs e)
        {
            // Each edit button installs a new handler instance, so no editing state carries over
            // from an earlier session.
            MapView.ActiveMapView.EventHandler = new AxisEditHandler();
        }

        /// <summary>
        /// グリッド編集ボタン
        /// </summary>
        private void buttonEditGrid_Click(object sender, EventArgs e)
        {
            MapView.ActiveMapView.EventHandler = new GridMarkerEditHandler();
        }

        private void buttonEditGridPoint_Click(object sender, EventArgs e)
        {
            MapView.ActiveMapView.EventHandler = new GridPointEditHandler();
        }

        /// <summary>
        /// 座標系データを開くボタン
        /// </summary>
        private void buttonOpen_Click(object sender, EventArgs e)
        {
            //-
            OpenFileDialog dlg = new OpenFileDialog();
            //-
            dlg.Filter = "xmlファイル(*.xml)|*.xml";
            // Several files can be picked at once; each goes through the duplicate check and load
            // below on its own.
            dlg.Multiselect = true;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                MapView view = MapView.ActiveMapView;
                // Stays -1 until a file loads, then holds the ID of the first marker added in this
                // batch, which is the one the view is centred on.
                long markerID = -1;
                //-
                foreach (string filename in dlg.FileNames) //複数選択時
                {
                    //すでに同じファイルを開いているかチェック
                    bool found = false;
                    // A file already open as an AxisMarker, matched by exact path string, is
                    // skipped rather than loaded twice.
                    foreach (GeoMarker gm in view.Markers)
                    {
                        if (gm is AxisMarker) 
                        { if (((AxisMarker)gm).FileName == filename) 
                            { found = true; 
                                break;
                            }
                        }
                    }
                    //-
                    if (!found)
                    {
                        //登録
                        AxisMarker marker = new AxisMarker();
                        // Files whose Load returns false are dropped without any message.
                        if (marker.Load(filename))
                        {
                            view.Markers.Add(marker);
                            if (markerID < 0) markerID = marker.ID;
                        }
                    }
                }
                //-
                view.Redraw();
                //
                if (markerID >= 0)
                {
                    GeoMarker marker = view.FindMarker(markerID);
                    // Centre the view on the midpoint of the marker's bounds, taking X from
                    // indices 0 and 2 and Y from 1 and 3. For example, bounds 100, 200, 300, 400
                    // give the centre (200, 300).
                    view.ViewArea.X = (marker.Bounds[0] + marker.Bounds[2]) / 2;
                    view.ViewArea.Y = (marker.Bounds[1] + marker.Bounds[3]) / 2;
                    view.Redraw();

                }
            }
            dlg.Dispose();
        }

        /// <summary>
        /// 座標系データを閉じるボタン
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            // Button2 makes No the default answer, so pressing Enter keeps the markers.
            DialogResult res = MessageBox.Show("すべてのグリッドを閉じますか？", "閉じる", 
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (res == DialogResult.Yes)
            {
                MapView view = MapView.ActiveMapView;
                view.ClearMarker();
                view.Redraw();
            }
        }
    }
}
