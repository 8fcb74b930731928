/*
 * Writes connector records through the base V3 writer, which the constructor opens on the stream
 * with the argument 2. Any record whose type is not the connector type returns -1 without reaching
 * the base writer.
 */
namespace AlnoRex.DataConvert.ZaldaVio
{
    public class JStCntFileWriterV3 : JStBaseFileWriterV3
    {
        public JStCntFileWriterV3(System.IO.Stream input)
            : base()
        {
            int result = Open(input, 2);
        }

        public override int WriteRecord(JStGeoObject rec)
        {
            return (rec.ObjType == (byte)(GeoObjTypes.Cnt)) ? base.WriteRecord(rec) : -1;
        }
        public override JStGeoObject CreateGeoObject()
        {
            return new JStConnectorObject();
        }
    }
}
