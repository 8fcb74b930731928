/*
 * Moves and scales one image object on the current image layer through two clicks on the map view.
 * On each click, a dialog takes a coordinate system and the target coordinates for the clicked
 * point. The first click shifts the image so the clicked point lands on the target. The second
 * click scales the outline about the first target so that the second clicked point also lands on
 * its target. The fields m_mv1, m_mv2, m_imgID and m_selectedCoord carry state from one click to
 * the next, and after the second correction the handler exits and detaches itself from the view.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace AlnoRex.Commands.Edit{
    /// <summary>
    /// 画像操作イベントハンドラ
    /// </summary>
    public class ImageOperationHandler : MapViewDefaultEventHandler
    {
        /// <summary>
        /// モード
        /// </summary>
        public enum OperationMode
        {
            /// <summary>点</summary>
            SelectFieldsByPoint = 1,
            /// <summary>矩形</summary>
            SelectFieldsByRectangle = 2,
            /// <summary>円</summary>
            SelectFieldsByCircle = 3,
            /// <summary>バッファ中心</summary>
            BufferCenter = 11,
            /// <summary>バッファ内半径</summary>
            BufferInnerRadius = 12,
            /// <summary>バッファ外半径</summary>
            BufferOuterRadius = 13,
        }

        #region メンバ変数

        /// <summary>
        /// モード
        /// </summary>
        private OperationMode m_mode = OperationMode.SelectFieldsByPoint;

        /// <summary>
        /// Holds the first correction as {clicked x, clicked y, target x, target y}, all in the
        /// coordinate system chosen in the dialog. It stays null until the first dialog is
        /// confirmed, and updateGuideMessage and OnClick read its null state to tell which step is
        /// pending.
        /// </summary>
        private double[] m_mv1 = null;
        /// <summary>
        /// Holds the second correction in the same layout as m_mv1; once both fields are set the
        /// image accepts no more corrections.
        /// </summary>
        private double[] m_mv2 = null;

        /// <summary>
        /// Identifies the image being corrected. It is set by the first hit and then replaced by
        /// the ID that AddGeoObject returns, because each correction deletes the object and adds a
        /// new one.
        /// </summary>
        private GeoObjID m_imgID = null;

        /// <summary>
        /// Keeps the coordinate system picked in the first dialog so that the second dialog starts
        /// with it and both pairs share one system.
        /// </summary>
        private AlnoRex.Coordinate.GeoCoord m_selectedCoord = null;

        #endregion

        #region 構築・消滅

        public ImageOperationHandler()
        {
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// モード
        /// </summary>
        public OperationMode Mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }

        #endregion

        #region イベント処理

        /// <summary>
        /// Shows the prompt for the pending point before the base start logic runs.
        /// </summary>
        public override void OnStart(string args)
        {
            updateGuideMessage();

            base.OnStart(args);
        }

        /// <summary>
        /// Hides the guide; OnClick also calls this itself after the second correction.
        /// </summary>
        public override void OnExit()
        {
            MapView.ActiveMapView.HideGuide();

            base.OnExit();
        }

        /// <summary>
        /// Chooses the prompt from which correction is still null; once both are set, the guide is
        /// left unchanged.
        /// </summary>
        private void updateGuideMessage()
        {
            bool isLangJp = GIS.IsLangJp;

            if(m_mv1 == null)
                MapView.ActiveMapView.ShowGuide(isLangJp ? "位置合わせをする点（１点目）をマウスで指定してください。" : "Click a point to specify the 1st point.", isLangJp ? "[ESC]キーで終了します。" : "Exit with [ESC] key.");
            else if(m_mv1 != null && m_mv2 == null)
                MapView.ActiveMapView.ShowGuide(isLangJp ? "位置合わせをする点（２点目）をマウスで指定してください。" : "Click a point to specify the 2nd point.", isLangJp ? "[ESC]キーで終了します。" : "Exit with [ESC] key.");
        }

        public override void OnClick(object sender, MouseEventArgs e)
        {
            bool isLangJp = GIS.IsLangJp;

            MapSource ms = GIS.Maps.Current;

            MapView view = MapView.ActiveMapView;

            // The click is converted to system coordinates once and used for the search, the
            // dialog conversions and the first-step offset.
            System.Drawing.PointF sysPoint = view.ScreenToSystem(e.X, e.Y);

            // A current map with at least one selected layer is required; otherwise the map set
            // panel is opened and the click ends.
            if (ms == null || ms.CurrentLayerIDs.Count == 0)
            {
                AlnoRex.StdCtrls.GrmMainForm.MainForm.PanelContainer.ShowControl(isLangJp ? "地図セット" : "MapSet");
                MessageBox.Show(isLangJp ? "「地図セット」で画像レイヤを選択してから操作してください。" : "Select image layer on MapSet view at first.");

                return;
            }

            // Only the first selected layer is used, and its first legend must be of image type.
            int layerID = (int)ms.CurrentLayerIDs[0];

            GeoLayer layer = ms.Layers.GetLayer(layerID);

            if (((GeoLegend)layer.Legends[0]).LegendType != GeoObjTypes.Img)
            {
                AlnoRex.StdCtrls.GrmMainForm.MainForm.PanelContainer.ShowControl(isLangJp ? "地図セット" : "MapSet");
                MessageBox.Show(isLangJp ? "「地図セット」で画像レイヤを選択してから操作してください。" : "Select image layer on MapSet view at first.");

                return;
            }

            // Searches at the click position in that layer only, so a hit can only be an object of
            // the selected image layer.
            GeoSearchPoint p = new GeoSearchPoint();

            p.X = (double)sysPoint.X;
            p.Y = (double)sysPoint.Y;

            p.Layers.Add(layerID);
            p.IsPolygon = true;

            GIS.Maps.Current.Search(p);

            // A click that hits nothing is ignored without a message.
            if (p.Results.Count <= 0)
                return;

            GeoObjID objId = (GeoObjID)p.Results[0];

            // The first hit fixes the image; a later click on a different object is refused, so
            // both corrections apply to one image.
            if (m_imgID == null)
                m_imgID = new GeoObjID(objId);
            else if(m_imgID.ID64 != objId.ID64)
            {
                MessageBox.Show(isLangJp ? "同じ画像を操作してください。" : "Click the same image.");
                return;
            }

            if (m_mv1 != null && m_mv2 != null)
            {
                MessageBox.Show(isLangJp ? "この画像はこれ以上補正できません。" : "This image cannot be modified anymore.");
                return;
            }

            GeoImage geoImg = (GeoImage)GIS.Maps.Current.GetGeoObject(objId);
                    
            ImageOperationForm dlg = new ImageOperationForm();

            if(m_selectedCoord != null)
                dlg.SelectedCoord = m_selectedCoord;

            // The coordinate system can only be chosen on the first step.
            dlg.CoordSelectionEnable = (m_mv1==null);

            if(dlg.ShowDialog() == DialogResult.OK)
            {
                m_selectedCoord = dlg.SelectedCoord;

                AlnoRex.Coordinate.GeoTransrator toSys = new AlnoRex.Coordinate.GeoTransrator(m_selectedCoord, GIS.SystemCoord);
                AlnoRex.Coordinate.GeoTransrator toSel = new AlnoRex.Coordinate.GeoTransrator(GIS.SystemCoord, m_selectedCoord);

                double x = 0, y = 0;

                // Converts the clicked point into the chosen system; x and y become the clicked
                // half of the stored pair.
                toSel.Convert(sysPoint.X, sysPoint.Y, ref x, ref y);

                // Works on a clone so the map keeps the original until the replacement below.
                GeoImage img = (GeoImage)geoImg.Clone();

                int pointCount = img.PointCount(0);

                double[] gpoints = new double[pointCount * 2];

                int vi;
                // Converts vertices of part 0 into the chosen system; the first step overwrites
                // these values, and the second step scales them.
                for(vi = 0; vi < pointCount; vi ++)
                    toSel.Convert(img.Points[0][2 * vi + 0], img.Points[0][2 * vi + 1], ref gpoints[2 * vi + 0], ref gpoints[2 * vi + 1]);

                if(m_mv1==null)
                {
                    m_mv1 = new double[4] { x, y, dlg.SpecifiedX, dlg.SpecifiedY };

                    double x1, y1, dx, dy;

                    x1 = 0; y1 = 0;

                    // Computes the offset in system coordinates: for a click at (10,20) and a
                    // target converting to (15,18), dx is 5 and dy is −2, so vertex (0,0) moves to
                    // (5,−2).
                    toSys.Convert(dlg.SpecifiedX, dlg.SpecifiedY, ref x1, ref y1);

                    dx = x1 - sysPoint.X; dy = y1 - sysPoint.Y;

                    for(vi = 0; vi < pointCount; vi ++)
                    {
                        gpoints[2 * vi + 0] = img.Points[0][2 * vi + 0] + dx;
                        gpoints[2 * vi + 1] = img.Points[0][2 * vi + 1] + dy;
                    }

                }
                else if(m_mv1!=null && m_mv2==null)
                {
                    m_mv2 = new double[4] { x, y, dlg.SpecifiedX, dlg.SpecifiedY };

                    // Scales the chosen-system vertices about the first target, then converts them
                    // back in place, so that in either branch gpoints ends in system coordinates.
                    this.calcBounds(gpoints, m_mv1, m_mv2, null);

                    for (vi = 0; vi < pointCount; vi++)
                    {
                        toSys.Convert(ref gpoints[2 * vi + 0], ref gpoints[2 * vi + 1]);
                    }
                }

                img.SetPoints(pointCount, gpoints);

                GeoBigImageEx newImg = new GeoBigImageEx(img.Contents);

                newImg.UpdateMapCoord(GIS.SystemCoord, gpoints);

                // Deletes the old object before adding the clone. The returned ID replaces m_imgID
                // so the second click matches the new object, and the cast requires the current
                // map to be an ImgMapSource.
                GIS.Maps.Current.DeleteGeoObject(objId);

                m_imgID = GIS.Maps.Current.AddGeoObject(img);
                ((ImgMapSource)GIS.Maps.Current).UpdateMapBounds();

                // Reuses x and y for the target in system coordinates to center the view on it.
                toSys.Convert(dlg.SpecifiedX, dlg.SpecifiedY, ref x, ref y);

                view.ViewArea.X = x;

                view.ViewArea.Y = y;

                view.Redraw();
            }
            
            // The dialog is disposed whether it was confirmed or cancelled.
            dlg.Dispose();

            this.updateGuideMessage();

            base.OnClick(sender, e);

            // After the second correction, the handler shuts down and removes itself from the
            // view.
            if (m_mv1 != null && m_mv2 != null)
            {
                OnExit();

                view.EventHandler = null;
            }
        }


        /// <summary>
        /// Transforms a flat x,y array in place; OnClick calls it with mv1 and mv2 set, which
        /// scales about mv1's target (bx, by) by the ratios of target to clicked distances from it.
        /// </summary>
        private void calcBounds(double[] points, double[] mv1, double[] mv2, double[] mv3)
        {
            int n = points.Length / 2;
            if (mv1 != null && mv2 == null && mv3 == null)
            {
                double dx = mv1[2] - mv1[0]; 
                double dy = mv1[3] - mv1[1];
                for (int i = 0; i < n; i++)
                {
                    points[2 * i + 0] = points[2 * i + 0] + dx;
                    points[2 * i + 1] = points[2 * i + 1] + dy;
                }
            }
            else if (mv1 != null && mv2 != null && mv3 == null)
            {
                double bx = mv1[2];
                double by = mv1[3];

                // Example: if mv1's target is (100,200) and mv2 is {150,260,200,320}, then k1 =
                // 100/50 = 2 and k2 = 120/60 = 2, so (120,230) becomes (140,260).
                double k1 = (mv2[2] - bx) / (mv2[0] - bx);
                double k2 = (mv2[3] - by) / (mv2[1] - by);

                for (int i = 0; i < n; i++)
                {
                    points[2 * i] = (points[2 * i] - bx) * k1 + bx;
                    points[2 * i + 1] = (points[2 * i + 1] - by) * k2 + by;
                }
            }
        }

        public override void OnDragStart(object sender, MouseEventArgs e, System.Drawing.Point pos)
        {
            base.OnDragStart(sender, e, pos);
        }

        public override void OnDragDrop(object sender, MouseEventArgs e)
        {
            base.OnDragDrop(sender, e);
        }

        #endregion
    }
}
