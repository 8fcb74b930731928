/*
 * Timed notice panel with a bold caption label above a body label. ShowGuide makes it visible and
 * brings it to the front. When the timer ticks after the given seconds, it removes itself from its
 * parent and disposes both itself and its timer, so each instance can be shown only once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
	/// <summary>
	/// 地図ビューの右上に一定時間だけ表示される通知（見出し＋本文）
	/// </summary>
	public class GuideMessageFlow : UserControl
	{
		private Label m_labelCaption = new Label();
		private Label m_labelText = new Label();
		private Timer m_timer = new Timer();

		public GuideMessageFlow()
		{
			Size = new Size(240, 64);
			BackColor = Color.FromArgb(255, 255, 225);
			BorderStyle = BorderStyle.FixedSingle;
			m_labelCaption.Font = new Font(Font, FontStyle.Bold);
			m_labelCaption.SetBounds(4, 4, 230, Font.Height + 4);
			// The body starts below the caption (caption height plus a 6 px gap) and is sized to
			// fit the panel. For example, a Font.Height of 12 gives y 22 and height 36, so the
			// body ends at 58 inside the 64 px panel.
			m_labelText.SetBounds(4, Font.Height + 10, 230, 48 - Font.Height);
			Controls.Add(m_labelCaption);
			Controls.Add(m_labelText);
			m_timer.Tick += new EventHandler(timer_Tick);
		}

		/// <summary>見出し</summary>
		public string Caption
		{
			get { return m_labelCaption.Text; }
			set { m_labelCaption.Text = value; }
		}

		/// <summary>本文</summary>
		public override string Text
		{
			get { return m_labelText.Text; }
			set { m_labelText.Text = value; }
		}

		/// <summary>最前面に表示し、seconds 秒後に親から外して破棄する</summary>
		public void ShowGuide(int seconds)
		{
			Visible = true;
			BringToFront();
			// seconds must be at least 1, because the timer rejects an interval below 1 ms.
			m_timer.Interval = seconds * 1000;
			m_timer.Start();
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			// The timer is stopped first so that the tick runs only once before the timer and the
			// control are disposed.
			m_timer.Stop();
			if (Parent != null) Parent.Controls.Remove(this);
			m_timer.Dispose();
			Dispose();
		}
	}
}
