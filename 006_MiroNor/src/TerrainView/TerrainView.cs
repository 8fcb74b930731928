/*
 * Renders an XNA 3D terrain view inside a Windows Forms control, centred on a target longitude and
 * latitude that the camera orbits. Each Draw clears the frame and rebuilds the view and projection
 * in the shared BasicEffect (SettingCamera). It then draws axis lines, picks and renders the
 * terrain tiles near the target (DrawGround), draws a textured "Target" billboard, and draws the
 * overlay skins with a SpriteBatch before resetting device states. A mouse drag pans the target,
 * or changes the orbit angles when the press starts in the bottom fifth of the control; the wheel
 * changes the orbit reach, and each change only invalidates the control so the next paint redraws.
 * A 100 ms timer repaints when tile preparation reports finished tiles. Initialize must run before
 * drawing or any screen/world conversion, since it creates the effect, sprite batch and skins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AlnoRex.DataConvert.Grid;
using AlnoRex.MapView3D;
using AlnoRex;
using AlnoRex.DataConvert;
using AlnoRex.DataConvert.DEM;
using Color = Microsoft.Xna.Framework.Color;
using Point = System.Drawing.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace MiroNor.TerrainView
{
    /// <summary>
    /// Orbit-camera terrain view: m_cameraAngle holds two angles in degrees (X, Y) and a reach (Z),
    /// and SettingCamera turns them, together with the target position, into the camera position
    /// and view matrix.
    /// </summary>
    public class TerrainView : AlnoRex.MapView3D.GraphicsDeviceControl
    {
        /// <summary>
        /// Limits the CameraAngle setter applies to the reach (Z), so ZoomView's 20% steps stop
        /// changing the reach once it reaches 10 or 100000.
        /// </summary>
        private const double m_cameraReachMin = 10;
        private const double m_cameraReachMax = 100000;

        // Declare Things...
        private ContentManager Content;
        /// <summary>
        /// Shared effect for axis lines, the target billboard and the screen/world conversions.
        /// SettingCamera rewrites its View and Projection every frame and leaves World at Identity,
        /// and RenderTerrain copies those matrices into its own effect. It stays null until
        /// Initialize runs.
        /// </summary>
        private BasicEffect m_effect = null;
        private SpriteBatch spriteBatch = null;
        private SpriteFont font = null;
        /// <summary>
        /// Polling timer created in Initialize; see OnTimerTick.
        /// </summary>
        private System.Windows.Forms.Timer timer = null;
        private Effect m_contour = null;

        /// <summary>
        /// Overlay items, drawn in list order with one SpriteBatch after the 3D scene and
        /// hit-tested on mouse release.
        /// </summary>
        private List<SkinItem3D> m_skinItems = new List<SkinItem3D>();
        
        /// <summary>
        /// Registers this instance as ActiveView and copies the position-box and zoom-button
        /// visibility from the active MapView, if there is one.
        /// </summary>
        public TerrainView()
        {
            ActiveView = this;
            // Field initializers have already run, so these assignments replace them. m_cameraPos
            // is recomputed by SettingCamera each frame, while the angle starts with Y at 45
            // degrees and a reach of 100, inside the 10 to 100000 range.
            m_cameraPos = new Vector3(100, 100, 100);
            m_cameraAngle = new Vector3(0, 45, 100);

            AlnoRex.MapView mapView = AlnoRex.MapView.ActiveMapView;
            if (mapView != null)
            {
                this.ShowPositionBox = mapView.ShowPositionBox;
                this.ShowZoomButton = mapView.ShowZoomButton;
            }
        }

        // This method is called when the control becomes visible.
        protected override void Initialize()
        {
            // Assets are loaded relative to the LanvinexContent folder.
            Content = new ContentManager(Services, "LanvinexContent");

            // Vertex colours are on for the coloured axis lines; DrawBall turns this flag off and
            // DrawLine turns it on, and each leaves its own setting in place.
            m_effect = new BasicEffect(GraphicsDevice);
            m_effect.VertexColorEnabled = true;

            spriteBatch = new SpriteBatch(GraphicsDevice);
            // The sprite font is read only by DrawText.
            font = Content.Load<SpriteFont>("hudFont");

            // A failed load of the contour effect is caught, leaving m_contour null and the view
            // running without it.
            try
            {
                m_contour = Content.Load<Effect>("Effects/ContourLine");
            }
            catch (Exception ex)
            {
                string messStr = ex.ToString();
            }

            // スキンの設定
            m_skinItems.Add(new PositionBoxSkin3D());
            m_skinItems.Add(new InformationBox3D());
            m_skinItems.Add(new BearingMarkSkin3D());
            m_skinItems.Add(new ZoomUpButtonSkin3D());
            m_skinItems.Add(new ZoomOutButtonSkin3D());
            m_skinItems.Add(new G3DButtonSkin());
            // Called once all six skins are in the list, so each skin runs its resize handling
            // with the full set present.
            foreach (SkinItem3D skin in m_skinItems) skin.OnViewResize();

            // allow the game to run logic such as updating the world,
            // checking for collisions, gathering input, and playing audio.
            System.Windows.Forms.Application.Idle += new EventHandler(OnIdle);

            // A Windows Forms timer ticks on the UI thread, so OnTimerTick can call Invalidate
            // directly; the 100 ms interval bounds how late a repaint for finished tiles can come.
            timer = new System.Windows.Forms.Timer();
            timer.Tick += new EventHandler(OnTimerTick);
            timer.Interval = 100;
            timer.Start();
        }

        // この処理はHost側のPaintに対応するためのもの
        //   地形データの作成が終わって、描画の必要が生じたが、誰もデキなかった事への対処
        void OnTimerTick(object sender, EventArgs e)
        {
            // Any nonzero count means at least one tile finished since the last check. Resetting
            // it to zero before Invalidate gives one repaint per batch, however many tiles
            // finished in the interval.
            if (TerrainTile.PreparedTileCount > 0)
            {
                TerrainTile.PreparedTileCount = 0;
                this.Invalidate();
            }
        }

        void OnIdle(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Content is unloaded only on explicit disposal. The rest of the cleanup (ActiveView,
        /// timer, sprite batch, content manager, tiles) runs after base.Dispose on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Content != null) Content.Unload();
            }
            base.Dispose(disposing);

            ActiveView = null;
            if(timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
            
            if(spriteBatch != null)
            {
                spriteBatch.Dispose();
                spriteBatch = null;
            }
            if (font != null) font = null;
            if (Content != null)
            {
                Content.Dispose();
                Content = null;
            }

            // Each tile is disposed before the list is emptied, the same as ClearGrounds does; the
            // count check only skips the loop when there is nothing to release.
            if (m_tiles.Count > 0)
            {
                foreach (TerrainTile tile in m_tiles) tile.Dispose();
                m_tiles.Clear();
            }
        }

        /// <summary>
        /// The getter reports only the zoom-in skin, while the setter applies the value to both
        /// zoom skins so they show and hide together.
        /// </summary>
        public bool ShowZoomButton
        {
            get { return this.GetSkinVisible(typeof(ZoomUpButtonSkin3D)); }
            set { this.SetSkinVisible(typeof(ZoomUpButtonSkin3D), value); this.SetSkinVisible(typeof(ZoomOutButtonSkin3D), value); }
        }
        /// <summary>
        /// Like ShowZoomButton, this returns false and ignores writes while the matching skin is
        /// not in the list.
        /// </summary>
        public bool ShowPositionBox
        {
            get { return this.GetSkinVisible(typeof(PositionBoxSkin3D)); }
            set { this.SetSkinVisible(typeof(PositionBoxSkin3D), value); }
        }

        public List<SkinItem3D> Skins { get { return this.m_skinItems; } }
        /// <summary>
        /// Returns the first skin whose runtime type equals skinType exactly. A subclass of
        /// skinType does not match, and null is returned when nothing does.
        /// </summary>
        public SkinItem3D FindSkin(Type skinType)
        {
            foreach (SkinItem3D skin in m_skinItems)
            {
                if (skin.GetType() == skinType) return skin;
            }
            return null;
        }
        private bool GetSkinVisible(Type skinType)
        {
            SkinItem3D skin = this.FindSkin(skinType);
            return (skin == null ? false : skin.Visible);
        }
        private void SetSkinVisible(Type skinType, bool visible)
        {
            SkinItem3D skin = this.FindSkin(skinType);
            if(skin != null) skin.Visible = visible;
        }

        /// <summary>
        /// Maps a pixel to a point on a unit sphere centred on the control, a trackball-style
        /// mapping. Example, 200 by 100 control, pixel (150, 50): vx = -(150-100)/100 = -0.5 and vy
        /// = 0, so vxvy = 0.25 and vz = sqrt(0.75) ≈ 0.866. Pixels outside the inscribed ellipse
        /// are pulled onto its rim with vz = 0.
        /// </summary>
        public Vector3 ScreenToVector(int x, int y)
        {
            float width = 1f;
            // x is negated, so pixels right of centre give negative vx; Width / 2 is integer
            // division before the float divide.
            float vx = -(x - this.Width / 2) / (width * this.Width / 2.0f);
            float vy = (y - this.Height / 2) / (width * this.Height / 2.0f);
            float vz = 0.0f;
            float vxvy = vx * vx + vy * vy;

            if (vxvy > 1.0f)
            {
                float norm = 1.0f / (float)Math.Sqrt(vxvy);
                vx *= norm;
                vy *= norm;
            }
            else vz = (float)Math.Sqrt(1.0f - vxvy);

            // The sphere height vz goes into the Y component, so the result treats Y as the up
            // axis.
            return new Vector3(vx, vz, vy); // MyNOTICE:vyはもとと＋－が逆。
        }

        // スクリーン座標を仮想地球の座標に変換
        //   平面 Y=0 に対し、スクリーンの画素から引いた法線がぶつかるところを得る。
        //   値が取れなかった時は00を返す。
        //   引数は仮想地球上の座標用。
        public Vector3 ScreenToWorld(int x, int y)
        {
            // 正規化デバイス座標からワールド座標に変換
            GraphicsDevice device = this.GraphicsDevice;
            // Uses the matrices SettingCamera left in m_effect, so results match the most recently
            // drawn frame.
            Matrix proj = m_effect.Projection;
            Matrix view = m_effect.View;
            // The viewport is built from the control's own size rather than taken from
            // GraphicsDevice.Viewport. With depth 0 to 1, the two unprojected points lie on the
            // near and far clip planes.
            Viewport viewport = new Viewport();
            viewport.Width = this.Width;
            viewport.Height = this.Height;
            viewport.X = viewport.Y = 0;
            viewport.MaxDepth = 1f;
            viewport.MinDepth = 0f;
            Matrix world = Matrix.Identity;
            // p1 lies on the near plane and p2 on the far plane under the same pixel; together
            // they give that pixel's eye ray.
            Vector3 p1 = viewport.Unproject(new Vector3(x, y, viewport.MinDepth), proj, view, world);
            Vector3 p2 = viewport.Unproject(new Vector3(x, y, viewport.MaxDepth), proj, view, world);

            // 地面がY=0でXZ平面にあると仮定して、目線p1:p2と地面の交点を算出
            Plane a = new Plane(new Vector3(0, 1, 0), 0);
            Plane b = new Plane(new Vector3(0, 0, 1), 0);
            // Normalizing d makes the value returned by Intersects a world distance along the ray,
            // so p1 + v * d is the hit point itself. Intersects gives null when the ray runs
            // parallel to the plane or the plane lies behind p1, and then Vector3.Zero is
            // returned.
            Vector3 d = Vector3.Normalize(p2 - p1);
            Ray r = new Ray(p1, d);
            float? v = r.Intersects(a);
            if (v != null)
            {
                float? vx = v * d.X;
                float? vy = v * d.Y;
                float? vz = v * d.Z;
                return new Vector3(
                    (float)(p1.X + vx),
                    (float)(p1.Y + vy),
                    (float)(p1.Z + vz));
            }
            return Vector3.Zero;
        }
        public Point WorldToScreen(Vector3 pos)
        {
            // Projects with the device viewport and m_effect.World, which is Identity after
            // SettingCamera, so pos must already be in world coordinates. Adding 0.5 and casting
            // rounds positive values to the nearest pixel but truncates toward zero, so -1.3
            // becomes 0.
            Vector3 v = this.GraphicsDevice.Viewport.Project(pos, m_effect.Projection, m_effect.View, m_effect.World);
            return new Point((int)(v.X + 0.5), (int)(v.Y + 0.5));
        }

        public void ScreenToLatLon(int x, int y, ref double lonDeg, ref double latDeg)
        {
            // The height from the conversion is discarded. When the pixel's ray misses the ground,
            // ScreenToWorld's Vector3.Zero is converted instead, and lonDeg and latDeg are still
            // overwritten.
            double height = 0;
            Vector3 v1 = ScreenToWorld(x, y);
            WorldToLatLon(v1, ref lonDeg, ref latDeg, ref height);
        }
        public Vector3 LatLonToWorld(double lonDeg, double latDeg, double height)
        {
            return VirtualEarth.LatLonToWorld(lonDeg, latDeg, height);
        }
        public void WorldToLatLon(Vector3 pos, ref double lonDeg, ref double latDeg, ref double height)
        {
            VirtualEarth.WorldToLatLon(pos, ref lonDeg, ref latDeg, ref height);
        }

        // カメラ位置を描画中心とするか、注目点を描画中心とするかにより変わる部分をここで集中して処理するようにした。
        public Vector3 CameraPosition { get { return m_cameraPos; } }
        public Vector3 CameraTarget
        {
            // Recomputed from the stored degrees and height on every read, so it follows the
            // height SettingCamera assigns each frame.
            get { return VirtualEarth.LatLonToWorld(m_cameraTargetLon, m_cameraTargetLat, m_cameraTargetHeight); }
        }

        /// <summary>
        /// Target position in degrees. The height is overwritten from DemBase.GetHeight by
        /// SettingCamera on every frame, so a height passed to SetCameraTarget lasts only until the
        /// next Draw.
        /// </summary>
        private double m_cameraTargetLat = 0, m_cameraTargetLon = 0, m_cameraTargetHeight = 0;
        // setter(camera position by cursor)
        public void SetCameraTarget(double lonDeg, double latDeg, double height)
        {
            m_cameraTargetLon = lonDeg;
            m_cameraTargetLat = latDeg;
            m_cameraTargetHeight = height;
        }
        /// <summary>
        /// Adds degree offsets with no wrapping or clamping; the sums go to VirtualEarth as they
        /// are.
        /// </summary>
        public void MoveCameraTarget(double lonDeg, double latDeg)
        {
            m_cameraTargetLon += lonDeg;
            m_cameraTargetLat += latDeg;
        }
        public double GetCameraTargetLon() { return m_cameraTargetLon; }
        public double GetCameraTargetLat() { return m_cameraTargetLat; }

        /// <summary>
        /// X is clamped to the range -80 to 0, so -100 is stored as -80 and 5 as 0. Y and Z are
        /// stored unchanged.
        /// </summary>
        public Vector3 CameraPYR { get { return m_cameraPYR; } set { float x = value.X; if (x > 0) x = 0; else if (x < -80) x = -80; this.m_cameraPYR.X = x; float y = value.Y; this.m_cameraPYR.Y = y; float z = value.Z; this.m_cameraPYR.Z = z; } }
        /// <summary>
        /// X and Y are wrapped by a single 360-degree step, so 190 becomes -170 but 560 only
        /// becomes 200. A NaN X leaves all three components unchanged, while a NaN Y returns after
        /// X has already been stored. Z is clamped to the reach limits, so 5 becomes 10.
        /// </summary>
        public Vector3 CameraAngle
        {
            set
            {
                float x = value.X;
                if (float.IsNaN(x)) return;
                if (x > 180) x -= 360; else if (x < -180) x += 360;
                this.m_cameraAngle.X = x;
                float y = value.Y;
                if (float.IsNaN(y)) return;
                if (y > 180) y -= 360; else if (y < -180) y += 360;
                this.m_cameraAngle.Y = y;
                float z = value.Z;
                if (z < m_cameraReachMin) z = (float)m_cameraReachMin; else if (z > m_cameraReachMax) z = (float)m_cameraReachMax;
                this.m_cameraAngle.Z = z;
            }
            get { return m_cameraAngle; }
        }

        /// <summary>
        /// Camera-to-world matrix, the inverse of the view. DrawBall copies it and replaces only
        /// the translation, so its quad keeps the camera's orientation and faces the viewer.
        /// </summary>
        private Matrix m_billboard = Matrix.Identity;
        /// <summary>
        /// Ground area seen by the camera, recomputed at the end of every SettingCamera call.
        /// </summary>
        private Vector3[] m_viewBounds = null; // 0:LeftTop, 1:LeftBottom, 2:RightBottom, 3:RightTop

        /// <summary>
        /// m_cameraPos and m_cameraAngle get new values in the constructor; m_cameraPYR stays zero
        /// until CameraPYR is set.
        /// </summary>
        private Vector3 m_cameraPos = new Vector3(), m_cameraPYR = new Vector3(), m_cameraAngle = new Vector3();

        // Set up the view parameters for the world.
        private void SettingCamera()
        {
            // Runs at the start of every Draw, because each later step reads the View and
            // Projection written here. Debug.Assert is compiled only into debug builds, so the
            // VirtualEarth self check runs only there.
            Debug.Assert(VirtualEarth.SelfCheck());

            // Starts at zero and is filled in by CalcCameraPosition through its ref parameter,
            // together with m_cameraPos.
            Vector3 upDirection = new Vector3(0, 0, 0);

            // 注目座標の更新
            this.m_cameraTargetHeight = DemBase.GetHeight(m_cameraTargetLon * 3600, m_cameraTargetLat * 3600, DemBase.CalcHeightModes.Simple);
            // もう少し高さをかさ増しして、マップが見えないところに行かないようにする
            this.m_cameraTargetHeight += 2;

            // The elevation lookup above takes degrees times 3600, the same grid units DrawGround
            // uses. The camera position is derived from the raised target plus the two orbit
            // angles and the reach.
            VirtualEarth.CalcCameraPosition(m_cameraTargetLon, m_cameraTargetLat, m_cameraTargetHeight,
                m_cameraAngle.X, m_cameraAngle.Y, m_cameraAngle.Z, ref m_cameraPos, ref upDirection);

            // Same point CameraTarget returns, now including the height just looked up.
            Vector3 target = VirtualEarth.LatLonToWorld(m_cameraTargetLon, m_cameraTargetLat, m_cameraTargetHeight);

            //  オイラー角でカメラを制御した場合、問題発生
            //  let lat=0 lon=0 alt=0 yaw=0 pitch=-90 range=10集の時、upDirectionとカメラの注視点が重なった
            Matrix matrix = Matrix.CreateRotationX(m_cameraPYR.X) * Matrix.CreateRotationY(m_cameraPYR.Y)
                * Matrix.CreateRotationZ(m_cameraPYR.Z) * Matrix.CreateTranslation(m_cameraPos);
            m_effect.World = matrix;

            // LookAtは地球の中心が値(0,0,0)になっている場合のみ
            m_effect.World = Matrix.Identity;

            // ビュー行列をカメラの状態、視点、どっち向きが上か、の情報から作る
            // ---> upDirectionとカメラの注視点が重なると、LookAtが真っ黒になる
            m_effect.View = Matrix.CreateLookAt(m_cameraPos, target, upDirection);

            // A 20-degree vertical field of view. The aspect ratio comes from the control size, so
            // a wider control shows more horizontally, e.g. 800 by 400 gives aspect 2.
            float fovAngle = 20;
            float aspectRatio = (float)this.Width / (float)this.Height;
            float near = 0.0001f;// 近距離の細長い物を写したい時に困るので0.0001にする
            float far = 100000; // = 100km

            //射影行列を視野角、アスペクト比、クリップ距離の情報から作成
            m_effect.Projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(fovAngle), aspectRatio, near, far);

            // ビュー行列の逆行列を作っておく(ビルボードの描画に使用)。
            Matrix invView = Matrix.Invert(m_effect.View);
            m_billboard = invView;

            // ビューポートを計算
            m_viewBounds = VirtualEarth.CalcCameraViewAreaOnEarth(this.GraphicsDevice, m_effect, this.CameraTarget, this.CameraPosition);
        }

        public void DrawAxis(bool is3DMode)
        {
            // 輪郭線を引くときとの不整合回避策
            bool lightFlag = m_effect.LightingEnabled;

            // Axis length is 10 world units. Six vertices form three segments from the origin: red
            // along X, green along Y and blue along Z.
            float axisLength = 10;
            const int axisVertexNum = 6;// 2 * 3axis

            VertexBuffer vertexBuffer = new VertexBuffer(GraphicsDevice, typeof(VertexPositionColor), axisVertexNum, BufferUsage.None);
            VertexPositionColor[] vertexData = new VertexPositionColor[axisVertexNum];
            vertexData[0] = new VertexPositionColor(new Vector3(0, 0, 0), Color.Red);
            vertexData[1] = new VertexPositionColor(new Vector3(axisLength, 0, 0), Color.Red);
            vertexData[2] = new VertexPositionColor(new Vector3(0, 0, 0), Color.Green);
            vertexData[3] = new VertexPositionColor(new Vector3(0, axisLength, 0), Color.Green);
            vertexData[4] = new VertexPositionColor(new Vector3(0, 0, 0), Color.Blue);
            vertexData[5] = new VertexPositionColor(new Vector3(0, 0, axisLength), Color.Blue);

            vertexBuffer.SetData<VertexPositionColor>(vertexData);
            GraphicsDevice.SetVertexBuffer(vertexBuffer);
            try
            {
                foreach (EffectPass pass in m_effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    // A LineList of 3 primitives draws all three axes; the other case draws 2,
                    // which uses only the first four vertices and so leaves out the blue Z axis.
                    if (is3DMode) GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, 3);
                    else GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, 2);
                }
                vertexBuffer.Dispose();
            }
            catch (Exception ex)
            {
                string messStr = ex.ToString();
            }
            m_effect.LightingEnabled = lightFlag;
        }

        /// <summary>
        /// Only marks the control for repainting, and drawing happens on the next paint. Several
        /// calls before that paint, as in DoRollEffect, therefore give a single redraw with the
        /// final camera state.
        /// </summary>
        private void Render()
        {
            this.Invalidate();
        }

        /// <summary>
        /// Frame order matters: SettingCamera comes first so every later pass uses this frame's
        /// matrices, then axes, terrain and the target billboard, and the 2D skins come last so
        /// they sit on top. Exceptions are caught inside, so a throwing step ends the rest of the
        /// frame without reaching the caller.
        /// </summary>
        protected override void Draw()
        {
            if (!this.Visible) { return; } // 非表示なら何もしない

            try
            {
                // ■クリアカラー：図面の色を決めるのである
                GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Lavender);

                // Set up the view parameters for the world.
                SettingCamera();

                // 座標軸表示
                DrawAxis(true);

                // 地面を描く
                DrawGround();

                //目標（デフォルトはブラスト中心地）を描く
                DrawBall();

                // 各種オーバーレイ描く
                spriteBatch.Begin();
                foreach (SkinItem3D skin in m_skinItems) skin.DrawSkin(this.spriteBatch);
                spriteBatch.End();

                // Set up the view parameters for the world.
                GraphicsDevice.BlendState = BlendState.Opaque;
                // SpriteBatch.Begin replaces the blend, depth, rasterizer and sampler states.
                // Together with the opaque blend state above, these lines put back the 3D defaults
                // for the next frame and unbind the sprite texture from slot 0.
                GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
                GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                if (GraphicsDevice.Textures[0] != null) GraphicsDevice.Textures[0] = null;
            }
            catch (Exception ex)
            {
                string messStr = ex.ToString();
            }
        }

        /// <summary>
        /// Stores the mode and requests a repaint; SetLighting applies it the next time
        /// RenderTerrain runs. Any value other than 1, 2 or 3, including 0, falls through to the
        /// default colours and a light point 1 degree west of the target, with lighting still
        /// enabled.
        /// </summary>
        public void SetLight(int mode)
        {
            LightMode = mode;
            Render();
        }

        // 見下ろす時　：　太陽標高６５度 --->　２０３２－６０rmtビューだと８５度ぐらいかな
        // 水平時　　　：　太陽標高左１５度
        private int LightMode = 3; // 0：なし　１：標高６５度　２：標高１５度　３：標高３５度
        /// <summary>
        /// Configures a tile effect with one directional light. The three modes set identical
        /// diffuse and specular colours, so they differ only in where the light point is placed.
        /// </summary>
        private void SetLighting(BasicEffect effect)
        {
            Vector3 lDiffuse = new Vector3(1.0f, 1.0f, 1.0f);
            Vector3 lSpecular = new Vector3(0.1f, 0.1f, 0.1f);

            if (LightMode == 1)
            {   // 真下の白さ加減
                lDiffuse = new Vector3(0.96f, 0.96f, 1.0f);// 図面がその色に染まる比率
                lSpecular = new Vector3(0.1f, 0.1f, 0.1f);// 反射光の卓越度
            }
            else if(LightMode == 2)
            {   // 真下の白さ加減
                lDiffuse = new Vector3(0.96f, 0.96f, 1.0f);// 図面がその色に染まる比率
                lSpecular = new Vector3(0.1f, 0.1f, 0.1f);// 反射光の卓越度
            }
            else if (LightMode == 3)
            {   // 真下の白さ加減
                lDiffuse = new Vector3(0.96f, 0.96f, 1.0f);// 図面がその色に染まる比率
                lSpecular = new Vector3(0.1f, 0.1f, 0.1f);// 反射光の卓越度
            }

            effect.LightingEnabled = true;// 中心原点の色ではなく明るさが変わる
            effect.DiffuseColor = lDiffuse;
            effect.SpecularColor = lSpecular;
            effect.SpecularPower = 1.0f;

            //真下ばかりでなく正面から射す光の強さ
            {
                // The second assignment wins, so the ambient term is 0.8 grey.
                effect.AmbientLightColor = new Vector3(0.6f, 0.6f, 0.6f);
                effect.AmbientLightColor = new Vector3(0.8f, 0.8f, 0.8f);
            }

            float lonDeg = (float)m_cameraTargetLon;
            float latDeg = (float)m_cameraTargetLat;
            // Default light point is 1 degree of longitude from the target at height 10000. Modes
            // 1 and 2 move it 20 degrees east or west, and mode 3 moves it 20 degrees south.
            Vector3 lPosDeg = VirtualEarth.LatLonToWorld(lonDeg - 1, latDeg, 10000);   // lonで+すると10時方向からx-になる感じ
            {
                if (LightMode == 1) lPosDeg = VirtualEarth.LatLonToWorld(lonDeg + 20, latDeg, 10000);   // lonで+すると10時方向からx-になる感じ
                else if (LightMode == 2) lPosDeg = VirtualEarth.LatLonToWorld(lonDeg - 20, latDeg, 10000);   // lonで+すると10時方向からx-になる感じ
                else if (LightMode == 3) lPosDeg = VirtualEarth.LatLonToWorld(lonDeg, latDeg - 20, 10000);   // lonで+すると0時方向から01-になる感じ
            }
            Vector3 lTarget = VirtualEarth.LatLonToWorld(lonDeg, latDeg, 0);
            // The direction is the normalized vector from the target's surface point toward the
            // light point. It depends only on the target and the mode, not on the camera angles.
            Vector3 lightDirection = lPosDeg - lTarget;
            lightDirection.Normalize();// 単位ベクトルへ

            // 太陽高度等を追加計算（応用）
            effect.DirectionalLight0.Enabled = true;
            effect.DirectionalLight0.DiffuseColor = lDiffuse;// 図面がその色に染まる比率
            effect.DirectionalLight0.Direction = lightDirection;// 真上方向にあるか
            effect.DirectionalLight0.SpecularColor = lSpecular;

            // 使わない 
            effect.DirectionalLight1.Enabled = false;
            effect.DirectionalLight2.Enabled = false;
        }

        private void DrawBall()
        {
            // Draws the target marker as a camera-facing textured square at the target. The
            // texture is painted with GDI+, encoded to PNG, uploaded, drawn and disposed on every
            // call, so nothing of it persists between frames.
            GraphicsDevice device = this.GraphicsDevice;
            BasicEffect effect = m_effect;

            // 背景を描画
            float alpha = 1f;
            System.Drawing.Color color = System.Drawing.Color.Red;
            
            System.Drawing.Color clr = System.Drawing.Color.FromArgb((int)(alpha * 255), color);
            // cr ends up as the circle radius in bitmap pixels: 128 / 6 ≈ 21.3. The circle is
            // therefore about 42.7 pixels across in the middle of the 128-pixel image.
            float cr = 0;
            using (Bitmap bmp = new Bitmap(128, 128, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
                {
                    RectangleF baseArea = new RectangleF(0, 0, (float)bmp.Width, (float)bmp.Height);

                    g.Clear(System.Drawing.Color.Transparent);

                    cr = bmp.Width / 6f;
                    RectangleF circleArea = new RectangleF(
                        bmp.Width / 2f - cr, bmp.Height / 2f - cr, 2 * cr, 2 * cr);
                    // The gradient runs from red, with alpha 255 from alpha = 1, to black at 135
                    // degrees across the circle's bounding box.
                    using (System.Drawing.Drawing2D.LinearGradientBrush br = new System.Drawing.Drawing2D.LinearGradientBrush(
                        circleArea, clr, System.Drawing.Color.Black, 135))
                    {
                        g.FillEllipse(br, circleArea);
                    }

                    // 枠線
                    bool drawCircleLine = false;
                    if(drawCircleLine)
                    {
                        System.Drawing.Color ccloc = System.Drawing.Color.Blue;
                        using (System.Drawing.Pen pen = new System.Drawing.Pen(ccloc, 8))
                        {
                            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                            g.DrawEllipse(pen, circleArea);
                        }
                    }

                    // 描画内容を明示する文字
                    {
                        string messStr = "Target";
                        if (messStr != "")
                        {
                            // Blue at half opacity: alpha 128 of 255.
                            System.Drawing.Color ccstr = System.Drawing.Color.FromArgb( (int)(1.0f*128), System.Drawing.Color.Blue);
                            using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(ccstr))
                            {
                                using (System.Drawing.StringFormat format = new System.Drawing.StringFormat())
                                {
                                    format.Alignment = System.Drawing.StringAlignment.Center;
                                    format.LineAlignment = System.Drawing.StringAlignment.Center;

                                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                                    // The label must fit in 90% of the bitmap width, 115.2 pixels.
                                    // The control font is used if it fits; otherwise a font of the
                                    // same family shrinks one point at a time until it fits. The
                                    // text is centred in the top quarter of the bitmap, above the
                                    // circle.
                                    if (g.MeasureString(messStr, this.Font).Width > bmp.Width * 0.9)
                                    {
                                        float drawSize = this.Font.Size - 1;
                                        System.Drawing.Font drawFont = new System.Drawing.Font(this.Font.FontFamily, drawSize);
                                        while (g.MeasureString(messStr, drawFont).Width > bmp.Width * 0.9)
                                        {
                                            drawFont.Dispose();
                                            drawSize -= 1;
                                            drawFont = new System.Drawing.Font(this.Font.FontFamily, drawSize);
                                        }
                                        g.DrawString(messStr, drawFont, brush, new RectangleF(0, 0, bmp.Width, bmp.Height / 4), format);
                                        drawFont.Dispose();
                                    }
                                    else
                                    {
                                        g.DrawString(messStr, this.Font, brush, new RectangleF(0, 0, bmp.Width, bmp.Height / 4), format);
                                    }
                                }
                            }
                        }
                    }

                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        // Saving to PNG and reading it back with Texture2D.FromStream turns the
                        // GDI+ bitmap, transparent background included, into a GPU texture. The
                        // stream is rewound first because Save leaves its position at the end.
                        bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        ms.Seek(0, System.IO.SeekOrigin.Begin);
                        effect.Texture = Texture2D.FromStream(device, ms);
                        effect.TextureEnabled = true;
                    }
                }
            }

            // リングを描画
            const int ringCount = 18;
            double colorRadian = Math.Abs(Math.Sin(LanvinexMath.ToRadian(ringCount * 10)));
            float rring = (float)(cr * (1 + colorRadian));

            double colorRadian2 = Math.Abs(Math.Cos(LanvinexMath.ToRadian(ringCount * 10)));
            int ci2 = (int)(255 * colorRadian2) / 5;

            // Lighting and vertex colours are turned off so the texture alone colours the quad.
            // Depth testing is off so terrain never hides the marker, and alpha blending keeps the
            // bitmap's transparent area see-through. These states stay set here; Draw resets them
            // after the skins.
            effect.LightingEnabled = false;
            effect.VertexColorEnabled = false;
            device.RasterizerState = RasterizerState.CullCounterClockwise;
            device.DepthStencilState = DepthStencilState.None;
            device.BlendState = BlendState.AlphaBlend;
            effect.Alpha = alpha;

            // ビルボードを生成 　：　カメラ常時正面を利用してるらしい
            Vector3 center = VirtualEarth.LatLonToWorld(this.m_cameraTargetLon, this.m_cameraTargetLat, this.m_cameraTargetHeight);
            Vector3 p2 = VirtualEarth.LatLonToWorld(this.m_cameraTargetLon, this.m_cameraTargetLat, this.m_cameraTargetHeight + 2);
            float d = Vector3.Distance(center, p2);
            Matrix billBoard = m_billboard;
            // Copying m_billboard keeps the camera's rotation; putting center in its translation
            // places the quad at the target, with its XY plane parallel to the screen.
            billBoard.Translation = center;
            Matrix backWorld = effect.World;
            effect.World = billBoard;

            // quadの生成 Triangle Strip
            VertexBuffer vertexBuffer = new VertexBuffer(device, typeof(VertexPositionNormalTexture), 4, BufferUsage.None);
            using (vertexBuffer)
            {
                // テクスチャー座標はここでは画素座標ではなく、テクスチャー座標を意味している
                Vector3 normal = new Vector3(0f, 0f, 1);
                VertexPositionNormalTexture[] verts = new VertexPositionNormalTexture[4];
                // The half-size is 1.5 * d, so the square is 3 * d wide, the length of 6 height
                // units at the target. Like any world object, it shrinks on screen with distance.
                float size = (float)(1.5 * d);// 横幅と縦幅の半分
                // Strip order top-left, top-right, bottom-left, bottom-right yields two triangles
                // that cover the square with texture coordinates 0 to 1.
                verts[0] = new VertexPositionNormalTexture(new Vector3(-size, size, 0), normal, new Vector2(0, 0));// 左上
                verts[1] = new VertexPositionNormalTexture(new Vector3(size, size, 0), normal, new Vector2(1, 0));// 右上
                verts[2] = new VertexPositionNormalTexture(new Vector3(-size, -size, 0), normal, new Vector2(0, 1));// 左下
                verts[3] = new VertexPositionNormalTexture(new Vector3(size, -size, 0), normal, new Vector2(1, 1));// 右下
                vertexBuffer.SetData<VertexPositionNormalTexture>(verts);
                device.SetVertexBuffer(vertexBuffer);
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                }
                device.SetVertexBuffer(null);
            }
            // The per-frame texture is released and the saved World matrix is put back, so later
            // drawing with m_effect is neither textured nor placed at the billboard.
            effect.Texture.Dispose();
            effect.Texture = null;
            effect.TextureEnabled = false;
            effect.World = backWorld;
        }

        /// <summary>
        /// Draws one world-space segment with vertex colours. Lighting is saved and restored around
        /// the draw, but VertexColorEnabled is left true afterwards, and the buffer is unbound
        /// before the using block disposes it.
        /// </summary>
        protected static void DrawLine(GraphicsDevice device, BasicEffect effect, Vector3 sp, Vector3 ep, Color color)
        {
            const int lineVertexNum = 2;

            VertexPositionColor[] vertexData = new VertexPositionColor[lineVertexNum];
            vertexData[0] = new VertexPositionColor(sp, color);
            vertexData[1] = new VertexPositionColor(ep, color);

            using (VertexBuffer vb = new VertexBuffer(device, typeof(VertexPositionColor), lineVertexNum, BufferUsage.None))
            {
                vb.SetData<VertexPositionColor>(vertexData);
                device.SetVertexBuffer(vb);
                bool lightingFlag = effect.LightingEnabled;
                effect.LightingEnabled = false;
                effect.VertexColorEnabled = true;
                try
                {
                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        device.DrawPrimitives(PrimitiveType.LineList, 0, 1);
                    }
                }
                catch (Exception ex)
                {
                    string messStr = ex.ToString();
                }
                device.SetVertexBuffer(null);
                effect.LightingEnabled = lightingFlag;
            }
        }

        /// <summary>
        /// Draws the points as one connected polyline: n points give n - 1 segments. A closed shape
        /// therefore needs its first point repeated at the end, as FillCircle does.
        /// </summary>
        protected static void DrawLine(GraphicsDevice device, BasicEffect effect, Vector3[] pnts, Color color)
        {
            int lineVertexNum = pnts.Length;

            VertexPositionColor[] vertexData = new VertexPositionColor[lineVertexNum];
            for (int i = 0; i < pnts.Length; i++) vertexData[i]=new VertexPositionColor(pnts[i], color);

            using (VertexBuffer vb = new VertexBuffer(device, typeof(VertexPositionColor), vertexData.Length, BufferUsage.None))
            {
                vb.SetData<VertexPositionColor>(vertexData);
                device.SetVertexBuffer(vb);
                bool lightingFlag = effect.LightingEnabled;
                effect.LightingEnabled = false;
                effect.VertexColorEnabled = true;
                try
                {
                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        device.DrawPrimitives(PrimitiveType.LineStrip, 0, pnts.Length-1);
                    }
                }
                catch (Exception ex)
                {
                    string messStr = ex.ToString();
                }
                device.SetVertexBuffer(null);
                effect.LightingEnabled = lightingFlag;
            }
        }

        /// <summary>
        /// Fills a disc of radius r in the plane z = cp.Z with 36 wedges of 10 degrees each, then
        /// outlines it in borderColor through DrawLine.
        /// </summary>
        private void FillCircle(GraphicsDevice device, BasicEffect effect, Vector3 cp, double r, Color color, Color borderColor)
        {
            Vector3 normal = new Vector3(0, 0, 1);
            const int polyNum = 36;

            VertexPositionColor[] verts = new VertexPositionColor[polyNum * 3];

            // ポリゴン数分座標を作成
            //  面が表裏両方描けないためここでの向きに注意する
            for (int i = 0; i < polyNum; i++)
            {
                double th1 = i * 2.0 * Math.PI / polyNum;
                double th2 = (i + 1) * 2.0 * Math.PI / polyNum;
                // Each wedge is stored as centre, point at th2, point at th1; that order sets its
                // winding and so which side survives culling.
                verts[0 + 3 * i] = new VertexPositionColor(cp, color);
                verts[2 + 3 * i] = new VertexPositionColor(new Vector3((float)(cp.X + r * Math.Cos(th1)),
                                                             (float)(cp.Y + r * Math.Sin(th1)), cp.Z), color);
                verts[1 + 3 * i] = new VertexPositionColor(new Vector3((float)(cp.X + r * Math.Cos(th2)),
                                                       (float)(cp.Y + r * Math.Sin(th2)), cp.Z), color);
            }
            bool lightFlag = effect.LightingEnabled;
            using (VertexBuffer vb = new VertexBuffer(device, typeof(VertexPositionColor), verts.Length, BufferUsage.None))
            {
                vb.SetData<VertexPositionColor>(verts);
                device.SetVertexBuffer(vb);
                // Alpha blending stays enabled after the call returns.
                device.BlendState = Microsoft.Xna.Framework.Graphics.BlendState.AlphaBlend;
                effect.Alpha = 1;
                effect.LightingEnabled = false;
                effect.VertexColorEnabled = true;
                try
                {
                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        device.DrawPrimitives(PrimitiveType.TriangleList, 0, polyNum);
                    }
                }
                catch (Exception ex)
                {
                    string messStr = ex.ToString();
                }
                device.SetVertexBuffer(null);
            }
            bool drawBorder = false;
            Vector3[] pnts = new Vector3[polyNum + 1];
            for (int i = 0; i < polyNum; i++)
            {
                double th = i * 2.0 * Math.PI / polyNum;
                pnts[i].X = cp.X + (float)(r * Math.Cos(th));
                pnts[i].Y = cp.Y + (float)(r * Math.Sin(th));
                pnts[i].Z = cp.Z;
            }
            // Repeating the first rim point closes the outline, so 37 points become 36 segments.
            pnts[polyNum] = pnts[0];
            DrawLine(device, effect, pnts, borderColor);
            effect.LightingEnabled = lightFlag;
        }

        /// <summary>
        /// Loaded tiles, each identified by a GridID of the form base:xx:yy. DrawGround adds and
        /// evicts them, and RenderTerrain starts and draws them.
        /// </summary>
        List<TerrainTile> m_tiles = new List<TerrainTile>();
        /// <summary>
        /// Set back to null by ClearGrounds.
        /// </summary>
        double[] m_currTileBounds = null;
        double m_currTileReach = 0;
        int m_currTileRange = -1;

        private void RenderTerrain()
        {
            GraphicsDevice device = this.GraphicsDevice;
            // A new BasicEffect on each call copies this frame's matrices from m_effect and gets
            // the lighting for the current LightMode. Colour comes from each tile's texture rather
            // than vertex colours, and the effect is disposed at the end.
            BasicEffect tileEffect = new BasicEffect(device);
            tileEffect.Projection = this.m_effect.Projection;
            tileEffect.View = this.m_effect.View;
            tileEffect.World = this.m_effect.World;
            SetLighting(tileEffect);
            tileEffect.TextureEnabled = true;
            tileEffect.VertexColorEnabled = false;

            RasterizerState backRasterizer = device.RasterizerState;
            // Tiles are drawn with clockwise culling, the opposite of the CullCounterClockwise
            // that Draw restores; the previous state is put back after the loop.
            device.RasterizerState = RasterizerState.CullClockwise;

            int renderTileCount = 0;

            foreach (TerrainTile tile in m_tiles)
            {
                // On a tile's first visit its preparation job is started and nothing is drawn.
                // While it is Preparing the tile is skipped, so a new tile appears on a later
                // paint.
                if (tile.State == TerrainTile.TileStates.None)
                {
                    tile.StartJob();
                    continue;
                }
                else if (tile.State == TerrainTile.TileStates.Preparing)
                {
                    continue;
                }
                // Any other state goes through CheckJob with the device. The tile is drawn only
                // once its texture, vertex buffer and index buffer all exist.
                tile.CheckJob(device);
                if (tile.Texture == null || tile.VB == null || tile.IB == null) continue;
                tileEffect.Texture = tile.Texture;
                device.SetVertexBuffer(tile.VB);
                device.Indices = tile.IB;
                foreach (EffectPass pass in tileEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    try
                    {
                        // IndexCount / 3 is the triangle count for a triangle list, e.g. 600
                        // indices draw 200 triangles.
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, tile.VB.VertexCount, 0, tile.IB.IndexCount / 3);
                        renderTileCount++;
                    }
                    catch(Exception ex)
                    {
                        string messStr = ex.ToString();
                    }
                }
                // Texture and buffers are unbound after each tile, before the next tile binds its
                // own.
                tileEffect.Texture = null;
                device.SetVertexBuffer(null);
                device.Indices = null;
            }
            device.RasterizerState = backRasterizer;
            tileEffect.Dispose();
        }
        
        public void DrawGround()
        {
            // カメラの中心を軸にして
            double clat = 0, clon = 0, amsl = 0;
            // The target goes to world space and back to get its longitude and latitude, which are
            // then multiplied by 3600. That matches the EarthGrid units, whose bounds are divided
            // by 3600 below to get degrees.
            Vector3 cp = VirtualEarth.LatLonToWorld(m_cameraTargetLon, m_cameraTargetLat, m_cameraTargetHeight);
            VirtualEarth.WorldToLatLon(cp, ref clon, ref clat, ref amsl);
            clat *= 3600;
            clon *= 3600;

            // 視野角と標高で、まずはこのタイルが引っかかるかどうかを決める
            EarthGrid.GridTypes tileType = EarthGrid.GridTypes.GridMinute;
            // The target's minute-grid tile and its eight neighbours make up the candidate set. A
            // null or empty ID returns before any tile handling, rendering or memory report.
            string mainTileID = EarthGrid.GetGridID(tileType, clon, clat);
            {
                if (mainTileID == null || mainTileID == "") return;

                // 見えそうなタイルを抜き出す(5*5タイル未満)
                List<string> tileList = new List<string>();
                tileList.Add(mainTileID);
                tileList.Add(EarthGrid.GetAroundID(mainTileID, EarthGrid.GridPositions.Left));
                tileList.Add(EarthGrid.GetAroundID(mainTileID, EarthGrid.GridPositions.LeftTop));
                tileList.Add(EarthGrid.GetAroundID(mainTileID, EarthGrid.GridPositions.LeftBottom));
                tileList.Add(EarthGrid.GetAroundID(mainTileID, EarthGrid.GridPositions.Right));
                tileList.Add(EarthGrid.GetAroundID(mainTileID, EarthGrid.GridPositions.RightTop));
                tileList.Add(EarthGrid.GetAroundID(mainTileID, EarthGrid.GridPositions.RightBottom));
                tileList.Add(EarthGrid.GetAroundID(mainTileID, EarthGrid.GridPositions.Top));
                tileList.Add(EarthGrid.GetAroundID(mainTileID, EarthGrid.GridPositions.Bottom));

                // タイルをグレードアップ(分割数を増やす=作成重い)させる判定
                List<string> gridIDs = new List<string>();
                foreach (string s in tileList)
                {
                    string tileID = s;
                    // Only tiles for which DemBase.IsExistGdxFile is true are split into cells.
                    if (DemBase.IsExistGdxFile(tileID))
                    {
                        string head = mainTileID.Substring(0, 5);
                        string tail = mainTileID.Substring(6, 4);

                        double[] bounds = EarthGrid.GetGridBounds(tileID);
                        double tileWidth = bounds[2] - bounds[0];
                        double tileHeight = bounds[3] - bounds[1];
                        // Each tile is cut into 5 by 5 cells, and a cell is wanted when its centre
                        // lies closer to the target than three fifths of the tile's larger side.
                        // For a 60 by 60 tile, cells are 12 wide and distLimit is 36, about three
                        // cell widths.
                        const int tileSplitCount = 5;
                        
                        {
                            // 各タイル毎の中心からの粒度距離を実際に割る
                            double distLimit = Math.Max(Math.Abs(tileWidth), Math.Abs(tileHeight)) * 3 / tileSplitCount;
                            for (int y = 0; y < tileSplitCount; y++)
                            {
                                for (int x = 0; x < tileSplitCount; x++)
                                {
                                    // Cell IDs append a two-digit column and row, e.g. x = 3 and y
                                    // = 1 give tileID + ":03:01"; the creation loop below parses
                                    // them back.
                                    string gridID = tileID + ":" + x.ToString().PadLeft(2, '0') + ":" + y.ToString().PadLeft(2, '0');
                                    double bLon = bounds[0] + tileWidth * (x + 0.5f) / tileSplitCount;
                                    double bLat = bounds[1] + tileHeight * (y + 0.5f) / tileSplitCount;
                                    double dist = LanvinexMath.Distance(clon, clat, bLon, bLat);
                                    if (dist < distLimit)
                                        gridIDs.Add(gridID);
                                }
                            }
                        }
                    }
                }

                //任意のLODを削除する
                for (int k = 0; k < m_tiles.Count; k++)
                {
                    // Matches loaded tiles against the wanted set. A tile that is still wanted is
                    // removed from gridIDs so it is not created twice; any other tile is disposed
                    // and removed, with k-- so the element sliding into slot k is not skipped.
                    // What remains in gridIDs is new.
                    var tile = m_tiles[k];
                    if (gridIDs.Contains(tile.GridID))
                    {
                        gridIDs.Remove(tile.GridID);
                    }
                    else
                    {
                        m_tiles.RemoveAt(k);
                        tile.Dispose();
                        k--;
                    }
                }

                //任意のLODを新規追加する
                foreach (string gid in gridIDs)
                {
                    string tileID = gid;
                    {
                        // Splits "base:xx:yy" back into the base tile ID and the cell column and
                        // row.
                        string[] parts = tileID.Split(new char[] { ':' });
                        string baseGridID = parts[0];
                        int divX = Convert.ToInt32(parts[1]);
                        int divY = Convert.ToInt32(parts[2]);

                        double[] bounds = EarthGrid.GetGridBounds(baseGridID);
                        double tileWidth = bounds[2] - bounds[0];
                        double tileHeight = bounds[3] - bounds[1];
                        const int tileSplitCount = 5;

                        {
                            TerrainTile tile = new TerrainTile();
                            tile.GridID = tileID;
                            // Cell extent in degrees. Example: bounds[0] = 486000, width 60 and
                            // divX = 2 give lonMin = 486024 / 3600 ≈ 135.0067 and lonMax = 486036
                            // / 3600 ≈ 135.01.
                            tile.lonMin = (bounds[0] + tileWidth * divX / tileSplitCount) / 3600;
                            tile.lonMax = (bounds[0] + tileWidth * (divX + 1) / tileSplitCount) / 3600;
                            tile.latMin = (bounds[1] + tileHeight * divY / tileSplitCount) / 3600;
                            tile.latMax = (bounds[1] + tileHeight * (divY + 1) / tileSplitCount) / 3600;

                            // Corners at height 0 in the order left-top, left-bottom,
                            // right-bottom, right-top, the same order m_viewBounds uses.
                            tile.corners[0] = VirtualEarth.LatLonToWorld(tile.lonMin, tile.latMax, 0);
                            tile.corners[1] = VirtualEarth.LatLonToWorld(tile.lonMin, tile.latMin, 0);
                            tile.corners[2] = VirtualEarth.LatLonToWorld(tile.lonMax, tile.latMin, 0);
                            tile.corners[3] = VirtualEarth.LatLonToWorld(tile.lonMax, tile.latMax, 0);

                            // The new tile is only listed here; RenderTerrain, called just below,
                            // is where tile jobs are started and drawn.
                            m_tiles.Add(tile);
                        }
                    }
                }
            }

            // GPUへ「液晶に地形を描く」よう、依頼する
            RenderTerrain();

            // Sums each tile's reported resource size and shows it in the information skin,
            // replacing its messages each frame. Integer division truncates, so 2,500,000 bytes
            // shows as 2[MB] and 999,999 as 999[KB].
            int memory = 0;
            foreach (TerrainTile tile in m_tiles)
            {
                memory += tile.UsingResourceSize;
            }
            string useMemoryStr = memory.ToString() + "[B]";
            
            if (memory > 1000000000) useMemoryStr = (memory / 1000000000).ToString() + "[GB]";
            else if (memory > 1000000) useMemoryStr = (memory / 1000000).ToString() + "[MB]";
            else if (memory > 1000) useMemoryStr = (memory / 1000).ToString() + "[KB]";
            InformationBox3D.Messages.Clear();
            InformationBox3D.Messages.Add("Using Memory : " + useMemoryStr);
        }

        /// <summary>
        /// Tests whether a grid rectangle, given in degree-times-3600 units, shows on screen. It
        /// returns true as soon as one projected corner lands inside the control; otherwise the
        /// screen-space box of the four corners is checked for overlap, which also catches a tile
        /// larger than the view with every corner off-screen.
        /// </summary>
        private bool HitTestBounds(double[] bounds)
        {
            Vector3[] tp = new Vector3[4];
            tp[0] = this.LatLonToWorld(bounds[0] / 3600, bounds[1] / 3600, 0);
            tp[1] = this.LatLonToWorld(bounds[0] / 3600, bounds[3] / 3600, 0);
            tp[2] = this.LatLonToWorld(bounds[2] / 3600, bounds[3] / 3600, 0);
            tp[3] = this.LatLonToWorld(bounds[2] / 3600, bounds[1] / 3600, 0);

            // The min/max accumulators start at the extremes so the first corner sets them.
            float lx = float.MaxValue;
            float ly = float.MaxValue;
            float rx = float.MinValue;
            float ry = float.MinValue;

            RectangleF screenArea = new RectangleF(0, 0, Width, Height);

            foreach (Vector3 p in tp)
            {
                Point sp = this.WorldToScreen(p);
                if (screenArea.Contains(sp)) return true;

                lx = Math.Min(lx, sp.X);
                rx = Math.Max(rx, sp.X);
                ly = Math.Min(ly, sp.Y);
                ry = Math.Max(ry, sp.Y);
            }

           RectangleF boxArea = new RectangleF(lx, ly, rx - lx, ry - ly);
           return boxArea.IntersectsWith(screenArea) || boxArea.Contains(screenArea) || screenArea.IntersectsWith(boxArea)
                            || screenArea.Contains(boxArea);
        }

        /// <summary>
        /// Walks left and right along the grid row from tileID, adding each neighbour that
        /// HitTestBounds finds on screen. The starting tile is not added, and each side stops at
        /// its first neighbour that is off screen.
        /// </summary>
        private void SearchTileH(string tileID, ArrayList list, int limit)
        {
            string leftTile = tileID;
            string rightTile = tileID;
            // The loop stops once both sides have missed. Each pass can add two IDs, so the list
            // can end one past limit, e.g. 6 for a limit of 5.
            while ((leftTile != null || rightTile != null) && list.Count < limit)
            {
                double[] bounds;
                if (leftTile != null)
                {
                    leftTile = EarthGrid.GetAroundID(leftTile, EarthGrid.GridPositions.Left);
                    bounds = EarthGrid.GetGridBounds(leftTile);
                    if (HitTestBounds(bounds)) list.Add(leftTile);
                    else leftTile = null;
                }
                if (rightTile != null)
                {
                    rightTile = EarthGrid.GetAroundID(rightTile, EarthGrid.GridPositions.Right);
                    bounds = EarthGrid.GetGridBounds(rightTile);
                    if (HitTestBounds(bounds)) list.Add(rightTile);
                    else rightTile = null;
                }
            }
        }

        /// <summary>
        /// Drops every tile so the next DrawGround builds the whole set again.
        /// </summary>
        public void ClearGrounds()
        {
            foreach (TerrainTile tile in m_tiles) tile.Dispose();
            m_tiles.Clear();
            m_currTileBounds = null;
        }

        /// <summary>
        /// Draws white one-arcminute graticule lines at height 1000 around the target. The target
        /// is converted to whole arcminutes, truncated toward zero, and 120 lines each way span
        /// about ±1 degree. Example: latitude 35.5 gives lat = 2130, so latitude lines run from
        /// 2070 to 2189 arcminutes, 34.5 to about 36.48 degrees.
        /// </summary>
        private void DrawGridLines()
        {
            const int lineVertexNum = 2;
            VertexPositionColor[] vertexData = new VertexPositionColor[lineVertexNum];
            int lat = (int)(this.m_cameraTargetLat * 60);
            int lon = (int)(this.m_cameraTargetLon * 60);
            const double height = 1000;
            for (int latc = lat - 60; latc < lat + 60; latc++)
            {
                double sLonDeg = (lon - 60) / 60.0;
                double eLonDeg = (lon + 60) / 60.0;
                Vector3 a = VirtualEarth.LatLonToWorld(sLonDeg, latc / 60.0, height);
                Vector3 b = VirtualEarth.LatLonToWorld(eLonDeg, latc / 60.0, height);
                vertexData[0] = new VertexPositionColor(a, Color.White);
                vertexData[1] = new VertexPositionColor(b, Color.White);
                // Each line gets its own vertex buffer, which is disposed after its draw.
                VertexBuffer vertexBuffer = new VertexBuffer(GraphicsDevice, typeof(VertexPositionColor), vertexData.Length, BufferUsage.None);
                vertexBuffer.SetData<VertexPositionColor>(vertexData);
                GraphicsDevice.SetVertexBuffer(vertexBuffer);
                try
                {
                    foreach (EffectPass pass in m_effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, 1);
                    }
                }
                catch (Exception ex)
                {
                    string messStr = ex.ToString();
                }
                vertexBuffer.Dispose();
            }
            for (int lonc = lon - 60; lonc < lon + 60; lonc++)
            {
                double sLatDeg = (lat - 60) / 60.0;
                double eLatDeg = (lat + 60) / 60.0;
                Vector3 a = VirtualEarth.LatLonToWorld(lonc / 60.0, sLatDeg, height);
                Vector3 b = VirtualEarth.LatLonToWorld(lonc / 60.0, eLatDeg, height);
                vertexData[0] = new VertexPositionColor(a, Color.White);
                vertexData[1] = new VertexPositionColor(b, Color.White);
                VertexBuffer vertexBuffer = new VertexBuffer(GraphicsDevice, typeof(VertexPositionColor), vertexData.Length, BufferUsage.None);
                vertexBuffer.SetData<VertexPositionColor>(vertexData);
                GraphicsDevice.SetVertexBuffer(vertexBuffer);
                try
                {
                    foreach (EffectPass pass in m_effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, 1);
                    }
                }
                catch (Exception ex)
                {
                    string messStr = ex.ToString();
                }
                vertexBuffer.Dispose();
            }
        }

        // テスト用
        public void DrawText(string mess)
        {
            // Draws mess at the fixed pixel offset (23, 23), then restores the same 3D device
            // states Draw restores after its sprites.
            spriteBatch.Begin();
            spriteBatch.DrawString(font, mess, new Vector2(23, 23), Color.White);
            spriteBatch.End();
            // Set up the view parameters for the world.
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            if (GraphicsDevice.Textures[0] != null) GraphicsDevice.Textures[0] = null;
        }


        /// <summary>
        /// Gesture state: m_isMouseDown marks a left press. Once the pointer has moved more than 5
        /// pixels, either m_isMouseDrag (pan) or m_isMouseRolling (orbit) is chosen; both stay
        /// false for a plain click.
        /// </summary>
        bool m_isMouseDown = false, m_isMouseDrag = false, m_isMouseRolling = false;
        Point m_mouseDownPos, m_mouseMovePos;
        /// <summary>
        /// Ground point under the press, taken through ScreenToWorld when the left button goes
        /// down.
        /// </summary>
        Vector3 m_worldDownPos;

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                m_isMouseDown = true;
                m_isMouseDrag = false;
                m_isMouseRolling = false;
                m_mouseMovePos = m_mouseDownPos = e.Location;
                m_worldDownPos = ScreenToWorld(e.X, e.Y);
            }
            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (m_isMouseDrag)
                {
                    // 必要に応じてドロップ処理を行なう
                }
                else
                {
                    // スキンをクリック
                    foreach (SkinItem3D skin in m_skinItems)
                    {
                        // A release without a drag or roll counts as a click and is passed, as
                        // OnMouseDown, to every skin whose bounds contain the point, so
                        // overlapping skins all receive it.
                        if (skin.Bounds.Contains(e.X, e.Y)) skin.OnMouseDown(e);
                    }
                }
                // All three flags are reset on each left release so the next press starts fresh.
                m_isMouseDown = false;
                m_isMouseDrag = false;
                m_isMouseRolling = false;
            }
            base.OnMouseUp(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // aa is the bottom fifth of the control, e.g. y 400 to 499 for a height of 500. A
            // press that starts there orbits the camera instead of panning, and the cursor shows
            // SizeAll over the strip.
            Rectangle aa = new Rectangle(0, this.Height * 4 / 5, this.Width, this.Height / 5);
            if (aa.Contains(e.X, e.Y)) Cursor.Current = Cursors.SizeAll;
            else Cursor.Current = Cursors.Default;

            if (m_isMouseDown && e.Button == MouseButtons.Left)
            {
                if (m_isMouseDrag)
                {
                    // マウスで動かした差分の取得
                    double fx = e.Location.X - m_mouseMovePos.X;
                    double fy = e.Location.Y - m_mouseMovePos.Y;

                    // 移動量比率計算
                    Vector3 cameraAngle = CameraAngle;
                    // Pan scale: two points 0.02 degrees apart, first in longitude and then in
                    // latitude, are projected around the target, and the larger pixel distance is
                    // kept, so rateMag is degrees per pixel. If 0.02 degrees spans 200 pixels,
                    // rateMag is 0.0001 and a 50-pixel move shifts 0.005 degrees. If both points
                    // land on one pixel, the fixed 0.0005 is used.
                    Vector3 target = this.LatLonToWorld(this.m_cameraTargetLon - 0.01, m_cameraTargetLat, m_cameraTargetHeight);
                    Vector3 target2 = this.LatLonToWorld(this.m_cameraTargetLon + 0.01, m_cameraTargetLat, m_cameraTargetHeight);
                    Point p1 = this.WorldToScreen(target); Point p2 = this.WorldToScreen(target2);
                    double drateWidth = LanvinexMath.Distance(p1.X, p1.Y, p2.X, p2.Y);
                    
                    target = this.LatLonToWorld(this.m_cameraTargetLon, m_cameraTargetLat - 0.01, m_cameraTargetHeight);
                    target2 = this.LatLonToWorld(this.m_cameraTargetLon, m_cameraTargetLat + 0.01, m_cameraTargetHeight);
                    p1 = this.WorldToScreen(target); p2 = this.WorldToScreen(target2);
                    double drateHeight = LanvinexMath.Distance(p1.X, p1.Y, p2.X, p2.Y);

                    const double ZOOMRITER = 0.02;
                    double drate = Math.Max(drateHeight,drateWidth);
                    double rateMag = drate != 0 ? Math.Abs(ZOOMRITER/ drate) : 0.02 * 0.025;

                    // カメラの回転 x軸
                    double r = Math.Sin(Math.PI * cameraAngle.X / 180);
                    // The screen delta is rotated by orbit angle X so panning follows the view
                    // heading. With X = 0, dragging 10 pixels right lowers the longitude by 10 *
                    // rateMag, and dragging down raises the latitude.
                    double cs = Math.Cos(Math.PI * cameraAngle.X / 180);
                
                    // ビュー移動
                    double dy = (-fx * cs - fy * r) * rateMag;
                    double dx = (-fy * cs + fx * r) * rateMag;

                    this.MoveCameraTarget(dy, -dx);

                    Render();
                }
                else if (m_isMouseRolling)
                {
                    Vector3 cameraAngle = CameraAngle;
                    Vector3 target = LatLonToWorld(this.m_cameraTargetLon, this.m_cameraTargetLat, this.m_cameraTargetHeight);
                    // The orbit step depends on the camera-to-target distance: the angle changes
                    // by 2 * atan2(pixels / 2, distance). For example, 20 pixels at distance 100
                    // adds about 0.199.
                    double distAB = Vector3.Distance(target, m_cameraPos);

                    // Deltas are previous minus current, so moving the mouse left or up gives
                    // positive values. Only the axis with the larger delta changes on each event.
                    int dx = m_mouseMovePos.X - e.Location.X;
                    int dy = m_mouseMovePos.Y - e.Location.Y;
                    if (Math.Abs(dx) > Math.Abs(dy))
                    {
                        cameraAngle.X = cameraAngle.X + (float)(2 * Math.Atan2(dx / 2f, distAB));
                        if (cameraAngle.X > 180.0) cameraAngle.X -= 360.0f;
                        if (cameraAngle.X < -180.0) cameraAngle.X += 360.0f;
                    }
                    else
                    {
                        cameraAngle.Y = cameraAngle.Y - (float)(2 * Math.Atan2(dy / 2f, distAB));
                        // Y is held within ±89 here, tighter than the setter's wrap, before
                        // CameraAngle wraps X and clamps the reach.
                        if (cameraAngle.Y < -89) cameraAngle.Y = -89;
                        if (cameraAngle.Y > 89) cameraAngle.Y = 89;
                    }
                    CameraAngle = cameraAngle;
                    Render();
                }
                else
                {
                    int dx = Math.Abs(m_mouseDownPos.X - e.X);
                    int dy = Math.Abs(m_mouseDownPos.Y - e.Y);

                    // The mode is settled once the pointer has moved more than 5 pixels on either
                    // axis from the press point, and it holds until release.
                    if (dx > 5 || dy > 5)
                    {
                        if (aa.Contains(m_mouseDownPos.X, m_mouseDownPos.Y))
                        {
                            m_isMouseDrag = false;
                            m_isMouseRolling = true;
                        }
                        else
                        {
                            m_isMouseDrag = true;
                            m_isMouseRolling = false;
                        }
                    }
                }
                // Stored after every handled move, so the deltas above are per event rather than
                // totals since the press.
                m_mouseMovePos = e.Location;
            }

            base.OnMouseMove(e);
        }
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Taking focus on enter lets the control receive mouse wheel messages, which Windows
            // Forms sends to the focused control.
            this.Focus();
        }

        /// <summary>
        /// Running wheel count: notches in the same direction add up and zoom fires at ±2, so every
        /// second notch zooms. An opposite notch cancels one, e.g. +1 then -1 returns to 0.
        /// </summary>
        int m_mouseWheelEventSkip = 0;
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            m_mouseWheelEventSkip += (e.Delta > 0 ? 1 : -1);

            if (Math.Abs(m_mouseWheelEventSkip) < 2) return;
            m_mouseWheelEventSkip = 0;
            this.ZoomView((e.Delta > 0));
        }

        /// <summary>
        /// Eased fractions rising to 1.0 for the animated zoom branch, which steps through every
        /// second entry: 0.005, 0.02, 0.08, 0.25 and so on.
        /// </summary>
        private double[] m_motionRates = { 0.005, 0.01, 0.02, 0.04, 0.08, 0.16, 0.25, 0.35,
0.45, 0.55, 0.65, 0.75, 0.84, 0.92, 0.96, 0.98, 0.99, 0.995, 1.0};

        /// <summary>
        /// Zooming in cuts the reach by 20% of its current value and zooming out adds 20%, and the
        /// setter then clamps it to 10 to 100000. The steps are not inverses: 100 becomes 80, then
        /// 96 after zooming back out.
        /// </summary>
        public void ZoomView(bool isZoom)
        {
            Vector3 angle = this.CameraAngle;
            double prevReach = angle.Z;
            bool isAnimated = false;
            if (isAnimated)
            {
                double finalReach = isZoom ? 0.5f * angle.Z : 2f * angle.Z;
                double reachDist = finalReach - angle.Z;
                for (int i = 0; i < m_motionRates.Length; i += 2)
                {
                    angle.Z = (float)(angle.Z + reachDist * m_motionRates[i]);
                    this.CameraAngle = angle;
                    this.OnPaint(null);
                }
            }
            else
            {
                double reachDist = (isZoom ? -0.2 : 0.2) * angle.Z;
                angle.Z = (float)(prevReach + reachDist);
                this.CameraAngle = angle;
                this.Render();
            }
        }
        /// <summary>
        /// Five steps of 2 degrees turn X by 10 in total, subtracting for left. Render only
        /// invalidates, so the in-between angles are not painted and one redraw shows the end
        /// result.
        /// </summary>
        private void DoRollEffect(bool isLeft)
        {
            double direction = (isLeft ? 10.0f : -10.0f);
            const int stepMax = 5;
            for (int i = 0; i < stepMax; i++)
            {
                Vector3 angle = this.CameraAngle;
                angle.X -= (float)(direction / stepMax);
                this.CameraAngle = angle;
                Render();
            }
        }
        /// <summary>
        /// Moves Y by 10 degrees in five steps, adding for up and subtracting for down. Unlike
        /// mouse orbiting, no ±89 clamp is applied, only the setter's 360-degree wrap.
        /// </summary>
        private void DoPitchEffect(bool isUp)
        {
            double direction = (isUp ? 10.0f : -10.0f);
            const int stepMax = 5;
            for (int i = 0; i < stepMax; i++)
            {
                Vector3 angle = this.CameraAngle;
                angle.Y += (float)(direction / stepMax);
                this.CameraAngle = angle;
                Render();
            }
        }

        /// <summary>
        /// Set by each constructor and set to null in Dispose.
        /// </summary>
        public static TerrainView ActiveView = null;
    }
}
