// Stands in for Microsoft.Xna.Framework.Graphics.PresentationParameters of the XNA Framework (a
// renderer; this stand-in draws nothing): the back buffer size and the window a device presents
// to. GraphicsDevice takes its Viewport from the back buffer size.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public class PresentationParameters
	{
		public int BackBufferWidth { get; set; }
		public int BackBufferHeight { get; set; }
		public IntPtr DeviceWindowHandle { get; set; }
	}
}
