/*
 * A combo box listing six line styles. It shows Japanese labels, or in other languages the style
 * keys themselves, while SelectedStyle always reads and writes the key. Labels and keys are paired
 * by index.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
    /// <summary>
    /// 線スタイルのセレクトボックス
    /// </summary>
    public partial class LineStyleSelectBox : UserControl
    {
        public LineStyleSelectBox()
        {
            InitializeComponent();
            if (!GIS.IsLangJp) {
                // Field initializers run before this body, so m_names is already filled even
                // though it is declared below, and each instance gets its own array.
                for (int i = 0; i < m_names.Length; ++i) m_names[i] = m_styles[i];
            }
            comboBoxStyle.Items.Clear();
            comboBoxStyle.Items.AddRange(m_names);
            comboBoxStyle.SelectedIndex = 0;
        }
        /// <summary>
        /// 選択している要素
        /// </summary>
        public string SelectedStyle
        {
            get {
                int index = comboBoxStyle.SelectedIndex;
                // With no selection, the first key, Solid, is returned.
                return index < 0 ? m_styles[0] : m_styles[index];
            }
            set
            {
                for (int i = 0; i < m_styles.Length; ++i) { 
                    // Matching ignores case, and an unknown style selects index 0.
                    if(value.ToLower() == m_styles[i].ToLower()) {
                        comboBoxStyle.SelectedIndex = i;
                        return;
                    }
                }
                comboBoxStyle.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// 銘々表示用の文字列
        /// </summary>
        private string[] m_names = {
            "実線", "破線","点線","一点鎖線", "二点鎖線","なし"
        };
        /// <summary>
        /// スタイル
        /// </summary>
        private string[] m_styles = {
            "Solid", "Dash","Dot","DashDot","DashDotDot","Clear"
        };
    }
}
