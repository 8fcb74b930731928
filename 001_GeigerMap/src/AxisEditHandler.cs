using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using AlnoRex;
using AlnoRex.Markers;

namespace GeigerMap
{
    /// <summary>
    /// 座標系（測線図）設定用のマウスイベントハンドラ
    /// </summary>
    public class AxisEditHandler : MapViewDefaultEventHandler
    {
        /// <summary>ステップ状態</summary>
        private enum StepStates
        {
            /// <summary>待機中</summary>
            Idle,
            /// <summary>座標系追加中の原点入力</summary>
            NewAxis,
            /// <summary>原点入力</summary>
            BasePoint,
            /// <summary>方向入力</summary>
            BaseDirection,
            /// <summary>範囲入力</summary>
            AxisRange
        };
        /// <summary>状態遷移管理用の変数</summary>
        private StepStates m_state = StepStates.Idle;

        /// <summary>座標系編集時のラバーバンド表示用クラス</summary>
        private class AxisRubber : RubberItem
        {
            /// <summary>
            /// Selects what the cursor drives: 1 moves the origin (the direction point moves with
            /// it, so the direction is kept), 2 moves the direction point, 3 sets the range.
            /// </summary>
            private int m_mode = 0;
            /// <summary>
            /// SetRangeByPoint converts through the transform of the copy's last draw, and Copy
            /// does not carry it over, so the range follows the cursor from the second draw on.
            /// </summary>
            private bool m_drawn = false;
            public AxisMarker Marker = new AxisMarker();
            //
            public void SetMode(int mode, AxisMarker marker)
            {
                // The rubber keeps its own copy; OnClick writes the result back with Copy.
                Marker.Copy(marker);
                m_mode = mode;
                m_drawn = false;
            }
            public override void DrawRubber(MapView view, Graphics g, Point cursorPos)
            {
                if (!Enable) { return; }
                PointF pos = view.ScreenToSystem(cursorPos.X, cursorPos.Y);
                if (m_mode == 1) //原点
                {
                    Marker.DirX += pos.X - Marker.X;
                    Marker.DirY += pos.Y - Marker.Y;
                    Marker.X = pos.X;
                    Marker.Y = pos.Y;
                }
                else if (m_mode == 2) //方向
                {
                    Marker.DirX = pos.X;
                    Marker.DirY = pos.Y;
                }
                else if (m_mode == 3 && m_drawn) //範囲
                {
                    Marker.SetRangeByPoint(pos.X, pos.Y);
                }
                //-
                Marker.DrawAsRubberband(view.Renderer, g);
                m_drawn = true;
            }
        };

        /// <summary>座標系編集時のラバーバンド</summary>
        private AxisRubber rb = new AxisRubber();
        /// <summary>作業中の座標系</summary>
        private AxisMarker m_marker = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AxisEditHandler()
        {
        }

        /// <summary>
        /// ダブルクリック時のイベント(プロパティの表示）
        /// </summary>
        public override void OnMouseDoubleClick(object sender, EventArgs e)
        {
            base.OnMouseDoubleClick(sender, e);
            if (m_marker != null && m_marker.Selected) m_marker.ShowPropertyForm();
        }

        /// <summary>
        /// ハンドラの開始後に呼ばれる関数
        /// </summary>
        public override void OnStart(string args)
        {
            MapView view = MapView.ActiveMapView;
            bool jp = GIS.IsLangJp;
            view.ShowGuideButton(0, jp ? "追加" : "Add", AddButtonClicked);
            view.ShowGuideButton(1, jp ? "削除" : "Delete", DeleteButtonClicked);
            view.ShowGuideButton(2, jp ? "保存" : "Save", SaveButtonClicked);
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
            // A marker hidden for an edit in progress is shown again as it was.
            foreach (GeoMarker gm in view.Markers)
            {
                if (gm is AxisMarker)
                {
                    gm.Selected = false;
                    gm.Visible = true;
                    ((AxisMarker)gm).ClosePropertyForm();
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
            bool jp = GIS.IsLangJp;
            string msg1 = "";
            string msg2 = "";
            switch (m_state)
            {
                case StepStates.Idle:          msg1 = jp ? "座標系の設定を行います。" : "Set the coordinate axes."; msg2 = jp ? "座標系を選択し、原点・方向・範囲の点をクリックしてください。" : "Select axes and click its origin, direction or range point."; break;
                case StepStates.NewAxis:       msg1 = jp ? "座標系を新規に作成します。" : "Create new axes."; msg2 = jp ? "座標系の原点位置をクリックしてください。" : "Click the origin of the axes."; break;
                case StepStates.BasePoint:     msg1 = jp ? "原点を移動します。" : "Move the origin."; msg2 = jp ? "新しい原点位置をクリックしてください。" : "Click the new origin."; break;
                case StepStates.BaseDirection: msg1 = jp ? "X軸の方向を設定します。" : "Set the direction of the X axis."; msg2 = jp ? "X軸の向く位置をクリックしてください。" : "Click a point the X axis points to."; break;
                case StepStates.AxisRange:     msg1 = jp ? "測定範囲を設定します。" : "Set the range."; msg2 = jp ? "範囲の角をクリックしてください。" : "Click the corner of the range."; break;
            }
            //-
            MapView.ActiveMapView.ShowGuide(msg1, msg2);
        }

        /// <summary>
        /// 編集を開始する
        /// </summary>
        private void StartEdit(int mode, StepStates state)
        {
            rb.SetMode(mode, m_marker);
            MoveRubberItems.Add(rb);
            // Only the rubber copy is drawn until the next click.
            m_marker.Visible = false;
            m_state = state;
            UpdateGuideMessage();
        }

        /// <summary>
        /// 追加ボタンがクリックされた際の関数
        /// </summary>
        private void AddButtonClicked(object sender, EventArgs e)
        {
            if (m_state != StepStates.Idle) return;
            // The new marker joins the view on the next click.
            m_marker = new AxisMarker();
            StartEdit(1, StepStates.NewAxis);
        }

        /// <summary>
        /// 削除ボタンがクリックされた際の関数
        /// </summary>
        private void DeleteButtonClicked(object sender, EventArgs e)
        {
            if (m_state != StepStates.Idle || m_marker == null || !m_marker.Selected) return;
            bool jp = GIS.IsLangJp;
            DialogResult result = MessageBox.Show(jp ? "座標系を削除します。よろしいですか？" : "Delete the axes?", jp ? "削除" : "Delete",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (result == DialogResult.OK)
            {
                MapView view = MapView.ActiveMapView;
                m_marker.ClosePropertyForm();
                view.RemoveMarker(m_marker);
                m_marker = null;
                view.Redraw();
            }
        }

        private void SaveButtonClicked(object sender, EventArgs e)
        {
            if (m_marker != null && m_marker.Selected) m_marker.Save();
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
                // Every Idle click rebuilds the selection; of overlapping axes the last one hit
                // is selected. The control points sit on the edge of the area, so they count as
                // hits too.
                m_marker = null;
                foreach (GeoMarker gm in view.Markers)
                {
                    AxisMarker marker = gm as AxisMarker;
                    if (marker != null)
                    {
                        marker.Selected = false;
                        if (marker.HitTest(pos.X, pos.Y) || marker.IsHitOrgCtrl(e.Location) ||
                            marker.IsHitDirCtrl(e.Location) || marker.IsHitRngCtrl(e.Location)) m_marker = marker;
                    }
                }
                //--選択しているものがあったら、その処理を開始
                if (m_marker != null)
                {
                    m_marker.Selected = true;
                    if (m_marker.IsHitOrgCtrl(e.Location)) StartEdit(1, StepStates.BasePoint);
                    else if (m_marker.IsHitDirCtrl(e.Location)) StartEdit(2, StepStates.BaseDirection);
                    else if (m_marker.IsHitRngCtrl(e.Location)) StartEdit(3, StepStates.AxisRange);
                }
                view.Redraw();
            }
            else if (m_marker != null)
            {
                // The rubber copy, last positioned by DrawRubber, is written back into the marker.
                m_marker.Copy(rb.Marker);
                if (m_state == StepStates.NewAxis) view.AddMarker(m_marker);
                m_marker.Visible = true;
                m_marker.UpdatePropertyForm();
                MoveRubberItems.Clear();
                m_state = StepStates.Idle;
                UpdateGuideMessage();
                view.Redraw();
            }
        }
    };
}
