/*
 * Overlays a rectangular, labelled survey grid on a map and converts between its cell labels and
 * map positions. Positions are kept in the grid coordinates of BaseAxis: an origin (X, Y), signed
 * extents RangeX/RangeY and spacings PitchX/PitchY. Columns carry 1-based numbers and rows carry
 * letters, so an intersection is named like "3B", and GridPoints holds the chosen intersections
 * under those names. Each draw rebuilds m_trans and the two screen handle rectangles, so
 * LabelToSystem, both shape exports and the handle hit tests depend on a prior Draw or
 * DrawAsRubberband. The grid and its points round-trip through a Grid XML element and can also be
 * written to shape files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;
using AlnoRex;
using AlnoRex.StdCtrls;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert.Shape;

namespace GeigerMap
{
    public class GridMarker
    {
        /// <summary>
        /// Highlight colour used for lines, labels and handles whenever Selected is true.
        /// </summary>
        static Color SelectedColor = Color.RoyalBlue;
        static Brush SelectedBrush = Brushes.RoyalBlue;

        /// <summary>
        /// Row letters; IndexToABC and ABCToIndex both count from 'A' at index 0.
        /// </summary>
        static string m_alphabets = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        public string Name = "";
        public Color GridColor = Color.Brown;
        public Brush GridBrush = Brushes.Brown;
        public double X = 0;
        public double Y = 0;
        public double RangeX = 200;
        public double RangeY = 100;
        public double PitchX = 10;
        public double PitchY = 10;
        /// <summary>
        /// Keyed by the same label text stored in each GridPoint, so a label can appear only once.
        /// </summary>
        public Dictionary<string, GridPoint> GridPoints = new Dictionary<string,GridPoint>();

        public bool Visible = true;
        public bool Selected = false;
        /// <summary>
        /// Screen-pixel handles at the origin and at the far corner, stored by each draw and read
        /// by IsHitOrgCtrl and IsHitRngCtrl.
        /// </summary>
        private Rectangle m_orgCtrlRect = new Rectangle();
        private Rectangle m_rngCtrlRect = new Rectangle();
        public AxisMarker BaseAxis = null;

        private GridMarkerPropertyForm m_propForm = null;
        /// <summary>
        /// Null until the first draw; UpdateTrans replaces it on every draw.
        /// </summary>
        private TransCnv m_trans = null;

        public GridMarker(AxisMarker axisMarker)
        {
            BaseAxis = axisMarker;
        }

        /// <summary>
        /// Converts the map point into grid units and tests it against the grid's bounding box,
        /// widened by 2 units on every side. Min and max allow negative ranges: with X = 0 and
        /// RangeX = -200 the box runs from -202 to 2.
        /// </summary>
        public bool HitTest(double x, double y)
        {
            if (BaseAxis != null)
            {
                BaseAxis.SystemToGrid(ref x, ref y);

                double Margin = 2;

                double left = Math.Min(X, X + RangeX) - Margin;
                double top = Math.Min(Y, Y + RangeY) - Margin;
                double right = Math.Max(X, X + RangeX) + Margin;
                double bottom = Math.Max(Y, Y + RangeY) + Margin;

                return (x >= left && x <= right && y >= top && y <= bottom);
            }
            else return false;
        }

        /// <summary>
        /// Copies geometry, selection and a clone of each point. GridColor, GridBrush, Visible and
        /// the property form are not copied, so a Clone keeps the field defaults for them.
        /// </summary>
        public void Copy(GridMarker src)
        {
            this.Name = src.Name;
            this.X = src.X;
            this.Y = src.Y;
            this.RangeX = src.RangeX;
            this.RangeY = src.RangeY;
            this.PitchX = src.PitchX;
            this.PitchY = src.PitchY;
            this.Selected = src.Selected;
            this.GridPoints.Clear();
            foreach (GridPoint p in src.GridPoints.Values)
                this.GridPoints.Add(p.Label, p.Clone());
            this.BaseAxis = src.BaseAxis;
        }

        public GridMarker Clone()
        {
            GridMarker gm = new GridMarker(BaseAxis);
            gm.Copy(this);
            return gm;
        }

        /// <summary>
        /// Creates a single form on first use and points it at this marker on each call; after
        /// ClosePropertyForm disposes it, the next call builds a new one.
        /// </summary>
        public void ShowPropertyForm()
        {
            if (m_propForm == null)
            {
                m_propForm = new GridMarkerPropertyForm();
                m_propForm.Owner = GrmMainForm.MainForm;
            }
            m_propForm.Marker = this;

            m_propForm.Show();
        }

        public void UpdatePropertyForm()
        {
            if (m_propForm != null)
            {
                m_propForm.UpdateValues();
            }
        }

        public void ClosePropertyForm()
        {
            if (m_propForm != null)
            {
                m_propForm.Dispose();
                m_propForm = null;
            }
        }

        public bool IsHitOrgCtrl(Point pos)
        {
            return m_orgCtrlRect.Contains(pos);
        }

        public bool IsHitRngCtrl(Point pos)
        {
            return m_rngCtrlRect.Contains(pos);
        }

        /// <summary>
        /// Rounds the origin half away from zero to whole grid units, so 12.5 becomes 13 and -12.5
        /// becomes -13.
        /// </summary>
        public void SetBasePosByMapPoint(double x, double y)
        {
            BaseAxis.SystemToGrid(ref x, ref y);
            X = (x >= 0) ? (int)(x + 0.5) : (int)(x - 0.5);
            Y = (y >= 0) ? (int)(y + 0.5) : (int)(y - 0.5);
        }

        /// <summary>
        /// Truncates the extent toward zero to a whole number of pitches and keeps its sign. With X
        /// = 0 and PitchX = 10, a point at 37 gives RangeX 30 and a point at -37 gives -30.
        /// </summary>
        public void SetRangeByMapPoint(double x, double y)
        {
            BaseAxis.SystemToGrid(ref x, ref y);
            RangeX = PitchX * (int)((x - X)/PitchX);
            RangeY = PitchY * (int)((y - Y) / PitchY);
        }

        /// <summary>
        /// Pairs the local rectangle (0,0)-(RangeX,RangeY) with its four corners measured from the
        /// origin (X, Y); Cnv then turns local grid offsets into BaseAxis grid coordinates.
        /// </summary>
        private void UpdateTrans()
        {
            m_trans = new TransCnv(
                    0, 0, RangeX, RangeY,
                    X, Y, X + RangeX, Y,
                    X + RangeX, Y + RangeY, X, Y + RangeY);
        }

        private Point GridToScreen(MapRenderer renderer, double x, double y)
        {
            m_trans.Cnv(ref x, ref y);

            return BaseAxis.GridToScreen(renderer, x, y);
        }

        private void GridToSystem(ref double x, ref double y)
        {
            m_trans.Cnv(ref x, ref y);

            BaseAxis.GridToSystem(ref x, ref y);
        }


        /// <summary>
        /// Splits the label at its first non-digit. "3B" gives column 2 and row 1, so the local
        /// offset is (2*PitchX, PitchY) with signs taken from the ranges, and m_trans and BaseAxis
        /// then map it to system coordinates. A label with no letter leaves x and y unchanged. A
        /// label that starts with a letter throws FormatException, because Convert.ToInt32 gets an
        /// empty string.
        /// </summary>
        public void LabelToSystem(string gridLabel, ref double x, ref double y)
        {
            string label = gridLabel;
            for (int i = 0; i < label.Length; i++)
            {
                if (!char.IsDigit(label[i]))
                {
                    int n1 = Convert.ToInt32(label.Substring(0, i)) - 1;
                    int n2 = ABCToIndex(label.Substring(i));

                    x = n1 * PitchX * Math.Sign(RangeX);
                    y = n2 * PitchY * Math.Sign(RangeY);

                    m_trans.Cnv(ref x, ref y);
                    BaseAxis.GridToSystem(ref x, ref y);

                    break;
                }
            }
        }

        /// <summary>
        /// Bijective base-26 for one or two letters: 0 gives "A", 25 gives "Z", 26 gives "AA", 52
        /// gives "BA" and 701 gives "ZZ". From 702 on, the leading Substring runs past "Z" and
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public string IndexToABC(int index)
        {
            string s = "";
            int q = index / m_alphabets.Length;
            if (q != 0)
            {
                s = m_alphabets.Substring(Math.Abs(q) - 1, 1);
                index -= (q * m_alphabets.Length);
            }
            s += m_alphabets.Substring(Math.Abs(index), 1);

            return s;
        }

        /// <summary>
        /// Inverse of IndexToABC that also reads a third letter, so "AA" gives 26 and "ZZ" gives
        /// 701. Letters are measured from uppercase 'A', so a lowercase letter adds 32 too many.
        /// </summary>
        public int ABCToIndex(string s)
        {
            int index = 0;
            if (s.Length > 0) index += (s[s.Length - 1] - 'A');
            if (s.Length > 1) index += 26 * ((s[s.Length - 2] - 'A') + 1);
            if (s.Length > 2) index += 676 * ((s[s.Length - 3] - 'A') + 1);

            return index;
        }

        /// <summary>
        /// Column labels show no + 1 and row labels show letters. The text is centred on pos by
        /// measuring it first.
        /// </summary>
        private void DrawGridLabel(
                MapRenderer renderer, Graphics g,
                Point pos,
                int no, bool isAlphabet, Font font)
        {
            string s = (isAlphabet) ? IndexToABC(no) : (no + 1).ToString();

            SizeF sz = g.MeasureString(s, font);

            float x = pos.X - (sz.Width / 2);
            float y = pos.Y - (sz.Height / 2);

            g.DrawString(s, font, Selected ? SelectedBrush : GridBrush, x, y);
        }

        /// <summary>
        /// Normal drawing uses state 0, the only state that draws GridPoints.
        /// </summary>
        public void Draw(MapRenderer renderer, Graphics g)
        {
            DrawMarker(renderer, g, 0);
        }

        public void DrawAsRubberband(MapRenderer renderer, Graphics g, int rubberState)
        {
            DrawMarker(renderer, g, rubberState);
        }
        
        /// <summary>
        /// The label height is min(3, 0.3*PitchX) grid units. It is turned into pixels by measuring
        /// that length on screen from the BaseAxis origin and is used directly as the font's em
        /// size. Below 6 pixels no labels are drawn.
        /// </summary>
        private void DrawMarker(MapRenderer renderer, Graphics g, int rubberState)
        {
            if (Visible && renderer != null && g != null)
            {
                if (BaseAxis != null)
                {
                    UpdateTrans();

                    double fontSize = 3;
                    fontSize = Math.Min(fontSize, 0.3 * PitchX);

                    Point p1 = BaseAxis.GridToScreen(renderer, 0, 0);
                    Point p2 = BaseAxis.GridToScreen(renderer, 0, fontSize);
                    double dist = LanvinexMath.Distance(p1.X, p1.Y, p2.X, p2.Y);

                    Font afont = (dist < 6) ? null : new Font("メイリオ", (float)dist, FontStyle.Bold | FontStyle.Italic);

                    Point[] pts = new Point[5];
                    pts[0] = GridToScreen(renderer, 0, 0);
                    pts[1] = GridToScreen(renderer, RangeX, 0);
                    pts[2] = GridToScreen(renderer, RangeX, RangeY);
                    pts[3] = GridToScreen(renderer, 0, RangeY);
                    pts[4] = pts[0];
                    // A translucent wash (alpha 25) of the grid colour shows the grid's area.
                    Brush fillBrush = new SolidBrush(Color.FromArgb(25, GridColor));
                    g.FillPolygon(fillBrush, pts);
                    fillBrush.Dispose();

                    // Width 0 gives GDI+ its thinnest one-pixel line for the dashed interior
                    // lines.
                    Pen pen = new Pen(Selected ? SelectedColor : GridColor, 0);
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

                    int n = 0;
                    // Steps by the pitch in the direction of RangeX until the offset passes the
                    // extent. With RangeX = -200 and PitchX = 10 this draws 21 lines, labelled 1
                    // to 21.
                    double d = (RangeX > 0) ? PitchX : -PitchX;
                    for (double p = 0; Math.Abs(p) <= Math.Abs(RangeX); p += d, n++)
                    {
                        p1 = GridToScreen(renderer, p, 0);
                        p2 = GridToScreen(renderer, p, RangeY);
                        g.DrawLine(pen, p1, p2);

                        if (afont != null)
                        {
                            // Column numbers sit fontSize outside the edge, on the side opposite
                            // RangeY.
                            p2 = GridToScreen(renderer, p, -fontSize * Math.Sign(RangeY));
                            DrawGridLabel(renderer, g, p2, n, false, afont);
                        }
                    }

                    d = (RangeY > 0) ? PitchY : -PitchY;
                    n = 0;
                    for (double p = 0; Math.Abs(p) <= Math.Abs(RangeY); p += d, n++)
                    {
                        p1 = GridToScreen(renderer, 0, p);
                        p2 = GridToScreen(renderer, RangeX, p);
                        g.DrawLine(pen, p1, p2);

                        if (afont != null)
                        {
                            // Row letters sit fontSize + 1 outside, on the side opposite RangeX.
                            p2 = GridToScreen(renderer, -(fontSize + 1) * Math.Sign(RangeX), p);
                            DrawGridLabel(renderer, g, p2, n, true, afont);
                        }
                    }

                    // The two origin edges are redrawn solid and 2 pixels wide over the dashes.
                    pen.Color = Selected ? SelectedColor : GridColor;
                    pen.Width = 2;
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

                    p1 = GridToScreen(renderer, 0, 0);
                    p2 = GridToScreen(renderer, 0, RangeY);
                    g.DrawLine(pen, p1, p2);

                    p2 = GridToScreen(renderer, RangeX, 0);
                    g.DrawLine(pen, p1, p2);

                    // 8-pixel squares around the corners become the drag handles. They are
                    // refreshed even when not selected and are filled only when Selected.
                    int sz = 8;
                    m_orgCtrlRect = new Rectangle(p1.X - sz / 2, p1.Y - sz / 2, sz, sz);
                    if (Selected) g.FillEllipse(SelectedBrush, m_orgCtrlRect);

                    p2 = GridToScreen(renderer, RangeX, RangeY);
                    m_rngCtrlRect = new Rectangle(p2.X - sz / 2, p2.Y - sz / 2, sz, sz);
                    if (Selected) g.FillEllipse(SelectedBrush, m_rngCtrlRect);

                    pen.Dispose();
                    if (afont != null) afont.Dispose();

                    // State 1 labels the origin beside it and state 3 labels the extent beside the
                    // far corner. Values above 1000 switch to km, so X = 2500 shows as "2.5[km]".
                    // Other states show no text.
                    if (rubberState == 1)
                    {
                        afont = new Font("メイリオ", 9, FontStyle.Italic);
                        string str1 = (Math.Abs(X) <= 1000) ? X.ToString() + "[m]" : (X / 1000).ToString() + "[km]";
                        string str2 = (Math.Abs(Y) <= 1000) ? Y.ToString() + "[m]" : (Y / 1000).ToString() + "[km]";
                        string s = String.Format("({0}, {1})", str1, str2);
                        g.DrawString(s, afont, Selected ? SelectedBrush : Brushes.DimGray, p1);
                        afont.Dispose();
                    }
                    else if (rubberState == 3)
                    {
                        afont = new Font("メイリオ", 9, FontStyle.Italic);
                        string str1 = (Math.Abs(RangeX) <= 1000) ? RangeX.ToString() + "[m]" : (RangeX / 1000).ToString() + "[km]";
                        string str2 = (Math.Abs(RangeY) <= 1000) ? RangeY.ToString() + "[m]" : (RangeY / 1000).ToString() + "[km]";
                        string s = String.Format("({0}, {1})", str1, str2);
                        g.DrawString(s, afont, Selected ? SelectedBrush : Brushes.DimGray, p2);
                        afont.Dispose();
                    }

                    if (rubberState == 0)
                    {
                        // The circle radius is 0.3*PitchX grid units, converted to pixels the same
                        // way as the label height.
                        double r = 0.3 * PitchX;
                        p1 = BaseAxis.GridToScreen(renderer, 0, 0);
                        p2 = BaseAxis.GridToScreen(renderer, 0, r);
                        r = LanvinexMath.Distance(p1.X, p1.Y, p2.X, p2.Y);

                        pen = new Pen(Color.ForestGreen, 2);
                        fillBrush = new SolidBrush(Color.FromArgb(128, Color.White));

                        fontSize = 3;
                        fontSize = Math.Min(fontSize, 0.3 * PitchX);

                        p1 = BaseAxis.GridToScreen(renderer, 0, 0);
                        p2 = BaseAxis.GridToScreen(renderer, 0, fontSize);
                        dist = LanvinexMath.Distance(p1.X, p1.Y, p2.X, p2.Y);

                        afont = (dist < 6) ? null : new Font("メイリオ", (float)dist, FontStyle.Bold | FontStyle.Italic);

                        foreach (GridPoint gp in GridPoints.Values)
                        {
                            string s = gp.Label;
                            // Same label parsing as LabelToSystem, but it stops at local grid
                            // offsets so GridToScreen can place the point. Labels without a letter
                            // draw nothing.
                            for (int i = 0; i < s.Length; i++)
                            {
                                if (!Char.IsDigit(s[i]))
                                {
                                    int n1 = Convert.ToInt32(s.Substring(0, i)) - 1;
                                    int n2 = ABCToIndex(s.Substring(i));

                                    double x = n1 * PitchX * Math.Sign(RangeX);
                                    double y = n2 * PitchY * Math.Sign(RangeY);

                                    p1 = GridToScreen(renderer, x, y);
                                    RectangleF rc = new RectangleF((float)(p1.X - r), (float)(p1.Y - r), (float)(2 * r), (float)(2 * r));
                                    g.FillEllipse(fillBrush, rc);
                                    g.DrawEllipse(pen, rc);

                                    if (afont != null)
                                    {
                                        // Four white copies offset by one pixel give the green
                                        // text a halo, so it reads over the map.
                                        Brush edgeBrush = Brushes.White;
                                        g.DrawString(s, afont, edgeBrush, p1.X - 1, p1.Y - 1);
                                        g.DrawString(s, afont, edgeBrush, p1.X + 1, p1.Y - 1);
                                        g.DrawString(s, afont, edgeBrush, p1.X - 1, p1.Y + 1);
                                        g.DrawString(s, afont, edgeBrush, p1.X + 1, p1.Y + 1);
                                        g.DrawString(s, afont, Brushes.ForestGreen, p1.X, p1.Y);
                                    }

                                    break;
                                }
                            }
                        }

                        fillBrush.Dispose();
                        pen.Dispose();
                        if (afont != null) afont.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Maps the point to the nearest intersection label by rounding the offset in pitches. With
        /// origin 0 and pitch 10, a point at (24, 16) gives 2.9 and 2.1, so column index 2 and row
        /// index 2, returned as "3C". The result is not limited to the grid. Without BaseAxis it
        /// returns null.
        /// </summary>
        public string SearchGridPoint(double x, double y)
        {
            if (BaseAxis != null)
            {
                BaseAxis.SystemToGrid(ref x, ref y);

                int n1 = (int)(((x - X) / PitchX) * Math.Sign(RangeX) + 0.5);
                int n2 = (int)(((y - Y) / PitchY) * Math.Sign(RangeY) + 0.5);

                return ((n1 + 1).ToString() + IndexToABC(n2));
            }
            else return null;
        }

        /// <summary>
        /// Replaces the points with every intersection. RangeX 200, RangeY 100 and pitch 10 give 21
        /// columns by 11 rows, which is 231 points.
        /// </summary>
        public void AddAll()
        {
            GridPoints.Clear();

            int cnt1 = (int)(Math.Abs(RangeX / PitchX) + 0.5);
            int cnt2 = (int)(Math.Abs(RangeY / PitchY) + 0.5);

            for (int i = 0; i <= cnt1; i++)
            {
                for (int j = 0; j <= cnt2; j++)
                {
                    string s = (i + 1).ToString() + IndexToABC(j);
                    GridPoints.Add(s, new GridPoint(s, 0));
                }
            }
        }

        /// <summary>
        /// Reads the attributes Save writes. A missing attribute throws on .Value and the exception
        /// reaches the caller. Points are added to the existing set without clearing it, so a label
        /// already present makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public bool Load(XmlNode node)
        {
            GridColor = ColorTranslator.FromHtml(node.Attributes["color"].Value);
            X = Convert.ToDouble(node.Attributes["orgX"].Value);
            Y = Convert.ToDouble(node.Attributes["orgY"].Value);
            RangeX = Convert.ToDouble(node.Attributes["rangeX"].Value);
            RangeY = Convert.ToDouble(node.Attributes["rangeY"].Value);
            PitchX = Convert.ToDouble(node.Attributes["pitchX"].Value);
            PitchY = Convert.ToDouble(node.Attributes["pitchY"].Value);

            foreach (XmlNode n in node.ChildNodes)
            {
                if (n.Name == "GridPoint")
                {
                    string label = n.Attributes["label"].Value;
                    GridPoints.Add(label, new GridPoint(label, 0));
                }
            }

            return true;
        }

        /// <summary>
        /// Writes one Grid element with its settings and one child per point. Colour is written as
        /// #RRGGBB, which drops alpha. Numbers use the current culture, as Load does when reading
        /// them. Any write error is shown in a message box and turned into false.
        /// </summary>
        public bool Save(XmlTextWriter w)
        {
            try
            {
                w.WriteStartElement("Grid");
                w.WriteAttributeString("color",
                        String.Format("#{0:X2}{1:X2}{2:X2}", GridColor.R, GridColor.G, GridColor.B));
                w.WriteAttributeString("orgX", X.ToString());
                w.WriteAttributeString("orgY", Y.ToString());
                w.WriteAttributeString("rangeX", RangeX.ToString());
                w.WriteAttributeString("rangeY", RangeY.ToString());
                w.WriteAttributeString("pitchX", PitchX.ToString());
                w.WriteAttributeString("pitchY", PitchY.ToString());

                foreach (GridPoint gp in GridPoints.Values)
                {
                    w.WriteStartElement("GridPoint");
                    w.WriteAttributeString("label", gp.Label);
                    w.WriteEndElement();
                }

                w.WriteEndElement();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes one two-point polyline for each grid line, from local offsets through
        /// GridToSystem and then the geographic converter. Its attribute is the same number or
        /// letter shown on screen. It relies on m_trans built by an earlier draw.
        /// </summary>
        public void SaveGridAsShape(ShapeFileWriter w, GeoTransrator tr)
        {
            double[] pts = new double[4];
            double d = (RangeX > 0) ? PitchX : -PitchX;
            int n = 0;
            for (double p = 0; Math.Abs(p) <= Math.Abs(RangeX); p += d, n++)
            {
                pts[0] = p;
                pts[1] = 0;
                pts[2] = p;
                pts[3] = RangeY;
                GridToSystem(ref pts[0], ref pts[1]);
                GridToSystem(ref pts[2], ref pts[3]);
                String label = (n + 1).ToString();

                tr.Convert(pts.Length / 2, pts);

                ShpPolyLine pl = new ShpPolyLine();
                pl.AddPoints(pts.Length / 2, pts);
                pl.Attrs.Add(label);
                w.WriteEntity(pl);
            }

            d = (RangeY > 0) ? PitchY : -PitchY;
            n = 0;
            for (double p = 0; Math.Abs(p) <= Math.Abs(RangeY); p += d, n++)
            {
                pts[0] = 0;
                pts[1] = p;
                pts[2] = RangeX;
                pts[3] = p;
                GridToSystem(ref pts[0], ref pts[1]);
                GridToSystem(ref pts[2], ref pts[3]);
                String label = IndexToABC(n);

                tr.Convert(pts.Length / 2, pts);

                ShpPolyLine pl = new ShpPolyLine();
                pl.AddPoints(pts.Length / 2, pts);
                pl.Attrs.Add(label);
                w.WriteEntity(pl);
            }
        }

        public void SavePointAsShape(ShapeFileWriter w, GeoTransrator tr)
        {
            double x = 0;
            double y = 0;
            // Template with one entry per DBF field, "0" for numeric fields and "" for others. The
            // writes below require at least five fields.
            ArrayList attrs = new ArrayList();
            for (int i = 0; i < w.DbfHeader.Fields.Count; i++)
            {
                if (w.DbfHeader.Fields[i].Type == DbfFieldTypes.Numeric)
                    attrs.Add("0");
                else
                    attrs.Add("");
            }

            // The template is reused: each point overwrites the label, y, x and pitch entries, and
            // AddRange adds the current entries to that point's attributes. Positions come from
            // LabelToSystem, so an earlier draw is needed here too.
            foreach (GridPoint gp in GridPoints.Values)
            {
                string lbl = gp.Label;
                LabelToSystem(lbl, ref x, ref y);

                tr.Convert(ref x, ref y);

                ShpPoint pt = new ShpPoint();
                pt.X = x;
                pt.Y = y;
                attrs[0] = lbl;
                attrs[2] = y.ToString();
                attrs[3] = x.ToString();
                attrs[4] = PitchX.ToString();
                pt.Attrs.AddRange(attrs);
                w.WriteEntity(pt);
            }
        }
    }
}
