// Stands in for Microsoft.Xna.Framework.Vector2 of the XNA Framework (a renderer; this stand-in
// computes its math for real and draws nothing). Holds a texture coordinate or a screen position.
namespace Microsoft.Xna.Framework
{
	public struct Vector2
	{
		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}
	}
}
