/*
 * Draws a map scale bar as a label whose width matches a round ground distance. UpdateScale picks
 * the distance and then sizes and places the label; OnPaint draws ticks and a baseline only when a
 * label text is set.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
    /// <summary>地図の縮尺を表示するスケールバー</summary>
    public partial class ScaleBar : Label
    {
        /// <summary>
        /// Parallel to m_lavels by index and in ascending order, which the search from the end
        /// relies on to find the largest length that fits.
        /// </summary>
        private double[] m_length = { 1, 10, 100, 250, 500, 
                                    1000, 5000, 10000, 20000, 50000, 
                                    100000, 200000, 500000, 1000000 };
        private string[] m_lavels = { "1m", "10m", "100m", "250m", "500m", 
                                    "1km", "5km", "10km", "20km", "50km", 
                                    "100km", "200km", "500km", "1000km" };

        public ScaleBar()
        {
            InitializeComponent();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.Text == "")
                return;
            base.OnPaint(e);

            // オリエンテーション風の固定メモリを表示
            Pen p = new Pen(Color.Black, 1);
            e.Graphics.DrawLine(p, 0, this.Height - 5, 0, this.Height - 1);
            e.Graphics.DrawLine(p, this.Width - 1, this.Height - 5, this.Width - 1, this.Height - 1);
            p.Width = 3;
            e.Graphics.DrawLine(p, 0, this.Height - 1, this.Width, this.Height - 1);
            p.Dispose();
        }

        /// <summary>スケールを更新</summary>
        public void UpdateScale(MapView view)
        {
            if (view == null)
                return;
            this.Text = "";
            double width = view.GetViewWidthByMeter();
            for (int i = m_length.Length - 1; i >= 0; i--) {
                // Takes the largest length under a third of the view. A 600 px view showing 4000 m
                // gives 1000 < 1333, which makes a 150 px bar labelled 1km. If no length fits,
                // Text stays empty and nothing is painted.
                if (m_length[i] < width / 3) {
                    int n = (int)(view.Width * m_length[i] / width);
                    this.SetBounds(view.Width - n - 10, view.Height - this.Height - 2, n, this.Height);
                    this.Text = m_lavels[i];
                    break;
                }
            }
        }
    }
}
