/*
 * Records a GPS track on the map and draws it as a skin layer. Each point is stored as three
 * entries in m_points: x and y in system coordinates, then a title. AddTrackPoint adds each new
 * segment's great-circle length to a running total, and Clear empties both the points and the
 * total. DrawSkin draws dots, connecting lines, titles that do not collide with the last drawn
 * title, start and current-position flags, and a box showing the total length in the bottom-right
 * corner.
 */
using System;
using System.Text;
using AlnoRex;
using System.Drawing;
using System.Collections;
using AlnoRex.Coordinate;
using System.Windows.Forms;

namespace GrmMobile {
    public class GpsTrackingPointsSkin : SkinItem {
        public GpsTrackingPointsSkin(MapView view)
            : base(view) {
        }

        public override void Dispose() {
        }
        /// <summary>
        /// Point count is m_points.Count / 3, and every index used below is 3 * point + offset.
        /// </summary>
        ArrayList m_points = new ArrayList();
        Color m_color = Color.Blue;
        double m_trackLength = 0;

        public void AddTrackPoint(double x,double y,string t) {
            m_points.Add(x);
            m_points.Add(y);
            m_points.Add(t);
            
            MapView view=this.View;
            // A length is added only once there are two points, and only for the newest segment,
            // so m_trackLength is the sum of all segments.
            if (m_points.Count / 3 > 1) {
                //トラック長計算
                GeoCoord longLat=new GeoCoord(GeoCoordTypes.Geographic,Units.Degrees);
                // Both ends are converted from the system coordinates to geographic degrees before
                // the great-circle distance in metres is taken.
                GeoTransrator tr = new GeoTransrator(GIS.SystemCoord, longLat, view.ViewArea.X, view.ViewArea.Y);
                tr.AxisSwap = true;
                // Index of the second-to-last point; for example, after the third point Count is 9
                // and index is 1, so the segment from point 1 to point 2 is measured.
                int index = m_points.Count / 3 - 2;
                double x0 = 0, y0 = 0;
                double x1 = 0, y1 = 0;
                tr.Convert((double)m_points[3 * index + 0],
                    (double)m_points[3 * index + 1], ref x0, ref y0);
                tr.Convert((double)m_points[3 * (index + 1) + 0],
                    (double)m_points[3 * (index + 1) + 1], ref x1, ref y1);
                m_trackLength += GreatCircleDistance(x0, y0, x1, y1);
            }
        }
        /// <summary>
        /// Haversine formula on a sphere with radius 6378137 m, taking degrees. For example, two
        /// points one degree of latitude apart on the same meridian give about 111,319 m.
        /// </summary>
        private static double GreatCircleDistance(double lon0, double lat0, double lon1, double lat1) {
            const double earthRadius = 6378137.0;
            double rad = Math.PI / 180.0;
            double dLat = (lat1 - lat0) * rad;
            double dLon = (lon1 - lon0) * rad;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(lat0 * rad) * Math.Cos(lat1 * rad) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * earthRadius * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
        public void Clear() {
            m_points.Clear();
            m_trackLength = 0;
        }
        public override void DrawSkin(Graphics g) {
            if (!this.Visible)
                return;
            // Returning here also keeps the m_points[0..2] reads below from running on an empty
            // list.
            if (m_points.Count == 0)
                return;
            MapView view = View;

            bool localJapanese = GIS.Localizer.IsLangJp;
            //文字描画設定
            Font font = new Font(localJapanese?"ＭＳゴシック":"MSGothic", 9);
            StringFormat format = new StringFormat();
            Pen pen = new Pen(this.m_color);
            SolidBrush brush = new SolidBrush(this.m_color);
            //最初の点はタイトル付き
            PointF p0 = view.SystemToScreenF((double)m_points[0], (double)m_points[1]);
            PointF p1=p0;
            string title = (string)m_points[2];
            // The dot size grows with GIS.TabletPCScaling: 4 pixels at a scaling of 1.
            int diameter = 4 * GIS.TabletPCScaling;
            RectangleF titleRect=new RectangleF();
            g.FillEllipse(brush,(int)(p0.X - diameter / 2),(int)(p0.Y- diameter / 2), diameter, diameter);
            // The first point's title is always drawn, and its rectangle becomes the one that
            // later titles are checked against.
            if (title != null && title.Length > 0) {
                SizeF size = g.MeasureString(title,font);
                g.DrawString(title, font, Brushes.Black, p0);
                titleRect.X = p0.X;
                titleRect.Y = p0.Y;
                titleRect.Width=size.Width;
                titleRect.Height=size.Height;
            }
            for (int i = 1; i < m_points.Count / 3; i++) {
                p0 = p1;
                p1 = view.SystemToScreenF((double)m_points[3 * i + 0], (double)m_points[3 * i + 1]);
                g.FillEllipse(brush, (int)(p1.X - diameter / 2), (int)(p1.Y - diameter / 2), diameter, diameter);
                g.DrawLine(pen, p0, p1);
                title = (string)m_points[3 * i + 2];
                if (title != null && title.Length > 0) {
                    SizeF size = g.MeasureString(title, font);
                    // The title is drawn only if its box does not overlap the most recently drawn
                    // title. The check is made against that one box only, not against every title
                    // drawn before it.
                    if (p1.X + size.Width < titleRect.Left || p1.X > titleRect.Right
                        || p1.Y + size.Height < titleRect.Top || p1.Y > titleRect.Bottom) {
                        //タイトルに被る候補は省略する
                        g.DrawString(title, font, Brushes.Black, p1);
                        titleRect.X = p1.X;
                        titleRect.Y = p1.Y;
                        titleRect.Width = size.Width;
                        titleRect.Height = size.Height;
                    }
                }
            }
            pen.Dispose();
            brush.Dispose();
            font.Dispose();

            //スタートとエンドのフラグ
            Image fimg = Properties.Resources.FlagStart;
            // The flag image is drawn with its bottom-left corner on the first point, so it sits
            // above the point.
            if (fimg != null) {
                var posn = view.SystemToScreenF((double)m_points[0],(double)m_points[1]);
                g.DrawImage(fimg, posn.X, posn.Y-fimg.Height);
                fimg.Dispose();
            }
            fimg = Properties.Resources.FlagNow;
            if (fimg != null) {
                // The last triple in m_points is the newest point, where the current-position flag
                // is placed.
                var posn = view.SystemToScreenF((double)m_points[m_points.Count - 3],(double)m_points[m_points.Count - 2]);
                g.DrawImage(fimg, posn.X, posn.Y-fimg.Height);
                fimg.Dispose();
            }

            //トラック長表示
            string disp = (localJapanese?"総延長：":"Total Length:")
                + (m_trackLength < 1000 ? String.Format("{0:F1}[m]", m_trackLength) : String.Format("{0:F1}[km]", m_trackLength / 1000));
            // A distance below 1000 m is shown in metres, otherwise in kilometres; 1534.2 m is
            // shown as "1.5[km]".
            SizeF textSize = g.MeasureString(disp, view.Font);
            Rectangle r=new Rectangle();
            r.Width = (int)(textSize.Width + 0.5);
            r.Height = (int)(textSize.Height + 0.5);
            r.X = view.Width - r.Width;
            r.Y = view.Height - 5 - r.Height;
            // When a ScaleBarSkin is present the box is moved up by its height, so the two do not
            // overlap.
            SkinItem scaleBar = view.FindSkin(typeof(ScaleBarSkin));
            if (scaleBar != null)
                r.Y -= scaleBar.Bounds.Height;

            // Bounds covers only the length box, not the drawn track.
            this.Bounds = r;

            SolidBrush backBrush = new SolidBrush(Color.FromArgb(128, Color.Black));
            g.FillRectangle(backBrush, r);
            backBrush.Dispose();
            g.DrawString(disp, view.Font, Brushes.White, r.X, r.Y);
        }
    }
}
