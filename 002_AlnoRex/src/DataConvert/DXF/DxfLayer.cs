/*
 * Holds a layer table entry, whose name from group code 2 is kept in the inherited layer field,
 * and a separate font record that reads a font name and a flag. The layer chains its Read through
 * the base class like the entities do, while the font class stands alone and handles only codes 2
 * and 70.
 */
namespace AlnoRex.DataConvert.DXF
{
    // 参照：http://www.autodesk.co.jp/dxf-w2k/dxf_format.htm
    //------------------------------------------------------
    /// <summary>レイヤオブジェクト</summary>
    public class DxfLayer : DxfEntity
    {
        /// <summary>
        /// Unlike the other entities here, the constructor does not call Clear, so the layer name 0
        /// and color 7 apply only after Clear is called.
        /// </summary>
        public DxfLayer()
        {
        }
        public override void Clear()
        {
            base.Clear();
            m_entityType = DxfEntityTypes.Layer;
            m_layer = "0";
            m_color = 7;
        }
        public override void Copy(DxfEntity src)
        {
            base.Copy(src);
        }
        public override DxfEntity Clone()
        {
            DxfLayer cc = new DxfLayer();
            cc.Copy(this);
            return cc;
        }
        public override bool Read(DxfRecord record)
        {
            if (base.Read(record))
                return true;
            switch (record.Code) {
            case 2: m_layer = record.Value; return true;
            }
            return false;
        }
    }

    /// <summary>フォントオブジェクト</summary>
    public class DxfFont
    {
        private string m_fontName = "";
        private bool m_isVirticalFont = false;

        public DxfFont()
        {
        }
        public void Clear()
        {
            m_fontName = "";
            m_isVirticalFont = false;
        }
        public void Copy(DxfFont src)
        {
            m_fontName = src.m_fontName;
            m_isVirticalFont = src.m_isVirticalFont;
        }
        public DxfFont Clone()
        {
            DxfFont cll = new DxfFont();
            cll.Copy(this);
            return cll;
        }
        public bool Read(DxfRecord record)
        {
            switch (record.Code) {
            case 2: m_fontName = record.Value; return true;
            case 70: 
                int flg = record.IntValue;
                // Only 64 and 68 change m_isVirticalFont; any other value leaves it as it was, yet
                // the record is still reported as handled.
                if (flg == 64) m_isVirticalFont = false;
                else if (flg == 68) m_isVirticalFont = true;
                return true;
            }
            return false;
        }
    }
}
