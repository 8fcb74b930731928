/*
 * Base class for overlay items that MapView draws over the map and feeds with mouse input. MapView
 * calls DrawSkin in list order on every paint, and gives a mouse-down to the first visible skin
 * whose Bounds contain the point. Moves and releases go to every visible skin with Captured set,
 * and OnViewResize runs after construction and on each resize. PositionBoxSkin is one such item:
 * it shows the view centre in a chosen coordinate system and offers a menu to change that system.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using AlnoRex.DataConvert.Shape;
using AlnoRex.Coordinate;

namespace AlnoRex
{
    /// <summary>
    /// マップのビュースキンの抽象クラス
    /// </summary>
    public abstract class SkinItem
    {
        /// <summary>
        /// スキンのボタンのディフォルトサイズ
        /// </summary>
        protected static int DefaultButtonSize = 48;
        /// <summary>
        /// スキンのディフォルトマージン
        /// </summary>
        protected static int DefaultMarginSize = 4;
        /// <summary>
        /// マウス移動時にスキル項目丈キャプチャし続ける場合にtrue
        /// </summary>
        public bool Captured = false;
        private MapView m_view = null;
        private bool m_visible = true;
        private Rectangle m_bounds = new Rectangle();
        public SkinItem(MapView view)
        {
            m_view = view;
            // DefaultButtonSize is static, so building any skin on a tablet raises the size to 80
            // for every skin, including ones built earlier.
            if (GIS.IsTabletPC) DefaultButtonSize = 80;

        }
        /// <summary>
        /// スキン項目がホストするMapViewオブジェクト
        /// </summary>
        public MapView View
        {
            get { return m_view; }
        }
        #region SkinItem properties
        /// <summary>
        /// 可視性
        /// </summary>
        public virtual bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; }
        }
        /// <summary>
        /// 描画領域
        /// </summary>
        public virtual Rectangle Bounds
        {
            get { return m_bounds; }
            set { m_bounds = value; }
        }
        #endregion SkinItem properties

        #region SkinItem method
        /// <summary>
        /// 内部で確保したリソースの開放
        /// </summary>
        public virtual void Dispose() { }
        /// <summary>
        /// 描画
        /// </summary>
        public virtual void DrawSkin(System.Drawing.Graphics g) { }
        /// <summary>
        /// マウスダウン時のスキンアクション
        /// </summary>
        public virtual void OnMouseDown(System.Windows.Forms.MouseEventArgs e) { }
        /// <summary>
        /// マウス移動時のスキンアクション
        /// </summary>
        public virtual void OnMouseMove(System.Windows.Forms.MouseEventArgs e) { }
        /// <summary>
        /// マウスアップ時のスキンアクション
        /// </summary>
        public virtual void OnMouseUp(System.Windows.Forms.MouseEventArgs e) { }
        public virtual void OnViewResize() { }
        /// <summary>
        /// 縁取りした文字列を描画する
        /// </summary>
        public static void DrawEdgeText(Graphics g, Color foreColor, Color edgeColor, Font font, string text, int x, int y)
        {
            // The edge colour is drawn at the four diagonal one-pixel offsets, then the same brush
            // is recoloured for the text itself, giving an outline that reads on any background.
            SolidBrush bru = new SolidBrush(edgeColor);
            g.DrawString(text, font, bru, x - 1, y - 1);
            g.DrawString(text, font, bru, x + 1, y - 1);
            g.DrawString(text, font, bru, x - 1, y + 1);
            g.DrawString(text, font, bru, x + 1, y + 1);
            bru.Color = foreColor;
            g.DrawString(text, font, bru, x, y);
            bru.Dispose();
        }
        #endregion SkinItem method
    }

    #region PositionBoxSkin
    /// <summary>
    /// マップビュースキン：現在位置のテキスト表示枠
    /// </summary>
    public class PositionBoxSkin : SkinItem {
        public bool GpsHeightVisible = false;
        public double GpsHeight = 0.0;
        private ContextMenuStrip m_positionMenu = null;
        /// <summary>
        /// This is the default for Japanese; the constructor switches to WGS84 for other languages.
        /// </summary>
        private GeoCoord m_positionCoord = GeoCoords.WorldJGD2000;
        private GeoTransrator m_positionTrans = null;
        public PositionBoxSkin(MapView view) :
            base(view)
        {
            if (!GIS.IsLangJp) { 
                m_positionCoord = GeoCoords.WGS84;
            }
        }
        public override void Dispose()
        {
            if (m_positionMenu != null) m_positionMenu.Dispose();
        }
        public override void OnViewResize()
        {
        }
        public override void DrawSkin(Graphics g)
        {
            // A hidden box draws nothing and keeps its last bounds.
            if (!Visible) return;

            MapView view = View;
            // The box shows the view centre, not the pointer position.
            double dispx = view.ViewArea.X;
            double dispy = view.ViewArea.Y;
            // The transformer is created on the first draw and replaced when the menu changes the
            // coordinate system.
            if (m_positionTrans == null) m_positionTrans = new GeoTransrator(GIS.SystemCoord, m_positionCoord);
            double px=0, py=0;
            m_positionTrans.Convert(dispx, dispy, ref px, ref py);
            bool jp = GIS.IsLangJp;
            string[] posret = m_positionCoord.ToPositionString(jp, px, py);
            string posstr1 = posret[0];
            string posstr2 = posret[1];

            string gpsHeightString = jp ? "GPS標高:" + GpsHeight.ToString("F1") + "m" : "GPS altitude:" + GpsHeight.ToString("F1") + "m";

            // h is the height of one line of the system name. The box is three lines tall (the
            // name and two position strings), four with GPS altitude, and as wide as the widest
            // string. Example: with h = 20 the box is 60 pixels high, or 80 with altitude.
            SizeF size = g.MeasureString(m_positionCoord.ToDisplayString(jp), view.Font);
            int h = (int)(size.Height + 0.5);
            size.Width = Math.Max(size.Width, g.MeasureString(posstr1, view.Font).Width);
            size.Width = Math.Max(size.Width, g.MeasureString(posstr2, view.Font).Width);
            size.Height = h * 3;
            if (GpsHeightVisible) {
                size.Width = Math.Max(size.Width, g.MeasureString(gpsHeightString, view.Font).Width);
                size.Height += h;
            }

            int margine = SkinItem.DefaultMarginSize;
            // Bounds is recomputed on every draw, so mouse hit tests use the size last painted.
            // Before the first paint it is empty and takes no clicks.
            Bounds = new Rectangle(margine, margine, (int)(size.Width + 0.5), (int)(size.Height + 0.5));

            SolidBrush blackbrush = new SolidBrush(Color.FromArgb(128, Color.Black));
            g.FillRectangle(blackbrush, Bounds);
            blackbrush.Dispose();

            g.DrawString(m_positionCoord.ToDisplayString(jp), view.Font, System.Drawing.Brushes.White,
                margine, margine);
            g.DrawString(posstr1, view.Font, System.Drawing.Brushes.White,
                margine, margine + h);
            g.DrawString(posstr2, view.Font, System.Drawing.Brushes.White,
                margine, margine + h * 2);
            if (GpsHeightVisible) g.DrawString(gpsHeightString, view.Font, System.Drawing.Brushes.White,
                margine, margine + h * 3);
        }
        public override void OnMouseDown(MouseEventArgs e)
        {
            // The menu is built once: one item for each usable system, with zone submenus for
            // systems that have zones. Each item's Tag holds its GeoCoord.
            if (m_positionMenu == null) {
                bool jp = GIS.IsLangJp;
                m_positionMenu = new ContextMenuStrip();
                GIS.ApplyCtrlFont(m_positionMenu);
                GeoCoord[] coords = GeoCoord.EnumUsableCoords();
                foreach (GeoCoord coord in coords) {
                    ToolStripMenuItem item = new ToolStripMenuItem();
                    item.Text = coord.ToDisplayString(jp);
                    item.Click += new EventHandler(positionMenuItem_Click);
                    item.Tag = coord;
                    if (coord.HaveZones) {
                        GeoCoord[] zones = GeoCoord.EnumCoordZones(coord.Coord);
                        foreach (GeoCoord zone in zones) {
                            ToolStripMenuItem item2 = new ToolStripMenuItem();
                            item2.Text = zone.ToDisplayString(jp);
                            item2.Click += new EventHandler(positionMenuItem_Click);
                            item2.Tag = zone;
                            item.DropDownItems.Add(item2);
                        }
                    }
                    m_positionMenu.Items.Add(item);
                }
            }
            // The menu opens just below the box.
            m_positionMenu.Show(View, new Point(Bounds.Left, Bounds.Bottom));
        }
        private void positionMenuItem_Click(object sender, EventArgs e) {
            if (sender is ToolStripMenuItem) {
                // The chosen system and a new transformer take effect at once. Refresh repaints
                // the control from the existing off-screen map image, so only the overlays change.
                m_positionCoord = (GeoCoord)((ToolStripMenuItem)sender).Tag;
                m_positionTrans = new GeoTransrator(GIS.SystemCoord, m_positionCoord);
                View.Refresh();
            }
        }
    }
    #endregion PositionBoxSkin
}
