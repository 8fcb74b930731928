/*
 * Declares shared enums for figure element kinds (one byte each), measurement units, size units
 * and containment tests. Each has aliases that reuse a primary value instead of adding new ones.
 */
namespace AlnoRex
{
    // 図形構成要素の大別定数
    public enum GeoObjTypes : byte
    {
        /// <summary>
        /// Non is 0, so a default-initialized GeoObjTypes value reads as Non.
        /// </summary>
        Non = 0x00,
        Lin = 0x01,   // 線	
        Pnt = 0x02,   // 点	
        Str = 0x03,   // 文字列	
        Sym = 0x04,   // 点標識、地図記号(管理)	
        Cnt = 0x05,   // 等高線	
        Mmd = 0x06,   // メッシュの境界線	
        Img = 0x07,   // 画像データ	
        Pgn = 0x08,   // 多角形	

        // 別名
        Line = Lin, LINE = Lin, Polyline = Lin, PointLabel = Lin,
        /// <summary>
        /// Because aliases share values, a switch on this enum can list only one name per value;
        /// the compiler rejects two case labels with the same constant.
        /// </summary>
        Point = Pnt, GeoPoint = Pnt, Obj = Pnt,
        Text = Str, Label = Str, GeoText = Str,
        Attribute = Sym,
        Mesh = Mmd,
        Image = Img,
        Polygon = Pgn, GeoPolygon = Pgn, Rect = Pgn
    }

    // 単位
    public enum Units
    {
        /// <summary>
        /// Unknown is 0, so an unset Units field reads as Unknown.
        /// </summary>
        Unknown = 0,
        Degree = 1,
        Minute = 2,
        Second = 3,
        MilliSecond = 4,
        mm = 5,
        cm = 6,
        m = 7,
        km = 8,
        Year = 9,
        Month = 10,
        Day = 11,
        Hour = 12,

        // 別名
        Degrees = Degree,
        Arc_Second = Second,
        Meter = m,
        METER = m
    }

    // サイズの計量単位
    public enum SizeUnitTypes : byte
    {
        Pixel = 1,
        Meter = 2
    }

    // 図形を含む判定基準
    public enum Boundary
    {
        Inner = 1,
        InnerOrCross = 2,
        Cross = 3,

        // 別名
        Intersect = InnerOrCross,
        /// <summary>
        /// Intersect and Partial are both InnerOrCross, so a test for Cross does not match either
        /// of them.
        /// </summary>
        Partial = InnerOrCross
    }
}
