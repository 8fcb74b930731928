/*
 * Spherical-earth geometry for the 3D view, where one world unit is 10000 m and the earth is a
 * sphere of about 636.62 units at the origin. In that space +Y points to the north pole, longitude
 * 0 on the equator lies on +Z, and 90 degrees east lies on +X. LatLonToWorld and WorldToLatLon
 * convert between degrees plus metres and that space. CalcCameraPosition places the camera from a
 * target, two angles and a distance, and CalcCameraViewAreaOnEarth meets the camera's corner rays
 * with the sphere. CalcViewBounds searches for a ground rectangle's degree offsets through
 * GeoTransrator. All members are static.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using AlnoRex;
using AlnoRex.Coordinate;
using Microsoft.Xna.Framework.Graphics;

namespace MiroNor.MapView3D
{
    /// <summary>
    /// 仮想座標上に配置された地球関連の計算
    /// 
    /// 仮想座標は3次元空間を指し、単位は0.0001レベルまで切り捨てた単位でmを指す。
    /// 
    /// カメラの位置は、目標の経緯度（高度付）、目標を見る水平角・垂直角、目標からの距離で決める。
    /// </summary>
    class VirtualEarth
    {
        #region 定数

        /// <summary>
        /// 地球の円周（m）
        /// </summary>
        public const double EarthRoundKm = 40000000;

        /// <summary>
        /// 地球の半径（m）
        /// </summary>
        public const double EarthRadiusKm = 6366197.7236758135;

        /// <summary>
        /// 円周・半径を仮想座標の単位まで小さくしたもの。
        /// </summary>
        private const double m_earthRound = EarthRoundKm / 10000;
        /// <summary>
        /// Radius in world units is 6366197.72 / 10000, about 636.62. The metre radius is the
        /// 40,000,000 m circumference divided by 2π.
        /// </summary>
        private const double m_earthRadius = EarthRadiusKm / 10000;

        /// <summary>
        /// 仮想空間の1単位座標に対する実距離(m)の比
        /// </summary>
        private const double VirtualScale = 10000;
        public static double VirtualEarthRadius
        {
            get { return m_earthRadius; }
        }

        #endregion

        private VirtualEarth()
        {
        }

        /// <summary>
        /// 座標変換の自己診断
        /// </summary>
        static public bool SelfCheck()
        {
            // Each probe at latitude 32 checks component signs: longitude 45 must give positive X,
            // Y and Z, -45 negative X, 129 negative Z, and -129 negative X and Z. The first
            // mismatch returns false.
            Vector3 earthPos = LatLonToWorld(45, 32, 0);
            if (earthPos.X <= 0f || earthPos.Y <= 0f || earthPos.Z <= 0f)
                return false;
            double lonLatHeight = 0f, latLatHeight = 0f, height = 0f;
            WorldToLatLon(earthPos, ref lonLatHeight, ref latLatHeight, ref height);
            earthPos = LatLonToWorld(-45, 32, 0);
            if (earthPos.X >= 0f || earthPos.Y <= 0f || earthPos.Z <= 0f)
                return false;
            WorldToLatLon(earthPos, ref lonLatHeight, ref latLatHeight, ref height);
            earthPos = LatLonToWorld(129, 32, 0);
            if (earthPos.X <= 0f || earthPos.Y <= 0f || earthPos.Z >= 0f)
                return false;
            WorldToLatLon(earthPos, ref lonLatHeight, ref latLatHeight, ref height);
            earthPos = LatLonToWorld(-129, 32, 0);
            if (earthPos.X >= 0f || earthPos.Y <= 0f || earthPos.Z >= 0f)
                return false;
            WorldToLatLon(earthPos, ref lonLatHeight, ref latLatHeight, ref height);
            return true;
        }

        /// <summary>
        /// 指定経緯度を中心に、width x height[m]の地上面長方形の４頂点の経緯度を返す。
        /// 配列は経度・緯度の組を４頂点分並べたもの。
        /// </summary>
        public static double[] CalcViewBounds(double lon, double lat, double width, double height)
        {
            double[] bounds = new double[8];

            // heightとwidthから経緯度を計算する雛形を仮設計算
            double targetLat = 0.5 * width * 360.0 / EarthRoundKm;
            double targetLon = 0.5 * height * 360.0 / EarthRoundKm;

            GeoCoord gis = new GeoCoord(GeoCoordTypes.SeaLevel, 0, Units.Meter);
            // The target is a sea-level metre coordinate system. The given point is passed in arc
            // seconds as extra arguments.
            GeoTransrator gt = new GeoTransrator(GIS.SystemCoord, gis, lon * 3600, lat * 3600);
            gt.AxisSwap = true;

            double height2 = 0;
            double width2 = 0;

            //===== 地平面-左右幅 長方形の左右を特定 =====
            int counter = 0;
            while (true)
            {
                counter++;
                // Each pass converts the point shifted east by the current offset and compares the
                // first output with half the width. A miss of more than 0.1 m either way subtracts
                // diff / 100000 degrees; for example, 50 m too far trims the offset by 0.0005. The
                // loop exits only once the miss is within 0.1 m.
                gt.Convert(lon + targetLat, lat, ref height2, ref width2);
                double diff = height2 - width / 2;
                if (diff > 0.1)
                {
                    targetLat -= diff / 100000;
                }
                else if (diff < -0.1)
                {
                    targetLat -= diff / 100000;
                }
                else
                {
                    break;
                }
            }

            //===== 地平面-左右幅 長方形の上下を特定 =====
            counter = 0;
            while (true)
            {
                counter++;
                // The same search for the latitude offset, comparing the second output with half
                // the height.
                gt.Convert(lon, lat + targetLon, ref height2, ref width2);
                double diff = width2 - height / 2;
                if (diff > 0.1)
                {
                    targetLon -= diff / 100000;
                }
                else if (diff < -0.1)
                {
                    targetLon -= diff / 100000;
                }
                else
                {
                    break;
                }
            }

            //===== 左右幅・上下幅の経緯度から地平面の４頂点の経緯度を計算=====
            bounds[0] = lon - targetLat;
            bounds[1] = lat - targetLon;
            gt.Convert(bounds[0], bounds[1], ref height2, ref width2);
            bounds[2] = lon + targetLat;
            bounds[3] = lat - targetLon;
            gt.Convert(bounds[2], bounds[3], ref height2, ref width2);
            bounds[4] = lon + targetLat;
            bounds[5] = lat + targetLon;
            gt.Convert(bounds[4], bounds[5], ref height2, ref width2);
            bounds[6] = lon - targetLat;
            bounds[7] = lat + targetLon;
            gt.Convert(bounds[6], bounds[7], ref height2, ref width2);

            return bounds;
        }

        /// <summary>
        /// 経緯度を仮想座標に変換する。
        /// </summary>
        static public Vector3 LatLonToWorld(double lonDeg, double latDeg, double height)
        {
            // Height in metres is scaled to world units and added to the radius; for example,
            // 10000 m gives r of about 637.62.
            double r = m_earthRadius + height / VirtualScale;

            double lonRad = LanvinexMath.ToRadian(lonDeg);
            double latRad = LanvinexMath.ToRadian(latDeg);

            // At latitude 0, longitude 0 maps to (0, 0, r) and longitude 90 to (r, 0, 0). Latitude
            // 90 gives (0, r, 0) for any longitude.
            return new Vector3(
                (float)(r * Math.Cos(latRad) * Math.Sin(lonRad)),
                (float)(r * Math.Sin(latRad)),
                (float)(r * Math.Cos(latRad) * Math.Cos(lonRad))
            );
        }

        /// <summary>
        /// 仮想座標を経緯度にする。
        /// </summary>
        static public void WorldToLatLon(Vector3 pos, ref double lonDeg, ref double latDeg, ref double height)
        {
            double r = Math.Sqrt(pos.X * pos.X + pos.Y * pos.Y + pos.Z * pos.Z);

            // 緯度は仮想座標yからすぐに求まる。
            double latRad = Math.Asin(pos.Y / r);

            // 経度は地表の移動円軌道で求める
            double circleR = Math.Cos(latRad);

            double lonRad = 0;
            if (circleR == 0)
            {
                // 移動円筒がなければ経度は定義されない。回転面の両極。
                lonRad = 0;
            }
            else
            {
                // X divided by the radius of the latitude circle is the sine of the longitude.
                double sinTheta = pos.X / (r * circleR);

                // 誤差補正
                if (sinTheta > 1) sinTheta = 1;
                else if (sinTheta < -1) sinTheta = -1;

                // Asin only yields -90 to 90 degrees, so points with negative Z are mirrored. For
                // example, 129 east yields 51 and becomes 180 - 51 = 129, while -129 yields -51
                // and becomes -180 + 51 = -129.
                lonRad = Math.Asin(sinTheta);

                // 東経西経方式
                // zがマイナスの場合は裏側なので角度を補正する。
                if (pos.Z < 0)
                    lonRad = lonRad >= 0 ? Math.PI - lonRad : -Math.PI - lonRad;
            }
            lonDeg = LanvinexMath.ToDegree(lonRad);
            latDeg = LanvinexMath.ToDegree(latRad);

            // Height above the sphere in metres; points inside the sphere get negative heights.
            height = (r - m_earthRadius) * VirtualScale;
        }

        static public double Distance(Vector3 v1, Vector3 v2)
        {
            // Straight-line distance in metres between two world points, not a distance along the
            // surface.
            return Vector3.Distance(v1, v2) * VirtualScale;
        }

        /// <summary>
        /// 仮想座標距離を距離単位m値に変換（地上基準）
        /// </summary>
        /// <param name="distance"></param>
        /// <returns></returns>
        static public double WorldToDistance(double distance)
        {
            return distance * VirtualScale;
        }

        /// <summary>
        /// 距離単位m値を仮想座標距離に変換（地上基準）
        /// </summary>
        /// <param name="distance"></param>
        /// <returns></returns>
        static public double DistanceToWorld(double distance)
        {
            return distance / VirtualScale;
        }

        /// <summary>
        /// 地球円周上の仮想距離をradに変換する。
        /// </summary>
        /// <param name="distance"></param>
        /// <returns></returns>
        static public double DistanceToAngle(double distance)
        {
            // Takes metres, since it divides by the scale first, and returns the central angle in
            // radians: metres / 10000 / 636.62, so 6366197.72 m is 1 radian.
            return distance / VirtualScale / m_earthRadius;
        }

        /// <summary>
        /// 目標の経緯度・高度と、水平角・垂直角・距離からカメラ位置と上方向ベクトルを求める。
        /// </summary>
        static public void CalcCameraPosition(double targetLonDeg, double targetLatDeg, double targetHeight, double angleH, double angleV, double reach, ref Vector3 cameraPos, ref Vector3 upperVector)
        {
            double r = reach / VirtualScale;
            double angleHRad = LanvinexMath.ToRadian(angleH);
            double angleVRad = LanvinexMath.ToRadian(angleV);

            double height = targetHeight / VirtualScale;
            // Despite its name, this vector is the camera position, built in a frame where the
            // target sits at (0, 0, R + height) on +Z. The camera is reach away from the target:
            // angleV raises it toward the local vertical and angleH turns it about that vertical.
            // angleH 0 puts it on the -Y (southern) side, and angleV 90 puts it straight above.
            Vector3 target = new Vector3(
                (float)(r * Math.Cos(angleVRad) * Math.Sin(angleHRad))
                , (float)(-r * Math.Cos(angleVRad) * Math.Cos(angleHRad))
                , (float)height
                    + (float)(m_earthRadius + r * Math.Sin(angleVRad))
            );
            // A point 1000 units further along local +Z. After the same rotation, upper minus
            // camera is the local vertical, which becomes the up vector.
            Vector3 upper = new Vector3(target.X, target.Y, target.Z + 1000);
            // Rotating about X by -lat and then about Y by lon carries (0, 0, R) to
            // LatLonToWorld(lon, lat, 0), so the local frame lands over the target.
            Matrix rot = Matrix.CreateRotationX((float)LanvinexMath.ToRadian(-targetLatDeg))
                * Matrix.CreateRotationY((float)LanvinexMath.ToRadian(targetLonDeg));
            target = Vector3.Transform(target, rot);
            upper = Vector3.Transform(upper, rot);
            cameraPos = target;
            upperVector = upper - target;
            upperVector.Normalize();
        }

        /// <summary>
        /// カメラの視体積の４隅から放ったレイと地球との交点を返す。
        /// 地球と交わらないレイは、隣のレイが地球と交わっていれば２分法で地表の縁に近い点を求める。
        /// 視体積が地球と交差しない場合はnullを返す。
        /// </summary>
        static public Vector3[] CalcCameraViewAreaOnEarth(GraphicsDevice device, BasicEffect effect, Vector3 cameraTarget, Vector3 cameraPosition)
        {
            // 目標座標計算
            double targetLat = 0d, targetLon = 0d, targetHeight = 0d;
            WorldToLatLon(cameraTarget, ref targetLon, ref targetLat, ref targetHeight);

            // 視体積の8点、レイ計算
            BoundingFrustum cameraView = new BoundingFrustum(effect.View * effect.Projection);
            BoundingSphere ground = new BoundingSphere(Vector3.Zero, (float)VirtualEarth.VirtualEarthRadius);
            ContainmentType result = cameraView.Contains(ground);
            // Only a frustum that partly cuts the sphere is handled. If the whole sphere lies
            // inside it or outside it, null is returned.
            switch (result)
            {
                case ContainmentType.Intersects:
                    break;
                case ContainmentType.Contains:
                case ContainmentType.Disjoint:
                default:
                    return null;
            }
            // Rays run from the camera through the first four frustum corners. Indices 0-3 are
            // treated as a ring in which i-1 and i+1, wrapping round, are neighbours.
            Vector3[] corners = cameraView.GetCorners();
            Ray[] cameraTol = new Ray[4];
            for (int i = 0; i < 4; i++)
            {
                Vector3 direction = corners[i] - cameraPosition;
                direction.Normalize();
                cameraTol[i] = new Ray(cameraPosition, direction);
            }

            // 視体積のレイと地球の交点を地球基準の視体積頂点座標とする
            Vector3[] cameraLand = new Vector3[4];
            for (int i = 0; i < 4; i++)
            {
                // With normalized directions the hit distance is in world units; null means the
                // ray misses the sphere.
                float? dist = ground.Intersects(cameraTol[i]);
                if (dist == null)
                {
                    // 隣のレイが地面と交差していれば、２分法で地面の縁に近いレイを求める
                    Ray rayPlus1 = cameraTol[i == 0 ? 3 : i - 1];
                    Ray rayMinus1 = cameraTol[i];
                    float? distMin1 = ground.Intersects(rayPlus1);
                    if (distMin1 == null)
                    {
                        rayPlus1 = cameraTol[(i + 1) % 4];
                        distMin1 = ground.Intersects(rayPlus1);
                    }
                    // If neither neighbour hits, this corner is left as Vector3.Zero.
                    if (distMin1 != null)
                    {
                        int protect = 0;
                        // Bisection between a hitting ray and a missing ray: the halfway direction
                        // replaces whichever side it matches, so the hit ray creeps toward the
                        // sphere's silhouette. It runs exactly 100 passes.
                        while (protect < 100)
                        {
                            Vector3 direction = 0.5f * (rayPlus1.Direction + rayMinus1.Direction);
                            direction.Normalize();
                            Ray rayTmp = new Ray(cameraPosition, direction);
                            float? distTmp = ground.Intersects(rayTmp);
                            if (distTmp == null)
                            {
                                rayMinus1 = rayTmp;
                            }
                            else
                            {
                                distMin1 = distTmp;
                                rayPlus1 = rayTmp;
                            }
                            protect++;
                        }
                        // Point on the sphere's visible edge: the last hit distance along the last
                        // hitting direction, measured from the camera.
                        cameraLand[i] = cameraTol[i].Position + distMin1.Value * rayPlus1.Direction;
                    }
                }
                else
                    cameraLand[i] = cameraTol[i].Position + dist.Value * ((Ray)cameraTol[i]).Direction;
            }
            return cameraLand;
        }
    }
}
