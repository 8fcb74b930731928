using System.Collections.Generic;

namespace AlnoRex.DataConvert.GARMIN
{
    /// <summary>
    /// One trkseg element of a GPX track: its points in file order.
    /// </summary>
    public class GpxTrackSeg
    {
        public List<GpxTrackPoint> Points = new List<GpxTrackPoint>();
    }
}
