/*
 * Wraps a serial port that receives text lines. It splits the incoming data on CR LF and passes
 * lines starting with '$' to OnPerseData subscribers. Set PortName, BaudRate and Encoder before
 * Connect, which opens an 8-N-1 port and attaches the receive and error handlers; Disconnect
 * detaches them and closes the port. While IsLogging is set, received lines are collected in
 * memory and drained by GetLoggingData; while IsLogSave is set, they are written to LogWriter. The
 * data handler runs on the port's own thread, so the in-memory log is guarded by a lock.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace AlnoRex.Device
{
    public class LanvinexSerialPort
    {
        public delegate void PerseData(string data);
        public event PerseData OnPerseData = null;

        public SerialPort Port    = null;
        public bool       IsPortReady   = false;
        public Encoding   Encoder = Encoding.ASCII;
        public bool       IsLogging   = false;
        public StreamWriter  LogWriter = null;
        /// <summary>
        /// Updated on every non-empty read, so comparing it with the current time shows how long
        /// the device has been silent.
        /// </summary>
        public DateTime   LastReadTime = DateTime.Now;
        public string PortName = "";
        public int    BaudRate = 9600;
        public string LastError = "";

        private bool m_isLogSave = false;
        public bool IsLogSave
        {
            get { return m_isLogSave; }
            set {
                if (value == true) {
                }
                else {
                }
                m_isLogSave = value;
            }
        }

        public void Dispose() {
            Disconnect();
        }

        string m_data = "";
        object m_lock = new Object();

        string m_buff = "";
        public bool Connect() {

            // A second Connect is refused while a port object exists; call Disconnect first.
            if (Port != null) return false;
            try {
                Port = new SerialPort();
                Port.PortName    = this.PortName;
                Port.Parity      = Parity.None;
                Port.BaudRate    = this.BaudRate;
                Port.StopBits    = StopBits.One;
                Port.DataBits    = 8;
                Port.Encoding    = this.Encoder;
                Port.Open();
                // Pending input is discarded before the handlers are attached, so only data
                // arriving after the open is parsed.
                Port.DiscardInBuffer();
                Port.DataReceived += portDataReceived;
                Port.ErrorReceived += portErrorReceived;
                this.IsPortReady = true;
                return true;

            }
            catch (Exception ex) {
                LastError = ex.Message;
                Port.Dispose();
                Port = null;
                this.IsPortReady = false;
                return false;
            }
        }

        private void portErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            LastError = e.ToString();
        }

        public bool Disconnect() {

            this.IsLogSave = false;
            this.IsPortReady = false;

            if (Port != null) {

                // Locking the port object keeps closing from overlapping with portDataReceived,
                // which reads under the same lock.
                lock (Port) {
                    try {

                        Port.DataReceived -= portDataReceived;
                        Port.ErrorReceived -= portErrorReceived;
                        Thread.Sleep(100);
                        if (Port.IsOpen) Port.Close();

                        Port.Dispose();
                        Port = null;
                        return true;

                    }
                    catch (Exception ex) {
                        LastError = ex.Message;
                        Port = null;
                        return false;
                    }
                }
            }
            return true;
        }

        
        /// <summary>
        /// Returns and clears the collected log text inside the lock, so each line is handed out
        /// once. Every entry begins with CR LF.
        /// </summary>
        public string GetLoggingData()
        {
            string data;
            lock (m_lock) 
            {
                data = m_data;
                m_data = "";
                return data;
            }
        }

        private void portDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (!this.IsPortReady) return;

            try
            {
                string rcv = null;
                lock (Port)
                {
                    if (Port.BytesToRead > 0)
                        rcv = Port.ReadExisting();
                }
                if (rcv == null || rcv.Length == 0) return;

                this.LastReadTime = DateTime.Now;

                // Puts the unfinished tail of the previous read in front of the new data, then
                // splits on LF. A piece that does not end in CR is kept in m_buff for the next
                // read. For example, an empty buffer plus "$A\r\n$B" handles $A now and keeps $B.
                string[] lines = (m_buff += rcv).Split('\n');
                m_buff = "";
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].Length == 0) continue;
                    if (!lines[i].EndsWith("\r"))
                    {
                        m_buff = lines[i]; break;
                    }
                    string data = lines[i].TrimEnd('\r');

                    if (this.IsLogging)
                    {
                        lock (m_lock)
                        {
                            // Caps memory use: once the log passes 100,000 characters, the unread
                            // text is dropped and the log restarts with this line.
                            if (m_data.Length > 100000) m_data = "";
                            m_data += "\r\n" + data;
                        }
                    }
                    if (this.IsLogSave && LogWriter != null) LogWriter.WriteLine(data);
                    // Only lines beginning with '$' are raised to subscribers, and the handler
                    // runs on the receive thread.
                    if (data.Length > 0 && data[0] == '$')
                    {
                        if (this.OnPerseData != null) this.OnPerseData(data);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including those thrown by subscribers, are stored in LastError
                // instead of leaving the receive thread.
                this.LastError = ex.Message;
            }
        }
    }
}
