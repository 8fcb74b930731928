/*
 * Defines the record types of the same comma-separated map format, and how each one parses itself
 * from a StreamReader. Every Read consumes one leading line, plus one further line per point for
 * arcs or per arc reference for polygons. It returns 0 on success and -1 when the leading line is
 * absent or a line has the wrong number of fields. Arcs keep their vertices as a flat x,y array
 * with cached bounds. Polygons keep only signed arc IDs and rebuild their outline in GetPoints
 * from a table of arcs that have already been read.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;

namespace AlnoRex.DataConvert.DM
{
    /// <summary>
    /// Base for all entity kinds. Each subclass's Read fills Code and ID, and each subclass
    /// constructor sets EntityType once.
    /// </summary>
    public abstract class DmEntity
    {
        public String Code = "";
        public int ID = 0;
        public DM2500EntityTypes EntityType = DM2500EntityTypes.Unknown;

        public DmEntity()
        {
        }

        public virtual void Clear()
        {
            this.Code = "";
            this.ID = 0;
        }

        /// <summary>
        /// Bounds as {minX, minY, maxX, maxY}. Points and arcs return an array, but polygons and
        /// attributes return null, so callers must check.
        /// </summary>
        public abstract double[] Bounds { get; }

        /// <summary>
        /// Returns 0 on success or -1 on a format mismatch; a numeric field that fails to parse
        /// throws instead.
        /// </summary>
        public abstract int Read(StreamReader r);
    }

    public class DmPnt : DmEntity
    {
        public double X = 0.0;
        public double Y = 0.0;

        public DmPnt()
        {
            this.EntityType = DM2500EntityTypes.Pnt;
        }

        public override double[] Bounds
        {
            // A new array is built on every call, so changing it does not affect the point.
            get { return new double[] { X, Y, X, Y }; }
        }

        public override void Clear()
        {
            X = Y = 0.0;
            base.Clear();
        }

        /// <summary>
        /// Expects exactly four fields: code, ID, X, Y. Coordinates are parsed with the invariant
        /// culture, so the decimal separator is always '.'.
        /// </summary>
        public override int Read(StreamReader r)
        {
            String text = r.ReadLine();
            if (text == null) return -1;
            String[] line = text.Trim().Split(',');
            if (line.Length != 4) return -1;

            this.Code = line[0];
            this.ID = Convert.ToInt32(line[1]);
            this.X = Convert.ToDouble(line[2], System.Globalization.CultureInfo.InvariantCulture);
            this.Y = Convert.ToDouble(line[3], System.Globalization.CultureInfo.InvariantCulture);
            return 0;
        }
    }

    public class DmArc : DmEntity
    {
        int m_pointCount = 0;
        double[] m_points = null;
        /// <summary>
        /// The same array is returned directly by Bounds, so callers see later updates and can also
        /// change the cached values.
        /// </summary>
        double[] m_bounds = new double[] { 0.0, 0.0, 0.0, 0.0 };

        int m_lineTag = 0;

        public DmArc()
        {
            this.EntityType = DM2500EntityTypes.Arc;
        }


        public override double[] Bounds
        {
            get { return m_bounds; }
        }

        public override void Clear()
        {
            // Reset in place, so any array obtained earlier from Bounds also reads zeros.
            m_bounds[0] = m_bounds[1] = m_bounds[2] = m_bounds[3] = 0.0;
            m_pointCount = 0;
            m_points = null;

            base.Clear();
        }

        public int LineTag { get { return this.m_lineTag; } }

        public int PointCount { get { return this.m_pointCount; } }

        public double[] Points { get { return m_points; } }


        /// <summary>
        /// Scans the flat x,y array starting from the first vertex. For example, points (3,5),
        /// (1,8), (4,2) give {1,2,4,8}. With no points, the previous bounds stay as they are.
        /// </summary>
        public void UpdateBounds()
        {
            if (m_pointCount > 0 && m_points != null)
            {
                m_bounds[0] = m_bounds[2] = m_points[0];
                m_bounds[1] = m_bounds[3] = m_points[1];
                for (int i = 1; i < m_pointCount; i++)
                {
                    m_bounds[0] = Math.Min(m_bounds[0], m_points[2 * i]);
                    m_bounds[1] = Math.Min(m_bounds[1], m_points[2 * i + 1]);
                    m_bounds[2] = Math.Max(m_bounds[2], m_points[2 * i]);
                    m_bounds[3] = System.Math.Max(m_bounds[3], m_points[2 * i + 1]);
                }
            }
        }

        /// <summary>
        /// The leading line has four fields: code, line tag, ID and point count. Here the ID is the
        /// third field, unlike points and polygons. One x,y line per point follows. A count of zero
        /// or less leaves Points and the bounds as they were.
        /// </summary>
        public override int Read(StreamReader r)
        {
            String text = r.ReadLine();
            if (text == null) return -1;
            String[] line = text.Trim().Split(',');
            if (line.Length != 4) return -1;

            this.Code = line[0];
            this.m_lineTag = Convert.ToInt32(line[1]);
            this.ID = Convert.ToInt32(line[2]);
            this.m_pointCount = Convert.ToInt32(line[3]);
            if (m_pointCount > 0)
            {
                List<double> points = new List<double>();
                for (int i = 0; i < m_pointCount; i++)
                {
                    String[] pline = r.ReadLine().Trim().Split(',');
                    // A malformed point line returns -1 after part of the vertex list has already
                    // been consumed from the stream.
                    if (pline.Length != 2) return -1;
                    points.Add(Convert.ToDouble(pline[0], System.Globalization.CultureInfo.InvariantCulture));
                    points.Add(Convert.ToDouble(pline[1], System.Globalization.CultureInfo.InvariantCulture));
                }
                m_points = points.ToArray();

                UpdateBounds();
            }
         
            return 0;
        }

    }

    public class DmPgn : DmEntity
    {
        public double X = 0.0;
        public double Y = 0.0;

        /// <summary>
        /// Signed arc IDs: the sign gives the direction of traversal, and the magnitude is the key
        /// into the arc table passed to GetPoints.
        /// </summary>
        int[] m_arcIDs = null;

        public DmPgn()
        {
            this.EntityType = DM2500EntityTypes.Pgn;
        }

        public override double[] Bounds
        {
            get { return null; }
        }

        public override void Clear()
        {
            X = Y = 0.0;
            m_arcIDs = null;
            base.Clear();
        }

        public override int Read(StreamReader r)
        {
            String text = r.ReadLine();
            if (text == null) return -1;
            String[] line = text.Trim().Split(',');
            // Exactly five fields are required. Code, ID and the arc count come from fields 0 to
            // 2, then one line per arc holds a single signed arc ID.
            if (line.Length != 5) return -1;

            this.Code = line[0];
            this.ID = Convert.ToInt32(line[1]);
            int nArcs = Convert.ToInt32(line[2]);
            if (nArcs > 0)
            {
                List<int> arcIDs = new List<int>();
                for (int i = 0; i < nArcs; i++)
                {
                     String[] arcline = r.ReadLine().Trim().Split(',');
                     if (arcline.Length != 1) return -1;
                     arcIDs.Add(Convert.ToInt32(arcline[0]));
                }
                m_arcIDs = arcIDs.ToArray();
            }

            return 0;
        }

        /// <summary>
        /// Joins the referenced arcs into one flat x,y list. A positive ID walks the arc forward
        /// and a negative one walks it backward. Only the first entry adds its starting vertex;
        /// later arcs skip their first vertex in walking order, treating it as shared with the
        /// previous end. Example: arc 1 (0,0)-(1,0) followed by arc -2 stored as (0,1)-(1,0) gives
        /// (0,0),(1,0),(0,1). Requires Read to have loaded at least one arc ID.
        /// </summary>
        public double[] GetPoints(System.Collections.Hashtable arcHash)
        {
            System.Collections.ArrayList alist = new System.Collections.ArrayList();
            for (int i = 0; i < m_arcIDs.Length; i++)
            {
                int arcid = Math.Abs(m_arcIDs[i]);
                // A missing ID trips the assertion in debug builds and is skipped otherwise, so
                // the outline leaves out that arc.
                if (!arcHash.Contains(arcid))
                {
                    Debug.Assert(false);
                    continue;
                }

                DmArc arc = (DmArc)arcHash[arcid];
                if (m_arcIDs[i] > 0)
                {
                    if (i == 0)
                    {
                        alist.Add(arc.Points[0]);
                        alist.Add(arc.Points[1]);
                    }
                    for (int j = 1; j < arc.PointCount; j++)
                    {
                        alist.Add(arc.Points[2 * j]);
                        alist.Add(arc.Points[2 * j + 1]);
                    }
                }
                else
                {
                    if (i == 0)
                    {
                        alist.Add(arc.Points[2 * (arc.PointCount - 1)]);
                        alist.Add(arc.Points[2 * (arc.PointCount - 1) + 1]);
                    }
                    for (int j = arc.PointCount - 2; j >= 0; j--)
                    {
                        alist.Add(arc.Points[2 * j]);
                        alist.Add(arc.Points[2 * j + 1]);
                    }
                }
            }


            double[] ret = new double[alist.Count];
            for (int i = 0; i < ret.Length; i++) ret[i] = (double)alist[i];
  
            return ret;
        }
    }

    public class DmAtr : DmEntity
    {
        public String[] Attrs = null;

        public DmAtr()
        {
            this.EntityType = DM2500EntityTypes.Atr;
        }

        public override double[] Bounds
        {
            get { return null; }
        }

        public override void Clear()
        {
            Attrs = null;
            base.Clear();
        }


        public override int Read(StreamReader r)
        {
            String text = r.ReadLine();
            if (text == null) return -1;
            String[] line = text.Trim().Split(',');
            // At least two fields are required. Field 2 holds the attribute count, and the
            // attribute values start at field 3.
            if (line.Length < 2) return -1;

            this.Code = line[0];
            this.ID = Convert.ToInt32(line[1]);
            int nattr = Convert.ToInt32(line[2]);
            if (nattr > 0)
            {
                // Rejects a count larger than the fields present; for example, a count of 3 needs
                // at least 6 fields. Extra trailing fields are ignored.
                if (nattr > line.Length - 3) return -1;
                Attrs = new String[nattr];
                for(int i=0; i < nattr; i++)
                    Attrs[i] = line[i+3];
            }

            return 0;
        }
    }

}
