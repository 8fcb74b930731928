/*
 * Mouse handler that adds and removes measurement points on grid lattice points. In Idle, a left
 * click adds a point at the lattice key SearchGridPoint finds under the cursor, and a right click
 * removes it. The add-all and delete-all buttons arm a one-shot state: the next click on a grid
 * fills or empties it, then the handler returns to Idle. A Shift drag replays OnClick on each
 * mouse move, so points change along the drag path. The Save button writes the axis marker of the
 * last grid clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using AlnoRex;
using AlnoRex.Markers;

namespace GeigerMap
{
    /// <summary>
    /// グリッド編集用のマウスイベントハンドラ
    /// </summary>
    public class GridPointEditHandler : MapViewDefaultEventHandler
    {
        /// <summary>ステップ状態</summary>
        private enum StepStates
        {
            /// <summary>待機中</summary>
            Idle,
            /// <summary>グリッドに計測点を追加(全追加）</summary>
            AddAll,
            /// <summary>グリッドの計測点を削除（全削除）</summary>
            DeleteAll,
        };
        /// <summary>状態遷移管理用の変数</summary>
        private StepStates m_state = StepStates.Idle;
        /// <summary>矩形の範囲指定用に使う一時的なラバーバンド</summary>
        private RectangleRubberItem m_rectRubber = new RectangleRubberItem();
        /// <summary>グリッド編集時の測量座標系</summary>
        private AxisMarker m_axisMarker = null;
        /// <summary>ドラッグ中のときに真となる</summary>
        private bool m_isShiftDragging = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GridPointEditHandler() 
        {
            // Dark blue outline for the rectangle rubber.
            m_rectRubber.Color = Color.DarkBlue;
        }

        /// <summary>
        /// ハンドラの開始後に呼ばれる関数
        /// </summary>
        public override void OnStart(string args)
        {
            MapView view = MapView.ActiveMapView;
            //--
            view.ShowGuideButton(0, "全追加", AddButtonClicked);
            view.ShowGuideButton(1, "全削除", DeleteButtonClicked);
            view.ShowGuideButton(2, "保存", SaveButtonClicked);
            //--
            UpdateGuideMessage();
            view.Redraw();
            //--
            base.OnStart(args);
        }

        /// <summary>
        /// ハンドラの終了直前に呼ばれる関数
        /// </summary>
        public override void OnExit()
        {
            MapView view = MapView.ActiveMapView;
            // The guide bar is hidden before control passes back to the base handler's exit.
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

            switch (m_state)
            {
                // The Idle text lists the mouse bindings that OnClick and the drag code implement.
                case StepStates.Idle: msg1 = "計測点の編集を行います。"; msg2 = "[左ｸﾘｯｸ]追加　[右ｸﾘｯｸ]削除　[SHIFT+ﾄﾞﾗｯｸﾞ]連続操作"; break;
                case StepStates.AddAll: msg1 = "グリッドの全ての格子点に計測点を追加します。"; msg2 = "グリッドを選択してください。"; break;
                case StepStates.DeleteAll: msg1 = "グリッドの全ての計測点を削除します。"; msg2 = "グリッドを選択してください。"; break;
            }
            //-
            MapView.ActiveMapView.ShowGuide(msg1, msg2);
        }

        /// <summary>
        /// 全追加ボタンがクリックされた際の関数
        /// </summary>
        private void AddButtonClicked(object sender, EventArgs e)
        {
            // Only arms the state; the change happens on the next click that hits a grid.
            m_state = StepStates.AddAll;
            UpdateGuideMessage();
        }

        /// <summary>
        /// 削除ボタンがクリックされた際の関数
        /// </summary>
        private void DeleteButtonClicked(object sender, EventArgs e)
        {
            m_state = StepStates.DeleteAll;
            UpdateGuideMessage();
        }


        private void SaveButtonClicked(object sender, EventArgs e)
        {
            // m_axisMarker comes from the last click that hit a grid, so Save writes that grid's
            // axis and does nothing before any such click.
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
            //--選択座標系
            foreach (GeoMarker gm in view.Markers)
            {
                // Clears selection on every axis marker before the search.
                if (gm is AxisMarker) gm.Selected = false;
            }
            //--編集対象のグリッド検索
            foreach (GeoMarker gm in view.Markers)
            {
                if (!(gm is AxisMarker)) continue;
                //--
                AxisMarker marker = (AxisMarker)gm;
                // Axis markers that do not contain the point are skipped before their grids are
                // tested.
                if (!marker.HitTest(pos.X, pos.Y)) continue;
                //-
                foreach (GridMarker g in marker.Grids)
                {
                    if (!g.HitTest(pos.X, pos.Y)) continue;
                    // Recorded even when the click changes nothing, so Save targets this axis.
                    m_axisMarker = g.BaseAxis;
                    //-
                    if (m_state == StepStates.Idle) //直接編集
                    {
                        // Null when no lattice key is found at the point; the search then moves on
                        // to the next grid.
                        string dotkey = g.SearchGridPoint(pos.X, pos.Y);
                        if (dotkey != null)
                        {
                            if (e.Button == MouseButtons.Left)
                            {
                                //追加
                                if (!g.GridPoints.ContainsKey(dotkey))
                                {
                                    // The ContainsKey check above keeps Add from meeting an
                                    // existing key; a new point starts with value 0.
                                    g.GridPoints.Add(dotkey, new GridPoint(dotkey, 0));
                                    view.Redraw();
                                    // Returning after the first change means one click edits one
                                    // grid, even where grids overlap. A click that changes nothing
                                    // keeps searching later grids.
                                    return;
                                }
                            }
                            else if (e.Button == MouseButtons.Right)
                            {
                                //削除
                                if (g.GridPoints.ContainsKey(dotkey))
                                {
                                    g.GridPoints.Remove(dotkey);
                                    view.Redraw();
                                    return;
                                }
                            }
                        }
                    }
                    else if (m_state == StepStates.AddAll) //全追加
                    {
                        // One-shot: fill this grid, return to Idle and restore the Idle guide
                        // text.
                        g.AddAll();
                        view.Redraw();
                        m_state = StepStates.Idle;
                        UpdateGuideMessage();
                        return;
                    }
                    else if (m_state == StepStates.DeleteAll) //全削除
                    {
                        // Removes every point of the hit grid only; other grids keep theirs.
                        g.GridPoints.Clear();
                        view.Redraw();
                        m_state = StepStates.Idle;
                        UpdateGuideMessage();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// マウスの移動時に呼ばれるイベント関数
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントデータ</param>
        public override void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (m_isShiftDragging)
            {
                // While a Shift drag runs, every move is treated as a click. Since e.Button holds
                // the pressed button, a left drag keeps adding and a right drag keeps deleting.
                OnClick(sender, e);
            }
            base.OnMouseMove(sender, e);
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
                // Shift drags skip the default drag handling and turn on the replay in OnMouseMove
                // instead.
                m_isShiftDragging = true;
            }
            else base.OnDragStart(sender, e, pos);
        }

        /// <summary>
        /// マウスドラッグ終了時に呼ばれるイベント関数
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントデータ</param>
        public override void OnDragDrop(object sender, MouseEventArgs e)
        {
            // Cleared on every drop, so the replay stops as soon as the button is released.
            m_isShiftDragging = false;
            //--
            MapView view = MapView.ActiveMapView;
            // The rectangle path runs only when a drag rubber is registered; otherwise the default
            // drop handling applies.
            if (view != null && DragRubberItems.Count > 0)
            {
                //--範囲情報
                DragRubberItems.Remove(m_rectRubber);
                PointF p1 = view.ScreenToSystem(e.X, e.Y);
                PointF p2 = view.ScreenToSystem(DownPos.X, DownPos.Y);
                // Corners are ordered min then max, whatever the drag direction. For example,
                // dragging from (50, 80) to (20, 100) gives 20, 80, 50, 100.
                double[] coord = new double[] {
                    Math.Min(p2.X, p1.X), Math.Min(p2.Y, p1.Y), 
                    Math.Max(p2.X, p1.X), Math.Max(p2.Y, p1.Y)
                };
                //--範囲検索オブジェクトを作成
                GeoSearchRect cond = new GeoSearchRect();
                cond.Boundary = Boundary.Intersect;
                cond.XS = coord[0];
                cond.YS = coord[1];
                cond.XE = coord[2];
                cond.YE = coord[3];

                //範囲内のオブジェクトの結果表示用のレジェンドを作成
                GeoLegend leg = new GeoLegend(GeoObjTypes.Rect);
                leg.BrushStyle = "Solid";
                leg.BrushColor = Color.Blue;
                leg.BrushAlpha = 0.1;
                leg.PenColor = Color.DarkBlue;
                leg.PenWidth = 2;
                //--
                view.Redraw();
            }
            else base.OnDragDrop(sender, e);
        }

        /// <summary>
        /// キー入力時のイベント処理関数
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントデータ</param>
        public override void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Return)
            {
            }
            else if (e.KeyData == Keys.Back)
            {
                // Backspace replays a right click at client point (0, 0), so it runs the delete
                // path for whatever lattice point lies at the view's top-left corner.
                OnClick(sender, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0));
            }
            base.OnKeyDown(sender, e);
        }
    }
    ;
}
