/*
 * Draws and manages GPS check points on a MapView. Confirmed points form a polygon whose length
 * and area are recomputed on each DrawSkin, and a panel in the lower right shows the count, area
 * and length. A mouse press enters a calibration mode. While it lasts, GPS fixes fed through
 * AddCalibratePoint are averaged in DrawSkin into m_calibratedPos, and fixes more than 5 m from
 * the mean are dropped. Pressing the Fix button hands that position to RegistCheckPoint, which
 * asks for confirmation in a dialog, then stores the point and writes it through PointWriter.
 * Length, area and the calibrated position are only updated by drawing, so the view must have been
 * drawn since the last change before they are read.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

using AlnoRex;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert.GPS;
using AlnoRex.DataConvert.Shape;

namespace GrmMobile
{
    /// <summary>
    /// GPSチェックポイント専用スキンクラス
    /// </summary>
    public class GpsCheckPointsSkin : SkinItem
    {
        /// <summary>シェープファイルライタ :GpsCheckPointの座標系に対応[外部から設定すること]</summary>
        public ShapeFileWriter PointWriter = null;
        /// <summary>描画色</summary>
        private Color m_color = Color.Blue;
        /// <summary>GPSチェックポイント情報</summary>
        private List<GpsPoint> m_gpsCheckPoints = new List<GpsPoint>();
        /// <summary>GPSチェックポイント情報:座標</summary>
        private Rectangle m_checkPointInfoBounds;
        /// <summary>GPSチェックポイント情報:面積</summary>
        private double m_gpsCheckPointArea = 0.0;
        /// <summary>GPSチェックポイント情報:延長</summary>
        private double m_gpsCheckPointLength = 0.0;


        /// <summary>GPSチェックポイント:同定中フラグ</summary>
        private bool m_isCalibrating = false;
        /// <summary>GPSチェックポイント:同定用点列</summary>
        private List<GpsPoint> m_gpsCalibratePoints = new List<GpsPoint>();
        /// <summary>GPSチェックポイント:同定点</summary>
        private GpsPoint m_calibratedPos = new GpsPoint();

        /// <summary>同定:OKボタンボウンド</summary>
        private Rectangle m_buttonBoundsOK;
        /// <summary>同定:NGボタンボウンド</summary>
        private Rectangle m_buttonBoundsNG;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="view">ベースのMapViewクラス</param>
        public GpsCheckPointsSkin(MapView view)
            : base(view)
        {
        }
        /// <summary>
        /// Disposeハンドラー
        /// </summary>
        public override void Dispose()
        {
        }
        /// <summary>
        /// GPSチェックポイントの追加
        /// </summary>
        /// <param name="pos">GPSポイント</param>
        public void AddCheckPoint(GpsPoint pos)
        {
            m_gpsCheckPoints.Add(pos.Clone());
        }
        /// <summary>
        /// GPSチェックポイントのクリア
        /// </summary>
        public void ClearCheckPoints()
        {
            // Only the list is emptied. Area and length keep their values until the next DrawSkin
            // recomputes them, unlike Clear, which also zeroes them and ends calibration.
            m_gpsCheckPoints.Clear();
        }
        /// <summary>
        /// GPSチェックポイントの取得用プロパティ
        /// </summary>
        public List<GpsPoint> CheckPoints
        {
            get
            {
                // Returns the live list, so changes made by a caller alter the drawn polygon and
                // the point numbers used by RegistCheckPoint.
                return m_gpsCheckPoints;
            }
        }
        /// <summary>
        /// 延長の取得用プロパティ
        /// </summary>
        public double CheckPointLength
        {
            get
            {
                // Value from the last DrawSkin. It sums the segments between consecutive points
                // and leaves out the closing segment from the last point back to the first.
                return m_gpsCheckPointLength;
            }
        }
        public double CheckPointAreaS
        {
            get
            {
                // Area from the last DrawSkin; it stays 0 while fewer than three check points
                // exist.
                return m_gpsCheckPointArea;
            }
        }
        /// <summary>
        /// GPSチェックポイント情報描画
        /// </summary>
        /// <param name="g">描画先のGraphicsオブジェクト</param>
        void DrawCheckPointInfo(Graphics g)
        {
            if (!this.Visible) return;

            bool isLangJp = AlnoRex.GIS.Localizer.IsLangJp;
            string caption = isLangJp ? "チェックポイント情報" : "Check point infomation";
            string ss1 = (isLangJp ? "点数:" : "Count:") + m_gpsCheckPoints.Count.ToString();
            string ss2 = isLangJp ? "面積" : "Area";
            double dS = m_gpsCheckPointArea;
            // Units switch at 1 ha and 1 k㎡: 25000 is shown as 2.5[ha] and 2500000 as 2.5[k㎡],
            // while values below 10000 stay in ㎡.
            if (dS < 10000.0)
                ss2 += string.Format(":{0:F1}[㎡]", dS);
            else if (dS < 1000000.0)
                ss2 += string.Format(":{0:F1}[ha]", (dS / 10000.0));
            else
                ss2 += string.Format(":{0:F1}[k㎡]", (dS / 1000000.0));
            double l = m_gpsCheckPointLength;
            string ss3 = isLangJp ? "延長" : "Length";
            // Below 1000 the length is shown in metres, otherwise in km, so 1500 becomes 1.5[km].
            ss3 += (l < 1000.0) ? string.Format(":{0:F1}[m]", l) : string.Format(":{0:F1}[km]", l / 1000.0);

            MapView view = this.View;
            SizeF f = g.MeasureString(caption, view.Font);
            // Panel width is the widest of the four lines, and its height is four text lines.
            f.Width = Math.Max(f.Width, g.MeasureString(ss1, view.Font).Width);
            f.Width = Math.Max(f.Width, g.MeasureString(ss2, view.Font).Width);
            f.Width = Math.Max(f.Width, g.MeasureString(ss3, view.Font).Width);
            int th = (int)(f.Height + 0.5);
            m_checkPointInfoBounds.Width = (int)(f.Width + 0.5);
            m_checkPointInfoBounds.Height = (int)(f.Height * 4f + 0.5);
            // Anchored to the lower right corner, 5 pixels above the bottom. It is then lifted by
            // the heights of a scale bar skin and a tracking points skin when the view has them,
            // so the panels stack instead of overlapping.
            m_checkPointInfoBounds.X = view.Width - m_checkPointInfoBounds.Width;
            m_checkPointInfoBounds.Y = view.Height - 5 - m_checkPointInfoBounds.Height;
            SkinItem item = view.FindSkin(typeof(ScaleBarSkin));
            if (item != null)
                m_checkPointInfoBounds.Y -= item.Bounds.Height;
            item = view.FindSkin(typeof(GpsTrackingPointsSkin));
            if (item != null)
                m_checkPointInfoBounds.Y -= item.Bounds.Height;

            var bkgBrush = new SolidBrush(Color.FromArgb(128, Color.Black));
            g.FillRectangle(bkgBrush, m_checkPointInfoBounds);
            bkgBrush.Dispose();
            var bg = Properties.Resources.CheckPoint64;
            // The icon sits at the right edge, starting one text line below the top, drawn at
            // 48x48.
            g.DrawImage(bg, m_checkPointInfoBounds.Right - 48 - 5, m_checkPointInfoBounds.Top + th, 48, 48);
            bg.Dispose();
            g.DrawString(caption, view.Font, Brushes.White, m_checkPointInfoBounds.X, m_checkPointInfoBounds.Y);
            g.DrawString(ss1, view.Font, Brushes.White, m_checkPointInfoBounds.X, m_checkPointInfoBounds.Y + th);
            g.DrawString(ss2, view.Font, Brushes.White, m_checkPointInfoBounds.X, m_checkPointInfoBounds.Y + th * 2);
            g.DrawString(ss3, view.Font, Brushes.White, m_checkPointInfoBounds.X, m_checkPointInfoBounds.Y + th * 3);
        }
        public bool IsGpsCheckPointCalibrating
        {
            get
            {
                // True from a mouse press until RegistCheckPoint, CancelCalibrating or Clear ends
                // it.
                return m_isCalibrating;
            }
        }
        public void AddCalibratePoint(GpsPoint pos)
        {
            // Fixes are appended whether or not calibration is active. Once more than 1000 are
            // held, the set is discarded through CancelCalibrating and calibration ends.
            m_gpsCalibratePoints.Add(pos.Clone());
            if (m_gpsCalibratePoints.Count > 1000)
                CancelCalibrating();
        }
        public void Clear()
        {
            // Resets everything, including a calibration in progress. Unlike CancelCalibrating, it
            // does not refresh the view.
            m_gpsCheckPoints.Clear();
            m_gpsCheckPointArea = 0.0;
            m_gpsCheckPointLength = 0.0;
            m_gpsCalibratePoints.Clear();
            m_isCalibrating = false;
        }
        public override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // While calibrating, a press outside both buttons does nothing. The button rectangles
            // are the ones laid out by the last DrawSkin.
            if (m_isCalibrating)
            {
                if (m_buttonBoundsOK.Contains(e.Location))
                    RegistCheckPoint();
                else if (m_buttonBoundsNG.Contains(e.Location))
                    CancelCalibrating();
            }
            else
            {
                // Any press while not calibrating starts calibration, and the refresh draws the
                // calibration window with its buttons.
                m_isCalibrating = true;
                View.Refresh();
            }
        }
        private void RegistCheckPoint()
        {
            // Uses the position averaged by the most recent DrawSkin. Registration needs both
            // coordinates non-zero and a PointWriter; otherwise no dialog appears, but calibration
            // still ends below.
            GpsPoint pos = m_calibratedPos;
            if (pos.X != 0.0 && pos.Y != 0.0 && PointWriter != null)
            {
                GeoCoord c = GeoCoords.WorldJGD2000;
                // Converts from the system coordinate system to WorldJGD2000, so the dialog and
                // the written attributes carry coordinates in that system. The stored check point
                // keeps its system coordinates for drawing.
                GeoTransrator t = new GeoTransrator(GIS.SystemCoord, c);
                double X = 0.0;
                double Y = 0.0;
                t.Convert(pos.X, pos.Y, ref X, ref Y);
                using (CheckPointRegistForm dlg = new CheckPointRegistForm())
                {
                    string[] sz = c.ToPositionString(GIS.IsLangJp, X, Y);
                    // The proposed number is the next index, which matches the count written as
                    // the first attribute once AddCheckPoint has run.
                    dlg.PointNo = (m_gpsCheckPoints.Count + 1).ToString();
                    dlg.Lat = sz[0];
                    dlg.Lon = sz[1];
                    dlg.Comment = "";
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // Only a confirmed dialog adds and writes the point; cancelling discards
                        // it but still ends calibration.
                        AddCheckPoint(pos);
                        ShpPoint entity = new ShpPoint();
                        entity.X = X;
                        entity.Y = Y;
                        // Attributes follow a fixed order: number, converted Y, converted X,
                        // height, UTC time, system time, satellite count, PDOP, then the comment
                        // typed in the dialog.
                        entity.Attrs.Add(m_gpsCheckPoints.Count.ToString());
                        entity.Attrs.Add(Y.ToString());
                        entity.Attrs.Add(X.ToString());
                        entity.Attrs.Add(pos.H.ToString());
                        entity.Attrs.Add(string.Format("{0}", pos.UtcTime.ToString("yyyy/MM/dd HH:mm:ss")));
                        entity.Attrs.Add(string.Format("{0}", pos.SysTime.ToString("yyyy/MM/dd HH:mm:ss")));
                        entity.Attrs.Add(pos.SatN.ToString());
                        entity.Attrs.Add(pos.PDOP.ToString());
                        entity.Attrs.Add(dlg.Comment);
                        PointWriter.WriteEntity(entity);
                        PointWriter.Flush();
                    }
                }
            }
            // Runs in every case, so a skipped or cancelled registration does not leave the skin
            // in calibration mode.
            m_isCalibrating = false;
            m_gpsCalibratePoints.Clear();
            View.Refresh();
        }
        /// <summary>
        /// GPSチェックの同定キャンセル
        /// </summary>
        private void CancelCalibrating()
        {
            m_isCalibrating = false;
            m_gpsCalibratePoints.Clear();
            View.Refresh();
        }
        /// <summary>
        /// スキンの描画
        /// </summary>
        /// <param name="g">描画先のGraphicsオブジェクト</param>
        public override void DrawSkin(Graphics g)
        {
            // An invisible skin skips everything, including the recomputation of length, area and
            // calibrated position.
            if (!this.Visible) return;
            MapView view = this.View;
            double S = 0.0;
            double L = 0.0;
            //チェックポイント描画
            if (m_gpsCheckPoints.Count > 0)
            {
                var pen = new Pen(Color.DarkGreen);
                int n = m_gpsCheckPoints.Count;
                for (int i = 0; i < n; i++)
                {
                    // The first iteration draws the dashed closing edge from the last point to the
                    // first, and later ones draw solid edges between neighbours. With a single
                    // point this is a zero-length line.
                    if (i == 0)
                    {
                        pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                        var p1 = view.SystemToScreenF(m_gpsCheckPoints[n - 1].X, m_gpsCheckPoints[n - 1].Y);
                        var p2 = view.SystemToScreenF(m_gpsCheckPoints[0].X, m_gpsCheckPoints[0].Y);
                        g.DrawLine(pen, (int)p1.X, (int)p1.Y, (int)p2.X, (int)p2.Y);
                    }
                    else
                    {
                        pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                        var p1 = view.SystemToScreenF(m_gpsCheckPoints[i - 1].X, m_gpsCheckPoints[i - 1].Y);
                        var p2 = view.SystemToScreenF(m_gpsCheckPoints[i].X, m_gpsCheckPoints[i].Y);
                        g.DrawLine(pen, (int)p1.X, (int)p1.Y, (int)p2.X, (int)p2.Y);
                    }
                }
                pen.Dispose();
                int fs = 11;
                var font = new Font("Ariel", fs, FontStyle.Italic);
                for (int i = 0; i < m_gpsCheckPoints.Count;i++ )
                {
                    string s = (i + 1).ToString();
                    var ss = g.MeasureString(s, font);
                    // Disc radius is 0.6 times the label height, so the number fits inside the
                    // green disc.
                    int r = (int)(0.6 * ss.Height);
                    var p = view.SystemToScreenF(m_gpsCheckPoints[i].X, m_gpsCheckPoints[i].Y);
                    g.FillEllipse(Brushes.Green, (int)(p.X - r), (int)(p.Y - r), 2 * r, 2 * r);
                    g.DrawString(s, font, Brushes.Yellow, p.X - ss.Width / 2f, p.Y - ss.Height / 2f);
                }
                font.Dispose();

                // Points are converted into a metre-based Xy plane built with the view area's X
                // and Y, so length and area come out in metres rather than system units.
                GeoCoord wc = new GeoCoord(GeoCoordTypes.Xy, 0, Units.Meter);
                GeoTransrator trans = new GeoTransrator(GIS.SystemCoord, wc,
                    view.ViewArea.X, view.ViewArea.Y);
                trans.AxisSwap = true;
                double[] pts = new double[2 * n + 2];
                for (int i = 0; i < n; i++)
                {
                    trans.Convert(m_gpsCheckPoints[i].X, m_gpsCheckPoints[i].Y, ref pts[2 * i], ref pts[2 * i + 1]);
                }
                // Repeats the first point at the end, closing the ring that GetAreaS receives as
                // n+1 points.
                pts[2 * n] = pts[0];
                pts[2 * n + 1] = pts[1];
                // Only n-1 segments are summed, so for a 10 m square given as four corners L is
                // 30, not 40.
                for (int i = 0; i < n - 1; i++)
                {
                    double dX = pts[2 * i + 2] - pts[2 * i];
                    double dY = pts[2 * i + 3] - pts[2 * i + 1];
                    L += Math.Sqrt(dX * dX + dY * dY);
                }
                // Area is computed only with 3 or more points; with fewer points the area
                // stays 0.
                if (m_gpsCheckPoints.Count >= 3)
                {
                    S = LanvinexMath.GetAreaS(n + 1, pts);
                }
            }
            // Stored even when the list is empty, so clearing the points and redrawing resets both
            // values to 0.
            m_gpsCheckPointLength = L;
            m_gpsCheckPointArea = S;
            //同定用点列
            if (m_gpsCalibratePoints.Count > 0)
            {
                // First pass takes the mean of all calibration fixes in system coordinates, then
                // converts that mean into the same metric plane.
                double sx = 0.0;
                double sy = 0.0;
                for (int i = 0; i < m_gpsCalibratePoints.Count; i++)
                {
                    double x = m_gpsCalibratePoints[i].X;
                    double y = m_gpsCalibratePoints[i].Y;
                    var p = view.SystemToScreenF(x, y);
                    g.FillEllipse(Brushes.Blue, (int)(p.X - 2), (int)(p.Y - 2), 4, 4);
                    sx += x;
                    sy += y;
                }
                double ax = sx / m_gpsCalibratePoints.Count;
                double ay = sy / m_gpsCalibratePoints.Count;
                GeoCoord wc = new GeoCoord(GeoCoordTypes.Xy, 0, Units.Meter);
                GeoTransrator trans = new GeoTransrator(GIS.SystemCoord, wc,
                    view.ViewArea.X, view.ViewArea.Y);
                trans.AxisSwap = true;
                trans.Convert(ref ax, ref ay);
                sx = 0.0;
                sy = 0.0;
                double sH = 0.0;
                int sc = 0;
                // Second pass converts each fix again to measure its distance from the mean, but
                // sums the unconverted system values and heights of the fixes it keeps.
                for (int i = 0; i < m_gpsCalibratePoints.Count; i++)
                {
                    double x = m_gpsCalibratePoints[i].X;
                    double y = m_gpsCalibratePoints[i].Y;
                    trans.Convert(ref x, ref y);
                    double dx = x - ax;
                    double dy = y - ay;
                    double r = dx * dx + dy * dy;
                    // Keeps fixes within 5 m of the mean, a squared distance of 25. Two fixes 20 m
                    // apart are each 10 m from their mean, so both are rejected.
                    if (r > (double)(25))
                        continue;
                    sx += m_gpsCalibratePoints[i].X;
                    sy += m_gpsCalibratePoints[i].Y;
                    sH += m_gpsCalibratePoints[i].H;
                    sc++;
                }
                // If no fix is kept, the calibrated position stays a copy of the first fix.
                // Otherwise X, Y and height are the means of the kept fixes, and all other fields
                // come from the first fix.
                m_calibratedPos.Copy(m_gpsCalibratePoints[0]);
                if (sc > 0)
                {
                    m_calibratedPos.X = sx / sc;
                    m_calibratedPos.Y = sy / sc;
                    m_calibratedPos.H = sH / sc;
                }
                var pos = view.SystemToScreenF(m_calibratedPos.X, m_calibratedPos.Y);
                g.FillEllipse(Brushes.Red, (int)(pos.X - 3), (int)(pos.Y - 3), 6, 6);
            }
            //チェックポイント情報描画
            DrawCheckPointInfo(g);
            // While calibrating, the skin's Bounds become the calibration window; otherwise they
            // are the info panel rectangle set by DrawCheckPointInfo.
            if (m_isCalibrating)
            {
                //同定情報ウィンドウ
                Rectangle bnd = new Rectangle();
                bnd.Width = view.Width / 2;
                bnd.Height = view.Height / 4;
                bnd.X = (view.Width - bnd.Width) / 2;
                // For an 800x600 view the window is 400x150 at (200, 375): centred horizontally,
                // with its top 75 pixels below the vertical centre.
                bnd.Y = (view.Height + bnd.Height) / 2;
                this.Bounds = bnd;
                var bkgBrush = new SolidBrush(Color.FromArgb(128, Color.Black));
                g.FillRectangle(bkgBrush, bnd);
                bkgBrush.Dispose();
                bool isLangJp = AlnoRex.GIS.Localizer.IsLangJp;
                string ss = (isLangJp ? "同定点数:" : "Count:") + m_gpsCalibratePoints.Count;
                var sss = g.MeasureString(ss, view.Font);
                int th = (int)(sss.Height + 0.5);
                string sz = isLangJp ? "チェックポイントを同定しています..." : "Point checking...";
                g.DrawString(sz, view.Font, Brushes.White, bnd.X, bnd.Y);
                var format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                var r = new Rectangle(bnd.X, bnd.Top + bnd.Height / 4, bnd.Width, bnd.Height / 5);
                g.DrawString(ss, view.Font, Brushes.White, r, format);
                format.Dispose();

                //OK CANCELボタン
                var imageButtonBkg = Properties.Resources.ButtonGray;
                // Each button takes 3/10 of the window's width and height, placed at 1/10 and 6/10
                // across and halfway down. In the 400x150 window, OK spans x 240–360 and Cancel x
                // 440–560, both at y 450–495. OnMouseDown tests presses against these rectangles.
                m_buttonBoundsOK = new Rectangle(bnd.X + bnd.Width / 10, bnd.Top + bnd.Height / 2, bnd.Width * 3 / 10, bnd.Height * 3 / 10);
                m_buttonBoundsNG = new Rectangle(bnd.X + bnd.Width * 6 / 10, bnd.Top + bnd.Height / 2, bnd.Width * 3 / 10, bnd.Height * 3 / 10);
                AlnoRex.CtrlHelpers.Image.DrawImageButton(g, imageButtonBkg, m_buttonBoundsOK, isLangJp ? "確定する" : "Fix",
                    Color.Black, view.Font, ContentAlignment.MiddleCenter);
                AlnoRex.CtrlHelpers.Image.DrawImageButton(g, imageButtonBkg, m_buttonBoundsNG, isLangJp ? "キャンセル" : "Cancel",
                    Color.Black, view.Font, ContentAlignment.MiddleCenter);
                imageButtonBkg.Dispose();
            }
            else
            {
                this.Bounds = m_checkPointInfoBounds;
            }
        }
    }
}
