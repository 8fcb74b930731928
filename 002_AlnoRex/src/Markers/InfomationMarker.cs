/*
 * Implements a map marker drawn as an icon, either a user image or a default pin, that can open a
 * balloon. The balloon stacks a wrapped comment, a preview area for the selected attached file,
 * and a row-wrapped grid of file icons. Drawing and click handling both rebuild that layout from
 * the marker's current screen position with the same calc methods, so hit areas match what was
 * drawn. Comment editing places one shared TextBox over the text block, and the static CancelEdit
 * writes its text back. A shared context menu adds or deletes files for the marker stored in its
 * Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Diagnostics;
using AlnoRex.CtrlHelpers;

namespace AlnoRex.Markers
{
    public class InfomationMarker : GeoMarker
    {
        public enum HitState
        {
            NotHit = 0,
            Icon = 1,
            Baloon= 2,
            Close = 3
        }
        /// <summary>
        /// Set by any key press in the comment editor and whenever files are added or removed
        /// through the context menu.
        /// </summary>
        public bool IsEdited = false;
        //運転データもどきの案内板の表示に必要な項目
        public Color BaloonColor = Color.FromArgb(255, 255, 204);
        /// <summary>
        /// Balloon width in pixels. The text block is inset 10 px on each side (180 px at the
        /// default 200), and the preview and item areas are inset 5 px.
        /// </summary>
        public int Width = 200;
        public const string ImageAlignCenter = "center";
        public const string ImageAlignLeftTop = "lefttop";
        public const string ImageAlignLeftBottom = "leftbottom";
        public const string ImageAlignRightTop = "righttop";
        public const string ImageAlignRightBottom = "rightbottom";
        public const string ImageAlignCustom = "custom";
        /// <summary>
        /// Overwritten on every calcBaloonScreenBounds call with the summed height of the balloon's
        /// blocks.
        /// </summary>
        public int Height = 80;
        public double Alpha = 1;		//不透明＋表示時のみAlphaで指定されたバルーンが表示される
        public string Comment = "";
        public bool FlowVisible = false;	//運転フローデータが入っている（アイコンと表示切替できない
        public GeoObjID ObjID = null;	//案内看板対象となるオブジェクトのID
        public string ImagePath = "";	//表示画像パス 
        /// <summary>
        /// Chooses which point of the icon rectangle lands on the marker's screen position; see
        /// calcIconScreenBounds.
        /// </summary>
        public string ImageAlign = ImageAlignLeftBottom; //表示画像の原点
        /// <summary>
        /// Only "m" or "pixel", together with a positive ImageWidth and ImageHeight, changes the
        /// icon size. Any other value leaves the icon at 32x32.
        /// </summary>
        public string ImageUnit = "";	//画像サイズのユニット m，pixel　空の場合はピクセルで扱う。
        public double ImageWidth = 0;	//表示画像の幅
        public double ImageHeight = 0;	//表示画像の高さ
        public double ImageOrgX = 0;	//表示画像の原点からの補正数 0.0～1.0　幅に対する割合
        public double ImageOrgY = 0;	//表示画像の原点からの補正数 0.0～1.0　高さに対する割合
        //以上

        //運転データ（看板ログ）データの格納に使う項目
        public bool TrackerVisible = false;

        /// <summary>
        /// Attached files shown as icons in the balloon; SelectedItemIndex picks the one shown in
        /// the preview area.
        /// </summary>
        public List<InfomationMarkerItem> Items = new List<InfomationMarkerItem>();
        public int SelectedItemIndex = 0;
        //以上

        //以下は保存しない項目
        private bool m_showInfo = false;    //吹き出し表示中
        /// <summary>
        /// Set by BeginEdit and cleared by CancelEdit on the marker that owns the editor.
        /// </summary>
        public bool IsEditing = false;      //コメント編集中
        public InfomationMarker()
        {
        }
        /// <summary>
        /// Disposes each item before emptying the list, then lets the base class release its own
        /// state.
        /// </summary>
        public override void Dispose()
        {
            foreach (InfomationMarkerItem it in Items) it.Dispose();
            Items.Clear();
            base.Dispose();
        }

        #region プロパティ（動作用）
        /// <summary>
        /// Only stores the flag. Draw and DoClickAction read it together with FlowVisible to decide
        /// whether the balloon is shown.
        /// </summary>
        public bool ShowInfo
        {
            get { return m_showInfo; }
            set
            {
                m_showInfo = value;

                //マーカーの場合閉じる場合もアイテムを表示する場合もあるため、不可視にしない（2012/05/08）
            }
        }
        #endregion
        #region メソッド
        /// <summary>
        /// Moves the marker onto the object named by ObjID and shows it, or hides it when the map
        /// no longer returns that object. With no ObjID the marker is left untouched.
        /// </summary>
        public void UpdatePoints(MapSource map)
        {
            if (ObjID != null)
            {
                GeoPoint pt = (GeoPoint)map.GetGeoObject(ObjID);
                if (pt != null)
                {
                    Visible = true;
                    this.X = pt.X;
                    this.Y = pt.Y;
                }
                else
                {
                    Visible = false;
                }
            }
        }

        //-------------------------------------------------計算系
        public Rectangle calcIconScreenBounds()
        {
            // Icon rectangle in screen pixels, 32x32 unless ImageUnit says otherwise. Sizes round
            // to the nearest pixel: "pixel" with 40.4 x 20.6 gives 40 x 21.
            MapView mv = MapView.ActiveMapView;
            Point pt = mv.SystemToScreen(this.X, this.Y);
            int w = 32, h = 32;
            if (this.ImageUnit == "m" && this.ImageWidth > 0 && this.ImageHeight > 0)
            {
                w = mv.MeterToScreenH(this.ImageWidth); //緯度で決まるので横でよし
                h = mv.MeterToScreenH(this.ImageHeight);
            }
            else if (this.ImageUnit == "pixel" && this.ImageWidth > 0 && this.ImageHeight > 0)
            {
                w = (int)(this.ImageWidth + 0.5);
                h = (int)(this.ImageHeight + 0.5);
            }
            //オリジン位置
            if (this.ImageAlign == ImageAlignLeftTop)
            {
                //x,y共に0
            }
            else if (this.ImageAlign == ImageAlignLeftBottom)
            {
                // For left-bottom, the marker point (100,200) with h = 32 puts the top at 168, so
                // the icon's bottom-left corner sits on the point.
                pt.Y -= h;
            }
            else if (this.ImageAlign == ImageAlignRightTop)
            {
                pt.X -= w;
            }
            else if (this.ImageAlign == ImageAlignRightBottom)
            {
                pt.X -= w;
                pt.Y -= h;
            }
            else if (this.ImageAlign == ImageAlignCenter)
            {
                pt.X -= w / 2;
                pt.Y -= h / 2;
            }
            else if (this.ImageAlign == ImageAlignCustom)
            {
                // Custom offsets are fractions of the icon size. ImageOrgX 0.25 with w = 32 moves
                // the icon 8 px left of the marker point.
                int xx = (int)(w * this.ImageOrgX + 0.5);
                int yy = (int)(h * this.ImageOrgY + 0.5);
                pt.X -= xx;
                pt.Y -= yy;
            }

            // Any ImageAlign that matches no constant leaves the top-left corner on the marker
            // point, the same as left-top.
            return new Rectangle(pt.X, pt.Y, w, h);
        }

        public bool IsImageFilePath(string s)
        {
            // Decides only by the file extension; the file's contents are not opened.
            return ImgMapSource.IsImageFileExt(Path.GetExtension(s));
        }
        public bool IsUrlAddress(string s)
        {
            return s.StartsWith("http");
        }
        /// <summary>
        /// Measures the comment block, inset 10 px from the given corner. With an empty comment it
        /// is one line tall, taken from the height of "A" in the view font. Otherwise the comment
        /// is wrapped to the block width and its measured height is used. The Graphics it creates
        /// from the active view is disposed before returning.
        /// </summary>
        private Rectangle calcTextScreenBounds(int left, int top)
        {
            int PageMargin = 10;

            int hgt = 0;
            Rectangle bounds = new Rectangle(left + PageMargin, top + PageMargin,
                this.Width - 2 * PageMargin, hgt);

            MapView mv = MapView.ActiveMapView;
            Graphics g = mv.CreateGraphics();
            hgt = (int)g.MeasureString("A", mv.Font).Height;
            bounds.Height = hgt;
            if (this.Comment != "")
            {
                int lnd = this.Comment.Length;
                CharacterRange[] characterRanges = { new CharacterRange(0, lnd) };
                RectangleF layoutRect = (RectangleF)bounds;
                layoutRect.Height = 1000;    // Make this large as we want to know the hight of all the text.

                StringFormat stringFormat = new StringFormat();
                // Set the text ranges for this string.
                stringFormat.SetMeasurableCharacterRanges(characterRanges);
                // A single range covering the whole comment yields one region, whose bounds give
                // the height of the wrapped text.
                Region[] stringRegions = g.MeasureCharacterRanges(this.Comment, mv.Font, layoutRect, stringFormat);
                bounds.Height = (int)stringRegions[0].GetBounds(g).Height;
                stringFormat.Dispose();
            }
            g.Dispose();
            return bounds;
        }
        /// <summary>
        /// The preview area has zero height when there are no items. Otherwise its height is
        /// Width*0.7 rounded, plus 5: at Width 200 that is 140+5 = 145.
        /// </summary>
        private Rectangle calcImageScreenBounds(int left, int top)
        {
            int PageMargin = 5;
            double AspectRatio = 0.7;   //荒い見積もり

            int hgt = 0;
            Rectangle bounds = new Rectangle(left + PageMargin, top, this.Width - 2 * PageMargin,hgt);
            if (this.Items.Count > 0)
            {
                //幅が決まったなら高さも決まるはず
                bounds.Height = (int)(this.Width * AspectRatio + 0.5) + PageMargin;
            }
            return bounds;
        }
        /// <summary>
        /// Reserves 40 px per row of item icons plus 5 px. Rows = Count*40/(Width+1)+1 in integer
        /// math. At Width 200, 5 items give 200/201 = 0, so 1 row and height 45; 6 items give
        /// 240/201 = 1, so 2 rows and height 85.
        /// </summary>
        private Rectangle calcItemsScreenBounds(int left,int top)
        {
            int PageMargin = 5;     //枠のマージン
            int Minim = 40;         //アイコンの最小幅
            int ItemSize = 40; //最小幅+間隔

            int hgt = 0;
            Rectangle bounds = new Rectangle(left + PageMargin, top, this.Width - 2 * PageMargin, 0);
            if (this.Items.Count > 0)
            {
                int rw = this.Items.Count * Minim / (this.Width + 1) + 1;//行数
                hgt = rw * ItemSize;
                bounds.Height = hgt+PageMargin;
            }
            return bounds;
        }
        /// <summary>
        /// Adds up the text, preview and item heights plus 15 into Height, which is a side effect.
        /// The balloon's left edge is at the marker's x and its bottom sits 40 px above the marker.
        /// With text 15 px and no items, Height is 30, and the marker at (100,200) gives the
        /// rectangle (100,130,200,30).
        /// </summary>
        private Rectangle calcBaloonScreenBounds()
        {
            int MarginBalloonToText = 15;
            int shift = 0;
            int MarginBalloonToTarget = 40;

            Point pt = MapView.ActiveMapView.SystemToScreen(this.X, this.Y);

            Rectangle sz = calcTextScreenBounds(0, 0);  //それぞれの長さサイズ
            this.Height = sz.Height;
            sz = calcImageScreenBounds(0, 0);
            this.Height += sz.Height;
            sz = calcItemsScreenBounds(0, 0);
            this.Height += sz.Height;
            this.Height += MarginBalloonToText; //バルーンの枠と下側の空白
            return new Rectangle(pt.X + shift, pt.Y - this.Height - MarginBalloonToTarget, this.Width, this.Height);
        }
        /// <summary>
        /// A 16x16 square set 5 px in from the balloon's top-right corner. If the balloon's right
        /// edge is 300 and its top is 130, the button is at (279,135).
        /// </summary>
        private Rectangle calcCloseButtonScreenBounds()
        {
            int MarginBalloonToCloseButton = 5;
            int CloseButtonSize = 16;

            Rectangle bounds = this.calcBaloonScreenBounds();
            bounds.X = bounds.Right - CloseButtonSize - MarginBalloonToCloseButton;
            bounds.Y = bounds.Top + MarginBalloonToCloseButton;
            bounds.Width = bounds.Height = CloseButtonSize;
            return bounds;
        }
        /// <summary>
        /// Converts the icon rectangle's corners to system coordinates and stores them in Bounds,
        /// with [0] and [2] holding x and [1] and [3] holding y. It starts from the bottom-left
        /// corner and folds each further corner in through LanvinexMath.JoinRect. While the balloon
        /// is open, two of its opposite corners are folded in as well. It does nothing without an
        /// active view.
        /// </summary>
        private void updateBounds()
        {
            MapView mv = MapView.ActiveMapView;
            if (mv != null)
            {
                Rectangle rect = this.calcIconScreenBounds();
                PointF dpt = mv.ScreenToSystem(rect.Left, rect.Bottom);
                this.Bounds[0] = this.Bounds[2] = dpt.X;
                this.Bounds[1] = this.Bounds[3] = dpt.Y;

                dpt = mv.ScreenToSystem(rect.Left, rect.Top);
                Bounds = LanvinexMath.JoinRect(Bounds, dpt.X, dpt.Y);
                dpt = mv.ScreenToSystem(rect.Right, rect.Top);
                Bounds = LanvinexMath.JoinRect(Bounds, dpt.X, dpt.Y);
                dpt = mv.ScreenToSystem(rect.Right, rect.Bottom);
                Bounds = LanvinexMath.JoinRect(Bounds, dpt.X, dpt.Y);
                
                if (this.ShowInfo)
                {
                    rect = this.calcBaloonScreenBounds();
                    dpt = mv.ScreenToSystem(rect.Left, rect.Bottom);
                    Bounds = LanvinexMath.JoinRect(Bounds, dpt.X, dpt.Y);
                    dpt = mv.ScreenToSystem(rect.Right, rect.Top);
                    Bounds = LanvinexMath.JoinRect(Bounds, dpt.X, dpt.Y);
                }

            }
        }
        //--------------------------------------------編集系
        private static TextBox m_tb = null;
        /// <summary>
        /// Only one comment editor exists at a time across all markers. m_mk records which marker
        /// owns it, so CancelEdit can write the text back.
        /// </summary>
        private static InfomationMarker m_mk = null;

        /// <summary>
        /// Closes any open editor first, which saves that editor's text to its own marker. It then
        /// lays a multiline TextBox over this marker's comment block, 1.5 times the block's height,
        /// in the balloon colour. The view's own key handling is switched off so keystrokes reach
        /// the box.
        /// </summary>
        public void BeginEdit()
        {
            MapView mv = MapView.ActiveMapView;
            if (mv != null)
            {
                CancelEdit();       //念のため
                Rectangle bounds = this.calcBaloonScreenBounds();    //親の座標
                Rectangle rect = this.calcTextScreenBounds(bounds.Left,bounds.Top);

                m_tb = new TextBox();
                m_tb.Multiline = true;
                int margin = 0;    //文字繰り返し開始位置ズレ防止
                m_tb.SetBounds(rect.X - margin, 
                               rect.Y - margin, 
                               rect.Width + 2 * margin, 
                               (int)(rect.Height * 1.5) + 2 * margin);//入力の余裕
                m_tb.BorderStyle = BorderStyle.FixedSingle;
                m_tb.BackColor = BaloonColor;
                m_tb.KeyDown += new KeyEventHandler(tb_KeyDown);
                m_tb.Text = this.Comment;

                mv.Controls.Add(m_tb);
                // Index 0 puts the box at the front of the view's z-order, above the other child
                // controls.
                mv.Controls.SetChildIndex(m_tb, 0);
                mv.ProcessKeyEvent = false;
                m_tb.Select(0, 0);
                m_mk = this;   //タイムアウト制御のため
                IsEditing = true;
            }
        }

        /// <summary>
        /// Escape ends editing through CancelEdit, which still stores the typed text in Comment.
        /// </summary>
        private void tb_KeyDown(object sender, KeyEventArgs e)
        {
            this.IsEdited = true;
            if (m_tb != null && e.KeyData == Keys.Escape)
                CancelEdit();
        }

        /// <summary>
        /// Does nothing unless there is an active view and an open editor. It copies the box text
        /// into the owning marker's Comment, hides that marker's tracker, removes and disposes the
        /// box, restores view key handling and redraws.
        /// </summary>
        public static void CancelEdit()
        {
            MapView mv = MapView.ActiveMapView;
            if (mv != null && m_tb != null)
            {
                if (m_mk != null)
                {
                    m_mk.IsEditing = false;
                    m_mk.Comment = m_tb.Text;
                    m_mk.TrackerVisible = false;
                    m_mk = null;
                }
                mv.Controls.Remove(m_tb);
                mv.ProcessKeyEvent = true;
                m_tb.Dispose();
                m_tb = null;
                mv.Redraw();
            }
        }
        //--------------------------------コンテキストメニュー
        private static ContextMenuStrip m_contextMenu = null;
        /// <summary>
        /// Built once on first use, with its language fixed by GIS.IsLangJp at that moment; every
        /// call re-enables and shows all items. The caller must put the target marker in Tag before
        /// showing the menu, as DoClickAction does.
        /// </summary>
        public static ContextMenuStrip GetContextMenu()
        {
            if (m_contextMenu == null)
            {
                bool jp = GIS.IsLangJp;
                m_contextMenu = new ContextMenuStrip();
                m_contextMenu.Items.Add(jp ? "ファイルを追加する" : "Add file",
                    null, new EventHandler(OnMenuItemAdd));
                m_contextMenu.Items.Add(jp ? "ファイルを削除する" : "Delete file", 
                    null, new EventHandler(OnMenuItemDelete));
            }
            foreach (ToolStripMenuItem item in m_contextMenu.Items)
            {
                item.Enabled = item.Visible=true;
            }
            return m_contextMenu;
        }
        /// <summary>
        /// Adds one item per chosen file and redraws after each. IsEdited is set only if at least
        /// one file was chosen.
        /// </summary>
        private static void OnMenuItemAdd(Object sender, EventArgs e)
        {
            if (m_contextMenu != null && m_contextMenu.Tag != null)
            {
                InfomationMarker im = (InfomationMarker)m_contextMenu.Tag;
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Multiselect = true;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    string[] fs = dlg.FileNames;
                    foreach (string file in fs)
                    {
                        im.Items.Add(new InfomationMarkerItem(file));
                        im.IsEdited = true;
                        MapView.ActiveMapView.Redraw();
                    }
                }
                dlg.Dispose();
            }
        }
        /// <summary>
        /// Asks for confirmation with "No" as the default button. On "Yes" it disposes the selected
        /// item, removes it and resets the selection to the first item. It does nothing when the
        /// selection is outside the list.
        /// </summary>
        private static void OnMenuItemDelete(Object sender, EventArgs e)
        {
            if (m_contextMenu != null && m_contextMenu.Tag != null)
            {
                InfomationMarker im = (InfomationMarker)m_contextMenu.Tag;
                if (im.SelectedItemIndex >= 0 && im.SelectedItemIndex < im.Items.Count)
                {
                    InfomationMarkerItem it = im.Items[im.SelectedItemIndex];
                    string file = Path.GetFileName(it.Link);
                    bool jp= GIS.IsLangJp;
                    string msg = jp ? "項目「" + file + "」を削除します。よろしいですか？" :
                        "Deleting item '" + file + "'. Are you sure?";
                    if (MessageBox.Show(msg,
                        jp ? "項目の削除" : "Delete item",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button2)
                        ==DialogResult.Yes)
                    {
                        it.Dispose();
                        im.Items.RemoveAt(im.SelectedItemIndex);
                        im.SelectedItemIndex = 0;
                        im.IsEdited = true;
                        MapView.ActiveMapView.Redraw();
                    }
                }
            }
        }
        #endregion
        #region マップリスナ
        /// <summary>
        /// Draws the balloon first, when ShowInfo or FlowVisible is set: the frame, the close
        /// button, the comment, the preview of the selected item, the item grid and the optional
        /// tracker. It then draws the marker icon on top and refreshes Bounds. Alpha must stay
        /// between 0 and 1, because it becomes the fill's alpha byte (0.5 gives 127).
        /// </summary>
        public override void Draw(MapRenderer renderer, Graphics g)
        {
            if (!Visible || g == null || renderer == null) return;
            Point pt = renderer.SystemToScreen(this.X, this.Y);

            if (this.ShowInfo || FlowVisible)
            {
                ImageAttributes attr = null;
                // The matrix scales only the alpha channel. It is used just for the close-button
                // image, because the balloon fill gets its transparency from the fill colour.
                if (this.Alpha != 1)
                {
                    ColorMatrix cm = new ColorMatrix();
                    cm.Matrix00 = 1f;
                    cm.Matrix11 = 1f;
                    cm.Matrix22 = 1f;
                    cm.Matrix33 = (float)this.Alpha;
                    cm.Matrix44 = 1f;
                    attr = new ImageAttributes();
                    attr.SetColorMatrix(cm);
                }

                Rectangle dst = this.calcBaloonScreenBounds();
                CtrlHelpers.Image.DrawBaloon(g, dst, pt, Color.DarkGray, 
                    Color.FromArgb((int)(Alpha*255),BaloonColor), true);
                Bitmap bp = Properties.Resources.BaloonClose16;
                Rectangle src = new Rectangle(0, 0, bp.Width, bp.Height);
                Rectangle closeRect = this.calcCloseButtonScreenBounds();
                if (attr != null)
                    g.DrawImage(bp, closeRect, src.X, src.Y, src.Width, src.Height, GraphicsUnit.Pixel, attr);
                else
                    g.DrawImage(bp, closeRect, src, GraphicsUnit.Pixel);
                bp.Dispose();
                if (attr != null)
                    attr.Dispose();

                // Walks down the balloon with top moving from text to preview to grid, in the same
                // order used by calcBaloonScreenBounds and DoClickAction.
                int left = dst.X;
                int top = dst.Y;
                Rectangle bounds = this.calcTextScreenBounds(left, top);
                g.DrawString(this.Comment, renderer.Font, Brushes.Black, bounds);
                top = bounds.Bottom;

                if (Items.Count > 0)
                {
                    bounds = this.calcImageScreenBounds(left, top);

                    top = bounds.Bottom;
                    // 24-px icons sit centred in 40-px cells, offset (40-24)/2 = 8. With left 100
                    // and Width 200, cells start at x 108, 148, 188, 228 and 268. The next cell,
                    // at 308, would end at 332, past the right edge at 300, so it wraps: five
                    // icons fit per row.
                    int IconSize = 24;
                    int Interval = 40;
                    Rectangle itemRect = new Rectangle(left + (Interval - IconSize) / 2, top + (Interval - IconSize) / 2,
                                                        IconSize, IconSize);
                    for (int i = 0; i < Items.Count; i++)
                    {
                        //Pointではなくレクトで表示
                        InfomationMarkerItem item = Items[i];
                        // The cell is stored on the item so DoClickAction can hit-test icons;
                        // clicks therefore follow the layout from the last draw.
                        item.Bounds = itemRect;
                        // The shell's icon for the file type is used. A missing file draws no icon
                        // but still takes its cell.
                        Icon icon = File.Exists(item.Link) ? Icon.ExtractAssociatedIcon(item.Link) : null;
                        if (icon != null)
                        {
                            Bitmap ibm = Bitmap.FromHicon(icon.Handle);
                            g.DrawImage(ibm, itemRect);
                            ibm.Dispose();
                            icon.Dispose();
                        }
                        if (i == this.SelectedItemIndex)
                        {
                            g.DrawRectangle(Pens.Blue, itemRect);
                            if (IsImageFilePath(item.Link))
                            {

                                //もしNULLならサムネイルを作る
                                if (item.Tag == null)
                                {
                                    // The thumbnail is made once and cached in item.Tag as
                                    // {bitmap, rectangle relative to the preview area}. A wide
                                    // image fills the width and is centred vertically: a 400x300
                                    // image in a 190x145 area gives 190x142 at y 1. A tall 300x400
                                    // image gives 108x145 at x 41.
                                    Bitmap orgbm = (Bitmap)Bitmap.FromFile(item.Link);

                                    Rectangle sizeRect = new Rectangle();
                                    if (orgbm.Width > orgbm.Height)
                                    {
                                        sizeRect.Width = bounds.Width;
                                        sizeRect.Height = sizeRect.Width * orgbm.Height / orgbm.Width;
                                        sizeRect.X = 0;
                                        sizeRect.Y = (bounds.Height - sizeRect.Height) / 2;     //上下中央
                                    }
                                    else
                                    {
                                        sizeRect.Height = bounds.Height;
                                        sizeRect.Width = sizeRect.Height * orgbm.Width / orgbm.Height;
                                        sizeRect.X = (bounds.Width - sizeRect.Width) / 2;       //左右中央
                                        sizeRect.Y = 0;
                                    }
                                    item.Tag = new object[2]{orgbm.GetThumbnailImage(sizeRect.Width, sizeRect.Height, null, System.IntPtr.Zero),
                                                sizeRect};
                                    orgbm.Dispose();
                                }
                                if (item.Tag != null)
                                {
                                    object[] objs = (object[])item.Tag;
                                    Rectangle sRect = (Rectangle)objs[1];
                                    //オフセット
                                    sRect.X += bounds.X;
                                    // The cached rectangle is relative, so it is shifted to the
                                    // preview area's current position and stays valid when the
                                    // balloon moves.
                                    sRect.Y += bounds.Y;
                                    g.DrawImage((Bitmap)objs[0], sRect);
                                    g.DrawRectangle(Pens.Gray, sRect);
                                }
                            }
                            else
                            {
                                // For a URL, the link text is shown centred vertically. For a
                                // local file, its name fills the top two thirds, and its
                                // last-write time and size sit right-aligned in the bottom third.
                                string s = item.Link;
                                if (IsUrlAddress(item.Link))
                                {
                                    Font f = new Font(renderer.Font.FontFamily, renderer.Font.Size - 1, FontStyle.Underline);
                                    StringFormat sf = new StringFormat();
                                    sf.LineAlignment = StringAlignment.Center;
                                    g.DrawString(s, f, Brushes.Blue, bounds, sf);
                                    sf.Dispose();
                                    f.Dispose();
                                }
                                else
                                {
                                    StringFormat sf = new StringFormat();
                                    sf.LineAlignment = StringAlignment.Center;
                                    s = Path.GetFileName(item.Link);
                                    Font f = new Font(renderer.Font.FontFamily, renderer.Font.Size - 1, FontStyle.Underline);
                                    //名前は上に寄せる
                                    Rectangle fRect = bounds;
                                    fRect.Height = bounds.Height * 2 / 3;
                                    g.DrawString(s, f, Brushes.Blue, fRect, sf);
                                    f.Dispose();

                                    bool jp = GIS.IsLangJp;
                                    System.IO.FileInfo fi = new FileInfo(item.Link);
                                    s = fi.LastWriteTime.ToString();
                                    s += "\n" + fi.Length.ToString() + (jp ? "バイト" : "Bytes");
                                    sf.Alignment = StringAlignment.Far;
                                    f = new Font(renderer.Font.FontFamily, renderer.Font.Size - 2, FontStyle.Regular);
                                    fRect.Y += bounds.Height * 2 / 3;
                                    fRect.Height = bounds.Height / 3;
                                    g.DrawString(s, f, Brushes.Gray, fRect, sf);
                                    f.Dispose();

                                    sf.Dispose();
                                }
                                g.DrawRectangle(Pens.Gray, bounds);
                            }
                        }
                        // The wrap test comes after advancing, so a cell is never drawn past the
                        // balloon's right edge.
                        itemRect.X += Interval;
                        if (itemRect.Right > dst.Right)
                        {
                            itemRect.X = left + (Interval - IconSize) / 2;
                            itemRect.Y += Interval;
                        }
                    }
                }
                if(this.TrackerVisible) DrawTracker(renderer, g);
            }

            // A user image is reloaded from disk on each draw, and the colour of its top-left
            // pixel is made transparent. Without that file, the built-in pin image is used.
            Bitmap ax = null;
            if (File.Exists(this.ImagePath))
            {
                ax = (Bitmap)Bitmap.FromFile(this.ImagePath);
                ax.MakeTransparent(ax.GetPixel(0, 0));
            }
            else
            {
                ax = Properties.Resources.PinInfo32;
            }
            if (ax != null)
            {
                Rectangle src = new Rectangle(0, 0, ax.Width, ax.Height);
                Rectangle dst = this.calcIconScreenBounds();
                g.DrawImage(ax, dst, src, GraphicsUnit.Pixel);
                ax.Dispose();
            }

            //worldmapに限らず描画したらこうする
            updateBounds();
        }

        /// <summary>
        /// Frames the balloon with a dashed green rectangle and puts 6x6 handles at its four
        /// corners and four edge midpoints. The handles go clockwise from the top-left. One more
        /// handle marks the marker point itself.
        /// </summary>
        private void DrawTracker(MapRenderer renderer, Graphics g)
        {
            Rectangle rect = this.calcBaloonScreenBounds();
            Pen pen = new Pen(Color.LightGreen);
            pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            g.DrawRectangle(pen, rect);
            pen.Dispose();
            //枠に8個
            int ix = 3;
            Rectangle rc = new Rectangle(rect.Left - ix, rect.Top - ix, 2 * ix, 2 * ix);
            Brush bs = Brushes.LawnGreen;
            pen = Pens.Black;
            g.FillRectangle(bs, rc);
            g.DrawRectangle(pen, rc);
            rc.X = rect.Left + rect.Width / 2 - ix;
            g.FillRectangle(bs, rc);
            g.DrawRectangle(pen, rc);
            rc.X = rect.Right - ix;
            g.FillRectangle(bs, rc);
            g.DrawRectangle(pen, rc);
            rc.Y = rect.Top + rect.Height / 2 - ix;
            g.FillRectangle(bs, rc);
            g.DrawRectangle(pen, rc);
            rc.Y = rect.Bottom - ix;
            g.FillRectangle(bs, rc);
            g.DrawRectangle(pen, rc);
            rc.X = rect.Left + rect.Width / 2 - ix;
            g.FillRectangle(bs, rc);
            g.DrawRectangle(pen, rc);
            rc.X = rect.Left - ix;
            g.FillRectangle(bs, rc);
            g.DrawRectangle(pen, rc);
            rc.Y = rect.Top + rect.Height / 2 - ix;
            g.FillRectangle(bs, rc);
            g.DrawRectangle(pen, rc);
            //アイコン部分に1個
            Point dst = renderer.SystemToScreen(this.X, this.Y);
            rc.X = dst.X - ix;
            rc.Y = dst.Y - ix;
            g.FillRectangle(bs, rc);
            g.DrawRectangle(pen, rc);
        }
        #region マップリスナの実装
        /// <summary>
        /// Returns true when the click was consumed. Checks run in this order: a right click inside
        /// an open balloon shows the context menu; other buttons are ignored; a click on the icon
        /// toggles the balloon before the close button is tested; then come the close button, the
        /// comment text (starts editing) and the preview area (opens the selected file).
        /// </summary>
        public bool DoClickAction(MouseEventArgs e)
        {
            MapView mv = MapView.ActiveMapView;

            if (mv == null) return false;

            Point pt = e.Location;
            if (e.Button == MouseButtons.Right && (this.ShowInfo || FlowVisible) && this.calcBaloonScreenBounds().Contains(pt))
            {
                ContextMenuStrip cm = InfomationMarker.GetContextMenu();
                if (cm != null)
                {
                    cm.Tag = this;
                    cm.Show(Cursor.Position);
                    return true;
                }
            }

            if (e.Button != MouseButtons.Left) return false;
            if (this.calcIconScreenBounds().Contains(pt))
            {
                this.ShowInfo = !this.ShowInfo;
                return true;
            }
            if (!this.ShowInfo && !FlowVisible) return false;
            if (this.calcCloseButtonScreenBounds().Contains(pt))
            {
                this.ShowInfo = false;
                return true;
            }

            Rectangle bounds = this.calcBaloonScreenBounds();    //親の座標
            if (!bounds.Contains(pt)) return false;

            int left = bounds.Left;
            int top = bounds.Top;

            Rectangle rect = this.calcTextScreenBounds(left, top);
            if (rect.Contains(pt))
            {
                BeginEdit();
                return true;
            }
            top = rect.Bottom;
            rect = this.calcImageScreenBounds(left, top);
            if(rect.Contains(pt))
            {
                if (SelectedItemIndex >= 0 && SelectedItemIndex < Items.Count)
                {
                    string f=Items[SelectedItemIndex].Link;
                    // Process.Start hands the path or URL to the shell, which opens it with the
                    // associated application.
                    Process.Start(f);
                }
                return true;
            }

            // The first click on an icon selects that item; a click on the already selected icon
            // opens it.
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Bounds.Contains(pt))
                {
                    if (SelectedItemIndex == i)
                    {
                        string f = Items[i].Link;
                        Process.Start(f);
                    }
                    else
                    {
                        SelectedItemIndex = i;
                    }
                    return true;
                }
            }

            return false;
        }
        #endregion

        #endregion
    }
}
