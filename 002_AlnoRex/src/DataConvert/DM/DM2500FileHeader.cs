/*
 * Holds the header record of a comma-separated map data file: map and file names, record and
 * entity counts, coordinate flags and zone, and four corner coordinate pairs. Read parses one line
 * that must start with FH and have exactly 16 fields, and fills every field in order. Clear resets
 * all fields. Copy and Clone make a field-by-field duplicate. DataHead keeps the reader's base
 * stream position as it stands right after that header line is consumed.
 */
using System;
using System.IO;

namespace AlnoRex.DataConvert.DM
{
    public class DM2500FileHeader
    {
        public string MapName = "";
        public string FileName = "";
        public int RecordCount = 0;
        public int EntityCount = 0;
        public int CoordFlag = 0;
        public int CoordZone = 0;
        public int NumFlag = 0;
        /// <summary>
        /// Read fills the eight corner values from fields 8 through 15 in the order LBX, LBY, RTX,
        /// RTY, LTX, LTY, RBX, RBY.
        /// </summary>
        public double LBX = 0.0;
        public double LBY = 0.0;
        public double RTX = 0.0;
        public double RTY = 0.0;
        public double LTX = 0.0;
        public double LTY = 0.0;
        public double RBX = 0.0;
        public double RBY = 0.0;
        /// <summary>
        /// Base stream position recorded by Read; zero until a header has been read, and again
        /// after Clear.
        /// </summary>
        public long DataHead = 0;

        public DM2500FileHeader()
        {
            Clear();
        }

        public void Clear()
        {
            this.MapName = "";
            this.FileName = "";
            this.RecordCount = 0;
            this.EntityCount = 0;
            this.CoordFlag = 0;
            this.CoordZone = 0;
            this.NumFlag = 0;
            this.LBX = this.LBY = this.RTX = this.RTY = 0.0;
            this.LTX = this.LTY = this.RBX = this.RBY = 0.0;
            this.DataHead = 0;
        }

        /// <summary>
        /// Copies every field from src. Strings are shared references, which cannot cause aliasing
        /// problems because .NET strings are immutable. A null src throws NullReferenceException.
        /// </summary>
        public void Copy(DM2500FileHeader src)
        {
            this.MapName = src.MapName ;
            this.FileName = src.FileName ;
            this.RecordCount = src.RecordCount ;
            this.EntityCount = src.EntityCount ;
            this.CoordFlag = src.CoordFlag ;
            this.CoordZone = src.CoordZone ;
            this.NumFlag = src.NumFlag ;
            this.LBX = src.LBX ;
            this.LBY = src.LBY ;
            this.RTX = src.RTX ;
            this.RTY = src.RTY ;
            this.LTX = src.LTX ;
            this.LTY = src.LTY ;
            this.RBX = src.RBX ;
            this.RBY = src.RBY ;
            this.DataHead = src.DataHead ;
        }

        public DM2500FileHeader Clone()
        {
            DM2500FileHeader ret = new DM2500FileHeader();
            ret.Copy(this);
            return ret;
        }


        /// <summary>
        /// Returns false, with no field changed, when the line does not split into exactly 16 comma
        /// fields or the first field is not FH. For example, FH followed by two names and 13
        /// numbers gives the 16 fields needed. A numeric field that does not parse throws
        /// FormatException, and by then the earlier fields have already been assigned.
        /// </summary>
        public bool Read(StreamReader r)
        {
            String[] line = r.ReadLine().Trim().Split(',');
            if (line.Length != 16) return false;
            if (line[0] != "FH") return false;
            this.MapName = line[1];
            this.FileName = line[2];
            this.RecordCount = Convert.ToInt32(line[3]);
            this.EntityCount = Convert.ToInt32(line[4]);
            this.CoordFlag = Convert.ToInt32(line[5]);
            this.CoordZone = Convert.ToInt32(line[6]);
            this.NumFlag = Convert.ToInt32(line[7]);
            this.LBX = Convert.ToDouble(line[8]);
            this.LBY = Convert.ToDouble(line[9]);
            this.RTX = Convert.ToDouble(line[10]);
            this.RTY = Convert.ToDouble(line[11]);
            this.LTX = Convert.ToDouble(line[12]);
            this.LTY = Convert.ToDouble(line[13]);
            this.RBX = Convert.ToDouble(line[14]);
            this.RBY = Convert.ToDouble(line[15]);
            // Taken from BaseStream after ReadLine, so it reflects how far the reader has pulled
            // from the underlying stream, not the reader's own text position.
            this.DataHead = r.BaseStream.Position;
            return true;

        }
    }
}
