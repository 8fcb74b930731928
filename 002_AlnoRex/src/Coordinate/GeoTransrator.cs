/*
 * Converts x,y pairs between two coordinate systems chosen at construction. Each side's GeoCoord
 * becomes a GeoCoordinate, and SetupParams picks one conversion delegate by comparing the two
 * systems' Coord and CoordType. Convert scales the input by the source unit rate, optionally swaps
 * axes, runs the delegate, swaps again and divides by the destination rate. The geographic and
 * plane routines all route through ConvertGeoToGeo, which changes datum by way of 3D coordinates.
 * Invert builds a second instance with source and destination exchanged on first use, sharing the
 * same coordinate objects, caches it, and copies AxisSwap into it on each call.
 */
using System;

namespace AlnoRex.Coordinate
{
	/// <summary>
	/// 座標変換
	/// </summary>
	public class GeoTransrator 
	{
		/// <summary>
		/// Built by CreateCoord, and null when the GeoCoord names a type its switch does not
		/// handle. In that case SetupParams returns early, m_cnvFunc stays null and every Convert
		/// returns false.
		/// </summary>
		private GeoCoordinate m_srcCoord = null;
		private GeoCoordinate m_dstCoord = null;

		/// <summary>
		/// Chosen once by SetupParams. It stays null for pairings that have no routine, such as
		/// either side with CoordType 3, and that makes Convert return false.
		/// </summary>
		private ConvFunc m_cnvFunc = null;
		private Units  m_srcUnit = Units.Unknown;
		private Units  m_dstUnit = Units.Unknown;
		/// <summary>
		/// The two swap flags used by Convert stay false until AxisSwap is set to true, and then
		/// follow each coordinate's own IsAxisSwap.
		/// </summary>
		private bool	m_axisSwap = false;
		private bool	m_srcSwap = false;
		private bool	m_dstSwap = false;
		/// <summary>
		/// Convert multiplies the input by this rate and divides the output by m_dstRate. A through
		/// conversion with rates r1 and r2 therefore turns x into x*r1/r2.
		/// </summary>
		private double	m_srcRate = 1.0;
		private double	m_dstRate = 1.0;
		/// <summary>
		/// Created by the first Invert call and reused by later calls.
		/// </summary>
		private GeoTransrator	m_inverter = null;

		#region ● Prototype of convert function

		private delegate void ConvFunc(
			GeoCoordinate src, GeoCoordinate dst,
			ref double x, ref double y
		);

		#endregion

		#region ○初期化、生成

		public GeoTransrator(GeoCoord src, GeoCoord dst) {
			m_srcCoord = CreateCoord(src);
			m_dstCoord = CreateCoord(dst);

			m_srcUnit = src.Unit;
			m_dstUnit = dst.Unit;

			SetupParams();
		}
		/// <summary>
		/// The x0, y0 origin only takes effect when dst is Japan19W or Japan19J with Zone 0; for
		/// any other system it is ignored.
		/// </summary>
		public GeoTransrator(GeoCoord src, GeoCoord dst, double x0, double y0) {
			m_srcCoord = CreateCoord(src);
			m_dstCoord = CreateCoord(dst, x0, y0);

			m_srcUnit = src.Unit;
			m_dstUnit = dst.Unit;

			SetupParams();
		}
		/// <summary>
		/// As above, but the custom origin applies to the source system instead.
		/// </summary>
		public GeoTransrator(GeoCoord src, double x0, double y0, GeoCoord dst) {
			m_srcCoord = CreateCoord(src, x0, y0);
			m_dstCoord = CreateCoord(dst);

			m_srcUnit = src.Unit;
			m_dstUnit = dst.Unit;

			SetupParams();
		}

		/// <summary>
		/// Used by Invert. It takes already built coordinates, so the inverse shares them instead
		/// of creating new ones.
		/// </summary>
		private GeoTransrator(GeoCoordinate src, Units srcUnit, GeoCoordinate dst, Units dstUnit) {
			m_srcCoord = src;
			m_dstCoord = dst;

			m_srcUnit = srcUnit;
			m_dstUnit = dstUnit;

			SetupParams();
		}

		#endregion
		#region ○操作、アクセス
		//-----------------------------
		// プロパティ
		//-----------------------------
		public bool AxisSwap {
			get { return m_axisSwap; }
			// Both flags are cleared first, so setting false undoes an earlier true. The setter
			// reads IsAxisSwap from both coordinates, so it throws if either coordinate is null.
			set {
				m_axisSwap = value;
				m_srcSwap = m_dstSwap = false;
				if (m_axisSwap) {
					m_srcSwap = m_srcCoord.IsAxisSwap;
					m_dstSwap = m_dstCoord.IsAxisSwap;
				}
			}
		}
		//-----------------------------
		// 変換
		//-----------------------------
		// 変換実行
		public bool Convert(ref double x, ref double y) {
			// Any exception from the chain, such as a failed cast to GeoCoordPlane, is caught and
			// reported as false. By then x and y may already hold scaled or partly converted
			// values.
			try {
				if (m_cnvFunc != null) {
					// 換算レート
					if (m_srcRate != 1.0) {
						x *= m_srcRate;
						y *= m_srcRate;
					}
					// 座標入れ替え
					if (m_srcSwap) {
						double val = x;
						x = y;
						y = val;
					}
					// 変換
					m_cnvFunc(m_srcCoord, m_dstCoord, ref x, ref y);

					// 座標入れ替え
					if (m_dstSwap) {
						double val = x;
						x = y;
						y = val;
					}
					if (m_dstRate != 1.0) {
						x /= m_dstRate;
						y /= m_dstRate;
					}
					return true;
				}
			} catch {
			}
			return false;
		}
		// 変換実行(格納先を指定)
		public bool Convert(double srcX, double srcY, ref double dstX, ref double dstY) {
			// Copies the source into the outputs first so the in-place overload can work on them;
			// srcX and srcY themselves are never changed.
			dstX = srcX;
			dstY = srcY;
			return Convert(ref dstX, ref dstY);
		}
		// 変換実行(点配列一括)
		public bool Convert(int count, double[] points) {
			// points holds count interleaved pairs (x0,y0,x1,y1,...) and needs at least 2*count
			// elements. Per-point results are not checked. An index error stops the loop with the
			// earlier pairs already converted and false returned.
			try {
				if (m_cnvFunc != null) {
					for (int i = 0; i < count; ++i)
						Convert(ref points[2 * i], ref points[2 * i + 1]);
					return true;
				}
			} catch {
			}
			return false;
		}

		// 逆変換実行
		public bool Invert(ref double x, ref double y) {
			if (m_inverter == null) {
				// Roles are exchanged here, so the inverter's source rate is this instance's
				// destination rate. It multiplies by the rate that Convert divided by.
				m_inverter = new GeoTransrator(m_dstCoord, m_dstUnit, m_srcCoord, m_srcUnit);
			}
			if (m_inverter != null) {
				// Copied on every call so a later change to AxisSwap here reaches the cached
				// inverter, whose setter recomputes its swap flags from the exchanged coordinates.
				m_inverter.AxisSwap = AxisSwap;
				return m_inverter.Convert(ref x, ref y);
			}
			return false;
		}
		// 逆変換実行(格納先を指定)
		public bool Invert(double srcX, double srcY, ref double dstX, ref double dstY) {
			dstX = srcX;
			dstY = srcY;
			return Invert(ref dstX, ref dstY);
		}
		// 逆変換実行(点配列一括)
		public bool Invert(int count, double[] points) {
			try {
				// Uses the same interleaved layout as the batch Convert. It returns true whenever
				// the loop finishes, even if individual Invert calls returned false.
				for (int i = 0; i < count; ++i)
					Invert(ref points[2 * i], ref points[2 * i + 1]);
				return true;
			} catch {
			}
			return false;
		}

		//---- 調整実行
		private void SetupParams() {
			if (m_srcCoord == null || m_dstCoord == null) return;

			// Reset before choosing. When both systems have the same Coord, the through routine is
			// chosen before any CoordType test, which leaves only unit scaling and axis swaps.
			// Pairings without a routine leave the delegate null.
			m_cnvFunc = null;

			// 座標系単位に合わせたレートを設定
			m_srcRate = (m_srcCoord is GeoCoordPlane) ?
				UnitUtil.GetRateToMeter(m_srcUnit) :
				UnitUtil.GetRateToSecond(m_srcUnit);
			// Plane systems take a meter-based rate and all other systems a second-based rate,
			// both here and for the source rate above. The delegates therefore work in those
			// units.
			m_dstRate = (m_dstCoord is GeoCoordPlane) ?
				UnitUtil.GetRateToMeter(m_dstUnit) :
				UnitUtil.GetRateToSecond(m_dstUnit);

			//---- 変換関数のチェイン
			// 座標系種別: 1=地理座標系, 2=平面直角座標系, 3=3次元直交座標系
			if (m_srcCoord.Coord == m_dstCoord.Coord) {
				//--- 座標値をそのまま取る
				m_cnvFunc += new ConvFunc(ConvertThrough);
			} else if (m_srcCoord.CoordType == 1) {
				//-- src→地理座標系
				if (m_dstCoord.CoordType == 1) {
					m_cnvFunc += new ConvFunc(ConvertGeoToGeo);
				} else if (m_dstCoord.CoordType == 2) {
					m_cnvFunc += new ConvFunc(ConvertGeoToPlane);
				} else if (m_dstCoord.CoordType == 3) {
				}
			} else if (m_srcCoord.CoordType == 2) {
				//-- src→平面直角座標系
				if (m_dstCoord.CoordType == 1) {
					m_cnvFunc += new ConvFunc(ConvertPlaneToGeo);
				} else if (m_dstCoord.CoordType == 2) {
					m_cnvFunc += new ConvFunc(ConvertPlaneToPlane);
				} else if (m_dstCoord.CoordType == 3) {
				}
			}
		}
		//---- 作成
		private GeoCoordinate CreateCoord(GeoCoord coord) {
			// Zone is passed only to the Japan19W, Japan19J and UTM types; any GeoCoordTypes value
			// not listed returns null.
			GeoCoordinate dst = null;
			switch (coord.Coord) {
				case GeoCoordTypes.Japan19W: dst = new GeoCoordJp19W(coord.Zone); break;
				case GeoCoordTypes.Japan19J: dst = new GeoCoordJp19J(coord.Zone); break;
				case GeoCoordTypes.UTM: dst = new GeoCoordUTM(coord.Zone); break;
				case GeoCoordTypes.GTM: dst = new GeoCoordGTM(); break;
				case GeoCoordTypes.TokyoDatum: dst = new GeoCoordJapan(); break;
				case GeoCoordTypes.WorldJGD2000: dst = new GeoCoordWorld(); break;
				case GeoCoordTypes.WGS84: dst = new GeoCoordWGS84(); break;
			}
			return dst;
		}
		private GeoCoordinate CreateCoord(GeoCoord coord, double x0, double y0) {
			// Zone 0 of the two Japan19 types means a caller-supplied origin x0, y0. Every other
			// combination falls back to the zone-based overload and drops x0, y0.
			if (coord.Coord == GeoCoordTypes.Japan19W && coord.Zone == 0) {
				return new GeoCoordJp19W(x0, y0);
			} else if (coord.Coord == GeoCoordTypes.Japan19J && coord.Zone == 0) {
				return new GeoCoordJp19J(x0, y0);
			} else {
				return CreateCoord(coord);
			}
		}
		#endregion

		#region ○変換関数
		private void ConvertThrough(
				GeoCoordinate src, GeoCoordinate dst,
				ref double x, ref double y
		) {
			// なにもしない
		}

		/// <summary>
		/// 地理座標系から地理座標系への変換
		/// </summary>
		/// <param name="dst">変換先座標系</param>
		private void ConvertGeoToGeo(
				GeoCoordinate src, GeoCoordinate dst, 
				ref double x, ref double y
		) {
			// ローカル変数にコピー
			GeoCoordinate cSrc = m_srcCoord;
			// Reads the instance fields, not the src and dst parameters, so the datum change is
			// always between this transrator's own two systems, even when a plane routine calls
			// it.
			GeoCoordinate cDst = m_dstCoord;

			// 原点が異なる場合の処理
			if (cDst.CnvOnSameGeoCoord(cSrc, ref x, ref y)) return;

			// 3次元座標 ECEF へ一度投影し直す
			double gx = 0, gy = 0, gH = 0;
			// Reached only when CnvOnSameGeoCoord returned false. gH carries the height through
			// CnvOn3D and is dropped after CnvFrom3D, which writes back only x and y.
			cSrc.CnvTo3D(x, y, ref gx, ref gy, ref gH);
			// 3次元座標上で座標系の違いによるシフトを加える
			cDst.CnvOn3D(cSrc, ref gx, ref gy, ref gH);
			// ECEF から変換先の地理座標系へ投影し直す
			cDst.CnvFrom3D(gx, gy, gH, ref x, ref y);
		}

		/// <summary>
		/// 地理座標系から平面直角座標系への変換
		/// </summary>
		private void ConvertGeoToPlane(
				GeoCoordinate src, GeoCoordinate dst,
				ref double x, ref double y
		) {
			// The datum changes first in geographic values. The cast below throws if dst is not a
			// GeoCoordPlane, and Convert turns that into false.
			ConvertGeoToGeo(src, dst, ref x, ref y);

			GeoCoordPlane dPlane = (GeoCoordPlane)dst;
			dPlane.CnvFromGeo(x, y, ref x, ref y);
		}

		/// <summary>
		/// 平面直角座標系から地理座標系への変換
		/// </summary>
		private void ConvertPlaneToGeo(
			GeoCoordinate src, GeoCoordinate dst,
			ref double x, ref double y
		) {
			// 一度地理座標系へ変換
			GeoCoordPlane sPlane = (GeoCoordPlane)src;
			// Unprojects in place through the source plane before the datum change, so
			// ConvertGeoToGeo receives geographic values.
			sPlane.CnvToGeo(x, y, ref x, ref y);

			ConvertGeoToGeo(src, dst, ref x, ref y);
		}

		/// <summary>
		/// 平面直角座標系から平面直角座標系への変換
		/// </summary>
		private void ConvertPlaneToPlane(
			GeoCoordinate src, GeoCoordinate dst,
			ref double x, ref double y
		) {
			// 一度地理座標系へ変換
			GeoCoordPlane sPlane = (GeoCoordPlane)m_srcCoord;
			// The steps are unproject, change datum, then reproject, so plane values pass through
			// the geographic values of each system in turn.
			sPlane.CnvToGeo(x, y, ref x, ref y);

			ConvertGeoToGeo(src, dst, ref x, ref y);

			GeoCoordPlane dPlane = (GeoCoordPlane)m_dstCoord;
			dPlane.CnvFromGeo(x, y, ref x, ref y);
		}

		/// <summary>
		/// 地理座標系から3次元直交座標系への変換
		/// </summary>
		private void ConvertGeoToCubic(
			GeoCoordinate src, GeoCoordinate dst,
			ref double x, ref double y, ref double z
		) {
			// Reads its parameters for the 3D step, while the datum change inside ConvertGeoToGeo
			// still uses the instance fields. CnvTo3D on the destination writes z.
			GeoCoordinate cDst = dst;

			ConvertGeoToGeo(src, dst, ref x, ref y);
			cDst.CnvTo3D(x, y, ref x, ref y, ref z);
		}

		/// <summary>
		/// 3次元直交座標系から地理座標系への変換
		/// </summary>
		private void ConvertCubicToGeo(
			GeoCoordinate src, GeoCoordinate dst,
			ref double x, ref double y, ref double z
		) {
			GeoCoordinate cSrc = src;

			// Turns 3D values into the source's geographic x and y; z is not updated before the
			// datum change.
			cSrc.CnvFrom3D(x, y, z, ref x, ref y);
			ConvertGeoToGeo(src, dst, ref x, ref y);
		}

		/// <summary>
		/// 平面直角座標系から3次元直交座標系への変換
		/// </summary>
		private void ConvertPlaneToCubic(
			GeoCoordinate src, GeoCoordinate dst,
			ref double x, ref double y, ref double z
		) {
			// 一度地理座標系へ変換
			GeoCoordinate cDst = dst;

			ConvertPlaneToGeo(src, dst, ref x, ref y);
			cDst.CnvTo3D(x, y, ref x, ref y, ref z);
		}

		/// <summary>
		/// 3次元直交座標系から平面直角座標系への変換
		/// </summary>
		private void ConvertCubicToPlane(
			GeoCoordinate src, GeoCoordinate dst, 
			ref double x, ref double y, ref double z
		) {
			GeoCoordinate cSrc = src;

			// 一度地理座標系へ変換
			cSrc.CnvFrom3D(x, y, z, ref x, ref y);

			// ConvertGeoToPlane changes the datum and then projects onto the destination plane,
			// after the 3D values were first brought back to geographic form.
			ConvertGeoToPlane(src, dst, ref x, ref y);
		}
		#endregion
	}
}
