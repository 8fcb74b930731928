// Stands in for System.Device.Location.GeoCoordinate (System.Device.dll): a fix of the location sensor stand-in
// (GeoCoordinateWatcher.cs), degrees and metres.
namespace System.Device.Location
{
	public class GeoCoordinate
	{
		public GeoCoordinate(double latitude, double longitude, double altitude)
		{
			Latitude = latitude;
			Longitude = longitude;
			Altitude = altitude;
		}

		public double Latitude { get; }

		public double Longitude { get; }

		public double Altitude { get; }
	}
}
