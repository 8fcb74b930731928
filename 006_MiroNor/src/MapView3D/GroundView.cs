/*
 * Hosts a 3D earth view on a WinForms graphics-device control. It keeps camera state as a target
 * longitude and latitude plus yaw, pitch and reach angles, and turns mouse drags, wheel notches
 * and a 100 ms timer into changes to that state, then redraws by invalidating the control. Draw
 * rebuilds the camera matrices, draws the axes, then calls DrawGround. DrawGround picks a grid
 * size from camera height, walks outward from the cell under the camera to collect on-screen grid
 * IDs, and keeps one Ground per ID that has a GDX file. Each Ground builds its GroundTile objects
 * only when first needed and starts background loads; their completion bumps counters that OnIdle
 * polls to trigger a repaint. HUD skins are painted last with a SpriteBatch and receive clicks on
 * mouse-up.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AlnoRex;
using AlnoRex.DataConvert;
using AlnoRex.DataConvert.DEM;
using AlnoRex.DataConvert.Grid;

using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Color = Microsoft.Xna.Framework.Color;
using System.Collections;
using System.Threading;

namespace MiroNor.MapView3D
{
    /// <summary>
    /// 
    /// </summary>
    public class GroundView : GraphicsDeviceControl
    {
        /// <summary>
        /// ActiveViewの取得
        /// </summary>
        public static GroundView ActiveView
        {
            get { return m_activeView; }
        }
        /// <summary>
        /// Set by every constructor call and nulled by Dispose of any view, so it refers to the
        /// view created last. Ground.SetLighting and Ground.Render read the camera target through
        /// it, so they assume that view is the one being drawn.
        /// </summary>
        static GroundView m_activeView = null;

        #region フィールド

        /// <summary>
        /// カメラ距離の最小値
        /// </summary>
        private const double m_cameraReachMin = 10;
        /// <summary>
        /// カメラ距離の最大値
        /// </summary>
        private const double m_cameraReachMax = 10000000;

        /// <summary>
        /// Created in Initialize with the root folder GrmContent, and unloaded and disposed in
        /// Dispose.
        /// </summary>
        private ContentManager Content;
        /// <summary>
        /// Shared effect whose View and Projection are rebuilt by SettingCamera on every Draw.
        /// ScreenToWorld, WorldToScreen, HitTestBounds and each Ground read these matrices, so
        /// their results match the last frame drawn.
        /// </summary>
        private BasicEffect effect;
        private SpriteBatch spriteBatch;
        private SpriteFont font;
        /// <summary>
        /// Ticks every 100 ms for the control's whole lifetime; OnTimerTick only acts while a roll
        /// skin is being held.
        /// </summary>
        private System.Windows.Forms.Timer timer;

        /// <summary>
        /// Left-button press position. Later moves are compared with it to tell a click (5 px or
        /// less) from a drag, and to learn whether the press began on a roll skin.
        /// </summary>
        private System.Drawing.Point m_mouseDownPos;
        /// <summary>
        /// Last pointer position seen while the left button is down. Drag steps use the change
        /// since this point; the roll timer uses this point's offset from the press position.
        /// </summary>
        private System.Drawing.Point m_mouseMovePos;
        /// <summary>
        /// World point on the y = 0 plane under the press, from ScreenToWorld.
        /// </summary>
        private Vector3 m_worldDownPos;

        /// <summary>
        /// 登録スキンリスト
        /// </summary>
        private List<SkinItem3D> m_skinItems = new List<SkinItem3D>();
        /// <summary>
        /// Kept in fields as well as in m_skinItems because OnMouseMove tests their bounds
        /// directly. Both stay null until Initialize runs.
        /// </summary>
        private SkinItem3D m_HRollSkin = null;
        private SkinItem3D m_VRollSkin = null;

        /// <summary>
        /// Refreshed at the end of every SettingCamera from VirtualEarth.CalcCameraViewAreaOnEarth.
        /// </summary>
        private Vector3[] m_viewBounds = null;
        /// <summary>
        /// Output of VirtualEarth.CalcCameraPosition; recomputed on every SettingCamera from the
        /// target and m_cameraAngle.
        /// </summary>
        private Vector3 m_cameraPos = new Vector3();
        private double m_cameraTargetLat = 0;
        private double m_cameraTargetLon = 0;
        /// <summary>
        /// Overwritten with the DEM height at the target on every SettingCamera, so a height passed
        /// to SetCameraTarget only lasts until the next draw.
        /// </summary>
        private double m_cameraTargetHeight = 0;
        /// <summary>
        /// Rotation offsets fed to Matrix.CreateRotationX/Y/Z in SettingCamera; the setter clamps X
        /// to [-80, 0].
        /// </summary>
        private Vector3 m_cameraPYR = new Vector3();
        /// <summary>
        /// X is yaw and Y is pitch, both in degrees; Z is the reach distance, which the CameraAngle
        /// setter clamps to [10, 10000000].
        /// </summary>
        private Vector3 m_cameraAngle = new Vector3();

        private bool m_isMouseDown = false;
        private bool m_isMouseDrag = false;
        /// <summary>
        /// True while a drag that began on a roll skin is in progress; OnTimerTick rotates only
        /// when this is set.
        /// </summary>
        private bool m_isMouseRolling = false;
        /// <summary>
        /// Running count of wheel notches: +1 for each forward notch and -1 for each backward one;
        /// reset to zero each time a zoom fires.
        /// </summary>
        private int m_mouseWheelEventSkip = 0;
        private double[] m_motionRates = new double[] { 0.005, 0.01, 0.02, 0.04, 0.08, 0.16, 0.25, 0.35, 0.45, 0.55, 0.65, 0.75, 0.84, 0.92, 0.96, 0.98, 0.99, 0.995, 1.0 };

        #endregion

        #region コンストラクタ・初期化

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GroundView()
        {
            // Each new view replaces the static reference.
            m_activeView = this;

            // カメラポジションと注視点
            this.m_cameraPos = new Vector3(100, 100, 100);
            // The starting m_cameraPos above is replaced by SettingCamera before the first frame.
            // The starting reach of 10000 lies inside the allowed [10, 10000000].
            this.m_cameraAngle = new Vector3(0, 45, 10000);	// ヨー = マップ横回転、ピッチ = マップ縦回転、ズーム
        }

        /// <summary>
        /// 描画するリソースを初期化
        /// </summary>
        protected override void Initialize()
        {
            // Assets such as hudFont are loaded relative to this root folder.
            this.Content = new ContentManager(this.Services, "GrmContent");

            // Create our basic shading effect.
            this.effect = new BasicEffect(GraphicsDevice);
            this.effect.VertexColorEnabled = true;	// 設定しておかないと頂点カラーが反映されない！

            // 画像を描画するオブジェクトを初期化
            this.spriteBatch = new SpriteBatch(GraphicsDevice);
            // フォントを読み込み
            this.font = Content.Load<SpriteFont>("hudFont");

            // 各スキンを生成し、頂点・インデックスデータを取得します。
            this.m_skinItems.Add(new PositionBoxSkin3D());
            // List order is draw order in Draw, so later skins paint over earlier ones. It is also
            // the order in which OnMouseUp hands out clicks, and every skin under the pointer gets
            // the click, not just the topmost.
            this.m_skinItems.Add(new InformationBox3D());
            this.m_skinItems.Add(new BearingMarkSkin3D());
            this.m_skinItems.Add(new ZoomUpButtonSkin3D());
            this.m_skinItems.Add(new ZoomOutButtonSkin3D());
            this.m_skinItems.Add(new G3DButtonSkin());
            // The two roll skins are added to the list like the others but also kept in fields for
            // the drag test in OnMouseMove.
            this.m_HRollSkin = new G3DHRollButtonSkin();
            this.m_skinItems.Add(m_HRollSkin);
            this.m_VRollSkin = new G3DVRollButtonSkin();
            this.m_skinItems.Add(m_VRollSkin);
            // Lays out every skin once for the initial control size.
            foreach (SkinItem3D item in this.m_skinItems)
                item.OnViewResize();

            // アイドル時の処理用
            Application.Idle += this.OnIdle;
            // スキン押下継続処理用タイマー
            this.timer = new System.Windows.Forms.Timer();
            // A tick only rotates the camera while m_isMouseRolling is set, so leaving the timer
            // running costs no redraws.
            this.timer.Tick += OnTimerTick;
            this.timer.Interval = 100;
            this.timer.Start();

            // レイヤマネージャがある場合は、そこから設定を引き継ぐ
            MapView mapView = MapView.ActiveMapView;
            // Copies the 2D map's HUD toggles. This must come after the skins are created, because
            // the setters look skins up by type and do nothing when one is missing.
            if (mapView != null)
            {
                this.ShowPositionBox = mapView.ShowPositionBox;
                this.ShowZoomButton = mapView.ShowZoomButton;
            }
        }

        /// <summary>
        /// スキンマウス押下継続用タイマー完了処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTimerTick(object sender, EventArgs e)
        {
            // スキン押下による回転処理
            if (this.m_isMouseRolling)
            {
                // The offset is measured from the press point, not from the previous tick. Holding
                // the pointer still therefore keeps rotating at a steady rate, and a longer drag
                // rotates faster.
                int px = this.m_mouseMovePos.X - this.m_mouseDownPos.X;
                int py = this.m_mouseMovePos.Y - this.m_mouseDownPos.Y;
                double rate = 0.05; // 割合
                // Only the dominant axis moves on each tick; a diagonal drag rotates either yaw or
                // pitch, not both.
                if (Math.Abs(px) > Math.Abs(py))
                {
                    // Example: px = 40 gives 0.05 × 40 = 2 degrees of yaw per tick, which is 20
                    // degrees per second at the 100 ms interval.
                    double value = rate * px;
                    Vector3 cam = this.CameraAngle;
                    cam.X += (float)value;
                    // Keeps yaw within about ±180. The CameraAngle setter would wrap it once as
                    // well.
                    if (cam.X > 180) cam.X -= 360;
                    if (cam.X < -180) cam.X += 360;
                    this.CameraAngle = cam;
                }
                else
                {
                    double value = rate * py;
                    Vector3 cam = this.CameraAngle;
                    // Dragging downward (py > 0) lowers pitch. For example, py = -60 raises pitch
                    // by 3 degrees per tick.
                    cam.Y -= (float)value;
                    // This path clamps pitch to [0, 89], which is tighter than the setter's ±180
                    // wrap.
                    if (cam.Y < 0) cam.Y = 0;
                    if (cam.Y > 89) cam.Y = 89;
                    this.CameraAngle = cam;
                }
                // Render only invalidates, so the new angle shows at the next repaint.
                this.Render();
            }
        }

        /// <summary>
        /// アイドル時の処理完了イベント（定期的に呼び出されます）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnIdle(object sender, EventArgs e)
        {
            // 非同期ロードの終了を検知します。
            if (m_grounds != null)
            {
                // Collects whether any background load has finished since the last idle, so all of
                // them cost a single Invalidate.
                bool isInvalid = false;
                foreach(Ground ground in m_grounds)
                {
                    // Counter bumped by Ground.BackJob_JobCompleted; it is cleared here once the
                    // completion has been noticed.
                    if (ground.m_completedCount > 0)
                    {
                        ground.m_completedCount = 0;
                        isInvalid = true;
                    }
                    // This counter is static on GroundTile and shared by all grounds. It is only
                    // polled when at least one Ground exists.
                    if (GroundTile.CompletedTileCount > 0)
                    {
                        GroundTile.CompletedTileCount = 0;
                        isInvalid = true;
                    }
                }
                // Requests a repaint so newly loaded textures appear without any user input.
                if (isInvalid) this.Invalidate();
            }
        }

        /// <summary>
        /// コントロールの終了処理
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Managed content is unloaded only on the explicit disposing path.
            if (disposing)
            {
                if (Content != null) Content.Unload();
            }

            // The base class is disposed first; the cleanup below then runs whether disposing is
            // true or false.
            base.Dispose(disposing);
            // Clears the static reference even if another view was created later.
            m_activeView = null;

            // 各タイマーの終了
            if (this.timer != null)
            {
                // Each field is nulled after release, so a repeated Dispose skips these blocks.
                this.timer.Stop();
                this.timer.Dispose();
                this.timer = null;
            }
            if (this.spriteBatch != null)
            {
                this.spriteBatch.Dispose();
                this.spriteBatch = null;
            }
            if (this.font != null)
                this.font = null;
            if (this.Content != null)
            {
                this.Content.Dispose();
                this.Content = null;
            }
            // Groundの終了
            if (this.m_grounds.Count > 0)
            {
                // Each Ground disposes its tiles and its mutex. The list is then cleared so
                // nothing refers to released tiles.
                foreach (Ground ground in this.m_grounds)
                    ground.Dispose();
                this.m_grounds.Clear();
            }
        }

        #endregion

        #region スキン

        /// <summary>
        /// ズームボタンの表示有無
        /// </summary>
        public bool ShowZoomButton
        {
            get
            {
                // Reports only the zoom-in skin's state. The setter drives both zoom buttons, so
                // the two stay in step unless one is changed through Skins.
                return GetSkinVisible(typeof(ZoomUpButtonSkin3D));
            }
            set
            {
                // Missing skins are skipped silently by SetSkinVisible.
                SetSkinVisible(typeof(ZoomUpButtonSkin3D), value);
                SetSkinVisible(typeof(ZoomOutButtonSkin3D), value);
            }
        }

        /// <summary>
        /// 位置情報ボックスの表示有無
        /// </summary>
        public bool ShowPositionBox
        {
            get
            {
                return GetSkinVisible(typeof(PositionBoxSkin3D));
            }
            set
            {
                SetSkinVisible(typeof(PositionBoxSkin3D), value);
            }
        }

        /// <summary>
        /// 登録スキンリストを取得します。
        /// </summary>
        public List<SkinItem3D> Skins
        {
            // Returns the live list, so adding or removing entries changes what Draw paints and
            // what OnMouseUp dispatches to.
            get { return this.m_skinItems; }
        }

        /// <summary>
        /// Skinを取得します。
        /// </summary>
        /// <param name="skinType"></param>
        /// <returns></returns>
        public SkinItem3D FindSkin(Type skinType)
        {
            // Matches the exact runtime type, so an instance of a subclass does not match its base
            // type. The first match wins, and null is returned when none is registered.
            foreach (SkinItem3D item in m_skinItems)
            {
                if (item.GetType() == skinType) return item;
            }
            return null;
        }

        /// <summary>
        /// スキン表示有無を取得
        /// </summary>
        /// <param name="skinType"></param>
        /// <returns></returns>
        private bool GetSkinVisible(Type skinType)
        {
            SkinItem3D skin = FindSkin(skinType);
            // An unregistered skin counts as hidden.
            return (skin != null) ? skin.Visible : false;
        }
        /// <summary>
        /// スキン表示有無を設定
        /// </summary>
        /// <param name="skinType"></param>
        /// <param name="visible"></param>
        private void SetSkinVisible(Type skinType, bool visible)
        {
            SkinItem3D skin = FindSkin(skinType);
            // Setting visibility on a skin type that is not registered does nothing.
            if (skin != null)
                skin.Visible = visible;
        }
        #endregion

        #region 座標・位置取得系

        /// <summary>
        /// スクリーン座標を画面からのベクトルに変換
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public Vector3 ScreenToVector(int x, int y)
        {
            // Arcball-style mapping. The pixel is scaled so the control's edges map to ±1 about
            // the centre, with x negated. Points inside the unit circle are lifted onto a
            // hemisphere, and points outside it are pulled onto the rim.
            float r = 1.0f;
            // Example: the centre pixel gives vx = vz = 0, so d = 0 and the result is (0, 1, 0).
            // The right edge x = Width gives vx = -1 and d = 1, so vy = 0.
            float vx = -(x - Width / 2) / (r * Width / 2.0f);
            float vz = (y - Height / 2) / (r * Height / 2.0f);
            float vy = 0.0f;
            // Ignore small values to avoid z becoming complex
            float d = vx * vx + vz * vz;
            // When d > 1, dividing by sqrt(d) makes (vx, vz) unit length and leaves vy at 0. For
            // example, the corner (Width, Height) gives d = 2, so each component becomes ±0.707.
            if (d > 1.0) 			// outside sphere?
            {
                float a = (float)(1.0 / Math.Sqrt(d)); // normalize
                vx *= a;
                vz *= a;
            }
            else vy = (float)Math.Sqrt(1.0 - d);	// else it's on sphere
            return new Vector3(vx, vy, vz);
        }

        /// <summary>
        /// 画面位置に対応するワールド座標[x,y,z]
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public Vector3 ScreenToWorld(int x, int y)
        {
            GraphicsDevice device = this.GraphicsDevice;
            // Uses the matrices set by the last SettingCamera, so the result matches the frame
            // last drawn, not any camera change made since.
            Matrix project = this.effect.Projection;
            Matrix view = this.effect.View;

            // Builds a viewport from the control size with depth 0..1 rather than reading the
            // device's viewport.
            Viewport viewport = new Viewport();
            viewport.Width = Width;
            viewport.Height = Height;
            viewport.X = viewport.Y = 0;
            viewport.MaxDepth = 1.0f;
            viewport.MinDepth = 0.0f;
            Matrix world = Matrix.Identity;

            //クリック位置のワールド座標を求める
            Vector3 nearSource = new Vector3((float)x, (float)y, viewport.MinDepth);
            Vector3 farSource = new Vector3((float)x, (float)y, viewport.MaxDepth);
            Vector3 nearPoint = viewport.Unproject(nearSource, project, view, world);
            Vector3 farPoint = viewport.Unproject(farSource, project, view, world);
            // The plane y = 0, with normal +Y and offset 0. Only this plane is used for the hit.
            Plane xzPlane = new Plane(new Vector3(0, 1, 0), 0);
            Plane xyPlane = new Plane(new Vector3(0, 0, 1), 0);
            Vector3 direction = Vector3.Normalize(farPoint - nearPoint);
            Ray ray = new Ray(nearPoint, direction);
            // Intersects returns the distance along the ray, or null when the ray is parallel to
            // the plane or points away from it.
            float? result = ray.Intersects(xzPlane);
            // A hit returns nearPoint + t × direction. A miss returns the zero vector, which looks
            // the same as a real hit at the origin.
            if (result != null)
            {
                float wx = nearPoint.X + ((float)result * direction.X);
                float wy = nearPoint.Y + ((float)result * direction.Y);
                float wz = nearPoint.Z + ((float)result * direction.Z);
                return new Vector3(wx, wy, wz);
            }
            else return new Vector3();
        }

        /// <summary>
        /// ワールド座標を画面位置に変換
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public System.Drawing.Point WorldToScreen(Vector3 pos)
        {
            // Projects with the device viewport and the current View, Projection and World
            // matrices of the shared effect; World is the identity after SettingCamera.
            Vector3 result = this.GraphicsDevice.Viewport.Project(pos, this.effect.Projection, this.effect.View, this.effect.World);
            // Adding 0.5 before the int cast rounds positive coordinates to the nearest pixel
            // (10.6 → 11). Negative values truncate toward zero (-2.4 → -1.9 → -1).
            return new System.Drawing.Point((int)(result.X + 0.5), (int)(result.Y + 0.5));
        }

        /// <summary>
        /// 画面位置を緯度経度に変換
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="lonDeg"></param>
        /// <param name="latDeg"></param>
        public void ScreenToLatLon(int x, int y, ref double lonDeg, ref double latDeg)
        {
            double height = 0;
            // Picks the y = 0 plane point under the pixel, then converts it. The height that comes
            // out is discarded.
            this.WorldToLatLon(this.ScreenToWorld(x, y), ref lonDeg, ref latDeg, ref height);
        }

        /// <summary>
        /// 経度緯度をワールド座標に変換
        /// </summary>
        /// <param name="lonDeg"></param>
        /// <param name="latDeg"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public Vector3 LatLonToWorld(double lonDeg, double latDeg, double height)
        {
            // Thin wrapper over VirtualEarth so callers holding only the view can convert
            // coordinates.
            return VirtualEarth.LatLonToWorld(lonDeg, latDeg, height);
        }

        /// <summary>
        /// ワールド座標を経度緯度に変換
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="lonDeg"></param>
        /// <param name="latDeg"></param>
        public void WorldToLatLon(Vector3 pos, ref double lonDeg, ref double latDeg, ref double height)
        {
            VirtualEarth.WorldToLatLon(pos, ref lonDeg, ref latDeg, ref height);
        }

        #endregion

        #region カメラ位置

        /// <summary>
        /// カメラポジションを取得
        /// </summary>
        public Vector3 CameraPosition
        {
            get { return this.m_cameraPos; }
        }

        /// <summary>
        /// カメラターゲットを取得
        /// </summary>
        public Vector3 CameraTarget
        {
            // Recomputed on each read from the stored degrees and height; the height is whatever
            // SettingCamera last read from the DEM.
            get { return VirtualEarth.LatLonToWorld(this.m_cameraTargetLon, this.m_cameraTargetLat, this.m_cameraTargetHeight); }
        }

        /// <summary>
        /// カメラターゲットを設定
        /// </summary>
        /// <param name="lonDeg"></param>
        /// <param name="latDeg"></param>
        /// <param name="height"></param>
        public void SetCameraTarget(double lonDeg, double latDeg, double height)
        {
            // The height stored here is replaced by the DEM height at the next SettingCamera.
            this.m_cameraTargetLon = lonDeg;
            this.m_cameraTargetLat = latDeg;
            this.m_cameraTargetHeight = height;
        }

        /// <summary>
        /// カメラターゲットを移動
        /// </summary>
        /// <param name="lonDeg"></param>
        /// <param name="latDeg"></param>
        public void MoveCameraTarget(double lonDeg, double latDeg)
        {
            // Adds degree offsets with no wrap or clamp, so latitude can pass ±90 and longitude
            // can move past ±180.
            this.m_cameraTargetLon += lonDeg;
            this.m_cameraTargetLat += latDeg;
        }

        public double GetCameraTargetLon()
        {
            return this.m_cameraTargetLon;
        }

        public double GetCameraTargetLat()
        {
            return this.m_cameraTargetLat;
        }

        /// <summary>
        /// カメラのピッチ等数オフセット角度を取得設定
        /// </summary>
        public Vector3 CameraPYR
        {
            set
            {
                // Only X is limited, to [-80, 0]; Y and Z are stored as given. These values go to
                // Matrix.CreateRotationX/Y/Z, which take radians.
                float f = value.X;
                if (f > 0) f = 0;
                else if (f < -80) f = -80;
                this.m_cameraPYR.X = f;

                f = value.Y;
                this.m_cameraPYR.Y = f;

                f = value.Z;
                this.m_cameraPYR.Z = f;
            }
            get { return this.m_cameraPYR; }
        }

        /// <summary>
        /// カメラ（注視点からの俯瞰位置）を設定
        /// </summary>
        public Vector3 CameraAngle
        {
            get { return this.m_cameraAngle; }
            set
            {
                // A NaN yaw rejects the whole assignment and leaves all three components as they
                // were. A NaN pitch after a valid yaw keeps the new yaw but skips pitch and reach.
                float f = value.X;
                if (float.IsNaN(f)) return;
                else if (f > 180) f -= 360;
                else if (f < -180) f += 360;
                // Only one ±360 correction is made: 190 becomes -170, but 600 only becomes 240.
                this.m_cameraAngle.X = f;

                f = value.Y;
                if (float.IsNaN(f)) return;
                else if (f > 180) f -= 360;
                else if (f < -180) f += 360;
                this.m_cameraAngle.Y = f;

                f = value.Z;
                // Reach is clamped to [10, 10000000]. A NaN reach fails both comparisons and is
                // stored as is.
                if (f < m_cameraReachMin) f = (float)m_cameraReachMin;
                else if (f > m_cameraReachMax) f = (float)m_cameraReachMax;
                this.m_cameraAngle.Z = f;
            }
        }
        /// <summary>
        /// カメラ成分を設定
        /// </summary>
        private void SettingCamera()
        {
            // Debug.Assert is compiled only into debug builds, so this conversion self-check costs
            // nothing in release builds.
            System.Diagnostics.Debug.Assert(VirtualEarth.SelfCheck());    // 球面座標変換の相互性チェック

            Vector3 up;
            // up is filled by CalcCameraPosition through ref. Before that, the target height is
            // read from DemBase at the target lon/lat times 3600 (degrees to arc-seconds, e.g.
            // 135.5° → 487800), so the camera follows the terrain under the target.
            up = new Vector3();

            // カメラ注視点の高さをDEMから読み出し
            m_cameraTargetHeight = DemBase.GetHeight(this.m_cameraTargetLon * 3600.0, this.m_cameraTargetLat * 3600.0);

            // カメラポジションを計算
            VirtualEarth.CalcCameraPosition(m_cameraTargetLon, m_cameraTargetLat, m_cameraTargetHeight,
                m_cameraAngle.X, m_cameraAngle.Y, m_cameraAngle.Z, ref m_cameraPos, ref up);

            // lookAt is the same point CameraTarget returns: the target at its DEM height.
            Vector3 lookAt = VirtualEarth.LatLonToWorld(
                m_cameraTargetLon, m_cameraTargetLat, m_cameraTargetHeight);

            // カメラの位置でのワールド行列を作成
            Matrix world = Matrix.CreateRotationX(m_cameraPYR.X) *
                Matrix.CreateRotationY(m_cameraPYR.Y) *
                Matrix.CreateRotationZ(m_cameraPYR.Z) *
                 Matrix.CreateTranslation(m_cameraPos);
            // The last value assigned to World is the identity, so vertices pass through View and
            // Projection only. WorldToScreen and the copies made in Ground.Render see this
            // identity.
            this.effect.World = world;
            this.effect.World = Matrix.Identity;

            // ビュー座標変換行列
            this.effect.View = Matrix.CreateLookAt(this.m_cameraPos, lookAt, up);

            // 射影変換行列
            float fieldOfView = 20;
            // Width and Height are cast to float first. A height of zero gives an infinite or NaN
            // ratio instead of an exception.
            float aspectRatio = (float)Width / (float)Height;
            // The near plane is very close, and the far plane uses the maximum reach constant of
            // 10,000,000.
            float nearClipPlane = 0.0001f;
            float farClipPlane = (float)m_cameraReachMax;
            this.effect.Projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(fieldOfView),
                aspectRatio,
                nearClipPlane, farClipPlane);

            // ビューエリア
            m_viewBounds = VirtualEarth.CalcCameraViewAreaOnEarth(GraphicsDevice, effect, CameraTarget, CameraPosition);
        }

        #endregion

        #region 描画系

        /// <summary>
        /// 座標軸を描く
        /// </summary>
        public void DrawAxis(bool is3DMode)
        {
            // Saves the lighting flag so it can be restored at the end.
            bool b = this.effect.LightingEnabled;

            // Each axis line is 10 world units long and starts at the origin.
            float len = 10;
            // Six vertices make three line segments (X red, Y green, Z blue) for a LineList.
            VertexBuffer buffer = new VertexBuffer(this.GraphicsDevice, typeof(VertexPositionColor), 6, BufferUsage.None);
            VertexPositionColor[] lineVertices = {
			new VertexPositionColor(new Vector3(0, 0, 0), Color.Red),
			new VertexPositionColor(new Vector3(len, 0, 0), Color.Red),
			new VertexPositionColor(new Vector3(0, 0, 0), Color.Green),
			new VertexPositionColor(new Vector3(0, len, 0), Color.Green),
			new VertexPositionColor(new Vector3(0, 0, 0), Color.Blue),
			new VertexPositionColor(new Vector3(0, 0, len), Color.Blue),
			};
            buffer.SetData(lineVertices);
            this.GraphicsDevice.SetVertexBuffer(buffer);
            try
            {
                // このエフェクトにあるpassのループ
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    // In 3D mode all three segments are drawn. Otherwise only the first two are
                    // drawn, which are X and Y.
                    if (is3DMode)
                        this.GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, 3);    // 3次元のライン
                    else
                        this.GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, 2);   // 2次元のライン
                }
                buffer.Dispose();
            }
            catch (Exception ex)
            {
                // Errors are swallowed so the rest of the frame still draws.
                string a = ex.ToString();
            }
            this.effect.LightingEnabled = b;
        }

        /// <summary>
        /// 描画
        /// </summary>
        private void Render()
        {
            // Only invalidates. The drawing happens when the control repaints, so several calls
            // before one repaint produce a single frame.
            this.Invalidate();
        }

        /// <summary>
        /// 地球を描画するよ
        /// </summary>
        protected override void Draw()
        {
            // A hidden control skips all work, including the DrawGround tile search and its loads.
            if (Visible == false) return;

            // SettingCamera must run first: DrawAxis, DrawGround, HitTestBounds and every Ground
            // read the matrices it sets.
            try
            {
                // 画面を初期化
                GraphicsDevice.Clear(Color.Lavender);

                // カメラの更新
                this.SettingCamera();

                // 座標軸の描画
                this.DrawAxis(true);

                // 地球の描画
                this.DrawGround();

                // スキン描画
                this.spriteBatch.Begin();
                // Skins are painted after the 3D scene, so they overlay it.
                foreach (SkinItem3D item in m_skinItems)
                    item.DrawSkin(this.spriteBatch);
                this.spriteBatch.End();

                // 文字を正常に描画するために、下記の設定を行う必要がある
                this.GraphicsDevice.BlendState = BlendState.Opaque;
                // SpriteBatch.End leaves the blend, depth, sampler and rasterizer states changed.
                // These lines restore 3D defaults and unbind texture 0 for the next frame.
                this.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                this.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
                this.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                if (GraphicsDevice.Textures[0] != null)
                    GraphicsDevice.Textures[0] = null;
            }
            catch (Exception ex)
            {
                // Errors are swallowed, so a failing frame leaves whatever the device already
                // shows.
                string s = ex.ToString();
            }
        }


        public void SetLight(int mode)
        {
            // Only Grounds that exist now get the mode. Grounds created later by DrawGround start
            // with LightMode 0.
            foreach (Ground ground in m_grounds)
            {
                ground.LightMode = mode;
            }
            this.Render();
        }


        /// <summary>
        /// 地図表示（テスト）
        /// </summary>
        public bool ShowTenderMap
        {
            set
            {
                // Static on GroundTile, so the flag affects every tile of every view.
                GroundTile.TenderMap = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private double m_currTileReach = 0;
        /// <summary>
        /// 
        /// </summary>
        private int m_currTileRange = -1;
        /// <summary>
        /// DEM設定前提の初期化表示（本格的にはここからドーム表示も形成する）
        /// </summary>
        private List<Ground> m_grounds = new List<Ground>();
        /// <summary>
        /// TileMap表示に必要な情報
        /// </summary>
        private class Ground
        {
            Mutex mutex = new Mutex();

            /// <summary>
            /// 
            /// </summary>
            public string tileID = "";
            /// <summary>
            /// レベル０の地図タイル
            /// </summary>
            private GroundTile m_tileLv0 = null;
            /// <summary>
            /// レベル１の地図タイル
            /// </summary>
            private GroundTile m_tileLv1 = null;
            /// <summary>
            /// レベル２～の地図タイルリスト
            /// </summary>
            private List<GroundTile> m_tiles = null;

            /// <summary>
            /// 
            /// </summary>
            public int m_completedCount = 0;

            /// <summary>
            /// 
            /// </summary>
            /// <param name="tileID"></param>
            public Ground(string tileID)
            {
                // The ID is kept even when the bounds lookup fails, in which case no level-0 tile
                // is made and Render returns at once.
                this.tileID = tileID;

                // レベル０のタイル生成
                double[] b = EarthGrid.GetGridBounds(tileID);
                if (b == null) return;
                GroundTile t = new GroundTile();
                t.Level = 0;
                t.GridID = tileID;
                t.XS = 0;
                t.YS = 0;
                t.XE = 1;
                t.YE = 1;
                // Bounds are treated as arc-seconds in the order [lonMin, latMin, lonMax, latMax].
                // For example, 504000/3600 = 140°. XS..XE and YS..YE at 0..1 mean the tile covers
                // the whole cell.
                t.lonMin = b[0] / 3600.0;
                t.lonMax = b[2] / 3600.0;
                t.latMin = b[1] / 3600.0;
                t.latMax = b[3] / 3600.0;

                // レベル０のタイル頂点設定
                t.corners[0] = VirtualEarth.LatLonToWorld(t.lonMin, t.latMax, 0);
                // With index 0 above at (lonMin, latMax), the corners run around the tile: 1 =
                // (lonMin, latMin), 2 = (lonMax, latMin), 3 = (lonMax, latMax), all at height 0.
                t.corners[1] = VirtualEarth.LatLonToWorld(t.lonMin, t.latMin, 0);
                t.corners[2] = VirtualEarth.LatLonToWorld(t.lonMax, t.latMin, 0);
                t.corners[3] = VirtualEarth.LatLonToWorld(t.lonMax, t.latMax, 0);

                // レベル０の地図タイル獲得
                this.m_tileLv0 = t;
            }

            /// <summary>
            /// タイルを破棄する
            /// </summary>
            public void Dispose()
            {
                // Releases the finer tiles first, then level 1 and level 0. Each reference is
                // null-checked because the finer levels are only created once needed.
                if (this.m_tiles != null)
                {
                    foreach (GroundTile tile in this.m_tiles)
                        tile.Dispose();
                    this.m_tiles.Clear();
                }

                if (this.m_tileLv1 != null)
                    this.m_tileLv1.Dispose();
                if (this.m_tileLv0 != null)
                    this.m_tileLv0.Dispose();

                this.mutex.Dispose();
                this.mutex = null;
            }

            /// <summary>
            /// 
            /// </summary>
            /// <returns></returns>
            public int GetUsingResourceSize()
            {
                // Sums only the levels that have been created so far; used by DrawGround for the
                // memory label.
                int size = 0;
                if (this.m_tileLv0 != null)
                    size += m_tileLv0.UsingResourceSize;
                if (this.m_tileLv1 != null)
                    size += m_tileLv1.UsingResourceSize;
                if (this.m_tiles != null)
                {
                    foreach (GroundTile tile in this.m_tiles)
                        size += tile.UsingResourceSize;
                }
                return size;
            }

            /// <summary>
            /// 
            /// </summary>
            public int LightMode = 0;   // 0:デフォルト, 1:正光源, 2:逆光源, 3:左光源
            /// <summary>
            /// 
            /// </summary>
            /// <param name="effect"></param>
            private void SetLighting(BasicEffect effect)
            {
                // 光源
                Vector3 diffuse = new Vector3(1.0f, 1.0f, 1.0f);
                // These defaults apply when LightMode is 0 or any value the branches below do not
                // list.
                Vector3 specular = new Vector3(0.1f, 0.1f, 0.1f);
                if (LightMode == 1)         // 正光源
                {
                    diffuse = new Vector3(0.96f, 0.96f, 1.0f);
                    specular = new Vector3(0.1f, 0.1f, 0.1f);
                }
                else if (LightMode == 2)    // 逆光源
                {
                    diffuse = new Vector3(0.96f, 0.96f, 1.0f);
                    specular = new Vector3(0.1f, 0.1f, 0.1f);
                }
                else if (LightMode == 3)    // 左光源
                {
                    diffuse = new Vector3(0.96f, 0.96f, 1.0f);
                    specular = new Vector3(0.1f, 0.1f, 0.1f);
                }
                // Lighting is switched on here for the tile effect only; the shared view effect is
                // unaffected.
                effect.LightingEnabled = true;
                effect.DiffuseColor = diffuse;
                effect.SpecularColor = specular;
                effect.SpecularPower = 1.0f;
                effect.AmbientLightColor = new Vector3(0.6f, 0.6f, 0.6f);

                // 光源の位置
                float cameraLon = (float)GroundView.ActiveView.GetCameraTargetLon();
                float cameraLat = (float)GroundView.ActiveView.GetCameraTargetLat();
                // Every light position sits 10000 units up, offset from the target by whole
                // degrees.
                Vector3 lightPos = VirtualEarth.LatLonToWorld(cameraLon - 1, cameraLat, 10000);
                if (LightMode == 1) lightPos = VirtualEarth.LatLonToWorld(cameraLon +20, cameraLat, 10000);
                else if (LightMode == 2) lightPos = VirtualEarth.LatLonToWorld(cameraLon - 20, cameraLat, 10000);
                else if (LightMode == 3) lightPos = VirtualEarth.LatLonToWorld(cameraLon, cameraLat - 20, 10000);

                // The direction is the normalized vector from the target at height 0 toward the
                // light position.
                Vector3 targetPos = VirtualEarth.LatLonToWorld(cameraLon, cameraLat, 0);
                Vector3 lightVec = lightPos - targetPos;
                lightVec.Normalize();

                // Directionの光源設定
                effect.DirectionalLight0.Enabled = true;
                effect.DirectionalLight0.DiffuseColor = diffuse;
                effect.DirectionalLight0.Direction = lightVec;
                effect.DirectionalLight0.SpecularColor = specular;
                // Only one directional light is used.
                effect.DirectionalLight1.Enabled = false;
                effect.DirectionalLight2.Enabled = false;
            }

            /// <summary>
            /// グラウンド描画
            /// </summary>
            /// <param name="device"></param>
            /// <param name="baseEffect"></param>
            public void Render(GraphicsDevice device, BasicEffect baseEffect, GroundView view)
            {
                // Null only when the grid bounds lookup failed in the constructor.
                if (m_tileLv0 == null)
                    return;

                // Level 0 is initialized and its background job checked every frame, even while
                // finer levels are shown.
                m_tileLv0.Init(device);
                m_tileLv0.CheckBackJob(device);

                // まずはレベル０は、地平線を抜くための面
                if (m_tileLv0.Texture == null)   // このタイルは未ロードなので、非同期ロードを呼び出す
                {
                    // Until the level-0 texture exists, nothing from this Ground is drawn, not
                    // even finer levels. The callback bumps m_completedCount so OnIdle triggers a
                    // repaint.
                    this.m_tileLv0.StartBackJob(0, BackJob_JobCompleted);
                }
                else
                {
                    // Collects the tiles to draw this frame; only tiles that pass HitTest against
                    // the current view matrices are added.
                    List<GroundTile> tiles = new List<GroundTile>();

                    //////////////////////////////////////////////////////////////////////////
                    // 表示するタイルを選別
                    //////////////////////////////////////////////////////////////////////////

                    // カメラ位置から、どのレベルの地図を出すのか判定
                    double cameraLon = 0;
                    double cameraLat = 0;
                    double cameraHeight = 0;
                    // The level is judged from a point made of the target lon/lat and the camera's
                    // own height above the surface, so distance to that point decides the detail
                    // level.
                    VirtualEarth.WorldToLatLon(view.CameraPosition, ref cameraLon, ref cameraLat, ref cameraHeight);

                    // 注視点を計算
                    Vector3 target = VirtualEarth.LatLonToWorld(
                        view.GetCameraTargetLon(), view.GetCameraTargetLat(), cameraHeight);

                    // 標準の距離によるレベル
                    int lv = this.m_tileLv0.GetLevelFromCamera(target);

                    // レベル０はそのまま加える
                    if (lv == 0)
                    {
                        // At level 0 the single whole-cell tile is drawn if it is on screen.
                        if (this.m_tileLv0.HitTest(device, baseEffect))
                            tiles.Add(this.m_tileLv0);
                    }
                    // レベル１の場合
                    else if (lv == 1)
                    {
                        // レベル１のタイルがまだできていない場合は作る
                        if (this.m_tileLv1 == null)
                        {
                            // The level-1 tile covers the same bounds as level 0 but loads at
                            // level 1.
                            GroundTile t = new GroundTile();
                            t.Level = lv;
                            t.GridID = tileID;
                            t.XS = 0;
                            t.YS = 0;
                            t.XE = 1;
                            t.YE = 1;
                            // The bounds are not null-checked here, because the constructor
                            // already returned early when they were null.
                            double[] b = EarthGrid.GetGridBounds(tileID);
                            t.lonMin = b[0] / 3600.0;
                            t.lonMax = b[2] / 3600.0;
                            t.latMin = b[1] / 3600.0;
                            t.latMax = b[3] / 3600.0;
                            t.corners[0] = VirtualEarth.LatLonToWorld(t.lonMin, t.latMax, 0);
                            t.corners[1] = VirtualEarth.LatLonToWorld(t.lonMin, t.latMin, 0);
                            t.corners[2] = VirtualEarth.LatLonToWorld(t.lonMax, t.latMin, 0);
                            t.corners[3] = VirtualEarth.LatLonToWorld(t.lonMax, t.latMax, 0);

                            this.m_tileLv1 = t;
                            this.m_tileLv1.StartBackJob(lv, BackJob_JobCompleted);
                            // Returns right after starting the load, so this Ground draws nothing
                            // this frame. Later frames find m_tileLv1 set.
                            return;
                        }

                        if (this.m_tileLv1.HitTest(device, baseEffect))
                            tiles.Add(this.m_tileLv1);
                    }
                    // レベル２以降
                    else if (2 <= lv)
                    {
                        // レベル２のタイルがまだできていない場合は作る
                        if (this.m_tiles == null)
                        {
                            // Splits the cell into a 10 × 10 grid of sub-cells, each with its own
                            // grid ID and bounds; the list is built once and reused for all later
                            // levels of 2 and up.
                            this.m_tiles = new List<GroundTile>();
                            // The sub-cell ID is the first five characters, then tx, then
                            // characters 6 to 9, then ty, then "M"; the character at index 5 and
                            // anything after index 9 are dropped. tileID must be at least 10
                            // characters long, or Substring throws.
                            string str0 = tileID.Substring(0, 5);
                            string str1 = tileID.Substring(6, 4);
                            for (int ty = 0; ty < 10; ty++)
                            {
                                for (int tx = 0; tx < 10; tx++)
                                {
                                    string tid = str0 + tx + str1 + ty + "M";
                                    double[] bounds = EarthGrid.GetGridBounds(tid);
                                    GroundTile t = new GroundTile();
                                    // The level recorded is the one in force when the list was
                                    // built; later changes go through the level check in the draw
                                    // loop.
                                    t.Level = lv;
                                    t.GridID = tid;
                                    // Fractions of the parent cell: tx = 3, ty = 7 covers 0.3..0.4
                                    // in X and 0.7..0.8 in Y.
                                    t.XS = tx / 10.0;
                                    t.YS = ty / 10.0;
                                    t.XE = (tx+1) / 10.0;
                                    t.YE = (ty+1) / 10.0;
                                    t.lonMin = bounds[0] / 3600.0;
                                    t.lonMax = bounds[2] / 3600.0;
                                    t.latMin = bounds[1] / 3600.0;
                                    t.latMax = bounds[3] / 3600.0;

                                    t.corners[0] = VirtualEarth.LatLonToWorld(t.lonMin, t.latMax, 0);
                                    t.corners[1] = VirtualEarth.LatLonToWorld(t.lonMin, t.latMin, 0);
                                    t.corners[2] = VirtualEarth.LatLonToWorld(t.lonMax, t.latMin, 0);
                                    t.corners[3] = VirtualEarth.LatLonToWorld(t.lonMax, t.latMax, 0);

                                    this.m_tiles.Add(t);
                                }
                            }
                        }

                        // Only sub-tiles that pass HitTest are drawn; the whole 10 × 10 list is
                        // kept in memory either way.
                        if (this.m_tiles != null)
                        {
                            foreach (GroundTile tile in this.m_tiles)
                            {
                                if (tile.HitTest(device, baseEffect))
                                {
                                    tiles.Add(tile);
                                }
                            }
                        }
                    }

                    // A separate effect is made each frame so lighting and texture settings do not
                    // leak into the shared view effect; it is disposed at the end.
                    BasicEffect effect = new BasicEffect(device);

                    // Copies the matrices from the shared effect so the tiles use the same camera
                    // as the frame.
                    effect.Projection = baseEffect.Projection;
                    effect.View = baseEffect.View;
                    effect.World = baseEffect.World;
                    SetLighting(effect);
                    // Tiles are drawn with their texture, not with vertex colours.
                    effect.TextureEnabled = true;
                    effect.VertexColorEnabled = false;

                    // 現在の情報を保存
                    RasterizerState stash = device.RasterizerState;
                    // Tiles are drawn with clockwise culling; the previous rasterizer state is
                    // restored after the loop.
                    device.RasterizerState = RasterizerState.CullClockwise;

					//////////////////////////////////////////////////////////////////////////
                    // 優先タイルの近い順で描画する
					//////////////////////////////////////////////////////////////////////////
                    if (tiles.Count > 1)
                    {
                        // 注視点から近い順にソート
                        Vector3 camera = GroundView.ActiveView.CameraPosition;
                        // The sort uses the target at height 0, so tiles nearest the ground point
                        // under the target come first in both the load order and the draw order.
                        Vector3 sortTarget = VirtualEarth.LatLonToWorld(
                            GroundView.ActiveView.GetCameraTargetLon(), GroundView.ActiveView.GetCameraTargetLat(), 0);
                        // Sorting happens only when there are at least two tiles.
                        tiles.Sort(new GroundTile.DistanceComparer(sortTarget));	// ソート処理
                    }

                    //////////////////////////////////////////////////////////////////////////
					// 地図の描画
					//////////////////////////////////////////////////////////////////////////
                    int tileCount = 0;
                    // Each tile checks its finished job, culls itself, loads if needed, checks its
                    // level, and then draws.
                    foreach (GroundTile t in tiles)
                    {
                        // タイル作業終了チェック
                        t.CheckBackJob(device);

                        // 表示範囲内かどうかテスト
                        if (t.HitTest(device, effect) == false)
                        {
                            // Off-screen tiles are skipped without starting a load.
                            continue;
                        }

                        // まだロードされていないので、読み込み
                        if (t.Texture == null)
                        {
                            // An unloaded tile starts its load and is skipped this frame; its
                            // completion bumps m_completedCount.
                            t.StartBackJob(t.Level, BackJob_JobCompleted);
                            continue;
                        }

                        // レベルチェックを行い、変更が有った場合はレベルを更新
                        if (2 <= t.Level)
                        {
                            // With t.Level = 4, a wanted level of 5 restarts the job, 3 does not
                            // (4 - 1 = 3 is not greater than 3), and 2 does. Loading finer tiles
                            // is eager, but dropping detail needs a gap of two levels.
                            int level = t.GetLevelFromCamera(target);
                            if (level >= 2 && (level > t.Level || (t.Level - 1) > level))
                            {
                                t.StartBackJob(level, BackJob_JobCompleted);
                            }
                        }

                        // 表示OK
                        if ((t.Texture != null) && (t.VB != null) && (t.IB != null))
                        {
                            // Drawn only when the texture, vertex buffer and index buffer all
                            // exist.
                            effect.Texture = t.Texture;
                            device.SetVertexBuffer(t.VB);
                            device.Indices = t.IB;

                            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                            {
                                pass.Apply();
                                try
                                {
                                    // TriangleList with IndexCount / 3 triangles and base vertex
                                    // 0.
                                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                                        t.VB.VertexCount, 0, t.IB.IndexCount / 3);
                                    // Counts one draw for every effect pass, not one per tile.
                                    tileCount++;
                                }
                                catch (Exception ex)
                                {
                                    // A failing draw is swallowed and the remaining tiles still
                                    // draw.
                                    string aa = ex.ToString();
                                }
                            }
                        }
                    }
                    // Restores the culling mode and unbinds the buffers so later drawing starts
                    // from a clean binding.
                    device.RasterizerState = stash;
                    device.SetVertexBuffer(null);
                    device.Indices = null;
                    effect.Dispose();
                }
            }

            /// <summary>
            /// XNA内部で行われる非同期処理が完了した時に呼び出されます。
            /// 非同期処理により新規データが取得された事を再描画領域に通知する。
            /// </summary>
            /// <param name="ar"></param>
            private void BackJob_JobCompleted(IAsyncResult ar)
            {
                // コントロール側での再描画はアイドル時に行うので
                // ここではフラグの変更のみを行う。
                this.m_completedCount++;
            }

            /// <summary>
            /// 
            /// </summary>
            private delegate void InvalidateDelegate();

        }   // class Ground

        /// <summary>
        /// DEM関連のリソースを開放する（テスト）
        /// </summary>
        public void ClearGrounds()
        {
            // Disposes and drops all grounds. Clearing m_currTileBounds forces the next DrawGround
            // to rebuild the tile set; m_currTileRange is left as it is.
            foreach (Ground item in this.m_grounds)
                item.Dispose();
            this.m_grounds.Clear();
            m_currTileBounds = null;
        }

        /// <summary>
        /// 表示範囲のタイルを作成する
        /// </summary>
        public void DrawGround()
        {
            //////////////////////////////////////////////////////////////////////////
            // カメラ座標
            double cameraLon = 0;
            double cameraLat = 0;
            double cameraHeight = 0;
            // The camera's lon/lat go to arc-seconds so they match the grid bounds; the camera's
            // height picks the band below.
            VirtualEarth.WorldToLatLon(this.m_cameraPos, ref cameraLon, ref cameraLat, ref cameraHeight);
            cameraLon *= 3600.0;
            cameraLat *= 3600.0;
            
            // カメラ高度をレンジとして使用
            double cameraReach = cameraHeight;
            
            // レンジからグリッドタグの表示範囲を決定
            EarthGrid.GridTypes type = EarthGrid.GridTypes.KM3;
            // Bands by height: above 1,000,000 uses KM300, above 100,000 uses KM30, and anything
            // lower uses KM3. For example, a height of 250,000 falls in band 1 (KM30).
            double d = cameraReach;
            if (d > 1000 * 1000)
            {
                // Changing band disposes every Ground and clears the bounds, so the new band
                // starts from an empty tile set.
                if (this.m_currTileRange != 0)
                {
                    foreach (Ground g in m_grounds) { g.Dispose(); }
                    this.m_grounds.Clear();
                    this.m_currTileBounds = null;
                    this.m_currTileRange = 0;
                }

                type = EarthGrid.GridTypes.KM300;
                // In the coarse bands, the lookup point is the camera target instead of the ground
                // point under the camera.
                cameraLon = m_cameraTargetLon * 3600.0;
                cameraLat = m_cameraTargetLat * 3600.0;
            }
            else if (d > 100 * 1000)
            {
                if (this.m_currTileRange != 1)
                {
                    foreach (Ground g in m_grounds) { g.Dispose(); }
                    this.m_grounds.Clear();
                    this.m_currTileBounds = null;
                    this.m_currTileRange = 1;
                }

                type = EarthGrid.GridTypes.KM30;
                cameraLon = m_cameraTargetLon * 3600.0;
                cameraLat = m_cameraTargetLat * 3600.0;
            }
            else
            {
                if (this.m_currTileRange != 2)
                {
                    foreach (Ground g in m_grounds) { g.Dispose(); }
                    this.m_grounds.Clear();
                    this.m_currTileBounds = null;
                    this.m_currTileRange = 2;
                }

                type = EarthGrid.GridTypes.KM3;
                // In the KM3 band the target is used above 3000. At 3000 or lower the point under
                // the camera is kept; for example, a height of 2500 searches from under the
                // camera.
                if (d > 3000)
                {
                    cameraLon = m_cameraTargetLon * 3600.0;
                    cameraLat = m_cameraTargetLat * 3600.0;
                }
            }
            //////////////////////////////////////////////////////////////////////////

            //////////////////////////////////////////////////////////////////////////
            // 表示する地図情報タイルの確保

            // 注視点のレンジかタイルレンジが違う場合又は注視点がタイル範囲内にない場合はタイルを追加する
            if (m_currTileBounds == null || Math.Abs(m_currTileReach - d) > 0 ||
                LanvinexMath.HitTest(m_currTileBounds, cameraLon, cameraLat) == false)
            {
                // カレントのグリッドタグ取得
                string currTileID = EarthGrid.GetGridID(type, cameraLon, cameraLat);
                // A rebuild happens when there are no bounds yet, when the height differs at all
                // from the last rebuild (so every zoom step rebuilds), or when the lookup point
                // has left the current cell. A null or empty ID returns at once, so no Ground is
                // rendered this frame.
                if (currTileID == null || currTileID == "") return;
                // Remembers the search-origin cell, so later frames can skip the search while the
                // lookup point stays inside it.
                this.m_currTileBounds = EarthGrid.GetGridBounds(currTileID);
                this.m_currTileReach = d;

                // 表示範囲のタイルを検索
                int tileLimit = 100;
                // Holds grid IDs as strings; the same ID can be added more than once, and the add
                // loop below ignores such repeats.
                ArrayList validTiles = new ArrayList();

                // The origin cell is always included, even if it is off screen, and its row is
                // widened first.
                validTiles.Add(currTileID);
                // The limit of 100 is checked only inside SearchTileH; rows added by the vertical
                // walk are not capped by it.
                SearchTileH(currTileID, validTiles, tileLimit);
                string tileID0 = currTileID;
                string tileID1 = currTileID;
                // The search walks up and down from the current tile. Each visible row is widened
                // left and right by SearchTileH. The loop ends once both directions have reached
                // a tile that is off screen.
                while (tileID0 != null || tileID1 != null)
                {
                    // [1] 上 右 左
                    if (tileID0 != null)
                    {
                        // Steps one row up. The first row that fails HitTestBounds ends the upward
                        // side.
                        tileID0 = EarthGrid.GetAroundID(tileID0, EarthGrid.GridPositions.Top);
                        double[] v = EarthGrid.GetGridBounds(tileID0);
                        if (HitTestBounds(v))
                        {
                            validTiles.Add(tileID0);
                            SearchTileH(tileID0, validTiles, tileLimit);
                        }
                        else
                        {
                            tileID0 = null;
                        }
                    }
                    // [2] 下 右 左
                    if (tileID1 != null)
                    {
                        // Steps one row down, in the same way as the upward side.
                        tileID1 = EarthGrid.GetAroundID(tileID1, EarthGrid.GridPositions.Bottom);
                        double[] v = EarthGrid.GetGridBounds(tileID1);
                        if (HitTestBounds(v))
                        {
                            validTiles.Add(tileID1);
                            SearchTileH(tileID1, validTiles, tileLimit);
                        }
                        else
                        {
                            tileID1 = null;
                        }
                    }
                }

                // Add new tiles
                foreach(string tileID in validTiles)
                {
                    // IDs without a GDX file get no Ground.
                    if (!DemBase.IsExistGdxFile(tileID)) continue;

                    // 同一のTileIDが存在するかどうかチェックし、存在しない場合は追加する
                    bool isExistTileID = false;
                    // Linear search by ID, so each grid cell has at most one Ground.
                    foreach (Ground g in m_grounds)
                    {
                        if (g.tileID == tileID)
                        {
                            isExistTileID = true;
                            break;
                        }
                    }
                    // New grounds start with only a level-0 tile description; loading starts in
                    // Ground.Render.
                    if (isExistTileID == false)
                    {
                        // 空白状態で地図データ初期化（サイズのみ取得し）描画は、描画時に実施
                        this.m_grounds.Add(new Ground(tileID));
                    }
                }

                // Remove tiles
                for (int i = 0; i < m_grounds.Count; i++)
                {
                    // Grounds whose ID left the visible set are disposed. RemoveAt(i--) keeps the
                    // index on the next element after a removal.
                    Ground g = m_grounds[i];
                    if (false == validTiles.Contains(g.tileID))
                    {
                        g.Dispose();
                        this.m_grounds.RemoveAt(i--);
                    }
                }
            }
            //////////////////////////////////////////////////////////////////////////

            int size = 0;
            // Every Ground is rendered each frame with the shared effect, including frames where
            // no rebuild happened.
            foreach (Ground ground in m_grounds)
            {
                ground.Render(GraphicsDevice, effect, this);
                size += ground.GetUsingResourceSize();
            }

            // 使用バイトラベルの更新
            string str = size.ToString() + "[B]";
            // Each step uses integer division and a strict >. For example, 2,500,000 gives
            // "2[MB]", and exactly 1000 stays "1000[B]".
            if (size >1000 * 1000 * 1000) str = (size / (1000 * 1000 * 1000)).ToString() + "[GB]";
            else if (size > 1000 * 1000) str = (size / (1000 * 1000)).ToString() + "[MB]";
            else if (size > 1000) str = (size / (1000)).ToString() + "[KB]";
            // The HUD message list is static and is replaced on every frame with the one line.
            InformationBox3D.Messages.Clear();
            InformationBox3D.Messages.Add("Using Memory : " + str);
        }

        /// <summary>
        /// カレントタイル範囲
        /// </summary>
        double[] m_currTileBounds = null;
        /// <summary>
        /// 指定範囲が画面内に表示されるかどうかを判定する
        /// </summary>
        /// <param name="bounds"></param>
        /// <returns></returns>
        private bool HitTestBounds(double[] bounds)
        {
            // Projects the four corners of the cell at height 0, taking the bounds as arc-seconds.
            Vector3[] poss = new Vector3[4];
            poss[0] = LatLonToWorld(bounds[0] / 3600.0, bounds[1] / 3600.0, 0);
            poss[1] = LatLonToWorld(bounds[0] / 3600.0, bounds[3] / 3600.0, 0);
            poss[2] = LatLonToWorld(bounds[2] / 3600.0, bounds[3] / 3600.0, 0);
            poss[3] = LatLonToWorld(bounds[2] / 3600.0, bounds[1] / 3600.0, 0);

            float left = float.MaxValue;
            float top = float.MaxValue;
            float right = float.MinValue;
            float bottom = float.MinValue;
            System.Drawing.RectangleF viewRect = new System.Drawing.RectangleF(0, 0, Width, Height);

            foreach (Vector3 p in poss)
            {
                System.Drawing.Point sp = WorldToScreen(p);
                // Any corner on screen settles the test at once.
                if (viewRect.Contains(sp)) return true;

                // Otherwise a screen-space bounding box of the corners is built.
                left = Math.Min(left, sp.X);
                right = Math.Max(right, sp.X);

                top = Math.Min(top, sp.Y);
                bottom = Math.Max(bottom, sp.Y);
            }

            System.Drawing.RectangleF rect = new System.Drawing.RectangleF(left, top, right - left, bottom - top);
            // The box counts as visible if it overlaps the control or one of the two encloses the
            // other. For example, a cell wider than the screen, with all corners outside it, still
            // passes because its box contains the view.
            return 
                rect.IntersectsWith(viewRect) ||
                rect.Contains(viewRect) ||
                viewRect.IntersectsWith(rect) ||
                viewRect.Contains(rect);
         }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tileID"></param>
        /// <param name="list"></param>
        /// <param name="limit"></param>
        private void SearchTileH(string tileID, ArrayList list, int limit)
        {
            // Two cursors walk outward from the given cell, one to the left and one to the right.
            string tileID0 = tileID;
            string tileID1 = tileID;
            // Each step moves one tile further left and one further right. The loop ends when
            // both sides have gone off screen or the list reaches the limit.
            while ((tileID0 != null || tileID1 != null) && list.Count < limit)
            {
                // Each side stops at its first off-screen cell, which is not added. The count is
                // checked only at the top of each step, so one step can take the list from 99 to
                // 101 when the limit is 100.
                double[] v;
                // [1] 左
                if (tileID0 != null)
                {
                    tileID0 = EarthGrid.GetAroundID(tileID0, EarthGrid.GridPositions.Left);
                    v = EarthGrid.GetGridBounds(tileID0);
                    if (HitTestBounds(v))
                        list.Add(tileID0);
                    else
                        tileID0 = null;
                }
                // [2] 右
                if (tileID1 != null)
                {
                    tileID1 = EarthGrid.GetAroundID(tileID1, EarthGrid.GridPositions.Right);
                    v = EarthGrid.GetGridBounds(tileID1);
                    if (HitTestBounds(v))
                        list.Add(tileID1);
                    else
                        tileID1 = null;
                }
            }
        }

        #region グリッド描画
        /// <summary>
        /// グリッドを描画するテスト
        /// </summary>
        private void DrawGridLines()
        {
            // Reused for every line, and copied into a new buffer each time.
            VertexPositionColor[] verts = new VertexPositionColor[2];

            // カレント位置を中心として全球グリッドを描画する
            int _dispBaseLat = (int)(m_cameraTargetLat * 60);
            // Target degrees times 60, truncated to whole arc-minutes; for example, 35.51° becomes
            // 2130.
            int _dispBaseLot = (int)(m_cameraTargetLon * 60);

            // Lines are drawn 1000 units above the surface.
            const double height = 1000;
            // Draws 120 parallels, one per minute from base - 60 to base + 59, each spanning one
            // degree either side of the base longitude.
            for (int i = _dispBaseLat - 60; i < _dispBaseLat + 60; i++)
            {
                double lon0 = (_dispBaseLot - 60) / 60.0;
                double lon1 = (_dispBaseLot + 60) / 60.0;
                Vector3 p0 = VirtualEarth.LatLonToWorld(lon0, i / 60.0, height);
                Vector3 p1 = VirtualEarth.LatLonToWorld(lon1, i / 60.0, height);
                
                verts[0] = new VertexPositionColor(p0, Color.White);
                verts[1] = new VertexPositionColor(p1, Color.White);

                // Each line gets its own buffer, which is disposed after drawing even when the
                // draw throws.
                VertexBuffer buffer = new VertexBuffer(this.GraphicsDevice, typeof(VertexPositionColor), verts.Length, BufferUsage.None);
                buffer.SetData(verts);
                this.GraphicsDevice.SetVertexBuffer(buffer);
                try
                {
                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        this.GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, 1);
                    }
                }
                catch (Exception ex)
                {
                    string a = ex.ToString();
                }
                buffer.Dispose();
            }

            // Draws 120 meridians over the same one-degree window in latitude.
            for (int i = _dispBaseLot - 60; i < _dispBaseLot + 60; i++)
            {
                double lat0 = (_dispBaseLat - 60) / 60.0;
                double lat1 = (_dispBaseLat + 60) / 60.0;
                Vector3 p0 = VirtualEarth.LatLonToWorld(i / 60.0, lat0, height);
                Vector3 p1 = VirtualEarth.LatLonToWorld(i / 60.0, lat1, height);
                
                verts[0] = new VertexPositionColor(p0, Color.White);
                verts[1] = new VertexPositionColor(p1, Color.White);

                VertexBuffer buffer = new VertexBuffer(this.GraphicsDevice, typeof(VertexPositionColor), verts.Length, BufferUsage.None);
                buffer.SetData(verts);
                this.GraphicsDevice.SetVertexBuffer(buffer);
                try
                {
                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        this.GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, 1);
                    }
                }
                catch (Exception ex)
                {
                    string a = ex.ToString();
                }
                buffer.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// 文字列を描画するテスト
        /// </summary>
        /// <param name="mess"></param>
        public void DrawText(string mess)
        {
            // スプライトを使用して文字を描画
            this.spriteBatch.Begin();
            // The text starts at pixel (23, 23) in white.
            this.spriteBatch.DrawString(this.font, mess, new Vector2(23, 23), Color.White);
            this.spriteBatch.End();

            // 文字を正常に描画するために、下記の設定を行う必要がある
            this.GraphicsDevice.BlendState = BlendState.Opaque;
            this.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            this.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
            this.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            if (GraphicsDevice.Textures[0] != null)
                GraphicsDevice.Textures[0] = null;
        }

        #endregion

        #region 操作（マウスイベント）

        /// <summary>
        /// コントロール上でマウスボタンが押下されたときに発生
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only the left button starts a press; other buttons pass straight to the base class.
            if (e.Button == MouseButtons.Left)
            {
                this.m_isMouseDown = true;
                this.m_isMouseDrag = false;
                this.m_isMouseRolling = false;
                // The press and move positions start equal, so the first drag delta is measured
                // from the press.
                this.m_mouseDownPos = this.m_mouseMovePos = e.Location;
                this.m_worldDownPos = this.ScreenToWorld(e.X, e.Y);
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// マウスが上がったとき
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // A press that never passed the 5 px threshold counts as a click. A press on a
                // roll skin that turned into rolling also leaves m_isMouseDrag false, so its
                // release is dispatched to skins too.
                if (m_isMouseDrag == false)
                {
                    // スキン解釈
                    foreach (SkinItem3D item in m_skinItems)
                    {
                        // Skins receive OnMouseDown on button release, and every skin whose bounds
                        // contain the pointer gets it.
                        if (item.Bounds.Contains(e.X, e.Y))
                            item.OnMouseDown(e);
                    }
                }
                // All gesture flags reset together, which stops timer rolling.
                this.m_isMouseDown = this.m_isMouseDrag = this.m_isMouseRolling = false;
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// マウスが動いた時
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.m_isMouseDown == true && e.Button == MouseButtons.Left)
            {
                // ドラッグ中かどうかチェック
                if (this.m_isMouseDrag == true)
                {
                    // The change since the last move event, in pixels.
                    double x = e.Location.X - this.m_mouseMovePos.X;
                    double y = e.Location.Y - this.m_mouseMovePos.Y;

                    Vector3 cam = this.CameraAngle;

                    // Measures how many screen pixels a 0.02° east-west span at the target covers,
                    // so drag speed matches the current zoom.
                    Vector3 p1 = LatLonToWorld(m_cameraTargetLon - 0.01, m_cameraTargetLat, 0);
                    Vector3 p2 = LatLonToWorld(m_cameraTargetLon + 0.01, m_cameraTargetLat, 0);
                    System.Drawing.Point worldp1 = this.WorldToScreen(p1);
                    System.Drawing.Point worldp2 = this.WorldToScreen(p2);

                    double value0 = LanvinexMath.Distance(worldp1.X, worldp1.Y, worldp2.X, worldp2.Y);

                    // The same measurement north-south; the larger of the two is used below.
                    p1 = LatLonToWorld(m_cameraTargetLon, m_cameraTargetLat - 0.01, 0);
                    p2 = LatLonToWorld(m_cameraTargetLon, m_cameraTargetLat + 0.01, 0);
                    worldp1 = this.WorldToScreen(p1);
                    worldp2 = this.WorldToScreen(p2);

                    double value1 = LanvinexMath.Distance(worldp1.X, worldp1.Y, worldp2.X, worldp2.Y);

                    double dmax = Math.Max(value0, value1);
                    // Degrees per pixel. For example, dmax = 40 px gives 0.02 / 40 = 0.0005°. A
                    // zero length falls back to 0.0005.
                    double interval = dmax != 0 ? Math.Abs(0.02 / dmax) : 0.0005;
                    double t0 = Math.Sin(Math.PI * cam.X / 180.0);
                    double t1 = Math.Cos(Math.PI * cam.X / 180.0);

                    // Rotates the pixel delta by yaw. At yaw 0, t0 = 0 and t1 = 1, so x = 20 and y
                    // = 0 give a longitude change of -0.01° and no latitude change.
                    double y0 = -interval * (x * t0 - y * t1);
                    double x0 = -interval * (y * t0 + x * t1);
                    MoveCameraTarget(x0, y0);
                    this.Render();
                }
                else
                {
                    // The 5 px threshold applies per axis, measured from the press position.
                    int dx = Math.Abs(this.m_mouseDownPos.X - e.X);
                    int dy = Math.Abs(this.m_mouseDownPos.Y - e.Y);
                    if (dx > 5 || dy > 5)
                    {
                        // A press that began on either roll skin switches to timer-driven rolling
                        // instead of panning; from then on, pointer moves only update
                        // m_mouseMovePos.
                        if (m_VRollSkin.Bounds.Contains(m_mouseDownPos.X, m_mouseDownPos.Y) ||
                            m_HRollSkin.Bounds.Contains(m_mouseDownPos.X, m_mouseDownPos.Y))
                        {
                            this.m_isMouseDrag = false;
                            this.m_isMouseRolling = true;
                        }
                        else
                        {
                            this.m_isMouseDrag = true;
                            this.m_isMouseRolling = false;
                        }
                    }
                }
                // Updated on every move with the button down, including before the threshold is
                // passed.
                this.m_mouseMovePos = e.Location;
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// ポインタがコントロール内に入ったときに発生
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Takes focus on hover so wheel events reach this control.
            base.Focus();
        }

        /// <summary>
        /// ホイールが動いたときに発生
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            // 処理過多の防止のためスキップ処理を入れる
            m_mouseWheelEventSkip += e.Delta > 0 ? 1 : -1;
            // Two notches in the same direction are needed for one zoom: +1, +1 reaches 2 and
            // zooms in, while +1, -1 returns to 0 and does nothing.
            if (Math.Abs(m_mouseWheelEventSkip) < 2) return;
            m_mouseWheelEventSkip = 0;

            ZoomView(e.Delta > 0);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="isZoom"></param>
        public void ZoomView(bool isZoom)
        {
            Vector3 camAngle = this.CameraAngle;
            // Zooming changes reach by 20 % of its current value: 10000 becomes 8000 on zoom in or
            // 12000 on zoom out. In then out gives 9600, not 10000, and the setter clamps the
            // result.
            double sineTargetZoom = camAngle.Z;
            double valueZoom = isZoom ? camAngle.Z * -0.2 : camAngle.Z * 0.2;
            camAngle.Z = (float)(sineTargetZoom + valueZoom);
            this.CameraAngle = camAngle;
            this.Render();
        }

        private void DoRollEffect(bool isLeft)
        {
            // Five steps of 2° each, 10° in total. isLeft lowers yaw; otherwise yaw rises.
            double move = isLeft ? 10 : -10;
            double span = 5;    // 割合
            for (int i = 0; i < span; i++)
            {
                Vector3 cam = this.CameraAngle;
                cam.X -= (float)(move / span);
                this.CameraAngle = cam;
                // Each Render only invalidates, so the five steps are painted when the control
                // next repaints.
                this.Render();
            }
        }

        private void DoPitchEffect(bool isUp)
        {
            // Five steps of 2° each, raising pitch by 10° when isUp. The setter applies only its
            // ±180 wrap here, not the [0, 89] clamp used by OnTimerTick.
            double move = isUp ? 10 : -10;
            double span = 5;    // 割合
            for (int i = 0; i < span; i++)
            {
                Vector3 cam = this.CameraAngle;
                cam.Y += (float)(move / span);
                this.CameraAngle = cam;
                this.Render();
            }

        }

        #endregion

    }
}
