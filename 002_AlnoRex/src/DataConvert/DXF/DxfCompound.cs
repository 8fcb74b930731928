/*
 * Holds a DXF block reference: the name of the block it places, an insertion point, per-axis
 * scale, a rotation angle and a rows-by-columns repeat grid. Clear sets the defaults of a single
 * instance at scale 1 with no rotation and zero spacing. Read fills the fields from group codes
 * only after the base class has declined each record. Copy copies every field by value.
 */
namespace AlnoRex.DataConvert.DXF
{
    // 参照：http://www.autodesk.co.jp/dxf-w2k/dxf_format.htm
    //------------------------------------------------------
    /// <summary>複合オブジェクト</summary>
    public class DxfCompound : DxfEntity
    {
        private string m_block;
        private DxfPointF m_insertPoint;
        /// <summary>
        /// Scale factors along X, Y and Z come from codes 41 to 43. They start at 1, so a reference
        /// without these codes keeps the block's size.
        /// </summary>
        private DxfPointF m_measure;
        private double m_angle;
        /// <summary>
        /// Grid counts start at 1 and spans at 0, so an insert without codes 70, 71, 44 or 45
        /// places the block exactly once.
        /// </summary>
        private int m_rowCount;
        private int m_colCount;
        private double m_rowSpan;
        private double m_colSpan;

        public DxfCompound()
        {
            Clear();
        }
        public override void Clear()
        {
            base.Clear();
            m_entityType = DxfEntityTypes.Compound;
            m_block = "";
            m_measure.X = m_measure.Y = m_measure.Z = 1;
            m_angle = 0;
            m_rowCount = m_colCount = 1;
            m_rowSpan = m_colSpan = 0;
        }
        public override void Copy(DxfEntity src)
        {
            base.Copy(src);
            if (src is DxfCompound) {
                DxfCompound compound = (DxfCompound)src;
                m_block = compound.m_block;
                m_insertPoint = compound.m_insertPoint;
                m_measure = compound.m_measure;
                m_angle = compound.m_angle;
                m_rowCount = compound.m_rowCount;
                m_colCount = compound.m_colCount;
                m_rowSpan = compound.m_rowSpan;
                m_colSpan = compound.m_colSpan;
            }
        }
        public override DxfEntity Clone()
        {
            DxfCompound cm = new DxfCompound();
            cm.Copy(this);
            return cm;
        }
        public override bool Read(DxfRecord record)
        {
            if (base.Read(record))
                return true;
            switch (record.Code) {
            case 2: m_block = record.Value; return true;
            case 10: m_insertPoint.X = record.DoubleValue; return true;
            case 20: m_insertPoint.Y = record.DoubleValue; return true;
            case 30: m_insertPoint.Z = record.DoubleValue; return true;
            case 41: m_measure.X = record.DoubleValue; return true;
            case 42: m_measure.Y = record.DoubleValue; return true;
            case 43: m_measure.Z = record.DoubleValue; return true;
            case 44: m_colSpan = record.DoubleValue; return true;
            case 45: m_rowSpan = record.DoubleValue; return true;
            // Codes 46 to 49 reach break and so return false, the same result as an unrecognised
            // code; their values are not stored.
            case 46: break;
            case 47: break;
            case 48: break;
            case 49: break;
            case 50: m_angle = record.DoubleValue; return true;
            case 70: m_colCount = record.IntValue; return true;
            case 71: m_rowCount = record.IntValue; return true;
            }
            return false;
        }
    }
}
