namespace AlnoRex.Coordinate
{
    /// <summary>
    /// 旧平面直角座標系(日本測地系)
    /// </summary>
    public class GeoCoordJp19J : GeoCoordPlane
    {
        /// <param name="zone">系番号(1〜19)</param>
        public GeoCoordJp19J(int zone)
            : base(GeoCoordTypes.Japan19J, zone, 0, 0, GeodeticBessel_A, 1 / GeodeticBessel_F,
                -GeodeticW2J_T1, -GeodeticW2J_T2, -GeodeticW2J_T3)
        {
        }
        /// <param name="x0">原点経度(秒)</param>
        /// <param name="y0">原点緯度(秒)</param>
        public GeoCoordJp19J(double x0, double y0)
            : base(GeoCoordTypes.Japan19J, 0, x0, y0, GeodeticBessel_A, 1 / GeodeticBessel_F,
                -GeodeticW2J_T1, -GeodeticW2J_T2, -GeodeticW2J_T3)
        {
        }
    }
}
