/*
 * Holds one category rank record, a min/max pair with a rank byte, and reads or writes it as 9
 * bytes: two 32-bit integers, then one byte, in the same order in Read and Write. GetRecordSize
 * returns that 9 so the header file can total the bytes before writing.
 */
using System.Runtime.InteropServices;

namespace AlnoRex.DataConvert.ZaldaVio
{
	/// <summary>
	/// 区分定義情報
	/// </summary>
	public class JStMapSetCategoryRankInfo
	{
		// 区分定義情報
		public int		m_min;
		public int		m_max;
		public byte		m_rank;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public JStMapSetCategoryRankInfo()
		{
			m_min	= 0;
			m_max	= 0;
			m_rank	= 0;
		}

		/// <summary>
		/// ファイルサイズ取得
		/// </summary>
		/// <returns></returns>
		public int GetRecordSize()
		{
			return ( Marshal.SizeOf( m_min )
					+ Marshal.SizeOf( m_max )
					+ Marshal.SizeOf( m_rank ) );
		}

		/// <summary>
		/// 読込み
		/// </summary>
		/// <param name="r"></param>
		public void Read( System.IO.BinaryReader r )
		{
			m_min = r.ReadInt32();
			m_max = r.ReadInt32();
			m_rank = r.ReadByte();
		}

		/// <summary>
		/// 書込み
		/// </summary>
		/// <param name="w"></param>
		public void Write( System.IO.BinaryWriter w )
		{
			w.Write( m_min );
			w.Write( m_max );
			w.Write( m_rank );
		}
	}
}
