/*
 * Geographic JGD2000 on GRS80. All three of its shifts are zero because it is the reference datum.
 */
namespace AlnoRex.Coordinate
{
    /// <summary>
    /// 世界測地系(JGD2000, GRS80楕円体)の地理座標。測地系間の移動量(t1〜t3)の基準
    /// </summary>
    public class GeoCoordWorld : GeoCoordinate
    {
        public GeoCoordWorld()
            : base(GeoCoordTypes.WorldJGD2000, 0, 0, GeodeticGRS80_A, 1 / GeodeticGRS80_F, 0, 0, 0)
        {
        }
    }
}
