using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
	/// <summary>
	/// 地図ビュー上に操作ガイド（2行）と操作ボタンを表示するバー
	/// </summary>
	public class GuideMessageBar : UserControl
	{
		private Label m_labelGuide1 = new Label();
		private Label m_labelGuide2 = new Label();
		/// <summary>
		/// Buttons by index; SetActionButton creates the missing ones up to the index asked for.
		/// </summary>
		private List<Button> m_buttons = new List<Button>();
		private List<EventHandler> m_handlers = new List<EventHandler>();

		public GuideMessageBar()
		{
			BackColor = Color.FromArgb(255, 255, 225);
			BorderStyle = BorderStyle.FixedSingle;
			GIS.ApplyCtrlFont(this);
			m_labelGuide1.AutoSize = m_labelGuide2.AutoSize = true;
			m_labelGuide1.Font = new Font(Font, FontStyle.Bold);
			Controls.Add(m_labelGuide1);
			Controls.Add(m_labelGuide2);
			UpdateLayout();
		}

		/// <summary>ガイドメッセージを設定する</summary>
		public void SetGuideMessage(string guide1, string guide2)
		{
			m_labelGuide1.Text = guide1;
			m_labelGuide2.Text = guide2;
			UpdateLayout();
		}

		/// <summary>
		/// index 番目のボタンに文字と処理を設定する。前に設定された処理は外される。
		/// </summary>
		public void SetActionButton(int index, string text, EventHandler handler)
		{
			while (m_buttons.Count <= index) {
				Button button = new Button();
				button.AutoSize = true;
				button.BackColor = SystemColors.Control;
				// After a click the keys (ESC, Enter...) go back to the map view.
				button.Click += delegate { if (Parent != null) Parent.Focus(); };
				Controls.Add(button);
				m_buttons.Add(button);
				m_handlers.Add(null);
			}
			if (m_handlers[index] != null) m_buttons[index].Click -= m_handlers[index];
			m_buttons[index].Text = text;
			m_buttons[index].Click += handler;
			m_handlers[index] = handler;
			UpdateLayout();
		}

		/// <summary>メッセージとボタンを消す</summary>
		public void Clear()
		{
			foreach (Button button in m_buttons) {
				Controls.Remove(button);
				button.Dispose();
			}
			m_buttons.Clear();
			m_handlers.Clear();
			SetGuideMessage("", "");
		}

		/// <summary>
		/// The messages stand on the left and the buttons follow them in index order; the bar takes
		/// the size of its contents.
		/// </summary>
		private void UpdateLayout()
		{
			int lineHeight = Font.Height + 4;
			m_labelGuide1.Location = new Point(4, 4);
			m_labelGuide2.Location = new Point(4, 4 + lineHeight);
			int x = 4 + Math.Max(m_labelGuide1.PreferredWidth, m_labelGuide2.PreferredWidth) + 8;
			foreach (Button button in m_buttons) {
				button.SetBounds(x, 4, button.PreferredSize.Width, 2 * lineHeight - 2);
				x += button.Width + 4;
			}
			Size = new Size(x, 2 * lineHeight + 8);
		}
	}
}
