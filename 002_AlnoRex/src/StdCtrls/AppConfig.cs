/*
 * Keeps application settings as string key/value pairs in a Hashtable, read from and written to a
 * text file of key=value lines. Load fills the table, the indexer and Update change it, and Save
 * writes it back. The helpers store form bounds, combo-box history and grid columns as single
 * strings under keys built from control names. The matching save and restore methods must
 * therefore build their keys the same way.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

namespace AlnoRex.StdCtrls
{
    /// <summary>
    /// アプリケーション定義クラス
    /// </summary>
    [CLSCompliant(true)]
    public class AppConfig {
        private string m_file = "";
        private Hashtable m_params = new Hashtable();
        private Icon m_appIcon = null;
        public AppConfig() {
        }
        /// <summary>
        /// リソースの開放
        /// </summary>
        public void Dispose() {
            if (m_appIcon != null) {
                m_appIcon.Dispose();
                m_appIcon = null;
            }
        }
        /// <summary>
        /// 設定ファイルの読み込み
        /// </summary>
        public bool Load(string filename) {
            // When no name is given, the file is the executable's name with .ini in the startup
            // folder. The path is kept for the parameterless Save even when the file does not
            // exist.
            if (filename == null || filename == "")
                m_file = Application.StartupPath + "\\" +
                    Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".ini";
            else
                m_file = filename;
            if (!File.Exists(m_file)) return false;
            // The default icon is set only when a settings file exists.
            m_appIcon = AlnoRex.Properties.Resources.Grm; 
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(m_file, GIS.SystemEncoding);
                while (sr.Peek() >= 0)
                {
                    // Only the whole line is trimmed, so spaces around = stay part of the key and
                    // the value: "a = b" gives the key "a " and the value " b". Lines starting
                    // with # are comments.
                    string sLine = sr.ReadLine().Trim();
                    if (sLine.Length== 0 || sLine.StartsWith("#")) {
                        continue;
                    }
                    string[] items = sLine.Split('=');
                    // A line with more or fewer than one = is dropped, so values containing = are
                    // not loaded. A repeated key makes Hashtable.Add throw. The catch then shows a
                    // message box and returns false, and the pairs read so far are kept.
                    if (items.Length == 2) m_params.Add(items[0], items[1]);
                }
                sr.Close();
                return true;
            } catch(Exception e)
            {
                MessageBox.Show(e.ToString());
                if (sr != null) sr.Close();
                return false;
            }
        }
        /// <summary>
        /// 設定値の保存
        /// </summary>
        public bool Save() {
            return Save(m_file);
        }
        /// <summary>
        /// 設定値のセーブ
        /// </summary>
        public bool Save(string filename) {
            StreamWriter sw = null;
            try
            {
                // The file is rewritten from scratch. Entries with null or empty values are left
                // out, and the order follows the Hashtable's enumeration rather than the original
                // file.
                sw = new StreamWriter(filename, false, GIS.SystemEncoding);
                IDictionaryEnumerator ie = m_params.GetEnumerator();
                while (ie.MoveNext()) {
                    string s = (string)ie.Value;
                    if (s != null && s.Length > 0)
                        sw.WriteLine((string)ie.Key + "=" + s);
                }
                sw.Flush();
                sw.Close();
                return true;
            } catch
            {
                // Errors are reported only by the false result.
                if (sw != null) sw.Close();
                return false;
            }
        }
        /// <summary>
        /// 設定値の更新
        /// </summary>
        public void Update(string key, string value)
        {
            // Adds or replaces, so unlike Load's Add it never throws on an existing key.
            if (m_params.Contains(key))
                m_params[key] = value;
            else m_params.Add(key, value);
        }
        /// <summary>
        /// キーの存在
        /// </summary>
        public bool Contains(string key) 
        {
            return m_params.Contains(key);
        }
        /// <summary>
        /// 設定値
        /// </summary>
        public string this[string key] {
            // A missing key returns null rather than throwing.
            get { return (string)m_params[key]; }
            set { Update(key, value); }
        }
        /// <summary>
        /// フォームの復元
        /// </summary>
        public void RestoreFormLayout(Form form) {
            string name = form.Name;
            if (!Contains(name)) return;
            // Layout strings are "left,top,width,height,state", and a string with any other field
            // count is ignored. This variant restores only size and window state and leaves the
            // position to the form. A non-numeric field makes Convert.ToInt32 throw.
            string[] fmt = this[name].Split(',');
            if (fmt.Length == 5) {
                form.Width = Convert.ToInt32(fmt[2]);
                form.Height = Convert.ToInt32(fmt[3]);
                form.WindowState = (FormWindowState)Convert.ToInt32(fmt[4]);
            }
        }
        /// <summary>
        /// フォームの位置とサイズの復元
        /// </summary>
        public bool RestoreFormLayoutEx(Form form)
        {
            string name = form.Name;
            if (!Contains(name)) return false;
            string[] fmt = this[name].Split(',');
            if (fmt.Length == 5)
            {
                // A manual start position is needed for the stored Left and Top to take effect.
                // Example: "100,50,800,600,2" puts the form at (100,50), 800×600 and maximized.
                form.StartPosition = FormStartPosition.Manual;
                form.Left = Convert.ToInt32(fmt[0]);
                form.Top = Convert.ToInt32(fmt[1]);
                form.Width = Convert.ToInt32(fmt[2]);
                form.Height = Convert.ToInt32(fmt[3]);
                form.WindowState = (FormWindowState)Convert.ToInt32(fmt[4]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// フォームの保存
        /// </summary>
        public void SaveFormLayout(Form form) {
            // RestoreBounds is saved while the form is minimized or maximized, so the stored size
            // is always the normal-window size.
            Rectangle r = (form.WindowState == FormWindowState.Normal) ? form.Bounds : form.RestoreBounds;
            string l = string.Format("{0},{1},{2},{3},{4}", r.Left, r.Top, r.Width, r.Height, (int)form.WindowState);
            Update(form.Name, l);
        }
        /// <summary>
        /// フォームに設定するアイコン
        /// </summary>
        public Icon DefaultAppIcon {
            set {
                // The previous icon is disposed, so this object owns whatever icon it holds.
                if (m_appIcon != null) m_appIcon.Dispose();
                m_appIcon = value;
            }
        }
        /// <summary>
        /// フォームにアイコンを設定する
        /// </summary>
        public void SetFormIcon(Form form) {
            // The same Icon instance is shared by every form it is set on.
            if (m_appIcon != null) form.Icon = m_appIcon;
        }
        /// <summary>
        /// コンボボックスのアイテムを記憶しているものから復元する
        /// </summary>
        public void RestoreComboBoxListItems(ComboBox comboBox) {
            // History is stored under name + "List" as items joined by ';', and the current text
            // under name + "Text". Empty pieces are skipped, so an item that contains ';' comes
            // back split.
            string key = comboBox.Name + "List";
            if (Contains(key)) {
                string[] list = this[key].Split(';');
                for (int i = 0; i < list.Length; ++i) 
                    if(list[i].Length > 0) comboBox.Items.Add(list[i]);
            }
            key = comboBox.Name + "Text";
            if (Contains(key)) comboBox.Text = this[key];
        }
        /// <summary>
        /// コンボボックスのテキストを リストの頭に来るように移動する
        /// </summary>
        public void UpdateComboBoxListItems(ComboBox comboBox) {
            string text = comboBox.Text;
            if (text != null && text != "") {
                // The current text moves to the front with no duplicates, most recent first; the
                // list has no size limit.
                if (comboBox.Items.Contains(text)) comboBox.Items.Remove(text);
                comboBox.Items.Insert(0, text);
                comboBox.Text = text;
            }
        }
        /// <summary>
        /// コンボボックスのアイテムをコントロールの名前をキーに保存する
        /// </summary>
        public void SaveComboBoxListItems(ComboBox comboBox) {
            string value = "";
            for (int i = 0; i < comboBox.Items.Count; ++i) {
                if (i > 0) value += ";";
                value += comboBox.Items[i].ToString();
            }
            Update(comboBox.Name + "List", value);
            Update(comboBox.Name + "Text", comboBox.Text);
        }

        /// <summary>
        /// データグリッドビューのレイアウトを復元する
        /// </summary>
        public void RestoreDataGridViewLayout(string key, DataGridView grid)
        {
            if (key == null || key == "") key = grid.Name;
            if (!Contains(key)) return;

            // Each column is saved as "name:width:visible" followed by a comma. The final empty
            // piece therefore fails the length check and is skipped, as are columns the grid no
            // longer has. The visible part is optional.
            string[] items = this[key].Split(',');
            foreach (string item in items)
            {
                string[] colinfo = item.Split(':');
                if (colinfo != null && colinfo.Length >= 2 && grid.Columns.Contains(colinfo[0]))
                {
                    grid.Columns[colinfo[0]].Width = Convert.ToInt32(colinfo[1]);
                    if (colinfo.Length >= 3)
                        grid.Columns[colinfo[0]].Visible = Convert.ToBoolean(colinfo[2]);
                }
            }
        }
        /// <summary>
        /// データグリッドビューのレイアウトを保存する
        /// </summary>
        public void SaveDataGridViewLayout(string key,DataGridView grid)
        {
            if (key == null || key == "") key = grid.Name;
            StringBuilder builder = new StringBuilder();
            foreach (DataGridViewColumn col in grid.Columns)
                builder.Append(string.Format("{0}:{1}:{2},", col.Name, col.Width, col.Visible));
            Update(key, builder.ToString());
        }

    }
}
