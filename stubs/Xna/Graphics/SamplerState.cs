// Stands in for Microsoft.Xna.Framework.Graphics.SamplerState of the XNA Framework (a renderer; this
// stand-in draws nothing): how textures are filtered and addressed. Only the named instances callers use,
// told apart by reference.
namespace Microsoft.Xna.Framework.Graphics
{
	public class SamplerState
	{
		public static readonly SamplerState LinearWrap = new SamplerState();

		private SamplerState()
		{
		}
	}
}
