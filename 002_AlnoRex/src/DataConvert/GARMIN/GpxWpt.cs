namespace AlnoRex.DataConvert.GARMIN
{
    /// <summary>
    /// One wpt element: WGS84 longitude and latitude in degrees, elevation, time text (null when
    /// absent), name and comment. The comment is "" when absent, since its length is read when
    /// the waypoint is written to a shape file.
    /// </summary>
    public class GpxWpt
    {
        public double Lon = 0;
        public double Lat = 0;
        public double Ele = 0;
        public string Time = null;
        public string Name = "";
        public string Cmt = "";
    }
}
