namespace AlnoRex.DataConvert.Shape
{
	/// <summary>
	/// dBase フィールド型。値は .dbf のフィールド記述に書かれる文字コード。
	/// </summary>
	public enum DbfFieldTypes : byte
	{
		/// <summary> 文字列 'C' </summary>
		Character = (byte)'C',
		TEXT = Character,
		/// <summary> 数値 'N' (実数として読む) </summary>
		Decimal = (byte)'N',
		Numeric = Decimal,
		NUMBER = Decimal,
		/// <summary> 浮動小数 'F' </summary>
		Float = (byte)'F'
	}
}
