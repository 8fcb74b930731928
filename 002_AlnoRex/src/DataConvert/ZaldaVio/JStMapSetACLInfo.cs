/*
 * Holds one access-control record that pairs a user ID and an authority byte with a min/max pair,
 * and reads or writes it as a fixed 13-byte record: three 32-bit integers, then one byte.
 * GetRecordSize must match what Write emits, because the header file adds these sizes into a byte
 * count written ahead of the records.
 */
using System.Runtime.InteropServices;

namespace AlnoRex.DataConvert.ZaldaVio
{
	/// <summary>
	/// アクセス制御情報
	/// </summary>
	public class JStMapSetACLInfo
	{
		// 権限定義
		const byte AuthorityNone = 0x00;
		/// <summary>
		/// Each level keeps the bits of the one below it: 0x03 contains 0x01, and 0x07 contains
		/// 0x03, so the levels nest as bit sets.
		/// </summary>
		const byte AuthorityView = 0x01;
		const byte AuthorityRead = 0x03;
		const byte AuthorityWrite = 0x07;
		const byte AuthorityDefault = 0x00;

		// 区分値
		public int 	m_min;
		public int	m_max;
		// ユーザーID
		public int			m_userID;
		// 権限定義
		public byte			m_authority;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public JStMapSetACLInfo()
		{
			m_min		= 0;
			m_max		= 0;
			m_userID	= 0;
			m_authority	= AuthorityDefault;
		}

		/// <summary>
		/// ファイルサイズ取得
		/// </summary>
		/// <returns></returns>
		public int GetRecordSize()
		{
			int	size = Marshal.SizeOf( m_min ) + Marshal.SizeOf( m_max );
			size += Marshal.SizeOf( m_userID );
			size += Marshal.SizeOf( m_authority );
			return size;
		}

		/// <summary>
		/// 読込みメソッド
		/// </summary>
		/// <param name="r"></param>
		public void Read( System.IO.BinaryReader r )
		{
			m_min = r.ReadInt32();
			m_max = r.ReadInt32();
			m_userID = r.ReadInt32();
			m_authority = r.ReadByte();
		}

		/// <summary>
		/// 書き込みメソッド
		/// </summary>
		/// <param name="w"></param>
		public void Write( System.IO.BinaryWriter w )
		{
			w.Write( m_min );
			w.Write( m_max );
			w.Write( m_userID );
			w.Write( m_authority );
		}
	}
}
