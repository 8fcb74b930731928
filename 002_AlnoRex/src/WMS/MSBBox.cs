/*
 * Holds one projected BoundingBox of a WMS layer: the reference system code and the min/max corner
 * values. MSLayer creates one for each BoundingBox child and calls Parse. Until then every value
 * is zero and the system code is empty. Parse fills all fields from attributes of the same element
 * and fails if no system code is present.
 */
using System.Xml;
using AlnoRex;

namespace AlnoRex.WMS
{
    /// <summary>
    /// 取得可能範囲データ
    /// </summary>
    public class MSBBox
    {
        string      srs;

        double      minx;
        double      miny;

        double      maxx;
        double      maxy;

        double      resx;
        double      resy;

        /// <summary>
        /// このデータの座標系 
        /// </summary>
        public string    SRS {
            get { return  srs; }
        }

        /// <summary>
        /// 最小Ｘ座標(ワールド左端)
        /// </summary>
        public double    MinX {
            get { return  minx; }
        }

        /// <summary>
        /// 最小Ｙ座標(ワールド下端)
        /// </summary>
        public double    MinY {
            get { return  miny; }
        }

        /// <summary>
        /// 最大Ｘ座標(ワールド右端)
        /// </summary>
        public double    MaxX {
            get { return  maxx; }
        }

        /// <summary>
        /// 最大Ｙ座標(ワールド上端)
        /// </summary>
        public double    MaxY {
            get { return  maxy; }            
        }

        //--------------------------------------------------

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MSBBox ()
        {
            srs     = "";
            minx    = 0.0;
            miny    = 0.0;
            maxx    = 0.0;
            maxy    = 0.0;
            resx    = 0.0;
            resy    = 0.0;
        }

        /// <summary>
        /// XMLエレメントを解析して、メンバ変数に値を設定する
        /// </summary>
        public void Parse (XmlElement elem, MapServer srv)
        {
            // Older responses name the system with SRS and newer ones with CRS. SRS is checked
            // first, so an element carrying both keeps the SRS value.
            if (elem.HasAttribute ("SRS")) {
                srs     = MSFunction.GetAttributeString (elem, "SRS");
            }
            else if (elem.HasAttribute ("CRS")) {
                srs     = MSFunction.GetAttributeString (elem, "CRS");
            }
            else {
                throw new System.Exception ("ＷＭＳサーバからの応答データ(XML)に有効な[BoundingBox]エレメントがありません");
            }

            // Corner values are stored as read, with no check that minx is below maxx. What an
            // absent attribute yields depends on GetAttributeDouble.
            minx    = MSFunction.GetAttributeDouble (elem, "minx");
            maxx    = MSFunction.GetAttributeDouble (elem, "maxx");
            miny    = MSFunction.GetAttributeDouble (elem, "miny");
            maxy    = MSFunction.GetAttributeDouble (elem, "maxy");
            resx    = MSFunction.GetAttributeDouble (elem, "resx");
            resy    = MSFunction.GetAttributeDouble (elem, "resy");
        }
    }
}
