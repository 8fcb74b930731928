// Stands in for Microsoft.Xna.Framework.Graphics.Effect of the XNA Framework (a renderer; this
// stand-in compiles and runs no shader): a one-pass technique that draws nothing. ContentManager
// makes one for any effect asset name.
namespace Microsoft.Xna.Framework.Graphics
{
	public class Effect : GraphicsResource
	{
		internal Effect()
		{
			CurrentTechnique = new EffectTechnique();
		}

		public EffectTechnique CurrentTechnique { get; private set; }
	}
}
