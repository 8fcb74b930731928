/*
 * Holds the settings for one CSV-to-shape conversion: a metadata text, the names of the longitude
 * and latitude columns, the source coordinate system and per-column overrides keyed by the CSV
 * column title. These start as empty strings, WGS84 in degrees and no overrides. ReadDefFile then
 * replaces them from a UTF-8 file of key=value entries, one per line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using AlnoRex.Coordinate;

namespace AlnoRex.DataConvert.CSV
{
    /// <summary>
    /// CSVデータの定義クラス
    /// </summary>
    public class CnvCsvDefs
    {
        /// <summary>
        /// シェープファイルの日本語でのメタデータ
        /// </summary>
        public string Intention = "";

        /// <summary>
        /// 経度データとして使うフィールドタイトル
        /// </summary>
        public string LonField = "";

        /// <summary>
        /// 緯度データとして使うフィールドタイトル
        /// </summary>
        public string LatField = "";

        /// <summary>
        /// 元データの測地系情報
        /// </summary>
        public GeoCoord Coord = new GeoCoord(GeoCoordTypes.WGS84, Units.Degree);

        /// <summary>
        /// フィールド毎の属性情報
        /// </summary>
        public Dictionary<string, string[]> Fields = new Dictionary<string, string[]>();

        /// <summary>
        /// 初期化
        /// </summary>
        public CnvCsvDefs()
        {
        }
        /// <summary>
        /// 定義ファイルで初期化
        /// </summary>
        /// <param name="defFile">定義ファイル名</param>
        public CnvCsvDefs(string defFile)
        {
            this.ReadDefFile(defFile);
        }
        /// <summary>
        /// 定義ファイルで定義情報を更新する。
        /// </summary>
        /// <param name="defFile">定義ファイル名</param>
        public void ReadDefFile(string defFile)
        {
            // Any exception is swallowed, such as a missing file or a read error part-way through.
            // Fields then stays cleared, and only the entries read before the failure take effect.
            try
            {
                // Only Fields is reset here. Intention, LonField, LatField and Coord keep their
                // earlier values unless the file sets them again.
                this.Fields.Clear();
                foreach (var line in System.IO.File.ReadLines(defFile, Encoding.UTF8))
                {
                    // A comment line must have '#' in its very first column, because this check
                    // runs before the line is trimmed.
                    if (line.StartsWith("#"))
                        continue;
                    var vals = line.Trim().Split(new char[] { '=' });
                    // A line with no '=' or with more than one '=' is ignored, so a value cannot
                    // contain '='.
                    if (vals.Length != 2)
                        continue;
                    // Keys are matched case-insensitively, and unknown keys are skipped.
                    var key = vals[0].Trim().ToLower();
                    var val = vals[1].Trim();
                    switch (key)
                    {
                        case "coord":
                            var cv = GeoCoord.FromString(val);
                            // When GeoCoord.FromString returns null, the previously set coordinate
                            // system stays.
                            if (cv != null)
                                this.Coord = cv;
                            break;
                        case "lonfield":
                            this.LonField = val;
                            break;
                        case "latfield":
                            this.LatField = val;
                            break;
                        case "intention":
                            this.Intention = val;
                            break;
                        case "field":
                            // The first comma-separated part is the CSV column title used as the
                            // key, and the whole array is stored under it. For example,
                            // "pop,Population,character,10" stores four items under "pop", and a
                            // later line for "pop" replaces them.
                            var sp = val.Split(new char[] { ',' });
                            if (this.Fields.ContainsKey(sp[0]))
                                this.Fields[sp[0]] = sp;
                            else
                                this.Fields.Add(sp[0], sp);
                            break;
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
