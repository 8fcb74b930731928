/*
 * Represents one square longitude/latitude cell of a level-of-detail globe and draws it with XNA.
 * Create sets the cell's extent from its level. It places four corner points and a 6 × 6 vertex
 * grid on the globe through EarthView.ActiveView, and attaches an index buffer and a placeholder
 * texture held in static fields and shared by every tile. Render, called each frame, culls the
 * tile by camera distance and screen bounds. It then either draws the grid or lazily builds finer
 * child tiles and passes rendering down to them, so tiles multiply only where the camera comes
 * close. Create must run before Render, which reads the corners and buffers Create fills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlnoRex;
using AlnoRex.Coordinate;
using Rectangle = System.Drawing.Rectangle;

namespace MiroNor.MapView3D
{
    /// <summary>地球表面を区画した1タイル</summary>
    class EarthTile
    {
        /// <summary>Level->5段階差分の対応</summary>
        private static double[] m_levelSizes = new double[] { 10.0, 5.0, 1.0, 0.5, 0.25, 0.1, 0.05, 0.025, 0.01, 0.005, 0.0025, 0.001, 0.0005, 0.00025, 0.0001 };

        /// <summary>Level->表示カメラ距離の上限</summary>
        private static double[] m_levelLimits = new double[] { 5000000, 2500000, 1000000, 500000, 250000, 100000, 50000, 25000, 10000, 5000, 2500, 1000, 500, 250, 100 };

        /// <summary>
        /// Both tables hold 15 entries indexed by level, so this is 14. Level n uses tiles
        /// m_levelSizes[n] degrees wide, is culled beyond m_levelLimits[n] from the camera, and no
        /// children are made past the last level.
        /// </summary>
        private static int m_finalLevel = m_levelLimits.Length - 1;

        /// <summary>5x5分割インデクスのキャッシュ</summary>
        private static short[] m_indices5x5 = null;

        /// <summary>5x5分割インデクスバッファのキャッシュ</summary>
        private static IndexBuffer m_ib5x5 = null;
        private static IndexBuffer m_ib10x10 = null;

        /// <summary>ダミーテクスチャのキャッシュ</summary>
        private static Texture2D m_texDummy = null;

        /// <summary>メッシュ名</summary>
        private String m_meshID = "";

        /// <summary>メッシュサイズ</summary>
        private int m_level = 0;

        /// <summary>頂点バッファ</summary>
        private VertexBuffer m_vb = null;

        /// <summary>インデックスバッファ</summary>
        private IndexBuffer m_ib = null;

        /// <summary>4頂点の座標</summary>
        private Vector3[] m_corners = new Vector3[4];

        /// <summary>テクスチャ</summary>
        private Texture2D m_texture = null;

        /// <summary>地図データ</summary>
        private GeoBigImageEx m_bigImg = null;

        /// <summary>経度の範囲(Min)</summary>
        private double m_lonMin = 0.0;

        /// <summary>経度の範囲(Max)</summary>
        private double m_lonMax = 0.0;

        /// <summary>緯度の範囲(Min)</summary>
        private double m_latMin = 0.0;
        
        /// <summary>緯度の範囲(Max)</summary>
        private double m_latMax = 0.0;

        /// <summary>画像切出し用の左上X</summary>
        private double m_xs = 0.0;

        /// <summary>画像切出し用の左上Y</summary>
        private double m_ys = 0.0;

        /// <summary>画像切出し用の右下X</summary>
        private double m_xe = 0.0;

        /// <summary>画像切出し用の右下Y</summary>
        private double m_ye = 0.0;

        /// <summary>子タイル</summary>
        private List<EarthTile> m_childs = null;

        /// <summary>
        /// Leaves every field at its default; Create must follow before the tile is rendered.
        /// </summary>
        public EarthTile()
        {

        }

        /// <summary>
        /// Sets up the tile for the given level with its south-west corner at (lonMin, latMin). A
        /// repeated call disposes the vertex buffer and any texture this tile owns. The static
        /// index buffer and dummy texture are built only on the first call and reused afterwards,
        /// on whichever GraphicsDevice the active view had then.
        /// </summary>
        public void Create(String meshID, int level, double lonMin, double latMin)
        {
            EarthView view = EarthView.ActiveView;

            m_meshID = meshID;
            m_level = level;
            m_lonMin = lonMin;
            // The edge length comes from the level table, so the cell is square in degrees; e.g.
            // level 2 with lonMin 135 and latMin 34 spans 135–136 and 34–35.
            m_lonMax = lonMin + m_levelSizes[m_level];
            m_latMin = latMin;
            m_latMax = latMin + m_levelSizes[m_level];

            // 境界ボックスの作成
            m_corners[0] = view.LatLonToWorld(m_lonMin, m_latMax, 0);
            // Corners run north-west, south-west, south-east, north-east; Render averages 0 and 2
            // as a diagonal for the centre and uses all four for distance and screen bounds.
            m_corners[1] = view.LatLonToWorld(m_lonMin, m_latMin, 0);
            m_corners[2] = view.LatLonToWorld(m_lonMax, m_latMin, 0);
            m_corners[3] = view.LatLonToWorld(m_lonMax, m_latMax, 0);

            // 頂点バッファ、インデックスの作成
            const int maxIndex = 5;
            int gridA = maxIndex + 0;
            int gridB = maxIndex + 0;
            // latStep holds the longitude spacing and lonStep the latitude spacing, each edge
            // split into 5; for a 1.0° tile both are 0.2°.
            double latStep = (m_lonMax - m_lonMin) / gridA;
            double lonStep = (m_latMax - m_latMin) / gridB;
            // The index buffer depends only on the grid size, so one instance serves all tiles;
            // Tag = true marks it as shared.
            if (m_ib5x5 == null)
            {
                m_indices5x5 = CreateIndices(gridA + 1, gridB + 1);
                m_ib5x5 = new IndexBuffer(view.GraphicsDevice, typeof(short), m_indices5x5.Length, BufferUsage.None);
                m_ib5x5.SetData<short>(m_indices5x5);
                m_ib5x5.Tag = true;
            }
            m_ib = m_ib5x5;

            int vnum = (gridA + 1) * (gridB + 1);
            int vc = 0;
            VertexPositionNormalTexture[] vs = new VertexPositionNormalTexture[vnum];
            for (int c = 0; c <= gridB; c++)
            {
                for (int r = 0; r <= gridA; r++)
                {
                    // r walks east from m_lonMin and c walks south from m_latMax. Vertex r + c·6
                    // therefore matches the x + y·gridW numbering in CreateIndices, and texture v
                    // = 0 is the north edge. Values go to LatLonToWorld longitude first, as in the
                    // corner calls.
                    double vlat = m_lonMin + r * latStep;
                    double vlon = m_latMax - c * lonStep;
                    Vector3 vpos = view.LatLonToWorld(vlat, vlon, 0);
                    float u = (float)r / (float)gridA;
                    float v = (float)c / (float)gridB;
                    vs[vc].Position = vpos;
                    vs[vc].TextureCoordinate = new Vector2(u, v);
                    vc++;
                }
            }

            // 法線ベクトルの計算
            CalculateNormals(vs, m_indices5x5);

            // 頂点バッファの作成
            VertexBuffer tmpvb = new VertexBuffer(view.GraphicsDevice, typeof(VertexPositionNormalTexture), vc, BufferUsage.None);
            tmpvb.SetData<VertexPositionNormalTexture>(vs);
            // A repeated Create releases the previous vertex buffer only after the new one is
            // filled.
            if (m_vb != null) m_vb.Dispose();
            m_vb = tmpvb;

            // テクスチャの作成
            if (m_texture != null)
            {
                // A texture with no Tag belongs to this tile and is disposed; the shared dummy
                // carries Tag = true and is left alone.
                if (m_texture.Tag == null) m_texture.Dispose();
                m_texture = null;
            }
            if (m_texDummy == null)
            {
                m_texDummy = CreateTexture(view.GraphicsDevice);
                m_texDummy.Tag = true;
            }
            m_texture = m_texDummy;
        }

        /// <summary>タイルの描画</summary>
        /// <param name="device">描画デバイス</param>
        /// <param name="baseEffect">デフォルトエフェクト</param>
        public void Render(GraphicsDevice device, BasicEffect baseEffect, EarthView view)
        {
            // カメラ[座標-ターゲット座標]を表すベクトルを[座標-座標]の中心から中心までの距離に射影する
            // 捜査の効率化と、カメラが下を向いている場合の遠景カバーを実現する
            Vector3 ctr = new Vector3((m_corners[0].X + m_corners[2].X) / 2.0f, (m_corners[0].Y + m_corners[2].Y) / 2.0f, (m_corners[0].Z + m_corners[2].Z) / 2.0f);
            // Distance starts at the cell centre and the loop lowers it to the nearest corner, so
            // a large tile seen from close to one edge is not culled just because its middle is
            // far away.
            double distance = Vector3.Distance(ctr, view.CameraPosition);
            // 画面上の矩形を取得
            int left = int.MaxValue, top = int.MaxValue, right = int.MinValue, bottom = int.MinValue;
            for (int i = 0; i < 4; i++)
            {
                distance = Math.Min(Vector3.Distance(m_corners[i], view.CameraPosition), distance);
                // Each corner is projected to viewport pixels and the results are folded into an
                // axis-aligned screen box.
                Vector3 p4v = device.Viewport.Project(m_corners[i], baseEffect.Projection, baseEffect.View, baseEffect.World);
                left = Math.Min(left, (int)p4v.X);
                top = Math.Min(top, (int)p4v.Y);
                right = Math.Max(right, (int)p4v.X);
                bottom = Math.Max(bottom, (int)p4v.Y);
            }
            // Beyond this level's limit the tile draws nothing, children included; e.g. a level 0
            // tile more than 5,000,000 away is skipped.
            if (distance > m_levelLimits[m_level])
            {
                return;
            }
            Rectangle tileBounds = new Rectangle(left, top, right - left, bottom - top);

            // 画面サイズを取得
            Rectangle screenBounds = new Rectangle(0, 0, device.Viewport.Width, device.Viewport.Height);

            // カバー対象外ならば描画しない
            if (!screenBounds.IntersectsWith(tileBounds) && !screenBounds.Contains(tileBounds))
            {
                return;
            }

            // 表示レベルを決定
            if (m_level == m_finalLevel || distance > m_levelLimits[m_level + 1])
            {
                // テクスチャの作成
                if (m_texture == null)
                {
                    m_texture = CreateTexture(device);
                }

                // Reached when the tile is the finest level or the camera is farther than the next
                // level's limit. For level 2 (limit 1,000,000), a distance of 700,000 draws here
                // because it exceeds the level 3 limit of 500,000. At 300,000, control goes to the
                // children instead.
                BasicEffect effect = new BasicEffect(device);
                effect.World = baseEffect.World;
                effect.View = baseEffect.View;
                effect.Projection = baseEffect.Projection;
                effect.TextureEnabled = true;
                effect.Texture = m_texture;
                effect.VertexColorEnabled = false;

                // The caller's rasterizer state is saved and restored after the passes, so the
                // switch to counter-clockwise culling does not carry into later drawing.
                RasterizerState rs = device.RasterizerState;
                device.RasterizerState = RasterizerState.CullCounterClockwise;
                device.Indices = m_ib;
                device.SetVertexBuffer(m_vb);
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    try
                    {
                        // With the shared 5 × 5 grid this draws 36 vertices as 150 / 3 = 50
                        // triangles; a thrown exception is caught and the remaining passes still
                        // run.
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, m_vb.VertexCount, 0, m_ib.IndexCount / 3);
                    }
                    catch (Exception ex)
                    {
                        String message = ex.ToString();
                    }
                }
                device.RasterizerState = rs;
                effect.Dispose();
            }
            else
            {
                // Children are created once, on the first frame that needs the finer level, and
                // kept for later frames.
                if (m_childs == null)
                {
                    // 子タイルの作成
                    m_childs = new List<EarthTile>();
                    try
                    {
                        // Children are one level finer. The loop bounds stop short of the far
                        // edge, so float steps add no extra row or column past the parent.
                        double cs = m_levelSizes[m_level + 1];
                        // Example: a level 0 tile (10°) from lat 30 to 40 with child size 5 gives
                        // starts 30 and 35, since 40 is not below 40 − 1.25, so 2 × 2 children. A
                        // level 1 tile of 5° split into 1° children gives 5 × 5.
                        for (double vlat = m_latMin; vlat < m_latMax - cs / 4; vlat += cs)
                        {
                            for (double vlon = m_lonMin; vlon < m_lonMax - cs / 4; vlon += cs)
                            {
                                Vector3 vpos = view.LatLonToWorld(vlon, vlat, 0);
                                // The ID names the child's south-west corner; e.g. lat 35, lon 135
                                // becomes N35E135, and lat −5 becomes S5.
                                String subTileID = (vlat >= 0.0 ? "N" : "S") + Math.Abs(vlat).ToString()
                                    + (vlon >= 0.0 ? "E" : "W") + Math.Abs(vlon).ToString();
                                EarthTile newTile = new EarthTile();
                                newTile.Create(subTileID, m_level + 1, vlon, vlat);
                                m_childs.Add(newTile);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        String message = ex.ToString();
                    }
                }

                // If a child's Create throws, the list keeps the children added before it and
                // creation is not attempted again for this tile.
                if (m_childs != null)
                {
                    foreach (EarthTile subTile in m_childs)
                    {
                        // Each child repeats the distance, screen and level tests with its own
                        // corners, so only the parts near the camera go deeper.
                        subTile.Render(device, baseEffect, view);
                    }
                }
            }
        }

        /// <summary>インデックスの作成</summary>
        private short[] CreateIndices(int gridW, int gridH)
        {
            // Two triangles per cell: a 6 × 6 vertex grid needs 5 · 5 · 6 = 150 indices.
            int num = ((gridW - 1) * (gridH - 1) * 6);
            short[] indices = new short[num];
            for (int x = 0; x < gridW - 1; x++)
            {
                for (int y = 0; y < gridH - 1; y++)
                {
                    // Cells are numbered row by row, six indices each, and vertex (x, y) is x +
                    // y·gridW. For the cell x = 0, y = 0 with gridW 6, the triangles are (7, 1, 0)
                    // and (7, 0, 6).
                    int triPos = (x + y * (gridW - 1)) * 6;
                    indices[triPos] = (short)((x + 1) + (y + 1) * gridW);
                    indices[triPos + 1] = (short)((x + 1) + (y + 0) * gridW);
                    indices[triPos + 2] = (short)((x + 0) + (y + 0) * gridW);

                    indices[triPos + 3] = (short)((x + 1) + (y + 1) * gridW);
                    indices[triPos + 4] = (short)((x + 0) + (y + 0) * gridW);
                    indices[triPos + 5] = (short)((x + 0) + (y + 1) * gridW);
                }
            }
            return indices;
        }

        /// <summary>頂点の法線を計算する</summary>
        private void CalculateNormals(VertexPositionNormalTexture[] verts, short[] indices)
        {
            for (int i = 0; i < verts.Length; i++) verts[i].Normal = new Vector3(0, 0, 0);
            for (int t = 0; t < indices.Length / 3; t++)
            {
                int i1 = indices[t * 3], i2 = indices[t * 3 + 1], i3 = indices[t * 3 + 2];
                Vector3 side1 = verts[i1].Position - verts[i3].Position;
                Vector3 side2 = verts[i1].Position - verts[i2].Position;
                // The cross product is left unnormalised, so larger triangles weigh more in each
                // vertex's sum; its direction follows the index winding.
                Vector3 normal = Vector3.Cross(side1, side2);
                verts[i1].Normal += normal;
                verts[i2].Normal += normal;
                verts[i3].Normal += normal;
            }
            // Each vertex normal becomes the unit-length sum of the faces that share it.
            for (int i = 0; i < verts.Length; i++) verts[i].Normal.Normalize();
        }

        /// <summary>ダミーテクスチャを作成する</summary>
        private Texture2D CreateTexture(GraphicsDevice device)
        {
            // Builds a 64 × 64 sky-blue square with a one-pixel black outline, so tile edges show
            // on the globe.
            int textureSize = 64;
            Bitmap tex = new Bitmap(textureSize, textureSize);
            Graphics tg = Graphics.FromImage(tex);
            tg.FillRectangle(Brushes.SkyBlue, 0, 0, textureSize, textureSize);
            tg.DrawRectangle(Pens.Black, 0, 0, textureSize - 1, textureSize - 1);
            tg.Dispose();
            MemoryStream ms = new MemoryStream();
            // The bitmap is encoded as PNG in memory and the stream rewound so
            // Texture2D.FromStream reads it from the start.
            tex.Save(ms, ImageFormat.Png);
            tex.Dispose();
            ms.Position = 0;
            Texture2D rt = Texture2D.FromStream(device, ms);
            return rt;
        }
    }
}
