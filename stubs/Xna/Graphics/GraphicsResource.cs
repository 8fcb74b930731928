// Stands in for Microsoft.Xna.Framework.Graphics.GraphicsResource of the XNA Framework (a renderer;
// this stand-in holds nothing on a graphics card): the base of buffers, textures, effects and the
// sprite batch. Dispose only marks the resource disposed.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public abstract class GraphicsResource : IDisposable
	{
		public object Tag { get; set; }
		public bool IsDisposed { get; private set; }

		public void Dispose()
		{
			IsDisposed = true;
		}
	}
}
