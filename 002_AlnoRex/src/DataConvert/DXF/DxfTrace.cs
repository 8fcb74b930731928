/*
 * Holds a wide line drawn as a four-corner outline, with the corners read from group codes 10 to
 * 13, 20 to 23 and 30 to 33 once the base class has declined a record. Reading and copying follow
 * the same scheme as the solid entity.
 */
namespace AlnoRex.DataConvert.DXF
{
    // 参照：http://www.autodesk.co.jp/dxf-w2k/dxf_format.htm
    //       http://www.autofapc.co.jp/manual/dxf/main.htm
    //------------------------------------------------------
    /// <summary>幅を持った線画オブジェクト</summary>
    /// <remarks>幅を正しく表示できないソフトあり</remarks>
    public class DxfTrace : DxfEntity
    {
        /// <summary>
        /// Four corner slots fixed at construction; each value-type element starts at zero, and
        /// Copy copies the points one by one.
        /// </summary>
        private DxfPointF[] m_points = new DxfPointF[4];

        public DxfTrace()
        {
            Clear();
        }
        public override void Clear()
        {
            base.Clear();
            m_entityType = DxfEntityTypes.Trace;
        }
        public override void Copy(DxfEntity src)
        {
            base.Copy(src);
            if (src is DxfTrace) {
                DxfTrace trace = (DxfTrace)src;
                for (int i = 0; i < m_points.Length; i++)
                    m_points[i] = trace.m_points[i];
            }
        }
        public override DxfEntity Clone()
        {
            DxfTrace tr = new DxfTrace();
            tr.Copy(this);
            return tr;
        }
        public override bool Read(DxfRecord record)
        {
            if (base.Read(record))
                return true;
            int n;
            switch (record.Code) {
            case 10: case 11: case 12: case 13:
                n = record.Code - 10;
                if (record.Code == 12) n = 3;
                else if (record.Code == 13) n = 2;
                m_points[n].X = record.DoubleValue;
                return true;
            case 20: case 21: case 22: case 23:
                n = record.Code - 20;
                if (record.Code == 22) n = 3;
                else if (record.Code == 23) n = 2;
                m_points[n].Y = record.DoubleValue;
                return true;
            case 30: case 31: case 32: case 33:
                n = record.Code - 30;
                // The index is the last digit of the code, except that 2 and 3 trade places: a
                // code 32 record writes the Z of slot 3, and code 33 writes slot 2.
                if (record.Code == 32) n = 3;
                else if (record.Code == 33) n = 2;
                m_points[n].Z = record.DoubleValue;
                return true;
            // Codes 14 to 19 fall to break and return false, just like a code that this switch
            // does not list.
            case 14: case 15: case 16: case 17: case 18: case 19:
                break;
            }
            return false;
        }
    }
}
