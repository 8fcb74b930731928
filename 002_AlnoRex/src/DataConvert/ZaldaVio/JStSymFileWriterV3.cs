/*
 * Writes symbol records to a stream opened for the Sym object type. A record of any other type is
 * rejected with −1 before the base writer runs, and new records are created as JStSymbolObject.
 */
using System.IO;


namespace AlnoRex.DataConvert.ZaldaVio
{
  /// <summary>
  /// JSTシンボルファイルの書き込み
  /// </summary>
	public class JStSymFileWriterV3 : JStBaseFileWriterV3
	{
    /// <summary>
    /// 標準のデフォルトコンストラクタ
    /// </summary>
		public JStSymFileWriterV3(Stream input)
		{
			int err;
			err = Open(input, (int)GeoObjTypes.Sym);
		}

		// JStFileWriterV3 メンバー

		public override int WriteRecord(JStGeoObject rec)
		{
      if (rec.ObjType != (byte)GeoObjTypes.Sym)
        return -1;
			return(base.WriteRecord(rec));
		}

		public override JStGeoObject CreateGeoObject()
		{
			return(new JStSymbolObject());
		}
	}
}
