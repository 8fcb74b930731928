// Stands in for Microsoft.Xna.Framework.Graphics.IndexBuffer of the XNA Framework (a renderer; this
// stand-in draws nothing): keeps a copy of the indices set.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public class IndexBuffer : GraphicsResource
	{
		private Array m_data;

		public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int indexCount, BufferUsage usage)
		{
			IndexCount = indexCount;
		}

		public int IndexCount { get; private set; }

		public void SetData<T>(T[] data) where T : struct
		{
			m_data = (T[])data.Clone();
		}
	}
}
