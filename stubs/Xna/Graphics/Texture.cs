// Stands in for Microsoft.Xna.Framework.Graphics.Texture of the XNA Framework (a renderer; this
// stand-in draws nothing): the base of the textures a device slot holds.
namespace Microsoft.Xna.Framework.Graphics
{
	public abstract class Texture : GraphicsResource
	{
	}
}
