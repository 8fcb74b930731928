/*
 * Shows one registered control at a time under a stack of title buttons. AddControl docks the
 * control hidden, stores it by title, adds a button with that title and selects it. ShowControl
 * finds the selected button by its ForeColor, shrinks it and removes its control from the content
 * panel. It then enlarges the button whose text matches the title and adds that control. Clicking
 * a button selects its title only when more than one title is registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
    public partial class PanelContainer : UserControl	
    {
        /// <summary>
        /// Maps title text to its control; a repeated title replaces the stored control.
        /// </summary>
        private Hashtable m_controls = new Hashtable();

        private int m_defaultButtonHeight = 20;
        /// <summary>
        /// The selected button grows from 20 to 32 pixels, and AddControl sizes the title panel for
        /// that difference.
        /// </summary>
        private int m_currentButtonHeight = 32;

        private Font m_defaultButtonFont = null;
        private Font m_currentButtonFont = null;

        /// <summary>
        /// A ForeColor equal to this colour marks the selected button; ShowControl keeps no other
        /// record of the selection.
        /// </summary>
        private Color m_currentButtonColor = Color.DarkBlue;

        public PanelContainer()
		{
            InitializeComponent();
            // Both fonts use pixel units and the title panel's font family.
            m_defaultButtonFont = new Font(panelTitles.Font.FontFamily, 11, FontStyle.Regular, GraphicsUnit.Pixel);
            m_currentButtonFont = new Font(panelTitles.Font.FontFamily, 16, FontStyle.Bold, GraphicsUnit.Pixel);

        }
        //-----------------------------------------------
        public void AddControl(string title, Control ctrl)
        {
            if (ctrl is Form)
            {
                Form form = (Form)ctrl;
                // A Form must stop being top-level before it can be placed inside another control.
                form.TopLevel = false;
                form.FormBorderStyle = FormBorderStyle.None;
            }
            ctrl.Dock = DockStyle.Fill;
            ctrl.Visible = false;

            // Each call adds a new button, even when the title is already registered.
            if (m_controls.Contains(title))
                m_controls[title] = ctrl; // 追加
            else
                m_controls.Add(title, ctrl); // 新規

            // 見出しボタンを追加
            ImageButton btn = new ImageButton();
            btn.DefImg = AlnoRex.Properties.Resources.ButtonGray;
            btn.SelImg = AlnoRex.Properties.Resources.ButtonFocused;
            btn.Text = title;
            btn.TextAlign = ContentAlignment.MiddleLeft;
            btn.Click += new EventHandler(titleButton_Click);
            btn.Dock = DockStyle.Top;
            btn.BackColor = SystemColors.Control;
            panelTitles.Controls.Add(btn);
            panelTitles.Controls.SetChildIndex(btn, 0);

            // 見出しパネルの高さを再計算
            int height = 5;
            foreach (Control c in panelTitles.Controls)
            {
                height += c.Height;
            }
            // The height is the sum of the button heights plus a 5 pixel margin, plus the 12
            // pixels by which the selected button grows.
            height = height - m_defaultButtonHeight + m_currentButtonHeight;

            panelTitles.Height = height;

            ShowControl(title);
        }
        public void ShowControl(string title)
        {
            // 以前表示していた見出しボタンと関連コントロールを「非表示」にする
            Control ctrl;
            foreach(object o in panelTitles.Controls )
            {
                ctrl = (Control)o;
                // Only the first selected button found is reset; the break stops the search there.
                if (ctrl.ForeColor == m_currentButtonColor )
                {
                    ctrl.ForeColor = Color.DimGray;
                    ctrl.Height = m_defaultButtonHeight;
                    ctrl.Font = m_defaultButtonFont;

                    ((Control)m_controls[ctrl.Text]).Visible = false;
                    panel.Controls.Remove((Control)m_controls[ctrl.Text]);
                    break;
                }
            }
            foreach(object o in panelTitles.Controls )
            {
                ctrl = (Control)o;
                // Every button with this text is selected, so duplicate titles all look selected
                // while sharing one control.
                if(ctrl.Text == title)
                {
                    ctrl.Focus();
                    ctrl.ForeColor = m_currentButtonColor;
                    ctrl.Height = m_currentButtonHeight;
                    ctrl.Font = m_currentButtonFont;

                    ((Control)m_controls[title]).Visible = true;
                    panel.Controls.Add((Control)m_controls[title]);
                }
            }
        }
        private void titleButton_Click(object sender, EventArgs e)
        {
            // With a single title there is nothing to switch to, so clicks are ignored.
            if (m_controls.Count > 1) ShowControl(((Control)sender).Text);
        }
    }
}
