using System;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace AlnoRex.Database
{
    /// <summary>
    /// 属性検索条件の1行（つなぎ・項目・比較・値）
    /// </summary>
    public partial class SearchConditionBar : UserControl
    {
        public delegate void FieldNameListRequestEvent(object sender);
        /// <summary>項目一覧が必要になった時に発生する（FieldNames を設定してもらう）</summary>
        public event FieldNameListRequestEvent OnFieldNameList = null;

        /// <summary>
        /// Filter operators by index of the operator list; the last one ("contains") is LIKE.
        /// </summary>
        private static readonly string[] ctOperators = { "=", "<>", ">", ">=", "<", "<=", "LIKE" };

        private string[] m_fieldNames = null;
        private bool[] m_fieldFlags = null;
        private bool m_isFirstCondition = false;

        public SearchConditionBar()
        {
            InitializeComponent();
            comboBoxOperator.Items.Add(GIS.IsLangJp ? "を含む" : "contains");
            Clear();
        }

        /// <summary>最初の条件（つなぎを表示しない）</summary>
        public bool IsFirstCondition
        {
            get { return m_isFirstCondition; }
            set { m_isFirstCondition = value; comboBoxAndOr.Visible = !value; }
        }

        /// <summary>項目名の一覧（設定すると項目の選択肢を作り直す）</summary>
        public string[] FieldNames
        {
            get { return m_fieldNames; }
            set
            {
                m_fieldNames = value;
                comboBoxField.Items.Clear();
                if (value != null) comboBoxField.Items.AddRange(value);
            }
        }

        /// <summary>項目ごとの、文字列（日付）型かどうか</summary>
        public bool[] FieldFlags
        {
            get { return m_fieldFlags; }
            set { m_fieldFlags = value; }
        }

        /// <summary>条件を消す</summary>
        public void Clear()
        {
            comboBoxAndOr.SelectedIndex = 0;
            comboBoxField.SelectedIndex = -1;
            comboBoxOperator.SelectedIndex = 0;
            textBoxValue.Text = "";
        }

        /// <summary>
        /// Returns this row as a DataTable filter, e.g. "[NAME] = 'Tokyo'", or " AND [AREA] >= 100"
        /// for a row after the first one; "" when no field is chosen. The value is always a quoted
        /// and escaped literal except a number given for a numeric field, so what is typed can
        /// never become part of the expression itself. "contains" matches the text anywhere in the
        /// field, with the LIKE wildcards of the value taken literally.
        /// </summary>
        public string CreateQuery()
        {
            int index = comboBoxField.SelectedIndex;
            if (m_fieldNames == null || index < 0) return "";

            bool isText = (m_fieldFlags != null && m_fieldFlags[index]);
            string field = "[" + m_fieldNames[index].Replace("\\", "\\\\").Replace("]", "\\]") + "]";
            string op = ctOperators[comboBoxOperator.SelectedIndex];
            string value = textBoxValue.Text;
            string literal = "'" + value.Replace("'", "''") + "'";
            double number;
            if (op == "LIKE") {
                StringBuilder sb = new StringBuilder("'%");
                foreach (char c in value) {
                    if (c == '[' || c == ']' || c == '*' || c == '%') sb.Append('[').Append(c).Append(']');
                    else if (c == '\'') sb.Append("''");
                    else sb.Append(c);
                }
                literal = sb.Append("%'").ToString();
                if (!isText) field = "Convert(" + field + ", 'System.String')";
            }
            else if (!isText && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                literal = number.ToString("R", CultureInfo.InvariantCulture);

            string join = m_isFirstCondition ? "" : (comboBoxAndOr.SelectedIndex == 0 ? " AND " : " OR ");
            return join + field + " " + op + " " + literal;
        }

        private void comboBoxField_Enter(object sender, EventArgs e)
        {
            if (OnFieldNameList != null) OnFieldNameList(this);
        }
    }
}
