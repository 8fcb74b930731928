/*
 * Lists coordinate systems as enum codes in separate numeric ranges: plane grids, mesh levels,
 * datums and projected grids. Aliases for other names follow and reuse those codes.
 */
namespace AlnoRex.Coordinate
{
    /// <summary>
    /// 座標系
    /// </summary>
    public enum GeoCoordTypes
    {
        Unknown = -1,
        Japan19W = 0,
        Japan19J = 30,
        JpMesh1 = 62,   // 第１次メッシュ
        JpMesh2 = 63,   // 第２次メッシュ
        JpMesh3 = 64,   // 第３次メッシュ
        JpMesh4 = 65,   // 第４次メッシュ
        Cubic = 100,
        TokyoDatum = 101,   // 東京測地系
        WorldJGD2000 = 102, // 世界測地系 JGD2000
        WGS84 = 103,    // 世界測地系 WGS84
        UTM = 1000,     // UTM座標系
        GTM = 1001,     // GTM座標系

        // 別名（プラグインや旧版のコードが使う名前）
        Japan2ku = Japan19W,            // 平面直角座標系
        /// <summary>
        /// Each alias shares its target's number, so comparisons treat it as identical to the
        /// target, and ToString may return any one of the names that share that value.
        /// </summary>
        Xy = Japan19W,                  // 任意原点の平面直角座標系（系番号0）
        Geodesic = Japan19W,
        SeaLevel = Japan19W,
        WORLD_BASED_METRIC = Japan19W,
        UNKNOWN_COORD = Japan19W,       // 測量の局所座標（任意原点）
        JGD2000 = WorldJGD2000,
        JGD2001 = WorldJGD2000,
        Longitude_Latitude = WorldJGD2000,
        Geographic = WGS84,
        GPS_GEODETIC = WGS84,
        GPS_DMS = WGS84
    }
}
