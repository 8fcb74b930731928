/*
 * Gives GeoCoordinate the Bessel axis and inverse flattening (1/F), with each W2J shift component
 * negated.
 */
namespace AlnoRex.Coordinate
{
    /// <summary>
    /// 日本測地系(Bessel楕円体)の地理座標。移動量は世界→日本(W2J)の逆
    /// </summary>
    public class GeoCoordJapan : GeoCoordinate
    {
        public GeoCoordJapan()
            : base(GeoCoordTypes.TokyoDatum, 0, 0, GeodeticBessel_A, 1 / GeodeticBessel_F,
                -GeodeticW2J_T1, -GeodeticW2J_T2, -GeodeticW2J_T3)
        {
        }
    }
}
