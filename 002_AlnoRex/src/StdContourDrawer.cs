using System;
using System.Drawing;


namespace AlnoRex
{
    /// <summary>
    /// Draws marked contours with a grey pen and, at detailed scales, their value as a text label.
    /// </summary>
    public class StdContourDrawer : AttrCustomDrawer
    {
        // Custom drawers for contours
        private GeoLegend m_legendP = null;
        private GeoLegend m_legendS = null;

        public StdContourDrawer()
        {
            if (m_legendP == null)
            {
                // Legends for contours
                m_legendP = new GeoLegend(GeoObjTypes.PointLabel);
                m_legendP.PenColor = Color.DimGray;
                m_legendP.PenStyle = "Regular";
                m_legendP.PenWidth = 2.0;
                m_legendP.PenWidthUnit = "pixel";
            }

            if (m_legendS == null)
            {
                // Legends for contour attributes
                m_legendS = new GeoLegend(GeoObjTypes.Label);
                m_legendS.TextColor = Color.DimGray;
                m_legendS.TextFontName = GIS.Localizer.CurrentFontName;
                m_legendS.TextSize = 8.0;
                m_legendS.TextSizeUnit = "meter";
            }
        }

        // Draw contours and their attributes
        public override void DrawAttr(MapRenderer renderer, MapRenderer.DrawParams dp, GeoObject obj)
        {
            if (renderer != null && dp != null && obj != null)
            {
                if (obj is GeoPolyline)
                {
                    // Only polylines whose second extended attribute is exactly "1" are drawn; all
                    // others are skipped without any output.
                    if (obj.ExtAttrs.Count >= 2 && obj.ExtAttrs[1].ToString() == "1")
                    {
                        dp.Legend = m_legendP;
                        renderer.DrawGeoObject(dp, obj);
                        // The legend is cleared after each draw so the next object does not
                        // inherit this pen.
                        dp.Legend = null;

                        // Draw contour attribute
                        if (renderer.ViewArea.Scale <= 5000.0)
                        {
                            // Calculate contour inclination in view coordinates
                            GeoPolyline l = (GeoPolyline)obj;
                            // Halving the last point index picks the middle vertex, so the label sits
                            // near the centre of the line; for 7 points n is 3 and the label
                            // starts at the fourth point.
                            int n = (l.PointCount(0) - 1) / 2;
                            double xa = l.Points[0][2 * n];
                            double ya = l.Points[0][2 * n + 1];
                            // Reads the point after the middle one; with two points n is 0 and
                            // this takes the last point.
                            double xb = l.Points[0][2 * n + 2];
                            double yb = l.Points[0][2 * n + 3];
                            double ang = Math.Atan2(yb - ya, xb - xa);

                            // Prepare contour attribute display object
                            GeoText t = new GeoText();
                            if (obj.ExtAttrs.Count > 0)
                            {
                                t.Text = obj.ExtAttrs[0].ToString();
                                t.X = xa;
                                t.Y = ya;
                                // The label's base point is the middle vertex itself.
                                t.TextBasePos = 5;
                                dp.Legend = m_legendS;

                                // Draw background text
                                if (dp.Font == null) dp.DrawFirst = true;

                                renderer.DrawGeoObject(dp, t);

                                dp.Legend = null;
                            }
                        }
                    }
                }
            }
        }
    }
}
