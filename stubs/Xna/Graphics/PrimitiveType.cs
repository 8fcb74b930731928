// Stands in for Microsoft.Xna.Framework.Graphics.PrimitiveType of the XNA Framework (a renderer;
// this stand-in draws nothing): how vertices are joined when drawn.
namespace Microsoft.Xna.Framework.Graphics
{
	public enum PrimitiveType
	{
		TriangleList,
		TriangleStrip,
		LineList,
		LineStrip,
	}
}
