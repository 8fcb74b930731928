/*
 * A marker holding a single growing polyline, stored as one flat x,y array in part 0, that draws
 * it as a line using its own legend. AddPoint appends a vertex, and RemovePoint drops one by
 * rebuilding the array. Draw skips polylines with fewer than two points, and the marker never
 * reports a hit.
 */
using System;
using System.Drawing;

namespace AlnoRex.Markers
{
    /// <summary>
    /// 折れ線描画を表すマーカーです。
    /// </summary>
    public class AddPolylineMarker : GeoMarker
    {
        /// <summary>
        /// 折れ線。
        /// </summary>
        public GeoPolyline Polyline = new GeoPolyline();

        /// <summary>
        /// 描画に適用するスタイル。
        /// </summary>
        public GeoLegend Legend = new GeoLegend();

        /// <summary>
        /// AddPolylineMarker の新しいインスタンスを初期化します。
        /// </summary>
        public AddPolylineMarker()
        {
        }

        /// <summary>
        /// 折れ線に要素を追加します。
        /// </summary>
        public void AddPoint(double x, double y)
        {
            // Point counts and coordinates are read from part 0 only.
            int cnt = Polyline.PointCount(0);
            if (cnt == 0)
            {
                // The first point also becomes the marker's own X and Y. Later additions and
                // removals leave them unchanged.
                X = x;
                Y = y;
                Polyline.Clear();
                Polyline.SetPoints(1, new double[] { x, y });
            }
            else
            {
                // Appending copies the existing pairs into an array two items longer. With 2
                // points, the new array has 6 items and the new point goes at indexes 4 and 5.
                double[] pts = new double[cnt * 2 + 2];
                Array.Copy(Polyline.Points[0], pts, cnt * 2);
                pts[cnt * 2] = x;
                pts[cnt * 2 + 1] = y;
                cnt++;
                Polyline.SetPoints(cnt, pts);
            }
        }

        /// <summary>
        /// 折れ線の要素を削除します。
        /// </summary>
        public void RemovePoint(int index)
        {
            int cnt = Polyline.PointCount(0);
            if (cnt == 0) return;
            // Out-of-range indexes are ignored.
            if (index < 0 || index >= cnt) return;
            double[] pts = new double[cnt * 2 - 2];
            int c = 0;
            // Copies every pair except the removed one. Removing index 1 of 3 points keeps points
            // 0 and 2 as the new 0 and 1. Removing the only point leaves an empty array with a
            // count of 0.
            for (int i = 0; i < cnt; i++)
            {
                if (i != index)
                {
                    pts[2 * c] = Polyline.Points[0][2 * i];
                    pts[2 * c + 1] = Polyline.Points[0][2 * i + 1];
                    c++;
                }
            }
            Polyline.SetPoints(c, pts);
        }

        /// <summary>
        /// 折れ線の要素を全て削除します。
        /// </summary>
        public void Clear()
        {
            // X and Y are not reset here; the next AddPoint sets them again because the count is
            // then 0.
            Polyline.Clear();
        }

        /// <summary>
        /// 座標がマーカー上にあるかを調べます。
        /// </summary>
        /// <returns>常に false。</returns>
        public override bool HitTest(double x, double y)
        {
            return false;
        }

        /// <summary>
        /// 指定された MapRenderer でマーカーを描画します。
        /// </summary>
        public override void Draw(MapRenderer renderer, Graphics g)
        {
            if (Visible)
            {
                if (g != null && renderer != null)
                {
                    if (Polyline.PointCount(0) > 1)
                    {
                        MapRenderer.DrawParams
                            p = new MapRenderer.DrawParams();
                        p.Legend = Legend;
                        // This sets the type on the marker's own Legend, so the change stays after
                        // drawing.
                        p.Legend.LegendType = AlnoRex.GeoObjTypes.Lin;
                        p.DrawFirst = true;
                        renderer.DrawGeoObject(p, Polyline);
                        // A fresh DrawParams is created and disposed on each draw.
                        p.Dispose();
                    }
                }
            }
        }
    }
}
