// Stands in for Microsoft.Xna.Framework.Graphics.BlendState of the XNA Framework (a renderer; this
// stand-in draws nothing): the way drawn pixels mix with those already there. Only the named instances callers use,
// told apart by reference.
namespace Microsoft.Xna.Framework.Graphics
{
	public class BlendState
	{
		public static readonly BlendState AlphaBlend = new BlendState();
		public static readonly BlendState Opaque = new BlendState();

		private BlendState()
		{
		}
	}
}
