/*
 * Renders a globe inside a WinForms control using XNA: a textured sphere when the camera is high,
 * 10-degree tiles when it is close, plus coordinate axes, all in world units where the sphere
 * radius is EarthRadiusKm and +Y points to latitude 90. The camera is held as a distance from the
 * origin (reach), two angles used as longitude and latitude, and a pitch. Each Draw calls
 * SettingCamera, which turns these into m_cameraPos, m_cameraTarget and the shared effect's World,
 * View and Projection matrices. The screen-to-world, world-to-screen and screen-bounds helpers
 * read those matrices, so they describe the most recently drawn frame and need Initialize to have
 * created the effect first. Mouse drags change the angles or pan the target, and the wheel changes
 * reach; both only invalidate the control, and the redraw happens in Draw.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using AlnoRex;
using AlnoRex.Geometry;
using AlnoRex.DataConvert;
using AlnoRex.DataConvert.DEM;
using System.Collections.Generic;
using Color = Microsoft.Xna.Framework.Color;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace MiroNor.MapView3D
{
    /// <summary> 배경으로 지구를 표시하는 관측자(카메라) 시야 </summary>
    class EarthView : GraphicsDeviceControl
    {
        /// <summary>
        /// Circumference constant; the radius below is derived from it and is in the same units.
        /// </summary>
        public const double EarthRoundKm = 40000000;
        /// <summary>
        /// Equals EarthRoundKm / (2π): 40000000 / 6.2831853 ≈ 6366197.72. Every world position,
        /// reach and altitude in this class is measured on this scale.
        /// </summary>
        public const double EarthRadiusKm = 6366197.7236758135;

        // Camera Setting
        const double m_cameraReachMin = EarthRadiusKm + 100;  // 지표면 
        /// <summary>
        /// CameraReach is clamped to [m_cameraReachMin, m_cameraReachMax]. The minimum is 100 units
        /// above the sphere radius, so the camera cannot be placed inside the globe through the
        /// property.
        /// </summary>
        const double m_cameraReachMax = 1000000000;  // 지표고 

        ContentManager Content;
        /// <summary>
        /// Shared effect. SettingCamera rewrites its matrices every frame, and the drawing and
        /// coordinate-conversion methods read them. It is null until Initialize runs, so calling
        /// those methods earlier throws NullReferenceException.
        /// </summary>
        BasicEffect effect;
        Stopwatch timer;

        /// <summary>
        /// Holds the most recently constructed view; a later instance replaces it.
        /// </summary>
        static EarthView m_activeView = null;

        /// <summary>
        /// The press position is kept for the drag threshold. m_mouseMovePos is moved forward on
        /// every drag event so that each delta is measured from the previous event, not from the
        /// press.
        /// </summary>
        Point m_mouseDownPos, m_mouseMovePos;
        /// <summary>
        /// World point under the cursor at the moment of the left press, taken from ScreenToWorld.
        /// </summary>
        Vector3 m_worldDownPos;
        Vector3 m_worldOrigin = new Vector3(0, 0, 0);

        /// <summary> 지구관측뷰의 Active 인스턴스 </summary>
        public static EarthView ActiveView { get { return m_activeView; } }
        /// <summary>
        /// Each new instance becomes ActiveView immediately, before its graphics device is
        /// initialized.
        /// </summary>
        public EarthView()
        {
            m_activeView = this;
        }

        /// <summary>
        /// Creates the effect and the render loop, then sets the starting camera. The angle and
        /// reach setters apply their wrapping and clamping here too.
        /// </summary>
        protected override void Initialize()
        {
            Content = new ContentManager(Services, "Content");

            // 그래픽카드 이펙트값 기입
            effect = new BasicEffect(GraphicsDevice);
            // Axis, grid and view-area vertices carry only position and colour, so vertex
            // colouring has to be on for the shared effect.
            effect.VertexColorEnabled = true;

            timer = Stopwatch.StartNew();
            // Requests a repaint whenever the application goes idle, which keeps Draw running
            // repeatedly without an explicit timer callback.
            Application.Idle += delegate { Invalidate(); };

            // Starting angles are stored in degrees. Both lie inside (-180, 180], so the setters
            // store them unchanged.
            CameraAngleH = -139.5;
            CameraAngleV = 35.5;
            // Starting reach sits inside the clamp range. Its altitude is 16366298 - 6366197.72 ≈
            // 10000100, which is above 5000000, so DrawEarth first shows the whole textured
            // sphere.
            CameraReach = 16366298;
        }

        /// <summary> 스크린좌표를 월드좌표체계로 변환 </summary>
        public Vector3 ScreenToVector(int x, int y)
        {
            //unproject(랜더링된 1픽셀에서 3차원으로 전환)를 통해 나온 좌표는 부정확함.
            //부정확할 수 밖에 없는 이유로는 3차원의 좌표를 2차원으로 투영한 것을 
            //다시 unporjet를 통해 3차원으로 환원하면서.
            //3차원이라는 문제와 unproject라는 high end 함수에 기인.

            float planetOffset = 1;

            //정규화된 디바이스 좌표계는 -1이상 +1이하 값을 지니며,
            //x는 [왼쪽 -1, 오른쪽 +1], y는 [아래쪽 -1, 위쪽 +1] 값.           
            float vx = -(x - Width / 2) / (planetOffset * Width / 2);
            // Maps the pixel to normalized device coordinates. x is negated, so the right half of
            // the screen gives negative values; y is not negated, so the lower half gives positive
            // values. Example: Width 800, x 600 gives -(200)/400 = -0.5.
            float vy = (y - Height / 2) / (planetOffset * Height / 2);
            // vz stays 0 for points outside the unit disc, which puts them on the sphere's rim.
            float vz = 0;
            //유닛 구의 반지름은 1
            float r = vx * vx + vy * vy;
            // r is the squared distance from the screen centre in normalized units. Beyond 1 the
            // point is pulled back onto the unit circle: (1.2, 0.9) has r = 2.25, is scaled by
            // 1/1.5 and becomes (0.8, 0.6).
            if (r > 1)
            {
                // Multiplying by 1/sqrt(r) rescales the vector to length 1 while keeping its
                // direction.
                float inv_sqrt = 1.0f / (float)Math.Sqrt(r);
                vx *= inv_sqrt;
                vy *= inv_sqrt;
            }
            else
            {
                // Inside the disc the point is lifted onto the unit hemisphere: (0.6, 0) gives vz
                // = sqrt(1 - 0.36) = 0.8.
                vz = (float)Math.Sqrt(1 - r);
            }
            // Components are reordered so that the hemisphere height goes into Y, matching the
            // Y-up world used by LatLonToWorld, and the screen's vertical goes into Z.
            return new Vector3(vx, vz, vy);
        }

        /// <summary> 지표평면에서 스크린좌표에 해당하는 위치를 조회 </summary>
        /// <param name="x">스크린 X</param>
        /// <param name="y">스크린 Y</param>
        /// <returns>'3차원 좌표</returns>
        public Vector3 ScreenToWorld(int x, int y)
        {
            //현재 카메라의 이동방향에 따른 픽셀위치 좌표 복원
            double baseReach = Math.Sqrt(m_cameraPos.X * m_cameraPos.X + m_cameraPos.Y * m_cameraPos.Y + m_cameraPos.Z * m_cameraPos.Z);
            // Altitude of the camera above the sphere surface: camera distance from the origin
            // minus the radius.
            baseReach -= EarthRadiusKm;
            // The 15 passed to ToRadian is half of the 30-degree field of view set in
            // SettingCamera, so viewKm is the half-height of the view at that altitude. Example:
            // altitude 10000100 × tan 15° ≈ 2679520. Changing fov there requires changing this
            // too.
            double viewKm = baseReach * Math.Tan(LanvinexMath.ToRadian(15));
            // Half-width of the view, scaled by the viewport's aspect ratio.
            double sizeH = viewKm * GraphicsDevice.Viewport.Width / GraphicsDevice.Viewport.Height;

            // Width / 2 is integer division before conversion, so an 801-pixel viewport gives 400.
            double halfW = GraphicsDevice.Viewport.Width / 2;
            // Maps the pixel column linearly onto [-sizeH, sizeH], with the centre column mapping
            // to 0.
            double relX = sizeH * (x - halfW) / halfW;
            double halfH = GraphicsDevice.Viewport.Height / 2;
            // Screen y grows downward, so halfH - y makes the top positive. Example: Height 600, y
            // 150 gives (300 - 150)/300 = 0.5, so relY = 0.5 × viewKm.
            double relY = viewKm * (halfH - y) / halfH;

            // Builds the pixel's point in view coordinates from the x/y offsets and the altitude
            // as the depth component. GetScreenBoundsOnWorld builds its corners the same way.
            Vector3 worldRelPos = new Vector3((float)relX, (float)relY, (float)baseReach);

            // Inverting World × View takes view-space coordinates back into world coordinates. If
            // the product cannot be inverted, the transformed components can come out NaN, and the
            // check below catches that.
            Matrix inverse_proj = Matrix.Invert(effect.World * effect.View);
            Vector3 viewCoorVec = Vector3.Transform(worldRelPos, inverse_proj);

            // Fallback: unprojecting the pixel at depth 0 and depth 1 gives two points on the view
            // ray through that pixel. The ray is then intersected with plane2, the plane z = 0.
            if (float.IsNaN(viewCoorVec.X) || float.IsNaN(viewCoorVec.Y) || float.IsNaN(viewCoorVec.Z))
            {
                //zero나 Infinity값은 예외 처리
                Vector3 near = GraphicsDevice.Viewport.Unproject(new Vector3(x, y, 0), effect.Projection, effect.View, effect.World);
                Vector3 far = GraphicsDevice.Viewport.Unproject(new Vector3(x, y, 1), effect.Projection, effect.View, effect.World);
                Vector3 direction = Vector3.Normalize(far - near);

                Ray ray = new Ray(near, direction);
                Plane plane = new Plane(0, 1, 0, 0);
                Plane plane2 = new Plane(0, 0, 1, 0);
                // Ray.Intersects returns null when the ray misses the plane. In that case the NaN
                // vector computed above is returned as it is.
                float? len = ray.Intersects(plane2);

                // The hit point is near + len × direction, the point at distance len along the
                // normalized ray.
                if (len.HasValue)
                    return new Vector3(
                        near.X + len.Value * direction.X,
                        near.Y + len.Value * direction.Y,
                        near.Z + len.Value * direction.Z);
            }
            return viewCoorVec;
        }

        /// <summary>
        /// Converts a pixel to degrees longitude and latitude through ScreenToWorld; the height
        /// result is discarded.
        /// </summary>
        public void ScreenToLatLon(int x, int y, ref double lon, ref double lat)
        {
            double height = 0;
            WorldToLatLon(ScreenToWorld(x, y), ref lon, ref lat, ref height);
        }

        /// <summary> 월드좌표계의 3차원 위치를 화면픽셀로 변경 </summary>
        public Microsoft.Xna.Framework.Point WorldToScreen(Vector3 pos)
        {
            // Projection uses the current effect matrices, so the result matches the last frame
            // that ran SettingCamera.
            Vector3 screenPos =
                GraphicsDevice.Viewport.Project(pos, effect.Projection, effect.View, effect.World);
            // Adding 0.5 before the int cast rounds non-negative coordinates to the nearest pixel:
            // 10.6 becomes 11 and 10.4 becomes 10.
            Microsoft.Xna.Framework.Point loc =
                new Microsoft.Xna.Framework.Point
                    (
                        (int)(screenPos.X + 0.5),
                        (int)(screenPos.Y + 0.5)
                    );
            return loc;
        }

        /// <summary>
        /// Converts degrees and a height above the surface into a Y-up Cartesian point at distance
        /// radius + height. Examples: (0, 0, 0) gives (R, 0, 0); lon 90 gives (0, 0, R); lat 90
        /// gives (0, R, 0). WorldToLatLon is its inverse.
        /// </summary>
        public Vector3 LatLonToWorld(double lon, double lat, double height)
        {
            double realHeight = EarthRadiusKm + height;
            double radLon = LanvinexMath.ToRadian(lon);
            double radLat = LanvinexMath.ToRadian(lat);
            // Longitude turns in the X–Z plane from +X toward +Z; latitude raises the point toward
            // +Y.
            double x = realHeight * Math.Cos(radLat) * Math.Cos(radLon);
            double y = realHeight * Math.Sin(radLat);
            double z = realHeight * Math.Cos(radLat) * Math.Sin(radLon);
            // Coordinates are narrowed to float. Near a radius of 6.4 million, neighbouring float
            // values are 0.5 apart.
            return new Vector3((float)x, (float)y, (float)z);
        }

        /// <summary>
        /// Inverse of LatLonToWorld. Returns degrees, and height as distance minus radius, through
        /// the ref parameters.
        /// </summary>
        public void WorldToLatLon(Vector3 pos, ref double lon, ref double lat, ref double height)
        {
            // For the zero vector this length is 0, and the divisions below give NaN.
            double realHeight = Math.Sqrt(pos.X * pos.X + pos.Y * pos.Y + pos.Z * pos.Z);
            double sinLat = pos.Y / realHeight;
            // Asin returns latitude in [-90°, 90°] directly from the Y share of the length.
            double radLat = Math.Asin(sinLat);
            double cosLat = Math.Cos(radLat);

            double radLon = 0;
            // At an exact pole cos(lat) is 0, so longitude is undefined and 0 is reported.
            if (cosLat == 0)
            {
                radLon = 0;
            }
            else
            {
                // Rounding can push this ratio slightly past ±1, where Acos would return NaN, so
                // it is clamped to [-1, 1] first.
                double cosLon = pos.X / (realHeight * cosLat);
                double min = cosLon > 1 ? 1 : cosLon;
                cosLon = min < -1 ? -1 : min;
                // Acos gives only [0°, 180°]; the sign of Z decides east or west. Example: (0, 0,
                // -R) gives Acos(0) = 90°, and z < 0 makes it -90°, matching LatLonToWorld with
                // lon -90.
                radLon = Math.Acos(cosLon);
                if (pos.Z < 0) radLon *= -1;
            }

            lon = LanvinexMath.ToDegree(radLon);
            lat = LanvinexMath.ToDegree(radLat);
            // Height is measured from the sphere radius, so points inside the globe give a
            // negative height.
            height = realHeight - EarthRadiusKm;
        }

        /// <summary>
        /// Full-screen bounds, using rate 1.
        /// </summary>
        public Vector3[] GetScreenBoundsOnWorld()
        {
            return GetScreenBoundsOnWorld(1);
        }

        /// <summary> 화면영역을 3차원 월드좌표 폴리곤으로 반환
        /// rate가 1이면 화면영역, 그래서 볼수 있는 우주 중심원 영역계산을 위해 0.9를 주로 사용 </summary>
        /// <param name="rate">화면크기 조정비율(1이면 화면크기)</param>
        /// <returns>화면 대각선 4개 위치</returns>
        public Vector3[] GetScreenBoundsOnWorld(double rate)
        {
            // Same altitude and half-extent calculation as ScreenToWorld, including the 15-degree
            // half field of view.
            double baseReach = Math.Sqrt(m_cameraPos.X * m_cameraPos.X + m_cameraPos.Y * m_cameraPos.Y + m_cameraPos.Z * m_cameraPos.Z);
            baseReach -= EarthRadiusKm;
            double viewKm = baseReach * Math.Tan(LanvinexMath.ToRadian(15));
            double sizeH = viewKm * GraphicsDevice.Viewport.Width / GraphicsDevice.Viewport.Height;

            // rate scales both half-extents about the centre; 0.9 gives a rectangle at 90% of the
            // view size.
            viewKm *= rate;
            sizeH *= rate;

            // Corner order is left-top, right-top, right-bottom, left-bottom, and the returned
            // array keeps this order as indices 0 to 3.
            Vector3 ptLT = new Vector3((float)-sizeH, (float)viewKm, (float)baseReach);
            Vector3 ptRT = new Vector3((float)sizeH, (float)viewKm, (float)baseReach);
            Vector3 ptRB = new Vector3((float)sizeH, (float)-viewKm, (float)baseReach);
            Vector3 ptLB = new Vector3((float)-sizeH, (float)-viewKm, (float)baseReach);

            Vector3[] pts = new Vector3[4];
            // SettingCamera sets World to identity, so inverting View alone gives the same
            // transform as the World × View inverse used in ScreenToWorld.
            Matrix unviewMatrix = Matrix.Invert(effect.View);

            Vector3 newV = Vector3.Transform(ptLT, unviewMatrix);
            pts[0].X = newV.X;
            pts[0].Y = newV.Y;
            pts[0].Z = newV.Z;

            newV = Vector3.Transform(ptRT, unviewMatrix);
            pts[1].X = newV.X;
            pts[1].Y = newV.Y;
            pts[1].Z = newV.Z;

            newV = Vector3.Transform(ptRB, unviewMatrix);
            pts[2].X = newV.X;
            pts[2].Y = newV.Y;
            pts[2].Z = newV.Z;

            newV = Vector3.Transform(ptLB, unviewMatrix);
            pts[3].X = newV.X;
            pts[3].Y = newV.Y;
            pts[3].Z = newV.Z;

            return pts;
        }

        /// <summary>
        /// Full-screen bounds in degrees, using rate 1.
        /// </summary>
        public double[] GetScreenBoundsOnEarth()
        {
            return GetScreenBoundsOnEarth(1);
        }

        /// <summary> 화면영역을 4각형의 위경도 위치로 반환 : left,top,right,top,right,bottom,left,bottom
        /// rate가 1이면 화면영역, 그래서 볼수 있는 우주 중심원 영역계산을 위해 0.9를 주로 사용 </summary>
        /// <param name="rate">화면크기 조정비율(1이면 화면크기)</param>
        public double[] GetScreenBoundsOnEarth(double rate)
        {
            Vector3[] pts = GetScreenBoundsOnWorld(rate);
            // The CameraPitch setter keeps pitch in [-80, 0], so this branch runs whenever the
            // view is tilted.
            if (CameraPitch != 0 && CameraPitch < 90)
            {
                // A tilted view reaches farther at the top edge. Both top corners are pushed away
                // from their bottom corners along the side edges by 1/cos(pitch). Example: pitch
                // -60° gives a scale of 2, so pts[0] becomes pts[3] + 2 × (pts[0] - pts[3]).
                double pitch = LanvinexMath.ToRadian(CameraPitch);
                double cosV = Math.Cos(pitch);
                float scale = (float)(1 / cosV);
                Vector3 v = pts[0] - pts[3];
                pts[0] = pts[3] + scale * v;
                v = pts[1] - pts[2];
                pts[1] = pts[2] + scale * v;
            }

            // Eight values: longitude at i × 2 and latitude at i × 2 + 1 for each corner, in the
            // same LT, RT, RB, LB order; the height is discarded.
            double[] position = new double[8];
            double height = 0;
            for (int i = 0; i < pts.Length; i++)
                WorldToLatLon(pts[i], ref position[i * 2], ref position[i * 2 + 1], ref height);

            return position;
        }

        //////////////////////////////////////////
        // CAMERA

        Vector3 m_cameraPos = new Vector3();
        /// <summary>
        /// Stays at the origin unless changed. SettingCamera overwrites it while pitch is nonzero,
        /// and the CameraTarget setters change it otherwise.
        /// </summary>
        Vector3 m_cameraTarget = new Vector3();

        /// <summary>
        /// Degrees; the setter keeps it within [-80, 0].
        /// </summary>
        double m_cameraPitch = 0; // ↕
        double m_cameraYau = 0;   // ↔
        double m_cameraRoll = 0;

        /// <summary>
        /// Distance of the camera from the world origin, stored as float. It starts at 0 and is
        /// first set in Initialize.
        /// </summary>
        float m_cameraReach = 0;
        /// <summary>
        /// Degrees. SettingCamera uses AngleH as longitude and AngleV as latitude of the camera
        /// position.
        /// </summary>
        float m_cameraAngleH = 45;
        float m_cameraAngleV = 45;

        /// <summary> 3D그래픽카드에서 카메라위치(Static값) </summary>
        public Vector3 CameraPosition { get { return m_cameraPos; } }
        /// <summary> 3D그래픽카드에서 카메라시야(Static값) </summary>
        public Vector3 CameraTarget { get { return m_cameraTarget; } }

        /// <summary> 시야위치로부터 떨어져있는 카메라시야 거리(KM) </summary>
        public double CameraReach
        {
            // Returns the float field widened to double, so the value read back can differ
            // slightly from the value assigned.
            get { return m_cameraReach; }
            set
            {
                // Clamps before storing. Example: 5000000 becomes m_cameraReachMin ≈ 6366297.72,
                // and 2e9 becomes 1e9.
                if (value < m_cameraReachMin)
                    m_cameraReach = (float)m_cameraReachMin;
                else if (value > m_cameraReachMax)
                    m_cameraReach = (float)m_cameraReachMax;
                else
                    m_cameraReach = (float)value;
            }
        }

        /// <summary> 시야위치의 X축좌표</summary>
        public double CameraTargetX
        {
            get { return m_cameraTarget.X; }
            // Stored as float. While pitch is nonzero, SettingCamera replaces the whole target
            // each frame, so values set here last only while pitch is 0.
            set { m_cameraTarget.X = (float)value; }
        }
        /// <summary> 시야위치의 Y축좌표</summary>
        public double CameraTargetY
        {
            get { return m_cameraTarget.Y; }
            set { m_cameraTarget.Y = (float)value; }
        }
        /// <summary> 시야위치의 Z축좌표</summary>
        public double CameraTargetZ
        {
            get { return m_cameraTarget.Z; }
            set { m_cameraTarget.Z = (float)value; }
        }

        /// <summary> 시야위치(카메라 타겟) 경도</summary>
        public double CameraAngleH
        {
            get { return m_cameraAngleH; }
            set
            {
                // A NaN is ignored and the previous angle is kept. Drag rotation can produce NaN
                // when a pixel cannot be converted to longitude and latitude.
                if (float.IsNaN((float)value))
                    return;

                // A single ±360 correction: 190 becomes -170 and -200 becomes 160, but 600 only
                // becomes 240.
                if (value > 180) value -= 360;
                else if (value < -180) value += 360;
                m_cameraAngleH = (float)value;
            }
        }

        /// <summary> 시야위치(카메라 타겟) 위도</summary>
        public double CameraAngleV
        {
            get { return m_cameraAngleV; }
            set
            {
                if (float.IsNaN((float)value))
                    return;

                // Uses the same (-180, 180] wrap as longitude, so values beyond ±90 are kept. In
                // SettingCamera, cos(angleV) then turns negative and the camera moves over the
                // pole to the opposite longitude: 100° places it like latitude 80° at longitude +
                // 180°.
                if (value > 180) value -= 360;
                else if (value < -180) value += 360;
                m_cameraAngleV = (float)value;
            }
        }

        /// <summary> 시야위치(카메라 타겟) 상하회전(조감도각도) </summary>
        public double CameraPitch
        {
            get { return m_cameraPitch; }
            set
            {
                // Only downward tilt is allowed. Positive values become 0 and anything below -80
                // becomes -80.
                if (value > 0) value = 0;
                else if (value < -80f) value = -80f;
                m_cameraPitch = (float)value;
            }
        }

        /// <summary> 시야위치(카메라 타겟) 좌우회전(서북상향각도) </summary>
        public double CameraYau
        {
            get { return m_cameraYau; }
            set { m_cameraYau = (float)value; }
        }

        /// <summary> 시야위치(카메라 타겟) 좌상↔우하 위아래회전 </summary>
        public double CameraRoll
        {
            get { return m_cameraRoll; }
            set { m_cameraRoll = (float)value; }
        }

        /// <summary>
        /// Rebuilds the camera position, the target and all three effect matrices from reach,
        /// angles and pitch. Draw calls it first in every frame.
        /// </summary>
        private void SettingCamera()
        {
            // camera는 (반지름, 경도, 위도) 각도로 조절
            float reach = m_cameraReach;
            // Stored angles are degrees; the trigonometry below needs radians.
            float angleH = MathHelper.ToRadians(m_cameraAngleH);
            float angleV = MathHelper.ToRadians(m_cameraAngleV);
            // Same spherical formula as LatLonToWorld, with reach as the radius. Example: AngleH
            // 0, AngleV 0 puts the camera at (reach, 0, 0).
            m_cameraPos.X = (float)(reach * Math.Cos(angleH) * Math.Cos(angleV));
            m_cameraPos.Y = (float)(reach * Math.Sin(angleV));
            m_cameraPos.Z = (float)(reach * Math.Sin(angleH) * Math.Cos(angleV));

            // 시야를 보이는 모양대로 transition 할수 있음
            if (m_cameraPitch != 0) // 0도는 계산할 필요 없
            {
                Vector3 camTargetInit = new Vector3();
                // 6366197.5 is the float value closest to EarthRadiusKm. It is used as the surface
                // radius for the tilt calculation.
                reach = 6366197.5f;
                // camTargetInit is the surface point directly below the untilted camera.
                camTargetInit.X = (float)(reach * Math.Cos(angleH) * Math.Cos(angleV));
                camTargetInit.Y = (float)(reach * Math.Sin(angleV));
                camTargetInit.Z = (float)(reach * Math.Sin(angleH) * Math.Cos(angleV));

                // Pitch is added to the latitude angle, so a negative pitch tilts the direction
                // vector toward the equator.
                double y1 = angleV + LanvinexMath.ToRadian(m_cameraPitch);
                double x1 = angleH;
                // The target is placed one radius length behind the surface point along the tilted
                // direction. With pitch 0 this is P - R × n, the origin, matching the untilted
                // case.
                m_cameraTarget.X = camTargetInit.X - (float)(reach * Math.Cos(x1) * Math.Cos(y1));
                m_cameraTarget.Y = camTargetInit.Y - (float)(reach * Math.Sin(y1));
                m_cameraTarget.Z = camTargetInit.Z - (float)(reach * Math.Sin(x1) * Math.Cos(y1));

                // The camera keeps its altitude (reach - radius) but sits along the tilted
                // direction from the surface point. The camera-to-target line therefore still
                // passes through the point below it. With pitch 0 this gives reach × n, the
                // untilted position.
                reach = m_cameraReach - 6366197.5f;
                m_cameraPos.X = camTargetInit.X + (float)(reach * Math.Cos(x1) * Math.Cos(y1));
                m_cameraPos.Y = camTargetInit.Y + (float)(reach * Math.Sin(y1));
                m_cameraPos.Z = camTargetInit.Z + (float)(reach * Math.Sin(x1) * Math.Cos(y1));
            }

            //// Matrix 설정
            effect.World = Matrix.Identity;
            float radian = 0;
            // Rotating by 0 radians leaves Up unchanged, so world +Y is the view's up vector and
            // north stays at the top of the screen.
            Vector3 axis = Vector3.Transform(Vector3.Up, (Matrix.CreateRotationZ(radian)));

            effect.View = Matrix.CreateLookAt(m_cameraPos, // camPos
                m_cameraTarget, //camTarget
                axis);
            // 30 degrees vertical. ScreenToWorld and GetScreenBoundsOnWorld use tan of half this
            // angle and must be changed with it.
            float fov = 30.0f;
            // Uses the control's size; the conversion helpers use the viewport's size.
            float aspect = (float)Width / Height;
            float near = 0.001f;
            // Far plane equals m_cameraReachMax, so at the largest reach the origin still lies
            // within the view range.
            float far = 1000000000;
            effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(fov), aspect, near, far);
        }

        /////////////////////////////////////////////
        // Axis Drawing

        public void DrawAxis(bool is3DMode)
        {
            // Lighting is saved and restored, so the caller's setting is unchanged afterwards.
            bool lightingEnabled = effect.LightingEnabled;

            bool is2d = true;
            // 1.5 × radius ≈ 9549296.6, so each axis line reaches beyond the sphere surface.
            float axisLength = (float)(EarthRadiusKm * 1.5);
            if (is2d)
            {
                // A temporary buffer of six vertices forms three line segments from the origin: X
                // red, Y green, Z blue.
                VertexBuffer vb = new VertexBuffer(GraphicsDevice, typeof(VertexPositionColor), 6, BufferUsage.None);
                VertexPositionColor[] vertices = new VertexPositionColor[6];
                {
                    vertices[0] = new VertexPositionColor(new Vector3(0, 0, 0), Color.Red);
                    vertices[1] = new VertexPositionColor(new Vector3(axisLength, 0, 0), Color.Red);
                    vertices[2] = new VertexPositionColor(new Vector3(0, 0, 0), Color.Green);
                    vertices[3] = new VertexPositionColor(new Vector3(0, axisLength, 0), Color.Green);
                    vertices[4] = new VertexPositionColor(new Vector3(0, 0, 0), Color.Blue);
                    vertices[5] = new VertexPositionColor(new Vector3(0, 0, axisLength), Color.Blue);
                }
                // The buffer must be filled before it is bound and drawn.
                vb.SetData(vertices);
                GraphicsDevice.SetVertexBuffer(vb);

                // In 3D mode all three lines are drawn; otherwise the count of 2 draws only X and
                // Y.
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    // We should now be ready to draw.   
                    if (is3DMode)
                        GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, 3);
                    else
                        GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, 2);
                }
                // The buffer is created and released in every call, so nothing is kept between
                // frames.
                vb.Dispose();
            }
            else
            {
            }

            effect.LightingEnabled = lightingEnabled;
        }

        protected override void Draw()
        {
            // Clears the frame. The camera matrices must be rebuilt before any drawing, because
            // the axes, sphere and tiles all read the effect.
            GraphicsDevice.Clear(Color.Lavender);

            // 카메라 셋팅
            SettingCamera();
            // 후면 폴리곤 안 그림
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            // Culling was set to CullNone just above for the axes and tiles. MeshSphere and
            // MeshGround switch to CullClockwise themselves and restore this state afterwards.
            DrawAxis(true);

            DrawEarth();
        }

        MeshSphere m_earthSphere = null;
        /// <summary>
        /// Chooses between the whole sphere and nearby tiles, based on altitude above the surface.
        /// </summary>
        public void DrawEarth()
        {
            // The sphere and its texture are built only once. Later frames reuse the buffers.
            if (m_earthSphere == null)
            {
                // Earth 배경이미지
                m_earthSphere = new MeshSphere();
                // The texture path is built from AlnoRex.GIS.ModulePath. If the file is missing,
                // FileStream throws before the sphere is assigned, so the next draw tries again.
                FileStream stream = new FileStream(AlnoRex.GIS.ModulePath + "\\BaseMaps\\EarthView\\EarthTexture.jpg", FileMode.Open);
                // The texture is decoded from the open stream and passed to the sphere, which
                // takes ownership of it.
                m_earthTexture = Texture2D.FromStream(GraphicsDevice, stream);
                // 24 stacks and 36 slices give 25 × 37 = 925 vertices and 3 × 24 × 37 × 2 = 5328
                // indices.
                m_earthSphere.CreateVertex(GraphicsDevice, 24, 36, (float)EarthRadiusKm, m_earthTexture);
            }

            // Altitude of the camera above the sphere, in world units.
            double idea_reach = m_cameraReach - EarthRadiusKm;
            // With a negative altitude nothing of the Earth is drawn in this frame.
            if (idea_reach < 0)
            {
                return;
            }
            // Above 5000000 the full sphere is drawn. Otherwise only tiles near the camera are
            // drawn. Example: starting at about 10000100, three zoom-in steps multiply the
            // altitude by 0.75 each time and reach ≈ 4218792, which switches to tiles.
            if (idea_reach > 5000000)
            {
                if (m_earthSphere != null)
                    m_earthSphere.Render(GraphicsDevice, effect);
            }
            else if (idea_reach <= 5000000)
            {
                DrawEarthDeg();
            }
        }

        private Vector3 m_earthRotation = new Vector3();
        /// <summary>
        /// Texture loaded for the sphere; MeshSphere disposes a texture it held before when it is
        /// given a new one.
        /// </summary>
        private Texture2D m_earthTexture = null;
        /// <summary>
        /// Built lazily by DrawGround.
        /// </summary>
        private MeshGround m_earthGround = null;

        private List<EarthTile> m_earthTiles = new List<EarthTile>();
        /// <summary>
        /// Tile cache keyed by the tile name built in DrawEarthDeg. Tiles are added on first use
        /// and never removed.
        /// </summary>
        private Hashtable m_tileHash = new Hashtable();

        private void DrawEarthDeg()
        {
            // The grid covers latitudes -80 to 80 (17 rows) and longitudes -180 to 180 (37
            // columns), so 629 points are checked per frame. -180 and 180 produce separate keys.
            int deg = 10;
            for (int increLat = -80; increLat <= 80; increLat += deg)
            {
                for (int increLon = -180; increLon <= 180; increLon += deg)
                {
                    // Each grid corner is taken at height 0, on the sphere surface.
                    Vector3 pt = LatLonToWorld(increLon, increLat, 0);
                    double dist = Vector3.Distance(pt, m_cameraPos);
                    // Only corners within 5000000 of the camera are drawn, so tiles appear only
                    // near the point under the camera.
                    if (dist > 5000000)
                        continue;

                    // Key format: hemisphere letter plus absolute degrees. Example: lat -30, lon
                    // 120 gives "S30E120"; lat 0 gives "N0"; lon -180 gives "W180".
                    string tilePath = (increLat >= 0 ? "N" : "S") + Math.Abs(increLat).ToString() +
                        (increLon >= 0 ? "E" : "W") + Math.Abs(increLon).ToString();

                    // A tile is created the first time its corner comes within range, and reused
                    // afterwards.
                    if (!m_tileHash.Contains(tilePath))
                    {
                        EarthTile tile = new EarthTile();
                        tile.Create(tilePath, 0, increLon, increLat);
                        m_tileHash.Add(tilePath, tile);
                    }

                    EarthTile earthTile = (EarthTile)m_tileHash[tilePath];
                    if (earthTile != null)
                    {
                        // The tile is drawn with the shared effect and receives this view.
                        earthTile.Render(GraphicsDevice, effect, this);
                    }
                }
            }
        }

        /// <summary>
        /// Draws latitude rings every 10° as thin coloured bands. The equator is red and the other
        /// rings are yellow.
        /// </summary>
        public void DrawEarthGrid()
        {
            effect.VertexColorEnabled = true;
            // Culling is changed here and not restored; Draw sets CullNone again at the start of
            // each frame.
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

            int iDegree = 10;
            int iPoint = 360 / iDegree + 1;
            // Rings sit 100000 above the sphere radius so they are not hidden inside it.
            double curRadius = EarthRadiusKm + 100000;
            for (int increLat = -80; increLat <= 80; increLat += 10) //위도
            {
                Color color = increLat == 0 ? Color.Red : Color.Yellow;
                // lat와 lon사이의 바닥면 중심점과 반지름 계산
                double latRadian = MathHelper.ToRadians(increLat);
                double cosLat = Math.Cos(latRadian);
                double sinLat = Math.Sin(latRadian);
                Vector3 vert_before = new Vector3();
                // Longitude runs from 0 to 360 inclusive, giving 37 points and 36 segments; the
                // last segment closes the ring at the starting point.
                for (int increLon = 0; increLon <= 360; increLon += iDegree)//경도
                {
                    double lonRadian = MathHelper.ToRadians(increLon);
                    // sin(lon) is placed on X and cos(lon) on Z, the reverse of LatLonToWorld.
                    // Each ring is symmetric about the Y axis, so it is the same circle either
                    // way.
                    double cosX = cosLat * Math.Sin(lonRadian);//sin
                    double cosY = cosLat * Math.Cos(lonRadian);//cos
                    Vector3 vert = new Vector3((float)(cosX * curRadius), (float)(sinLat * curRadius), (float)(cosY * curRadius));
                    // The first point only seeds vert_before. Each later point draws the segment
                    // from the previous point.
                    if (increLon != 0)
                    {
                        Vector3 vertLast = vert;
                        // Half-thickness of the band along world Y; each segment is a band 20000
                        // tall.
                        float planeW = 10000;


                        // The vertex order top-before, top-current, bottom-before, bottom-current
                        // forms two triangles as a strip.
                        VertexPositionColor[] quadVertices = new VertexPositionColor[4];
                        quadVertices[0] = new VertexPositionColor(
                            new Vector3(vert_before.X, vert_before.Y + planeW, vert_before.Z), color);
                        quadVertices[1] = new VertexPositionColor(
                            new Vector3(vertLast.X, vertLast.Y + planeW, vertLast.Z), color);
                        quadVertices[2] = new VertexPositionColor(
                            new Vector3(vert_before.X, vert_before.Y - planeW, vert_before.Z), color);
                        quadVertices[3] = new VertexPositionColor(
                            new Vector3(vertLast.X, vertLast.Y - planeW, vertLast.Z), color);
                        // Load the quad into a vertex buffer 
                        VertexBuffer vb = new VertexBuffer(GraphicsDevice, typeof(VertexPositionColor), 4, BufferUsage.None);
                        vb.SetData(quadVertices);
                        GraphicsDevice.SetVertexBuffer(vb);
                        foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                        {
                            pass.Apply();
                            // We should now be ready to draw.   
                            GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                        }
                        vb.Dispose();
                    }
                    // The current point becomes the start of the next segment.
                    vert_before = vert;
                }
            }
        }
        /// <summary>
        /// Computes smooth vertex normals in place and returns the same array. Each normal is reset
        /// to zero, every face normal of the triangles touching the vertex is added, and the result
        /// is normalized.
        /// </summary>
        private VertexPositionNormalTexture[] CalculateNormals(VertexPositionNormalTexture[] vertices, int[] indices)
        {
            for (int i = 0; i < vertices.Length; i++)
                vertices[i].Normal = new Vector3(0, 0, 0);

            // Indices are read in groups of three; any extra one or two at the end are ignored.
            for (int i = 0; i < indices.Length / 3; i++)
            {
                int index1 = indices[i * 3];
                int index2 = indices[i * 3 + 1];
                int index3 = indices[i * 3 + 2];

                // 세개의 정점을 이용하여 서피스에 노멀 벡터를 계산
                Vector3 side1 = vertices[index1].Position - vertices[index3].Position;
                Vector3 side2 = vertices[index1].Position - vertices[index2].Position;
                // The cross product is left unnormalized, so larger triangles weigh more in the
                // sum. Its direction follows the winding order of the three indices.
                Vector3 normal = Vector3.Cross(side1, side2);

                // 면의 노멀벡터를 정점에 더해줌
                vertices[index1].Normal += normal;
                vertices[index2].Normal += normal;
                vertices[index3].Normal += normal;
            }

            // 모든 정점들을 정규화
            for (int i = 0; i < vertices.Length; i++)
                vertices[i].Normal.Normalize();

            return vertices;
        }

        /// <summary>
        /// Builds the terrain mesh once and then draws it.
        /// </summary>
        public void DrawGround()
        {
            if (m_earthGround == null)
            {
                // The mesh is assigned before CreateVertex runs. If building returns early or
                // throws, later calls skip creation and draw whatever part was built.
                m_earthGround = new MeshGround();
                // meshID selects the .gdm and .png file pair under the Grounds folder.
                m_earthGround.CreateVertex(GraphicsDevice, this, 492907);

            }
            // Draws every terrain block with its own texture.
            m_earthGround.Render(GraphicsDevice, effect);
        }

        public void DrawViewArea()
        {
            // Uses rate 0.9, so the outline sits inside the screen edges.
            Vector3[] pts = GetScreenBoundsOnWorld(0.9);
            if (pts != null)
            {
                // The vertex order runs around the four corners, back to the first, then across to
                // the third. This draws the outline plus one diagonal.
                VertexPositionColor[] vertices = new VertexPositionColor[6];
                vertices[0] = new VertexPositionColor(pts[0], Color.Red);
                vertices[1] = new VertexPositionColor(pts[1], Color.Red);
                vertices[2] = new VertexPositionColor(pts[2], Color.Red);
                vertices[3] = new VertexPositionColor(pts[3], Color.Red);
                vertices[4] = new VertexPositionColor(pts[0], Color.Red);
                vertices[5] = new VertexPositionColor(pts[2], Color.Red);

                VertexBuffer vb = new VertexBuffer(GraphicsDevice, typeof(VertexPositionColor), vertices.Length, BufferUsage.None);
                vb.SetData(vertices);

                this.effect.VertexColorEnabled = true;
                GraphicsDevice.SetVertexBuffer(vb);
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    // We should now be ready to draw.              
                    try
                    {
                        // A line strip with six vertices draws 5 segments. Exceptions from the
                        // draw are caught and discarded, so the frame simply has no outline.
                        GraphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, 0, vertices.Length - 1);
                    }
                    catch (Exception e)
                    {
                        string temp = e.ToString();
                    }

                }
                vb.Dispose();
            }
        }

        /// <summary>
        /// A left press only arms a possible drag. Dragging starts in OnMouseMove after more than 5
        /// pixels of movement.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                m_isMouseDown = true;
                m_isMouseDrag = false;
                m_isEntityMoving = false;
                m_mouseDownPos = m_mouseMovePos = e.Location;
                // The world point under the press is stored for the entity-move branch of
                // OnMouseMove.
                m_worldDownPos = ScreenToWorld(e.X, e.Y);
            }
            base.OnMouseDown(e);
        }

        private bool m_isMouseDown = false;
        private bool m_isMouseDrag = false;
        private bool m_isEntityMoving = false;

        private bool m_is3DMode = true;
        /// <summary>
        /// Releasing the left button clears all drag state, so the next press starts fresh.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (m_isMouseDrag)
                {
                }
                else
                {
                }
                // Resetting here stops OnMouseMove from treating later moves as a drag.
                m_isMouseDown = false;
                m_isMouseDrag = false;
                m_isEntityMoving = false;
            }
            else if (e.Button == MouseButtons.Right)
            {
            }
            base.OnMouseUp(e);
        }

        private bool m_isScrollDrag = false;
        protected override void OnMouseMove(MouseEventArgs e)
        {  // 카메라 Control
           // 카메라 위치 조절선 (대략)라인
            if(Math.Abs(e.X - this.Width/2) < Width/6 && Math.Abs(e.Y - this.Height/2) < Height/6) 
                Cursor.Current = Cursors.SizeNESW;
            else
                Cursor.Current = Cursors.Default;

            // Acts only while the left button is held after a press that this control received.
            if (m_isMouseDown && e.Button == MouseButtons.Left)
            {
                if (!m_isMouseDrag)
                {
                    // Movement is measured from the press point. (3, 5) is ignored, while (6, 0)
                    // starts a drag.
                    int disX = Math.Abs(m_mouseDownPos.X - e.X);
                    int disY = Math.Abs(m_mouseDownPos.Y - e.Y);
                    if (disX <= 5 && disY <= 5)
                    {
                        return;// 간섭이 될수 있으니 마우스 다운이벤트와 정확히 떨어진 5픽셀 미만인경우 무시 
                    }
                    m_isMouseDrag = true;
                    m_isScrollDrag = false;
                    
                    int x = this.Width / 2;
                    int y = this.Height / 2;
                    // True when the press was inside the central box, which spans one third of the
                    // width and height. With Width 900 that is x from 301 to 599.
                    m_isScrollDrag = Math.Abs(m_mouseDownPos.X - x) < Width / 6 && Math.Abs(m_mouseDownPos.Y - y) < Height / 6;
                }
                if (m_isMouseDrag)
                {
                    if (m_is3DMode)
                    {
                        // Pixel delta since the previous move event, not since the press.
                        double dx = e.Location.X - m_mouseMovePos.X;
                        double dy = e.Location.Y - m_mouseMovePos.Y;
                        ArrayList arrHitItemList = new ArrayList();
                        if (m_isEntityMoving && arrHitItemList.Count > 0)
                        {
                            Vector3 worldPos = ScreenToWorld(e.X, e.Y);
                            double dx2 = worldPos.X - m_worldDownPos.X;
                            double dy2 = worldPos.Y - m_worldDownPos.Y;
                            m_worldDownPos = worldPos;
                        }
                        else
                        {
                            // Scroll mode pans the target in the X–Z plane instead of rotating the
                            // globe. SettingCamera discards the pan while pitch is nonzero.
                            if (m_isScrollMode)
                            {
                                //화면크기만큼 픽셀이동하는 만큼 경도,위도 이동거리(면)는 다르다.
                                //카메라는 화면을 상대로 cos*sin 비율만큼 이동
                                float cameraMoveDist = 0.05f;
                                // cosLon holds sin(AngleH) and sinLon holds cos(AngleH). With
                                // AngleH 0, X decreases by 0.05 × dy and Z changes by -0.05 × dx.
                                double cosLon = Math.Sin(Math.PI * CameraAngleH / 180);
                                double sinLon = Math.Cos(Math.PI * CameraAngleH / 180);
                                this.CameraTargetX -= cameraMoveDist * (-dx * cosLon + dy * sinLon);
                                this.CameraTargetZ += cameraMoveDist * (-dy * cosLon - dx * sinLon);
                            }
                            else
                            {
                                // Rotation mode: the longitude and latitude under the previous and
                                // the current cursor are compared, and their difference is
                                // subtracted from the camera angles. The globe then follows the
                                // cursor; moving from lon 10 to lon 12 lowers AngleH by 2.
                                double moveLon = 0, moveLat = 0;
                                double newLon = 0, newLat = 0;
                                ScreenToLatLon(m_mouseMovePos.X, m_mouseMovePos.Y, ref moveLon, ref moveLat);
                                ScreenToLatLon(e.Location.X, e.Location.Y, ref newLon, ref newLat);
                                double cameraMoveDistLon = newLon - moveLon;
                                double cameraMoveDistLat = newLat - moveLat;
                                // A NaN difference from an unconvertible pixel is ignored by the
                                // angle setters.
                                CameraAngleH -= cameraMoveDistLon;
                                CameraAngleV -= cameraMoveDistLat;
                            }
                        }
                        // Updated after the delta is used, so the next event measures from here.
                        m_mouseMovePos = e.Location;
                        // Only invalidates the control; the new camera takes effect when Draw
                        // calls SettingCamera.
                        Render();
                    }
                    else
                    {
                        // Non-3D mode always pans with the same 0.05-per-pixel formula as scroll
                        // mode.
                        double dx = e.Location.X - m_mouseMovePos.X;
                        double dy = e.Location.Y - m_mouseMovePos.Y;
                        m_mouseMovePos = e.Location;

                        ArrayList arrHitItemList = new ArrayList();

                        if (m_isEntityMoving && arrHitItemList.Count > 0)
                        {
                            Vector3 worldPos = ScreenToWorld(e.X, e.Y);
                            double dx2 = worldPos.X - m_worldDownPos.X;
                            double dy2 = worldPos.Y - m_worldDownPos.Y;
                            m_worldDownPos = worldPos;
                        }
                        else
                        {
                            //화면크기만큼 픽셀이동하는 만큼 경도,위도 이동거리(면)는 다르다.
                            //카메라는 화면을 상대로 cos*sin 비율만큼 이동
                            float cameraMoveDist = 0.05f;
                            double cosLon = Math.Sin(Math.PI * CameraAngleH / 180);
                            double sinLon = Math.Cos(Math.PI * CameraAngleH / 180);
                            this.CameraTargetX -= cameraMoveDist * (-dx * cosLon + dy * sinLon);
                            this.CameraTargetZ += cameraMoveDist * (-dy * cosLon - dx * sinLon);
                        }
                        Render();
                    }
                }
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Takes focus when the pointer enters, because WinForms sends MouseWheel events to the
        /// focused control.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            Focus();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            // A positive Delta, the wheel turned away from the user, zooms in.
            DoZoomEffect(e.X, e.Y, e.Delta > 0 ? true : false);
        }
        /// <summary>
        /// Moves reach by a share of the current altitude, split into ten equal steps.
        /// </summary>
        private void DoZoomEffect(int x, int y, bool isZoom)
        {
            // The step is fixed from the altitude at the start. Zooming in removes a quarter of
            // it; zooming out adds half. Example: altitude 10000000 goes to 7500000 in, or to
            // 15000000 out.
            double dist = isZoom ? (CameraReach - EarthRadiusKm) /4 : -(CameraReach - EarthRadiusKm) / 2;
            
            for (int i = 0; i < 10; i++)
            {
                // Each step passes through the CameraReach clamp, so the result never leaves the
                // allowed range.
                CameraReach -= dist / 10;
                Render();
            }
        }

        /// <summary>
        /// Only queues a repaint; Draw does the actual rendering later.
        /// </summary>
        private void Render()
        {
            Invalidate();
        }

        private void roundButtonScrollMode_Click(object sender, EventArgs e)
        {
            // Switches OnMouseMove between panning the target and rotating the globe.
            m_isScrollMode = !m_isScrollMode;
        }

        private double m_mouseMoveingRatio = 0.5;
        /// <summary>
        /// Starts false, so dragging rotates the globe by default.
        /// </summary>
        private bool m_isScrollMode = false;

        /// <summary> 구체 </summary>
        class MeshSphere
        {
            /// <summary>
            /// The buffers and counts stay null and zero until CreateVertex succeeds; Render draws
            /// with these fields.
            /// </summary>
            private VertexBuffer m_vb = null;
            private IndexBuffer m_ib = null;
            private Texture2D m_texture = null;
            private int m_vertCount = 0;
            /// <summary>
            /// Number of triangles; CreateVertex sets it to the index count divided by 3.
            /// </summary>
            private int m_faceCount = 0;

            public MeshSphere() { }
            /// <summary>
            /// Draws with a private effect that copies only the shared matrices. The texture and
            /// lighting set here do not change the shared effect.
            /// </summary>
            public void Render(GraphicsDevice device, BasicEffect baseEffect)
            {
                BasicEffect effect = new BasicEffect(device);
                effect.World = baseEffect.World;
                effect.View = baseEffect.View;
                effect.Projection = baseEffect.Projection;
                effect.Texture = m_texture;
                effect.Alpha = 1;
                effect.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);
                effect.SpecularColor = new Vector3(0.25f, 0.25f, 0.25f);
                effect.SpecularPower = 5f;
                // Ambient 0.75 plus two directional lights from opposite diagonals keeps the
                // sphere lit on every side.
                effect.AmbientLightColor = new Vector3(.75f, .75f, .75f);
                effect.DirectionalLight0.Enabled = true;
                effect.DirectionalLight0.DiffuseColor = Vector3.One;
                effect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(1, -1, -1));
                effect.DirectionalLight0.SpecularColor = Vector3.One;
                effect.DirectionalLight1.Enabled = true;
                effect.DirectionalLight1.DiffuseColor = new Vector3(.5f, .5f, .5f);
                effect.DirectionalLight1.Direction = Vector3.Normalize(new Vector3(-1, -1, 1));
                effect.DirectionalLight1.SpecularColor = new Vector3(.5f, .5f, .5f);
                
                effect.TextureEnabled = true;
                effect.LightingEnabled = true;
                effect.PreferPerPixelLighting = true;
                effect.VertexColorEnabled = false;

                // The caller's rasterizer state is saved and restored after drawing, so Draw's
                // CullNone still applies to later items.
                RasterizerState state = device.RasterizerState;
                // Clockwise-wound triangles are culled. The index order in CreateVertex decides
                // which side of the sphere remains visible.
                device.RasterizerState = RasterizerState.CullClockwise;

                device.Indices = m_ib;
                device.SetVertexBuffer(m_vb);
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    // We should now be ready to draw.              
                    try
                    {
                        // Draws m_faceCount triangles from index 0 over m_vertCount vertices. A
                        // draw exception is caught inside the loop, so the state restore and
                        // Dispose below still run.
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, m_vertCount, 0, m_faceCount);
                    }
                    catch (Exception e)
                    {
                        string temp = e.ToString();
                    }

                }
                device.RasterizerState = state;

                // The per-call effect is released every frame.
                effect.Dispose();
            }

            /// <summary>
            /// Builds a UV sphere of radius Radius. Rows run from the +Y pole (phi 0) to the -Y
            /// pole (phi π), and each row holds Slices + 1 vertices.
            /// </summary>
            public void CreateVertex(GraphicsDevice device, int Stacks, int Slices, float Radius, Texture2D texture)
            {
                int vertCount = (Stacks + 1) * (Slices + 1);
                // Six indices for every vertex of the first Stacks rows: 3 × Stacks × (Slices + 1)
                // × 2.
                int indexCount = 3 * Stacks * (Slices + 1) * 2;
                // Indices are 16-bit, so (Stacks + 1) × (Slices + 1) must stay below 32768.
                short[] IndicesArray = new short[indexCount];
                VertexPositionNormalTexture[] verticesArray = new VertexPositionNormalTexture[vertCount];
                double phiStep = Math.PI / Stacks;
                double thetaStep = 2.0f * Math.PI / Slices;

                int mVertices = 0;
                int mPrimitives = 0, vp = 0;
                for (int i = 0; i <= Stacks; i++)
                {
                    float phi = (float)(i * phiStep);
                    double sinPhi = Math.Sin(phi);
                    double cosPhi = Math.Cos(phi);
                    for (int j = 0; j <= Slices; j++)
                    {
                        // The -π/2 offset places column 0 on the -X axis, which LatLonToWorld maps
                        // to longitude ±180.
                        float theta = (float)(j * thetaStep - Math.PI / 2);
                        double x;
                        double z;
                        x = Math.Sin(theta) * sinPhi;
                        z = Math.Cos(theta) * sinPhi;

                        // cos(phi) goes on Y, so row 0 is the north pole and v = 0 lies at the top
                        // of the texture.
                        verticesArray[vp].Position = new Vector3((float)(x * Radius), (float)(cosPhi * Radius), (float)(z * Radius));
                        // On a sphere centred at the origin the normal is the unit position
                        // vector, pointing outward.
                        verticesArray[vp].Normal = Vector3.Normalize(new Vector3((float)x, (float)cosPhi, (float)z));
                        // The last column repeats the first position with u = 1, so the texture
                        // wraps around without sharing a vertex across the seam.
                        verticesArray[vp].TextureCoordinate = new Vector2((float)j / Slices, (float)i / Stacks);

                        vp++;

                        // index 설정
                        if (i != Stacks) // 마지막 Stacks는 그릴 필요 없다
                        {
                            //첫번째 삼각형의 꼭지점 좌표
                            IndicesArray[mPrimitives++] = (short)(mVertices + Slices + 1);
                            IndicesArray[mPrimitives++] = (short)(mVertices + 1);
                            IndicesArray[mPrimitives++] = (short)mVertices;

                            //두번째 삼각형의 꼭지점 좌표
                            IndicesArray[mPrimitives++] = (short)(mVertices + Slices);
                            IndicesArray[mPrimitives++] = (short)(mVertices + Slices + 1);
                            IndicesArray[mPrimitives++] = (short)(mVertices);
                            // mVertices moves only in rows that emit indices, so it always names
                            // the vertex just written.
                            mVertices++;
                        }
                    }
                }
                // Both buffers are created and filled before any field changes. If either step
                // throws, the exception is discarded and the sphere keeps its previous buffers.
                try
                {
                    VertexBuffer vb = new VertexBuffer(device, typeof(VertexPositionNormalTexture), vp, BufferUsage.None);
                    vb.SetData(verticesArray);
                    IndexBuffer ib = new IndexBuffer(device, typeof(short), IndicesArray.Length, BufferUsage.None);
                    ib.SetData(IndicesArray);

                    if (m_vb != null) m_vb.Dispose();
                    m_vb = vb;
                    m_vertCount = vp;
                    if (m_ib != null) m_ib.Dispose();
                    m_ib = ib;
                    // For 24 × 36 this is 5328 / 3 = 1776 triangles.
                    m_faceCount = mPrimitives / 3;

                    // The sphere takes ownership of the new texture and disposes the one it held
                    // before.
                    if (m_texture != null) m_texture.Dispose();
                    m_texture = texture;
                }
                catch (Exception e)
                {
                    string err = e.ToString();
                }
            }
        }

        /// <summary>
        /// Terrain mesh built from an elevation grid and a matching image, cut into 128 × 128
        /// blocks. Each block gets its own vertex buffer and texture, and all blocks share one
        /// index buffer.
        /// </summary>
        private class MeshGround
        {
            /// <summary>
            /// Parallel lists: the buffer at index i is drawn with the texture at index i.
            /// </summary>
            private List<VertexBuffer> m_vbs = new List<VertexBuffer>();
            /// <summary>
            /// One index pattern serves every block, because every block has the same 128 × 128
            /// vertex layout.
            /// </summary>
            private IndexBuffer m_ib = null;
            private List<Texture2D> m_textures = new List<Texture2D>();

            public MeshGround() { }
            /// <summary>
            /// Draws each block in turn with its own texture, on a private effect with
            /// CullClockwise. The caller's rasterizer state is restored afterwards.
            /// </summary>
            public void Render(GraphicsDevice device, BasicEffect baseEffect)
            {
                BasicEffect effect = new BasicEffect(device);
                effect.World = baseEffect.World;
                effect.View = baseEffect.View;
                effect.Projection = baseEffect.Projection;
                // Only an initial value; the loop sets the texture for each block before drawing
                // it.
                effect.Texture = m_textures.Count > 0 ? m_textures[0] : null;
                effect.Alpha = 1;
                effect.TextureEnabled = true;
                effect.VertexColorEnabled = false;

                RasterizerState state = device.RasterizerState;
                device.RasterizerState = RasterizerState.CullClockwise;

                device.Indices = m_ib;
                for (int i = 0; i < m_vbs.Count; i++)
                {
                    VertexBuffer vb = m_vbs[i];
                    device.SetVertexBuffer(vb);

                    // Relies on m_textures having an entry for every buffer; CreateVertex adds to
                    // both lists together.
                    effect.Texture = m_textures[i];
                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        // We should now be ready to draw.              
                        try
                        {
                            // 127 × 127 × 6 = 96774 indices give 32258 triangles per block.
                            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vb.VertexCount, 0, m_ib.IndexCount / 3);
                        }
                        catch (Exception e)
                        {
                            string temp = e.ToString();
                        }
                    }
                }
                device.RasterizerState = state;

                effect.Dispose();
            }

            /// <summary>
            /// Reads the elevation file block by block and turns each cell into a vertex at its
            /// longitude, latitude and height. It then crops the matching image area into a texture
            /// and finally builds the shared index buffer.
            /// </summary>
            public void CreateVertex(GraphicsDevice device, EarthView view, int meshID)
            {
                // Block size in both grid cells and image pixels.
                int width = 128;
                int height = 128;
                string demFilePath = Application.StartupPath + "\\Grounds\\" + meshID + ".gdm";
                string imgFilePath = Application.StartupPath + "\\Grounds\\" + meshID + ".png";

                Bitmap cropImage = (Bitmap)Image.FromFile(imgFilePath);
                Bitmap copyCrop = new Bitmap(width, height);
                // Each block's crop is written to this one temporary file and read back, so every
                // block overwrites the previous one.
                string temp_path = imgFilePath.Replace(".png", ".tmp.png");

                // Without the elevation file the method returns with no blocks, leaving the lists
                // empty and m_ib null.
                if (!File.Exists(demFilePath))
                    return;
                GrmDemFileReader _demFileReader = new GrmDemFileReader(demFilePath);

                int demColCount = _demFileReader.Header.ColCount;
                int demRowCount = _demFileReader.Header.RowCount;
                double minX = _demFileReader.Header.Xmin;
                double maxY = _demFileReader.Header.Ymax;
                // Cell size in header units. Example: Xmin 126, Xmax 128, 1000 columns gives 0.002
                // per cell.
                double valueX = (_demFileReader.Header.Xmax - _demFileReader.Header.Xmin) / demColCount;
                double valueY = (_demFileReader.Header.Ymax - _demFileReader.Header.Ymin) / demRowCount;

                // One 128 × 128 buffer is reused for every block read.
                double[][] inStore = new double[height][];
                for (int i = 0; i < height; i++)
                    inStore[i] = new double[width];

                Rectangle rectArea = new Rectangle(0, 0, width, height);

                // Walks rows of blocks, then columns, in steps of 128. Example: 300 columns give
                // blocks at X = 0, 128 and 256, after which Right = 384 ≥ 300 stops the row.
                for (; rectArea.Y < demRowCount; rectArea.Y += height)
                {
                    for (rectArea.X = 0; rectArea.X < demColCount; rectArea.X += width)
                    {
                        _demFileReader.ReadRect(rectArea, inStore);

                        int index = 0;
                        int allCount = width * height;
                        VertexPositionNormalTexture[] verticesArray = new VertexPositionNormalTexture[allCount];
                        for (int j = 0; j < height; j++)
                        {
                            for (int k = 0; k < width; k++)
                            {
                                // Header X is used as longitude and Y as latitude. Latitude counts
                                // down from Ymax, so grid row 0 is the northern edge.
                                double lon = minX + (rectArea.X + k) * valueX;
                                double lat = maxY - (rectArea.Y + j) * valueY;

                                // The grid value is passed as the height above the sphere radius.
                                Vector3 vec3 = view.LatLonToWorld(lon, lat, inStore[j][k]);

                                // Texture coordinates span 0 to 1 across the block, so the first
                                // and last columns map to the edges of the block's crop.
                                float colerX = (float)k / (width - 1);
                                float colerY = (float)j / (height - 1);

                                verticesArray[index].Position = vec3;
                                // The normal is the radial direction from the origin, not the
                                // terrain slope.
                                verticesArray[index].Normal = Vector3.Normalize(vec3);
                                verticesArray[index].TextureCoordinate = new Vector2(colerX, colerY);
                                index++;
                            }
                        }

                        // Each block holds 128 × 128 = 16384 vertices.
                        VertexBuffer vb = new VertexBuffer(device, typeof(VertexPositionNormalTexture), index, BufferUsage.None);
                        vb.SetData(verticesArray);
                        m_vbs.Add(vb);

                        Graphics g = Graphics.FromImage(copyCrop);
                        // The same rectangle is used for image pixels and grid cells, so textures
                        // line up only when the image has one pixel per elevation cell.
                        g.DrawImage(cropImage, new Rectangle(0, 0, rectArea.Width, rectArea.Height), rectArea, GraphicsUnit.Pixel);
                        g.Dispose();
                        // The crop is saved to disk and reopened so that Texture2D.FromStream can
                        // load it.
                        copyCrop.Save(temp_path, System.Drawing.Imaging.ImageFormat.Png);
                        FileStream stream = File.OpenRead(temp_path);
                        Texture2D temp = Texture2D.FromStream(device, stream);
                        stream.Close();
                        m_textures.Add(temp);

                        // Stops the column walk once the block reaches the last grid column.
                        if (rectArea.Right >= demColCount)
                            break;
                    }
                    // Stops the row walk once the block reaches the last grid row.
                    if (rectArea.Bottom >= demRowCount)
                        break;
                }
                _demFileReader.Close();
                cropImage.Dispose();
                copyCrop.Dispose();

                // 각 블록 공통의 삼각형 인덱스
                int indexCount = (width - 1) * (height - 1) * 6;
                short[] indices = new short[indexCount];
                for (int k = 0; k < width - 1; k++)
                {
                    for (int j = 0; j < height - 1; j++)
                    {
                        // Cell (k, j) owns six slots starting at (k + j × 127) × 6.
                        int pos = (k + j * (width - 1)) * 6;
                        // Two triangles per cell. For k = 0, j = 0 they are (129, 1, 0) and (129,
                        // 0, 128).
                        indices[pos] = (short)(k + 1 + (j + 1) * width);
                        indices[pos + 1] = (short)(k + 1 + j * width);
                        indices[pos + 2] = (short)(k + j * width);
                        indices[pos + 3] = (short)(k + 1 + (j + 1) * width);
                        indices[pos + 4] = (short)(k + j * width);
                        indices[pos + 5] = (short)(k + (j + 1) * width);
                    }
                }
                IndexBuffer ib = new IndexBuffer(device, typeof(short), indices.Length, BufferUsage.None);
                ib.SetData(indices);
                // Replaces any earlier index buffer and disposes it.
                if (m_ib != null) m_ib.Dispose();
                m_ib = ib;
            }
        }
    }
}
