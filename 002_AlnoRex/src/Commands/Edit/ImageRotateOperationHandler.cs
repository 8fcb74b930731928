using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex.Commands.Edit
{
    /// <summary>
    /// 画像の回転補正イベントハンドラ。画像の上をドラッグすると、画像の中心を軸にして、
    /// 中心から見たドラッグ開始点と終了点の角度だけ画像を回転させる。
    /// </summary>
    public class ImageRotateOperationHandler : MapViewDefaultEventHandler
    {
        /// <summary>
        /// The image under the press point while a rotating drag is going on; null otherwise.
        /// </summary>
        private GeoObjID m_imgID = null;

        /// <summary>回転中心（画像の範囲の中心、システム座標）</summary>
        private double m_centerX = 0;
        private double m_centerY = 0;

        private LineRubberItem m_lineRubber = new LineRubberItem();

        public ImageRotateOperationHandler()
        {
            m_lineRubber.Color = Color.Blue;
        }

        public override void OnStart(string args)
        {
            bool isLangJp = GIS.IsLangJp;
            MapView.ActiveMapView.ShowGuide(isLangJp ? "回転させる画像の上をドラッグしてください。画像の中心を軸に回転します。" : "Drag on an image to rotate it around its center.", isLangJp ? "[ESC]キーで終了します。" : "Exit with [ESC] key.");

            base.OnStart(args);
        }

        public override void OnExit()
        {
            MapView.ActiveMapView.HideGuide();

            base.OnExit();
        }

        /// <summary>
        /// A drag that starts on an image of the current image layer rotates that image; any other
        /// drag moves the map.
        /// </summary>
        public override void OnDragStart(object sender, MouseEventArgs e, Point pos)
        {
            bool isLangJp = GIS.IsLangJp;
            MapSource ms = GIS.Maps.Current;

            // The same layer check as the positioning of images.
            if (ms == null || ms.CurrentLayerIDs.Count == 0 ||
                ((GeoLegend)ms.Layers.GetLayer((int)ms.CurrentLayerIDs[0]).Legends[0]).LegendType != GeoObjTypes.Img)
            {
                AlnoRex.StdCtrls.GrmMainForm.MainForm.PanelContainer.ShowControl(isLangJp ? "地図セット" : "MapSet");
                MessageBox.Show(isLangJp ? "「地図セット」で画像レイヤを選択してから操作してください。" : "Select image layer on MapSet view at first.");
                return;
            }

            GeoSearchPoint p = new GeoSearchPoint();
            p.X = DownMapPos.X;
            p.Y = DownMapPos.Y;
            p.Layers.Add((int)ms.CurrentLayerIDs[0]);
            p.IsPolygon = true;
            ms.Search(p);
            if (p.Results.Count <= 0)
            {
                base.OnDragStart(sender, e, pos);
                return;
            }

            m_imgID = new GeoObjID((GeoObjID)p.Results[0]);
            double[] bounds = ms.GetGeoObject(m_imgID).Bounds;
            m_centerX = m_lineRubber.X = 0.5 * (bounds[0] + bounds[2]);
            m_centerY = m_lineRubber.Y = 0.5 * (bounds[1] + bounds[3]);
            MoveRubberItems.Add(m_lineRubber);
        }

        /// <summary>
        /// The angle is the one seen on the screen from the image center, from the press point to
        /// the release point, e.g. pressing right of the center and releasing below it turns the
        /// image a quarter turn clockwise.
        /// </summary>
        public override void OnDragDrop(object sender, MouseEventArgs e)
        {
            if (m_imgID == null)
            {
                base.OnDragDrop(sender, e);
                return;
            }
            MoveRubberItems.Remove(m_lineRubber);

            double cx = 0, cy = 0;
            View.SystemToScreen(m_centerX, m_centerY, ref cx, ref cy);
            double angle = Math.Atan2(e.Y - cy, e.X - cx) - Math.Atan2(DownPos.Y - cy, DownPos.X - cx);
            RotateImage(m_imgID, angle);
            m_imgID = null;
        }

        /// <summary>
        /// Turns the image corners by angle (radians, clockwise on the screen) around the center.
        /// The turn is made in screen proportions: the offsets from the center are taken through
        /// the view's local scale of each axis, turned, and taken back, so the image keeps its
        /// shape on the map although east and north units of the system coordinates differ in
        /// length. The .gi4 cache gets the new corners and the image is placed again from it.
        /// </summary>
        private void RotateImage(GeoObjID objId, double angle)
        {
            MapView view = View;
            MapSource ms = GIS.Maps.Current;
            GeoImage img = (GeoImage)ms.GetGeoObject(objId);
            int pointCount = img.PointCount(0);
            double[] points = (double[])img.Points[0].Clone();

            // Screen offset of one system unit along x (a, c) and along y (b, d), measured over
            // half the image size for precision.
            double[] bounds = img.Bounds;
            double step = 0.5 * Math.Max(bounds[2] - bounds[0], bounds[3] - bounds[1]);
            double x0 = 0, y0 = 0, x1 = 0, y1 = 0, x2 = 0, y2 = 0;
            view.SystemToScreen(m_centerX, m_centerY, ref x0, ref y0);
            view.SystemToScreen(m_centerX + step, m_centerY, ref x1, ref y1);
            view.SystemToScreen(m_centerX, m_centerY + step, ref x2, ref y2);
            double a = (x1 - x0) / step, c = (y1 - y0) / step;
            double b = (x2 - x0) / step, d = (y2 - y0) / step;
            double det = a * d - b * c;
            double cos = Math.Cos(angle), sin = Math.Sin(angle);

            for (int vi = 0; vi < pointCount; vi++)
            {
                double dx = points[2 * vi + 0] - m_centerX;
                double dy = points[2 * vi + 1] - m_centerY;
                double u = a * dx + b * dy;
                double v = c * dx + d * dy;
                double ru = cos * u - sin * v;
                double rv = sin * u + cos * v;
                points[2 * vi + 0] = m_centerX + (d * ru - b * rv) / det;
                points[2 * vi + 1] = m_centerY + (a * rv - c * ru) / det;
            }

            img.SetPoints(pointCount, points);

            GeoBigImageEx newImg = new GeoBigImageEx(img.Contents);
            newImg.UpdateMapCoord(GIS.SystemCoord, points);

            // As in the positioning of images, the image is taken out and added again from its
            // rewritten cache.
            ms.DeleteGeoObject(objId);
            ms.AddGeoObject(img);
            ((ImgMapSource)ms).UpdateMapBounds();

            view.Redraw();
        }
    }
}
