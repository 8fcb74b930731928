/*
 * Holds a filled triangle or quadrilateral as four corner points read from group codes 10 to 13,
 * 20 to 23 and 30 to 33. Read maps the last digit of each code to a corner slot, swapping the
 * third and fourth corners, and does so only after the base class has declined the record.
 */
namespace AlnoRex.DataConvert.DXF
{
    // 参照：http://www.autodesk.co.jp/dxf-w2k/dxf_format.htm
    //------------------------------------------------------
    /// <summary>三角形／四角形の塗りつぶしオブジェクト</summary>
    /// <remarks>塗りつぶしを正しく表示できないソフトあり</remarks>
    public class DxfSolid : DxfEntity
    {
        /// <summary>
        /// A fixed array of four value-type points; Copy writes each element into this array
        /// instead of sharing the source's array.
        /// </summary>
        private DxfPointF[] m_points = new DxfPointF[4];

        public DxfSolid()
        {
            Clear();
        }
        public override void Clear()
        {
            base.Clear();
            m_entityType = DxfEntityTypes.Solid;
        }
        public override void Copy(DxfEntity src)
        {
            base.Copy(src);
            if (src is DxfSolid) {
                DxfSolid solid = (DxfSolid)src;
                for (int i = 0; i < m_points.Length; i++)
                    m_points[i] = solid.m_points[i];
            }
        }
        public override DxfEntity Clone()
        {
            DxfSolid sd = new DxfSolid();
            sd.Copy(this);
            return sd;
        }
        public override bool Read(DxfRecord record)
        {
            if (base.Read(record))
                return true;
            int n;
            switch (record.Code) {
            case 10: case 11: case 12: case 13:
                n = record.Code - 10;
                // Codes ending in 2 and 3 trade places. Code 12 first gives n = 2 but stores into
                // slot 3, and code 13 stores into slot 2, so the slots hold the file's corners in
                // the order 1, 2, 4, 3.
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
                if (record.Code == 32) n = 3;
                else if (record.Code == 33) n = 2;
                m_points[n].Z = record.DoubleValue;
                return true;
            case 14: case 15: case 16: case 17: case 18: case 19:
                break;
            }
            return false;
        }
    }
}
