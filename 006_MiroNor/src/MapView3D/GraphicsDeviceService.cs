using System;
using Microsoft.Xna.Framework.Graphics;

namespace AlnoRex.MapView3D
{
    /// <summary>
    /// GraphicsDeviceControlが使うグラフィックデバイス
    /// Made on the control's window; the back buffer only grows, so a control that shrinks keeps
    /// drawing into the larger buffer.
    /// </summary>
    public class GraphicsDeviceService : IDisposable
    {
        private GraphicsDevice m_graphicsDevice = null;
        private PresentationParameters m_parameters = new PresentationParameters();

        public GraphicsDeviceService(IntPtr windowHandle, int width, int height)
        {
            // A device needs a back buffer of at least 1 x 1.
            m_parameters.BackBufferWidth = Math.Max(width, 1);
            m_parameters.BackBufferHeight = Math.Max(height, 1);
            m_parameters.DeviceWindowHandle = windowHandle;
            m_graphicsDevice = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, GraphicsProfile.Reach, m_parameters);
        }

        public GraphicsDevice GraphicsDevice { get { return m_graphicsDevice; } }

        /// <summary>
        /// バックバッファが足りなければ大きくする
        /// </summary>
        public void ResetDevice(int width, int height)
        {
            if (width <= m_parameters.BackBufferWidth && height <= m_parameters.BackBufferHeight) return;

            m_parameters.BackBufferWidth = Math.Max(m_parameters.BackBufferWidth, width);
            m_parameters.BackBufferHeight = Math.Max(m_parameters.BackBufferHeight, height);
            m_graphicsDevice.Reset(m_parameters);
        }

        public void Dispose()
        {
            if (m_graphicsDevice != null)
            {
                m_graphicsDevice.Dispose();
                m_graphicsDevice = null;
            }
        }
    }
}
