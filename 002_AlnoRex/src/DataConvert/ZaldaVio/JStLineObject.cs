/*
 * Stores a polyline as a short point count and interleaved x,y coordinates. Optional heights and
 * relative heights are either one value for the whole line or one per point, as the existence
 * flags choose. Read and Write wrap the body between the base header and the extension data, and
 * GetRecordSize adds the same parts so that WriteDirect's buffer fits. Coordinates are doubles in
 * memory but 32-bit integers on disk, and FromGeoObject scales source coordinates by 1000 before
 * storing them. The hit tests take rect as min x, min y, max x, max y and area as an interleaved
 * polygon, and pass segment and polygon geometry to LanvinexMath.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections;
using System.Diagnostics;

namespace AlnoRex.DataConvert.ZaldaVio {
/// -------------------------------------------------------------------
/// A snake-shaped vector data object.
/// -------------------------------------------------------------------
public class JStLineObject : JStGeoObject {

//	---------------------------------------------------------

public short m_pointCount;
/// <summary>
/// Interleaved x,y pairs. The array may be longer than twice m_pointCount when SetPoints or Read
/// reuses it, so loops go by m_pointCount.
/// </summary>
public double[] m_points;

/// <summary>
/// Holds one entry when isHeight is set and one per point when isHeightEachPoint is set;
/// m_relHeights follows the same rule with the relative-height flags.
/// </summary>
public double[] m_heights;
public double[] m_relHeights;

//	---------------------------------------------------------

public JStLineObject()
{
	Clear();
}

public override void Clear()
{
	ClearBaseData();
	m_pointCount = 0;
	m_points = null;
	m_heights = null;
	m_relHeights = null;
}

/// <summary>
/// Body size is 2 bytes for the count, 8 per point, then the height parts. Example: 3 points with
/// one 2-byte height gives 2 + 24 + 2 = 28 bytes on top of the header. isHeight takes precedence
/// over isHeightEachPoint here, as it does in Read and Write.
/// </summary>
public override int GetRecordSize()
{
	int size = GetBaseRecordSize();
	size += Marshal.SizeOf(m_pointCount);
	if (m_pointCount > 0 && m_points != null)
		size += 4 * m_pointCount * 2;
	if (m_existFlags.isHeight)
		size += m_existFlags.HeightBytes;
	else if (m_existFlags.isHeightEachPoint)
		size += m_existFlags.HeightBytes * m_pointCount;
	if (m_existFlags.isRelHeight)
		size += m_existFlags.RelHeightBytes;
	else if (m_existFlags.isRelHeightEachPoint)
		size += m_existFlags.RelHeightBytes * m_pointCount;
	return size;
}

public override JStGeoObject Clone()
{
	JStLineObject c = new JStLineObject();
	return Clone(c);
}

/// <summary>
/// Fills the given record, which must be a JStLineObject, with copies of the header and of every
/// array.
/// </summary>
public override JStGeoObject Clone(JStGeoObject c)
{
	JStLineObject clone = (JStLineObject)c;
	CloneBaseData(clone);
	clone.m_pointCount = this.m_pointCount;
	clone.m_points = null;
	if (m_pointCount > 0 && m_points != null)
	{
		// Only the first m_pointCount pairs are copied, so the clone's array has exactly that
		// size.
		clone.m_points = new double[m_pointCount * 2];
		Array.Copy(this.m_points, clone.m_points, m_pointCount*2);
	}
	clone.m_heights = null;
	if (this.m_heights != null)
	{
		// Copies every held entry, whether a single height or one height per point.
		clone.m_heights = new double[this.m_heights.Length];
		Array.Copy(this.m_heights, clone.m_heights, this.m_heights.Length);
	}
	clone.m_relHeights = null;
	if (this.m_relHeights != null)
	{
		clone.m_relHeights = new double[this.m_relHeights.Length];
		Array.Copy(this.m_relHeights, clone.m_relHeights, this.m_relHeights.Length);
	}
	return clone;
}

public override void FromGeoObject(GeoObject src)
{
	// Only the first coordinate array of the source polyline is used.
	GeoPolyline geoObj = (GeoPolyline)src;
	SetPoints(geoObj.Points[0].Length / 2, geoObj.Points[0]);
	// Scales every entry in the array by 1000; Write later casts them to integers, which drops
	// fractions.
	for (int i = 0; i < m_points.Length; i++)
		m_points[i] = m_points[i] * 1000;
	if (geoObj.Flags.hasHeight)
	{
		// Stored as the single height, which applies to a line with any number of points.
		Height = geoObj.Height;
	}

}
public override void GetBoundsRect(double[] rect)
{
	if (m_pointCount > 0 && m_points != null)
	{ 
		// Rect is filled as min x, min y, max x, max y; an empty line leaves it unchanged.
		rect[0] = rect[2] = m_points[0];
		rect[1] = rect[3] = m_points[1];
		for (int i = 1; i < m_pointCount; i++)
		{
			rect[0] = Math.Min(rect[0], m_points[2*i]);
			rect[1] = Math.Min(rect[1], m_points[2*i+1]);
			rect[2] = Math.Max(rect[2], m_points[2*i]);
			rect[3] = Math.Max(rect[3], m_points[2*i+1]);
		}
	}
}
public override byte ObjType
{
	get { return (byte)GeoObjTypes.Lin; }
}

public int PointCount
{
	get { return (int)m_pointCount; }
}
public double[] Points
{
	get { return m_points; }
}
/// <summary>
/// The count must stay below 32767 because it is stored as a short. Larger counts trip the
/// assertion and return -1 with nothing changed. The existing array is reused when it is large
/// enough.
/// </summary>
public int SetPoints(int count, double[] points)
{
	if (count >= 32767)
	{
		Debug.Assert(false);
		return -1;
	}
	m_pointCount = (short)count;
	if (m_points == null || m_points.Length < (count*2))
		m_points = new double[count * 2];
	for (int i = 0; i < m_pointCount; i++)
	{
		m_points[2 * i] = points[2 * i];
		m_points[2 * i + 1] = points[2 * i + 1];
	}
	return 0;
}

public double Height
{
	// Needs a height to have been set or read first, since it indexes m_heights directly.
	get { return m_heights[0]; }
	set 
	{
		// Sets isHeight, which takes precedence over any per-point heights in sizing, reading and
		// writing.
		m_existFlags.isHeight = true;
		if (m_heights == null)
			m_heights = new double[1];
		m_heights[0] = value;
	}
}

public double[] Heights
{
	get { return m_heights; }
	set { m_heights = value; }
}

/// <summary>
/// Needs exactly one height per point and returns -1 otherwise. It sets isHeightEachPoint, which
/// takes effect only while isHeight is clear.
/// </summary>
public int SetHeights(int count, double[] heights)
{
	if (count >= 32767)
	{
		Debug.Assert(false);
		return -1;
	}
	if (count != m_pointCount)
	{
		Debug.Assert(false);
		return -1;
	}
	if (m_heights == null || m_heights.Length < count)
		m_heights = new double[count];
	for (int i = 0; i < count; i++)
		m_heights[i] = heights[i];
	m_existFlags.isHeightEachPoint = true;
	return 0;
}

public double RelHeight
{ 
	get { return m_relHeights[0]; } 
	set 
	{
		m_existFlags.isRelHeight = true;
		if (m_relHeights == null)
			m_relHeights = new double[1];
		m_relHeights[0] = value; 
	}
}

public double[] RelHeights
{
	get { return m_relHeights; }
	set { m_relHeights = value; }
}

/// <summary>
/// Same rules as SetHeights, applied to relative heights and isRelHeightEachPoint.
/// </summary>
public int SetRelHeights(int count, double[] relHeights)
{
	if (count >= 32767)
	{
		Debug.Assert(false);
		return -1;
	}
	if (count != m_pointCount)
	{
		Debug.Assert(false);
		return -1;
	}
	if (m_relHeights == null || m_relHeights.Length < count)
		m_relHeights = new double[count];
	for (int i = 0; i < count; i++)
		m_relHeights[i] = relHeights[i];
	m_existFlags.isRelHeightEachPoint = true;
	return 0;
}

/// <summary>
/// Inner needs every vertex inside rect, edges included. InnerOrCross is true when vertices fall on
/// both sides, or when any segment's bounding box overlaps rect. Any other boundary value gives
/// false.
/// </summary>
public override bool HitTestInRect(Boundary boundary, double[] rect)
{
	if (m_pointCount <= 0 || m_points == null)
		return false;
	double minX, maxX, minY, maxY;
	maxX = minX = m_points[0];
	maxY = minY = m_points[1];
	int countInItr = 0, countInOut = 0;
	if (m_points[0] >= rect[0] && m_points[0] <= rect[2] &&
		m_points[1] >= rect[1] && m_points[1] <= rect[3])
		countInItr++;
	else
		countInOut++;
	for (int i = 1; i < m_pointCount; i++)  
	{
		if (m_points[2*i] >= rect[0] && m_points[2*i] <= rect[2] &&
			m_points[2*i+1] >= rect[1] && m_points[2*i+1] <= rect[3])
			countInItr++;
		else
			countInOut++;
	}
	if (boundary == Boundary.Inner)
	{
		return (countInItr == m_pointCount);
	}
	else if (boundary == Boundary.InnerOrCross)
	{
		if (countInItr > 0 && countInOut > 0)
			return true;
		// Reached when all vertices lie on one side: a segment can still pass through rect with
		// both ends outside, and the box test catches that.
		for (int i = 0; i < m_pointCount - 1; i++)
		{
			minX = Math.Min(m_points[2 * i], m_points[2 * i + 2]);
			maxX = Math.Max(m_points[2 * i], m_points[2 * i + 2]);
			if (maxX < rect[0] || minX > rect[2])
				continue;
			minY = Math.Min(m_points[2 * i + 1], m_points[2 * i + 3]);
			maxY = Math.Max(m_points[2 * i + 1], m_points[2 * i + 3]);
			if (maxY < rect[1] || minY > rect[3])
				continue;
			return true;
		}
	}
	return false;
}
/// <summary>
/// With Inner, the result is false at the first vertex for which IsPointInsideArea reports 3.
/// Otherwise each segment is classed by IsLineInsideArea. A 2, or two segments that disagree, gives
/// true at once; if all agree, the result is whether they reported 1. A line with fewer than two
/// points gives false in that branch.
/// </summary>
public override bool HitTestInArea(Boundary boundary, int pointCount, double[] area)
{
	// The area is reversed in place to counterclockwise for LanvinexMath, and every return path
	// reverses it back so the caller's array ends up unchanged.
	bool isClock = LanvinexMath.IsClockwise(pointCount, area);
	if (isClock)
		LanvinexMath.ReversePoints(pointCount, area);
	if (boundary == Boundary.Inner)
	{
		bool result = true;
		for (int i = 0; i < m_pointCount; i++)
		{
			if (LanvinexMath.IsPointInsideArea(m_points[2*i], m_points[2*i+1], pointCount, area) == 3)
			{
				result = false;
				break;
			}
		}
		if (isClock)
			LanvinexMath.ReversePoints(pointCount, area);
		return result;
	}
	else
	{
		int first = -1;
		for (int i = 0; i < m_pointCount - 1; i++)
		{
			int ret = LanvinexMath.IsLineInsideArea(m_points[2*i], m_points[2*i+1], 
				m_points[2*i+2], m_points[2*i+3], pointCount, area);
			if (ret == 2)
			{
				if (isClock)
					LanvinexMath.ReversePoints(pointCount, area);
				return true;
			}
			if (first < 0)
				first = ret;
			else
			{
				if (ret != first)
				{
					if (isClock)
						LanvinexMath.ReversePoints(pointCount, area);
					return true;
				}
			}
		}
		if (isClock)
			LanvinexMath.ReversePoints(pointCount, area);
		return first == 1;
	}
}
/// <summary>
/// Tests each edge of the area polyline against this whole line and returns at the first edge that
/// crosses; cx and cy are as that call left them.
/// </summary>
public override bool HitTestIsCross(double band, int pointCount, double[] area, ref double cx, ref double cy)
{
	for (int i = 0; i < pointCount - 1; i++)
	{
		bool ret = LanvinexMath.IsLinePolylineCross(area[2 * i], area[2 * i + 1],
			area[2 * i + 2], area[2 * i + 3], PointCount, Points, ref cx, ref cy);
		if (ret)
			return ret;
	}
	return false;
}
	public bool HitTestIsHLineCross(double band, 
	double xs, double ys, double xe, ref double cx, ref double cy)
	{
		return LanvinexMath.IsHLinePolylineCross(xs, ys, xe, PointCount, Points, ref cx, ref cy);
	}
/// <summary>
/// Clears crossPoints, then collects the crossings of every area edge with this line into it and
/// returns the total count. Results that are not positive add nothing to the count.
/// </summary>
public int GetCrossPoints(double band, int pointCount, double[] area, ArrayList crossPoints)
{
	if (crossPoints != null)
		crossPoints.Clear();
	int cnt = 0;
	for (int i = 0; i < pointCount - 1; i++)
	{
		int ret = LanvinexMath.GetLinePolylineCross(area[2 * i], area[2 * i + 1],
			area[2 * i + 2], area[2 * i + 3], PointCount, Points, crossPoints);
		if (ret > 0)
			cnt += ret;
	}
	return cnt;
}

/// <summary>
/// Returns 1 when the first point is within band of x,y on both axes, 2 for the last point, and 3
/// for both, as with a closed line whose ends meet there. It returns 0 for neither and for an empty
/// line.
/// </summary>
public override int HitTestIsJoint(double band, double x, double y)
{
	if (m_pointCount <= 0 || m_points == null)
		return 0;
	int ret = 0;
	if (Math.Abs(m_points[0] - x) <= band && Math.Abs(m_points[1] - y) <= band)
		ret = 1;
	if (Math.Abs(m_points[2 * m_pointCount - 2] - x) <= band && Math.Abs(m_points[2 * m_pointCount - 1] - y) <= band)
		ret += 2;
	return ret;
}

/// <summary>
/// An empty line reports a distance of 0.
/// </summary>
public override double DistanceFrom(double x, double y)
{
	if (m_pointCount <= 0 || m_points == null)
		return 0;
	double cx=0, cy=0;
	double minDist = LanvinexMath.PolylineNear(x, y, (int)m_pointCount, m_points, ref cx, ref cy);
	return Math.Sqrt(minDist);
}

/// <summary>
/// Reads the body in the order Write emits it: count, int32 point pairs, heights, relative heights,
/// then extension data.
/// </summary>
public override int Read(BinaryReader r)
{
	int result = ReadBaseData(r);
	if (result != 0)
		return result;
	m_pointCount = r.ReadInt16();
	if (m_points == null || m_points.Length < (m_pointCount * 2))
		m_points = new double[m_pointCount * 2];
	for (int i = 0; i < m_pointCount; i++)
	{
		m_points[2 * i] = r.ReadInt32();
		m_points[2 * i + 1] = r.ReadInt32();
	}
	if (m_existFlags.isHeight)
	{
		m_heights = new double[1];
		// A height width other than 2 or 4 trips the assertion and stores 0 without consuming any
		// bytes; the same holds for the per-point and relative-height branches.
		if (m_existFlags.HeightBytes == 2)
			m_heights[0] = (double)r.ReadInt16();
		else if (m_existFlags.HeightBytes == 4)
			m_heights[0] = (double)r.ReadInt32();
		else
		{
			Debug.Assert(false);
			m_heights[0] = 0;
		}
	}
	else if (m_existFlags.isHeightEachPoint)
	{
		m_heights = new double[(int)m_pointCount];
		if (m_existFlags.HeightBytes == 2)
		{
			for (int i = 0; i < m_pointCount; i++)
				m_heights[i] = (double)r.ReadInt16();
		}
		else if (m_existFlags.HeightBytes == 4)
		{
			for (int i = 0; i < m_pointCount; i++)
				m_heights[i] = (double)r.ReadInt32();
		}
		else
		{
			Debug.Assert(false);
			for (int i = 0; i < m_pointCount; i++)
				m_heights[i] = 0;
		}
	}
	if (m_existFlags.isRelHeight)
	{
		m_relHeights = new double[1];
		if (m_existFlags.RelHeightBytes == 2)
			m_relHeights[0] = (double)r.ReadInt16();
		else if (m_existFlags.RelHeightBytes == 4)
			m_relHeights[0] = (double)r.ReadInt32();
		else
		{
			Debug.Assert(false);
			m_relHeights[0] = 0;
		}
	}
	else if (m_existFlags.isRelHeightEachPoint)
	{
		m_relHeights = new double[(int)m_pointCount];
		if (m_existFlags.RelHeightBytes == 2)
		{
			for (int i = 0; i < m_pointCount; i++)
				m_relHeights[i] = (double)r.ReadInt16();
		}
		else if (m_existFlags.RelHeightBytes == 4)
		{
			for (int i = 0; i < m_pointCount; i++)
				m_relHeights[i] = (double)r.ReadInt32();
		}
		else
		{
			Debug.Assert(false);
			for (int i = 0; i < m_pointCount; i++)
				m_relHeights[i] = 0;
		}
	}
	return ReadExtendData(r);
}

public override int Write(BinaryWriter w)
{
	int result = WriteBaseData(w);
	if (result != 0)
		return result;
	// Coordinates and heights are cast to integers here, so their fractions are dropped.
	w.Write(m_pointCount);
	for (int i = 0; i < m_pointCount; i++)
	{
		w.Write((int)m_points[2*i]);
		w.Write((int)m_points[2*i+1]);
	}
	if (m_existFlags.isHeight)
	{
		Debug.Assert(m_heights != null);
		if (m_existFlags.HeightBytes == 2)
		{
			short tmp = (short)m_heights[0];
			w.Write(tmp);
		}
		else if (m_existFlags.HeightBytes == 4)
			w.Write((int)m_heights[0]);
		else
			Debug.Assert(false);
	}
	else if (m_existFlags.isHeightEachPoint)
	{
		Debug.Assert(m_heights != null);
		if (m_existFlags.HeightBytes == 2)
		{
			for (int i = 0; i < m_pointCount; i++)
			{
				short tmp = (short)m_heights[i];
				w.Write(tmp);
			}
		}
		else if (m_existFlags.HeightBytes == 4)
		{
			for (int i = 0; i < m_pointCount; i++)
				w.Write((int)m_heights[i]);
		}
		else
			Debug.Assert(false);
	}
	if (m_existFlags.isRelHeight)
	{
		Debug.Assert(m_relHeights != null);
		if (m_existFlags.RelHeightBytes == 2)
		{
			short tmp = (short)m_relHeights[0];
			w.Write(tmp);
		}
		else if (m_existFlags.RelHeightBytes == 4)
			w.Write((int)m_relHeights[0]);
		else
			Debug.Assert(false);
	}
	else if (m_existFlags.isRelHeightEachPoint)
	{
		Debug.Assert(m_relHeights != null);
		if (m_existFlags.RelHeightBytes == 2)
		{
			for (int i = 0; i < m_pointCount; i++)
			{
				short tmp = (short)m_relHeights[i];
				w.Write(tmp);
			}
		}
		else if (m_existFlags.RelHeightBytes == 4)
		{
			for (int i = 0; i < m_pointCount; i++)
				w.Write((int)m_relHeights[i]);
		}
		else
			Debug.Assert(false);
	}
	// Extension bytes come last, after all height data.
	return WriteExtendData(w);
}

}
}
