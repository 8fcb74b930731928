/*
 * Runs a measurement command with two click modes and feeds a graph form through
 * MeasureInfoForm.TargetMarker and UpdateGraph. In mode 1, left clicks add points to a
 * MeasureMarker kept in the current map's marker list, with a rubber line anchored at the last
 * point. A right click or Backspace takes a point back, and Enter ends the marker. In mode 2, a
 * click picks a line or polygon feature and copies its vertices into a new marker. Guide buttons
 * switch modes, clear the measure markers, or show and hide the graph form, and OnExit removes
 * every MeasureMarker from the current map.
 */
using System;

using System.Collections.Generic;
using System.Windows.Forms;

using AlnoRex;
using AlnoRex.Markers;
using System.Drawing;

namespace AlnoRex.Commands.Measure {
  public class LongitudinalViewOperationHanlder : MapViewDefaultEventHandler {
    /// <summary>
    /// Marker being built in mode 1; null means the next left click starts a new one. Setting it to
    /// null only lets go of the marker, which stays on the map.
    /// </summary>
    private MeasureMarker CurrentMarker = null;
    /// <summary>
    /// 1 means point-by-point measuring and 2 means measuring from a picked feature; the Change
    /// guide button flips between them.
    /// </summary>
    private int m_mode = 1;

    /// <summary>
    /// Added to MoveRubberItems when a marker gets its first point, and removed when the marker is
    /// ended or emptied. Its X and Y follow the last placed point.
    /// </summary>
    private LineRubberItem m_lineRubber = new LineRubberItem();

    public LongitudinalViewOperationHanlder() {
      // Red is used only until a marker starts; OnClickMode1 then copies the marker's color.
      m_lineRubber.Color = System.Drawing.Color.Red;
    }
    private int m_showLavelMode = 0;

    public override void OnStart(string args) {
      bool isJp = GIS.IsLangJp;
      MapView.ActiveMapView.ShowGuideButton(0, isJp ? "切替" : "Change", new EventHandler(GuideButtonClick));
      MapView.ActiveMapView.ShowGuideButton(1, isJp ? "クリア" : "Clear", new EventHandler(GuideButtonClearClick));
      MapView.ActiveMapView.ShowGuideButton(2, isJp ? "縦断図" : "Graph", new EventHandler(GuideButtonDistanceClick));
      
      CurrentMarker = null;

      m_mode = 1;

      UpdateGuideMessage();

      base.OnStart(args);
    }//OnStertメソッド

    public override void OnExit() {

      MapView.ActiveMapView.HideGuide();

      //マーカーの削除  コマンド終了
      if (GIS.Maps.Current != null) {
        // Stepping i back after RemoveAt keeps the element that shifted into slot i from being
        // skipped. With measure markers at 0 and 1, removing the first moves the second to 0, and
        // i returns to 0 to check it.
        for (int i = 0; i < GIS.Maps.Current.Markers.Count; i++) {
          GeoMarker oMarker = (GeoMarker)GIS.Maps.Current.Markers[i];
          if (oMarker is MeasureMarker) {
            GIS.Maps.Current.Markers.RemoveAt(i);
            i--;
          }
        }
      }
      CurrentMarker = null;

      if( MeasureInfoForm.TheForm != null)
        MeasureInfoForm.TheForm.Close();
      //ここまで

      MapView.ActiveMapView.Redraw();

      base.OnExit();
    } //OnExitメソッド

    private void UpdateGuideMessage() {
      bool isJp = GIS.IsLangJp;

      // The hint about fixing with Enter appears only once the current marker has at least two
      // points.
      if (m_mode == 1) {
        if (this.CurrentMarker != null && this.CurrentMarker.PointCount > 1)
          MapView.ActiveMapView.ShowGuide(isJp ? "マウスで点を指定してください。[Enter]キーで確定します。" : "Click a point, and fix it with [Enter] key.",
                                          isJp ? "[ESC]キーで終了します。" : "Exit with [ESC] key.");
        else
          MapView.ActiveMapView.ShowGuide(isJp ? "計測を行います。マウスで点を指定してください。" : "Click a point(s) for measurement.",
                                          isJp ? "[ESC]キーで終了します。" : "Exit with [ESC] key.");

      } else if (m_mode == 2) {
        MapView.ActiveMapView.ShowGuide(isJp ? "要素から計測を行います。マウスで要素を選択してください。" : "Click a entity for measurement.",
                                        isJp ? "[ESC]キーで終了します。" : "Exit with [ESC] key.");
      }
    }

    private void GuideButtonClick(object sender, EventArgs e) {
      // Switching modes ends any marker in progress, but that marker stays on the map.
      if (CurrentMarker != null) {
        CurrentMarker = null;
        this.MoveRubberItems.Remove(m_lineRubber);
        MapView.ActiveMapView.Redraw();
      }
      
      // A mode value other than 1 or 2 is left as it is.
      if(m_mode == 1)
        m_mode = 2;
      else if( m_mode == 2)
        m_mode = 1;

      UpdateGuideMessage();
    }
    private void GuideButtonClearClick(object sender, EventArgs e) {
      if (CurrentMarker != null) {
        CurrentMarker = null;
        this.MoveRubberItems.Remove(m_lineRubber);
      }

      // The graph target is cleared before the markers are removed, so the form is refreshed below
      // with TargetMarker null.
      MeasureInfoForm.TargetMarker = null;

      //マーカーの削除  コマンド終了
      if (GIS.Maps.Current != null) {
        for (int i = 0; i < GIS.Maps.Current.Markers.Count; i++) {
          GeoMarker oMarker = (GeoMarker)GIS.Maps.Current.Markers[i];
          if (oMarker is MeasureMarker) {
            GIS.Maps.Current.Markers.RemoveAt(i);
            i--;
          }
        }
      }
      MapView.ActiveMapView.Redraw();

      if (MeasureInfoForm.TheForm != null)
        MeasureInfoForm.TheForm.UpdateGraph();

      UpdateGuideMessage();
    }




    private void GuideButtonDistanceClick(object sender, EventArgs e) {

      // An existing form is only shown or hidden, never recreated. Otherwise a new form is shown,
      // owned by the main form.
      if (MeasureInfoForm.TheForm != null) {
        MeasureInfoForm.TheForm.Visible = !MeasureInfoForm.TheForm.Visible;
      } else {
        MeasureInfoForm oForm = new MeasureInfoForm();
        oForm.Show(GIS.AppMainForm);
      }
    }

    public override void OnClick(object sender, MouseEventArgs e) {
      if (m_mode == 1)
        this.OnClickMode1(sender, e);
      else
        this.OnClickMode2(sender, e);

      // The base handler runs after the mode handler, and the guide text is refreshed last so that
      // it reflects the point count just changed.
      base.OnClick(sender, e);

      UpdateGuideMessage();
    }


    //マウスクリックデフォルトの挙動 コマンド開始
    private void OnClickMode1(object sender, MouseEventArgs e) {
      bool isJp = GIS.IsLangJp;

      MapView oMapView = MapView.ActiveMapView;
      MapSource oLyrData = GIS.Maps.Current;

      if (oMapView == null || oLyrData == null) {
        MessageBox.Show(isJp ? "地図セットで地図データを選択してください。":
                               "Select map data on Map set view.");
        return;
      }

      if (e.Button == MouseButtons.Left) {
        PointF pos = oMapView.ScreenToSystem(e.X, e.Y);

        // The first left click creates the marker, puts it on the current map and makes it the
        // graph target, so later clicks only add points.
        if (CurrentMarker == null) {
          CurrentMarker = new MeasureMarker();

          oLyrData.Markers.Add(CurrentMarker);

          m_lineRubber.Color = CurrentMarker.Color;

          MeasureInfoForm.TargetMarker = CurrentMarker;
        }
        
        CurrentMarker.AddPoint(pos.X, pos.Y);


        // Testing for exactly one point adds the rubber line once per marker. If a right click
        // empties the marker, the rubber is removed, and the next first point adds it again.
        if (CurrentMarker.PointCount == 1)
          this.MoveRubberItems.Add(m_lineRubber);

        m_lineRubber.X = pos.X;
        m_lineRubber.Y = pos.Y;

        oMapView.Redraw();

        if (MeasureInfoForm.TheForm != null)
          MeasureInfoForm.TheForm.UpdateGraph();

      } else if (e.Button == MouseButtons.Right) {

        // The marker stays in the map even when no points are left. The rubber anchor moves to the
        // point that GetPoint(-1) returns, or the rubber is removed when none remain.
        if (CurrentMarker != null && CurrentMarker.PointCount > 0) {

          CurrentMarker.RemovePoint(-1);

          if (CurrentMarker.PointCount > 0) {
            PointF p = CurrentMarker.GetPoint(-1);

            m_lineRubber.X = p.X;
            m_lineRubber.Y = p.Y;
          } else {
            this.MoveRubberItems.Remove(m_lineRubber);
          }
          oMapView.Redraw();

          if (MeasureInfoForm.TheForm != null)
            MeasureInfoForm.TheForm.UpdateGraph();
        }
      }

    } //マウスクリックデフォルトの挙動 コマンド開始 method

    //マウスモード２  : 要素から計測
    private void OnClickMode2(object sender, MouseEventArgs e) {
      bool isJp = GIS.IsLangJp;

      MapView oMapView = MapView.ActiveMapView;
      MapSource oLyrData = GIS.Maps.Current;

      PointF pos = oMapView.ScreenToSystem(e.X, e.Y);


      if (oLyrData == null || oLyrData.CurrentLayerIDs.Count == 0) {
        MessageBox.Show(isJp ? "「地図セット」で計測の対象となるレイヤを選択してください。" :
                               "Select a layer on Map set view for measurement.");
        return;
      }


      if (e.Button == MouseButtons.Left) {

        GeoSearchPoint oPoint = new GeoSearchPoint();

        oPoint.Layers.AddRange(oLyrData.CurrentLayerIDs);
        oPoint.X = pos.X;
        oPoint.Y = pos.Y;
        // The search runs as a polygon search first and is repeated with IsPolygon false only when
        // that finds nothing, so polygon results take precedence.
        oPoint.IsPolygon = true;

        oLyrData.Search(oPoint);

        if (oPoint.Results.Count == 0) {
          oPoint.IsPolygon = false;
          oLyrData.Search(oPoint);
        }

        if (oPoint.Results.Count > 0) {
          MeasureMarker oMarker = new MeasureMarker();

          // Only the first search result is used.
          GeoObject oObj = oLyrData.GetGeoObject((GeoObjID)oPoint.Results[0]);

          switch (oObj.ObjType) {
            case GeoObjTypes.Lin:
              GeoPolyline oLine = (GeoPolyline)oObj;
              // Points[0] is a flat x,y array, and only that first part is copied.
              // {x0,y0,x1,y1,x2,y2} has length 6 and gives three points.
              for (int j = 0; j < oLine.Points[0].Length / 2; j++)
                oMarker.AddPoint(oLine.Points[0][2 * j], oLine.Points[0][2 * j + 1]);

              GIS.Maps.Current.Markers.Add(oMarker);
              oMapView.Redraw();
              break;

            case GeoObjTypes.Pgn:
              GeoPolygon oPgn = (GeoPolygon)oObj;
              for (int j = 0; j < oPgn.Points[0].Length / 2; j++)
                oMarker.AddPoint(oPgn.Points[0][2 * j], oPgn.Points[0][2 * j + 1]);

              GIS.Maps.Current.Markers.Add(oMarker);
              oMapView.Redraw();
              break;
          }

          // An object of any other type leaves the marker empty and off the map, but it still
          // becomes the graph target.
          MeasureInfoForm.TargetMarker = oMarker;

          if (MeasureInfoForm.TheForm != null)
            MeasureInfoForm.TheForm.UpdateGraph();
        }
      }


    }


    public override void OnKeyDown(object sender, KeyEventArgs e) {
      // Enter ends the marker in progress without removing it from the map, so the next left click
      // starts a new one.
      if (e.KeyData == Keys.Return) {

        this.CurrentMarker = null;
        this.MoveRubberItems.Remove(m_lineRubber);

        MapView.ActiveMapView.Redraw();

      } else if (e.KeyData == Keys.Back) {
        // Backspace is turned into a right click at 0,0 and sent through OnClick. In mode 1 this
        // removes the last point; in mode 2 the right click adds nothing.
        this.OnClick(sender, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0));
      }

      base.OnKeyDown(sender, e);
    }

  } //class end
} //namespace end
