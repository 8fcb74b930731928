/*
 * Shows one position as text in a chosen display coordinate system, and lets the user switch
 * systems from a context menu on the label. The position is held in system coordinates and
 * converted by a GeoTransrator from GIS.SystemCoord to GIS.DisplayCoord. UpdateCoord rebuilds that
 * converter and UpdatePosition redraws the text; setting Position or DisplayCoord, or picking a
 * menu item, triggers them. Picking a system also copies it into the shared GIS.DisplayCoord, so
 * the choice reaches any other code that reads that setting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

using AlnoRex.Coordinate;

namespace AlnoRex.StdCtrls
{
  /// <summary>
  /// 座標表示ボックスクラス
  /// </summary>
  public partial class PositionDispBox : UserControl
  {
    /// <summary>
    /// Kept in system coordinates, not in the displayed ones.
    /// </summary>
    private PointF m_pos = new PointF(0.0f,0.0f);
    private GeoCoord m_dispCoord = null;
    /// <summary>
    /// Null only until the constructor's UpdateCoord runs.
    /// </summary>
    private GeoTransrator m_trans = null;

    /// <summary>
    /// A handler returns the label text itself for the raw system coordinates, which replaces the
    /// built-in formatting.
    /// </summary>
    public delegate String PositionUpdateEventHandler(double x, double y);
    private PositionUpdateEventHandler PositionUpdateEvent = null;

    /// <summary>
    /// 座標表示更新イベント
    /// </summary>
    public event PositionUpdateEventHandler PositionUpdated
    {
      add
      {
        // Adds without a lock, repeating the combine and CompareExchange until no other thread has
        // changed the field in between.
        PositionUpdateEventHandler handler = PositionUpdateEvent;
        PositionUpdateEventHandler comparand;
        do
        {
          comparand = handler;
          PositionUpdateEventHandler value2 = (PositionUpdateEventHandler)Delegate.Combine(comparand, value);
          handler = System.Threading.Interlocked.CompareExchange<PositionUpdateEventHandler>(ref PositionUpdateEvent, value2, comparand);
        }
        while (handler != comparand);
      }
      remove
      {
        // Removal uses the same retry loop, with Delegate.Remove.
        PositionUpdateEventHandler handler = PositionUpdateEvent;
        PositionUpdateEventHandler comparand;
        do
        {
          comparand = handler;
          PositionUpdateEventHandler value2 = (PositionUpdateEventHandler)Delegate.Remove(comparand, value);
          handler = System.Threading.Interlocked.CompareExchange<PositionUpdateEventHandler>(ref PositionUpdateEvent, value2, comparand);
        }
        while (handler != comparand);
      }
    }

    /// <summary>
    /// 座標表示ボックスクラスコンストラクタ
    /// </summary>
    public PositionDispBox()
    {
      // コントロールの設定
      InitializeComponent();
      GIS.ApplyCtrlFont(this);

      bool isJp = GIS.IsLangJp;
      // 座標系オブジェクトの設定
      m_dispCoord = GIS.DisplayCoord.Clone();
      // Writes the clone back into GIS.DisplayCoord and builds the converter before the first text
      // is shown.
      UpdateCoord();

      // 座標表示メニューの作成
      GeoCoord[] coords = GeoCoord.EnumUsableCoords();
      foreach (GeoCoord coord in coords)
      {
        ToolStripMenuItem item = new ToolStripMenuItem(coord.ToDisplayString(isJp));
        item.Tag = coord;
        item.Click += new EventHandler(menuItem_Click);
        // A system with zones gets a submenu with one item per zone. The parent item keeps its own
        // click handler, so clicking it selects the parent's own GeoCoord.
        if (coord.HaveZones)
        {
          GeoCoord[] zoneCoords = GeoCoord.EnumCoordZones(coord.Coord);
          foreach (GeoCoord zoneCoord in zoneCoords)
          {
            ToolStripMenuItem stripItem = new ToolStripMenuItem(zoneCoord.ToDisplayString(isJp));
            stripItem.Tag = zoneCoord;
            stripItem.Click += new EventHandler(menuItem_Click);
            item.DropDownItems.Add(stripItem);
          }
        }
        contextMenu.Items.Add(item);
      }
    }

    /// <summary>
    /// 表示座標系
    /// </summary>
    public GeoCoord DisplayCoord
    {
      set
      {
        // The object is kept by reference and then copied into GIS.DisplayCoord.
        m_dispCoord = value;
        UpdateCoord();
      }
    }

    /// <summary>
    /// 表示座標
    /// </summary>
    public PointF Position
    {
      get
      {
        return m_pos;
      }
      set
      {
        m_pos = value;
        UpdatePosition();
      }
    }


    /// <summary>
    /// 表示座標系更新メソッド
    /// </summary>
    private void UpdateCoord()
    {
      // 表示座標系の更新
      GIS.DisplayCoord.Copy(m_dispCoord);
      // The converter is rebuilt only after the global display system has been updated, because it
      // is built from GIS.DisplayCoord.
      m_trans = new GeoTransrator(GIS.SystemCoord, GIS.DisplayCoord);
      UpdatePosition();
    }
    /// <summary>
    /// 表示座標更新メソッド
    /// </summary>
    private void UpdatePosition()
    {
      if (m_trans == null) return;

      // 座標の表示変換
      double disX = 0, disY = 0;
      // The conversion runs even when a handler formats the text, but that handler receives the
      // unconverted m_pos.
      m_trans.Convert(m_pos.X, m_pos.Y, ref disX,ref disY);

      // 座標表示ボックスの更新
      if (PositionUpdateEvent != null)
      {
        // With several subscribers, only the string returned by the last handler is used, as with
        // any multicast delegate.
        labelPosition.Text = PositionUpdateEvent(m_pos.X, m_pos.Y);
      }
      else
      {
        bool isJp = GIS.IsLangJp;
        String[] pos = m_dispCoord.ToPositionString(isJp,disX,disY);
        // The text reads as the first coordinate, a comma, the second coordinate, and then the
        // system name in brackets.
        labelPosition.Text = pos[0] + ", " + pos[1] + "[" + m_dispCoord.ToDisplayString(isJp) + "]";
      }
    }

    /// <summary>
    /// 座標表示ボックスクリックイベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void labelPosition_Click(object sender, EventArgs e)
    {
      // The menu opens just below the label's left edge.
      contextMenu.Show(labelPosition, new Point(labelPosition.Left, labelPosition.Bottom));
    }

    /// <summary>
    /// 座標系変更イベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void menuItem_Click(object sender, EventArgs e)
    {
      if (sender is ToolStripMenuItem)
      {
        // The menu item's own GeoCoord object becomes the display system, not a copy of it;
        // UpdateCoord then copies it into GIS.DisplayCoord.
        m_dispCoord = (GeoCoord)((ToolStripMenuItem)sender).Tag;
        UpdateCoord();
      }
    }
  }
}
