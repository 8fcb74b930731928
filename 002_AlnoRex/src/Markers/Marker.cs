/*
 * Map markers that draw themselves onto a Graphics through a MapRenderer. GeoMarker holds the
 * shared state: a sequential ID, visibility, selection, position, size, bounds and title, plus a
 * helper for outlined text. SymbolMarker draws an image file at its position and hit-tests a
 * square of Size pixels mapped back to map coordinates. TrackPointsMarker draws a GPS track,
 * painting red the part up to a set percentage of its length, and places start, finish and
 * current-position flags. Its UpdateBounds must run after the points change so that the cached
 * length is current.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using AlnoRex.DataConvert.GPS;
using AlnoRex.Coordinate;
using AlnoRex.Properties;


namespace AlnoRex.Markers
{
	 #region --------- GeoMarker --------------------------
		/// <summary>
		/// マーカー情報のベースクラス
		/// </summary>
	public abstract class GeoMarker
	{
		// Constructor
		public GeoMarker()
		{
			// The static counter gives each new marker the next ID, starting at 1; the ID setter
			// can override it later.
			m_lastMarkerID++;
			m_id = m_lastMarkerID;
		}

		public	abstract void Draw(MapRenderer renderer, Graphics g);

		public long ID
		{
			get { return m_id; }
			set { m_id = value; }
		}

		public virtual bool Visible
		{
			get { return this.m_visible; }
			set { this.m_visible = value; }
		}

		public bool Selected
		{
			get { return this.m_selected; }
			set { this.m_selected = value; }
		}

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
		/// <summary> サイズ（画面表示幅のピクセル数（写真も対応））</summary>
		public double Size
		{
			get { return m_sz; }
			set { m_sz = value; }
		}
		/// <summary>シンボル矩形</summary>
		public double[] Bounds
		{
			get { return this.m_bounds; }
			set { this.m_bounds = value; }
		}

		public DateTime TimeStamp
		{
			get { return this.m_timeStamp; }
			set { this.m_timeStamp = value; }
		}

		public string Title
		{
			get { return m_title; }
			set { m_title = value; }
		}

		public Form InfoForm
		{
			get { return m_form; }
			set { m_form = value; }
		}

		public virtual bool HitTest(double x, double y)
		{
			// Bounds hold x-min, y-min, x-max, y-max, and points exactly on the edge count as
			// hits.
			return (x >= m_bounds[0] && x <= m_bounds[2]
				&& y >= m_bounds[1] && y <= m_bounds[3]);
		}
		public virtual void Dispose()
		{
		}

		//-----
		public void DrawEdgeText(
			Graphics g, 
			Color foreColor, Color edgeColor,
			Font	font,
			string text, 
			int	x,	//表示座標
			int	y	
			)
		{
			// Drawing the text four times, each one pixel off diagonally, in the edge color, and
			// then once on top in the fore color, produces outlined text.
			SolidBrush brush = new SolidBrush(edgeColor);
			g.DrawString(text, font, brush, x-1, y-1);
			g.DrawString(text, font, brush, x+1, y-1);
			g.DrawString(text, font, brush, x-1, y+1);
			g.DrawString(text, font, brush, x+1, y+1);
			brush.Color = foreColor;
			g.DrawString(text, font, brush, (float)x,(float)y);

			brush.Dispose();
		}		
		#region --- メンバ変数 ---
		private static int 	m_lastMarkerID = 0;
		private long m_id;
		private bool 		m_visible = true;
		private bool		m_selected = false;
		private DateTime 	m_timeStamp = DateTime.Now;
		/// <summary>
		/// Size defaults to 30 pixels.
		/// </summary>
		private double m_x = 0, m_y = 0, m_sz = 30;
		private double[] m_bounds = new double[4];

		// 基本情報
		private string		m_title = "";

		private Form		m_form = null;
		#endregion
	}

	#endregion

		#region------------------SymbolMarker---------------------------------------

		/// <summary>
		/// シンボルマーカー
		/// </summary>
	public class SymbolMarker : GeoMarker
	{
		#region ===== CTR/DTR =====
		/// <summary> Constructor</summary>
		public SymbolMarker()
		{
		}
		#endregion

		#region =====PROPERTY=====
		public string Section
		{
			get { return m_section; }
			set { this.m_section = value; }
		}
		
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}
		public string Comment
		{
			get { return m_comment; }
			set { m_comment = value; }
		}
		public string PictureFile
		{
			get { return m_pictureFile; }
			set { m_pictureFile = value; }
		}
		public string SymbolFile
		{
			get { return m_symbolFile; }
			set { m_symbolFile = value; }
		}
		
		private void UpdateBounds()
		{
			// Without an active map view the bounds are left as they were.
			MapView view = MapView.ActiveMapView;
			if (view !=null)
			{
				PointF pf = view.SystemToScreenF(X, Y);
				// Example: Size 30 around screen point (100, 200) gives a square of 85..115 by
				// 185..215 pixels.
				Bounds[0] = pf.X - 0.5*Size;
				Bounds[1] = pf.Y - 0.5*Size;
				Bounds[2] = pf.X + 0.5*Size;
				Bounds[3] = pf.Y + 0.5*Size;

				PointF pf1 = view.ScreenToSystem((int)Bounds[0], (int)Bounds[1]);
				PointF pf2 = view.ScreenToSystem((int)Bounds[2], (int)Bounds[3]);
				// The corners are mapped back to system coordinates and sorted with min and max,
				// so the bounds stay ordered even if the mapping flips an axis.
				Bounds[0] = Math.Min(pf1.X, pf2.X);
				Bounds[1] = Math.Min(pf1.Y, pf2.Y);
				Bounds[2] = Math.Max(pf1.X, pf2.X);
				Bounds[3] = Math.Max(pf1.Y, pf2.Y);
			}

			return;
		}
		#endregion

		#region ==== メソッド ====
		public override bool HitTest(double x, double y)
		{
			// The bounds depend on the current view scale, so they are recomputed on every hit
			// test.
			this.UpdateBounds();
			if ( x < this.Bounds[0] || x > this.Bounds[2]
				|| y < this.Bounds[1] || y > this.Bounds[3])
				return false;
			else			
		return true;
		}

		public override void Draw(MapRenderer renderer, Graphics g)
		{
			// An empty SymbolFile means nothing is drawn.
			if (Visible && g != null && renderer != null && m_symbolFile != "" )
			{
				// 表示期間以外は非表示
				if (renderer.ViewArea.Time.Year < 2000) return; 

				//画像ファイルの読み込み
				Image img = System.Drawing.Image.FromFile(m_symbolFile);
				((Bitmap)img).MakeTransparent( ((Bitmap)img).GetPixel(0, 0));

				PointF pf = (PointF)renderer.SystemToScreen(X, Y);
				// The image is reloaded on every draw and the color of its top-left pixel is made
				// transparent. Its drawn size is fixed at 40 pixels when selected and 30
				// otherwise; the Size property is not used here.
				float sz = Selected ? 40.0f : 30;
				g.DrawImage(img,(float)( pf.X-sz/2),(float)(pf.Y-sz/2),sz,sz);
				img.Dispose();
			}
		}
		#endregion

		

		#region === メンバ変数 ====
		private string 		m_section	 = "";		//　セクション
		private string 		m_name		 = "";		//　名称	
		private string 		m_comment	 = "";		//　コメント
		private string 		m_pictureFile = ""; //写真ファイル
		private string 		m_symbolFile = ""; //シンボルファイル
		#endregion

	}
	#endregion

     #region---------------------TrackPointsMarker------------------------------------------------
    /// <summary>
    /// 走行軌跡マーカー情報
	/// </summary>
    public class TrackPointsMarker : GeoMarker
    {
		/// <summary> 軌跡点列 </summary>
		public List<GpsPoint> GpsPoints = new List<GpsPoint>();

		/// <summary> 色とサイズ </summary>
		public GeoLegend Legend = null;
		
	 #region ===== CTR/DTR =====
		/// <summary> Constructor</summary>
        public TrackPointsMarker()
        {
			// Defaults to blue points one meter across.
			Legend = new GeoLegend(GeoObjTypes.Obj);

			Legend.PointColor = Color.Blue;	// 青
			Legend.PointSize = 1.0;			// 1m
			Legend.PointSizeUnit = "meter";

			// A missing or unparsable config value leaves the flags visible.
			try { m_markerFlagVisible = bool.Parse(GIS.AppConfig["TrackLogFlagMakerVisible"]); }
			catch { }
        }
		#endregion

		/// <summary>
		/// 軌跡のマーカーを表示する率をパーセントで指定
		/// </summary>
		/// <param name="rate">全長に占める割合（パーセント）</param>
		public void ShowTrackLine(double rate)
		{
			// Values outside 0..100 reset the rate to 0, which draws the whole track as not yet
			// travelled.
			m_trackRate = (rate >= 0 && rate <= 100) ? rate : 0;
		}

		/// <summary>
		/// 全長を返す
		/// </summary>
		public double TotalLength { get { return m_totalLength; } }

		public override bool HitTest(double x, double y)
		{
			// Track markers never respond to hit tests.
			return false;
		}
		
		/// <summary>
		/// Must be called after GpsPoints change, because Draw relies on the cached total length.
		/// </summary>
		public  void UpdateBounds()
		{
			// 全体の長さを計算しておく
			CalcTotalLength();
		}

		/// <summary> 旗の現在位置（上の点） </summary>
		public PointF CurrFlagPos { get { return m_currPos; } }

		private void CalcTotalLength()
		{
			m_totalLength = 0;
			
			if (GpsPoints.Count > 0)
			{
				// GPS日本座標
				GeoTransrator trans = new GeoTransrator(
					GIS.SystemCoord, GeoCoords.Japan19W, GpsPoints[0].X, GpsPoints[0].Y);

				// 緯度・経度変換
				trans.AxisSwap = true;

				// All points go through one transform built around the first point, with its axes
				// swapped. The length is the sum of straight-line distances in the converted
				// coordinates. Example: converted points (0,0), (3,4), (3,10) give 5 + 6 = 11.
				double ox = 0, oy = 0, x = 0, y = 0;
				trans.Convert(GpsPoints[0].X, GpsPoints[0].Y, ref x, ref y);

				for (int j = 1; j < GpsPoints.Count; j++)
				{
					ox = x;
					oy = y;

					trans.Convert(GpsPoints[j].X, GpsPoints[j].Y, ref x, ref y);

					double dx = x - ox;
					double dy = y - oy;
					m_totalLength += Math.Sqrt(dx * dx + dy * dy);
				}
			}
		}

        public override void Draw(MapRenderer renderer, Graphics g)
        {
			// 現在位置の旗は消しておく
			m_currPos = PointF.Empty;

			if (Visible && g != null && renderer != null)
			{
				if (GpsPoints.Count > 0)
				{
					// GPS日本座標
					GeoTransrator trans = new GeoTransrator(
						GIS.SystemCoord, GeoCoords.Japan19W, GpsPoints[0].X, GpsPoints[0].Y);

					// 緯度・経度変換
					trans.AxisSwap = true;

					// The travelled distance along the track. Example: a total of 11 at 50 percent
					// gives 5.5.
					double runLength = m_totalLength * m_trackRate / 100;

					double ox = 0, oy = 0, x = 0, y = 0, dx = 0, dy = 0;
					double len = 0;

					PointF pf = new PointF();

					Pen pen = new Pen(Legend.PointColor, 2);
					if (GpsPoints.Count > 0)
					{
						for (int i = 1; i < GpsPoints.Count; i++)
						{
							// The segment length uses the same converted coordinates as
							// CalcTotalLength. After that, ox, oy, x and y are reused for screen
							// positions.
							trans.Convert(GpsPoints[i-1].X, GpsPoints[i-1].Y, ref ox, ref oy);
							trans.Convert(GpsPoints[i].X, GpsPoints[i].Y, ref x, ref y);
							dx = x - ox;
							dy = y - oy;
							len = Math.Sqrt(dx * dx + dy * dy);

							renderer.SystemToScreen(GpsPoints[i-1].X, GpsPoints[i-1].Y, ref ox, ref oy);
							renderer.SystemToScreen(GpsPoints[i].X, GpsPoints[i].Y, ref x, ref y);

							// Whole segments are painted red while the remaining distance exceeds
							// their length. In the example, the first segment of 5 is red and 0.5
							// remains.
							if (runLength > len)
							{
								// 走行済み区間
								pen.Color = Color.Red;
								g.DrawLine(pen, (float)ox, (float)oy, (float)x, (float)y);
								runLength -= len;
								pf.X = (float)x;
								pf.Y = (float)y;
							}
							else
							{
								// 未走行区間
								pen.Color = Legend.PointColor;
								g.DrawLine(pen, (float)ox, (float)oy, (float)x, (float)y);

								if (runLength > 0)
								{
									// 途中まで走行済みの区間
									double r = runLength / len;
									dx = x - ox;
									dy = y - oy;
									x = ox + r *dx;
									y = oy + r *dy;

									pen.Color = Color.Red;
									g.DrawLine(pen, (float)ox, (float)oy, (float)x, (float)y);

									runLength = 0;

									pf.X = (float)x;
									pf.Y = (float)y;
								}
								// else 未走行のまま
							}
						}
					}
					pen.Dispose();

					int psz = (int)Legend.PointSize;
					if (Legend.PointSizeUnit == "meter")
					{
						// Sizes given in meters are converted to screen pixels and held between 1
						// and 6.
						psz = renderer.MeterToScreenH(Legend.PointSize);
						if (psz == 0)  psz = 1;
						else if (psz > 6) psz = 6;
					}

					SolidBrush br = new SolidBrush(Legend.PointColor);
					// A second pass over the same distances colors the vertex squares. The first
					// point uses the legend color, and each later point is red while the whole
					// segment ending at it has been travelled.
					runLength = m_totalLength * m_trackRate / 100;
					if (GpsPoints.Count > 0)
					{
						renderer.SystemToScreen(GpsPoints[0].X, GpsPoints[0].Y, ref x, ref y);
						g.FillRectangle(br, (float)x -psz/2f, (float)y-psz/2f, (float)psz, (float)psz);

						for (int i = 1; i < GpsPoints.Count; i++)
						{
							trans.Convert(GpsPoints[i-1].X, GpsPoints[i-1].Y, ref ox, ref oy);
							trans.Convert(GpsPoints[i].X, GpsPoints[i].Y, ref x, ref y);
							dx = x - ox;
							dy = y - oy;
							len = Math.Sqrt(dx * dx + dy * dy);

							renderer.SystemToScreen(GpsPoints[i-1].X, GpsPoints[i-1].Y, ref ox, ref oy);
							renderer.SystemToScreen(GpsPoints[i].X, GpsPoints[i].Y, ref x, ref y);

							if (runLength > len)
							{
								// 走行済み区間
								br.Color = Color.Red;
								runLength -= len;
							}
							else
							{
								// 未走行区間
								br.Color = Legend.PointColor;
								// Once a segment is not fully travelled, the distance is cleared,
								// so every later point stays in the legend color.
								runLength = 0;
							}
							g.FillRectangle(br, (float)x -psz/2f, (float)y-psz/2f, (float)psz, (float)psz);
						}
					}

					br.Dispose();

					if (GpsPoints.Count > 0)
					{
						if (m_markerFlagVisible)
						{
							PointF point = (PointF)renderer.SystemToScreen(GpsPoints[0].X, GpsPoints[0].Y);
							Bitmap flag = Resources.FlagStart;
							// Each flag is drawn with its bottom-left corner on the point.
							g.DrawImage(flag, point.X, point.Y - flag.Height);
							flag.Dispose();

							point = (PointF)renderer.SystemToScreen(GpsPoints[GpsPoints.Count-1].X, GpsPoints[GpsPoints.Count-1].Y);
							flag = Resources.FlagFinish;
							g.DrawImage(flag, point.X, point.Y - flag.Height);
							flag.Dispose();

							// The current-position flag appears only when flags are visible and
							// the rate is positive; otherwise CurrFlagPos stays empty from the
							// reset at the start of Draw.
							if (m_trackRate > 0)
							{
                                flag = Resources.FlagNow;
								// pf is the end of the travelled part: the split point, or the end of
								// the last whole segment.
								g.DrawImage(flag, pf.X, pf.Y - flag.Height);
								flag.Dispose();
								m_currPos = pf;
							}
						}
					}
				}
			}
        }
	
        #region === member variable ===
		/// <summary>
		/// Set only through ShowTrackLine.
		/// </summary>
		private double m_trackRate  = 0.0;		// 全長に占める走行済みの軌跡の割合（パーセント）
		private double m_totalLength = 0.0;		// 軌跡全体の長さ

		private PointF m_currPos = PointF.Empty;	// 旗の位置
		/// <summary>
		/// Read from config in the constructor; it controls the start, finish and current-position
		/// flags together.
		/// </summary>
		private bool m_markerFlagVisible = true;
		#endregion

    }

	#endregion
}
