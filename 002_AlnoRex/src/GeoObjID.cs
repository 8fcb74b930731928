using System;

namespace AlnoRex
{
	/// <summary>
	/// 図形オブジェクトを識別するためのID (CLS 準拠)
	/// </summary>
	[CLSCompliant(true)]
    public class GeoObjID
	{
		/// <summary>
		/// 無効な状態 ID はこの状態では、意味を持つ ID として使用されない
		/// </summary>
		public const byte GeoObjDisable = 0;
		/// <summary>
		/// 有効な状態 ID は有効な値として使用される
		/// </summary>
		public const byte GeoObjEnable = 1;
		/// <summary>
		/// 編集中 ID はこの状態では、有効な値として使用される
		/// </summary>
		public const byte GeoObjEditing = 2;

		/// <summary>
		/// 保存 ID が無効な場合に、この値を設定する
		/// </summary>
		public const Int16 GeoStorageIDNon = -1;
		/// <summary>
		/// ID が無効な場合に、この値を設定する
		/// </summary>
		public const Int32 GeoObjIDIndexNon = -1;

		/// <summary>
		/// ID の状態ビット
		/// 
		/// *      *      *      *  * * * *
		/// |      |      |      |  |+|+|+|+-(0) : 無効(Disable: 0)
		/// |      |      |      |  | | | +--(1) : 有効(Enable: 1)
		/// |      |      |      |  | | +----(2) : 編集中(Editing: 2)
		/// |      |      |      |  | +------(3) :  (-)
		/// |      |      |      +--+--------(4-7) :  (-)
		/// |      |      |
		/// |      |      +------------------(8-15) : 図形タイプ コード
		/// |      |
		/// +------+------------------------(16-31) : 保存 ID
		/// 
		/// 図形タイプ
		///         Unknown = 0       // 未指定       
		///         Point             // 点            
		///         Line              // 線            
		///         Polygon           // 面            
		///         Text              // 文字列        
		///         Img               // 画像            
		///         MultiPoint
		///         MultiLine
		///         MultiPolygon
	    ///         MultiPolyline
		///         RelativePoint
		/// 
		/// </summary>
		private byte m_state;
		/// <summary>
		/// 図形オブジェクトのジオメトリの型
		/// </summary>
		private GeoObjTypes m_type;
		/// <summary>
		/// レイヤ ID
		/// </summary>
		private Int16 m_storageID;
		/// <summary>
		/// 図形オブジェクト ID
		/// </summary>
		private Int32 m_index;

		#region 構築・消滅
		/// <summary>
		/// 空の図形オブジェクト ID
		/// </summary>
		public GeoObjID()
		{
			m_state = GeoObjDisable;
			m_type = GeoObjTypes.Non;
            m_storageID = GeoStorageIDNon;
            m_index = GeoObjIDIndexNon;
		}

		/// <summary>
		/// 指定した値で初期化された図形オブジェクト ID
		/// </summary>
		/// <param name="type">図形オブジェクト型</param>
		/// <param name="storageID">図形ストレージ ID</param>
		/// <param name="index">図形オブジェクト ID</param>
		public GeoObjID(GeoObjTypes type, Int16 storageID, Int32 index)
		{
			// 有効状態とする
			m_state = GeoObjID.GeoObjEnable;

			// 型
			m_type = type;

			// ストレージ ID
			m_storageID = storageID;

			// インデクス
			m_index = index;
		}

		/// <summary>
		/// 指定の図形オブジェクト ID をコピーし、新たなインスタンスを初期化する
		/// </summary>
		/// <param name="src">コピー元の図形オブジェクト ID</param>
		public GeoObjID(GeoObjID src)
		{
			// src must not be null.
			this.Copy(src);
		}

		/// <summary>
		/// 指定の図形オブジェクト ID をコピーする
		/// </summary>
		/// <param name="src">コピー元の図形オブジェクト ID</param>
		public void Copy(GeoObjID src)
		{
			// コピーを作成する

			m_state = src.m_state;
			m_type = src.m_type;
			m_storageID = src.m_storageID;
			m_index = src.m_index;
		}

		/// <summary>
		/// このインスタンスの複製を生成する
		/// </summary>
		/// <returns>このインスタンスの複製</returns>
		public GeoObjID Clone()
		{
			return new GeoObjID(this);
		}

        /// <summary>
        /// 64ビット ID を指定して初期化された図形オブジェクト ID
        /// </summary>
        /// <param name="id">64ビット ID</param>
        public GeoObjID(Int64 id)
        {
            this.ID64 = id;
        }

        #endregion

		#region プロパティ

		/// <summary>
		/// 図形オブジェクトが有効であるかどうか
		/// </summary>
		public bool Enable
		{
			get
			{
				// Only the exact Enable state counts, so an ID in the editing state reads as not
				// enabled.
				return (m_state == GeoObjEnable);
			}
			set
			{
				if(value == true)
					m_state = GeoObjEnable;
				else
					m_state = GeoObjDisable;
			}
		}

		/// <summary>
		/// 図形オブジェクトの型
		/// </summary>
		public GeoObjTypes ObjType
		{
			get { return m_type; }
			set { m_type = value; }
		}

		/// <summary>
		/// ID を保存したストレージの ID
		/// </summary>
		public Int16 StorageID
		{
			get { return m_storageID; }
			set { m_storageID = value; }
		}

		/// <summary>
		/// 図形オブジェクト ID
		/// </summary>
		public Int32 Index
		{
			get { return m_index; }
			set { m_index = value; }
		}

		/// <summary>
		/// 図形オブジェクト ID を 64ビット情報として取得・設定する
		/// </summary>
		public Int64 ID64
		{
			get
			{
				Int32 index;
                byte state;

				// A negative index is packed as its magnitude with the unused state bit 3 set.
				// Example: state 1, type 5, storage 3, index −7 gives 0x0000000700030509.
				if(m_index >= 0)
				{
					state = m_state;
					index = m_index;
				}
				else
				{
					state = (byte)(m_state | 0x08);
					index = -m_index;
				}

				// 64 ビットに変換
				Int64 index64 = index;
				Int64 storageID = (UInt16)m_storageID;
				Int64 type64 = (byte)m_type;
				Int64 id64;

				// 左へシフト
				index64 <<= 32;
				storageID <<= 16;
				type64 <<= 8;

				id64 = index64;
				id64 |= storageID;
				id64 |= type64;
                id64 |= state;
				
				return id64;
			}

			set 
			{
				// 64 ビットから分解
				m_state     = (byte)  (value & 0x000000000000000F);
                m_type      = (GeoObjTypes)((value & 0x0000000000000FF0)>>8);
				m_storageID = (Int16) ((value & 0x00000000FFFF0000)>>16);
				m_index     = (Int32) ((value >> 32) & 0x00000000FFFFFFFF);

				// On unpacking, bit 3 means the index was stored negated. The bit is cleared and
				// the sign restored, so negative indexes round-trip.
				if((m_state & 0x08) != 0)
				{
					m_state = (byte)(m_state & ~0x08);
                    m_index *= -1;
                }
			}
		}

		#endregion
	}
}
