using System;

namespace AlnoRex.Database
{
    /// <summary>
    /// システムフィールド情報テーブル行に対応するクラス
    /// <para />・原名は「フィールド名」
    /// <para />・表示名は「DispText」列
    /// <para />・表示／非表示状態は「Visible」列   
    /// </summary>
    public class DbColumnInfo
    {
        /// <summary>
        /// フィールド名
        /// </summary>
        public string FieldName = "";

        /// <summary>
        /// フィールドのフルネーム（{テーブル名}.{フィールド名}）
        /// </summary>
        public string FullName = "";

        /// <summary>
        /// フィールドの表示名
        /// </summary>
        public string DispText = "";

        /// <summary>
        /// フィールドが表示状態か否か
        /// </summary>
        public bool Visible = true;

        /// <summary>
        /// 列の幅
        /// </summary>
        public int ColumnWidth = 80;

        /// <summary>
        /// フィールドの型
        /// </summary>
        public string Type = "TEXT";

        /// <summary>
        /// コメント
        /// </summary>
        public string Comment = "";

        /// <summary>
        /// 表示列順
        /// </summary>
        public int ColumnOrder = -1;  // 順序無効値

        /// <summary>
        /// 合計行機能の状態 （0:無効 1:個別計算 2:個別差し替え 3:全体差し替え）
        /// </summary>
        public int SumState = 0;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DbColumnInfo()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="tableName">テーブル名</param>
        /// <param name="fieldName">フィールド名</param>
        /// <param name="dispText">表示名</param>
        /// <param name="type">データ型</param>
        /// <param name="visible">表示状態</param>
        /// <param name="columnWidth">列の幅</param>
        /// <param name="columnOrder">表示列順</param>
        public DbColumnInfo(string tableName, string fieldName, string dispText, string type, bool visible, int columnWidth, int columnOrder)
        {
            // FullName is built as table.field, the same form LoadDbColumnInfos reads and
            // SaveDbColumnInfos splits on the first dot.
            this.FieldName = fieldName;
            this.FullName = tableName + "." + fieldName;
            this.DispText = dispText;
            this.Type = type;
            this.Visible = visible;
            this.ColumnWidth = columnWidth;
            // This constructor does not set Comment or SumState, so they keep their defaults of ""
            // and 0.
            this.ColumnOrder = columnOrder;
        }
    }
}
