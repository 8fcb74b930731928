/*
 * Reads NMEA text from a serial GPS receiver and turns it into position, satellite and track data.
 * Connect opens the port and hooks portDataReceived, which runs on the port's event thread. That
 * handler splits the stream into complete lines, optionally logs them, and passes each "$"
 * sentence to perseData, which checks the checksum and updates m_currPosition and the m_satellites
 * table. This state is shared, under m_lock, with methods called from outside: MakeSnapShot copies
 * it into the object SnapShot returns, and OnTracking appends position-only snapshots that
 * GetTrackingSnapShots drains. GGA sentences are ignored until an RMC sentence has supplied the
 * date.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Collections;

using AlnoRex;
using AlnoRex.DataConvert.GPS;

namespace GrmMobile
{
	/// <summary>
	/// GPSスナップショットを表現するクラスです。
	/// </summary>
	public class GpsSnapShot
	{
		/// <summary>
		/// GPS計測値です。
		/// </summary>
		public GpsPoint Position = new GpsPoint();
		/// <summary>
		/// 補足されているGPS衛星の情報の配列です。
		/// </summary>
		public GpsSatelliteInfo[]SatelliteInfos;

		/// <summary>
		/// GPSスナップショットのインスタンスを初期化します。
		/// </summary>
		public GpsSnapShot() { }

		/// <summary>
		/// 別のスナップショットの値をコピーします。
		/// </summary>
		/// <param name="src"></param>
		public void Copy(GpsSnapShot src)
		{
			// Position is copied into the existing GpsPoint, but the satellite array is rebuilt
			// from new GpsSatelliteInfo objects, so afterwards the two snapshots share no
			// satellite entries; a null source array leaves this one null.
			Position.Copy(src.Position);
			SatelliteInfos = null;
			if (src.SatelliteInfos != null)
			{
				SatelliteInfos = new GpsSatelliteInfo[src.SatelliteInfos.Length];
				for (int i = 0; i < src.SatelliteInfos.Length; i++)
					SatelliteInfos[i] = new GpsSatelliteInfo(src.SatelliteInfos[i]);
			}
		}
	}

	/// <summary>
	/// GPS衛星の情報を表現するクラスです。
	/// </summary>
	public class GpsSatelliteInfo
	{
		/// <summary>
		/// GPS衛星のIDです。
		/// </summary>
		public int ID = -1;
		/// <summary>
		///	GPS測位に使用されているかどうか示します。
		/// </summary>
		public bool Used = false;
		/// <summary>
		/// GPS衛星の仰角電波を受信したかどうか示します。
		/// </summary>
		public bool Visible = false;
		/// <summary>
		/// 信号強度（SNR）です。
		/// </summary>
		public int Signal = 0;
		/// <summary>
		/// 方位角です。
		/// </summary>
		public int Azimuth = 0;
		/// <summary>
		/// 仰角です。
		/// </summary>
		public int Elevation = 0;
		/// <summary>
		/// SNRです。
		/// </summary>
		public int SNR = 0;

		/// <summary>
		/// GPS衛星の情報のインスタンスを初期化します。
		/// </summary>
		public GpsSatelliteInfo() { }
		/// <summary>
		/// GPS衛星の情報のインスタンスを初期化します。
		/// </summary>
		/// <param name="id">GPS衛星のIDです。</param>
		public GpsSatelliteInfo(int id) { this.ID = id; }
		/// <summary>
		/// 別のGPS衛星情報から値をコピーしてGPS衛星の情報のインスタンスを初期化します。
		/// </summary>
		/// <param name="src">コピー元のGPS衛星情報です。</param>
		public GpsSatelliteInfo(GpsSatelliteInfo src) { Copy(src); }

		/// <summary>
		/// 別のGPS衛星情報から値をコピーします。
		/// </summary>
		/// <param name="src">コピー元のGPS衛星情報です。</param>
		public void Copy(GpsSatelliteInfo src)
		{
			// Copies every field, so the GpsSatelliteInfo(src) constructor and Clone give an
			// independent entry equal to src.
			ID = src.ID;
			Used = src.Used;
			Visible = src.Visible;
			Signal = src.Signal;
			Azimuth = src.Azimuth;
			Elevation = src.Elevation;
			SNR = src.SNR;
		}
		/// <summary>
		/// 値をクリアします。
		/// </summary>
		public void Clear()
		{
			// ID is left as it is, so a cleared entry still names its satellite.
			Used = false;
			Visible = false;
			Signal = 0;
			Azimuth = 0;
			Elevation = 0;
			SNR = 0;
		}
		/// <summary>
		/// GPS衛星の情報のコピーを表現するGPS衛星の情報のインスタンスを初期化します。
		/// </summary>
		/// <returns>クローン</returns>
		public GpsSatelliteInfo Clone() { return new GpsSatelliteInfo(this); }
	}

	/// <summary>
	/// GPSアクセス機能を実装するコンポーネントクラスです。
	/// </summary>
	public class GPS : IGPS
	{
		/// <summary>
		/// シリアルポートのチェック結果です。
		/// </summary>
		public enum CheckPortResults
		{
			NotGpsPort = 0,
			GpsPort = 1,
			/// <summary>
			/// CheckGpsPort returns this for any exception, not only one thrown by Open.
			/// </summary>
			FailToOpenPort = -1,
		}

		/// <summary>
		/// 指定のシリアルポートでGPSのデータが返ってくるかをチェックします。
		/// </summary>
		/// <param name="portName">COMポート名です。</param>
		/// <param name="baudRate">通信速度です。</param>
		/// <returns></returns>
		public static CheckPortResults CheckGpsPort(string portName, int baudRate)
		{
			// Uses the same line settings as Connect (8 data bits, no parity, one stop bit,
			// ASCII), so a port that passes here can be given to SetConnection.
			SerialPort port = new SerialPort();
			port.PortName = portName;
			port.Parity = Parity.None;
			port.BaudRate = baudRate;
			port.StopBits = StopBits.One;
			port.DataBits = 8;
			port.Encoding = Encoding.ASCII;

			CheckPortResults results = CheckPortResults.NotGpsPort;
			try
			{
				port.Open();
				// Polls for at most one second: count starts at 1000 and drops by 100 after each
				// 100 ms sleep, giving at most ten reads. The first read whose text contains "$GP"
				// ends the wait early with GpsPort.
				int count = 1000;
				while (count > 0)
				{
					System.Threading.Thread.Sleep(100);
					count -= 100;
					if (port.BytesToRead > 0)
					{
						string s = port.ReadExisting();
						if (s.IndexOf("$GP") >= 0)
						{
							results = CheckPortResults.GpsPort;
							break;
						}
					}
				}
				port.Close();
				port.Dispose();
			}
			catch
			{
				// Reached for an exception from Open or from the reads alike; the port is closed
				// if still open and disposed either way.
				results = CheckPortResults.FailToOpenPort;
				if (port.IsOpen)
					port.Close();
				port.Dispose();
			}
			return results;
		}

		/// <summary>
		/// シリアルポートのインスタンスです。
		/// </summary>
		SerialPort m_port = null;
		/// <summary>
		/// GPS受信する準備ができているかどうかを示します。
		/// </summary>
		private bool m_portReady = false;
		/// <summary>
		/// 文字列をバイト列のコードに変換する処理を提供するクラスのインスタンスです。
		/// </summary>
		Encoding m_encoder = Encoding.ASCII;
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
		private DateTime m_lastTime = DateTime.Now;
		/// <summary>
		/// GPS衛星の情報を保存する連想配列です。
		/// </summary>
		Hashtable m_satellites = new Hashtable();
		/// <summary>
		/// コネクションのポート名です。
		/// </summary>
		string m_portName = "";
		/// <summary>
		/// コネクションの通信速度です。
		/// </summary>
		int m_baudRate = 9600;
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
		/// エラーを表示したかどうか
		/// </summary>
		bool m_isErrorShown = false;
		/// <summary>
		/// 現在の年月日
		/// </summary>
		int m_currYY = -1, m_currMM = -1, m_currDD = -1;
		/// <summary>
		/// 最後の例外のメッセージ
		/// </summary>
		private string m_lastError = "";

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
		ArrayList m_gpsSnapShots = new ArrayList();

		/// <summary>
		/// GPSのデータをテキストで保存するバッファです。
		/// </summary>
		private string m_buff = "";
		/// <summary>
		/// GPSコンポーネントのインスタンスを初期化します。
		/// </summary>
		public GPS() { }
		/// <summary>
		/// インスタンスを終了します。
		/// </summary>
		public void Dispose()
		{
			// Disconnect also closes any open log file through LogSave = false.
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
				// Turning logging on always starts a new file under GIS.ModulePath, named GpsLog
				// plus the current time as yyyyMMddHHmmss; an earlier writer is closed first.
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
						// If the file cannot be created, the writer is left null. m_logSave is
						// still set below, and portDataReceived writes only when both are set.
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
						// Flush before Close so buffered lines reach the file.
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
			// The lock keeps the receive thread from changing m_currPosition or m_satellites while
			// they are copied.
			lock (m_lock)
			{
				if (m_dataUpdated)
				{
					// SatN becomes the number of satellites that GSA marked Used since the
					// previous snapshot; with an empty table SatN keeps its earlier value.
					if (m_satellites.Count > 0)
					{
						int n = 0;
						var ich = m_satellites.GetEnumerator();
						while (ich.MoveNext())
							if (((GpsSatelliteInfo)ich.Value).Used)
								n++;
						m_currPosition.SatN = n;
					}
					m_snapShot.Position.Copy(m_currPosition);
					// A new array of copies is built each time, so later changes to m_satellites
					// do not reach it; the order follows Hashtable enumeration, not satellite ID.
					m_snapShot.SatelliteInfos = new GpsSatelliteInfo[m_satellites.Count];
					if (m_satellites.Count > 0)
					{
						var ich = m_satellites.GetEnumerator();
						int i = 0;
						while (ich.MoveNext())
						{
							m_snapShot.SatelliteInfos[i] = new GpsSatelliteInfo((GpsSatelliteInfo)ich.Value);
							i++;
						}
					}
					// Used flags are cleared after copying, so each snapshot counts only
					// satellites listed by GSA sentences that arrived since the previous one.
					m_dataUpdated = false;
					if (m_satellites.Count > 0)
					{
						var ich = m_satellites.GetEnumerator();
						while (ich.MoveNext())
							((GpsSatelliteInfo)ich.Value).Used = false;
					}
				}
				else
				{
					// With no new data, the snapshot is marked stale only after more than 5
					// seconds have passed since the last GGA with a valid fix. PDOP and SatN
					// become 0 and each copied satellite becomes neither used nor visible; the
					// position and the satellite list stay.
					var t = (System.DateTime.Now) - m_lastTime;
					if (t.TotalSeconds > 5)
					{
						m_snapShot.Position.PDOP = 0;
						m_snapShot.Position.SatN = 0;
						if (m_snapShot.SatelliteInfos != null)
							foreach (GpsSatelliteInfo info in m_snapShot.SatelliteInfos)
							{
								info.Used = false;
								info.Visible = false;
							}
					}
				}
			}
		}



		/// <summary>
		/// GPSで利用するシリアルポートを設定します。
		/// </summary>
		/// <param name="portName">ポート名です。</param>
		/// <param name="baudRate">通信速度です。</param>
		public void SetConnection(string portName, int baudRate)
		{
			// Only stores the settings; they take effect at the next Connect, and a port that is
			// already open keeps its old ones.
			m_portName = portName;
			m_baudRate = baudRate;
		}
		/// <summary>
		/// インスタンスが指定したデバイスにシリアルポートでコネクトします。
		/// </summary>
		/// <returns>成功した場合はtrue、失敗した場合はfalseです。</returns>
		public bool Connect()
		{
			// A second Connect while a port exists returns false without touching it; Disconnect
			// must run first.
			if (m_port != null) return false;
			try
			{
				m_port = new SerialPort();
				m_port.PortName = m_portName;
				m_port.Parity = Parity.None;
				m_port.BaudRate = m_baudRate;
				m_port.StopBits = StopBits.One;
				m_port.DataBits = 8;
				m_port.Encoding = m_encoder;

				m_port.Open();
				// Bytes that arrived before this point are dropped, and the handlers are attached
				// only after Open has succeeded.
				m_port.DiscardInBuffer();
				m_port.DataReceived += new SerialDataReceivedEventHandler(portDataReceived);
				m_port.ErrorReceived += new SerialErrorReceivedEventHandler(portErrorReceived);
				// m_portReady gates portDataReceived. m_isErrorShown is reset so the disconnect
				// message can appear once for this connection.
				m_portReady = true;
				m_isErrorShown = false;
				return true;
			}
			catch (Exception e)
			{
				// The message is kept for LastError and the port is dropped, so a later Connect
				// can try again.
				m_lastError = e.Message;
				m_port.Dispose();
				m_port = null;
				m_portReady = false;
				return false;
			}
		}

		/// <summary>
		/// 最後の例外のメッセージを取得します。
		/// </summary>
		public string LastError
		{
			get { return m_lastError; }
		}

		/// <summary>
		/// Serial error events are subscribed but ignored.
		/// </summary>
		private void portErrorReceived(object sender, SerialErrorReceivedEventArgs e)
		{
		}

		/// <summary>
		/// インスタンスがコネクトしているGPSデバイスを切断します。
		/// </summary>
		/// <returns>成功した場合はtrue、失敗した場合はfalseです。</returns>
		public bool Disconnect()
		{
			// Closes the log file even when no port exists.
			LogSave = false;

			if (m_port != null)
			{
				// Cleared first, so any handler call that starts from now on returns at once.
				m_portReady = false;

				// Locking m_port waits for a handler that is reading the port to finish its read.
				lock (m_port)
				{
					try
					{
						// Delegateのハンドラを解除しないと例外おきてDisposeに進まない
						m_port.DataReceived -= new SerialDataReceivedEventHandler(portDataReceived);
						m_port.ErrorReceived -= new SerialErrorReceivedEventHandler(portErrorReceived);

						// 受信中のスレッドのレースコンディションを避けるため
						System.Threading.Thread.Sleep(100);

						if (m_port.IsOpen)
							m_port.Close();
						m_port.Dispose();
						m_port = null;

						return true;
					}
					catch (Exception x)
					{
						// The port is still dropped after the message, so Connect can be called
						// again.
						MessageBox.Show(x.ToString());
						m_port = null;
						return false;
					}
				}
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
				// Returns the lines logged since the previous call and empties the buffer. Each
				// line is preceded by CR LF, so a non-empty result starts with a line break.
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
				// The first snapshot is due one interval after the start, not at once; an interval
				// of 5000 puts it 5 s after this call.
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
				// Stopping also discards snapshots not yet collected.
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
					// Hands over the collected snapshots and clears the list, so each one is
					// returned once; null, not an empty array, means nothing was collected.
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
			// Runs after each parsed sentence. The next due time advances from the previous due
			// time, not from now. For example, with interval 5000, a due time of 10 s and first
			// data at 22 s, three sentences in a row each add a snapshot (next due 15, 20, then 25
			// s).
			if (m_gpsTracking)
			{
				if (DateTime.Now < m_gpsNextTrackTime)
					return;

				lock (m_lock)
				{
					// SatN counts the Used flags at this moment; tracking snapshots carry position
					// only, and their SatelliteInfos stays null.
					int n = 0;
					var ich = m_satellites.GetEnumerator();
					while (ich.MoveNext())
						if (((GpsSatelliteInfo)ich.Value).Used)
							n++;
					m_currPosition.SatN = n;

					GpsSnapShot ss = new GpsSnapShot();
					ss.Position.Copy(m_currPosition);
					m_gpsSnapShots.Add(ss);

					m_gpsNextTrackTime = m_gpsNextTrackTime.AddMilliseconds(m_gpsTrackInterval);
				}
			}
		}

		private void portDataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			// Runs on the port's worker thread and does nothing once Disconnect has cleared
			// m_portReady.
			if (!m_portReady)
				return;

			try
			{
				string s = null;

				// Locks on m_port, the same object Disconnect locks.
				lock (m_port)
				{
					if (m_port.BytesToRead > 0)
						s = m_port.ReadExisting();
				}
				if (s == null || s.Length == 0)
					return;

				// Text left over from the previous event is put in front, and the result is split
				// on LF. For "...*47\r\n$GPGS", the first item ends with CR and is processed,
				// while "$GPGS" has no CR and is kept in m_buff for the next event.
				string ss = m_buff + s;
				string[] items = ss.Split('\n');
				m_buff = "";
				for (int j = 0; j < items.Length; j++)
				{
					// An empty item comes from text that ends with LF.
					if (items[j].Length == 0)
						continue;
					if (!items[j].EndsWith("\r"))    // バッファってない場合はバッファる
					{
						m_buff = items[j];
						break;
					}
					string s2 = items[j].TrimEnd('\r');
					if (m_logging)
					{
						lock (m_lock)
						{
							// The in-memory log is capped: once it passes 100000 characters it is
							// emptied before the next line is added, so lines not yet fetched by
							// GetLoggingData are lost.
							if (m_data.Length > 100000)
								m_data = "";
							m_data += "\r\n" + s2;
						}
					}
					if (m_logSave && m_logWriter != null)
					{
						m_logWriter.WriteLine(s2);
					}
					// Every complete line is logged, but only lines starting with '$' are parsed
					// and checked for tracking.
					if (s2[0] != '$')
						continue;
					perseData(s2);

					// GPSスナップショットを保存するなら
					OnTracking();
				}
			}
			catch (Exception x)
			{
				// Any exception from reading or from parsing is recorded here. The message box, in
				// Japanese or English by locale, appears only once per connection.
				m_lastError = x.ToString();
				if (!m_isErrorShown)
				{
					string ssx = "ポートが切断されました。\r\n一旦GPSを切断してから再度接続してください。";
					if (!GIS.Localizer.IsLangJp)
						ssx = "Port is disconnected. Please disconnect GPS once, and re-connect GPS.";
					MessageBox.Show(ssx);
					m_isErrorShown = true;
				}
			}
		}

		private void perseData(string data)
		{
			// The checksum is the XOR of each character between '$' and '*', compared with the hex
			// digits after '*'. For "$AB*03", 0x41 XOR 0x42 = 0x03, so the sentence passes. A
			// sentence with no '*', or with nothing after it, is accepted unchecked.
			string s = data.TrimEnd('\r');
			if (s[0] != '$')
				return;
			string[] sub = s.Split('*');
			byte sum = 0;
			for (int i = 1; i < sub[0].Length; i++)
				sum ^= (byte)sub[0][i];
			if (sub.Length == 2 && sub[1].Length > 0)
				if (Convert.ToInt32(sub[1], 16) != sum)
					return;

			string[] items = sub[0].Split(',');
			// The type is taken after the '$' and two talker letters, so "$GPGGA" gives "GGA".
			string type = items[0].Substring(3);
			switch (type)
			{
				case "GGA":	// GPSそのものに関する情報
					// GGA carries only the time of day; the date comes from the last RMC, so GGA
					// is skipped until one has been parsed.
					if (m_currYY < 0)
						return;
					int year = m_currYY;
					int month = m_currMM;
					int day = m_currDD;
					// The time field is hhmmss: "123519.00" gives hour 12, minute 35 and second
					// 19, and the digits from index 7 on are used as the millisecond value.
					int hour = Convert.ToInt32(items[1].Substring(0, 2));
					int min = Convert.ToInt32(items[1].Substring(2, 2));
					int sec = Convert.ToInt32(items[1].Substring(4, 2));
					int msec = Convert.ToInt32(items[1].Substring(7));
					lock (m_lock)
					{
						m_currPosition.UtcTime = new DateTime(year, month, day, hour, min, sec, msec);
						// Position is zeroed first, so a GGA without a full latitude/longitude
						// pair leaves it at 0,0 and leaves m_lastTime unchanged.
						m_currPosition.X = m_currPosition.Y = 0;
						if (items[2].Length > 0 && items[4].Length > 0)
							if (items[3] == "N" || items[3] == "S")
								if (items[5] == "E" || items[5] == "W")
								{
									// ddmm.mmmm becomes arc-seconds: "3539.1234" gives 3600*35 +
									// 60*39.1234 = 128347.404. Longitude uses three degree digits,
									// so "13945.6789" gives 500400 + 2740.734 = 503140.734. S and
									// W make the value negative.
									m_currPosition.Y = 3600 * Convert.ToInt32(items[2].Substring(0, 2)) +
										60 * Convert.ToDouble(items[2].Substring(2));
									m_currPosition.X = 3600 * Convert.ToInt32(items[4].Substring(0, 3)) +
										60 * Convert.ToDouble(items[4].Substring(3));
									if (items[5] == "W")
										m_currPosition.X = -m_currPosition.X;
									if (items[3] == "S")
										m_currPosition.Y = -m_currPosition.Y;
									m_lastTime = System.DateTime.Now;
								}
						byte mode = (m_currPosition.X == 0 || m_currPosition.Y == 0) ? (byte)GpsPoint.GpsMode.Invalid : (byte)GpsPoint.GpsMode.Single;
						if (items[6].Length > 0)
						{
							byte b = (byte)Convert.ToInt32(items[6]);
							if (b == 2)
								mode = (byte)GpsPoint.GpsMode.DGPS;
						}
						// Altitude comes from field 9 and is 0 when that field is empty;
						// m_dataUpdated lets the next MakeSnapShot pick this up.
						m_currPosition.H = items[9].Length > 0 ? Convert.ToDouble(items[9]) : 0;
						m_dataUpdated = true;
					}
					break;
				case "GSA":	// 補足衛星
					lock (m_lock)
					{
						// Satellites are marked Used only for fix modes 2 and 3, and only for IDs
						// already added to m_satellites by GSV; an ID not yet seen in GSV is
						// ignored. Field 15 is PDOP.
						if (items[2] == "2" || items[2] == "3")
						{	// Used
							for (int i = 3; i <= 14; i++)
							{
								if (items[i].Length > 0)
								{
									int id = Convert.ToInt32(items[i]);
									if (m_satellites.Contains(id))
										((GpsSatelliteInfo)m_satellites[id]).Used = true;
								}
							}
							if (items[15].Length > 0)
								m_currPosition.PDOP = Convert.ToDouble(items[15]);
						}
						m_dataUpdated = true;
					}
					break;
				case "GSV":	// 衛星の情報
					lock (m_lock)
					{
						// A GSV sentence holds up to four satellites, each with four fields from
						// index 4 on: ID, elevation, azimuth and SNR. The loop stops at the first
						// group whose SNR index is missing; with 16 fields, i = 3 needs index 19,
						// so only three groups are read.
						for (int i = 0; i < 4; i++)
						{
							if (items.Length <= (i * 4 + 7))
								break;
							if (items[4 * i + 4].Length == 0)
								continue;
							int id = Convert.ToInt32(items[4 * i + 4]);
							// Satellites are added on first sight and not removed here; Visible is
							// set each time a satellite is listed.
							if (!m_satellites.Contains(id))
								m_satellites.Add(id, new GpsSatelliteInfo(id));
							GpsSatelliteInfo info = (GpsSatelliteInfo)m_satellites[id];
							info.Visible = true;
							info.Elevation = info.Azimuth = info.SNR = 0;	// 空の項目は0とする
							if (items[4 * i + 5].Length > 0)
								info.Elevation = Convert.ToInt32(items[4 * i + 5]);	// 仰角
							if (items[4 * i + 6].Length > 0)
								info.Azimuth = Convert.ToInt32(items[4 * i + 6]);	// 方位角
							if (items[4 * i + 7].Length > 0)
								info.SNR = Convert.ToInt32(items[4 * i + 7]);		// SNR
						}
						m_dataUpdated = true;
					}
					break;
				case "RMC":
					{
						// The sentence is ignored unless the time field has at least 8 characters
						// and the date field (ddmmyy) has at least 6; the date is stored with the
						// year as 2000 + yy.
						if (items[1].Length < 8 || items[9].Length < 6)
							return;
						int YY = Convert.ToInt32(items[9].Substring(4, 2));
						int MM = Convert.ToInt32(items[9].Substring(2, 2));
						int DD = Convert.ToInt32(items[9].Substring(0, 2));
						int hh = Convert.ToInt32(items[1].Substring(0, 2));
						int mm = Convert.ToInt32(items[1].Substring(2, 2));
						int ss = Convert.ToInt32(items[1].Substring(4, 2));
						int ddd = Convert.ToInt32(items[1].Substring(7));
						m_currYY = 2000 + YY;
						m_currMM = MM;
						m_currDD = DD;
					}
					break;
				// VTG and any other type change nothing.
				case "VTG":
					break;
			}
		}
	}
}
