// Stands in for Microsoft.Xna.Framework.Graphics.GraphicsProfile of the XNA Framework (a renderer;
// this stand-in draws nothing, so the profile asked for changes nothing).
namespace Microsoft.Xna.Framework.Graphics
{
	public enum GraphicsProfile
	{
		Reach,
		HiDef,
	}
}
