// Stands in for Microsoft.Xna.Framework.Graphics.Viewport of the XNA Framework (a renderer; this
// stand-in computes its math for real and draws nothing). Maps clip space onto a pixel rectangle:
// x from -1..1 to X..X+Width, y from 1..-1 to Y..Y+Height (downward), z from 0..1 to
// MinDepth..MaxDepth.
namespace Microsoft.Xna.Framework.Graphics
{
	public struct Viewport
	{
		public int X { get; set; }
		public int Y { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public float MinDepth { get; set; }
		public float MaxDepth { get; set; }

		public Viewport(int x, int y, int width, int height) : this()
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
			MaxDepth = 1;
		}

		/// <summary>A world point to a pixel (X, Y) and a depth (Z).</summary>
		public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
		{
			double[] m = Matrix.Multiply(Matrix.Multiply(world.ToArray(), view.ToArray()), projection.ToArray());
			Vector3 v = Matrix.TransformCoordinate(source.X, source.Y, source.Z, m);
			return new Vector3(
				(float)((v.X + 1.0) * 0.5 * Width + X),
				(float)((1.0 - v.Y) * 0.5 * Height + Y),
				(float)(v.Z * ((double)MaxDepth - MinDepth) + MinDepth));
		}

		/// <summary>The inverse of Project: a pixel and a depth back to a world point.</summary>
		public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
		{
			double[] m = Matrix.Multiply(Matrix.Multiply(world.ToArray(), view.ToArray()), projection.ToArray());
			return Matrix.TransformCoordinate(
				((double)source.X - X) / Width * 2.0 - 1.0,
				1.0 - ((double)source.Y - Y) / Height * 2.0,
				((double)source.Z - MinDepth) / ((double)MaxDepth - MinDepth),
				Matrix.Invert(m));
		}
	}
}
