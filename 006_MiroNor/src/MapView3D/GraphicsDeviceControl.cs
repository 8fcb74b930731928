/*
 * A WinForms control that renders with an XNA graphics device bound to its own window handle,
 * leaving the scene to subclasses through Initialize and Draw. The device service is also
 * registered in Services, so content loaders can find the same device.
 */
using System;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using MiroNor.MapView3D;

namespace AlnoRex.MapView3D
{
    /// <summary>
    /// XNAのグラフィックデバイスで描くWindowsフォームのコントロール
    /// The device is made when the control is created (it is first shown), and Initialize runs
    /// then, once. Every paint goes through Draw and is presented onto this control's window.
    /// </summary>
    public abstract class GraphicsDeviceControl : Control
    {
        private GraphicsDeviceService m_deviceService = null;
        private ServiceContainer m_services = new ServiceContainer();

        public GraphicsDevice GraphicsDevice { get { return m_deviceService.GraphicsDevice; } }

        /// <summary>ContentManagerに渡すサービス(GraphicsDeviceServiceを持つ)</summary>
        public ServiceContainer Services { get { return m_services; } }

        protected override void OnCreateControl()
        {
            // In the designer no device is made, so m_deviceService stays null and OnPaint returns
            // at once.
            if (!DesignMode)
            {
                m_deviceService = new GraphicsDeviceService(Handle, ClientSize.Width, ClientSize.Height);
                m_services.AddService<GraphicsDeviceService>(m_deviceService);
                Initialize();
            }
            base.OnCreateControl();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && m_deviceService != null)
            {
                m_deviceService.Dispose();
                m_deviceService = null;
            }
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (m_deviceService == null) return;

            // The back buffer is reset to the current client size before every frame, so a resized
            // control draws at its new size. The viewport is set to the same size for the same
            // reason.
            m_deviceService.ResetDevice(ClientSize.Width, ClientSize.Height);
            GraphicsDevice.Viewport = new Viewport(0, 0, ClientSize.Width, ClientSize.Height);
            Draw();
            GraphicsDevice.Present(null, null, Handle);
        }

        /// <summary>背景もDrawが描くので、ここでは塗らない(ちらつき防止)</summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        /// <summary>デバイスができた後に一度だけ呼ばれる</summary>
        protected abstract void Initialize();

        /// <summary>描画する</summary>
        protected abstract void Draw();
    }
}
