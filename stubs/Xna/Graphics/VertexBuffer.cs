// Stands in for Microsoft.Xna.Framework.Graphics.VertexBuffer of the XNA Framework (a renderer;
// this stand-in draws nothing): keeps a copy of the vertices set, which GetData hands back.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public class VertexBuffer : GraphicsResource
	{
		private Array m_data;

		public VertexBuffer(GraphicsDevice graphicsDevice, Type vertexType, int vertexCount, BufferUsage usage)
		{
			VertexCount = vertexCount;
		}

		public int VertexCount { get; private set; }

		public void SetData<T>(T[] data) where T : struct
		{
			m_data = (T[])data.Clone();
		}

		public void GetData<T>(T[] data) where T : struct
		{
			Array.Copy(m_data, data, data.Length);
		}
	}
}
