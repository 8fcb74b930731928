/*
 * Each property calls GeoCoord.Create with zone 0, so plane kinds come back in metres and
 * geographic kinds in degrees. For plane kinds, zone 0 means an origin supplied to GeoTransrator.
 * A caller may change the zone or unit of what it gets without affecting other callers.
 */
namespace AlnoRex.Coordinate
{
	/// <summary>
	/// よく使う座標系（取得のたびに新しいインスタンスを返すので、系番号や単位を変えてよい）
	/// </summary>
	public static class GeoCoords
	{
		public static GeoCoord WGS84 {
			get { return GeoCoord.Create(GeoCoordTypes.WGS84, 0); }
		}
		public static GeoCoord WorldJGD2000 {
			get { return GeoCoord.Create(GeoCoordTypes.WorldJGD2000, 0); }
		}
		public static GeoCoord TokyoDatum {
			get { return GeoCoord.Create(GeoCoordTypes.TokyoDatum, 0); }
		}
		public static GeoCoord Japan19W {
			get { return GeoCoord.Create(GeoCoordTypes.Japan19W, 0); }
		}
		public static GeoCoord Japan19J {
			get { return GeoCoord.Create(GeoCoordTypes.Japan19J, 0); }
		}
		public static GeoCoord UTM {
			get { return GeoCoord.Create(GeoCoordTypes.UTM, 0); }
		}
		public static GeoCoord GTM {
			get { return GeoCoord.Create(GeoCoordTypes.GTM, 0); }
		}
	}
}
