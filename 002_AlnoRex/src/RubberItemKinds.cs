/*
 * Supplies the concrete rubber-band shapes drawn while the user points or drags on a map view.
 * They are a point, a line, rectangle or circle from an anchor to the cursor, a fixed segment, a
 * dragged group outline and a dragged edit point. Each one draws only while Enable is set, maps
 * system coordinates with the view's SystemToScreen, and uses the inherited anchor X, Y and Color.
 * Every DrawRubber call creates its own pen or brush and disposes it before returning.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace AlnoRex
{
    /// <summary>
    /// ポイントゴムバンド
    /// </summary>
    public class PointRubberItem : RubberItem
    {
        public PointRubberItem() : base() { }

        /// <summary>
        /// ゴムバンドを描く
        /// </summary>
        public override void DrawRubber(MapView view, Graphics g, Point cursorPos)
        {
            if(Enable){
                // A 6-pixel square centred on the anchor. size / 2 is 3 in integer division, so
                // the square spans p.X-3 to p.X+3.
                int size = 6;
                SolidBrush b = new SolidBrush(Color);
                Point p = view.SystemToScreen(X, Y);
                g.FillRectangle(b, p.X - size / 2, p.Y - size / 2, size, size); 
                b.Dispose();
            }
        }
    }

    /// <summary>
    /// ラインゴムバンド
    /// </summary>
    public class LineRubberItem : RubberItem
    {
        public LineRubberItem() : base() { }

        /// <summary>
        /// ゴムバンドを描く
        /// </summary>
        public override void DrawRubber(MapView view, Graphics g, Point cursorPos)
        {
            if(Enable){
                Pen p = new Pen(Color, 1.0f);
                p.DashStyle = DashStyle.Dash;
                Point sp = view.SystemToScreen(X, Y);
                // Dashed line from the anchor's screen position to the cursor, redrawn on each
                // call as the cursor moves.
                g.DrawLine(p, sp, cursorPos);
                p.Dispose();
            }
        }
    }

    /// <summary>
    /// 一方が固定したラインゴムバンド
    /// </summary>
    public class FixedLineRubberItem : RubberItem
    {
        /// <summary>
        /// End points of the fixed segment, taken as Japan19J coordinates and converted on every
        /// draw.
        /// </summary>
        public double XS = 0;
        public double YS = 0;
        public double XE = 0;
        public double YE = 0;
        public FixedLineRubberItem() : base() { }
        public FixedLineRubberItem(double xs, double ys, double xe, double ye) : base()
        { 
            XS = xs;
            YS = ys;
            XE = xe;
            YE = ye;
        }

        /// <summary>
        /// ゴムバンドを描く
        /// </summary>
        public override void DrawRubber(MapView view, Graphics g, Point cursorPos)
        {
            if (Enable)
            {
                PointF sp = view.ScreenToSystem(cursorPos.X, cursorPos.Y);
                // The transformer is built from Japan19J, the cursor's system position and
                // GIS.SystemCoord, so the segment's screen position is recomputed from wherever
                // the cursor is. x and y are reused for both end points, each read right after its
                // own conversion.
                AlnoRex.Coordinate.GeoTransrator t = new Coordinate.GeoTransrator(AlnoRex.Coordinate.GeoCoords.Japan19J, sp.X, sp.Y, GIS.SystemCoord);
                double x = 0, y = 0;
                t.Convert(XS, YS, ref x, ref y);
                PointF fp0 = view.SystemToScreen(x, y);
                t.Convert(XE, YE, ref x, ref y);
                PointF fp1 = view.SystemToScreen(x, y);
                Pen p = new Pen(Color, 1.0f);
                p.DashStyle = DashStyle.Dash;
                g.DrawLine(p, fp0, fp1);
                p.Dispose();
            }
        }
    }

    /// <summary>
    /// 矩形ゴムバンド
    /// </summary>
    public class RectangleRubberItem : RubberItem
    {
        public RectangleRubberItem() : base() { }

        /// <summary>
        /// ゴムバンドを描く
        /// </summary>
        public override void DrawRubber(MapView view, Graphics g, Point cursorPos)
        {
            if (Enable)
            {
                Pen p = new Pen(Color, 1.0f);
                p.DashStyle = DashStyle.Dash;
                Point sp = view.SystemToScreen(X, Y);
                // The corners are normalised, so the cursor may sit on any side of the anchor.
                g.DrawRectangle(p, Math.Min(sp.X, cursorPos.X), Math.Min(sp.Y, cursorPos.Y), Math.Abs(cursorPos.X - sp.X), Math.Abs(cursorPos.Y - sp.Y));
                p.Dispose();
            }
        }
    }

    /// <summary>
    /// 円ゴムバンド
    /// </summary>
    public class CircleRubberItem : RubberItem
    {
        public CircleRubberItem() : base() { }

        /// <summary>
        /// ゴムバンドを描く
        /// </summary>
        public override void DrawRubber(MapView view, Graphics g, Point cursorPos)
        {
            if (Enable)
            {
                Pen p = new Pen(Color, 1.0f);
                p.DashStyle = DashStyle.Dash;
                Point sp = view.SystemToScreen(X, Y);
                double dx = cursorPos.X - sp.X;
                double dy = cursorPos.Y - sp.Y;
                // Radius is the pixel distance from anchor to cursor. Anchor (100,100) and cursor
                // (103,104) give r = 5 and a bounding box at (95,95) sized 10 by 10.
                double r = Math.Sqrt(dx * dx + dy * dy);
                g.DrawEllipse(p, (Single)(sp.X - r), (Single)(sp.Y - r), (Single)(r * 2), (Single)(r * 2));
                p.Dispose();
            }
        }
    }

    /// <summary>
    /// オブジェクト集合領域ゴムバンド
    /// </summary>
    public class EntitiesRectangleRubberItem : RubberItem
    {
        /// <summary>
        /// Two opposite corners in system coordinates (x1, y1, x2, y2), in any order, because the
        /// screen rectangle is normalised with Min and Abs.
        /// </summary>
        public double[] Bounds = new double[4];
        /// <summary>
        /// When false, the outline is offset by the cursor's distance from the anchor X, Y, so it
        /// follows a drag.
        /// </summary>
        public bool IsFix = true;
        public EntitiesRectangleRubberItem() : base() { }

        /// <summary>
        /// ゴムバンドを描く
        /// </summary>
        public override void DrawRubber(MapView view, Graphics g, Point cursorPos)
        {
            if (Enable)
            {
                Pen p = new Pen(Color, 1.0f);
                p.DashStyle = DashStyle.Dot;
                Point sp = view.SystemToScreen(Bounds[0], Bounds[1]);
                Point ep = view.SystemToScreen(Bounds[2], Bounds[3]);
                Rectangle r = new Rectangle(Math.Min(sp.X, ep.X), Math.Min(sp.Y, ep.Y), Math.Abs(sp.X - ep.X), Math.Abs(sp.Y - ep.Y));
                if (IsFix)
                {
                    g.DrawRectangle(p, r);
                }
                else
                {
                    Point v = view.SystemToScreen(X, Y);
                    // The shift is cursor minus anchor on screen. Anchor at (50,50), cursor at
                    // (60,55) and r.X 20 put the rectangle's left edge at 30.
                    g.DrawRectangle(p, cursorPos.X + r.X - v.X, cursorPos.Y + r.Y - v.Y, r.Width, r.Height);
                }
                p.Dispose();
            }
        }
    }

    /// <summary>
    /// ポイント更改ゴムバンド
    /// </summary>
    public class EditPointRubberItem : RubberItem
    {
        public bool IsFix = true;
        public GeoObjID ObjID = null;
        public int PartsIndex = -1;
        public int PointIndex = -1;
        /// <summary>
        /// X0, Y0 are the grab position and X, Y the point being edited. XS/YS and XE/YE are
        /// neighbouring points, joined to it by dotted lines when IsSP or IsEP is set.
        /// </summary>
        public double X0 = 0;
        public double Y0 = 0;
        public bool IsSP = false;
        public bool IsEP = false;
        public double XS = 0;
        public double YS = 0;
        public double XE = 0;
        public double YE = 0;
        public EditPointRubberItem() : base() { }

        /// <summary>
        /// ゴムバンドを描く
        /// </summary>
        public override void DrawRubber(MapView view, Graphics g, Point cursorPos)
        {
            if (Enable)
            {
                int size = 6;
                SolidBrush b = new SolidBrush(Color);
                Point p = view.SystemToScreen(X, Y);
                if (IsFix)
                {
                    // At rest, the point is drawn as a filled 6-pixel circle at X, Y.
                    g.FillEllipse(b, p.X - size / 2, p.Y - size / 2, size, size); 
                }
                else
                {
                    Point v = view.SystemToScreen(X0, Y0);
                    // The point moves by cursor minus grab position: point (100,100), grab
                    // (98,102) and cursor (150,150) put it at (152,148).
                    v.X = cursorPos.X + p.X - v.X;
                    v.Y = cursorPos.Y + p.Y - v.Y;
                    // Neighbour lines are drawn before the dot, so the dot sits on top of them.
                    if (IsSP || IsEP)
                    {
                        Pen p1 = new Pen(Color, 1.0f);
                        p1.DashStyle = DashStyle.Dot;
                        if (IsSP)
                        {
                            Point sp = view.SystemToScreen(XS, YS);
                            g.DrawLine(p1, v, sp);
                        }
                        if (IsEP)
                        {
                            Point ep = view.SystemToScreen(XE, YE);
                            g.DrawLine(p1, v, ep);
                        }

                        p1.Dispose();
                    }

                    g.FillEllipse(b, v.X - size / 2, v.Y - size / 2, size, size); 
                }
                b.Dispose();
            }
        }
    }



}
