//測定マーカー
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using AlnoRex.Coordinate;

namespace AlnoRex.Markers
{
    public class MeasureMarker : GeoMarker
    {
        //測定線
		private	ArrayList	m_points = new ArrayList();		        // 頂点 座標は生
        private	Color		m_color = Color.Red;					// 色
		/// <summary>
		/// These flags are static, so switching one affects every MeasureMarker. They control the
		/// area label, the total distance label and the per-segment lengths.
		/// </summary>
		public	static bool	ShowLavelS = true; // 面積表示
		public	static bool	ShowLavelD = true; // 周長表示
        public static bool ShowLavelL = true; // 線長

        public MeasureMarker()
        {
        }
        public int PointCount
        {
            // Points are stored flat as boxed doubles x, y, x, y, so the count is half the list
            // length.
            get { return m_points.Count / 2; }
        }
        public Color Color
        {
            get { return m_color; }
            set { m_color = value; }
        }
        public void AddPoint(double x, double y)
        {
            m_points.Add(x);
            m_points.Add(y);
        }
        public PointF GetPoint(int index)
        {
            // A negative index selects the last point; with no points the result is PointF.Empty.
            if (index < 0)
                index = m_points.Count / 2 - 1;
            if (index < 0)
                return PointF.Empty;
            double x = (double)m_points[2 * index];
            double y = (double)m_points[2 * index + 1];
            return new PointF((float)x, (float)y);
        }
        /// <summary>
        /// 頂点を返す。生座標。
        /// </summary>
        /// <param name="index"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void GetPoint(int index, ref double x, ref double y)
        {
            // Same index rule; with no points, x and y are left unchanged.
            if (index < 0)
                index = m_points.Count / 2 - 1;
            if (index < 0)
                return;
            x = (double)m_points[2 * index];
            y = (double)m_points[2 * index + 1];
        }
        public void RemovePoint(int index)
        {
            if (index < 0)
                index = m_points.Count / 2 - 1;
            // Removing at the same position twice takes X and then Y, which has shifted down into
            // that slot. On an empty list the index becomes negative and RemoveAt throws
            // ArgumentOutOfRangeException.
            m_points.RemoveAt(2 * index);//X
            m_points.RemoveAt(2 * index);//Y
        }
        public void Clear()
        {
            m_points.Clear();
        }
        public override bool HitTest(double x, double y)
        {
            return false;
        }
        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="renderer"></param>
        /// <param name="g"></param>
        public override void Draw(MapRenderer renderer, Graphics g)
        {
            if (!Visible || g == null || renderer  == null || m_points.Count <= 0)
                return;
            double area = 0;							//面積
            double line = 0;							//延長
            double cx = 0, cy = 0;						//面積中心点
            double dx, dy, d;							//各線分差分
            ArrayList lines = new ArrayList();			//計測線

            if (m_points.Count > 0)	//計測用の平面直角座標へ変換
            {
                // Points are converted to the Japan19W plane in metres, so lengths and areas come
                // out in metres and square metres.
                GeoCoord gc19d = new GeoCoord(GeoCoordTypes.Japan19W, 0, Units.m);
                GeoTransrator gt19dTo04 = new GeoTransrator(GIS.SystemCoord, gc19d, renderer.ViewArea.X, renderer.ViewArea.Y);
                gt19dTo04.AxisSwap = true;
                //(1)計測用の座標へ変換
                int iSize = m_points.Count/2;
                double[] points = new double[2 * iSize + 2];
                for (int i = 0; i < iSize; i++)
                    gt19dTo04.Convert((double)m_points[2 * i], (double)m_points[2 * i + 1], ref points[2 * i], ref points[2 * i + 1]);
                // The first point is appended again to close the ring for the area and centre. The
                // segment loop stops before this closing edge, so the distance is the open path
                // length.
                points[2 * iSize] = points[0];
                points[2 * iSize + 1] = points[1];

                for (int i = 0; i < iSize - 1; i++)
                {
                    //線長
                    dx = points[2 * i + 2] - points[2 * i + 0];
                    dy = points[2 * i + 3] - points[2 * i + 1];
                    d = Math.Sqrt(dx * dx + dy * dy);
                    string s;
                    // Labels switch to kilometres at 1000 m, e.g. 1234.5 becomes 1.2[km].
                    if (d < 1000.0) s = String.Format("{0:F1}[m]", d);
                    else s = String.Format("{0:F1}[km]", d / 1000.0);
                    lines.Add(s);
                    line += d;
                }
                //面積を求める
                if (m_points.Count > 3)
                    area = LanvinexMath.GetAreaS(iSize + 1, points);
                //面積中心点を求める
                LanvinexMath.GetAreaPoint(iSize,points, ref cx, ref cy);
                // The centre is computed in plane coordinates and turned back into system
                // coordinates for placement on screen. The area is computed only with at least two
                // points, more than 3 list entries.
                gt19dTo04.Invert(ref cx, ref cy);
            }
            bool isJp = GIS.IsLangJp;
            //面積・延長表示
            string sStr = (isJp?"面積:" : "Area:") + (area < 10000000.0 ? String.Format("{0:F1}[㎡]", area) : String.Format("{0:F1}[k㎡]", area / 1000000.0));
            // Area switches to k㎡ from 10,000,000 ㎡, while distance switches to km from 1000 m.
            string dStr = (isJp ?"延長:" : "Dist:") + (line < 1000.0 ? String.Format("{0:F1}[m]", line) : String.Format("{0:F1}[km]", line / 1000.0));
            Font font = new Font(GIS.Localizer.CurrentFontName, 9);
            StringFormat format = new StringFormat();

            Pen pLine = new Pen(Color.Red);
            Brush br = new SolidBrush(Color.Red);
            PointF p0 = renderer.SystemToScreenF((double)m_points[0], (double)m_points[1]), p1 = p0;

            PointF td;

            // If either centre coordinate is exactly 0, the labels are anchored at the first point
            // instead.
            if (cx == 0 || cy == 0)
                td = new PointF(p0.X, p0.Y);
            else
                td = renderer.SystemToScreenF(cx, cy);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            //線分
            ArrayList ps = new ArrayList(); //点
            ps.Add(p0);
            // Each segment is drawn twice, a 4-pixel light gray line under a 2-pixel red one, for
            // an outline. The screen points are kept in ps for the vertex and label pass.
            for (int i = 1; i < m_points.Count/2; i++)
            {
                p0 = p1;
                p1 = renderer.SystemToScreenF((double)m_points[2 * i + 0], (double)m_points[2 * i + 1]);
                pLine.Color = Color.LightGray;
                pLine.Width = 4;
                g.DrawLine(pLine, p0, p1);
                pLine.Color = Color.Red;
                pLine.Width = 2;
                g.DrawLine(pLine, p0, p1);

                ps.Add(p1);
            }
            String s0 = "";
            int radH = 8;				//線上の点の半径
			int radF = 10;				//線上の点の縁取り部分の半径
            p0 = (PointF)ps[0];
            p1 = (PointF)ps[0];
			RectangleF rect = new RectangleF();	//面積計測値の矩形
            g.FillEllipse(Brushes.LightGray, (int)(p0.X - radF / 2), (int)(p0.Y - radF / 2), radF, radF);
            g.FillEllipse(br, (int)(p0.X - radH / 2), (int)(p0.Y - radH / 2), radH, radH);

			for (int i = 1; i < m_points.Count / 2; i++)
            {
                //線枠
                p0 = p1;
                p1 = (PointF)ps[i];
                //点
                g.FillEllipse(Brushes.LightGray, (int)(p1.X - radF / 2), (int)(p1.Y - radF / 2), radF, radF);
                g.FillEllipse(br, (int)(p1.X - radH / 2), (int)(p1.Y - radH / 2), radH, radH);
                // lines[i - 1] holds the length of the segment from point i - 1 to point i.
                if (ShowLavelL)
                {
                    //長さ
                    s0 = lines[i-1].ToString();
                    Point s1 = new Point((int)((p0.X + p1.X) / 2), (int)((p0.Y + p1.Y) / 2));
                    if (s0!=null && s0.Length > 0)
                    {
                        SizeF ss = g.MeasureString(s0, font);
                        RectangleF rr = new RectangleF(s1.X , s1.Y, ss.Width, ss.Height);
                        // Each segment label is compared with the rectangle of the last label
                        // drawn, starting from an empty rectangle, and is skipped when they
                        // overlap.
                        if (!rr.IntersectsWith(rect))
                        {
                            DrawEdgeText(g, Color.Black, Color.White, font, s0, s1.X, s1.Y);
                            rect = rr;
                        }
                    }	
                }
            }
            SizeF sz = g.MeasureString(sStr, font);
            // The area line sits one text height above the anchor, and the distance line one more
            // above that. The positions shift whether or not each flag lets its text be drawn.
            td.Y -= sz.Height;
            if (ShowLavelS) DrawEdgeText(g, Color.Black, Color.White, font, sStr, (int)td.X, (int)td.Y);
            td.Y -= sz.Height;
            if (ShowLavelD) DrawEdgeText(g, Color.Black, Color.White, font, dStr, (int)td.X, (int)td.Y);

            pLine.Dispose();
            br.Dispose();
            font.Dispose();
        }
    }
}
