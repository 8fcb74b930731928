/*
 * Writes a DataTable to a comma-separated file and overwrites any existing file. It writes one
 * header line of column names, then one line per row with each value's ToString in the same column
 * order. Values are written as they are, without quoting or escaping commas.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Data;

namespace AlnoRex.DataConvert.CSV
{
    public class CsvWriter
    {
        public static void SaveToCsv(DataTable dt, string csvFile, Encoding encording)
        {
            //ストリームの作成
            using (var writer = new StreamWriter(csvFile, false, encording))
            {
                //ヘッダ（項目列）の出力
                List<string> fieldList = new List<string>();
                StringBuilder builder = new StringBuilder();
                foreach (DataColumn col in dt.Columns)
                {
                    if (builder.Length > 0) builder.Append(",");
                    builder.Append(col.ColumnName);
                    fieldList.Add(col.ColumnName);
                }
                writer.WriteLine(builder.ToString());
                //データ行の出力
                foreach (DataRow row in dt.Rows)
                {
                    builder.Clear();
                    // Rows are read by the names collected for the header, so every line keeps its
                    // fields in the header's order.
                    foreach (string field in fieldList)
                    {
                        if (builder.Length > 0) builder.Append(",");
                        builder.Append(row[field].ToString());
                    }
                    writer.WriteLine(builder.ToString());
                }
                //ファイルのクローズ
                writer.Flush();
                writer.Close();
            }
        }
    }
}
