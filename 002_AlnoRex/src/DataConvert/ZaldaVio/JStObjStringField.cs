/*
 * Wraps one string field of an object record. Sizing, reading and writing all go through
 * JStStrUtil, so GetSize matches what Write produces.
 */
using System.IO;


namespace AlnoRex.DataConvert.ZaldaVio
{
	public class JStObjStringField
	{
		private string	m_string;

		public JStObjStringField()
		{
			m_string = "";
		}
		public JStObjStringField(string input)
		{
			m_string = input;
		}
		public void Clear()
		{
			m_string = "";
		}

		public string	StrCode
		{
			get
			{
				return m_string;
			}
			set
			{
				m_string = value;
			}
		}
		public int GetSize()
		{
			return JStStrUtil.GetWriteSize(m_string);
		}
		public void Read(BinaryReader r)
		{
			m_string = JStStrUtil.ReadString(r);
		}
		public void Write(BinaryWriter w)
		{
			// A null value becomes empty before writing, and it stays empty afterwards.
			if(m_string == null) m_string = "";
			JStStrUtil.WriteString(w, m_string);
		}
	}
}
