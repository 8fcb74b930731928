// Stands in for Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture of the XNA Framework
// (a renderer; this stand-in draws nothing): a vertex of a lit, textured mesh, 32 bytes as laid out.
namespace Microsoft.Xna.Framework.Graphics
{
	public struct VertexPositionNormalTexture
	{
		public Vector3 Position;
		public Vector3 Normal;
		public Vector2 TextureCoordinate;

		public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
		{
			Position = position;
			Normal = normal;
			TextureCoordinate = textureCoordinate;
		}
	}
}
