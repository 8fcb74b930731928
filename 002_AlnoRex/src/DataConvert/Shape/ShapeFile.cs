/*
 * Reads and writes the binary records of a dBASE attribute table and of a shapefile's geometry.
 * DbfFileHeader owns a list of DbfField descriptors. It writes the fixed table header, then one
 * 32-byte descriptor per field and a terminator byte, and records where row data begins.
 * ShapeEntity is the base for each geometry record: subclasses first call ReadBase or WriteBase to
 * handle the record number, content length and shape type, then move their own coordinates.
 * Because WriteBase stores GetRecordContentsSize as the record length, each subclass must keep
 * that size in step with what its Write emits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using AlnoRex.Markers;
using AlnoRex.Coordinate;

namespace AlnoRex.DataConvert.Shape
{
    /// <summary>
    /// dbfファイル操作クラス
    /// </summary>
    public class DbfField
    {
        /// <summary>
        /// Shared by every DbfField instance; it turns names into bytes and back, so changing it
        /// changes how all field names are stored and read.
        /// </summary>
        public static Encoding m_encoder = GIS.Localizer.CurrentEncoding;
        /// <summary>
        /// Fixed 11-byte name slot as it sits in a field descriptor; Write always emits exactly 11
        /// bytes from it.
        /// </summary>
        private byte[] m_name;
        private DbfFieldTypes m_type;
        private byte m_length;
        private byte m_length2;
        private byte m_workID;
        private byte m_mdx;
        /// <summary>
        /// Ctr
        /// </summary>
        public DbfField()
        {
            // The array must exist before Clear runs, because Clear writes its first byte.
            m_name = new byte[11];
            Clear();
        }
        public DbfField(string name, DbfFieldTypes type, int length, int length2)
        {
            m_name = new byte[11];
            Clear();
            Name = name;
            Type = type;
            Length = length;
            Length2 = length2;
        }
        /// <summary>
        /// クリア
        /// </summary>
        public void Clear()
        {
            m_name[0] = 0;
            m_type = DbfFieldTypes.Character;
            m_length = (byte)0;
            m_length2 = (byte)0;
            m_workID = (byte)0;
            m_mdx = (byte)0;
        }
        public DbfField Clone()
        {
            DbfField ret = new DbfField();
            // The name bytes go into the clone's own array, so the two descriptors do not share
            // name storage.
            System.Array.Copy(this.m_name, ret.m_name, m_name.Length);
            ret.m_type = this.m_type;
            ret.m_length = this.m_length;
            ret.m_length2 = this.m_length2;
            ret.m_workID = this.m_workID;
            ret.m_mdx = this.m_mdx;
            return ret;
        }
        /// <summary>
        /// フィールド名
        /// </summary>
        public string Name
        {
            get
            {   
                // Decodes all 11 bytes, then strips NUL and space padding from both ends, so a
                // name padded either way reads back the same.
                string aaa=m_encoder.GetString(m_name, 0, m_name.Length);
                return aaa.Trim('\0',' ');
            }
            set
            {
                // Names longer than 11 encoded bytes are cut off at 11. Shorter names
                // are padded with zero bytes, so no part of an earlier longer name remains.
                byte[] btemp = m_encoder.GetBytes(value);
                System.Array.Clear(m_name, 0, m_name.Length);
                System.Array.Copy(btemp, 0, m_name, 0, Math.Min(btemp.Length, m_name.Length));
            }
        }
        /// <summary>
        /// フィールド型
        /// </summary>
        public DbfFieldTypes Type
        {
            get { return m_type; }
            set { m_type = value; }
        }
        /// <summary>
        /// 長さ
        /// </summary>
        public int Length
        {
            get { return m_length; }
            // Stored as one byte, so only the low 8 bits are kept: setting 300 stores 44. Length2
            // follows the same rule.
            set { m_length = (byte)value; }
        }
        /// <summary>
        /// 小数部長さ
        /// </summary>
        public int Length2
        {
            get { return m_length2; }
            set {
                m_length2 = (byte)value;
            }
        }
        /// <summary>
        /// 読込
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public bool Read(BinaryReader r)
        {
            byte[] buf = null;
            // Descriptor layout, 32 bytes in all: 11 name bytes, type, 4 skipped, length, decimal
            // length, 2 skipped, m_workID, 10 skipped, m_mdx. The skipped bytes are read into buf
            // and discarded.
            m_name = r.ReadBytes(11);
            // The type byte is cast directly, so a code with no matching DbfFieldTypes member is
            // kept as its numeric value.
            m_type = (DbfFieldTypes)r.ReadByte();
            buf = r.ReadBytes(4);
            m_length = r.ReadByte();
            m_length2 = r.ReadByte();
            buf = r.ReadBytes(2);
            m_workID = r.ReadByte();
            buf = r.ReadBytes(10);
            m_mdx = r.ReadByte();
            return true;
        }
        /// <summary>
        /// 書込
        /// </summary>
        /// <param name="w"></param>
        /// <returns></returns>
        public bool Write(BinaryWriter w)
        {
            byte zero = (byte)0;
            // Emits the same 32-byte layout that Read consumes and fills every skipped position
            // with zeros.
            w.Write(m_name, 0, 11);
            w.Write((byte)m_type);
            for (int i = 0; i < 4; i++)
                w.Write(zero);
            w.Write(m_length);
            w.Write(m_length2);
            for (int i = 0; i < 2; i++)
                w.Write(zero);
            w.Write(m_workID);
            for (int i = 0; i < 10; i++)
                w.Write(zero);
            w.Write(m_mdx);
            return true;
        }
    }
    /// <summary>
    /// dbfファイルヘッダクラス
    /// </summary>
    public class DbfFileHeader
    {
        private byte m_state;
        private byte m_year;
        private byte m_month;
        private byte m_day;
        /// <summary>
        /// Row count. Write emits whatever is set here and counts nothing itself, so the caller
        /// must set it before writing.
        /// </summary>
        private int m_recordCount;
        /// <summary>
        /// Header size in bytes. Write recomputes it as 33 + 32 per field, and Read uses it to
        /// decide how many descriptors follow.
        /// </summary>
        private short m_headerBytes;
        /// <summary>
        /// Bytes per row. Write recomputes it as one leading byte plus the sum of the field
        /// lengths.
        /// </summary>
        private short m_recordBytes;
        private byte m_transaction;
        private byte m_encode;
        private byte m_mdx;
        private byte m_driverID;
        private List<DbfField> m_fields = new List<DbfField>();
        private byte m_eof;
        /// <summary>
        /// Stream position just past the terminator byte, where the first data row starts; both
        /// Read and Write set it.
        /// </summary>
        private long m_dataHead;
        /// <summary>
        /// Ctr
        /// </summary>
        public DbfFileHeader()
        {
            Clear();
        }
        /// <summary>
        /// クリア
        /// </summary>
        public void Clear()
        {
            m_state = 0x03;
            int AAA = 0;
            // DivRem leaves the last two digits of the current year in AAA, which fits the single
            // year byte.
            Math.DivRem(DateTime.Now.Year, 100, out AAA);
            m_year = (byte)AAA;
            m_month = (byte)DateTime.Now.Month;
            m_day = (byte)DateTime.Now.Day;
            m_recordCount = 0;
            m_recordBytes = m_headerBytes = (short)0;
            m_transaction = m_encode = (byte)0;
            m_mdx = 0;
            m_driverID = 0;
            m_fields.Clear();
            // The byte written after the last field descriptor; Read consumes it before recording
            // where the data starts.
            m_eof = 0x0d;
            m_dataHead = 0;
        }
        /// <summary>
        /// Makes a deep copy: the target's old fields are dropped and each source descriptor is
        /// cloned, so editing the copy's fields leaves src untouched.
        /// </summary>
        public void Copy(DbfFileHeader src)
        {
            this.m_state = src.m_state;
            this.m_year = src.m_year;
            this.m_month = src.m_month;
            this.m_day = src.m_day;
            this.m_recordCount = src.m_recordCount;
            this.m_headerBytes = src.m_headerBytes;
            this.m_recordBytes = src.m_recordBytes;
            this.m_transaction = src.m_transaction;
            this.m_encode = src.m_encode;
            this.m_mdx = src.m_mdx;
            this.m_driverID = src.m_driverID;
            m_fields.Clear();
            DbfField fNew;
            foreach (DbfField f in src.m_fields)
            {
                fNew = f.Clone();
                m_fields.Add(fNew);
            }
            this.m_eof = src.m_eof;
            this.m_dataHead = src.m_dataHead;
        }
        public DbfFileHeader Clone()
        {
            DbfFileHeader ret = new DbfFileHeader();
            ret.Copy(this);
            return ret;
        }
        /// <summary>
        /// レコード数
        /// </summary>
        public int RecordCount
        {
            get { return m_recordCount; }
            set { m_recordCount = value; }
        }
        /// <summary>
        /// ヘッダ長さ
        /// </summary>
        public int HeaderBytes
        {
            get { return m_headerBytes; }
            // Any value set here is replaced when Write recomputes the size from Fields.
            set { m_headerBytes = (short)value; }
        }
        /// <summary>
        /// レコード長さ
        /// </summary>
        public int RecordBytes
        {
            get { return m_recordBytes; }
            // Like HeaderBytes, this is replaced by Write, which recomputes it from the field
            // lengths.
            set { m_recordBytes = (short)value; }
        }
        /// <summary>
        /// フィールド
        /// </summary>
        public List<DbfField> Fields
        {
            // Returns the live list, not a copy, so adding or removing descriptors changes what
            // Write emits and the sizes it computes.
            get { return m_fields; }
        }
        public long DataHead
        {
            get { return m_dataHead; }
            set { m_dataHead = value; }
        }
        /// <summary>
        /// 読込
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public bool Read(BinaryReader r)
        {
            // Fixed 32-byte prefix: state, three date bytes, row count, header size, row size, 2
            // skipped, m_transaction, m_encode, 12 skipped, m_mdx, m_driverID, 2 skipped.
            // Multi-byte values use BinaryReader's little-endian order.
            m_state = r.ReadByte();
            m_year = r.ReadByte();
            m_month = r.ReadByte();
            m_day = r.ReadByte();
            m_recordCount = r.ReadInt32();
            m_headerBytes = r.ReadInt16();
            m_recordBytes = r.ReadInt16();
            r.ReadBytes(2);
            m_transaction = r.ReadByte();
            m_encode = r.ReadByte();
            r.ReadBytes(12);
            m_mdx = r.ReadByte();
            m_driverID = r.ReadByte();
            r.ReadBytes(2);
            m_fields.Clear();
            // The descriptor count comes from the header size minus the 32 fixed bytes and 1
            // terminator, e.g. HeaderBytes 193 gives (193 - 33) / 32 = 5 fields. Integer division
            // drops leftover bytes, and a size below 33 yields zero or a negative count, so no
            // descriptor is read.
            int fields = (m_headerBytes - 33) / 32;
            DbfField f;
            for (int i = 0; i < fields; ++i)
            {
                f = new DbfField();
                f.Read(r);
                m_fields.Add(f);
            }
            // Consumes the terminator so that m_dataHead points at the first row.
            m_eof = r.ReadByte();
            m_dataHead = r.BaseStream.Position;
            return true;
        }
        /// <summary>
        /// 書込
        /// </summary>
        /// <param name="w"></param>
        /// <returns></returns>
        public bool Write(BinaryWriter w)
        {
            // Sizes are recomputed from Fields so they always match the descriptors written below.
            // Example: fields of length 10 and 8 give HeaderBytes 33 + 64 = 97 and RecordBytes 1 +
            // 10 + 8 = 19.
            m_headerBytes = (short)(33 + 32 * m_fields.Count);
            m_recordBytes = 1;//削除フラグ相当を足す
            DbfField f;
            foreach (DbfField x in m_fields)
            {
                f = x;
                m_recordBytes += (byte)f.Length;
            }
            byte zero = (byte)0;
            w.Write(m_state);
            w.Write(m_year);
            w.Write(m_month);
            w.Write(m_day);
            w.Write(m_recordCount);
            w.Write(m_headerBytes);
            w.Write(m_recordBytes);
            for (int i = 0; i < 2; i++)
                w.Write(zero);
            w.Write(m_transaction);
            w.Write(m_encode);
            for (int i = 0; i < 12; i++)
                w.Write(zero);
            w.Write(m_mdx);
            w.Write(m_driverID);
            for (int i = 0; i < 2; i++)
                w.Write(zero);

            for (int i = 0; i < m_fields.Count; ++i)
            {
                f = m_fields[i];
                f.Write(w);
            }
            w.Write(m_eof);
            // This is where the first row goes; when the writer started at offset 0 it equals
            // HeaderBytes.
            m_dataHead = w.BaseStream.Position;
            return true;
        }
    }
    /// <summary>
    /// shapefile操作クラス
    /// </summary>
    public abstract class ShapeEntity
    {
        /// <summary>
        /// Record number from the record header; Read returns it, and ReadBase returns -1 instead
        /// at end of stream.
        /// </summary>
        private int m_recordNo;
        /// <summary>
        /// Content length as stored in the record header, counted in 16-bit words rather than bytes
        /// (see WriteBase).
        /// </summary>
        private int m_contentsSize;
        /// <summary>
        /// Each subclass constructor sets this, and ReadBase replaces it with the type found in the
        /// file.
        /// </summary>
        protected ShapeTypes m_shapeType;
        /// <summary>
        /// Per-entity attribute values; the setter swaps in a new list, and ClearBase empties it
        /// only when it is not null.
        /// </summary>
        private ArrayList m_attrs = new ArrayList();

        public ShapeEntity()
        {
            ClearBase();
        }
        public GeoObjTypes ObjType
        {
            get { return CnvShapeTypeToObjType(m_shapeType); }
        }
        public int RecordNo
        {
            get { return m_recordNo; }
            set { m_recordNo = value; }
        }
        public ArrayList Attrs
        {
            get { return m_attrs; }
            set { m_attrs = value; }
        }
        public ShapeTypes ShapeType
        {
            get {return m_shapeType ;}
        }
        /// <summary>
        /// PointZ maps to the same object type as Point. NullShape and any type not listed map to
        /// GeoObjTypes.Non.
        /// </summary>
        public static GeoObjTypes CnvShapeTypeToObjType(ShapeTypes shpType)
        {
          switch (shpType)
          {
          case ShapeTypes.Point:
              return GeoObjTypes.Pnt;
          case ShapeTypes.PointZ:
              return GeoObjTypes.Pnt;
          case ShapeTypes.PolyLine:
              return GeoObjTypes.Lin;
          case ShapeTypes.Polygon:
              return GeoObjTypes.Pgn;
          }
            return GeoObjTypes.Non;
        }
        /// <summary>
        /// コンテンツのバイト数を返す
        /// </summary>
        /// <returns></returns>
        public abstract int GetRecordContentsSize();
        /// <summary>
        /// オブジェクトのバウンド
        /// </summary>
        public abstract double[] Bounds
        {
            get;
        }
        protected int GetBaseRecordContentsSize()
        {
            int size = 0;
            // Size of one int, 4 bytes, which covers the shape-type field at the start of every
            // record's content.
            return Marshal.SizeOf(size);
        }
        /// <summary>
        /// データ消去
        /// </summary>
        public abstract void Clear();
        /// <summary>
        /// Baseデータ消去
        /// </summary>
        protected void ClearBase()
        {
            m_recordNo = 0;
            m_contentsSize = 0;
            // The null check covers a null passed to the Attrs setter; on construction the field
            // initializer has already created the list.
            if(m_attrs != null )   m_attrs.Clear();
        }
        /// <summary>
        /// レコード番号読込後に呼び出す
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        public abstract int Read(int offset, BinaryReader r);
        protected int ReadBase(int offset, BinaryReader r)
        {
            // An offset of 0 means continue at the current position; any other value seeks there
            // from the start of the stream.
            if (offset != 0)
                r.BaseStream.Seek((long)offset, SeekOrigin.Begin);
            // At or past the end of the stream, -1 is returned before anything is read, and the
            // subclass Read methods pass it straight back.
            if (r.BaseStream.Position >= r.BaseStream.Length)
                return -1;
            // The record number and content length go through ShpFileHeader.ReadInt32AsBig, while
            // the shape type uses BinaryReader's own little-endian ReadInt32.
            m_recordNo = ShpFileHeader.ReadInt32AsBig(r);
            m_contentsSize = ShpFileHeader.ReadInt32AsBig(r);
            // The type in the file overwrites the constructor's type, so the subclass can check
            // whether the record matches before reading coordinates.
            m_shapeType = (ShapeTypes)r.ReadInt32();
            return m_recordNo;
        }
        /// <summary>
        /// 書込
        /// </summary>
        /// <param name="w"></param>
        /// <returns></returns>
        public abstract int Write(BinaryWriter w);
        protected int WriteBase(BinaryWriter w)
        {
            // The length is stored in 16-bit words: a point record has 4 + 8 + 8 = 20 content
            // bytes, written as 10.
            m_contentsSize = GetRecordContentsSize() / 2;
            ShpFileHeader.WriteInt32AsBig(w, m_recordNo);
            ShpFileHeader.WriteInt32AsBig(w, m_contentsSize);
            // The shape type is written after the two header integers and is counted in the
            // content size through GetBaseRecordContentsSize.
            int shapetype = (int)ShapeType;
            w.Write(shapetype);
            return m_recordNo;
        }
    }
    /// <summary>
    /// A record with no geometry: its content is only the 4-byte shape type, and Bounds is null.
    /// </summary>
    public class ShpNullShape : ShapeEntity
    {
        /// <summary>
        /// ctr
        /// </summary>
        public ShpNullShape()
        {
            Clear();
            m_shapeType = ShapeTypes.NullShape;
        }
        /// <summary>
        /// コンテンツのバイト数を返す
        /// </summary>
        /// <returns></returns>
        public override int GetRecordContentsSize()
        {
            return GetBaseRecordContentsSize();
        }
        /// <summary>
        /// オブジェクトのバウンド
        /// </summary>
        public override double[] Bounds
        {
            get { return null; }
        }
        /// <summary>
        /// データ消去
        /// </summary>
        public override void Clear()
        {
            ClearBase();
        }
        /// <summary>
        /// レコード番号読込後に呼び出す
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        public override int Read(int offset, BinaryReader r)
        {
            return ReadBase(offset, r);
        }
        /// <summary>
        /// 書込
        /// </summary>
        /// <param name="w"></param>
        /// <returns></returns>
        public override int Write(BinaryWriter w)
        {
            return WriteBase(w);
        }
    }
    /// <summary>
    /// Two-dimensional point record; after the common header its payload is X then Y as doubles.
    /// </summary>
    public class ShpPoint : ShapeEntity
    {
        protected double m_x;
        protected double m_y;
        /// <summary>
        /// ctr
        /// </summary>
        public ShpPoint()
        {
            // Clear is virtual, so while a ShpPointZ is being built this call already runs
            // ShpPointZ.Clear; the subclass constructor then sets its own shape type.
            Clear();
            m_shapeType = ShapeTypes.Point;
        }
        /// <summary>
        /// コンテンツのバイト数を返す
        /// </summary>
        /// <returns></returns>
        public override int GetRecordContentsSize()
        {
            int size = GetBaseRecordContentsSize();
            size += Marshal.SizeOf(m_x) + Marshal.SizeOf(m_y);
            return size;
        }
        /// <summary>
        /// オブジェクトのバウンド
        /// </summary>
        public override double[] Bounds
        {
            // The box collapses to the point itself, in the order minX, minY, maxX, maxY used by
            // ShpPolyLine.
            get { return new double[] { m_x, m_y, m_x, m_y }; }
        }
        public double X
        {
            get { return m_x; }
            set { m_x = value; }
        }
        public double Y
        {
            get { return m_y; }
            set { m_y = value; }
        }
        /// <summary>
        /// データ消去
        /// </summary>
        public override void Clear()
        {
            ClearBase();
            m_x = m_y = (double)0;
        }
        /// <summary>
        /// レコード番号読込後に呼び出す
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        public override int Read(int offset, BinaryReader r)
        {
            int no = ReadBase(offset, r);
            if (no < 0)
                return no;
            // For a record of another shape type, only the header is consumed and X and Y keep
            // their previous values. The record number is still returned, so callers must check
            // ShapeType.
            if (m_shapeType != ShapeTypes.Point)
                return no;
            m_x = r.ReadDouble();
            m_y = r.ReadDouble();
            return no;
        }
        /// <summary>
        /// 書込
        /// </summary>
        /// <param name="w"></param>
        /// <returns></returns>
        public override int Write(BinaryWriter w)
        {
            int no = WriteBase(w);
            // WriteBase returns RecordNo, so a negative record number writes the header but skips
            // the coordinates.
            if (no < 0)
                return no;
            w.Write(m_x);
            w.Write(m_y);
            return no;
        }
    }
    /// <summary>
    /// Point record with Z and measure. The payload is X, Y, Z, M, so the content is 4 + 32 = 36
    /// bytes, stored as 18 words.
    /// </summary>
    public class ShpPointZ : ShpPoint
    {
        private double m_z;
        private double m_measure;
        /// <summary>
        /// ctr
        /// </summary>
        public ShpPointZ()
        {
            Clear();
            m_shapeType = ShapeTypes.PointZ;
        }
        /// <summary>
        /// コンテンツのバイト数を返す
        /// </summary>
        /// <returns></returns>
        public override int GetRecordContentsSize()
        {
            int size = base.GetRecordContentsSize() + Marshal.SizeOf(m_z) + Marshal.SizeOf(m_measure);
            return size;
        }
        public double Z
        {
            get { return m_z; }
            set { m_z = value; }
        }
        public double Measure
        {
            get { return m_measure; }
            set { m_measure = value; }
        }
        /// <summary>
        /// データ消去
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            m_z = m_measure = (double)0;
        }
        /// <summary>
        /// レコード番号読込後に呼び出す
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        public override int Read(int offset, BinaryReader r)
        {
            int no = ReadBase(offset, r);
            if (no < 0)
                return no;
            // Only a PointZ record fills the four values; a plain Point record returns right after
            // the header.
            if (m_shapeType != ShapeTypes.PointZ)
                return no;
            m_x = r.ReadDouble();
            m_y = r.ReadDouble();
            m_z = r.ReadDouble();
            m_measure = r.ReadDouble();
            return no;
        }
        /// <summary>
        /// 書込
        /// </summary>
        /// <param name="w"></param>
        /// <returns></returns>
        public override int Write(BinaryWriter w)
        {
            int no = WriteBase(w);
            if (no < 0)
                return no;
            w.Write(m_x);
            w.Write(m_y);
            w.Write(m_z);
            w.Write(m_measure);
            return no;
        }
    }
    public class ShpPolyLine : ShapeEntity
    {
        /// <summary>
        /// Box as minX, minY, maxX, maxY. Bounds returns this same array, so changes made through
        /// it alter the box that Write emits.
        /// </summary>
        private double[] m_box;
        private int m_partsCount;
        private int m_pointCount;
        /// <summary>
        /// Start index of each part, counted in points rather than array elements: {0, 3} means the
        /// second part begins at the fourth point.
        /// </summary>
        private int[] m_parts;
        /// <summary>
        /// Interleaved coordinates x0, y0, x1, y1 and so on, so the length is twice PointCount.
        /// </summary>
        private double[] m_points;
        /// <summary>
        /// ctr
        /// </summary>
        public ShpPolyLine()
        {
            // The box must exist before Clear runs, because Clear zeroes its four entries.
            m_box = new double[4];
            Clear();
            m_shapeType = ShapeTypes.PolyLine;
        }
        /// <summary>
        /// コンテンツのバイト数を返す
        /// </summary>
        /// <returns></returns>
        public override int GetRecordContentsSize()
        {
            // Content bytes are 4 for the type, 32 for the box, 4 plus 4 per part, and 4 plus 16
            // per point. One part with two points gives 4 + 32 + 8 + 36 = 80 bytes, stored as 40
            // words.
            int size = GetBaseRecordContentsSize();
            size += Marshal.SizeOf(m_box[0]) * m_box.Length;
            size += Marshal.SizeOf(m_partsCount) + m_partsCount * 4;
            size += Marshal.SizeOf(m_pointCount) + m_pointCount * 8 * 2;
            return size;
        }
        /// <summary>
        /// オブジェクトのバウンド
        /// </summary>
        public override double[] Bounds
        {
            get { return m_box; }
        }
        /// <summary>
        /// データ消去
        /// </summary>
        public override void Clear()
        {
            ClearBase();
            m_box[0] = m_box[1] = m_box[2] = m_box[3] = (double)0;
            m_partsCount = 0;
            m_pointCount = 0;
            m_parts = null;
            m_points = null;
        }
        public int PointCount
        {
            get { return m_pointCount; }
        }
        public int PartsCount
        {
            get { return m_partsCount; }
        }
        public double[] Points
        {
            get { return m_points; }
        }
        public int[] Parts
        {
            get { return m_parts; }
        }
        /// <summary>
        /// Appends pointCount points from the interleaved array as one new part that starts at the
        /// previous point count. Adding 3 points to an empty line gives Parts {0}; adding 2 more
        /// gives Parts {0, 3} and PointCount 5. points must hold at least 2 * pointCount values,
        /// and extra values are ignored. The box is then recomputed and 0 is always returned.
        /// </summary>
        public int AddPoints(int pointCount, double[] points)
        {
            int pointOffset = 0;
            if (m_points == null)
            {
                m_points = new double[pointCount * 2];
                System.Array.Copy(points, m_points, pointCount * 2);
                m_pointCount = pointCount;
                pointOffset = 0;
            }
            else
            {
                // Both arrays are reallocated on every call and the old contents copied, so each
                // call costs time in proportion to the total size.
                double[] temp = new double[(m_pointCount + pointCount) * 2];
                System.Array.Copy(m_points, temp, m_pointCount * 2);
                System.Array.Copy(points, 0, temp, m_pointCount * 2, pointCount * 2);
                m_points = temp;
                pointOffset = m_pointCount;
                m_pointCount += pointCount;
            }
            if (m_parts == null)
            {
                m_parts = new int[1];
                m_parts[0] = pointOffset;
                m_partsCount = 1;
            }
            else
            {
                int[] temp = new int[m_partsCount + 1];
                System.Array.Copy(m_parts, temp, m_partsCount);
                temp[m_partsCount] = pointOffset;
                m_parts = temp;
                m_partsCount++;
            }
            UpdateBounds();
            return 0;
        }
        /// <summary>
        /// Recomputes the box from every stored point; with no points it returns early and the
        /// previous box is kept.
        /// </summary>
        public void UpdateBounds()
        {
            if (m_pointCount <= 0 || m_points == null)
                return;
            // Seeds min and max with the first point so that the loop only widens the box.
            m_box[0] = m_box[2] = m_points[0];
            m_box[1] = m_box[3] = m_points[1];
            for (int i = 1; i < m_pointCount; i++)
            {
                m_box[0] = Math.Min(m_box[0], m_points[i * 2 + 0]);
                m_box[1] = Math.Min(m_box[1], m_points[i * 2 + 1]);
                m_box[2] = Math.Max(m_box[2], m_points[i * 2 + 0]);
                m_box[3] = Math.Max(m_box[3], m_points[i * 2 + 1]);
            }
        }
        /// <summary>
        /// レコード番号読込後に呼び出す
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        public override int Read(int offset, BinaryReader r)
        {
            int no = ReadBase(offset, r);
            if (no < 0)
                return no;
            // PolyLine and Polygon records share this layout; any other type returns after the
            // header.
            if (m_shapeType != ShapeTypes.PolyLine && m_shapeType != ShapeTypes.Polygon)
                return no;
            m_box[0] = r.ReadDouble();
            m_box[1] = r.ReadDouble();
            m_box[2] = r.ReadDouble();
            m_box[3] = r.ReadDouble();
            m_partsCount = r.ReadInt32();
            m_pointCount = r.ReadInt32();
            // The declared counts are checked against the bytes left before any allocation, so a
            // count larger than the file can supply throws instead of allocating. Negative counts
            // count as zero here. Example: 2 parts and 10 points need 2*4 + 10*16 = 168 bytes.
            long remaining = r.BaseStream.Length - r.BaseStream.Position;
            long required = (long)Math.Max(m_partsCount, 0) * 4 + (long)Math.Max(m_pointCount, 0) * 8 * 2;
            if (required > remaining)
                throw new InvalidDataException("Shape record part or point count exceeds the file size.");
            // A count of zero or less leaves the array null rather than empty.
            m_parts = m_partsCount > 0 ? new int[m_partsCount] : null;
            int i;
            for (i = 0; i < m_partsCount; i++)
                m_parts[i] = r.ReadInt32();
            m_points = m_pointCount>0? new double[m_pointCount * 2] : null;
            for (i = 0; i < m_pointCount * 2; i++)
                m_points[i] = r.ReadDouble();
            return no;
        }
        /// <summary>
        /// 書込
        /// </summary>
        /// <param name="w"></param>
        /// <returns></returns>
        public override int Write(BinaryWriter w)
        {
            int no = WriteBase(w);
            if (no < 0)
                return no;
            w.Write(m_box[0]);
            w.Write(m_box[1]);
            w.Write(m_box[2]);
            w.Write(m_box[3]);
            w.Write(m_partsCount);
            w.Write(m_pointCount);
            int i;
            // Null or empty arrays write nothing after the counts, so the counts written above
            // must agree with the arrays for the record to match GetRecordContentsSize.
            if (m_partsCount > 0 && m_parts != null)
            {
                for (i = 0; i < m_partsCount; i++)
                    w.Write(m_parts[i]);
            }
            if(m_pointCount>0 && m_points != null )
            { 
              for (i = 0; i < m_pointCount * 2; i++)
                  w.Write(m_points[i]);
            }
            return no;
        }
    }
    /// <summary>
    /// Same layout, sizes and reading as ShpPolyLine; only the shape type differs.
    /// </summary>
    public class ShpPolygon : ShpPolyLine
    {
        /// <summary>
        /// ctr
        /// </summary>
        public ShpPolygon()
        {
            // The base constructor has already set PolyLine, so this assignment replaces it.
            m_shapeType = ShapeTypes.Polygon;
        }
        /// <summary>
        /// レコード番号読込後に呼び出す
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        public override int Read(int offset, BinaryReader r)
        {
            return base.Read(offset, r);
        }
        /// <summary>
        /// 書込
        /// </summary>
        /// <param name="w"></param>
        /// <returns></returns>
        public override int Write(BinaryWriter w)
        {
            return base.Write(w);
        }
    }
}
