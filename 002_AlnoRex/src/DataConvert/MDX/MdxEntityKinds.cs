/*
 * Defines three binary record kinds built on MdxEntity: polylines (which polygons reuse
 * unchanged), symbol points and text annotations. Each Read and Write handles the shared base part
 * first through ReadBase or WriteBase, stops with that result if it is negative, and otherwise
 * returns it after handling its own fields. Coordinates are held as doubles in memory but stored
 * as 32-bit integers, so writing truncates any fractional part. RecordSize adds each kind's
 * payload to the base size, and Bounds gives a box as [minX, minY, maxX, maxY]. Angles are kept as
 * direction vectors scaled by 10000 and reported in degrees within [0, 360).
 */
using System;
using System.Text;
using System.IO;

namespace AlnoRex.DataConvert.MDX
{
    //点（瓦片）
    public class MdxPolyline : MdxEntity
    {
        private int m_pointCount;
        /// <summary>
        /// Interleaved x,y pairs: point i is at [2*i] and [2*i+1], so the array length is twice
        /// m_pointCount.
        /// </summary>
        private double[] m_points;
        /// <summary>
        /// One height per point, stored as the third integer of each point's triple on disk.
        /// </summary>
        private double[] m_heights;//第三维数据

        public MdxPolyline()
        {
            Clear();
        }

        public override int RecordSize
        {
            // Payload is a 4-byte count plus three 4-byte integers (x, y, height) per point; for
            // example 5 points give base + 4 + 60 bytes.
            get { return GetBaseRecordSize() + 4 + m_pointCount * 4 * 3; }
        }
        public override double[] Bounds
        {
            get
            {
                // With no points the box is null; otherwise it starts at the first point and
                // widens with each later one, so (3,7),(1,9) give {1, 7, 3, 9}.
                if (m_points != null && m_pointCount > 0)
                {
                    double[] b = new double[4]{ m_points[0], m_points[1], m_points[0], m_points[1]};
                    for ( int i = 1; i < m_pointCount; i ++ )
                    {
                        b[0] = Math.Min(b[0], m_points[2 * i]);
                        b[1] = Math.Min(b[1], m_points[2 * i + 1]);
                        b[2] = Math.Max(b[2], m_points[2 * i]);
                        b[3] = Math.Max(b[3], m_points[2 * i + 1]);
                    }
                    return b;
                }
                else
                    return null;
            }
        }

        public override void Clear()
        {
            ClearBase();
            m_pointCount = 0;
            m_points = null;
        }

        public int PointCount
        {
            get { return m_pointCount; }
        }
        public double[] Points
        {
            get { return m_points; }
        }
        /// <summary>
        /// Copies the first pointCount x,y pairs, so points must hold at least pointCount * 2
        /// values or Array.Copy throws; heights start at zero, and the result is always 0.
        /// </summary>
        public int SetPoints(int pointCount, double[] points)
        {
            m_pointCount = pointCount;
            m_points = new double[pointCount * 2];
            Array.Copy(points, 0, m_points, 0, pointCount * 2);
            //初始化高度为0
            m_heights = new double[pointCount];
            for (int i = 0; i < m_heights.Length;i++ )
            {
                m_heights[i] = 0;
            }
            return 0;
        }

        public override int Read(int offset, System.IO.BinaryReader br)
        {
            int ret = ReadBase(offset, br);
            if (ret < 0)
                return ret;
            m_pointCount = br.ReadInt32();
            m_points = null;
            m_heights = null;
            if (m_pointCount > 0)
            {
                // Rejects a count before allocating: above int.MaxValue / 12 the byte size would
                // overflow, and on a seekable stream each point needs 12 remaining bytes; for
                // example 9 points with 100 bytes left fail because 100 / 12 is 8.
                if (m_pointCount > int.MaxValue / 12 ||
                    (br.BaseStream.CanSeek && m_pointCount > (br.BaseStream.Length - br.BaseStream.Position) / 12))
                    throw new EndOfStreamException();
                m_points = new double[m_pointCount * 2];
                m_heights = new double[m_pointCount];
                for (int i = 0; i < m_pointCount; i++)
                {
                    // Stored integers are widened to double, so values read back are always whole
                    // numbers.
                    m_points[2 * i] = br.ReadInt32();
                    m_points[2 * i + 1] = br.ReadInt32();
                    m_heights[i] = br.ReadInt32();
                }
            }
            return ret;
        }

        public override int Write(System.IO.BinaryWriter bw)
        {
            int ret = WriteBase(bw);
            if (ret < 0)
                return ret;
            bw.Write(m_pointCount);
            if (m_pointCount > 0 && m_points != null)
            {
                for (int i = 0; i < m_pointCount; i++)
                {
                    // The int cast truncates toward zero, so 12.7 is written as 12 and -12.7 as
                    // -12.
                    bw.Write((int)m_points[2 * i]);
                    bw.Write((int)m_points[2 * i + 1]);
                    bw.Write((int)m_heights[i]);
                }

            }
            return ret;
        }
    }
    //地物
    public class MdxPolygon : MdxPolyline
    {
        /// <summary>
        /// Adds nothing to MdxPolyline, so a polygon has the same fields, size and binary layout as
        /// a polyline.
        /// </summary>
        public MdxPolygon()
        {
        }
    }
    //地物点（符号点）
    public class MdxSymbol : MdxEntity
    {
        private double m_x;
        private double m_y;
        private double m_z;
        private double m_dx;
        private double m_dy;

        public MdxSymbol()
        {
            Clear();
        }

        public override int RecordSize
        {
            // Five 4-byte integers: x, y, z and the two direction components.
            get { return GetBaseRecordSize() + 20; }
        }

        public override double[] Bounds
        {
            // A single point gives a zero-area box at that point.
            get { return new double[4] { m_x, m_y, m_x, m_y }; }
        }

        public override void Clear()
        {
            ClearBase();
            // A zeroed direction vector reads back as Angle 0, since Atan2(0, 0) is 0.
            m_x = m_y = m_z = m_dx = m_dy = 0;
        }

        public double X
        {
            get { return m_x; }
            set { m_x = value; }
        }
        public double Y
        {
            get { return m_y; }
            set { m_y = value; }
        }
        public double Z
        {
            get { return m_z; }
            set { m_z = value; }
        }
        public double Angle
        {
            get
            {
                // Atan2 gives (-180, 180], and negative results are shifted up by 360; for example
                // dx 0 and dy -10000 give -90, reported as 270.
                double a = Math.Atan2(m_dy, m_dx) * 180 / Math.PI;
                return a < 0 ? 360 + a : a;
            }
            set
            {
                double a = value * Math.PI / 180;
                // The length-10000 vector keeps the direction usable after Write truncates it to
                // integers; for example 30 degrees gives (8660.25, 5000), written as (8660, 5000).
                m_dx = 10000 * Math.Cos(a);
                m_dy = 10000 * Math.Sin(a);
            }
        }

        public override int Read(int offset, System.IO.BinaryReader br)
        {
            int ret = ReadBase(offset, br);
            if (ret < 0)
                return ret;
            m_x = br.ReadInt32();
            m_y = br.ReadInt32();
            m_z = br.ReadInt32();
            m_dx = br.ReadInt32();
            m_dy = br.ReadInt32();
            return ret;
        }

        public override int Write(System.IO.BinaryWriter bw)
        {
            int ret = WriteBase(bw);
            if (ret < 0)
                return ret;
            bw.Write((int)m_x);
            bw.Write((int)m_y);
            bw.Write((int)m_z);
            bw.Write((int)m_dx);
            bw.Write((int)m_dy);
            return ret;
        }
    }
    //标注
    public class MdxText : MdxEntity
    {
        /// <summary>
        /// The m_s fields back the Sym properties and the m_t fields back X, Y and TextAngle; each
        /// has its own direction vector handled as in MdxSymbol.
        /// </summary>
        private double m_sx, m_sy, m_sz, m_sdx, m_sdy;
        private double m_tx, m_ty, m_tdx, m_tdy;
        /// <summary>
        /// These defaults, 3 and 1, are also what Clear restores.
        /// </summary>
        private short m_showState = 3;
        private short m_basePos = 1;
        private short m_fontDir = 0;

        private string m_text = "";
        private short m_layInfoCount = 0;
        private short[] m_layInfos = null;
        private short m_pointCount = 0;
        /// <summary>
        /// Four values per point, read and written as plain integers with no further structure
        /// applied here.
        /// </summary>
        private double[] m_points = null;

        public MdxText()
        {
            Clear();
        }

        public override int RecordSize
        {
            // Payload: 2 show state, 20 for five symbol integers, 16 for four text integers, 2
            // base position, 2 font direction, 160 fixed text, then a 2-byte count with 4 bytes
            // per layer pair and a 2-byte count with 16 bytes per point; 1 pair and 2 points give
            // base + 242.
            get { return GetBaseRecordSize() + 2 + 20 + 16 + 2 + 2 + 160 + 2 + m_layInfoCount * 2 * 2 + 2 + m_pointCount * 4 * 4; }
        }
        public override double[] Bounds
        {
            get
            {
                // The box spans the symbol position and the text position, so it is degenerate
                // when both coincide.
                return new double[4] { Math.Min(m_sx, m_tx), Math.Min(m_sy, m_ty), Math.Max(m_sx, m_tx), Math.Max(m_sy, m_ty) };
            }
        }

        public override void Clear()
        {
            ClearBase();
            m_showState = 3;
            m_sx = m_sy = m_sz = m_sdx = m_sdy = 0;
            m_tx = m_ty = m_tdx = m_tdy = 0;
            m_basePos = 1;
            m_fontDir = 0;
            m_text = "";
            m_layInfoCount = 0;
            m_layInfos = null;
            m_pointCount = 0;
            m_points = null;
        }

        public double X
        {
            get { return m_tx; }
            set { m_tx = value; }
        }
        public double Y
        {
            get { return m_ty; }
            set { m_ty = value; }
        }
        public double TextAngle
        {
            get
            {
                double a = Math.Atan2(m_tdy, m_tdx) * 180 / Math.PI;
                return a < 0 ? 360 + a : a;
            }
            set
            {
                double a = value * Math.PI / 180;
                m_tdx = 10000 * Math.Cos(a);
                m_tdy = 10000 * Math.Sin(a);
            }
        }
        public string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }
        public byte TextBasePos
        {
            get { return (byte)m_basePos; }
            set { m_basePos = value; }
        }
        public byte TextFontDir
        {
            // Any nonzero value is stored as 1, so the direction is always 0 or 1.
            get { return m_fontDir == 0 ? (byte)0 : (byte)1; }
            set { m_fontDir = (short)(value == 0 ? 0 : 1); }
        }
        public double SymX
        {
            get { return m_sx; }
            set { m_sx = value; }
        }
        public double SymY
        {
            get { return m_sy; }
            set { m_sy = value; }
        }
        public double SymZ
        {
            get { return m_sz; }
            set { m_sz = value; }
        }
        public double SymAngle
        {
            get
            {
                double a = Math.Atan2(m_sdy, m_sdx) * 180 / Math.PI;
                return a < 0 ? 360 + a : a;
            }
            set
            {
                double a = value * Math.PI / 180;
                m_sdx = 10000 * Math.Cos(a);
                m_sdy = 10000 * Math.Sin(a);
            }
        }
        public int PointCount
        {
            get { return m_pointCount; }
        }
        public double[] Points
        {
            get { return m_points; }
        }

        public override int Read(int offset, System.IO.BinaryReader br)
        {
            int ret = ReadBase(offset, br);
            if (ret < 0)
                return ret;
            // Field order must match Write exactly, because the record has no tags and each value
            // is found only by its position.
            m_showState = br.ReadInt16();
            m_sx = br.ReadInt32();
            m_sy = br.ReadInt32();
            m_sz = br.ReadInt32();
            m_sdx = br.ReadInt32();
            m_sdy = br.ReadInt32();
            m_tx = br.ReadInt32();
            m_ty = br.ReadInt32();
            m_tdx = br.ReadInt32();
            m_tdy = br.ReadInt32();

            m_basePos = br.ReadInt16();
            m_fontDir = br.ReadInt16();
            // The text always occupies 160 bytes; it is decoded with Encoder and trailing NUL
            // padding is stripped.
            m_text = Encoder.GetString(br.ReadBytes(160)).TrimEnd('\0');
            m_layInfoCount = br.ReadInt16();
            m_layInfos = null;
            if (m_layInfoCount > 0)
            {
                // Each counted layer entry is a pair of shorts, so the array holds twice the
                // count.
                m_layInfos = new short[m_layInfoCount * 2];
                for (int i = 0; i < m_layInfos.Length; i++)
                    m_layInfos[i] = br.ReadInt16();
            }

            m_pointCount = br.ReadInt16();
            m_points = null;
            if (m_pointCount > 0)
            {
                // Each point has four integers, so the array holds four values per counted point.
                m_points = new double[m_pointCount * 4];
                for (int i = 0; i < m_points.Length; i++)
                    m_points[i] = br.ReadInt32();
            }

            return ret;
        }
        public override int Write(System.IO.BinaryWriter bw)
        {
            int ret = WriteBase(bw);
            if (ret < 0)
                return ret;
            bw.Write((short)m_showState);
            bw.Write((int)m_sx);
            bw.Write((int)m_sy);
            bw.Write((int)m_sz);
            bw.Write((int)m_sdx);
            bw.Write((int)m_sdy);
            bw.Write((int)m_tx);
            bw.Write((int)m_ty);
            bw.Write((int)m_tdx);
            bw.Write((int)m_tdy);

            bw.Write(m_basePos);
            bw.Write(m_fontDir);
            byte[] encodedText = Encoder.GetBytes(m_text);
            // Pads the encoded text with zeros or cuts it to exactly 160 bytes; for example 10
            // encoded bytes are followed by 150 zeros, which Read trims again.
            byte[] textBytes = new byte[160];
            Array.Copy(encodedText, textBytes, Math.Min(encodedText.Length, textBytes.Length));
            bw.Write(textBytes);
            bw.Write(m_layInfoCount);
            if (m_layInfoCount > 0 && m_layInfos != null)
            {
                for (int i = 0; i < m_layInfoCount * 2; i++)
                    bw.Write(m_layInfos[i]);
            }
            bw.Write(m_pointCount);
            if (m_pointCount > 0 && m_points != null)
            {
                for (int i = 0; i < m_pointCount * 4; i++)
                    bw.Write((int)m_points[i]);
            }
            return ret;
        }
    }
}
