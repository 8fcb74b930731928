/*
 * Mouse handler for creating and reshaping grids that hang off axis markers. The Add button arms a
 * new GridMarker and a rubber-band preview. In Idle, a click selects the grid under the cursor; if
 * an origin or range control was hit, it hides the grid and moves to BasePoint or GridRange. In
 * any other state the preview inside rb follows the cursor, and the next click copies it back into
 * m_marker, attaches a new grid to the axis marker under the click, shows the grid and returns to
 * Idle. m_marker and m_axisMarker are shared across these clicks and the guide buttons.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using AlnoRex;
using AlnoRex.Markers;

namespace GeigerMap
{
    /// <summary>
    /// グリッド編集用のマウスイベントハンドラ
    /// </summary>
    public class GridMarkerEditHandler : MapViewDefaultEventHandler
    {
        /// <summary>ステップ状態</summary>
        private enum StepStates
        {
            /// <summary>待機中</summary>
            Idle,
            /// <summary>グリッド追加中の基準点入力</summary>
            NewGrid,
            /// <summary>グリッド追加中の基準点入力</summary>
            BasePoint,
            /// <summary>グリッド角度入力</summary>
            BaseDirection,
            /// <summary>グリッドピッチ入力</summary>
            GridPitch,
            /// <summary>グリッド範囲入力</summary>
            GridRange
        };
        /// <summary>状態遷移管理用の変数</summary>
        private StepStates m_state = StepStates.Idle;

        /// <summary>グリッド追加時のラバーバンド表示用クラス</summary>
        private class AddingNewGridRubber : RubberItem
        {
            /// <summary>
            /// Mode 1 moves the base point, mode 3 moves the range corner and mode 2 changes
            /// nothing. The value is also passed to DrawAsRubberband.
            /// </summary>
            private int m_mode = 0;
            /// <summary>
            /// Preview copy that is edited on every redraw, so the real marker stays unchanged
            /// until OnClick copies this one back.
            /// </summary>
            public GridMarker Marker = new GridMarker( null );
            //
            public AddingNewGridRubber()
            {
            }
            public void SetMode( int mode, GridMarker marker )
            {
                // The target's current state is copied first, so the preview starts from the
                // marker as it stands.
                Marker.Copy( marker );
                m_mode = mode;
            }
            public override void DrawRubber( MapView view, Graphics g, Point cursorPos )
            {
                // A disabled rubber draws nothing.
                if (!Enable){ return; }
                // The cursor is converted to map coordinates on every draw so the preview tracks
                // the pointer.
                PointF pos = view.ScreenToSystem( cursorPos.X, cursorPos.Y );
                if( m_mode == 1 ) //基準点
                {
                    Marker.SetBasePosByMapPoint( pos.X, pos.Y );
                }
                else if( m_mode == 2 ) //基準方向
                {
                }
                else if( m_mode == 3 ) //設定範囲
                {
                    Marker.SetRangeByMapPoint( pos.X, pos.Y );
                }
                //-
                Marker.DrawAsRubberband( view.Renderer, g, m_mode );
            }
        };

        /// <summary>グリッド追加時のラバーバンド</summary>
        private AddingNewGridRubber rb = new AddingNewGridRubber();
        /// <summary>グリッド編集時の測量座標系</summary>
        private AxisMarker m_axisMarker = null;
        /// <summary>グリッド編集時の作業中グリッドマーカー</summary>
        private GridMarker m_marker = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GridMarkerEditHandler() 
        {
        }

        /// <summary>
        /// ダブルクリック時のイベント(マーカーの編集）
        /// </summary>
        public override void OnMouseDoubleClick(object sender, EventArgs e)
        {
            // Opens the property form of the first selected grid in each axis marker; the break
            // leaves only the inner loop.
            base.OnMouseDoubleClick(sender, e);
            MapView view = MapView.ActiveMapView;
            var pPos = view.PointToClient(Cursor.Position);
            PointF pos = view.ScreenToSystem(pPos.X, pPos.Y);
            //-
            foreach (GeoMarker gm in view.Markers)
            {
                if (gm is AxisMarker)
                {
                    AxisMarker marker = (AxisMarker)gm;
                    foreach (GridMarker g in marker.Grids)
                    {
                        if (g.Selected)
                        {
                            g.ShowPropertyForm();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ハンドラの開始後に呼ばれる関数
        /// </summary>
        public override void OnStart(string args)
        {
            MapView view = MapView.ActiveMapView;
            // Four guide buttons in slots 0 to 3 route to the click handlers below.
            view.ShowGuideButton(0, "追加", AddButtonClicked);
            view.ShowGuideButton(1, "編集", EditButtonClicked);
            view.ShowGuideButton(2, "削除", DeleteButtonClicked);
            view.ShowGuideButton(3, "保存", SaveButtonClicked);
            //-
            UpdateGuideMessage();
            view.Redraw();
            base.OnStart(args);
        }

        /// <summary>
        /// ハンドラの終了直前に呼ばれる関数
        /// </summary>
        public override void OnExit()
        {
            MapView view = MapView.ActiveMapView;
            // A grid hidden while its base point or range was being dragged is made visible again,
            // so leaving in the middle of an edit does not remove it from view.
            if ((m_state == StepStates.BasePoint || m_state == StepStates.GridRange) && m_marker != null)
            {
                m_marker.Visible = true;
            }
            // Drop the rubber preview and deselect every axis marker and grid so no selection
            // outlives the handler.
            MoveRubberItems.Clear();
            m_state = StepStates.Idle;
            foreach (GeoMarker gm in view.Markers)
            {
                if (gm is AxisMarker)
                {
                    gm.Selected = false;
                    foreach (GridMarker g in ((AxisMarker)gm).Grids) g.Selected = false;
                }
            }
            view.HideGuide();
            view.Redraw();
            base.OnExit();
        }

        /// <summary>
        /// 現在の編集ステップに応じたガイドメッセージを更新する
        /// </summary>
        private void UpdateGuideMessage()
        {
            string msg1 = "";
            string msg2 = "";

            // Only Idle and NewGrid have texts; every other state shows two empty lines.
            switch (m_state) 
            {
                case StepStates.Idle:       msg1 = "グリッドの編集を行います。"; msg2 = "編集するグリッドを選択してください。"; break;
                case StepStates.NewGrid:    msg1 = "グリッドを新規に作成します。"; msg2 = "グリッドの原点位置をクリックしてください。"; break;
            }
            //-
            MapView.ActiveMapView.ShowGuide(msg1, msg2);
        }

        /// <summary>
        /// 追加ボタンがクリックされた際の関数
        /// </summary>
        private void AddButtonClicked(object sender, EventArgs e)
        {
            MapView view = MapView.ActiveMapView;
            AxisMarker marker = null;
            //-
            foreach (GeoMarker gm in view.Markers)
            {
                // Only the first axis marker in the list is used here; with none, the button does
                // nothing.
                if (gm is AxisMarker) 
                { 
                    marker = (AxisMarker)gm;
                    break;
                }
            }
            //-
            if (marker != null)
            {
                //基準座標系上にグリッドを作る
                m_state = StepStates.NewGrid;
                // The axis passed here is provisional, because the placing click reassigns
                // BaseAxis to the axis marker it lands on.
                m_marker = new GridMarker(marker);
                rb.SetMode(1, m_marker);
                // Registering the rubber makes the preview follow the mouse until the next click.
                MoveRubberItems.Add(rb);
            }
        }

        /// <summary>
        /// 編集ボタンがクリックされた際の関数
        /// </summary>
        private void EditButtonClicked(object sender, EventArgs e)
        {
            // Cancelling a new grid just drops it, since it was never added to an axis marker.
            if (m_state == StepStates.NewGrid)
            {
                m_marker = null;
                MoveRubberItems.Clear();
            }
            else if ((m_state == StepStates.BasePoint || m_state == StepStates.GridRange) && m_marker != null)
            {
                // A grid hidden for editing is shown again with its old geometry, because the
                // preview is discarded rather than copied back.
                m_marker.Visible = true;
                MoveRubberItems.Clear();
                MapView.ActiveMapView.Redraw();
            }
            //
            m_state = StepStates.Idle;
        }

        /// <summary>
        /// 削除ボタンがクリックされた際の関数
        /// </summary>
        private void DeleteButtonClicked(object sender, EventArgs e)
        {
            // m_axisMarker is set by the last Idle click that hit a grid and cleared by an Idle
            // click that hit none.
            if (m_axisMarker != null)
            {
                MapView view = MapView.ActiveMapView;
                foreach (GridMarker gm in m_axisMarker.Grids)
                {
                    if (gm.Selected)
                    {
                        DialogResult result = MessageBox.Show("グリッドを削除します。よろしいですか？", "削除",
                            MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                        if (result == DialogResult.OK)
                        {
                            // The loop stops right after the removal, so one click deletes at most
                            // one grid. A Cancel answer moves on and asks about the next selected
                            // grid.
                            m_axisMarker.Grids.Remove(gm);
                            view.Redraw();
                            break;
                        }
                    }
                }
            }
        }

        private void SaveButtonClicked(object sender, EventArgs e)
        {
            // Saves the axis marker of the last selected grid; nothing happens while none is set.
            if (m_axisMarker != null) m_axisMarker.Save();
        }


        ///<summary>
        ///マウスクリック時に呼ばれるイベント関数
        ///</summary>
        ///<param name="sender">イベント送信元</param>
        ///<param name="e">イベントデータ</param>
        public override void OnClick(object sender, MouseEventArgs e)
        {
            MapView view = MapView.ActiveMapView;
            PointF pos = view.ScreenToSystem(e.X, e.Y);
            //--
            if (m_state == StepStates.Idle)
            {
                // Every grid is deselected and retested. Where grids overlap, the last hit in list
                // order becomes m_marker.
                m_axisMarker = null;
                m_marker = null;
                foreach (GeoMarker gm in view.Markers)
                {
                    if (gm is AxisMarker) 
                    { 
                        AxisMarker marker = (AxisMarker)gm;
                        foreach (GridMarker g in marker.Grids)
                        {
                            g.Selected = false;
                            if (g.HitTest(pos.X, pos.Y)) 
                            { 
                                g.Selected = true;
                                m_marker = g;
                                m_axisMarker = g.BaseAxis;
                            }
                        }
                    }
                }
                //--選択しているものがあったら、その処理を開始
                if (m_marker != null && m_marker.Selected)
                {
                    // Control hits are tested with the screen location e.Location, not the map
                    // point. The origin control wins when both are hit.
                    if (m_marker.IsHitOrgCtrl(e.Location))
                    {
                        rb.SetMode( 1, m_marker );
                        MoveRubberItems.Add(rb);
                        // The real grid is hidden while the preview stands in for it.
                        m_marker.Visible = false;
                        m_state = StepStates.BasePoint;
                    }
                    else if (m_marker.IsHitRngCtrl(e.Location))
                    {
                        rb.SetMode(3, m_marker);
                        MoveRubberItems.Add(rb);
                        m_marker.Visible = false;
                        m_state = StepStates.GridRange;
                    }
                }
                view.Redraw();
            }
            else  //すでに選択しているグリッドマーカーを編集（グリッド線を追加するなど
            {
                // In any non-Idle state, this click commits the preview.
                if (m_marker != null)
                {
                    // Copying back applies the base point or range the preview was tracking.
                    m_marker.Copy( rb.Marker );
                    //--新規登録ならば
                    if (m_state == StepStates.NewGrid)
                    {
                        // A new grid is attached only to an axis marker that contains the click.
                        // If none does, the grid is dropped, but the state still returns to Idle.
                        foreach (GeoMarker gm in view.Markers)
                        {
                            if (gm is AxisMarker && ((AxisMarker)gm).HitTest(pos.X, pos.Y))
                            {
                                m_axisMarker = (AxisMarker)gm;
                                m_marker.BaseAxis = m_axisMarker;
                                // The click point becomes the grid's base position in the axis
                                // chosen just above.
                                m_marker.SetBasePosByMapPoint(pos.X, pos.Y);
                                m_axisMarker.Grids.Add(m_marker);
                                break;
                            }
                        }
                    }
                    //--
                    m_marker.Visible = true;
                    m_marker.UpdatePropertyForm();
                    MoveRubberItems.Clear();
                    // Clearing the rubber and returning to Idle ends every edit in one click,
                    // whether it moved the origin, moved the range or placed a new grid.
                    m_state = StepStates.Idle;
                    UpdateGuideMessage();
                    view.Redraw();
                }
                else
                {
                }
            }
        }

        /// <summary>
        /// マウスドラッグ開始時に呼ばれるイベント関数
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントデータ</param>
        /// <param name="pos">マウスダウン時のポジション</param>
        public override void OnDragStart(object sender, MouseEventArgs e, Point pos)
        {
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
            }
            // Drags fall through to the default map handling.
            base.OnDragStart(sender, e, pos);
        }

        /// <summary>
        /// マウスドラッグ終了時に呼ばれるイベント関数
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントデータ</param>
        public override void OnDragDrop(object sender, MouseEventArgs e)
        {
            MapView view = MapView.ActiveMapView;
            base.OnDragDrop(sender, e);
        }
    };
}
