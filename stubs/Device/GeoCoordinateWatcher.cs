// Stands in for System.Device.Location.GeoCoordinateWatcher (System.Device.dll, the Windows location sensor;
// Mono has none). The sensor is a text file named by the environment variable GPS_POSITIONS_FILE, one fix per line:
// "lat,lon[,alt]" in degrees and metres, '.' as decimal point; blank lines are skipped; no altitude: NaN, as a
// sensor without one reports it. Start reads the file and raises PositionChanged for the next line every
// GPS_POSITIONS_INTERVAL milliseconds (default 1000), the first one interval after Start, until the lines run out.
// No variable or no such file: no positions (a sensor with no data). Events come on a thread-pool thread;
// Start after Stop begins again at the first line.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace System.Device.Location
{
	public class GeoCoordinateWatcher : IDisposable
	{
		public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

		private List<GeoCoordinate> m_positions = new List<GeoCoordinate>();
		private int m_next = 0;
		private int m_interval = 1000;
		private Timer m_timer = null;
		// The run the timer belongs to: a tick of a stopped run finds it replaced and raises nothing.
		private object m_run = null;
		private object m_lock = new object();

		public void Start()
		{
			lock (m_lock)
			{
				Stop();
				m_positions.Clear();
				m_next = 0;
				string file = Environment.GetEnvironmentVariable("GPS_POSITIONS_FILE");
				if (string.IsNullOrEmpty(file) || !File.Exists(file))
					return;
				foreach (string line in File.ReadAllLines(file))
				{
					if (line.Trim().Length == 0)
						continue;
					string[] items = line.Split(',');
					m_positions.Add(new GeoCoordinate(
						double.Parse(items[0], CultureInfo.InvariantCulture),
						double.Parse(items[1], CultureInfo.InvariantCulture),
						items.Length > 2 ? double.Parse(items[2], CultureInfo.InvariantCulture) : double.NaN));
				}
				string interval = Environment.GetEnvironmentVariable("GPS_POSITIONS_INTERVAL");
				if (!string.IsNullOrEmpty(interval))
					m_interval = int.Parse(interval, CultureInfo.InvariantCulture);
				if (m_positions.Count == 0)
					return;
				m_run = new object();
				m_timer = new Timer(OnTick, m_run, m_interval, Timeout.Infinite);
			}
		}

		public void Stop()
		{
			lock (m_lock)
			{
				m_run = null;
				if (m_timer != null)
				{
					m_timer.Dispose();
					m_timer = null;
				}
			}
		}

		public void Dispose()
		{
			Stop();
		}

		private void OnTick(object run)
		{
			GeoPosition<GeoCoordinate> position;
			lock (m_lock)
			{
				if (run != m_run)
					return;
				position = new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, m_positions[m_next]);
				m_next++;
				if (m_next < m_positions.Count)
					m_timer.Change(m_interval, Timeout.Infinite);
			}
			EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> handler = PositionChanged;
			if (handler != null)
				handler(this, new GeoPositionChangedEventArgs<GeoCoordinate>(position));
		}
	}
}
