/*
 * Loads a comma-separated text file into a DataTable: the first line supplies the column names and
 * each later line becomes one row. Each line is trimmed and split on every comma, with no handling
 * of quoted fields.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace AlnoRex.DataConvert.CSV
{
    public class CsvReader
    {
        /// <summary>
        /// CSVファイルの内容を読みだしDataTableに格納する
        /// </summary>
        /// <param name="csvFile">ファイル</param>
        /// <param name="encording">文字コード</param>
        /// <returns>DataTable</returns>
        public static DataTable ReadToDataTable(string csvFile, Encoding encording)
        {
            // A missing file gives null rather than an empty table.
            if (File.Exists(csvFile))
            {
                DataTable table = new DataTable();
                foreach (string line in File.ReadLines(csvFile, encording))
                {
                    string[] sa = line.Trim().Split(',');
                    if (table.Columns.Count == 0)
                    {
                        foreach (string h in sa) table.Columns.Add(h);
                    }
                    else
                    {
                        table.Rows.Add(sa);
                    }
                }
                return table;
            }
            return null;
        }
    }
}
