// Stands in for System.Device.Location.GeoPositionChangedEventArgs<T> (System.Device.dll): the new position
// that GeoCoordinateWatcher.PositionChanged hands on.
namespace System.Device.Location
{
	public class GeoPositionChangedEventArgs<T> : EventArgs
	{
		public GeoPositionChangedEventArgs(GeoPosition<T> position)
		{
			Position = position;
		}

		public GeoPosition<T> Position { get; }
	}
}
