/*
 * Defines point-shaped map objects. GeoPoint holds one coordinate pair (m_x, m_y) and implements
 * the GeoObject geometry hooks for it: converting to and from ShpPoint shape records, transforming
 * coordinates in place, and answering rectangle, polygon, snapping and distance queries. GeoText
 * reuses all of that geometry and differs only in reporting the Str object type and cloning into a
 * GeoText.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

using AlnoRex.Coordinate;
using AlnoRex.DataConvert.Shape;

namespace AlnoRex
{
    /// <summary>
    /// ベクタ形式点オブジェクト
    /// </summary>
    public class GeoPoint : GeoObject
    {
        /// <summary>コンストラクタ</summary>
        public GeoPoint() : base()
        {
            Clear();
        }
        /// <summary>複製オブジェクトを作成する</summary>
        /// <returns>複製オブジェクト</returns>
        public override GeoObject Clone()
        {
            // Builds an object of this exact class and lets Copy fill it; GeoText overrides this
            // so its copies keep their type.
            GeoObject obj = new GeoPoint();
            obj.Copy(this);
            return obj;
        }


        /// <summary>オブジェクトの型を返す。</summary>
        public override GeoObjTypes ObjType { get { return GeoObjTypes.Pnt; } }
        /// <summary>オブジェクトの範囲 [0]:lbX,[1]:lbY,[2]:rtX,[3]:rtY</summary>
        public override double[] Bounds
        {
            get 
            { 
                // A point's extent is a zero-size rectangle, e.g. (3, 4) gives {3, 4, 3, 4}; a new
                // array is returned on every call.
                double[] d = { m_x, m_y, m_x, m_y };
                return d;
            }
        }


        /// <summary>座標を変換する</summary>
        /// <param name="tr">座標を変換オブジェクト</param>
        public override void CnvCoord(GeoTransrator tr)
        {
            // The transform writes the new coordinates straight back into m_x and m_y.
            tr.Convert(ref m_x, ref m_y);
        }


        /// <summary>シェープのデータから属性を取得する </summary>
        /// <param name="ent">シェープデータ</param>
        /// <returns>成否。タイプが当てはまないときにfalse。</returns>
        /// <remarks>描画属性設定済み</remarks>
        public override bool FromShape(ShapeEntity ent)
        {
            // Any shape other than ShpPoint is rejected and leaves this object unchanged.
            if (ent is ShpPoint)
            {
                ShpPoint pnt = (ShpPoint)ent;
                m_x = pnt.X;
                m_y = pnt.Y;
                // ArrayList.Clone is shallow: the list is new, but its attribute elements are
                // shared with the shape.
                m_extAttrs = (ArrayList)pnt.Attrs.Clone();
                return true;
            }
            return false;
        }
        /// <summary>オブジェクトをシェープファイルのデータとして取得する</summary>
        /// <returns>シェープデータ</returns>
        public override ShapeEntity ToShape()
        {
            ShpPoint pnt = new ShpPoint();
            pnt.X = m_x;
            pnt.Y = m_y;
            // When this point has no attributes, Attrs keeps whatever the new ShpPoint starts
            // with.
            if (m_extAttrs != null) pnt.Attrs = (ArrayList)m_extAttrs.Clone();
            return pnt;
        }

        /// <summary>オブジェクトのヒットテストを行う。</summary>
        /// <param name="boundary">ワールド座標</param>
        /// <param name="rect">ワールド領域</param>
        /// <returns>領域内ならtrue</returns>
        public override bool HitTestInRect(Boundary boundary, double[] rect)
        {
            // Edges are inclusive; the boundary argument takes no part in the test.
            return m_x >= rect[0] && m_x <= rect[2]
                && m_y >= rect[1] && m_y <= rect[3];
        }
        /// <summary>オブジェクトのヒットテストを行う。境界周辺を含む</summary>
        /// <param name="boundary">ワールド座標</param>
        /// <param name="pointCount">ワールド領域の頂点数</param>
        /// <param name="area">ワールド領域</param>
        /// <returns>領域内で境界上を含めばtrue</returns>
        public override bool HitTestInArea(Boundary boundary, int pointCount, double[] area) 
        {
            int rt = LanvinexMath.IsPointInsideArea(m_x,m_y,pointCount,area);
            // Only results 1 and 2 of the helper count as a hit; any other result gives false.
            return (rt == 1 ||
                    rt == 2);
        }
        /// <summary>オブジェクトのヒットテストを行う。境界線が交差したときはその座標を返す</summary>
        /// <param name="band">許容距離（世界座標）</param>
        /// <param name="pointCount">ワールド領域の頂点数</param>
        /// <param name="area">ワールド領域 [0],[1]は最終区間の終端座標</param>
        /// <param name="cx">交点（世界座標）</param>
        /// <param name="cy">交点（世界座標）</param>
        /// <returns>領域境界と交差したらtrue</returns>
        public override bool HitTestIsCross(double band, int pointCount, double[] area, ref double cx, ref double cy)
        {
            // A point has no edge to cross, so this returns false and leaves cx and cy untouched.
            return false;
        }

        /// <summary>指定位置に端点もしくは点が有るかを判定する</summary>
        /// <param name="band">許容距離（世界座標）</param>
        /// <param name="x">位置（世界座標）</param>
        /// <param name="y">位置（世界座標）</param>
        /// <returns>点オブジェクトならば1、それ以外は0</returns>
        public override int HitTestIsJoint(double band, double x, double y)
        {
            // The tolerance is a square, not a circle: with band 1, a point at (0, 0) matches
            // (0.9, 0.9) although the straight distance is about 1.27.
            return (Math.Abs(m_x - x) <= band &&
                    Math.Abs(m_y - y) <= band) ? 1 : 0;
        }

        /// <summary>指定位置からの距離の二乗を返す</summary>
        /// <param name="x">位置（世界座標）</param>
        /// <param name="y">位置（世界座標）</param>
        public override double DistanceFrom(double x, double y)
        {
            // Squared, so no square root is taken: a point at (0, 0) measured from (3, 4) gives
            // 25, not 5.
            return (x - m_x) * (x - m_x) + (y - m_y) * (y - m_y);
        }

    }

    /// <summary>
    /// ベクタ形式点オブジェクト
    /// </summary>
    public class GeoText : GeoPoint
    {
        /// <summary>コンストラクタ</summary>
        public GeoText() : base()
        {
        }
        /// <summary>複製オブジェクトを作成する</summary>
        /// <returns>複製オブジェクト</returns>
        public override GeoObject Clone()
        {
            // Same as GeoPoint.Clone but creates a GeoText, so copies report GeoObjTypes.Str.
            GeoObject obj = new GeoText();
            obj.Copy(this);
            return obj;
        }

        /// <summary>オブジェクトの型を返す。</summary>
        public override GeoObjTypes ObjType { get { return GeoObjTypes.Str; } }
    }
}
