namespace AlnoRex.Coordinate
{
    /// <summary>
    /// UTM座標系(WGS84)
    /// </summary>
    public class GeoCoordUTM : GeoCoordPlane
    {
        /// <param name="zone">ゾーン番号(1〜60)</param>
        public GeoCoordUTM(int zone)
            : base(GeoCoordTypes.UTM, zone, 0, 0, GeodeticWGS84_A, 1 / GeodeticWGS84_F,
                GeodeticWGS84_T1, GeodeticWGS84_T2, GeodeticWGS84_T3)
        {
        }
    }
}
