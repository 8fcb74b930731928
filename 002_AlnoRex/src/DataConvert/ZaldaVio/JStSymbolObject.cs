/*
 * A point symbol record: position, direction, optional absolute and relative height, and a base
 * position code. The record is laid out for binary I/O in one fixed order that Read, Write and
 * GetRecordSize must all follow. Hit tests and bounds treat the symbol as a single point at (m_x,
 * m_y).
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace AlnoRex.DataConvert.ZaldaVio
{
  /// <summary>
  /// JStシンボル描画オブジェクト
  /// </summary>
	public class JStSymbolObject : JStGeoObject
	{
		//型宣言
		protected double m_x;					//X座標(mm単位)
		protected double m_y;					//Y座標(mm単位)
		protected double m_dx;				//方位X(mm単位)
		protected double m_dy;				//方位Y(mm単位)
		protected JStObjHeightField m_height;				//高さ
    protected JStObjRelHeightField m_relHeight;		//相対高さ
    protected Int16 m_basePos;						//基準位置

    /// <summary>
    /// デフォルトの標準コンストラクタ
    /// </summary>
    public JStSymbolObject()
		{
			// The height fields must exist before Clear runs, because Clear resets them.
			m_height    = new JStObjHeightField();
      m_relHeight = new JStObjRelHeightField();
			this.Clear();
		}

		/// <summary>
    /// データをクリア
		/// </summary>
		public override void Clear()
		{
      this.ClearBaseData();
      m_x = m_y = m_dx = m_dy = 0.0;
      m_height.Clear();
      m_relHeight.Clear();
      // Cleared objects and those filled by FromGeoObject both start with base position 5.
      m_basePos = 5;
		}

    //派生クラスで実装するメソッド
    public override byte ObjType { get { return (byte)GeoObjTypes.Sym; } }
		public override int GetRecordSize()
		{
			// Four Int32 values (16 bytes) for position and direction, height fields sized by
			// m_existFlags, and 2 bytes for the Int16 base position. This must match what Write
			// emits.
			int size = GetBaseRecordSize();
			size += (sizeof(Int32) * 4);										//m_x, m_y, m_dx, m_dy
			size += m_height.GetSize(m_existFlags);				//m_height
      size += m_relHeight.GetSize(m_existFlags);				//m_relHeight
			size += Marshal.SizeOf((object)m_basePos);									//m_basePos
			return size;																				//合計
		}
		public override JStGeoObject Clone()
		{
			JStSymbolObject cloneObj = new JStSymbolObject();
			return (Clone(cloneObj));
		}
    public override JStGeoObject Clone(JStGeoObject c)
		{
			// The cast throws if c is not a JStSymbolObject. Height fields are copied by value
			// into the target's existing objects rather than shared.
			JStSymbolObject cloneObj = (JStSymbolObject)c;
      this.CloneBaseData(cloneObj);
      cloneObj.m_x = m_x;
      cloneObj.m_y = m_y;
      cloneObj.m_dx = m_dx;
      cloneObj.m_dy = m_dy;
			cloneObj.m_height.Height       = m_height.Height;					//高さ
      cloneObj.m_relHeight.RelHeight = m_relHeight.RelHeight;		//相対高さ
      cloneObj.m_basePos = m_basePos;																//基準位置
			return cloneObj;
		}
    public override void FromGeoObject(GeoObject src)
    {
      //座標系
      m_x = (double)(src.X * 1000.0); 
      m_y = (double)(src.Y * 1000.0);
      m_dx = (double)(src.X * 1000.0); 
      m_dy = (double)(src.Y * 1000.0);
      m_basePos = 5;
      // Height is copied only when the source flags it; otherwise the previous value stays.
      if (src.Flags.hasHeight) m_height.Height = src.Height;
    }
    public override void GetBoundsRect(double[] rect)
    {
      // The bounds collapse to the point itself, in [minX, minY, maxX, maxY] order, the same
      // layout HitTestInRect reads.
      rect[0] = rect[2] = m_x;
      rect[1] = rect[3] = m_y;
    }

    //プロパティ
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
    public double DirX
    {
      get { return m_dx; }
      set { m_dx = value; }
    }
    public double DirY
    {
      get { return m_dy; }
      set { m_dy = value; }
    }
    public double Height
    {
      get { return m_height.Height; }
      set { m_height.Height = value; }
    }
    public double RelHeight
    {
      get { return m_relHeight.RelHeight; }
      set { m_relHeight.RelHeight = value; }
    }
    public Int16 BasePos
    {
      get { return m_basePos; }
      set { m_basePos = value; }
    }

    //認識関数
    public override bool HitTestInRect(Boundary boundary, double[] rect)
    {
      // Edges are inclusive, so a point on the rectangle border is a hit.
      return m_x >= rect[0] && m_x <= rect[2] && m_y >= rect[1] && m_y <= rect[3];
    }
    public override bool HitTestInArea(Boundary boundary, int pointCount, double[] area)
    {
      int res = LanvinexMath.IsPointInsideArea(
        m_x, m_y, pointCount, area);
      // Only results 1 and 2 from IsPointInsideArea count as a hit.
      return ((res == 1) || (res == 2));
    }
    public override bool HitTestIsCross(double band, int pointCount, double[] area, ref double cx, ref double cy)
    {
      //交差なし
      return false;
    }
    public override int HitTestIsJoint(double band, double x, double y)
    {
      // The test is a square of half-width band, not a circle: with band 1, a point offset by (1,
      // 1) still joins.
      if (Math.Abs(m_x - x) <= band &&
          Math.Abs(m_y - y) <= band)
        return (int)GeoObject.JointResultCode.JOIN_POINT;
      return (int)GeoObject.JointResultCode.JOIN_NOTHING;
    }
    public override double DistanceFrom(double x, double y)
    {
      //(x, y)と始点との距離を２乗で返す
      return (((x - m_x) * (x - m_x)) + 
              ((y - m_y) * (y - m_y)));
    }

    //ファイルの読み込み(オブジェクトの属性は上位のクラスで読み込み済み)
    public override int Read(BinaryReader r)
		{
      int result = ReadBaseData(r);
      if (result != 0) return result;
			// Coordinates are stored as Int32, so Write truncates fractions toward zero (12.7 is
			// written as 12).
			m_x           = (double)r.ReadInt32();       //読み込むデータの並び順に注意
			m_y           = (double)r.ReadInt32();       //読み込むデータの並び順に注意
			m_dx                = (double)r.ReadInt32();       //読み込むデータの並び順に注意
			m_dy                = (double)r.ReadInt32();       //読み込むデータの並び順に注意
      m_height.Read(r, m_existFlags);
      m_relHeight.Read(r, m_existFlags);
      m_basePos           = r.ReadInt16();
			// A failure in the base data stops reading before any symbol field is changed.
			return(ReadExtendData(r));
		}
		public override int Write(BinaryWriter w)
		{
			int result = WriteBaseData(w);
      if (result != 0) return result;
      w.Write((Int32)m_x);
			w.Write((Int32)m_y);
			w.Write((Int32)m_dx);
			w.Write((Int32)m_dy);
			m_height.Write(w, m_existFlags);
			m_relHeight.Write(w, m_existFlags);
      w.Write(m_basePos);
			return(WriteExtendData(w));

		}
	}
}
