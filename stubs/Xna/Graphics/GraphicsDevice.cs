// Stands in for Microsoft.Xna.Framework.Graphics.GraphicsDevice of the XNA Framework (a renderer).
// Nothing is drawn or presented: Clear, Draw*Primitives and Present do nothing. What callers set
// and read back is kept: the render states (starting at Opaque, Default, CullCounterClockwise and
// LinearWrap), the bound index buffer, the texture and sampler slots, the presentation parameters,
// and the Viewport, which covers the whole back buffer after construction and after Reset.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public class GraphicsDevice : IDisposable
	{
		private SamplerStateCollection m_samplerStates = new SamplerStateCollection();
		private TextureCollection m_textures = new TextureCollection();

		public GraphicsDevice(GraphicsAdapter adapter, GraphicsProfile graphicsProfile, PresentationParameters presentationParameters)
		{
			BlendState = BlendState.Opaque;
			DepthStencilState = DepthStencilState.Default;
			RasterizerState = RasterizerState.CullCounterClockwise;
			Reset(presentationParameters);
		}

		public PresentationParameters PresentationParameters { get; private set; }
		public Viewport Viewport { get; set; }
		public BlendState BlendState { get; set; }
		public DepthStencilState DepthStencilState { get; set; }
		public RasterizerState RasterizerState { get; set; }
		public IndexBuffer Indices { get; set; }
		public SamplerStateCollection SamplerStates { get { return m_samplerStates; } }
		public TextureCollection Textures { get { return m_textures; } }

		/// <summary>Takes new presentation parameters, e.g. a larger back buffer.</summary>
		public void Reset(PresentationParameters presentationParameters)
		{
			PresentationParameters = presentationParameters;
			Viewport = new Viewport(0, 0, presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight);
		}

		public void Clear(Color color)
		{
		}

		public void SetVertexBuffer(VertexBuffer vertexBuffer)
		{
		}

		public void DrawPrimitives(PrimitiveType primitiveType, int vertexStart, int primitiveCount)
		{
		}

		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
		{
		}

		public void Present(Rectangle? sourceRectangle, Rectangle? destinationRectangle, IntPtr overrideWindowHandle)
		{
		}

		public void Dispose()
		{
		}
	}
}
