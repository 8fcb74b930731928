namespace AlnoRex.DataConvert.GARMIN
{
    /// <summary>
    /// One trkpt element: WGS84 longitude and latitude in degrees, elevation in metres, and the
    /// time text with its T and Z removed. A point without a time keeps null, which
    /// Convert.ToDateTime reads as DateTime.MinValue.
    /// </summary>
    public class GpxTrackPoint
    {
        public double Lon = 0;
        public double Lat = 0;
        public double Ele = 0;
        public string Time = null;
    }
}
