/*
 * Holds the settings of one tile layer as plain public fields: name, zoom range, tile format and
 * index scheme, credit text and link, and a longitude/latitude extent. The four extent values stay
 * NaN until set, so callers can tell a missing extent from a real zero.
 */
using System.Collections.Generic;

namespace AlnoRex
{
    /// <summary>
    /// MapInfoクラス
    /// </summary>
    public class MapInfo
    {
        /// <summary>タイルレイヤ名称</summary>
        public string Name = "";

        /// <summary>最小表示倍率(初期値は1)</summary>
        public int MinZoom = 1;

        /// <summary>最大表示倍率(初期値は18)</summary>
        public int MaxZoom = 18;

        /// <summary>タイルフォーマット(現状の仕様ではpngのみを想定)</summary>
        public string Format = "";

        /// <summary>出典</summary>
        public string Credit = "";

        /// <summary>タイル管理者のWebページ</summary>
        public string CreditURL = "";

        /// <summary>タイルインデックス入力形式</summary>
        public string Tile = "xyz";

        /// <summary>緯度経度による対象領域(経度最小値:yymminimal.html->minx)</summary>
        public float xmin = float.NaN;
        /// <summary>緯度経度による対象領域(緯度最小値:yymminimal.html->miny)</summary>
        public float ymin = float.NaN;
        /// <summary>緯度経度による対象領域(経度最大値:yymminimal.html->maxx)</summary>
        public float xmax = float.NaN;
        /// <summary>緯度経度による対象領域(緯度最大値:yymminimal.html->maxy)</summary>
        public float ymax = float.NaN;

        /// <summary>
        /// Maps names to float arrays; it starts empty and nothing in this class fills it.
        /// </summary>
        public Dictionary<string, float[]> Layers = new Dictionary<string, float[]>();

        /// <summary>コンストラクタ</summary>
        public MapInfo()
        {
        }
    }
}
