/*
 * Holds the fixed header of a shape file and moves it to and from a stream. Read and Write use the
 * same field order: the first seven integers go through the big-endian helpers, and the rest use
 * the little-endian form of BinaryReader and BinaryWriter. Both methods record the stream position
 * they reach as DataHead. Clear supplies the starting values used by the constructor, and Copy and
 * Clone duplicate every field, including DataHead.
 */
using System.IO;

namespace AlnoRex.DataConvert.Shape
{
	/// <summary>
	/// Summary description for ShpFileHeader.
	/// </summary>
	public class ShpFileHeader
	{

		private int					m_fileCode;
		private int					m_reserve1;
		private int					m_reserve2;
		private int					m_reserve3;
		private int					m_reserve4;
		private int					m_reserve5;
		private int					m_fileSize;
		private int					m_version;
		private ShapeTypes			m_shapeType;
		private double				m_Xmin;
		private double				m_Ymin;
		private double				m_Xmax;
		private double				m_Ymax;
		private double				m_Zmin;
		private double				m_Zmax;
		private double				m_Mmin;
		private double				m_Mmax;

		/// <summary>
		/// Stream offset just past the header, where the first entity record begins; set by Read
		/// and Write.
		/// </summary>
		private long				m_dataHead;

		public ShpFileHeader()
		{
			this.Clear();
		}
		public void Clear()
		{
			m_fileCode = 9994;
			m_reserve1 = m_reserve2 = m_reserve3 = m_reserve4 = m_reserve5 = 0;
			m_fileSize = 0;
			m_version  = 1000;
			m_shapeType= ShapeTypes.Unknown;
			m_Xmin = m_Ymin = m_Xmax = m_Ymax = 0;
			m_Zmin = m_Zmax = m_Mmin = m_Mmax = 0;
			m_dataHead = 0;
		}
		public void Copy(ShpFileHeader src)
		{
			m_fileCode = src.m_fileCode;
			m_reserve1 = src.m_reserve1;
			m_reserve2 = src.m_reserve2;
			m_reserve3 = src.m_reserve3;
			m_reserve4 = src.m_reserve4;
			m_reserve5 = src.m_reserve5;
			m_fileSize = src.m_fileSize;
			m_version  = src.m_version;
			m_shapeType= src.m_shapeType;
			m_Xmin     = src.m_Xmin;
			m_Ymin     = src.m_Ymin;
			m_Xmax     = src.m_Xmax;
			m_Ymax     = src.m_Ymax;
			m_Zmin     = src.m_Zmin;
			m_Zmax     = src.m_Zmax;
			m_Mmin     = src.m_Mmin;
			m_Mmax     = src.m_Mmax;
			m_dataHead = src.m_dataHead;
		}
		public ShpFileHeader Clone()
		{
			ShpFileHeader clone = new ShpFileHeader();
			clone.Copy(this);
			return clone;
		}

		public int FileSize
		{
			get { return m_fileSize; }
			set { m_fileSize = value; }
		}

		public ShapeTypes ShapeType
		{
			get { return m_shapeType; }
			set { m_shapeType = value; }
		}

		public double Xmin
		{
			get { return m_Xmin; }
			set { m_Xmin = value; }
		}
		public double Ymin
		{
			get { return m_Ymin; }
			set { m_Ymin = value; }
		}
		public double Xmax
		{
			get { return m_Xmax; }
			set { m_Xmax = value; }
		}
		public double Ymax
		{
			get { return m_Ymax; }
			set { m_Ymax = value; }
		}

		public long DataHead
		{
			get { return m_dataHead; }
			set { m_dataHead = value; }
		}

		/// <summary>
		/// Reads from the stream's current position, so the reader must already be at the start of
		/// the header. It always returns true, and an early end of stream comes out as an exception
		/// from the reader.
		/// </summary>
		public bool Read(BinaryReader r)
		{
			m_fileCode  = ReadInt32AsBig(r);
			m_reserve1  = ReadInt32AsBig(r);
			m_reserve2  = ReadInt32AsBig(r);
			m_reserve3  = ReadInt32AsBig(r);
			m_reserve4  = ReadInt32AsBig(r);
			m_reserve5  = ReadInt32AsBig(r);
			m_fileSize  = ReadInt32AsBig(r);
			// From here on, values are little-endian, which is BinaryReader's default.
			m_version   = r.ReadInt32();
			// The integer is cast straight to ShapeTypes, so a code with no matching member is
			// kept as is.
			m_shapeType = (ShapeTypes)r.ReadInt32();
			m_Xmin      = r.ReadDouble();
			m_Ymin      = r.ReadDouble();
			m_Xmax      = r.ReadDouble();
			m_Ymax      = r.ReadDouble();
			m_Zmin      = r.ReadDouble();
			m_Zmax      = r.ReadDouble();
			m_Mmin      = r.ReadDouble();
			m_Mmax      = r.ReadDouble();
			m_dataHead  = r.BaseStream.Position;
			return true;
		}		
		public bool Write(BinaryWriter w)
		{
			WriteInt32AsBig(w, m_fileCode);
			WriteInt32AsBig(w, m_reserve1);
			WriteInt32AsBig(w, m_reserve2);
			WriteInt32AsBig(w, m_reserve3);
			WriteInt32AsBig(w, m_reserve4);
			WriteInt32AsBig(w, m_reserve5);
			WriteInt32AsBig(w, m_fileSize);
			w.Write(m_version);
			w.Write((int)m_shapeType);
			w.Write(m_Xmin);
			w.Write(m_Ymin);
			w.Write(m_Xmax);
			w.Write(m_Ymax);
			w.Write(m_Zmin);
			w.Write(m_Zmax);
			w.Write(m_Mmin);
			w.Write(m_Mmax);
			// After writing, DataHead marks where the writer's first record will go.
			m_dataHead  = w.BaseStream.Position;
			return true;
		}
		/// <summary>
		/// Combines four bytes most significant first, e.g. 00 00 01 02 gives 258.
		/// </summary>
		public static int ReadInt32AsBig(BinaryReader r)
		{
			byte[] b = r.ReadBytes(4);
			int v = (int)b[0];
			      v = (v << 8) | b[1];
			      v = (v << 8) | b[2];
			      v = (v << 8) | b[3];
			return v;
		}
		/// <summary>
		/// Reverses ReadInt32AsBig by writing the four bytes from most to least significant, so 258
		/// is written as 00 00 01 02.
		/// </summary>
		public static void WriteInt32AsBig(BinaryWriter w, int v)
		{
			byte b = (byte)((v >> 24) & 0xFF);//MSB
			w.Write(b);
			b = (byte)((v >> 16) & 0xFF);
			w.Write(b);
			b = (byte)((v >> 8) & 0xFF);
			w.Write(b);
			b = (byte)((v >> 0) & 0xFF);
			w.Write(b);
		}
    
	}
}
