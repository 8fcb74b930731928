/*
 * Models a DXF arc as the circle data the base class reads plus a start and an end angle in
 * degrees, and turns those angles into endpoint coordinates on the circle. Read gives each record
 * to the base class first and takes group codes 50 and 51 only when the base has not claimed the
 * record.
 */
using System;

namespace AlnoRex.DataConvert.DXF
{
    // 参照：http://www.autodesk.co.jp/dxf-w2k/dxf_format.htm
    //       http://www.autofapc.co.jp/manual/dxf/main.htm
    //------------------------------------------------------
    /// <summary>円弧オブジェクト</summary>
    public class DxfArc : DxfCircle
    {
        /// <summary>
        /// Start angle in degrees from group code 50; m_ea below takes the end angle from code 51.
        /// </summary>
        private double m_sa;
        private double m_ea;

        public DxfArc()
        {
            Clear();
        }
        public override void Clear()
        {
            base.Clear();
            m_entityType = DxfEntityTypes.Arc;
            m_sa = m_ea = 0;
        }
        public override void Copy(DxfEntity src)
        {
            base.Copy(src);
            // A source of another type still gets its base fields copied, but the angles keep
            // their current values.
            if (src is DxfArc) {
                DxfArc arc = (DxfArc)src;
                m_sa = arc.m_sa;
                m_ea = arc.m_ea;
            }
        }
        public override DxfEntity Clone()
        {
            DxfArc cc = new DxfArc();
            cc.Copy(this);
            return cc;
        }
        public override bool Read(DxfRecord record)
        {
            if (base.Read(record))
                return true;
            switch (record.Code) {
            case 50: m_sa = record.DoubleValue; return true;
            case 51: m_ea = record.DoubleValue; return true;
            }
            return false;
        }
		/// <summary>始点を取り出す</summary>
		public DxfPointF GetStartPoint()
		{
			// Degrees become radians before Cos and Sin; with centre (1, 1), radius 2 and a start
			// angle of 90, x comes out at about 1 and y at 3, and Z is taken from the centre
			// unchanged.
			double x = m_cp.X + m_radius * Math.Cos(m_sa / 180 * Math.PI);
			double y = m_cp.Y + m_radius * Math.Sin(m_sa / 180 * Math.PI);
            return new DxfPointF(x, y, m_cp.Z);
		}
		/// <summary>終点を取り出す</summary>
		public DxfPointF GetEndPoint()
		{
			double x = m_cp.X + m_radius * Math.Cos(m_ea / 180 * Math.PI);
			double y = m_cp.Y + m_radius * Math.Sin(m_ea / 180 * Math.PI);
            return new DxfPointF(x, y, m_cp.Z);
		}
    }
}
