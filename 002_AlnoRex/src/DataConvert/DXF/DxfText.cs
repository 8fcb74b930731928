/*
 * Holds DXF text entities and, in a subclass, attribute entities that add a tag. Each level's Read
 * first passes the record to its base class and handles only the codes the base declined, so an
 * attribute record goes through the entity base, then the text fields, then the tag. Clear
 * likewise runs the base first and then overwrites the entity type, which is why an attribute ends
 * up typed as Attribute rather than Text.
 */
using System;

namespace AlnoRex.DataConvert.DXF
{
    //------------------------------------------------------
    // DXF参照：http://www.autodesk.co.jp/dxf-w2k/dxf_format.htm
    //          http://www.autofapc.co.jp/manual/dxf/main.htm
    //------------------------------------------------------
    /// <summary>文字列オブジェクト</summary>
    public class DxfText : DxfEntity
    {
        private string m_text = "";
        private string m_style = "";
        private double m_height = 0;
        private double m_angle = 0;
        /// <summary>
        /// Horizontal and vertical alignment values come from group codes 72 and 73, and both are 0
        /// after Clear.
        /// </summary>
        private int m_adjustH = 0;
        private int m_adjustV = 0;
        /// <summary>
        /// Insertion point from codes 10, 20 and 30; m_adjustPoint below takes codes 11, 21 and 31
        /// as the alignment point.
        /// </summary>
        private DxfPointF m_insertPoint;
        private DxfPointF m_adjustPoint;

        public DxfText()
        {
            Clear();
        }
        public override void Clear()
        {
            base.Clear();
            m_entityType = DxfEntityTypes.Text;
            m_text = "";
            // The text style name defaults to STANDARD until a code 7 record replaces it.
            m_style = "STANDARD";
            m_height = 0;
            m_angle = 0;
            m_adjustH = m_adjustV = 0;
        }
        public override void Copy(DxfEntity src)
        {
            base.Copy(src);
            if (src is DxfText) {
                DxfText text = (DxfText)src;
                m_text = text.m_text;
                m_style = text.m_style;
                m_height = text.m_height;
                m_angle = text.m_angle;
                m_adjustH = text.m_adjustH;
                m_adjustV = text.m_adjustV;
                m_insertPoint = text.m_insertPoint;
                m_adjustPoint = text.m_adjustPoint;
            }
        }
        public override DxfEntity Clone()
        {
            DxfText tx = new DxfText();
            tx.Copy(this);
            return tx;
        }
        public override bool Read(DxfRecord record)
        {
            if (base.Read(record))
                return true;
            switch (record.Code) {
            case 1: m_text = record.Value; return true;
            case 7: m_style = record.Value; return true;
            case 10: m_insertPoint.X = record.DoubleValue; return true;
            case 20: m_insertPoint.Y = record.DoubleValue; return true;
            case 30: m_insertPoint.Z = record.DoubleValue; return true;
            case 11: m_adjustPoint.X = record.DoubleValue; return true;
            case 21: m_adjustPoint.Y = record.DoubleValue; return true;
            case 31: m_adjustPoint.Z = record.DoubleValue; return true;
            case 40: m_height = record.DoubleValue; return true;
            case 50: m_angle = record.DoubleValue; return true;
            case 72: m_adjustH = record.IntValue; return true;
            case 73: m_adjustV = record.IntValue; return true;
            }
            return false;
        }
    }

    //------------------------------------------------------
    /// <summary>属性値オブジェクト</summary>
    public class DxfAttribute : DxfText
    {
        private string m_tag;

        public DxfAttribute()
        {
            // The DxfText constructor has already called Clear, which dispatched to this override,
            // so Clear runs twice during construction and ends in the same state.
            Clear();
        }
        public override void Clear()
        {
            base.Clear();
            m_entityType = DxfEntityTypes.Attribute;
            m_tag = "";
        }
        public override void Copy(DxfEntity src)
        {
            base.Copy(src);
            if (src is DxfAttribute) {
                DxfAttribute att = (DxfAttribute)src;
                m_tag = att.m_tag;
            }
        }
        public override DxfEntity Clone()
        {
            DxfAttribute at = new DxfAttribute();
            at.Copy(this);
            return at;
        }
        public override bool Read(DxfRecord record)
        {
            // Codes 1, 7, 10 and the other text codes are taken by DxfText.Read first, so only
            // code 2 reaches this switch, unless the entity base claims it.
            if (base.Read(record))
                return true;
            switch (record.Code) {
            case 2: m_tag = record.Value; return true;
            }
            return false;
        }
    }
}
