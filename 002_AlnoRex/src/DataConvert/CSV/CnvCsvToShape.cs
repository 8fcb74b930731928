/*
 * Converts a comma-separated text file into a point shapefile written beside it, then saves a
 * companion GmiFile carrying the coordinate system and metadata from a CnvCsvDefs. The CSV is read
 * twice. The first pass takes the column titles from the first line and the longest value in each
 * column, which sizes the character attribute fields. The second pass turns each later line into
 * one point: X and Y come from the longitude and latitude columns, and every value on the line
 * becomes an attribute. Lines are split on plain commas, so quoted fields are not handled, and
 * errors after the argument checks are shown in a message box instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using AlnoRex.DataConvert.Shape;
using AlnoRex.Coordinate;

namespace AlnoRex.DataConvert.CSV
{

    /// <summary>
    /// CSVファイルを１レコード１アイテムのSHAPEファイルに変換するクラス。
    /// CSVファイルの１行目を属性名とする
    /// 
    /// 使い方：
    /// ・１行に１つのキー=値を書いた定義ファイルを作る。
    /// 　キー：
    /// 　　coord: 座標系を表すキーワード。
    /// 　　latfield: 緯度に対応するフィールドのキーワード
    /// 　　lonfield: 経度に対応するフィールドのキーワード
    /// 　　field: 属性定義。１行に１つのフィールドの定義を行う。フィールドの属性を変更したい場合に使用する。
    /// 　　　例）field=元のフィールド名,新しいフィールド名,character,10
    /// ※フォント種別により、半角文字は表示が詰まる場合があるので、文字数をフィールドの長さよりも多めに設定して下さい。
    /// </summary>
    public class CnvCsvToShape
    {
        /// <summary>
        /// csvファイルをシェープファイルに変換
        /// </summary>
        /// <param name="csvFile">CSVファイル名</param>
        /// <param name="defs">変換定義</param>
        /// <param name="encording">CSVファイルのエンコーディング</param>
        /// <remarks>
        /// CSVファイルの仕様は以下。
        /// ・１行目はタイトル行。定義ファイルで定義したフィールド名が優先される。
        /// ・２行目以降はデータ行。１行１レコードの実際のデータとなる。
        /// </remarks>
        public static void CnvToShape(string csvFile, CnvCsvDefs defs, Encoding encording)
        {
            // A missing file or null definitions return quietly, with no output and no message.
            if (!File.Exists(csvFile))
                return;
            if (defs == null)
                return;
            Shape.ShapeFileWriter shpf = null;
            try
            {
                //フィールドタイトルと、フィールドサイズを取得する。
                List<string> titles = new List<string>();
                List<int> sizes = new List<int>();
                string line;
                var lines = File.ReadLines(csvFile, encording);
                foreach (var l in lines)
                {
                    line = l;
                    var vals = line.Trim().Split(new char[] { ',' });
                    // The first line always becomes the title row, since Split returns at least
                    // one element even for an empty line.
                    if (titles.Count == 0)
                    {
                        foreach (var val in vals)
                        {
                            titles.Add(val);
                            sizes.Add(0);
                        }
                    }
                    else
                    {
                        // Values past the last title are not measured, and a shorter later line
                        // leaves the other columns' maxima unchanged.
                        for (int i = 0; i < vals.Length && i < sizes.Count; i++)
                            sizes[i] = Math.Max(vals[i].Length, sizes[i]);
                    }
                }

                // The output goes next to the input, with its extension replaced by ".shp".
                var shpname = Path.ChangeExtension(csvFile, ".shp");
                //レコードを集合させながら、シェープファイルを作る。
                Shape.ShapeFileWriter writer = shpf = new Shape.ShapeFileWriter(shpname);
                writer.Header.ShapeType = ShapeTypes.Point;
                int lonField = 0;
                int latField = 0;
                var SrcCoord = new GeoCoord(GeoCoordTypes.WGS84, Units.Degree);
                //出力ファイル定義
                SrcCoord = defs.Coord;
                for (int i = 0; i < titles.Count; i++)
                {
                    DbfField field = new DbfField();
                    var newTitle = titles[i];
                    field.Type = DbfFieldTypes.Character;
                    // Rounds the longest length up to a multiple of 4. A maximum of 5 gives 5 - 1
                    // + 4 = 8, a maximum of 8 stays 8, and a column holding only empty values
                    // stays 0.
                    field.Length = sizes[i] - sizes[i] % 4 + (sizes[i] % 4 != 0 ? 4 : 0);
                    field.Length2 = 0;
                    // Overrides are looked up by the original CSV title. Item 1 renames the field,
                    // and item 3 sets its length in place of the rounded width. Item 2 is not
                    // read, so every field is Character. A non-numeric length throws and ends the
                    // conversion through the catch below.
                    if (defs.Fields.ContainsKey(titles[i]))
                    {
                        var vals = defs.Fields[titles[i]];
                        if (vals.Length > 1)
                            newTitle = vals[1];
                        if (vals.Length > 3)
                            field.Length = Convert.ToInt32(vals[3]);
                    }
                    field.Name = newTitle;
                    writer.DbfHeader.Fields.Add(field);
                    // When no title matches, the index stays 0 and the first column is used; when
                    // several titles match, the last one wins.
                    if (titles[i] == defs.LonField)
                        lonField = i;
                    if (titles[i] == defs.LatField)
                        latField = i;
                }
                var ln = 0;
                // ReadLines is lazy, so this second call reopens the file and reads it again from
                // the start.
                lines = File.ReadLines(csvFile, encording);
                foreach (var l in lines)
                {
                    line = l;
                    ln++;
                    // Skips the title row, counted by ln.
                    if (ln == 1)
                        continue;
                    var vals = line.Trim().Split(new char[] { ',' });

                    //値群から、１レコードを作る。
                    var p = new ShpPoint();
                    // A value that is missing or not a number in the current culture gives 0 for
                    // that coordinate, instead of failing the row.
                    try
                    {
                        p.X = Convert.ToDouble(vals[lonField]);
                    }
                    catch
                    {
                        p.X = 0;
                    }
                    try
                    {
                        p.Y = Convert.ToDouble(vals[latField]);
                    }
                    catch
                    {
                        p.Y = 0;
                    }
                    // All values are stored as attributes in column order, including any beyond
                    // the title count.
                    p.Attrs.AddRange(vals);
                    //レコードを書き込む
                    writer.WriteEntity(p);
                }
                writer.Flush();
                writer.Close();
                // The companion file takes the shapefile's base name as its map name.
                new GmiFile(shpname)
                {
                    Intention = defs.Intention,
                    MapName = Path.GetFileNameWithoutExtension(shpname),
                    MapCoord = SrcCoord,
                }.Save(shpname);

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            finally
            {
                // The writer is also closed on the error path, through this finally block.
                if (shpf != null)
                    shpf.Close();
            }
        }
    }
}
