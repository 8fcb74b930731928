/*
 * Integer codes for the coordinate system kinds held in CoordType.
 */
namespace AlnoRex.Coordinate
{
  /// <summary>
  /// 各種座標を表す定数を定義するクラス
  /// </summary>
  public class CoordTypes
  {
    public const int Unknown = 0;
    public const int Geo = 1;
    public const int Plane = 2;
    public const int Cubic = 3;
  }
}
