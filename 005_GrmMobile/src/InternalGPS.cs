/*
 * Feeds positions from the platform location service into the same snapshot, logging and tracking
 * interface as the serial receiver. Connect creates and starts a GeoCoordinateWatcher. Its
 * PositionChanged handler, GeoPositionChanged, logs each fix as text, stores it in m_currPosition
 * in arc-seconds and then calls OnTracking. MakeSnapShot later copies the stored fix into
 * SnapShot. No satellite data exists here, so snapshots keep SatelliteInfos null and each fix
 * reports SatN 4 and PDOP 0.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;

using System.Device.Location;

using AlnoRex;
using AlnoRex.DataConvert.GPS;

namespace GrmMobile
{
	/// <summary>
	/// 内部GPSアクセス機能を実装するコンポーネントクラスです。
	/// </summary>
	public class InternalGPS : IGPS
	{
		/// <summary>
		/// GPS受信する準備ができているかどうかを示します。
		/// </summary>
		private bool m_portReady = false;
		/// <summary>
		/// GPS受信したデータを保留しているかどうかの値です。
		/// </summary>
		private bool m_logging = false;
		/// <summary>
		/// GPS受信したデータをファイルに保存しているかどうかの値です。
		/// </summary>
		private bool m_logSave = false;
		/// <summary>
		/// GPS受信したデータをテキストデータで保存した文字列です。
		/// </summary>
		private string m_data = "";
		/// <summary>
		/// 現在のGPS測位データです。
		/// </summary>
		private GpsPoint m_currPosition = new GpsPoint();
		/// <summary>
		/// 最後にGPS受信した時刻を示す値です。
		/// </summary>
		private DateTime m_lastTime = System.DateTime.Now;
		/// <summary>
		/// 排他制御用のオブジェクトです。
		/// </summary>
		object m_lock = new object();
		/// <summary>
		/// GPSスナップショットの値です。
		/// </summary>
		GpsSnapShot m_snapShot = new GpsSnapShot();
		/// <summary>
		/// データが更新されたかどうかを示す値です。
		/// 位置情報と衛星情報を同時にスナップショットに反映するために
		/// このフラグを利用して該当データが更新されたこと示します。
		/// </summary>
		private bool m_dataUpdated = false;
		/// <summary>
		/// 最後の例外のメッセージ
		/// </summary>
		private string m_lastError = "";

		/// <summary>
		/// GPSアクセサ
		/// </summary>
		System.Device.Location.GeoCoordinateWatcher m_locationWatcher = null;

		/// <summary>
		/// GPSデータのログを保存するストリーム
		/// </summary>
		private StreamWriter m_logWriter = null;


		/// <summary>
		/// 次にGPSデータをトラッキングする時刻
		/// </summary>
		DateTime m_gpsNextTrackTime = DateTime.Now;
		/// <summary>
		/// GPSデータトラッキングフラグ
		/// </summary>
		bool m_gpsTracking = false;
		/// <summary>
		/// GPSデータトラッキング時間
		/// </summary>
		int m_gpsTrackInterval = 5000;
		/// <summary>
		/// GPSトラッキングデータ
		/// </summary>
		System.Collections.ArrayList m_gpsSnapShots = new System.Collections.ArrayList();


		/// <summary>
		/// GPSコンポーネントのインスタンスを初期化します。
		/// </summary>
		public InternalGPS() { }
		/// <summary>
		/// インスタンスを終了します。
		/// </summary>
		public void Dispose()
		{
			// Stops the watcher and closes any log file through Disconnect.
			Disconnect();
		}

		/// <summary>
		/// GPS受信データを保存しているかどうかを取得，設定します。
		/// </summary>
		public bool Logging
		{
			get { return m_logging; }
			set { m_logging = value; }
		}

		/// <summary>
		/// 受信したGPSデータをファイルに保存するかどうかを取得，設定します。
		/// </summary>
		public bool LogSave
		{
			get { return m_logSave; }
			set
			{
				// Each time logging is turned on, a new file is opened under GIS.ModulePath, named
				// from the current time. On failure the writer stays null while m_logSave is still
				// set, and GeoPositionChanged writes only when both are set.
				if (value)
				{
					try
					{
						if (m_logWriter != null)
							m_logWriter.Close();
						string filename = GIS.ModulePath + "\\" +
							string.Format("GpsLog{0:yyyyMMddHHmmss}.txt", DateTime.Now);
						m_logWriter = new StreamWriter(filename, false, Encoding.GetEncoding("ASCII"));
					}
					catch
					{
						if (m_logWriter != null)
						{
							m_logWriter.Close();
							m_logWriter = null;
						}
					}
				}
				else
				{
					if (m_logWriter != null)
					{
						m_logWriter.Flush();
						m_logWriter.Close();
						m_logWriter = null;
					}
				}
				m_logSave = value;
			}
		}

		/// <summary>
		/// GPSスナップショットを取得します。
		/// </summary>
		public GpsSnapShot SnapShot
		{
			get
			{
				return m_snapShot;
			}
		}

		/// <summary>
		/// GPSスナップショットを作成します。
		/// </summary>
		public void MakeSnapShot()
		{
			lock (m_lock)
			{
				// Only the position is copied, and there is no stale-data reset, so the snapshot
				// keeps the last fix for as long as none arrive.
				if (m_dataUpdated)
				{
					m_snapShot.Position.Copy(m_currPosition);
					m_dataUpdated = false;
				}
			}
		}

		/// <summary>
		/// 内部の位置情報センサーに接続します。
		/// </summary>
		/// <returns>成功した場合はtrue、失敗した場合はfalseです。</returns>
		public bool Connect()
		{
			// A second call does nothing, and the method returns true either way.
			if (m_locationWatcher == null)
			{
				m_locationWatcher = new GeoCoordinateWatcher();
				m_locationWatcher.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(
					GeoPositionChanged);
				m_locationWatcher.Start();
				m_portReady = true;
			}
			return true;
		}

		/// <summary>
		/// インスタンスがコネクトしているGPSデバイスを切断します。
		/// </summary>
		/// <returns>成功した場合はtrue、失敗した場合はfalseです。</returns>
		public bool Disconnect()
		{
			LogSave = false;
			if (m_locationWatcher != null)
			{
				m_locationWatcher.Stop();
				m_locationWatcher.Dispose();
				m_locationWatcher = null;
				// Once the watcher is stopped and disposed, clearing m_portReady makes any late
				// event return early.
				m_portReady = false;
			}
			return true;
		}

		/// <summary>
		/// ログ中のデータを取得します。
		/// </summary>
		/// <returns>ログ中のデータです。</returns>
		public string GetLoggingData()
		{
			lock (m_lock)
			{
				// Returns the lines gathered since the previous call, each preceded by CR LF, and
				// empties the buffer.
				string str = m_data;
				m_data = "";
				return str;
			}
		}

		/// <summary>
		/// GPSデータのトラッキングを開始します。
		/// </summary>
		/// <param name="interval">何ミリ秒単位か</param>
		public void StartTracking(int interval)
		{
			lock (m_lock)
			{
				// トラッキングデータをクリア
				m_gpsSnapShots.Clear();

				// 時間設定
				m_gpsTrackInterval = interval;
				// The first snapshot is due one interval after the start.
				m_gpsNextTrackTime = DateTime.Now.AddMilliseconds(m_gpsTrackInterval);

				// トラッキング開始
				m_gpsTracking = true;
			}
		}

		/// <summary>
		/// GPSデータのトラッキングを終了します。
		/// </summary>
		public void StopTracking()
		{
			lock (m_lock)
			{

				m_gpsTracking = false;
				m_gpsSnapShots.Clear();
			}
		}

		/// <summary>
		/// SnapShotを取得します。
		/// </summary>
		/// <returns>SnapShot配列 または null</returns>
		public GpsSnapShot[] GetTrackingSnapShots()
		{
			GpsSnapShot[] ss = null;

			lock (m_lock)
			{
				if (m_gpsSnapShots.Count > 0)  // 次までに追加されるかもしれないので、lockの中でやる
				{
					ss = new GpsSnapShot[m_gpsSnapShots.Count];
					for (int i = 0; i < m_gpsSnapShots.Count; i++)
						ss[i] = (GpsSnapShot)m_gpsSnapShots[i];
					m_gpsSnapShots.Clear();
				}
			}
			return ss;
		}



		/// <summary>
		/// GPSトラッキングするかチェック
		/// </summary>
		private void OnTracking()
		{
			if (m_gpsTracking)
			{
				// The due time advances from the previous due time, not from now, so after a gap
				// in updates the next several positions each add a snapshot until it catches up.
				if (DateTime.Now < m_gpsNextTrackTime)
					return;

				lock (m_lock)
				{
					GpsSnapShot ss = new GpsSnapShot();
					ss.Position.Copy(m_currPosition);
					// Tracking snapshots hold the position only.
					m_gpsSnapShots.Add(ss);

					m_gpsNextTrackTime = m_gpsNextTrackTime.AddMilliseconds(m_gpsTrackInterval);
				}
			}
		}

		/// <summary>
		/// One log line holds the round-trip ("o") timestamp, latitude, longitude and altitude. The
		/// invariant culture keeps a dot as the decimal mark whatever the system locale.
		/// </summary>
		private static string FormatPosition(GeoPosition<GeoCoordinate> pos)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0:o},{1},{2},{3}",
				pos.Timestamp, pos.Location.Latitude, pos.Location.Longitude, pos.Location.Altitude);
		}

		private void GeoPositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
		{
			if (!m_portReady)
				return;
			if (m_logging)
			{
				lock (m_lock)
				{
					// Once the in-memory log passes 100000 characters it is emptied before the
					// next line is added.
					if (m_data.Length > 100000)
						m_data = "";
					m_data += "\r\n" + FormatPosition(e.Position);
				}
			}
			if (m_logSave && m_logWriter != null)
			{
				m_logWriter.WriteLine(FormatPosition(e.Position));
			}

			lock (m_lock)
			{
				m_currPosition.UtcTime = e.Position.Timestamp.UtcDateTime;
				// Degrees are scaled to arc-seconds, the unit the serial receiver stores; latitude
				// 35.5 gives 127800.
				m_currPosition.X = e.Position.Location.Longitude * 3600;
				m_currPosition.Y = e.Position.Location.Latitude * 3600;
				m_currPosition.H = e.Position.Location.Altitude;
				m_currPosition.SatN = 4;
				m_currPosition.PDOP = 0;
				m_lastTime = System.DateTime.Now;
				m_dataUpdated = true;
			}
			// Called outside the lock because OnTracking takes m_lock itself.
			OnTracking();
		}

		/// <summary>
		/// 最後の例外のメッセージを取得します。
		/// </summary>
		public string LastError
		{
			get { return m_lastError; }
		}
	}
}
