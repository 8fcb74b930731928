// Stands in for Microsoft.Xna.Framework.Graphics.BufferUsage of the XNA Framework (a renderer;
// this stand-in draws nothing, so the usage hint changes nothing).
namespace Microsoft.Xna.Framework.Graphics
{
	public enum BufferUsage
	{
		None,
		WriteOnly,
	}
}
