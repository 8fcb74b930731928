/*
 * Offers three check boxes for bold, edge and back text styles and exposes them together as one
 * style string.
 */
using System;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
    /// <summary>文字属性を指定するためのUI部品</summary>
    public partial class TextStyleSelectBox : UserControl
    {
        public TextStyleSelectBox()
        {
            InitializeComponent();
			if (!GIS.IsLangJp) {
			    checkBoxBold.Text = "Bold";
        		checkBoxEdge.Text = "Edge";
        		checkBoxBack.Text = "Back";
			}
        }
        /// <summary>選択文字符を取得・設定</summary>
        public string SelectedStyle
        {
            get {
                // Flags are joined with a bar in a fixed order, so Bold and Back checked gives
                // Bold|Back, and none checked gives Regular.
                string s = "";
                if (checkBoxBold.Checked)
                    s += (s == "" ? "" : "|") + "Bold";
                if (checkBoxEdge.Checked)
                    s += (s == "" ? "" : "|") + "Edge";
                if (checkBoxBack.Checked)
                    s += (s == "" ? "" : "|") + "Back";
                return (s == "" ? "Regular" : s);
            }
            set {
                // Matching ignores case and works by substring, so Regular clears all three boxes
                // and any value containing bold checks Bold; a null value throws.
                string s = value.ToLower();
                checkBoxBold.Checked = s.Contains("bold");
                checkBoxEdge.Checked = s.Contains("edge");
                checkBoxBack.Checked = s.Contains("back");
            }
        }
    }
}
