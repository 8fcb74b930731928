/*
 * Holds a DXF header, a binary writer and a ready flag; Close releases the writer if one is set
 * and clears the flag, and WriteEntity returns -1.
 */
using System.Windows.Forms;
using System.IO;
namespace AlnoRex.DataConvert.DXF
{
	/// <summary>
	/// DxfFileWriter
	/// </summary>
	public class DxfFileWriter
	{
		protected DxfHeader m_header = new DxfHeader();
		protected BinaryWriter m_writer = null;
		protected bool m_ready=false;
		public DxfFileWriter()
		{
		}
		public void Close()
		{
			if(m_writer!=null)
			{
				m_writer.Close();
				m_writer=null;
			}
			m_ready=false;
		}
		public int WriteEntity(DxfEntity entity)
		{
			if(!m_ready)return -1;

			return -1;
		}
	}

}
