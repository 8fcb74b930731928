/*
 * Lets the map view work with information markers while two overlay skins, a MemoSkin and a
 * TrackToInfoSkin, sit on the active view. OnStart creates both skins and adds them before the
 * base start runs. OnExit removes and disposes them, so the mouse handlers rely on OnStart having
 * run first. Each drag start and click first calls InfomationMarker.CancelEdit. A drag that begins
 * inside either skin stops there, and a click goes to the marker under the cursor before falling
 * back to the base handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using AlnoRex;
using AlnoRex.Markers;

using System.Drawing;


namespace AlnoRex.Commands.Edit {

  public class InfoOperationDefaultEventHandler :MapViewDefaultEventHandler{

    private SkinItem m_memoSkin = null;
    private TrackToInfoSkin m_trackSkin = null;

    private InfomationMarker m_currMarker = null;

    public InfoOperationDefaultEventHandler() {
    }

    public override void OnStart(string args) {
      m_memoSkin = new MemoSkin( MapView.ActiveMapView);
      MapView.ActiveMapView.Skins.Add( m_memoSkin );

      m_trackSkin = new TrackToInfoSkin(MapView.ActiveMapView);
      MapView.ActiveMapView.Skins.Add(m_trackSkin);

      base.OnStart(args);
    }//OnStertメソッド

    public override void OnExit() {

      MapView.ActiveMapView.Skins.Remove(m_memoSkin);
      m_memoSkin.Dispose();

      MapView.ActiveMapView.Skins.Remove(m_trackSkin);
      m_trackSkin.Dispose();

      base.OnExit();
    } //OnExitメソッド

    #region マウスイベント
    /// <summary>
    /// Returning early for points inside a skin keeps the base handler from starting a map drag
    /// over the skin.
    /// </summary>
    public override void OnDragStart(object sender, System.Windows.Forms.MouseEventArgs e, System.Drawing.Point pos) {
      InfomationMarker.CancelEdit();

      if (m_memoSkin.Bounds.Contains(pos))
        return;

      if (m_trackSkin.Bounds.Contains(pos))
        return;

      base.OnDragStart(sender, e, pos);
    }

    public override void OnDragDrop(object sender, System.Windows.Forms.MouseEventArgs e) {

      base.OnDragDrop(sender, e);

    }

    /// <summary>
    /// m_currMarker keeps the last hit, or null when nothing is hit. When the marker reports that
    /// it handled the click, the view is redrawn and the base click is skipped.
    /// </summary>
    public override void OnClick(object sender, System.Windows.Forms.MouseEventArgs e) {
      InfomationMarker.CancelEdit();
      m_currMarker = GetHitMarker(e.Location);

      if (m_currMarker != null) {
        if (m_currMarker.DoClickAction(e)) {
          MapView.ActiveMapView.Redraw();
          return;
        }
      }

      base.OnClick(sender, e);
    }


    public override void OnMouseDoubleClick(object sender, EventArgs e) {

      base.OnMouseDoubleClick(sender, e);
    }


    public override void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {

      base.OnMouseMove(sender, e);
    }

    //マウス位置にある情報マーカを取得
    private InfomationMarker GetHitMarker(Point pos) {
      // Only an InfoMapSource is searched; any other source, or none, gives null. The loop never
      // stops at a hit, so when markers overlap the last one in the collection wins. Every edited
      // information marker the loop passes also flags the source's map state as edited.
      MapSource oSrc = GIS.Maps.Current;
      
      InfomationMarker oResult = null;

      if (oSrc != null) {

        if (oSrc is InfoMapSource) {
          PointF p1 = MapView.ActiveMapView.ScreenToSystem(pos.X, pos.Y);

          foreach (GeoMarker oMarker in oSrc.Markers) {
            if (oMarker is InfomationMarker) {

              if (((InfomationMarker)oMarker).IsEdited)
                oSrc.MapState.IsEdited = true;

              if (oMarker.HitTest(p1.X, p1.Y))
                oResult = (InfomationMarker)oMarker;
            }
          }
        }
      }
      return oResult;
    }

    #endregion

  }
}
