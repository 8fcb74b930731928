/*
 * Lets the user build an attribute query from three SearchConditionBar controls and shows the
 * matches in the grid of ResultForm. ResultForm must be assigned before any bar asks for field
 * names or a search runs. Each bar fills its field list from the target map's attribute table
 * through ConditionBarFieldNameList. A search joins the three bars' query fragments, runs the
 * query on the target map, and rebuilds the result grid from the returned table.
 */
using System;
using System.Data;
using System.Windows.Forms;
using AlnoRex.Database;

namespace AlnoRex.Database
{
    public partial class AttrSearchCtrl : UserControl
    {
        private AttrSearchFormBase m_resultForm = null;

        public AttrSearchCtrl()
        {
            InitializeComponent();

            // The designer sets Japanese texts; they are replaced only when the interface language
            // is not Japanese.
            if (!GIS.IsLangJp)
            {
                this.labelTitle.Text = "Search condition";
                this.labelGuide.Text = "Specify condition(s) to search by attribute condition.";
                this.buttonSearch.Text = "Search";
                this.buttonClearSearchConditions.Text = "Clear";
            }
        }

        private void Ctrl_Load(object sender, EventArgs e)
        {
            // Only the first bar is marked as the first condition; all three share one handler for
            // field name requests.
            this.searchConditionBar1.IsFirstCondition = true;
            searchConditionBar1.OnFieldNameList +=new SearchConditionBar.FieldNameListRequestEvent(ConditionBarFieldNameList);

            this.searchConditionBar2.IsFirstCondition = false;
            searchConditionBar2.OnFieldNameList +=new SearchConditionBar.FieldNameListRequestEvent(ConditionBarFieldNameList);

            this.searchConditionBar3.IsFirstCondition = false;
            searchConditionBar3.OnFieldNameList +=new SearchConditionBar.FieldNameListRequestEvent(ConditionBarFieldNameList);
        }
        #region ■プロパティ
        /// <summary>
        /// 結果を表示するフォーム
        /// </summary>
        public AttrSearchFormBase ResultForm
        {
            get { return this.m_resultForm; }
            set { this.m_resultForm = value; }
        }
        #endregion
        #region ■イベント
        private void ConditionBarFieldNameList(object sender)
        {
            if (this.ResultForm.TargetMap == null)
                return;

            SearchConditionBar csb = (SearchConditionBar)sender;
            // Field names are loaded once per bar; a bar that already has names is left as it is,
            // so its fields are not re-read later.
            if (csb.FieldNames == null)
            {
                System.Data.DataTable attrTable = this.ResultForm.TargetMap.GetAttributeTable(true);
                if (attrTable == null)
                    return;
                //属性の数（ObjIDを除く）
                int fcount = attrTable.Columns.Count;
                // For example, columns ObjID, NAME (string) and AREA (double) give the names NAME
                // and AREA with the flags true and false; the flag marks string and date columns.
                if (attrTable.Columns.Contains("ObjID")) fcount--;
                //属性の情報
                string[] fieldNames = new string[fcount];
                bool[] fieldFlags = new bool[fcount];

                int index = 0;
                foreach (DataColumn cl in attrTable.Columns)
                {
                    if (cl.Caption != "ObjID")
                    {
                        fieldNames[index] = cl.Caption;
                        fieldFlags[index] = (cl.DataType == typeof(string) || cl.DataType == typeof(DateTime));
                        index++;
                    }
                }
                csb.FieldNames = fieldNames;
                csb.FieldFlags = fieldFlags;
            }
        }
        #endregion

        #region ■操作に対する応答
        /// <summary>
        /// 「検索条件をクリアする」ボタンクリック
        /// </summary>
        private void buttonClearSearchConditions_Click(object sender, EventArgs e)
        {
            foreach (Control c in this.Controls)
            {
                if (c is SearchConditionBar)
                    ((SearchConditionBar)c).Clear();
            }
        }
        /// <summary>
        /// 「検索を実行」ボタンクリック
        /// </summary>
        private void buttonSearch_Click(object sender, EventArgs e)
        {
            DbfSearch();
        }

        private void DbfSearch()
        {
            bool res = GIS.IsLangJp;
            string searching = res ? "検索中..." : "Searching...";
            // The button text doubles as a busy flag: while it shows the searching text, a second
            // click returns at once.
            if (this.buttonSearch.Text == searching)
                return;
            string saveText = this.buttonSearch.Text;
            this.buttonSearch.Text = searching;
            try
            {
            string query = "";
            // The fragments are joined in bar order with nothing added between them, so any
            // connecting words must come from CreateQuery itself.
            query += searchConditionBar1.CreateQuery();
            query += searchConditionBar2.CreateQuery();
            query += searchConditionBar3.CreateQuery();

            GeoSearchAttr sa = new GeoSearchAttr();
            sa.Query = query;
            // At most 1000 results are requested, with ShowLimitNotify on.
            sa.LimitCount = 1000;
            sa.ShowLimitNotify = true;

            m_resultForm.TargetMap.Search(sa);
            System.Data.DataTable dt = sa.ResultTable;
            if (dt != null)
            {
                // items is sized from the result table's columns, and it is filled from the grid's
                // columns, which are rebuilt from the same table below.
                string[] items = new string[dt.Columns.Count];
                DataGridView dgv = m_resultForm.dataGridView;
                // Rows and columns are cleared each time, so the grid matches this result table.
                dgv.Rows.Clear();
                dgv.Columns.Clear();
                //カラムの作成
                for (int c = 0; c < dt.Columns.Count; c++)
                {
                    string colName = dt.Columns[c].Caption;
                    if (!dgv.Columns.Contains(colName))
                    {
                        dgv.Columns.Add(colName, colName);
                        // ObjID stays in the grid, hidden, so each row keeps its object id.
                        if (colName == "ObjID") dgv.Columns[colName].Visible = false;
                    }
                }
                //検索結果を格納
                foreach (DataRow dr in dt.Rows)
                {
                    for (int i = 0; i < m_resultForm.dataGridView.Columns.Count; i++)
                    {
                        string fldName = m_resultForm.dataGridView.Columns[i].HeaderText;
                        // Each value is looked up by the grid's header text, which names a column
                        // of this table.
                        items[i] = dr[fldName].ToString();
                    }
                    m_resultForm.dataGridView.Rows.Add(items);
                }
                // The result table is disposed once its values have been copied into the grid.
                dt.Dispose();
            }
            }
            finally
            {
            // Restores the button text, which also clears the busy state, even if the search
            // throws.
            this.buttonSearch.Text = saveText;
            }
            // This call sits outside the finally block, so the result buttons are updated only
            // when the search completes without throwing.
            m_resultForm.UpdateSearchResultButtons();
        }
        #endregion
    }
}
