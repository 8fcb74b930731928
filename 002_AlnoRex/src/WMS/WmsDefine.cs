/*
 * Holds the parameters for WMS requests. LayerStyle pairs a layer with a style. GetMapSrvParam
 * collects one server's layers and options and turns them into a URL query fragment.
 * GetMapParameter groups the image format, the display rectangle and a list of GetMapSrvParam for
 * the current display. GetFeatureParam carries a server, a layer and an x,y position for a feature
 * query.
 */
using System.Text;
using System.Collections;
using System.Drawing;

namespace AlnoRex.WMS
{
    /// <summary>
    /// WMS 上のイメージ要求のレイヤとスタイルを管理する
    /// </summary>
    public class LayerStyle
    {
        private string layer;
        private string style;

        public string Layer
        {
            get
            {
                return layer;
            }
        }

        public string Style
        {
            get
            {
                return style;
            }
        }

        public LayerStyle(string layer, string style)
        {
            this.layer = layer;
            this.style = style;
        }
    }

    /// <summary>
    /// WMS(GetMap) サーバ毎の取得パラメータを保持する
    /// </summary>
    public class GetMapSrvParam
    {
        /// <summary>
        /// サーバ名 (基本的には URL)
        /// </summary>
        private string srvName;
        /// <summary>
        /// 範囲座標 URL パラメータ
        /// </summary>
        private string strTypes;
        /// <summary>
        /// SRS URL パラメータ
        /// </summary>
        private string strSRS;
        /// <summary>
        /// LayerStyle 一覧
        /// </summary>
        private ArrayList aryLayers;
        /// <summary>
        /// 背景オプション (true:背景色なし)
        /// </summary>
        private bool transparent;
        /// <summary>
        /// 背景色指定 (背景色が有効か)
        /// </summary>
        private bool bEnableColor;
        /// <summary>
        /// 背景色
        /// </summary>
        private Color bkColor;

        /// <summary>
        /// The server name as given to the constructor. Nothing here appends it to the request
        /// string.
        /// </summary>
        public string Name
        {
            get
            {
                return srvName;
            }
        }

        /// <summary>
        /// Returns the live list, so items added through it also appear in the request string.
        /// </summary>
        public ArrayList Layers
        {
            get
            {
                return aryLayers;
            }
        }

        /// <summary>
        /// 共通未使用
        /// </summary>
        public string FileTransparent
        {
            // Encodes the transparency flag as "t" or "f".
            get
            {
                string str = "";
                if (transparent) str = "t";
                else str = "f";
                return str;
            }
        }

        /// <summary>
        /// 共通未使用
        /// </summary>
        public string FileLayer
        {
            get
            {
                // Layer names are joined with commas in insertion order, for example
                // "roads,rivers".
                StringBuilder sbLayers = new StringBuilder();
                LayerStyle layerstyle;

                for (int i = 0; i < aryLayers.Count; i++)
                {
                    layerstyle = aryLayers[i] as LayerStyle;
                    if (i != 0)
                    {
                        sbLayers.Append(",");
                    }
                    sbLayers.Append(layerstyle.Layer);
                }

                return sbLayers.ToString();
            }
        }

        /// <summary>
        /// 共通未使用
        /// </summary>
        public string FileStyle
        {
            get
            {
                StringBuilder sbStyles = new StringBuilder();
                bool bEffective = false;
                LayerStyle layerstyle;

                for (int i = 0; i < aryLayers.Count; i++)
                {
                    layerstyle = aryLayers[i] as LayerStyle;
                    if (i != 0)
                    {
                        sbStyles.Append(",");
                    }
                    sbStyles.Append(layerstyle.Style);
                    if (layerstyle.Style.Length != 0) bEffective = true;
                }

                // The style list is returned only when at least one style is non-empty. For
                // example, ("roads","") and ("rivers","blue") give ",blue", while all-empty styles
                // give "".
                if (bEffective) return sbStyles.ToString();
                else return "";
            }
        }

        public string RequestString
        {
            get
            {
                StringBuilder sbTemp = new StringBuilder();
                StringBuilder sbLayers = new StringBuilder();
                StringBuilder sbStyles = new StringBuilder();
                LayerStyle layerstyle;
                bool bEffective = false;

                // The fragment begins with "&" plus the two constructor values joined by "=". For
                // example, "SRS" and "EPSG:4326" give "&SRS=EPSG:4326".
                sbTemp.AppendFormat("&{0}={1}", strTypes, strSRS);
                if(transparent) sbTemp.Append("&transparent=true");
                if (bEnableColor)
                {
                    // The colour is written through Color.ToString(), not as a hex value.
                    sbTemp.AppendFormat("&bgcolor={0}", bkColor.ToString());
                }

                for (int i = 0; i < aryLayers.Count; i++)
                {
                    layerstyle = aryLayers[i] as LayerStyle;
                    if (i != 0)
                    {
                        sbLayers.Append(",");
                        sbStyles.Append(",");
                    }
                    sbLayers.Append(layerstyle.Layer);
                    sbStyles.Append(layerstyle.Style);
                    if (layerstyle.Style.Length != 0) bEffective = true;
                }

                sbTemp.AppendFormat("&layers={0}", sbLayers.ToString());
                // The styles key is always present. Its value stays empty unless some style is
                // non-empty, the same rule FileStyle uses.
                sbTemp.Append("&styles=");
                if (bEffective) sbTemp.Append(sbStyles.ToString());

                return sbTemp.ToString();
            }
        }


        public GetMapSrvParam(string srvName, string type, string srs)
        {
            this.srvName = srvName;
            strTypes = type;
            strSRS = srs;
            aryLayers = new ArrayList();
            // A new server starts opaque with no background colour sent. White is only the stored
            // default.
            transparent = false;
            bEnableColor = false;
            bkColor = Color.FromArgb(255, 255, 255);
        }

        /// <summary>
        /// 背景オプションを無色に設定する
        /// </summary>
        public void SetTransparent()
        {
            transparent = true;
        }

        /// <summary>
        /// 背景オプション指定なしで背景色を設定する
        /// </summary>
        public void SetBkColor(Color clr)
        {
            // This sets the colour and also switches on the bgcolor parameter. No method here
            // switches it off.
            bEnableColor = true;
            bkColor = clr;
        }

        /// <summary>
        /// LayerStyle を追加する
        /// </summary>
        public void AddLayer(LayerStyle layer)
        {
            aryLayers.Add(layer);
        }
    }

    /// <summary>
    /// カレント DispBuffer に対する GetMap パラメータを保持する
    /// </summary>
    public class GetMapParameter
    {
        /// <summary>
        /// 取得イメージファイルのフォーマット
        /// </summary>
        private string imageType;
        /// <summary>
        /// 取得範囲座標一覧
        /// </summary>
        private MapRect dispRect;
        /// <summary>
        /// GetMap サーバ設定一覧
        /// </summary>
        private ArrayList aryServers;

        public string ImageType
        {
            get
            {
                return imageType;
            }
        }

        public MapRect DispRect
        {
            get 
            {
                return dispRect;
            }
        }

        public ArrayList Servers
        {
            get
            {
                return aryServers;
            }
        }

        public GetMapParameter(string imType)
        {
            imageType = imType;
            dispRect = null;
            aryServers = new ArrayList();
        }

        /// <summary>
        /// 取得範囲座標一覧を設定する
        /// </summary>
        public void SetRect(MapRect rect)
        {
            // A new MapRect is built from the argument rather than keeping the caller's reference.
            dispRect = new MapRect(rect);
        }

        /// <summary>
        /// 取得イメージファイルのフォーマットを設定する
        /// </summary>
        public void ChangeImageType(string imType)
        {
            imageType = imType;
        }

        /// <summary>
        /// 設定したサーバの GetMapSrvParam を消去する
        /// </summary>
        public void ClearServer()
        {
            // This empties the list that Servers returns, so callers holding it see the change.
            aryServers.Clear();
        }

        /// <summary>
        /// サーバの GetMapSrvParam を追加する
        /// </summary>
        public void AddServer(GetMapSrvParam param)
        {
            aryServers.Add(param);
        }
    }

    /// <summary>
    /// WMS(GetFeatureInfo) の取得パラメータを保持する
    /// </summary>
    public class GetFeatureParam
    {
        /// <summary>
        /// GetMap サーバ名 (基本的には URL)
        /// </summary>
        private string mapServer;
        /// <summary>
        /// Layer
        /// </summary>
        private string layer;
        /// <summary>
        /// 検索範囲座標 (X)
        /// </summary>
        private int x;
        /// <summary>
        /// 検索範囲座標 (Y)
        /// </summary>
        private int y;

        public string MapServer
        {
            get
            {
                return mapServer;
            }
        }

        public string Layer
        {
            get
            {
                return layer;
            }
        }

        public int X
        {
            get
            {
                return x;
            }
        }

        public int Y
        {
            get
            {
                return y;
            }
        }

        /// <summary>
        /// x and y are integers, taken as given with no range check.
        /// </summary>
        public GetFeatureParam(string mapServer, string layer, int x, int y)
        {
            this.mapServer = mapServer;
            this.layer = layer;
            this.x = x;
            this.y = y;
        }
    }
}
