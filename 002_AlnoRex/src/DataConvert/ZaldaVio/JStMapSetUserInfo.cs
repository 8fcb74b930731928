/*
 * Holds one user record for the map set header: a user name, a 32-bit password digest, a user ID,
 * a replica rank byte and an edit flags byte. Read and Write handle the fields in the same order.
 * GetRecordSize adds the string's write size from JStStrUtil to 4+4+1+1 = 10 fixed bytes, and the
 * header file sums these sizes before writing the records.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace AlnoRex.DataConvert.ZaldaVio
{
	/// <summary>
	/// ユーザ情報定義
	/// </summary>
	public class JStMapSetUserInfo
	{
		// 編集フラグ定義
		const byte EditFlagsDefault		= 0x00;
		/// <summary>
		/// Each flag is a separate bit, so several can be combined in m_editFlags with OR.
		/// </summary>
		const byte EditFlagsHinagata	= 0x01;
		const byte EditFlagsSymbol		= 0x02;
		const byte EditFlagsMultiMedia	= 0x04;
		const byte EditFlagsPicture		= 0x08;

		// ユーザ名
		public	String	m_username;
		// パスワード
		public	int		m_password;
		// ユーザーID
		public	int		m_userID;
		// 閲覧レベル
		public	byte	m_replicaRank;
		// 編集レベル
		public	byte	m_editFlags;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public JStMapSetUserInfo()
		{
			m_username		= "";
			m_password		= 0;
			m_userID		= 0;
			m_replicaRank	= 0;
			m_editFlags		= 0;
		}

		/// <summary>
		/// ファイルのサイズ取得
		/// </summary>
		/// <returns></returns>
		public int GetRecordSize()
		{
			int	size = JStStrUtil.GetWriteSize( m_username );
			size += Marshal.SizeOf( m_password );
			size += Marshal.SizeOf( m_userID );
			size += Marshal.SizeOf( m_replicaRank );
			size += Marshal.SizeOf( m_editFlags );
			
			return size;
		}

		/// <summary>
		/// 読込みメソッド
		/// </summary>
		/// <param name="r"></param>
		public void Read( System.IO.BinaryReader r )
		{
			m_username = JStStrUtil.ReadString( r );
			m_password = r.ReadInt32();
			m_userID = r.ReadInt32();
			m_replicaRank = r.ReadByte();
			m_editFlags = r.ReadByte();
		}

		/// <summary>
		/// 書込みメソッド
		/// </summary>
		/// <param name="w"></param>
		public void Write( System.IO.BinaryWriter w )
		{
			JStStrUtil.WriteString( w, m_username );
			w.Write( m_password );
			w.Write( m_userID );
			w.Write( m_replicaRank );
			w.Write( m_editFlags );
		}
	}
}
