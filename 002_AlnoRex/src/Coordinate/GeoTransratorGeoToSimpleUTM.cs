/*
 * Maps geographic coordinates given in seconds to meters on a simple cylindrical grid, and maps
 * them back. The constructor fixes the horizontal scale at the length of the 35-degree parallel.
 * Convert and Invert apply that scale with a latitude cosine correction that affects only the
 * sub-second part of longitude. The batch and copying overloads loop over or wrap those two
 * in-place methods and record any exception message in m_lastError.
 */
using System;

namespace AlnoRex.Coordinate
{
	/// <summary>
	/// 地理座標系にしたがって地球の一部を正円筒図法で描く
	/// </summary>
	/// <remarks>
	/// 正円筒図法(円柱図法)。座標の単位は秒(1/3600度)です
	/// </remarks>
	public class GeoTransratorGeoToSimpleUTM {
		#region Static parameters
		/// <summary> 経度0度に相当する左(西)端の座標(単位:秒) </summary>
		private const double m_longitude0 =  507600.0;
		/// <summary> 変換可能な緯度の最大値(単位:秒，-m_latitudeMaxまで) </summary>
		private const double m_latitudeMax = 306000.0;	// 85度 = 306000秒
		/// <summary> 地球１周の長さ: 4万km  </summary>
		private const double m_earthRoundV = 40000000.0; // 4*10^7m 40000km
		#endregion
		#region m_xxx
		/// <summary> 正円柱地図の水平面の長さ: 約3万2766km </summary>
		private double m_earthRoundH = 0;
		/// <summary> 正円柱地図上の1秒あたりの距離 単位:m/秒 </summary>
		private double m_meterParSecond = 0;
		/// <summary> 最後に生じた例外のメッセージを格納  </summary>
		private string m_lastError = "";
		/// <summary> 変換の準備が整ったかどうか </summary>
		private bool m_ready = false;
		#endregion
		#region アクセス
		/// <summary>変換を開始できるかどうか</summary>
		public bool ReadyToConvert {
			get { return m_ready; }
		}

		/// <summary> 座標変換で生じた例外のメッセージ  </summary>
		public string LastError {
			get { return m_lastError; }
		}
		#endregion
		#region 初期化、生成
		/// <summary> コンストラクタ </summary>
		public GeoTransratorGeoToSimpleUTM() {
			// 北緯35度における緯線１周の長さ
			m_earthRoundH = m_earthRoundV *
				System.Math.Cos(GeoCoordinate.DegToRad(35));
			// ×1秒あたりの距離  1296000秒=360度
			m_meterParSecond = m_earthRoundH / 1296000;
			// earthRoundH = 40,000,000 × cos 35° ≈ 32,766,081 m, so m_meterParSecond ≈ 25.28 m per
			// second of longitude. Only this constructor sets m_ready, so every constructed
			// instance is ready.
			m_ready = true;
		}
		#endregion
		#region 座標変換
		#region ● 座標変換
		/// <summary> 座標(X,Y)を変換する(配列要素毎)  </summary>
		public bool Convert(int count, double[] points) {
			try {
				// パラメータを用いて変換できるかどうか
				if (m_ready) {
					// points interleaves x and y. A point beyond the latitude limit stays
					// unchanged while the batch still returns true, and an index error is caught
					// and recorded.
					for (int i = 0; i < count; ++i)
						Convert(ref points[2 * i], ref points[2 * i + 1]);
					return true;
				}
			} catch (Exception err) {
				m_lastError = err.ToString();
			}
			return false;
		}

		/// <summary> 座標(X,Y)を変換する(1要素を戻す)  </summary>
		public bool Convert(double srcX, double srcY, 
				ref double dstX, ref double dstY) {
			dstX = srcX;
			dstY = srcY;
			return Convert(ref dstX, ref dstY);
		}
		#endregion
		#region ● 逆変換
		/// <summary> 座標(X,Y)を逆変換する(配列要素毎)  </summary>
		public bool Invert(int count, double[] points) {
			try {
				// パラメータを用いて変換できるかどうか
				if (m_ready) {
					for (int i = 0; i < count; ++i)
						Invert(ref points[2 * i], ref points[2 * i + 1]);
					return true;
				}
			} catch (Exception err) {
				m_lastError = err.ToString();
			}
			return false;
		}

		/// <summary> 座標(X,Y)を逆変換する(1要素を戻す)  </summary>
		public bool Invert(double dstX, double dstY,
				ref double srcX, ref double srcY) {
			srcX = dstX;
			srcY = dstY;
			return Invert(ref srcX, ref srcY);
		}
		#endregion
		#region ● 座標変換 実装
		/// <summary> 座標(X,Y)を変換する(実処理)  </summary>
		public bool Convert(ref double x, ref double y) {
			try {
				// Beyond ±306000 seconds (85 degrees) the point is left unchanged and false is
				// returned. This keeps the cosine divisor well away from zero (cos 85° ≈ 0.087).
				if (m_ready) {
					// 緯度座標はそのまま線形に変換し、
					// 経度座標は余弦を掛けて線形に変換する。
					if(System.Math.Abs(y) > m_latitudeMax) return false;
					x -= m_longitude0;	// 左端(西は負) を経度の起点にする
					// 格子状に区切って、その格子の左(西)端を基準に変換する
					int iw = (x >= 0) ? (int)(x + 0.5) : -(int)(-x + 0.5);
					// iw is x rounded half away from zero, so x keeps only a remainder in [-0.5,
					// 0.5]. For example, 100.3 gives iw 100 and 0.3, and -2.7 gives iw -3 and 0.3.
					x -= iw;
					double cosine = System.Math.Cos(System.Math.PI *
						(y / 3600.0) / 180.0);
					// Latitude is linear at 40,000,000 / 1,296,000 ≈ 30.86 m per second, so y =
					// 126000 (35°) becomes about 3,888,889 m.
					y = y * m_earthRoundV / 1296000.0;
					// Only the remainder is stretched by 1/cos(latitude); whole seconds use the
					// fixed 35-degree spacing. At y = 126000 with offset 100.3, 0.3 × 25.28 /
					// 0.819 ≈ 9.26 plus 100 × 25.28 ≈ 2528.3 gives about 2537.5 m.
					x = x * m_earthRoundH / 1296000.0/cosine + iw * m_meterParSecond;
					return true;
				}
			} catch (Exception err) {
				m_lastError = err.ToString();
			}
			return false;
		}
		/// <summary> 座標(X,Y)を逆変換する(実処理)  </summary>
		public bool Invert(ref double x, ref double y) {
			try {
				if (m_ready) {
					// Y座標 距離を秒へ戻す
					double ari = y * 360.0 * 60.0*60.0 / m_earthRoundV;
					// Latitude is restored first because the longitude step needs its cosine.
					double cosine = System.Math.Cos(System.Math.PI * (ari / 3600.0) / 180.0);
					// X座標　幅で除算して格子状に区切ってその左(西)端ごとに処理する
					int wk = (x >= 0) ? (int)(x / m_meterParSecond + 0.5) : -(int)(-x / m_meterParSecond + 0.5);
					// wk is the rounded count of whole m_meterParSecond cells. Continuing the
					// example, 2537.5 m gives wk 100 and a 9.26 m remainder. The same cosine turns
					// that remainder back into 0.3 seconds, so x becomes 100.3 plus m_longitude0.
					x = x - wk * m_meterParSecond;
					double xari = x * 360.0 * 60.0 * 60.0 * cosine / m_earthRoundH;
					x = xari + wk + m_longitude0;
					y = ari;
					return true;
				}
			} catch (Exception err) {
				m_lastError = err.ToString();
			}
			return false;
		}
		#endregion
		#endregion
	}
}
