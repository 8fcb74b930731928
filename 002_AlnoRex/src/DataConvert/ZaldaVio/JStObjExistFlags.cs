namespace AlnoRex.DataConvert.ZaldaVio
{
	/// <summary>
	/// The Int32 flags field of a record header: which optional fields the record holds and
	/// their byte widths. Bits (0 = lowest):
	///  0      deleted
	///  1-2    time count code: 0 none, 1 two times, 2 four times
	///  3-4    time width code: 0 two bytes, 1 four bytes, 2 six bytes
	///  5      one height           6  a height per point      7  heights of 4 bytes (else 2)
	///  8      one relative height  9  a relative height per point  10 relative heights of 4 bytes (else 2)
	///  11-13  extend info 1, 2, 3 present
	/// </summary>
	public class JStObjExistFlags
	{
		private int m_flags = 0;

		public JStObjExistFlags()
		{
		}

		public void Clear()
		{
			m_flags = 0;
		}

		public int Flags
		{
			get { return m_flags; }
			set { m_flags = value; }
		}

		private bool GetBit(int bit)
		{
			return (m_flags & (1 << bit)) != 0;
		}
		private void SetBit(int bit, bool on)
		{
			if (on) m_flags |= (1 << bit);
			else m_flags &= ~(1 << bit);
		}
		private int GetCode(int bit)
		{
			return (m_flags >> bit) & 3;
		}
		private void SetCode(int bit, int code)
		{
			m_flags = (m_flags & ~(3 << bit)) | ((code & 3) << bit);
		}

		public bool isDelete
		{
			get { return GetBit(0); }
			set { SetBit(0, value); }
		}

		/// <summary>
		/// 記録される時刻の数 (0, 2, 4)
		/// </summary>
		public int TimeSize
		{
			get { return GetCode(1) * 2; }
			set { SetCode(1, value / 2); }
		}

		/// <summary>
		/// 時刻1つのバイト数 (2, 4, 6)
		/// </summary>
		public int TimeBytes
		{
			get { return (GetCode(3) + 1) * 2; }
			set { SetCode(3, value / 2 - 1); }
		}

		public bool isHeight
		{
			get { return GetBit(5); }
			set { SetBit(5, value); }
		}
		public bool isHeightEachPoint
		{
			get { return GetBit(6); }
			set { SetBit(6, value); }
		}
		public int HeightBytes
		{
			get { return GetBit(7) ? 4 : 2; }
		}

		public bool isRelHeight
		{
			get { return GetBit(8); }
			set { SetBit(8, value); }
		}
		public bool isRelHeightEachPoint
		{
			get { return GetBit(9); }
			set { SetBit(9, value); }
		}
		public int RelHeightBytes
		{
			get { return GetBit(10) ? 4 : 2; }
		}

		public bool isExtendInfo1
		{
			get { return GetBit(11); }
		}
		public bool isExtendInfo2
		{
			get { return GetBit(12); }
		}
		public bool isExtendInfo3
		{
			get { return GetBit(13); }
		}
	}
}
