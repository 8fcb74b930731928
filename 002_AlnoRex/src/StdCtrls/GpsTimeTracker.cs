/*
 * A control that replays a recorded GPS track. A track bar from 0 to 1000 sets the shown fraction
 * in tenths of a percent. Each change redraws the track line on Map.TrackMarker, updates the
 * distance label, and moves or redraws the active map view. The play panel's left, middle and
 * right thirds start reverse playback, stop, and start forward playback. A 100 ms timer then moves
 * the bar by m_playTick units per tick, and repeated clicks double the speed.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace AlnoRex.StdCtrls
{
    /// <summary>
    /// GPS の移動経過を再生表示するコントロールです。
    /// </summary>
    public class GpsTimeTracker : UserControl
    {
        private TrackBar trackBar;
        private Label label1;
        private Label label2;
        private Label labelGage;
        Panel panelPlayButtons;

        #region Windows フォーム デザイナで生成されたコード

        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            // The play timer is stopped and unhooked before the designer components are disposed.
            if (disposing && m_playTimer != null)
            {
                m_playTimer.Stop();
                m_playTimer.Tick -= this.OnPlayTimer;
                m_playTimer.Dispose();
                m_playTimer = null;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナで生成されたコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.trackBar = new System.Windows.Forms.TrackBar();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labelGage = new System.Windows.Forms.Label();
            this.panelPlayButtons = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar)).BeginInit();
            this.SuspendLayout();
            // 
            // trackBar
            // 
            this.trackBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trackBar.LargeChange = 50;
            this.trackBar.Location = new System.Drawing.Point(1, 16);
            this.trackBar.Maximum = 1000;
            this.trackBar.Name = "trackBar";
            this.trackBar.Size = new System.Drawing.Size(395, 45);
            this.trackBar.SmallChange = 10;
            this.trackBar.TabIndex = 0;
            this.trackBar.TabStop = false;
            this.trackBar.TickFrequency = 10;
            this.trackBar.Scroll += new System.EventHandler(this.trackBar_Scroll);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 18);
            this.label1.TabIndex = 1;
            this.label1.Text = "Start";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(357, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 18);
            this.label2.TabIndex = 1;
            this.label2.Text = "Finish";
            // 
            // labelGage
            // 
            this.labelGage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelGage.Location = new System.Drawing.Point(47, 0);
            this.labelGage.Name = "labelGage";
            this.labelGage.Size = new System.Drawing.Size(304, 18);
            this.labelGage.TabIndex = 1;
            this.labelGage.Text = "0%";
            this.labelGage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelGage.MouseMove += new System.Windows.Forms.MouseEventHandler(this.GpsTimeTracker_MouseMove);
            // 
            // panelPlayButtons
            // 
            this.panelPlayButtons.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.panelPlayButtons.BackgroundImage = global::AlnoRex.Properties.Resources.PlayButton16;
            this.panelPlayButtons.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.panelPlayButtons.Location = new System.Drawing.Point(308, 2);
            this.panelPlayButtons.Name = "panelPlayButtons";
            this.panelPlayButtons.Size = new System.Drawing.Size(48, 16);
            this.panelPlayButtons.TabIndex = 2;
            this.panelPlayButtons.MouseClick += new System.Windows.Forms.MouseEventHandler(this.panelPlayButtons_MouseClick);
            // 
            // GpsTimeTracker
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.panelPlayButtons);
            this.Controls.Add(this.labelGage);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.trackBar);
            this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)(128));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "GpsTimeTracker";
            this.Size = new System.Drawing.Size(398, 48);
            this.Load += new System.EventHandler(this.Ctrl_Load);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.GpsTimeTracker_MouseMove);
            ((System.ComponentModel.ISupportInitialize)(this.trackBar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #endregion

        /// <summary>
        /// コントロールにマップレンダラを設定します。
        /// </summary>
        public TrkMapSource Map = null;

        public GpsTimeTracker()
        {
            // この呼び出しは、Windows フォーム デザイナで必要です。
            InitializeComponent();
        }

        private void Ctrl_Load(object sender, EventArgs e)
        {
            // Refreshes the label and track line once the control is loaded, with the bar at its
            // initial position.
            this.trackBar_Scroll(this, null);
        }

        /// <summary>
        /// トラックバーをスクロールしたイベント。
        /// </summary>
        private void trackBar_Scroll(object sender, EventArgs e)
        {
            // Bar values are tenths of a percent, so 537 gives 53.7.
            var per = ((double)trackBar.Value) / 10;
            this.labelGage.Text = per.ToString() + "%";
            if (Map != null && Map.TrackMarker != null)
            {
                Map.TrackMarker.ShowTrackLine(per);
                var total_len = Map.TrackMarker.TotalLength;
                // For example, a 2500 m track at 40% gives 1000 m, shown as
                // "1.00[km]/2.50[km](40%)". Values under 1000 m show whole metres.
                var len = total_len * per / 100.0;
                string disp_len = (len < 1000) ? string.Format("{0}[m]", (int)len) : string.Format("{0:F2}[km]", len/1000.0);
                string disp_total_len = (total_len < 1000) ? string.Format("{0}[m]", (int)total_len) : string.Format("{0:F2}[km]", total_len / 1000.0);
                this.labelGage.Text = string.Format("{0}/{1}({2}%)", disp_len, disp_total_len, per);
                {
                    var view = MapView.ActiveMapView;
                    var curr_pt = Map.TrackMarker.CurrFlagPos;
                    // When the flag leaves the middle 60% of the view in either direction,
                    // MoveView is called with its position; in an 800-pixel-wide view that means x
                    // below 160 or above 640. Otherwise the view only redraws, and PointF.Empty
                    // counts as having no flag position.
                    if (curr_pt != PointF.Empty && (curr_pt.X < view.Width * 0.2 || curr_pt.X > view.Width * 0.8 || curr_pt.Y < view.Height * 0.2 || curr_pt.Y > view.Height * 0.8))
                        view.MoveView((int)curr_pt.X,(int)curr_pt.Y);
                    else
                        view.Redraw();
                }
            }
        }

        private void GpsTimeTracker_MouseMove(object sender, MouseEventArgs e)
        {
            //トラックバー操作有効、無効変更。
            trackBar.Enabled = trackBar.Bounds.Contains(e.Location);
        }

        Timer m_playTimer = null;
        /// <summary>
        /// Playbuttonsクリック時の処理。
        /// </summary>
        private void panelPlayButtons_MouseClick(object sender, MouseEventArgs e)
        {
            Control panel = this.panelPlayButtons;
            // The left third plays backwards. Repeated clicks step through -1, -2, ... up to -64,
            // and the next click drops back to -1.
            if (e.X < panel.Width / 3)
            {
                if (m_playTick < 0 && m_playTick > -64)
                    m_playTick *= 2;
                else
                    m_playTick = -1;
                StartTimer();
            }
            else if (e.X > panel.Width * 2 / 3)
            {
                // The right third doubles the forward speed the same way. Because m_playTick
                // starts at 1, the first forward click goes straight to 2; after a stop it is 0,
                // so the next forward click starts at 1.
                if (m_playTick > 0 && m_playTick < 64)
                    m_playTick *= 2;
                else
                    m_playTick = 1;
                StartTimer();
            }
            else
            {
                // The middle third stops playback and resets the step to 0.
                m_playTick = 0;
                StopTimer();
            }
        }

        /// <summary>
        /// タイマー開始。
        /// </summary>
        private void StartTimer()
        {
            if (m_playTimer == null)
            {
                // The timer is created lazily and disposed on every stop, so each start after a
                // stop builds a new one.
                m_playTimer = new Timer();
                m_playTimer.Interval = 100;
                m_playTimer.Tick += new EventHandler(this.OnPlayTimer);
            }
            m_playTimer.Start();
            //トラックバー無効にする
            this.trackBar.Enabled = false;
        }
        /// <summary>
        /// タイマー停止。
        /// </summary>
        private void StopTimer()
        {
            if (m_playTimer != null)
            {
                m_playTimer.Stop();
                m_playTimer.Tick -= this.OnPlayTimer;
                m_playTimer.Dispose();
                m_playTimer = null;
            }
            //トラックバー有効にする
            this.trackBar.Enabled = true;
        }

        /// <summary>
        /// The signed bar step per tick. At 1, the bar moves 10 units, or 1% of the track, per
        /// second.
        /// </summary>
        int m_playTick = 1;
        /// <summary>
        /// タイマー処理。
        /// </summary>
        private void OnPlayTimer(object sender, EventArgs e)
        {
            //倍速処理。
            int v = this.trackBar.Value + m_playTick;
            // Reaching either end clamps the bar there and stops playback.
            if (v <= this.trackBar.Minimum)
            {
                this.trackBar.Value = this.trackBar.Minimum;
                this.StopTimer();
            }
            else if (v >= this.trackBar.Maximum)
            {
                this.trackBar.Value = this.trackBar.Maximum;
                this.StopTimer();
            }
            else
            {
                trackBar.Value += m_playTick;
            }
            // Setting Value from code does not raise the track bar's Scroll event, so the update
            // is called directly.
            this.trackBar_Scroll(null, null);
        }

    }
}
