// Stands in for Microsoft.Xna.Framework.Rectangle of the XNA Framework (a renderer; this stand-in
// computes for real and draws nothing). Integer screen rectangle; Contains includes the left and
// top edges and excludes the right and bottom ones.
namespace Microsoft.Xna.Framework
{
	public struct Rectangle
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public Rectangle(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public bool Contains(int x, int y)
		{
			return X <= x && x < X + Width && Y <= y && y < Y + Height;
		}
	}
}
