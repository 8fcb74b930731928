// Stands in for Microsoft.Xna.Framework.Graphics.EffectPass of the XNA Framework (a renderer; this
// stand-in draws nothing, so Apply does nothing).
namespace Microsoft.Xna.Framework.Graphics
{
	public sealed class EffectPass
	{
		internal EffectPass()
		{
		}

		public void Apply()
		{
		}
	}
}
