// Stands in for Microsoft.Xna.Framework.Graphics.SpriteFont of the XNA Framework (a renderer; this
// stand-in draws no text): what ContentManager hands out for a font asset, with no glyphs.
namespace Microsoft.Xna.Framework.Graphics
{
	public class SpriteFont
	{
		internal SpriteFont()
		{
		}
	}
}
