/*
 * Holds a DXF block: a name, an insertion point and a list of child entities. Read fills only the
 * name and the point, after the base class has had the first chance at each record, while Copy and
 * Clone produce a deep copy whose children are clones.
 */
using System.Collections;

namespace AlnoRex.DataConvert.DXF
{
    // 参照：http://www.autodesk.co.jp/dxf-w2k/dxf_format.htm
    //------------------------------------------------------
    /// <summary>ブロックオブジェクト</summary>
    /// <remarks>オブジェクトを纏めた図形</remarks>
    public class DxfBlock : DxfEntity
    {
        private string m_name;
        private DxfPointF m_insertPoint;
        /// <summary>
        /// Owned children; each Copy replaces the contents with clones, so two blocks never share
        /// child objects.
        /// </summary>
        private ArrayList m_entities = new ArrayList();

        public DxfBlock()
        {
            Clear();
        }
        public override void Clear()
        {
            base.Clear();
            // Set after base.Clear so that the base's reset does not overwrite this default layer.
            m_layer = "BYLAYER";
            m_entityType = DxfEntityTypes.Block;
            m_name = "";
            m_entities.Clear();
        }
        public override void Copy(DxfEntity src)
        {
            base.Copy(src);
            if (src is DxfBlock) {
                DxfBlock block = (DxfBlock)src;
                m_name = block.m_name;
                m_insertPoint = block.m_insertPoint;
                // Emptied first so that copying onto a block that already had children does not
                // append to them.
                m_entities.Clear();
                foreach (DxfEntity b in block.m_entities)
                    m_entities.Add(b.Clone());
            }
        }
        public override DxfEntity Clone()
        {
            DxfBlock db = new DxfBlock();
            db.Copy(this);
            return db;
        }
        public override bool Read(DxfRecord record)
        {
            if (base.Read(record))
                return true;
            switch (record.Code) {
            case 2: m_name = record.Value; return true;
            case 10: m_insertPoint.X = record.DoubleValue; return true;
            case 20: m_insertPoint.Y = record.DoubleValue; return true;
            case 30: m_insertPoint.Z = record.DoubleValue; return true;
            }
            return false;
        }
    }
}
