/*
 * Models the header node of one map set in the map tree, which owns one MapSourceContentsNode for
 * its contents. The layout follows the contents node but with its own static sizes: a taller
 * 34-pixel row, plus "pin" and operation icons at the right edge. HitTest checks the left parts in
 * order, then the two right-edge icon zones. DrawNode paints without changing Bounds, and it looks
 * up the map's edit state through GIS.Maps by MapID.
 */
using System;
using System.Drawing;

namespace AlnoRex
{
    /// <summary>
    /// 地図情報ツリーマップセットデータ クラス
    /// </summary>
    public class MapSourceNode
    {
        // コンストラクタ
        public MapSourceNode()
        {
            // These statics are separate from MapSourceContentsNode's. On a tablet the height
            // becomes 51 and the icon 49.
            if (DefaultNodeHeight < 0)
            {
                // 高解像度用倍率
                float mag = 1.0f;
                if (GIS.IsTabletPC) mag = 1.5f;

                // サイズ再設定
                DefaultNodeHeight = (int)(34.0f * mag);
                ctCheckBoxSize = (int)(20.0f * mag);
                ctPinSize = (int)(16.0f * mag);
                ctIconSize = DefaultNodeHeight - 2;
                ctLegendSize = (int)(20.0f * mag);
                ctFontSize = 10.0f * mag;
            }
        }

        // 要素     
        public string Text = "";        // テキスト
        public int MapID = -1;          // マップID（ツリー生成用、コンテンツ非使用想定）
        public int LayerID = -1;        // レイヤーID（ツリー生成用、コンテンツ非使用想定）
        public bool Selected = false;   // ノード選択中か
        public bool ShowCheck = true;   // チェックボックス表示するか
        public bool ShowIcon = true;    // アイコン表示するか
        public bool ShowLegend = true;  // 凡例表示するか
        public bool Checked = false;    // チェックボックス状態
        public bool IsExpand = false;   // 折りたたみ状態
        public bool ShowPin = true;     // 「常にポップアップ」ピンアイコン表示するか
        public bool ShowOpe = false;    // 「操作メニュー表示ピン」アイコン表示するか
        public bool Pinned = false;     // 「常にポップアップ」ピン固定するか
        /// <summary>
        /// Each map set node creates its own contents node.
        /// </summary>
        public MapSourceContentsNode ContentsNode = new MapSourceContentsNode();   // コンテンツノード
       
        public enum HitPlaces
        {
            NotHit = 0,
            CheckBox = 1,
            NodeIcon = 2,
            NodeText = 3,
            NodeLegend = 4,
            NodePin = 5,
            NodeOpe = 6,
            ContentsArea = 10
        }

        // クライアント矩形
        public Rectangle Bounds = new Rectangle();

        // 要素のサイズ
        public static int DefaultNodeHeight = -1;       // ※初回のコンストラクタで設定される
        private static int ctCheckBoxSize = 16;
        private static int ctPinSize = 16;
        /// <summary>
        /// This initializer runs while DefaultNodeHeight is still -1, so the value starts at -3.
        /// The first constructor replaces it with DefaultNodeHeight - 2.
        /// </summary>
        private static int ctIconSize = DefaultNodeHeight - 2;
        private static int ctLegendSize = 16;
        private static float ctFontSize = 10.0f;

        /// <summary>
        /// マウス位置がノードのどこに当たるかを取得
        /// </summary>
        public HitPlaces HitTest(int x, int y)
        {
            if (this.Bounds.Contains(x, y))
            {
                // The top DefaultNodeHeight pixels of Bounds are the header; anything lower is the
                // contents area.
                if (y < this.Bounds.Top + DefaultNodeHeight)
                {
                    // ノードヘッダー部分
                    int pos = this.Bounds.X;
                    if (this.ShowCheck)
                    {
                        pos += ctCheckBoxSize + 2;
                        if (x < pos) return HitPlaces.CheckBox; // チェックボックス
                    }
                    if (this.ShowIcon)
                    {
                        pos += ctIconSize + 2;
                        if (x < pos) return HitPlaces.NodeIcon; // アイコン
                    }
                    if (this.ShowLegend)
                    {
                        pos += ctLegendSize + 2;
                        if (x < pos) return HitPlaces.NodeLegend; // 凡例
                    }
                    if (this.ShowPin)
                    {
                        // The pin zone is the rightmost ctPinSize+4 pixels of the top ctPinSize
                        // rows. It is checked after the left parts, so on a narrow node those left
                        // parts win.
                        if (x > this.Bounds.Right - ctPinSize - 4 &&
                            y < this.Bounds.Top + ctPinSize)
                            return HitPlaces.NodePin;   // ピンアイコン（上）
                    }
                    if (this.ShowOpe)
                    {
                        // The operation zone is the same right-edge strip in the bottom part of
                        // the header.
                        if (x > this.Bounds.Right - ctPinSize - 4 &&
                            y > this.Bounds.Top + DefaultNodeHeight - ctPinSize - 2)
                            return HitPlaces.NodeOpe;   // 操作メニューピンアイコン（下）
                    }
                    // Points between the left parts and the icon zones count as NodeText.
                    return HitPlaces.NodeText;          // テキスト
                }
                else
                {
                    // コンテンツエリア
                    return HitPlaces.ContentsArea;
                }
            }
            return HitPlaces.NotHit;
        }

        /// <summary>
        /// ノードの描画
        /// </summary>
        public void DrawNode(Graphics g, Bitmap icon, Bitmap legendImage)
        {
            Bitmap img = (this.Selected) ? 
                Properties.Resources.MapSourceNodeSelected : Properties.Resources.MapSourceNode;
            // The header always uses the full DefaultNodeHeight, whatever the value of
            // Bounds.Height.
            int nh = DefaultNodeHeight;
            Rectangle rect = new Rectangle(this.Bounds.X, this.Bounds.Y, this.Bounds.Width, nh);
            g.DrawImage(img, rect);
            img.Dispose();

            int dp = this.Bounds.X; // 表示位置

            // チェックボックス
            if (this.ShowCheck)
            {
                img = (this.Checked) ? 
                    Properties.Resources.MapSourceNodeCheckON : Properties.Resources.MapSourceNodeCheckOFF;
                rect.X = this.Bounds.X + 2;
                rect.Y = this.Bounds.Y + (nh - ctCheckBoxSize) / 2;
                rect.Width = ctCheckBoxSize;
                rect.Height = ctCheckBoxSize;
                g.DrawImage(img, rect);
                img.Dispose();
                // dp is set from Bounds.X here rather than accumulated, and the following parts
                // build on this value.
                dp = this.Bounds.X + 2 + ctCheckBoxSize;
            }

            // アイコン
            if (this.ShowIcon)
            {
                if (icon != null)
                {
                    rect.X = dp + 2;
                    rect.Y = this.Bounds.Y + (nh - ctIconSize) / 2;
                    rect.Width = ctIconSize;
                    rect.Height = ctIconSize;
                    g.DrawImage(icon, rect);
                }
                // Space is reserved even without an icon, matching HitTest.
                dp += ctIconSize + 2;
            }

            // 凡例
            if (this.ShowLegend)
            {
                if (legendImage != null)
                {
                    rect.X = dp + 2;
                    rect.Y = this.Bounds.Y + (nh - ctLegendSize) / 2;
                    rect.Width = ctLegendSize;
                    rect.Height = ctLegendSize;
                    g.DrawImage(legendImage, rect);
                }
                dp += ctLegendSize + 2;
            }

            // ノードの文字列
            if (this.Text.Length > 0)
            {
                FontStyle fs = (this.Selected) ? FontStyle.Bold : 0;
                string s = this.Text;
                // The map is looked up by MapID. Unsaved edits add an asterisk and bold text, so
                // "道路" is shown as bold "道路*".
                if (GIS.Maps.GetByMapID(this.MapID).MapState.IsEdited)
                {
                    s += "*";
                    fs |= FontStyle.Bold;
                }
                Font font = new Font(GIS.Localizer.CurrentFontName, ctFontSize, fs);
                // The text is not clipped, so a long name can run under the pin icons.
                float dx = dp + 2;
                float dy = this.Bounds.Y + (nh - 0.9f * font.Height) / 2.0f;
                g.DrawString(s, font, Brushes.Black, dx, dy);
                font.Dispose();
            }

            // 「常にポップアップ」表示ピン
            if (this.ShowPin)
            {
                img = (this.Pinned) ?
                    Properties.Resources.PinON16 : Properties.Resources.PinOFF16;
                // The pin is drawn 4 pixels in from the right edge, inside the HitTest zone.
                rect.X = this.Bounds.Right - ctPinSize - 4;
                rect.Y = this.Bounds.Y;
                rect.Width = ctPinSize;
                rect.Height = ctPinSize;
                g.DrawImage(img, rect);
                img.Dispose();
            }

            // 「操作メニュー表示」ピン
            if (this.ShowOpe)
            {
                img = Properties.Resources.Ope16;
                // The icon starts ctPinSize pixels from the right edge, and its HitTest zone
                // extends 4 pixels further left.
                rect.X = this.Bounds.Right - ctPinSize;
                // The icon sits 2 pixels above the bottom of the header.
                rect.Y = this.Bounds.Top + DefaultNodeHeight - ctPinSize - 2;
                rect.Width = ctPinSize;
                rect.Height = ctPinSize;
                g.DrawImage(img, rect);
                img.Dispose();
            }
        }
    }
}
