// Stands in for System.Device.Location.GeoPosition<T> (System.Device.dll): a location and when it was taken.
namespace System.Device.Location
{
	public class GeoPosition<T>
	{
		public GeoPosition(DateTimeOffset timestamp, T position)
		{
			Timestamp = timestamp;
			Location = position;
		}

		public DateTimeOffset Timestamp { get; }

		public T Location { get; }
	}
}
