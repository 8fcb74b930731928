/*
 * Builds and draws an elevation profile along a polyline. SetPoints takes interleaved x,y vertex
 * coordinates and samples terrain heights through DemBase. It converts each vertex through a
 * GeoTransrator into metric plane coordinates and stores cumulative distance against height in
 * Plots, then densifies every segment into m_pnts at about two-pixel spacing. Render derives its
 * own viewport from m_pnts, fills the area under the profile, marks the highest and lowest samples
 * and the original vertices, and draws the grid and labels. DataToScreen, ScreenToData and HitTest
 * all read the shared dataViewPort with Width and Height, so call SetSize before SetPoints;
 * mappings follow whichever method last set the viewport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert.DEM;

namespace AlnoRex.Commands.Measure
{
    /// <summary>
    /// 縦断図クラス。
    /// </summary>
    class LongitudinalPlotChart
    {
        #region Fields
        /// <summary>
        /// Pixel size of the drawing area, used by both coordinate mappings and by the frame Render
        /// draws.
        /// </summary>
        public int Width = 100;
        public int Height = 100;
        //! 領域内の主な範囲で正規化値ひとつぶんに相当する。
        float[] Ranges = new float[] {10, 25, 50, 100, 250, 500, 1000, 2500, 5000, 10000, 25000, 50000, 100000 };
        /// <summary>
        /// Data-space rectangle mapped onto the Width x Height area; SetPoints sets a provisional
        /// one to size its sample spacing and Render replaces it before drawing.
        /// </summary>
        private RectangleF dataViewPort = new RectangleF();
        /// <summary>
        /// One point per input vertex: X is cumulative distance in the unit named by m_unitX, Y is
        /// terrain height.
        /// </summary>
        public List<PointF> Plots = new List<PointF>();
        public Color BackColor = Color.FromArgb(250, 250, 250);
        public Color LineColor = Color.DimGray;
        Font Font = new Font("Georgia", 9, FontStyle.Bold | FontStyle.Italic);
        /// <summary>
        /// X-axis unit label, switched to "km" when the route exceeds 5000 m and Plots is rescaled.
        /// </summary>
        string m_unitX = "m";
        /// <summary>
        /// Densified profile samples in the same units as Plots; Render sizes the chart from these
        /// alone.
        /// </summary>
        List<PointF> m_pnts = new List<PointF>();
        #endregion

        #region Constructor
        public LongitudinalPlotChart()
        {
        }
        #endregion

        /// <summary>
        /// バッファサイズをセットする。
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void SetSize(int width, int height)
        {
            Width = width;
            Height = height;
        }
        /// <summary>
        /// Input holds x at even indexes and y at odd ones; a trailing odd element is ignored. Both
        /// lists are cleared and rebuilt on every call.
        /// </summary>
        public void SetPoints(double[] points)
        {
            Plots.Clear();
            m_pnts.Clear();
            if (points == null || points.Length == 0)
                return;
            // Plane system used for distance measurement; the transform is created with the first
            // vertex, and AxisSwap is set before any Convert call.
            GeoCoord gc = new GeoCoord(GeoCoordTypes.Japan19W, 0, Units.m);
            GeoTransrator trans = new GeoTransrator(GIS.SystemCoord, gc, points[0], points[1]);
            trans.AxisSwap = true;
            double dis = 0;
            double prevx = 0, prevy = 0;
            double x = 0, y = 0, z = 0, hmax = double.MinValue, hmin = double.MaxValue;
            for (int i = 0; i < points.Length / 2; i++)
            {
                x = points[2 * i + 0];
                y = points[2 * i + 1];
                // The DEM lookup uses the input coordinates; Convert then overwrites x and y in
                // place with plane coordinates.
                z = DemBase.GetHeight(x, y, DemBase.CalcHeightModes.Detail);
                hmax = Math.Max(hmax, z);
                hmin = Math.Min(hmin, z);
                trans.Convert(ref x, ref y);

                // Running total of straight-line distances between successive converted points;
                // prevx and prevy start at 0,0 before the first vertex.
                dis += LanvinexMath.Distance(prevx, prevy, x, y);
                Plots.Add(new PointF((float)dis, (float)z));
                prevx = x;
                prevy = y;
            }
            m_unitX = "m";
            // Example: a 12000 m route becomes 12 km, so every Plots X value and dis are divided
            // by 1000.
            if (dis > 5000)
            {
                for (int i = 0; i < Plots.Count; i++)
                {
                    PointF pnt = Plots[i];
                    pnt.X /= 1000;
                    Plots[i] = pnt;
                }
                dis /= 1000;
                m_unitX = "km";
            }

            //① 表示するデータの X 方向、 Y 方向の座標原点と最大値を求める。
            float range = 1;////最大値の位に切り上げた正規化値。
            // Finds the power of ten just below dis: for dis = 3200, range goes 1, 10, 100, 1000
            // and stops because 3200 < 10000.
            while (true)
            {
                if (dis < range * 10)
                    break;
                range *= 10;
            }
            // Continuing the example, com_max_x = 3 + 1 = 4, so the provisional viewport spans
            // 0..4000.
            int com_max_x = (int)(dis / range) + 1;//切り上げ正規化値の整数倍に切り上げた値。
            float data_max_x = com_max_x * range;
            // Only the X of the next ScreenToData call is used: with Width 400 the interval is 2 /
            // 400 * 4000 = 20 data units, one sample per two pixels.
            dataViewPort = new RectangleF(0, 0, data_max_x, 1000);
            //    ② 折れ線グラフの折れ線の各点の新座標を求める。
            double interval = ScreenToData(2, 0).X;
            // The second pass walks each segment between input vertices and reuses the Plots
            // distances, so samples line up with the first pass.
            dis = 0;
            prevx = points[0];
            prevy = points[1];
            for (int i = 1; i < points.Length / 2; i++)
            {
                prevx = points[2 * (i - 1) + 0];
                prevy = points[2 * (i - 1) + 1];
                double lon = points[2 * i + 0];
                double lat = points[2 * i + 1];
                double distance = Plots[i].X - Plots[i - 1].X;
                // Example: a 100 m segment at a 20 m interval gives 5 samples at fractions 0, 0.2
                // … 0.8; the segment end is left to the next segment's j = 0, and a segment
                // shorter than interval adds none.
                int count = (int)(distance / interval);
                for (int j = 0; j < count; j++)
                {
                    // Linear interpolation in input coordinates; the height is read before x and y
                    // are converted.
                    x = prevx + (lon - prevx) * j / count;
                    y = prevy + (lat - prevy) * j / count;
                    z = DemBase.GetHeight(x, y, DemBase.CalcHeightModes.Detail);
                    trans.Convert(ref x, ref y);
                    // Distance is interpolated from the Plots values, not measured from the
                    // converted point.
                    dis = Plots[i - 1].X + distance * j / count;
                    m_pnts.Add(new PointF((float)dis, (float)z));
                }
            }
        }
        /// <summary>
        /// Flips Y because screen rows grow downward, then scales each pixel coordinate by the
        /// viewport size over the pixel size.
        /// </summary>
        public PointF ScreenToData(int px, int py)
        {
            py = Height - py;
            double x = (double)px / Width * dataViewPort.Width + dataViewPort.Left;
            double y = ((double)py / Height * dataViewPort.Height);
            return new PointF((float)x, (float)y);
        }
        public Point DataToScreen(double dx, double dy)
        {
            // Inverse mapping with Y flipped; adding 0.5 before the int cast rounds non-negative
            // values to the nearest pixel.
            double x = (dx - dataViewPort.X) / dataViewPort.Width * Width;
            double y = (dy - dataViewPort.Y) / dataViewPort.Height * Height;
            return new Point((int)(x + 0.5), (int)(Height - y + 0.5));
        }
        /// <summary>
        /// Returns the index in Plots of the vertex nearest on screen, or -1 when Plots is empty or
        /// none lies within 16 pixels; it uses the current viewport, so results match the last
        /// Render.
        /// </summary>
        public int HitTest(Point pos)
        {
            double min = double.MaxValue;
            int index = -1;
            for (int i = 0; i < Plots.Count; i++)
            {
                PointF pnt = Plots[i];
                Point sp = DataToScreen(pnt.X, pnt.Y);
                double dis = LanvinexMath.Distance(pos.X, pos.Y, sp.X, sp.Y);
                if (dis < min)
                {
                    min = dis;
                    index = i;
                }
            }
            if (min < 16)
                return index;
            return -1;
        }
        /// <summary>
        /// Layers are painted in order: background, frame, filled profile, extreme markers, vertex
        /// dots, then grid and labels on top.
        /// </summary>
        public void Render(Graphics g)
        {
            Rectangle rc = new Rectangle(0, 0, Width - 1, Height - 1);
            Pen pen = new Pen(LineColor, 1);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            //背景色。
            g.Clear(BackColor);
            //枠を書く～３
            pen.Width = 3;
            g.DrawRectangle(pen, rc);

            //ビューポートの範囲値を計算する。
            dataViewPort = new RectangleF(0, 0, 5, 5);
            // Defaults apply when m_pnts is empty: a 0..5 viewport with unit steps and five steps
            // per axis.
            float x_range = 1, y_range = 1;
            int x_count = 5, y_count = 5;
            //航路計画のグラフ範囲
            if (m_pnts.Count > 0)
            {
                // max_x starts at 1, so a zero-length profile still gives a non-empty X range.
                float max_x = 1, max_y = float.MinValue, min_y = float.MaxValue;
                foreach (PointF pnt in m_pnts)
                {
                    max_x = Math.Max(max_x, pnt.X);
                    max_y = Math.Max(max_y, pnt.Y);
                    min_y = Math.Min(min_y, pnt.Y);
                }
                //5/10などのスケールサイズを決める。
                while (true)
                {
                    if (max_x < x_range * 10)
                        break;
                    x_range *= 10;
                }
                // Same power-of-ten rounding as in SetPoints: max_x 3.2 with x_range 1 gives
                // x_count 4 and a width of 4.
                x_count = (int)(max_x / x_range) + 1;
                max_x = x_count * x_range;

                //③ ビューポートのサイズを決める。
                float dy = max_y - min_y;
                y_range = 1;
                while (true)
                {
                    if (dy < y_range * 10)
                        break;
                    y_range *= 10;
                }

                //③ ビューポートの一点をきめる。
                int y_top = (int)(max_y / y_range) + 2;
                max_y = y_top * y_range;

                int y_bottom = (int)(min_y / y_range);
                min_y = y_bottom * y_range;
                // A negative floor is clamped, so the Y axis never starts below zero.
                if (min_y < 0)
                {
                    min_y = 0;
                    y_bottom = 0;
                }
                //② 上限値、下限値からビューポートのサイズを決める。
                y_count = y_top - y_bottom;

                //描画範囲を決める。
                dataViewPort = new RectangleF(0, min_y, max_x, max_y - min_y);
            }

            //バッファ画像に折れ線を書く。
            //最後に線の下を塗りつぶす。
            if (m_pnts.Count > 0)
            {
                GraphicsPath path = new GraphicsPath();
                // The line starts at data point (0,0), so the first segment runs from the axis
                // origin to the first sample.
                Point p0 = DataToScreen(0, 0);
                float prevx = p0.X, prevy = p0.Y;
                // hmax starts at 0, so only positive heights can become the maximum; hmin starts
                // at float.MaxValue.
                float hmax = 0, hmax_x = 0, hmax_y = 0;
                float hmin = float.MaxValue, hmin_x = 0, hmin_y = 0;
                pen.Color = System.Drawing.Color.FromArgb(255, Color.DimGray);
                pen.Width = 1;
                foreach (PointF pnt in m_pnts)
                {
                    Point sp0 = DataToScreen(pnt.X, 0);
                    Point sp1 = DataToScreen(pnt.X, pnt.Y);
                    if (pnt.Y > hmax)
                    {
                        hmax = pnt.Y;
                        hmax_x = sp1.X;
                        hmax_y = sp1.Y;
                    }
                    if (pnt.Y < hmin)
                    {
                        hmin = pnt.Y;
                        hmin_x = sp1.X;
                        hmin_y = sp1.Y;
                    }
                    path.AddLine(prevx, prevy, sp1.X, sp1.Y);
                    g.DrawLine(pen, prevx, prevy, sp1.X, sp1.Y);
                    prevx = sp1.X;
                    prevy = sp1.Y;
                }
                // Drops from the last sample to the Y of height 0; FillPath closes the figure back
                // to the start, forming the area under the profile.
                path.AddLine(prevx, prevy, prevx, p0.Y);
                using (Brush br = new SolidBrush(System.Drawing.Color.FromArgb(64, Color.Gray)))
                {
                    g.FillPath(br, path);
                }
                path.Dispose();
                // Markers are drawn only for positive extremes, with the label placed just above
                // the point.
                if (hmax > 0)
                {
                    float s = 4;
                    g.FillEllipse(Brushes.Red, hmax_x - s, hmax_y - s, 2 * s, 2 * s);
                    string str = string.Format("最大:{0:F1}", hmax);
                    SizeF sz = g.MeasureString(str, Font);
                    float tx = hmax_x;
                    float ty = hmax_y - sz.Height;
                    DrawString(g, str, Font, Brushes.Red, tx, ty);
                }
                if (hmin > 0)
                {
                    float s = 4;
                    g.FillEllipse(Brushes.Red, hmin_x - s, hmin_y - s, 2 * s, 2 * s);
                    string str = string.Format("最小:{0:F1}", hmin);
                    SizeF sz = g.MeasureString(str, Font);
                    float tx = hmin_x;
                    float ty = hmin_y - sz.Height;
                    DrawString(g, str, Font, Brushes.Red, tx, ty);
                }
                // Summary block at the top right: three lines stacked using the first line's
                // measured height.
                using (Font font = new Font("メイリオ", Font.Size))
                {
                    string str = string.Format("最大標高:{0:F1}[m]", hmax);
                    SizeF sz = g.MeasureString(str, font);
                    float tx = rc.Right - sz.Width;
                    float ty = rc.Top + 4;
                    DrawString(g, str, font, Brushes.DimGray, tx, ty);

                    str = string.Format("最小標高:{0:F1}[m]", hmin);
                    DrawString(g, str, font, Brushes.DimGray, tx, ty + sz.Height);

                    str = string.Format("高 低 差:{0:F1}[m]", hmax - hmin);
                    DrawString(g, str, font, Brushes.DimGray, tx, ty + 2 * sz.Height);
                }
            }
            //航跡上の採取ポイントを赤点でマークする。
            if (Plots.Count > 0)
            {
                foreach (PointF pnt in Plots)
                {
                    // Original vertices are marked as 4-pixel red dots over the densified line.
                    Point sp1 = DataToScreen(pnt.X, pnt.Y);
                    g.FillEllipse(Brushes.Red, sp1.X - 2, sp1.Y - 2, 4, 4);
                }
            }

            //③ 縦軸と横軸を描画する。
            pen.Color = LineColor;
            //垂直方向の直線。
            for (int i = 1; i < x_count; i++)
            {
                // Vertical grid lines at each x_range step from i = 1, with solid ticks on the top
                // and bottom edges and a value label; the unit label is redrawn at the bottom
                // right on each pass.
                float x = dataViewPort.X + i * x_range;
                Point p = DataToScreen(x, 0);
                pen.Width = 1f;
                pen.DashStyle = DashStyle.Dash;
                g.DrawLine(pen, p.X, rc.Top, p.X, rc.Bottom);
                pen.DashStyle = DashStyle.Solid;

                pen.Width = 2;
                int tick = 8;
                g.DrawLine(pen, (float)p.X, (float)rc.Top, (float)p.X, rc.Top + tick);
                g.DrawLine(pen, (float)p.X, (float)rc.Bottom, (float)p.X, rc.Bottom - tick);
                string s = string.Format("{0:F0}", x);
                SizeF sz = g.MeasureString(s, Font);
                DrawString(g, s, Font, Brushes.DimGray, p.X, rc.Bottom - sz.Height - 4);

                s = m_unitX;
                sz = g.MeasureString(s, Font);
                DrawString(g, s, Font, Brushes.DimGray, rc.Right - sz.Width - 4, rc.Bottom - sz.Height - 4);
            }
            //水平方向の直線。
            for (int i = 0; i < y_count; i++)
            {
                // Horizontal grid lines at each y_range step from the viewport's lower edge,
                // labelled with one decimal.
                float y = dataViewPort.Y + y_range * i;
                Point p = DataToScreen(0, y);
                pen.Width = 1;
                g.DrawLine(pen, rc.Left, p.Y, rc.Right, p.Y);
                string s = string.Format("{0:F1}", y);
                SizeF sz = g.MeasureString(s, Font);
                DrawString(g, s, Font, Brushes.DimGray, rc.Left + 4, p.Y - sz.Height);

                //横に伸びる直線。
                pen.Width = 2;
                g.DrawLine(pen, (float)rc.Left, (float)p.Y, rc.Left + 8, (float)p.Y);
                pen.Width = 1;
                pen.DashStyle = DashStyle.Dash;
                g.DrawLine(pen, rc.Left, p.Y, rc.Right, p.Y);
                pen.DashStyle = DashStyle.Solid;

                s = "m";
                sz = g.MeasureString(s, Font);
                DrawString(g, s, Font, Brushes.DimGray, rc.Left + 4, rc.Top + 4);
            }
            pen.Dispose();
        }

        /// <summary>
        /// Draws a white halo by painting the text four times, offset one pixel diagonally, then
        /// the requested brush on top, so labels stay readable over lines and fill.
        /// </summary>
        public void DrawString(Graphics g, string s, Font font, Brush br, float tx, float ty)
        {
            float m = 1;
            Brush WhiteBrush = Brushes.White;
            g.DrawString(s, font, WhiteBrush, tx - m, ty - m);
            g.DrawString(s, font, WhiteBrush, tx - m, ty + m);
            g.DrawString(s, font, WhiteBrush, tx + m, ty + m);
            g.DrawString(s, font, WhiteBrush, tx + m, ty - m);
            g.DrawString(s, font, br, tx, ty);
        }
    }
}
