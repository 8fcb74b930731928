/*
 * Reads an NMEA text log line by line and turns its sentences into positions. Only $GPGGA
 * sentences yield a point; $GPRMC supplies the date and $GPGSA supplies the satellite count and
 * PDOP. Those values are kept in fields, so the order of lines in the file decides which date and
 * satellite values each point gets, and a GGA seen before any RMC is rejected.
 */
using System;
using System.IO;

namespace AlnoRex.DataConvert.GPS
{
	/// <summary>
	/// Summary description for NMEAFileReader.
	/// </summary>
	public class NMEAFileReader
	{
		private String m_file   = "";
   
		private StreamReader	m_reader = null;
        protected bool			m_ready = false;
   
		private	String	    m_error = "";

		/// <summary>
		/// Latest satellite count and PDOP from $GPGSA, copied into every following $GPGGA result
		/// until the next GSA.
		/// </summary>
		int	m_satelliteUsedCount = 0;
		double	m_satellitePDOP = 0;

		/// <summary>
		/// Date from the latest $GPRMC; -1 means no date has been seen yet.
		/// </summary>
		int		m_currY = -1;
		int		m_currM = -1;
		int		m_currD = -1;

		public NMEAFileReader(String filename)
		{
			// A missing file leaves the reader not ready with an empty LastError, so ReadLine
			// simply returns false.
			if (!File.Exists(filename)) return;

			m_file = filename;
			try
			{
				m_reader = new StreamReader(m_file, GIS.Localizer.CurrentEncoding);
                m_ready  = true;
			}
			catch (Exception ex)
			{
				if (m_reader != null) {
					m_reader.Close();
					m_reader = null;
				}
				m_error = ex.ToString();
                m_ready  = false;
			}
		}

		public String LastError
		{
			get { return m_error; }
		}

		public void Close()
		{
			if (m_reader != null) {
				m_reader.Close();
				m_reader = null;
			}
            m_ready  = false;
		}

		public bool ReadLine(ref String line)
		{
			if (m_ready) {
				if (m_reader.Peek() < 0) return false;
				line = m_reader.ReadLine().Trim();
				return true;
			}
			return false;
		}

		public bool PerseLine(String data, ref double x, ref double y, ref double h, ref DateTime utcTime, ref int satN, ref double pdop)
		{
			String inStr = data;

			const byte CR = (byte)'\r';

			String sdata = inStr.TrimEnd(new char[]{(char)CR});
			if (sdata.Length == 0 || sdata[0] != '$') return false;
			String[] sChk= sdata.Split(new char[] {'*'});

			byte chk = 0;
			// The checksum is the XOR of every character after '$' up to the '*', and it is
			// checked only when a nonempty hex value follows the '*'.
			for (int i = 1; i < sChk[0].Length; i++)	chk ^= (byte)sChk[0][i];
			if ((sChk.Length == 2) && (sChk[1].Length > 0)) {
				if (Convert.ToInt32(sChk[1], 16) != chk) return false;
			}

			String[] sa = sChk[0].Split(new char[] {','});

			switch (sa[0]) {
				case "$GPGGA" :
					if (m_currY < 0) return false;
					int Y  = m_currY;
					int M  = m_currM;
					int D  = m_currD;
					int hh = Convert.ToInt32(sa[1].Substring(0, 2));
					int mm = Convert.ToInt32(sa[1].Substring(2, 2));
					int ss = Convert.ToInt32(sa[1].Substring(4, 2));
					// Takes the digits after the decimal point as a fraction of a second, e.g. "123456.78"
					// gives 12:34:56 plus 780 ms; without a fraction it is 0 ms.
					int ms = (sa[1].Length > 7) ? Convert.ToInt32((sa[1].Substring(7) + "00").Substring(0, 3)) : 0;
					utcTime = new DateTime(Y, M, D, hh, mm, ss, ms);
					x = y = 0;
					if ((sa[2].Length > 0) && (sa[4].Length > 0) && (((sa[3] == "N") || (sa[3] == "S")) && ((sa[5] == "E") || (sa[5] == "W")))) {
							// Converts ddmm.mmmm to arc-seconds, e.g. "3540.1234" gives 3600*35 +
							// 60*40.1234 = 128407.404; longitude uses three degree digits, and
							// south and west become negative.
							y =  3600 * Convert.ToInt32(sa[2].Substring(0, 2)) + 60 * Convert.ToDouble(sa[2].Substring(2), System.Globalization.CultureInfo.InvariantCulture);
							x =  3600 * Convert.ToInt32(sa[4].Substring(0, 3)) + 60 * Convert.ToDouble(sa[4].Substring(3), System.Globalization.CultureInfo.InvariantCulture);
							if (sa[5] == "W") x = -x;
							if (sa[3] == "S") y = -y;
					}
					// An empty altitude field leaves h with the value the caller passed in.
					if (sa[9].Length > 0) h = Convert.ToDouble(sa[9], System.Globalization.CultureInfo.InvariantCulture);

					satN = m_satelliteUsedCount;
					pdop = m_satellitePDOP;
					return true;
				case "$GPGSA" :
					m_satelliteUsedCount = 0;
					// Counts the nonempty satellite fields 3 to 14 only for fix modes 2 or 3;
					// otherwise the count stays 0 and the previous PDOP is kept.
					if ((sa[2] == "2") || (sa[2] == "3")) {
						for (int i = 3; i <= 14; i++)	{
							if (sa[i].Length > 0) {
								m_satelliteUsedCount ++;
							}
						}
						if (sa[15].Length > 0) m_satellitePDOP = Convert.ToDouble(sa[15], System.Globalization.CultureInfo.InvariantCulture);
					}
					break;
				case "$GPRMC" :
					if (sa[9].Length < 6) break;
					// The date field is ddmmyy, and the two-digit year is placed in 2000-2099.
					m_currY = 2000 + Convert.ToInt32(sa[9].Substring(4, 2));
					m_currM =        Convert.ToInt32(sa[9].Substring(2, 2));
					m_currD =        Convert.ToInt32(sa[9].Substring(0, 2));
					break;
			}

			return false;
		}
	}
}
