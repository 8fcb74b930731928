/*
 * Maps between longitude/latitude/height and XNA world coordinates on a spherical globe scaled
 * down by VirtualScale, and derives camera placement and ground coverage from them. LatLonToWorld
 * and WorldToLatLon are inverses that put north on +Y, (0°, 0°) on +Z and 90° E on +X. The
 * distance helpers convert lengths with the same scale. CalcCameraPosition places a camera around
 * a target with the same rotation convention, and CalcCameraViewAreaOnEarth intersects the
 * frustum's corner rays with the globe. CalcViewBounds searches for the degree extents of a metric
 * window.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlnoRex;
using AlnoRex.Coordinate;

namespace MiroNor.TerrainView
{
    /// <summary>仮想地球座標クラス</summary>
    class VirtualEarth
    {
        /// <summary>地球一周の距離(m)</summary>
        public const double EarthRoundKm = 40000000.0;

        /// <summary>地球半径(m)</summary>
        public const double EarthRadiusKm = 6366197.2367581353;

        /// <summary>点間距離を調整する簡易座標補正値(描画精度の都合による)</summary>
        private const double VirtualScale = 10000.0;

        /// <summary>地球一周の距離(km)</summary>
        private const double m_earthRound = 40000000.0 / VirtualScale;

        /// <summary>地球半径(km)</summary>
        private const double m_earthRadius = 6366197.2367581353 / VirtualScale;

        /// <summary>Only Static</summary>
        private VirtualEarth() { }

        /// <summary>仮想地球の半径</summary>
        public static double VirtualEarthRadius { get { return m_earthRadius; } }

        /// <summary>
        /// 簡単なセルフチェックを実行する
        /// </summary>
        /// <returns></returns>
        public static bool SelfCheck()
        {
            {
                // Checks that each longitude quadrant lands on the expected signs at lat 32°: lon
                // 45 gives +X +Z, −45 gives −X +Z, 129 gives +X −Z and −129 gives −X −Z, with +Y
                // in every case.
                Vector3 p1 = LatLonToWorld(45.0, 32.0, 0.0);
                if (p1.X <= 0.0f || p1.Y <= 0.0f || p1.Z <= 0.0f) return false;
                double lon = 0.0, lat = 0.0, height = 0.0;
                WorldToLatLon(p1, ref lon, ref lat, ref height);
            }
            {
                Vector3 p2 = LatLonToWorld(-45.0, 32.0, 0.0);
                if (p2.X >= 0.0f || p2.Y <= 0.0f || p2.Z <= 0.0f) return false;
                double lon = 0.0, lat = 0.0, height = 0.0;
                WorldToLatLon(p2, ref lon, ref lat, ref height);
            }
            {
                Vector3 p2 = LatLonToWorld(129.0, 32.0, 0.0);
                if (p2.X <= 0.0f || p2.Y <= 0.0f || p2.Z >= 0.0f) return false;
                double lon = 0.0, lat = 0.0, height = 0.0;
                WorldToLatLon(p2, ref lon, ref lat, ref height);
            }
            {
                Vector3 p2 = LatLonToWorld(-129.0, 32.0, 0.0);
                if (p2.X >= 0.0f || p2.Y <= 0.0f || p2.Z >= 0.0f) return false;
                double lon = 0.0, lat = 0.0, height = 0.0;
                WorldToLatLon(p2, ref lon, ref lat, ref height);
            }

            return true;
        }

        public static double[] CalcViewBounds(double lon, double lat, double width, double height)
        {
            double[] coeffs = new double[8];
            // Initial guess: half the width in metres times 360° per 40,000,000 m; e.g. a width of
            // 20,000 gives 0.09°.
            double lonRange = 0.5 * width * 360.0 / (40000000.0);
            double latRange = 0.5 * height * 360.0 / (40000000.0);

            GeoCoord virtualCoord = new GeoCoord(GeoCoordTypes.WORLD_BASED_METRIC, 0, Units.METER);
            // The converter's origin is the view centre, passed in arc-seconds (degrees × 3600).
            GeoTransrator cv = new GeoTransrator(GIS.SystemCoord, virtualCoord, lon * 3600.0, lat * 3600.0);
            cv.AxisSwap = true;
            double dx = 0, dy = 0;
            int loopCount = 0;
            double diff = 0;
            while (true) 
            {
                loopCount++;
                // Converts the east-edge guess and compares its x offset with half the width. Any
                // miss beyond ±0.1 shifts lonRange by diff / 100000; e.g. an overshoot of 1,000
                // shrinks it by 0.01. The loop exits once the offset is within ±0.1.
                cv.Convert(lon + lonRange, lat, ref dx, ref dy);
                diff = dx - (width / 2.0);
                if (diff > 0.1)
                {
                    lonRange -= (diff / 100000.0);
                }
                else if (diff < -0.1)
                {
                    lonRange -= (diff / 100000.0);
                }
                else 
                {
                    break;
                }
            }
            loopCount = 0;
            // The same search for the north edge, against half the height.
            while (true)
            {
                loopCount++;
                cv.Convert(lon, lat + latRange, ref dx, ref dy);
                diff = dy - (height / 2.0);
                if (diff > 0.1)
                {
                    latRange -= (diff / 100000.0);
                }
                else if (diff < -0.1)
                {
                    latRange -= (diff / 100000.0);
                }
                else 
                {
                    break;
                }
            }

            // Corners are stored as lon, lat pairs counter-clockwise from the south-west: [0,1]
            // SW, [2,3] SE, [4,5] NE, [6,7] NW.
            coeffs[0] = lon - lonRange;
            coeffs[1] = lat - latRange;
            cv.Convert(coeffs[0], coeffs[1], ref dx, ref dy);

            coeffs[2] = lon + lonRange;
            coeffs[3] = lat - latRange;
            cv.Convert(coeffs[2], coeffs[3], ref dx, ref dy);

            coeffs[4] = lon + lonRange;
            coeffs[5] = lat + latRange;
            cv.Convert(coeffs[4], coeffs[5], ref dx, ref dy);

            coeffs[6] = lon - lonRange;
            coeffs[7] = lat + latRange;
            cv.Convert(coeffs[6], coeffs[7], ref dx, ref dy);

            return coeffs;
        }

        /// <summary>
        /// 緯度経度座標を3Dデバイスの視錐体座標系に変換する
        /// </summary>
        /// <param name="lonDeg">経度(度)</param>
        /// <param name="latDeg">緯度(度)</param>
        /// <param name="height">楕円体高(m)</param>
        /// <returns>仮想地球上に配置された座標</returns>
        public static Vector3 LatLonToWorld(double lonDeg, double latDeg, double height)
        {
            // World units are metres divided by 10,000, so the globe radius is about 636.6 units
            // and 1,000 m of height adds 0.1.
            double virtualHeight = m_earthRadius + height / VirtualScale;
            double lonRad = LanvinexMath.ToRadian(lonDeg);
            double latRad = LanvinexMath.ToRadian(latDeg);
            // Longitude turns about the Y axis from +Z toward +X and latitude lifts toward +Y;
            // e.g. lon 0, lat 0, height 0 gives (0, 0, about 636.6).
            return new Vector3(
                (float)(virtualHeight * Math.Cos(latRad) * Math.Sin(lonRad)),
                (float)(virtualHeight * Math.Sin(latRad)),
                (float)(virtualHeight * Math.Cos(latRad) * Math.Cos(lonRad)));
        }

        /// <summary>
        /// 視錐体座標系の座標を緯度経度に変換する
        /// </summary>
        /// <param name="pos">視錐体座標系の座標</param>
        /// <param name="lonDeg">経度(度)</param>
        /// <param name="latDeg">緯度(度)</param>
        /// <param name="height">楕円体高(m)</param>
        public static void WorldToLatLon(Vector3 pos, ref double lonDeg, ref double latDeg, ref double height)
        {
            double virtualHeight = Math.Sqrt(pos.X * pos.X + pos.Y * pos.Y + pos.Z * pos.Z);
            double sinLat = pos.Y / virtualHeight;
            // The length of pos recovers the radius, and Y over that radius is the latitude's
            // sine.
            double latRad = Math.Asin(sinLat);
            double horizonR = Math.Cos(latRad);
            double lonRad = 0;
            // At a pole the horizontal radius is zero and longitude is undefined, so it is set to
            // 0.
            if (horizonR == 0)
            {
                lonRad = 0;
            }
            else
            {
                double sinLon = pos.X / (virtualHeight * horizonR);
                // Clamped because float rounding can push the ratio slightly past ±1, where Asin
                // would return NaN.
                if (sinLon > +1) sinLon = +1;
                else if (sinLon < -1) sinLon = -1;
                lonRad = Math.Asin(sinLon);
                // Asin covers −90° to 90°, so points with Z < 0 are reflected; e.g. lon 129 first
                // yields 51° and becomes 180 − 51 = 129.
                if (pos.Z < 0) lonRad = (lonRad >= 0) ? (Math.PI - lonRad) : (-Math.PI - lonRad);
            }

            lonDeg = LanvinexMath.ToDegree(lonRad);
            latDeg = LanvinexMath.ToDegree(latRad);
            // Height is the radial distance above the globe surface, scaled back to metres.
            height = (virtualHeight - m_earthRadius) * VirtualScale;
        }

        /// <summary>
        /// 座標2点間の距離を計算し返す
        /// </summary>
        /// <param name="v1">開始点</param>
        /// <param name="v2">終了点</param>
        /// <returns>2点間の距離</returns>
        public static double Distance(Vector3 v1, Vector3 v2)
        {
            // World distance scaled back to metres.
            return Vector3.Distance(v1, v2) * VirtualScale;
        }

        /// <summary>WorldPosを実距離に変換する</summary>
        public static double WorldToDistance(double distance) { return distance * VirtualScale; }

        /// <summary>実距離をWorldPos上の距離に変換する</summary>
        public static double DistanceToWorld(double distance) { return distance / VirtualScale; }

        /// <summary>実距離を地上の角度に変換する</summary>
        public static double DistanceToAngle(double distance) { return distance / VirtualScale / m_earthRadius; }

        /// <summary>
        /// 地球の中心(0,0,0)を注視点とする緯度経度を指定したカメラの位置を計算する
        /// </summary>
        /// <param name="targetLonDeg">注視点の経度(度)</param>
        /// <param name="targetLatDeg">注視点の緯度(度)</param>
        /// <param name="targetHeight">注視点の楕円体高(m)</param>
        /// <param name="angleH">中心点に対するカメラの水平位置(度)</param>
        /// <param name="angleV">中心点に対するカメラの垂直位置(度)</param>
        /// <param name="reach">中心点からのカメラの距離(m)</param>
        /// <param name="cameraPos">カメラの位置(m)</param>
        /// <param name="upperVector">カメラ上方向(m)</param>
        public static void CalcCameraPosition(double targetLonDeg, double targetLatDeg, double targetHeight, double angleH, double angleV, double reach, ref Vector3 cameraPos, ref Vector3 upperVector)
        {
            // The camera is first placed in a local frame where the target sits on +Z at the
            // surface, with +Y north. angleH swings it around the target starting due south (−Y),
            // and angleV raises it; angleV 90 puts it straight above at reach metres.
            double scaledDistance = reach / VirtualScale;
            double radH = LanvinexMath.ToRadian(angleH);
            double radV = LanvinexMath.ToRadian(angleV);
            double scaledHeight = targetHeight / VirtualScale;
            Vector3 virtualPosition = new Vector3(
                (float)(scaledDistance * Math.Cos(radV) * Math.Sin(radH)),
                (float)(-scaledDistance * Math.Cos(radV) * Math.Cos(radH)),
                (float)scaledHeight + (float)(m_earthRadius + scaledDistance * Math.Sin(radV)));
            // A point 1000 units further along local +Z, transformed with the camera, gives an up
            // vector along the target's radial direction.
            Vector3 upperPosition = new Vector3(virtualPosition.X, virtualPosition.Y, virtualPosition.Z + 1000.0f);
            // Rotating about X by −lat and then about Y by lon moves (0, 0, R) to the point
            // LatLonToWorld gives for the target, so the local offset follows the target.
            Matrix lonLatRotation =
                Matrix.CreateRotationX((float)LanvinexMath.ToRadian(-targetLatDeg)) *
                Matrix.CreateRotationY((float)LanvinexMath.ToRadian(targetLonDeg));
            virtualPosition = Vector3.Transform(virtualPosition, lonLatRotation);
            upperPosition = Vector3.Transform(upperPosition, lonLatRotation);
            cameraPos = virtualPosition;
            upperVector = (upperPosition - virtualPosition);
            upperVector.Normalize();
        }

        /// <summary>カメラに映っている地球上の点を矩形にまとめる</summary>
        /// <param name="device">描画デバイス</param>
        /// <param name="effect">描画エフェクト</param>
        /// <param name="cameraTarget">カメラの照準位置</param>
        /// <param name="cameraPosition">カメラの視点位置</param>
        public static Vector3[] CalcCameraViewAreaOnEarth(GraphicsDevice device, BasicEffect effect, Vector3 cameraTarget, Vector3 cameraPosition)
        {
            double tlat = 0, tlon = 0, height = 0;
            WorldToLatLon(cameraTarget, ref tlon, ref tlat, ref height);

            // The frustum comes from the current view and projection; the globe is a sphere of the
            // virtual radius at the origin.
            BoundingFrustum bfc = new BoundingFrustum(effect.View * effect.Projection);
            BoundingSphere bsr = new BoundingSphere(Vector3.Zero, (float)m_earthRadius);
            ContainmentType ctype = bfc.Contains(bsr);

            // No rectangle is returned when the whole globe lies inside the view or none of it
            // does.
            if (ctype == ContainmentType.Contains)
            {
                return null;
            }
            else if (ctype == ContainmentType.Disjoint)
            {
                return null;
            }
            else 
            {
                // The first four corners from GetCorners lie on the near plane; rays from the
                // camera through them trace the view's edges.
                Vector3[] cvs = bfc.GetCorners();
                
                Ray[] rays = new Ray[4];
                for (int i = 0; i < 4; i++)
                {
                    Vector3 v = cvs[i] - cameraPosition;
                    v.Normalize();
                    rays[i] = new Ray(cameraPosition, v);
                }
                Vector3[] es = new Vector3[4];
                for(int i=0;i<4;i++)
                {
                    float? hit = bsr.Intersects(rays[i]);
                    if (hit != null)
                    {
                        // The direction is normalised, so the hit value is the distance along the
                        // ray and this yields the surface point.
                        es[i] = rays[i].Position + (float)hit * rays[i].Direction;
                    }
                    else 
                    { 
                        // When a corner ray misses the globe, its previous corner (wrapping 0 to
                        // 3), or else its next corner, is used as the inside bound.
                        int n = i == 0 ? 3 : i - 1;
                        Ray r = rays[n];
                        hit = bsr.Intersects(r);
                        if (hit == null)
                        {
                            r = rays[(i + 1) % 4];
                            hit = bsr.Intersects(r);
                        }
                        if (hit != null)
                        {
                            Ray hitRay = r;
                            Ray outRay = rays[i];
                            // Bisects the angle between a hitting ray and the missing ray 100
                            // times, keeping the last direction that still hits. This approaches
                            // the globe's visible rim between the two corners.
                            for (int k = 0; k < 100; k++)
                            {
                                Vector3 cv = 0.5f * (hitRay.Direction + outRay.Direction);
                                cv.Normalize();
                                Ray cr = new Ray(cameraPosition, cv);
                                float? c = bsr.Intersects(cr);
                                if (c == null)
                                {
                                    outRay = cr;
                                }
                                else
                                {
                                    hit = c;
                                    hitRay = cr;
                                }
                            }
                            // The entry stays Vector3.Zero if both neighbouring rays also miss.
                            es[i] = rays[i].Position + (float)hit * hitRay.Direction;
                        }
                    }
                }
                // Four surface points in the order of the near-plane corners.
                return es;
            }
        }
    }
}
