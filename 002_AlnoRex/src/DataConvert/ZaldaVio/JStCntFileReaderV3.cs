/*
 * Reads connector records through the base V3 reader, which the constructor opens on the stream
 * with the argument 2. Records of any other type are refused with -1, and each new record object
 * is a JStConnectorObject.
 */
namespace AlnoRex.DataConvert.ZaldaVio
{
	public class JStCntFileReaderV3 : JStBaseFileReaderV3
	{
        public JStCntFileReaderV3(System.IO.Stream input)
            :base()
        {
            int result = Open(input, 2);
        }

        public override int ReadRecord(JStGeoObject rec)
        {
            return  (rec.ObjType == (byte)GeoObjTypes.Cnt) ? base.ReadRecord(rec) : -1;
        }

        public override JStGeoObject CreateGeoObject()
        {
            return new JStConnectorObject();
        }
	}
}
