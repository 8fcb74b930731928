/*
 * Holds one OleDb connection to an Access, Excel or dBase file, with the provider chosen by file
 * extension, and reads schemas and system tables through it. ConnectDB checks the connection by
 * opening and closing it. Most later methods reopen it on demand and leave it open. Constants and
 * ReplaceFieldValue fill their hashtable caches lazily on first use. The relation load builds a
 * forward map and a "Rev" reverse map for each master table in m_masters, and ReplaceMasterValue
 * adds to that same cache. LoadDbColumnInfos and SaveDbColumnInfos read and replace the Zフィールド情報
 * rows for one grid name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Data;

namespace AlnoRex.Database
{
    // データベース
    // DBへの接続をプロパティにもち、システムテーブル等の
    // 読み書きをおこなう
    public class DbInfo
    {
        /// <summary>
        /// ファイルパス
        /// </summary>
        public string DbFile = "";

        /// <summary>
        /// DB名
        /// </summary>
        public string DbName = "";

        /// <summary>
        /// コネクション
        /// </summary>
        public OleDbConnection DbCon = null;

        /// <summary>
        /// システム定数
        /// </summary>
        private Hashtable m_constants = new Hashtable();

        /// <summary>
        /// マスターテーブル
        /// </summary>
        private Hashtable m_masters = new Hashtable();

        /// <summary>
        /// リレーション
        /// </summary>
        private Hashtable m_relations = new Hashtable();

        /// <summary>
        /// システム定数テーブル名
        /// </summary>
        private const string ctSysConstantsName = "Zシステム定数";

        /// <summary>
        /// リレーション情報テーブル名
        /// </summary>
        private const string ctSysRelationInfoName = "Zリレーション情報";

        /// <summary>
        /// フィールド情報テーブル名
        /// </summary>
        private const string ctSysFieldInfoName = "Zフィールド情報";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="filename"></param>
        public DbInfo(string filename)
        {
            // The constructor ignores ConnectDB's result. When connecting fails, the only sign is
            // that DbCon stays null.
            ConnectDB(filename, null);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="filename">ファイルパス</param>
        public DbInfo(string filename, string password)
        {
            // A null password leaves the password clause out of the connection string entirely. An
            // empty string still appends the clause with no value.
            ConnectDB(filename, password);
        }

        /// <summary>
        /// 接続文字列の作成
        /// </summary>
        /// <param name="dbFile">ファイルパス</param>
        /// <param name="password">パスワード</param>
        /// <returns></returns>
        private string CreateConnectionString(string dbFile, string password)
        {
            // ファイル拡張子からDB形式を判別する
            string ext = Path.GetExtension(dbFile).ToLower();
            // An empty result means the extension is not supported; ConnectDB checks for this and
            // returns false.
            string conString = "";
            // The extension is lowercased first, so ".MDB" and ".mdb" choose the same provider.
            if (ext == ".mdb")
            {
                // .mdb files use the Jet 4.0 provider and .accdb files use ACE 12.0. Only these
                // two Access formats take the password argument.
                conString = "Provider=Microsoft.Jet.OLEDB.4.0; Data source=" + dbFile;
                if (password != null)
                    conString += String.Format(";Jet OLEDB:Database Password={0};", password);
            }
            else if (ext == ".accdb")
            {
                conString = "Provider=Microsoft.ACE.OLEDB.12.0; Data source=" + dbFile;
                if (password != null)
                    conString += String.Format(";Jet OLEDB:Database Password={0};", password);
            }
            else if (ext == ".xls")
            {
                // For workbooks, Extended Properties names the Excel format (8.0 for .xls, 12.0
                // for .xlsx). The password argument is ignored here and for dBase.
                conString = "Provider=Microsoft.Jet.OLEDB.4.0; Data source=" + dbFile +
                    "; Extended Properties=Excel 8.0;";
            }
            else if (ext == ".xlsx")
            {
                conString = "Provider=Microsoft.ACE.OLEDB.12.0; Data source=" + dbFile +
                    "; Extended Properties=Excel 12.0;";
            }
            else if (ext == ".dbf")
            {
                // For dBase the data source is the containing folder, not the file, so the tables
                // seen are the .dbf files in that folder.
                conString = "Provider=Microsoft.Jet.OLEDB.4.0; Data source=" +
                    Path.GetDirectoryName(dbFile) + "; Extended Properties=dBase IV;";
            }
            return conString;
        }

        /// <summary>
        /// データベースへの接続
        /// </summary>
        /// <param name="filename">ファイルパス</param>
        /// <returns></returns>
        public bool ConnectDB(string filename, string password)
        {
            // When the file does not exist, false is returned and DbFile, DbName and DbCon are all
            // left as they were.
            if (File.Exists(filename))
            {
                // DbFile and DbName are set before the connection is tried, so they name the new
                // file even when this method later returns false.
                DbFile = filename;
                DbName = Path.GetFileNameWithoutExtension(filename);

                // 接続オブジェクト作成
                OleDbConnection con = new OleDbConnection();
                con.ConnectionString = CreateConnectionString(DbFile, password);
                // An unsupported extension returns false here, with DbCon unchanged.
                if (con.ConnectionString == "")
                    return false;

                try
                {
                    // Opening and then closing only proves the connection works. The stored
                    // connection is left closed, and later methods open it when they need it.
                    con.Open();
                    con.Close();

                    // コネクションを開けたらそれを採用
                    if (DbCon != null && DbCon.State == ConnectionState.Open)
                        DbCon.Dispose();
                    // The previous connection is disposed only when it was open. From here on,
                    // every other method uses the new connection.
                    DbCon = con;
                    return true;
                }
                catch (Exception ex)
                {
                    // Any open failure is shown in a message box with the full exception text
                    // before false is returned.
                    MessageBox.Show(ex.ToString());
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// テーブル名一覧取得
        /// </summary>
        /// <returns></returns>
        public string[] TableNames()
        {
            // オープンチェック
            if (DbCon.State == ConnectionState.Closed)
                DbCon.Open();

            // 全テーブル情報取得
            DataTable schemaTable = DbCon.GetOleDbSchemaTable(
                OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

            // 配列に格納
            string[] tables = new string[schemaTable.Rows.Count];
            // Column 2 of an OleDb Tables schema row is TABLE_NAME. The "TABLE" type restriction
            // leaves out views and system tables.
            for (int i = 0; i < schemaTable.Rows.Count; ++i)
                tables[i] = schemaTable.Rows[i][2].ToString();
            // Only the schema table is disposed; the connection stays open after this call.
            schemaTable.Dispose();

            return tables;
        }

        /// <summary>
        /// 指定テーブルの属性（フィールド）一覧取得
        /// </summary>
        /// <param name="tableName">テーブル名</param>
        /// <returns></returns>
        public string[] FieldNames(string tableName)
        {
            // 接続情報なしならリターン
            if (DbCon == null)
                return null;

            // オープンチェック
            if (DbCon.State == ConnectionState.Closed)
                DbCon.Open();

            // テーブル名チェック
            if (tableName == "")
                return null;

            // 1テーブルのフィールド情報取得
            DataTable schemaTable = DbCon.GetOleDbSchemaTable(
                OleDbSchemaGuid.Columns, new object[] { null, null, tableName, null });

            // 配列に格納
            string[] fields = new string[schemaTable.Rows.Count];
            // Column 3 of an OleDb Columns schema row is COLUMN_NAME. The schema restriction
            // matches only the table given by tableName.
            for (int i = 0; i < schemaTable.Rows.Count; ++i)
                fields[i] = schemaTable.Rows[i][3].ToString();
            schemaTable.Dispose();

            return fields;
        }

        /// <summary>
        /// 指定テーブルの各フィールドがテキスト型か取得
        /// </summary>
        /// <param name="tableName">テーブル名</param>
        public bool[] IsFieldTypeText(string tableName)
        {
            // オープンチェック
            if (DbCon.State == ConnectionState.Closed)
                DbCon.Open();

            //テーブル名がなければリターン
            if (tableName == "")
                return null;

            System.Data.DataTable schemaTable = DbCon.GetOleDbSchemaTable(
                OleDbSchemaGuid.Columns, new object[] { null, null, tableName, null });
            bool[] isText = new bool[schemaTable.Rows.Count];
            // Column 11 is DATA_TYPE. The values 129 and 130 are the codes the existing comments
            // name as DB_TEXT and DB_WTEXT. The array follows the same row order as FieldNames for
            // the same table.
            for (int i = 0; i < schemaTable.Rows.Count; ++i)
                isText[i] = (Convert.ToInt32(schemaTable.Rows[i][11]) == 129 ||   // DB_TEXT
                             Convert.ToInt32(schemaTable.Rows[i][11]) == 130);    // DB_WTEXT
            schemaTable.Dispose();

            return isText;
        }

        /// <summary>
        /// 列の値をユニークなリストで取得
        /// </summary>
        public System.Collections.ArrayList GetFieldValueList(string tableName, string fieldName)
        {
            // オープンチェック
            if (DbCon.State == ConnectionState.Closed)
                DbCon.Open();

            // Empty names return null, but only after the connection has already been opened.
            if (tableName == "" || fieldName == "")
                return null;

            // Field and table names are pasted into the SQL text unquoted. A name that contains
            // spaces or is a reserved word must already carry its own brackets.
            string strSQL = String.Format("SELECT DISTINCT {0} FROM {1}",
                fieldName, tableName);
            OleDbCommand cmd = new OleDbCommand(strSQL, DbCon);
            OleDbDataReader result = cmd.ExecuteReader();

            System.Collections.ArrayList vals = new System.Collections.ArrayList();
            // Each distinct value is stored as its ToString text, so a DBNull value becomes an
            // empty string in the list.
            while (result.HasRows && result.Read())
                vals.Add(result.GetValue(0).ToString());
            result.Close();
            cmd.Dispose();

            return vals;
        }

        /// <summary>
        /// システム定数の取得
        /// </summary>
        /// <param name="name">定数名</param>
        /// <param name="defValue">デフォルト値</param>
        /// <returns></returns>
        public string Constants(string name, string defValue)
        {
            // まだハッシュテーブルにロードされていないなら読み込む
            if (m_constants.Count == 0)
            {
                // オープンチェック
                if (DbCon != null && DbCon.State != ConnectionState.Open)
                    DbCon.Open();

                // テーブルから読み込んでハッシュテーブル化
                OleDbCommand cmd = new OleDbCommand("SELECT ID,Val FROM " +
                    ctSysConstantsName, DbCon);
                // The table is read only while the cache is empty. If the constants table has no
                // rows, the cache stays empty and the query runs again on every call.
                OleDbDataReader reader = cmd.ExecuteReader();
                while (reader.HasRows && reader.Read())
                {
                    string key = reader.GetValue(0).ToString();
                    string val = reader.GetValue(1).ToString();
                    // When the same ID appears more than once, the first row read wins and later
                    // duplicates are dropped.
                    if (!m_constants.Contains(key))
                        m_constants.Add(key, val);
                }
                reader.Close();
                cmd.Dispose();
            }

            // Lookup uses the exact key text. For example, Constants("X", "1") returns "1" when no
            // row has ID "X".
            return m_constants.Contains(name) ? (string)m_constants[name] : defValue;
        }

        /// <summary>
        /// マスターテーブルの読み込み
        /// </summary>
        /// <param name="tableName">テーブル名</param>
        /// <param name="key">キーとなるフィールド名</param>
        /// <param name="val">バリューとなるフィールド名</param>
        /// <returns></returns>
        public Hashtable LoadMasterTable(string tableName, string key, string val)
        {
            // ハッシュテーブルを作る
            Hashtable ht = new Hashtable();

            // オープンチェック
            if (DbCon != null && DbCon.State != ConnectionState.Open)
                DbCon.Open();

            // key and val are field names concatenated into the SELECT. ReplaceMasterValue passes
            // ID and 名称, and LoadRelations passes the KeyField and ValueField from each relation
            // row.
            OleDbCommand cmd = new OleDbCommand("SELECT " + key + "," + val +
                " FROM " + tableName, DbCon);
            OleDbDataReader reader = cmd.ExecuteReader();
            while (reader.HasRows && reader.Read())
            {
                string prim = reader.GetValue(0).ToString();
                string value = reader.GetValue(1).ToString();
                // The first row wins for a duplicate key. In a reverse map built with the fields
                // swapped, repeated names therefore map to the first ID read.
                if (!ht.Contains(prim))
                    ht.Add(prim, value);
            }
            reader.Close();
            cmd.Dispose();
            // An empty master table gives an empty hashtable, not null.
            return ht;
        }

        /// <summary>
        /// フィールドとマスターテーブルのリレーションを読み込む
        /// </summary>
        /// <param name="tableName">リレーション保存用テーブル名</param>
        private void LoadRelations(string tableName)
        {
            // Both caches are replaced, which also discards any masters that ReplaceMasterValue
            // had added earlier.
            m_relations = new Hashtable();
            m_masters = new Hashtable();

            // オープンチェック
            if (DbCon != null && DbCon.State != ConnectionState.Open)
                DbCon.Open();

            // フィールドを走査しながら、参照マスターテーブルをハッシュする
            OleDbCommand cmd = new OleDbCommand("SELECT " + "TableName,FieldName,MasterName,KeyField,ValueField" +
                " FROM " + tableName, DbCon);
            OleDbDataReader reader = cmd.ExecuteReader();
            // All rows are collected into a flat list, five strings per row, and the reader is
            // closed before any master table is queried. This keeps only one reader open on the
            // connection at a time.
            ArrayList vals = new ArrayList();
            while (reader.HasRows && reader.Read())
            {
                vals.Add(reader.GetValue(0).ToString());
                vals.Add(reader.GetValue(1).ToString());
                vals.Add(reader.GetValue(2).ToString());
                vals.Add(reader.GetValue(3).ToString());
                vals.Add(reader.GetValue(4).ToString());
            }
            reader.Close();
            cmd.Dispose();

            // Relation i occupies list indexes 5i to 5i+4. For example, the second row is vals[5]
            // through vals[9].
            for (int i = 0; i < vals.Count / 5; ++i)
            {
                // Hashtable.Add throws on a duplicate key, so two relation rows with the same
                // TableName and FieldName make this load throw.
                string tab = (string)vals[5 * i];
                string f1 = (string)vals[5 * i + 1];
                string f2 = (string)vals[5 * i + 2];
                string k1 = (string)vals[5 * i + 3];
                string v1 = (string)vals[5 * i + 4];

                // フィールド⇔マスターテーブル名 リレーション
                // キー：[テーブル名].[フィールド名]
                m_relations.Add(tab + "." + f1, f2);

                // マスターテーブルデータ（キー⇒値）と（値⇒キー）をハッシュ化して登録
                // キー：マスターテーブル名(＋”Rev”)
                if (!m_masters.Contains(f2))
                    m_masters.Add(f2, LoadMasterTable(f2, k1, v1));
                // The "Rev" map reads the same master table with key and value fields swapped. It
                // is used to turn a display value back into its key.
                if (!m_masters.Contains(f2 + "Rev"))
                    m_masters.Add(f2 + "Rev", LoadMasterTable(f2, v1, k1));
            }
        }

        /// <summary>
        /// フィールドの値一覧
        /// </summary>
        /// <param name="fieldName">フィールド名</param>
        /// <returns></returns>
        public string[] GetFieldValueList(string fieldName)
        {
            // まずリレーションが宣言されているか
            if (m_relations == null || !m_relations.Contains(fieldName))
                return null;

            // マスターテーブル名取得
            string master = (string)m_relations[fieldName];
            // m_relations and m_masters are filled only by LoadRelations, which runs from
            // ReplaceFieldValue. Before that first call, this method returns null.
            if (!m_masters.Contains(master))
                return null;

            // マスターテーブル取得
            Hashtable ht = (Hashtable)m_masters[master];

            // 全レコード
            IDictionaryEnumerator ite = ht.GetEnumerator();
            // Values come out in Hashtable enumeration order, not in the master table's row order.
            string[] vals = new string[ht.Count];
            int n = 0;
            while (ite.MoveNext())
            {
                vals[n] = ite.Value.ToString();
                ++n;
            }

            return vals;
        }

        /// <summary>
        /// フィールド値の置き換え
        /// </summary>
        public string ReplaceFieldValue(string fieldName, string value, bool isReverse,
            string failValue)
        {
            // 「更新日」は日付表記に置き換え
            if (fieldName.Contains("更新日"))
            {
                // Any field whose name contains 更新日 skips relations entirely. A parseable value
                // returns as a short date in the current culture, and anything unparseable returns
                // failValue.
                try
                {
                    DateTime dt = Convert.ToDateTime(value);
                    return dt.ToShortDateString();
                }
                catch
                {
                    return failValue;
                }
            }

            // テーブルからリレーション読み込み
            if (m_relations.Count == 0)
            {
                // Relations load on the first call that finds m_relations empty. If the relation
                // table has no rows, it is queried again on each call.
                LoadRelations(ctSysRelationInfoName);
            }

            // リレーションない場合は「value」をそのまま返す
            if (!m_relations.Contains(fieldName))
                return value;

            // マスターテーブル名取得
            string master = (string)m_relations[fieldName];
            // With isReverse, the lookup uses the swapped map, so a display value such as a name
            // goes back to its key.
            if (isReverse)
                master += "Rev";
            if (!m_masters.Contains(master))
                return failValue;

            // マスターテーブル取得
            Hashtable ht = (Hashtable)m_masters[master];

            // データがあるかどうか
            return ht.Contains(value) ? (string)ht[value] : failValue;
        }

        /// <summary>
        /// 指定テーブルから値の置き換え
        /// </summary>
        public string ReplaceMasterValue(string tableName, string value, bool isReverse,
            string failValue)
        {
            // 指定マスターテーブルがまだ読み込まれていなければ読み込んでセットする
            string master = tableName;
            // The cache key is the bare table name, the same key LoadRelations uses. A table
            // already loaded through a relation is reused with that relation's key and value
            // fields instead of ID and 名称.
            if (isReverse)
                master += "Rev";
            if (!m_masters.Contains(master))
            {
                Hashtable ht = isReverse ? LoadMasterTable(tableName, "名称", "ID") :
                    LoadMasterTable(tableName, "ID", "名称");
                if (ht == null)
                    return failValue;
                // The loaded table is cached, so later calls for the same table and direction do
                // not query again.
                m_masters.Add(master, ht);
            }

            // 要素が存在しているならばデータを返す
            Hashtable hts = (Hashtable)m_masters[master];
            return hts.Contains(value) ? (string)hts[value] : failValue;
        }

        /// <summary>
        /// 表示名リストの読み込みメソッド
        /// </summary>
        /// <param name="gridName">マッピング用文字グリッド名</param>
        /// <returns>表示名対応表データ</returns>
        public List<DbColumnInfo> LoadDbColumnInfos(string gridName)
        {
            // 接続情報なければ何も返さない
            if (this.DbCon == null) return null;

            // テーブル名チェック
            // システムフィールド情報テーブルがあるならば処理を実施
            string[] tables = this.TableNames();
            // The system table is found by exact name match against TableNames, which also opens
            // the connection.
            bool hasSysInfo = false;
            foreach (string tab in tables)
            {
                if (tab == ctSysFieldInfoName) { hasSysInfo = true; break; }
            }
            if (!hasSysInfo) return null;

            // オープンされていなければオープンする
            if (this.DbCon.State == System.Data.ConnectionState.Closed)
                this.DbCon.Open();

            // 1テーブルのフィールド情報取得
            string strSQL = "SELECT TableName,FieldName,DispText,Visible,Width,Type,Comment,ColumnOrder,SumState" +
                " FROM Zフィールド情報 " +
                " WHERE GridName=? ORDER BY ColumnOrder";
            OleDbCommand cmd = new OleDbCommand(strSQL, DbCon);
            // OleDb matches "?" placeholders by position, so the parameter name is only a label. A
            // null grid name is sent as an empty string.
            cmd.Parameters.AddWithValue("@GridName", gridName ?? "");
            OleDbDataReader reader = cmd.ExecuteReader();

            // データ読み込み
            List<DbColumnInfo> vals = new List<DbColumnInfo>();
            while (reader.HasRows && reader.Read())
            {
                DbColumnInfo d = new DbColumnInfo();
                d.FieldName = reader.GetValue(1).ToString();
                d.FullName = reader.GetValue(0).ToString() + "." + d.FieldName;
                d.DispText = reader.GetValue(2).ToString();
                // Visible is true only when the column's text converts to 1. Width and SumState
                // are also parsed from text, so an empty or null value in these columns throws
                // FormatException.
                d.Visible = Convert.ToInt32(reader.GetValue(3).ToString()) == 1;
                d.ColumnWidth = Convert.ToInt32(reader.GetValue(4).ToString());
                d.Type = reader.GetValue(5).ToString();
                d.Comment = reader.GetValue(6).ToString();
                d.ColumnOrder = Convert.ToInt32(reader.GetValue(7));
                d.SumState = Convert.ToInt32(reader.GetValue(8).ToString());
                vals.Add(d);
            }
            reader.Close(); cmd.Dispose();

            // An empty result returns null, the same value returned when the system table is
            // missing.
            return vals.Count == 0 ? null : vals;
        }

        /// <summary>
        /// 表示名リストの保存メソッド（上書き）
        /// </summary>
        /// <param name="gridName">マッピング用文字グリッド名</param>
        /// <param name="columnInfos">表示名対応表データ</param>
        /// <returns>成功／失敗結果</returns>
        public bool SaveDbColumnInfos(string gridName, List<DbColumnInfo> columnInfos)
        {
            // 接続情報なければ終了する
            if (this.DbCon == null) return false;

            // テーブル名チェック
            // システムフィールド情報テーブルがあるならば処理を実施
            string[] tables = this.TableNames();
            // The save goes ahead only if the Zフィールド情報 table exists.
            bool hasSysInfo = false;
            foreach (string tab in tables)
            {
                if (tab == ctSysFieldInfoName) { hasSysInfo = true; break; }
            }
            if (!hasSysInfo) return false;

            // オープンチェック
            if (this.DbCon.State != System.Data.ConnectionState.Open)
                this.DbCon.Open();

            // 既存のものを削除する
            string sql = String.Format(
                "DELETE from {0} WHERE GridName=?;", ctSysFieldInfoName);
            // Every row for this grid is deleted first, and then one row is inserted per item. The
            // steps are separate commands, so a failing insert leaves only the rows inserted
            // before it.
            OleDbCommand cmd = new OleDbCommand(sql, DbCon);
            cmd.Parameters.AddWithValue("@GridName", gridName ?? "");
            try
            {
                // A failed delete or insert stops the save, and the method returns false.
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                string msg = ex.ToString();
                cmd.Dispose();
                return false;
            }

            // インサートコマンド生成
            foreach (DbColumnInfo columnInfo in columnInfos)
            {
                // One command object is reused for each insert. Its parameters are cleared and
                // added again in column order, because OleDb binds "?" placeholders by position.
                sql = "INSERT INTO Zフィールド情報 (GridName,TableName,FieldName,DispText,Visible,Width,Type,Comment,ColumnOrder,SumState) VALUES(?,?,?,?,?,?,?,?,?,?);";
                cmd.CommandText = sql;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@GridName", gridName ?? "");                          // グリッド名
                // The table name is the text before the first dot of FullName: "道路.幅員" gives "道路".
                // A FullName with no dot is used whole.
                cmd.Parameters.AddWithValue("@TableName", columnInfo.FullName.Split('.')[0]);      // テーブル名
                cmd.Parameters.AddWithValue("@FieldName", columnInfo.FieldName ?? "");             // フィールド名
                cmd.Parameters.AddWithValue("@DispText", columnInfo.DispText ?? "");               // 新規表示名
                // Visible is stored as 1 or 0, which matches the "== 1" test in LoadDbColumnInfos.
                cmd.Parameters.AddWithValue("@Visible", columnInfo.Visible == true ? 1 : 0);       // 表示状態
                cmd.Parameters.AddWithValue("@Width", columnInfo.ColumnWidth);                     // 列幅
                cmd.Parameters.AddWithValue("@Type", columnInfo.Type ?? "");                       // 列型
                cmd.Parameters.AddWithValue("@Comment", columnInfo.Comment ?? "");                 // コメント
                cmd.Parameters.AddWithValue("@ColumnOrder", columnInfo.ColumnOrder);               // 列順
                cmd.Parameters.AddWithValue("@SumState", columnInfo.SumState);                     // 合計状態

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    string msg = ex.ToString();
                    cmd.Dispose();
                    return false;
                }
            }
            // The command is disposed on every exit path: after a delete failure, after an insert
            // failure, or here after all inserts succeed.
            cmd.Dispose();

            // 成功を返す
            return true;
        }
    }
}
