/*
 * Holds one GPS fix as public fields: X, Y, height, UTC time, satellites used and PDOP. The copy
 * constructor and Clone both go through Copy, which transfers all six fields, and SysTime gives
 * the same instant in local time.
 */
using System;

namespace AlnoRex.DataConvert.GPS
{
	/// <summary>
	/// Summary description for GpsPoint.
	/// </summary>
	public class GpsPoint
	{
		/// <summary>
		/// Fix quality of a position (NMEA GGA quality 0, 1, 2).
		/// </summary>
		public enum GpsMode : byte { Invalid = 0, Single = 1, DGPS = 2 }

		public DateTime UtcTime;//For time
		public double X  = 0;
		public double Y  = 0;
		public double H  = 0;
		public double PDOP = 0;
		public int    SatN = 0;

		public GpsPoint()
		{
		}

		public GpsPoint(double x, double y, double h, DateTime utcTime)
		{
			X    = x;
			Y    = y;
			H    = h;
			this.UtcTime = utcTime;
		}
		public GpsPoint(double x, double y, double h, DateTime utcTime, int satN, double pdop)
		{
			X    = x;
			Y    = y;
			H    = h;
			this.UtcTime = utcTime;
			SatN = satN;
			PDOP = pdop;
		}

		public GpsPoint(GpsPoint src)
		{
			this.Copy(src);
		}
		public void Copy(GpsPoint src)
		{
			X     = src.X;
			Y     = src.Y;
			H     = src.H;
			this.UtcTime = src.UtcTime;
			SatN = src.SatN;
			PDOP = src.PDOP;
		}
		public GpsPoint Clone()
		{
			return new GpsPoint(this);
		}

		public DateTime SysTime
		{
			// ToLocalTime treats a DateTime of Unspecified kind as UTC, so times built from parsed
			// NMEA fields still convert.
			get { return this.UtcTime.ToLocalTime(); }
		}
	}
}
