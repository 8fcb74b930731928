/*
 * Two classes read and write an optional height in an object record, one absolute and one
 * relative. Whether the value is present and its width of 2 or 4 bytes come from the
 * JStObjExistFlags passed to every call. The same flags must be used for GetSize, Read and Write,
 * or the offsets of later fields drift. Values are held as double but stored as whole integers.
 */
using System;
using System.IO;
using System.Runtime;


namespace AlnoRex.DataConvert.ZaldaVio
{
	public class JStObjHeightField
	{
		private double	m_height;
		public JStObjHeightField()
		{
			m_height = 0;
		}
		public JStObjHeightField(double height)
		{
			m_height = height;
		}

		public void Clear()
		{
			m_height = 0;
		}
		public double Height
		{
			get { return m_height; }
			set { m_height = value; }
		}

		public int GetSize(JStObjExistFlags flags)
		{
			return flags.isHeight ? flags.HeightBytes : 0;
		}
		/// <summary>
		/// Any width other than 2 or 4 reads no bytes and leaves the height at 0.
		/// </summary>
		public void Read(BinaryReader r, JStObjExistFlags flags)
		{
			m_height = 0;
			if(flags.isHeight)
			{
				if(flags.HeightBytes == 2)      m_height = r.ReadInt16();
				else if(flags.HeightBytes == 4) m_height = r.ReadInt32();
			}
		}
		public void Write(BinaryWriter w, JStObjExistFlags flags)
		{
			if(flags.isHeight)
			{
				if(flags.HeightBytes == 2)
				{
					// The cast drops the fraction toward zero, so 12.7 is stored as 12 and -12.7
					// as -12.
					Int16 h = (Int16)m_height;
					w.Write(h);
				}
				else if(flags.HeightBytes == 4) w.Write((Int32)m_height);
			}
		}
	}

	public class JStObjRelHeightField
	{
		private double	m_height;
		public JStObjRelHeightField()
		{
			m_height = 0;
		}
		/// <summary>
		/// This constructor takes an int, unlike the double constructor of JStObjHeightField.
		/// </summary>
		public JStObjRelHeightField(int height)
		{
			m_height = height;
		}
		public void Clear()
		{
			m_height = 0;
		}
		public double	RelHeight
		{
			get { return m_height; }
			set { m_height = value; }
		}
		public int GetSize(JStObjExistFlags flags)
		{
			return flags.isRelHeight ? flags.RelHeightBytes : 0;
		}
		/// <summary>
		/// As in JStObjHeightField.Read, a width other than 2 or 4 reads nothing and the value
		/// stays 0.
		/// </summary>
		public void Read(BinaryReader r, JStObjExistFlags flags)
		{
			m_height = 0;
			if(flags.isRelHeight)
			{
				if(flags.RelHeightBytes == 2)      m_height = r.ReadInt16();
				else if(flags.RelHeightBytes == 4) m_height = r.ReadInt32();
			}
		}
		public void Write(BinaryWriter w, JStObjExistFlags flags)
		{
			if(flags.isRelHeight)
			{
				if(flags.RelHeightBytes == 2)
				{
					Int16 h = (Int16)m_height;
					w.Write(h);
				}
				else if(flags.RelHeightBytes == 4) w.Write((Int32)m_height);
			}
		}
	}
}
