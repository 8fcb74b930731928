// Stands in for Microsoft.Xna.Framework.Graphics.RasterizerState of the XNA Framework (a renderer; this
// stand-in draws nothing): which triangle winding is culled. Only the named instances callers use,
// told apart by reference.
namespace Microsoft.Xna.Framework.Graphics
{
	public class RasterizerState
	{
		public static readonly RasterizerState CullClockwise = new RasterizerState();
		public static readonly RasterizerState CullCounterClockwise = new RasterizerState();

		private RasterizerState()
		{
		}
	}
}
