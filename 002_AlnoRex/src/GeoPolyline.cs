/*
 * Stores a line feature as one or more parts, each a flat array of interleaved x,y doubles held in
 * the jagged array m_points, which is null when there are no parts. It implements the GeoObject
 * contract for lines: bounds, cloning, coordinate conversion, shape-file round trips and hit
 * tests. AddPoints and RemovePoints rebuild the outer array but keep the existing part arrays. The
 * hit tests hand the geometry to LanvinexMath and only combine its per-point or per-segment
 * results into a yes/no answer or a flag.
 */
using System;
using System.Text;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert.Shape;

namespace AlnoRex
{
    /// <summary>
    /// 線オブジェクトクラス
    /// </summary>
    public class GeoPolyline : GeoObject
    {
        public GeoPolyline() {
        }
        /// <summary>
        /// 明示的なクリア
        /// </summary>
        public override void Clear()
        {
            base.Clear();
        }
        #region GeoObject implimentions
        /// <summary>
        /// クローン 
        /// </summary>
        public override GeoObject Clone()
        {
            // The concrete type is created first so the clone stays a GeoPolyline; the base Copy
            // then fills it from this object.
            GeoObject obj = new GeoPolyline();
            obj.Copy(this);
            return obj;
        }
        /// <summary>
        /// オブジェクトタイプ
        /// </summary>
        public override GeoObjTypes ObjType
        {
            get { return GeoObjTypes.Lin; }
        }
        /// <summary>
        /// 外接矩形
        /// </summary>
        public override double[] Bounds
        {
            get
            {
                // The result order is {minX, minY, maxX, maxY}, and it stays all zeros when there
                // are no parts. Example: the points (1,5) and (3,2) give {1,2,3,5}.
                double[] b = { 0.0, 0.0, 0.0, 0.0 };
                if (m_points != null && m_points.Length > 0) {
                    for (int i = 0; i < m_points.Length; ++i) {
                        double[] vp = m_points[i];
                        // The box is seeded from the first vertex of the first part rather than
                        // from zero, so it is not stretched to the origin; later vertices and
                        // parts only widen it.
                        if (i == 0) { 
                            b[2] = b[0] = vp[0];
                            b[3] = b[1] = vp[1];
                        }
                        // Length/2 is the vertex count, so a trailing odd element is ignored.
                        for (int j = 0; j < vp.Length / 2; ++j) {
                            b[0] = Math.Min(b[0], vp[j * 2]);
                            b[1] = Math.Min(b[1], vp[j * 2 + 1]);
                            b[2] = Math.Max(b[2], vp[j * 2]);
                            b[3] = Math.Max(b[3], vp[j * 2 + 1]);
                        }
                    }
                }
                return b;
            }
        }
        #endregion GeoObject implimentions

        #region points manipulation
        /// <summary>
        /// ポイント列を設定する
        /// </summary>
        public int SetPoints(int count, double[] points) {
            // Replaces every existing part with a single one. The outer array is reused only when
            // it already has exactly one slot. points must hold at least count*2 values or
            // Array.Copy throws.
            if (m_points == null || m_points.Length != 1) m_points = new double[1][];
            m_points[0] = new double[count * 2];
            Array.Copy(points, 0, m_points[0], 0, count * 2);
            return 0;
        }
        /// <summary>
        /// ポイント列を追加する
        /// </summary>
        public int AddPoints(int count, double[] points) {
            // With no parts yet, the first added part is stored exactly as SetPoints would store
            // it.
            if (m_points == null || m_points.Length == 0) return SetPoints(count, points);

            // Builds an outer array one slot longer, keeps the existing part arrays by reference
            // and appends a value copy of the new coordinates, so later edits to the caller's
            // array do not reach the stored part.
            double[][] newpoints = new double[m_points.Length + 1][];
            for (int i = 0; i < m_points.Length; ++i) newpoints[i] = m_points[i];
            newpoints[m_points.Length] = new double[count*2];
            Array.Copy(points, 0, newpoints[m_points.Length],0, count * 2);
            m_points = newpoints;
            return 0;
        }
        /// <summary>
        /// ポイント列を削除する
        /// </summary>
        public void RemovePoints(int index) {
            // An index at or past the part count is ignored.
            if (m_points == null || m_points.Length == 0 || index >= m_points.Length) return;
            // Removing the only part sets m_points back to null rather than to an empty array,
            // which is the no-parts state the other members check for.
            if (m_points.Length == 1 && index == 0) {
                m_points = null;
            } else {
                // The remaining parts keep their relative order, and n tracks the next free slot
                // so the removed one is skipped. Example: parts {A,B,C} with index 1 become {A,C}.
                double[][] newpoints = new double[m_points.Length - 1][];
                int n = 0;
                for (int i = 0; i < m_points.Length; ++i) {
                    if (i == index) continue;
                    newpoints[n] = m_points[i];
                    ++n;
                }
                m_points = newpoints;
            }
        }
        /// <summary>
        /// ポイント列を指定して記憶しているポイント列の要素数を得る
        /// </summary>
        public int PointCount(int index) {
            // A missing array or an out-of-range index yields 0 instead of throwing.
            if (m_points != null && index >= 0 && index < m_points.Length)
                return m_points[index].Length / 2;
            return 0;
        }
        /// <summary>
        /// ポイント列
        /// </summary>
        public double[][] Points {
            // Returns the stored array itself, so callers that edit it change this object
            // directly.
            get { return m_points; }
        }

        #endregion points manipulation
        /// <summary>
        /// 座標変換
        /// </summary>
        public override void CnvCoord(GeoTransrator tr)
        {
            // Each part is handed to the transformer with its own vertex count. PartsCount comes
            // from the base class and must agree with m_points.
            for (int i = 0; i < PartsCount; ++i) { 
                tr.Convert(PointCount(i), Points[i]);
            }
        }
        /// <summary>
        /// SHP ファイルエンティティから変換する
        /// </summary>
        public override bool FromShape(ShapeEntity ent)
        {
            // Both entity kinds are read through ShpPolyLine. Any other entity leaves this object
            // untouched and returns false.
            if (ent is ShpPolyLine || ent is ShpPolygon) {
                ShpPolyLine poly = (ShpPolyLine)ent;
                m_points = new double[poly.PartsCount][];
                for (int i = 0; i < poly.PartsCount;++i) { 
                    int s = poly.Parts[i];
                    // Parts holds the start vertex of each part, so a part runs up to the next
                    // start and the last part runs to PointCount. Example: Parts {0,3} with
                    // PointCount 7 gives parts of 3 and 4 vertices.
                    int c = ((i+1) == poly.PartsCount) ? poly.PointCount - s : poly.Parts[i+1] - s;
                    m_points[i] = new double[c * 2];
                    // The source offset and the length are counted in doubles, which is why the
                    // vertex indexes are doubled.
                    Array.Copy(poly.Points, s * 2, m_points[i], 0, m_points[i].Length);
                }
                // ArrayList.Clone is shallow: the list is new, but its attribute objects are
                // shared with the entity.
                m_extAttrs = (System.Collections.ArrayList)poly.Attrs.Clone();
                return true;
            }
            return false;
        }
        /// <summary>
        /// SHP ファイルエンティティに変換する
        /// </summary>
        public override ShapeEntity ToShape()
        {
            // Each part becomes one part of the new entity, in the same order.
            ShpPolyLine poly = new ShpPolyLine();
            for (int i = 0; i < PartsCount; ++i) {
                poly.AddPoints(PointCount(i), Points[i]);
            }
            // Attributes are copied only when present; otherwise the entity keeps the value its
            // constructor gave it.
            if (m_extAttrs != null) poly.Attrs = (System.Collections.ArrayList)m_extAttrs.Clone();
            return poly;
        }

        /// <summary>
        /// 要素数の最も多いパーツを先頭に移動する
        /// </summary>
        public void OrderByPointCount() {
            // Only the longest part is sure to reach index 0; the others are reordered by the
            // swaps. Example: lengths {4,6,10} become {6,4,10} at i=1 and then {10,4,6} at i=2. On
            // a tie the earlier part stays in front, because the test is strict.
            if (m_points == null || m_points.Length <= 1) return;
            for (int i = 1; i < m_points.Length; ++i) {
                if (m_points[i].Length > m_points[0].Length) { 
                    double[] t = m_points[0];
                    m_points[0] = m_points[i];
                    m_points[i] = t;
                }
            }
        }

        #region GeoObject methods

        /// <summary>
        /// 矩形範囲テスト
        /// </summary>
        public override bool HitTestInRect(Boundary boundary, double[] rect)
        {
            // rect is {minX, minY, maxX, maxY}, and points on an edge count as inside.
            if (m_points == null) return false;
            int inside = 0;
            int outside = 0;
            for (int i = 0; i < m_points.Length; i++)
            {
                double[] points = m_points[i];
                for (int n = 0; n < points.Length / 2; n++)
                    if (points[n * 2] >= rect[0] && points[n * 2] <= rect[2] &&
                        points[n * 2 + 1] >= rect[1] && points[n * 2 + 1] <= rect[3]) inside++;
                    else outside++;
            }
            // Inner succeeds only when no vertex lies outside, so parts that hold no vertices also
            // pass.
            if (boundary == Boundary.Inner)
            {
                return outside == 0;
            }
            // InnerOrCross first accepts any vertex inside. When no vertex is inside, a segment
            // can still pass through the rectangle, and the edge test below checks for that.
            if (boundary == Boundary.InnerOrCross)
            {
                if (inside > 0 && outside == 0) return true; // 内部に完全にある
                if (inside > 0 && outside > 0) return true; // 一部内部にある
                // The rectangle as a closed ring of five points, with the first corner repeated at
                // the end, in the flat x,y form that LanvinexMath takes.
                double[] array = { 
                        rect[0], rect[1], rect[2], rect[1], rect[2], rect[3], rect[0], rect[3], rect[0], rect[1]
                    };
                for (int i = 0; i < m_points.Length; i++)
                {
                    double[] points = m_points[i];
                    // Segments join consecutive vertices, so a part with n vertices gives n-1
                    // segments.
                    for (int n = 0; n < points.Length / 2 - 1; n++)
                    {
                        // A cheap bounding-box check skips segments that cannot touch the
                        // rectangle before the costlier call is made.
                        double xmin = Math.Min(points[2 * n], points[2 * n + 2]);
                        double xmax = Math.Max(points[2 * n], points[2 * n + 2]);
                        if (xmax < rect[0] || xmin > rect[2]) continue;
                        double ymin = Math.Min(points[2 * n + 1], points[2 * n + 3]);
                        double ymax = Math.Max(points[2 * n + 1], points[2 * n + 3]);
                        if (ymax < rect[1] || ymin > rect[3]) continue;
                        int r = LanvinexMath.IsLineInsideArea(points[2 * n], points[2 * n + 1],
                            points[2 * n + 2], points[2 * n + 3], 5, array);
                        if (r == 2) return true; // 交差
                    }
                }
            }
            // Any other Boundary value ends here as a miss, as does InnerOrCross when no crossing
            // is found.
            return false;
        }
        /// <summary>
        /// 多角形内のヒットテスト
        /// </summary>
        public override bool HitTestInArea(Boundary boundary, int pointCount, double[] area)
        {
            if (m_points == null) return false;
            bool counter_clock = false;
            // When IsClockwise reports true, the caller's area array is reversed in place so
            // LanvinexMath always sees one winding. Every return below reverses it back, so the
            // caller's array is unchanged afterwards. Any new early return must restore it the
            // same way.
            counter_clock = LanvinexMath.IsClockwise(pointCount, area);
            if (counter_clock) LanvinexMath.ReversePoints(pointCount, area);
            if (boundary == Boundary.Inner)
            {
                // Inner fails as soon as any vertex gets the result 3 from IsPointInsideArea;
                // otherwise every vertex has passed.
                for (int i = 0; i < m_points.Length; i++)
                {
                    double[] points = m_points[i];
                    for (int n = 0; n < points.Length / 2; n++)
                        if (LanvinexMath.IsPointInsideArea(points[n * 2], points[n * 2 + 1], pointCount, area) == 3)
                        {
                            if (counter_clock) LanvinexMath.ReversePoints(pointCount, area);
                            return false;
                        }
                }
                if (counter_clock) LanvinexMath.ReversePoints(pointCount, area);
                return true;
            }
            else
            {
                // flag records the first segment's result. The line counts as a hit when any
                // segment returns 2 or when two segments disagree; otherwise it is a hit only when
                // every segment returned 1. Parts with fewer than two vertices give no segments,
                // so flag can stay -1 and the result is false.
                int flag = -1;
                for (int i = 0; i < m_points.Length; i++)
                {
                    double[] points = m_points[i];
                    for (int n = 0; n < points.Length / 2 - 1; n++)
                    {
                        int r = LanvinexMath.IsLineInsideArea(points[n * 2], points[n * 2 + 1],
                                points[n * 2 + 2], points[n * 2 + 3], pointCount, area);
                        if (r == 2) {
                            if (counter_clock) LanvinexMath.ReversePoints(pointCount, area);
                            return true; // 当たり
                        }
                        if (flag < 0) flag = r;
                        else
                        {
                            if (r != flag) {
                                if (counter_clock) LanvinexMath.ReversePoints(pointCount, area);
                                return true;
                            }
                        }
                    }
                }
                if (counter_clock) LanvinexMath.ReversePoints(pointCount, area);
                return flag == 1;
            }
        }

        /// <summary>
        /// 折れ線と領域の辺との交点のヒットテスト
        /// </summary>
        public override bool HitTestIsCross(double band, int pointCount, double[] area, ref double cx, ref double cy)
        {
            // A polyline with no parts never crosses.
            if (m_points == null) return false;
            // Each edge of area, taken from consecutive vertices, is tested against the whole
            // part. cx and cy are left as IsLinePolylineCross set them for the first crossing
            // found.
            for (int i = 0; i < m_points.Length; i++) {
                double[] points = m_points[i];

                // pointCount counts the vertices of area, so pointCount-1 edges are tested. An
                // edge closing back to the first vertex is included only if area repeats its first
                // point at the end.
                for (int n = 0; n < pointCount - 1; ++n)
                {
                    bool r = LanvinexMath.IsLinePolylineCross(area[2 * n], area[2 * n + 1], area[2 * n + 2], area[2 * n + 3],
                        points.Length / 2, points, ref cx, ref cy);
                    if (r) return r;
                }
            }
            return false;
        }
        public bool HitTestIsHLineCross(double band, double xs, double ys, double xe, ref double cx, ref double cy)
        {
            // Tests a horizontal segment from xs to xe at height ys against each part. It stops at
            // the first part that crosses it, leaving cx and cy as that call set them.
            for (int i = 0; i < m_points.Length; i++)
            {
                double[] points = m_points[i];

               bool r = LanvinexMath.IsHLinePolylineCross(xs, ys, xe,
                        points.Length / 2, points, ref cx, ref cy);
                if (r) return r;
            }
            return false;
        }

        /// <summary>
        /// 交点のアレイを得る（厚みを持たない場合）
        /// </summary>
        public int GetCrossPoints(double band, int pointCount, double[] area, System.Collections.ArrayList crossPoints)
        {
            // crossPoints is cleared first, so afterwards it holds only this call's intersections,
            // gathered across all parts and all area edges.
            if (m_points == null || crossPoints == null) return 0;
            crossPoints.Clear();

            int sum = 0;
            for (int i = 0; i < m_points.Length; i++) {
                double[] points = m_points[i];

                for (int n = 0; n < pointCount - 1; ++n)
                {
                    int nc = LanvinexMath.GetLinePolylineCross(area[2 * n], area[2 * n + 1], area[2 * n + 2], area[2 * n + 3],
                        points.Length / 2, points, crossPoints);
                    // Only positive counts are added to the returned total.
                    if (nc > 0) 
                        sum+=nc;
                }
            }
            return sum;
        }

        /// <summary>
        /// 点要素が交差しているかどうか
        /// 0:非交差、1:始点付近で交差、2:終点付近で交差、3:両端で交差
        /// </summary>
        public override int HitTestIsJoint(double band, double x, double y)
        {
            // Only the first part is examined, since the loop stops after i = 0. A match needs
            // both coordinates within band of the endpoint, which makes a square tolerance.
            // Example: with band 1 and a first part starting at (10,10), the point (10.5,9.2)
            // gives 1; if the part also ends at (10,10), the result is 3.
            if (m_points == null || m_points.Length == 0) return 0;
            int flag = 0;
            for (int i = 0; i < 1; i++) { 
                double[] points = m_points[i];
                if (Math.Abs(points[0] - x) <= band && Math.Abs(points[1] - y) <= band) flag = 1;
                if (Math.Abs(points[points.Length - 2] - x) <= band && Math.Abs(points[points.Length - 1] - y) <= band) flag += 2;
            }
            return flag;
        }

        /// <summary>
        /// 点からこの線要素までの最小距離を求める
        /// </summary>
        public override double DistanceFrom(double x, double y) {
            // The value from PolylineNear is passed through Math.Sqrt, so it is treated as a
            // squared distance, and the smallest one over all parts wins. tx and ty are scratch
            // outputs that are not returned. A null m_points returns -1.
            if (m_points == null) return -1;
            double tx=0, ty=0;
            double dist = -1.0;
            for (int i = 0; i < m_points.Length; i++)
            {
                double[] points = m_points[i];
                double d = LanvinexMath.PolylineNear(x, y, points.Length/2, points, ref tx, ref ty);
                if (dist < 0 || d < dist) dist = d;
            }
            return Math.Sqrt(dist);
        }
        #endregion GeoObject impleimentaions
    }
}
