// Stands in for Microsoft.Xna.Framework.Graphics.GraphicsAdapter of the XNA Framework (a renderer;
// this stand-in draws nothing): the one display adapter a GraphicsDevice is made on.
namespace Microsoft.Xna.Framework.Graphics
{
	public sealed class GraphicsAdapter
	{
		private static readonly GraphicsAdapter s_default = new GraphicsAdapter();

		private GraphicsAdapter()
		{
		}

		public static GraphicsAdapter DefaultAdapter { get { return s_default; } }
	}
}
