/*
 * Represents one point feature with X/Y, optional absolute and relative heights and a theme
 * number, and moves it to and from the binary record format of the base geo object. Read and Write
 * walk the same field order after the shared base data and before the extension data, and
 * GetRecordSize totals that same layout. The hit tests treat the object as a point: its bounds
 * collapse to one point and it never reports crossing an area.
 */
using System;

namespace AlnoRex.DataConvert.ZaldaVio
{
    public class JStConnectorObject : JStGeoObject
    {
        /// <summary>
        /// Coordinates are doubles in memory but go to the file as Int32, so Write drops any
        /// fractional part and Read only ever yields whole numbers.
        /// </summary>
        protected double m_x;
        protected double m_y;
        /// <summary>
        /// The height fields are read, written and sized according to m_existFlags, which is why
        /// each of those calls takes the flags.
        /// </summary>
        protected JStObjHeightField m_height;
        protected JStObjRelHeightField m_relHeight;
        protected int m_themeID;

        public JStConnectorObject()
        {
            m_height = new JStObjHeightField();
            m_relHeight = new JStObjRelHeightField();
            Clear();
        }

        public override void Clear()
        {
            ClearBaseData();
            m_x = m_y = 0.0;
            m_height.Clear();
            m_relHeight.Clear();
            m_themeID = 0;
        }

        public override int GetRecordSize()
        {
            // Adds 4 bytes each for X and Y because Write stores them as int, not double. The
            // height fields add their flag-dependent sizes, and Marshal.SizeOf gives 4 for the int
            // theme id.
            int size = GetBaseRecordSize();
            size += sizeof(int);/// x
            size += sizeof(int);/// y
            size += m_height.GetSize(m_existFlags);
            size += m_relHeight.GetSize(m_existFlags);
            size += System.Runtime.InteropServices.Marshal.SizeOf(m_themeID);

            return size;
        }

        public override JStGeoObject Clone()
        {
            JStConnectorObject c = new JStConnectorObject();
            return Clone((JStGeoObject)c);
        }

        /// <summary>
        /// The target is cast to JStConnectorObject, so passing any other object type throws
        /// InvalidCastException.
        /// </summary>
        public override JStGeoObject Clone(JStGeoObject c){
            JStConnectorObject dst = (JStConnectorObject)c;
            CloneBaseData(dst);
            dst.m_x = m_x;
            dst.m_y = m_y;
            dst.m_height.Height = m_height.Height;
            dst.m_relHeight.RelHeight = m_relHeight.RelHeight;
            dst.m_themeID = m_themeID;
            return dst;
        }
        /// <summary>
        /// Only the position is taken, scaled by 1000; for example, X 12.345 becomes 12345. Heights
        /// and theme stay as they were.
        /// </summary>
        public override void FromGeoObject(GeoObject src) {
            m_x = src.X * 1000.0;
            m_y = src.Y * 1000.0;
        }
        /// <summary>
        /// rect is filled as minX, minY, maxX, maxY, all equal to the point, so it needs at least
        /// four elements.
        /// </summary>
        public override void GetBoundsRect(double[] rect)
        {
            rect[0] = rect[2] = m_x;
            rect[1] = rect[3] = m_y;
        }

        public override byte ObjType
        {
            get{return (byte)GeoObjTypes.Cnt;}
        }

        public double X
        {
            get{return m_x;}
            set{m_x = value;}
        }
        public double Y
        {
            get{return m_y;}
            set{m_y = value;}
        }
        /// <summary>
        /// 標高
        /// </summary>
        public double Height
        {
            get{return m_height.Height;}
            set{m_height.Height = value;}
        }

        /// <summary>
        /// 相対標高
        /// </summary>
        public double RelHeight
        {
            get{return m_relHeight.RelHeight;}
            set{m_relHeight.RelHeight = value;}
        }

        public int ThemeID
        {
            get{return m_themeID;}
            set{m_themeID = value;}
        }


        public override bool  HitTestInRect(Boundary boundary, double[] rect)
        {
            // Edges count as inside, so a point lying exactly on rect[0] or rect[2] still hits.
            if(m_x < rect[0] || rect[2] < m_x || m_y < rect[1] || rect[3] < m_y)
                return  false;
            return  true;
        }

        public override bool  HitTestInArea(Boundary boundary, int pointCount, double[] area)
        {
	        int r = LanvinexMath.IsPointInsideArea(m_x, m_y, pointCount, area);
	        // Return values 1 and 2 from the area test count as a hit; any other value is a miss.
	        return  (r == 1 || r == 2) ? true : false;
        }

        public override bool  HitTestIsCross(double band, int pointCount, double[] area, ref double cx, ref double cy)
        {
            return  false;
        }

        public override int  HitTestIsJoint(double band, double x, double y)
        {
	        // Uses a square window rather than a circle. With band 5, a point offset by (4, 4)
	        // matches even though it is about 5.66 away.
	        if(Math.Abs(m_x - x) <= band && Math.Abs(m_y - y) <= band)
		        return  1;
	        return  0;
        }

        public override double  DistanceFrom(double x, double y)
        {
	        // Returns the squared distance: an offset of (3, 4) gives 25, not 5, so any threshold
	        // compared with it must be squared too.
	        return  (x - m_x)*(x - m_x) + (y - m_y)*(y - m_y);
        }

        public override int Read(System.IO.BinaryReader r)
        {
            // A non-zero result from the base data stops reading before the connector fields,
            // which keep their previous values.
            int result = ReadBaseData(r);
            if (result != 0)
                return result;
            m_x = r.ReadInt32();
            m_y = r.ReadInt32();
            m_height.Read(r, m_existFlags);
            m_relHeight.Read(r, m_existFlags);
            m_themeID = r.ReadInt32();
            return  ReadExtendData(r);
        }

        public override int Write(System.IO.BinaryWriter w)
        {
            int result = WriteBaseData(w);
            if (result != 0)
                return result;
            // The cast truncates toward zero, so 12345.9 is stored as 12345 and -0.7 as 0.
            w.Write((int)m_x);
            w.Write((int)m_y);
            m_height.Write(w, m_existFlags);
            m_relHeight.Write(w, m_existFlags);
            w.Write(m_themeID);
            return WriteExtendData(w);
        }


    }
}
