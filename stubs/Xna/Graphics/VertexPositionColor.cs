// Stands in for Microsoft.Xna.Framework.Graphics.VertexPositionColor of the XNA Framework (a
// renderer; this stand-in draws nothing): a vertex of a coloured line or triangle.
namespace Microsoft.Xna.Framework.Graphics
{
	public struct VertexPositionColor
	{
		public Vector3 Position;
		public Color Color;

		public VertexPositionColor(Vector3 position, Color color)
		{
			Position = position;
			Color = color;
		}
	}
}
