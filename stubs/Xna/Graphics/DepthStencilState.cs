// Stands in for Microsoft.Xna.Framework.Graphics.DepthStencilState of the XNA Framework (a renderer; this
// stand-in draws nothing): whether depth is tested and written. Only the named instances callers use,
// told apart by reference.
namespace Microsoft.Xna.Framework.Graphics
{
	public class DepthStencilState
	{
		public static readonly DepthStencilState Default = new DepthStencilState();
		public static readonly DepthStencilState None = new DepthStencilState();

		private DepthStencilState()
		{
		}
	}
}
