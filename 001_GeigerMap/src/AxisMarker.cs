/*
 * Represents a survey axis on the map. It is defined by an origin (X, Y) and a direction point
 * (DirX, DirY) in system coordinates, plus half-extents RangeX and RangeY, and these together
 * define a local grid whose X axis points from the origin toward the direction point. Every draw
 * rebuilds the grid-to-system transform m_trans, then paints the grid lines, labels, axes,
 * handles, a rotated title and the owned GridMarker list, saving the handle rectangles that the
 * IsHit methods test later. HitTest, SetRangeByPoint and the conversion helpers all go through
 * m_trans, so they depend on an earlier draw with nonzero X and Y. Load and Save move the axis
 * between XML holding WGS84 longitude/latitude and system coordinates, and Save also exports
 * shapefiles with layer and index files beside them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Drawing.Drawing2D;
using AlnoRex.Markers;
using AlnoRex.Coordinate;
using AlnoRex;
using AlnoRex.StdCtrls;
using AlnoRex.DataConvert.Shape;

namespace GeigerMap
{
    /// <summary>
    /// 旧測線図
    /// </summary>
    public class AxisMarker : GeoMarker
    {
        /// <summary>測線図名称</summary>
        public string FileName = "新規";
        /// <summary>グリッドのリスト</summary>
        public List<GridMarker> Grids = new List<GridMarker>();
        /// <summary>側線図の方向先（座標）</summary>
        public double DirX = 0;
        /// <summary>測線図の方向先（座標）</summary>
        public double DirY = 0;
        /// <summary>X方向の測定範囲</summary>
        public double RangeX = 200;
        /// <summary>Y方向の測定範囲</summary>
        public double RangeY = 100;
        /// <summary>測線図が選択された場合の色</summary>
        private Color SelectedColor = Color.RoyalBlue;
        /// <summary>測線図が選択された場合の描画ブラシ</summary>
        private Brush SelectedBrush = Brushes.RoyalBlue;
        /// <summary>始点の制御点の描画位置</summary>
        private Rectangle m_orgCtrlRect = new Rectangle();
        /// <summary>方向点の制御点の描画位置</summary>
        private Rectangle m_dirCtrlRect = new Rectangle();
        /// <summary>範囲点の制御点の描画位置</summary>
        private Rectangle m_rngCtrlRect = new Rectangle();
        /// <summary>変換クラス</summary>
        private TransCnv m_trans = null;
        /// <summary>プロパティフォーム</summary>
        private AxisMarkerPropertyForm m_propForm = null;

        /// <summary>
        /// Starts from the field defaults: range 200 by 100 and origin and direction at zero.
        /// DrawMarker skips the marker until both X and Y are nonzero.
        /// </summary>
        public AxisMarker()
        { 
        }
        /// <summary>
        /// Converts the system point into grid coordinates with m_trans.Inv and reports a hit when
        /// it falls inside -RangeX..RangeX and -RangeY..RangeY, the same extent the grid lines are
        /// drawn over. x and y are value parameters, so the caller's values are untouched. Until a
        /// draw has built m_trans, the answer is always false.
        /// </summary>
        public override bool HitTest(double x, double y)
        {
            if (m_trans != null)
            {
                m_trans.Inv(ref x, ref y);
                if (x >= -RangeX && x <= RangeX && y >= -RangeY && y <= RangeY)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Copies the name, position, direction, ranges and selection, but not the transform,
        /// visibility or property form. After clearing, the grid list receives src.Grids' elements
        /// as they are; they are not cloned.
        /// </summary>
        public void Copy(AxisMarker src)
        {
            FileName = src.FileName;
            X = src.X;
            Y = src.Y;
            DirX = src.DirX;
            DirY = src.DirY;
            RangeX = src.RangeX;
            RangeY = src.RangeY;
            Selected = src.Selected;
            Grids.Clear();
            Grids.AddRange(src.Grids);
        }
        /// <summary>
        /// Builds a fresh marker through Copy, so the clone has no transform until it is first
        /// drawn.
        /// </summary>
        public AxisMarker Clone()
        {
            AxisMarker dst = new AxisMarker();
            dst.Copy(this);
            return dst;
        }
        /// <summary>
        /// Keeps one property form per marker, owned by the main window. The form is created on
        /// first use and pointed at this marker again on every call before it is shown.
        /// </summary>
        public void ShowPropertyForm()
        {
            if (m_propForm == null)
            {
                m_propForm = new AxisMarkerPropertyForm();
                m_propForm.Owner = GrmMainForm.MainForm;
            }
            m_propForm.Marker = this;
            m_propForm.Show();
        }
        /// <summary>
        /// 選択された測定点のプロパティを画面に反映する
        /// </summary>
        public void UpdatePropertyForm()
        {
            // Does nothing before ShowPropertyForm has created the form or after ClosePropertyForm
            // has released it.
            if (m_propForm != null)
            {
                m_propForm.UpdateValues();
            }
        }
        /// <summary>
        /// プロパティ表示フォームを閉じる
        /// </summary>
        public void ClosePropertyForm()
        {
            // Clears the reference after disposing, so the next ShowPropertyForm creates a new
            // form.
            if (m_propForm != null)
            {
                m_propForm.Dispose();
                m_propForm = null;
            }
        }
        /// <summary>
        /// These three tests use the screen rectangles stored by the last DrawMarker call, so they
        /// match where the handles were last placed. The rectangles are stored even when the marker
        /// was unselected and the handles were not filled.
        /// </summary>
        public bool IsHitOrgCtrl(Point pos)
        {
            return m_orgCtrlRect.Contains(pos);
        }
        public bool IsHitDirCtrl(Point pos)
        {
            return m_dirCtrlRect.Contains(pos);
        }
        public bool IsHitRngCtrl(Point pos)
        {
            return m_rngCtrlRect.Contains(pos);
        }
        /// <summary>
        /// Converts the point with the current transform, which was built from the old ranges, then
        /// snaps each grid coordinate toward zero to a multiple of 10. For example, x = 137 gives
        /// 13.7, truncated to 13, so RangeX = 130, and x = -137 gives RangeX = -130. The new ranges
        /// take effect when the next draw rebuilds m_trans.
        /// </summary>
        public void SetRangeByPoint(double x, double y)
        {
            double dd = 10; //10m
            m_trans.Inv(ref x, ref y);
            RangeX = dd * (int)(x / dd);
            RangeY = dd * (int)(y / dd);
        }
        /// <summary>
        /// GridToSystem, GridToScreen and SystemToGrid are thin wrappers over m_trans and need it
        /// to exist already.
        /// </summary>
        public void GridToSystem(ref double x, ref double y)
        {
            m_trans.Cnv(ref x, ref y);
        }
        /// <summary>
        /// Converts a grid point to system coordinates first, then lets the renderer turn that into
        /// pixels.
        /// </summary>
        public Point GridToScreen(MapRenderer renderer, double x, double y)
        {
            m_trans.Cnv(ref x, ref y);
            return renderer.SystemToScreen(x, y);
        }
        public void SystemToGrid(ref double x, ref double y)
        {
            m_trans.Inv(ref x, ref y);
        }
        private void UpdateTrans()
        {
            // Does nothing unless both X and Y are nonzero, which leaves any earlier transform in
            // place.
            if (X != 0 && Y != 0)
            {
                //方向角度(北向が0度）、X方向の距離、Y方向の距離から位置関係を求める
                GeoCoord plane = GeoCoords.Japan19W;

                // st1 maps system coordinates into the plane system centred on the origin, and st2
                // maps back. This lets RangeX and RangeY be added as planar lengths.
                GeoTransrator st1 = new GeoTransrator(GIS.SystemCoord, plane, X, Y);
                st1.AxisSwap = true;
                GeoTransrator st2 = new GeoTransrator(plane, X, Y, GIS.SystemCoord);
                st2.AxisSwap = true;
                double orgX = X;
                double orgY = Y;
                st1.Convert(ref orgX, ref orgY);
                double dirX = DirX;
                double dirY = DirY;
                st1.Convert(ref dirX, ref dirY);
                // Only the angle from the origin to the direction point is used, so how far away
                // the direction point is has no effect. The direction point is then moved to
                // exactly RangeX along that heading.
                double len = dirX - orgX;
                double wid = dirY - orgY;
                double dir = Math.Atan2(wid, len);
                dirX = orgX + RangeX * Math.Cos(dir);
                dirY = orgY + RangeX * Math.Sin(dir);
                // rng1 is the origin shifted RangeY at right angles to the heading, and rng2 is
                // the far corner. For example, with heading 0, origin (0,0), RangeX 200 and RangeY
                // 100, this gives direction (200,0), rng1 (0,100) and rng2 (200,100).
                double rngX1 = orgX - RangeY * Math.Sin(dir);
                double rngY1 = orgY + RangeY * Math.Cos(dir);
                double rngX2 = orgX + RangeX * Math.Cos(dir) - RangeY * Math.Sin(dir);
                double rngY2 = orgY + RangeX * Math.Sin(dir) + RangeY * Math.Cos(dir);
                // All four corners go back into system coordinates before the transform is built
                // from them.
                st2.Convert(ref orgX, ref orgY);
                st2.Convert(ref dirX, ref dirY);
                st2.Convert(ref rngX1, ref rngY1);
                st2.Convert(ref rngX2, ref rngY2);
                // TransCnv gets the grid rectangle (0,0)-(RangeX,RangeY) and the four system
                // corners in the order origin, direction end, far corner, then the rng1 point.
                m_trans = new TransCnv(0, 0, RangeX, RangeY, orgX, orgY, dirX, dirY, rngX2, rngY2, rngX1, rngY1);

                // Bounds starts with the origin as both of its corners and is then passed each of
                // the other three corners through JoinRect.
                double[] bounds = new double[4];
                bounds[0] = orgX;
                bounds[1] = orgY;
                bounds[2] = orgX; 
                bounds[3] = orgY;
                LanvinexMath.JoinRect(bounds, dirX, dirY);
                LanvinexMath.JoinRect(bounds, rngX2,  rngY2);
                LanvinexMath.JoinRect(bounds, rngX1,  rngY1);
                Bounds = bounds;
            }
        }
        private void DrawGridLabel(MapRenderer renderer, Graphics g, Point pos, double v, Font font)
        {
            // Formats the value with default formatting and centres the text on pos using its
            // measured size. The brush follows the selection state.
            string sv = string.Format("{0}", v);
            SizeF size = g.MeasureString(sv, font);
            float x = pos.X - size.Width / 2f;
            float y = pos.Y - size.Height / 2f;
            g.DrawString(sv, font, Selected ? SelectedBrush : Brushes.DimGray, x, y);
        }
        /// <summary>
        /// Normal drawing includes the owned grids. DrawAsRubberband adds the range readout and
        /// leaves the grids out.
        /// </summary>
        public override void Draw(MapRenderer renderer, Graphics g)
        {
            DrawMarker(renderer, g, false);
        }
        public void DrawAsRubberband(MapRenderer renderer, Graphics g)
        {
            DrawMarker(renderer, g, true);
        }
        private void DrawMarker(MapRenderer renderer, Graphics g, bool isRubberDraw)
        {
            // Nothing is drawn while hidden, without a Graphics or renderer, or while X or Y is
            // zero.
            if (Visible && g != null && renderer != null)
            {
                if (X != 0 && Y != 0)
                {
                    // Rebuilds the transform on every paint so changes to position, direction or
                    // ranges show at once. This call is also what makes m_trans available to the
                    // hit-test and conversion methods.
                    UpdateTrans();
                    Point pos = GridToScreen(renderer, 0, 0);
                    Point posB = GridToScreen(renderer, 0, 1);
                    // pix is the screen length of one grid unit. Above 10 pixels per unit, the
                    // fine one-unit mesh is drawn.
                    double pix = LanvinexMath.Distance(pos.X, pos.Y, posB.X, posB.Y);
                    bool isLevelMesh = false;
                    if (pix > 10) isLevelMesh = true; 
                    int ditsR = 3;
                    pos = GridToScreen(renderer, 0, 0);
                    posB = GridToScreen(renderer, 0, ditsR);
                    // The label font height equals the screen length of 3 grid units. Below 6
                    // pixels, no labels are drawn at all.
                    pix = LanvinexMath.Distance(pos.X, pos.Y, posB.X, posB.Y);

                    Font labelFnt = null;
                    if (pix >= 6)
                        labelFnt = new Font("メイリオ", (float)pix, FontStyle.Italic);

                    Pen gridPen = new Pen(Selected ? SelectedColor : Color.DarkGray, 0);
                    gridPen.DashStyle = DashStyle.Dash;
                    // The viewport rectangle in pixels, used below to skip cells that are off
                    // screen.
                    Rectangle rectReal = new Rectangle(0, 0, renderer.Width, renderer.Height);
                    //とりあえず10mの区間を10等分して描画してみる
                    double wid = 10;
                    if (isLevelMesh)
                    {
                        // Walks 10-unit cells from -Range to +Range inclusive. For each cell, the
                        // four corners are projected and their bounding box is tested against the
                        // viewport, so only visible cells get their unit lines.
                        for (double gx = -RangeX; gx <= RangeX; gx += wid)
                        {
                            for (double gy = -RangeY; gy <= RangeY; gy += wid)
                            {
                                pos = GridToScreen(renderer, gx, gy);
                                int minX = pos.X, minY = pos.Y, maxX = pos.X, maxY = pos.Y;
                                pos = GridToScreen(renderer, gx, gy + wid);
                                minX = Math.Min(minX, pos.X);
                                minY = Math.Min(minY, pos.Y);
                                maxX = Math.Max(maxX, pos.X);
                                maxY = Math.Max(maxY, pos.Y);
                                pos = GridToScreen(renderer, gx + wid, gy);
                                minX = Math.Min(minX, pos.X);
                                minY = Math.Min(minY, pos.Y);
                                maxX = Math.Max(maxX, pos.X);
                                maxY = Math.Max(maxY, pos.Y);
                                pos = GridToScreen(renderer, gx + wid, gy + wid);
                                minX = Math.Min(minX, pos.X);
                                minY = Math.Min(minY, pos.Y);
                                maxX = Math.Max(maxX, pos.X);
                                maxY = Math.Max(maxY, pos.Y);
                                Rectangle rect = new Rectangle(minX, minY, maxX - minX, maxY - minY);
                                if (rect.IntersectsWith(rectReal))
                                {

                                    // c runs from 0 to 9, drawing one vertical and one horizontal
                                    // line per unit inside the cell. The 10-unit lines are drawn
                                    // again by the loops below.
                                    for (double c = 0; c < wid; c++)
                                    {
                                        pos = GridToScreen(renderer, gx + c, gy);
                                        posB = GridToScreen(renderer, gx + c, gy + wid);
                                        g.DrawLine(gridPen, pos, posB);

                                        pos = GridToScreen(renderer, gx, gy + c);
                                        posB = GridToScreen(renderer, gx + wid, gy + c);
                                        g.DrawLine(gridPen, pos, posB);
                                    }
                                }
                            }
                        }
                    }
                    int cnt = 0;
                    // Draws lines every 10 units across the full Y extent. In fine-mesh mode,
                    // interior lines get width 2 to stand out from the unit mesh, and the two
                    // borders fall to the else branch. Otherwise only lines whose truncated value
                    // is a multiple of 50 are widened: gx = -150 gives -150 % 50 = 0 (thick),
                    // while -140 gives -40 (thin). Setting width 0 afterwards returns the pen to
                    // GDI+'s one-pixel line.
                    for (double gx = -RangeX; gx <= RangeX; gx += wid, cnt++)
                    {
                        if (isLevelMesh && Math.Abs(gx) < RangeX)
                        {
                            gridPen.Width = 2;
                            pos = GridToScreen(renderer, gx, -RangeY);
                            posB = GridToScreen(renderer, gx, RangeY);
                            g.DrawLine(gridPen, pos, posB);
                            gridPen.Width = 0;
                        }
                        else
                        {
                            pos = GridToScreen(renderer, gx, -RangeY);
                            posB = GridToScreen(renderer, gx, RangeY);
                            if ((long)gx % 50 == 0) gridPen.Width = 2;
                            g.DrawLine(gridPen, pos, posB);
                            gridPen.Width = 0;
                        }
                        // X labels sit 3 grid units below the X axis, centred on each line.
                        if (labelFnt != null)
                        {
                            posB = GridToScreen(renderer, gx, -ditsR);
                            DrawGridLabel(renderer, g, posB, gx, labelFnt);
                        }
                    }
                    cnt = 0;
                    // Uses the same scheme for the horizontal lines, with labels at grid x = -4,
                    // left of the Y axis.
                    for (double gy = -RangeY; gy <= RangeY; gy += wid, cnt++)
                    {
                        if (isLevelMesh && Math.Abs(gy) < RangeY)
                        {
                            gridPen.Width = 2;
                            pos = GridToScreen(renderer, -RangeX, gy);
                            posB = GridToScreen(renderer, RangeX, gy);
                            g.DrawLine(gridPen, pos, posB);
                            gridPen.Width = 0;
                        }
                        else
                        {
                            pos = GridToScreen(renderer, -RangeX, gy);
                            posB = GridToScreen(renderer, RangeX, gy);
                            if ((long)gy % 50 == 0) gridPen.Width = 2;
                            g.DrawLine(gridPen, pos, posB);
                            gridPen.Width = 0;
                        }
                        if (labelFnt != null)
                        {
                            posB = GridToScreen(renderer, -ditsR - 1, gy);
                            DrawGridLabel(renderer, g, posB, gy, labelFnt);
                        }
                    }

                    // The same pen is reused, now solid and wider, for the two axes drawn over the
                    // grid.
                    gridPen.Color = Selected ? SelectedColor : Color.DimGray;
                    gridPen.Width = 2;
                    gridPen.DashStyle = DashStyle.Solid;

                    //Y軸
                    pos = GridToScreen(renderer, 0, -RangeY);
                    posB = GridToScreen(renderer, 0, RangeY);
                    g.DrawLine(gridPen, pos, posB);
                    //X軸
                    pos = GridToScreen(renderer, -RangeX, 0);
                    posB = GridToScreen(renderer, RangeX, 0);
                    g.DrawLine(gridPen, pos, posB);

                    //始点
                    int cross = 8;
                    // Handles are 8-pixel squares centred on the origin, the direction end
                    // (RangeX, 0) and the range corner (RangeX, RangeY). Their rectangles are
                    // stored on every draw but filled only when the marker is selected.
                    pos = GridToScreen(renderer, 0, 0);
                    m_orgCtrlRect = new Rectangle(pos.X - cross / 2, pos.Y - cross / 2, cross, cross);
                    if (Selected) g.FillEllipse(SelectedBrush, m_orgCtrlRect);
                    //方向
                    posB = GridToScreen(renderer, RangeX, 0);
                    m_dirCtrlRect = new Rectangle(posB.X - cross / 2, posB.Y - cross / 2, cross, cross);
                    if (Selected) g.FillEllipse(SelectedBrush, m_dirCtrlRect);
                    //範囲
                    posB = GridToScreen(renderer, RangeX, RangeY);
                    m_rngCtrlRect = new Rectangle(posB.X - cross / 2, posB.Y - cross / 2, cross, cross);
                    if (Selected) g.FillEllipse(SelectedBrush, m_rngCtrlRect);
                    gridPen.Dispose();

                    if (labelFnt != null)
                        labelFnt.Dispose();

                    string stTitle;
                    // An empty FileName skips the title. When FileName names an existing file, it
                    // is shortened to the name without extension; otherwise it is shown as stored.
                    if (FileName != "")
                    {
                        stTitle = FileName;
                        if (File.Exists(FileName))
                            stTitle = Path.GetFileNameWithoutExtension(FileName);
                        ditsR = 20;
                        posB = GridToScreen(renderer, 0, ditsR);
                        // pos still holds the origin's screen point from the handle step, so pix
                        // is the screen length of 20 grid units. That length becomes the title
                        // font size, and under 3 pixels the title is skipped.
                        pix = LanvinexMath.Distance(pos.X, pos.Y, posB.X, posB.Y);
                        labelFnt = pix < 3 ? null : new Font("メイリオ", (float)pix, FontStyle.Bold | FontStyle.Italic);
                        if (labelFnt != null)
                        {
                            SizeF size = g.MeasureString(stTitle, labelFnt);
                            // The text height is turned back into grid units (pix pixels per 20
                            // units), and 0.8 of it is added above RangeY. For example, with pix
                            // 10 and a measured height of 14, the anchor is at RangeY + 0.8 * 14 /
                            // 10 * 20 = RangeY + 22.4.
                            Point opt = GridToScreen(renderer, 0, RangeY + 0.8 * (double)size.Height / pix * ditsR);
                            posB = GridToScreen(renderer, RangeX, 0);
                            // The rotation is the screen angle from the origin to the X-axis end,
                            // brought into 0..360 degrees, so the title runs parallel to the
                            // grid's X axis.
                            double dir = LanvinexMath.ToDegree(Math.Atan2(posB.Y - pos.Y, posB.X - pos.X));
                            if (dir < 0)
                                dir += 360;

                            // Save and Restore keep the translate and rotate limited to this one
                            // string.
                            GraphicsState m = g.Save();
                            g.TranslateTransform(opt.X, opt.Y);
                            g.RotateTransform((float)dir);
                            g.DrawString(stTitle, labelFnt, Selected ? SelectedBrush : Brushes.DimGray, 0, 0);
                            g.Restore(m);
                            labelFnt.Dispose();
                        }
                    }

                    // The readout prints the ranges in metres and switches to kilometres above
                    // 1000. RangeX 1500 gives "1.5[km]", while exactly 1000 stays "1000[m]".
                    if (isRubberDraw)
                    {
                        labelFnt = new Font("メイリオ", 9, FontStyle.Italic);
                        string strX = Math.Abs(RangeX) <= 1000 ? RangeX.ToString() + "[m]" : (RangeX / 1000).ToString() + "[km]";
                        string strY = Math.Abs(RangeY) <= 1000 ? RangeY.ToString() + "[m]" : (RangeY / 1000).ToString() + "[km]";
                        stTitle = string.Format("({0}, {1})", strX, strY);
                        posB = GridToScreen(renderer, RangeX, RangeY);
                        g.DrawString(stTitle, labelFnt, Selected ? SelectedBrush : Brushes.DimGray, posB);
                        labelFnt.Dispose();

                    }

                    // Owned grids are drawn after the axis so they appear on top.
                    if (!isRubberDraw)
                    {
                        foreach (GridMarker grid in Grids)
                        {
                            grid.Draw(renderer, g);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns false for a missing file or one with no Axis element; otherwise only the first
        /// Axis element is read.
        /// </summary>
        public bool Load(string filename)
        {
            if (!File.Exists(filename))
                return false;
            XmlDocument doc = new XmlDocument();
            XmlTextReader rd = new XmlTextReader(filename);
            // Clearing the resolver stops the reader from fetching external resources named in the
            // document.
            rd.XmlResolver = null;
            doc.Load(rd);
            rd.Close();
            XmlNodeList nl = doc.GetElementsByTagName("Axis");
            if (nl.Count == 0)
                return false;
            XmlNode axis = nl[0];
            // FileName changes before the attributes are parsed. A missing attribute or an
            // unparsable number throws out of this method, with FileName already updated.
            FileName = filename;
            GeoTransrator trans = new GeoTransrator(GeoCoords.WGS84, GIS.SystemCoord);
            double lon = Convert.ToDouble(axis.Attributes["orgLon"].Value);
            double lat = Convert.ToDouble(axis.Attributes["orgLat"].Value);
            trans.Convert(ref lon, ref lat);
            X = lon;
            Y = lat;
            lon = Convert.ToDouble(axis.Attributes["dirLon"].Value);
            lat = Convert.ToDouble(axis.Attributes["dirLat"].Value);
            trans.Convert(ref lon, ref lat);
            DirX = lon;
            DirY = lat;
            RangeX = Convert.ToDouble(axis.Attributes["rangeX"].Value);
            RangeY = Convert.ToDouble(axis.Attributes["rangeY"].Value);
            // Grids are appended to the existing list, which is not cleared first. Each Grid child
            // gets this axis as its parent, and only those whose own Load succeeds are kept.
            foreach (XmlNode mnl in axis.ChildNodes)
            {
                if (mnl.Name == "Grid")
                {
                    GridMarker grid = new GridMarker(this);
                    if (grid.Load(mnl))
                        Grids.Add(grid);
                }
            }
            return true;
        }
        /// <summary>
        /// Always asks for a path, presetting the dialog to the current name only if that file
        /// exists. Cancelling returns false and leaves FileName unchanged.
        /// </summary>
        public bool Save()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            if (File.Exists(FileName))
                dlg.FileName = FileName;
            dlg.Filter = "xmlファイル(*.xml)|*.xml";
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                dlg.Dispose();
                return false;
            }
            FileName=dlg.FileName;
            dlg.Dispose();

            //xmlとして保存
            GeoTransrator trans = new GeoTransrator(GIS.SystemCoord, GeoCoords.WGS84);
            double lon=0, lat=0, slon=0, slat=0;
            // Origin and direction are converted from system coordinates to WGS84 for the file,
            // while the ranges are written unchanged.
            trans.Convert(X, Y, ref lon, ref lat);
            trans.Convert(DirX, DirY, ref slon, ref slat);
            // A writing error is shown in a message box and returns false before the shapefile
            // export runs.
            try
            {
                XmlTextWriter wr = new XmlTextWriter(FileName, Encoding.UTF8);
                wr.Indentation = 4;
                wr.Formatting = Formatting.Indented;
                wr.WriteStartDocument();
                wr.WriteStartElement("Axis");
                wr.WriteAttributeString("orgLon", lon.ToString());
                wr.WriteAttributeString("orgLat", lat.ToString());
                wr.WriteAttributeString("dirLon", slon.ToString());
                wr.WriteAttributeString("dirLat", slat.ToString());
                wr.WriteAttributeString("rangeX", RangeX.ToString());
                wr.WriteAttributeString("rangeY", RangeY.ToString());
                foreach (GridMarker grid in Grids)
                {
                    grid.Save(wr);
                }
                wr.WriteEndElement();
                wr.WriteEndDocument();
                wr.Flush();
                wr.Close();
                // Redraws so the title shows the newly chosen file name.
                MapView.ActiveMapView.Redraw();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            //SHAPEファイルに保存
            SaveAsShape();

            return true;
        }
        /// <summary>
        /// Exports the grids to two shapefiles named from FileName, then writes a layer file and a
        /// search-tree index beside each. For example, survey.xml becomes survey.grid.shp for
        /// polylines and survey.gpnt.shp for points.
        /// </summary>
        private void SaveAsShape()
        {
            //SHAPEファイル(1.point 3.line)
            string line_filename = Path.ChangeExtension(FileName, ".grid.shp");
            ShapeFileWriter lineW = new ShapeFileWriter(line_filename);
            lineW.Header.ShapeType = ShapeTypes.Polyline;

            // The line file has one Label field. The point file's attribute schema is declared
            // below, and the values each GridMarker writes in SavePointAsShape follow it.
            lineW.DbfHeader.Fields.Add(new DbfField("Label", DbfFieldTypes.Character, 8, 0));

            string pnt_filename = Path.ChangeExtension(FileName, ".gpnt.shp");
            ShapeFileWriter pntW = new ShapeFileWriter(pnt_filename);
            pntW.Header.ShapeType = ShapeTypes.Point;

            pntW.DbfHeader.Fields.Add(new DbfField("No", DbfFieldTypes.Character, 8, 0));
            pntW.DbfHeader.Fields.Add(new DbfField("DateTime", DbfFieldTypes.Character, 20, 0));
            pntW.DbfHeader.Fields.Add(new DbfField("MapLat", DbfFieldTypes.Float, 15, 10));
            pntW.DbfHeader.Fields.Add(new DbfField("MapLon", DbfFieldTypes.Float, 15, 10));
            pntW.DbfHeader.Fields.Add(new DbfField("Pitch", DbfFieldTypes.Float, 8, 3));
            pntW.DbfHeader.Fields.Add(new DbfField("RealLat", DbfFieldTypes.Float, 15, 10));
            pntW.DbfHeader.Fields.Add(new DbfField("RealLon", DbfFieldTypes.Float, 15, 10));
            pntW.DbfHeader.Fields.Add(new DbfField("Name", DbfFieldTypes.Character, 16, 0));
            pntW.DbfHeader.Fields.Add(new DbfField("V1", DbfFieldTypes.Float, 6, 3));
            pntW.DbfHeader.Fields.Add(new DbfField("V2", DbfFieldTypes.Float, 6, 3));
            pntW.DbfHeader.Fields.Add(new DbfField("V3", DbfFieldTypes.Float, 6, 3));
            pntW.DbfHeader.Fields.Add(new DbfField("V4", DbfFieldTypes.Float, 6, 3));
            pntW.DbfHeader.Fields.Add(new DbfField("V5", DbfFieldTypes.Float, 6, 3));
            pntW.DbfHeader.Fields.Add(new DbfField("Rinsou", DbfFieldTypes.Character, 24, 0));
            pntW.DbfHeader.Fields.Add(new DbfField("Memo", DbfFieldTypes.Character, 255, 0));

            // One transform to WGS84 is shared by all grids, so both files are in WGS84, matching
            // the MapCoord set on their layer files below.
            GeoTransrator trans = new GeoTransrator(GIS.SystemCoord, GeoCoords.WGS84);
            foreach (GridMarker grid in Grids)
            {
                grid.SaveGridAsShape(lineW, trans);
                grid.SavePointAsShape(pntW, trans);
            }

            // Both writers are closed here because the files are reopened below for indexing.
            lineW.Close();
            pntW.Close();

            //gmiファイルを生成する
            MapView mapView = MapView.ActiveMapView;
            GmiFile layer;
            layer = new GmiFile(line_filename);
            layer.MapName = Path.GetFileNameWithoutExtension(line_filename);
            layer.MapCoord = GeoCoords.WGS84;
            layer.HomeView = new ViewArea();
            layer.HomeView.X = mapView.ViewArea.X;
            layer.HomeView.Y = mapView.ViewArea.Y;
            layer.HomeView.Scale = mapView.ViewArea.Scale;
            layer.Legend = new GeoLegend(GeoObjTypes.Line);
            layer.Legend.PenColor = Color.DimGray;
            layer.Save(line_filename);
            layer = new GmiFile(pnt_filename);
            layer.MapName = Path.GetFileNameWithoutExtension(pnt_filename);
            layer.MapCoord = GeoCoords.WGS84;
            layer.HomeView = new ViewArea();
            layer.HomeView.X = mapView.ViewArea.X;
            layer.HomeView.Y = mapView.ViewArea.Y;
            layer.HomeView.Scale = mapView.ViewArea.Scale;
            layer.Legend = new GeoLegend(GeoObjTypes.Point);
            layer.Legend.PointColor = Color.Blue;
            layer.Legend.PointSize = 6;
            layer.Save(pnt_filename);

            //trxファイルを生成する
            ShapeFileReader reader;
            // Each finished shapefile is read back to build a search tree, which is saved next to
            // it with .trx appended to the .shp name.
            reader = new ShapeFileReader(line_filename);
            GeoBDSearch tree = reader.CreateBDTree();
            tree.Save(line_filename + ".trx");
            reader.Close();
            reader = new ShapeFileReader(pnt_filename);
            tree = reader.CreateBDTree();
            tree.Save(pnt_filename + ".trx");
            reader.Close();
        }
    }
}
