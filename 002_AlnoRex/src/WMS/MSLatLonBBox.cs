/*
 * Holds a layer's geographic bounding box as four LatLon values. The four instances are created
 * once with the object and are changed in place. Parse here changes them, and so does MSLayer when
 * it reads EX_GeographicBoundingBox through the properties. Each property therefore hands out the
 * same live object the box keeps.
 */
using System.Xml;
using AlnoRex;

namespace AlnoRex.WMS
{
    /// <summary>
    /// 経緯線で指定された取得可能範囲データ
    /// </summary>
    public class MSLatLonBBox
    {
        LatLon      minx    = new LatLon ();
        LatLon      maxx    = new LatLon ();
        LatLon      miny    = new LatLon ();
        LatLon      maxy    = new LatLon ();

        /// <summary>
        /// 最小経度(ワールド左端)
        /// </summary>
        public LatLon    MinX {
            get { return  minx; }
        }

        /// <summary>
        /// 最小緯度(ワールド下端)
        /// </summary>
        public LatLon    MinY {
            get { return  miny; }
        }

        /// <summary>
        /// 最大経度(ワールド右端)
        /// </summary>
        public LatLon    MaxX {
            get { return  maxx; }
        }

        /// <summary>
        /// 最大緯度(ワールド上端)
        /// </summary>
        public LatLon    MaxY {
            get { return  maxy; }
        }

        //--------------------------------------------------

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MSLatLonBBox ()
        {
        }

        /// <summary>
        /// XMLエレメントを解析する
        /// </summary>
        public void Parse (XmlElement elem, MapServer srv)
        {
            // Each Set overwrites the value held by an existing LatLon. The x attributes are
            // stored as longitude and the y attributes as latitude.
            minx.Set (MSFunction.GetAttributeDouble (elem, "minx"));
            maxx.Set (MSFunction.GetAttributeDouble (elem, "maxx"));
            miny.Set (MSFunction.GetAttributeDouble (elem, "miny"));
            maxy.Set (MSFunction.GetAttributeDouble (elem, "maxy"));
        }

    }
}
