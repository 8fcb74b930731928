/*
 * Builds the GTM plane system by passing GeoCoordPlane zone 0, the constant central meridian in
 * seconds, a zero origin latitude, and the WGS84 axis, inverse flattening and shift constants.
 */
namespace AlnoRex.Coordinate
{
    /// <summary>
    /// GTM座標系(Gabon Transverse Mercator, WGS84)
    /// </summary>
    public class GeoCoordGTM : GeoCoordPlane
    {
        // 中央経線 東経12度(秒)、原点緯度0度
        private const double ctOrgLongitude = 12 * 3600;

        public GeoCoordGTM()
            : base(GeoCoordTypes.GTM, 0, ctOrgLongitude, 0, GeodeticWGS84_A, 1 / GeodeticWGS84_F,
                GeodeticWGS84_T1, GeodeticWGS84_T2, GeodeticWGS84_T3)
        {
        }
    }
}
