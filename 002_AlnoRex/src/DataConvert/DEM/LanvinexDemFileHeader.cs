/*
 * Holds the header of a binary elevation grid: a version, the coordinate system stored as two
 * integers, the X/Y bounds, the row and column counts and a rate value. Read and Write handle the
 * fields in the same order, and both set DataHead to the stream position just past the header.
 */
#define DEBUG
using System.IO;
using AlnoRex.Coordinate;

namespace AlnoRex.DataConvert.DEM
{
	public class LanvinexDemFileHeader
	{
		private int m_version = 1;
		public GeoCoord MapCoord = null;
		public double Xmin = 0.0;
		public double Ymin = 0.0;
		public double Xmax = 0.0;
		public double Ymax = 0.0;
		public int RowCount = 0;
		public int ColCount = 0;
		public int DataRate = 10;
		public long DataHead = 0;

		public LanvinexDemFileHeader()
		{
			Clear();
		}
		public void Clear()
		{
			m_version = 1;
			MapCoord = GeoCoords.WorldJGD2000;
			Xmin = Ymin = Xmax = Ymax = 0;
			RowCount = ColCount = 0;
			DataRate = 10;
			DataHead = 0;
		}


		public void Copy(LanvinexDemFileHeader src)
		{
			m_version = src.m_version;
			// MapCoord is cloned so that the copy does not share the coordinate object with src.
			MapCoord = src.MapCoord.Clone();
			Xmin = src.Xmin;
			Ymin = src.Ymin;
			Xmax = src.Xmax;
			Ymax = src.Ymax;
			RowCount = src.RowCount;
			ColCount = src.ColCount;
			DataRate = src.DataRate;
			DataHead = src.DataHead;
		}
		public LanvinexDemFileHeader Clone()
		{
			LanvinexDemFileHeader hdr = new LanvinexDemFileHeader();
			hdr.Copy(this);
			return hdr;
		}


		public bool Read(BinaryReader r)
		{
			m_version = r.ReadInt32();
			int ds = r.ReadInt32();
			int du = r.ReadInt32();
			MapCoord = GeoCoord.FromStringOldVer(ds, du);
			Xmin = r.ReadDouble();
			Ymin = r.ReadDouble();
			Xmax = r.ReadDouble();
			Ymax = r.ReadDouble();
			RowCount = r.ReadInt32();
			ColCount = r.ReadInt32();
			DataRate = r.ReadInt32();
			// From offset 0, the header is three ints, four doubles and three ints, so the data
			// begins at byte 56.
			DataHead = r.BaseStream.Position;
			return true;
		}

		public bool Write(BinaryWriter w)
		{
			w.Write(m_version);
			int dtS = MapCoord.ToOldVerCoord();
			int dtU = MapCoord.ToOldVerUnit();
			w.Write(dtS);
			w.Write(dtU);
			w.Write(Xmin);
			w.Write(Ymin);
			w.Write(Xmax);
			w.Write(Ymax);
			w.Write(RowCount);
			w.Write(ColCount);
			w.Write(DataRate);
			DataHead = w.BaseStream.Position;
			return true;
		}
	}
}
