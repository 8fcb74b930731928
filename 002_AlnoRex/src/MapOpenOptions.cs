/*
 * Carries per-open settings handed to each map loader. In the shown code, project opening sets the
 * coordinate flag, the coordinate and the corner coordinates when an entry has corners; all other
 * fields keep their defaults.
 */
namespace AlnoRex
{
    public class MapOpenOptions
    {
        // GICヘッダを使用するか
        public bool UseGIC = true;

        // 座標を指定して新規マップを開く
        public bool UseSpecifiedCoord = false;
        // 座標
        public AlnoRex.Coordinate.GeoCoord MapCoord = null;

        // マップの意図を指定する
        public bool UseSpecifiedIntention = false;
        // 意図文字列（マップ作成ウィザードの意図と同様があり）
        public string Intention = "";

        // 複数マップを一括して開く際のオプション
        // 最初のマップを座標指定して開く
        public bool MultiMapOpening = false;
        // 最初のマップを開く座標
        public AlnoRex.Coordinate.GeoCoord MultiMapOpenCoord = null;
        // 2つめ以降のマップを開く方法（辺または角でスナップ、新規縮尺で重ねるなどを指定する）
        public int MultiMapOpenStyle = 0;

        // マップとして解釈された外接矩形頂点座標を外部から指定して設定する場合に使用する
        public double[] CornerCoords = null;

        public MapOpenOptions()
        {
        }

    }
}
