// Stands in for Microsoft.Xna.Framework.Graphics.TextureCollection of the XNA Framework (a
// renderer; this stand-in draws nothing): the device's texture slots, each keeping what was set.
namespace Microsoft.Xna.Framework.Graphics
{
	public sealed class TextureCollection
	{
		private Texture[] m_textures = new Texture[16];

		internal TextureCollection()
		{
		}

		public Texture this[int index]
		{
			get { return m_textures[index]; }
			set { m_textures[index] = value; }
		}
	}
}
