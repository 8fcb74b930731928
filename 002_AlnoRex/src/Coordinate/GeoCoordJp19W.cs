namespace AlnoRex.Coordinate
{
    /// <summary>
    /// 平面直角座標系(世界測地系)
    /// </summary>
    public class GeoCoordJp19W : GeoCoordPlane
    {
        /// <param name="zone">系番号(1〜19)</param>
        public GeoCoordJp19W(int zone)
            : base(GeoCoordTypes.Japan19W, zone, 0, 0, GeodeticGRS80_A, 1 / GeodeticGRS80_F, 0, 0, 0)
        {
        }
        /// <param name="x0">原点経度(秒)</param>
        /// <param name="y0">原点緯度(秒)</param>
        public GeoCoordJp19W(double x0, double y0)
            : base(GeoCoordTypes.Japan19W, 0, x0, y0, GeodeticGRS80_A, 1 / GeodeticGRS80_F, 0, 0, 0)
        {
        }
    }
}
