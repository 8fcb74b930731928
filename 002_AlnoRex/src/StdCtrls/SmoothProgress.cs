/*
 * Owner-drawn progress bar that fills a coloured bar in proportion to a 0–100 value and draws the
 * text over it. An optional stop button at the right edge sets a flag when clicked. The running
 * job must poll that flag through IsStopped, and nothing here ever clears it, so the caller resets
 * it before reuse.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
	/// <summary>
	/// 進行状況を滑らかに表示するプログレスバー（中断ボタン付き）
	/// </summary>
	public class SmoothProgress : Control
	{
		private double m_value = 0;
		private Color m_gegeColor = Color.LightGreen;
		private bool m_isStopped = false;
		private bool m_showStopButton = false;

		public SmoothProgress()
		{
			// Double-buffered user painting avoids flicker, and ResizeRedraw repaints the control
			// whenever its size changes.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		}

		/// <summary>進行状況（0～100）</summary>
		public double Value {
			get { return m_value; }
			// Clamps the value to the range 0..100, then calls Update to paint immediately, so
			// progress appears even while a long job is running on the UI thread.
			set { m_value = Math.Max(0, Math.Min(100, value)); Invalidate(); Update(); }
		}
		/// <summary>バーの色</summary>
		public Color GegeColor {
			get { return m_gegeColor; }
			set { m_gegeColor = value; Invalidate(); }
		}
		/// <summary>中断ボタンが押された</summary>
		public bool IsStopped {
			get { return m_isStopped; }
			set { m_isStopped = value; }
		}
		/// <summary>中断ボタンを表示する</summary>
		public bool ShowStopButton {
			get { return m_showStopButton; }
			set { m_showStopButton = value; Invalidate(); }
		}
		public override string Text {
			get { return base.Text; }
			set { base.Text = value; Invalidate(); Update(); }
		}

		private Rectangle StopButtonBounds {
			// The stop button is a box three times the control height wide, placed at the right
			// edge. For example, a 300×20 control gives x 240 and width 60.
			get { return new Rectangle(ClientSize.Width - ClientSize.Height * 3, 0, ClientSize.Height * 3, ClientSize.Height); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle rc = ClientRectangle;
			if ( m_showStopButton ) rc.Width -= StopButtonBounds.Width;
			g.Clear(BackColor);
			using ( Brush b = new SolidBrush(m_gegeColor) )
				g.FillRectangle(b, rc.X, rc.Y, (int)(rc.Width * m_value / 100), rc.Height);
			g.DrawRectangle(SystemPens.ControlDark, rc.X, rc.Y, rc.Width - 1, rc.Height - 1);
			TextRenderer.DrawText(g, Text, Font, rc, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
			if ( m_showStopButton )
				ButtonRenderer.DrawButton(g, StopButtonBounds, GIS.IsLangJp ? "中断" : "Stop", Font, false, System.Windows.Forms.VisualStyles.PushButtonState.Normal);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if ( m_showStopButton && StopButtonBounds.Contains(e.Location) ) m_isStopped = true;
		}
	}
}
