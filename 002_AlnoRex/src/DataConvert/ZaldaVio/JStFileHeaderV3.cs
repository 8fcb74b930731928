/*
 * Holds the fixed header of a binary file and moves it to and from a stream. The constructor fills
 * defaults from the constants for a file type. Read compares the leading string with the header
 * string those constants gave, so a header must be built with the right type before Read. Read and
 * Write go through the same fields in the same order. Both store the stream position just after
 * the header in m_dataHead, where object data begins. The time unit read here drives the tick
 * conversions.
 */
using System;
using System.IO;

namespace AlnoRex.DataConvert.ZaldaVio
{
	public class JStFileHeaderV3
	{
		public byte		m_fileType;			// 特に書く必要もないのであったほうが便利

		public string	m_headerString;		// "ZALDAVIO3.0"
		public int		m_interLockMarker;	// ファイルオープン中にマークが立ち、異常終了すると残る
		public byte		m_endian;			// e != 108 の場合、構造体の並びが互換性ない
		public byte		m_majorVersion;
		public byte		m_minorVersion;
		public byte		m_timeUnit;
		public byte		m_heightUnit;
		public byte		m_height2Unit;
		public byte		m_xUnit;
		public byte		m_yUnit;
		public int		m_mapCoordinate;

		public long		m_areaNorth;
		public long		m_areaSouth;
		public long		m_areaNorthWest;
		public long		m_areaNorthEast;
		public long		m_areaSouthEast;
		public long		m_areaSouthWest;

		public int		m_categryMin;		// この分類名からデータ登録可能
		public int		m_categryMax;		// この分類名まで新規登録できる
		public long		m_hiwaterMark;		// 増減する半角文字列表現データの領域についての変数
		public long		m_dataHead;			// 以降にデータ
		/// <summary>
		/// Defaults give a zeroed area, a category range of 1 to 32767, and no data start yet. The
		/// header string and version come from JStConstantsV3 for the given type.
		/// </summary>
		public JStFileHeaderV3(byte fileType)
		{
			m_fileType = fileType;

			JStConstantsV3.IJStObjFileConstants JStobj = JStConstantsV3.GetObjFileConstants(fileType);

			m_headerString		= JStobj.HeaderString;
			m_interLockMarker	= 0;
			m_endian			= 108;
			m_majorVersion		= JStobj.MajorVersion;
			m_minorVersion		= JStobj.MinorVersion;

			m_timeUnit			= 1;
			m_heightUnit		= 2;
			m_height2Unit		= 2;
			m_xUnit				= 2;
			m_yUnit				= 2;
			m_mapCoordinate		= 16777217;

			m_areaNorth			= 0;
			m_areaSouth			= 0;
			m_areaNorthWest		= 0;
			m_areaNorthEast		= 0;
			m_areaSouthEast		= 0;
			m_areaSouthWest		= 0;

			m_categryMin		= 1;
			m_categryMax		= 32767;
			m_hiwaterMark		= 0;
			m_dataHead			= 0;
		}

		/// <summary>
		/// The result depends on m_timeUnit, so Read must run before ticks taken from that file are
		/// converted.
		/// </summary>
		public DateTime TickToTime(long tick)
		{
			return JStObjTimeUtil.TickToTime(tick, m_timeUnit);
		}
		public long TimeToTick(DateTime t)
		{
			return JStObjTimeUtil.TimeToTick(t, m_timeUnit);
		}

		/// <summary>
		/// Copies every field, including the file type, header string and data start.
		/// </summary>
		public void Copy(JStFileHeaderV3 src)
		{
			m_fileType			= src.m_fileType;
			m_headerString		= src.m_headerString;
			m_interLockMarker	= src.m_interLockMarker;
			m_endian			= src.m_endian;
			m_majorVersion		= src.m_majorVersion;
			m_minorVersion		= src.m_minorVersion;
			m_timeUnit			= src.m_timeUnit;
			m_heightUnit		= src.m_heightUnit;
			m_height2Unit		= src.m_height2Unit;
			m_xUnit				= src.m_xUnit;
			m_yUnit				= src.m_yUnit;
			m_mapCoordinate		= src.m_mapCoordinate;
			m_areaNorth			= src.m_areaNorth;
			m_areaSouth			= src.m_areaSouth;
			m_areaNorthWest		= src.m_areaNorthWest;
			m_areaNorthEast		= src.m_areaNorthEast;
			m_areaSouthEast		= src.m_areaSouthEast;
			m_areaSouthWest		= src.m_areaSouthWest;
			m_categryMin		= src.m_categryMin;
			m_categryMax		= src.m_categryMax;
			m_hiwaterMark		= src.m_hiwaterMark;
			m_dataHead			= src.m_dataHead;
		}
		/// <summary>
		/// Unlike Copy, this leaves m_fileType, m_headerString and m_dataHead as they are. A header
		/// thus keeps its own type, string and data offset while taking another header's
		/// parameters.
		/// </summary>
		public void CopyParamOnly(JStFileHeaderV3 src)
		{
			m_interLockMarker	= src.m_interLockMarker;
			m_endian			= src.m_endian;
			m_majorVersion		= src.m_majorVersion;
			m_minorVersion		= src.m_minorVersion;
			m_timeUnit			= src.m_timeUnit;
			m_heightUnit		= src.m_heightUnit;
			m_height2Unit		= src.m_height2Unit;
			m_xUnit				= src.m_xUnit;
			m_yUnit				= src.m_yUnit;
			m_mapCoordinate		= src.m_mapCoordinate;
			m_areaNorth			= src.m_areaNorth;
			m_areaSouth			= src.m_areaSouth;
			m_areaNorthWest		= src.m_areaNorthWest;
			m_areaNorthEast		= src.m_areaNorthEast;
			m_areaSouthEast		= src.m_areaSouthEast;
			m_areaSouthWest		= src.m_areaSouthWest;
			m_categryMin		= src.m_categryMin;
			m_categryMax		= src.m_categryMax;
			m_hiwaterMark		= src.m_hiwaterMark;
		}
		public JStFileHeaderV3 Clone()
		{
			// Building with the same type first runs the defaults, which Copy then overwrites
			// completely.
			JStFileHeaderV3 ret	= new JStFileHeaderV3(m_fileType);
			ret.Copy(this);
			return ret;
		}
		/// <summary>
		/// Returns false when the header string differs. It also returns false when the major
		/// version is below 3, by which point m_endian and both version bytes have already been
		/// overwritten.
		/// </summary>
		public bool Read(BinaryReader r)
		{
			string sHeaderString = JStStrUtil.ReadString(r);
			if(sHeaderString != m_headerString) return false;

			// The stored order is endian, versions, then interlock marker, which differs from the
			// field declaration order; Write must keep exactly this order.
			m_endian			= r.ReadByte();
			m_majorVersion		= r.ReadByte();
			m_minorVersion		= r.ReadByte();
			if(m_majorVersion < 3)
			{
				// この機能は、セグメント構造のデータタイプのみサポートする
				return false;
			}
			m_interLockMarker	= r.ReadInt32();
			m_timeUnit			= r.ReadByte();
			m_heightUnit		= r.ReadByte();
			m_height2Unit		= r.ReadByte();
			m_xUnit				= r.ReadByte();
			m_yUnit				= r.ReadByte();
			m_mapCoordinate		= r.ReadInt32();
			m_areaNorth			= r.ReadInt64();
			m_areaSouth			= r.ReadInt64();
			m_areaNorthWest		= r.ReadInt64();
			m_areaNorthEast		= r.ReadInt64();
			m_areaSouthEast		= r.ReadInt64();
			m_areaSouthWest		= r.ReadInt64();
			m_categryMin		= r.ReadInt32();
			m_categryMax		= r.ReadInt32();
			m_hiwaterMark		= r.ReadInt64();
			// The reader now sits at the first byte after the header, so that position becomes the
			// data start.
			m_dataHead			= r.BaseStream.Position;

			return true;
		}
		public bool Write(BinaryWriter w)
		{
			// Mirrors Read field for field, including each field's width. Changing the order or
			// type of any field here or in Read breaks reading of files written by the other.
			JStStrUtil.WriteString(w, m_headerString);
			w.Write(m_endian);
			w.Write(m_majorVersion);
			w.Write(m_minorVersion);
			w.Write(m_interLockMarker);
			w.Write(m_timeUnit);
			w.Write(m_heightUnit);
			w.Write(m_height2Unit);
			w.Write(m_xUnit);
			w.Write(m_yUnit);
			w.Write(m_mapCoordinate);
			w.Write(m_areaNorth);
			w.Write(m_areaSouth);
			w.Write(m_areaNorthWest);
			w.Write(m_areaNorthEast);
			w.Write(m_areaSouthEast);
			w.Write(m_areaSouthWest);
			w.Write(m_categryMin);
			w.Write(m_categryMax);
			w.Write(m_hiwaterMark);
			// Records the writer's position just after the header, the same place Read records.
			m_dataHead = w.BaseStream.Position;

			// Always returns true; write failures surface as exceptions from BinaryWriter instead.
			return true;
		}
	}
}
