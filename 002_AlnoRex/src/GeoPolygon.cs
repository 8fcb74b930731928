/*
 * Polygon geometry built on polyline data, providing cloning, conversion to a shape, and hit tests
 * against a rectangle or a polygon area. Rings are kept in m_points as flat x,y arrays. Some tests
 * temporarily reverse a ring or the query area in place through LanvinexMath to set its
 * orientation, and each exit path turns it back. GeoImage reuses all of this and differs only in
 * its reported type and clone class.
 */
using System;
using System.Collections;
using AlnoRex.DataConvert.Shape;

namespace AlnoRex
{
	/// <summary> 多角形ジオメトリクラス </summary>
	public class GeoPolygon : GeoPolyline
	{
		#region --- constructor ---
		/// <summary> コンストラクター </summary>
		public GeoPolygon()
		{
		}
		#endregion---------------->

		#region --- Properies ---
		/// <summary> ジオメトリオブジェクトのクローン作成 </summary>
		public override GeoObject Clone()
		{
			// Copy fills the new object from this one, so the clone keeps the GeoPolygon type
			// rather than GeoPolyline.
			GeoObject childObj = new GeoPolygon();
			childObj.Copy(this);
			return childObj;		
		}

		/// <summary> オブジェクト種別 </summary>
		public override GeoObjTypes ObjType
		{
			get { return GeoObjTypes.Pgn; }
		}
		#endregion---------------->
		
		#region --- override ---
		/// <summary> シェイプへの変換（多角形）</summary>
		public override ShapeEntity ToShape()
		{
			ShpPolygon shape  = new ShpPolygon();
			for (int i = 0; i < this.PartsCount; i++)
			{
				// Each ring becomes one part of the shape, with its own point count.
				shape.AddPoints(this.PointCount(i), Points[i]);
			}

			// ArrayList.Clone is shallow: the list is new, but its elements are shared with this
			// polygon.
			if (this.m_extAttrs != null) shape.Attrs = (ArrayList)m_extAttrs.Clone();

			return shape;
		}

		/// <summary> ジオメトリの図形指定領域への包含テスト（図形指定長方形）</summary>
		public override bool HitTestInRect (Boundary boundary, double[] rect)
		{
			if (m_points == null) return false;

			// rect is read as x-min, y-min, x-max, y-max. Every vertex of every ring counts once,
			// either as inside (edges included) or as outside.
			int inside = 0, outside = 0;
			for (int i = 0; i < m_points.Length; i++)
			{
				double[] points = m_points[i];
				for (int i2 = 0; i2 < points.Length / 2; i2++)
				{
					if (points[i2*2] >= rect[0] && points[i2*2] <= rect[2]
						&& points[i2*2+1] >= rect[1] && points[i2*2+1] <= rect[3])
						inside++;
					else
						outside++;
				}
			}

			if (boundary == Boundary.Inner)
			{
					// True only when no vertex lies outside; a polygon with no vertices also
					// passes.
					return outside == 0;
				}
			else if (boundary == Boundary.InnerOrCross)
			{
				if (inside > 0 && outside >= 0) 
					return true;
				
				// A closed ring of the rectangle's corners, with the first corner repeated at the
				// end, giving five points.
				double[] box = 
					new double[] {rect[0], rect[1], rect[2], rect[1], rect[2], rect[3], rect[0], rect[3], rect[0], rect[1]};

				// 線が交差していれば当選
				for (int i = 0; i < m_points.Length; i++)
				{
					double[] points = m_points[i];
					for (int i2 = 0; i2 < points.Length / 2 - 1; i2++)
					{
						double xMin = Math.Min(points[i2*2], points[i2*2+2]);
						double xMax = Math.Max(points[i2*2], points[i2*2+2]);
						// Edges whose bounding box misses the rectangle are skipped before the
						// costlier test.
						if (xMax < rect[0] || xMin > rect[2]) continue;

						double yMin = Math.Min(points[i2*2+1], points[i2*2+3]);
						double yMax = Math.Max(points[i2*2+1], points[i2*2+3]);
						if (yMax < rect[1] || yMin > rect[3]) continue;

						int result = LanvinexMath.IsLineInsideArea(
							points[i2*2], points[i2*2+1], points[i2*2+2], points[i2*2+3], 
							5, box);
						// A result of 2 is taken as the edge crossing the rectangle.
						if (result == 2) return true;
					}
				}

				// 四角形の４辺の内の１つでもこの図形の内にあれば当選
				for (int i = 0; i < m_points.Length; i++)
				{
					double[] points = m_points[i];
					bool u = LanvinexMath.IsClockwise(points.Length / 2, points);
					// Rings are turned counterclockwise in place for the point test. They are the
					// polygon's own data, so they must be turned back before every exit.
					if (u) LanvinexMath.ReversePoints(points.Length / 2, points);

					for (int i2 = 0; i2 < 5; i2++)
					{
						if (LanvinexMath.IsPointInsideArea(box[i2*2], box[i2*2+1], 
							points.Length / 2, points) == 1)
						{
							if (u) LanvinexMath.ReversePoints(points.Length / 2, points);
						  return true; 
						}
					}

					if (u) LanvinexMath.ReversePoints(points.Length / 2, points);
				}
			}

			return false;
		}

		/// <summary>
		///  ジオメトリの図形指定領域への包含テスト（図形指定ポリゴン）
		/// ※指定ポリゴンの点列は、外周反時計回り、穴あきの場合は、穴の点列は時計回りで指定すること。
		/// </summary>
		public override bool HitTestInArea(Boundary boundary, int pointCount, double[] area)
		{
			if (m_points == null) return false;

			// The caller's area is reversed in place when it is clockwise, and restored before
			// each return.
			bool rev = LanvinexMath.IsClockwise(pointCount, area);
			if (rev) LanvinexMath.ReversePoints(pointCount, area);

			if (boundary == Boundary.Inner)
			{
				// 図形指定ポリゴンの外部に点列にある点が存在していれば失格
				for (int i = 0; i < m_points.Length; i++)
				{
					double[] points = m_points[i];
					for (int i2 = 0; i2 < points.Length / 2; i2++)
					{
						// A result of 3 for any single vertex rejects the polygon.
						if (LanvinexMath.IsPointInsideArea(points[i2*2], points[i2*2+1], 
							pointCount, area) == 3)
						{
							if (rev) LanvinexMath.ReversePoints(pointCount, area);
							return false;
						}
					}
				}

				if (rev) LanvinexMath.ReversePoints(pointCount, area);
				return true;
			}
			else
			{
				// エリアが交差していれば当選
				int flag = -1;	// 交差する線がインサイドだけであればtrueとするため
				for (int i = 0; i < m_points.Length; i++)
				{
					double[] points = m_points[i];
					for (int i2 = 0; i2 < points.Length / 2 - 1; i2++)
					{
						int result = LanvinexMath.IsLineInsideArea(
							points[i2*2], points[i2*2+1], points[i2*2+2], points[i2*2+3], 
							pointCount, area);
						if (result == 2) 
						{
							if (rev) LanvinexMath.ReversePoints(pointCount, area);
							return true;
						}

						// flag keeps the first edge's result. Any later edge with a different
						// result means the edges lie on different sides, which counts as a hit.
						if (flag < 0)
							flag = result;
						else
						{
							if (result != flag) 
							{
								if (rev) LanvinexMath.ReversePoints(pointCount, area);
								return true;
							}
						}
					}
				}

				if (rev) LanvinexMath.ReversePoints(pointCount, area);
				// All edges agreed, and a shared result of 1 counts as a hit. Example: if every
				// edge returns 3, flag is 3 and the test goes on to check whether the area lies
				// within a ring.
				if (flag == 1) return true;

				// ポリゴンの内側のエリアの条件を満たしていれば当選
				for (int i = 0; i < m_points.Length; i++)
				{
					double[] points = m_points[i];
					// 穴から調べる
					rev = LanvinexMath.IsClockwise(points.Length / 2, points);
					if (rev) LanvinexMath.ReversePoints(points.Length / 2, points);

					for (int i2 = 0; i2 < pointCount; i2++)
					{
						// Any vertex of the area that lies inside a ring (result 1) counts as a
						// hit.
						if (LanvinexMath.IsPointInsideArea(area[i2*2], area[i2*2+1], 
							points.Length / 2, points) == 1)
						{
							if (rev) LanvinexMath.ReversePoints(points.Length / 2, points);
							return true;
						}
					}

					if (rev) LanvinexMath.ReversePoints(points.Length / 2, points);
				}
			}
			return false;
		}
		#endregion---------------->
	}

	/// <summary> 画像ジオメトリクラス </summary>
	public class GeoImage : GeoPolygon
	{
		#region --- constructor ---
		/// <summary> コンストラクター </summary>
		public GeoImage()
		{
		}
		#endregion---------------->

		#region --- Properies ---		
		/// <summary> ジオメトリオブジェクトのクローン作成 </summary>
		public override GeoObject Clone()
		{
			// Copy fills the new object, so the clone keeps the GeoImage type.
			GeoObject childObj = new GeoImage();
			childObj.Copy(this);
			return childObj;		
		}

		/// <summary> オブジェクト種別 </summary>
		public override GeoObjTypes ObjType
		{
			get { return GeoObjTypes.Img; }
		}	
		#endregion---------------->		
	}
}
