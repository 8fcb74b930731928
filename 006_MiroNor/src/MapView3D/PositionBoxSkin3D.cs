/*
 * Overlay box for the 3D ground view that shows the camera's longitude, latitude and altitude in a
 * coordinate system the user can pick. Every DrawSkin call converts the camera's world position to
 * degrees with VirtualEarth and scales them to arc seconds. It then transforms them from the
 * system coordinate system into m_coord, lays out four text lines, paints them into a bitmap and
 * hands that bitmap to SkinItem3D as a texture. Clicking opens a menu built once from the usable
 * coordinate systems, and picking an entry replaces m_coord and its transformer for the next draw.
 */
using System;
using System.Text;
using AlnoRex;
using MiroNor.MapView3D;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Windows.Forms;
using AlnoRex.Coordinate;

namespace MiroNor.MapView3D
{
    /// <summary>
    /// マップ座標のスキン
    /// 画面の地図を移動することで変更される座標を表示する
    /// </summary>
    public class PositionBoxSkin3D : SkinItem3D
    {
        #region 定数

        /// <summary>
        /// GPSのサンプル値はなし
        /// </summary>
        private double GpsHeight = 0;

        #endregion

        #region Constructors

        private ContextMenu m_menu = null;
        /// <summary>
        /// Coordinate system shown in the box. Japanese installs keep this default, the constructor
        /// switches others to WGS84, and the menu replaces it later.
        /// </summary>
        private GeoCoord m_coord = GeoCoords.WorldJGD2000;
        /// <summary>
        /// Built lazily in DrawSkin and rebuilt on each menu choice, so it always converts from the
        /// system coordinate system into the current m_coord.
        /// </summary>
        private GeoTransrator m_trans = null;
        
        public PositionBoxSkin3D()
        {
            if (!GIS.IsLangJp)
            {
                m_coord = GeoCoords.WGS84;
            }
        }

        #endregion

        #region メソッド

        #region 共通メソッド
        /// <summary>
        /// 画面スキンオブジェクトが破棄する際のメソッド
        /// </summary>
        public override void Dispose()
        {
            if(m_menu != null)
                m_menu.Dispose();
        }

        /// <summary>
        /// 画面のリサイズイベント処理
        /// </summary>
        public override void OnViewResize()
        {
        }

        /// <summary>
        /// 画面表示スキン処理
        /// </summary>
        public override void DrawSkin(SpriteBatch sb)
        {
            if (!this.Visible)
                return;

            GroundView v = GroundView.ActiveView;
            double lonTemp = 0d, latTemp = 0d, heightTemp = 0;
            VirtualEarth.WorldToLatLon(v.CameraPosition, ref lonTemp, ref latTemp, ref heightTemp);
            // The transformer is fed arc seconds, so degrees are scaled by 3600; for example 35.5
            // degrees becomes 127800.
            lonTemp = lonTemp * 3600;
            latTemp = latTemp * 3600;

            if (m_trans == null) m_trans = new GeoTransrator(GIS.SystemCoord, m_coord);
            double lon = 0, lat = 0;
            m_trans.Convert(lonTemp, latTemp, ref lon, ref lat);

            bool lang = GIS.IsLangJp;
            // The first entry is used as the longitude line and the second as the latitude line.
            string[] posStr = m_coord.ToPositionString(lang, lon, lat);
            string lonStr = posStr[0];
            string latStr = posStr[1];
            string heigthStr = lang ? string.Format("標高:{0:F1}m", heightTemp) : string.Format("altitude:{0:F1}m", heightTemp);

            // A temporary Graphics from the map view is used only to measure the four lines, and
            // it is disposed before painting starts.
            System.Drawing.Graphics g = AlnoRex.MapView.ActiveMapView.CreateGraphics();
            System.Drawing.Font font = AlnoRex.MapView.ActiveMapView.Font;
            System.Drawing.SizeF s = g.MeasureString(m_coord.ToDisplayString(lang), v.Font);
            s.Width = System.Math.Max(s.Width, g.MeasureString(lonStr, font).Width);
            s.Width = System.Math.Max(s.Width, g.MeasureString(latStr, font).Width);
            s.Width = System.Math.Max(s.Width, g.MeasureString(heigthStr, font).Width);
            g.Dispose();
            // Each row is the text height plus the margin, truncated. With margin 4 and a measured
            // size of 100.2 x 12.3, a row is 16 pixels, the box is 108 wide and 8 + 4 x 16 = 72
            // tall, and rows start at y = 4, 20, 36 and 52.
            int margin = 4;
            int height = (int)(s.Height + 0.5 + margin);
            int width =  2 * margin + (int)(s.Width +0.5);
            this.Bounds = new Rectangle(margin, margin, width, 2 * margin + height * 4);

            System.Drawing.Bitmap img = new System.Drawing.Bitmap(this.Bounds.Width, this.Bounds.Height);
            g = System.Drawing.Graphics.FromImage(img);
            // The bitmap starts transparent, so only the outlined text covers the 3D scene.
            g.FillRectangle(System.Drawing.Brushes.Transparent, 0, 0, img.Width, img.Height);

            System.Drawing.Color crForeColor = System.Drawing.Color.White;
            System.Drawing.Color clEdgeColor = System.Drawing.Color.Black;
            this.DrawEdgeText(g, crForeColor, clEdgeColor, font, m_coord.ToDisplayString(lang), margin, margin);
            this.DrawEdgeText(g, crForeColor, clEdgeColor, font, lonStr, margin, margin + height);
            this.DrawEdgeText(g, crForeColor, clEdgeColor, font, latStr, margin, margin + height * 2);
            this.DrawEdgeText(g, crForeColor, clEdgeColor, font, heigthStr, margin, margin + height * 3);
            g.Dispose();
            // SetTexture encodes the bitmap into a new texture and releases the previous one, so
            // the bitmap can be disposed straight after.
            this.SetTexture(img);
            img.Dispose();
            base.DrawSkin(sb);
        }

        /// <summary>
        /// マウスによる画面クリック時のイベント処理
        /// </summary>
        /// <param name="e">画面クリック時のイベントデータ</param>
        public override void OnMouseDown(MouseEventArgs e)
        {
            // The menu is built on the first click only. It has one item per usable coordinate
            // system, plus a submenu of zones for systems that have zones. Every item is tagged
            // with its GeoCoord and shares one click handler.
            if (m_menu == null)
            {
                bool isLangJp = GIS.IsLangJp;
                m_menu = new ContextMenu();
                GeoCoord[] coords = GeoCoord.EnumUsableCoords();
                foreach (GeoCoord coord in coords)
                {
                    MenuItem subItemKind = new MenuItem();
                    subItemKind.Text = coord.ToDisplayString(isLangJp);
                    subItemKind.Click += positionMenuItem_Click;
                    subItemKind.Tag = coord;
                    if (coord.HaveZones)
                    {
                        GeoCoord[] zones = GeoCoord.EnumCoordZones(coord.Coord);
                        foreach (GeoCoord zone in zones)
                        {
                            MenuItem subItemZone = new MenuItem();
                            subItemZone.Text = zone.ToDisplayString(isLangJp);
                            subItemZone.Click += positionMenuItem_Click;
                            subItemZone.Tag = zone;
                            subItemKind.MenuItems.Add(subItemZone);
                        }

                    }
                    m_menu.MenuItems.Add(subItemKind);
                }
            }
            // Opened at the click point in GroundView.ActiveView's client coordinates.
            m_menu.Show(GroundView.ActiveView, e.Location);
        }

        /// <summary>
        /// メニュー処理部分
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void positionMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is MenuItem)
            {
                // Swapping the coordinate system and rebuilding the transformer together keeps
                // m_trans matched to m_coord for the next DrawSkin.
                m_coord = (GeoCoord)((MenuItem)sender).Tag;
                m_trans = new GeoTransrator(GIS.SystemCoord, m_coord);
            }
        }

        #endregion //common
        #endregion //Methods

    }
}
