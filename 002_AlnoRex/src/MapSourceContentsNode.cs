/*
 * Models one node of the map contents tree. The node has a header row (checkbox, icon, legend,
 * text and an optional action button) with its child nodes below it. Sizes are static, shared by
 * every node, and fixed by the first constructor call. DrawNode lays out the header left to right
 * and trims Bounds.Width to end at the last part drawn. HitTest uses the same widths to find which
 * part a point falls on. GetHitNode walks the tree to find the node under a point, and the other
 * recursive methods clear selection, roll checkbox states up, or collect layer IDs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace AlnoRex
{
    /// <summary>
    /// 地図情報ツリーコンテンツデータ クラス
    /// </summary>
    public class MapSourceContentsNode
    {
        // コンストラクタ
        public MapSourceContentsNode()
        {
            // DefaultNodeHeight starts at -1 and is set only here, so only the first instance sets
            // the sizes. On a tablet every size is scaled by 1.5: height 36, checkbox 30, legend
            // 30, icon 34, font 15.
            if (DefaultNodeHeight < 0)
            {
                // 高解像度用倍率
                float mag = 1.0f;
                if (GIS.IsTabletPC) mag = 1.5f;

                // サイズ再設定
                DefaultNodeHeight = (int)(24.0f * mag);
                DefaultNodeIndent = (int)(24.0f * mag);
                ctCheckBoxSize = (int)(20.0f * mag);
                ctPinSize = (int)(16.0f * mag);
                // The icon is two pixels shorter than the row height.
                ctIconSize = DefaultNodeHeight - 2;
                ctLegendSize = (int)(20.0f * mag);
                ctFontSize = 10.0f * mag;
            }
        }

        // 要素
        public string Text = "";        // テキスト
        public int MapID = -1;          // マップID
        public int LayerID = -1;        // レイヤーID
        public bool Selected = false;   // ノード選択中か
        public bool ShowCheck = true;   // チェックボックス表示するか
        public bool ShowIcon = true;    // アイコン表示するか
        public bool ShowLegend = true;  // 凡例表示するか
        public bool Checked = false;    // チェックボックス状態
        public bool IsExpand = false;   // 折りたたみ状態
        public bool ShowActionButton = false;   // アクションボタンを表示するか
        /// <summary>
        /// Even when ShowActionButton is true, an empty ActionButtonText makes DrawNode skip the
        /// button.
        /// </summary>
        public string ActionButtonText = "";    // アクションボタンのテキスト（空=ボタンなし）

        /// <summary>
        /// A null Parent marks the root; GetHitNode skips the hit test for the root and looks only
        /// at its children.
        /// </summary>
        public MapSourceContentsNode Parent = null;                 // 親ノード
        public List<MapSourceContentsNode> ChildNodes = new List<MapSourceContentsNode>();  // 子ノード

        // クライアント矩形
        public Rectangle Bounds = new Rectangle();

        // ヒット位置
        public enum HitPlaces
        {
            /// <summary>
            /// ChildArea means the point is inside Bounds but below the header row.
            /// </summary>
            NotHit = 0,
            CheckBox = 1,
            NodeIcon = 2,
            NodeText = 3,
            NodeLegend = 4,
            ActionButton = 5,
            ChildArea = 10
        }

        // 要素のサイズと位置合わせ
        private static int ctCheckBoxSize = 16;
        private static int ctPinSize = 16;
        private static int ctIconSize = 22;
        private static int ctLegendSize = 16;
        private static float ctFontSize = 10.0f;
        /// <summary>
        /// DefaultNodeHeight is public and is read by both HitTest and DrawNode. Its value is -1
        /// until the first node is constructed.
        /// </summary>
        public static int DefaultNodeHeight = -1;       // ※初回のコンストラクタで設定される
        public static int DefaultNodeIndent = 24;

        /// <summary>
        /// ノードをトップからチェックボックス状態更新
        /// </summary>
        public void UpdateCheckStates(MapSourceContentsNode node)
        {
            // チェックボックス持たないものは無視
            if (!node.ShowCheck) return;

            // 子ノードを先に
            int checks = 0;
            // Children are updated first, bottom-up, so each child's Checked is already final
            // before it is counted. A parent ends up checked if at least one child is checked. A
            // node with no children keeps its own Checked state.
            foreach (MapSourceContentsNode n in node.ChildNodes)
            {
                UpdateCheckStates(n);
                if (n.Checked) checks++;
            }

            // 自分のチェック状態を設定
            if (node.ChildNodes.Count > 0) node.Checked = (checks > 0) ? true : false;
        }

        /// <summary>
        /// マウス位置がノードのどこに当たるかを取得
        /// </summary>
        public HitPlaces HitTest(int x, int y)
        {
            if (this.Bounds.Contains(x, y))
            {
                // The top DefaultNodeHeight pixels of Bounds are the header; anything lower is the
                // child area.
                if (y < this.Bounds.Top + DefaultNodeHeight)
                {
                    // ノードヘッダー部分
                    int pos = this.Bounds.X;
                    if (this.ShowCheck)
                    {
                        // Each shown part adds its width plus a 2-pixel gap. For example, at X=100
                        // with checkbox 20, icon 22 and legend 20, x below 122 is CheckBox, below
                        // 146 is NodeIcon, and below 168 is NodeLegend.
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
                    // ActionButtonBounds is set only by DrawNode, so the button can be hit only
                    // after the node has been drawn at least once.
                    if (this.ShowActionButton && this.ActionButtonBounds.Contains(x, y))
                    {
                        return HitPlaces.ActionButton; // アクションボタン
                    }
                    // Any other point in the header, including past the drawn text, counts as
                    // NodeText.
                    return HitPlaces.NodeText;          // テキスト
                }
                else
                {
                    // 子ノードエリア
                    return HitPlaces.ChildArea;
                }
            }
            return HitPlaces.NotHit;
        }

        /// <summary>
        /// ノードツリーから対応するものを抽出
        /// </summary>
        public MapSourceContentsNode GetHitNode(int x, int y, ref HitPlaces hitResult)
        {
            // このノード自体
            if (this.Parent != null)
            {
                // ルートノード以外はまず自分がヒットするか見る
                hitResult = this.HitTest(x, y);
                // A miss on this node rules out every child, because children are expected to lie
                // inside the parent's Bounds.
                if (hitResult == HitPlaces.NotHit) return null;  // ヒットしない
                // Any header hit returns this node; only ChildArea goes on to search the children.
                if (hitResult != HitPlaces.ChildArea) return this; // 自身の矩形は対応ノード、子以外なら確定
            }
            
            // 子ノード
            foreach (MapSourceContentsNode node in ChildNodes)
            {
                // Children are tested in list order and the first hit wins; hitResult then holds
                // that child's result.
                MapSourceContentsNode hitNode = node.GetHitNode(x, y, ref hitResult);
                if (hitNode != null) return hitNode;    // 対応ノード発見
            }
            // hitResult is reset because it may still hold ChildArea from this node's own test.
            hitResult = HitPlaces.NotHit;
            return null;                                // 対応ノードなし
        }

        /// <summary>
        /// ノードの描画
        /// </summary>
        public void DrawNode(Graphics g, Bitmap icon, Bitmap legendImage)
        {
            Bitmap img = (this.Selected) ? 
                Properties.Resources.MapSourceNodeSelected : Properties.Resources.MapSourceNode;
            // The header height is the smaller of Bounds.Height and DefaultNodeHeight, so a short
            // node draws a shorter header.
            int nh = Math.Min(this.Bounds.Height, DefaultNodeHeight);
            Rectangle rect = new Rectangle(this.Bounds.X, this.Bounds.Y, this.Bounds.Width, nh);
            g.DrawImage(img, rect);
            img.Dispose();

            // posX accumulates from left to right. Bounds.Width is rewritten after each part, so
            // it ends at the right edge of the last part drawn, and HitTest depends on that width.
            int posX = this.Bounds.X;   // 表示位置（累積）

            // チェックボックス
            if (this.ShowCheck)
            {
                img = (this.Checked) ? 
                    Properties.Resources.MapSourceNodeCheckON : Properties.Resources.MapSourceNodeCheckOFF;
                rect.X = posX + 2;
                rect.Y = this.Bounds.Y + (nh - ctCheckBoxSize) / 2;
                rect.Width = ctCheckBoxSize;
                rect.Height = ctCheckBoxSize;
                g.DrawImage(img, rect);
                img.Dispose();
                posX += 2 + ctCheckBoxSize;
                // クライアント矩形更新
                this.Bounds.Width = posX - this.Bounds.X;
            }

            // アイコン
            int size;
            if (this.ShowIcon)
            {
                // The icon size comes from the header height nh rather than ctIconSize. The two
                // are equal when the full header height is available.
                size = nh - 2;
                if (icon != null)
                {
                    rect.X = posX + 2;
                    rect.Y = this.Bounds.Y + (nh - size)/2;
                    rect.Width = size;
                    rect.Height = size;
                    g.DrawImage(icon, rect);
                }
                // Space is reserved even when no icon is passed, matching the layout HitTest
                // assumes.
                posX += size + 2;
                this.Bounds.Width = posX - this.Bounds.X;
            }

            // 凡例
            if (this.ShowLegend)
            {
                if (legendImage != null)
                {
                    rect.X = posX + 2;
                    rect.Y = this.Bounds.Y + (nh - ctLegendSize) / 2;
                    rect.Width = ctLegendSize;
                    rect.Height = ctLegendSize;
                    g.DrawImage(legendImage, rect);
                }
                posX += ctLegendSize + 2;
                this.Bounds.Width = posX - this.Bounds.X;
            }

            // ノードの文字列
            if (this.Text.Length > 0)
            {
                // フォントと表示サイズ
                FontStyle fs = (this.Selected) ? FontStyle.Bold : 0;
                Font font = new Font(GIS.Localizer.CurrentFontName, ctFontSize, fs);
                rect.X = posX + 2;
                // The text is centred vertically using 90 percent of the font height.
                rect.Y = (int)(this.Bounds.Y + (nh - 0.9f * font.Height) / 2.0f);
                // The text width is rounded to the nearest pixel and used both for the selection
                // box and for advancing posX.
                rect.Width = (int)(g.MeasureString(this.Text, font).Width + 0.5);
                rect.Height = (int)(font.Height * 0.9);

                // 選択状態の時選択枠表示
                if (this.Selected)
                {
                    // Alpha 25 gives a faint translucent blue fill behind the selected text.
                    SolidBrush br = new SolidBrush(Color.FromArgb(25, Color.Blue));
                    g.FillRectangle(br, rect);
                    g.DrawRectangle(Pens.MediumBlue, rect);
                    br.Dispose();
                }

                // テキスト描画
                g.DrawString(this.Text, font, Brushes.Black, rect.X, rect.Y);
                posX += rect.Width + 2;
                this.Bounds.Width = posX - this.Bounds.X;
                font.Dispose();
            }

            // アクションボタン
            if (this.ShowActionButton && 
                this.ActionButtonText != "")
            {
                // The button font is a fixed 10 points and is not scaled by the tablet factor.
                Font font = new Font(GIS.Localizer.CurrentFontName, 10.0f, FontStyle.Regular);
                SizeF sz = g.MeasureString(this.ActionButtonText, font);

                img = Properties.Resources.MapSourceNode;
                this.ActionButtonBounds.X = posX + 2;
                this.ActionButtonBounds.Y = this.Bounds.Y + 2;
                // The button width is the measured text width plus 4 pixels of padding.
                this.ActionButtonBounds.Width = (int)sz.Width + 4;
                // The button height comes from the header height nh minus a 2-pixel margin top
                // and bottom.
                this.ActionButtonBounds.Height = nh - 4;
                g.DrawImage(img, this.ActionButtonBounds);
                img.Dispose();

                g.DrawString(this.ActionButtonText, font, Brushes.Black, 
                    (RectangleF)this.ActionButtonBounds);
                font.Dispose();

                // Bounds.Width is extended to include the button, so a click on it stays inside
                // Bounds.
                posX += this.ActionButtonBounds.Width + 2;
                this.Bounds.Width = posX - this.Bounds.X;
            }
        }

        // アクションボタン矩形
        private Rectangle ActionButtonBounds;

        /// <summary>
        /// ノード配下を選択解除
        /// </summary>
        public void ClearSelectChildNodes()
        {
            // This node itself is deselected first, and then every descendant depth-first.
            this.Selected = false;
            foreach (MapSourceContentsNode node in this.ChildNodes)
            {
                node.ClearSelectChildNodes();
            }
        }

        /// <summary>
        /// ノード配下のレイヤーID全てを取得
        /// </summary>
        public void GetChildLayerIDs(System.Collections.ArrayList layerIDs)
        {
            // Only positive layer IDs are added, so the default of -1, and 0, are skipped. Each
            // node is added before its children.
            if (this.LayerID > 0) layerIDs.Add(this.LayerID);
            foreach (MapSourceContentsNode node in this.ChildNodes)
            {
                node.GetChildLayerIDs(layerIDs);
            }
        }
    }
}
