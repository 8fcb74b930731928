/*
 * Holds a DXF point entity, a single position read from group codes 10, 20 and 30 once the base
 * class has declined the record.
 */
using System.Drawing;

namespace AlnoRex.DataConvert.DXF
{
    // 参照：http://www.autodesk.co.jp/dxf-w2k/dxf_format.htm
    //------------------------------------------------------
    /// <summary>点オブジェクト</summary>
    public class DxfPoint : DxfEntity
    {
        /// <summary>
        /// DxfPointF is a value type, so the position starts at zero and the assignment in Copy
        /// takes its own copy of the source point.
        /// </summary>
        private DxfPointF m_pos;

        public DxfPoint()
        {
            Clear();
        }
        public override void Clear()
        {
            base.Clear();
            m_entityType = DxfEntityTypes.Point;
        }
        public override void Copy(DxfEntity src)
        {
            base.Copy(src);
            // A source of another entity type copies only the base fields and leaves the position
            // unchanged.
            if (src is DxfPoint) {
                DxfPoint mu = (DxfPoint)src;
                m_pos = mu.m_pos;
            }
        }
        public override DxfEntity Clone()
        {
            DxfPoint mu = new DxfPoint();
            mu.Copy(this);
            return mu;
        }
        public override bool Read(DxfRecord record)
        {
            if (base.Read(record))
                return true;
            switch (record.Code) {
            case 10: m_pos.X = record.DoubleValue; return true;
            case 20: m_pos.Y = record.DoubleValue; return true;
            case 30: m_pos.Z = record.DoubleValue; return true;
            }
            return false;
        }
    }
}
