using System.Collections.Generic;

namespace AlnoRex.DataConvert.GARMIN
{
    /// <summary>
    /// One trk element of a GPX file: its name, number and track segments.
    /// </summary>
    public class GpxTrack
    {
        public string Name = "";
        public string Number = "";
        public List<GpxTrackSeg> Segs = new List<GpxTrackSeg>();
    }
}
