/*
 * Builds and writes the header of a tiled map data set file in four parts: a plain leading block;
 * a block of user, category rank and ACL records guarded by a digest checksum and XOR-chained; the
 * entry file names; and five folder paths followed by a zeroed 64-byte marker. Callers fill the
 * three lists through the Add methods before calling Write. Write then recomputes each list's byte
 * total, the checksum and the entry count. It assembles the guarded block in a MemoryStream,
 * digests it, passes it through Encrypt and only then copies it to the output. Read checks the
 * header string and major version and reads only the leading plain fields.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;

namespace AlnoRex.DataConvert.ZaldaVio
{
	/// <summary>
	/// タイル地図データセットファイルヘッダ情報
	/// </summary>
	public class JStMapSetFileV3
	{
		// ヘッダデータ2種
		private	const String	MapSetHeaderStringOriginal = "STIMS_MAPSETDEFINITION";
		private	const String	MapSetHeaderStringReplica = "STIMS_REPLICA";

        private const byte MajorVersion = 3;
        private const byte MinorVersion = 1;

		// トランザクション保護用パディング
		private	const int		TransactionMarkerSize = 64;
	
		// データファイル格納先デフォルト
		private	const String	DefaultPathEntity       = "Entities";
		private	const String	DefaultPathMultiMedia	= "MultiMedias";
		private	const String	DefaultPathPicture		= "Pictures";
		private	const String	DefaultPathRasterSymbol	= "Symbols";
		private	const String	DefaultPathVectorSymbol	= "Symbols";


		public String	m_headerString;             // 4 + ( char * len )
		public byte		m_endian;                   // 1
		public byte		m_majorVersion;             // 1
		public byte		m_minorVersion;             // 1
		public byte		m_replicaRank;              // 1
		public int		m_recentVersion;            // 4
		public int		m_rebuildNo;                // 4		
		public long		m_transactionNo;            // 8
		public long		m_originTime;               // 8

		/// <summary>
		/// Set from the current second (0-59) on each Write. It is the first byte of the encrypted
		/// block, and Encrypt leaves byte 0 unchanged, so this byte seeds the XOR chain.
		/// </summary>
		public byte		m_randCode;                 // 1		
		/// <summary>
		/// Write recomputes these three totals from the records' GetRecordSize, so any value a
		/// caller sets here is overwritten.
		/// </summary>
		public int		m_userInfoBytes;            // 4
		public int		m_categoryRankInfoBytes;    // 4
		public int		m_ACLInfoBytes;             // 4

		public ArrayList			m_userInfos;		// user info
		public ArrayList			m_categoryRankInfos;// category rank info
		public ArrayList			m_ACLInfos;			// ACL info

		public int		m_adminPassword;            // 4

		public int		m_checkSum;                 // 4

		public short					m_entryFileCount;	// 2byte
		public StringCollection			m_entryFiles;

		// パス配置
		public String	m_entityPath;               // 4 + ( char * len )
		public String	m_multiMediaPath;           // 4 + ( char * len )
		public String	m_picturePath;              // 4 + ( char * len )
		public String	m_rasterSymbolPath;         // 4 + ( char * len )
		public String	m_vectorSymbolPath;         // 4 + ( char * len )

		// トランザクション保護(計64byte)
		public byte[]	m_transactionMarker;        // 1 * 64
	
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public JStMapSetFileV3()
		{
			m_headerString			= MapSetHeaderStringOriginal;
			m_endian                = 0x4c;
			m_majorVersion			= MajorVersion;
            m_minorVersion          = MinorVersion;
			m_replicaRank			= 0;
			m_recentVersion			= 0;
			m_rebuildNo				= 0;
			m_transactionNo			= 0;
			m_originTime			= 0;
			m_randCode				= 0;
			m_userInfoBytes			= 0;
			m_categoryRankInfoBytes	= 0;
			m_ACLInfoBytes			= 0;
			m_userInfos				= new ArrayList();
			m_categoryRankInfos		= new ArrayList();
			m_ACLInfos				= new ArrayList();
			m_adminPassword			= 0;
			m_checkSum				= 0;
			m_entryFileCount		= 0;
			m_entryFiles			= new StringCollection();
			m_entityPath			= DefaultPathEntity;
			m_multiMediaPath		= DefaultPathMultiMedia;
			m_picturePath			= DefaultPathPicture;
			m_rasterSymbolPath		= DefaultPathRasterSymbol;
			m_vectorSymbolPath		= DefaultPathVectorSymbol;
			m_transactionMarker		= new byte[ TransactionMarkerSize ];
			for( int i = 0; i < TransactionMarkerSize; i++ ) m_transactionMarker[i] = 0;
		}

		/// <summary>
		/// Static, so IDs are shared and keep counting across every instance in the process.
		/// Because the counter is incremented before use, the first AddUserInfo returns 1, the next
		/// returns 2, and 0 stays the constructor default.
		/// </summary>
		static int			m_lastUserID = 0;

		/// <summary>
		/// ユーザ情報追加
		/// </summary>
		/// <param name="username"></param>
		/// <param name="password"></param>
		/// <param name="rank"></param>
		/// <param name="edit"></param>
		/// <returns></returns>
		public int AddUserInfo( String username, String password, byte rank, byte edit )
		{
			// Stores only a digest of the password, not its text. An empty password leaves
			// m_password at 0, and a null password throws when .Length is read.
			JStMapSetUserInfo	ui = new JStMapSetUserInfo();
			ui.m_username = username;
			ui.m_password = 0;
			if( 0 < password.Length )
			{
				// Here byte swapping in the digest depends on the endian byte (0x4c or 0x6c),
				// while Write always digests its block with swapping on.
				bool	doSwap = ( ( m_endian == 0x4c ) || ( m_endian == 0x6c ) ); 
				byte[]	buffer = JStConstantsV3.Encoder.GetBytes( password );
				JStDigest	digest = new JStDigest( buffer.Length, buffer, doSwap );
				ui.m_password = digest.Value;
			}
			m_lastUserID ++;
			ui.m_userID = m_lastUserID;

			ui.m_replicaRank = rank;
			ui.m_editFlags = edit;

			m_userInfos.Add( ui );

			return m_lastUserID;
		}

		/// <summary>
		/// 区分定義情報の追加
		/// </summary>
		/// <param name="min"></param>
		/// <param name="max"></param>
		/// <param name="rank"></param>
		/// <returns></returns>
		public int AddCategoryRankInfo( int min, int max, byte rank )
		{
			// Accepts any min and max as given, including duplicates, and always returns 0.
			JStMapSetCategoryRankInfo	cri = new JStMapSetCategoryRankInfo();
			cri.m_min = min;
			cri.m_max = max;
			cri.m_rank = rank;

			m_categoryRankInfos.Add( cri );

			return 0;	
		}
	

		/// <summary>
		/// アクセス制御情報追加
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="min"></param>
		/// <param name="max"></param>
		/// <param name="authority"></param>
		/// <returns></returns>
		public int AddACLInfo( int userID, int min, int max, byte authority )
		{
			// The user ID is stored as given and is not matched against m_userInfos. The method
			// always returns 0.
			JStMapSetACLInfo	ai = new JStMapSetACLInfo();
			ai.m_min = min;
			ai.m_max = max;
			ai.m_userID = userID;
			ai.m_authority = authority;

			m_ACLInfos.Add( ai );

			return 0;
		}

		/// <summary>
		/// 暗号化
		/// </summary>
		/// <param name="data"></param>
		/// <param name="size"></param>
		private void Encrypt( byte[] data, long size )
		{
			// Starting at index 1, each byte becomes the already-encrypted previous byte XOR
			// itself XOR 0xff, so byte 0 stays as is. For example, bytes 0x05, 0x0A become 0x05,
			// 0xF0. Only the first size bytes are touched, which matters because Write passes the
			// whole internal buffer.
			for ( long i = 1; i < size; i++ )
			{
				data[i] = ( byte )( data[i-1] ^ data[i] ^ 0xff );
			}
		}

		/// <summary>
		/// 復号化
		/// </summary>
		/// <param name="data"></param>
		/// <param name="size"></param>
		private void Decrypt( byte[] data, long size )
		{
			// Keeps the previous byte before it is overwritten, because each step needs the
			// encrypted predecessor. From 0x05, 0xF0 this gives 0x05^0xF0^0xff = 0x0A, which
			// undoes Encrypt.
			byte	tail = data[0];
			for ( long i = 1; i < size; i++ )
			{
				int     work = tail ^ data[i] ^ 0xff;
				tail = data[i];
				data[i] = ( byte )work;
			}
		}
		/// <summary>
		/// MapSetHeaderStringをチェックして、ファイルを読み込む
		/// </summary>
		/// <param name="r"></param>
		/// <returns></returns>
		public int Read( System.IO.BinaryReader r )
		{
			// ヘッダ文字列を読み込む
			String	headerString = JStStrUtil.ReadString( r );
			// The header string is compared against this instance's current header string (the
			// original string by default) and against the replica string. Any other value returns
			// -1 before further bytes are read.
			if (headerString != this.m_headerString 
                && headerString != MapSetHeaderStringReplica)
			{
				return -1;
			}
			// エンディアン
			this.m_endian = r.ReadByte();
            
            this.m_majorVersion = r.ReadByte();
			this.m_minorVersion = r.ReadByte();
			// The endian and minor version bytes are already consumed when a major version below 3
			// returns -1.
			if( this.m_majorVersion < 3 )
			{
				return -1;
			}

			this.m_replicaRank = r.ReadByte();
			this.m_recentVersion = r.ReadInt32();
			this.m_rebuildNo = r.ReadInt32();
			this.m_transactionNo = r.ReadInt64();
			this.m_originTime = r.ReadInt64();

			return 0;
		}

		/// <summary>
		/// 書き込み
		/// </summary>
		/// <param name="w"></param>
		/// <returns></returns>
		public int Write( System.IO.BinaryWriter w )
		{
			JStStrUtil.WriteString( w, m_headerString );
			w.Write( m_endian );
			w.Write( m_majorVersion );
			w.Write( m_minorVersion );
			w.Write( m_replicaRank );
			w.Write( m_recentVersion );
			w.Write( m_rebuildNo );
			w.Write( m_transactionNo );
			w.Write( m_originTime );

			MemoryStream	ms = new MemoryStream();
			BinaryWriter	mw = new BinaryWriter( ( Stream )ms, JStConstantsV3.Encoder );
            m_randCode = ( byte )System.DateTime.Now.Second;
			mw.Write( m_randCode );

			// Each list's total is summed from its records' GetRecordSize and written ahead of the
			// records. This is why every record's GetRecordSize must match the bytes its Write
			// emits.
			m_userInfoBytes = 0;
			foreach( JStMapSetUserInfo ui in m_userInfos )
			{
				m_userInfoBytes += ui.GetRecordSize();
			}
			mw.Write( m_userInfoBytes );

			m_categoryRankInfoBytes = 0;
			foreach( JStMapSetCategoryRankInfo cr in m_categoryRankInfos )
			{
				m_categoryRankInfoBytes += cr.GetRecordSize();
			}
			mw.Write( m_categoryRankInfoBytes );

			m_ACLInfoBytes = 0;
			foreach( JStMapSetACLInfo ai in m_ACLInfos )
			{
				m_ACLInfoBytes += ai.GetRecordSize();
			}
			mw.Write( m_ACLInfoBytes );

			foreach( JStMapSetUserInfo ui in m_userInfos )
			{
				ui.Write( mw );
			}

			foreach( JStMapSetCategoryRankInfo cr in m_categoryRankInfos )
			{
				cr.Write( mw );
			}

			foreach( JStMapSetACLInfo ai in m_ACLInfos )
			{
				ai.Write( mw );
			}

			mw.Write( m_adminPassword );

			// Length bounds the digest because GetBuffer returns the internal array, which can be
			// longer than the data. The digest covers m_randCode through m_adminPassword, and the
			// checksum itself is appended afterwards.
			JStDigest	digest = new JStDigest( ( int )ms.Length, ms.GetBuffer(), true );
			m_checkSum = digest.Value;
			mw.Write( m_checkSum );

			// Flushed before Encrypt so that every byte, including the checksum, is in the buffer
			// and gets encrypted in place before the copy to the output.
			mw.Flush();
			Encrypt( ms.GetBuffer(), ms.Length );

			w.Write( ms.GetBuffer(), 0, ( int )ms.Length );
			mw.Close();
			ms.Close();

			// The count is cast to short, so more than 32767 entries would wrap.
			m_entryFileCount = ( short ) m_entryFiles.Count;
			w.Write( m_entryFileCount );
			foreach( String s in m_entryFiles ) 
				JStStrUtil.WriteString( w, s );

			JStStrUtil.WriteString( w, m_entityPath );
			JStStrUtil.WriteString( w, m_multiMediaPath );
			JStStrUtil.WriteString( w, m_picturePath );
			JStStrUtil.WriteString( w, m_rasterSymbolPath );
			JStStrUtil.WriteString( w, m_vectorSymbolPath );

			w.Write( m_transactionMarker );
			w.Flush();
			
			return 0;
		}
	}
}
