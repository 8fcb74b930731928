/*
 * Draws a map-view button for placing photo files along a track and runs the import behind it. A
 * mouse press lists every open TrkMapSource in a context menu whose items carry the map ID in Tag,
 * and choosing one opens a multi-select file dialog. The track turns each chosen file's last-write
 * time into a longitude and latitude, and the file becomes a point plus an InfomationMarker on the
 * current map source. When merging is requested, a photo close enough to a marker made earlier in
 * the same import is added to that marker instead.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using AlnoRex.CtrlHelpers;
using AlnoRex.Markers;
using System.Collections;
using AlnoRex.Commands.Edit;

namespace AlnoRex
{
    /// <summary>
    /// TrackToInfoSkin：スキン
    /// </summary>
    public class TrackToInfoSkin : SkinItem
    {
        /// <summary>
        /// Reused for every press: its items are rebuilt in OnMouseDown, and it is disposed in
        /// Dispose.
        /// </summary>
        ContextMenuStrip m_menu = new ContextMenuStrip();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="view"></param>
        public TrackToInfoSkin(MapView view): base(view)
        {
            // Bounds depend on the view size, so they are set here and again on every resize.
            UpdateBounds();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            m_menu.Dispose();
        }

        /// <summary>
        /// サイズ変更
        /// </summary>
        public override void OnViewResize()
        {
            UpdateBounds();
        }

        private void UpdateBounds()
        {
            int size = TrackToInfoSkin.DefaultButtonSize;
            int margin = TrackToInfoSkin.DefaultMarginSize;
            // Taller views put the button just below the vertical middle, and shorter ones shift
            // it down one more button height; for an 800x600 view the first branch gives x = 800 -
            // size - margin and y = 300 + margin.
            if (this.View.Height > 400)
            {
                this.Bounds = new Rectangle(View.Width - size - margin, View.Height / 2 + margin, size, size);
            }
            else
            {
                this.Bounds = new Rectangle(View.Width - size - margin, View.Height / 2 + margin + size, size, size);
            }
        }

        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="g"></param>
        public override void DrawSkin(Graphics g)
        {
            if (!this.Visible) { return; }

            //--- ボタン, テキスト
            Bitmap buttonWhite = Properties.Resources.ButtonGray;
            if (buttonWhite != null)
            {
                AlnoRex.CtrlHelpers.Image.DrawImageButton(g, buttonWhite, this.Bounds, "", Color.Black, View.Font,
                    ContentAlignment.MiddleCenter);
                buttonWhite.Dispose();
            }

            //--- ボタン画像
            Bitmap bmp = Properties.Resources.DegicameIcon64;
            if (bmp != null)
            {
                int size = TrackToInfoSkin.DefaultButtonSize;
                // Centres the icon within Bounds; with the square Bounds from UpdateBounds both
                // offsets are zero.
                g.DrawImage(bmp, Bounds.Left + (Bounds.Width - size) / 2, Bounds.Top + (Bounds.Height - size) / 2,
                    size, size);
                bmp.Dispose();
            }
        }

        /// <summary>
        /// マウスダウン
        /// </summary>
        /// <param name="e"></param>
        public override void OnMouseDown(MouseEventArgs e)
        {
            // Clearing first keeps the menu in step with the maps open right now, so a closed
            // track no longer appears.
            m_menu.Items.Clear();

            //--- トラックファイルのみのメニュー 
            for (int i = 0; i < GIS.Maps.Count; i++)
            {
                MapSource mpsrc = GIS.Maps[i];
                if (mpsrc is TrkMapSource)
                {
                    bool isJp = GIS.IsLangJp;
                    ToolStripMenuItem item = new ToolStripMenuItem();
                    item.Text = isJp ? mpsrc.MapName + "を使ってデジカメ画像を配置する" : "place digital photo images using track file '" + mpsrc.MapName + "'";
                    item.Click += new EventHandler(this.MenuClicked);
                    // MenuClicked casts this Tag back to int to find the track, so it must stay
                    // the MapID.
                    item.Tag = mpsrc.MapID;
                    m_menu.Items.Add(item);
                }
            }
            // With no track open there is nothing to place photos on, so a message replaces an
            // empty menu.
            if (m_menu.Items.Count > 0)
            {
                m_menu.Show(Cursor.Position);
            }
            else
            {
                bool isJp = GIS.IsLangJp;
                MessageBox.Show(isJp ? "最初にトラックファイルを開いてください。" :
                    "Open track file first.");
            }
        }

        private void MenuClicked(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = true;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                //--- 位置合わせの距離（デフォルトは無し：0）
                double distMargeRange = 0;
                // The merge form appears only for two or more files, so a single file always keeps
                // the zero range; cancelling the form or leaving merging off also keeps it at
                // zero.
                if (dlg.FileNames.Length >= 2)
                {
                    DegicameImageImportForm frm = new DegicameImageImportForm();
                    if (frm.ShowDialog(GIS.AppMainForm) == DialogResult.OK)
                    {
                        if (frm.IsMargePoints)
                        {
                            distMargeRange = frm.MargeRange;
                        }
                    }
                    frm.Dispose();
                }

                //--- まとめた情報ウインドウ
                int trackID = (int)((ToolStripMenuItem)sender).Tag;
                TrkMapSource trackSrc = (TrkMapSource)GIS.Maps.GetByMapID(trackID);
                // Holds only markers created in this import, so a photo is never merged into a
                // marker that existed before.
                ArrayList list1 = new ArrayList();
                //--- デジカメ画像を追加する
                foreach (string path in dlg.FileNames)
                {
                    //--- ファイルの更新日時からトラック上の座標を取得する
                    FileInfo fi = new FileInfo(path);
                    DateTime dt = fi.LastWriteTime;
                    string fileName = Path.GetFileName(path);
                    double lng = 0;
                    double lat = 0;
                    // Files whose time the track cannot place are skipped, with no marker and no
                    // message.
                    if (trackSrc.GetPositionFromTime(dt, ref lng, ref lat))
                    {
                        // New points and markers go into the current map source, not into the
                        // track picked from the menu.
                        MapSource mpsrc = GIS.Maps.Current;

                        //--- 位置を合わせて集計する場合
                        //--- まずは既存の情報ウインドウに合致しないか調べる
                        bool existed = false;
                        if (distMargeRange > 0)
                        {
                            // The new photo and each earlier marker go through the same transform,
                            // so the distance is taken in one planar system and compared with the
                            // range from the form.
                            AlnoRex.Coordinate.GeoTransrator gt =
                                new AlnoRex.Coordinate.GeoTransrator(
                                GIS.SystemCoord, AlnoRex.Coordinate.GeoCoords.Japan19W, lng, lat);
                            gt.AxisSwap = true;
                            double basisX = 0;
                            double basisY = 0;
                            gt.Convert(lng, lat, ref basisX, ref basisY);
                            // The first marker within range wins, so file order matters: with
                            // photos A, B and C, where B lies within range of A and C of neither,
                            // A and C each get a marker and B joins A's items.
                            foreach (InfomationMarker infmkr in list1)
                            {
                                double dd1 = 0;
                                double dd2 = 0;
                                gt.Convert(infmkr.X, infmkr.Y, ref dd1, ref dd2);
                                //--- 距離判定
                                if (LanvinexMath.Distance(basisX, basisY, dd1, dd2) <= distMargeRange)
                                {
                                    infmkr.Items.Add(new InfomationMarkerItem(path));
                                    existed = true;
                                    break;
                                }
                            }
                        }

                        //--- 既存のウインドウに見つからなかったら新規のウインドウを追加する
                        if (!existed)
                        {
                            GeoPoint pt = new GeoPoint();
                            pt.X = lng;
                            pt.Y = lat;
                            pt.ExtAttrs = new ArrayList();
                            // ExtAttrs order is edit time, file name, label, and the file name
                            // fills both of the last two.
                            pt.ExtAttrs.Add(dt.ToString()); //--- 編集日時
                            pt.ExtAttrs.Add(fileName);      //--- ファイル名
                            pt.ExtAttrs.Add(fileName);      //--- ラベル名
                            GeoObjID ptid = mpsrc.AddGeoObject(pt);

                            InfomationMarker marker = new InfomationMarker();
                            marker.Comment = fileName;
                            marker.Items.Add(new InfomationMarkerItem(path));
                            marker.X = lng;
                            marker.Y = lat;
                            // Setting ObjID to the id returned by AddGeoObject ties the marker to
                            // its point.
                            marker.ObjID = ptid;
                            mpsrc.Markers.Add(marker);
                            list1.Add(marker);
                        }
                    }
                }
                // One redraw after the loop shows every marker added.
                this.View.Redraw();
            }
            // The dialog is disposed whether or not it was confirmed.
            dlg.Dispose();
        }
    }
}
