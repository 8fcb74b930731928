/*
 * Keeps a 32-bit digest value with two reserved values: 0 accepts any digest, and all bits set
 * rejects every one. setValue appends a four-byte "#jst" marker to the data, sums the result as
 * 32-bit words in the chosen byte order, and folds the sum so it never lands on either reserved
 * value. The == and != operators compare values, with the two reserved values taking priority.
 */
using System;

namespace AlnoRex.DataConvert.ZaldaVio
{
    public class JStDigest
    {
        ///////////////////////////////////////////////////////////////////////
        #region 定数定義
        
        private const int ACCEPT_ALL = 0 ;
        /// <summary>
        /// The unchecked cast yields -1, the int with all 32 bits set.
        /// </summary>
        private const int REJECT_ALL = unchecked((int)0xFFFFFFFF);

        #endregion
        ///////////////////////////////////////////////////////////////////////
        #region クラス変数

        /// <summary>
        /// ダイジェスト値。
        /// 0 は、全てのダイジェストを受け付ける。
        /// 0xFFFFFFFF は、全てのダイジェストを受け付けない。
        /// </summary>
        protected int m_Value;
        #endregion
        ///////////////////////////////////////////////////////////////////////
        #region コンストラクタ・消滅子
        
        public JStDigest()
        {
            // A digest created without a value rejects everything until one is set.
            m_Value = REJECT_ALL;
        }

        public JStDigest(int digest)
        {
            m_Value = digest;
        }

        public JStDigest(JStDigest src)
        {
            // Only the stored value is copied.
            m_Value = src.m_Value;
        }
        
        public JStDigest(int length, byte[] data, bool isEndianLittle)
        {
            setValue(length,data,isEndianLittle);
        }

        #endregion
        ///////////////////////////////////////////////////////////////////////
        #region プロパティ
        
        /// <summary>
        /// ダイジェスト値を取得、設定する。
        /// </summary>
        public int Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
        #endregion
        ///////////////////////////////////////////////////////////////////////
        #region メソッド
        
        /// <summary>
        /// 全てのダイジェストを受け付けるかを調べる。
        /// </summary>
        /// <returns>0 なら true</returns>
        public bool isAcceptAll()
        {
            return m_Value == ACCEPT_ALL;
        }

        /// <summary>
        /// ダイジェストを全て受け付けないかを調べる。
        /// </summary>
        /// <returns>0xFFFFFFFF なら true</returns>
        public bool isRejectAll()
        {
            return m_Value == REJECT_ALL;
        }

        /// <summary>
        /// 全てのダイジェストを受け付けるようにする。
        /// </summary>
        public void setAcceptAll()
        {
            m_Value = ACCEPT_ALL;
        }

        public void setRejectAll()
        {
            m_Value = REJECT_ALL;
        }

        /// <summary>
        /// ダイジェスト値を設定する
        /// </summary>
        /// <param name="length">データの長さ</param>
        /// <param name="data">データ</param>
        /// <param name="isEndianLittle">リトルエンディアンなら true</param>
        public void setValue(int length, byte[] data, bool isEndianLittle)
        {
			// The working buffer is the data copy plus the marker, length + 4 bytes, so data must
			// hold at least length bytes.
			byte[] buffer = new byte[length + 4] ;

			int i = 0 ;
			for(i=0; i<length; i++)
				buffer[i] = data[i] ;
			buffer[i++] = (byte)'#' ;
			buffer[i++] = (byte)'j' ;
			buffer[i++] = (byte)'s' ;
			buffer[i++] = (byte)'t' ;
			
            // 終端の "#jst" を作る
            // 4バイトぶん延長されたデータを作る
            JStFileEndianV3.Write(buffer.Length, buffer);
            // ダイジェスト値を計算する
            long uResult = 0;
            // Only whole 4-byte words are summed. For example, a length of 5 gives a 9-byte buffer
            // and 2 words, so the last byte is left out.
            for( int p = 0, rests = buffer.Length/4; rests > 0; rests--, p += 4 )
            {
                uint val = 0;
                if (isEndianLittle)
                {
                    // Little-endian places buffer[p] in the low byte of the word, while the other
                    // branch places it in the high byte.
                    val |= buffer[p];
                    val |= (uint)(buffer[p + 1] << 8);
                    val |= (uint)(buffer[p + 2] << 16);
                    val |= (uint)(buffer[p + 3] << 24);
                }
                else
                {
                    val |= (uint)(buffer[p] << 24);
                    val |= (uint)(buffer[p + 1] << 16);
                    val |= (uint)(buffer[p + 2] << 8);
                    val |= (buffer[p + 3]);
                }
                // The total is a long, so the words add without wrapping at 32 bits. The fold
                // after the loop maps the total into 1..0xFFFFFFFE: a sum of 0xFFFFFFFE becomes 1,
                // and 0xFFFFFFFD becomes 0xFFFFFFFE (-2 as int). A computed digest therefore never
                // equals 0 or -1.
                uResult += val;
            }

            // 最後に以下をしないと、値の範囲が最大が0xFFFFFFFF : 最小が0x0000000 となってしまう。
            m_Value = (int)(uResult % 0xFFFFFFFEL + 1);
        }
        #endregion
        ///////////////////////////////////////////////////////////////////////
        #region オーバーライド関数
        
        public override int GetHashCode()
        {
            // Equals and GetHashCode keep the inherited reference behavior. Two distinct instances
            // with the same value are therefore == even though Equals returns false.
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        #endregion
        ///////////////////////////////////////////////////////////////////////
        #region 演算子
        
        public static bool operator ==(JStDigest lhs, JStDigest rhs)
        {
            // 受付不能のときは比較不能にする
            if ((((lhs.m_Value == REJECT_ALL) || (rhs.m_Value == REJECT_ALL))))
                return false;
            
            // 受付可ならば、強制にOKにする
            if ((((lhs.m_Value == ACCEPT_ALL) || (rhs.m_Value == ACCEPT_ALL))))
                return true;

            // 値で比較する
            return lhs.m_Value == rhs.m_Value;
        }

        /// <summary>
        /// This is the exact negation of ==. Two reject-all digests are therefore != each other,
        /// and an accept-all digest is != only a reject-all one.
        /// </summary>
        public static bool operator !=(JStDigest lhs, JStDigest rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    };
}
