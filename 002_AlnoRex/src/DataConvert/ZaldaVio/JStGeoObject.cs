/*
 * Holds the header shared by every map record kind (record size, category, flag bits, interlock
 * marker, up to four time stamps and three optional extension fields) and reads, writes, sizes and
 * clones it for the concrete record classes. A subclass's Read and Write call ReadBaseData or
 * WriteBaseData first, then handle their own body, then call ReadExtendData or WriteExtendData. So
 * the extension-3 bytes follow the body while their length sits in the header. The existence flags
 * decide which optional parts exist, and GetRecordSize must agree with what Write emits, since
 * WriteDirect writes into a buffer of exactly that size. ToJStGeoObject builds a record from a
 * GeoObject, and the Read, WriteDirect and DeleteDirect overloads move records at a given file
 * offset.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;


namespace AlnoRex.DataConvert.ZaldaVio {
public abstract class JStGeoObject {

//	---------------------------------------------------------

public const int SSTime = 0;
/// <summary>
/// Indexes into m_timeInfo, matching TimeSS, TimeSE, TimeES and TimeEE. STime and ETime name the
/// pair that HitTestInTime checks and that a two-time header stores.
/// </summary>
public const int SETime = 1;
public const int ESTime = 2;
public const int EETime = 3;
public const int STime = SETime;
public const int ETime = ESTime;
/// <summary>
/// Byte order of 6-byte time stamps in ReadATime and WriteATime; it is static, so it applies to
/// every record at once.
/// </summary>
public static bool isEndianLittle = true;
protected byte m_recordState;
protected byte m_sessionID;
protected int m_recordSize;
protected int m_categoryID;
/// <summary>
/// Flag bits telling which optional header and body parts a record holds, plus how many times are
/// stored and how wide each one is.
/// </summary>
protected JStObjExistFlags m_existFlags;
protected int m_interLockMarker;
/// <summary>
/// Four time stamps in the order of the index constants; -1 means not set.
/// </summary>
protected long[] m_timeInfo;
protected int m_extendInfo1;
protected int m_extendInfo2;
/// <summary>
/// Length of m_extendInfo3 as stored in the header; the ExtendInfo3 setters keep it in step with
/// the array.
/// </summary>
protected int m_extendInfo3Length;
protected byte[] m_extendInfo3;

//	---------------------------------------------------------

public abstract void Clear();
public abstract int GetRecordSize();
public abstract JStGeoObject Clone();
public abstract JStGeoObject Clone(JStGeoObject clone);
public abstract void FromGeoObject(GeoObject src);
public abstract byte ObjType {get; }
public abstract void GetBoundsRect(double[] rect);
public abstract bool HitTestInRect(Boundary boundary, double[] rect);
public abstract bool HitTestInArea(Boundary boundary, int pointCount, double[] area);
public abstract bool HitTestIsCross(double band, int pointCount, double[] area, ref double cx, ref double cy);
public abstract int HitTestIsJoint(double band, double x, double y);
public abstract double DistanceFrom(double x, double y);
public abstract int Read(BinaryReader r);
public abstract int Write(BinaryWriter w);

//	---------------------------------------------------------

public JStGeoObject()
{
	m_recordSize = 0;
	m_categoryID = 0;
	m_existFlags = new JStObjExistFlags();
	m_interLockMarker = 0;
	m_timeInfo = new long[4] { -1, -1, -1, -1 };
	m_extendInfo1 = m_extendInfo2 = 0;
	m_extendInfo3Length = 0;
	m_extendInfo3 = null;
}

/// <summary>
/// Returns the header to the constructor's state but reuses the existing flags object and time
/// array instead of allocating new ones.
/// </summary>
protected void ClearBaseData()
{
	m_recordSize = 0;
	m_categoryID = 0;
	m_existFlags.Clear();
	m_interLockMarker = 0;
	m_timeInfo[0] = m_timeInfo[1] = m_timeInfo[2] = m_timeInfo[3] = -1;
	m_extendInfo1 = m_extendInfo2 = 0;
	m_extendInfo3Length = 0;
	m_extendInfo3 = null;
}

/// <summary>
/// Header byte count: four 4-byte fixed fields, then the stored times and any present extensions.
/// Example: TimeSize 2, TimeBytes 6 and only extension 1 present gives 16 + 12 + 4 = 32 bytes.
/// </summary>
protected int GetBaseRecordSize()
{
	int size = Marshal.SizeOf(m_recordSize);
	
	size += Marshal.SizeOf(m_categoryID);
	size += Marshal.SizeOf(m_existFlags.Flags);
	size += Marshal.SizeOf(m_interLockMarker);

	// Counts the times as stored, not the four held in memory: a two-time header holds only one
	// start and one end.
	if (m_existFlags.TimeSize > 0)
		size += m_existFlags.TimeSize * m_existFlags.TimeBytes;

	if (m_existFlags.isExtendInfo1)
		size += Marshal.SizeOf(m_extendInfo1);
	if (m_existFlags.isExtendInfo2)
		size += Marshal.SizeOf(m_extendInfo2);
	if (m_existFlags.isExtendInfo3)
		size += Marshal.SizeOf(m_extendInfo3Length) + m_extendInfo3Length;

	return size;
}

/// <summary>
/// Copies the header into another record; the time values are copied into the clone's own array, so
/// the two records do not share it.
/// </summary>
protected void CloneBaseData(JStGeoObject clone)
{
	clone.m_recordState = this.m_recordState;
	clone.m_recordSize = this.m_recordSize;
	clone.m_sessionID = this.m_sessionID;
	clone.m_categoryID = this.m_categoryID;
	// The clone gets its own flags object holding a copy of this object's flag bits.
	clone.m_existFlags = new JStObjExistFlags();
	clone.m_existFlags.Flags = this.m_existFlags.Flags;
	clone.m_interLockMarker = this.m_interLockMarker;
	Array.Copy(this.m_timeInfo, clone.m_timeInfo, 4);
	clone.m_extendInfo1 = this.m_extendInfo1;
	clone.m_extendInfo2 = this.m_extendInfo2;

	if (this.m_extendInfo3Length > 0)
		clone.m_extendInfo3Length = this.m_extendInfo3Length;
	if (this.m_extendInfo3Length > 0)
	{
		// Extension-3 bytes get a fresh array, so later edits to one record do not show in the
		// other.
		clone.m_extendInfo3 = new byte[this.m_extendInfo3Length];
		Array.Copy(this.m_extendInfo3, clone.m_extendInfo3, m_extendInfo3Length);
	}
}

/// <summary>
/// Creates the record class matching the source type, fills the header, then lets the subclass copy
/// its geometry through FromGeoObject. Both line and polygon sources become a JStLineObject.
/// </summary>
public static JStGeoObject ToJStGeoObject(GeoObject src)
{
	JStGeoObject jstObj = null;
	switch (src.ObjType)
	{
	case GeoObjTypes.Lin:
		jstObj = new JStLineObject();
		break;
	case GeoObjTypes.Pgn:
		jstObj = new JStLineObject();
		break;
	case GeoObjTypes.Str:
		jstObj = new JStStringObject();
		break;
	case GeoObjTypes.Sym:
		jstObj = new JStSymbolObject();
		break;
	case GeoObjTypes.Cnt:
		jstObj = new JStConnectorObject();
		break;
	case GeoObjTypes.Mmd:
		jstObj = new JStMultiMediaObject();
		break;
	case GeoObjTypes.Img:
		jstObj = new JStPictureObject();
		break;
	}
	jstObj.m_recordSize = src.RecordSize;
	jstObj.CategoryID = src.LayerID;
	// New records always use two 6-byte times; a source start time fills both start slots and an
	// end time fills both end slots, which mirrors how ReadBaseData expands a two-time header.
	jstObj.ExistFlags.TimeSize = 2;
	jstObj.ExistFlags.TimeBytes = 6;
	if (src.Flags.hasTimeS)
		jstObj.TimeSE = jstObj.TimeSS = src.TimeS;
	if (src.Flags.hasTimeE)
		jstObj.TimeEE = jstObj.TimeES = src.TimeE;
	// The source link ID is kept in ExtendInfo1.
	if (src.Flags.hasLinkID)
		jstObj.ExtendInfo1 = src.LinkID;
	// Runs last, so the subclass sees the header fields already set.
	jstObj.FromGeoObject(src);

	return jstObj;
}

//	---------------------------------------------------------

public int CategoryID
{ 
	get { return m_categoryID; } 
	set { m_categoryID = value; }
}

public JStObjExistFlags ExistFlags
{
	get { return m_existFlags; }
	set { m_existFlags = value; }
}

public int InterlockMarker
{ 
	get { return m_interLockMarker; } 
	set { m_interLockMarker = value; }
}

public long TimeSS
{
	get { return m_timeInfo[0]; }
	set { m_timeInfo[0] = value; }
}

public long TimeSE
{
	get { return m_timeInfo[1]; }
	set { m_timeInfo[1] = value; }
}

public long TimeES
{
	get { return m_timeInfo[2]; }
	set { m_timeInfo[2] = value; }
}

public long TimeEE
{
	get { return m_timeInfo[3]; }
	set { m_timeInfo[3] = value; }
}

public int ExtendInfo1
{
	get { return m_extendInfo1; }
	set { m_extendInfo1 = value; }
}

public int ExtendInfo2
{
	get { return m_extendInfo2; }
	set { m_extendInfo2 = value; }
}

/// <summary>
/// Setting the bytes updates the stored length but not the isExtendInfo3 flag, which must be set
/// separately for GetBaseRecordSize and WriteBaseData to include them.
/// </summary>
public byte[] ExtendInfo3
{
	get { return m_extendInfo3; }
	set 
	{
		m_extendInfo3 = value;
		m_extendInfo3Length = m_extendInfo3 != null ? m_extendInfo3.Length : 0;
	}
}

/// <summary>
/// Text view of the extension-3 bytes through JStConstantsV3.Encoder. Null or empty text clears
/// both the bytes and the length, and reading with no bytes gives an empty string.
/// </summary>
public string ExtendInfo3AsString
{
	get
	{
		if (m_extendInfo3 != null && m_extendInfo3Length > 0)
		{
			return JStConstantsV3.Encoder.GetString(m_extendInfo3);
		}
		else
		{
			return "";
		}
	}
	set
	{
		if (value == null || value.Length == 0)
		{
			m_extendInfo3 = null;
			m_extendInfo3Length = 0;
		}
		else
		{
			m_extendInfo3 = JStConstantsV3.Encoder.GetBytes(value);
			m_extendInfo3Length = m_extendInfo3.Length;
		}
	}
}

//	---------------------------------------------------------
/// <summary>
/// ファイルに対するアクションを実行する。
/// </summary>
/// <returns>処理結果。0：正常終了。</returns>
public virtual int PrepareAction(int action, string mapPath) { return 0; }

/// <summary>
/// A record is live from TimeSE inclusive up to TimeES exclusive, and -1 leaves that side open.
/// Example: with TimeSE 100 and TimeES 200, ticks 100 and 150 give true, while 99 and 200 give
/// false.
/// </summary>
public virtual bool HitTestInTime(long tick)
{
	if (TimeSE != -1 && TimeSE > tick)
		return false;
	else if (TimeES != -1 && TimeES <= tick)
		return false;
	else
		return true;
}

/// <summary>
/// True when TimeSE is not after tickE and TimeES is after tickS, so a span that starts exactly at
/// tickE still counts as a hit; -1 on either side skips that test.
/// </summary>
public virtual bool HitTestInTime(long tickS, long tickE)
{
	if (TimeSE != -1 && TimeSE > tickE)
		return false;
	else if (TimeES != -1 && TimeES <= tickS)
		return false;
	else
		return true;
}

//	---------------------------------------------------------

public int Read(BinaryReader br, long seekPos, bool decode)
{
	// Reads the size field from the reader's current position, which must already be seekPos, then
	// seeks back and loads the whole record, size field included, before parsing. Returns -1 when
	// the size is negative or runs past the end of the stream.
	int recordSize = br.ReadInt32();
	if (decode)
		recordSize = JStFileEndianV3.ReadInt32(recordSize);
	if (recordSize < 0 || recordSize > br.BaseStream.Length - seekPos)
		return -1;
	byte[] bytes = new byte[recordSize];
	br.BaseStream.Seek(seekPos, SeekOrigin.Begin);
	br.Read(bytes, 0, bytes.Length);
	// With decode set, both the size and the buffer pass through JStFileEndianV3 before use.
	if (decode)
		JStFileEndianV3.Read(bytes.Length, bytes);
	BinaryReader br2 = new BinaryReader(new MemoryStream(bytes));
	// The subclass parser reads from its own in-memory reader, so it cannot read past this record.
	int result = Read(br2);
	br2.Close();
	return result;
}

// タイムの読み込み
private long ReadATime(BinaryReader r, int timeBytes)
{
	// Reads one time at the given width and turns the minimum or maximum sentinel for that width
	// back into -1.
	long time = -1;

	if (timeBytes == 2)
	{
		time = r.ReadInt16();
		if (time == -32768 || time == 32767)
			time = -1;
	}
	else if (m_existFlags.TimeBytes == 4)
	{
		time = r.ReadInt32();
		if (time == -2147483648 || time == 2147483647)
			time = -1;
	}
	else if (m_existFlags.TimeBytes == 6)
	{
		// A 6-byte time is assembled into the low 48 bits, in the byte order set by
		// isEndianLittle.
		byte[] timeB = r.ReadBytes(6);
		if (isEndianLittle)
		{
			time = timeB[5];
			for (int j = 4; j >= 0; j--)
				time = (time<<8) | timeB[j];
		}
		else
		{
			time = timeB[0];
			for (int j = 1; j < 6; j++)
				time = (time<<8) | timeB[j];
		}
		// 2^47 and 2^47 - 1 are the 48-bit minimum and maximum, the sentinels WriteATime writes
		// for an unset start and an unset end.
		if (time == 140737488355328L || time == 140737488355327L)
			time = -1;
		else if ((time & 140737488355328L) != 0)
		{
			// Bit 47 set means a negative value: starting from 65535 and shifting in all six bytes
			// fills the top 16 bits with ones, which sign-extends the value to 64 bits.
			time = 65535;
			if (isEndianLittle)
			{
				for (int j = 5; j >= 0; j--)
					time = (time<<8) | timeB[j];
			}
			else
			{
				for (int j = 0; j < 6; j++)
					time = (time<<8) | timeB[j];
			}
		}
	}
	else
		Debug.Assert(false);

	return time;
}

/// <summary>
/// Parses the fixed header in file order and returns -1 when the stream is already at its end. Only
/// the extension-3 length is read here; its bytes follow the subclass body and are read by
/// ReadExtendData.
/// </summary>
protected int ReadBaseData(BinaryReader r)
{
	if (r.BaseStream.Position >= r.BaseStream.Length)
		return -1;
	m_recordSize = r.ReadInt32();
	m_categoryID = r.ReadInt32();
	m_existFlags.Flags = r.ReadInt32();
	m_interLockMarker = r.ReadInt32();
	// Times are reset first, so any slots the header does not store stay -1.
	m_timeInfo[1] = m_timeInfo[2] = m_timeInfo[3] = m_timeInfo[0] = -1;
	if (m_existFlags.TimeSize == 2)
	{
		// A two-time header stores start and end once each; each value is copied into both slots
		// of its pair.
		m_timeInfo[0] = m_timeInfo[1] = ReadATime(r, m_existFlags.TimeBytes);
		m_timeInfo[2] = m_timeInfo[3] = ReadATime(r, m_existFlags.TimeBytes);
	}
	else if (m_existFlags.TimeSize == 4)
	{
		m_timeInfo[0] = ReadATime(r, m_existFlags.TimeBytes);
		m_timeInfo[1] = ReadATime(r, m_existFlags.TimeBytes);
		m_timeInfo[2] = ReadATime(r, m_existFlags.TimeBytes);
		m_timeInfo[3] = ReadATime(r, m_existFlags.TimeBytes);
	}
	if (m_existFlags.isExtendInfo1)
		m_extendInfo1 = r.ReadInt32();
	if (m_existFlags.isExtendInfo2)
		m_extendInfo2 = r.ReadInt32();
	if (m_existFlags.isExtendInfo3)
		m_extendInfo3Length = r.ReadInt32();
	return 0;
}

/// <summary>
/// Throws EndOfStreamException when the stored length exceeds the bytes left, rather than returning
/// a short array.
/// </summary>
protected int ReadExtendData(BinaryReader r)
{
	if (m_existFlags.isExtendInfo3 && m_extendInfo3Length >= 0)
	{
		if (m_extendInfo3Length > r.BaseStream.Length - r.BaseStream.Position)
			throw new EndOfStreamException();
		m_extendInfo3 = r.ReadBytes(m_extendInfo3Length);
	}
	return 0;
}

/// <summary>
/// Serialises into a buffer sized by GetRecordSize and writes it at seekPos. A MemoryStream over a
/// fixed array cannot grow, so a Write that emits more bytes than GetRecordSize reports throws.
/// </summary>
public int WriteDirect(long seekPos, BinaryWriter bw, bool decode)
{
	int recordSize = GetRecordSize();
	byte[] bytes = new byte[recordSize];
	BinaryWriter bw2 = new BinaryWriter(new MemoryStream(bytes));
	int result = Write(bw2);
	if (decode)
		JStFileEndianV3.Write(bytes.Length, bytes);
	bw.BaseStream.Seek(seekPos, SeekOrigin.Begin);
	bw.Write(bytes, 0, bytes.Length);
	bw2.Close();
	return result;
}

/// <summary>
/// Marks the record deleted by rewriting only its flags field, which sits 8 bytes in, after the
/// record size and category ID. The rest of the record on disk is untouched, and the in-memory
/// isDelete flag is set too.
/// </summary>
public int DeleteDirect(long seekPos, BinaryWriter bw, bool decode)
{
	ExistFlags.isDelete = true;
	int res = ExistFlags.Flags;
	byte[] bytes = new byte[4];
	BinaryWriter bw2 = new BinaryWriter(new MemoryStream(bytes));
	bw2.Write(res);
	if (decode)
		JStFileEndianV3.Write(bytes.Length, bytes);
	bw.BaseStream.Seek(seekPos+8, SeekOrigin.Begin);
	bw.Write(bytes, 0, bytes.Length);
	bw2.Close();
	return 0;
}

/// <summary>
/// Writes one time at the given width. se 0 marks a start and se 1 an end, which picks the minimum
/// or the maximum sentinel when the value is unset (-1).
/// </summary>
private void WriteATime(BinaryWriter w, long time, int timeBytes, int se)
{
	if (timeBytes == 2)
	{
		short time2 = 0;
		if (time == -1)
			time2 = se == 0 ? (short)-32768 : (short)32767;
		else
		{
			// A value too large for the width trips the assertion and is written as 0.
			if (time <= 32767)
				time2 = (short)time;
			else
				Debug.Assert(false);
		}
		w.Write(time2);
	}
	else if (timeBytes == 4)
	{
		int time2 = 0;
		if (time == -1)
			time2 = se == 0 ? int.MinValue : int.MaxValue;
		else
		{
			if (time <= 2147483647L)
				time2 = (int)time;
			else
				Debug.Assert(false);
		}
		w.Write(time2);
	}
	else if (timeBytes == 6)
	{
		// Only the low 48 bits are kept, so a negative value comes back through ReadATime's sign
		// extension.
		long time2 = 0;
		if (time == -1)
			time2 = se == 0 ? 140737488355328L : 140737488355327L;
		else
		{
			time2 = time;
		}
		byte[] timeB = new byte[6];
		if (isEndianLittle)
		{
			timeB[0] = (byte)(time2 & 0xff);
			for (int j = 1; j < 6; j++)
			{
				time2 = time2 >> 8;
				timeB[j] = (byte)(time2 & 0xff);
			}

		}
		else
		{
			timeB[5] = (byte)(time2 & 0xff);
			for (int j = 4; j >= 0; j--)
			{
				time2 = time2 >> 8;
				timeB[j] = (byte)(time2 & 0xff);
			}
		}
		w.Write(timeB);
	}
	else
		Debug.Assert(false);
	
}

/// <summary>
/// Recomputes and stores m_recordSize before writing, so the header always carries the current
/// size.
/// </summary>
protected int WriteBaseData(BinaryWriter w)
{
	m_recordSize = GetRecordSize();
	w.Write(m_recordSize);
	w.Write(m_categoryID);
	w.Write(m_existFlags.Flags);
	w.Write(m_interLockMarker);
	// A two-time header writes TimeSE and TimeES, the slots HitTestInTime uses.
	if (m_existFlags.TimeSize == 2)
	{
		WriteATime(w, m_timeInfo[1], m_existFlags.TimeBytes, 0);
		WriteATime(w, m_timeInfo[2], m_existFlags.TimeBytes, 1);
	}
	else if (m_existFlags.TimeSize == 4)
	{
		WriteATime(w, m_timeInfo[0], m_existFlags.TimeBytes, 0);
		WriteATime(w, m_timeInfo[1], m_existFlags.TimeBytes, 0);
		WriteATime(w, m_timeInfo[2], m_existFlags.TimeBytes, 1);
		WriteATime(w, m_timeInfo[3], m_existFlags.TimeBytes, 1);
	}
	if (m_existFlags.isExtendInfo1)
		w.Write(m_extendInfo1);
	if (m_existFlags.isExtendInfo2)
		w.Write(m_extendInfo2);
	if (m_existFlags.isExtendInfo3)
		w.Write(m_extendInfo3Length);
	return 0;
}

/// <summary>
/// Writes the extension-3 bytes after the subclass body, matching the order ReadExtendData expects.
/// </summary>
protected int WriteExtendData(BinaryWriter w)
{
	if (m_existFlags.isExtendInfo3 && m_extendInfo3Length >= 0)
		w.Write(m_extendInfo3);
	return 0;
}

//	---------------------------------------------------------
}
}
