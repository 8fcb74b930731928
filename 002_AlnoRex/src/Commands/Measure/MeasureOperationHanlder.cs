/*
 * Runs the interactive measuring operation on the active map view in one of two modes held in
 * m_mode. In mode 1 a MeasureMarker is built point by point from mouse clicks. In mode 2 the first
 * part of a clicked line or polygon is copied into a new MeasureMarker. OnStart registers the
 * guide buttons and resets to mode 1; clicks and keys then go through OnClick and OnKeyDown, and
 * UpdateGuideMessage refreshes the prompt after each step. The marker being built is shared
 * through m_currentMarker, the rubber line follows its newest point, and OnExit removes every
 * MeasureMarker from the current map.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AlnoRex.Markers;

namespace AlnoRex.Commands.Measure
{
    public class MeasureOperationHanlder : MapViewDefaultEventHandler
    {
        public MeasureOperationHanlder()
        {
            // Blue is only the colour until the first point is clicked; OnClickMode1 then copies
            // the new marker's colour into the rubber line.
            m_lineRubber.Color = System.Drawing.Color.Blue;
        }

        //オペレーション呼び出し時の処理
        public override void OnStart(string args)
        {
            bool res = GIS.IsLangJp;

            MapView.ActiveMapView.ShowGuideButton(0, res ? "切替" : "Change", new EventHandler(GuideButtonClick));
            MapView.ActiveMapView.ShowGuideButton(1, res ? "クリア" : "Clear", new EventHandler(GuideButtonClearClick));
            MapView.ActiveMapView.ShowGuideButton(2, res ? "ラベル切替" : "Change Lavel", new EventHandler(GuideButtonDistanceClick));

            // A marker left from an earlier run is dropped here, so the first left click starts a
            // new marker instead of extending the old one.
            m_currentMarker = null;
            m_mode = 1;

            UpdateGuideMessage();

            base.OnStart(args);
        }
        //オペレーション終了時の処理
        public override void OnExit()
        {
            MapView.ActiveMapView.HideGuide();

            //計測図形の消去
            if (GIS.Maps.Current != null)
            {
                // The index is stepped back after each RemoveAt so the marker shifted into
                // position i is also checked; without that, of two adjacent MeasureMarkers the
                // second would stay on the map.
                for (int i = 0; i < GIS.Maps.Current.Markers.Count; i++)
                {
                    GeoMarker gm = (GeoMarker)GIS.Maps.Current.Markers[i];
                    if (gm is MeasureMarker)
                    {
                        GIS.Maps.Current.Markers.RemoveAt(i);
                        i--;
                    }
                }
            }

            m_currentMarker = null;
            MapView.ActiveMapView.Redraw();

            base.OnExit();
        }
        private void UpdateGuideMessage()
        {
            bool res = GIS.IsLangJp;

            // In mode 1 the prompt mentions the Enter key only once the current marker has two or
            // more points.
            if (m_mode == 1)
            {
                if (m_currentMarker != null && m_currentMarker.PointCount > 1)
                    MapView.ActiveMapView.ShowGuide(res ? "マウスで点を指定してください。[Enter]キーで確定します。" : "Click a point, and fix it with [Enter] key.", res ? "[ESC]キーで終了します。" : "Exit with [ESC] key.");
                else
                    MapView.ActiveMapView.ShowGuide(res ? "計測を行います。マウスで点を指定してください。" : "Click a point(s) for measurement.", res ? "[ESC]キーで終了します。" : "Exit with [ESC] key.");
            }
            else if (m_mode == 2)
            {
                MapView.ActiveMapView.ShowGuide(res ? "要素から計測を行います。マウスで要素を選択してください。" : "Click a entity for measurement.", res ? "[ESC]キーで終了します。" : "Exit with [ESC] key.");
            }
        }
        private void GuideButtonClick(object sender, EventArgs e)
        {
            // Switching mode abandons the measurement in progress: the marker stays on the map
            // with its points, but it is no longer extended and the rubber line is removed.
            if (m_currentMarker != null)
            {
                m_currentMarker = null;
                MoveRubberItems.Remove(m_lineRubber);
                MapView.ActiveMapView.Redraw();
            }
            if (m_mode == 1)
                m_mode = 2;
            else if (m_mode == 2)
                m_mode = 1;

            UpdateGuideMessage();
        }
        private void GuideButtonClearClick(object sender, EventArgs e)
        {
            // Unlike OnExit, this removes the measurement markers but keeps the operation running,
            // so the guide buttons and the current mode are unchanged.
            if (m_currentMarker != null)
            {
                m_currentMarker = null;
                MoveRubberItems.Remove(m_lineRubber);
            }
            //計測図形の消去
            if (GIS.Maps.Current != null)
            {
                for (int i = 0; i < GIS.Maps.Current.Markers.Count; i++)
                {
                    GeoMarker gm = (GeoMarker)GIS.Maps.Current.Markers[i];
                    if (gm is MeasureMarker)
                    {
                        GIS.Maps.Current.Markers.RemoveAt(i);
                        i--;
                    }
                }
            }

            MapView.ActiveMapView.Redraw();

            UpdateGuideMessage();
        }
        private void GuideButtonDistanceClick(object sender, EventArgs e)
        {
            // Each click advances through four label settings, 0 to 3 and then back to 0: all
            // three labels, then only S, only D, only L. The flags are static on MeasureMarker, so
            // they apply to every measure marker, and the redraw shows the change at once.
            m_showLavelMode++;
            if (m_showLavelMode > 3)
                m_showLavelMode = 0;

            if (m_showLavelMode == 0)
            {
                MeasureMarker.ShowLavelS = true;
                MeasureMarker.ShowLavelD = true;
                MeasureMarker.ShowLavelL = true;
            }
            else if (m_showLavelMode == 1)
            {
                MeasureMarker.ShowLavelS = true;
                MeasureMarker.ShowLavelD = false;
                MeasureMarker.ShowLavelL = false;
            }
            else if (m_showLavelMode == 2)
            {
                MeasureMarker.ShowLavelS = false;
                MeasureMarker.ShowLavelD = true;
                MeasureMarker.ShowLavelL = false;
            }
            else if (m_showLavelMode == 3)
            {
                MeasureMarker.ShowLavelS = false;
                MeasureMarker.ShowLavelD = false;
                MeasureMarker.ShowLavelL = true;
            }

            MapView.ActiveMapView.Redraw();

            UpdateGuideMessage();
        }
        //マウスによるクリック操作を連携する
        public override void OnClick(object sender, MouseEventArgs e)
        {
            // Any mode other than 1 is treated as entity picking. The guide is refreshed after the
            // click, so adding the second point, for example, switches the mode 1 prompt to the
            // Enter message.
            if (m_mode == 1)
                OnClickMode1(sender, e);
            else
                OnClickMode2(sender, e);

            base.OnClick(sender, e);
            UpdateGuideMessage();
        }
        private void OnClickMode1(object sender, MouseEventArgs e)
        {
            bool res = GIS.IsLangJp;
            MapView mapView = MapView.ActiveMapView;
            MapSource map = GIS.Maps.Current;
            if (mapView == null || map == null)
            {
                MessageBox.Show(res ? "地図セットで地図データを選択してください。" : "Select map data on Map set view.");
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                //現在の座標を求める
                PointF pf = mapView.ScreenToSystem(e.X, e.Y);
                //始めて無いなら計側図形作成
                if (m_currentMarker == null)
                {
                    // The marker is created on the first left click and added to the map at once,
                    // so each point is drawn as soon as it is added.
                    m_currentMarker = new MeasureMarker();
                    map.Markers.Add(m_currentMarker);
                    m_lineRubber.Color = m_currentMarker.Color;
                }
                //図形に追加
                m_currentMarker.AddPoint(pf.X, pf.Y);
                //最初なら追加
                if (m_currentMarker.PointCount == 1)
                    MoveRubberItems.Add(m_lineRubber);
                //ラバー位置の設定
                m_lineRubber.X = pf.X;
                // The rubber line is anchored at the newest point; it joins MoveRubberItems only
                // when the first point is added, and later clicks just move its anchor.
                m_lineRubber.Y = pf.Y;
                mapView.Redraw();
            }
            else if (e.Button == MouseButtons.Right)
            {
                // A right click takes back the last point. When no points remain, the rubber line
                // is removed, but the empty marker stays in the map and in m_currentMarker, so the
                // next left click continues in it.
                if (m_currentMarker != null && m_currentMarker.PointCount > 0)
                {
                    m_currentMarker.RemovePoint(-1);
                    if (m_currentMarker.PointCount > 0)
                    {
                        PointF pf = m_currentMarker.GetPoint(-1);
                        m_lineRubber.X = pf.X;
                        m_lineRubber.Y = pf.Y;
                    }
                    else
                    {
                        MoveRubberItems.Remove(m_lineRubber);
                    }
                    mapView.Redraw();
                }
            }
        }

        private void OnClickMode2(object sender, MouseEventArgs e)
        {
            bool res = GIS.IsLangJp;
            MapView mapView = MapView.ActiveMapView;
            MapSource map = GIS.Maps.Current;
            PointF pf = mapView.ScreenToSystem(e.X, e.Y);
            // Mode 2 needs at least one layer chosen as current, because only those layers are
            // searched.
            if (map == null || map.CurrentLayerIDs.Count == 0)
            {
                MessageBox.Show(res ? "「地図セット」で計測の対象となるレイヤを選択してください。" : "Select a layer on Map set view for measurement.");
                return;
            }
            if (e.Button == MouseButtons.Left)
            {
                GeoSearchPoint sp = new GeoSearchPoint();
                sp.Layers.AddRange(map.CurrentLayerIDs);
                sp.X = pf.X;
                sp.Y = pf.Y;
                sp.IsPolygon = true;

                // Polygons are searched first; only when none is found at the click is the search
                // repeated with IsPolygon off.
                map.Search(sp);
                if (sp.Results.Count == 0)
                {
                    sp.IsPolygon = false;
                    map.Search(sp);
                }
                if (sp.Results.Count > 0)
                {
                    MeasureMarker lm = new MeasureMarker();
                    // Only the first hit is measured. Points[0] holds interleaved x,y values, so a
                    // length of 6 gives three points: (x0,y0), (x1,y1), (x2,y2). Object types
                    // other than Lin and Pgn add nothing.
                    GeoObject o = map.GetGeoObject((GeoObjID)sp.Results[0]);
                    switch (o.ObjType)
                    {
                        case GeoObjTypes.Lin:
                            {
                                GeoPolyline p = (GeoPolyline)o;
                                for (int i = 0; i < p.Points[0].Length / 2; i++)
                                    lm.AddPoint(p.Points[0][2 * i], p.Points[0][2 * i + 1]);
                                GIS.Maps.Current.Markers.Add(lm);
                                mapView.Redraw();
                                break;
                            }
                        case GeoObjTypes.Pgn:
                            {
                                GeoPolygon p = (GeoPolygon)o;
                                for (int i = 0; i < p.Points[0].Length / 2; i++)
                                    lm.AddPoint(p.Points[0][2 * i], p.Points[0][2 * i + 1]);
                                GIS.Maps.Current.Markers.Add(lm);
                                mapView.Redraw();
                                break;
                            }
                    }

                }
            }
        }
        //mapView.KeyDownリスナー
        public override void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter finishes the current measurement: the marker stays on the map, and the next
            // left click starts a new one.
            if (e.KeyData == Keys.Enter)
            {
                m_currentMarker = null;
                MoveRubberItems.Remove(m_lineRubber);
                MapView.ActiveMapView.Redraw();
            }
            else if (e.KeyData == Keys.Back)
            {
                // Backspace is turned into a right click and routed through OnClick, so in mode 1
                // it removes the last point and also refreshes the guide.
                MouseEventArgs mouse = new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0);
                OnClick(sender, mouse);
            }
            base.OnKeyDown(sender, e);
        }

        /// <summary>
        /// 1 for point-by-point measuring, 2 for measuring a picked line or polygon;
        /// GuideButtonClick toggles between them.
        /// </summary>
        private int m_mode = 1;
        /// <summary>
        /// Static, so the marker in progress is shared by every instance of this handler rather
        /// than owned by one.
        /// </summary>
        static private MeasureMarker m_currentMarker = null;
        private LineRubberItem m_lineRubber = new LineRubberItem();
        private int m_showLavelMode = 0;
    }
}
