using System.IO;
using AlnoRex.Coordinate;

namespace AlnoRex.DataConvert.DEM
{
	/// <summary>
	/// ＤＭＸファイルのヘッダ. Fixed binary layout: version, the coordinate system as two ints, the
	/// bounds Xmin, Ymin, Xmax, Ymax and the height range Hmin, Hmax as doubles, then DataRate,
	/// DataSize, RowCount and ColCount as ints. The heights follow row by row from the north edge,
	/// each DataSize bytes holding (height - Hmin) * DataRate.
	/// </summary>
	public class DmxFileHeader
	{
		private int m_version = 1;
		public GeoCoord MapCoord = null;
		public double Xmin = 0.0;
		public double Ymin = 0.0;
		public double Xmax = 0.0;
		public double Ymax = 0.0;
		public double Hmin = 0.0;
		public double Hmax = 0.0;
		public int DataRate = 10;	// 1/DataRate [m] が高さの刻み
		public int DataSize = 2;	// 1データのバイト数 (1,2,4,8)
		public int RowCount = 0;
		public int ColCount = 0;
		public long DataHead = 0;	// データ部のファイル上の開始位置

		/// <summary>
		/// Hmin and Hmax both 0: no height data follows the header and every height reads as 0.
		/// </summary>
		public bool IsEmpty = false;

		public DmxFileHeader()
		{
			MapCoord = GeoCoords.WorldJGD2000;
		}

		public void Copy(DmxFileHeader src)
		{
			m_version = src.m_version;
			MapCoord = (GeoCoord)src.MapCoord.Clone();
			Xmin = src.Xmin;
			Ymin = src.Ymin;
			Xmax = src.Xmax;
			Ymax = src.Ymax;
			Hmin = src.Hmin;
			Hmax = src.Hmax;
			DataRate = src.DataRate;
			DataSize = src.DataSize;
			RowCount = src.RowCount;
			ColCount = src.ColCount;
			DataHead = src.DataHead;
			IsEmpty = src.IsEmpty;
		}
		public DmxFileHeader Clone()
		{
			DmxFileHeader hdr = new DmxFileHeader();
			hdr.Copy(this);
			return hdr;
		}

		/// <summary>
		/// Read and Write keep the same field order.
		/// </summary>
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
			Hmin = r.ReadDouble();
			Hmax = r.ReadDouble();
			DataRate = r.ReadInt32();
			DataSize = r.ReadInt32();
			RowCount = r.ReadInt32();
			ColCount = r.ReadInt32();
			DataHead = r.BaseStream.Position;
			IsEmpty = (Hmin == 0 && Hmax == 0);
			return true;
		}

		public void Write(BinaryWriter w)
		{
			w.Write(m_version);
			w.Write(MapCoord.ToOldVerCoord());
			w.Write(MapCoord.ToOldVerUnit());
			w.Write(Xmin);
			w.Write(Ymin);
			w.Write(Xmax);
			w.Write(Ymax);
			w.Write(Hmin);
			w.Write(Hmax);
			w.Write(DataRate);
			w.Write(DataSize);
			w.Write(RowCount);
			w.Write(ColCount);
			DataHead = w.BaseStream.Position;
		}

		/// <summary>
		/// 1行のバイト数
		/// </summary>
		public int Stride { get { return ColCount * DataSize; } }

		/// <summary>
		/// 1セルの経度幅
		/// </summary>
		public double ResolutionX { get { return (Xmax - Xmin) / ColCount; } }

		/// <summary>
		/// 1セルの緯度幅
		/// </summary>
		public double ResolutionY { get { return (Ymax - Ymin) / RowCount; } }
	}
}
