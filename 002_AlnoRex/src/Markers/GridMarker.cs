// 選択したメッシュを矩形で塗りつぶして表示するマーカー。
namespace AlnoRex.Markers
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Drawing.Printing;
    using AlnoRex;
    using AlnoRex.DataConvert;
    using AlnoRex.DataConvert.Grid;
    using AlnoRex.DataConvert.Shape;
    using AlnoRex.Coordinate;

    public class GridMarker : GeoMarker
    {
        /// <summary>
        /// Selected meshes keyed by mesh code. Draw and Save cast each key to int, so any other key
        /// type throws. Save writes each value's text as the Rank attribute, or an empty string for
        /// null.
        /// </summary>
        public Hashtable MeshIDs = new Hashtable();

        /// <summary>
        /// A Transparent border means no outline is drawn, and a Transparent brush colour means no
        /// fill.
        /// </summary>
        public Color BorderColor = Color.Transparent;
        public Color BrushColor = Color.Salmon;
        /// <summary>
        /// Fill opacity from 0 to 1, scaled to an alpha of (int)(255 * BrushAlpha), so 0.2 gives
        /// 51. At 1.0 or above the colour is used as it is. A negative value gives an alpha that
        /// Color.FromArgb rejects.
        /// </summary>
        public double BrushAlpha = 0.2;

        // 背景メッシュ格子の表示
        public bool BackGridVisible = false;
        /// <summary>
        /// Draws each background cell's mesh code, and has an effect only while BackGridVisible is
        /// true.
        /// </summary>
        public bool BackGridNoVisible = false;

        public GridMarker() { }

        /// <summary>
        /// Always returns false, so clicks never select this marker.
        /// </summary>
        public override bool  HitTest(double x, double y)
        {
            return false;
        }

        /// <summary>
        /// メッシュ検索
        /// </summary>
        public int SearchMesh(int level, double x, double y)
        {
            return JpGrid.SearchMesh(level, x, y);
        }
        /// <summary>
        /// メッシュ検索
        /// </summary>
        public int SearchMesh(int level, double[] bounds, ArrayList list)
        {
            return JpGrid.SearchMesh(level, bounds, list);
        }

        public override void  Draw(MapRenderer renderer, Graphics g)
        {
            if (Visible && g != null && renderer != null){
                //背景メッシュ
                if (BackGridVisible)
                {
                    ArrayList list = new ArrayList();
                    // Lists the level 2 meshes that cover the view bounds, as returned by
                    // LanvinexMath.GetBounds, each as an int mesh code.
                    JpGrid.SearchMesh(2, LanvinexMath.GetBounds(4, renderer.GetViewBounds()), list);
                    double[] b = null;
                    Point sp;
                    Point ep;
                    Rectangle rect;
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Center;
                    foreach (int meshid in list)
                    {
                        b = JpGrid.GetMeshBounds(meshid);
                        // Corners (minX, maxY) and (maxX, minY) are paired so that width and
                        // height come out positive on a screen whose y axis points down.
                        sp = renderer.SystemToScreen(b[0], b[3]);
                        ep = renderer.SystemToScreen(b[2], b[1]);
                        rect = new Rectangle(sp.X, sp.Y, ep.X - sp.X, ep.Y - sp.Y);
                        // A cell under 3 pixels wide or high ends the whole background loop, not
                        // just that cell, so no further grid lines or labels are drawn.
                        if (rect.Width < 3 || rect.Height < 3)
                        {
                            break;
                        }
                        g.DrawRectangle(System.Drawing.Pens.Gray, rect);
                        //メッシュ番号
                        if (BackGridNoVisible)
                        {
                            String text = meshid.ToString();
                            Single width = g.MeasureString(text, renderer.Font).Width;
                            // The label is drawn centred only if its measured width fits inside
                            // the cell; otherwise the cell stays unlabelled.
                            if (width < rect.Width)
                            {
                                g.DrawString(meshid.ToString(), renderer.Font, Brushes.Black, (RectangleF)rect, format);
                            }
                        }
                    }
                    format.Dispose();
                    list.Clear();
                }

                Pen pen = null;
                // Pen and brush are built once per Draw call from the current settings and
                // disposed at the end, so colour changes take effect on the next repaint.
                if (BorderColor != Color.Transparent)
                    pen = new System.Drawing.Pen(BorderColor);
                SolidBrush brush = null;
                if (BrushColor != Color.Transparent)
                    brush = new SolidBrush(BrushAlpha >= 1.0 ? BrushColor : Color.FromArgb((int)(255 * BrushAlpha), BrushColor));
                double[] bounds = null;
                Point sp1;
                Point ep1;
                Rectangle rect1;
                IDictionaryEnumerator i = MeshIDs.GetEnumerator();
                while (i.MoveNext())
                {
                    // Meshes whose code yields no bounds are skipped. Every other mesh is filled
                    // first and then outlined, so the border stays visible over the fill.
                    bounds = JpGrid.GetMeshBounds((int)i.Key);
                    if (bounds == null)
                        continue;

                    sp1 = renderer.SystemToScreen(bounds[0], bounds[3]);
                    ep1 = renderer.SystemToScreen(bounds[2], bounds[1]);
                    rect1 = new Rectangle(sp1.X, sp1.Y, ep1.X - sp1.X, ep1.Y - sp1.Y);
                    if (brush != null) g.FillRectangle(brush, rect1);
                    if (pen != null) g.DrawRectangle(pen, rect1);
                }
                if (brush != null) brush.Dispose();
                if (pen != null) pen.Dispose();
            }
        }
        
        #region 関数
        //選択メッシュの保存
        public virtual void Save(String shpfile)
        {
            // An empty selection returns before any file is created.
            if (MeshIDs.Count == 0)
                return;
            ShapeFileWriter file = new ShapeFileWriter(shpfile);
            file.Header.ShapeType = ShapeTypes.Polygon;
            // Two 10-character text fields. Each polygon's attributes are added in the same order:
            // mesh code, then rank.
            file.DbfHeader.Fields.Add(new DbfField("Mesh", DbfFieldTypes.Character, 10, 0));
            file.DbfHeader.Fields.Add(new DbfField("Rank", DbfFieldTypes.Character, 10, 0));
            // Mesh bounds are in the system coordinate system and are converted to WorldJGD2000
            // before writing.
            GeoTransrator transe = new GeoTransrator(GIS.SystemCoord, GeoCoords.WorldJGD2000);
            double[] bounds;
            double[] xyPoints;
            ShpPolygon ent;
            IDictionaryEnumerator i;
            for (i = MeshIDs.GetEnumerator(); i.MoveNext(); )
            {
                bounds = JpGrid.GetMeshBounds((int)i.Key);

                if (bounds == null)
                    continue;
                // Five points close the ring by repeating the first: (minX,minY), (minX,maxY),
                // (maxX,maxY), (maxX,minY), (minX,minY). This runs clockwise when y points up, the
                // order shapefiles use for outer rings.
                xyPoints = new double[2 * 5];
                xyPoints[0] = bounds[0];
                xyPoints[1] = bounds[1];
                xyPoints[2] = bounds[0];
                xyPoints[3] = bounds[3];
                xyPoints[4] = bounds[2];
                xyPoints[5] = bounds[3];
                xyPoints[6] = bounds[2];
                xyPoints[7] = bounds[1];
                xyPoints[8] = bounds[0];
                xyPoints[9] = bounds[1];
                transe.Convert(xyPoints.Length / 2, xyPoints);
                ent = new ShpPolygon();
                ent.AddPoints(xyPoints.Length / 2, xyPoints);
                ent.Attrs.Add(((int)i.Key).ToString());//メッシュコード
                if (i.Value == null)
                    ent.Attrs.Add("");
                else
                    ent.Attrs.Add(i.Value.ToString());
                file.WriteEntity(ent);
            }
            file.Close();
            file = null;
        }
        #endregion
    }
}
