/*
 * Implements the point record of the geo-object family: X and Y in millimetres, optional height
 * fields, a title and a contents path. It supplies size, clone, bounds, hit tests and binary
 * read/write. Read, Write and GetRecordSize must all follow the same order: base data, two Int32,
 * height fields gated by m_existFlags, title, contents, then extended data (which GetRecordSize
 * does not count). FromGeoObject fills the record from a GeoObject, scaling metres to millimetres.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace AlnoRex.DataConvert.ZaldaVio
{
	/// <summary>
	/// マルチメディアオブジェクト: a point (X, Y in mm as Int32) with optional height fields, a
	/// title and the path of its contents file, stored in the .mmd file after the base data.
	/// </summary>
	public class JStMultiMediaObject : JStGeoObject
	{
		protected double m_x;						//X座標(mm単位)
		protected double m_y;						//Y座標(mm単位)
		protected JStObjHeightField m_height;		//高さ
		protected JStObjRelHeightField m_relHeight;	//相対高さ
		protected JStObjStringField m_title;		//タイトル
		protected JStObjStringField m_contents;		//コンテンツのパス

		public JStMultiMediaObject()
		{
			m_height = new JStObjHeightField();
			m_relHeight = new JStObjRelHeightField();
			m_title = new JStObjStringField();
			m_contents = new JStObjStringField();
			// Clear calls Clear on the field objects, so they must exist before it runs.
			Clear();
		}

		public override void Clear()
		{
			ClearBaseData();
			m_x = m_y = 0.0;
			m_height.Clear();
			m_relHeight.Clear();
			m_title.Clear();
			m_contents.Clear();
		}

		public override byte ObjType { get { return (byte)GeoObjTypes.Mmd; } }

		/// <summary>
		/// Matches what Write emits: base data, two Int32 coordinates, the height fields present
		/// under m_existFlags, the two strings.
		/// </summary>
		public override int GetRecordSize()
		{
			int size = GetBaseRecordSize();
			// 8 bytes in total: the coordinates are held as doubles but stored as Int32.
			size += sizeof(Int32) * 2;						//m_x, m_y
			size += m_height.GetSize(m_existFlags);
			size += m_relHeight.GetSize(m_existFlags);
			size += m_title.GetSize();
			size += m_contents.GetSize();
			return size;
		}

		public override JStGeoObject Clone()
		{
			return Clone(new JStMultiMediaObject());
		}
		public override JStGeoObject Clone(JStGeoObject c)
		{
			JStMultiMediaObject dst = (JStMultiMediaObject)c;
			CloneBaseData(dst);
			dst.m_x = m_x;
			dst.m_y = m_y;
			// The destination keeps its own field objects and receives only their values, so the
			// two objects share no field instances.
			dst.m_height.Height = m_height.Height;
			dst.m_relHeight.RelHeight = m_relHeight.RelHeight;
			dst.m_title.StrCode = m_title.StrCode;
			dst.m_contents.StrCode = m_contents.StrCode;
			return dst;
		}

		/// <summary>
		/// Coordinates are scaled by 1000 into millimetres; the text becomes the title and the
		/// contents the contents path.
		/// </summary>
		public override void FromGeoObject(GeoObject src)
		{
			// Example: X = 12.345 m becomes 12345 mm.
			m_x = src.X * 1000.0;
			m_y = src.Y * 1000.0;
			// When the source has no height, m_height keeps its previous value.
			if (src.Flags.hasHeight) m_height.Height = src.Height;
			m_title.StrCode = src.Text;
			m_contents.StrCode = src.Contents;
		}

		public override void GetBoundsRect(double[] rect)
		{
			// A point gives a zero-size rectangle, with minimum equal to maximum on both axes.
			rect[0] = rect[2] = m_x;
			rect[1] = rect[3] = m_y;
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
		public string Title
		{
			get { return m_title.StrCode; }
			set { m_title.StrCode = value; }
		}
		public string ContentsPath
		{
			get { return m_contents.StrCode; }
			set { m_contents.StrCode = value; }
		}

		public override bool HitTestInRect(Boundary boundary, double[] rect)
		{
			// The rectangle is read as {minX, minY, maxX, maxY}; points on the edges count as
			// inside.
			return m_x >= rect[0] && m_x <= rect[2] && m_y >= rect[1] && m_y <= rect[3];
		}
		public override bool HitTestInArea(Boundary boundary, int pointCount, double[] area)
		{
			int res = LanvinexMath.IsPointInsideArea(m_x, m_y, pointCount, area);
			// Return codes 1 and 2 both count as a hit; any other value does not.
			return res == 1 || res == 2;
		}
		public override bool HitTestIsCross(double band, int pointCount, double[] area, ref double cx, ref double cy)
		{
			// A point never reports a crossing.
			return false;
		}
		public override int HitTestIsJoint(double band, double x, double y)
		{
			// This is a square test, not a circle: with band 5, an offset of (4, 4) hits even
			// though the distance is about 5.66.
			return (Math.Abs(m_x - x) <= band && Math.Abs(m_y - y) <= band) ? 1 : 0;
		}
		/// <summary>
		/// 距離の２乗を返す
		/// </summary>
		public override double DistanceFrom(double x, double y)
		{
			// Returns the square to avoid a square root, so callers must compare it with squared
			// distances.
			return (x - m_x) * (x - m_x) + (y - m_y) * (y - m_y);
		}

		public override int Read(BinaryReader r)
		{
			int result = ReadBaseData(r);
			// A nonzero result from the base read is returned at once, and the remaining fields
			// are left unread.
			if (result != 0) return result;
			m_x = r.ReadInt32();
			m_y = r.ReadInt32();
			// The height fields are read only when m_existFlags marks them, which mirrors Write.
			m_height.Read(r, m_existFlags);
			m_relHeight.Read(r, m_existFlags);
			m_title.Read(r);
			m_contents.Read(r);
			return ReadExtendData(r);
		}
		public override int Write(BinaryWriter w)
		{
			int result = WriteBaseData(w);
			if (result != 0) return result;
			// The cast truncates toward zero, so fractional millimetres are lost: 12345.9 is
			// written as 12345.
			w.Write((Int32)m_x);
			w.Write((Int32)m_y);
			m_height.Write(w, m_existFlags);
			m_relHeight.Write(w, m_existFlags);
			m_title.Write(w);
			m_contents.Write(w);
			return WriteExtendData(w);
		}
	}
}
