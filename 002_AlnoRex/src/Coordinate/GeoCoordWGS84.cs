namespace AlnoRex.Coordinate
{
    /// <summary>
    /// WGS84(WGS84楕円体)の地理座標
    /// </summary>
    public class GeoCoordWGS84 : GeoCoordinate
    {
        /// <summary>
        /// Passes the WGS84 kind, two zero arguments, and the WGS84 axis, inverse flattening and
        /// the three WGS84 shift constants.
        /// </summary>
        public GeoCoordWGS84()
            : base(GeoCoordTypes.WGS84, 0, 0, GeodeticWGS84_A, 1 / GeodeticWGS84_F,
                GeodeticWGS84_T1, GeodeticWGS84_T2, GeodeticWGS84_T3)
        {
        }
    }
}
