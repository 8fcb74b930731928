// Stands in for Microsoft.Xna.Framework.Graphics.SpriteBatch of the XNA Framework (a renderer; this
// stand-in draws nothing): Begin, Draw, DrawString and End do nothing.
namespace Microsoft.Xna.Framework.Graphics
{
	public class SpriteBatch : GraphicsResource
	{
		public SpriteBatch(GraphicsDevice graphicsDevice)
		{
		}

		public void Begin()
		{
		}

		public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
		{
		}

		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
		{
		}

		public void End()
		{
		}
	}
}
