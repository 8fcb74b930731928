using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace AlnoRex
{
	/// <summary>
	/// 検索条件の基底。MapSource.Search に条件を渡し、結果を Results で受け取る。
	/// </summary>
	public abstract class GeoSearchCondition
	{
		/// <summary> 時間で絞らないことを表す Time の値 </summary>
		public static readonly DateTime PermTime = DateTime.MinValue;

		/// <summary> 検索するレイヤID (int) </summary>
		public ArrayList Layers = new ArrayList();
		/// <summary> 検索結果 (GeoObjID。タイル検索はストレージ名) </summary>
		public ArrayList Results = new ArrayList();
		/// <summary> 表示時刻。PermTime なら時間で絞らない </summary>
		public DateTime Time = PermTime;
		/// <summary> Time からの期間 </summary>
		public TimeSpan TimeSpan;

		private int m_themeID = 0;
		private bool m_byThemeID = false;

		/// <summary> テーマID。設定するとテーマのレイヤで検索する (Layers は置き換えられる) </summary>
		public int ThemeID
		{
			get { return m_themeID; }
			set { m_themeID = value; m_byThemeID = true; }
		}

		/// <summary> ThemeID が設定されているか </summary>
		public bool ByThemeID
		{
			get { return m_byThemeID; }
		}
	}

	/// <summary> 指定位置周辺の最も近い要素 (IsPolygon なら位置を含む面) </summary>
	public class GeoSearchPoint : GeoSearchCondition
	{
		public double X, Y;
		/// <summary> 許容幅。0 以下なら 1 </summary>
		public double Band;
		public bool IsPolygon;
	}

	/// <summary> 外接矩形が指定位置を含む要素 </summary>
	public class GeoSearchBoundsRect : GeoSearchCondition
	{
		public double X, Y;
		public double Band;
	}

	/// <summary> レイヤの全要素 </summary>
	public class GeoSearchLayer : GeoSearchCondition
	{
	}

	/// <summary> 矩形内の要素 </summary>
	public class GeoSearchRect : GeoSearchCondition
	{
		public double XS, YS, XE, YE;
		public Boundary Boundary = Boundary.InnerOrCross;

		public void SetArea(double xs, double ys, double xe, double ye)
		{
			XS = xs;
			YS = ys;
			XE = xe;
			YE = ye;
		}
	}

	/// <summary> 矩形内に要素があるかだけを調べる </summary>
	public class GeoSearchHitRect : GeoSearchCondition
	{
		public double XS, YS, XE, YE;
		public Boundary Boundary = Boundary.InnerOrCross;
		public bool IsHit;
	}

	/// <summary> 多角形内の要素 </summary>
	public class GeoSearchArea : GeoSearchCondition
	{
		/// <summary> 多角形の X,Y 列 </summary>
		public List<double> Points = new List<double>();
		public Boundary Boundary = Boundary.InnerOrCross;
		public double Band;
		public bool UseNodeCash;
	}

	/// <summary> 円内の要素 </summary>
	public class GeoSearchCircle : GeoSearchCondition
	{
		public double X, Y;
		public double Radius;
		public Boundary Boundary = Boundary.InnerOrCross;
		public double Band;
		public bool UseNodeCash;
	}

	/// <summary> 指定位置に最も近い頂点へのスナップ </summary>
	public class GeoSearchSnap : GeoSearchCondition
	{
		public double X, Y;
		public double Band;
		public double SnappedX, SnappedY;
		public double SnappedDist;
		public GeoObjID SnappedObjID;
	}

	/// <summary> 指定位置から指定方向へ進んで最初に交わる要素 </summary>
	public class GeoSearchDirection : GeoSearchCondition
	{
		public double X, Y;
		/// <summary> 方向を示す点 </summary>
		public double DirX, DirY;
		public double Band;
		/// <summary> １回に進む長さ </summary>
		public double ReachLength;
		/// <summary> 交点 </summary>
		public double ResultPointX, ResultPointY;
	}

	/// <summary> 指定位置を端点に持つ要素。Directions は 1:始点 2:終点 </summary>
	public class GeoSearchJoint : GeoSearchCondition
	{
		public double X, Y;
		public double Band;
		public ArrayList Directions = new ArrayList();
		public bool UseNodeCash;
	}

	/// <summary> 指定位置を囲む線をたどって面を復元する </summary>
	public class GeoSearchSurface : GeoSearchCondition
	{
		public double X, Y;
		public bool UseNodeCash;
		/// <summary> 距離が同じ線が複数あっても続ける </summary>
		public bool SearchForce;
		/// <summary> たどる線の上限数 </summary>
		public int TraceMaxCount = 1000;
		/// <summary> 0:成功 負:失敗した段階 </summary>
		public int SearchStatus;
		public string FailReason = "";
		public double FailX, FailY;
		/// <summary> 復元した面の X,Y 列 </summary>
		public List<double> ResultPoints = new List<double>();
		/// <summary> Results の各線をたどった向き 1/2 </summary>
		public ArrayList ResultDirections = new ArrayList();
		/// <summary> 開始点、最初の線分の両端、たどり始める端点 </summary>
		public double[] TraceLine = new double[8];
	}

	/// <summary> 指定位置を含むタイル (ストレージ) </summary>
	public class GeoSearchTile : GeoSearchCondition
	{
		public double X, Y;
	}

	/// <summary> 属性検索。結果の行は ResultTable にも入る </summary>
	public class GeoSearchAttr : GeoSearchCondition
	{
		/// <summary> DataTable.Select の条件。空なら全件 </summary>
		public string Query = "";
		/// <summary> 件数の上限。0 なら無制限 </summary>
		public int LimitCount;
		/// <summary> 上限に達したとき続けるか尋ねる </summary>
		public bool ShowLimitNotify;
		public bool Aborted;
		public DataTable ResultTable;
	}
}
