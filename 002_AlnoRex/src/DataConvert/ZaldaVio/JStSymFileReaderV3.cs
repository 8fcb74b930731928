/*
 * Reads symbol records from a stream opened for the Sym object type. A record of any other type is
 * rejected with −1 before the base reader runs, and new records are created as JStSymbolObject.
 */
using System.IO;

namespace AlnoRex.DataConvert.ZaldaVio
{
  /// <summary>
  /// JSTシンボルファイルの読み込み
  /// </summary>
	public class JStSymFileReaderV3 : JStBaseFileReaderV3
	{
    /// <summary>
    /// 標準のデフォルトコンストラクタ
    /// </summary>
    public JStSymFileReaderV3(Stream input)
		{
			int err;
			err = Open(input, (int)GeoObjTypes.Sym);
		}

		// JStFileReaderV3 メンバー

		public override int ReadRecord(JStGeoObject rec)
		{
      if (rec.ObjType != (byte)GeoObjTypes.Sym)
        return -1;
			return(base.ReadRecord(rec));
		}

		public override JStGeoObject CreateGeoObject()
		{
			return(new JStSymbolObject());
		}
	}
}
