// Stands in for Microsoft.Xna.Framework.Graphics.EffectTechnique of the XNA Framework (a renderer;
// this stand-in draws nothing): a technique of one pass.
namespace Microsoft.Xna.Framework.Graphics
{
	public sealed class EffectTechnique
	{
		internal EffectTechnique()
		{
			Passes = new EffectPass[] { new EffectPass() };
		}

		public EffectPass[] Passes { get; private set; }
	}
}
